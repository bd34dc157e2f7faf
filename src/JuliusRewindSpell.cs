/*
 * Chrono Anastasis: puts a target's health back to what it was a few seconds earlier, using a
 * server-side log of sampled health. JuliusHealthLog is one persistent server object that records
 * each living player's health with a timestamp every half second. It keeps the latest 64 samples
 * per pawn, about 32 seconds of history. On cast, the server picks the aimed teammate or else the
 * caster, takes the sample closest to the requested time, caps it at max health and heals the
 * difference. If there is nothing to restore, the charge is refunded. The RPC carries the target's
 * netId so clients can show the effect on that pawn.
 */
using System;
using UnityEngine;
using Mirror;
using BepInEx.Logging;
using YAPYAP;

namespace JujutsuWand
{
    // W_JULIUS_REWIND: Chrono Anastasis. Rewind someone's health a few seconds.
    public class JuliusRewindSpell : CharmySpellBase
    {
        private const SpellEffectType RewindEffect = (SpellEffectType)Fx.JuliusRewindCode;

        protected override void Awake()
        {
            base.Awake();
            // Creating the log as soon as the spell exists lets it gather samples before the first
            // cast. Without history, HealthAgo returns current health and the cast refunds.
            if (NetworkServer.active) JuliusHealthLog.Ensure();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();

            if (!NetworkServer.active || (UnityEngine.Object)base.casterPawn == (UnityEngine.Object)null) return;

            try
            {
                // This call covers a log that was never made or has been destroyed. It returns at
                // once if one already exists.
                JuliusHealthLog.Ensure();

                float range = Mathf.Clamp(Cfg.JuliusRewindRange.Value, 1f, 60f);
                // The 30-second cap stays inside the roughly 32 seconds that 64 samples taken
                // every 0.5 seconds can cover.
                float seconds = Mathf.Clamp(Cfg.JuliusRewindSeconds.Value, 1f, 30f);

                // With no aimed teammate in range, the caster rewinds their own health.
                Pawn target = CharmyShared.AimedMate(base.casterPawn, base.NetworkcasterIdentity, base.netIdentity, range) ?? base.casterPawn;
                PawnHurtbox hb = target.Hurtbox;
                if ((UnityEngine.Object)hb == (UnityEngine.Object)null || target.IsDead) { Refund("Chrono Anastasis", "nobody to rewind"); return; }

                int now = hb.Health;
                int past = JuliusHealthLog.HealthAgo(target, seconds);
                // For example, if now is 40, the logged value is 90 and max health is 75, then
                // target_hp is 75 and the heal is 35. If the logged value is at or below current
                // health, the cast refunds instead.
                int target_hp = Mathf.Min(past, hb.MaxHealth);
                if (target_hp <= now) { Refund("Chrono Anastasis", target.PlayerName + " wasn't hurt in that time"); return; }

                hb.SvApplyHeal(target_hp - now);

                // The target's netId travels in x so clients can find the pawn to play the effect
                // on.
                RpcPlayEffect(RewindEffect, target.transform.position, new Quaternion(target.netId, 0f, 0f, 0f));
                Plugin.Log.LogInfo($"Chrono Anastasis: {target.PlayerName} {now} -> {target_hp} health.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Chrono Anastasis failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == RewindEffect)
            {
                Pawn p = Who.Named(rotation.x);
                if ((UnityEngine.Object)p != (UnityEngine.Object)null) Fx.JuliusRewind(p);
                Sound(position, false);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Every player's health, twice a second. Read back on cast to rewind.
    internal class JuliusHealthLog : MonoBehaviour
    {
        private const float Every = 0.5f;
        /// <summary>
        /// 64 samples at one per 0.5 seconds hold about 32 seconds of history per pawn.
        /// </summary>
        private const int Keep = 64;
        private static JuliusHealthLog instance;
        /// <summary>
        /// Each pawn maps to a queue of (Time.time, health) pairs, oldest first, because samples
        /// are enqueued in time order and trimmed from the front.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Pawn, System.Collections.Generic.Queue<System.Collections.Generic.KeyValuePair<float, int>>> log
            = new System.Collections.Generic.Dictionary<Pawn, System.Collections.Generic.Queue<System.Collections.Generic.KeyValuePair<float, int>>>();
        /// <summary>
        /// This is the Time.time at which the next sample is due.
        /// </summary>
        private float next;

        public static void Ensure()
        {
            if (instance != (UnityEngine.Object)null || !NetworkServer.active) return;
            instance = new GameObject("MOD_JuliusHealthLog").AddComponent<JuliusHealthLog>();
            // The log object survives scene loads, so history carries across them.
            DontDestroyOnLoad(instance.gameObject);
        }

        // What they had this many seconds ago. Their health now if we don't have it.
        public static int HealthAgo(Pawn p, float ago)
        {
            // A missing pawn or hurtbox counts as 0 health here.
            int now = (p != (UnityEngine.Object)null && p.Hurtbox != (UnityEngine.Object)null) ? p.Hurtbox.Health : 0;
            if (instance == (UnityEngine.Object)null || p == (UnityEngine.Object)null) return now;

            System.Collections.Generic.Queue<System.Collections.Generic.KeyValuePair<float, int>> q;
            if (!instance.log.TryGetValue(p, out q) || q.Count == 0) return now;

            // If ago reaches further back than the history does, the oldest sample is the closest
            // and is used.
            float want = Time.time - ago;

            // Closest sample in time to the one we want.
            int best = now;
            // The scan is linear over at most 64 samples, and the strict < keeps the earlier
            // sample on a tie. With want at 10.2 and samples at 10.0 and 10.5, the distances are
            // 0.2 and 0.3, so 10.0 wins.
            float bestd = float.MaxValue;
            foreach (var s in q)
            {
                float d = Mathf.Abs(s.Key - want);
                if (d < bestd) { bestd = d; best = s.Value; }
            }
            return best;
        }

        private void Update()
        {
            // When the server stops, the object removes itself; OnDestroy then clears instance so
            // Ensure can make a new one.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            next = Time.time + Every;

            try
            {
                var dead = new System.Collections.Generic.List<Pawn>();
                // Destroyed pawns are gathered first and removed afterwards, because the
                // dictionary can't change while its keys are being enumerated.
                foreach (var k in log.Keys) if ((UnityEngine.Object)k == (UnityEngine.Object)null) dead.Add(k);
                foreach (var k in dead) log.Remove(k);

                foreach (Pawn p in ShadowHelpers.Players())
                {
                    if ((UnityEngine.Object)p == (UnityEngine.Object)null || (UnityEngine.Object)p.Hurtbox == (UnityEngine.Object)null) continue;

                    System.Collections.Generic.Queue<System.Collections.Generic.KeyValuePair<float, int>> q;
                    if (!log.TryGetValue(p, out q)) log[p] = q = new System.Collections.Generic.Queue<System.Collections.Generic.KeyValuePair<float, int>>();

                    // A dead player's history is wiped, so after revival a rewind can't reach
                    // health from before the death.
                    if (p.IsDead) { q.Clear(); continue; }

                    q.Enqueue(new System.Collections.Generic.KeyValuePair<float, int>(Time.time, p.Hurtbox.Health));
                    while (q.Count > Keep) q.Dequeue();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only the registered instance clears the static reference, so a stray second copy being
        /// destroyed leaves the live one in place.
        /// </summary>
        private void OnDestroy() { if (instance == (UnityEngine.Object)this) instance = null; }
    }
}
