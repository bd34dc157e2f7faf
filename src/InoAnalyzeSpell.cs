/*
 * Server-side cast clamps the configured duration and radius, then broadcasts effect code 9611
 * with the two values packed into the rotation's x and y. Each receiving client's effect handler
 * intercepts that code and runs the analyze effect for CasterOnThisMachine, passing every other
 * code to the base handler.
 */
using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

public class InoAnalyzeSpell : InoSpellBase
{
    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // Only the server goes on past the base activation; clients stop here.
        if (!Mirror.NetworkServer.active || casterPawn == null)
        {
            return;
        }
        try
        {
            float seconds = Mathf.Clamp(Cfg.InoAnalyzeDuration.Value, 1f, 120f);
            float radius = Mathf.Clamp(Cfg.InoAnalyzeRadius.Value, 5f, 300f);
            Vector3 at = casterPawn.transform.position;
            RpcPlayEffect((SpellEffectType)9611, at, new Quaternion(seconds, radius, 0f, 0f));
            Plugin.Log.LogInfo($"Analyze for {seconds:0}s.");
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError($"Analyze failed: {ex}");
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == 9611)
        {
            Pawn me = CasterOnThisMachine;
            // When CasterOnThisMachine gives no pawn, nothing is shown for this code, but the code
            // still counts as handled.
            if (me != null)
            {
                Fx.InoAnalyze(me, rotation.x, rotation.y, Sound(0));
            }
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
