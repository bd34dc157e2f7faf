using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// --- Hover Pod ---------------------------------------------------------
// The caster rides a hovering pod for a while. The server only fires the effect; the
// caster's own client does the flying.

public class FriezaPodSpell : FriezaKitSpell
{
    private const YAPYAP.SpellEffectType EfFriezaPod = (YAPYAP.SpellEffectType)Fx.FriezaPodCode;

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // Only the server runs the cast. Clients only get the effect.
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            float dur = Mathf.Clamp(Cfg.FriezaPodSeconds.Value, 2f, 600f);
            // Move the caster off their pose.
            casterPawn.NotifyTeleported();
            // The quaternion carries the payload: duration, speed, climb, and the caster's netId
            // in w.
            Send((int)EfFriezaPod,
                casterPawn.transform.position,
                new Quaternion(dur,
                    Mathf.Clamp(Cfg.FriezaPodSpeed.Value, 1f, 40f),
                    Mathf.Clamp(Cfg.FriezaPodClimb.Value, 0.5f, 30f),
                    casterPawn.netIdentity.netId));
        }
        catch (System.Exception e) { Plugin.Log.LogError("Hover Pod failed: " + e); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == EfFriezaPod)
        {
            // Resolves the caster from the netId packed into w. The effect is dropped if no caster
            // is found.
            Pawn pod = CasterFrom(rotation.w);
            if (pod == null) return;
            // The one who cast it flies; everyone else just sees the pod.
            if (pod.isLocalPlayer) CrackFlight.Begin(pod, rotation.x, rotation.y, rotation.z);
            // Every client draws the pod for the duration in x.
            Fx.FriezaPod(pod, rotation.x);
            Fx.PlaySound(spellData != null ? spellData.startEvent : default, position);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
