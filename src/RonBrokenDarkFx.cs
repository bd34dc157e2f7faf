/*
 * Shows a timed darkness effect around a pawn, or around a fixed point when the pawn is gone. Init
 * stores the target and creates a mote particle system and a translucent dark sphere. It also
 * subscribes to round start and end so the object dies with the round. Update follows the target,
 * fades the sphere in and out, and for the first 1.2 s draws motes inward. After the given seconds
 * it destroys itself, and OnDestroy unsubscribes and frees the material.
 */
using UnityEngine;

namespace JujutsuWand
{
    class RonBrokenDarkFx : MonoBehaviour
    {
        YAPYAP.Pawn pawn;
        Vector3 at;
        float seconds, t;
        ParticleSystem motes;
        Transform shade;
        Material shadeMat;

        public void Init(YAPYAP.Pawn pawn, Vector3 at, float seconds)
        {
            this.pawn = pawn;
            this.at = at;
            this.seconds = seconds;
            motes = Fx.NewParticles(transform, "motes", 200, 0f);
            shadeMat = Fx.Tinted(new Color(0.02f, 0.02f, 0.05f, 0.3f));
            shade = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 2.6f, Vector3.zero, shadeMat).transform;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }
        /// <summary>
        /// The guard stops a handler from acting on a component Unity has already destroyed.
        /// </summary>
        void Kill() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            t += Time.deltaTime;
            if (t > seconds) { Destroy(gameObject); return; }
            // The center sits 1.2 above the pawn and 0.3 ahead along its flattened facing. If the
            // pawn is null it falls back to one unit above the stored point.
            Vector3 ctr = pawn != null ? pawn.transform.position + Vector3.up * 1.2f + DomainHelpers.Flat(pawn.transform.forward).normalized * 0.3f : at + Vector3.up;
            shade.position = pawn != null ? pawn.transform.position + Vector3.up : at + Vector3.up;
            // The fade rises over the first third of a second and falls over the last 0.8 s. For
            // example, with seconds = 5 and t = 4.6, the result is 0.4 / 0.8 = 0.5.
            float fade = Mathf.Clamp01((seconds - t) / 0.8f) * Mathf.Clamp01(t * 3f);
            Fx.SetColor(shadeMat, new Color(0.02f, 0.02f, 0.05f, 0.3f * fade));
            if (t < 1.2f)
                for (int i = 0; i < 6; i++)
                {
                    Vector3 from = ctr + Random.onUnitSphere * Random.Range(3f, 6f);
                    float life = Random.Range(0.35f, 0.6f);
                    // The velocity is the distance to the center divided by life, so each mote
                    // reaches the center just as it expires.
                    Fx.Emit(motes, from, (ctr - from) / life, Random.Range(0.04f, 0.08f), life, new Color(1f, 0.92f, 0.7f, 1f));
                }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (shadeMat != null) Destroy(shadeMat);
        }
    }
}
