/*
 * On the server, casting starts or refreshes a per-pawn buff runner for a configured time and
 * registers a hit filter that cuts the damage and impact force of each hit on the caster by a
 * configured fraction. Clients get the start and end codes through the RPC override, which shows
 * an aura for both and plays the cast sound on start. MachampBuffRunner keeps at most one runner
 * per kind and pawn in a static dictionary and extends its timer on recast. When it is destroyed
 * it removes its filter and round handlers, calls Ended and broadcasts the end code through the
 * spell.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Mirror;
using UnityEngine;
using YAPYAP;
using JujutsuWand;

namespace JujutsuWand
{
    // ---------------------------------------------------------------- Bulk Up: take a fraction of
    // incoming hits (damage and impact force) until it ends. (The Bulk Up.)
    public class MachampBulkSpell : Spell
    {
        private const int BulkStart = Fx.MachampBulkCode;
        private const int BulkEnd = Fx.MachampBulkEndCode;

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
                float seconds = Mathf.Clamp(Cfg.MachampBulkSeconds.Value, 1f, 300f);
                // If a runner for this pawn already exists, Begin returns it and drops this
                // filter, so a recast only extends the time.
                MachampBuffRunner.Begin(this, casterPawn, "bulk", seconds, BulkEnd, hit =>
                {
                    // The fraction is read on every hit, so a config change applies to a buff that
                    // is already running.
                    float k = Mathf.Clamp01(Cfg.MachampBulkDamageTaken.Value);
                    int before = hit.Damage;
                    // Example: with k = 0.5 a 3-damage hit gives RoundToInt(1.5) = 2. A 1-damage
                    // hit gives RoundToInt(0.5) = 0, because Unity rounds halves to even, and the
                    // next line lifts it back to 1. With k = 0 damage can reach 0.
                    int reduced = Mathf.RoundToInt(before * k);
                    if (k > 0f && before > 0 && reduced < 1) reduced = 1; // a reduced hit still deals at least 1
                    hit.Damage = reduced;
                    // Force gets the same fraction but has no minimum.
                    hit.ImpactForce *= k;
                }, order: 100);
                // The quaternion only carries data: x is the caster's netId and y is the duration.
                RpcPlayEffect((SpellEffectType)BulkStart, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo("Bulk Up for " + seconds.ToString("0") + "s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Bulk Up failed: " + e); }
        }

        /// <summary>
        /// Sends the given code for a pawn with a zero duration in the payload.
        /// </summary>
        public void SvEnd(Pawn pawn, int code)
        {
            RpcPlayEffect((SpellEffectType)code, pawn.transform.position, new Quaternion(pawn.netId, 0f, 0f, 0f));
        }

        /// <summary>
        /// Runs on clients. Only the two bulk codes are handled here, and every other code falls
        /// through to the base effect.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == BulkStart || code == BulkEnd)
            {
                // Gets both the received code and the start code, so Aura can tell a start from an
                // end.
                MachampShared.Aura(this, code, BulkStart, "bulk", rotation);
                if (code == BulkStart) Fx.PlaySound(spellData != null ? spellData.castEvent : default, position);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Server: the buff rides on one pawn until it runs out (casting again extends the timer) or the pawn
    // dies. Optional per-frame work and a hit filter are supplied by the spell that asked.
    internal class MachampBuffRunner : MonoBehaviour
    {
        /// <summary>
        /// The key combines kind and netId, so one pawn can hold a "bulk" and a "strength" runner
        /// at once but only one of each.
        /// </summary>
        private static readonly Dictionary<string, MachampBuffRunner> Active = new Dictionary<string, MachampBuffRunner>();

        private Spell spell;
        private Pawn pawn;
        private uint id;
        private string kind, key;
        private float until;
        private int endCode;
        private Action<PlayerHits.Hit> filter;

        /// <summary>
        /// Tick runs on each server frame while the buff lasts. Ended runs once from OnDestroy, and
        /// any exception it throws is swallowed.
        /// </summary>
        public Action<MachampBuffRunner> Tick;
        public Action Ended;
        public Pawn Pawn { get { return pawn; } }

        public static MachampBuffRunner Begin(Spell spell, Pawn pawn, string kind, float seconds,
            int endCode, Action<PlayerHits.Hit> filter, int order)
        {
            // Example: kind "bulk" and netId 7 give "Machampbulk#7".
            string key = "Machamp" + kind + "#" + pawn.netId;
            if (Active.TryGetValue(key, out var running) && running != null)
            {
                // Example: with until at 110 and a recast at 100 for 5 s, Max keeps 110, so a
                // shorter recast never cuts the time.
                running.until = Mathf.Max(running.until, Time.time + seconds); // refresh, don't stack
                // Only the spell is swapped, so the end effect goes out through the latest cast.
                running.spell = spell;
                return running;
            }
            var runner = new GameObject("MOD_Machamp_" + kind).AddComponent<MachampBuffRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.id = pawn.netId;
            runner.kind = kind;
            runner.key = key;
            runner.until = Time.time + seconds;
            runner.endCode = endCode;
            Active[key] = runner;
            if (filter != null)
            {
                // The wrapper passes on only hits on this runner's own pawn, and only while that
                // pawn still exists.
                runner.filter = hit => { if (hit.Pawn == runner.pawn && runner.pawn != null) filter(hit); };
                PlayerHits.AddFilter(key, order, runner.filter);
            }
            // Both round start and round end tear the buff down.
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
            return runner;
        }

        /// <summary>
        /// The Unity null check stops a handler that fires after destruction from destroying the
        /// object twice.
        /// </summary>
        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            // Destroy leads to OnDestroy, which does all the cleanup, so every end path shares
            // that code.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
                { Destroy(gameObject); return; }
            if (Tick != null) Tick(this);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // The entry is removed only when it still maps to this instance.
            if (Active.TryGetValue(key, out var running) && running == this) Active.Remove(key);
            // Called even when no filter was added, as for a buff started with a null filter.
            PlayerHits.RemoveFilter(key);
            try { if (Ended != null) Ended(); } catch (Exception) { }
            try
            {
                // The stored id is used rather than reading pawn.netId again.
                if (NetworkServer.active && pawn != null && spell != null)
                    spell.RpcPlayEffect((SpellEffectType)endCode, pawn.transform.position, new Quaternion(id, 0f, 0f, 0f));
            }
            catch (Exception) { }
            Plugin.Log.LogInfo("Machamp " + kind + " ended.");
        }
    }
}
