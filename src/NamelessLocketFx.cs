/*
 * Shows a gold pendant with a gem that bobs and spins above a fixed spot, under a pulsing light,
 * one per cast id. Begin does nothing while Fx.LineMaterial is null. Otherwise it replaces any
 * effect for the id, builds the parts under a pivot and sparkles once. End sparkles again and
 * destroys the effect. Materials made through Mat are tracked, and OnDestroy destroys them,
 * unsubscribes from round events and clears the registry entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // Nameless Love's Locket: a pendant with a small gem that spins over a spot
    // for as long as the spell holds. One effect per cast at a time.
    internal class NamelessLocketFx : MonoBehaviour
    {
        private static readonly Dictionary<int, NamelessLocketFx> Active = new Dictionary<int, NamelessLocketFx>();
        /// <summary>
        /// Materials this instance created; each one is destroyed with it.
        /// </summary>
        private readonly List<Material> mats = new List<Material>();
        private Transform pivot;
        private Light glow;
        /// <summary>
        /// Kept so End can place its closing sparkle at the same spot.
        /// </summary>
        private Vector3 at;
        private float t;
        private int castId;

        public static void Begin(int castId, Vector3 at)
        {
            // Without this material no effect is created, so a later End for the id finds nothing.
            if (Fx.LineMaterial == null)
            {
                return;
            }
            NamelessLocketFx existing;
            if (Active.TryGetValue(castId, out existing) && existing != null)
            {
                Destroy(existing.gameObject);
            }
            NamelessLocketFx fx = new GameObject("MOD_NamelessLocket").AddComponent<NamelessLocketFx>();
            fx.Init(castId, at);
            Active[castId] = fx;
        }

        public static void End(int castId)
        {
            NamelessLocketFx fx;
            if (Active.TryGetValue(castId, out fx) && fx != null)
            {
                // Uses the same 0.4 offset as the opening sparkle, which is the pivot's resting
                // height.
                Fx.Sparkle(fx.at + Vector3.up * 0.40f, Fx.NamelessGold, 0.6f);
                Destroy(fx.gameObject);
            }
        }

        private Material Mat(Color c, float glowAmount)
        {
            Material m = Fx.Solid(c, glowAmount, false);
            // A null material is still returned to the caller but is not tracked.
            if (m != null)
            {
                mats.Add(m);
            }
            return m;
        }

        private void Init(int castId, Vector3 at)
        {
            this.castId = castId;
            this.at = at;
            transform.position = at;
            // Every part hangs off the pivot, so Update can bob and spin them as one while the
            // root and light stay put.
            pivot = new GameObject("pivot").transform;
            pivot.SetParent(transform, false);
            Material gold = Mat(Fx.NamelessGold, 0.4f);
            Material gem = Mat(Fx.NamelessGem, 0.9f);
            // Gold pendant with a small bright gem, with a ring of soft links above it.
            Fx.Part(pivot, PrimitiveType.Cylinder, Vector3.zero,
                new Vector3(0.16f, 0.015f, 0.21f), new Vector3(90f, 0f, 0f), gold);
            Fx.Part(pivot, PrimitiveType.Sphere, new Vector3(0f, 0f, -0.02f),
                new Vector3(0.06f, 0.08f, 0.03f), Vector3.zero, gem);
            // Places eight beads on a circle of radius 0.05 centered 0.14 up; i = 2 gives an angle
            // of π/2, a bead at (0, 0.19, 0).
            for (int i = 0; i < 8; i++)
            {
                float ang = (i / 8f) * Mathf.PI * 2f;
                Fx.Part(pivot, PrimitiveType.Sphere, new Vector3(Mathf.Cos(ang) * 0.05f,
                    0.14f + Mathf.Sin(ang) * 0.05f, 0f), Vector3.one * 0.022f, Vector3.zero, gold);
            }
            GameObject light = new GameObject("glow");
            light.transform.SetParent(transform, false);
            light.transform.localPosition = Vector3.up * 0.4f;
            glow = Fx.AddLight(light, Fx.NamelessGem, 2.5f);
            Fx.Sparkle(at + Vector3.up * 0.40f, Fx.NamelessGold, 0.6f);
            // A round start or end destroys the locket without the closing sparkle that End adds.
            RoundEvents.Started += Gone;
            RoundEvents.Ended += Gone;
        }

        private void Gone()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (pivot != null)
            {
                // Bobs between 0.35 and 0.45 above the spot and turns 40° a second, one full turn
                // every 9 s.
                pivot.localPosition = Vector3.up * (0.4f + Mathf.Sin(t * 1.6f) * 0.05f);
                pivot.localRotation = Quaternion.Euler(0f, t * 40f, 0f);
            }
            if (glow != null)
            {
                // The pulse swings between 0.5 and 1.1.
                glow.intensity = 0.8f + Mathf.Sin(t * 2.2f) * 0.3f;
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Gone;
            RoundEvents.Ended -= Gone;
            NamelessLocketFx fx;
            // Clears the entry only while it still refers to this instance, since Begin may
            // already have registered a replacement.
            if (Active.TryGetValue(castId, out fx) && fx == this)
            {
                Active.Remove(castId);
            }
            foreach (Material m in mats)
            {
                if (m != null)
                {
                    Destroy(m);
                }
            }
        }
    }
}
