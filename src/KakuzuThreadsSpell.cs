/*
 * Server-side cast of the Earth Grudge Threads wand. One ray picks a monster, a player or a loose
 * networked rigidbody, preferred in that order, and a KakuzuThreadsRunner is created on that
 * target. When nothing qualifies, the charge is returned through GiveBack. The server then sends
 * one effect RPC whose Quaternion carries the anchor's netId, the thread speed, a band width that
 * depends on whether the target is pulled, and the anchor type. The client override hands these
 * values to Fx.KakuzuThreads.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // WHAT: Kakuzu's Earth Grudge Threads - one cast that grabs the monster, player (only with
    // friendly fire on) or loose physics object under the crosshair and runs the threads on it.
    // WHY: loose objects are always pulled, monsters only when pulling is enabled and they are
    // not protected; the effect draws the threads from the caster to the target.
    public class KakuzuThreadsSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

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
                Vector3 from, aim;
                PokeAim.Get(casterPawn, out from, out aim);
                NetworkIdentity caster = NetworkcasterIdentity;
                // Range is clamped to 3–60, so a configured 100 becomes 60.
                float range = Mathf.Clamp(Cfg.KakuzuThreadsRange.Value, 3f, 60f);
                Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity, from, aim, range, 0.8f);

                NpcBehaviour npc = hit.Npc;
                PawnHurtbox player = hit.Player;
                Rigidbody loose = null;
                // Players are valid targets only with friendly fire on; otherwise the hit is
                // treated as if no player was struck.
                if (player != null && !Cfg.FriendlyFire.Value) player = null;
                if (npc == null && player == null && hit.Obstacle != null)
                {
                    loose = hit.Obstacle.attachedRigidbody;
                    // A rigidbody counts as loose only when it is non-kinematic, not part of a
                    // Pawn, and under a NetworkIdentity; that last check also keeps the anchor
                    // lookup further down from returning null.
                    if (loose != null && (loose.isKinematic ||
                        loose.GetComponentInParent<Pawn>() != null ||
                        loose.GetComponentInParent<NetworkIdentity>() == null))
                        loose = null;
                    NetworkPhysicsPropDestroy prop = loose != null
                        ? loose.GetComponentInParent<NetworkPhysicsPropDestroy>() : null;
                    // Props held in an inventory or already destroyed are rejected as well.
                    if (prop != null && (prop.IsInInventory() || prop.isDestroyed)) loose = null;
                }
                if (npc == null && player == null && loose == null)
                {
                    GiveBack("nothing to grab under the crosshair");
                    return;
                }

                float scale = Mathf.Clamp(casterPawn.transform.lossyScale.y, 0.2f, 3f);
                Vector3 chest = casterPawn.transform.position + Vector3.up * 1.2f * scale;
                // Thread speed grows with distance from the chest: 16 units gives 0.5, 3 units
                // gives 0.094, which is raised to 0.12, and 40 units gives 1.25, which is capped
                // at 0.75.
                float speed = Mathf.Clamp(Vector3.Distance(chest, hit.Point) / 32f, 0.12f, 0.75f);

                // Monsters are pulled only when the pull option is on and they are not protected;
                // a player target is never pulled, because loose stays null whenever a player was
                // hit.
                bool yank = npc != null ? (Cfg.KakuzuThreadsPull.Value && !Combat.IsProtectedNpc(npc)) : loose != null;
                // This value only goes to the effect; the runner receives yank itself.
                float largeBand = yank ? 0.55f : 0.25f;
                NetworkIdentity anchorIdentity = npc != null ? npc.netIdentity
                    : (player != null ? player.netIdentity : loose.GetComponentInParent<NetworkIdentity>());
                // The values 1, 2 and 3 mark a monster, a player and a loose object for the client
                // effect.
                int anchorType = npc != null ? 1 : (player != null ? 2 : 3);

                // The runner is created before the RPC, and it receives the same hit point, speed
                // and yank that the effect is given.
                new GameObject("MOD_KakuzuThreads").AddComponent<KakuzuThreadsRunner>().Init(caster, casterPawn,
                    npc, player, loose, hit.Point, speed, yank);

                RpcPlayEffect((SpellEffectType)10601, hit.Point, new Quaternion(
                    anchorIdentity != null ? anchorIdentity.netId : 0u,
                    speed, largeBand, anchorType));

                Plugin.Log.LogInfo("Earth Grudge Threads on " + (npc != null ? npc.name : (player != null ? "a player" : loose.name)) + ".");
            }
            catch (Exception ex) { Plugin.Log.LogError("Earth Grudge Threads failed: " + ex); }
        }

        void GiveBack(string why)
        {
            // Same refund rule as Kamui: at least one charge comes back, and the total never
            // exceeds MaxCharges.
            SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
            Plugin.Log.LogInfo("Earth Grudge Threads: " + why + ", charge returned.");
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == (SpellEffectType)10601)
            {
                Pawn caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // The client rounds x back to the anchor netId, where 0 means none was found, and
                // rounds w back to the anchor type.
                Fx.KakuzuThreads(caster, (uint)Mathf.RoundToInt(rotation.x), position,
                    rotation.y, rotation.z, Mathf.RoundToInt(rotation.w),
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
