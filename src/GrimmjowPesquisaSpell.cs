/*
 * Shows a timed sensing effect around the caster. The server only broadcasts the caster's id, the
 * clamped radius and the duration, and logs how many enemies Combat.FindEnemies finds in that
 * radius. No state is kept and no damage is done. Clients draw the effect at the sent position.
 */
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Grimmjow: Pesquisa, tracing.</summary>
    public class GrimmjowPesquisaSpell : Spell
    {
        private const int PesquisaCode = Fx.GrimmjowPesquisaCode;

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
                float radius = Mathf.Clamp(Cfg.GrimmjowPesquisaRadius.Value, 3f, 120f);
                float seconds = Mathf.Clamp(Cfg.GrimmjowPesquisaSeconds.Value, 1f, 60f);
                RpcPlayEffect((SpellEffectType)PesquisaCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, radius, seconds, 0f));
                // The count only goes to the log; clients do not receive it.
                Plugin.Log.LogInfo(string.Format("Pesquisa: {0} monster(s) within {1:0}m.",
                    Combat.FindEnemies(casterPawn.transform.position, radius).Count, radius));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Pesquisa failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == PesquisaCode)
                Fx.GrimmjowPesquisa(Who.Named(rotation.x, OrihimeKit.CasterOf(this)), position,
                    rotation.y, rotation.z);
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
