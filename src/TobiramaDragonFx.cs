/*
 * Animates a water dragon made of sphere segments whose spine follows a cubic Bezier curve. The
 * curve runs from below the ground beside the caster up to a point just behind the mouth. Init
 * works out the directions, the scale and the curve's control points, builds the meshes, particles
 * and light, then calls Step once so every piece is placed before the first frame. Each frame,
 * Update advances a single clock through three phases: rise, jet and collapse. The clock drives
 * segment growth, head pose, jaw opening and the glow, and it fires the torrent exactly once.
 * Materials made through Mat are collected so OnDestroy can free them.
 */
using FMODUnity;
using UnityEngine;

namespace JujutsuWand;

// A serpentine water-drake that rises from the ground behind the mouth, fires a torrent at its aim, then collapses into splashes.
internal class TobiramaDragonFx : MonoBehaviour
{
    private const int Segments = 18;
    private const float CollapseTime = 0.8f;

    private Transform caster;
    private Vector3 mouth;
    private Vector3 end;
    private Vector3 aim;
    private Vector3 fwd;
    private Vector3 side;
    private Vector3 p0, p1, p2, p3;
    private float rise, jet, width, s;
    private float t;
    private EventReference impact;

    private readonly Transform[] segs = new Transform[Segments];
    private readonly float[] segSize = new float[Segments];
    private readonly bool[] burst = new bool[Segments];
    private Transform head;
    private Transform jaw;
    private LineRenderer whiskerL, whiskerR;
    private readonly Vector3[] whisk = new Vector3[8];
    private ParticleSystem drops, mist;
    private Light glow;
    private bool fired;
    private bool headBurst;
    private readonly System.Collections.Generic.List<Material> mats = new System.Collections.Generic.List<Material>();

    public void Init(Transform caster, Vector3 mouth, Vector3 end, float rise, float jet, float width, EventReference impact)
    {
        this.caster = caster;
        this.mouth = mouth;
        this.end = end;
        this.rise = rise;
        this.jet = jet;
        this.width = width;
        this.impact = impact;
        var toEnd = end - mouth;
        // If mouth and end nearly coincide, the aim falls back to world forward, which avoids
        // normalizing a zero vector.
        aim = toEnd.sqrMagnitude > 1e-4f ? toEnd.normalized : Vector3.forward;
        fwd = DomainHelpers.Flat(aim);
        var anchor = caster != null ? caster.position : mouth - fwd;
        var sideFlat = mouth - anchor;
        sideFlat.y = 0f;
        // The side axis is the flat offset from caster to mouth, used only when that offset is
        // longer than 0.2 units (0.04 squared). Otherwise it is the horizontal perpendicular to
        // fwd.
        side = sideFlat.sqrMagnitude > 0.04f ? sideFlat.normalized : Vector3.Cross(Vector3.up, fwd).normalized;
        // Every length below is multiplied by s, so a caster with scale 3 still gives s = 2 and
        // one with scale 0.2 gives s = 0.5.
        s = Mathf.Clamp(caster != null ? caster.lossyScale.y : 1f, 0.5f, 2f);

        // Path: from below the ground behind the caster, curling up to end just behind the mouth.
        var root = mouth - aim * (0.85f * s);
        var ground = Combat.FloorBelow(root - fwd * 0.9f * s + side * 0.2f * s, null, 6f);
        // The rear climb height is never less than 0.8, the value of CollapseTime, so p1 still
        // lifts above the ground when root sits almost on the floor.
        var rearH = Mathf.Max(CollapseTime, root.y - ground.y);
        p0 = ground + Vector3.down * 0.9f * s;
        p1 = ground + Vector3.up * rearH * 0.45f + side * 0.75f * s - fwd * 0.6f * s;
        p2 = root - aim * 1.0f * s + Vector3.down * 0.35f * s - side * 0.35f * s;
        p3 = root - aim * 0.3f * s;

        Build();
        drops = Fx.DagonDroplets(transform, 700);
        mist = Fx.NewParticles(transform, "mist", 150, -0.03f);
        {
            var sol = mist.sizeOverLifetime;
            sol.enabled = true;
            sol.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.5f, 1f, 1.6f));
        }
        var gl = new GameObject("glow");
        gl.transform.SetParent(transform, false);
        glow = Fx.AddLight(gl, new Color(0.45f, 0.82f, 1f), 7f);
        // The pool stays open through rise, jet and most of the collapse. For example, rise 1 and
        // jet 2 give 3.64 seconds.
        DagonPool.Open(ground, 0.95f * s, rise + jet + CollapseTime * 0.8f);
        Fx.DagonSplash(drops, ground + Vector3.up * 0.15f, 1.3f * s, Vector3.up * 1.5f);
        Fx.Shake(ground, 9f, 0.2f);
        // Calling Step with dt 0 poses everything at t = 0 and skips the random per-frame
        // emission, which only runs when dt > 0.
        Step(0f);
    }

    /// <summary>
    /// Every material made here is recorded in mats so OnDestroy can destroy it along with the
    /// object.
    /// </summary>
    private Material Mat(Color c)
    {
        var m = Fx.Tinted(c);
        mats.Add(m);
        return m;
    }

    private void Build()
    {
        var body = Mat(new Color(0.42f, 0.76f, 1f, 0.62f));
        var core = Mat(new Color(0.84f, 0.97f, 1f, 0.38f));
        var fin = Mat(new Color(0.95f, 0.99f, 1f, 0.8f));
        var eye = Mat(new Color(0.85f, 1f, 1f, 0.97f));
        for (int i = 0; i < Segments; i++)
        {
            // For the segment at index 0, f = 0; for index 17, f = 1. The power curve makes the
            // size grow quickly near the tail: size is 0.12·s at index 0 and 0.46·s at the head
            // end.
            var f = i / (float)(Segments - 1);
            // Finer toward the tail, swelling toward the head.
            segSize[i] = Mathf.Lerp(0.12f, 0.46f, Mathf.Pow(f, 0.6f)) * s;
            var seg = new GameObject("seg").transform;
            seg.SetParent(transform, false);
            Fx.Part(seg, PrimitiveType.Sphere, Vector3.zero, Vector3.one, Vector3.zero, body);
            Fx.Part(seg, PrimitiveType.Sphere, new Vector3(0, 0.08f, 0), Vector3.one * 0.55f, Vector3.zero, core);
            // Fins go on even indices from 2 to 16, eight segments in all.
            if (i % 2 == 0 && i > 1)
            {
                // Fins run along the back.
                Fx.Part(seg, PrimitiveType.Sphere, new Vector3(0f, 0.5f, -0.1f), new Vector3(0.12f, 0.45f, 0.5f), new Vector3(-25f, 0, 0), fin);
            }
            // Segments and the head start at zero scale and stay invisible until Step gives them a
            // size.
            seg.localScale = Vector3.zero;
            segs[i] = seg;
        }

        // The head: a flattened, tapering wedge with horns, fins and mane, riding its own pivot.
        head = new GameObject("head").transform;
        head.SetParent(transform, false);
        Fx.Part(head, PrimitiveType.Sphere, new Vector3(0, 0.04f, -0.05f), new Vector3(0.66f, 0.5f, 0.78f), Vector3.zero, body);
        Fx.Part(head, PrimitiveType.Sphere, new Vector3(0, 0f, 0.36f), new Vector3(0.44f, 0.3f, 0.6f), Vector3.zero, body);
        Fx.Part(head, PrimitiveType.Sphere, new Vector3(0, 0.06f, 0.1f), new Vector3(0.36f, 0.28f, 0.5f), Vector3.zero, core);
        for (int side = -1; side <= 1; side += 2)
        {
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(side * 0.17f, 0.17f, 0.2f), new Vector3(0.17f, 0.09f, 0.32f), new Vector3(0, side * 12f, 0), fin);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(side * 0.2f, 0.11f, 0.17f), Vector3.one * 0.085f, Vector3.zero, eye);
            Fx.Bone(head, new Vector3(side * 0.16f, 0.22f, -0.12f), new Vector3(side * 0.32f, 0.5f, -0.62f), 0.075f, fin);
            Fx.Bone(head, new Vector3(side * 0.32f, 0.5f, -0.6f), new Vector3(side * 0.36f, 0.44f, -0.82f), 0.05f, fin);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(side * 0.13f, -0.1f, 0.55f), new Vector3(0.05f, 0.13f, 0.05f), Vector3.zero, fin);
        }
        for (int i = 0; i < 5; i++)
        {
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0, 0.3f - i * 0.02f, -0.25f - i * 0.14f), new Vector3(0.08f, 0.32f - i * 0.03f, 0.22f), new Vector3(-40f, 0, 0), fin);
        }
        // The jaw: hangs below the head and opens while the beam fires.
        jaw = new GameObject("jaw").transform;
        jaw.SetParent(head, false);
        jaw.localPosition = new Vector3(0f, -0.12f, -0.05f);
        Fx.Part(jaw, PrimitiveType.Sphere, new Vector3(0, -0.04f, 0.36f), new Vector3(0.38f, 0.14f, 0.62f), Vector3.zero, body);
        for (int side = -1; side <= 1; side += 2) Fx.Part(jaw, PrimitiveType.Sphere, new Vector3(side * 0.11f, 0.05f, 0.58f), new Vector3(0.045f, 0.12f, 0.045f), Vector3.zero, fin);
        head.localScale = Vector3.zero;

        whiskerL = Whisker("whiskerL");
        whiskerR = Whisker("whiskerR");
    }

    private LineRenderer Whisker(string name)
    {
        var lr = Fx.NewLine(transform, name);
        lr.sharedMaterial = Fx.SoftLine;
        // The point count matches the shared whisk buffer that Whiskers fills each frame.
        lr.positionCount = whisk.Length;
        lr.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.2f);
        return lr;
    }

    /// <summary>
    /// Cubic Bernstein form: u = 0 returns a and u = 1 returns d, while b and c only pull the curve
    /// toward themselves.
    /// </summary>
    private static Vector3 Bezier(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float u)
    {
        var iu = 1f - u;
        return iu * iu * iu * a + 3f * iu * iu * u * b + 3f * iu * u * u * c + u * u * u * d;
    }

    private Vector3 Path(float q) => Bezier(p0, p1, p2, p3, Mathf.Clamp01(q));

    /// <summary>
    /// Central difference over ±0.02 along the curve. Path clamps its input, so near either end the
    /// step is one-sided but still points along the curve.
    /// </summary>
    private Vector3 Tangent(float q)
    {
        var d = Path(q + 0.02f) - Path(q - 0.02f);
        return d.sqrMagnitude > 1e-6f ? d.normalized : Vector3.up;
    }

    private static Quaternion Facing(Vector3 dir, Vector3 hint)
    {
        // LookRotation breaks down when dir is parallel to its up vector, so for near-vertical
        // directions (dot above 0.95) the hint is used as up.
        var up = Mathf.Abs(Vector3.Dot(dir, Vector3.up)) > 0.95f ? hint : Vector3.up;
        return Quaternion.LookRotation(dir, up);
    }

    private void Update()
    {
        var dt = Time.deltaTime;
        t += dt;
        // The object destroys itself one second after the collapse ends, which leaves time for the
        // particles and splashes to finish.
        if (t >= rise + jet + CollapseTime + 1f)
        {
            Destroy(gameObject);
            return;
        }
        Step(dt);
    }

    private void Step(float dt)
    {
        // bp eases out the rise: rising 0.5 gives bp 0.75. fall runs from 0 to 1 over CollapseTime
        // once the jet ends.
        var rising = Mathf.Clamp01(t / rise);
        var bp = 1f - (1f - rising) * (1f - rising);
        var fall = Mathf.Clamp01((t - rise - jet) / CollapseTime);
        var streaming = t >= rise && t < rise + jet;

        // The jaw angle factor ramps open over the last 0.2 s of the rise, stays open during the
        // jet, then closes over 0.15 s.
        var fangle = t < rise - 0.2f ? 0f
            : t < rise + jet ? Mathf.Clamp01((t - rise + 0.2f) / 0.2f)
            : 1f - Mathf.Clamp01((t - rise - jet) / 0.15f);

        for (int i = 0; i < Segments; i++)
        {
            var seg = segs[i];
            if (seg == null) continue;
            var f = i / (float)(Segments - 1);
            // Each segment trails the head end by 1 − f along the curve. At bp 0.75, the segment
            // with f = 0.5 sits at 0.25, while the one with f = 0.2 is at −0.05 and stays hidden.
            // The tail only emerges when bp reaches 1.
            var local = bp - (1f - f);
            // The collapse moves from head to tail. The head segment dissolves once fall reaches
            // about 0.56 (1/1.8), and the tail segment only at fall 1.
            var dem = Mathf.Clamp01(fall * 1.8f - (1f - f) * CollapseTime);
            if (local < 0f || dem >= 1f)
            {
                // Each segment splashes once, and only if it had actually emerged.
                if (dem >= 1f && !burst[i] && local >= 0f)
                {
                    burst[i] = true;
                    Fx.DagonSplash(drops, seg.position, Mathf.Max(0.4f, segSize[i] * 2.2f), Vector3.down * 0.5f);
                }
                seg.localScale = Vector3.zero;
                continue;
            }
            // The wag amplitude is largest at the tail and zero at the head segment, so the head
            // end stays on the curve.
            var g = (1f - f) * s;
            var wag = Mathf.Sin(t * 5f + f * 9f) * 0.13f * g;
            var pos = Path(local) + side * wag + Vector3.up * Mathf.Cos(t * 4f + f * 7f) * 0.08f * g;
            if (streaming) pos += Random.insideUnitSphere * (0.015f * s);
            seg.position = pos;
            seg.rotation = Facing(Tangent(local), fwd);
            // A new segment grows to full size over its first 0.06 of curve travel, so it does not
            // pop in.
            var ease = Mathf.Clamp01(local / 0.06f);
            seg.localScale = Vector3.one * segSize[i] * 2f * ease * (1f - dem) * (1f + 0.05f * Mathf.Sin(t * 9f + i));
            // The chance per frame is dt·10, which comes to roughly ten droplets per second for
            // each visible segment.
            if (dt > 0f && Random.value < dt * 10f)
            {
                var cc = Random.value < 0.6f ? Fx.DagonWater : Fx.DagonFoam;
                cc.a = 0.85f;
                Fx.Emit(drops, pos + Random.insideUnitSphere * segSize[i], Vector3.down * 0.5f + Random.insideUnitSphere * 0.6f,
                    Random.Range(0.03f, 0.08f) * s, Random.Range(0.5f, 0.9f), cc);
            }
        }

        if (head != null)
        {
            // Over the last 40% of the rise, the head turns from the curve tangent toward the aim.
            // With rise 1, the turn runs from t = 0.6 to t = 1.
            var hp = Mathf.Clamp01((t - rise * 0.6f) / (rise * 0.4f));
            var dir = Vector3.Slerp(Tangent(bp), aim, hp).normalized;
            var pos = Path(bp) + dir * 0.3f * s;
            // While streaming, the head recoils backward along aim in a fast pulse.
            if (streaming) pos -= aim * (0.1f * s) * (0.6f + 0.4f * Mathf.Sin(t * 30f));
            // The head shrinks away during the first third of the collapse, then bursts once into
            // a splash and mist.
            var bite = Mathf.Clamp01(fall * 3f);
            head.position = pos;
            head.rotation = Facing(dir, fwd);
            head.localScale = Vector3.one * (1.25f * s) * Mathf.Clamp01(bp * 3f) * (1f - bite);
            if (jaw != null) jaw.localRotation = Quaternion.Euler(fangle * 32f + (streaming ? Mathf.Sin(t * 40f) * 2f : 0f), 0, 0);
            if (bite >= 1f && !headBurst)
            {
                headBurst = true;
                Fx.DagonSplash(drops, pos, 1.6f * s, Vector3.down * 0.5f);
                for (int i = 0; i < 6; i++) Fx.Emit(mist, pos + Random.insideUnitSphere * 0.4f * s, Random.insideUnitSphere * 0.8f, Random.Range(0.5f, 1f) * s, Random.Range(0.6f, 1.1f), new Color(0.85f, 0.95f, 1f, 0.3f));
            }
            Whiskers(whiskerL, -1f, bite);
            Whiskers(whiskerR, 1f, bite);
            if (glow != null)
            {
                glow.transform.position = pos;
                // The glow is 1.2 at rest and 3.7 while streaming. It fades in with the rise and
                // out with the collapse.
                glow.intensity = (1.2f + (streaming ? 2.5f : 0f)) * Mathf.Clamp01(bp * 2f) * (1f - fall);
            }
        }

        // The fired flag makes sure the torrent, which lasts for jet seconds, is launched only
        // once even though this check runs every frame after rise.
        if (!fired && t >= rise)
        {
            fired = true;
            Fx.DagonTorrent(null, mouth, end, jet, impact, width / 1.2f);
            Fx.Shake(mouth, 10f, 0.2f);
        }

        // The beam splashes at the maw while it stands.
        if (streaming && dt > 0f && Random.value < 0.5f)
        {
            Fx.Emit(mist, mouth + Random.insideUnitSphere * 0.2f * s, aim * 1.5f + Random.insideUnitSphere * 0.4f,
                Random.Range(0.3f, 0.6f) * s, Random.Range(0.4f, 0.7f), new Color(0.85f, 0.95f, 1f, 0.3f));
        }
    }

    /// <summary>
    /// Each whisker chains 8 points back from the snout on the given side (sd = ±1). Step sizes
    /// scale with the head's current size, so the whisker shrinks with it and is hidden below 0.01.
    /// Fx.SetLine receives values scaled by 1 − fade and by head size.
    /// </summary>
    private void Whiskers(LineRenderer lr, float sd, float fade)
    {
        if (lr == null || head == null) return;
        var open = head.localScale.x;
        if (open < 0.01f) { lr.enabled = false; return; }
        lr.enabled = true;
        var start = head.TransformPoint(new Vector3(sd * 0.17f, -0.03f, 0.5f));
        var point = start;
        for (int i = 0; i < whisk.Length; i++)
        {
            whisk[i] = point;
            var wiggle = Mathf.Sin(t * 6f + i * 0.9f) * 0.05f;
            point += (-head.forward * 0.16f + head.right * (sd * (0.05f + wiggle)) + Vector3.down * 0.03f) * open;
        }
        lr.SetPositions(whisk);
        Fx.SetLine(lr, new Color(0.9f, 0.98f, 1f, 1f), CollapseTime * (1f - fade), 0.05f * open);
    }

    private void OnDestroy()
    {
        // This frees only the materials that Mat created and recorded.
        foreach (var m in mats) if (m != null) Destroy(m);
    }
}
