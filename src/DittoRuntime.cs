/*
 * Two short effects on VenusaurTimedFx: a goo burst with three stacked rim lines, and two
 * opposite-spinning spirals around a pawn with sparks. Each Init stores its inputs, sets life,
 * creates its lines and a particle system, and emits any one-time particles. Tick then redraws the
 * lines from k and t.
 */
using UnityEngine;
using YAPYAP;
using Mirror;
using HarmonyLib;

namespace JujutsuWand
{
    // メタモン 1 ─ 捕食:ぷにぷにゼリーが弾けて輪が広がる演出
    internal class DittoGooFx : VenusaurTimedFx
    {
        private Vector3 at;
        private float size;
        private ParticleSystem goo;

        public void Init(Vector3 at, float size)
        {
            this.at = at;
            // Clamped to 0.3..5 because size scales particle size, rim height, rim radius and line
            // width.
            this.size = Mathf.Clamp(size, 0.3f, 5f);
            life = 0.8f;
            goo = Fx.NewParticles(transform, "goo", 200, 1.5f);

            // The rims array is created by its field initializer, so it can be filled here.
            for (int i = 0; i < rims.Length; i++)
                rims[i] = Line("rim" + i, 33);

            for (int i = 0; i < 45; i++)
                Fx.Emit(goo, at + Random.insideUnitSphere * this.size * 0.4f,
                    Random.insideUnitSphere * 3f + Vector3.up * 2.5f, Random.Range(0.1f, 0.25f) * this.size,
                    Random.Range(0.4f, 0.8f), Random.value < 0.7f ? Fx.DittoPink : Fx.DittoDeep);
        }

        protected override void Tick(float k)
        {
            for (int i = 0; i < rims.Length; i++)
            {
                // Each rim lags the one below by 0.12 of k times 1.4. At k 0.5 the three give g
                // 0.7, 0.58 and 0.46. The radius grows from 0.4 to 1.2 times size as the width
                // fades to zero.
                float g = Mathf.Clamp01(k * 1.4f - i * 0.12f);
                Ring(rims[i], at + Vector3.up * (0.2f + i * 0.5f) * size, Vector3.right, Vector3.forward,
                    size * (0.4f + g * 0.8f), 0.25f, t * 12f + i);
                Fx.SetLine(rims[i], i == 1 ? Fx.DittoShine : Fx.DittoPink, (1f - g) * 0.9f, 0.08f * size);
            }
        }

        private LineRenderer[] rims = new LineRenderer[3];
    }

    // メタモン 2 ─ コピー:一瞬ぐにゃと歪んで色が変わる
    internal class DittoCopyFx : VenusaurTimedFx
    {
        private Pawn pawn;
        private int kind;
        private LineRenderer[] loops = new LineRenderer[2];
        private ParticleSystem sparks;

        public void Init(Pawn pawn, int kind)
        {
            this.pawn = pawn;
            this.kind = kind;
            life = 1.0f;
            for (int i = 0; i < loops.Length; i++) loops[i] = Line("loop" + i, 40);
            sparks = Fx.NewParticles(transform, "sparks", 200, -0.3f);
        }

        protected override void Tick(float k)
        {
            // Kill ends the effect once the pawn is gone, before its transform is read.
            if (pawn == null) { Kill(); return; }
            Vector3 c = pawn.transform.position + Vector3.up * 1.1f;

            for (int l = 0; l < loops.Length; l++)
            {
                var lr = loops[l];
                int n = lr.positionCount;
                for (int i = 0; i < n; i++)
                {
                    // Each loop is a two-turn helix, 1.8 tall, around the pawn, and the two loops
                    // spin in opposite directions.
                    float a = i / (float)(n - 1) * Mathf.PI * 4f + t * (l == 0 ? 8f : -8f);
                    // The radius shrinks from 0.8 to 0.48 as k goes from 0 to 1.
                    float r = 0.8f * (1f - k * 0.4f);
                    lr.SetPosition(i, c + new Vector3(Mathf.Cos(a) * r, (i / (float)(n - 1) - 0.5f) * 1.8f, Mathf.Sin(a) * r));
                }
                // kind 1 cycles the hue over time, with the loops half a cycle apart. Other kinds
                // use fixed colours, and kind 2 also turns the sparks white.
                Color col = kind == 1
                    ? Color.Lerp(Fx.DittoPink, Color.HSVToRGB(Mathf.Repeat(t * 0.8f + l * 0.5f, 1f), 0.6f, 1f), 0.6f)
                    : (l == 0 ? Fx.DittoPink : Fx.DittoShine);
                Fx.SetLine(lr, col, Envelope(k, 0.1f, 0.4f), 0.05f);
            }
            if (Random.value < 0.8f)
                Fx.Emit(sparks, c + Random.insideUnitSphere * 0.9f, Vector3.up * 0.6f, Random.Range(0.05f, 0.1f), 0.6f, kind == 2 ? Color.white : Fx.DittoShine);
        }
    }
}
