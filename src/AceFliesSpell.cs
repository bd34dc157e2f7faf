/*
 * Sends a volley of fire flies at monsters, on the server. It gathers the monsters within reach of
 * the caster's chest that no wall hides, and sorts them nearest first. Each fly then gets a
 * delayed hit and an effect message. If no monster is found, the cast is refunded. Each client's
 * PlayAce draws one fly per message, and only the first fly of a volley plays the sound.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Fire Flies: picks out the monsters in reach and in sight and sends a fire fly at each,
    // nearest first; with more flies than monsters the volley wraps round them again.
    public class AceFliesSpell : AceSpell
    {
        // ToF 20502 — one fire fly: monster, travel time, order along the volley, unused
        protected override bool PlayAce(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.AceFliesCode) return false;
            // z carries the fly's index in the volley, as a float, so it is rounded back to an
            // int.
            Fx.AceFirefly(OnePieceKit.NpcById(data.x), position, data.y, Mathf.RoundToInt(data.z));
            // Only index 0 is below 0.5, so a volley plays its sound once and not once per fly.
            if (data.z < 0.5f) Sound(position);
            return true;
        }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Reach and wall checks are measured from 1.2 above the feet, not from the ground.
                Vector3 me = casterPawn.transform.position + Vector3.up * 1.2f;
                float reach = Mathf.Clamp(Cfg.AceFliesReach.Value, 2, 60);
                List<NpcBehaviour> monsters = new List<NpcBehaviour>();
                foreach (NpcBehaviour npc in OnePieceKit.Monsters(me, reach))
                    // only monsters not hidden behind a wall
                    if (!Combat.BlockedByWall(me, npc.CenterPosition, casterPawn.transform, npc.transform)) monsters.Add(npc);
                if (monsters.Count == 0) { Refund("Fire Flies", "no monster in sight"); return; }
                // Squared distances keep the same order as true distances without a square root.
                // The sort uses transform positions, while the wall test uses CenterPosition.
                monsters.Sort(delegate(NpcBehaviour a, NpcBehaviour b)
                {
                    float da = (a.transform.position - me).sqrMagnitude, db = (b.transform.position - me).sqrMagnitude;
                    return da.CompareTo(db);
                });
                int flies = Mathf.Clamp(Cfg.AceFliesCount.Value, 1, 12);
                int dmg = Mathf.Max(0, Cfg.AceFliesEnemyDamage.Value);
                NetworkIdentity caster = this.NetworkcasterIdentity;
                for (int i = 0; i < flies; i++)
                {
                    // With more flies than monsters the index wraps. For example, 5 flies on 2
                    // monsters give the targets 0,1,0,1,0.
                    NpcBehaviour npc = monsters[i % monsters.Count];
                    // Each fly waits 0.6 s, plus 0.12 s per place in the volley, plus its flight
                    // time at 12 units per second. For example, the fly at i=2 with a monster 6
                    // away lands after 0.6+0.24+0.5 = 1.34 s.
                    float delay = 0.6f + i * 0.12f + Vector3.Distance(me, npc.CenterPosition) / 12f;
                    OnePieceLater.Run(delay, delegate()
                    {
                        // The monster may have died or been destroyed while the fly was in the
                        // air.
                        if (npc == null || npc.IsKilled) return;
                        OnePieceKit.Hit(npc, dmg, Vector3.up, 3f, caster, true);
                    });
                    Send(Fx.AceFliesCode, me, new Quaternion(npc.netId, delay, i, 0));
                }
                Plugin.Log.LogInfo("Fire Flies: " + flies + " fire flies after " + monsters.Count + " monster(s).");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Fire Flies failed: " + e); }
        }
    }
}
