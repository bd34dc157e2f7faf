/*
 * Two server-run spells and a per-pawn runner share one boost. Baton Pass swaps the caster with a
 * teammate, shields both, and moves any running boost to the teammate through
 * EeveeBoostRunner.Pass. Extreme Evoboost starts an EeveeBoostRunner, or extends the one already
 * running. While the runner lives it scales the pawn's incoming damage, repeats the pawn's other
 * casts, and ends on timeout, death or a round event. Clients learn of every step through
 * RpcPlayEffect, with values packed into a Quaternion: x is a pawn netId, y seconds, z a speed
 * multiplier, and w a flag (1 for a baton handover).
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Baton Pass - the caster and the teammate under the crosshair trade places,
    // both get a short shield, and a running boost is handed over.
    public class EeveeBatonSpell : Spell
    {
        /// <summary>
        /// A const, so it can serve as a case label in the RPC switch below.
        /// </summary>
        internal const SpellEffectType SwapEffect = (SpellEffectType)Fx.EeveeBatonCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // The data is filled in before base.Awake runs, and only when nothing was assigned
            // already.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server teleports and shields; clients see the result through the RPCs sent
            // below.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                // The range is clamped to 2–80, so a configured 100 searches 80.
                var mate = EeveeAim.Teammate(this, casterPawn, Mathf.Clamp(Cfg.EeveeBatonRange.Value, 2f, 80f));
                if (mate == null)
                {
                    VenusaurKit.Refund(this, "Baton Pass: no teammate under the crosshair");
                    return;
                }
                // Both positions are read before either teleport. Otherwise the second teleport
                // would send the teammate to the caster's new spot, which is the teammate's own.
                Vector3 mine = casterPawn.transform.position;
                Vector3 theirs = mate.transform.position;
                // A clamped value of 0 skips the shield entirely.
                float shield = Mathf.Clamp(Cfg.EeveeBatonShieldSeconds.Value, 0f, 10f);
                if (shield > 0f)
                {
                    PlayerShield.Add(casterPawn, "EeveeBaton", shield);
                    PlayerShield.Add(mate, "EeveeBaton", shield);
                }
                casterPawn.SvTeleport(theirs, false, false);
                mate.SvTeleport(mine, false, false);

                var speed = Mathf.Clamp(Cfg.EeveeBatonSpeed.Value, 1f, 2.5f);
                var boost = Mathf.Clamp(Cfg.EeveeBatonSpeedSeconds.Value, 0f, 60f);
                // The teammate's old position rides in the quaternion's xyz with w 0. The handler
                // rebuilds it as a Vector3 next to the caster's old position.
                RpcPlayEffect(SwapEffect, mine,
                    new Quaternion(theirs.x, theirs.y, theirs.z, 0f));
                // w = 1 marks a handover for ShowBoost: the buffs use the "EeveeBaton" key and no
                // boost visual plays. A boost time of 0 applies nothing.
                RpcPlayEffect(EeveeBoostSpell.BoostEffect, theirs,
                    new Quaternion(mate.netId, boost, speed, 1f));
                // Does nothing unless the caster has an active runner.
                EeveeBoostRunner.Pass(casterPawn, mate);
                Plugin.Log.LogInfo("Baton Pass with " + mate.PlayerName + ".");
            }
            catch (Exception e)
            {
                // The error is logged and not rethrown, so the spell activation itself completes.
                Plugin.Log.LogError("Baton Pass failed: " + e);
            }
        }

        /// <summary>
        /// Runs wherever the RPC arrives; codes it does not know go on to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch (effectType)
            {
                case SwapEffect:
                    Fx.EeveeBaton(position, new Vector3(rotation.x, rotation.y, rotation.z));
                    // If there is no spell data, a default EventReference is passed.
                    Fx.PlaySound(spellData != null ? spellData.castEvent : default(global::FMODUnity.EventReference), position);
                    break;
                case EeveeBoostSpell.BoostEffect:
                    EeveeBoostSpell.ShowBoost(rotation);
                    break;
                default: base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation); break;
            }
        }
    }
    // Extreme Evoboost - a lasting speed/stamina boost that also cuts the damage
    // taken, and repeats each of the caster's other spells once.
    public class EeveeBoostSpell : Spell
    {
        internal const SpellEffectType HelpUsedEffect = (SpellEffectType)Fx.EeveeHelpUsedCode;
        internal const SpellEffectType BoostEffect = (SpellEffectType)Fx.EeveeBoostCode;
        internal const SpellEffectType BoostEndEffect = (SpellEffectType)Fx.EeveeBoostEndCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
            DittoSpellLog.Ensure();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                // The duration is clamped to 1–120 seconds before it reaches the runner.
                var seconds = Mathf.Clamp(Cfg.EeveeBoostSeconds.Value, 1f, 120f);
                // If the caster already has a runner, this extends it rather than creating a
                // second one.
                EeveeBoostRunner.Begin(this, casterPawn, seconds);
                Plugin.Log.LogInfo($"Extreme Evoboost for {seconds:0}s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Extreme Evoboost failed: " + e);
            }
        }

        /// <summary>
        /// Decodes a boost packet. Example (42, 10, 1.5, 0): on pawn 42's own client, speed ×1.5
        /// and stamina are applied for 10 s under EeveeBoostRunner.Key, and every client shows the
        /// 10 s boost visual. With w = 1 the key becomes "EeveeBaton" and the visual is skipped.
        /// </summary>
        internal static void ShowBoost(Quaternion rotation)
        {
            var pawn = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
            if (pawn == null) return;
            // Movement buffs are applied only by the client that owns the pawn.
            if (pawn.isLocalPlayer && rotation.y > 0f)
            {
                SpeedBoost.Apply(pawn,
                    rotation.w > 0.5f ? "EeveeBaton" : EeveeBoostRunner.Key,
                    Mathf.Clamp(rotation.z, 1f, 2.5f), rotation.y);
                StaminaBoost.Apply(pawn, rotation.y, rotation.w > 0.5f ? "EeveeBaton" : EeveeBoostRunner.Key);
            }
            if (rotation.w < 0.5f) Fx.EeveeBoost(pawn, rotation.y);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch (effectType)
            {
                case BoostEffect:
                    ShowBoost(rotation);
                    Fx.PlaySound(spellData != null ? spellData.castEvent : default(global::FMODUnity.EventReference), position);
                    break;
                // Only buffs stored under EeveeBoostRunner.Key are removed; baton-keyed ones stay
                // until they run out.
                case BoostEndEffect:
                    var ended = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                    if (ended == null) break;
                    EeveeBoostFx.End(ended);
                    if (ended.isLocalPlayer) { SpeedBoost.Remove(ended, EeveeBoostRunner.Key); StaminaBoost.Remove(ended, EeveeBoostRunner.Key); }
                    break;
                case HelpUsedEffect:
                    Fx.EeveeHelpUsed(SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x)));
                    break;
                default:
                    // Unmatched codes are offered to DittoCasts first, and reach the base handler
                    // only if it returns false.
                    if (DittoCasts.Handle(this, (int)effectType, rotation)) break;
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    break;
            }
        }
    }

    // Runs the boost on a pawn: its speed, and a damage reduction, until it
    // runs out or the pawn dies. While it runs, each of the pawn's own casts is
    // repeated once.
    internal class EeveeBoostRunner : MonoBehaviour
    {
        /// <summary>
        /// Used as the client-side buff key and as the prefix of each runner's hit-filter key.
        /// </summary>
        public const string Key = "EeveeBoost";

        /// <summary>
        /// Holds at most one runner per pawn; Begin consults it to extend instead of duplicating.
        /// </summary>
        static readonly Dictionary<Pawn, EeveeBoostRunner> Active = new Dictionary<Pawn, EeveeBoostRunner>();

        EeveeBoostSpell spell;
        Pawn pawn;
        uint pawnId;
        /// <summary>
        /// An absolute Time.time deadline that Update checks each frame.
        /// </summary>
        float until;
        /// <summary>
        /// Key plus netId, for example "EeveeBoost42", so each pawn's filter can be removed on its
        /// own.
        /// </summary>
        string filterKey;

        public static void Begin(EeveeBoostSpell spell, Pawn pawn, float seconds)
        {
            if (pawn == null || spell == null) return;

            // A second boost on the same pawn extends the one it has.
            if (Active.TryGetValue(pawn, out var existing) && existing != null)
            {
                // Max never shortens a boost. With 30 s left, a new 10 s cast changes nothing;
                // with 5 s left, a 20 s cast sets 20 s from now.
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                // Clients are sent the new cast's seconds, not the extended total.
                existing.Announce(seconds);
                return;
            }

            var go = new GameObject("MOD_EeveeBoostRunner");
            var runner = go.AddComponent<EeveeBoostRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.pawnId = pawn.netId;
            runner.until = Time.time + seconds;
            runner.filterKey = Key + pawn.netId;
            Active[pawn] = runner;

            // The fraction kept is clamped to 0–1. At 0.5 a 30 hit becomes 15, and 25 becomes
            // RoundToInt(12.5) = 12. Blocked hits and other pawns' hits are untouched.
            var taken = Mathf.Clamp(Cfg.EeveeBoostDamageTaken.Value, 0f, 1f);
            var me = pawn;
            PlayerHits.AddFilter(runner.filterKey, 100,
                hit => { if (hit.Pawn == me && !hit.Blocked) hit.Damage = Mathf.RoundToInt(hit.Damage * taken); });
            // Each of these subscriptions is undone in OnDestroy.
            DittoSpellLog.Cast += runner.OnCast;
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;

            runner.Announce(seconds);
        }

        // Hands what remains of the boost to another pawn.
        public static void Pass(Pawn from, Pawn to)
        {
            if (from == null || to == null) return;
            if (!Active.TryGetValue(from, out var runner) || runner == null) return;
            // Example: 12 s left hands the teammate a 12 s boost; 0.5 s or less is dropped.
            var remaining = runner.until - Time.time;
            var spell = runner.spell;
            // OnDestroy of the old runner clears its filter and events and sends the end effect
            // for the giver.
            UnityEngine.Object.Destroy(runner.gameObject);
            if (remaining > 0.5f) Begin(spell, to, remaining);
        }

        void Announce(float seconds)
        {
            try
            {
                spell.RpcPlayEffect(EeveeBoostSpell.BoostEffect, pawn.transform.position,
                    new Quaternion(pawn.netId, seconds,
                        Mathf.Clamp(Cfg.EeveeBoostSpeed.Value, 1f, 2.5f), 0f));
            }
            catch (Exception) { }
        }

        // Another spell of the boosted pawn repeats itself once. The boost
        // itself is not repeated.
        void OnCast(Spell what, Pawn who)
        {
            // Skips other pawns, the config toggle, and Evoboost itself, so a boost never repeats
            // its own cast.
            if (who != pawn || !Cfg.EeveeBoostDoubleCast.Value || what == null || what is EeveeBoostSpell) return;
            EeveeAim.Double(spell, pawn, what);
        }

        void Stop()
        {
            // The null check is Unity's destroyed-object test, which guards against destroying
            // twice.
            if (this != null) UnityEngine.Object.Destroy(gameObject);
        }

        void Update()
        {
            // The runner lives only on an active server, and ends when the pawn is missing or dead
            // or the time is up.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
                UnityEngine.Object.Destroy(gameObject);
        }

        void OnDestroy()
        {
            // The events are static, so without this they would keep calling a destroyed runner.
            DittoSpellLog.Cast -= OnCast;
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (filterKey != null) PlayerHits.RemoveFilter(filterKey);
            // Removes the dictionary entry only if it still points at this runner.
            if (pawn != null && Active.TryGetValue(pawn, out var current) && current == this) Active.Remove(pawn);

            try
            {
                // Uses the stored pawnId, since pawn may already be gone when this runs.
                if (spell != null && NetworkServer.active)
                    spell.RpcPlayEffect(EeveeBoostSpell.BoostEndEffect, Vector3.zero,
                        new Quaternion(pawnId, 0f, 0f, 0f));
            }
            catch (Exception) { }
        }
    }
}
