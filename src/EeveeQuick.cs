/*
 * Quick Attack is planned in full on the server the moment it is cast. OnSpellActivate aims, finds
 * the first target or wall, works out where the lunge ends and how long it takes, grants the
 * shield, and starts an EeveeQuickRunner that waits out the travel time before dealing damage. One
 * RPC carries the caster's netId, the travel time and a hit flag to every client. There the
 * caster's own client starts the movement line, and all clients play the effect. Any exception on
 * the server is logged rather than thrown.
 */
using System;
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Quick Attack: a fast lunge toward the crosshair with a one-hit shield. The
    /// lunge stops at the first target in the way, or just short of the wall.
    /// Monsters are damaged, friendly players only with Cfg.FriendlyFire, and
    /// breakable props take damage.
    /// </summary>
    public class EeveeQuickSpell : Spell
    {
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
            // Only the server plans the lunge; clients also reach this method but stop here.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Transform caster = casterPawn.transform;
                Vector3 origin; Vector3 forward;
                PokeAim.Get(casterPawn, out origin, out forward);
                Vector3 dir = DomainHelpers.Flat(forward);
                // Flattening an aim that points straight up or down leaves almost nothing, so the
                // caster's body facing is used instead.
                if (dir.sqrMagnitude < 0.0001f) dir = DomainHelpers.Flat(caster.forward);
                dir.Normalize();

                float range = Mathf.Clamp(Cfg.EeveeQuickRange.Value, 1f, 30f);
                Vector3 chest = caster.position + Vector3.up * 0.9f;
                // The cast starts at chest height, 0.9 above the feet, and sweeps a 0.5 radius
                // along the flattened direction.
                Combat.TargetHit target = Combat.CastForTarget(NetworkcasterIdentity, netIdentity,
                                                               chest, dir, range, 0.5f);

                // Stop an arm's length short of whatever it hit, like a footstep dash.
                Vector3 destination;
                // Only a monster or a player counts as struck; an obstacle alone does not.
                bool struck = target.Npc != null || target.Player != null;
                // When struck, the lunge stops 0.8 short of the hit point measured flat, so a
                // target 3 away gives a 2.2 lunge, never below 0. Otherwise it stops 0.5 short of
                // the free space but always moves at least 0.3.
                if (struck)
                    destination = caster.position + dir * Mathf.Max(0f,
                        MayuriKit.Flat(target.Point - caster.position).magnitude - 0.8f);
                else
                    destination = caster.position + dir * Mathf.Max(0.3f,
                        Combat.FreeDistance(chest, dir, range, 0.35f, caster) - 0.5f);

                // A breakable prop is looked up only when no creature was struck, by searching the
                // parents of the obstacle that was hit.
                NetworkPhysicsPropDestroy prop = !struck && target.Obstacle != null
                    ? target.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>() : null;
                // Travel time is distance divided by the clamped speed, kept within 0.05 to 2
                // seconds: 6 metres at speed 20 takes 0.3 seconds.
                float travel = Mathf.Clamp(
                    Vector3.Distance(caster.position, destination) / Mathf.Clamp(Cfg.EeveeQuickSpeed.Value, 4f, 60f),
                    0.05f, 2f);

                // The one-hit shield starts when the lunge does and lasts a beat after.
                PlayerShield.Add(casterPawn, "EeveeQuick", travel + 0.3f);

                new GameObject("MOD_EeveeQuickRunner").AddComponent<EeveeQuickRunner>()
                    .Init(NetworkcasterIdentity, target, prop, dir, travel);
                // x holds the caster's netId and y the travel time. z is 1 when a creature or prop
                // will take the hit, and that decides the impact sound on clients.
                RpcPlayEffect((SpellEffectType)Fx.EeveeQuickCode, destination,
                    new Quaternion(casterPawn.netId, travel, (struck || prop != null) ? 1f : 0f, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Quick Attack failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.EeveeQuickCode)
            {
                Pawn caster = VenusaurKit.CasterOf(this, rotation.x);
                if (caster == null) return;
                // Only the caster's own client starts the movement line toward the destination
                // over the travel time.
                if (caster.isLocalPlayer) KibaDrillMove.BeginLine(caster, position, rotation.y, 0f);
                Fx.EeveeQuick(caster, caster.transform.position, position, rotation.y, rotation.z > 0.5f);
                if (rotation.z > 0.5f) Fx.PlaySound(spellData != null ? spellData.impactEvent : default(EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Times the strike to the moment the lunge lands, and deals damage
    /// only on the server.</summary>
    internal class EeveeQuickRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private Combat.TargetHit hit;
        private NetworkPhysicsPropDestroy prop;
        private Vector3 dir;
        /// <summary>
        /// This is the Time.time at which the lunge lands and the strike is due.
        /// </summary>
        private float at;

        public void Init(NetworkIdentity caster, Combat.TargetHit hit, NetworkPhysicsPropDestroy prop, Vector3 dir, float travel)
        {
            this.caster = caster;
            this.hit = hit;
            this.prop = prop;
            this.dir = dir;
            at = Time.time + travel;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            // A round start or end cancels a pending strike. The this != null check uses Unity's
            // destroyed-object comparison, so a call that arrives after destruction does nothing.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // Damage is server work, so a runner on a client, or one left behind after the server
            // stops, removes itself.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            if (Time.time < at) return;
            try
            {
                // Knockback follows the lunge direction, tilted slightly upward.
                Vector3 push = (dir + Vector3.up * 0.25f).normalized;
                // At most one target takes the strike, checked in this order: a monster, then a
                // player only with friendly fire on, then a prop that is not already destroyed.
                if (hit.Npc != null)
                    VenusaurKit.Hit(hit.Npc, Mathf.Max(0, Cfg.EeveeQuickEnemyDamage.Value), push, 16f, true, caster);
                else if (hit.Player != null && Cfg.FriendlyFire.Value)
                    Combat.HitPlayer(hit.Player, Mathf.Max(0, Cfg.EeveeQuickPlayerDamage.Value), 8f, push, caster, true);
                else if (prop != null && !prop.isDestroyed)
                    Combat.DamageProp(prop, Mathf.Max(0, Cfg.EeveeQuickPropDamage.Value), push * 8f, caster);
            }
            catch (Exception e) { Plugin.Log.LogError("Quick Attack strike failed: " + e); }
            // Each runner makes one strike. It destroys itself after trying, even when the attempt
            // threw.
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Unsubscribing here releases the static round events' hold on this runner, however it
            // ends.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
