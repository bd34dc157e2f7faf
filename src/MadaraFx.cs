/*
 * Builds three visual effects out of primitive parts, particle systems, line renderers and lights.
 * MadaraSusanooFx is a mount effect. Build assembles a translucent armored figure under a rig
 * transform and registers the instance in a static list that round start and end events clear.
 * OnForm, Animate and OnVanish fade every armor material through one alpha factor and shrink the
 * rig to fit the headroom above the rider. MadaraMeteorFx drops two rocks toward one point on set
 * schedules; each landing plays a sound, shake, bursts, a ring, a flash light and a scorch disc,
 * and the object destroys itself seven seconds after the last landing. MadaraSwirlFx spins three
 * spiral lines with rising wisps for a clamped lifetime, then destroys itself.
 */
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;

namespace JujutsuWand;

internal class MadaraSusanooFx : MountFx
{
    /// <summary>
    /// Static guard so the round event handlers are subscribed once, however many instances Build
    /// runs for.
    /// </summary>
    private static bool hooked;
    /// <summary>
    /// Unscaled height of the figure, used by Fit both as the headroom probe length and as the
    /// divisor for the fit ratio.
    /// </summary>
    private const float Height = 4.4f;
    public const float GrowTime = 1f;

    protected override float FormTime => GrowTime;
    protected override float VanishTime => GrowTime;
    protected override Vector3 Seat => new Vector3(0f, 0f, 0f);
    protected override float MaxBank => 10f;
    protected override float MaxPitch => 8f;

    /// <summary>
    /// Every instance from Build until OnDestroy; EndAll walks it to end all of them when a round
    /// starts or ends.
    /// </summary>
    private static readonly List<MadaraSusanooFx> Live = new List<MadaraSusanooFx>();
    /// <summary>
    /// fade and fadeColors are parallel lists: fadeColors[i] is the full color of fade[i]. Armor is
    /// the only method that adds to them, which keeps the indices aligned.
    /// </summary>
    private readonly List<Material> fade = new List<Material>();
    private readonly List<Color> fadeColors = new List<Color>();
    private readonly Transform[] arms = new Transform[2];
    private readonly Transform[] wings = new Transform[2];
    private Transform rig;
    private Light glow;
    private ParticleSystem motes;
    /// <summary>
    /// Flash strength, set to 1 by Flash and decayed in Animate at 3 per second, so a flash lasts
    /// about a third of a second.
    /// </summary>
    private float flash;
    /// <summary>
    /// fit is the headroom shrink factor (0.45 to 1), and size is the configured scale (0.4 to
    /// 2.5). The rig scale is their product.
    /// </summary>
    private float fit = 1f;
    private float size = 1f;

    private static void Hook()
    {
        if (hooked)
        {
            return;
        }
        hooked = true;
        RoundEvents.Started += EndAll;
        RoundEvents.Ended += EndAll;
    }

    private static void EndAll()
    {
        // Iterates a copy, so the loop stays valid if ending an instance leads to its removal from
        // Live.
        foreach (MadaraSusanooFx fx in Live.ToArray())
        {
            if (fx != null)
            {
                fx.End();
            }
        }
    }

    public void Flash()
    {
        flash = 1f;
    }

    private Material Armor(Color c)
    {
        // The material starts fully transparent. SetAlpha later applies the stored alpha
        // multiplied by the fade factor.
        Material m = Clear(new Color(c.r, c.g, c.b, 0f));
        fade.Add(m);
        fadeColors.Add(c);
        return m;
    }

    private GameObject P(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale, Vector3 euler, Material m)
    {
        return Fx.Part(parent, type, pos, scale, euler, m);
    }

    protected override void Build(Transform root)
    {
        // Registration and size happen before the LineMaterial check. If it returns early, rig,
        // arms, wings and glow stay null, and Fit and Animate skip them through their null checks.
        Hook();
        Live.Add(this);
        size = Mathf.Clamp(Cfg.MadaraSusanooSize.Value, 0.4f, 2.5f);
        if (Fx.LineMaterial == null)
        {
            return;
        }
        rig = new GameObject("warrior").transform;
        rig.SetParent(root, false);
        // Every part below uses one of these four materials, so recoloring four materials fades
        // the whole figure at once.
        Material armor = Armor(new Color(0.28f, 0.5f, 1f, 0.32f));
        Material dark = Armor(new Color(0.08f, 0.18f, 0.6f, 0.42f));
        Material glowM = Armor(new Color(0.6f, 0.85f, 1f, 0.55f));
        Material bright = Armor(new Color(0.75f, 0.95f, 1f, 0.85f));

        P(rig, PrimitiveType.Cube, new Vector3(0f, 2.15f, -0.85f), new Vector3(2.3f, 1.5f, 0.8f), new Vector3(-6f, 0f, 0f), armor);
        P(rig, PrimitiveType.Cube, new Vector3(0f, 2.2f, -0.42f), new Vector3(1.6f, 1.1f, 0.06f), new Vector3(-6f, 0f, 0f), glowM);
        for (int i = 0; i < 3; i++)
        {
            P(rig, PrimitiveType.Cube, new Vector3(0f, 1.25f - i * 0.32f, -0.75f), new Vector3(2f - i * 0.15f, 0.26f, 0.7f), Vector3.zero, i % 2 == 0 ? dark : armor);
        }
        for (int i = 0; i < 7; i++)
        {
            // Seven plates spread from -110 to 110 degrees in steps of about 36.7 degrees: i = 0
            // gives -110, i = 3 gives 0, and i = 6 gives 110.
            float yaw = Mathf.Lerp(-110f, 110f, i / 6f);
            // Rotates a point 0.95 units behind the center around the vertical axis, then offsets
            // it; at yaw 0 this lands at (0, 0.15, -1.3).
            Vector3 q = Quaternion.Euler(0f, yaw, 0f) * new Vector3(0f, 0f, -0.95f) + new Vector3(0f, 0.15f, -0.35f);
            GameObject plate = P(rig, PrimitiveType.Cube, q, new Vector3(0.62f, 1.1f, 0.06f), new Vector3(-14f, yaw + 180f, 0f), i % 2 == 0 ? armor : dark);
            // Replaces the rotation passed to P with the yaw followed by a 14 degree tilt about
            // the plate's own x axis.
            plate.transform.localRotation = Quaternion.Euler(0f, yaw, 0f) * Quaternion.Euler(14f, 0f, 0f);
        }
        for (int s = 0; s < 2; s++)
        {
            // d mirrors x offsets and z angles, so s = 0 builds the left side and s = 1 the right.
            float d = s == 0 ? -1f : 1f;

            for (int i = 0; i < 3; i++)
            {
                P(rig, PrimitiveType.Cube, new Vector3(d * (1.45f + i * 0.12f), 2.85f - i * 0.28f, -0.65f), new Vector3(1f, 0.12f, 1.05f), new Vector3(0f, 0f, d * (-24f - i * 6f)), i == 0 ? glowM : armor);
            }
            P(rig, PrimitiveType.Sphere, new Vector3(d * 1.3f, 2.7f, -0.7f), new Vector3(0.75f, 0.6f, 0.75f), Vector3.zero, dark);
            // The arm pivot is kept in arms so Animate can rotate every part parented under it as
            // one piece.
            Transform arm = new GameObject(s == 0 ? "armL" : "armR").transform;
            arm.SetParent(rig, false);
            arm.localPosition = new Vector3(d * 1.4f, 2.6f, -0.6f);
            arms[s] = arm;
            P(arm, PrimitiveType.Capsule, new Vector3(d * 0.25f, -0.55f, 0.1f), new Vector3(0.45f, 0.6f, 0.45f), new Vector3(0f, 0f, d * 12f), armor);
            P(arm, PrimitiveType.Capsule, new Vector3(d * 0.35f, -1.15f, 0.65f), new Vector3(0.4f, 0.55f, 0.4f), new Vector3(70f, 0f, 0f), dark);
            P(arm, PrimitiveType.Cube, new Vector3(d * 0.35f, -1.2f, 0.7f), new Vector3(0.5f, 0.3f, 0.9f), new Vector3(70f, 0f, 0f), glowM);
            P(arm, PrimitiveType.Sphere, new Vector3(d * 0.35f, -1.35f, 1.15f), Vector3.one * 0.38f, Vector3.zero, armor);
            // Only the right arm (s == 1) gets the long thin bright piece and its crosspiece. The
            // left arm gets a flat cylinder turned 80 degrees about z.
            if (s == 1)
            {
                P(arm, PrimitiveType.Cube, new Vector3(0.35f, -0.25f, 1.6f), new Vector3(0.08f, 2.6f, 0.22f), new Vector3(40f, 0f, 0f), bright);
                P(arm, PrimitiveType.Cube, new Vector3(0.35f, -1.3f, 1.2f), new Vector3(0.36f, 0.08f, 0.36f), Vector3.zero, glowM);
            }
            else
            {
                P(arm, PrimitiveType.Cylinder, new Vector3(-0.55f, -1.1f, 0.65f), new Vector3(0.9f, 0.04f, 0.9f), new Vector3(0f, 0f, 80f), glowM);
            }
            Transform wing = new GameObject(s == 0 ? "wingL" : "wingR").transform;
            wing.SetParent(rig, false);
            wing.localPosition = new Vector3(d * 0.5f, 2.6f, -1.25f);
            wings[s] = wing;
            for (int i = 0; i < 5; i++)
            {
                // Each blade gets its own pivot. Its cube is raised by about half its length, so
                // the pivot's z rotation fans it out from the wing root at d times -25, -42, -59,
                // -76 and -93 degrees.
                Transform pv = new GameObject("blade").transform;
                pv.SetParent(wing, false);
                pv.localRotation = Quaternion.Euler(0f, 0f, d * (-25f - i * 17f));
                P(pv, PrimitiveType.Cube, new Vector3(0f, 1f + i * 0.08f, 0f), new Vector3(0.14f, 2f + i * 0.15f, 0.04f), Vector3.zero, i % 2 == 0 ? bright : glowM);
            }
        }
        P(rig, PrimitiveType.Sphere, new Vector3(0f, 3.45f, -0.55f), new Vector3(0.95f, 0.9f, 0.95f), Vector3.zero, armor);
        P(rig, PrimitiveType.Cylinder, new Vector3(0f, 3.1f, -0.65f), new Vector3(1.35f, 0.07f, 1.25f), Vector3.zero, glowM);
        P(rig, PrimitiveType.Cube, new Vector3(0f, 3.35f, -0.12f), new Vector3(0.6f, 0.5f, 0.1f), Vector3.zero, dark);
        P(rig, PrimitiveType.Cube, new Vector3(0f, 3.45f, -0.06f), new Vector3(0.5f, 0.06f, 0.06f), Vector3.zero, bright);
        P(rig, PrimitiveType.Cube, new Vector3(0f, 4f, -0.8f), new Vector3(0.08f, 0.9f, 0.25f), new Vector3(-40f, 0f, 0f), glowM);
        P(rig, PrimitiveType.Cube, new Vector3(0f, 3.95f, -1.15f), new Vector3(0.06f, 0.7f, 0.18f), new Vector3(-62f, 0f, 0f), bright);

        // Parented to this component's transform rather than rig, so the rig's size and fit
        // scaling do not move or resize it.
        motes = Fx.NewParticles(transform, "motes", 300, -0.15f);
        GameObject g = new GameObject("glow");
        g.transform.SetParent(rig, false);
        g.transform.localPosition = new Vector3(0f, 2.4f, -0.4f);
        glow = Fx.AddLight(g, Fx.MadaraBlue, 9f);

        // The configured scale is applied and alpha is zeroed, so the figure starts invisible at
        // its full size.
        rig.localScale = Vector3.one * size;
        SetAlpha(0f);
    }

    private void SetAlpha(float k)
    {
        // With full flash, boost is 1.9: the base armor color (0.28, 0.5, 1, 0.32) at k = 1
        // becomes (0.532, 0.95, 1, 0.608) after the min and clamp.
        float boost = 1f + flash * 0.9f;
        for (int i = 0; i < fade.Count; i++)
        {
            Color c = fadeColors[i];
            Fx.SetColor(fade[i], new Color(
                Mathf.Min(1f, c.r * boost),
                Mathf.Min(1f, c.g * boost),
                Mathf.Min(1f, c.b * boost),
                Mathf.Clamp01(c.a * k * boost)));
        }
        if (glow != null)
        {
            // Light intensity is 1.2 at rest and 4.2 with full flash, then multiplied by the fade
            // factor.
            glow.intensity = (1.2f + flash * 3f) * k;
        }
    }

    private void Fit(float dt)
    {
        if (Rider == null || rig == null)
        {
            return;
        }
        // Headroom is probed from 0.3 units above the rider, with Height * size + 1 passed as the
        // limit.
        float room = Combat.HeadroomAbove(Rider.transform.position + Vector3.up * 0.3f, Rider.transform, Height * size + 1f);
        // Example with size 1 and Scale 1: room 2.7 gives 3.0 / 4.4 = 0.68. Large room clamps to
        // 1, and a very low ceiling clamps to 0.45.
        float target = Mathf.Clamp((room + 0.3f) / (Height * size * Scale), 0.45f, 1f);
        // Frame-rate independent smoothing at a rate of 8 per second: at 60 fps each frame closes
        // about 12.5% of the gap to target.
        fit = Mathf.Lerp(fit, target, 1f - Mathf.Exp(-dt * 8f));
        rig.localScale = Vector3.one * size * fit;
    }

    protected override void OnForm(float k)
    {
        base.OnForm(k);
        SetAlpha(k);
        // OnForm receives no delta, so Fit uses the frame's Time.deltaTime. Four rising motes are
        // emitted around the rider on every call while forming.
        Fit(Time.deltaTime);
        if (motes != null && Rider != null)
        {
            for (int i = 0; i < 4; i++)
            {
                Vector3 p = Rider.transform.position + UnityEngine.Random.insideUnitSphere * 2f + Vector3.up * 1.5f;
                Fx.Emit(motes, p, Vector3.up * UnityEngine.Random.Range(0.3f, 1.2f), UnityEngine.Random.Range(0.05f, 0.14f),
                    UnityEngine.Random.Range(0.5f, 1.1f), new Color(0.6f, 0.85f, 1f, 0.8f));
            }
        }
    }

    protected override void Animate(float dt)
    {
        flash = Mathf.MoveTowards(flash, 0f, dt * 3f);
        SetAlpha(1f);
        Fit(dt);
        // Horizontal speed saturates at 6 and vertical at 4, and the two parts add up. For
        // example, moving 3 horizontally gives 0.5, and adding 2 vertically reaches 1.
        float speed = Mathf.Clamp01(new Vector2(Velocity.x, Velocity.z).magnitude / 6f + Mathf.Abs(Velocity.y) / 4f);
        for (int s = 0; s < 2; s++)
        {
            float d = s == 0 ? -1f : 1f;
            if (arms[s] != null)
            {
                // Arms sway about 4 degrees on x, with the phase offset by s, and pitch up to 10
                // degrees further at full speed; z sways 3 degrees, mirrored by d.
                arms[s].localRotation = Quaternion.Euler(
                    Mathf.Sin(RideAge * 1.4f + s) * 4f - speed * 10f,
                    0f,
                    d * Mathf.Sin(RideAge * 1.1f) * 3f);
            }
            if (wings[s] != null)
            {
                // Wings spread with speed: the yaw goes from 10 to 40 degrees (mirrored), the tilt
                // from -10 to -25, and the flap amplitude from 2 to 8.
                wings[s].localRotation = Quaternion.Euler(
                    -10f - speed * 15f,
                    d * (10f + speed * 30f),
                    d * Mathf.Sin(RideAge * 3f) * (2f + speed * 6f));
            }
        }
        // About half the frames emit one mote behind the figure.
        if (motes != null && Rider != null && UnityEngine.Random.value < 0.5f)
        {
            // The offset is rotated by Yaw and scaled by fit, so motes stay behind the figure as
            // it shrinks.
            Vector3 p = Rider.transform.position + Quaternion.Euler(0f, Yaw, 0f) *
                new Vector3(UnityEngine.Random.Range(-1.5f, 1.5f), UnityEngine.Random.Range(1.5f, 3f), -1.3f) * fit;
            Fx.Emit(motes, p, -Velocity * 0.2f + Vector3.up * 0.3f, UnityEngine.Random.Range(0.05f, 0.12f),
                UnityEngine.Random.Range(0.4f, 0.9f), new Color(0.55f, 0.8f, 1f, 0.7f));
        }
    }

    protected override void OnVanish(float k, float dt)
    {
        base.OnVanish(k, dt);
        // Fades out by the inverse of the vanish progress k.
        SetAlpha(1f - k);
    }

    protected override void OnDestroy()
    {
        // Leaves Live so EndAll no longer reaches this instance.
        Live.Remove(this);
        base.OnDestroy();
    }
}

internal class MadaraMeteorFx : MonoBehaviour
{
    /// <summary>
    /// One falling rock. Start and Land are times on the t clock, Radius is the blast size that
    /// also sets the rock's scale, and Done marks that it has landed.
    /// </summary>
    private class Rock
    {
        public Transform T;
        public Vector3 From;
        public float Start;
        public float Land;
        public float Radius;
        public bool Done;
        public Light Light;
    }

    private readonly List<Rock> rocks = new List<Rock>();
    private readonly List<Material> mats = new List<Material>();
    private Vector3 at;
    private float t;
    private float end;
    private FMODUnity.EventReference impact;
    private ParticleSystem fire;
    private ParticleSystem smoke;
    private ParticleSystem debris;
    private LineRenderer ring;
    /// <summary>
    /// Starts far in the past, so the ring's progress is already 1 and the ring stays hidden until
    /// a landing sets ringAt.
    /// </summary>
    private float ringAt = -10f;
    private float ringRadius;
    private Transform scorch;
    private Material scorchMat;
    private float scorchSize;

    /// <summary>
    /// Sets every field Update reads. Example: with fall 1 and delay 0.5, the first rock flies from
    /// 0 to 1, the second lands at 1.5 after starting at max(0.2, 0.25) = 0.25, and end is 8.5.
    /// </summary>
    public void Init(Vector3 at, float fall, float delay, float yaw, float r1, float r2, FMODUnity.EventReference impact)
    {
        this.at = at;
        this.impact = impact;
        fire = Fx.NewParticles(transform, "fire", 900, -0.15f);
        smoke = Fx.NewParticles(transform, "smoke", 500, -0.05f);
        debris = Fx.NewParticles(transform, "debris", 300, 1f);
        ring = Fx.NewLine(transform, "ring");
        ring.sharedMaterial = Fx.SoftLine;
        ring.loop = true;
        ring.positionCount = 48;
        Fx.SetLine(ring, Color.white, 0f, 0f);

        Vector3 dir = Quaternion.Euler(0f, yaw, 0f) * Vector3.back;
        Add(at + Vector3.up * 34f + dir * 18f, 0f, fall, r1);
        float t2 = fall + delay;
        Add(at + Vector3.up * 40f + Quaternion.Euler(0f, 25f, 0f) * dir * 22f, Mathf.Max(0.2f, t2 - fall * 1.25f), t2, r2);
        // The object lives 7 seconds past the last landing, so smoke settles and the scorch can
        // fade.
        end = t2 + 7f;
    }

    private void Add(Vector3 from, float start, float land, float blast)
    {
        Transform t = new GameObject("rock").transform;
        t.SetParent(transform, false);
        t.position = from;
        // Blast 10 gives scale 3, so the core sphere is 6 units across; the clamp keeps scale
        // between 0.8 and 6.
        float scale = Mathf.Clamp(blast * 0.3f, 0.8f, 6f);
        Material armor = Fx.Solid(new Color(0.24f, 0.14f, 0.1f, 1f), 0.05f, false);
        Material hot = Fx.Solid(new Color(1f, 0.45f, 0.12f, 1f), 0.9f, false);
        // Each rock creates its own two materials, tracked in mats so OnDestroy can free them.
        mats.Add(armor);
        mats.Add(hot);
        Fx.Part(t, PrimitiveType.Sphere, Vector3.zero, Vector3.one * scale * 2f, Vector3.zero, armor);
        // Nine lumps sit on random surface directions; every third one (i = 0, 3, 6) uses the hot
        // material.
        for (int i = 0; i < 9; i++)
        {
            Vector3 d = UnityEngine.Random.onUnitSphere;
            Fx.Part(t, PrimitiveType.Sphere, d * scale * 0.75f, Vector3.one * scale * UnityEngine.Random.Range(0.6f, 1f),
                UnityEngine.Random.insideUnitSphere * 180f, i % 3 == 0 ? hot : armor);
        }
        GameObject g = new GameObject("light");
        g.transform.SetParent(t, false);
        Light l = Fx.AddLight(g, new Color(1f, 0.5f, 0.2f), scale * 8f);
        // The rock stays hidden until Update reaches its Start time.
        t.gameObject.SetActive(false);
        rocks.Add(new Rock { T = t, From = from, Start = start, Land = land, Radius = blast, Light = l });
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        t += dt;
        foreach (Rock r in rocks)
        {
            if (r.Done || t < r.Start)
            {
                continue;
            }
            if (!r.T.gameObject.activeSelf)
            {
                r.T.gameObject.SetActive(true);
            }
            // The flight time is floored at 0.1 to avoid dividing by zero when Land equals Start.
            // Squaring k in the next line makes the fall accelerate.
            float k = Mathf.Clamp01((t - r.Start) / Mathf.Max(0.1f, r.Land - r.Start));
            float e = k * k;
            // The aim point is raised by 0.15 of the radius, so the rock ends above the impact
            // point rather than at ground level.
            Vector3 pos = Vector3.Lerp(r.From, at + Vector3.up * r.Radius * 0.15f, e);
            Vector3 dir = (at - r.From).normalized;
            r.T.position = pos;
            r.T.Rotate(new Vector3(40f, 25f, 10f) * dt, Space.Self);

            for (int i = 0; i < 6; i++)
            {
                Vector3 off = UnityEngine.Random.insideUnitSphere * r.Radius * 0.25f;
                Fx.Emit(fire, pos + off - dir * r.Radius * 0.2f, -dir * UnityEngine.Random.Range(2f, 6f) + UnityEngine.Random.insideUnitSphere,
                    UnityEngine.Random.Range(0.6f, 1.6f) * r.Radius * 0.25f, UnityEngine.Random.Range(0.3f, 0.7f),
                    UnityEngine.Random.value < 0.5f ? new Color(1f, 0.6f, 0.15f, 0.9f) : new Color(1f, 0.3f, 0.08f, 0.85f));
            }
            if (UnityEngine.Random.value < 0.7f)
            {
                Fx.Emit(smoke, pos - dir * r.Radius * 0.4f, -dir * 2f + UnityEngine.Random.insideUnitSphere,
                    UnityEngine.Random.Range(1f, 2.2f) * r.Radius * 0.3f, UnityEngine.Random.Range(1.2f, 2.2f),
                    new Color(0.18f, 0.15f, 0.14f, 0.6f));
            }
            // Landing happens on the frame k reaches 1. Done keeps the rock out of further
            // updates.
            if (k >= 1f)
            {
                r.Done = true;
                Land(r);
            }
        }

        if (ring != null)
        {
            // The ring expands over 0.6 seconds from radius 0.5 to 1.3 times the blast; blast 10
            // reaches 13.
            float k = Mathf.Clamp01((t - ringAt) / 0.6f);
            if (k < 1f)
            {
                Fx.Circle(ring, at + Vector3.up * 0.15f, Vector3.right, Vector3.forward, Mathf.Lerp(0.5f, ringRadius * 1.3f, k));
                Fx.SetLine(ring, new Color(1f, 0.75f, 0.45f, 1f), 1f - k, 0.45f);
            }
            else
            {
                Fx.SetLine(ring, Color.white, 0f, 0f);
            }
        }
        if (scorchMat != null)
        {
            // The scorch keeps full alpha until 2 seconds before end, then fades linearly; with 1
            // second left, alpha is 0.375.
            float a = Mathf.Clamp01((end - t) / 2f);
            Fx.SetColor(scorchMat, new Color(0.05f, 0.03f, 0.02f, 0.75f * a));
        }

        if (t >= end)
        {
            Destroy(gameObject);
        }
    }

    private void Land(Rock r)
    {
        if (r.T != null)
        {
            r.T.gameObject.SetActive(false);
        }
        float blast = r.Radius;
        Fx.PlaySound(impact, at);
        // Blast 10 gives a shake radius of 50 and strength 0.85, while blast 2 gives 10 and 0.37.
        Fx.Shake(at, blast * 5f, Mathf.Clamp(0.25f + blast * 0.06f, 0.3f, 0.9f));
        Fx.GamePoof(at + Vector3.up * 0.5f, Mathf.Clamp(blast * 0.4f, 0.5f, 4f));
        for (int i = 0; i < 70; i++)
        {
            Vector3 d = UnityEngine.Random.onUnitSphere;
            // Forces burst directions upward: y ends between 0.2 and 1.0. The smoke and debris
            // loops below use the ranges 0.1 to 0.6 and 0.6 to 1.6.
            d.y = Mathf.Abs(d.y) * 0.8f + 0.2f;
            Fx.Emit(fire, at + Vector3.up * 0.3f, d * UnityEngine.Random.Range(2f, 9f) * blast * 0.25f,
                UnityEngine.Random.Range(0.5f, 1.5f) * blast * 0.2f, UnityEngine.Random.Range(0.4f, 0.9f),
                UnityEngine.Random.value < 0.5f ? new Color(1f, 0.7f, 0.2f, 0.95f) : new Color(1f, 0.35f, 0.08f, 0.9f));
        }
        for (int i = 0; i < 40; i++)
        {
            Vector3 d = UnityEngine.Random.onUnitSphere;
            d.y = Mathf.Abs(d.y) * 0.5f + 0.1f;
            Fx.Emit(smoke, at + Vector3.up * 0.5f + UnityEngine.Random.insideUnitSphere * blast * 0.3f, d * UnityEngine.Random.Range(1f, 4f) * blast * 0.2f,
                UnityEngine.Random.Range(1.2f, 2.6f) * blast * 0.3f, UnityEngine.Random.Range(1.8f, 3.2f),
                new Color(0.2f, 0.17f, 0.15f, 0.55f));
        }
        for (int i = 0; i < 40; i++)
        {
            Vector3 d = UnityEngine.Random.onUnitSphere;
            d.y = Mathf.Abs(d.y) + 0.6f;
            Fx.Emit(debris, at + Vector3.up * 0.3f, d * UnityEngine.Random.Range(3f, 8f), UnityEngine.Random.Range(0.12f, 0.35f),
                UnityEngine.Random.Range(0.8f, 1.6f), new Color(0.3f, 0.2f, 0.15f, 1f));
        }

        // Each landing restarts the ring, sized to that rock's blast.
        ringAt = t;
        ringRadius = blast;
        GameObject f = new GameObject("flash");
        f.transform.SetParent(transform, false);
        f.transform.position = at + Vector3.up;
        Light l = Fx.AddLight(f, new Color(1f, 0.6f, 0.3f), blast * 4f);
        l.intensity = 6f;
        // Hands the flash light to FadeLight with a time of 0.6.
        f.AddComponent<FadeLight>().Init(l, 0.6f);

        // The scorch only grows. It is created on the first landing and resized only when a later
        // blast is larger; the disc becomes 1.4 times the blast across.
        if (blast > scorchSize)
        {
            scorchSize = blast;
            if (scorch == null)
            {
                scorchMat = Fx.Tinted(new Color(0.05f, 0.03f, 0.02f, 0.75f));
                mats.Add(scorchMat);
                GameObject s = Fx.Part(transform, PrimitiveType.Cylinder, at + Vector3.up * 0.03f, Vector3.one, Vector3.zero, scorchMat);
                scorch = s.transform;
                // Sets the world position again after creation, independent of how Part applies
                // its position argument.
                scorch.position = at + Vector3.up * 0.03f;
            }
            scorch.localScale = new Vector3(blast * 1.4f, 0.005f, blast * 1.4f);
        }
    }

    /// <summary>
    /// Frees the materials this instance created for rocks and scorch.
    /// </summary>
    private void OnDestroy()
    {
        foreach (Material m in mats)
        {
            if (m != null)
            {
                Object.Destroy(m);
            }
        }
    }
}

internal class MadaraSwirlFx : MonoBehaviour
{
    private readonly LineRenderer[] arms = new LineRenderer[3];
    private float life;
    private float t;
    private Vector3 at;
    private ParticleSystem wisps;

    public void Init(Vector3 at, float life)
    {
        this.at = at;
        // Lifetime is clamped to 0.5 to 5 seconds.
        this.life = Mathf.Clamp(life, 0.5f, 5f);
        for (int a = 0; a < arms.Length; a++)
        {
            arms[a] = Fx.NewLine(transform, "arm" + a);
            arms[a].sharedMaterial = Fx.SoftLine;
            arms[a].positionCount = 16;
        }
        wisps = Fx.NewParticles(transform, "wisps", 120, -0.2f);
    }

    private void Update()
    {
        t += Time.deltaTime;
        // Fades in over 0.3 seconds and out over the last 0.4; with life 2, t = 1.8 gives k = 0.5.
        float k = Mathf.Clamp01(t / 0.3f) * Mathf.Clamp01((life - t) / 0.4f);
        for (int a = 0; a < arms.Length; a++)
        {
            for (int i = 0; i < 16; i++)
            {
                float f = i / 15f;
                // The three arms are 2.094 rad (120 degrees) apart and curl 4 rad along their
                // length while the swirl turns at 5 rad per second. The radius grows from 0 to 1,
                // so each line is a spiral from the center.
                float ang = t * 5f + a * 2.094f + f * 4f;
                float rad = f * 1f;
                arms[a].SetPosition(i, at + Vector3.up * 0.05f +
                    new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * rad);
            }
            Fx.SetLine(arms[a], new Color(0.45f, 0.2f, 0.7f, 1f), k, 0.18f);
        }
        // Roughly half the frames emit one rising wisp within 0.7 units of the center.
        if (UnityEngine.Random.value < 0.5f)
        {
            Fx.Emit(wisps, at + new Vector3(UnityEngine.Random.Range(-0.7f, 0.7f), 0.1f, UnityEngine.Random.Range(-0.7f, 0.7f)),
                Vector3.up * UnityEngine.Random.Range(0.5f, 1.5f), UnityEngine.Random.Range(0.1f, 0.25f),
                UnityEngine.Random.Range(0.4f, 0.8f), new Color(Fx.MadaraShadow.r, Fx.MadaraShadow.g, Fx.MadaraShadow.b, 0.7f));
        }
        if (t >= life)
        {
            Destroy(gameObject);
        }
    }
}
