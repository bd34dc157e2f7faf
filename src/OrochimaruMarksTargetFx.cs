/*
 * Plays dark flames around a target found by a numeric id, with periodic eruptions, a decaying
 * light and an impact sound. Begin either extends a live effect for that id or creates a
 * GameObject holding a flame particle system whose particles shrink to 30% over their lifetime,
 * plus a child light, and registers it by id. Update looks the target up until found, resamples
 * its bounds every half second, emits flames over them between start and until, and fires a Burst
 * once per interval after the first second. The object destroys itself once a target it had found
 * is gone, the NPC is killed, or a second past until.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class OrochimaruMarksTargetFx : MonoBehaviour
    {
        /// <summary>
        /// One effect per id; OnDestroy drops the entry only if it still points to that instance.
        /// </summary>
        private static readonly Dictionary<uint, OrochimaruMarksTargetFx> Active = new Dictionary<uint, OrochimaruMarksTargetFx>();

        public static void Begin(uint id, Vector3 at, float seconds, float interval, float delay, FMODUnity.EventReference impact)
        {
            OrochimaruMarksTargetFx existing;
            if (Active.TryGetValue(id, out existing) && existing != null)
            {
                // Only lengthens the effect; delay, position, interval and sound of the new call
                // are ignored.
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                return;
            }

            var go = new GameObject("MOD_CurseFlames");
            var fx = go.AddComponent<OrochimaruMarksTargetFx>();
            fx.id = id;
            fx.fallback = at;
            // start is offset by delay but until is not, so a delay shortens the time flames are
            // emitted.
            fx.start = Time.time + delay;
            fx.until = Time.time + seconds;
            // Interval is floored at 0.3 seconds.
            fx.interval = Mathf.Max(0.3f, interval);
            fx.impact = impact;
            fx.flames = Fx.NewParticles(go.transform, "flames", 500, -0.3f);
            var fade = fx.flames.sizeOverLifetime;
            fade.enabled = true;
            fade.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.3f));

            var flareGo = new GameObject("flare");
            flareGo.transform.SetParent(go.transform, false);
            fx.flare = Fx.AddLight(flareGo, Fx.OrochimaruCurseGlow, 5f);
            Active[id] = fx;
        }

        private uint id;
        private Transform target;
        /// <summary>
        /// Before the target is first found, a missing target keeps the effect burning at the
        /// fallback position; after that, losing it ends the effect.
        /// </summary>
        private bool sawTarget;
        private Vector3 fallback;
        private Vector3 offset;
        /// <summary>
        /// Half-size used until real bounds are sampled, and whenever there is no target.
        /// </summary>
        private Vector3 extents = Vector3.one * 0.5f;
        private float nextBounds;
        private float start;
        private float until;
        private float interval;
        private int bursts;
        private FMODUnity.EventReference impact;
        private ParticleSystem flames;
        private Light flare;
        private float acc;

        private void Update()
        {
            float dt = Time.deltaTime;
            if (target == null)
            {
                target = OrochimaruTarget.Find(id);
                if (target == null && sawTarget)
                {
                    Destroy(gameObject);
                    return;
                }
            }
            if (target != null)
            {
                sawTarget = true;
            }
            NpcBehaviour npc = target != null ? target.GetComponent<NpcBehaviour>() : null;
            if (Time.time >= until + 1f || (npc != null && npc.IsKilled))
            {
                Destroy(gameObject);
                return;
            }

            if (target != null && Time.time >= nextBounds)
            {
                nextBounds = Time.time + 0.5f;
                Bounds b = Transmute.BoundsOf(target.gameObject);
                offset = b.center - target.position;
                // Each axis of extents is at least 0.2.
                extents = Vector3.Max(b.extents, Vector3.one * 0.2f);
            }
            Vector3 c = target != null ? target.position + offset : fallback;
            if (flare != null)
            {
                flare.transform.position = c;
                // The light drops by 8 per second, so from 5 after a burst it reaches zero in
                // 0.625 seconds.
                flare.intensity = Mathf.Max(0f, flare.intensity - dt * 8f);
            }
            // The object lives a second past until so the light and existing particles can finish,
            // but new flames stop at until.
            if (Time.time >= until || Time.time < start)
            {
                return;
            }
            // About 30 flames per second; the fractional part carries to the next frame.
            acc += dt * 30f;
            int n = (int)acc;
            acc -= n;
            for (int k = 0; k < n; k++)
            {
                // Spawn points lie on an ellipsoid at 90% of the target's bounds.
                Vector3 p = c + Vector3.Scale(Random.onUnitSphere, extents) * 0.9f;
                Fx.Emit(flames, p, Vector3.up * Random.Range(0.5f, 1.5f) + Random.insideUnitSphere * 0.2f,
                    Random.Range(0.12f, 0.3f), Random.Range(0.4f, 0.8f),
                    Random.value < 0.75f ? new Color(0.04f, 0.02f, 0.05f, 0.9f) : new Color(0.32f, 0.06f, 0.45f, 0.85f));
            }
            // After the first second, the flames erupt once per interval.
            if (Time.time >= start + 1f + bursts * interval)
            {
                // At most one burst per frame; with start 2 and interval 0.5, bursts fall due at
                // 3, 3.5, 4 and so on.
                bursts++;
                Burst(c);
            }
        }

        private void Burst(Vector3 c)
        {
            for (int i = 0; i < 40; i++)
            {
                Vector3 dir = Random.onUnitSphere;
                // Folding y keeps burst directions in the upper hemisphere.
                dir.y = Mathf.Abs(dir.y);
                Fx.Emit(flames, c + Vector3.Scale(Random.onUnitSphere, extents) * 0.6f, dir * Random.Range(2f, 4.5f),
                    Random.Range(0.2f, 0.45f), Random.Range(0.35f, 0.6f),
                    Random.value < 0.6f ? new Color(0.04f, 0.02f, 0.05f, 0.95f) : Fx.OrochimaruCurseGlow);
            }
            if (flare != null)
            {
                // Resets the light to full so it flashes and then decays in Update.
                flare.intensity = 5f;
            }
            Fx.PlayQuiet(impact, c, 0.7f);
            Fx.Shake(c, 8f, 0.12f);
        }

        private void OnDestroy()
        {
            OrochimaruMarksTargetFx self;
            if (Active.TryGetValue(id, out self) && self == this)
            {
                Active.Remove(id);
            }
        }
    }
}
