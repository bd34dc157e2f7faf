/*
 * Runs a timed, server-side effect for one caster. Begin either extends the runner already held
 * for that pawn or creates a new one. A new runner registers a hit filter that scales down damage
 * dealt to the caster and subscribes Stop to round start and end. Every 0.15 seconds Update
 * damages and freezes each nearby enemy that is in line of sight and not still marked as frozen.
 * OnDestroy removes those registrations, drops the runner from the shared table and sends the end
 * effect to clients.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Server. Hyorinmaru Bankai: for the duration, enemies that come close are hurt and frozen solid, and the caster
    /// takes only part of the damage dealt to them.
    /// </summary>
    internal class ToshiroBankaiRunner : MonoBehaviour
    {
        private const int EfBankaiEnd = Fx.ToshiroBankaiEndCode;

        /// <summary>
        /// Holds one runner per pawn, so a recast extends the running one instead of adding a
        /// second hit filter and a second set of round subscriptions.
        /// </summary>
        private static readonly Dictionary<Pawn, ToshiroBankaiRunner> Active = new Dictionary<Pawn, ToshiroBankaiRunner>();
        /// <summary>
        /// Time before which each NPC is skipped. It is set to the freeze length plus 0.5 seconds,
        /// so an enemy is not hit again while it is still frozen.
        /// </summary>
        private readonly Dictionary<NpcBehaviour, float> frozenUntil = new Dictionary<NpcBehaviour, float>();
        private ToshiroBankaiSpell spell;
        private Pawn pawn;
        private uint id;
        private string key;
        private float until;
        private float nextScan;
        private int freezes;

        public static void Begin(ToshiroBankaiSpell spell, Pawn pawn, float seconds)
        {
            if (Active.TryGetValue(pawn, out ToshiroBankaiRunner current) && current != null)
            {
                // A recast keeps the later end time. With 4 seconds left and seconds = 3 the end
                // stays put, while seconds = 10 moves it to 10 seconds from now.
                current.until = Mathf.Max(current.until, Time.time + seconds);
                current.spell = spell;
                return;
            }
            var r = new GameObject("MOD_ToshiroBankai").AddComponent<ToshiroBankaiRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.id = pawn.netId;
            r.until = Time.time + seconds;
            r.key = "ToshiroBankai#" + pawn.netId;
            Active[pawn] = r;

            PlayerHits.AddFilter(r.key, 100, hit =>
            {
                if (hit.Pawn != r.pawn || r.pawn == null) return;
                float ratio = Mathf.Clamp01(Cfg.ToshiroBankaiDamageTaken.Value);
                int scaled = Mathf.RoundToInt(hit.Damage * ratio);
                // A non-zero ratio never rounds a hit down to nothing: damage 1 at ratio 0.25
                // rounds to 0 and is raised to 1. A ratio of 0 still lets the damage fall to 0.
                if (ratio > 0f && hit.Damage > 0 && scaled < 1) scaled = 1;
                hit.Damage = scaled;
            });
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            // The runner ends when the server stops, the caster is gone or dead, or time runs out.
            // The return skips this frame's scan, because Destroy only takes effect later in the
            // frame.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < nextScan) return;
            nextScan = Time.time + 0.15f;

            float radius = Mathf.Clamp(Cfg.ToshiroBankaiTouchRadius.Value, 0.5f, 10f);
            float hold = Mathf.Clamp(Cfg.ToshiroBankaiFreezeSeconds.Value, 0.2f, 30f);
            // The scan and the wall checks start one unit above the caster's position rather than
            // at the feet.
            Vector3 origin = pawn.transform.position + Vector3.up;
            foreach (NpcBehaviour npc in Combat.FindEnemies(origin, radius))
            {
                if (frozenUntil.TryGetValue(npc, out float until) && Time.time < until) continue;
                if (Combat.BlockedByWall(origin, npc.CenterPosition, pawn.transform, npc.transform)) continue;
                // The NPC is marked before it is hit, so a later scan skips it even if the freeze
                // does not take.
                frozenUntil[npc] = Time.time + hold + 0.5f;
                ToshiroKit.Hit(npc, Cfg.ToshiroBankaiEnemyDamage.Value, npc.CenterPosition - origin, 3f, pawn.netIdentity, true);
                if (ToshiroShared.Freeze(spell, npc, hold, "ToshiroBankai")) freezes++;
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // The table entry is removed only if it still points at this runner.
            if (pawn != null && Active.TryGetValue(pawn, out ToshiroBankaiRunner cur) && cur == this) Active.Remove(pawn);
            PlayerHits.RemoveFilter(key);
            try
            {
                if (NetworkServer.active && pawn != null && spell != null)
                    spell.RpcPlayEffect((SpellEffectType)EfBankaiEnd, pawn.transform.position, new Quaternion(id, 0f, 0f, 0f));
            }
            catch (Exception) { }
            Plugin.Log.LogInfo($"Daiguren Hyorinmaru ended ({freezes} freeze(s)).");
        }
    }
}
