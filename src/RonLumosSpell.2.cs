/*
 * Lights the wand and reveals monsters. The server sends one effect RPC with the highlight radius
 * in the quaternion's x and the duration in y. Every client lights its copy of the wand tip for
 * that duration, and only the caster's client also calls Fx.LumosHighlights around the cast
 * position.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Harry-Potter side — Lumos: the wand tip lights up like a torch for a while (a
/// real light other players see too) and monsters within range are outlined.
/// </summary>
public class RonLumosSpell : Spell
{
    private const SpellEffectType LumosEffect = (SpellEffectType)Fx.LumosCode;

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
        // Unlike the other spells, there is no caster check here; with no caster pawn, the wand's
        // own position is sent instead.
        if (!NetworkServer.active)
        {
            return;
        }

        // Duration has a 1 s floor; the radius is sent as configured.
        float dur = Mathf.Max(1f, Cfg.LumosDuration.Value);
        Vector3 pos = casterPawn != null ? casterPawn.transform.position : transform.position;
        RpcPlayEffect(LumosEffect, pos,
            new Quaternion(Cfg.LumosHighlightRadius.Value, dur, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == LumosEffect)
        {
            NetworkPuppetWandProp wand = GetComponent<NetworkPuppetWandProp>();
            // The light attaches to VFXTip, else WandTip, else the spell's own transform when
            // there is no wand component.
            Transform tip = wand != null ? (wand.VFXTip != null ? wand.VFXTip : wand.WandTip) : transform;
            Fx.LumosLight(tip, rotation.y);
            // Only the caster's own client outlines the monsters.
            if (NetworkcasterIdentity != null && NetworkcasterIdentity.isLocalPlayer)
            {
                Fx.LumosHighlights(position, rotation.x, rotation.y);
            }
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
