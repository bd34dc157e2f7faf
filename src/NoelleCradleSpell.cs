/*
 * Creates a timed dome on the server at the caster's position. Cast clamps radius and duration,
 * spawns a NoelleCradleRunner with them, and broadcasts an effect carrying the radius in x and the
 * duration in y. Clients use that to draw a NoelleDomeFx. The runner ticks only while a server is
 * active, guarding players and pushing NPCs, until time runs out or a round starts or ends.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ┌──────────────────────────────────────────────────────────────────
    // │  NoelleCradleSpell   —  "海竜の揺り籠"   (C3 · Noelle Silva)
    // │  Sea Dragon's Cradle — a small dome at the caster: players
    // │  inside are guarded the whole time, monsters inside are pushed
    // │  outwards and up.
    // └──────────────────────────────────────────────────────────────────
    //
    // ── HOW IT WORKS ──────────────────────────────────────────────────
    //   Every 0.15s: players near the dome get a short PawnGuard entry
    //   (renewed while they stay inside), and NPCs inside that are not
    //   protected get a push away from the centre with a little lift.

    public class NoelleCradleSpell : NoelleSpell
    {
        private const int CradleFx = Fx.NoelleCradleCode;

        protected override string Label
        {
            get { return "Sea Dragon's Cradle"; }
        }

        protected override void Cast()
        {
            // Duration is clamped to 0.5–60 seconds and radius to 1–12.
            float seconds = Mathf.Clamp(Cfg.NoelleCradleSeconds.Value, 0.5f,
                                        60f);
            float radius = Mathf.Clamp(Cfg.NoelleCradleRadius.Value, 1f,
                                       12f);
            // The centre is captured once, so the dome stays where it was cast when the caster
            // moves.
            Vector3 center = casterPawn.transform.position;
            var go = new GameObject("MOD_NoelleCradle");
            go.AddComponent<NoelleCradleRunner>()
              .Init(NetworkcasterIdentity, center, radius, seconds);
            Send(CradleFx, center,
                 new Quaternion(radius, seconds, 0f, 0f));
        }

        protected override bool Show(int code, Vector3 position,
                                     Quaternion data)
        {
            if (code != CradleFx)
            {
                return false;
            }
            var go = new GameObject("MOD_NoelleCradleFx");
            go.AddComponent<NoelleDomeFx>()
              .Init(position, data.x, data.y);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // ┌──────────────────────────────────────────────────────────────────
    // │  NoelleCradleRunner
    // ├──────────────────────────────────────────────────────────────────

    internal class NoelleCradleRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private Vector3 center;
        private float radius;
        private float until;
        /// <summary>
        /// The time of the next tick; it starts at 0, so the first Update ticks at once.
        /// </summary>
        private float next;

        public void Init(NetworkIdentity caster, Vector3 center,
                         float radius, float seconds)
        {
            this.caster = caster;
            this.center = center;
            this.radius = radius;
            until = Time.time + seconds;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        void Stop()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        void Update()
        {
            // The dome only does work on an active server and before its end time; failing either
            // check destroys it.
            if (!Mirror.NetworkServer.active || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next)
            {
                return;
            }
            // Ticks are limited to one every 0.15 seconds rather than every frame.
            next = Time.time + 0.15f;
            float remain = until - Time.time;
            // The player search point is raised half a unit, and its radius is 0.3 wider than the
            // NPC search.
            foreach (Pawn pawn in NoelleKit.PlayersNear(
                         center + Vector3.up * 0.5f, radius + 0.3f))
            {
                // Each guard entry lasts 0.3 seconds, or the time left if that is less; for
                // example, with 0.1 seconds left it lasts 0.1. It outlives one tick, so entries
                // overlap while a player stays inside and lapse soon after the player leaves.
                NoelleGuard.Add(pawn, "NoelleCradle",
                             Mathf.Min(0.3f, remain), 0f, null);
            }
            // Push is clamped to 0–80. At zero the monster loop is skipped, but players have
            // already been guarded this tick.
            float push = Mathf.Clamp(Cfg.NoelleCradlePush.Value, 0f, 80f);
            if (push <= 0f)
            {
                return;
            }
            foreach (NpcBehaviour npc in Combat.FindEnemies(center, radius))
            {
                if (npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc))
                {
                    continue;
                }
                // NoelleKit.Flat is applied to the offset from the centre, a 0.2 upward part is
                // added, and the sum is scaled by push.
                Vector3 from = NoelleKit.Flat(npc.transform.position - center);
                npc.AddForce((from + Vector3.up * 0.2f) * push);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
