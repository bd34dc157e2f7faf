/*
 * Floats Z shapes up from a sleeping target, with at most one effect per target id through the
 * static Active map. Begin either extends an existing effect or creates and registers a new one,
 * and End cuts the remaining time short. Update spawns a Z every 0.7 seconds while the target is
 * found, alive and time remains, and animates each Z over two seconds. Once spawning stops and the
 * last Z expires, the object destroys itself. OnDestroy unsubscribes and removes the map entry.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Friendly Dreams over a victim: drifting Z's rising from their head.
    /// </summary>
    internal class CharmySleepZFx : MonoBehaviour
    {
        private uint id;
        private float until;
        private float nextZ;
        private readonly List<Z> zs = new List<Z>();
        /// <summary>
        /// Each Z holds its line, its spawn time and its drift per second.
        /// </summary>
        private class Z { public LineRenderer Line; public float Born; public Vector3 Drift; }
        private static readonly Dictionary<uint, CharmySleepZFx> Active = new Dictionary<uint, CharmySleepZFx>();

        public static void Begin(uint id, float seconds)
        {
            CharmySleepZFx existing;
            // A destroyed entry fails the Unity null check, so a fresh effect replaces it.
            if (Active.TryGetValue(id, out existing) && existing != null)
            {
                // Max keeps a shorter reapplication from cutting the current sleep short.
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                return;
            }
            CharmySleepZFx fx = new GameObject("MOD_CharmySleepZ").AddComponent<CharmySleepZFx>();
            fx.id = id;
            fx.until = Time.time + seconds;
            Active[id] = fx;
            RoundEvents.Started += fx.Kill;
            RoundEvents.Ended += fx.Kill;
        }

        public static void End(uint id)
        {
            CharmySleepZFx fx;
            // Min means End can only shorten the time. Zs already in the air still finish their
            // two seconds.
            if (Active.TryGetValue(id, out fx) && fx != null) { fx.until = Mathf.Min(fx.until, Time.time); }
        }

        private void Kill()
        {
            if (this != null) { Object.Destroy(gameObject); }
        }

        private void Update()
        {
            bool within = CharmyShared.Center(id, out Vector3 at);
            NpcBehaviour npc = CharmyShared.Npc(id);
            // A killed NPC stops new Zs, even while its centre is still found.
            if (npc != null && npc.IsKilled) { within = false; }
            if (within && Time.time < until && Time.time >= nextZ)
            {
                nextZ = Time.time + 0.7f;
                LineRenderer z = Fx.NewLine(transform, "z");
                z.positionCount = 4;
                z.numCapVertices = 0;
                zs.Add(new Z { Line = z, Born = Time.time,
                    Drift = new Vector3(Random.Range(-0.3f, 0.3f), 0.55f, Random.Range(-0.3f, 0.3f)) });
                // The anchor moves only when a Z spawns. Every live Z is drawn from it, so
                // existing Zs jump with it.
                transform.position = at + Vector3.up * 0.7f;
            }
            Vector3 right, up;
            CharmyShared.ViewAxes(transform.position, out right, out up);
            for (int i = zs.Count - 1; i >= 0; i--)
            {
                Z z = zs[i];
                float age = Time.time - z.Born;
                if (age > 2f || z.Line == null)
                {
                    if (z.Line != null) { Object.Destroy(z.Line.gameObject); }
                    zs.RemoveAt(i);
                    continue;
                }
                // Size grows from 0.15 to 0.35 over two seconds. The four points run top-left,
                // top-right, bottom-left, bottom-right, which traces a Z.
                float size = Mathf.Lerp(0.15f, 0.35f, age / 2f);
                Vector3 c = transform.position + z.Drift * age + right * (Mathf.Sin(age * 3f) * 0.15f);
                z.Line.SetPosition(0, c + (-right + up) * size);
                z.Line.SetPosition(1, c + (right + up) * size);
                z.Line.SetPosition(2, c + (-right - up) * size);
                z.Line.SetPosition(3, c + (right - up) * size);
                // Alpha rises to 1 at one second and fades back to 0 at two.
                Fx.SetLine(z.Line, Color.white, Mathf.Sin(age / 2f * Mathf.PI), 0.05f);
            }
            if (!within || Time.time >= until)
            {
                // The object waits until every Z has expired. If the target reappears with time
                // left before then, spawning resumes.
                if (zs.Count == 0) { Object.Destroy(gameObject); }
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            CharmySleepZFx me;
            // The entry is removed only when it still points to this object, so a replacement
            // registered by Begin is never removed.
            if (Active.TryGetValue(id, out me) && me == this) { Active.Remove(id); }
        }
    }
}
