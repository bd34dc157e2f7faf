using UnityEngine;

namespace JujutsuWand
{
    // Frieza's death beam, from one point to where it lands. Two lines - the pink and
    // the white core - and a burst where it lands. The line stays where it was laid and
    // just fades and thins away.
    internal class FriezaBeamFx : FriezaKitFx
    {
        public void Init(Vector3 from, Vector3 to, float width)
        {
            // Width is held to 0.05–1.
            this.width = Mathf.Clamp(width, 0.05f, 1f);
            Begin(0.35f);
            outer = Line("outer", 2, Fx.FriezaPink, this.width);
            // The white core is 35% of the beam's width.
            inner = Line("inner", 2, Color.white, this.width * 0.35f);
            outer.SetPosition(0, from);
            outer.SetPosition(1, to);
            inner.SetPosition(0, from);
            inner.SetPosition(1, to);
            FriezaKitBurst.At(to, 0.5f, Fx.FriezaPink, 12);
        }

        protected override void Tick(float k)
        {
            // As k goes from 0 to 1, alpha falls to 0 and width to half. At k = 0.5 the beam is at
            // half alpha and 75% width.
            Fx.SetLine(outer, Fx.FriezaPink, 1f - k, width * (1f - k * 0.5f));
            Fx.SetLine(inner, Color.white, 1f - k, width * 0.35f * (1f - k * 0.5f));
        }

        private LineRenderer outer, inner;
        private float width;
    }
}
