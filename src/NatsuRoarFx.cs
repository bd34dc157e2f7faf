using UnityEngine;
using YAPYAP;
using FMODUnity;

namespace JujutsuWand;

// A flame jet from the caster along the aim direction, cut short by terrain.
// Boosted, the flames are larger and partly golden.
internal class NatsuRoarFx : EdwardKitFx
{
    private Pawn pawn;
    private float range;
    private bool boosted;
    private ParticleSystem fire;
    private Light glow;
    private float nextSound;
    private EventReference impact;

    public void Init(Pawn pawn, float seconds, float range, bool boosted, EventReference impact)
    {
        Hook();
        this.pawn = pawn;
        this.range = range;
        this.boosted = boosted;
        this.impact = impact;
        // Flows for the given seconds, then 0.6s more for the glow to fade out.
        life = Mathf.Max(0.2f, seconds) + 0.6f;
        fire = Fx.NewParticles(transform, "fire", 900, -0.2f);
        glow = RoyFx.Glow(transform, pawn.transform.position, RoyFx.Flame, 10f, 4f);
    }

    protected override void Tick(float k)
    {
        if (pawn == null) { Destroy(gameObject); return; } // the caster went away

        // Not flowing during the final 0.6s, which only fades the glow.
        bool flowing = t < life - 0.6f;
        // Falls back to the body's forward when the aim vector is near zero.
        Vector3 dir = pawn.AimDirection.sqrMagnitude > 0.0001f ? pawn.AimDirection.normalized : pawn.transform.forward;
        Vector3 from = pawn.LookOrigin - Vector3.up * 0.15f + dir * 0.35f; // mouth-ish, a touch ahead so flame isn't born in the collider
        // The 0.4m extra pushes the flame a little into what it hits; Min keeps it within range.
        float length = Mathf.Min(range, Combat.FreeDistance(pawn.LookOrigin, dir, range, 0.3f, pawn.transform) + 0.4f);

        if (glow != null)
        {
            glow.transform.position = from + dir * length * 0.5f;
            // Falls 8 per second: from 4 to 0 in 0.5s, inside the 0.6s tail.
            glow.intensity = flowing ? 4f : Mathf.Max(0f, glow.intensity - Time.deltaTime * 8f);
        }
        if (!flowing || fire == null) return;

        // 18 particles per frame, so the jet reads solid.
        // Each puff is a fresh Random, so the burst is jittered per particle, not per frame.
        float push = length / 0.4f; // reaches the far end about 0.4s after leaving the mouth
        for (int i = 0; i < 18; i++)
        {
            Vector3 jitter = Random.insideUnitSphere * 0.22f;
            Vector3 vel = (dir + jitter).normalized * push * Random.Range(0.8f, 1.1f);
            Fx.Emit(fire, from + Random.insideUnitSphere * 0.08f, vel, Random.Range(0.25f, 0.55f) * (boosted ? 1.3f : 1f), 0.4f, NatsuFx.Flame(boosted));
        }

        // The odd puff of smoke along the jet, so the core doesn't read as one even orange stream.
        if (Random.value < 0.25f) Fx.Emit(fire, from + dir * length * Random.value, Vector3.up * 1.5f, 0.5f, 0.9f, RoyFx.Smoke);

        if (Time.time >= nextSound && length < range) // hit something: the flame gets an impact sound
        {
            // At most one impact sound every 0.4s.
            nextSound = Time.time + 0.4f;
            Fx.PlaySound(impact, from + dir * length);
        }
    }
}
