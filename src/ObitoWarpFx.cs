/*
 * plays a warp as a leave effect in Init and an arrive effect in Update 0.14 s later, both using
 * one particle system, and destroys the object at 1.4 s. Init has to run before the first Update,
 * since both effects emit through the wisps it creates.
 */
using UnityEngine;
using FMODUnity;

namespace JujutsuWand
{
    // a warp: a closing swirl with wisps drawn inward where the user leaves, then a
    // moment later an opening swirl with wisps thrown outward where they arrive.
    internal class ObitoWarpFx : MonoBehaviour
    {
        private Vector3 from;
        private Vector3 to;
        private EventReference sound;
        private ParticleSystem wisps;
        private bool arrived;
        private float t;

        public void Init(Vector3 from, Vector3 to, EventReference sound)
        {
            this.from = from;
            this.to = to;
            this.sound = sound;
            wisps = Fx.NewParticles(transform, "wisps", 160, 0f);

            // both effects are centred one unit above the given points.
            Vector3 o = from + Vector3.up;
            ObitoSwirlFx.At(o, 1.05f, 0.5f, ObitoSwirlFx.Mode.Close, 13.0f);
            for (int i = 0; i < 40; i++)
            {
                Vector3 d = Random.insideUnitSphere * 1.2f;
                d.y *= 1.2f;
                // the velocity −d × 2.4 points each wisp back toward the centre, from a start
                // inside a 1.2 sphere stretched upward.
                Fx.Emit(wisps, o + d, -d * 2.4f, Random.Range(0.08f, 0.2f), Random.Range(0.30f, 0.45f),
                        Color.Lerp(Fx.ObitoSwirlCore, Fx.ObitoSwirlEdge, Random.value * 0.6f));
            }
            Fx.PlaySound(sound, from);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // the arrival fires once, on the first frame at or past 0.14 s.
            if (!arrived && t >= 0.14f)
            {
                arrived = true;
                Vector3 o = to + Vector3.up;
                ObitoSwirlFx.At(o, 1.05f, 0.6f, ObitoSwirlFx.Mode.Open, 13.0f);
                for (int i = 0; i < 40; i++)
                {
                    Vector3 d = Random.onUnitSphere;
                    d.y *= 0.7f;
                    // wisps start 0.15 out from the centre and are thrown outward, squashed
                    // vertically by 0.7.
                    Fx.Emit(wisps, o + d * 0.15f, d * Random.Range(1.5f, 3.2f), Random.Range(0.08f, 0.22f), Random.Range(0.35f, 0.6f),
                            Color.Lerp(Fx.ObitoSwirlCore, Fx.ObitoSwirlEdge, Random.value * 0.6f));
                }
                Fx.PlaySound(sound, to);
            }
            if (t > 1.4f) Destroy(gameObject);
        }
    }
}
