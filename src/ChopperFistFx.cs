/*
 * Animates a fur fist punch in phases driven by the inherited timer t. The fist flies from start
 * to target while growing for 0.12 s, fires one impact burst, fur puff and camera shake, and holds
 * briefly. It then retracts and shrinks until it destroys itself at 0.55 s.
 */
using UnityEngine;

namespace JujutsuWand
{
    // Chopper — Black Pill Fist: a furry fist thrown out and pulled back, with a puff of fur on impact.
    internal class ChopperFistFx : OnePieceAnim
    {
        private Transform fist;
        private Vector3 from, to;
        private bool hit;
        private ParticleSystem fur;

        public void Init(Vector3 from, Vector3 to, Vector3 flat)
        {
            Hook();
            this.from = from; this.to = to;
            Material mat = OnePieceFx.Solid(Fx.ChopperFur), dark = OnePieceFx.Solid(Fx.ChopperFurDark);
            fist = new GameObject("fist").transform; fist.SetParent(transform, false);
            // A near-zero flat direction would hand LookRotation a zero vector, so forward is used
            // instead.
            fist.rotation = Quaternion.LookRotation(flat.sqrMagnitude > 1e-4f ? flat.normalized : Vector3.forward);
            Fx.Part(fist, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.9f, 0.75f, 0.85f), Vector3.zero, mat);       // the fist
            for (int i = 0; i < 4; i++) Fx.Part(fist, PrimitiveType.Sphere, new Vector3(-0.3f + i * 0.2f, 0.18f, 0.38f), new Vector3(0.24f, 0.26f, 0.26f), Vector3.zero, dark); // knuckles
            Fx.Part(fist, PrimitiveType.Sphere, new Vector3(0.42f, -0.1f, 0.15f), new Vector3(0.25f, 0.22f, 0.4f), new Vector3(0, 20f, 0), dark);                              // thumb
            Fx.Part(fist, PrimitiveType.Cylinder, new Vector3(0f, 0f, -0.55f), new Vector3(0.5f, 0.35f, 0.5f), new Vector3(90f, 0, 0), mat);                                  // forearm
            fist.position = from; fist.localScale = Vector3.one * 0.3f;
            fur = Fx.NewParticles(transform, "fur", 80, 0.6f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // During the punch phase, scale goes from 0.3 to 1.2 while the fist travels; returning
            // early keeps the impact code from running.
            if (t < 0.12f) { float f = t / 0.12f; fist.position = Vector3.Lerp(from, to, f); fist.localScale = Vector3.one * Mathf.Lerp(0.3f, 1.2f, f); return; }
            // The hit flag makes the impact effects fire on exactly one frame.
            if (!hit) { hit = true; fist.position = to; OnePieceFx.Burst(to, 1.3f, Fx.ChopperDust, Fx.ChopperFur, 26); for (int i = 0; i < 24; i++) Fx.Emit(fur, to + Random.insideUnitSphere * 0.4f, Random.insideUnitSphere * 3f, Random.Range(0.04f, 0.08f), 0.6f, Fx.ChopperFur); Fx.Shake(to, 8f, 0.25f); }
            // rf stays 0 until 0.25 s, so the fist holds at the target. At t = 0.4, rf is 0.5 and
            // the fist is halfway back at scale 0.605.
            float rf = Mathf.Clamp01((t - 0.25f) / 0.3f);
            fist.position = Vector3.Lerp(to, from, rf); fist.localScale = Vector3.one * Mathf.Lerp(1.2f, 0.01f, rf);
            if (rf >= 1f) Object.Destroy(gameObject);
        }
    }
}
