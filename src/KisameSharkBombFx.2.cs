/*
 * Flies a shark built from water along an arc from one point to another, then bursts it into a
 * splash at the target. Init builds the shark, recolours it with three materials it creates, and
 * sets up drop and mist particles and a light. Update moves the shark over `travel` seconds until
 * the path parameter reaches 1, then calls Burst once. After the burst, the light fades and the
 * object destroys itself 1.8 s after `travel`. OnDestroy frees the materials Init created.
 */
using UnityEngine;

namespace JujutsuWand
{
    // K$her own ability: a shark made of water leaves her in a splash, rides a shallow arc
    // to the target and bursts there into spray, mist and, if there is floor below, a pool.
    internal class KisameSharkBombFx : MonoBehaviour
    {
        private Vector3 from;
        private Vector3 to;
        private float travel;
        private float radius;
        private float size;
        private float t;
        private bool burst;
        private FMODUnity.EventReference impact;

        private DagonCreature shark;
        private Material water;
        private Material foam;
        private Material eye;
        private ParticleSystem drops;
        private ParticleSystem mist;
        private Light glow;

        public void Init(Vector3 from, Vector3 to, float travel, float radius,
                         FMODUnity.EventReference impact)
        {
            this.from = from;
            this.to = to;
            this.travel = travel;
            this.radius = radius;
            this.impact = impact;
            // with the root at the origin, child positions given in world space line up with the
            // path points.
            transform.position = Vector3.zero;
            // radius 4 gives size 2.4. Any radius below 1 gives the minimum 1.5, and any radius
            // above about 6.7 gives the maximum 3.2.
            size = Mathf.Clamp(1.2f + radius * 0.3f, 1.5f, 3.2f);

            water = Fx.Tinted(KisameLook.Water);
            foam = Fx.Tinted(KisameLook.Foam);
            eye = Fx.Tinted(new Color(0.03f, 0.14f, 0.36f, 0.9f));
            shark = DagonCreature.Build(transform, DagonKind.Shark, size, true, 0);
            KisameLook.Rewater(shark.Root, water, foam, eye);
            drops = Fx.DagonDroplets(transform, 700);
            mist = Fx.NewParticles(transform, "mist", 160, -0.02f);

            GameObject lg = new GameObject("glow");
            lg.transform.SetParent(transform, false);
            lg.transform.position = from;
            glow = Fx.AddLight(lg, new Color(0.4f, 0.75f, 1f), 4f);
            Fx.DagonSplash(drops, from, 0.7f, Dir() * 2f);
            Place(0f);
        }

        private Vector3 Dir()
        {
            Vector3 d = to - from;
            return d.sqrMagnitude > 0.0001f ? d.normalized : Vector3.forward;
        }

        // a straight line lifted into a shallow arc, higher the longer the leg
        private Vector3 PathAt(float k)
        {
            // a 10 m leg peaks 0.8 m above the straight line at the midpoint. The 1.4 m cap is
            // reached at 17.5 m.
            float arc = Mathf.Min(1.4f, Vector3.Distance(from, to) * 0.08f);
            return Vector3.Lerp(from, to, k) + Vector3.up * Mathf.Sin(k * Mathf.PI) * arc;
        }

        private void Place(float k)
        {
            if (shark == null || shark.Root == null)
                return;
            Vector3 p = PathAt(k);
            // heading comes from a point 2% further along the path. At k = 1 both points are the
            // same, so it falls back to the straight direction.
            Vector3 ahead = PathAt(Mathf.Min(1f, k + 0.02f)) - p;
            if (ahead.sqrMagnitude < 1e-6f)
                ahead = Dir();
            // the shark grows from 35% to full size over the first 0.18 s.
            shark.Root.localScale = Vector3.one * size * Mathf.Lerp(0.35f, 1f, Mathf.Clamp01(t / 0.18f));
            Quaternion rot = Quaternion.LookRotation(ahead.normalized)
                * Quaternion.Euler(0f, 0f, Mathf.Sin(t * 9f) * 8f);
            shark.PlaceMouth(p, rot);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            if (!burst)
            {
                // a travel of zero makes k equal 1 on the first frame, so the shark bursts at
                // once.
                float k = Mathf.Clamp01(t / travel);
                Place(k);
                if (shark != null)
                {
                    shark.Swim(t, 1f);
                    // the jaw starts opening at 55% of the way and is fully open at 85%.
                    shark.SetJaw(Mathf.Clamp01((k - 0.55f) / 0.3f));
                    // the trail comes from 0.4·size behind the shark's root.
                    Vector3 stern = shark.Root.position - shark.Root.forward * size * 0.4f;
                    if (UnityEngine.Random.value < 0.9f)
                    {
                        Color c = UnityEngine.Random.value < 0.6f ? Fx.DagonWater : Fx.DagonFoam;
                        c.a = 0.85f;
                        Fx.Emit(drops, stern + UnityEngine.Random.insideUnitSphere * 0.2f * size,
                            -shark.Root.forward * UnityEngine.Random.Range(0.5f, 2f) + UnityEngine.Random.insideUnitSphere + Vector3.down * 0.5f,
                            UnityEngine.Random.Range(0.04f, 0.1f), UnityEngine.Random.Range(0.3f, 0.6f), c);
                    }
                    if (UnityEngine.Random.value < 0.3f)
                        Fx.Emit(mist, stern, UnityEngine.Random.insideUnitSphere * 0.4f,
                            UnityEngine.Random.Range(0.3f, 0.6f), UnityEngine.Random.Range(0.4f, 0.8f),
                            new Color(0.85f, 0.95f, 1f, 0.25f));
                    if (glow != null)
                    {
                        glow.transform.position = shark.Root.position;
                        glow.intensity = 1.6f;
                    }
                }
                if (k >= 1f)
                    Burst();
                return;
            }
            if (glow != null)
                glow.intensity = Mathf.Max(0f, glow.intensity - dt * 8f);
            if (t > travel + 1.8f)
                Destroy(gameObject);
        }

        // the shark vanishes into spray and mist where it lands
        private void Burst()
        {
            burst = true;
            if (shark != null && shark.Root != null)
                shark.Root.gameObject.SetActive(false);

            // radius 5 gives an arc of 2, so the splashes are 3.2 and 2.2. Both splash sizes are
            // capped at 4.
            float arc = Mathf.Clamp(radius / 2.5f, 0.6f, 3f);
            Fx.DagonSplash(drops, to, Mathf.Min(4f, 1.6f * arc), Vector3.up * 1.5f);
            Fx.DagonSplash(drops, to + Vector3.up * 0.3f, Mathf.Min(4f, 1.1f * arc), Dir() * 2f);
            for (int i = 0; i < 14; i++)
                Fx.Emit(mist, to + UnityEngine.Random.insideUnitSphere * radius * 0.4f,
                    UnityEngine.Random.insideUnitSphere * 1.5f + Vector3.up * 0.6f,
                    UnityEngine.Random.Range(0.6f, 1.4f) * arc, UnityEngine.Random.Range(0.6f, 1.2f),
                    new Color(0.85f, 0.95f, 1f, 0.35f));

            // opens from the floor under the landing spot$and only when there is a floor
            // within reach of it, so a line that broke in midair doesn't go and swallow
            // whatever is under that point
            Vector3 top = to + Vector3.up * 0.5f;
            Vector3 floor = Combat.FloorBelow(top, null, 3f);
            // the pool opens only if the floor is more than 5 cm below the probe start and within
            // 2.5 m of the target.
            if (floor.y < top.y - 0.05f && to.y - floor.y < 2.5f)
                DagonPool.Open(floor, Mathf.Clamp(radius * 0.5f, 0.8f, 3f), 1.6f);

            if (glow != null)
            {
                glow.transform.position = to;
                glow.range = radius * 2.5f;
                // the flash starts at 5 and fades by 8 per second in Update, so it is dark after
                // about 0.6 s.
                glow.intensity = 5f;
            }
            Fx.PlaySound(impact, to);
            Fx.Shake(to, radius + 8f, 0.35f);
        }

        private void OnDestroy()
        {
            // these three materials come from Fx.Tinted in Init, so they are destroyed here along
            // with the effect.
            if (water != null) Destroy(water);
            if (foam != null) Destroy(foam);
            if (eye != null) Destroy(eye);
        }
    }
}
