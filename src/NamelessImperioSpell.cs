using System;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand {
    // Name Imperio: take over a monster for a while. The monster is found along the server's aim ray,
    // the same way as Name Crucio; no monster, or one that can't be steered, gives the mana back.
    public class NamelessImperioSpell : Spell {
        /// <summary>
        /// These ids go through the shared effect RPC and are handled here before the base handler,
        /// so they must not clash with other effect ids.
        /// </summary>
        private const int EffectNamelessImperioBegin = Fx.NamelessImperioStartCode;
        private const int EffectNamelessImperioEnd = Fx.NamelessImperioEndCode;

        public override bool IsInstantCast {
            get { return true; }
        }

        protected override void Awake() {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate() {
            base.OnSpellActivate();
            // Only the server decides the cast. Clients only play the effects.
            if (!NetworkServer.active || casterPawn == null) return;
            try {
                // Only one mind-taking spell at a time: already controlling, switched, or running
                // Nagini gives the mana back.
                if (NamelessImperioRunner.IsControlling(casterPawn) || InoSwitchRunner.IsSwitched(casterPawn) || NamelessNaginiRunner.For(casterPawn) != null) {
                    NamelessShared.Refund(this, "Imperio", "your mind is already elsewhere");
                    return;
                }
                if (casterPawn.GrabbedByNpcLocks > 0 || (casterPawn.Blackboard != null && casterPawn.Blackboard.IsRagdollMode)) {
                    NamelessShared.Refund(this, "Imperio", "your body isn't free");
                    return;
                }
                PokeAim.Get(casterPawn, out var aimPos, out var aimDir);
                // Range is clamped to 3..100.
                float range = Mathf.Clamp(Cfg.NamelessImperioRange.Value, 3f, 100f);
                NpcBehaviour npc = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, aimPos, aimDir, range, 0.6f).Npc;
                if (npc == null || npc.IsKilled || npc.netIdentity == null) { NamelessShared.Refund(this, "Imperio", "no monster under the crosshair"); return; }
                if (Combat.IsPlayerControlled(npc)) { NamelessShared.Refund(this, "Imperio", npc.name + " is already being controlled"); return; }
                if (Combat.IsProtectedNpc(npc)) { NamelessShared.Refund(this, "Imperio", npc.name + " can't be taken over"); return; }
                if (!(npc.stateMachine is IPlayerControllableNpc control)) {
                    NamelessShared.Refund(this, "Imperio", npc.name + " can't be taken over (the game doesn't let players steer this kind of monster)");
                    return;
                }
                // Duration is clamped to 1..120 seconds.
                float seconds = Mathf.Clamp(Cfg.NamelessImperioSeconds.Value, 1f, 120f);
                int castId = NamelessShared.NextId();
                // A false result means the game refused the monster, so nothing is left held and
                // the mana is refunded.
                if (!NamelessImperioRunner.Begin(this, casterPawn, npc, control, seconds, castId)) {
                    NamelessShared.Refund(this, "Imperio", "taking over " + npc.name + " failed");
                    return;
                }

                // The four floats carry x = monster netId, y = seconds, z = caster netId, w =
                // castId. Ids stay exact in a float only up to 16,777,216.
                RpcPlayEffect((SpellEffectType)EffectNamelessImperioBegin, npc.CenterPosition, new Quaternion(npc.netId, seconds, casterPawn.netId, castId));
                Plugin.Log.LogInfo($"Imperio: {casterPawn.PlayerName} controls {npc.name} for {seconds:0.#}s.");
            } catch (Exception e) { Plugin.Log.LogError("Imperio failed: " + e); }
        }

        // server side: sends the end effect to every client
        public void SvEnd(int castId, Vector3 at) {
            RpcPlayEffect((SpellEffectType)EffectNamelessImperioEnd, at, new Quaternion(castId, 0f, 0f, 0f));
        }

        /// <summary>
        /// Client side: unpacks the slots SvEnd and OnSpellActivate filled and rounds the ids back
        /// to integers.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation) {
            int t = (int)effectType;
            if (t == EffectNamelessImperioBegin)
            {
                var caster = Who.Named(rotation.z); // caster
                if (caster != null) Fx.NamelessImperioBegin(caster, (uint)Mathf.RoundToInt(rotation.x), rotation.y, Mathf.RoundToInt(rotation.w));
                return;
            }
            if (t == EffectNamelessImperioEnd) { Fx.NamelessImperioEnd(Mathf.RoundToInt(rotation.x), position); return; }
            // Any other effect type goes to the base spell.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
