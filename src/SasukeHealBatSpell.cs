/*
 * Heals the caster a fixed amount at a steady interval for a set time. On the server the spell
 * starts or refreshes that pawn's HealBatRunner and sends the duration and interval to clients,
 * which show a bat on the caster. A static dictionary keyed by pawn keeps to one runner per pawn;
 * a new cast only pushes the deadline back.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Heal Me Please: for a while the caster is healed a fixed amount at every interval while
    /// below full health.
    /// </summary>
    public class ShadowHealBatSpell : Spell
    {
        private const SpellEffectType HealBatEffect = (SpellEffectType)8301;

        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // The healing runs only on the server.
            if (!NetworkServer.active || casterPawn == null)
                return;

            // The duration is clamped to between 5 and 900 seconds and the interval to between 0.5
            // and 60. The heal amount is at least 1.
            float duration = Mathf.Clamp(Cfg.HealBatDuration.Value, 5f, 900f);
            float interval = Mathf.Clamp(Cfg.HealBatInterval.Value, 0.5f, 60f);
            HealBatRunner.Begin(casterPawn, duration, interval, Mathf.Max(1, Cfg.HealBatAmount.Value));
            // x carries the duration and y the interval for the client-side bat.
            RpcPlayEffect(HealBatEffect, casterPawn.transform.position,
                new Quaternion(duration, interval, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == HealBatEffect)
            {
                // The bat is shown only if the caster's Pawn is found on this client.
                Pawn caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                if (caster != null) Fx.HealBat(caster, rotation.x, rotation.y);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// One per pawn. Repeated casts refresh the running heal instead of stacking copies.
    /// </summary>
    internal class HealBatRunner : MonoBehaviour
    {
        /// <summary>
        /// Maps each pawn to its live runner. Entries are added in Begin and removed in OnDestroy.
        /// </summary>
        private static readonly Dictionary<Pawn, HealBatRunner> Active = new Dictionary<Pawn, HealBatRunner>();
        private Pawn pawn;
        private float until;
        private float interval;
        private int amount;
        private float next;
        private int healed;

        public static void Begin(Pawn pawn, float duration, float interval, int amount)
        {
            HealBatRunner existing;
            // The existing != null check also skips a runner that Unity has already destroyed but
            // that is still in the dictionary.
            if (Active.TryGetValue(pawn, out existing) && existing != null)
            {
                // A refresh only moves the deadline. The running interval, amount and tick
                // schedule stay as they were.
                existing.until = Time.time + duration;
                return;
            }
            HealBatRunner runner = new GameObject("MOD_HealBatRunner").AddComponent<HealBatRunner>();
            runner.pawn = pawn;
            // The extra 0.05 seconds lets a tick due exactly at the end still land. For example,
            // with duration 10 and interval 2, the tick at 10 runs on a frame at 10.02 instead of
            // the runner being destroyed first.
            runner.until = Time.time + duration + 0.05f;
            runner.interval = interval;
            runner.amount = amount;
            runner.next = Time.time + interval;
            Active[pawn] = runner;
        }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            // Adding to next keeps ticks on a fixed schedule. After a long stall, missed ticks run
            // one per frame until the schedule catches up.
            next += interval;

            PawnHurtbox hurtbox = pawn.Hurtbox;
            // At full health the tick is used up with no heal.
            if (hurtbox == null || hurtbox.Health >= hurtbox.MaxHealth) return;
            int before = hurtbox.Health;
            hurtbox.SvApplyHeal(amount);
            // Only the health actually gained is counted, so healing past max is not logged.
            healed += hurtbox.Health - before;
        }

        private void OnDestroy()
        {
            HealBatRunner existing;
            // The entry is removed only if it still points to this runner.
            if (pawn != null && Active.TryGetValue(pawn, out existing) && existing == this) Active.Remove(pawn);
            Plugin.Log.LogInfo("Heal Me Please: the bat healed " + healed + " health.");
        }
    }
}
