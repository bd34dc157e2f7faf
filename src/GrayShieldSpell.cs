/*
 * Casts a timed frontal shield on the caster. On the server, it scales the hit count by
 * GrayDevil.Scale, hands the work to GrayShieldRunner and broadcasts a start effect. The client
 * handler covers three codes: start, which GrayShieldSpell sends itself, and block and end, which
 * the runner sends through this spell. All three carry the caster's netId in x.
 */
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Ice Make: Shield.</summary>
    public class GrayShieldSpell : Spell
    {
        /// <summary>
        /// HitCode and EndCode are internal so GrayShieldRunner can send them.
        /// </summary>
        internal const int ShieldCode = Fx.GrayShieldCode;
        internal const int HitCode = Fx.GrayShieldBlockCode;
        internal const int EndCode = Fx.GrayShieldEndCode;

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
                float scale = GrayDevil.Scale(casterPawn);
                float seconds = Mathf.Clamp(Cfg.GrayShieldSeconds.Value, 1f, 60f);
                // The configured hits, at least 1, are multiplied by the scale and rounded. For
                // example, 2 hits at scale 1.5 give 3; the result never drops below 1.
                int hits = Mathf.Max(1, Mathf.RoundToInt(Mathf.Max(1, Cfg.GrayShieldHits.Value) * scale));
                GrayShieldRunner.Begin(this, casterPawn, seconds, hits);
                RpcPlayEffect((SpellEffectType)ShieldCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, scale > 1.01f ? 1f : 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Ice Make: Shield for {0:0}s ({1} hits).", seconds, hits));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Ice Make: Shield failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == ShieldCode)
            {
                Pawn caster = JinwooKit.CasterOf(this, rotation.x);
                // Start visuals only run when the caster is found; block and end still call
                // GrayShieldFx with whatever CasterOf returns.
                if (caster != null) GrayShieldFx.Begin(caster, rotation.y, rotation.z > 0.5f);
            }
            else if (code == HitCode)
            {
                // Y above 0.5 marks the block that used the last hit.
                GrayShieldFx.Blocked(JinwooKit.CasterOf(this, rotation.x), position, rotation.y > 0.5f);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference), position);
            }
            else if (code == EndCode)
            {
                GrayShieldFx.End(JinwooKit.CasterOf(this, rotation.x));
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
