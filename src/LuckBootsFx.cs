using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// Enhanced Jump: spirit sparks streaming off the booted target and the
    /// occasional crackle. Owns its own sparks system. Dies with the buff, the
    /// pawn, or the round.
    internal class LuckBootsFx : MonoBehaviour
    {
        private Pawn pawn;
        private float until;
        private ParticleSystem sparks;
        private Vector3 last;
        private float nextArc;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            until = Time.time + seconds;
            last = pawn.transform.position;
            sparks = Fx.NewParticles(transform, "sparks", 400, 0.5f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            Vector3 feet = pawn.transform.position + Vector3.up * 0.12f;
            // Velocity comes from the frame-to-frame position change. The 1 ms floor avoids a
            // division by zero on a zero-length frame.
            Vector3 vel = (feet - last) / Mathf.Max(Time.deltaTime, 0.001f);
            last = feet;

            // The local player's own pawn gets no crackles; other pawns keep
            // their jump arcs.
            bool ownIsLink = pawn.isLocalPlayer;
            // Crackles fire at most every 0.08 s, about 12 a second.
            if (Time.time >= nextArc && !ownIsLink)
            {
                nextArc = Time.time + 0.08f;
                Vector3 near = feet + Random.insideUnitSphere * 0.35f;
                Fx.LuckArc(near, near + Random.onUnitSphere * 0.4f, 0.07f);
            }
            // Above 1 unit/s, 3 sparks are emitted per frame, otherwise 1.
            int rate = vel.magnitude > 1f ? 3 : 1;
            for (int i = 0; i < rate; i++)
                Fx.Emit(sparks, feet + Random.insideUnitSphere * 0.25f,
                    -vel * 0.15f + Random.insideUnitSphere * 1.2f + Vector3.up,
                    Random.Range(0.03f, 0.07f), 0.35f,
                    Random.value < 0.5f ? Fx.LuckGlow : Fx.LuckEdge);
        }

        private void OnDestroy()
        {
            // Unsubscribe so the static round events keep no destroyed instance.
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
