/*
 * Sweeps a pair of mirrored antlers from start to end over 0.25 s, 1.1 above the line, trailing
 * dust near the ground. It then shrinks them to nothing over 0.35 s and destroys the object 0.8 s
 * after that.
 */
using UnityEngine;

namespace JujutsuWand
{
    // Chopper — horns: huge cream antlers sweeping out in the line of the cast with a dust trail.
    internal class ChopperHornsFx : OnePieceAnim
    {
        private Transform horns;
        private Vector3 start, end;
        private ParticleSystem dust;

        public void Init(Vector3 start, Vector3 end)
        {
            Hook();
            this.start = start; this.end = end;
            // Only the horizontal direction orients the antlers; a near-zero direction falls back
            // to forward for LookRotation.
            Vector3 d = end - start; d.y = 0f;
            if (d.sqrMagnitude < 1e-4f) d = Vector3.forward;
            Material mat = OnePieceFx.Solid(new Color(0.88f, 0.8f, 0.62f, 1f), 0.1f); // cream antler
            horns = new GameObject("horns").transform; horns.SetParent(transform, false);
            horns.rotation = Quaternion.LookRotation(d.normalized);
            // side takes -1 and then 1, mirroring the offset, yaw and tine roll for the left and
            // right antlers.
            for (int side = -1; side <= 1; side += 2)
            {
                Transform bone = new GameObject("antler").transform; bone.SetParent(horns, false);
                bone.localPosition = new Vector3(0.25f * side, 0.2f, 0.3f); bone.localRotation = Quaternion.Euler(-35f, 30f * side, 0f);
                Fx.Part(bone, PrimitiveType.Cylinder, new Vector3(0, 0.45f, 0), new Vector3(0.12f, 0.45f, 0.12f), Vector3.zero, mat);
                for (int e = 0; e < 3; e++)
                {
                    Transform tine = new GameObject("tine").transform; tine.SetParent(bone, false);
                    // Places three tines per antler, 0.25 apart up the bone, rolled alternately
                    // one way and then the other.
                    tine.localPosition = new Vector3(0f, 0.3f + e * 0.25f, 0f); tine.localRotation = Quaternion.Euler(-40f, 0f, (e % 2 == 0 ? 40f : -40f) * side);
                    Fx.Part(tine, PrimitiveType.Cylinder, new Vector3(0, 0.18f, 0), new Vector3(0.07f, 0.18f, 0.07f), Vector3.zero, mat);
                }
            }
            horns.localScale = Vector3.one * 1.3f;
            horns.position = start + Vector3.up * 1.1f;
            dust = Fx.NewParticles(transform, "dust", 200, 0.3f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            float sweep = Mathf.Clamp01(t / 0.25f);
            Vector3 pos = Vector3.Lerp(start, end, sweep) + Vector3.up * 1.1f;
            horns.position = pos;
            // Emits four dust particles per frame, 1 below the horns, while the sweep lasts;
            // returning skips the shrink.
            if (sweep < 1f) { for (int i = 0; i < 4; i++) Fx.Emit(dust, pos + Vector3.down * 1f + Random.insideUnitSphere * 0.4f, Random.insideUnitSphere * 1.5f + Vector3.up, Random.Range(0.2f, 0.45f), 0.7f, Fx.ChopperDust); return; }
            float a = Mathf.Clamp01((t - 0.25f) / 0.35f);
            horns.localScale = Vector3.one * 1.3f * (1f - a);
            // The delay gives the dust time to fade before the object is removed.
            if (a >= 1f) Object.Destroy(gameObject, 0.8f);
        }
    }
}
