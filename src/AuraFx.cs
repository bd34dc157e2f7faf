/*
 * Drives a short-lived particle aura around a moving transform. Init builds one particle system
 * and its size curve, and for three of the styles it also adds a pulsing light. Update then paces
 * emission by time rather than by frame and hands each particle to EmitOne, which sets its
 * position, velocity, size, lifetime and colour for the style. Emission and the light's pulse run
 * only while the timer is under the duration and the target still exists. After that the light
 * fades, and the object destroys itself 2.5 seconds past the duration so the last particles can
 * play out.
 */
using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // An aura that follows a target for a while, emitting particles in the style of the spell.
    class AuraFx : MonoBehaviour
    {
        /// <summary>
        /// Set once in Init; it picks the emission rate, the size curve, the glow colour and the
        /// EmitOne branch.
        /// </summary>
        AuraStyle style;
        Transform target;
        float duration;
        /// <summary>
        /// Seconds since updating began; it is compared against duration for emission and against
        /// duration + 2.5 for self-destruction.
        /// </summary>
        float t;
        /// <summary>
        /// Fractional particle count carried from frame to frame, so slow rates still emit over
        /// several frames.
        /// </summary>
        float budget;          // particles are emitted at a rate, not per frame
        /// <summary>
        /// Target position from the previous emitting frame; the difference gives both the speed
        /// that sets the Speed rate and the motion vector that Speed puffs trail against.
        /// </summary>
        Vector3 lastPos;
        ParticleSystem particles;
        Light glow;

        public void Init(AuraStyle style, Transform target, float duration)
        {
            this.style = style;
            this.target = target;
            this.duration = duration;
            // Seeding lastPos here keeps the first frame's motion and speed near zero instead of
            // measuring from the origin.
            lastPos = target.position;

            // Healing, Sage and Curse pass -0.05 to the particle factory and every other style
            // passes -0.02; the same three styles get the glow light below.
            float up = style == AuraStyle.Healing || style == AuraStyle.Sage || style == AuraStyle.Curse
                ? -0.05f : -0.02f;
            particles = Fx.NewParticles(transform, "particles", 600, up);
            // Speed keeps the factory's default sizing; Flight puffs grow from 0.7 to 1.6 times
            // their start size over their life, and the other styles shrink from 1 to 0.4.
            if (style != AuraStyle.Speed)
            {
                var size = particles.sizeOverLifetime;
                size.enabled = true;
                size.size = new ParticleSystem.MinMaxCurve(1f,
                    AnimationCurve.Linear(0f, style == AuraStyle.Flight ? 0.7f : 1f, 1f, style == AuraStyle.Flight ? 1.6f : 0.4f));
            }
            if (style == AuraStyle.Healing || style == AuraStyle.Sage || style == AuraStyle.Curse)
            {
                GameObject g = new GameObject("glow");
                g.transform.SetParent(transform, false);
                glow = Fx.AddLight(g, style == AuraStyle.Curse ? Fx.CursePurple : (style == AuraStyle.Sage ? Fx.SageOrange : Fx.HealColor), 4f);
            }
        }

        void Update()
        {
            t += Time.deltaTime;
            if (t >= duration + 2.5f)         // the cast is long over, and the particles live on their own
            {
                Destroy(gameObject);
                return;
            }
            // Emission stops once the duration is reached or the target has been destroyed,
            // whichever comes first.
            if (t < duration && target != null)
            {
                Vector3 pos = target.position;
                // Units per second over this frame; the Max keeps a zero deltaTime from dividing
                // by zero. Only the Speed style reads it.
                float speed = (pos - lastPos).magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
                Vector3 motion = pos - lastPos;
                lastPos = pos;

                // Rates per second are Healing 30, Sage 45, Curse 35 and Flight 40. Speed uses 30
                // while the target moves faster than 1.5 units per second and 4 otherwise.
                float perSecond = style == AuraStyle.Healing ? 30f
                    : (style == AuraStyle.Speed ? (speed > 1.5f ? 30f : 4f)
                    : style == AuraStyle.Sage ? 45f
                    : style == AuraStyle.Curse ? 35f : 40f);
                // Example at 40 per second with 0.016 s frames: 0.64 is added per frame, so the
                // first frame emits nothing and the second reaches 1.28, emits one and carries
                // 0.28.
                budget += perSecond * Time.deltaTime;
                int i = 0;
                // At most 20 particles per frame; anything over that stays in budget and is paid
                // out on later frames.
                while (budget >= 1f && i++ < 20)
                {
                    budget -= 1f;
                    EmitOne(pos, motion);
                }
                if (glow != null)
                {
                    glow.transform.position = pos + Vector3.up;
                    // Pulses between 1.0 and 2.2 about once a second, since the sine advances 6
                    // radians per second.
                    glow.intensity = 1.6f + 0.6f * Mathf.Sin(t * 6f);
                }
            }
            else if (glow != null)
            {
                // the cast is over; the particles fade out on their own
                glow.intensity = Mathf.MoveTowards(glow.intensity, 0f, Time.deltaTime * 4f);
            }
        }

        /// <summary>
        /// Places a single particle relative to the target position; each branch chooses where
        /// around the body it appears, how it moves, and its size, lifetime and colour.
        /// </summary>
        void EmitOne(Vector3 pos, Vector3 motion)
        {
            switch (style)
            {
                case AuraStyle.Healing:
                    {
                        Vector2 inRing = UnityEngine.Random.insideUnitCircle;
                        // Normalising the random point keeps only its direction, so heal sparks
                        // sit on a hollow ring 0.3 to 0.6 from the centre rather than filling the
                        // disc.
                        Vector2 r = inRing.normalized * UnityEngine.Random.Range(0.3f, 0.6f);
                        Vector3 at = pos + new Vector3(r.x, UnityEngine.Random.Range(0.1f, 1.9f), r.y);
                        Color c = UnityEngine.Random.value < 0.7f ? Fx.HealColor : Color.white;
                        Fx.Emit(particles, at, Vector3.up * UnityEngine.Random.Range(0.6f, 1.2f),
                            UnityEngine.Random.Range(0.06f, 0.13f), UnityEngine.Random.Range(0.8f, 1.4f), c);
                        break;
                    }
                case AuraStyle.Sage:
                    {
                        // A gold column, rising and spreading outward a little.
                        Vector2 inRing = UnityEngine.Random.insideUnitCircle;
                        Vector2 r = inRing.normalized * UnityEngine.Random.Range(0.25f, 0.5f);
                        Vector3 at = pos + new Vector3(r.x, UnityEngine.Random.Range(0.0f, 1.8f), r.y);
                        Color c = UnityEngine.Random.value < 0.6f ? Fx.SageOrange : new Color(1f, 0.88f, 0.4f, 1f);
                        Fx.Emit(particles, at, Vector3.up * UnityEngine.Random.Range(0.8f, 1.6f)
                            + new Vector3(r.x, 0, r.y) * 0.4f,
                            UnityEngine.Random.Range(0.08f, 0.2f), UnityEngine.Random.Range(0.5f, 0.9f), c);
                        break;
                    }
                case AuraStyle.Curse:
                    {
                        Vector2 inDisc = UnityEngine.Random.insideUnitCircle;
                        // Unlike Healing and Sage, the point is not normalised, so Curse particles
                        // fill a solid disc of radius 0.45.
                        Vector2 r = inDisc * 0.45f;
                        Vector3 at = pos + new Vector3(r.x, UnityEngine.Random.Range(0.2f, 1.8f), r.y);
                        Color c = UnityEngine.Random.value < 0.55f ? new Color(0.05f, 0.02f, 0.08f, 0.9f) : Fx.CursePurple;
                        Fx.Emit(particles, at, Vector3.up * UnityEngine.Random.Range(0.3f, 0.9f)
                            + UnityEngine.Random.insideUnitSphere * 0.3f,
                            UnityEngine.Random.Range(0.1f, 0.25f), UnityEngine.Random.Range(0.6f, 1.1f), c);
                        break;
                    }
                case AuraStyle.Speed:
                    {
                        // Puffs start 0.3 behind the direction of travel. When the target barely
                        // moved (squared length under 1e-6) there is no direction to use, so they
                        // sit on the position itself.
                        Vector3 back = motion.sqrMagnitude > 1e-6f ? -motion.normalized : Vector3.zero;
                        Vector3 at = pos + back * 0.3f + new Vector3(
                            UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(0.05f, 0.4f),
                            UnityEngine.Random.Range(-0.25f, 0.25f));
                        Fx.Emit(particles, at, Vector3.up * 0.3f + UnityEngine.Random.insideUnitSphere * 0.3f,
                            UnityEngine.Random.Range(0.25f, 0.55f), UnityEngine.Random.Range(0.6f, 1f), Fx.SmokeColor);
                        break;
                    }
                default:    // Flight
                    {
                        // A cloud of grey at your feet, sinking and widening.
                        Vector3 at = pos + new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f),
                            UnityEngine.Random.Range(-0.1f, 0.3f), UnityEngine.Random.Range(-0.3f, 0.3f));
                        // Each puff gets a random blend between the smoke colour and a pale,
                        // half-transparent grey.
                        Color c = Color.Lerp(Fx.SmokeColor, new Color(0.75f, 0.75f, 0.72f, 0.5f), UnityEngine.Random.value);
                        Fx.Emit(particles, at, Vector3.down * UnityEngine.Random.Range(0.3f, 0.9f)
                            + UnityEngine.Random.insideUnitSphere * 0.3f,
                            UnityEngine.Random.Range(0.35f, 0.8f), UnityEngine.Random.Range(1f, 1.6f), c);
                        break;
                    }
            }
        }
    }
}
