/*
 * Draws a jittering crimson beam from a caster's hand to an NPC's center, one effect per cast id.
 * Begin destroys any effect already registered under that id, builds two lines, a spark system and
 * a light, and subscribes to round start and end. End and LateUpdate each set the fade start only
 * once. LateUpdate fades the effect in over 0.15 s, redraws it every frame and fades it out over
 * 0.3 s before the object destroys itself. OnDestroy unsubscribes and clears the registry entry
 * only while it still points at this instance.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Nameless Love's Crucio: a crimson beam from the caster's hand to the victim's chest,
    // drawn fresh each frame so it rides along with both. Gone the instant the spell ends
    // or either body leaves.
    internal class NamelessCrucioFx : MonoBehaviour
    {
        private const int Points = 12;
        /// <summary>
        /// Maps cast id to its live effect; a newer Begin for the same id overwrites the entry.
        /// </summary>
        private static readonly Dictionary<int, NamelessCrucioFx> Active = new Dictionary<int, NamelessCrucioFx>();
        private readonly Vector3[] pts = new Vector3[Points];
        private Pawn caster;
        private uint npcId;
        private NpcBehaviour npc;
        private int castId;
        private float until;
        /// <summary>
        /// Negative means not ending yet; it is set once to the current t when the fade starts and
        /// never reset.
        /// </summary>
        private float endAt = -1f;
        /// <summary>
        /// Seconds since the component started, counted in LateUpdate; endAt is measured on this
        /// clock, not on Time.time.
        /// </summary>
        private float t;
        /// <summary>
        /// Time.time before which no new impact sound plays; it starts at zero, so the first drawn
        /// frame plays one.
        /// </summary>
        private float nextSound;
        private FMODUnity.EventReference impact;
        private LineRenderer beam;
        private LineRenderer core;
        private ParticleSystem sparks;
        private Light glow;

        public static void Begin(Pawn caster, uint npcId, float seconds, int castId, FMODUnity.EventReference impact)
        {
            NamelessCrucioFx existing;
            if (Active.TryGetValue(castId, out existing) && existing != null)
            {
                // Destroy is deferred, and by the time the old effect's OnDestroy runs the entry
                // already points at the new one, so the entry is kept.
                Destroy(existing.gameObject);
            }
            NamelessCrucioFx fx = new GameObject("MOD_NamelessCrucio").AddComponent<NamelessCrucioFx>();
            fx.Init(caster, npcId, seconds, castId, impact);
            Active[castId] = fx;
        }

        public static void End(int castId)
        {
            NamelessCrucioFx fx;
            // Only the first End counts; later calls do not restart the fade.
            if (Active.TryGetValue(castId, out fx) && fx != null && fx.endAt < 0f)
            {
                fx.endAt = fx.t;
            }
        }

        private void Init(Pawn caster, uint npcId, float seconds, int castId, FMODUnity.EventReference impact)
        {
            this.caster = caster;
            this.npcId = npcId;
            this.castId = castId;
            this.impact = impact;
            // Outlives the spell a little so the fade has somewhere to go; missing a body
            // (left the round, died) still ends it right away.
            until = Time.time + Mathf.Max(0.5f, seconds) + 1.5f;
            // May be null here; LateUpdate looks it up again before deciding, so the effect ends
            // only if that retry also fails.
            npc = Fx.NpcById(npcId);
            beam = Fx.NewLine(transform, "beam");
            beam.sharedMaterial = Fx.SoftLine;
            beam.positionCount = Points;
            core = Fx.NewLine(transform, "core");
            core.positionCount = Points;
            sparks = Fx.NewParticles(transform, "sparks", 200, 0.3f);
            GameObject light = new GameObject("glow");
            light.transform.SetParent(transform, false);
            glow = Fx.AddLight(light, Fx.NamelessRed, 4f);
            // A round starting or ending destroys the effect outright, with no fade.
            RoundEvents.Started += Gone;
            RoundEvents.Ended += Gone;
        }

        private void Gone()
        {
            // Unity-destroyed components compare equal to null, so a late event cannot destroy a
            // second time.
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        // After the caster and the victim have been moved this frame, so the beam is already
        // where they are.
        private void LateUpdate()
        {
            t += Time.deltaTime;
            if (npc == null)
            {
                npc = Fx.NpcById(npcId);
            }
            // Any missing or dead body counts as gone, which starts the fade and stops all drawing
            // below.
            bool gone = caster == null || npc == null || npc.IsKilled || !npc.gameObject.activeInHierarchy;
            if (endAt < 0f && (gone || Time.time >= until))
            {
                endAt = t;
            }
            // Example: amount reaches 1 at t = 0.15 and holds there; with endAt = 2.0 it is 0.5 at
            // t = 2.15 and 0 at t = 2.3, which destroys the object.
            float amount = endAt < 0f ? Mathf.Clamp01(t / 0.15f) : 1f - Mathf.Clamp01((t - endAt) / 0.3f);
            if (endAt >= 0f && amount <= 0f)
            {
                Destroy(gameObject);
                return;
            }
            if (gone)
            {
                return;
            }
            Vector3 from = Bones.Hand(caster, false);
            Vector3 to = npc.CenterPosition;
            Vector3 dir = to - from;
            // This cross product is near zero when the beam is almost vertical, so world right
            // stands in.
            Vector3 side = Vector3.Cross(dir.normalized, Vector3.up);
            if (side.sqrMagnitude < 0.001f)
            {
                side = Vector3.right;
            }
            // Together, side and up give two axes across the beam, so the jitter can push points
            // off the line in any direction.
            Vector3 up = Vector3.Cross(side, dir.normalized);
            for (int i = 0; i < Points; i++)
            {
                // Spreads the 12 points evenly from 0 to 1; for example, i = 6 gives 6/11.
                float f = i / (Points - 1f);
                // Both endpoints stay pinned to hand and chest, while inner points shift up to
                // 0.12 on each cross axis every frame.
                float wobble = i == 0 || i == Points - 1 ? 0f : 0.12f;
                pts[i] = from + dir * f
                    + side * Random.Range(-wobble, wobble)
                    + up * Random.Range(-wobble, wobble);
            }
            beam.SetPositions(pts);
            core.SetPositions(pts);
            Fx.SetLine(beam, Fx.NamelessRed, 0.6f * amount, 0.14f);
            Fx.SetLine(core, new Color(1f, 0.75f, 0.7f, 1f), 0.9f * amount, 0.035f);
            if (glow != null)
            {
                glow.transform.position = to;
                glow.intensity = (1.5f + Random.value) * amount;
            }
            // The spawn chance per frame is deltaTime × 40, about 40 sparks a second; below 40 fps
            // it reaches 1 and caps at one spark per frame.
            if (endAt < 0f && Random.value < Time.deltaTime * 40f)
            {
                Vector3 at = to + Random.insideUnitSphere * 0.6f;
                Fx.Emit(sparks, at, Random.insideUnitSphere * 1.5f + Vector3.up,
                    Random.Range(0.04f, 0.09f), Random.Range(0.2f, 0.45f), Fx.NamelessRed);
            }
            // Repeats the impact sound every 0.9 s until the fade starts.
            if (endAt < 0f && Time.time >= nextSound)
            {
                nextSound = Time.time + 0.9f;
                Fx.PlaySound(impact, to);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Gone;
            RoundEvents.Ended -= Gone;
            NamelessCrucioFx fx;
            // The entry is removed only if it is still this instance, so destroying a replaced
            // effect leaves its successor registered.
            if (Active.TryGetValue(castId, out fx) && fx == this)
            {
                Active.Remove(castId);
            }
        }
    }
}
