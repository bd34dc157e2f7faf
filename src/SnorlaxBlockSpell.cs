using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Snorlax Block. Snorlax holds his ground with eyes shut. For a few seconds the
    // caster is held in place, takes less damage and barely any knockback, and every
    // monster that comes close is shoved away.
    public class SnorlaxBlockSpell : Spell
    {
        /// <summary>
        /// Effect codes are cast to SpellEffectType and matched in the RPC override below. They
        /// must stay distinct from every other code routed through it: 14506, 14507 and 14508 are
        /// taken in this file.
        /// </summary>
        private const int BlockCode = Fx.SnorlaxBlockCode;
        private const int BlockEndCode = Fx.SnorlaxBlockEndCode;

        public override bool IsInstantCast => true;
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server runs Block. Clients see it only through the RPC effects.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // A second cast while the runner is alive goes to GiveBack instead of stacking a
                // second runner and a second damage filter.
                if (SnorlaxBlockRunner.IsBlocking(casterPawn)) { MegumiHelpers.GiveBack(this, "Block", "already blocking"); return; }
                float holdFor = Mathf.Clamp(Cfg.SnorlaxBlockSeconds.Value, 1f, 60f);
                float radius = Mathf.Clamp(Cfg.SnorlaxBlockRadius.Value, 1f, 10f);
                float scale = Mathf.Clamp(Cfg.SnorlaxBlockScale.Value, 1f, 2.5f);

                SnorlaxBlockRunner.Begin(this, casterPawn, NetworkcasterIdentity, holdFor, radius);
                // The Quaternion carries four floats, not a rotation: x is the pawn netId, y the
                // seconds, z the radius and w the scale.
                RpcPlayEffect((SpellEffectType)BlockCode,
                    casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, holdFor, radius, scale));
                Plugin.Log.LogInfo($"Block for {holdFor:0.#}s.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Block failed: " + ex); }
        }
        public void SvEnd(uint pawnId, Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)BlockEndCode, at, new Quaternion(pawnId, 0, 0, 0));
        }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == BlockCode)
            {
                // Falls back to the caster's own Pawn when the id lookup finds nothing.
                Pawn pawn = Who.Named(rotation.x, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                if (pawn == null) return;
                // Scale is clamped to at least 1, so the 1.01 threshold skips the resize when
                // scale is left at 1.
                if (rotation.w > 1.01f) PawnScaleFx.Apply(pawn, rotation.w, rotation.y);
                Fx.SnorlaxBlock(pawn, rotation.y, rotation.z);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default, pawn.transform.position);
                return;
            }
            if (code == BlockEndCode)
            {
                // No fallback pawn here. SnorlaxBlockEnd is still called when the lookup returns
                // null.
                Pawn pawn = Who.Named(rotation.x, null);
                if (pawn != null) PawnScaleFx.End(pawn);
                Fx.SnorlaxBlockEnd(pawn);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Runs on the server while Block is up: keeps the caster planted still, absorbs
    // hits, and shoves anything that gets close.
    internal class SnorlaxBlockRunner : MonoBehaviour
    {
        // Pawns currently held in Block, shared across runners.
        private static readonly HashSet<Pawn> Blocking = new HashSet<Pawn>();
        /// <summary>
        /// Per monster, the time before which it cannot be shoved again.
        /// </summary>
        private readonly Dictionary<NpcBehaviour, float> shoved = new Dictionary<NpcBehaviour, float>();
        private SnorlaxBlockSpell spell;
        private Pawn pawn;
        private uint pawnId;
        private NetworkIdentity casterId;
        private float until, radius, nextHold, nextShove;
        private string filterKey;

        public static bool IsBlocking(Pawn p)
        {
            // Destroyed pawns compare equal to null in Unity. Purging them first keeps stale
            // entries out of the lookup.
            Blocking.RemoveWhere(x => x == null);
            return p != null && Blocking.Contains(p);
        }

        public static void Begin(SnorlaxBlockSpell spell, Pawn pawn, NetworkIdentity casterId, float seconds, float radius)
        {
            var runner = new GameObject("MOD_SnorlaxBlock").AddComponent<SnorlaxBlockRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.pawnId = pawn.netId;
            runner.casterId = casterId;
            runner.until = Time.time + seconds;
            runner.radius = radius;
            // The key is unique per pawn netId, so RemoveFilter in OnDestroy drops only this
            // runner's filter.
            runner.filterKey = "SnorlaxBlock" + pawn.netId;
            Blocking.Add(pawn);
            // 100 means full damage, 0 means none.
            int pct = Mathf.Clamp(Cfg.SnorlaxBlockDamageTaken.Value, 0, 100);
            // Scale the holder's damage before the hit resolves; when no damage
            // is taken at all the hit counts as blocked. The impact force is cut
            // so the caster does not go flying off the block.
            PlayerHits.AddFilter(runner.filterKey, 100, hit =>
            {
                if (hit.Pawn != pawn) return;
                // With pct 30, a 17 damage hit becomes 5.1, which rounds to 5.
                hit.Damage = Mathf.RoundToInt(hit.Damage * pct / 100f);
                hit.ImpactForce *= 0.2f;
                // Only pct 0 marks a hit blocked. At pct 2, a 10 damage hit rounds to 0 but is not
                // marked blocked.
                if (hit.Damage <= 0 && pct == 0) hit.Blocked = true;
            });
            // A round starting or ending tears Block down, and OnDestroy does the cleanup.
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        /// <summary>
        /// The `this != null` test covers a Unity-destroyed runner whose handler is still
        /// subscribed.
        /// </summary>
        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            // Every exit path just destroys the object. All cleanup lives in OnDestroy.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            { Destroy(gameObject); return; }

            // While Block is up the caster does not move. A short hold, renewed
            // while Block lasts, that lapses a moment after Block ends.
            if (Time.time >= nextHold)
            {
                nextHold = Time.time + 0.4f;
                // Holds overlap: each one is renewed every 0.4s and lasts up to 0.6s. Near the end
                // it is cut to the time left plus 0.05s, so with 0.2s left the hold is 0.25s.
                GameParts.HoldInPlace(pawn, Mathf.Min(0.6f, until - Time.time + 0.05f));
            }
            // Whatever managed to reach the caster anyway gets shoved.
            if (Time.time < nextShove) return;
            nextShove = Time.time + 0.15f;
            try
            {
                Vector3 me = pawn.transform.position;
                float push = Mathf.Clamp(Cfg.SnorlaxBlockForce.Value, 0f, 80f);
                // The search is loose, starting 1 unit up with 0.5 extra radius. The exact
                // flat-distance test is below.
                foreach (NpcBehaviour npc in Combat.FindEnemies(me + Vector3.up, radius + 0.5f))
                {
                    if (npc == null || Combat.IsPlayerControlled(npc)) continue;
                    // Each monster is shoved at most once every 0.7s.
                    if (shoved.TryGetValue(npc, out float again) && Time.time < again) continue;
                    Vector3 away = npc.transform.position - me;
                    away.y = 0f;
                    if (away.sqrMagnitude > radius * radius) continue;
                    // A monster standing on the caster is pushed along his facing instead, since a
                    // zero vector cannot be normalized.
                    if (away.sqrMagnitude < 0.01f) away = pawn.transform.forward;
                    shoved[npc] = Time.time + 0.7f;
                    // Cleared so the shove registers even if the monster was already hit this
                    // frame.
                    npc.CollisionHitThisFrame = false;
                    // Damage 0 so the shove alone hurts nothing. Knockback
                    // points away from the caster with a small upward bias.
                    Combat.HitNpc(npc, 0, (away.normalized + Vector3.up * 0.25f).normalized, push * 2f, casterId);
                }
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Block shove failed: " + ex.Message); }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            PlayerHits.RemoveFilter(filterKey);
            // If the pawn was destroyed, its entry stays in the set until IsBlocking purges it.
            if (pawn != null) Blocking.Remove(pawn);
            try
            {
                // Uses the stored pawnId because the pawn may already be gone, and then the
                // position is Vector3.zero.
                if (spell != null && NetworkServer.active)
                    spell.SvEnd(pawnId, pawn != null ? pawn.transform.position : Vector3.zero);
            }
            catch (Exception) { }
        }
    }

    // Snorlax Drum. Snorlax gives his belly a thump: the caster spends part of his
    // current health and deals more damage for a while after.
    public class SnorlaxDrumSpell : Spell
    {
        private const int DrumCode = Fx.SnorlaxDrumCode;

        public override bool IsInstantCast => true;
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // The boost is paid for with part of the caster's own health,
                // never enough to kill him.
                PawnHurtbox hb = casterPawn.Hurtbox;
                if (hb == null || casterPawn.IsDead) return;
                // The cost is capped at 99 percent, and the spend is capped again so at least 1
                // health always remains.
                int cost = Mathf.Clamp(Cfg.SnorlaxDrumHealthCost.Value, 0, 99);
                int maxHealth = hb.Health;
                // Percent of the current Health: 80 health at 50 costs 40. With 3 health at 99,
                // 2.97 rounds to 3 and is capped to 2. With 1 health, nothing is spent.
                int spend = Mathf.Clamp(Mathf.RoundToInt(maxHealth * cost / 100f), 0, Mathf.Max(0, maxHealth - 1));
                if (spend > 0) hb.SvSetHealth(maxHealth - spend);

                float time = Mathf.Clamp(Cfg.SnorlaxDrumSeconds.Value, 1f, 300f);
                float mult = Mathf.Clamp(Cfg.SnorlaxDrumMultiplier.Value, 1f, 10f);
                // The boost is granted even when nothing was spent.
                OrochimaruCurseBoost.Add(casterPawn, time, mult);
                RpcPlayEffect((SpellEffectType)DrumCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, time, mult, 0));
                // hb.Health is read after SvSetHealth, so it shows the new value.
                Plugin.Log.LogInfo($"Belly Drum: cost {spend} health ({maxHealth} -> {hb.Health}), x{mult:0.#} damage for {time:0}s.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Belly Drum failed: " + ex); }
        }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == DrumCode)
            {
                Pawn pawn = Who.Named(rotation.x, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                if (pawn == null) return;
                Fx.SnorlaxDrum(pawn, rotation.y, spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
