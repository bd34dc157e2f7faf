namespace JujutsuWand;

using FMODUnity;
using UnityEngine;
using YAPYAP;

/// <summary>
/// Obito's warp: NarutoRaijinSpell as it is, with its flash drawn as a Kamui warp
/// from the spot left to the spot reached.
/// </summary>
public class ObitoWarpSpell : NarutoRaijinSpell
{
    private const int KamuiFlashEffect = Fx.RaijinCode;

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        // In this effect, position is the spot reached, and rotation x, y, z carry the spot left.
        // w is not read.
        if ((int)effectType == KamuiFlashEffect)
        {
            Fx.ObitoWarp(new Vector3(rotation.x, rotation.y, rotation.z), position,
                spellData != null ? spellData.castEvent : new EventReference());
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
