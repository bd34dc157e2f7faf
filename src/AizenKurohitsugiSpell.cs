/*
 * Holds the monster under the crosshair in place, then hits it straight up with no push when the
 * hold ends. If no monster is found, or it is protected, the cast is refunded. The server sets the
 * hold and the delayed hit, then broadcasts the monster id and the seconds for the clients'
 * effect.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Kurohitsugi: holds the monster under the crosshair in place for a moment, then hits it.
    // ToF 16201 — monster netId, hold seconds, -, -
        public class AizenKurohitsugiSpell : SoulReaperSpell
    {
        protected override string Label { get { return "Kurohitsugi"; } }
        protected override void Cast()
        {
            Vector3 eye, fwd;
            Aim(out eye, out fwd);
            float range = Mathf.Clamp(Cfg.AizenKurohitsugiRange.Value, 3, 80);
            // The aim probe has a 0.8 radius, so a near miss still finds the monster.
            Combat.TargetHit th = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, eye, fwd,
                                          range, 0.8f);
            NpcBehaviour npc = th.Npc;
            if (npc == null || Combat.IsProtectedNpc(npc)) { Refund("no monster under the crosshair"); return; }
            float seconds = Mathf.Clamp(Cfg.AizenKurohitsugiCloseSeconds.Value, 0.2f, 4);
            // A fresh key for each cast means a release only ends this cast's hold and not another
            // one on the same monster.
            string holdKey = HoldKeys.New("AizenKurohitsugi");
            // The hold lasts 0.2 s past the hit, so the monster is still held when it is released
            // and struck.
            NpcHold.Add(npc, holdKey, seconds + 0.2f);
            NetworkIdentity caster = NetworkcasterIdentity;
            int dmg = Mathf.Max(0, Cfg.AizenKurohitsugiEnemyDamage.Value);
            SoulReaperShared.Later(seconds, delegate
            {
                // Nothing happens if the server stopped or the monster died while it was held.
                if (!NetworkServer.active || npc == null || npc.IsKilled) return;
                NpcHold.Release(npc, holdKey);
                SoulReaperShared.HitMonster(npc, dmg, Vector3.up, 0f, caster, true);
            });
            Send(Fx.AizenKurohitsugiCode, npc.transform.position, new Quaternion(npc.netId, seconds, 0, 0));
            Plugin.Log.LogInfo("Kurohitsugi on " + npc.name + ".");
        }
        protected override bool OnFx(int code, Vector3 pos, Quaternion q)
        {
            if (code != Fx.AizenKurohitsugiCode) return false;
            Fx.PlaySound(CastSound, pos);
            // The netId travels as a float, so it is rounded back to a uint here.
            Fx.AizenKurohitsugi((uint)Mathf.RoundToInt(q.x), pos, q.y, Impact);
            return true;
        }
    }
}
