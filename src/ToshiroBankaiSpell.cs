/*
 * Daiguren Hyorinmaru is an instant cast. On the server it starts ToshiroBankaiRunner for a
 * clamped duration and broadcasts the start effect carrying the caster's netId and that duration.
 * Every client's RPC handler plays the start or end visuals for its two codes, hands the shared
 * freeze code to ToshiroShared, and passes anything else to the base spell.
 */
using System;
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary><c>Daiguren Hyorinmaru</c>: a timed ice form run on the
    /// server by ToshiroBankaiRunner.</summary>
    public class ToshiroBankaiSpell : YAPYAP.Spell
    {
        private const int BankaiCode = Fx.ToshiroBankaiCode;
        private const int BankaiEndCode = Fx.ToshiroBankaiEndCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // spellData is filled from SpellDataStore only when it isn't already set, and before
            // base.Awake runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients, and casts without a caster pawn, do nothing beyond the base activation.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float seconds = Mathf.Clamp(Cfg.ToshiroBankaiSeconds.Value, 1f, 300f);
                // The runner starts before the effect is sent, and an exception in either is
                // logged instead of thrown.
                ToshiroBankaiRunner.Begin(this, casterPawn, seconds);
                RpcPlayEffect((YAPYAP.SpellEffectType)BankaiCode,
                    casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo("Daiguren Hyorinmaru for " + seconds.ToString("0") + "s.");
            }
            catch (Exception error) { Plugin.Log.LogError("Daiguren Hyorinmaru failed: " + error); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == BankaiCode || code == BankaiEndCode)
            {
                YAPYAP.Pawn hero = Who.Named(rotation.x, ToshiroKit.Caster(this));
                // Only the start code plays the cast sound, at the sent position. With no
                // spellData, a default event reference is passed.
                if (code == BankaiCode)
                {
                    Fx.ToshiroBankai(hero, rotation.y);
                    Fx.PlaySound(spellData != null ? spellData.castEvent
                        : default(FMODUnity.EventReference), position);
                }
                else Fx.ToshiroBankaiEnd(hero);
                return;
            }
            // Freeze effects sent through this spell also render here.
            if (ToshiroShared.HandleFreeze(code, position, rotation)) return;
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
