/*
 * Flame Eating heals the caster by the configured amount, with negative settings treated as zero.
 * When anything was healed, it broadcasts the caster's id and the amount so every client plays the
 * sound and the eating effect.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Flame Eating: heal the caster a little.</summary>
    public class NatsuEatSpell : EdwardKitSpell
    {
        private const int EatCode = Fx.NatsuEatCode;

        protected override string Label => "Flame Eating";

        protected override void Cast()
        {
            int healed = EdwardKit.Heal(casterPawn, Mathf.Max(0, Cfg.NatsuEatHeal.Value));
            // A heal of zero, such as at full health, returns the charge and sends no effect.
            if (healed <= 0) { Refund("you're already at full health"); return; }
            Send(EatCode, casterPawn.transform.position, new Quaternion(casterPawn.netId, healed, 0f, 0f));
        }

        protected override bool Show(int code, Vector3 pos, Quaternion q)
        {
            if (code != EatCode) return false;
            Fx.PlaySound(CastSound, pos);
            Pawn caster = CasterNamed(q.x);
            new GameObject("MOD_NatsuEat").AddComponent<NatsuEatFx>().Init(caster, pos);
            return true;
        }
    }
}
