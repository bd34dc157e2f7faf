/*
 * Kicks up a dust trail behind a moving pawn for a fixed number of seconds, emitting only while
 * its horizontal speed is at least 0.5 units per second.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Chopper — noble steed: a dust trail kicked up at his feet while he gallops.
    internal class ChopperGallopFx : OnePieceAnim
    {
        private Pawn pawn;
        private float until;
        private ParticleSystem dust;
        private Vector3 last;
        private float acc;

        public void Init(Pawn pawn, float seconds)
        {
            Hook();
            // until is measured on the game clock. Init reads pawn.transform, so pawn must be
            // non-null here.
            this.pawn = pawn; until = Time.time + seconds;
            last = pawn.transform.position;
            dust = Fx.NewParticles(transform, "dust", 160, 0.4f);
        }

        private void Update()
        {
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                if (dust != null) dust.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                // The delayed destroy lets dust already emitted finish, and disabling the
                // component stops Update meanwhile.
                Object.Destroy(gameObject, 1f); enabled = false; return;
            }
            Vector3 p = pawn.transform.position;
            // last is updated every frame, so a pause is never read later as one long step.
            Vector3 step = p - last; last = p; step.y = 0f;
            if (step.magnitude / Mathf.Max(Time.deltaTime, 1e-4f) < 0.5f) return;
            // Gives about 25 puffs per second. The fractional remainder carries between frames, so
            // a slow frame emits several puffs.
            acc += Time.deltaTime * 25f;
            Vector3 back = -step.normalized;
            while (acc >= 1f)
            {
                acc -= 1f;
                Vector3 pos = p + back * 0.3f + new Vector3(Random.Range(-0.3f, 0.3f), 0.05f, Random.Range(-0.3f, 0.3f));
                Fx.Emit(dust, pos, back * Random.Range(0.5f, 1.5f) + Vector3.up * Random.Range(0.5f, 1.2f), Random.Range(0.15f, 0.3f), 0.5f, Fx.ChopperDust);
            }
        }
    }
}
