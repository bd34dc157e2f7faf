/*
 * Fires a volley of fists. Cast starts a runner that calls Punch every 0.18 seconds for 1 to 10
 * fists. Each Punch casts for a target, schedules a DelayedBlast timed to the fist's flight, and
 * sends an effect message that Show turns into a visible fist. The runner stops on round start or
 * end, on caster death, or when the count runs out.
 */
using System;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class MereoleonaFistsSpell : NoelleSpell
    {
        protected override string Label => "Calidos Brachium";

        protected override void Cast()
        {
            int count = Mathf.Clamp(Cfg.MereoleonaFistsCount.Value, 1, 10);
            new GameObject("MOD_MereoleonaFists").AddComponent<MereoleonaFistsRunner>().Init(this, casterPawn, count);
        }

        /// <summary>
        /// The first fist aims straight. Later fists alternate, with odd indexes nudged toward
        /// +side and even ones toward −side by a small 0.04 offset. Every fist launches 0.6 units
        /// to one side of the caster's chest, index 0 included.
        /// </summary>
        internal void Punch(int index)
        {
            if (casterPawn == null) return;

            Vector3 start, aimed;
            PokeAim.Get(casterPawn, out start, out aimed);

            Vector3 side = Vector3.Cross(Vector3.up, NoelleKit.Flat(aimed));
            float direction = index % 2 == 0 ? -1f : 1f;
            Vector3 line = (aimed + side * direction * 0.04f * (index == 0 ? 0f : 1f)).normalized;

            Combat.TargetHit target = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, start, line,
                Mathf.Clamp(Cfg.MereoleonaFistsRange.Value, 3f, 80f), 0.6f);
            // A miss detonates 0.3 units short of the returned point along the aim line.
            Vector3 hitAt = target.Found ? target.Point : target.Point - line * 0.3f;
            Vector3 from = casterPawn.transform.position + Vector3.up * 1.3f + side * direction * 0.6f;
            // Flight time is distance over speed, clamped to 0.06 to 8 seconds; 20 units at speed
            // 40 gives 0.5 seconds.
            float flight = Mathf.Clamp(Vector3.Distance(from, hitAt) / Mathf.Clamp(Cfg.MereoleonaFistsSpeed.Value, 1f, 80f), 0.06f, 8f);
            float blast = Mathf.Clamp(Cfg.MereoleonaFistsRadius.Value, 0.5f, 10f);

            new GameObject("MOD_MereoleonaFist").AddComponent<DelayedBlast>().Init(NetworkcasterIdentity, hitAt, flight, blast,
                Mathf.Max(0, Cfg.MereoleonaFistsEnemyDamage.Value),
                Mathf.Max(0, Cfg.MereoleonaFistsPlayerDamage.Value),
                Mathf.Max(0, Cfg.MereoleonaFistsPropDamage.Value), 14f, "Calidos Brachium");

            // The w component packs two values: the flight time plus the radius in tenths times
            // 1000, so flight 0.5 with radius 2 gives 20000.5.
            Send(Fx.MereoleonaFistCode, hitAt, new Quaternion(from.x, from.y, from.z, flight + Mathf.Round(blast * 10f) * 1000f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.MereoleonaFistCode) return false;

            // Unpacks w: floor(20000.5 / 1000) = 20 lands in seconds and the remainder 0.5 lands
            // in blast, so Init receives 0.5 and max(0.5, 20 / 10) = 2.
            float seconds = Mathf.Floor(data.w / 1000f);
            float blast = data.w - seconds * 1000f;
            new GameObject("MOD_MereoleonaFistFx").AddComponent<MereoleonaFistFx>()
                .Init(new Vector3(data.x, data.y, data.z), position, blast, Mathf.Max(0.5f, seconds / 10f), Impact);
            Fx.PlaySound(CastSound, new Vector3(data.x, data.y, data.z));
            return true;
        }
    }

    internal class MereoleonaFistsRunner : MonoBehaviour
    {
        private MereoleonaFistsSpell spell;
        private Pawn caster;
        private int left;
        private int index;
        private float next;

        public void Init(MereoleonaFistsSpell spell, Pawn caster, int count)
        {
            this.spell = spell;
            this.caster = caster;
            left = count;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || spell == null || caster == null || caster.IsDead || left <= 0)
            {
                Destroy(gameObject);
                return;
            }
            // The first fist fires on the first Update because next starts at zero.
            if (Time.time < next) return;
            next = Time.time + 0.18f;

            // A failing fist still uses up its index and one of the remaining count.
            try
            {
                spell.Punch(index++);
            }
            catch (Exception error)
            {
                Plugin.Log.LogWarning("Calidos Brachium: a fist failed (" + error.Message + ").");
            }
            left--;
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
