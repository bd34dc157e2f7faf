using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Two wings on the caster's back that unfold, flap while the effect lasts and fold away when it ends.
    internal class RobinWingsFx : OnePieceAnim
    {
        private Pawn pawn;
        private float until;
        private Transform root;
        private Transform left;
        private Transform right;

        public void Init(Pawn pawn, float seconds)
        {
            Hook();
            this.pawn = pawn;
            until = Time.time + seconds;
            root = new GameObject("wings").transform;
            root.SetParent(transform, false);
            left = Wing(-1);
            right = Wing(1);
            Fx.RobinPetals(pawn.transform.position + Vector3.up * 1.3f, 1f, 24);
        }

        // five feathers fanned out from the wing's root, each a little shorter than the last and a little more swept back
        private Transform Wing(int side)
        {
            Transform w = new GameObject(side < 0 ? "left" : "right").transform;
            w.SetParent(root, false);
            for (int i = 0; i < 5; i++)
            {
                Transform beam = new GameObject("feather").transform;
                beam.SetParent(w, false);
                // Feather i tilts back 10 + 12i degrees and rolls from 70 down to 14 degrees. Its
                // length runs from 0.75 down to 0.51.
                beam.localRotation = Quaternion.Euler(-10f - i * 12f, 0f, side * (-70f + i * 14f));
                Fx.RobinArm(beam, 0.75f - i * 0.06f, 0.05f);
            }
            return w;
        }

        /// <summary>
        /// LateUpdate runs after all Update calls, so the pawn's position read here is the one for
        /// this frame.
        /// </summary>
        private void LateUpdate()
        {
            t += Time.deltaTime;
            // The wings go at once if the pawn is lost or dead, or else 0.4s after until, once the
            // refold is done.
            if (pawn == null || pawn.IsDead || Time.time >= until + 0.4f)
            {
                if (pawn != null) Fx.RobinPetals(pawn.transform.position + Vector3.up * 1.3f, 0.8f, 14);
                Destroy(gameObject);
                return;
            }
            // unfolds over the first 0.35s, refolds over the last 0.4
            float grow = Mathf.Clamp01(t / 0.35f) * (1f - Mathf.Clamp01((Time.time - until) / 0.4f));
            Vector3 back = DomainHelpers.Flat(pawn.transform.forward);
            // A forward that points straight up or down flattens to zero, so a fixed direction is
            // used instead.
            if (back.sqrMagnitude < 0.0001f) back = Vector3.forward;
            back.Normalize();
            // With s = 1 the root sits 1.35 up and 0.22 behind the pawn. A taller pawn moves it up
            // and back in proportion, with s never below 0.2.
            float s = Mathf.Max(0.2f, pawn.transform.localScale.y);
            root.position = pawn.transform.position + Vector3.up * 1.35f * s - back * 0.22f * s;
            root.rotation = Quaternion.LookRotation(back, Vector3.up);
            root.localScale = Vector3.one * Mathf.Max(0.001f, grow) * s;
            // both wings flap together, mirrored
            float flap = Mathf.Sin(t * 3.5f) * 18f;
            left.localRotation = Quaternion.Euler(0f, 20f, flap);
            right.localRotation = Quaternion.Euler(0f, -20f, -flap);
        }
    }
}
