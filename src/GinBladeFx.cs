using UnityEngine;

namespace JujutsuWand {
    // A line of steel from one point to another, a glint running along it, sparks at its end.
    internal class GinBladeFx : MayuriAnim {
        Vector3 from, to;
        float width;
        bool poison;
        LineRenderer blade, edge;
        ParticleSystem sparks;
        bool sparked;

        public void Init(Vector3 from, Vector3 to, float width, float life, bool poison) {
            this.from = from;
            this.to = to;
            this.width = width;
            this.poison = poison;
            blade = Line("blade", 2);
            edge = Line("edge", 2);
            sparks = Particles("sparks", 60, 0.4f);
            // Never shorter than 0.15 s, so the reach-out phase still gets frames.
            Begin(Mathf.Max(0.15f, life));
        }

        protected override bool Tick(float k, float dt) {
            // The edge runs out in the first breath, holds, then pulls back at the end.
            float reach = k < 0.15f ? k / 0.15f : (k > 0.7f ? (1f - (k - 0.7f) / 0.3f) : 1f);
            // Example: k = 0.85 gives 1 - 0.15 / 0.3 = 0.5, so the edge is halfway back.
            reach = Mathf.Clamp01(reach);
            Vector3 end = Vector3.Lerp(from, to, reach);

            blade.SetPosition(0, from);
            blade.SetPosition(1, end);
            Color ink = poison ? Color.Lerp(Fx.GinSteel, Fx.GinVenom, 0.55f) : Fx.GinSteel;
            Fx.SetLine(blade, ink, 1f, width);

            // One light travelling down the length: the reason it reads as steel.
            float w = Mathf.Repeat(t * 3f, 1f);
            // Runs between from and the current end, so the glint stays on visible steel; it
            // sweeps three times a second.
            Vector3 p = Vector3.Lerp(from, end, w);
            Vector3 dir = (to - from).normalized;
            edge.SetPosition(0, p - dir * 0.6f);
            edge.SetPosition(1, p + dir * 0.6f);
            Fx.SetLine(edge, Fx.GinGlint, reach, width * 2.2f);

            // Sparks fire once, when the blade first reaches full length; 0.999 allows for float
            // error. They are thrown back against the blade's direction.
            if (!sparked && reach >= 0.999f) {
                sparked = true;
                for (int i = 0; i < 14; i++) {
                    Fx.Emit(sparks, to, (UnityEngine.Random.onUnitSphere - dir) * UnityEngine.Random.Range(1.5f, 4f),
                            UnityEngine.Random.Range(0.03f, 0.08f), 0.35f, poison ? Fx.GinVenom : Fx.GinGlint);
                }
            }
            return true;
        }
    }
}
