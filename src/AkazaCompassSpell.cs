/*
 * Sends one effect code carrying the caster, a clamped duration and a clamped range. Show attaches
 * a sensing effect to that caster on receipt.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// COMPASS NEEDLE — for a number of seconds the caster senses what lives
    /// within the configured range around them.
    /// </summary>
    public class AkazaCompassSpell : SanjiKitSpell
    {
        private const int AkazaCompassChannel = Fx.AkazaCompassCode;

        protected override string Label { get { return "Compass Needle"; } }

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.AkazaCompassSeconds.Value, 1f, 120f);
            float range = Mathf.Clamp(Cfg.AkazaCompassRange.Value, 5f, 150f);

            Send(AkazaCompassChannel, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds, range, 0f));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != AkazaCompassChannel) return false;
            Pawn caster = CasterNamed(data.x);
            // Returns true even when the caster can't be found, so the code still counts as
            // handled.
            if (caster == null) return true;
            GameObject go = new GameObject("MOD_AkazaCompassFx");
            AkazaCompassFx fx = go.AddComponent<AkazaCompassFx>();
            fx.Init(caster, data.y, data.z);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }
}
