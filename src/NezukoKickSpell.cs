using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Jujutsu Sensei: Exploding Blood — spits her blood at the target, where it
    /// detonates and burns whatever it splashed; Demon Kick — throws her leg at everything around
    /// her, sending it flying; Shrink — makes her own body small and light, and snaps back; Purifying
    /// Flame — lets a friend borrow her flame, healing them and quickening them; Awakened Form —
    /// sheds the restraint, worth more power and less to hurt her, and burns what is around her.
    /// </summary>
    public class NezukoKickSpell : DemonSlayerSpell
    {
        private const int Code = Fx.NezukoKickCode;

        protected override string Label { get { return "Demon Kick"; } }

        protected override void Cast()
        {
            PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 forward);
            Vector3 dir = DemonSlayerKit.Flat(forward);
            float reach = Mathf.Clamp(Cfg.NezukoKickReach.Value, 1f, 10f);
            // The sphere sits 1m up and 0.6×reach ahead, with radius 0.6×reach. With reach 5 it
            // spans from the caster to 6m ahead.
            Vector3 center = casterPawn.transform.position + Vector3.up * 1f + dir * reach * 0.6f;
            // Victims are pushed along the flat facing, tilted up by 0.45 before normalising.
            Vector3 outward = (dir + Vector3.up * 0.45f).normalized;
            float force = Mathf.Clamp(Cfg.NezukoKickForce.Value, 0f, 200f);
            float stun = Mathf.Clamp(Cfg.NezukoKickStunSeconds.Value, 0f, 20f);
            int across = 0;
            foreach (Combat.Victim v in Combat.GatherSphere(NetworkcasterIdentity, center, reach * 0.6f, Combat.BreakValuables))
            {
                // Line of sight is checked from 1m above the caster's feet. Anything behind a wall
                // is skipped entirely, stun included.
                if (Combat.BlockedByWall(casterPawn.transform.position + Vector3.up, v.Point,
                    casterPawn.transform, v.Root)) { continue; }
                if (Combat.Strike(v, NetworkcasterIdentity, outward,
                    Mathf.Max(0, Cfg.NezukoKickEnemyDamage.Value), Mathf.Max(0, Cfg.NezukoKickPlayerDamage.Value),
                    Mathf.Max(0, Cfg.NezukoKickPropDamage.Value), force)) { across++; }
                // The stun does not depend on whether Strike reported a hit. Protected NPCs and a
                // stun of 0 are skipped.
                if (v.Npc != null && stun > 0f && !v.Npc.IsKilled && !Combat.IsProtectedNpc(v.Npc))
                {
                    NpcHold.Add(v.Npc, "NezukoKick", stun);
                }
            }
            // Carrier: the flat direction as x and z, then reach, then the caster netId. Show
            // rebuilds the direction with y set to 0.
            Send(Code, center, new Quaternion(dir.x, dir.z, reach, casterPawn.netId));
            Plugin.Log.LogInfo($"Demon Kick hit {across} thing(s).");
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Code) { return false; }
            NezukoFx.Kick(position, new Vector3(data.x, 0f, data.y), data.z, Impact);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }
}
