using System;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Hakka no Togame, drawn for the frame in which it fires. A wide white haze grows over the full footprint and a
    /// compact ice shell thickens around the caster while the freeze runs, then shatters.
    /// </summary>
    internal class RukiaHakkaFx : MonoBehaviour
    {
        private Pawn caster;
        private Vector3 center;
        private float radius;
        private float freeze;
        private EventReference impact;
        private float t;
        private Material hazeMat, shellMat;
        private Transform haze, shell;
        private ParticleSystem frost;
        private bool shattered;

        public void Init(Pawn caster, Vector3 center, float radius, float freeze, EventReference impact)
        {
            this.caster = caster;
            this.center = center;
            this.radius = radius;
            this.freeze = freeze;
            this.impact = impact;
            transform.position = center;
            hazeMat = SoulReaperDraw.Mat(new Color(1f, 1f, 1f, 0.22f));
            shellMat = SoulReaperDraw.Mat(new Color(Fx.RukiaIce.r, Fx.RukiaIce.g, Fx.RukiaIce.b, 0.4f));
            haze = SoulReaperDraw.Piece(transform, PrimitiveType.Sphere, Vector3.up, Vector3.one * 0.1f, Vector3.zero, hazeMat);
            shell = SoulReaperDraw.Piece(transform, PrimitiveType.Cylinder, Vector3.zero, Vector3.zero, Vector3.zero, shellMat);
            frost = Fx.NewParticles(transform, "frost", 300, -0.02f);

            // The freeze is armed at the moment of firing, so the effect must not outlive the round it was lit in.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            // Unity's overloaded null check is false once the component is destroyed, so a round
            // event that arrives afterwards does not call Destroy a second time.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            float total = freeze + 1f;  // a beat of aftermath once the body is free again
            if (t >= total) { Destroy(gameObject); return; }

            // THE HAZE — ONE WHITENESS COMING IN OVER THE FOOTPRINT.
            float appear = Mathf.Clamp01(t / 0.5f);
            // The haze eases out to its full diameter, twice the radius, within 0.5 s. At t = 0.25
            // s appear is 0.5 and the factor is 0.75, so a radius of 4 gives a haze 6 across.
            if (haze != null) haze.localScale = Vector3.one * radius * 2f * (1f - (1f - appear) * (1f - appear));

            // THE SHELL — WHERE THE BODY IS NOW, GROWING THICK OVER THE CAST AND GONE WHEN IT ENDS.
            Vector3 bodyAt = caster != null ? caster.transform.position : center;
            float btns;
            if (shell != null)
            {
                float thick = Mathf.Clamp01(t / 0.4f);
                shell.position = bodyAt + Vector3.up * 1f;
                // The shell reaches full thickness at 0.4 s. Once the freeze ends it is scaled to
                // zero rather than destroyed.
                shell.localScale = t < freeze ? new Vector3(1.1f, 1.05f * thick, 1.1f) : Vector3.zero;
            }

            if (!shattered && frost != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    Vector3 at = center + UnityEngine.Random.insideUnitSphere * radius;
                    at.y = center.y + UnityEngine.Random.Range(0.1f, 2.6f);
                    Fx.Emit(frost, at, UnityEngine.Random.insideUnitSphere * 0.2f,
                        UnityEngine.Random.Range(0.05f, 0.14f), UnityEngine.Random.Range(0.8f, 1.6f), Fx.RukiaWhite);
                }
            }

            // The flag makes the shatter run once, even though t stays past freeze for the whole
            // aftermath second.
            if (!shattered && t >= freeze) Shatter();

            // AND THE WHITENESS GOES WITH THE CAST.
            btns = t < freeze ? 1f : 1f - (t - freeze);
            // btns falls from 1 to 0 over the second after the freeze. It reaches 0 at freeze + 1,
            // the same moment Update destroys the object.
            if (hazeMat != null) Fx.SetColor(hazeMat, new Color(1f, 1f, 1f, 0.22f * Mathf.Clamp01(btns)));
        }

        private void Shatter()
        {
            shattered = true;
            Fx.PlaySound(impact, center);
            // ONE ICE BURST, A RING UNDER IT, AND A SHAKE OVER THE AREA.
            SoulReaperDraw.Burst(center + Vector3.up, Fx.RukiaIce, 140, radius * 1.2f, 0.16f, 0.9f, 0.6f, Fx.RukiaWhite);
            SoulReaperDraw.Ring(center + Vector3.up * 0.1f, Vector3.up, 0.5f, radius * 1.2f, Fx.RukiaWhite, 0.3f, 0.7f);
            SoulReaperDraw.Shake(center, radius * 2.5f, 0.45f);
            if (caster != null) SoulReaperDraw.Burst(caster.transform.position + Vector3.up, Fx.RukiaWhite, 40, 3f, 0.12f, 0.6f, 0.4f);
        }

        private void OnDestroy()
        {
            // The round events are static, so without unsubscribing they would keep calling Kill
            // on this destroyed component. The per-instance materials are not freed with the
            // GameObject, so they are destroyed here.
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (hazeMat != null) Destroy(hazeMat);
            if (shellMat != null) Destroy(shellMat);
        }
    }
}
