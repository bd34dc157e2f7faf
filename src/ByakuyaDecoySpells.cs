/*
 * Runs two timed server-side effects, each as a MonoBehaviour on its own GameObject that destroys
 * itself when it is done. The afterimage runner holds a decoy pawn and removes it through Decoys
 * when its time runs out, the decoy dies, the server stops, or a round starts or ends. The
 * Kageyoshi spell clamps its config on server activation and starts a storm runner that strikes
 * victims in a sphere around the caster at a fixed interval. It then broadcasts an effect RPC
 * whose Quaternion carries the caster's net id, the duration and the radius, so clients can
 * rebuild the visuals. Both runners subscribe Stop to the round events in Begin and unsubscribe in
 * OnDestroy.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Keeps an afterimage decoy alive for a while, then removes it.
    internal class ByakuyaAfterimageRunner : MonoBehaviour
    {
        private Pawn decoy;
        private float until;

        /// <summary>
        /// Each call makes a new GameObject, so every decoy gets its own runner. The deadline is
        /// absolute game time: Begin at Time.time 12 with 3 seconds sets until to 15.
        /// </summary>
        public static void Begin(Pawn decoy, float seconds)
        {
            ByakuyaAfterimageRunner runner = new GameObject("MOD_ByakuyaAfterimage").AddComponent<ByakuyaAfterimageRunner>();
            runner.decoy = decoy;
            runner.until = Time.time + seconds;
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        private void Stop()
        {
            // Unity's overloaded null check means a round event reaching an already destroyed
            // runner does not touch its gameObject.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // Checked every frame. decoy == null also catches a decoy that Unity has already
            // destroyed.
            if (!NetworkServer.active || decoy == null || decoy.IsDead || Time.time >= until) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;

            // Every way of ending (timeout, death, round event or server stop) reaches this one
            // removal. It is skipped once the server is inactive, and an exception from
            // Decoys.Remove is swallowed so the teardown still finishes.
            if (decoy != null && NetworkServer.active)
            {
                try
                {
                    Decoys.Remove(decoy);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    // Senbonzakura Kageyoshi: for a while, blades around the caster cut anything close enough that
    // no wall shields.
    public class ByakuyaKageyoshiSpell : Spell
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
                // Config is clamped before use, so a radius of 100 becomes 40 and 0.1 seconds
                // becomes 0.5.
                float seconds = Mathf.Clamp(Cfg.ByakuyaKageyoshiSeconds.Value, 0.5f, 60f);
                float radius = Mathf.Clamp(Cfg.ByakuyaKageyoshiRadius.Value, 2f, 40f);

                ByakuyaStormRunner.Begin(casterPawn, seconds, radius);

                // The Quaternion only carries values: x is the caster's net id, y the duration and
                // z the radius. The handler below reads them back.
                RpcPlayEffect(
                    EffectTypes.ByakuyaKageyoshi,
                    casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, radius, 0));

                Plugin.Log.LogInfo(string.Format(
                    "Senbonzakura Kageyoshi for {0:0}s ({1:0}m).", seconds, radius));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Senbonzakura Kageyoshi failed: " + ex);
            }
        }

        /// <summary>
        /// Runs on clients. It handles only the Kageyoshi effect and passes every other type to the
        /// base class.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType,
            Vector3 position,
            Quaternion rotation)
        {
            if (effectType == EffectTypes.ByakuyaKageyoshi)
            {
                Fx.ByakuyaKageyoshi(Who.Named(rotation.x, ToshiroKit.Caster(this)), rotation.y, rotation.z);
                Fx.PlaySound(spellData == null ? new FMODUnity.EventReference() : spellData.castEvent, position);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    internal class ByakuyaStormRunner : MonoBehaviour
    {
        private Pawn caster;
        private NetworkIdentity casterId;
        private float until;
        private float radius;
        private float nextTick;
        private int hits;

        public static void Begin(Pawn caster, float seconds, float radius)
        {
            ByakuyaStormRunner runner = new GameObject("MOD_ByakuyaStorm").AddComponent<ByakuyaStormRunner>();
            runner.caster = caster;
            runner.casterId = caster.netIdentity;
            runner.until = Time.time + seconds;
            runner.radius = radius;
            // The first cut comes 0.2 s after the cast, then one every 0.5 s. With 10 seconds the
            // cuts fall at 0.2, 0.7 … 9.7 s, twenty in all, before the deadline check destroys the
            // runner.
            runner.nextTick = Time.time + 0.2f;
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || caster == null || caster.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }

            if (Time.time < nextTick) return;
            // Adding to nextTick instead of resetting it from Time.time keeps the cadence fixed.
            // After a long frame it fires once per frame until it catches up.
            nextTick += 0.5f;

            try
            {
                Vector3 center = caster.transform.position + Vector3.up;
                List<Combat.Victim> inside = Combat.GatherSphere(casterId, center, radius, Combat.BreakValuables);

                foreach (Combat.Victim victim in inside)
                {
                    if (Combat.BlockedByWall(center, victim.Point, caster.transform, victim.Root)) continue;
                    if (victim.Npc != null) victim.Npc.CollisionHitThisFrame = false;

                    // Crossing with up gives a horizontal direction at right angles to the line
                    // from the centre to the victim, so the strike direction runs sideways around
                    // the caster. For a victim almost straight above or below the centre this
                    // vector is near zero, and Vector3.up is used instead.
                    Vector3 alongGround = Vector3.Cross(Vector3.up, victim.Point - center);

                    if (Combat.Strike(victim, casterId,
                        alongGround.sqrMagnitude > 0.01f ? alongGround : Vector3.up,
                        Cfg.ByakuyaKageyoshiEnemyDamage.Value,
                        Cfg.ByakuyaKageyoshiPlayerDamage.Value,
                        Cfg.ByakuyaKageyoshiPropDamage.Value,
                        2.5f))
                    {
                        // Only strikes for which Combat.Strike returns true are counted, and the
                        // total is logged in OnDestroy.
                        hits++;
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Senbonzakura Kageyoshi failed: " + ex);
                // An exception ends the storm at once instead of being retried on the next tick.
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            Plugin.Log.LogInfo(string.Format("Senbonzakura Kageyoshi ended ({0} cut(s)).", hits));
        }
    }
}
