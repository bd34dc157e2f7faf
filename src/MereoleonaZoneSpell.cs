/*
 * Gives the caster a timed aura. A server runner, one per pawn, heals once a second and burns
 * nearby monsters. Show attaches a matching effect to the caster found from the net id packed in
 * the message. Recasting while the aura is active extends it instead of creating a second one.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class MereoleonaZoneSpell : NoelleSpell
    {
        protected override string Label => "Mana Zone";

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.MereoleonaZoneSeconds.Value, 1f, 600f);
            MereoleonaZoneRunner.Begin(casterPawn, seconds);
            Send(Fx.MereoleonaZoneCode, casterPawn.transform.position, new Quaternion(casterPawn.netId, seconds,
                Mathf.Clamp(Cfg.MereoleonaZoneBurnRadius.Value, 0.5f, 8f), 0f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.MereoleonaZoneCode) return false;
            Pawn caster = CasterNamed(data.x);
            // If no caster matches the id, no visual is made but the sound still plays.
            if (caster != null) new GameObject("MOD_MereoleonaZoneFx").AddComponent<MereoleonaZoneFx>().Init(caster, data.y, data.z);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    internal class MereoleonaZoneRunner : MonoBehaviour
    {
        /// <summary>
        /// One runner per pawn; OnDestroy removes an entry only if it still points at the runner
        /// being destroyed.
        /// </summary>
        private static readonly Dictionary<Pawn, MereoleonaZoneRunner> Active = new Dictionary<Pawn, MereoleonaZoneRunner>();

        private Pawn pawn;
        private float until;
        private float next;
        private float healCarry;

        public static void Begin(Pawn pawn, float seconds)
        {
            if (Active.TryGetValue(pawn, out MereoleonaZoneRunner runner) && runner != null)
            {
                // Keeps the later end time, so a shorter recast never cuts the aura short.
                runner.until = Mathf.Max(runner.until, Time.time + seconds);
                return;
            }

            MereoleonaZoneRunner created = new GameObject("MOD_MereoleonaZone").AddComponent<MereoleonaZoneRunner>();
            created.pawn = pawn;
            created.until = Time.time + seconds;
            // The first tick comes one second after casting.
            created.next = Time.time + 1f;
            Active[pawn] = created;

            RoundEvents.Started += created.Stop;
            RoundEvents.Ended += created.Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }

            if (Time.time < next) return;
            next = Time.time + 1f;

            // Fractional healing carries over between ticks: at 2.5 per second the heals go 2, 3,
            // 2, 3.
            healCarry += Mathf.Max(0f, Cfg.MereoleonaZoneHealPerSecond.Value);
            int heal = Mathf.FloorToInt(healCarry);
            healCarry -= heal;
            NoelleKit.Heal(pawn, heal);

            int burn = Mathf.Max(0, Cfg.MereoleonaZoneBurnDamage.Value);
            // With burn at zero the heal still happens; only the burn is skipped.
            if (burn <= 0) return;
            float radius = Mathf.Clamp(Cfg.MereoleonaZoneBurnRadius.Value, 0.5f, 8f);
            foreach (NpcBehaviour npc in Combat.FindEnemies(pawn.transform.position + Vector3.up, radius))
            {
                if (npc == null || npc.IsKilled || Combat.IsFriendlyNpc(npc)) continue;
                // The burn names the pawn's identity as its source and gives a flat direction
                // pointing away from the pawn.
                npc.OnHit(burn, NoelleKit.Flat(npc.transform.position - pawn.transform.position), false, pawn.netIdentity);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (pawn != null && Active.TryGetValue(pawn, out MereoleonaZoneRunner runner) && runner == this) Active.Remove(pawn);
        }
    }
}
