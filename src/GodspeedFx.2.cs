/*
 * Wraps a caster in a lightning effect that lasts for a set time and then fades out. A static map
 * keyed by the caster's transform holds one effect per caster, so calling Begin again only extends
 * the end time of the running effect. When Begin creates a new effect it registers it, builds its
 * line renderers, light and particle system, and plays the opening sound and bolt. Update then
 * runs on its own timers: body arcs every 0.05 s, a ground strike every 0.4 to 0.9 s, and
 * afterimages throttled by speed. The object destroys itself when the caster is gone or half a
 * second after the end, and OnDestroy removes its map entry.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace JujutsuWand
{
    // Godspeed: the caster is wrapped in flickering lightning for the whole duration. Jagged arcs
    // jump between random points around the body. From time to time an arc strikes out to the
    // ground around the caster. A flickering light follows, and fast movement leaves afterimages.
    // Everything fades out over half a second once the duration ends.
    internal class GodspeedFx : MonoBehaviour
    {
        /// <summary>
        /// Number of body arc line renderers made in Build; all of them are re-randomised together
        /// on each jitter tick.
        /// </summary>
        private const int Arcs = 5;

        /// <summary>
        /// Static and shared by every instance, so a second Begin for the same caster finds the
        /// running effect; the existing != null test in Begin skips entries whose object Unity has
        /// already destroyed.
        /// </summary>
        private static readonly Dictionary<Transform, GodspeedFx> Active = new Dictionary<Transform, GodspeedFx>();

        private Transform caster;
        /// <summary>
        /// Time.time at which the effect ends; the object lives on until 0.5 s after this value
        /// while it fades.
        /// </summary>
        private float until;
        private float t;
        /// <summary>
        /// The three next* timestamps start at 0, so the first Update fires the jitter, the ground
        /// strike and the afterimage check at once.
        /// </summary>
        private float nextJitter;
        private float nextGhost;
        private float nextGround;
        /// <summary>
        /// Caster position from the previous frame, used for the per-frame horizontal speed.
        /// </summary>
        private Vector3 lastPos;

        private readonly List<LineRenderer> arcs = new List<LineRenderer>();
        private LineRenderer groundArc;
        /// <summary>
        /// The ground arc is enabled only while Time.time is below this value.
        /// </summary>
        private float groundUntil;
        /// <summary>
        /// One 7-point buffer is reused for every line; its Length also sets positionCount, and
        /// each line is set from it right after the Fx.Jagged call for that line.
        /// </summary>
        private readonly Vector3[] pts = new Vector3[7];
        private Light glow;
        private ParticleSystem sparks;

        public static void Begin(YAPYAP.Spell spell, Transform caster, float duration, FMODUnity.EventReference zap)
        {
            GodspeedFx existing;
            // Extends rather than stacks: an effect ending at 10 s stays at 10 when Begin at 8 s
            // passes duration 1, and moves to 13 when it passes duration 5.
            if (Active.TryGetValue(caster, out existing) && existing != null)
            {
                existing.until = Mathf.Max(existing.until, Time.time + duration);
                return;
            }

            var go = new GameObject("MOD_Godspeed");
            var fx = go.AddComponent<GodspeedFx>();
            fx.caster = caster;
            fx.until = Time.time + duration;
            fx.lastPos = caster.position;
            // The effect is registered before Build runs.
            Active[caster] = fx;
            fx.Build();

            // The sound and the opening bolt only play when a new effect is created, not when an
            // existing one is extended.
            Fx.PlaySound(zap, caster.position + Vector3.up);
            // A bolt searing down into the head as the flow starts.
            Fx.Zap(caster.position + Vector3.up * 2.6f, caster.position + Vector3.up);
        }

        private void Build()
        {
            for (var i = 0; i < Arcs; i++)
            {
                var lr = Fx.NewLine(transform, "arc");
                lr.sharedMaterial = Fx.SoftLine;
                lr.positionCount = pts.Length;
                arcs.Add(lr);
            }
            groundArc = Fx.NewLine(transform, "groundArc");
            groundArc.sharedMaterial = Fx.SoftLine;
            groundArc.positionCount = pts.Length;

            var go = new GameObject("glow");
            go.transform.SetParent(transform, false);
            glow = Fx.AddLight(go, Fx.GodspeedBlue, 4.5f);

            sparks = Fx.NewParticles(transform, "sparks", 200, 0.4f);
            // A single burst of 30 sparks at creation; Update adds more later, one at a time.
            for (var i = 0; i < 30; i++)
            {
                Fx.Emit(sparks, caster.position + Vector3.up * Random.Range(0.2f, 1.8f),
                    Random.onUnitSphere * Random.Range(2f, 5f), Random.Range(0.04f, 0.1f),
                    Random.Range(0.2f, 0.5f), Random.value < 0.5f ? Fx.GodspeedBlue : Color.white);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Checked before caster.position is read, so a destroyed caster ends the effect at
            // once.
            if (caster == null)
            {
                Destroy(gameObject);
                return;
            }
            // left goes negative after the end, and fade = clamp01(left / 0.5 + 1): left 0 gives
            // 1, left -0.25 gives 0.5, and any positive left clamps to 1.
            var left = until - Time.time;
            if (left < -0.5f)
            {
                Destroy(gameObject);
                return;
            }
            // Fading out over the half second after the end.
            var fade = Mathf.Clamp01(left / 0.5f + 1f);
            var pos = caster.position;
            // Horizontal speed in units per second from the XZ move this frame. For example, 0.1
            // units in 0.02 s gives 5, which is above the 3.5 afterimage threshold; a near-zero
            // deltaTime yields 0 instead of dividing by it.
            var ability = Time.deltaTime > 1e-4f
                ? new Vector2(pos.x - lastPos.x, pos.z - lastPos.z).magnitude / Time.deltaTime
                : 0f;
            // Updated every frame so the speed always covers one frame only.
            lastPos = pos;

            if (Time.time >= nextJitter)
            {
                // The fixed 0.05 s step allows at most 20 re-shapes per second, whatever the frame
                // rate.
                nextJitter = Time.time + 0.05f;
                // Arcs flicker around the body; endpoints drift randomly.
                foreach (var lr in arcs)
                {
                    // The start point lies between 0.15 and 1.85 above the feet, within 0.45
                    // horizontally; the end point lies 0.35 to 0.8 away in any direction, and the
                    // alpha is scaled by fade.
                    var a = pos + Vector3.up * Random.Range(0.15f, 1.85f) + Flat(Random.insideUnitCircle) * 0.45f;
                    var b = a + Random.onUnitSphere * Random.Range(0.35f, 0.8f);
                    Fx.Jagged(pts, a, b, 0.12f);
                    lr.SetPositions(pts);
                    Fx.SetLine(lr, Random.value < 0.5f ? Fx.GodspeedBlue : Color.white, Random.Range(0.6f, 1f) * fade, Random.Range(0.03f, 0.06f));
                }
            }

            if (Time.time >= nextGround)
            {
                // A random gap of 0.4 to 0.9 s between strikes keeps them irregular.
                nextGround = Time.time + Random.Range(0.4f, 0.9f);
                groundUntil = Time.time + 0.08f;
                // The ground arc strikes out to random points around the caster.
                var a = pos + Vector3.up * Random.Range(0.6f, 1.4f);
                // Normalizing puts the end point on a ring 1 to 2 units out rather than anywhere
                // inside the disk.
                var b = pos + Flat(Random.insideUnitCircle.normalized) * Random.Range(1f, 2f);
                Fx.Jagged(pts, a, b, 0.25f);
                groundArc.SetPositions(pts);
            }
            // The enabled flag and the colour are set every frame, so fade also reaches the ground
            // arc between strikes.
            groundArc.enabled = Time.time < groundUntil;
            Fx.SetLine(groundArc, Color.white, 0.9f * fade, 0.05f);

            if (glow != null)
            {
                glow.transform.position = pos + Vector3.up;
                // Intensity varies between 1.8 and 3.2 each frame before it is scaled by fade.
                glow.intensity = (1.8f + Random.Range(0f, 1.4f)) * fade; // flickers
            }
            // A 60% chance per frame, so the spark rate rises with the frame rate.
            if (sparks != null && Random.value < 0.6f)
            {
                Fx.Emit(sparks, pos + Vector3.up * Random.Range(0.1f, 1.8f) + Flat(Random.insideUnitCircle) * 0.4f,
                    Random.insideUnitSphere * 1.5f, Random.Range(0.03f, 0.08f), Random.Range(0.15f, 0.35f),
                    Random.value < 0.5f ? Fx.GodspeedBlue : Color.white);
            }

            // Afterimages when moving fast.
            if (ability > 3.5f && Time.time >= nextGhost && fade > 0.5f)
            {
                // Throttled to one afterimage per 0.12 s, and only while fade is above 0.5,
                // meaning up to 0.25 s after the end.
                nextGhost = Time.time + 0.12f;
                Fx.Afterimage(caster, pos, new Color(0.55f, 0.8f, 1f), 0.3f, 0.35f, Vector3.zero);
            }
        }

        /// <summary>
        /// Maps a 2D vector onto the horizontal XZ plane, with its y becoming z.
        /// </summary>
        private static Vector3 Flat(Vector2 v) { return new Vector3(v.x, 0f, v.y); }

        private void OnDestroy()
        {
            GodspeedFx fx;
            // The entry is removed only if it still points at this instance, so a newer effect
            // registered under the same caster is not dropped.
            if (caster != null && Active.TryGetValue(caster, out fx) && fx == this) Active.Remove(caster);
        }
    }
}
