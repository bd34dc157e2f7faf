/*
 * Animates one short-lived gold streak. Init builds a stretched sphere and two tilted bars under a
 * transform aimed from a to b, all sharing one material. Update slides the object along that
 * segment and fades the material's alpha, and the object destroys itself after 0.4 s or when a
 * round starts or ends.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A gold beast streaking from one point to another, then fading out.
    internal class YoruichiBeastFx : MonoBehaviour
    {
        private const float Run = 0.14f; // the strike itself
        private const float Life = 0.4f; // strike + fade

        private Vector3 a;
        private Vector3 b;
        private float t;
        private Material mat;

        public void Init(Vector3 a, Vector3 b)
        {
            this.a = a;
            this.b = b;
            mat = SoulReaperDraw.Mat(new Color(Fx.YoruichiGold.r, Fx.YoruichiGold.g, Fx.YoruichiGold.b, 0.8f));
            Vector3 d = b - a;
            // When a and b coincide, the streak keeps identity rotation instead of using a
            // zero-length look direction.
            transform.rotation = d.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(d.normalized) : Quaternion.identity;

            // A blurred body with two streaks trailing behind it.
            SoulReaperDraw.Piece(transform, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.7f, 0.6f, 1.4f), Vector3.zero, mat);
            SoulReaperDraw.Piece(transform, PrimitiveType.Cube, new Vector3(0.22f, 0.35f, -0.35f), new Vector3(0.08f, 0.08f, 0.9f), new Vector3(-30f, 12f, 0f), mat);
            SoulReaperDraw.Piece(transform, PrimitiveType.Cube, new Vector3(-0.22f, 0.35f, -0.35f), new Vector3(0.08f, 0.08f, 0.9f), new Vector3(-30f, -12f, 0f), mat);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            // Skips Destroy when this component has already been destroyed.
            if (this != null)
                Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life)
            {
                Destroy(gameObject);
                return;
            }
            transform.position = Vector3.Lerp(a, b, Mathf.Clamp01(t / Run));
            // Full strength during the 0.14 s run, then a linear fade to zero at 0.4 s: t 0.27
            // gives 0.5.
            float fade = t < Run ? 1f : 1f - (t - Run) / (Life - Run);
            if (mat != null)
                Fx.SetColor(mat, new Color(Fx.YoruichiGold.r, Fx.YoruichiGold.g, Fx.YoruichiGold.b, 0.8f * fade));
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Destroys the material built in Init once the streak is gone.
            if (mat != null)
                Destroy(mat);
        }
    }
}
