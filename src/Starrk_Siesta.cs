using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ---------------------------------------------------------------------------
    // SIESTA: lie down where you are and sleep it off.
    //
    // The sleeper is held in place and healed every second until the time runs
    // out, they die, or a round starts or ends. Casting again while asleep wakes
    // you early, and that wake-up cast is handed back.
    // ---------------------------------------------------------------------------

    public class StarrkSiestaSpell : Spell
    {
        /// <summary>
        /// Cast to SpellEffectType and sent through the ordinary effect RPC; the handler below
        /// picks it out by this value.
        /// </summary>
        const int SiestaEffect = Fx.StarrkSiestaCode;

        private readonly FreeRecast free = new FreeRecast();

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override bool CanCast()
        {
            // While this caster has a running siesta, only the casting, cooldown and
            // initialisation checks apply instead of base.CanCast, so the wake-up cast is allowed.
            if (NetworkServer.active && NetworkcasterIdentity != null &&
                StarrkSiestaRunner.For(NetworkcasterIdentity.GetComponent<Pawn>()) != null)
                return !isCasting && !IsOnCooldown && isInitialized;
            return base.CanCast();
        }

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            free.Restore(this);
        }

        public override void OnSpellActivate()
        {
            // Save first, before base.OnSpellActivate() spends the cast, so a
            // wake-up cast can be given back.
            free.Save(this);
            base.OnSpellActivate();
            // Only the server drives the runner; clients stop after the base call.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                StarrkSiestaRunner running = StarrkSiestaRunner.For(casterPawn);
                if (running != null)
                {
                    // Waking up early: this cast is kept free.
                    running.WakeUp();
                    free.Keep(this);
                    return;
                }

                // Clamped to 1–120 s: a configured 300 sleeps 120 s, and 0 sleeps 1 s.
                float seconds = Mathf.Clamp(Cfg.StarrkSiestaSeconds.Value, 1f, 120f);
                StarrkSiestaRunner.Begin(this, casterPawn, seconds);
                Plugin.Log.LogInfo($"Siesta: sleeping for {seconds:0}s.");
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Siesta failed: " + e);
            }
        }

        // ---- server plumbing ----
        // The state rides the spell effect RPC: the sleeper's netId, a sleep or
        // wake flag, and the duration.
        public void SvState(Pawn pawn, bool asleep, float seconds)
        {
            // The netId travels as a float in x, so it comes back exact only while it is at most
            // 16,777,216 (2^24). y is 1 for asleep and 0 for awake, and z is the duration.
            RpcPlayEffect((SpellEffectType)SiestaEffect, pawn.transform.position,
                new Quaternion(pawn.netId, asleep ? 1f : 0f, seconds, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType != SiestaEffect)
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                return;
            }
            Pawn sleeper = Who.Named(rotation.x, null);
            if (sleeper == null) return;
            // The flag is sent as exactly 1 or 0, so comparing with 0.5 tells them apart.
            if (rotation.y > 0.5f) Fx.StarrkSiestaStart(sleeper, rotation.z);
            else Fx.StarrkSiestaEnd(sleeper);
        }
    }

    /// <summary>
    /// The sleeping bubble. Server-side, holds the sleeper in place, keeps
    /// healing them, and ends the siesta when the time is up, when they die, or
    /// when a round starts or ends.
    /// </summary>
    internal class StarrkSiestaRunner : MonoBehaviour
    {
        /// <summary>
        /// One runner per pawn; a second Begin for the same pawn overwrites the entry.
        /// </summary>
        static readonly Dictionary<Pawn, StarrkSiestaRunner> Active = new Dictionary<Pawn, StarrkSiestaRunner>();

        public static StarrkSiestaRunner For(Pawn p)
        {
            StarrkSiestaRunner r;
            if (p != null && Active.TryGetValue(p, out r) && r != null) return r;
            return null;
        }

        StarrkSiestaSpell spell;
        Pawn pawn;
        float until;
        float nextHold;
        float nextHeal;
        bool ended;

        public static void Begin(StarrkSiestaSpell spell, Pawn pawn, float seconds)
        {
            StarrkSiestaRunner r = new GameObject("MOD_StarrkSiesta").AddComponent<StarrkSiestaRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.until = Time.time + seconds;
            // nextHold starts at zero, so the first Update holds the sleeper at once; the first
            // heal waits a full second.
            r.nextHeal = Time.time + 1f;
            Active[pawn] = r;
            RoundEvents.Started += r.WakeUp;
            RoundEvents.Ended += r.WakeUp;
            spell.SvState(pawn, true, seconds);
        }

        public void WakeUp()
        {
            if (this == null) return;
            Destroy(gameObject);
        }

        void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time >= nextHold)
            {
                // Each hold lasts 0.6 s and is renewed every 0.4 s, so consecutive holds overlap
                // by 0.2 s and the sleeper is never released between them.
                nextHold = Time.time + 0.4f;
                GameParts.HoldInPlace(pawn, 0.6f);
            }
            if (Time.time >= nextHeal)
            {
                // Stepping from the previous heal time, not from now, keeps heals on a one-second
                // grid: a 10 s siesta heals at about 1, 2 … 9 s.
                nextHeal += 1f;
                SakuraHeal.Quiet(pawn, Mathf.Max(0, Cfg.StarrkSiestaHealPerSecond.Value));
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= WakeUp;
            RoundEvents.Ended -= WakeUp;
            StarrkSiestaRunner r;
            // Remove the entry only if it still points here; a later Begin for the same pawn may
            // already have replaced it.
            if (pawn != null && Active.TryGetValue(pawn, out r) && r == this) Active.Remove(pawn);
            // Send the wake-up state once, whichever way the runner ends.
            if (ended) return;
            ended = true;
            try
            {
                if (spell != null && pawn != null && NetworkServer.active) spell.SvState(pawn, false, 0f);
            }
            catch (System.Exception) { }
        }
    }
}
