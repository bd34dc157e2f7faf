using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Pin Missile: a barrage of needles. The server's JolteonPinRunner fires Cfg.JolteonPinCount needles,
    /// Cfg.JolteonPinGap seconds apart, and reports each one back through SvNeedle so every client draws it.
    /// </summary>
    public class JolteonPinSpell : Spell
    {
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
                int count = Mathf.Clamp(Cfg.JolteonPinCount.Value, 1, 50);
                float gap = Mathf.Clamp(Cfg.JolteonPinGap.Value, 0.02f, 2f);
                new GameObject("MOD_JolteonPin").AddComponent<JolteonPinRunner>()
                    .Init(this, casterPawn, NetworkcasterIdentity, count, gap);
                Plugin.Log.LogInfo(string.Format("Pin Missile: {0} needle(s), {1:0.##}s apart.", count, gap));
            }
            catch (Exception e) { Plugin.Log.LogError("Pin Missile failed: " + e); }
        }

        /// <summary>One needle from <paramref name="from"/> to <paramref name="to"/>; the Quaternion carries
        /// the end point and whether it struck something (w = 1).</summary>
        public void SvNeedle(Vector3 from, Vector3 to, bool hit)
        {
            RpcPlayEffect((SpellEffectType)Fx.JolteonPinCode, from, new Quaternion(to.x, to.y, to.z, hit ? 1f : 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.JolteonPinCode)
            {
                Fx.JolteonNeedle(position, new Vector3(rotation.x, rotation.y, rotation.z), rotation.w > 0.5f,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }
}
