/*
 * Makes one sweep from half a metre above the caster. It gathers victims within reach, keeps those
 * inside a flat arc around the aim and not behind a wall, and strikes each one. NPCs that are
 * struck, alive and not protected are also held for the knockdown time. Show builds the sweep
 * visual on clients from the direction, reach and arc packed into the data quaternion.
 */
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Shifting Flow.  One cut through everything in front of you.
    /// </summary>
    public class MuichiroFlowSpell : SanjiKitSpell
    {
        private const int FlowCode = Fx.MuichiroFlowCode;

        protected override string Label => "Shifting Flow";

        protected override void Cast()
        {
            Vector3 from = casterPawn.transform.position + Vector3.up * 0.5f;
            Vector3 dir = SanjiKit.FlatAim(casterPawn);
            float reach = Mathf.Clamp(Cfg.MuichiroFlowReach.Value, 1f, 12f);
            float arc = Mathf.Clamp(Cfg.MuichiroFlowArc.Value, 20f, 360f);
            // Cosines are compared instead of angles: an arc of 120 gives cosHalf 0.5, so a victim
            // more than 60 degrees off the aim is skipped, while 360 gives -1 and skips nothing.
            float cosHalf = Mathf.Cos(arc * 0.5f * Mathf.Deg2Rad);
            float held = Mathf.Clamp(Cfg.MuichiroFlowKnockdownSeconds.Value, 0f, 10f);
            NetworkIdentity caster = NetworkcasterIdentity;
            int hits = 0;

            foreach (Combat.Victim v in Combat.GatherSphere(caster, from, reach, Combat.BreakValuables))
            {
                // Flat distance, or stairs decide what you hit.
                Vector3 off = v.Point - from;
                off.y = 0f;
                // A victim within about 0.45 m flat (0.2 squared) skips the arc test, so something
                // right at the caster is hit whatever the aim.
                if (off.sqrMagnitude > 0.2f && Vector3.Dot(off.normalized, dir) < cosHalf)
                {
                    continue;
                }

                if (Combat.BlockedByWall(from, v.Point, casterPawn.transform, v.Root))
                {
                    continue;
                }

                // At a flat squared distance up to 0.01 the offset is near zero, so the push
                // follows the aim instead.
                Vector3 outward = (SanjiKit.Flat(off.sqrMagnitude > 0.01f ? off : dir) + Vector3.up * 0.15f).normalized;
                if (Combat.Strike(v, caster, outward,
                    Mathf.Max(0, Cfg.MuichiroFlowEnemyDamage.Value),
                    Mathf.Max(0, Cfg.MuichiroFlowPlayerDamage.Value),
                    Mathf.Max(0, Cfg.MuichiroFlowPropDamage.Value),
                    Mathf.Clamp(Cfg.MuichiroFlowForce.Value, 0f, 60f)))
                {
                    hits += 1;
                    // The hold is applied only after a successful strike.
                    if (v.Npc != null && held > 0f && !v.Npc.IsKilled && !Combat.IsProtectedNpc(v.Npc))
                    {
                        // It is a knockdown, so it has to stay one for a bit.
                        NpcHold.Add(v.Npc, "MuichiroFlow", held);
                    }
                }
            }

            // Direction x and z go in x and y, the reach in z and the arc in w, matching what Show
            // unpacks.
            Send(FlowCode, from, new Quaternion(dir.x, dir.z, reach, arc));
            Plugin.Log.LogInfo(string.Format("Shifting Flow: {0} hit(s).", hits));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != FlowCode)
            {
                return false;
            }

            GameObject go = new GameObject("MOD_MuichiroFlowFx");
            MuichiroSweepFx fx = go.AddComponent<MuichiroSweepFx>();
            fx.Init(position, new Vector3(data.x, 0f, data.y), data.z, data.w);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }
}
