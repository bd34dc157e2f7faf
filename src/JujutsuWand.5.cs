/*
 * Heals players over time while a server is active, using two kinds of runner objects.
 * SakuraSlugRunner covers a group of players with a shield and heals each one in fractional steps
 * every quarter second, until the player is full, dead, gone or out of time. A static count per
 * netId lets overlapping slug runners share a player, so the end-of-cover call fires only when the
 * last one lets go. SakuraHundredSealSpell starts a SakuraSealRunner on the caster, which keeps
 * one runner per pawn. It also broadcasts an effect whose rotation carries the duration and speed
 * that clients use for boosts and visuals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.VFX;
using YAPYAP;
using System.Reflection.Emit;

namespace JujutsuWand
{
    internal class SakuraSlugRunner : MonoBehaviour
    {
        /// <summary>
        /// Per-player state for one runner. Acc keeps the fractional heal left over between ticks,
        /// and Done makes release happen once.
        /// </summary>
        private class Covered
        {
            public Pawn Pawn;
            public uint Id;
            public float Acc;
            public bool Flashed;
            public bool Done;
        }
        private const float Tick = 0.25f;
        private const float MinCover = 2f;
        /// <summary>
        /// nextId makes each runner's shield key unique. runners counts live runners so Covers can
        /// be reset once none remain.
        /// </summary>
        private static int nextId;
        private static int runners;
        /// <summary>
        /// Number of live slug runners covering each player netId.
        /// </summary>
        private static readonly Dictionary<uint, int> Covers = new Dictionary<uint, int>();
        private readonly List<Covered> covered = new List<Covered>();
        private SakuraSlugHealSpell spell;
        private string key;
        private float start;
        private float until;
        private float perSecond;
        private float nextTick;
        private int healed;
        public static void Begin(SakuraSlugHealSpell spell, List<Pawn> players, float perSecond, float maxSeconds)
        {
            // With no runner alive, leftover counts are dropped so a new batch starts from zero.
            if (runners == 0)
            {
                Covers.Clear();
            }
            runners++;
            SakuraSlugRunner runner = new GameObject("MOD_SakuraSlugRunner").AddComponent<SakuraSlugRunner>();
            runner.spell = spell;
            runner.key = "SakuraSlug#" + (++nextId);
            runner.start = Time.time;
            runner.until = Time.time + maxSeconds;
            runner.perSecond = perSecond;
            runner.nextTick = Time.time + Tick;
            foreach (Pawn player in players)
            {
                // The shield outlasts the timeout by one second, so it is still present when
                // Uncover removes it on timeout.
                PlayerShield.Add(player, runner.key, maxSeconds + 1f);
                runner.covered.Add(new Covered { Pawn = player, Id = player.netId });
                int count;
                // Adds one cover for this netId, starting from zero if the netId is new.
                Covers[player.netId] = (Covers.TryGetValue(player.netId, out count) ? count : 0) + 1;
                spell.SvCover(player, maxSeconds);
            }
        }
        private void Update()
        {
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < nextTick)
            {
                return;
            }
            // Adding Tick to the schedule, rather than to the current time, keeps a steady
            // cadence. After a stall, one tick runs per frame until the schedule catches up.
            nextTick += Tick;
            bool alive = false;
            bool timedOut = Time.time >= until;
            foreach (Covered c in covered)
            {
                if (c.Done)
                {
                    continue;
                }
                try
                {
                    if (c.Pawn == null || c.Pawn.IsDead || timedOut)
                    {
                        Uncover(c);
                        continue;
                    }
                    if (!SakuraHeal.Full(c.Pawn))
                    {
                        // With perSecond 3, each tick adds 0.75. Acc runs 0.75, then 1.5 (heal 1,
                        // keep 0.5), then 1.25 (heal 1, keep 0.25), then 1.0 (heal 1, keep 0).
                        // That is 3 points per 4 ticks, or 3 per second.
                        c.Acc += perSecond * Tick;
                        int point = Mathf.FloorToInt(c.Acc);
                        if (point > 0)
                        {
                            c.Acc -= point;
                            // The flash plays only once per player, on the first tick that
                            // actually heals.
                            if (!c.Flashed)
                            {
                                c.Flashed = true;
                                SakuraHeal.Flash(c.Pawn);
                            }
                            healed += SakuraHeal.Quiet(c.Pawn, point);
                        }
                    }
                    // A full player stays covered until at least MinCover seconds after the runner
                    // started.
                    if (SakuraHeal.Full(c.Pawn) && Time.time - start >= MinCover)
                    {
                        Uncover(c);
                        continue;
                    }
                    // Any player still covered keeps the runner alive. When none is, the runner
                    // destroys itself.
                    alive = true;
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning("Slug Heal: " + ex.Message);
                    Uncover(c);
                }
            }
            if (!alive)
            {
                Destroy(gameObject);
            }
        }
        /// <summary>
        /// Releases one player's cover. Done makes a repeat call do nothing. A missing count counts
        /// as 1, so it falls to zero. SvUncover runs only when no other runner still covers that
        /// netId, and it gets a zero position if the pawn is gone. Any exception is swallowed.
        /// </summary>
        private void Uncover(Covered c)
        {
            if (c.Done)
            {
                return;
            }
            c.Done = true;
            try
            {
                if (c.Pawn != null)
                {
                    PlayerShield.Remove(c.Pawn, key);
                }
                int count;
                int remaining = (Covers.TryGetValue(c.Id, out count) ? count : 1) - 1;
                if (remaining > 0)
                {
                    Covers[c.Id] = remaining;
                }
                else
                {
                    Covers.Remove(c.Id);
                    if (spell != null)
                    {
                        spell.SvUncover(c.Id, c.Pawn != null ? c.Pawn.transform.position : Vector3.zero);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void OnDestroy()
        {
            // Releases every player not yet released, so shields and counts don't leak when the
            // object is destroyed early. Done players are skipped.
            if (NetworkServer.active)
            {
                foreach (Covered c in covered)
                {
                    Uncover(c);
                }
            }
            // The clamp keeps the live-runner count from going below zero.
            runners = Mathf.Max(0, runners - 1);
            Plugin.Log.LogInfo("Slug Heal over (healed " + healed + " in all).");
        }
    }
    /// <summary>
    /// Instant-cast spell that starts a timed self-regeneration on the caster and tells clients to
    /// apply the matching boosts.
    /// </summary>
    public class SakuraHundredSealSpell : Spell
    {
        public override bool IsInstantCast
        {
            get
            {
                return true;
            }
        }
        protected override void Awake()
        {
            // The spell data is filled in from the store only when none is set, before the base
            // Awake runs.
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                // Config values are clamped to safe ranges. The duration is 1–600 s, the heal per
                // tick is at least 1, and the tick is 0.1–10 s.
                float duration = Mathf.Clamp(Cfg.HundredSealDuration.Value, 1f, 600f);
                SakuraSealRunner.Begin(casterPawn, duration, Mathf.Max(1, Cfg.HundredSealHealthPerTick.Value), Mathf.Clamp(Cfg.HundredSealTickSeconds.Value, 0.1f, 10f));
                // The rotation carries the duration in x and the speed in y. The effect override
                // below reads them back.
                RpcPlayEffect((SpellEffectType)8407, casterPawn.transform.position, new Quaternion(duration, Mathf.Clamp(Cfg.HundredSealSpeed.Value, 1f, 5f), 0f, 0f));
                Plugin.Log.LogInfo("Strength of a Hundred Seal for " + duration.ToString("0") + "s.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Strength of a Hundred Seal failed: " + ex);
            }
        }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Handles only this spell's own effect id and passes every other effect to the base.
            if ((int)effectType == 8407)
            {
                Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                if (pawn != null)
                {
                    // Speed and stamina boosts are applied only on the caster's own client, but
                    // the visual effect plays on every client.
                    if (pawn.isLocalPlayer)
                    {
                        SpeedBoost.Apply(pawn, "SakuraSeal", rotation.y, rotation.x);
                        StaminaBoost.Apply(pawn, rotation.x);
                    }
                    Fx.SakuraSeal(pawn, rotation.x);
                }
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
    /// <summary>
    /// Heals a single pawn by a fixed amount each tick until the end time. The static map keeps at
    /// most one runner per pawn.
    /// </summary>
    internal class SakuraSealRunner : MonoBehaviour
    {
        private static readonly Dictionary<Pawn, SakuraSealRunner> Active = new Dictionary<Pawn, SakuraSealRunner>();
        private Pawn pawn;
        private float until;
        private int perTick;
        private float tick;
        private float next;
        private int healed;
        public static void Begin(Pawn pawn, float duration, int perTick, float tick)
        {
            SakuraSealRunner running;
            // Recasting extends the end time to whichever is later and does not stack a second
            // runner. The running runner's amount and tick rate stay the same.
            if (Active.TryGetValue(pawn, out running) && running != null)
            {
                running.until = Mathf.Max(running.until, Time.time + duration);
                return;
            }
            SakuraSealRunner runner = new GameObject("MOD_SakuraSealRunner").AddComponent<SakuraSealRunner>();
            runner.pawn = pawn;
            runner.until = Time.time + duration;
            runner.perTick = perTick;
            runner.tick = tick;
            runner.next = Time.time + tick;
            Active[pawn] = runner;
            SakuraHeal.Flash(pawn);
        }
        private void Update()
        {
            // The runner ends when the server stops, the pawn is gone or dead, or time runs out.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next)
            {
                return;
            }
            // Like the slug runner, the schedule advances by the fixed interval so the cadence
            // holds.
            next += tick;
            healed += SakuraHeal.Quiet(pawn, perTick);
        }
        private void OnDestroy()
        {
            SakuraSealRunner running;
            // The map entry is removed only if it still points to this runner, so a newer runner
            // for the same pawn keeps its entry.
            if (pawn != null && Active.TryGetValue(pawn, out running) && running == this)
            {
                Active.Remove(pawn);
            }
            Plugin.Log.LogInfo("Strength of a Hundred Seal over (regenerated " + healed + ").");
        }
    }
}
