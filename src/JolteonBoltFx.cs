/*
 * Draws one lightning bolt from a to b with a thin core line and a wide soft glow line. Init sizes
 * both lines from the distance and fires a single spark burst at b. Roll reshapes the core with
 * Fx.JolteonJag and copies it into the glow. Update re-rolls about every 0.06 s and fades both
 * lines over life. It then hides them and destroys the object 0.5 s later.
 */
using UnityEngine;

namespace JujutsuWand
{
    // A zig-zag of lightning. One bolt between two points that
    // re-rolls its zig-zag a few times while it holds.
    internal class JolteonBoltFx : MonoBehaviour
    {
        Vector3 a, b;
        float life, width, amplitude;
        float t, nextRoll;
        LineRenderer core, glow;

        public void Init(Vector3 a, Vector3 b, float life, float width, float amplitude, int sparkCount)
        {
            this.a = a; this.b = b; this.life = life; this.width = width; this.amplitude = amplitude;
            // A 4 m bolt gets 10 points. The count is held between 6 and 40.
            int n = Mathf.Clamp(Mathf.RoundToInt(Vector3.Distance(a, b) * 2.5f), 6, 40);

            glow = Fx.NewLine(transform, "glow");
            glow.positionCount = n;
            glow.sharedMaterial = Fx.SoftLine;

            core = Fx.NewLine(transform, "core");
            core.positionCount = n;

            if (sparkCount > 0)
            {
                // Capacity is four more than the burst, so every spark of the burst fits.
                ParticleSystem ps = Fx.NewParticles(transform, "sparks", sparkCount + 4, 0.6f);
                for (int i = 0; i < sparkCount; i++)
                    Fx.Emit(ps, b, Random.onUnitSphere * Random.Range(1.5f, 4.5f),
                        Random.Range(0.03f, 0.08f), Random.Range(0.2f, 0.45f),
                        Random.value < 0.6f ? Fx.JolteonYellow : Fx.JolteonBlue);
            }
            Roll();
        }

        void Roll()
        {
            Fx.JolteonJag(core, a, b, amplitude);
            // Copies each core point into the glow, so both lines share one shape.
            for (int i = 0; i < core.positionCount; i++) glow.SetPosition(i, core.GetPosition(i));
        }

        void Update()
        {
            t += Time.deltaTime;
            float f = Mathf.Clamp01(t / life);
            if (f >= 1f)
            {
                // The extra 0.5 s outlasts the sparks, whose lifetimes are at most 0.45 s.
                if (t > life + 0.5f) Destroy(gameObject);
                core.gameObject.SetActive(false);
                glow.gameObject.SetActive(false);
                return;
            }
            // nextRoll starts at 0, so the first frame always re-rolls.
            if (Time.time >= nextRoll)
            {
                nextRoll = Time.time + 0.06f;
                Roll();
            }
            // The core fades only to 0.4 while the glow fades to 0, so the white centre lingers
            // last.
            Fx.SetLine(core, Fx.JolteonWhite, 1f - f * 0.6f, width);
            Fx.SetLine(glow, Fx.JolteonYellow, (1f - f) * 0.8f, width * 3f);
        }
    }
}
