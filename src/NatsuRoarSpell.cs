using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Fire Dragon's Roar: for a moment a stream of fire pours from the caster along
    /// where they look, burning what it catches; under Dragon Force the flames grow.</summary>
    public class NatsuRoarSpell : EdwardKitSpell
    {
        private const int RoarCode = Fx.NatsuRoarCode;

        protected override string Label => "Fire Dragon's Roar";

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.NatsuRoarSeconds.Value, 0.2f, 10f);
            new GameObject("MOD_NatsuRoar").AddComponent<NatsuRoarRunner>().Init(casterPawn, NetworkcasterIdentity, seconds);
            // The payload is x caster id, y seconds, z range, w 1 when Dragon Force is on.
            Send(RoarCode, casterPawn.transform.position, new Quaternion(casterPawn.netId, seconds,
                Mathf.Clamp(Cfg.NatsuRoarRange.Value, 2f, 40f), EdwardKitPower.Active(casterPawn, "Natsu") ? 1f : 0f));
            Plugin.Log.LogInfo($"Fire Dragon's Roar for {seconds:0.#}s.");
        }

        protected override bool Show(int code, Vector3 pos, Quaternion q)
        {
            if (code != RoarCode) return false;
            Fx.PlaySound(CastSound, pos);
            Pawn caster = CasterNamed(q.x);
            if (caster == null) return true;
            new GameObject("MOD_NatsuRoarFx").AddComponent<NatsuRoarFx>().Init(caster, q.y, q.z, q.w > 0.5f, Impact);
            return true;
        }
    }
}
