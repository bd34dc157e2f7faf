/*
 * Paper-tag ground effects that talk to each other through one static list. KonanSeaFx scatters
 * small paper tags across a circle and grows each one in after a delay that rises with its
 * distance from the center. While a sea is alive it sits in that list. KonanTagFx lifts and spins
 * a single strip until its fuse runs out, then bursts once. The burst calls KonanSeaFx.Blast with
 * the strip's ground point and radius, which hides nearby settled tags in every listed sea and
 * schedules each to grow back. Both Update methods work from the values their Init stores.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The Sea Made of Paper: tags settle around the center, rippling outward from the middle,
    // and fade out with drifting embers as the sea ends. A blast close to a settled tag blows
    // it away in a puff of scraps; it settles again a moment later.
    internal class KonanSeaFx : MonoBehaviour
    {
        /// <summary>
        /// Registry that Blast searches. Each sea adds itself in Init and removes itself in
        /// OnDestroy.
        /// </summary>
        private static readonly List<KonanSeaFx> Live = new List<KonanSeaFx>();

        /// <summary>
        /// Per-tag state. Base is the resting position, Rot the resting orientation the wobble is
        /// applied on, Appear the sea time at which growing starts, and Phase a random offset so
        /// tags do not wobble in step.
        /// </summary>
        private class Tag
        {
            public Transform T;
            public Vector3 Base;
            public Quaternion Rot;
            public float Appear;
            public float Phase;
        }

        private readonly List<Tag> tags = new List<Tag>();
        private readonly List<Material> mats = new List<Material>();
        private ParticleSystem scraps;
        private ParticleSystem embers;
        private Vector3 center;
        /// <summary>
        /// t is seconds since the sea began; budget carries fractional drifting-scrap emissions
        /// from frame to frame.
        /// </summary>
        private float radius, duration, t, budget;

        /// <summary>
        /// Registers the sea, creates three materials it owns and destroys in OnDestroy, builds the
        /// particle systems, then scatters tags.
        /// </summary>
        public void Init(Vector3 center, float radius, float duration)
        {
            this.center = center;
            this.radius = radius;
            this.duration = duration;
            transform.position = center;
            Live.Add(this);

            Material sheet = Fx.Solid(KonanPaper.Sheet, 0.10f);
            Material shade = Fx.Solid(KonanPaper.Shade, 0.08f);
            Material ink = Fx.Solid(KonanPaper.Ink, 0.12f);
            mats.Add(sheet);
            mats.Add(shade);
            mats.Add(ink);
            scraps = KonanPaper.Scraps(transform, "scraps", 400, 0.12f, 0.9f);
            embers = Fx.NewParticles(transform, "embers", 300, -0.05f);

            // Tags at random points inside the circle, each laid on the floor below it.
            int want = Mathf.Clamp(Mathf.RoundToInt(radius * radius * 0.9f), 50, 200);
            // Tag count example: radius 8 gives 57.6, rounded to 58; radius 5 gives 22.5, which
            // rounds to 22 and is raised to 50. Attempts stop at twice the target, so floors that
            // reject many points leave fewer tags and the loop still ends.
            int attempts = 0;
            while (tags.Count < want && attempts++ < want * 2)
            {
                Vector2 inCircle = UnityEngine.Random.insideUnitCircle * radius;
                // The floor is probed from 1.8 above the center's height at a random point in the
                // disc.
                Vector3 ground = Combat.FloorBelow(new Vector3(center.x + inCircle.x,
                    center.y + 1.8f, center.z + inCircle.y));
                if (Mathf.Abs(ground.y - center.y) > 1.6f) continue; // too far above or below the center

                Transform tag = new GameObject("tag").transform;
                tag.SetParent(transform, false);
                Quaternion rot = Quaternion.Euler(UnityEngine.Random.Range(-3f, 3f),
                    UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(-3f, 3f));
                // Lifted 0.015 so the flat tag sits just above the floor surface.
                tag.position = ground + Vector3.up * 0.015f;
                tag.rotation = rot;
                // About three quarters get the sheet colour and the rest shade. About 70% get an
                // ink stroke, and half of those also get a crossbar at a random spot along the
                // length.
                Fx.Part(tag, PrimitiveType.Cube, Vector3.zero,
                    new Vector3(0.13f, 0.008f, 0.34f), Vector3.zero,
                    UnityEngine.Random.value < 0.75f ? sheet : shade);
                if (UnityEngine.Random.value < 0.7f)
                {
                    Fx.Part(tag, PrimitiveType.Cube, new Vector3(0f, 0.005f, 0.01f),
                        new Vector3(0.025f, 0.004f, 0.22f), Vector3.zero, ink);
                    if (UnityEngine.Random.value < 0.5f)
                        Fx.Part(tag, PrimitiveType.Cube, new Vector3(0f, 0.006f,
                            UnityEngine.Random.Range(-0.06f, 0.08f)),
                            new Vector3(0.08f, 0.004f, 0.02f), Vector3.zero, ink);
                }
                // Starts almost invisible; Update grows it once sea time passes Appear.
                tag.localScale = Vector3.one * 0.001f;

                float dist = new Vector2(ground.x - center.x, ground.z - center.z).magnitude;
                // Appear example: a tag at the center starts growing between 0.10 and 0.22 s, one
                // at the rim between 0.85 and 0.97 s, so the sea ripples outward. Phase spans
                // about one full sine cycle.
                tags.Add(new Tag
                {
                    T = tag,
                    Base = tag.position,
                    Rot = rot,
                    Appear = 0.10f + dist / radius * 0.75f + UnityEngine.Random.Range(0f, 0.12f),
                    Phase = UnityEngine.Random.Range(0f, 6.28f)
                });
            }
        }

        // Every settled tag within 60% of the blast radius, in every live sea, blows away in a
        // puff of scraps and settles again after a second or so.
        public static void Blast(Vector3 at, float blastRadius)
        {
            // 0.36 is 0.6 squared, compared against squared distances. blastRadius 2.4 gives 2.07,
            // so tags within 1.44 of the blast are hit.
            float reach = blastRadius * blastRadius * 0.36f;
            foreach (KonanSeaFx sea in Live)
            {
                // Skips entries that Unity reports as destroyed.
                if (sea == null) continue;
                foreach (Tag e in sea.tags)
                {
                    // Tags still growing in, including ones already blown and waiting to return,
                    // are skipped, so overlapping blasts hit a tag only once.
                    if (e.T == null || sea.t < e.Appear) continue;
                    if ((e.Base - at).sqrMagnitude > reach) continue;

                    // The push is horizontal. A tag directly under the blast gets a random
                    // direction, so a zero vector is never normalized.
                    Vector3 away = e.Base - at;
                    away.y = 0f;
                    KonanPaper.Emit(sea.scraps, e.Base + Vector3.up * 0.1f,
                        (away.sqrMagnitude > 0.0001f ? away.normalized
                            : UnityEngine.Random.onUnitSphere) * 4f + Vector3.up * 3f,
                        0.11f, 1.3f, KonanPaper.Sheet);

                    // Reschedules growth 1 to 1.6 s later. Update skips tags whose grow is zero,
                    // so the tiny scale set here holds until then, and the tag then replays its
                    // settle.
                    e.Appear = sea.t + UnityEngine.Random.Range(1.0f, 1.6f);
                    e.T.localScale = Vector3.one * 0.001f;
                }
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            // fade stays 1 until the last 0.8 s, then falls to 0 at duration. For example,
            // duration 6 and t 5.6 give 0.5.
            float fade = Mathf.Clamp01((duration - t) / 0.8f);
            foreach (Tag e in tags)
            {
                if (e.T == null) continue;
                // Each tag grows over 0.25 s from its Appear time.
                float grow = Mathf.Clamp01((t - e.Appear) / 0.25f);
                if (grow <= 0f) continue;
                float settle = 1f - (1f - grow) * (1f - grow); // arrives quickly, then floats to rest
                // Example: grow 0.5 gives settle 0.75, so the tag floats 0.25 × 0.25 = 0.0625
                // above Base and drops to rest as settle reaches 1.
                e.T.position = e.Base + Vector3.up * 0.25f * (1f - settle);
                // Pitch swings up to 4°, shrinking to 40% of that once settled; roll swings a
                // steady 3°.
                e.T.rotation = e.Rot * Quaternion.Euler(
                    Mathf.Sin(t * 5f + e.Phase) * 4f * (0.4f + 0.6f * (1f - settle)), 0f,
                    Mathf.Cos(t * 4f + e.Phase) * 3f);
                // Scale follows settle times fade but never goes below 0.001, so faded tags shrink
                // to near nothing.
                e.T.localScale = Vector3.one * Mathf.Max(0.001f, settle * fade);
                // Embers rise only inside the fade window, at about a 3% chance per tag per frame.
                if (fade < 1f && fade > 0f && UnityEngine.Random.value < 0.03f)
                    Fx.Emit(embers, e.Base + Vector3.up * 0.05f,
                        Vector3.up * UnityEngine.Random.Range(0.4f, 1.2f), 0.06f, 0.8f,
                        Color.Lerp(Fx.FireCore, Fx.FireGlow, UnityEngine.Random.value));
            }
            // Drifting scraps rise from across the disc while the sea lasts.
            budget += Time.deltaTime * 14f * fade;
            // At full fade the budget grows 14 per second. At 60 fps that is about 0.23 per frame,
            // or one scrap every four to five frames. At most 6 are spent per frame, and the
            // remainder carries over.
            int spent = 0;
            while (budget >= 1f && spent++ < 6)
            {
                budget -= 1f;
                Vector2 inCircle = UnityEngine.Random.insideUnitCircle * radius;
                KonanPaper.Emit(scraps, center + new Vector3(inCircle.x, 0.1f, inCircle.y),
                    new Vector3(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(0.5f, 1.4f),
                        UnityEngine.Random.Range(-0.6f, 0.6f)),
                    UnityEngine.Random.Range(0.06f, 0.11f), UnityEngine.Random.Range(1.2f, 2.2f),
                    UnityEngine.Random.value < 0.85f ? KonanPaper.Sheet : KonanPaper.Edge);
            }
            // Lingers 0.3 s after fade reaches zero, then the object goes, taking its tags and
            // particle systems with it.
            if (t >= duration + 0.3f) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Unregistering keeps Blast from reaching a destroyed sea.
            Live.Remove(this);
            foreach (Material m in mats)
                if (m != null) Destroy(m);
        }
    }

    // A Paper Tag rises and spins off the ground, sparking, until its fuse runs out; then it
    // explodes and smoulders briefly before it is gone.
    internal class KonanTagFx : MonoBehaviour
    {
        /// <summary>
        /// at is the ground point, used for both the lift and the sea blast. fuse is the number of
        /// seconds before Blow, and spin is the starting yaw.
        /// </summary>
        private Vector3 at;
        private float fuse, radius, t, spin;
        private bool blown;
        private EventReference sound;
        private Transform strip;
        private Light glow;
        private ParticleSystem sparks, smoke, scraps;
        private readonly List<Material> mats = new List<Material>();

        /// <summary>
        /// Builds a sheet strip with an ink stroke, three particle systems, and an orange light
        /// with a range of at least 3 or twice the radius.
        /// </summary>
        public void Init(Vector3 at, float fuse, float radius, EventReference sound)
        {
            this.at = at;
            this.fuse = fuse;
            this.radius = radius;
            this.sound = sound;
            transform.position = at;

            Material sheet = Fx.Solid(KonanPaper.Sheet, 0.25f);
            Material ink = Fx.Solid(KonanPaper.Ink, 0.4f);
            mats.Add(sheet);
            mats.Add(ink);

            strip = new GameObject("strip").transform;
            strip.SetParent(transform, false);
            strip.position = at + Vector3.up * 0.03f;
            spin = UnityEngine.Random.Range(0f, 360f);
            strip.rotation = Quaternion.Euler(0f, spin, 0f);
            Fx.Part(strip, PrimitiveType.Cube, Vector3.zero, new Vector3(0.14f, 0.008f, 0.36f),
                Vector3.zero, sheet);
            Fx.Part(strip, PrimitiveType.Cube, new Vector3(0f, 0.005f, 0.01f),
                new Vector3(0.026f, 0.004f, 0.24f), Vector3.zero, ink);

            sparks = Fx.NewParticles(transform, "sparks", 160, 0.4f);
            smoke = Fx.NewParticles(transform, "smoke", 80, -0.05f);
            scraps = KonanPaper.Scraps(transform, "scraps", 60, 0.15f, 1f);
            GameObject lg = new GameObject("glow");
            lg.transform.SetParent(transform, false);
            lg.transform.position = at + Vector3.up * 0.3f;
            glow = Fx.AddLight(lg, new Color(1f, 0.55f, 0.18f), Mathf.Max(3f, radius * 2f));
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (!blown)
            {
                // rise goes from 0 to 1 over the fuse and drives the lift, tilt, wobble and glow
                // together.
                float rise = Mathf.Clamp01(t / fuse);
                if (strip != null)
                {
                    strip.position = at + Vector3.up * (0.03f + 0.35f * KonanPaper.Smooth(rise));
                    // Yaw turns 90°/s from its random start. Tilt reaches 20° plus a wobble that
                    // grows with rise.
                    strip.rotation = Quaternion.Euler(Mathf.Sin(t * 30f) * 8f * rise + 20f * rise,
                        spin + t * 90f, Mathf.Cos(t * 26f) * 6f * rise);
                }
                // Sparks come on roughly 85% of frames, from the strip's current position.
                if (UnityEngine.Random.value < 0.85f)
                    Fx.Emit(sparks, (strip != null ? strip.position : at) +
                        UnityEngine.Random.insideUnitSphere * 0.08f, UnityEngine.Random.insideUnitSphere *
                        1.6f + Vector3.up * 1.2f, UnityEngine.Random.Range(0.03f, 0.07f),
                        UnityEngine.Random.Range(0.25f, 0.5f),
                        Color.Lerp(Fx.FireCore, Fx.FireGlow, UnityEngine.Random.value));
                if (glow != null)
                    glow.intensity = (0.8f + Mathf.Sin(t * 40f) * 0.3f) * rise * 2f;
                // Blow sets blown, so this branch and the burst run only once.
                if (t >= fuse) Blow();
                return;
            }
            // Smoulder.
            float age = t - fuse;
            // age counts from the fuse. The glow starts at 5 and falls linearly to 0 at 0.4 s, and
            // the object is destroyed after 2.5 s.
            if (glow != null) glow.intensity = Mathf.Max(0f, 5f * (1f - age / 0.4f));
            if (age > 2.5f) Destroy(gameObject);
        }

        private void Blow()
        {
            blown = true;
            // The explosion centers on the strip's height at the moment of the fuse, or 0.35 above
            // ground without a strip.
            Vector3 point = (strip != null ? strip.position : at + Vector3.up * 0.35f);
            if (strip != null) strip.gameObject.SetActive(false); // the strip cannot outlive its own fuse

            // The game's own explosion burst, when it is available.
            try
            {
                // Any exception from the game's VFX spawn is caught, so the particles below still
                // play.
                if (GameParts.ExplosionVfx != null && VfxManager.Instance != null)
                    VfxManager.Instance.SpawnVfx(GameParts.ExplosionVfx, point, Quaternion.identity, null, 4f);
            }
            catch (Exception) { }

            // Spark fountain, a rolling cloud of smoke and flying scraps.
            float grow = radius;
            // Speeds scale by radius / 2.4: radius 2.4 keeps the listed 2 to 6, while 4.8 doubles
            // them. Taking the absolute y sends sparks into the upper hemisphere.
            for (int i = 0; i < 26; i++)
            {
                Vector3 d = UnityEngine.Random.onUnitSphere;
                d.y = Mathf.Abs(d.y);
                Fx.Emit(sparks, point + d * 0.1f, d * UnityEngine.Random.Range(2f, 6f) * (grow / 2.4f),
                    UnityEngine.Random.Range(0.1f, 0.25f), UnityEngine.Random.Range(0.25f, 0.55f),
                    Color.Lerp(Fx.FireCore, Fx.FireGlow, UnityEngine.Random.value));
            }
            for (int i = 0; i < 12; i++)
            {
                Vector3 d = UnityEngine.Random.onUnitSphere;
                // Smoke spreads flatter, with upward motion damped to 70%. Its sizes also scale
                // with radius.
                d.y = Mathf.Abs(d.y) * 0.7f;
                Fx.Emit(smoke, point + d * 0.2f, d * UnityEngine.Random.Range(0.8f, 2f) * (grow / 2.4f),
                    UnityEngine.Random.Range(0.5f, 0.9f) * (grow / 2.4f),
                    UnityEngine.Random.Range(0.9f, 1.6f), new Color(0.35f, 0.33f, 0.31f, 0.6f));
            }
            for (int i = 0; i < 10; i++)
                KonanPaper.Emit(scraps, point, UnityEngine.Random.insideUnitSphere * 4.5f + Vector3.up * 2.5f,
                    UnityEngine.Random.Range(0.07f, 0.13f), UnityEngine.Random.Range(1f, 1.8f),
                    UnityEngine.Random.value < 0.8f ? KonanPaper.Sheet : KonanPaper.Ink);

            // Sound and shake come from the raised burst point; the sea blast below measures from
            // the ground point instead.
            Fx.PlayQuiet(sound, point, 0.45f);
            Fx.Shake(point, 9f, 0.12f);
            // Nearby tags of any paper sea are blown away.
            KonanSeaFx.Blast(at, grow);
        }

        private void OnDestroy()
        {
            // Releases the two materials Init created.
            foreach (Material m in mats)
                if (m != null) Destroy(m);
        }
    }
}
