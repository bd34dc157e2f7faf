using UnityEngine;

using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// A fireball travelling to where it will land. The ball throbs while it flies and throws
/// sparks; on arrival it bursts, leaves a ring of fire on the ground, and shakes the area.
/// With a fist, knuckles are added to the front of the ball.
/// </summary>
internal class AceFireballFx : OnePieceAnim
{
    OnePieceSpell spell;
    Vector3 from, to;
    float travel, radius, size;
    Transform ball;
    ParticleSystem flames;
    Light light;

    public void Init(OnePieceSpell spell, Vector3 from, Vector3 to, float travel, float radius, float size, bool fist)
    {
        Hook();

        this.spell = spell;
        this.from = from;
        this.to = to;
        // Floored at 0.05 s so t / travel never divides by zero.
        this.travel = Mathf.Max(0.05f, travel);
        this.radius = radius;
        this.size = size;
        transform.position = from;

        ball = new GameObject("ball").transform;
        ball.SetParent(transform, false);

        Vector3 dir = to - from;
        // A zero-length flight falls back to facing forward.
        ball.rotation = Quaternion.LookRotation(dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.forward);

        Material core = OnePieceFx.Solid(Fx.AceCore, 1f);
        Material aura = OwnedMaterials.Own(this, Fx.Tinted(new Color(1f, 0.5f, 0.1f, 0.55f)));

        Fx.Part(ball, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.45f * size, Vector3.zero, core);
        Fx.Part(ball, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.75f * size, Vector3.zero, aura);

        if (fist)
        {
            for (int i = 0; i < 4; i++)
            {
                // Four knuckles from -0.3 to 0.3 in steps of 0.2, placed at +z, the travel
                // direction.
                Fx.Part(ball, PrimitiveType.Sphere, new Vector3((-0.3f + i * 0.2f) * size, 0.12f * size, 0.32f * size), Vector3.one * 0.22f * size, Vector3.zero, core);
            }
        }

        this.flames = Fx.NewParticles(transform, "flames", 400, -0.5f);
        this.light = OnePieceFx.AddLight(ball.gameObject, Fx.AceFlame, 6f * size, 2.5f);
    }

    void Update()
    {
        t += Time.deltaTime;
        float p = Mathf.Clamp01(t / travel);
        Vector3 pos = Vector3.Lerp(from, to, p);

        if (ball != null)
        {
            ball.position = pos;
            // Throbs by ±6% on top of the part sizes already scaled by size.
            ball.localScale = Vector3.one * (1f + Mathf.Sin(t * 30f) * 0.06f);
        }

        // Flames per frame. For example, size 0.5 gives 3. They still emit on the impact frame.
        int burst = Mathf.RoundToInt(6f * size);

        for (int i = 0; i < burst; i++)
        {
            Fx.Emit(
                flames,
                pos + Random.insideUnitSphere * 0.35f * size,
                Random.insideUnitSphere * 1.2f + Vector3.up * 0.8f,
                Random.Range(0.15f, 0.4f) * size,
                Random.Range(0.2f, 0.45f),
                Color.Lerp(Fx.AceFlame, Fx.AceDeep, Random.value));
        }

        // The impact block below runs only once, because the component is disabled at its end.
        if (p < 1f)
        {
            return;
        }

        // Impact: burst, ground ring, poof, and shake for whoever is nearby.
        OnePieceFx.Burst(to, radius, Fx.AceCore, Fx.AceFlame, Mathf.RoundToInt(40f * Mathf.Sqrt(size)));
        // The ground is looked for from 0.3 above the landing point.
        OnePieceFx.Ring(Combat.GroundBelow(to + (Vector3.up * 0.3f), null, 4f), radius, 0.5f, Fx.AceFlame, 0.2f * size);
        Fx.GamePoof(to, radius * 0.4f);
        // The shake reaches four times the blast radius.
        Fx.Shake(to, radius * 4f, 0.2f * size);

        // The impact sound only plays when spell data is present.
        if (spell != null && spell.spellData != null)
        {
            Fx.PlaySound(spell.spellData.impactEvent, to);
        }

        if (ball != null)
        {
            // The light sits on the ball, so it goes with it.
            Destroy(ball.gameObject);
        }

        if (flames != null)
        {
            flames.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        // Stop updating so no more flames are emitted; remaining particles fade out.
        this.enabled = false;
        Destroy(gameObject, 1f);
    }
}
