/*
 * Animates a one-off shark projectile. Init builds a shark model recoloured as water and foam,
 * droplet and mist particle systems and a light, and Update then moves the shark along an arc from
 * the start to the target over travel seconds, trailing a wake. When the arc completes, Burst
 * hides the shark, throws splashes and mist, opens a pool if ground lies just under the target,
 * plays the impact sound and shakes the area. The light then fades and the object destroys itself,
 * and OnDestroy destroys the three tinted materials.
 */
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Kisame's shark-bomb: a watery shark pelts along a high arc, jaws
    // opening, before detonating in a giant soaking splash that opens a
    // water pool. It's just a visual (no collider).
    internal class KisameSharkBombFx : MonoBehaviour
    {
        private FMODUnity.EventReference impact;
        private Vector3 from, to;
        private float travel, radius, size;
        private float t;
        private bool burst;
        private DagonCreature shark;
        private Material water;
        private Material foam;
        private Material eye;
        private ParticleSystem drops;
        private ParticleSystem mist;
        private Light glow;

        public void Init(Vector3 from, Vector3 to, float travel, float radius, FMODUnity.EventReference impact)
        {
            this.from = from;
            this.to = to;
            this.travel = travel;
            this.radius = radius;
            this.impact = impact;
            // The root sits at the origin because the path, light and emission points are all
            // given as world positions.
            transform.position = Vector3.zero;

            // Radius 2.5 gives 1.95; radius 1 or less gives the floor of 1.5, radius about 6.7 or
            // more the cap of 3.2.
            size = Mathf.Clamp(1.2f + radius * 0.3f, 1.5f, 3.2f);
            water = Fx.Tinted(KisameLook.Water);
            foam = Fx.Tinted(KisameLook.Foam);
            eye = Fx.Tinted(new Color(0.03f, 0.14f, 0.36f, 0.90f));
            shark = DagonCreature.Build(transform, DagonKind.Shark, size, true, 0);
            KisameLook.Rewater(shark.Root, water, foam, eye);
            drops = Fx.DagonDroplets(transform, 700);
            mist = Fx.NewParticles(transform, "mist", 160, -0.02f);
            GameObject g = new GameObject("glow");
            g.transform.SetParent(transform, false);
            g.transform.position = from;
            glow = Fx.AddLight(g, new Color(0.4f, 0.75f, 1f), 4f);

            Fx.DagonSplash(drops, from, 0.7f, Dir() * 2f); // launch plume
            Place(0f);
        }

        private Vector3 Dir()
        {
            Vector3 d = to - from;
            // Start and target within 0.01 of each other fall back to world forward instead of
            // normalizing a near-zero vector.
            return d.sqrMagnitude > 0.0001f ? d.normalized : Vector3.forward;
        }

        // the shark flies a high shallow arc to its mark
        private Vector3 PathAt(float k)
        {
            // The rise peaks at the midpoint: a 10-unit throw lifts 0.8, and throws past 17.5
            // units cap at 1.4.
            float lift = Mathf.Min(1.4f, Vector3.Distance(from, to) * 0.08f);
            return Vector3.Lerp(from, to, k) + Vector3.up * Mathf.Sin(k * Mathf.PI) * lift;
        }

        private void Place(float k)
        {
            if (shark == null || shark.Root == null) return;
            Vector3 p = PathAt(k);
            // Facing comes from a point 0.02 further along the path; at k = 1 that point clamps
            // onto p itself, so the check below falls back to Dir().
            Vector3 ahead = PathAt(Mathf.Min(1f, k + 0.02f)) - p;
            if (ahead.sqrMagnitude < 1e-6f) ahead = Dir();
            // The shark swells from 35% to full size over its first 0.18 seconds while the roll
            // wobbles by up to 8 degrees.
            shark.Root.localScale = Vector3.one * size * Mathf.Lerp(0.35f, 1f, Mathf.Clamp01(t / 0.18f));
            Quaternion face = Quaternion.LookRotation(ahead.normalized) * Quaternion.Euler(0f, 0f, Mathf.Sin(t * 9f) * 8f);
            shark.PlaceMouth(p, face);
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;

            if (!burst)
            {
                // Update divides by travel, so Init must run first; a travel of zero makes k 1 on
                // the first frame and the shark bursts at once.
                float k = Mathf.Clamp01(t / travel);
                Place(k);
                if (shark != null)
                {
                    shark.Swim(t, 1f);
                    // The jaw stays shut until 55% of the flight and is fully open at 85%.
                    shark.SetJaw(Mathf.Clamp01((k - 0.55f) / 0.3f));
                    Vector3 wake = shark.Root.position - shark.Root.forward * size * 0.4f;
                    if (Random.value < 0.9f)
                    {
                        Color dc = Random.value < 0.6f ? Fx.DagonWater : Fx.DagonFoam;
                        dc.a = 0.85f;
                        Fx.Emit(drops, wake + Random.insideUnitSphere * 0.2f * size,
                            -shark.Root.forward * Random.Range(0.5f, 2f) + Random.insideUnitSphere + Vector3.down * 0.5f,
                            Random.Range(0.04f, 0.1f), Random.Range(0.3f, 0.6f), dc);
                    }
                    if (Random.value < 0.3f)
                        Fx.Emit(mist, wake, Random.insideUnitSphere * 0.4f, Random.Range(0.3f, 0.6f), Random.Range(0.4f, 0.8f), new Color(0.85f, 0.95f, 1f, 0.25f));
                    if (glow != null) { glow.transform.position = shark.Root.position; glow.intensity = 1.6f; }
                }
                if (k >= 1f) Burst();
                return;
            }

            // From the burst's intensity of 5 the light is dark after about 0.63 seconds; the
            // object itself lives 1.8 seconds past arrival.
            if (glow != null) glow.intensity = Mathf.Max(0f, glow.intensity - dt * 8f);
            if (t > travel + 1.8f) Destroy(gameObject);
        }

        private void Burst()
        {
            burst = true;
            if (shark != null && shark.Root != null) shark.Root.gameObject.SetActive(false);

            // Radius 5 gives power 2, so the two splashes are 3.2 and 2.2; both sizes cap at 4.
            float power = Mathf.Clamp(radius / 2.5f, 0.6f, 3f);
            Fx.DagonSplash(drops, to, Mathf.Min(4f, 1.6f * power), Vector3.up * 1.5f);
            Fx.DagonSplash(drops, to + Vector3.up * 0.3f, Mathf.Min(4f, 1.1f * power), Dir() * 2f);
            for (int i = 0; i < 14; i++)
                Fx.Emit(mist, to + Random.insideUnitSphere * radius * 0.4f, Random.insideUnitSphere * 1.5f + Vector3.up * 0.6f,
                    Random.Range(0.6f, 1.4f) * power, Random.Range(0.6f, 1.2f), new Color(0.85f, 0.95f, 1f, 0.35f));
            // a pool opens only where the ground is actually there
            Vector3 surf = to + Vector3.up * 0.5f;
            Vector3 floor = Combat.FloorBelow(surf, null, 3f);
            // The floor must lie more than 0.05 below the probe start and the target at most 2.5
            // above it; a target at 1 over a floor at 0 opens a pool, one at 3 does not.
            if (floor.y < surf.y - 0.05f && to.y - floor.y < 2.5f)
                DagonPool.Open(floor, Mathf.Clamp(radius * 0.5f, 0.8f, 3f), 1.6f);
            if (glow != null) { glow.transform.position = to; glow.range = radius * 2.5f; glow.intensity = 5f; }
            Fx.PlaySound(impact, to);
            Fx.Shake(to, radius + 8f, 0.35f);
        }

        private void OnDestroy()
        {
            // These are the three materials Init got from Fx.Tinted for the shark's water, foam
            // and eye.
            if (water != null) Destroy(water);
            if (foam != null) Destroy(foam);
            if (eye != null) Destroy(eye);
        }
    }
}
