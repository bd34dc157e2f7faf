/*
 * Hits every reachable monster around the caster once, pushes it away and holds it for the
 * configured stun time, then sends an effect message that Show plays on clients.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class MereoleonaRoarSpell : NoelleSpell
    {
        protected override string Label => "Leonine Roar";

        protected override void Cast()
        {
            Vector3 center = casterPawn.transform.position + Vector3.up * 1.2f;
            float radius = Mathf.Clamp(Cfg.MereoleonaRoarRadius.Value, 1f, 40f);
            float seconds = Mathf.Clamp(Cfg.MereoleonaRoarStunSeconds.Value, 0f, 30f);
            int stunned = 0;

            foreach (NpcBehaviour npc in Combat.FindEnemies(center, radius))
            {
                // Skips killed, friendly or wall-blocked monsters, with the wall check measured
                // from the caster's chest 1.2 units up.
                if (npc == null || npc.IsKilled || Combat.IsFriendlyNpc(npc) || Combat.BlockedByWall(center, npc.CenterPosition, casterPawn.transform, npc.transform)) continue;
                Vector3 away = NoelleKit.Flat(npc.transform.position - casterPawn.transform.position);
                Combat.HitNpc(npc, Mathf.Max(0, Cfg.MereoleonaRoarEnemyDamage.Value), away, 6f, NetworkcasterIdentity);
                // Protected monsters take the damage but aren't held, yet they still count toward
                // the logged total.
                if (seconds > 0f && !Combat.IsProtectedNpc(npc)) NpcHold.Add(npc, "MereoleonaRoar", seconds);
                stunned++;
            }

            Vector3 start, aimed;
            PokeAim.Get(casterPawn, out start, out aimed);
            // Show reads back only the aim's x and z and the radius.
            Send(Fx.MereoleonaRoarCode, center, new Quaternion(aimed.x, aimed.z, radius, casterPawn.netId));
            Plugin.Log.LogInfo($"Leonine Roar stunned {stunned} monster(s).");
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.MereoleonaRoarCode) return false;
            new GameObject("MOD_MereoleonaRoarFx").AddComponent<MereoleonaRoarFx>().Init(position, new Vector3(data.x, 0f, data.y), data.z);
            Fx.PlaySound(CastSound, position);
            Fx.PlaySound(Impact, position);
            return true;
        }
    }
}
