/*
 * Plays a dash effect between two points. If a caster is given, it requests afterimages at the
 * start and at the midpoint. It also lays six streak lines with random offsets from start towards
 * end and emits dust at both points. Update shrinks the streaks over 0.3 s, then keeps the object
 * alive 0.7 s longer for the dust before destroying it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // Shunpo streak: two fading afterimages of the caster along the path, a few white streaks
    // laid from the start to the end point, and dust puffs at both ends.
    internal class FlashStepFx : MonoBehaviour
    {
        const float Life = 0.3f;
        readonly List<LineRenderer> streaks = new List<LineRenderer>();

        float t;

        public void Init(Transform caster, Vector3 from, Vector3 to)
        {
            Vector3 dir = DomainHelpers.Flat(to - from);
            // normal is perpendicular to both dir and world up, and it spreads the streaks
            // sideways.
            Vector3 normal = Vector3.Cross(Vector3.up, dir);

            if (caster != null)
            {
                Fx.Afterimage(caster, from, Fx.ShunpoWhite, 0.5f, 0.6f, dir * 0.25f);
                Fx.Afterimage(caster, Vector3.Lerp(from, to, 0.5f), Fx.ShunpoWhite, 0.22f, Life, dir * 0.2f);
            }

            for (int i = 0; i < 6; i++)
            {
                LineRenderer lr = Fx.NewLine(transform, "streak");
                lr.sharedMaterial = Fx.SoftLine;
                float height = Random.Range(0.25f, 1.75f);
                float off = Random.Range(-0.35f, 0.35f);
                lr.SetPosition(0, from + Vector3.up * height + normal * off);
                // The sideways offset shrinks to 30% at the end, and each end is pulled back along
                // dir by 0.3–1.2. The streaks narrow together and stop short of the target.
                lr.SetPosition(1, to + Vector3.up * height + normal * off * 0.3f - dir * Random.Range(0.3f, 1.2f));
                lr.widthCurve = new AnimationCurve(
                    new Keyframe(0f, 0f), new Keyframe(0.7f, 1f), new Keyframe(1f, 0.2f));
                streaks.Add(lr);
            }

            ParticleSystem dust = Fx.NewParticles(transform, "dust", 60, -0.05f);
            Color puff = new Color(0.78f, 0.78f, 0.82f, 0.55f);
            for (int i = 0; i < 16; i++)
                Fx.Emit(dust, from + new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(0.02f, 0.25f), Random.Range(-0.4f, 0.4f)),
                        -dir * Random.Range(0.5f, 2f) + Random.insideUnitSphere * 0.6f + Vector3.up * 0.4f, Random.Range(0.15f, 0.35f), Random.Range(0.4f, 0.8f), puff);
            for (int i = 0; i < 8; i++)
                Fx.Emit(dust, to + new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(0.02f, 0.2f), Random.Range(-0.3f, 0.3f)),
                        dir * Random.Range(0.3f, 1.2f) + Random.insideUnitSphere * 0.5f, Random.Range(0.12f, 0.28f), Random.Range(0.3f, 0.6f), puff);

            Step();
        }

        void Step()
        {
            // k runs from 1 at t=0 to 0 at t=0.3. For example, at t=0.15 the values passed to
            // SetLine are 0.4 and 0.045.
            float k = 1f - Mathf.Clamp01(t / Life);
            foreach (LineRenderer lr in streaks) Fx.SetLine(lr, Fx.ShunpoWhite, 0.8f * k, 0.09f * k);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (t > Life + 0.7f) { Destroy(gameObject); return; }    // dust after-puff outlives the streak
            // Steps continue 0.05 s past Life so at least one call lands with k clamped to 0.
            if (t <= Life + 0.05f) Step();
        }
    }
}
