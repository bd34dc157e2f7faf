using UnityEngine;

namespace JujutsuWand
{
    // A lingering aura around a living target: smoke/sparks drifting off the
    // body (rising for healing, trailing behind a mover) plus a soft glow
    // light. Carries the Healing / Speed / Sage / Curse / Flight effects for a
    // few seconds so the player can see who's buffed by what, then fades out.
    internal class AuraFx : MonoBehaviour
    {
        AuraStyle style;
        Transform target;
        float duration, t;
        float budget;                 // continuous emission accumulator
        Vector3 lastPos;
        ParticleSystem particles;
        Light glow;

        public void Init(AuraStyle style, Transform target, float duration)
        {
            this.style = style;
            this.target = target;
            this.duration = duration;
            lastPos = target.position;

            // Rising styles get the stronger upward pull (-0.05) so motes keep climbing; Speed and
            // Flight smoke drifts less.
            float gravity = style == AuraStyle.Healing || style == AuraStyle.Sage || style == AuraStyle.Curse ? -0.05f : -0.02f;
            particles = Fx.NewParticles(transform, "particles", 600, gravity);
            // Speed smoke keeps a constant size; Flight puffs grow from 0.7 to 1.6 while the
            // others shrink from 1 to 0.4 over their life.
            if (style != AuraStyle.Speed)
            {
                var size = particles.sizeOverLifetime;
                size.enabled = true;
                size.size = new ParticleSystem.MinMaxCurve(1f,
                    AnimationCurve.Linear(0f, style == AuraStyle.Flight ? 0.7f : 1f,
                                          1f, style == AuraStyle.Flight ? 1.6f : 0.4f));
            }

            // Only these three styles own a glow light; Update checks glow for null because Speed
            // and Flight have none.
            if (style == AuraStyle.Healing || style == AuraStyle.Sage || style == AuraStyle.Curse)
            {
                var gl = new GameObject("glow");
                gl.transform.SetParent(transform, false);
                glow = Fx.AddLight(gl,
                    style == AuraStyle.Curse ? Fx.CursePurple
                    : style == AuraStyle.Sage ? Fx.SageOrange : Fx.HealColor, 4f);
            }
        }

        void Update()
        {
            t += Time.deltaTime;
            // Particles already in the air get 2.5 seconds past the duration to finish before the
            // object is destroyed, so anything outlived by that window is cut off.
            if (t >= duration + 2.5f) { Destroy(gameObject); return; }
            // A destroyed target also ends emission early, but the object still waits for the full
            // duration plus 2.5 seconds before it removes itself.
            if (t >= duration || target == null)
            {
                // winding down: just let what's in the air finish
                if (glow != null) glow.intensity = Mathf.MoveTowards(glow.intensity, 0f, Time.deltaTime * 4f);
                return;
            }

            Vector3 pos = target.position;
            // Speed is distance over frame time; the 0.0001 floor keeps a zero-length frame from
            // dividing by zero. Example: 0.05 moved in 0.02 s gives 2.5, above the 1.5 threshold.
            float speed = (pos - lastPos).magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
            Vector3 motion = pos - lastPos;
            lastPos = pos;

            float rate = style == AuraStyle.Healing ? 30f
                       : style == AuraStyle.Speed ? (speed > 1.5f ? 30f : 4f)
                       : style == AuraStyle.Sage ? 45f
                       : style == AuraStyle.Curse ? 35f : 40f;
            // Fractional emission carries over between frames, so 30 per second at 60 fps emits
            // one particle every second frame rather than rounding to none.
            budget += rate * Time.deltaTime;
            int guard = 0;
            // At most 20 particles per frame, so a long hitch cannot dump a burst; any excess
            // stays in the budget and drains on later frames.
            while (budget >= 1f && guard++ < 20)
            {
                budget -= 1f;
                EmitOne(pos, motion);
            }

            if (glow != null)
            {
                glow.transform.position = pos + Vector3.up;    // breast height, not feet
                glow.intensity = 1.6f + 0.6f * Mathf.Sin(t * 6f);
            }
        }

        void EmitOne(Vector3 pos, Vector3 motion)
        {
            switch (style)
            {
                case AuraStyle.Healing:
                {   // green motes rising off the body, float wider at the top
                    Vector2 ring = Random.insideUnitCircle;
                    // Normalizing pins each mote to a ring 0.3 to 0.6 from the centre instead of
                    // filling the disc, so the body itself stays clear.
                    Vector2 flat = ring.normalized * Random.Range(0.3f, 0.6f);
                    Vector3 at = pos + new Vector3(flat.x, Random.Range(0.1f, 1.9f), flat.y);
                    Color c = Random.value < 0.7f ? Fx.HealColor : Color.white;
                    Fx.Emit(particles, at, Vector3.up * Random.Range(0.6f, 1.2f), Random.Range(0.06f, 0.13f), Random.Range(0.8f, 1.4f), c);
                    break;
                }
                case AuraStyle.Sage:
                {   // orange sparks drifting up and out — soft judgment aura
                    Vector2 ring = Random.insideUnitCircle;
                    Vector2 flat = ring.normalized * Random.Range(0.25f, 0.5f);
                    Vector3 at = pos + new Vector3(flat.x, Random.Range(0f, 1.8f), flat.y);
                    Color c = Random.value < 0.6f ? Fx.SageOrange : new Color(1f, 0.88f, 0.4f, 1f);
                    Fx.Emit(particles, at, Vector3.up * Random.Range(0.8f, 1.6f) + new Vector3(flat.x, 0, flat.y) * 0.4f,
                            Random.Range(0.08f, 0.2f), Random.Range(0.5f, 0.9f), c);
                    break;
                }
                case AuraStyle.Curse:
                {   // dark purple wisps billowing off the cursed body
                    Vector2 ring = Random.insideUnitCircle * 0.45f;
                    Vector3 at = pos + new Vector3(ring.x, Random.Range(0.2f, 1.8f), ring.y);
                    Color c = Random.value < 0.55f ? new Color(0.05f, 0.02f, 0.08f, 0.9f) : Fx.CursePurple;
                    Fx.Emit(particles, at, Vector3.up * Random.Range(0.3f, 0.9f) + Random.insideUnitSphere * 0.3f,
                            Random.Range(0.1f, 0.25f), Random.Range(0.6f, 1.1f), c);
                    break;
                }
                case AuraStyle.Speed:
                {   // smoke streaming away from the direction travelled
                    // A stationary target has no direction to trail, so the smoke centres on the
                    // body instead of normalizing a zero vector.
                    Vector3 back = motion.sqrMagnitude > 1e-6f ? -motion.normalized : Vector3.zero;
                    Vector3 at = pos + back * 0.3f + new Vector3(Random.Range(-0.25f, 0.25f), Random.Range(0.05f, 0.4f), Random.Range(-0.25f, 0.25f));
                    Fx.Emit(particles, at, Vector3.up * 0.3f + Random.insideUnitSphere * 0.3f,
                            Random.Range(0.25f, 0.55f), Random.Range(0.6f, 1f), Fx.SmokeColor);
                    break;
                }
                default:
                {   // wispy darker/grayish smoke puffs around the body — swirling
                    // and billowing in every direction (a flying vehicle, not a
                    // speed streak), so the hovering is obvious at a glance
                    Vector3 at = pos + new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(-0.1f, 0.3f), Random.Range(-0.3f, 0.3f));
                    Color c = Color.Lerp(Fx.SmokeColor, new Color(0.75f, 0.75f, 0.72f, 0.5f), Random.value);
                    Fx.Emit(particles, at, Vector3.down * Random.Range(0.3f, 0.9f) + Random.insideUnitSphere * 0.3f,
                            Random.Range(0.35f, 0.8f), Random.Range(1f, 1.6f), c);
                    break;
                }
            }
        }
    }
}
