/*
 * Makes a single kick that gathers victims in a sphere, keeps those inside the aimed flat arc with
 * no wall in between, and strikes each one. NPCs that survive a successful strike and are not
 * protected are then held for the configured time. After the sweep, one effect code carries the
 * aim, reach and arc so Show can draw the kick.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// LEG STANCE — one kick sweeping an arc in front of the caster. Every
    /// enemy or player in the arc that no wall shields is struck, and the
    /// enemies that survive are held in place for a while.
    /// </summary>
    public class AkazaLegSpell : SanjiKitSpell
    {
        private const int AkazaLegChannel = Fx.AkazaLegCode;

        protected override string Label { get { return "Leg Stance"; } }

        protected override void Cast()
        {
            Vector3 origin = casterPawn.transform.position + Vector3.up * 0.4f;
            Vector3 forward = SanjiKit.FlatAim(casterPawn);
            float reach = Mathf.Clamp(Cfg.AkazaLegReach.Value, 1f, 12f);
            float arc = Mathf.Clamp(Cfg.AkazaLegArc.Value, 20f, 360f);
            // Cosine of the half-arc, used as a dot-product threshold. A 90° arc gives cos 45° ≈
            // 0.707, so targets more than 45° off the aim are skipped.
            float cosArc = Mathf.Cos(arc * 0.5f * Mathf.Deg2Rad);
            float down = Mathf.Clamp(Cfg.AkazaLegDownSeconds.Value, 0f, 10f);

            int hits = 0;
            foreach (Combat.Victim v in Combat.GatherSphere(NetworkcasterIdentity,
                origin, reach, false))
            {
                if (v.Npc == null && v.Player == null) continue;
                Vector3 to = v.Point - origin; to.y = 0f;
                // Arcs of 359° or more skip the angle test. Targets within √0.2 ≈ 0.45 m
                // horizontally are also kept regardless of angle, since their direction is
                // unreliable.
                if (arc < 359f && to.sqrMagnitude > 0.2f && Vector3.Dot(to.normalized, forward) < cosArc)
                    continue;
                if (Combat.BlockedByWall(origin, v.Point, casterPawn.transform, v.Root)) continue;
                // The push is the flat direction to the target, lifted by half a unit upward and
                // normalized. Very close targets use the aim direction instead.
                Vector3 dir = (SanjiKit.Flat(to.sqrMagnitude > 0.01f ? to : forward) + Vector3.up * 0.5f)
                    .normalized;
                if (Combat.Strike(v, NetworkcasterIdentity, dir,
                    Mathf.Max(0, Cfg.AkazaLegEnemyDamage.Value),
                    Mathf.Max(0, Cfg.AkazaLegPlayerDamage.Value), 0, 6f))
                {
                    hits++;
                    // The hold applies only after a strike that succeeded, and only to an NPC
                    // still alive and not protected.
                    if (v.Npc != null && down > 0f && !v.Npc.IsKilled && !Combat.IsProtectedNpc(v.Npc))
                        NpcHold.Add(v.Npc, "AkazaLeg", down);
                }
            }
            Send(AkazaLegChannel, origin,
                new Quaternion(forward.x, forward.z, reach, arc));
            Plugin.Log.LogInfo("Leg Stance: " + hits + " swept.");
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != AkazaLegChannel) return false;
            GameObject go = new GameObject("MOD_AkazaLegFx");
            AkazaKickFx fx = go.AddComponent<AkazaKickFx>();
            fx.Init(position, new Vector3(data.x, 0f, data.y), data.z, data.w);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }
}
