/*
 * Visuals for slingshot pellets, a lingering smoke cloud and a fading beam shot, each an
 * OnePieceAnim that calls Hook at the start of Init and advances the inherited t by deltaTime in
 * Update. The pellet follows an arc that ends exactly at its target after travel seconds, emitting
 * trail particles each frame, then runs its kind's landing effect and destroys itself. The smoke
 * cloud emits an initial burst, then a steady rate scaled by radius until seconds have elapsed,
 * then stops emitting and is destroyed 2.5 s later. The god shot sets two fixed lines and bursts
 * at both ends once, then narrows and dims them over 1.1 s before being destroyed at 1.2 s.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// A slingshot pellet: visible ball with a particle trail, bursting on impact according to
/// its ammo. Self-timed so lag never strands it.
/// </summary>
internal class UsoppPelletFx : OnePieceAnim
{
    private OnePieceSpell spell;
    private Vector3 from, to;
    private float travel, radius;
    private UsoppPelletKind kind;
    private Transform ball;
    private ParticleSystem trail;

    public void Init(OnePieceSpell spell, Vector3 from, Vector3 to, float travel, UsoppPelletKind kind, float radius)
    {
        Hook();
        this.spell = spell;
        this.from = from;
        this.to = to;
        // The 0.05 floor keeps t / travel in Update from dividing by zero or a negative time.
        this.travel = Mathf.Max(0.05f, travel);
        this.kind = kind;
        this.radius = radius;
        transform.position = from;
        // Tabasco is red and Explosive near-black; any other kind gets grey.
        Color color = kind == UsoppPelletKind.Tabasco ? new Color(0.85f, 0.1f, 0.06f, 1f)
                    : kind == UsoppPelletKind.Explosive ? new Color(0.15f, 0.13f, 0.12f, 1f)
                    : new Color(0.55f, 0.55f, 0.58f, 1f);
        ball = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.14f, Vector3.zero,
            OnePieceFx.Solid(color, kind == UsoppPelletKind.Tabasco ? 0.5f : 0f)).transform;
        // Only Explosive pellets get an extra cylinder parented on top of the ball.
        if (kind == UsoppPelletKind.Explosive)
            Fx.Part(ball, PrimitiveType.Cylinder, new Vector3(0f, 0.6f, 0f), new Vector3(0.12f, 0.35f, 0.12f),
                Vector3.zero, OnePieceFx.Solid(new Color(0.75f, 0.65f, 0.45f, 1f), 0f));
        trail = Fx.NewParticles(transform, "trail", 120, 0.1f);
    }

    private Vector3 At(float k)
    {
        // The arc peaks at 4% of the distance, capped at 1.2; e.g. 10 m gives 0.4 and anything
        // from 30 m up gives 1.2.
        float arc = Mathf.Min(1.2f, Vector3.Distance(from, to) * 0.04f);
        // The sine term is zero at k = 0 and k = 1, so the pellet starts at from and ends exactly
        // at to.
        return Vector3.Lerp(from, to, k) + Vector3.up * (Mathf.Sin(k * Mathf.PI) * arc);
    }

    private void Update()
    {
        t += UnityEngine.Time.deltaTime;
        // Clamping makes the final frame sit exactly on the target even after a long frame
        // overshoots travel.
        float k = Mathf.Clamp01(t / travel);
        Vector3 p = At(k);
        if (ball != null)
        {
            ball.position = p;
            ball.Rotate(Vector3.right, 720f * UnityEngine.Time.deltaTime, Space.Self);
        }
        if (trail != null)
        {
            Color smoke = kind == UsoppPelletKind.Explosive ? new Color(1f, 0.8f, 0.3f, 1f)
                        : kind == UsoppPelletKind.Tabasco ? new Color(1f, 0.3f, 0.1f, 1f)
                        : new Color(0.7f, 0.7f, 0.7f, 0.7f);
            // Two trail particles per frame; Smoke pellets allow sizes up to 0.25 instead of 0.09.
            for (int i = 0; i < 2; i++)
                Fx.Emit(trail, p + UnityEngine.Random.insideUnitSphere * 0.05f, UnityEngine.Random.insideUnitSphere * 0.4f,
                    UnityEngine.Random.Range(0.04f, kind == UsoppPelletKind.Smoke ? 0.25f : 0.09f), 0.3f, smoke);
        }
        // Land runs on the first frame k reaches 1, and the object is destroyed right after, so it
        // lands once.
        if (k < 1f) return;
        Land();
        Destroy(gameObject);
    }

    private void Land()
    {
        // Kinds other than Explosive and Smoke have no landing effect here.
        switch (kind)
        {
            case UsoppPelletKind.Explosive:
                OnePieceFx.Burst(to, radius, new Color(1f, 0.85f, 0.4f, 1f), new Color(1f, 0.4f, 0.05f, 1f), 50);
                OnePieceFx.Burst(to + Vector3.up * 0.3f, radius * 0.8f, new Color(0.25f, 0.23f, 0.22f, 0.9f), new Color(0.45f, 0.42f, 0.4f, 0.8f), 20);
                Fx.GamePoof(to, radius * 0.5f);
                Fx.Shake(to, 12f, 0.25f);
                // The impact sound needs both the spell and its spellData; without them the
                // visuals still play.
                if (spell != null && spell.spellData != null) Fx.PlaySound(spell.spellData.impactEvent, to);
                break;
            case UsoppPelletKind.Smoke:
                Fx.GamePoof(to, 1f);
                break;
        }
    }
}

/// <summary>Rolling choking smoke: a swelling bank of particles filling the denied radius.</summary>
internal class UsoppSmokeFx : OnePieceAnim
{
    private float radius, seconds;
    private ParticleSystem ps;
    private float acc;

    public void Init(Vector3 center, float radius, float seconds)
    {
        Hook();
        transform.position = center;
        this.radius = radius;
        this.seconds = seconds;
        ps = Fx.NewParticles(transform, "smoke", 500, -0.03f);
        // Seventy initial puffs spread over 30–100% of the radius so the cloud starts already
        // filled.
        for (int i = 0; i < 70; i++)
            Puff(Mathf.Lerp(0.3f, 1f, UnityEngine.Random.value), 2.2f);
    }

    private void Puff(float spread, float life)
    {
        // spread scales a random point in the unit circle; 1 reaches the full radius, 0 stays at
        // the centre.
        Vector2 flat = UnityEngine.Random.insideUnitCircle * radius * spread;
        Vector3 at = transform.position + new Vector3(flat.x, UnityEngine.Random.Range(0.1f, 2.4f), flat.y);
        Color gray = Color.Lerp(new Color(0.42f, 0.42f, 0.44f, 0.85f), new Color(0.68f, 0.68f, 0.7f, 0.75f), UnityEngine.Random.value);
        // Puffs drift outward horizontally with a small rise; a puff at the exact centre
        // normalizes to zero and only rises.
        Fx.Emit(ps, at, new Vector3(flat.x, 0f, flat.y).normalized * UnityEngine.Random.Range(0.1f, 0.4f) + Vector3.up * 0.05f,
            UnityEngine.Random.Range(1.2f, 2.2f), life * UnityEngine.Random.Range(0.8f, 1.2f), gray);
    }

    private void Update()
    {
        t += UnityEngine.Time.deltaTime;
        // Once time is up, emission stops but live particles remain for 2.5 s, and disabling the
        // component keeps this branch from repeating.
        if (t >= seconds)
        {
            if (ps != null) ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            Destroy(gameObject, 2.5f);
            enabled = false;
            return;
        }
        // Emits 32 puffs per second times radius / 4, clamped to 0.5–3; e.g. radius 8 gives 64/s
        // and radius 1 gives 16/s. The accumulator carries fractions over, so slow frames still
        // get the right count.
        acc += UnityEngine.Time.deltaTime * 32f * Mathf.Clamp(radius / 4f, 0.5f, 3f);
        while (acc >= 1f)
        {
            acc -= 1f;
            Puff(UnityEngine.Random.value, 2f);
        }
    }
}

/// <summary>God Usopp's shot: a blinding crackling beam from the slingshot to the hit.</summary>
internal class UsoppGodShotFx : OnePieceAnim
{
    private LineRenderer core, glow;
    private Vector3 from, to;

    public void Init(Vector3 from, Vector3 to)
    {
        Hook();
        this.from = from;
        this.to = to;
        core = Fx.NewLine(transform, "core");
        glow = Fx.NewLine(transform, "glow");
        glow.sharedMaterial = Fx.SoftLine;
        // Both lines span from to to once; their endpoints never move afterwards.
        foreach (var line in new[] { core, glow })
        {
            line.SetPosition(0, from);
            line.SetPosition(1, to);
        }
        OnePieceFx.Burst(from, 0.6f, new Color(1f, 1f, 0.85f, 1f), new Color(1f, 0.7f, 0.3f, 1f), 16);
        OnePieceFx.Burst(to, 1.8f, new Color(1f, 1f, 0.9f, 1f), new Color(1f, 0.55f, 0.1f, 1f), 50);
        Fx.Shake(from, 6f, 0.2f);
        Fx.Shake(to, 14f, 0.35f);
        // Destruction at 1.2 s comes after Update's fade completes at 1.1 s.
        Destroy(gameObject, 1.2f);
    }

    private void Update()
    {
        t += UnityEngine.Time.deltaTime;
        float k = Mathf.Clamp01(t / 1.1f);
        // The core's width shrinks from 0.06 to 0.01; the glow's goes from 0.3 to 0.15 while its
        // third argument drops from 0.7 to 0.
        Fx.SetLine(core, new Color(1f, 1f, 0.92f, 1f), 1f - k, 0.05f * (1f - k) + 0.01f);
        Fx.SetLine(glow, new Color(1f, 0.65f, 0.25f, 1f), 0.7f * (1f - k), 0.3f * (1f - k * 0.5f));
    }
}
