using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>adjutant blade: a dark blade held up in front of the wielder with smoke wisps rising off it; hidden in the wielder's own first-person view.</summary>
    internal class AstaGuardFx : MayuriAnim
    {
        private Pawn pawn;
        private Transform blade;
        private ParticleSystem wisps;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;

            var ink = Mat(Fx.AstaInk);
            var edge = Mat(Fx.AstaEdge);

            blade = new GameObject("blade").transform;
            blade.SetParent(transform, false);

            // a flat bar with an edge running down each side
            Fx.Part(blade, PrimitiveType.Cube, new Vector3(0f, 0.2f, 0f), new Vector3(0.4f, 1.5f, 0.05f), Vector3.zero, ink);
            // The edges sit at ±0.205, just outside the bar's 0.2 half-width. At 0.055 thick
            // against the bar's 0.05, they show on both faces.
            Fx.Part(blade, PrimitiveType.Cube, new Vector3(0.205f, 0.2f, 0f), new Vector3(0.02f, 1.45f, 0.055f), Vector3.zero, edge);
            Fx.Part(blade, PrimitiveType.Cube, new Vector3(-0.205f, 0.2f, 0f), new Vector3(0.02f, 1.45f, 0.055f), Vector3.zero, edge);

            // the guard, and a grip at the base
            Fx.Part(blade, PrimitiveType.Cube, new Vector3(0.12f, 0.75f, 0f), new Vector3(0.14f, 0.12f, 0.06f), new Vector3(0f, 0f, 30f), ink);
            Fx.Part(blade, PrimitiveType.Cylinder, new Vector3(0f, -0.7f, 0f), new Vector3(0.07f, 0.2f, 0.07f), Vector3.zero, ink);

            wisps = Particles("wisps", 150, -0.15f);

            Begin(seconds);
        }

        protected override bool Tick(float k, float dt)
        {
            if (pawn == null || pawn.IsDead) return false;

            // The blade is placed and turned from this facing every frame.
            Vector3 look = Bones.Facing(pawn);

            // in first person the blade would fill the camera, so it is hidden
            bool first = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            // This runs every frame, so switching camera view mid-effect shows or hides the blade
            // right away.
            blade.gameObject.SetActive(!first);

            // The blade is held 1.1 above the feet and 0.55 ahead of the pawn.
            blade.position = pawn.transform.position + Vector3.up * 1.1f + look * 0.55f;
            // An 8° roll tilts the blade off vertical.
            blade.rotation = Quaternion.LookRotation(look) * Quaternion.Euler(0f, 0f, 8f);

            // This gives about 30 wisps per second while frames are shorter than 1/30 s. Slower
            // frames are capped at one wisp per frame.
            if (Random.value < dt * 30f)
            {
                // in first person the wisps rise in front of the camera instead of off the hidden blade
                Vector3 wisp = first
                    ? pawn.LookOrigin + pawn.AimDirection * 0.8f + Random.insideUnitSphere * 0.3f
                    : blade.position + Random.insideUnitSphere * 0.5f;
                // Wisps rise at 0.4 and come in two sizes, 0.1 to 0.2.
                Fx.Emit(wisps, wisp, Vector3.up * 0.4f, Random.Range(0.1f, 0.2f), 0.7f, Fx.AstaSmoke);
            }

            return true;
        }
    }
}
