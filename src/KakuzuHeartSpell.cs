/*
 * On cast, the server picks the nearest networked, unprotected enemy within reach of the caster's
 * chest and not blocked by a wall. It then starts a KakuzuHeartRunner, which times the kill and
 * the heal, and broadcasts an effect carrying the target's id and those times. With no target, the
 * charge is refunded. Clients unpack the effect values and play the visuals.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Heart Steal: the nearest unprotected monster within reach and in line of sight is killed and its heart heals the caster. With no such monster the charge is returned.</summary>
    public class KakuzuHeartSpell : Spell
    {
        private const SpellEffectType HeartEffect = (SpellEffectType)Fx.KakuzuHeartCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // Loads spellData from the store before the base Awake runs, so the base sees it
            // already set.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                // Reach is clamped to 1 to 40 before searching.
                float reach = Mathf.Clamp(Cfg.KakuzuHeartReach.Value, 1f, 40f);
                Vector3 from = KakuzuBeastSlots.Chest(casterPawn);
                NpcBehaviour target = null;
                float bestDist = float.MaxValue;
                foreach (NpcBehaviour npc in Combat.FindEnemies(from, reach))
                {
                    if (npc.netIdentity == null) continue;           // not a networked monster
                    if (Combat.IsProtectedNpc(npc)) continue;        // protected NPCs are off limits
                    float sq = (npc.CenterPosition - from).sqrMagnitude;
                    // The distance check comes before the wall test, so the wall test runs only
                    // for closer candidates.
                    if (sq >= bestDist) continue;
                    if (Combat.BlockedByWall(from, npc.CenterPosition, casterPawn.transform, npc.transform)) continue;
                    bestDist = sq;
                    target = npc;
                }

                if (target == null)
                {
                    // Refunds at least one charge, capped at the maximum. Example: max 3, current
                    // 1 and chargePerCast 0 give 2; current 3 stays at 3.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Heart Steal: no monster within reach, charge returned.");
                    return;
                }

                // The runner lives on its own GameObject and destroys itself when it finishes.
                GameObject go = new GameObject("MOD_KakuzuHeart");
                var runner = go.AddComponent<KakuzuHeartRunner>();
                runner.Init(target, casterPawn, NetworkcasterIdentity, Mathf.Max(0, Cfg.KakuzuHeartHeal.Value));

                // The monster's id and the kill and heal times travel in the effect so every client can show it.
                RpcPlayEffect(HeartEffect, target.CenterPosition, new Quaternion(target.netId, KakuzuHeartRunner.KillAt, KakuzuHeartRunner.HealAt, 0f));
                Plugin.Log.LogInfo("Heart Steal on " + target.name + ".");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Heart Steal failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == HeartEffect)
            {
                Pawn caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // The target's netId was sent as the quaternion's x value and is rounded back to a
                // uint here.
                uint id = (uint)Mathf.RoundToInt(rotation.x);
                Vector3 at = position;
                float kill = rotation.y;
                float heal = rotation.z;
                // When spellData is missing, default events are passed in its place.
                Fx.KakuzuHeartSteal(caster, id, at, kill, heal, spellData != null ? spellData.impactEvent : default, spellData != null ? spellData.customEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
