using UnityEngine;

namespace JujutsuWand
{
    /// <summary>a parry: a tight ink ring and a few sparks kicked off the impact point. The block itself reads louder than the impact, so this stays small.</summary>
    internal class AstaBlockFx : MayuriAnim
    {
        private LineRenderer ring;
        private Vector3 at;

        public void Init(Vector3 at)
        {
            this.at = at;
            ring = Line("ring", 24, null);

            var sparks = Particles("sparks", 50, 0.5f);
            for (int i = 0; i < 24; i++)
                Fx.Emit(sparks, at, Random.onUnitSphere * Random.Range(2f, 6f), Random.Range(0.04f, 0.1f), 0.4f, i % 2 == 0 ? Fx.AstaInk : Fx.AstaEdge);

            Begin(0.35f);
        }

        protected override bool Tick(float k, float dt)
        {
            Camera cam = Camera.main;
            // Each client turns the ring toward its own main camera. Without a camera it faces
            // world forward.
            Vector3 n = cam != null ? (at - cam.transform.position).normalized : Vector3.forward;

            Vector3 right = Vector3.Cross(n, Vector3.up).normalized;
            // Looking straight along the up axis makes the cross product zero, so world right is
            // used instead.
            if (right.sqrMagnitude < 0.001f) right = Vector3.right;

            // The ring grows from 0.2 to 1.0 radius while it fades.
            Ring(ring, at, right, Vector3.Cross(n, right).normalized, 0.2f + k * 0.8f);
            Fx.SetLine(ring, Fx.AstaInk, 1f - k, 0.1f);
            return true;
        }
    }
}
