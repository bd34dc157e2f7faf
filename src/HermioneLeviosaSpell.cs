/*
 * Lifts one monster, or one loose networked physics object, that the caster is aiming at, and
 * drops it early on a second cast. On the server, OnActivate either drops the lift this caster
 * already has or finds a target and hands it to HermioneLeviosaRunner. It then broadcasts an
 * effect RPC whose Quaternion is used as four numbers: target netId, duration, caster netId and a
 * monster/prop flag. When a lift ends, the runner calls SvDropped, which broadcasts the end
 * effect. Every client decodes both effect codes in the RPC override and passes any other code to
 * the base.
 */
using FMODUnity;
using Mirror;
using System;
using BepInEx.Logging;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // LEVIOSA - lifts one monster or loose physics prop for a while.
    // Casting again drops it early.
    public class HermioneLeviosaSpell : Spell
    {
        /// <summary>
        /// Save is called at the start of every activation and Restore on deactivate; Keep is
        /// called only on the early-drop path.
        /// </summary>
        readonly FreeRecast free = new FreeRecast();
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // Only filled when nothing assigned spellData already, and before base.Awake is
            // called.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        /// <summary>
        /// On the server, while a runner exists for this caster, only the casting, cooldown and
        /// initialization checks apply and base.CanCast is skipped, so the drop press can go
        /// through. Clients, and casters without a lift, get the base rules.
        /// </summary>
        public override bool CanCast()
        {
            // The same press is how Leviosa lets go of a target that is already
            // being lifted.
            if (NetworkServer.active && NetworkcasterIdentity != null
                && HermioneLeviosaRunner.For(NetworkcasterIdentity.GetComponent<Pawn>()) != null)
                return !isCasting && !IsOnCooldown && isInitialized;
            return base.CanCast();
        }

        public override void OnSpellDeactivate() { base.OnSpellDeactivate(); free.Restore(this); }

        public override void OnSpellActivate()
        {
            free.Save(this);
            base.OnSpellActivate();
            // Everything below runs on the server only; clients get the base activation and later
            // the effect RPC.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                HermioneLeviosaRunner active = HermioneLeviosaRunner.For(casterPawn);
                if (active != null)
                {
                    // The press while the target is being lifted lets it go.
                    active.Drop("dropped early");
                    free.Keep(this);
                    return;
                }

                Vector3 eye, aim;
                PokeAim.Get(casterPawn, out eye, out aim);
                // Range is clamped to 3–60 and duration to 1–30 seconds, so a configured range of
                // 100 casts only 60.
                float range = Mathf.Clamp(Cfg.HermioneLeviosaRange.Value, 3f, 60f);
                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, aim, range, 0.5f);
                float seconds = Mathf.Clamp(Cfg.HermioneLeviosaSeconds.Value, 1f, 30f);

                // Monsters are tried before props. A killed, unnetworked, protected or
                // player-controlled monster falls through to the prop check.
                if (hit.Npc != null && !hit.Npc.IsKilled
                    && hit.Npc.netIdentity != null && !Combat.IsProtectedNpc(hit.Npc)
                    && !Combat.IsPlayerControlled(hit.Npc))
                {
                    // If the runner turns the monster down, the cast is refunded and no effect is
                    // sent.
                    if (!HermioneLeviosaRunner.Begin(this, casterPawn, hit.Npc, null, seconds))
                    { HermioneShared.Refund(this, "Leviosa", "that monster can't be lifted"); return; }
                    // w = 0 marks a monster here and w = 1 a prop below. The client reads x as the
                    // target, y as the seconds and z as the caster.
                    RpcPlayEffect((SpellEffectType)Fx.HermioneLeviosaCode,
                        hit.Npc.CenterPosition,
                        new Quaternion(hit.Npc.netId, seconds, casterPawn.netId, 0f));
                    return;
                }

                Rigidbody body = hit.Obstacle != null ? hit.Obstacle.attachedRigidbody : null;
                NetworkIdentity bodyId = body != null ? body.GetComponentInParent<NetworkIdentity>() : null;
                NetworkPuppetProp puppet = body != null ? body.GetComponentInParent<NetworkPuppetProp>() : null;
                // A body qualifies only if it is non-kinematic, has a NetworkIdentity above it, is
                // not a puppet prop in a non-Idle state, and is not part of a Pawn.
                if (body != null && !body.isKinematic && bodyId != null
                    && (puppet == null || puppet.CurrentState.state == PropState.Idle)
                    && body.GetComponentInParent<Pawn>() == null)
                {
                    HermioneLeviosaRunner.Begin(this, casterPawn, null, body, seconds);
                    RpcPlayEffect((SpellEffectType)Fx.HermioneLeviosaCode, body.worldCenterOfMass,
                        new Quaternion(bodyId.netId, seconds, casterPawn.netId, 1f));
                    return;
                }

                HermioneShared.Refund(this, "Leviosa", "no monster or loose object under the crosshair");
            }
            catch (Exception ex) { Plugin.Log.LogError("Leviosa failed: " + ex); }
        }

        // Called by the server runner when a lift ends; the FX goes to
        // everyone from there.
        public void SvDropped(uint targetId, uint casterId, Vector3 at)
        {
            // x carries the target id and y the caster id; z and w are unused.
            RpcPlayEffect((SpellEffectType)Fx.HermioneLeviosaEndCode, at,
                new Quaternion(targetId, casterId, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == Fx.HermioneLeviosaCode)
            {
                // The netIds were sent as floats, so they are rounded back to integers before the
                // uint cast.
                Fx.HermioneLeviosa(this, (uint)Mathf.RoundToInt(rotation.x),
                    rotation.y, HermioneShared.ById(rotation.z));
                // Falls back to a default EventReference when spellData is missing; the end branch
                // does the same with impactEvent.
                Fx.PlaySound(spellData != null ? spellData.startEvent : default(EventReference), position);
            }
            else if (code == Fx.HermioneLeviosaEndCode)
            {
                Fx.HermioneLeviosaEnd((uint)Mathf.RoundToInt(rotation.x), position,
                    spellData != null ? spellData.impactEvent : default(EventReference));
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
