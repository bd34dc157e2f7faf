/*
 * Two timed effects built on VenusaurTimedFx. In each, Init clamps its inputs, sets the inherited
 * life and creates its particles and lines, and Tick then redraws them from the inherited clock t.
 * The sandstorm sprays swirling sand, spins six wind arcs and hides the local player while they
 * are inside its cylinder. The fissure lays its cracks out once and ramps their glow over the
 * delay. It then fires a single blast of dust, shake and sound, and fades the cracks shut.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;
using Mirror;

namespace JujutsuWand
{
    // sand storm cloud around a spot, hides the local player while they stand inside it
    internal class GarchompSandFx : VenusaurTimedFx
    {
        private const string HideKey = "GarchompSandstorm";

        private Vector3 at;
        private float radius;
        private readonly LineRenderer[] gusts = new LineRenderer[6];
        private ParticleSystem sand;

        public void Init(Vector3 at, float radius, float seconds)
        {
            this.at = at;
            // Radius is held to 1–30 and life to 0.5–120 s; the radius sets both the emit rate and
            // the hide area.
            this.radius = Mathf.Clamp(radius, 1f, 30f);
            life = Mathf.Clamp(seconds, 0.5f, 120f);
            sand = Fx.NewParticles(transform, "sand", 1500, 0f);
            for (int i = 0; i < gusts.Length; i++) gusts[i] = Line("gust" + i, 20);
        }

        protected override void Tick(float k)
        {
            float grow = Envelope(k, 0.05f, 0.08f);

            // sand swirls around the centre inside the cloud
            int emit = Mathf.RoundToInt(Mathf.Lerp(4f, 24f, Mathf.Clamp01(radius / 12f)) * grow);
            // Emit count is Lerp(4, 24, radius/12) times the envelope: radius 6 at full strength
            // gives 14 grains per tick, and radius 12 or more gives 24.
            for (int i = 0; i < emit; i++)
            {
                float ang = Random.value * Mathf.PI * 2f;
                // The square root spreads grains evenly over the disc's area instead of bunching
                // them at the centre.
                float rr = Mathf.Sqrt(Random.value) * radius;
                Vector3 pos = at + new Vector3(Mathf.Cos(ang) * rr, Random.Range(0.1f, 3.2f), Mathf.Sin(ang) * rr);
                // (-sin, 0, cos) is the circle's tangent at that angle, so grains circle the
                // centre, with a little random jitter added.
                Vector3 drift = new Vector3(-Mathf.Sin(ang), 0f, Mathf.Cos(ang)) * Random.Range(4f, 8f)
                                + Random.insideUnitSphere;
                Fx.Emit(sand, pos, drift, Random.Range(0.25f, 0.6f), Random.Range(0.8f, 1.4f),
                        new Color(Fx.GarchompSandColor.r, Fx.GarchompSandColor.g, Fx.GarchompSandColor.b, 0.55f));
            }
            // wind rings going around at different heights
            for (int g = 0; g < gusts.Length; g++)
            {
                LineRenderer lr = gusts[g];
                // Ring 0 sits at 0.35 of the radius and 0.4 up; ring 5 sits at 0.85 of the radius
                // and 2.65 up.
                float gr = radius * (0.35f + 0.1f * g);
                float gh = 0.4f + g * 0.45f;
                for (int i = 0; i < lr.positionCount; i++)
                {
                    float p = i / (float)(lr.positionCount - 1);
                    // Lower rings turn faster (1.6 per unit of t for ring 0, 1.0 for ring 5) and
                    // start 1.1 rad apart; p spans a 1.2 rad arc, not a full circle.
                    float ang = t * (1.6f - g * 0.12f) + g * 1.1f + p * 1.2f;
                    lr.SetPosition(i, at + new Vector3(Mathf.Cos(ang) * gr,
                        gh + Mathf.Sin(p * 6f) * 0.1f, Mathf.Sin(ang) * gr));
                }
                Fx.SetLine(lr, Fx.GarchompSandColor, grow * 0.35f, 0.18f);
            }

            // inside the cloud the local player is hidden
            Pawn us = Pawn.LocalInstance;
            if (us != null && !us.IsDead)
            {
                Vector3 d = us.transform.position - at;
                // The hide area is a vertical cylinder reaching from 2 below to 6 above the
                // centre; the player is added again on each tick they stay inside.
                if (new Vector2(d.x, d.z).magnitude <= radius && d.y > -2f && d.y < 6f)
                    LocalHide.Add(us, HideKey, 0.6f);
            }
        }
    }

    // a fissure opens, glows while it charges, then blows with dust, shake and sound
    internal class GarchompFissureFx : VenusaurTimedFx
    {
        private Vector3 at;
        private float delay;
        private EventReference sound;
        private readonly LineRenderer[] cracks = new LineRenderer[5];
        private LineRenderer glow;
        private ParticleSystem dust;
        private bool boomed;

        public void Init(Vector3 at, float delay, EventReference sound)
        {
            this.at = at + Vector3.up * 0.04f;
            // The delay floor keeps t / delay finite in Tick; life covers the delay plus the 0.6 s
            // hold and the 0.8 s close.
            this.delay = Mathf.Clamp(delay, 0.1f, 3f);
            this.sound = sound;
            life = this.delay + 1.6f;
            dust = Fx.NewParticles(transform, "dust", 400, 0.3f);

            // a line of fissures across the spot, a wider one down the middle glowing hot
            Vector3 along = Quaternion.Euler(0f, Random.Range(0f, 180f), 0f) * Vector3.forward;
            Vector3 across = Vector3.Cross(Vector3.up, along);
            glow = Line("glow", 14);
            for (int c = 0; c < cracks.Length; c++)
            {
                LineRenderer cr = Line("crack" + c, 14);
                // Offsets run from -0.24 to 0.24, so crack 2 is the centred one that the glow line
                // copies.
                float off = (c - 2) * 0.12f;
                for (int i = 0; i < 14; i++)
                {
                    float a = i / 13f * 2f - 1f;
                    // a runs from -1 to 1, spreading the points 3.2 each way; the sideways jitter
                    // halves towards the tips.
                    Vector3 p = this.at + along * a * 3.2f + across * (off + Random.Range(-0.12f, 0.12f)) * (1f - Mathf.Abs(a) * 0.5f);
                    cr.SetPosition(i, p);
                    if (c == 2) glow.SetPosition(i, p + Vector3.up * 0.01f);
                }
                cracks[c] = cr;
            }
        }

        protected override void Tick(float k)
        {
            // With delay 1, live is 0.5 at t 0.5, stays at 1 from t 1 to 1.6, drops to 0.5 at t
            // 2.0 and is 0 from t 2.4.
            float slow = Mathf.Clamp01(t / delay);
            float shut = Mathf.Clamp01((t - delay - 0.6f) / 0.8f);
            float live = slow * (1f - shut);

            for (int c = 0; c < cracks.Length; c++)
                Fx.SetLine(cracks[c], Fx.CrackColor, 0.95f * (1f - shut), 0.05f + live * (c == 2 ? 0.5f : 0.15f));
            // the middle crack glows as the charge builds, pulsing before it goes
            Fx.SetLine(glow, Fx.GarchompMagma, live * (0.7f + 0.3f * Mathf.Sin(t * 20f)), live * 0.35f);
            // Dust appears with probability live on each tick, so it thickens as the charge
            // builds.
            if (Random.value < live)
                Fx.Emit(dust, at + Random.insideUnitSphere * 1.5f, Vector3.up * Random.Range(1f, 3f),
                    Random.Range(0.2f, 0.4f), 0.9f, Fx.DustColor);

            // the blast, sand throw + shake
            if (!boomed && t >= delay)
            {
                // boomed limits the blast to the first tick where t reaches the delay.
                boomed = true;
                for (int i = 0; i < 50; i++)
                    Fx.Emit(dust, at, Random.insideUnitSphere * 3f + Vector3.up * 4f, Random.Range(0.2f, 0.5f), 1f,
                        Random.value < 0.3f ? Fx.GarchompMagma : Fx.DustColor);
                Fx.Shake(at, 15f, 0.35f);
                Fx.PlaySound(sound, at);
            }
        }
    }
}
