using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // Draws a synchronised route as a living thing, in one of several styles:
    // style 0: a golden ribbon that traces itself out while sparks run along it, with a spinning beacon at the end;
    // style 1: sugar flowers bloom along it; style 3: a pack of spiders scuttles along it;
    // any other style: a light drifts along the route. All are cosmetic on the client
    // (no sync needed beyond the synchronised points)
    internal class HermioneRouteFx : MonoBehaviour
    {
        /// <summary>
        /// One effect per route id. A later Begin with the same id replaces the earlier effect, and
        /// Point looks routes up here.
        /// </summary>
        private static readonly Dictionary<int, HermioneRouteFx> Active = new Dictionary<int, HermioneRouteFx>();
        public static readonly Color Gold = new Color(1f, 0.85f, 0.4f, 1f);
        public static readonly Color GoldPale = new Color(1f, 0.96f, 0.78f, 1f);

        private int id;
        private Vector3[] pts;
        private int got;
        private float seconds, t;
        private int style;
        private bool built;
        private LineRenderer line, glow;
        private ParticleSystem sparks;
        private Transform beacon;
        // style 1 (bloom): flower plants rooted along the path, each with its own delay
        private readonly List<Transform> flowers = new List<Transform>();
        // style 3 (running): a pack of spiders runs along the path
        // other styles: a light drifts slowly along the route
        private Transform orb;
        private Light orbLight;
        private float orbDist;
        private float[] cum;
        private readonly List<Material> owned = new List<Material>();

        public static void Begin(int id, int count, float seconds, int style)
        {
            // Routes need 2 to 200 points. Begin only sizes the buffer; the points arrive through
            // Point, and Build runs once enough have come in.
            if (Fx.LineMaterial == null || count < 2 || count > 200) return;
            // The old effect is destroyed at the end of the frame. Its OnDestroy removes the entry
            // only if the entry still maps to itself, so the new entry set below survives.
            if (Active.TryGetValue(id, out var old) && old != null) Object.Destroy(old.gameObject);
            var o = new GameObject("MOD_W10Route");
            var r = o.AddComponent<HermioneRouteFx>();
            r.id = id;
            r.pts = new Vector3[count];
            // Lifetime is held to between 1 and 120 seconds.
            r.seconds = Mathf.Clamp(seconds, 1f, 120f);
            r.style = style;
            Active[id] = r;
            // A round start or end destroys the effect; OnDestroy unsubscribes both handlers.
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        public static void Point(int id, int index, Vector3 p)
        {
            // Points that arrive after Build are ignored.
            if (!Active.TryGetValue(id, out var r) || r == null || r.built) return;
            if (index < 0 || index >= r.pts.Length) return;
            r.pts[index] = p;
            // got counts accepted calls, not distinct indices, and Build fires when the count
            // reaches the buffer length.
            r.got++;
            if (r.got >= r.pts.Length) r.Build();
        }

        private void Stop()
        {
            // Unity's overloaded null check skips a component that is already destroyed.
            if (this != null) Object.Destroy(gameObject);
        }

        private void Build()
        {
            built = true;
            t = 0f;
            // cum[i] is the path length from the first point to point i. For example, points
            // (0,0,0), (3,0,0), (3,4,0) give 0, 3, 7. At and Update rely on this.
            cum = new float[pts.Length];
            for (int i = 1; i < pts.Length; i++) cum[i] = cum[i - 1] + Vector3.Distance(pts[i - 1], pts[i]);
            if (style == 0)
            {
                line = Fx.NewLine(transform, "line");
                line.positionCount = pts.Length;
                glow = Fx.NewLine(transform, "glow");
                glow.sharedMaterial = Fx.SoftLine;
                glow.positionCount = pts.Length;
                for (int i = 0; i < pts.Length; i++)
                {
                    // Both lines share the same lifted positions; only their material, colour and
                    // width differ.
                    line.SetPosition(i, pts[i] + Vector3.up * 0.15f);
                    glow.SetPosition(i, pts[i] + Vector3.up * 0.15f);
                }

                sparks = Fx.NewParticles(transform, "sparks", 200, -0.1f);
                beacon = new GameObject("beacon").transform;
                beacon.SetParent(transform, false);
                beacon.position = pts[pts.Length - 1];
                // a tiny lighthouse: pale pillar + bright core
                var pillar = Fx.Tinted(new Color(Gold.r, Gold.g, Gold.b, 0.35f));
                owned.Add(pillar);
                Fx.Part(beacon, PrimitiveType.Cylinder, Vector3.up * 2.5f, new Vector3(0.5f, 2.5f, 0.5f), Vector3.zero, pillar);
                var core = Fx.Solid(GoldPale, 3f);
                owned.Add(core);
                Fx.Part(beacon, PrimitiveType.Sphere, Vector3.up * 0.4f, Vector3.one * 0.35f, Vector3.zero, core);
            }
            else if (style == 1)
            {
                // sugar flowers: two per marker, one on each side of the road
                var stem = Fx.Solid(new Color(0.25f, 0.6f, 0.25f, 1f), 0.1f);
                var pinkp = Fx.Solid(new Color(1f, 0.6f, 0.78f, 1f), 0.5f);
                var cream = Fx.Solid(new Color(1f, 0.92f, 0.5f, 1f), 0.5f);
                var core = Fx.Solid(new Color(1f, 0.85f, 0.2f, 1f), 1f);
                owned.Add(stem);
                owned.Add(pinkp);
                owned.Add(cream);
                owned.Add(core);
                for (int i = 0; i < pts.Length; i++)
                {
                    for (int side = 0; side < 2; side++)
                    {
                        // a flower starts at zero scale and grows in later, marker by marker,
                        // so the bloom visibly walks down the road instead of popping in
                        Vector3 side3 = Vector3.Cross(Vector3.up, (pts[Mathf.Min(i + 1, pts.Length - 1)] - pts[Mathf.Max(0, i - 1)]).normalized);
                        var f = new GameObject("flower").transform;
                        f.SetParent(transform, false);
                        f.position = pts[i] + side3 * (side == 0 ? 0.35f : -0.35f) * UnityEngine.Random.Range(0.6f, 1.2f);
                        f.rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
                        f.localScale = Vector3.zero;
                        Fx.Part(f, PrimitiveType.Cylinder, Vector3.up * 0.12f, new Vector3(0.025f, 0.12f, 0.025f), Vector3.zero, stem);
                        // Colour alternates with (i + side), so each pair has one pink and one
                        // cream, and neighbouring markers swap the order.
                        var petal = ((i + side) % 2 == 0) ? pinkp : cream;
                        for (int p = 0; p < 5; p++)
                            Fx.Part(f, PrimitiveType.Sphere, Vector3.up * 0.25f + Quaternion.Euler(0f, p * 72f, 0f) * Vector3.forward * 0.07f,
                                new Vector3(0.07f, 0.025f, 0.11f), new Vector3(0f, p * 72f, 0f), petal);
                        Fx.Part(f, PrimitiveType.Sphere, Vector3.up * 0.26f, Vector3.one * 0.05f, Vector3.zero, core);
                        flowers.Add(f);
                    }
                }
            }
            else if (style == 3)
            {
                // a pack of spiders: small dark bodies with a glowing back, perched almost on the ground,
                // legs out to the sides; Update sends them snaking along the path,
                // one after another, with a fresh offset per spider
                var dark = Fx.Solid(new Color(0.08f, 0.07f, 0.06f, 1f), 0.05f);
                var eyes = Fx.Solid(new Color(0.75f, 1f, 0.55f, 1f), 2.5f);
                owned.Add(dark);
                owned.Add(eyes);
                // Nine spiders are kept in the flowers list, which Update reads for style 3.
                for (int i = 0; i < 9; i++)
                {
                    var root = new GameObject("spider").transform;
                    root.SetParent(transform, false);
                    root.position = pts[0];
                    var body = new GameObject("body").transform;
                    body.SetParent(root, false);
                    Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.07f, 0.05f), new Vector3(0.09f, 0.07f, 0.09f), Vector3.zero, dark);
                    Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.09f, -0.07f), new Vector3(0.13f, 0.1f, 0.15f), Vector3.zero, eyes);
                    for (int side = -1; side <= 1; side += 2)
                        for (int leg = 0; leg < 4; leg++)
                            Fx.Part(body, PrimitiveType.Cube,
                                new Vector3(side * 0.08f, 0.05f, 0.08f - leg * 0.05f),
                                new Vector3(0.14f, 0.012f, 0.012f), new Vector3(0f, side * (leg * 18f - 25f), side * -25f), dark);
                    flowers.Add(root);
                }
            }
            else
            {
                // one light, travelling the path, lighting each stretch as it passes
                orb = new GameObject("orb").transform;
                orb.SetParent(transform, false);
                orb.position = pts[0] + Vector3.up * 1.3f;
                var ball = Fx.Solid(new Color(1f, 0.95f, 0.8f, 1f), 4f);
                owned.Add(ball);
                Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.22f, Vector3.zero, ball);
                var halo = Fx.Tinted(new Color(1f, 0.9f, 0.6f, 0.25f));
                owned.Add(halo);
                Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.5f, Vector3.zero, halo);
                // the light source: a real point Light on the orb
                orbLight = orb.gameObject.AddComponent<Light>();
                orbLight.type = LightType.Point;
                orbLight.range = 6f;
                orbLight.intensity = 2.5f;
                orbLight.color = new Color(1f, 0.92f, 0.7f);
                sparks = Fx.NewParticles(transform, "sparks", 120, -0.05f);
            }
        }

        /// <summary>
        /// Maps a distance along the path to a point, clamped to the two ends. With cum 0, 3, 7,
        /// At(5) is halfway along the second segment. A zero-length segment yields its end point.
        /// </summary>
        private Vector3 At(float dist)
        {
            if (dist <= 0f) return pts[0];
            for (int i = 1; i < pts.Length; i++)
                if (cum[i] >= dist)
                {
                    float seg = cum[i] - cum[i - 1];
                    return Vector3.Lerp(pts[i - 1], pts[i], seg > 0.0001f ? (dist - cum[i - 1]) / seg : 1f);
                }

            return pts[pts.Length - 1];
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (!built)
            {
                // An effect whose points never all arrive removes itself after 5 seconds.
                if (t > 5f) Object.Destroy(gameObject); // points never came — don't leave an orphan
                return;
            }

            if (t > seconds)
            {
                Object.Destroy(gameObject);
                return;
            }

            // fade stays at 1 until the last 1.5 seconds, then falls to 0. With seconds 10 and t
            // 9.25, it is 0.5.
            float fade = Mathf.Clamp01((seconds - t) / 1.5f);
            float total = cum[cum.Length - 1];

            if (style == 0)
            {
                // the line draws itself in over ~1.2s, then the sparks take over
                float grow = Mathf.Clamp01(t / 1.2f);
                // A line needs at least two positions. With 20 points at t 0.6, grow is 0.5 and 10
                // positions show.
                int shown = Mathf.Max(2, Mathf.CeilToInt(pts.Length * grow));
                line.positionCount = shown;
                glow.positionCount = shown;
                for (int i = 0; i < shown; i++)
                {
                    line.SetPosition(i, pts[i] + Vector3.up * 0.15f);
                    glow.SetPosition(i, pts[i] + Vector3.up * 0.15f);
                }
                float pulse = 0.75f + Mathf.Sin(t * 4f) * 0.25f;
                Fx.SetLine(line, GoldPale, 0.9f * fade, 0.05f);
                Fx.SetLine(glow, Gold, 0.45f * fade * pulse, 0.35f);
                // Sparks are placed only along the part of the path already drawn.
                if (sparks != null && Random.value < 0.8f)
                    Fx.Emit(sparks, At(Random.value * total * grow) + Vector3.up * Random.Range(0.1f, 0.8f), Vector3.up * 0.4f, 0.06f, 1f, Gold);
                if (beacon != null)
                {
                    beacon.localScale = Vector3.one * Mathf.Lerp(0.2f, 1f, Mathf.Clamp01(t)) * fade;
                    beacon.Rotate(0f, 60f * Time.deltaTime, 0f);
                }
            }
            else if (style == 1)
            {
                // flowers grow in pair by pair down the road, with a little overshoot
                for (int i = 0; i < flowers.Count; i++)
                {
                    // Integer division gives both flowers of a marker the same lag, 0.12 s per
                    // marker. Marker 10 starts growing at 1.2 s.
                    float lag = (i / 2) * 0.12f;
                    float grow = Mathf.Clamp01((t - lag) / 0.4f);
                    // The curve rises past 1 (about 1.05 at grow 0.75) and settles at exactly 1
                    // when grow reaches 1.
                    float ease = Mathf.Sin(grow * Mathf.PI * 0.5f) * (1f + Mathf.Sin(grow * Mathf.PI) * 0.2f); // a half-bounce at the end
                    flowers[i].localScale = Vector3.one * ease * fade * 1.2f;
                }
            }
            else if (style == 3)
            {
                // each spider sets off a little after the one before and covers the path by the end of the effect
                float speed = total / Mathf.Max(0.2f, seconds - 1f);
                for (int i = 0; i < flowers.Count; i++)
                {
                    var sp = flowers[i];
                    float appearAt = i * 0.12f;
                    float d = Mathf.Clamp((t - appearAt) * speed, 0f, total);
                    Vector3 p = At(d);
                    // At the end of the path the look-ahead is zero, so sideways falls back to
                    // forward and the rotation is left as it was.
                    Vector3 tangent = At(Mathf.Min(total, d + 0.3f)) - p;
                    Vector3 sideways = Vector3.Cross(Vector3.up, tangent.sqrMagnitude > 0.0001f ? tangent.normalized : Vector3.forward);
                    sp.position = p + sideways * Mathf.Sin(i * 2.3f + t * 3f) * 0.35f + Vector3.up * 0.02f;
                    if (tangent.sqrMagnitude > 0.0001f)
                        sp.rotation = Quaternion.LookRotation(DomainHelpers.Flat(tangent).normalized + Vector3.forward * 0.0001f);
                    // the body (child 0) hops a hair; each spider grows in as it sets off and fades out at the end
                    sp.GetChild(0).localPosition = Vector3.up * Mathf.Abs(Mathf.Sin(t * 30f + i)) * 0.015f;
                    // Spiders still travelling scale in over 0.25 s after they set off; those that
                    // have arrived follow fade.
                    sp.localScale = Vector3.one * (d >= total ? fade : Mathf.Clamp01((t - appearAt) * 4f));
                }
            }
            else
            {
                // the light moves forward at a steady pace, lifted and bobbing like a lamp, shedding sparks

                if (orb != null)
                {
                    // The light moves at a fixed 3.2 units per second whatever the lifetime. A
                    // 40-unit route needs 12.5 s, and it waits at the end of a shorter one.
                    float dist = Mathf.Min(total, t * 3.2f);
                    Vector3 head = At(dist) + Vector3.up * (1.3f + Mathf.Sin(t * 2.5f) * 0.12f);
                    orb.position = head;
                    orb.localScale = Vector3.one * (0.9f + Mathf.Sin(t * 6f) * 0.08f) * fade;
                    if (orbLight != null) orbLight.intensity = 2.5f * fade;
                    if (sparks != null && Random.value < 0.5f) Fx.Emit(sparks, head + Random.insideUnitSphere * 0.15f, Random.insideUnitSphere * 0.3f, 0.05f, 0.8f, GoldPale);
                }
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (Active.TryGetValue(id, out var r) && r == this) Active.Remove(id);
            // The materials made for this effect are destroyed here. The part objects go with the
            // GameObject.
            foreach (var m in owned)
                if (m != null) Object.Destroy(m);
        }
    }
}
