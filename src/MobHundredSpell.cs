/*
 * On the server, shields the caster for the charge time plus 0.6 s and sends a charge effect.
 * After the charge delay it blasts everything within the radius around a point 1 m above the
 * caster, then sends a separate blast effect. The netId, charge time and radius travel in the
 * rotation quaternion. If the caster is gone or dead when the delay ends, no blast happens.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// 100% for whoever cast it, yours or a wild mob's.  Shields the caster while
    /// it charges, then blasts everything around them.
    /// </summary>
    public class MobHundredSpell : Spell
    {
        private const int ChargeCode = Fx.MobHundredChargeCode;

        private const int UnloadCode = Fx.MobHundredBlastCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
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
                // The charge may be 0, which schedules the blast with no wait; the radius stays
                // within 2 to 40.
                float charge = Mathf.Clamp(Cfg.MobHundredCharge.Value, 0f, 6f);
                float radius = Mathf.Clamp(Cfg.MobHundredRadius.Value, 2f, 40f);

                Pawn pawn = casterPawn;
                NetworkIdentity caster = NetworkcasterIdentity;

                // The shield outlasts the charge by 0.6 s, so a 2 s charge gives 2.6 s of cover
                // through the blast.
                PlayerShield.Add(pawn, "MobHundred", charge + 0.6f);
                RpcPlayEffect((SpellEffectType)ChargeCode, pawn.transform.position, new Quaternion((float)pawn.netId, charge, radius, 0f));

                // The spell is captured for the delayed RPC, and the Unity null check below skips
                // the RPC if the spell object was destroyed during the charge.
                MobHundredSpell fx = this;
                JinwooKit.After(charge, () =>
                {
                    // The caster may die or be removed during the charge, and in that case nothing
                    // fires.
                    if (pawn == null || pawn.IsDead)
                    {
                        return;
                    }

                    Vector3 centre = pawn.transform.position + Vector3.up * 1f;
                    // Damage and force are read from config when the blast fires, not at cast
                    // time; BlastArea returns the count used in the log line.
                    int struck = Combat.BlastArea(caster, centre, radius,
                        Mathf.Max(0, Cfg.MobHundredEnemyDamage.Value),
                        Mathf.Max(0, Cfg.MobHundredPlayerDamage.Value),
                        Mathf.Max(0, Cfg.MobHundredPropDamage.Value),
                        Mathf.Clamp(Cfg.MobHundredForce.Value, 0f, 100f), 0.6f);

                    if (fx != null)
                    {
                        // The blast effect carries the radius in rotation.y, and the client uses
                        // it for both the blast size and the shake.
                        fx.RpcPlayEffect((SpellEffectType)UnloadCode, centre, new Quaternion((float)pawn.netId, radius, 0f, 0f));
                    }

                    Plugin.Log.LogInfo(string.Format("100% hit {0} thing(s).", struck));
                });
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("100% failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == ChargeCode)
            {
                // The caster is looked up from the netId packed in rotation.x.
                Pawn pawn = JinwooKit.CasterOf(this, rotation.x);
                if (pawn != null)
                {
                    MobFx.HundredCharge(pawn, rotation.y);
                }

                Fx.PlaySound(spellData != null ? spellData.castEvent : default(FMODUnity.EventReference), position);
            }
            else if ((int)effectType == UnloadCode)
            {
                MobFx.HundredBlast(position, rotation.y);
                // The shake is given twice the radius, so a 10 m blast passes 20.
                Fx.Shake(position, rotation.y * 2f, 1f);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference), position);
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }
}
