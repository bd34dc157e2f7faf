using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ======================== CURSE =========================================
    // Cast it at a monster under the crosshair and pay some of your own
    // health to put a damaging curse on it for a while. Refunded when there
    // is no monster under the crosshair or not enough health to pay.
    public class GengarCurseSpell : Spell
    {
        const int CurseEffect = Fx.GengarCurseCode;

        public override bool IsInstantCast => true;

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
                PawnHurtbox hb = casterPawn.Hurtbox;
                int cost = Mathf.Max(0, Cfg.GengarCurseCost.Value);
                // With a cost, at least 2 health is needed, because paying never takes the caster
                // below 1. A cost of 0 skips this check.
                if (hb == null || (cost > 0 && hb.Health <= 1))
                {
                    CharizardKit.Refund(this, "Curse", "not enough health to pay for it");
                    return;
                }
                // The pick is first, so an empty crosshair costs nothing;
                // the health is paid once the curse has somewhere to go.
                Vector3 eye, dir;
                PokeAim.Get(casterPawn, out eye, out dir);
                Combat.TargetHit pick = Combat.CastForMonster(NetworkcasterIdentity, netIdentity,
                    eye, dir, Mathf.Clamp(Cfg.GengarCurseRange.Value, 2f, 60f), 1f);
                NpcBehaviour npc = pick.Npc;
                if (npc == null || npc.IsKilled)
                {
                    CharizardKit.Refund(this, "Curse", "no monster under the crosshair");
                    return;
                }
                // Health is floored at 1, so paying never kills. For example, 5 health with a cost
                // of 10 leaves 1.
                if (cost > 0) hb.SvSetHealth(Mathf.Max(1, hb.Health - cost));
                float seconds = Mathf.Clamp(Cfg.GengarCurseSeconds.Value, 1f, 60f);
                GengarCurseRunner.Begin(npc, NetworkcasterIdentity,
                    Mathf.Max(0, Cfg.GengarCurseDamage.Value), seconds);
                RpcPlayEffect((SpellEffectType)CurseEffect, casterPawn.transform.position,
                    new Quaternion(npc.netId, seconds, casterPawn.netId, 0f));
                Plugin.Log.LogInfo("Curse on " + npc.name + " for " + seconds.ToString("0")
                    + "s (cost " + cost + " health).");
            }
            catch (Exception ex) { Plugin.Log.LogError("Curse failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case CurseEffect:
                    Fx.GengarCurse(Who.Named(rotation.z, NetworkcasterIdentity != null
                        ? NetworkcasterIdentity.GetComponent<Pawn>() : null),
                        (uint)Mathf.RoundToInt(rotation.x), rotation.y);
                    return;
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                        effectType, position, rotation);
                    return;
            }
        }
    }
}
