using System.Collections.Generic;
using BepInEx;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Mist Cloak: hides the caster and every player within reach for a while.
    // Nobody takes damage.
    public class MuichiroCloakSpell : SanjiKitSpell
    {
        /// <summary>
        /// Codes sent by Cast must be matched in Show; 19604 is this spell's only code.
        /// </summary>
        protected override string Label { get { return "Mist Cloak"; } }

        protected override void Cast()
        {
            // A radius of 0 still works: the caster is added below.
            float r = Mathf.Clamp(Cfg.MuichiroCloakRadius.Value, 0f, 60f);
            float seconds = Mathf.Clamp(Cfg.MuichiroCloakSeconds.Value, 1f, 120f);

            List<Pawn> players = SanjiKit.PlayersNear(casterPawn.transform.position, r);
            // Every cast therefore hides at least one player.
            if (!players.Contains(casterPawn)) players.Add(casterPawn);   // radius 0 = just you

            // One packet per player, so each client hides each player on its own.
            foreach (Pawn p in players)
                Send(Fx.MuichiroCloakCode, p.transform.position,
                     new Quaternion(p.netId, seconds, 0f, 0f));
            Plugin.Log.LogInfo("Mist Cloak on " + players.Count + " player(s) for " + seconds.ToString("0") + "s.");
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.MuichiroCloakCode) return false;
            Pawn pawn = SanjiKit.ById<Pawn>(SanjiKit.Id(data.x));
            // The code is still ours, so report it handled even if the player is gone.
            if (pawn == null) return true;                       // stale

            // The local player vanishes on their own screen as soon as the packet lands.
            if (pawn.isLocalPlayer) LocalHide.Add(pawn, "MuichiroCloak", data.y);

            // data.y carries the seconds that Cast clamped to 1–120.
            new GameObject("MOD_MuichiroCloakFx").AddComponent<MuichiroCloakFx>().Init(pawn, data.y);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }
}
