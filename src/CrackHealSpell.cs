// Moved unchanged from BleachNandoModules.cs (out of the build: its other classes are built from BleachBrookSpells.cs).
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Crackhead Healing — restores the caster's health a little at a time for a few seconds.
    /// </summary>
    public class CrackHealSpell : Spell
    {
        /// <summary>
        /// True for every cast.
        /// </summary>
        public override bool IsInstantCast
        {
            get
            {
                return true;
            }
        }

        protected override void Awake()
        {
            // spellData is filled from SpellDataStore before base.Awake runs, and only when
            // nothing set it earlier.
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }

            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();

            // The heal is started only on the server; clients only show the aura.
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                // The duration is clamped to 1–60 seconds; for example, 0 becomes 1 and 90 becomes
                // 60.
                float duration = Mathf.Clamp(Cfg.CrackHealDuration.Value, 1f, 60f);
                GameObject go = new GameObject("MOD_CrackHeal");
                // The healing runs on its own object at no less than 1 per second.
                go.AddComponent<HealOverTime>().Init(casterPawn, Mathf.Max(1, Cfg.CrackHealPerSecond.Value), duration);
                // The clamped duration travels in x, so the aura lasts as long as the heal.
                RpcPlayEffect((SpellEffectType)Fx.CrackHealCode, casterPawn.transform.position, new Quaternion(duration, 0f, 0f, 0f));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Crackhead Healing failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.CrackHealCode)
            {
                // If there is no caster identity, Fx.Aura gets a null transform.
                Fx.Aura(AuraStyle.Healing, NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null, rotation.x);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
