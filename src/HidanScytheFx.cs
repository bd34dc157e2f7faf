/*
 * Flies a primitive-built scythe along the path from HidanScythePath while it spins. A sagging
 * cable runs from the caster's hand to the end of the haft, and a fading trail follows the blade
 * tip. Init must run once: it stores the flight values, builds the model and lines, and places the
 * scythe at its start. Update then advances time, moves and scales the scythe, and redraws cable
 * and trail. It destroys the object 0.35 s after the flight ends. Each material made for the model
 * is kept in a list so OnDestroy can free it.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Hidan's scythe: a wooden shaft with a long curved blade, whirling along an arc from the caster,
    // with a thin dark cable trailing from the caster's hand to the end of the haft.
    internal class HidanScytheFx : MonoBehaviour
    {
        private Pawn caster;
        private Vector3 start;
        /// <summary>
        /// sweep holds only a direction sign (±1). size is the caster's clamped vertical scale.
        /// </summary>
        private float yaw, radius, seconds, sweep, size;
        private float t;
        private Transform scythe;
        private Transform handleEnd;
        private Transform tip;
        private LineRenderer cable;
        private LineRenderer trail;
        /// <summary>
        /// Holds up to 14 world positions of the tip, oldest first.
        /// </summary>
        private readonly List<Vector3> trailPoints = new List<Vector3>();
        private readonly List<Material> materials = new List<Material>();

        public void Init(Pawn caster, Vector3 start, float yaw, float radius, float seconds, float sweep)
        {
            this.caster = caster;
            this.start = start;
            this.yaw = yaw;
            this.radius = radius;
            // A minimum of 0.2 s also keeps t / seconds from dividing by zero.
            this.seconds = Mathf.Max(0.2f, seconds);
            this.sweep = sweep >= 0f ? 1f : -1f;
            // The caster's vertical scale is clamped to 0.4–2.5; without a caster the size is 1.
            size = caster != null ? Mathf.Clamp(caster.transform.lossyScale.y, 0.4f, 2.5f) : 1f;

            Build();

            // a thin dark cable from the hand to the end of the haft
            cable = Fx.NewLine(transform, "cable");
            cable.positionCount = 14;
            cable.numCapVertices = 0;
            Fx.SetLine(cable, new Color(0.10f, 0.09f, 0.09f, 1f), 1f, 0.03f * size);

            // the blade-tip afterimage
            trail = Fx.NewLine(transform, "trail");
            trail.positionCount = 0;
            // The width curve and the alpha keys both rise from index 0, so the oldest trail point
            // is thin and clear and the newest is full.
            trail.widthCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            Gradient grad = new Gradient();
            grad.SetKeys(
                new[] { new GradientColorKey(new Color(0.8f, 0.82f, 0.86f), 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.45f, 1f) });
            trail.colorGradient = grad;
            trail.widthMultiplier = 0.12f * size;

            Place();
        }

        /// <summary>
        /// Every material made here is listed so that OnDestroy can destroy it.
        /// </summary>
        private Material Mat(Color c, float glow, float smooth)
        {
            Material m = Fx.Solid(c, glow);
            Fx.SetSmoothness(m, smooth);
            materials.Add(m);
            return m;
        }

        // The scythe model, built from primitives under a pivot that Place moves and turns.
        private void Build()
        {
            scythe = new GameObject("scythe").transform;
            scythe.SetParent(transform, false);
            Transform model = new GameObject("model").transform;
            model.SetParent(scythe, false);
            // This offset moves the model inside the pivot that Place positions and spins, so the
            // scythe turns about this point rather than the shaft origin.
            model.localPosition = new Vector3(-0.3f, -0.45f, 0f);
            model.localScale = Vector3.one;

            Material steel = Mat(new Color(0.40f, 0.42f, 0.46f, 1f), 0.04f, 0.65f);
            Material edge = Mat(new Color(0.84f, 0.86f, 0.90f, 1f), 0.08f, 0.8f);
            Material iron = Mat(new Color(0.17f, 0.17f, 0.19f, 1f), 0f, 0.4f);
            Material wood = Mat(new Color(0.34f, 0.26f, 0.19f, 1f), 0f, 0.15f);
            Material wrap = Mat(new Color(0.15f, 0.10f, 0.08f, 1f), 0f, 0.1f);

            // the shaft with its grip wraps, top collar, pommel and end disc
            Fx.Bone(model, new Vector3(0f, -0.82f, 0f), new Vector3(0f, 0.8f, 0f), 0.055f, wood);
            for (int i = 0; i < 4; i++)
                Fx.Part(model, PrimitiveType.Cylinder, new Vector3(0f, -0.62f + i * 0.09f, 0f),
                    new Vector3(0.068f, 0.025f, 0.068f), Vector3.zero, wrap);
            Fx.Part(model, PrimitiveType.Cylinder, new Vector3(0f, 0.77f, 0f), new Vector3(0.085f, 0.05f, 0.085f), Vector3.zero, iron);
            Fx.Part(model, PrimitiveType.Sphere, new Vector3(0f, -0.84f, 0f), new Vector3(0.08f, 0.08f, 0.08f), Vector3.zero, iron);
            Fx.Part(model, PrimitiveType.Cylinder, new Vector3(0f, -0.92f, 0f), new Vector3(0.1f, 0.012f, 0.1f), new Vector3(90f, 0f, 0f), iron);

            // Empty marker just below the end disc; the cable's far end follows it each frame.
            handleEnd = new GameObject("cableEnd").transform;
            handleEnd.SetParent(model, false);
            handleEnd.localPosition = new Vector3(0f, -0.95f, 0f);

            // the curved blade, tapering towards the tip, with a bright edge along its underside
            Vector3 prev = BladePoint(0f);
            // Eight cube segments join nine curve samples. Each is centred on its midpoint,
            // rotated on Z to the segment's angle and made 8% longer so joints overlap.
            for (int k = 1; k <= 8; k++)
            {
                float u = k / 8f;
                Vector3 next = BladePoint(u);
                Vector3 seg = next - prev;
                // Blade width tapers from 0.2 at the collar to 0.035 at the tip.
                float width = Mathf.Lerp(0.2f, 0.035f, u);
                float ang = Mathf.Atan2(seg.y, seg.x) * Mathf.Rad2Deg;
                Vector3 mid = (next + prev) * 0.5f;
                Fx.Part(model, PrimitiveType.Cube, mid, new Vector3(seg.magnitude * 1.08f, width, 0.022f), new Vector3(0f, 0f, ang), steel);
                // The same Z rotation is applied to the offset, so the bright edge strip sits
                // along each segment's lower side.
                Vector3 down = Quaternion.Euler(0f, 0f, ang) * new Vector3(0f, -width * 0.5f + 0.012f, 0f);
                Fx.Part(model, PrimitiveType.Cube, mid + down, new Vector3(seg.magnitude * 1.08f, 0.026f, 0.026f), new Vector3(0f, 0f, ang), edge);
                prev = next;
            }

            tip = new GameObject("tip").transform;
            tip.SetParent(model, false);
            // Marker at the curve's end; the trail samples its world position.
            tip.localPosition = BladePoint(1f);

            // the short back hook above the collar
            Vector3[] hook =
            {
                new Vector3(0f, 0.83f, 0f), new Vector3(-0.15f, 0.88f, 0f),
                new Vector3(-0.25f, 0.8f, 0f), new Vector3(-0.27f, 0.67f, 0f)
            };
            for (int i = 1; i < hook.Length; i++)
            {
                Vector3 seg = hook[i] - hook[i - 1];
                float ang = Mathf.Atan2(seg.y, seg.x) * Mathf.Rad2Deg;
                float width = Mathf.Lerp(0.07f, 0.025f, i / (float)(hook.Length - 1));
                Fx.Part(model, PrimitiveType.Cube, (hook[i] + hook[i - 1]) * 0.5f,
                    new Vector3(seg.magnitude * 1.1f, width, 0.024f), new Vector3(0f, 0f, ang), steel);
            }

            // This scale is overwritten by Update each frame, which multiplies size by the grow
            // and fade factors.
            scythe.localScale = Vector3.one * size;
        }

        // A point along the blade curve, from the collar (0) to the tip (1), in model space.
        private static Vector3 BladePoint(float k)
        {
            float x = 0.04f + k;
            // x runs from 0.04 to 1.04. y adds a small sine rise and falls with k³, so at k = 1 y
            // is about 0.84 + 0.065 - 0.42 ≈ 0.485.
            float y = 0.84f + 0.08f * Mathf.Sin(k * Mathf.PI * 0.7f) - 0.42f * k * k * k;
            return new Vector3(x, y, 0f);
        }

        private void Place()
        {
            float k = Mathf.Clamp01(t / seconds);
            // With k clamped, the scythe holds at the path's end after the flight. It also rises
            // by an arc peaking at 0.18 mid-flight.
            Vector3 p = HidanScythePath.At(start, yaw, radius, sweep, k) + Vector3.up * (0.18f * Mathf.Sin(k * Mathf.PI));
            // 1100 degrees per second, in the direction of sweep.
            float spin = t * 1100f * sweep;                  // whirls as it flies
            scythe.position = p;
            // The model is tipped 90° about X and then spun about the vertical axis.
            scythe.rotation = Quaternion.Euler(0f, spin, 0f) * Quaternion.Euler(90f, 0f, 0f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t > seconds + 0.35f) { Object.Destroy(gameObject); return; }
            Place();

            float k = Mathf.Clamp01(t / seconds);
            // vis stays at 1 during flight and falls to 0 over the next 0.2 s, while grow reaches
            // 1 within 0.08 s. The scale takes the smaller of the two, floored at 0.01; at seconds
            // + 0.1 it is half size.
            float vis = 1f - Mathf.Clamp01((t - seconds) / 0.2f);
            float grow = Mathf.Clamp01(t / 0.08f);
            scythe.localScale = Vector3.one * size * Mathf.Min(grow, Mathf.Max(0.01f, vis));

            // Without a caster, the cable starts at the flight's start point.
            Vector3 from = caster != null ? Bones.Hand(caster, false) : start;
            Vector3 to = handleEnd != null ? handleEnd.position : scythe.position;
            float dist = Vector3.Distance(from, to);
            for (int i = 0; i < cable.positionCount; i++)
            {
                float u = i / (float)(cable.positionCount - 1);
                // The sag is a sine bump peaking mid-cable at dist × 0.07 and easing to 40% of
                // that as the flight ends. With dist 4, the dip is 0.28 at the start and 0.112 at
                // the end.
                Vector3 p = Vector3.Lerp(from, to, u) - Vector3.up * (Mathf.Sin(u * Mathf.PI) * dist * 0.07f * (1f - 0.6f * k));
                cable.SetPosition(i, p);
            }
            Fx.SetLine(cable, new Color(0.10f, 0.09f, 0.09f, 1f), vis, 0.03f * size);

            // the tip trail grows while the scythe is visible and shrinks away as it fades
            if (tip != null && vis > 0.5f)
            {
                trailPoints.Add(tip.position);
                if (trailPoints.Count > 14) trailPoints.RemoveAt(0);
            }
            else if (trailPoints.Count > 0) trailPoints.RemoveAt(0);
            // The point count is reset every frame to match the list as it grows and shrinks.
            trail.positionCount = trailPoints.Count;
            for (int i = 0; i < trailPoints.Count; i++) trail.SetPosition(i, trailPoints[i]);
        }

        private void OnDestroy()
        {
            // Materials made at runtime are not freed along with the GameObject, so each one made
            // by Mat is destroyed here.
            foreach (Material m in materials) if (m != null) Destroy(m);
        }
    }
}
