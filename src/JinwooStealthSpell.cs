using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Stealth: the caster is hidden for a while. The server keeps the timer
    // and hides the pawn; every client fades the caster out locally and
    // back in when the stealth ends.
    public class JinwooStealthSpell : Spell
    {
        internal const int EffectStealth = Fx.JinwooStealthCode;
        internal const int EffectStealthEnd = Fx.JinwooStealthEndCode;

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
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                // The stealth lasts between 1s and 120s.
                float seconds = Mathf.Clamp(Cfg.JinwooStealthSeconds.Value, 1f, 120f);
                // The runner hides the pawn on the server; the RPC below only starts the local
                // fade on clients.
                JinwooStealthRunner.Begin(this, casterPawn, seconds);

                RpcPlayEffect((SpellEffectType)EffectStealth,
                              casterPawn.transform.position,
                              new Quaternion(casterPawn.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Stealth for {0:0}s.", seconds));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Stealth failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int k = (int)effectType;
            if (k == EffectStealth)
            {
                // rotation = (caster id, stealth duration, -, -)
                Pawn caster = JinwooKit.CasterOf(this, rotation.x);
                if (caster == null) return;
                // The local hide runs one second past the stealth time. The end RPC normally
                // arrives first, and if it is lost the hide still expires.
                LocalHide.Add(caster, "JinwooStealth", rotation.y + 1f);
                JinwooFx.Stealth(caster, rotation.y);
                Fx.PlaySound(spellData == null ? default(EventReference) : spellData.castEvent, position);
                return;
            }
            if (k == EffectStealthEnd)
            {
                Pawn caster = JinwooKit.CasterOf(this, rotation.x);
                if (caster == null) return;
                // The key must match the one used in Add.
                LocalHide.Remove(caster, "JinwooStealth");
                JinwooFx.StealthEnd(caster);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Server-side keeper for Stealth: hides the caster until the time runs
    // out, the caster dies, or a round starts or ends. Reach it through Begin.
    internal class JinwooStealthRunner : MonoBehaviour
    {
        /// <summary>
        /// Runners are keyed by pawn, so every Stealth cast by one pawn shares a runner. The end
        /// RPC goes through the spell that first started it.
        /// </summary>
        static readonly Dictionary<Pawn, JinwooStealthRunner> Active =
            new Dictionary<Pawn, JinwooStealthRunner>();

        const string Key = "JinwooStealth";

        Spell spell;
        Pawn pawn;
        uint pawnId;
        float until;

        public static void Begin(Spell spell, Pawn pawn, float seconds)
        {
            JinwooStealthRunner r;
            if (Active.TryGetValue(pawn, out r) && r != null)
            {
                // Stealth again - reset the clock rather than stack a second hide.
                r.until = Time.time + seconds;
                // The server hide was already applied on the first Begin. Recasting only moves the
                // end time.
                return;
            }
            r = new GameObject("MOD_JinwooStealth").AddComponent<JinwooStealthRunner>();
            r.spell = spell;
            r.pawn = pawn;
            // The id is kept so the end RPC can still name the pawn after the pawn object is gone.
            r.pawnId = pawn.netId;
            r.until = Time.time + seconds;
            Active[pawn] = r;
            // The hide and the Show in OnDestroy use the same key, so they pair up.
            PlayerHide.Hide(pawn, Key);
            // Any round start or end stops the stealth. OnDestroy removes these handlers.
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        void Stop()
        {
            // Unity's null check skips a runner that is already destroyed.
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            // The runner stops at the moment the time runs out, using >=.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
                Destroy(gameObject);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (pawn != null)
            {
                JinwooStealthRunner o;
                // The entry is removed only if it still points at this runner.
                if (Active.TryGetValue(pawn, out o) && o == this) Active.Remove(pawn);
                PlayerHide.Show(pawn, Key);
            }
            // Tell clients to drop their local fade. The RPC may fail while
            // things are being torn down; that is ignored.
            try
            {
                // The end RPC is sent even when the pawn is gone, with position zero and the saved
                // id.
                if (NetworkServer.active && spell != null)
                    spell.RpcPlayEffect((SpellEffectType)JinwooStealthSpell.EffectStealthEnd,
                        pawn != null ? pawn.transform.position : Vector3.zero,
                        new Quaternion(pawnId, 0f, 0f, 0f));
            }
            catch (Exception) { }
        }
    }
}
