/*
 * Flies a small spinning green capsule from the caster's hand, or from the end point if there is
 * no caster, to 1.2 above the given position. The path is a lerp lifted by a sine hump. While the
 * target exists, the end tracks 1.4 above it. The landing burst and healing aura run in OnDestroy,
 * only once and only if t reached 90% of travel.
 */
using UnityEngine;

namespace JujutsuWand {
    // A senzu bean arcs through the air onto the target.
    internal class GohanSenzuFx : FriezaKitFx {
        private YAPYAP.Pawn caster;
        private YAPYAP.Pawn target;
        private Vector3 from;
        private Vector3 to;
        private float travel;
        private Transform bean;
        private bool landed;

        public void Init(YAPYAP.Pawn caster, YAPYAP.Pawn target, Vector3 at, float travel) {
            this.caster = caster; this.target = target;
            to = at + Vector3.up * 1.2f;
            this.travel = Mathf.Max(0.1f, travel);
            from = caster != null ? Bones.Hand(caster, false) : to;
            Begin(this.travel + 0.05f);
            bean = FriezaKit.Part(transform, PrimitiveType.Capsule, Vector3.zero, new Vector3(0.07f, 0.06f, 0.07f),
                new Vector3(0f, 0f, 90f), FriezaKit.Solid(new Color(0.35f, 0.75f, 0.25f, 1f), 0.15f)).transform;
            transform.position = from;
        }

        protected override void Tick(float k) {
            var tgt = target != null ? target.transform.position + Vector3.up * 1.4f : to;
            // The arc peaks at a quarter of the distance, capped at 1.5; points 4 apart give a
            // peak of 1 at k=0.5.
            var p = Vector3.Lerp(from, tgt, k) + Vector3.up * Mathf.Sin(k * Mathf.PI) * Mathf.Min(1.5f, Vector3.Distance(from, tgt) * 0.25f);
            transform.position = p;
            bean.Rotate(0f, 720f * Time.deltaTime, 360f * Time.deltaTime, Space.Self);
        }

        protected override void OnDestroy() {
            if (!landed && t >= travel * 0.9f) {
                landed = true;
                FriezaKitBurst.At(target != null ? target.transform.position + Vector3.up : to, 0.8f, new Color(0.5f, 1f, 0.5f, 1f), 30);
                if (target != null) Fx.Aura(AuraStyle.Healing, target.transform, 2f);
            }
            base.OnDestroy();
        }
    }
}
