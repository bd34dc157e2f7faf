using System;
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Krillin: Disc Swarm. A volley of discs from roughly aim level, each fanned further from the central
    // line. The first discs are aimed straight at the monsters in reach (nearest first), the rest
    // are fanned into empty space - no wasted throws. Every disc goes through the shared Krillin launch.
    public class KrillinSwarmSpell : FriezaKitSpell
    {
        const int DiscFx = Fx.KrillinSwarmCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 o, d; PokeAim.Get(casterPawn, out o, out d);
                float range = Mathf.Clamp(Cfg.KrillinSwarmRange.Value, 3f, 100f);
                int discs = Mathf.Clamp(Cfg.KrillinSwarmDiscs.Value, 1, 12);

                // monsters worth aiming at: alive, not anyone's minion, reachable from here, nearest first
                List<NpcBehaviour> targets = new List<NpcBehaviour>();
                // Keeps only monsters that are alive, not player-controlled, and have no wall
                // between the aim origin and their centre.
                foreach (NpcBehaviour n in Combat.FindEnemies(casterPawn.transform.position, range))
                    if (n != null && !n.IsKilled && !Combat.IsPlayerControlled(n) &&
                        !Combat.BlockedByWall(o, n.CenterPosition, casterPawn.transform, n.transform)) targets.Add(n);
                Vector3 me = casterPawn.transform.position;
                // Sorts by squared distance from the caster's feet, nearest first, so disc i goes
                // to the i-th nearest. Targets beyond the disc count are never aimed at.
                targets.Sort((a, b) => (a.transform.position - me).sqrMagnitude.CompareTo((b.transform.position - me).sqrMagnitude));

                Vector3 side = Vector3.Cross(Vector3.up, FriezaKit.Flat(d)).normalized;
                Vector3 axis = o + d * 0.6f + Vector3.up * 0.4f;     // roughly aim level, slightly in front
                int fan = 0;
                for (int i = 0; i < discs; i++)
                {
                    // alternating sides, stepping further out: 0.4, -0.4, 0.65, -0.65...
                    float off = (i % 2 == 0 ? 1f : -1f) * (0.4f + 0.25f * (i / 2));
                    // The lateral offset is half of off: 0.2, -0.2, 0.325, -0.325 m and so on.
                    Vector3 from = axis + side * off * 0.5f;
                    Vector3 aim;
                    if (i < targets.Count) aim = (targets[i].CenterPosition - from).normalized;
                    else
                    {   // empty space: fan them out, alternating sides again
                        // fan counts only the untargeted discs, so the first spare disc always
                        // gets 8°. Later spare discs get -8°, 18°, -18°, 28°… Yawing around up
                        // keeps the aim's pitch.
                        float angle = (fan % 2 == 0 ? 1f : -1f) * (8f + 10f * (fan / 2));
                        fan++;
                        aim = Quaternion.AngleAxis(angle, Vector3.up) * d;
                    }
                    KrillinShared.Launch(this, NetworkcasterIdentity, casterPawn.transform, from, aim, range, DiscFx);
                }
                Plugin.Log.LogInfo(string.Format("Disc Swarm: {0} discs, {1} aimed at monsters.", discs, Mathf.Min(discs, targets.Count)));
            }
            catch (Exception e) { Plugin.Log.LogError("Disc Swarm failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == DiscFx)
            {
                Fx.KrillinDisc(new Vector3(rotation.x, rotation.y, rotation.z), position, rotation.w, 0.85f);   // thrower id in .w
                Fx.PlaySound(spellData != null ? spellData.startEvent : default(EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
