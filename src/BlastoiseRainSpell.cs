// Water Blastoise's "Rain Dance" spell.
// The server opens a patch of rain on the floor under the caster (14905)
// that slows monsters inside it. Casting again adds another patch.
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

public class BlastoiseRainSpell : YAPYAP.Spell
{
    private const int EffectRain = Fx.BlastoiseRainCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // The rain patch is added only on the server; clients only draw it through the RPC below.
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            // Looks for the floor starting 0.3 m above the caster's feet, with 3 passed as the
            // search distance.
            var at = Combat.FloorBelow(casterPawn.transform.position + Vector3.up * 0.3f, casterPawn.transform, 3f);
            float seconds = Mathf.Clamp(Cfg.BlastoiseRainSeconds.Value, 1f, 300f);
            float radius = Mathf.Clamp(Cfg.BlastoiseRainRadius.Value, 2f, 40f);
            float slow = Mathf.Clamp(Cfg.BlastoiseRainSlow.Value, 0.05f, 1f);
            // The patch's height is the headroom above the floor
            float height = Mathf.Clamp(Combat.HeadroomAbove(at + Vector3.up * 0.3f, casterPawn.transform, 12f), 2.5f, 12f);
            // A fresh id is taken on every cast, so a second cast adds another patch beside the
            // first rather than replacing it.
            TrickRoom.Add(TrickRoom.NewId(), at, radius, height, seconds, slow, 1f);
            TrickRoomServer.Ensure();
            // The quaternion here carries no rotation: x is the duration, y the radius and z the
            // height, and w is unused; the handler below reads them back in that order.
            RpcPlayEffect((SpellEffectType)EffectRain, at, new Quaternion(seconds, radius, height, 0f));
            Plugin.Log.LogInfo($"Rain Dance: {radius:0}m of rain for {seconds:0}s (monsters at {slow:0.##} speed).");
        }
        catch (Exception e) { Plugin.Log.LogError("Rain Dance failed: " + e); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == EffectRain)
        {
            // Passes the packed duration, radius and height on to the effect.
            Fx.BlastoiseRain(position, rotation.x, rotation.y, rotation.z);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
