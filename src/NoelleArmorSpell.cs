using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ┌──────────────────────────────────────────────────────────────────
    // │  NoelleArmorSpell   —  "荒ぶる戦乙女の武纏"   (C4 · Noelle Silva)
    // │  Valkyrie Armor — the caster moves faster and takes a fraction
    // │  of the damage, for a while.
    // └──────────────────────────────────────────────────────────────────
    //
    // ── HOW IT WORKS ──────────────────────────────────────────────────
    //   Damage taken is cut by a PawnGuard entry on the caster. The
    //   speed boost is applied by the caster's own client through
    //   SpeedBoost when the effect arrives.

    public class NoelleArmorSpell : NoelleSpell
    {
        private const int ArmorFx = Fx.NoelleArmorCode;

        protected override string Label
        {
            get { return "Valkyrie Armor"; }
        }

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.NoelleArmorSeconds.Value,
                                        1f, 600f);
            // The fraction of damage the caster still takes, held to 0..1. For example, 0.25 lets
            // a quarter through.
            float taken = Mathf.Clamp01(Cfg.NoelleArmorDamageTaken.Value);
            NoelleGuard.Add(casterPawn, "NoelleArmor", seconds,
                         taken, null);
            // The speed multiplier is held to 1..4, so the armor never slows the caster.
            float speed = Mathf.Clamp(Cfg.NoelleArmorSpeed.Value, 1f, 4f);
            // x carries the caster's netId, y the duration, z the speed. Show unpacks them in that
            // order.
            Send(ArmorFx, casterPawn.transform.position,
                 new Quaternion(casterPawn.netId, seconds, speed, 0f));
        }

        protected override bool Show(int code, Vector3 position,
                                     Quaternion data)
        {
            if (code != ArmorFx)
            {
                return false;
            }
            Pawn pawn = CasterNamed(data.x);
            if (pawn == null)
            {
                // The code is still claimed, so no other handler picks it up. Only the visuals are
                // skipped.
                return true;
            }
            // Only the caster's own client applies the speed boost. Every client draws the armor.
            if (pawn.isLocalPlayer)
            {
                SpeedBoost.Apply(pawn, "NoelleArmor", data.z,
                                 data.y);
            }
            var go = new GameObject("MOD_NoelleArmorFx");
            go.AddComponent<NoelleArmorFx>().Init(pawn, data.y);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }
}
