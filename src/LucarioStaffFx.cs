/*
 * Init builds a spinning staff from child primitives, plus a spark system, a 40-point sweep loop
 * and a light, and hooks round start and end. Each frame, Update moves the root one unit above the
 * caster, spins and tilts the staff, sprays sparks from both tips and redraws the sweep. Init must
 * run before the first Update, because a null caster makes Update destroy the object.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// Bone Rush / Close Combo: a glowing spirit staff (shaft + blue orbs) orbiting
    /// in the caster's hand - the bone-club swings that are the whole Rush and half
    /// the combo. Owns its own children; dies when the beat ends, the caster dies,
    /// or the round does.
    internal class LucarioStaffFx : MonoBehaviour
    {
        private Transform caster;
        private float until;
        private float radius;
        private Transform staff;
        private ParticleSystem sparks;
        private LineRenderer sweep;
        private float t;

        public void Init(Transform caster, float seconds, float radius)
        {
            this.caster = caster;
            this.radius = radius;
            // Lifetime is clamped, so 0.2 s becomes 0.5 s and 60 s becomes 30 s.
            until = Time.time + Mathf.Clamp(seconds, 0.5f, 30f);

            staff = new GameObject("staff").transform;
            staff.SetParent(transform, false);
            // A Unity cylinder is two units tall, so a Y scale of radius and a 90 degree Z turn
            // give a shaft along X from -radius to +radius, matching the two end orbs.
            Fx.Part(staff, PrimitiveType.Cylinder, Vector3.zero,
                new Vector3(0.12f, radius, 0.12f), new Vector3(0, 0, 90),
                OwnedMaterials.Own(this, Fx.Tinted(Fx.LucarioCore)));
            // A slightly longer, wider translucent sheath around the core shaft.
            Fx.Part(staff, PrimitiveType.Cylinder, Vector3.zero,
                new Vector3(0.24f, radius * 1.02f, 0.24f), new Vector3(0, 0, 90),
                OwnedMaterials.Own(this, Fx.Tinted(new Color(0.3f, 0.6f, 1.0f, 0.35f))));
            Fx.Part(staff, PrimitiveType.Sphere, new Vector3(radius, 0f, 0f), Vector3.one * 0.3f, Vector3.zero,
                OwnedMaterials.Own(this, Fx.Tinted(Fx.LucarioBlue)));
            Fx.Part(staff, PrimitiveType.Sphere, new Vector3(-radius, 0f, 0f), Vector3.one * 0.3f, Vector3.zero,
                OwnedMaterials.Own(this, Fx.Tinted(Fx.LucarioBlue)));

            sparks = Fx.NewParticles(transform, "sparks", 400, 0f);
            sweep = Fx.NewLine(transform, "sweep");
            sweep.sharedMaterial = Fx.SoftLine;
            sweep.loop = true;
            sweep.positionCount = 40;
            CharizardKitFx.AddLight(gameObject,
                Fx.LucarioBlue, radius * 2.5f, 2f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            if (caster == null || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }

            Vector3 c = caster.position + Vector3.up * 1.0f;
            transform.position = c;
            // 720 degrees per second is two turns a second, with a pitch wobble of up to 15
            // degrees.
            float spin = t * 720f;
            staff.rotation = Quaternion.Euler(Mathf.Sin(t * 3.0f) * 15f, spin, 0f);
            for (int side = -1; side <= 1; side += 2)
            {
                // TransformPoint runs after this frame's rotation, so the sparks start at the tips
                // where they are now.
                Vector3 tip = staff.TransformPoint(new Vector3(radius * side, 0f, 0f));
                Fx.Emit(sparks, tip, Random.insideUnitSphere * 0.6f,
                    Random.Range(0.06f, 0.14f), 0.35f,
                    Random.value < 0.5f ? Fx.LucarioCore : Fx.LucarioBlue);
            }
            CharizardKitFx.Circle(sweep, c, radius, Vector3.right, Vector3.forward, wobble: 0.02f, phase: t * 9f);
            Fx.SetLine(sweep, Fx.LucarioBlue, 0.35f, 0.12f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
