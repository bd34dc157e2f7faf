/*
 * Instant team spell. On the server it starts or extends one shared LugiaSafeguardRunner, then
 * broadcasts the duration in rotation.x so clients show the effect. While the runner lives, a
 * player-hit filter sets impact force to zero. Every 0.2s it also strips the last instance of six
 * status types from each living player that KakashiDimensionRunner is not holding. It ends when
 * its time runs out, when the server stops or when a round starts or ends. OnDestroy then removes
 * the filter and the event handlers.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    public class LugiaSafeguardSpell : Spell
    {
        const SpellEffectType LugiaSafeguardEffect = (SpellEffectType)Fx.LugiaSafeguardCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server starts the runner; clients act only on the RPC.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                float seconds = Mathf.Clamp(Cfg.LugiaSafeguardSeconds.Value, 1f, 120f);
                // Called before the RPC. A repeat cast extends the running shield instead of
                // adding a second one.
                LugiaSafeguardRunner.Begin(seconds);
                RpcPlayEffect(LugiaSafeguardEffect, casterPawn.transform.position,
                    new Quaternion(seconds, 0f, 0f, 0f));
                Plugin.Log.LogInfo($"Safeguard on the team for {seconds:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Safeguard failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == LugiaSafeguardEffect)
            {
                Fx.LugiaSafeguard(rotation.x);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default(EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Server-side while it runs: clears locked, zap, shrunk, polymorph, drunk and silenced
    /// statuses off the team every 0.2s and takes the knockback out of incoming hits.
    /// </summary>
    internal class LugiaSafeguardRunner : MonoBehaviour
    {
        /// <summary>
        /// The same key is used to add the hit filter and to remove it in OnDestroy.
        /// </summary>
        const string Key = "LugiaSafeguard";
        /// <summary>
        /// Holds the single live runner, or null. Begin checks it so there is never more than one.
        /// </summary>
        static LugiaSafeguardRunner current;

        float until, nextScan;
        /// <summary>
        /// Counts removed statuses for the closing log line.
        /// </summary>
        int shrugged;

        public static void Begin(float seconds)
        {
            if (current != null)
            {
                // Keeps the later end time. With 10s left, a 5s cast changes nothing, while a 20s
                // cast resets it to 20s. The filter is not added again.
                current.until = Mathf.Max(current.until, Time.time + seconds);
                return;
            }
            current = new GameObject("MOD_LugiaSafeguard").AddComponent<LugiaSafeguardRunner>();
            current.until = Time.time + seconds;
            // The filter is registered once per runner and removed in OnDestroy.
            PlayerHits.AddFilter(Key, 120, hit =>
            {
                // No knockback while shielded, unless the hit pawn is an AI follower.
                if (hit.Pawn != null && hit.Pawn.GetComponent<PawnAIFollower>() == null)
                    hit.ImpactForce = 0f;
            });
            // The shield also ends at round start or end.
            RoundEvents.Started += current.Stop;
            RoundEvents.Ended += current.Stop;
        }

        void Stop()
        {
            // Unity's null check is true for a destroyed object, so a late event does not call
            // Destroy twice.
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            // Leaving through Destroy always runs OnDestroy, which undoes the filter and the
            // handlers.
            if (!NetworkServer.active || Time.time >= until) { Destroy(gameObject); return; }
            // Limits scans to one every 0.2s instead of every frame.
            if (Time.time < nextScan) return;
            nextScan = Time.time + 0.2f;

            foreach (var p in ToshiroKit.Players())
            {
                if (p == null || p.IsDead || p.PawnStatus == null) continue;
                if (KakashiDimensionRunner.IsHeld(p)) continue;          // leave the time-out alone
                // Each Clear returns 0 or 1, so one scan can remove up to six statuses per player.
                shrugged += Clear<StatusLocked>(p) + Clear<StatusZap>(p) + Clear<StatusShrunk>(p)
                            + Clear<StatusPolymorph>(p) + Clear<StatusDrunk>(p) + Clear<StatusSilenced>(p);
            }
        }

        /// <summary>
        /// Removes only the most recent status of type T. Any exception counts as nothing removed.
        /// </summary>
        static int Clear<T>(Pawn p) where T : Status
        {
            try
            {
                var s = p.PawnStatus.GetLastStatus<T>();
                if (s == null) return 0;
                p.PawnStatus.RemoveStatus(s);
                return 1;
            }
            catch (Exception) { return 0; }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // Clears the static only if it still points here, leaving any newer runner in place.
            if (current == this) current = null;
            PlayerHits.RemoveFilter(Key);
            Plugin.Log.LogInfo($"Safeguard ended ({shrugged} effect(s) shrugged off).");
        }
    }
}
