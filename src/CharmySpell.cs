/*
 * Casts a biting attack at the target under the crosshair. The server casts for a target; when the
 * hit gives a zero id it falls back to a breakable prop at the hit obstacle or near the hit point.
 * If nothing is found it refunds and stops. Otherwise it starts a CharmyMouthRunner that delivers
 * the configured number of bites at a fixed interval, and sends clients the target id, bite count
 * and interval for the visual and sound. The runner bites an NPC first, then a player, then a
 * prop, and stops early once its target is gone.
 */
using System;
using BepInEx.Logging;
using BepInEx.Bootstrap;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using DomainHelpers = JujutsuWand.DomainHelpers;

namespace JujutsuWand
{
    public class CharmyMouthSpell : CharmySpellBase
    {
        internal const int CharmyMouthFx = Fx.CharmyMouthCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                PokeAim.Get(casterPawn, out Vector3 from, out Vector3 dir);
                NetworkIdentity caster = NetworkcasterIdentity;
                // The range is kept between 2 and 60, with a 0.8 radius for the cast.
                Combat.TargetHit h = Combat.CastForTarget(caster, netIdentity, from, dir,
                                                          Mathf.Clamp(Cfg.CharmyMouthRange.Value, 2f, 60f), 0.8f);
                // A zero id is taken to mean no NPC or player target, which sends the code to the
                // prop fallback.
                uint target = CharmyShared.IdOf(h, out Vector3 at);
                YAPYAP.NetworkPhysicsPropDestroy tree = null;
                if (target == 0)
                {
                    // Fall back to a breakable prop under the crosshair.
                    tree = h.Obstacle != null
                        ? h.Obstacle.GetComponentInParent<YAPYAP.NetworkPhysicsPropDestroy>()
                        : null;
                    // When the obstacle has no such prop in its parents, the nearest breakable
                    // within 0.8 of the hit point is tried.
                    if (tree == null) tree = Combat.NearestBreakable(h.Point, 0.8f, Combat.BreakValuables);
                    if (tree != null)
                    {
                        // Props that are held in an inventory or already destroyed are rejected as
                        // bite targets.
                        if (tree.IsInInventory() || tree.isDestroyed) tree = null;
                    }
                    if (tree != null)
                    {
                        target = tree.netId;
                        // Takes the prop's netId and moves the effect point to its center.
                        CharmyShared.Center(target, out at);
                    }
                }
                // Returns early through Refund with a reason when neither a creature, a player nor
                // a prop was found.
                if (target == 0) { Refund("Devouring Mouth", "nothing to bite under the crosshair"); return; }

                // Bites stay within 1 to 10, and the interval between them within 0.15 to 2 s.
                int bites = Mathf.Clamp(Cfg.CharmyMouthBites.Value, 1, 10);
                float every = Mathf.Clamp(Cfg.CharmyMouthBiteEvery.Value, 0.15f, 2f);
                new GameObject("MOD_CharmyMouth").AddComponent<CharmyMouthRunner>()
                    .Init(caster, h.Npc, h.Player, tree, bites, every, dir);
                RpcPlayEffect((SpellEffectType)CharmyMouthFx, at,
                              new Quaternion(target, bites, every, 0f));
            }
            catch (Exception ex) { Plugin.Log.LogError("Devouring Mouth failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == CharmyMouthFx)
            {
                Fx.CharmyMouth((uint)Mathf.RoundToInt(rotation.x), position,
                               Mathf.RoundToInt(rotation.y), rotation.z);
                Sound(position, true);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Each bite is a real NPC/player/prop hit.
    internal class CharmyMouthRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private YAPYAP.NpcBehaviour npc;
        private PawnHurtbox player;
        private YAPYAP.NetworkPhysicsPropDestroy prop;
        /// <summary>
        /// Bites remaining; setting it to zero ends the runner on the next Update.
        /// </summary>
        private int left;
        private float every, next;
        private Vector3 dir;

        public void Init(NetworkIdentity caster, YAPYAP.NpcBehaviour npc, PawnHurtbox player,
                         YAPYAP.NetworkPhysicsPropDestroy prop, int bites, float every, Vector3 dir)
        {
            this.caster = caster; this.npc = npc; this.player = player; this.prop = prop;
            left = bites; this.every = every; this.dir = DomainHelpers.Flat(dir).normalized;
            // The first bite lands at 0.9 of the interval; with every = 0.5 that is 0.45 s after
            // Init, and then every 0.5 s.
            next = Time.time + every * 0.9f;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            // The runner is destroyed when no bites remain or the server stops.
            if (!NetworkServer.active || left <= 0) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            next = Time.time + every;
            // A bite is used up before it is tried, so a failed or skipped bite still counts.
            left--;

            try
            {
                if (npc != null && !npc.IsKilled)
                {
                    // Clears the per-frame hit flag so the repeated bites are not rejected as a
                    // second hit.
                    npc.CollisionHitThisFrame = false;
                    Combat.HitNpc(npc, Mathf.Max(0, Cfg.CharmyMouthEnemyDamage.Value), dir,
                                  Combat.IsProtectedNpc(npc) ? 0f : 3f, caster);
                }
                else if (player != null)
                {
                    Pawn pawn = player.GetComponentInParent<Pawn>();
                    // A dead or missing player ends all remaining bites.
                    if (pawn == null || pawn.IsDead) { left = 0; return; }
                    // Only Player is set on the victim and enemy and prop damage are passed as 0,
                    // so only the player damage applies.
                    Combat.Strike(new Combat.Victim { Player = player, Point = player.transform.position,
                                                      Root = pawn.transform },
                                  caster, dir, 0, Mathf.Max(0, Cfg.CharmyMouthPlayerDamage.Value), 0, 2f);
                }
                else if (prop != null && !prop.isDestroyed && !prop.IsInInventory())
                {
                    // The prop is damaged and pushed along the flat bite direction at twice its
                    // length.
                    Combat.DamageProp(prop, Mathf.Max(0, Cfg.CharmyMouthPropDamage.Value), dir * 2f, caster);
                }
                else { left = 0; }
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Devouring Mouth bite: " + ex.Message); left = 0; }
        }

        /// <summary>
        /// Unsubscribes from the round events so they stop holding the destroyed runner.
        /// </summary>
        private void OnDestroy() { RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop; }
    }
}
