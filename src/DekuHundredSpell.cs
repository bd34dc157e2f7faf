/*
 * An instant smash that works only on the server: it charges the caster health, calls
 * DekuShared.Blast with clamped config values, and broadcasts one effect RPC. Each client's RPC
 * override unpacks that RPC to draw the punch, shake the camera and play the impact sound.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>An instant smash: pay some health and blast a wedge of the world
/// in front of the caster.</summary>
public class DekuHundredSpell : Spell
{
    private const int PunchEffect = Fx.DekuHundredCode;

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
            PawnHurtbox box = casterPawn.Hurtbox;
            int cost = Mathf.Max(0, Cfg.DekuHundredHealthCost.Value);
            // The cost never takes health below 1. At 30 health with a cost of 50, the caster is
            // left at 1, and a cost of 0 skips the call.
            if (box != null && cost > 0) box.SvSetHealth(Mathf.Max(1, box.Health - cost));

            float reach = Mathf.Clamp(Cfg.DekuHundredLength.Value, 2f, 60f);
            float width = Mathf.Clamp(Cfg.DekuHundredWidth.Value, 0.5f, 8f);
            int hit = DekuShared.Blast(this, casterPawn, NetworkcasterIdentity,
                reach, width,
                Mathf.Max(0, Cfg.DekuHundredEnemyDamage.Value),
                Mathf.Max(0, Cfg.DekuHundredPlayerDamage.Value),
                Mathf.Max(0, Cfg.DekuHundredPropDamage.Value),
                Mathf.Clamp(Cfg.DekuHundredForce.Value, 0f, 200f),
                out Vector3 point, out Vector3 look);
            // The quaternion is only a carrier: xyz hold the blast direction and w holds the
            // width, which the RPC handler reads back.
            RpcPlayEffect((SpellEffectType)PunchEffect, point,
                new Quaternion(look.x, look.y, look.z, width));
            Plugin.Log.LogInfo($"100% Smash hit {hit} thing(s) (cost {cost} health).");
        }
        catch (System.Exception e) { Plugin.Log.LogError($"100% Smash failed: {e}"); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        // Any other effect code falls through to the base handler, so the base spell effects still
        // play.
        if ((int)effectType == PunchEffect)
        {
            Vector3 look = new Vector3(rotation.x, rotation.y, rotation.z);
            Fx.DekuPunch(position, look, rotation.w, 2.2f);
            Fx.Shake(position, 25f, 0.8f);
            Fx.PlaySound(spellData != null ? spellData.impactEvent : default, position);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
