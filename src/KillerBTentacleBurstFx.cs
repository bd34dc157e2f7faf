/*
 * Plays a short ink-tentacle effect at a point. Init builds a KillerBTentacle arm, an ink puddle
 * and a burst of drops, and Update advances one clock t that drives the arm pose, the puddle scale
 * and the end of life. The appear flag picks a short variant, whose sound comes with a poof at
 * 0.22 s, or a longer one whose sound plays at once.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    // A tentacle made of ink: a quick burst of it splattering up out of the ground
    // at the target's feet before it dissolves away.
    internal class KillerBTentacleBurstFx : MonoBehaviour
    {
        bool appear;
        Vector3 at;
        Vector3 bend;                 // horizontal bend direction
        float t, total;
        bool poofed;

        KillerBTentacle arm;
        Transform puddle;
        Material puddleMat;
        ParticleSystem drops;
        EventReference sound;

        public void Init(Vector3 at, bool appear, EventReference sound)
        {
            this.at = at;
            this.appear = appear;
            this.sound = sound;
            // Lifetime before the puddle's final shrink; the object is destroyed at total + 0.4.
            total = appear ? 0.8f : 1.6f;

            var dir = Random.insideUnitCircle.normalized;
            // A random flat unit direction: the circle's y becomes the world z, so the bend has no
            // vertical part.
            bend = new Vector3(dir.x, 0f, dir.y);

            transform.position = at;

            var root = new GameObject("arm").transform;
            root.SetParent(transform, false);
            arm = new KillerBTentacle(root, 14, 0.2f, 0.25f, true);

            if (Fx.LineMaterial != null)
            {
                puddleMat = Fx.Tinted(new Color(0.06f, 0.03f, 0.07f, 0.85f));
                puddle = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.up * 0.02f, new Vector3(0.01f, 0.005f, 0.01f),
                                 Vector3.zero, puddleMat).transform;

                drops = Fx.NewParticles(transform, "drops", 90, 1.3f);
                for (int i = 0; i < 22; i++)
                {
                    Vector3 pd = Random.onUnitSphere;
                    // Makes every drop head upward, with a y component of at least 0.4.
                    pd.y = Mathf.Abs(pd.y) + 0.4f;
                    Fx.Emit(drops, at + Vector3.up * 0.15f, pd * Random.Range(1.8f, 4f), Random.Range(0.05f, 0.12f), Random.Range(0.4f, 0.8f),
                            Random.value < 0.6f ? new Color(0.05f, 0.03f, 0.06f, 0.9f) : new Color(Fx.KillerBSkinColor.r, Fx.KillerBSkinColor.g, Fx.KillerBSkinColor.b, 0.9f));
                }
            }

            // A retract plays its sound right away; an appearance plays it with the poof.
            if (!appear) Fx.PlaySound(sound, at);
            Fx.Shake(at, 7f, 0.1f);
            Pose();
        }

        void Update()
        {
            t += Time.deltaTime;

            if (appear && !poofed && t >= 0.22f) { poofed = true; Fx.Poof(at + Vector3.up * 0.2f, sound); }

            Pose();

            if (puddle != null)
            {
                // The puddle grows over 0.2 s and shrinks over the last 0.5 s. With total 0.8 it
                // is full size from 0.2 to 0.7 and gone at 1.2.
                float k = Mathf.Clamp01(t / 0.2f) * Mathf.Clamp01((total + 0.4f - t) / 0.5f);
                puddle.localScale = new Vector3(1.4f * k, 0.005f, 1.4f * k);
            }

            if (t >= total + 0.4f) Destroy(gameObject);
        }

        void Pose()
        {
            if (arm == null) return;

            float grow = appear ? 0.16f : 0.22f;
            float hold = appear ? 0.32f : 1.05f;
            float shrink = appear ? 0.25f : 0.5f;

            float rise;
            // Cubic ease-out during grow, full height until hold, then a linear fall over shrink.
            // For appear, rise is 0.875 at t 0.08 and 0.5 at t 0.445, and the arm is hidden from t
            // 0.57 on.
            if (t < grow) rise = 1f - Mathf.Pow(1f - t / grow, 3f);
            else if (t < hold) rise = 1f;
            else rise = Mathf.Clamp01(1f - (t - hold) / shrink);

            if (rise <= 0.001f) { arm.Show(false); return; }
            arm.Show(true);

            // It reaches up out of the ink at the target, curving over (and down) onto them.
            float len = 0.8f + 0.5f * Mathf.Sin(t * 6f);
            // len wobbles between 0.3 and 1.3 through sin(6t), and the 2.3 argument is scaled by
            // rise so the arc shrinks with it.
            KillerBCurves.Arc(arm.Points, at - Vector3.up * 0.05f, Vector3.up, bend, 2.3f * rise, len, 0.6f, t * 8f);
            arm.Lay(bend, 1f);
        }

        void OnDestroy()
        {
            // Each effect creates its own puddle material, so it is destroyed here.
            if (puddleMat != null) Object.Destroy(puddleMat);
        }
    }
}
