/*
 * Draws a flame beam from a caster point to a target point for a set time: a core line, a
 * flickering light at its middle, embers along the beam and smoke at the target. Everything fades
 * out over 0.3 s after the time ends, and the object removes itself 1.4 s after that, or sooner
 * when a round starts or ends.
 */
using FMODUnity;
using UnityEngine;

namespace JujutsuWand;

/// <summary>The flame beam in flight, from the caster to the target.</summary>
internal class BellatrixStreamFx : MonoBehaviour
{
    private Vector3 from;
    private Vector3 to;
    private float seconds;
    private float t;

    private ParticleSystem flames;
    private ParticleSystem smoke;
    private LineRenderer core;
    private Light lamp;

    public void Init(Vector3 from, Vector3 to, float seconds)
    {
        this.from = from;
        this.to = to;
        this.seconds = seconds;

        transform.position = from;

        flames = Fx.NewParticles(transform, "flames", 700, -0.15f);
        smoke = Fx.NewParticles(transform, "smoke", 250, -0.25f);
        core = Fx.NewLine(transform, "core");
        core.sharedMaterial = Fx.SoftLine;
        core.positionCount = 2;

        var lampGO = new GameObject("lamp");
        lampGO.transform.SetParent(transform, false);
        lamp = Fx.AddLight(lampGO, Fx.BellaFlame, 7f);

        RoundEvents.Started += End;
        RoundEvents.Ended += End;
    }

    private void End()
    {
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        t += Time.deltaTime;
        // Embers and smoke are spawned only while the beam is on.
        bool on = t < seconds;
        // Fade rises from 0 to 1 over the first 0.12 s and falls to 0 over 0.3 s after the beam
        // ends: 0.15 s after the end it is 0.5.
        float fade = Mathf.Clamp01(t / 0.12f) * (1f - Mathf.Clamp01((t - seconds) / 0.3f));

        Vector3 d = to - from;
        float len = d.magnitude;
        // When the points coincide, the embers are thrown toward world forward.
        Vector3 dir = len > 0.001f ? d / len : Vector3.forward;

        if (core != null)
        {
            core.SetPosition(0, from);
            // The core reaches the target 0.15 s after it starts.
            core.SetPosition(1, Vector3.Lerp(from, to, Mathf.Clamp01(t / 0.15f)));
            Fx.SetLine(core, Fx.BellaFlameCore, 0.8f * fade, 0.25f);
        }

        if (lamp != null)
        {
            lamp.transform.position = Vector3.Lerp(from, to, 0.5f);
            // The light swings between 1.9 and 3.1 before the fade is applied.
            lamp.intensity = (2.5f + Mathf.Sin(t * 30f) * 0.6f) * fade;
        }

        if (on)
        {
            // About 240 embers a second, held to between 1 and 20 per frame: 4 per frame at 60
            // fps.
            int n = Mathf.Clamp(Mathf.CeilToInt(Time.deltaTime * 240), 1, 20);
            for (int i = 0; i < n; i++)
            {
                float u = Random.value;                 // how far along the beam this ember sits
                // The scatter widens from 0.1 at the caster to 0.5 at the target.
                Vector3 origin = from + d * u + Random.insideUnitSphere * (0.1f + u * 0.4f);
                Vector3 vel = dir * Random.Range(4f, 9f) + Random.insideUnitSphere * 1.2f + Vector3.up * 0.4f;
                // Embers grow along the beam, reaching about 1.6 times their size at the target,
                // and their colour moves from the core colour toward orange or red the farther out
                // they sit.
                Fx.Emit(flames, origin, vel, Random.Range(0.18f, 0.45f) * (0.6f + u),
                    Random.Range(0.18f, 0.35f), Color.Lerp(Fx.BellaFlameCore,
                        Random.value < 0.5f ? Fx.BellaFlame : Fx.BellaFlameRed, u + Random.value * 0.3f));
            }
            // Smoke puffs at the target on about half of the frames.
            if (Random.value < 0.5f)
                Fx.Emit(smoke, to + Random.insideUnitSphere * 0.4f, Vector3.up * Random.Range(0.4f, 1.2f),
                    Random.Range(0.4f, 0.8f), Random.Range(0.6f, 1.1f), Fx.BellaSmoke);
        }

        // The extra 1.4 s covers the fade and lets the last particles die before the systems are
        // destroyed.
        if (t > seconds + 1.4f) Destroy(gameObject);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= End;
        RoundEvents.Ended -= End;
    }
}
