/*
 * A self-heal that goes through EdwardKit.Heal and refunds when nothing was healed. Otherwise it
 * sends one effect, which every client shows as a sound and a drink effect on the caster.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Blood Drink - instant self-heal. Cast over a full bar refunds
/// instead of eating a cooldown for nothing.</summary>
public class DenjiDrinkSpell : EdwardKitSpell
{
    private const int DrinkEffect = Fx.DenjiDrinkCode;

    protected override string Label => "Blood Drink";

    protected override void Cast()
    {
        int healed = EdwardKit.Heal(casterPawn, Mathf.Max(0, Cfg.DenjiDrinkHeal.Value));
        if (healed <= 0) { Refund("you're already at full health"); return; }
        // The caster's netId rides in x so Show can find the pawn through CasterNamed, and y
        // carries the amount healed.
        Send(DrinkEffect, casterPawn.transform.position,
            new Quaternion(casterPawn.netId, healed, 0f, 0f));
        Plugin.Log.LogInfo($"Blood Drink: healed {healed}.");
    }

    protected override bool Show(int code, Vector3 pos, Quaternion q)
    {
        if (code != DrinkEffect) return false;
        Fx.PlaySound(CastSound, pos);
        Pawn caster = CasterNamed(q.x);
        new GameObject("MOD_DenjiDrink").AddComponent<DenjiDrinkFx>()
            .Init(caster != null ? caster.transform : null, pos);
        return true;
    }
}
