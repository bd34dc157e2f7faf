/*
 * Keeps a translucent bubble following a pawn for a duration clamped to 0.3–30. Its alpha pulses
 * and fades over the last 0.4. The object removes itself early if the pawn is gone or dead.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>detroit smash: a faint gold bubble over the caster, left out of the caster's own first-person view.</summary>
    internal class AllMightShieldFx : HeroAnim
    {
        private Pawn pawn;
        private Transform bubble;
        private Material mat;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            mat = Mat(new Color(1f, 0.85f, 0.35f, 0.18f));

            // The first-person check is made once here; switching views later neither adds nor
            // removes the bubble.
            if (!pawn.isLocalPlayer || !Bones.InFirstPerson(pawn))
                bubble = HeroDraw.Piece(transform, PrimitiveType.Sphere, Vector3.up * 1f, new Vector3(1.5f, 2.2f, 1.5f), Vector3.zero, mat);

            Begin(Mathf.Clamp(seconds, 0.3f, 30f));
        }

        protected override void Tick(float k)
        {
            if (pawn == null || pawn.IsDead)
            {
                Destroy(gameObject);
                return;
            }

            transform.position = pawn.transform.position;

            // Alpha pulses between 0.08 and 0.20, then scales toward zero over the final 0.4 of
            // life.
            float a = (0.14f + Mathf.Sin(t * 5f) * 0.06f) * Mathf.Clamp01((life - t) / 0.4f);
            if (mat != null) Fx.SetColor(mat, new Color(1f, 0.85f, 0.35f, a));
        }
    }
}
