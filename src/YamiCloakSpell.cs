using UnityEngine;
using Mirror;
using YAPYAP;

// ====================================================================
//  YamiCloakSpell.cs - Dark Cloak: optical camouflage (server + clients).
//
//  The server sends the caster and the duration; the caster's own
//  client hides him locally, and every client shows the cloak effect.
// ====================================================================

namespace JujutsuWand
{
    public class YamiCloakSpell : NoelleSpell
    {
        private const int CloakWave = Fx.YamiCloakCode;
        private const string CloakKey = "YamiDarkCloak";

        protected override string Label { get { return "Dark Cloak"; } }

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.YamiCloakSeconds.Value, 1f, 600f);
            // The caster's netId travels in x and the duration in y.
            Send(CloakWave, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds, 0f, 0f));
            Plugin.Log.LogInfo($"Dark Cloak for {seconds:0}s.");
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != CloakWave) return false;
            Pawn pawn = CasterNamed(data.x);
            // If the caster isn't found on this client, nothing is shown, but the code is still
            // treated as handled.
            if (pawn == null) return true;
            // Only the caster's own client hides him locally. Other clients only get the effect.
            if (pawn.isLocalPlayer) LocalHide.Add(pawn, CloakKey, data.y);
            new GameObject("MOD_YamiCloakFx").AddComponent<YamiCloakFx>().Init(pawn, data.y);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }
}
