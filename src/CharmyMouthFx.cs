/*
 * Shows a giant cotton mouth over a target that chews a set number of times, then shrinks away in
 * a burst of fluff. Init builds four materials, two jaw hinges and a particle system. It starts
 * the mouth at near-zero scale and subscribes Kill to round events. Update follows the target and
 * faces away from the camera, and grows over 0.25 seconds. It swings the jaws once per every
 * interval and emits fluff and a shake at the end of each chew. After the last chew it shrinks
 * over 0.35 seconds, detaches a final fluff burst and destroys itself. OnDestroy unsubscribes and
 * destroys the materials.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Merrymaw Mouth as the caster sees it: an enormous cotton jaw centred on the target, which chews a few
    /// times on its delay and then shrinks away in a burst of fluff.
    /// </summary>
    internal class CharmyMouthFx : MonoBehaviour
    {
        private uint id;
        private Vector3 at;
        private int bites;
        private float every;
        private float t;
        private int lastBite = -1;
        private Transform upper;
        private Transform lower;
        private ParticleSystem fluff;
        private readonly List<Material> mats = new List<Material>();

        public void Init(uint id, Vector3 at, int bites, float every)
        {
            this.id = id;
            this.at = at;
            this.bites = bites;
            this.every = every;
            transform.position = at;
            Material cotton = Fx.Solid(Fx.CharmyCotton, 0.15f, false);
            Material shade = Fx.Solid(Fx.CharmyCottonShade, 0.08f, false);
            Material inside = Fx.Solid(new Color(0.55f, 0.18f, 0.25f, 1f), 0.05f, false);
            Material tooth = Fx.Solid(Color.white, 0.3f, false);
            // These materials are kept in mats so OnDestroy can destroy them along with the mouth.
            mats.Add(cotton); mats.Add(shade); mats.Add(inside); mats.Add(tooth);
            upper = Jaw("upper", cotton, shade, inside, tooth, 1f);
            lower = Jaw("lower", cotton, shade, inside, tooth, -1f);
            fluff = Fx.NewParticles(transform, "fluff", 200, 0.15f);
            transform.localScale = Vector3.one * 0.01f;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>
        /// The pivot sits 0.9 behind centre and the jaw 0.9 in front of the pivot, so the jaw rests
        /// at centre while rotating the pivot swings it on a rear hinge. side is +1 for the upper
        /// jaw and -1 for the lower, mirroring every height.
        /// </summary>
        private Transform Jaw(string name, Material cotton, Material shade, Material inside, Material tooth,
            float side)
        {
            Transform pivot = new GameObject(name).transform;
            pivot.SetParent(transform, false);
            pivot.localPosition = new Vector3(0f, 0f, -0.9f);
            Transform part = new GameObject("jaw").transform;
            part.SetParent(pivot, false);
            part.localPosition = new Vector3(0f, 0f, 0.9f);
            Fx.Part(part, PrimitiveType.Sphere, new Vector3(0f, side * 0.32f, 0f),
                new Vector3(1.9f, 0.7f, 1.7f), Vector3.zero, cotton);
            Fx.Part(part, PrimitiveType.Sphere, new Vector3(0f, side * 0.12f, 0f),
                new Vector3(1.6f, 0.3f, 1.45f), Vector3.zero, inside);
            // Ring of cotton around its lip.
            for (int i = 0; i < 9; i++)
            {
                // Nine puffs are spread around an ellipse 0.82 by 0.75, with every third one
                // shaded.
                float ang = (i / 9f) * Mathf.PI * 2f;
                Fx.CharmyPuff(part, new Vector3(Mathf.Cos(ang) * 0.82f, side * Random.Range(0.32f, 0.5f),
                        Mathf.Sin(ang) * 0.75f),
                    Random.Range(0.45f, 0.62f), i % 3 == 0 ? shade : cotton);
            }
            // Teeth along the land between the two lips.
            for (int i = 0; i < 8; i++)
            {
                // The half-step offset places the eight teeth between the angles, each turned by
                // its own angle around Y.
                float ang = (i + 0.5f) / 8f * Mathf.PI * 2f;
                Fx.Part(part, PrimitiveType.Cube,
                    new Vector3(Mathf.Cos(ang) * 0.62f, side * 0.04f, Mathf.Sin(ang) * 0.56f),
                    new Vector3(0.14f, 0.18f, 0.14f), new Vector3(0f, -ang * Mathf.Rad2Deg, 0f), tooth);
            }
            return pivot;
        }

        private void Kill()
        {
            if (this != null) { Object.Destroy(gameObject); }
        }

        private void Update()
        {
            t += Time.deltaTime;
            Vector3 here;
            // It follows the target while CharmyShared.Center reports it, otherwise it holds the last known
            // position.
            if (CharmyShared.Center(id, out here)) { at = here; }
            transform.position = at;
            Camera cam = Camera.main;
            if (cam != null)
            {
                Vector3 d = DomainHelpers.Flat(cam.transform.position - at);
                // The mouth faces along the flattened direction away from the camera. The 0.01
                // threshold skips a near-zero vector when the camera is right above.
                if (d.sqrMagnitude > 0.01f) { transform.rotation = Quaternion.LookRotation(-d.normalized); }
            }

            float grow = Mathf.Clamp01(t / 0.25f);
            // With 3 bites every 0.5 seconds, chewing ends at 1.85 seconds and the shrink runs
            // from 1.85 to 2.2.
            float bitesOver = bites * every + 0.35f;
            float shrink = Mathf.Clamp01((t - bitesOver) / 0.35f);
            // Scale is floored at 0.01 and peaks at 1.1.
            transform.localScale = Vector3.one * Mathf.Max(0.01f, grow * (1f - shrink)) * 1.1f;
            if (shrink >= 1f)
            {
                if (fluff != null)
                {
                    for (int i = 0; i < 20; i++)
                    {
                        Fx.Emit(fluff, at, Random.insideUnitSphere * 3f, Random.Range(0.1f, 0.25f), 0.8f,
                            Fx.CharmyCotton);
                    }
                    // The burst is detached so it outlives the mouth for its own lifetime, at full
                    // scale rather than the shrunken mouth's.
                    fluff.transform.SetParent(null, true);
                    fluff.transform.localScale = Vector3.one;
                    Object.Destroy(fluff.gameObject, 0.8f);
                    fluff = null;
                }
                // The return skips chewing on the final frame.
                Object.Destroy(gameObject, 0.01f);
                return;
            }

            // One chew per interval; each completed chew throws fluff and shakes the view.
            float chewing = t / every;
            // index counts whole intervals and phase is the fraction through the current one. With
            // every 0.5 and t 0.6, index is 1 and phase 0.2.
            int index = Mathf.FloorToInt(chewing);
            float phase = chewing - index;
            // Each chew opens smoothly over the first 75% of its interval and snaps shut in the
            // last 25%; once index reaches bites, the jaws stay closed.
            float open = index < bites
                ? (phase < 0.75f ? Mathf.SmoothStep(0f, 1f, phase / 0.75f) : 1f - Mathf.SmoothStep(0f, 1f, (phase - 0.75f) / 0.25f))
                : 0f;
            if (upper != null) { upper.localRotation = Quaternion.Euler(-open * 38f, 0f, 0f); }
            if (lower != null) { lower.localRotation = Quaternion.Euler(open * 30f, 0f, 0f); }
            // This fires on entering intervals 1 through bites, which is when each chew has just
            // closed. lastBite starting at -1, together with the index > 0 test, keeps interval 0
            // silent; 3 bites fire at indices 1, 2 and 3.
            if (index != lastBite && index > 0 && index <= bites)
            {
                if (fluff != null)
                {
                    for (int i = 0; i < 14; i++)
                    {
                        Fx.Emit(fluff, at + Random.insideUnitSphere * 0.5f, Random.insideUnitSphere * 2.5f + Vector3.up,
                            Random.Range(0.08f, 0.2f), 0.7f, Random.value < 0.25f ? Fx.CharmyPink : Fx.CharmyCotton);
                    }
                }
                Fx.Shake(at, 8f, 0.12f);
            }
            lastBite = index;
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            foreach (Material m in mats)
            {
                if (m != null) { Object.Destroy(m); }
            }
        }
    }
}
