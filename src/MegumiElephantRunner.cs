/*
 * Plays out one elephant summon on the server as a short timeline. Init stores the caster, landing
 * point, size and yaw, and Update counts elapsed time. It crushes the area at 0.75 s, then sprays
 * at 1.65 s and destroys itself. Losing server status, losing the spell or any exception also
 * destroys the object, so the crush and the spray each happen at most once. Spray picks an aim,
 * hurts enemies in a cone and other objects along a capsule, then broadcasts through the spell.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;
using YAPYAP.Multiplayer;

namespace JujutsuWand {
    // ---------------------------------------------------------------- SUMMON ELEPHANT: THE RUNNER
    // The elephant lands after a beat and crushes what's under it, then sprays a jet of water
    // at the nearest enemy in front of it.
    internal class MegumiElephantRunner : MonoBehaviour {
        MegumiSummonElephantSpell spell; NetworkIdentity casterId; Vector3 floor;
        float size, yaw, t; bool landed;

        public void Init(MegumiSummonElephantSpell spell, NetworkIdentity casterId, Vector3 floor,
                         float size, float yaw) {
            this.spell = spell; this.casterId = casterId; this.floor = floor;
            this.size = size; this.yaw = yaw;
        }

        void Update() {
            if (!NetworkServer.active || spell == null) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            try {
                if (!landed && t >= 0.75f) {
                    landed = true;
                    // Crush reach scales with size but never drops below 0.7 of the clamped
                    // radius: radius 5 and size 0.5 give 5 × 0.7 = 3.5.
                    float reach = Mathf.Clamp(Cfg.MegumiElephantRadius.Value, 1f, 15f) * Mathf.Max(0.7f, size);
                    int crushed = Combat.SmashArea(casterId, floor, reach, Cfg.MegumiElephantEnemyDamage.Value,
                        Cfg.MegumiElephantPlayerDamage.Value, Cfg.MegumiElephantPropDamage.Value, 16f, 0.55f);
                    Plugin.Log.LogInfo("Summon Elephant crushed " + crushed + " thing(s).");
                }
                // If one long frame carries t past both marks, the crush above and the spray here
                // run in the same Update, crush first.
                if (landed && t >= 1.65f) { Spray(); Destroy(gameObject); }
            } catch (Exception e) {
                Plugin.Log.LogError("Summon Elephant failed: " + e);
                Destroy(gameObject);
            }
        }

        // Aim at the nearest visible enemy ahead, then soak everything in a narrow cone along that line.
        void Spray() {
            Vector3 facing = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            // For size 1 the mouth sits 1.4 m up and 2.2 m ahead of the floor point along the
            // facing.
            Vector3 mouth = floor + Vector3.up * 1.4f * size + facing * 2.2f * size;
            Vector3 aim = facing;
            NpcBehaviour target = null;
            float best = float.MaxValue;
            foreach (var npc in Combat.FindEnemies(floor, 12f)) {
                Vector3 to = npc.CenterPosition - mouth;
                // The angle is measured on the flattened offset and allows up to 100°, so targets
                // slightly behind the side still count; with no target, the jet goes straight
                // along the facing.
                if (Vector3.Angle(DomainHelpers.Flat(to), facing) > 100f) continue;
                if (Combat.BlockedByWall(mouth, npc.CenterPosition, null, npc.transform)) continue;
                float dist = to.sqrMagnitude;
                if (dist < best) { best = dist; target = npc; }
            }
            if (target != null) aim = (target.CenterPosition - mouth).normalized;

            float range = 10f;
            int dmg = Mathf.Max(0, Cfg.MegumiElephantSprayDamage.Value);
            float force = Mathf.Clamp(Cfg.MegumiElephantSprayForce.Value, 0f, 80f);
            int hits = 0;
            // Search one metre past the range, then keep only enemies within 10 m and 32° of the
            // aim.
            foreach (var npc in Combat.FindEnemies(mouth, range + 1f)) {
                Vector3 to = npc.CenterPosition - mouth;
                if (to.magnitude > range || Vector3.Angle(to, aim) > 32f) continue;
                if (Combat.BlockedByWall(mouth, npc.CenterPosition, null, npc.transform)) continue;
                Combat.HitNpc(npc, dmg, (aim + Vector3.up * 0.15f).normalized, force, casterId);
                hits++;
            }
            // The capsule has a 1.2 m radius and ends 9 m out; NPCs and players are skipped, so
            // this pass counts only other objects.
            foreach (Combat.Victim v in Combat.GatherCapsule(casterId, mouth, mouth + aim * (range - 1f), 1.2f, Combat.BreakValuables)) {
                if (v.Npc != null || v.Player != null) continue;
                if (Combat.Strike(v, casterId, (aim + Vector3.up * 0.2f).normalized, 0, 0, dmg, force * 0.6f)) hits++;
            }
            spell.SvSpray(floor, aim);
            Plugin.Log.LogInfo("Summon Elephant's water jet hit " + hits + " thing(s).");
        }
    }
}
