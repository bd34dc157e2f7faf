/*
 * Draws a flaming fist that waits beside the caster and lunges to a blast point a little ahead of
 * the end point. Init builds the fist mesh, a fire particle system and a glow light, and sets the
 * effect's lifetime. Tick uses the elapsed time t to keep the fist at the caster's side until
 * travel is up, then moves it to the blast point while it trails fire. Once t reaches travel, a
 * single flame burst, smoke, sound and shake play, and the glow then fades out.
 */
using UnityEngine;
using YAPYAP;
using FMODUnity;

namespace JujutsuWand;

// Natsu Fist: a fiery fist held at the caster's side that lunges to the blast point when the travel
// time is up and bursts into flame and smoke there.
internal class NatsuFistFx : EdwardKitFx
{
    private Transform caster;
    private Vector3 end;
    private float travel;
    private float radius;
    private Vector3 fwd;
    private Transform fist;
    private ParticleSystem fire;
    private Light glow;
    private bool burst;
    private Vector3 blast;
    private EventReference impact;

    public void Init(Transform caster, Vector3 end, float travel, float radius, float yaw, EventReference impact)
    {
        Hook();
        this.caster = caster;
        this.end = end;
        // Travel is kept at least 0.05s. Life adds 1.1s so the burst and fade can play, so a
        // travel of 0.5 gives 1.6s.
        this.travel = Mathf.Max(0.05f, travel);
        this.radius = radius;
        this.impact = impact;
        fwd = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
        blast = end + Vector3.up * 1f + fwd * 0.9f; // body-level, a touch ahead along the flight line
        life = this.travel + 1.1f;

        var mat = EdwardKitMat.Solid(new Color(1f, 0.62f, 0.25f, 1f), 1.2f);
        fist = new GameObject("fist").transform;
        fist.SetParent(transform, false);
        Shape(fist, PrimitiveType.Cube, Vector3.zero, new Vector3(0.28f, 0.24f, 0.26f), Vector3.zero, mat);
        for (int i = 0; i < 4; i++) // knuckle nubs
            Shape(fist, PrimitiveType.Cube, new Vector3(-0.1f + i * 0.067f, 0.04f, 0.15f), new Vector3(0.06f, 0.1f, 0.08f), Vector3.zero, mat);
        fire = Fx.NewParticles(transform, "fire", 500, -0.3f);
        glow = RoyFx.Glow(transform, blast, RoyFx.Flame, 6f, 2.5f);
    }

    protected override void Tick(float k)
    {
        if (fist != null)
        {
            // If the caster is gone, the fist waits at the blast point.
            Vector3 start = caster != null ? caster.position + Vector3.up * 1.1f + caster.right * 0.25f + fwd * 0.75f : blast;
            // The lunge takes 0.06s, so at travel + 0.03 the fist is halfway to the blast point.
            fist.position = t < travel ? start : Vector3.Lerp(start, blast, Mathf.Clamp01((t - travel) / 0.06f));
            fist.rotation = Quaternion.LookRotation(fwd);
            fist.gameObject.SetActive(t < travel + 0.12f); // hidden shortly after it lands
            // The trail stops 0.1s after landing, just before the fist is hidden at 0.12s.
            if (t < travel + 0.1f) // a flaming trail
                for (int i = 0; i < 5; i++)
                    Fx.Emit(fire, fist.position + Random.insideUnitSphere * 0.15f, -fwd * Random.Range(2f, 5f) + Vector3.up * 0.8f, Random.Range(0.15f, 0.35f), 0.3f, NatsuFx.Flame(false));
            if (glow != null && t < travel) glow.transform.position = fist.position;
        }

        // The burst flag makes the landing effects fire once only.
        if (!burst && t >= travel) // the punch lands: flame burst, smoke, impact sound and shake
        {
            burst = true;
            RoyFx.Burst(fire, blast, radius, 90);
            EdwardKitPuff.At(blast, 12, radius * 0.6f, radius * 0.3f, 1.2f, RoyFx.Smoke, new Color(0.3f, 0.28f, 0.26f, 1f), -0.1f, Vector3.up);
            Fx.PlaySound(impact, blast);
            EdwardKit.Shake(blast, radius * 5f, 0.35f);
            if (glow != null) { glow.transform.position = blast; glow.range = radius * 4f; }
        }
        // The glow fades linearly over 0.6s from the landing, so at travel + 0.3 its intensity is
        // 3.
        if (burst && glow != null) glow.intensity = 6f * Mathf.Clamp01(1f - (t - travel) / 0.6f);
    }
}
