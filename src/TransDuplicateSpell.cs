/*
 * Clones the NPC or copyable object under the crosshair on the server. Anything carrying a Pawn is
 * rejected, a prefab is looked up, and 1 to 6 copies are spawned. The charge is refunded when
 * there is no target, no prefab, or no copy could be spawned. Each copy gets an effect RPC
 * carrying the source and copy net ids. For an NPC source a BrawlRunner starts: a hostile original
 * is passed in as the opponent, and a friendly one is passed as null. SvBrawlHit and SvVanish let
 * that runner send effects back through the same RPC, which the client override dispatches by
 * effect code.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Server. Duplicate: clone the NPC or movable object under the crosshair; copies of a hostile NPC fight the original.</summary>
    public class TransDuplicateSpell : Spell
    {
        private const int EfDuplicate = Fx.DuplicateCode;
        private const int EfBrawlHit = Fx.BrawlHitCode;
        private const int EfVanish = Fx.DuplicateVanishCode;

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
                PokeAim.Get(casterPawn, out var origin, out var forward);
                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, forward, Mathf.Max(3f, Cfg.DuplicateRange.Value), 0.6f);

                NetworkIdentity source = null;
                if (hit.Npc != null) source = hit.Npc.netIdentity;
                else if (hit.Obstacle != null) source = Transmute.CopyableObject(hit.Obstacle);
                // Anything with a Pawn is refused, even when it was picked up as a copyable
                // object.
                if (source != null && source.GetComponent<Pawn>() != null) source = null;

                // Without a prefab there is nothing to spawn from, so this case and the no-target
                // case share the refund below.
                NetworkIdentity prefab = source != null ? Transmute.PrefabOf(source) : null;
                if (prefab == null)
                {
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo(source == null
                        ? "Duplicate: nothing to duplicate under the crosshair, charge returned."
                        : $"Duplicate: '{source.name}' can't be copied, charge returned.");
                    return;
                }
                int copies = Mathf.Clamp(Cfg.DuplicateCopies.Value, 1, 6);
                NpcBehaviour sourceNpc = source.GetComponent<NpcBehaviour>();
                // NPC sources and object sources go through separate spawn paths, and both return
                // the identities that were actually made.
                List<NetworkIdentity> made = sourceNpc != null
                    ? Transmute.SpawnNpcCopies(sourceNpc, prefab, copies)
                    : Transmute.SpawnObjectCopies(source, prefab, copies);

                // An empty list means no copy fit anywhere, so the cast is refunded as if it never
                // happened.
                if (made.Count == 0)
                {
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Duplicate: there was no room for a copy, charge returned.");
                    return;
                }
                foreach (NetworkIdentity copyIdentity in made)
                    RpcPlayEffect((SpellEffectType)EfDuplicate, copyIdentity.transform.position,
                        new Quaternion(source.netId, copyIdentity.netId, sourceNpc != null ? 1f : 0f, 0f));

                // Object copies get no brawl at all. NPC copies get a brawl whose opponent is the
                // original only when that original is not friendly.
                if (sourceNpc != null && !Combat.IsFriendlyNpc(sourceNpc))
                    BrawlRunner.Begin(this, sourceNpc, made,
                        Mathf.Clamp(Cfg.DuplicateBrawlSeconds.Value, 3f, 300f));
                else if (sourceNpc != null)
                    BrawlRunner.Begin(this, null, made, Mathf.Clamp(Cfg.DuplicateBrawlSeconds.Value, 3f, 300f));

                // Picks "copy" for one and "copies" otherwise, so 3 copies of a crate log as "made
                // 3 copies".
                Plugin.Log.LogInfo($"Duplicate: made {made.Count} cop{(made.Count == 1 ? "y" : "ies")} of {source.name}.");
            }
            catch (Exception e) { Plugin.Log.LogError("Duplicate failed: " + e); }
        }

        /// <summary>Server. Used by the brawl runner to mark a fight.</summary>
        public void SvBrawlHit(Vector3 at) => RpcPlayEffect((SpellEffectType)EfBrawlHit, at, Quaternion.identity);

        /// <summary>Server. Used by the brawl runner for the last one standing.</summary>
        public void SvVanish(Vector3 at) => RpcPlayEffect((SpellEffectType)EfVanish, at, Quaternion.identity);

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int ef = (int)effectType;
            if (ef == EfDuplicate)
            {
                // Both net ids are rounded back from the floats they travelled in.
                Fx.Duplicated((uint)Mathf.RoundToInt(rotation.x), (uint)Mathf.RoundToInt(rotation.y), position,
                    spellData != null ? spellData.startEvent : default);
                return;
            }
            if (ef == EfBrawlHit)
            {
                Fx.Smack(position, spellData != null ? spellData.impactEvent : default);
                return;
            }
            if (ef == EfVanish)
            {
                Fx.Sparkle(position, Fx.TransmuteGreen, 1.2f);
                return;
            }
            // Any other effect code falls through to the base spell's handling.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
