/*
 * Plays a one-second flash-step effect between two points. Init spawns two fading afterimages of
 * the caster, six streak lines from start to end and two bursts of dust. It then calls Step once
 * so the streaks are styled before the first frame. Update fades the streaks over the first .3s
 * and destroys the object after one second, which leaves time for the dust to finish.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JujutsuWand
{
    // The caster's own flash step: white silhouettes left where they stood
    // and halfway along, speed streaks along the path, and a short burst of
    // dust at both ends.
    internal class FlashStepFx : MonoBehaviour
    {
        private const float Life = .3f;

        private readonly List<LineRenderer> streaks =
            new List<LineRenderer>();

        private float t;

        public void Init(
            Transform caster,
            Vector3 from,
            Vector3 to)
        {
            var dir = DomainHelpers.Flat(to - from);
            // Horizontal axis perpendicular to the travel direction, used to spread the streaks
            // sideways.
            var side = Vector3.Cross(Vector3.up, dir);

            if (caster != null)
            {
                // Stronger copy at the start point that lasts .6s. A fainter copy at the midpoint
                // lasts only Life.
                Fx.Afterimage(
                    caster,
                    from,
                    Fx.ShunpoWhite,
                    .5f,
                    .6f,
                    dir * .25f);

                Fx.Afterimage(
                    caster,
                    Vector3.Lerp(from, to, .5f),
                    Fx.ShunpoWhite,
                    .22f,
                    Life,
                    dir * .2f);
            }

            const int count = 6;

            for (var i = 0; i < count; i++)
            {
                var line = Fx.NewLine(transform, "streak");
                line.sharedMaterial = Fx.SoftLine;

                var height = Random.Range(.25f, 1.75f);
                var lift = Random.Range(-.35f, .35f);

                line.SetPosition(
                    0,
                    from + Vector3.up * height + side * lift);

                // The end point keeps only 30% of the sideways offset, so the streaks converge
                // toward the path. It is also pulled back .3 to 1.2 along the travel direction, so
                // each streak stops short of the destination.
                line.SetPosition(
                    1,
                    to + Vector3.up * height + side * lift * Life -
                    dir * Random.Range(Life, 1.2f));

                // Zero width at the start end, widest at 70% of the way, and thinner at the
                // destination.
                line.widthCurve = new AnimationCurve(
                    new Keyframe(0f, 0f),
                    new Keyframe(.7f, 1f),
                    new Keyframe(1f, .2f));

                streaks.Add(line);
            }

            var dust = Fx.NewParticles(transform, "dust", 60, -.05f);
            var tone = new Color(.78f, .78f, .82f, .55f);

            // Sixteen puffs at the start are thrown backward and upward. Eight smaller ones follow
            // at the destination, thrown forward.
            for (var i = 0; i < 16; i++)
            {
                Fx.Emit(
                    dust,
                    from + new Vector3(
                        Random.Range(-.4f, .4f),
                        Random.Range(.02f, .25f),
                        Random.Range(-.4f, .4f)),
                    -dir * Random.Range(.5f, 2f) +
                    Random.insideUnitSphere * .6f + Vector3.up * .4f,
                    Random.Range(.15f, .35f),
                    Random.Range(.4f, .8f),
                    tone);
            }

            for (var i = 0; i < 8; i++)
            {
                Fx.Emit(
                    dust,
                    to + new Vector3(
                        Random.Range(-.3f, .3f),
                        Random.Range(.02f, .2f),
                        Random.Range(-.3f, .3f)),
                    dir * Random.Range(Life, 1.2f) +
                    Random.insideUnitSphere * .5f,
                    Random.Range(.12f, .28f),
                    Random.Range(Life, .6f),
                    tone);
            }

            Step();
        }

        void Step()
        {
            // Linear fade from 1 at t = 0 to 0 at t = Life. It scales both values passed to
            // SetLine for every streak.
            var fade = 1f - Mathf.Clamp01(t / Life);

            foreach (var line in streaks)
                Fx.SetLine(
                    line,
                    Fx.ShunpoWhite,
                    .8f * fade,
                    .09f * fade);
        }

        void Update()
        {
            t += Time.deltaTime;

            if (t > 1f)
            {
                Destroy(gameObject);
                return;
            }

            // Keeps calling Step a little past Life so the last call lands at fade zero, then
            // stops touching the lines.
            if (t <= Life + .05f)
                Step();
        }

        public FlashStepFx()
        {
        }
    }
}
