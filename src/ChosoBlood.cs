using UnityEngine;

namespace JujutsuWand
{
    // Choso's blood: a thick glossy coat for the strike marks and a crimson beam for the Piercing Blood line.
    internal static class ChosoBloodMat
    {
        private static Material glossy;

        // The shared blood material with a wet, glossy finish.
        public static Material Glossy
        {
            get
            {
                // A destroyed material also tests null, so the shared material is rebuilt on next
                // use.
                if (glossy == null)
                {
                    glossy = Fx.Solid(Fx.ChosoBlood, 0.6f);
                    // HideAndDontSave keeps the material out of the hierarchy and scene saves. It
                    // also keeps UnloadUnusedAssets from freeing it.
                    if (glossy != null) { glossy.hideFlags = HideFlags.HideAndDontSave; Fx.SetSmoothness(glossy, 0.9f); }
                }
                return glossy;
            }
        }
    }

    // Piercing Blood: a crimson beam shooting out along the wand's line with a blood burst at its end, then
    // fading out.
    internal class ChosoBeamFx : MonoBehaviour
    {
        private const float Life = 0.45f;
        private LineRenderer core, sheath;
        private ParticleSystem drops;
        private Light lamp;
        private float width, t;

        public void Init(Vector3 from, Vector3 to, float width)
        {
            this.width = width;
            core = Fx.NewLine(transform, "core"); core.sharedMaterial = Fx.SoftLine; core.SetPosition(0, from); core.SetPosition(1, to);
            sheath = Fx.NewLine(transform, "sheath"); sheath.sharedMaterial = Fx.SoftLine; sheath.SetPosition(0, from); sheath.SetPosition(1, to);
            drops = Fx.NewParticles(transform, "drops", 400, 1f);
            Vector3 axis = to - from;
            float len = axis.magnitude;
            // Droplets are spaced at 4 per unit of length, clamped to 6–200. A 10-unit line gets
            // 40, and a 0.5-unit line gets 6.
            int n = Mathf.Clamp(Mathf.RoundToInt(len * 4f), 6, 200);
            for (int i = 0; i < n; i++)
            {
                Vector3 p = from + axis * Random.value;
                Fx.Emit(drops, p, Random.insideUnitSphere * 0.6f, Random.Range(0.04f, 0.1f), Random.Range(0.4f, 0.8f),
                    Color.Lerp(Fx.ChosoBlood, Fx.ChosoBright, Random.value * 0.5f));
            }
            // An explosion of blood at the end of the line.
            Vector3 outward = len > 0.01f ? -axis / len : Vector3.up;
            for (int i = 0; i < 40; i++)
                Fx.Emit(drops, to, (outward + Random.insideUnitSphere * 0.9f) * Random.Range(1.5f, 5f),
                    Random.Range(0.06f, 0.14f), Random.Range(0.4f, 0.8f),
                    Color.Lerp(Fx.ChosoBlood, Fx.ChosoDark, Random.value * 0.5f));
            // And one at the source.
            for (int i = 0; i < 20; i++)
            {
                // The source burst starts 0.08 out on a random unit direction and flies outward.
                Vector3 d = Random.onUnitSphere;
                Fx.Emit(drops, from + d * 0.08f, d * Random.Range(1f, 2.5f), Random.Range(0.05f, 0.1f), Random.Range(0.2f, 0.4f), Fx.ChosoBright);
            }
            GameObject lampGo = new GameObject("lamp"); lampGo.transform.SetParent(transform, false); lampGo.transform.position = from;
            lamp = Fx.AddLight(lampGo, Fx.ChosoBright, 6f);
            Fx.Shake(from, 6f, 0.12f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            float f = t / Life;
            // The lines fade over 0.45 s, but the object is kept until 1.125 s, longer than the
            // 0.8 s maximum droplet life.
            if (f >= 2.5f) { Destroy(gameObject); return; }
            float a = 1f - Mathf.Clamp01(f);
            // The core is a quarter of the sheath, and both widths shrink to 40% as a reaches 0.
            // With width 1, the sheath goes from 1 to 0.4 and the core from 0.25 to 0.1.
            Fx.SetLine(core, Color.Lerp(Fx.ChosoBright, Color.white, 0.25f), a, width * 0.25f * (0.4f + 0.6f * a));
            Fx.SetLine(sheath, Fx.ChosoBlood, a * 0.8f, width * (0.4f + 0.6f * a));
            // The light fades from 6 to 0 in step with the lines.
            if (lamp != null) lamp.intensity = 6f * a;
        }
    }
}
