/*
 * Summons Sai's lions. The server picks monsters in a forward cone, sends one scroll effect, and
 * passes the targets, count and range to SaiLionRunner.Begin. SvLionLeaps and SvLionSplash turn
 * one lion's leap or landing into an effect sent through RpcPlayEffect, which every client unpacks
 * in the RPC override. SaiTiming holds shared timings and speeds, plus helpers for where the
 * scroll hangs in front of a pawn and how long a NavMesh walk between two points is. Each effect
 * carries its numbers in a Quaternion's four floats, so the sending and receiving code must agree
 * on the packing.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    /// <summary>
    /// Timings are in seconds and speeds in units per second. LionLeave and LionStagger also set
    /// the scroll's hit time in OnSpellActivate.
    /// </summary>
    internal static class SaiTiming
    {
        public const float LionLeave = 0.55f;
        public const float LionStagger = 0.18f;
        public const float LionJump = 0.35f;
        public const float SnakesLeave = 0.55f;
        public const float SnakeSpeed = 11f;
        public const float MiceLeave = 0.5f;
        public const float MouseSpeed = 9f;

        /// <summary>
        /// The scroll sits 0.95·k ahead along the flattened aim and 0.95·k up, where k is the
        /// pawn's height scale. yaw is that direction in degrees around Y, with 0 meaning +Z.
        /// </summary>
        public static Vector3 ScrollCenter(Pawn pawn, out float yaw)
        {
            PokeAim.Get(pawn, out Vector3 eye, out Vector3 aim);
            Vector3 dir = DomainHelpers.Flat(aim);
            yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            // The 0.2–3 clamp stops an odd-sized pawn from putting the scroll inside itself or far
            // away.
            float k = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            Vector3 center = pawn.transform.position + dir * 0.95f * k + Vector3.up * 0.95f * k;
            float clear = Combat.FreeDistance(pawn.transform.position + Vector3.up * 0.95f * k,
                dir, 0.95f * k, 0.15f, pawn.transform);
            // A wall closer than the scroll pulls the scroll back: with k = 1 and clear = 0.6 it
            // sits 0.4 ahead, and with clear = 0.3 it sits at the 0.3 minimum.
            if (clear < 0.95f * k)
                center = pawn.transform.position + dir * Mathf.Max(0.3f, clear - 0.2f) + Vector3.up * 0.95f * k;
            return center;
        }

        // NavMesh route length from one spot to another, for the run-up;
        // falls back to the straight line if no path can be made
        public static float WalkDistance(Vector3 from, Vector3 to, NavMeshPath path)
        {
            try
            {
                // The start may snap up to 3 units onto the NavMesh and the end up to 4. Any
                // failed step drops to the straight-line fallback.
                if (NavMesh.SamplePosition(from, out NavMeshHit fh, 3f, NavMesh.AllAreas)
                    && NavMesh.SamplePosition(to, out NavMeshHit th, 4f, NavMesh.AllAreas)
                    && NavMesh.CalculatePath(fh.position, th.position, NavMesh.AllAreas, path)
                    && path.status != NavMeshPathStatus.PathInvalid)
                {
                    Vector3[] corners = path.corners;
                    if (corners != null && corners.Length > 1)
                    {
                        float len = 0f;
                        // Corners (0,0,0), (3,0,0), (3,0,4) give 3 + 4 = 7.
                        for (int i = 1; i < corners.Length; i++)
                            len += Vector3.Distance(corners[i - 1], corners[i]);
                        // A partial path stops short, so the straight gap from its last corner to
                        // the real target is added.
                        if (path.status == NavMeshPathStatus.PathPartial)
                            len += Vector3.Distance(corners[corners.Length - 1], to);
                        return len;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            // The fallback is the straight line plus 30%: 5 units apart gives 6.5.
            return Vector3.Distance(from, to) * 1.3f;
        }
    }

    // ===================== Sai — Super Beasts Imitating Drawing =====================
    // Lions leave the scroll one after another and leap at the monsters in
    // front of the caster; the server runs the leaps and every client plays
    // what the server reports.

    public class SaiLionsSpell : Spell
    {
        private const int ScrollFx = 8601;
        private const int LionLeapFx = 8602;
        private const int LionSplashFx = 8603;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // spellData is filled from the store before base.Awake runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server picks targets and starts lions; clients act only through the effects
            // it sends.
            if (!NetworkServer.active) return;
            if (casterPawn == null) return;

            try
            {
                int count = Mathf.Clamp(Cfg.SaiLionsCount.Value, 1, 6);
                float range = Mathf.Clamp(Cfg.SaiLionsRange.Value, 3f, 80f);

                Vector3 center = SaiTiming.ScrollCenter(casterPawn, out float yaw);
                Vector3 forward = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
                Vector3 me = casterPawn.transform.position;

                // lions are forward-only from the scroll (a 150 degree cone),
                // and a wall between the scroll and the monster takes the mark
                List<NpcBehaviour> targets = new List<NpcBehaviour>();
                foreach (NpcBehaviour npc in Combat.FindEnemies(me, range))
                {
                    if (Combat.IsPlayerControlled(npc)) continue;
                    Vector3 to = npc.CenterPosition - me;
                    to.y = 0f;
                    // A 75° limit on either side of forward makes the 150° cone. A monster within
                    // 0.1 of the caster horizontally skips the angle test.
                    if (to.sqrMagnitude > 0.01f && Vector3.Angle(forward, to) > 75f) continue;
                    if (Combat.BlockedByWall(center, npc.CenterPosition, casterPawn.transform, npc.transform)) continue;
                    targets.Add(npc);
                }
                // Nearest-first order, measured from the caster's feet.
                targets.Sort((a, b) =>
                {
                    Vector3 da = a.CenterPosition - me;
                    return da.sqrMagnitude.CompareTo((b.CenterPosition - me).sqrMagnitude);
                });

                // This is when the last lion has left plus 0.2: three lions give 0.55 + 2·0.18 +
                // 0.2 = 1.11 s.
                float hitFx = SaiTiming.LionLeave + (count - 1) * SaiTiming.LionStagger + 0.2f;
                // The payload is x yaw, y 0, z hit time and w lion count.
                RpcPlayEffect((SpellEffectType)ScrollFx, center, new Quaternion(
                    yaw, 0f, hitFx, count));

                SaiLionRunner.Begin(this, NetworkcasterIdentity, casterPawn, center, yaw, targets, count, range);
                Plugin.Log.LogInfo($"Super Beasts: {count} lion(s), {targets.Count} monster(s) in front.");
            }
            catch (System.Exception e)
            {
                // Errors are logged and swallowed, so a failed cast sends nothing further.
                Plugin.Log.LogError("Super Beasts Imitating Drawing failed: " + e);
            }
        }


        // called by SaiLionRunner on the server when a lion lands;
        // every client runs one lion's leap using the landing spot as-is
        public void SvLionLeaps(int lionId, Vector3 start, Vector3 land, uint targetId, float speed)
        {
            // w packs the target and lion as targetId·16 + lion id's low 4 bits. For example,
            // target 7 and lion 3 give 115, which the client splits back into 3 and 7. Only the
            // landing spot's x and z are sent.
            RpcPlayEffect((SpellEffectType)LionLeapFx, start, new Quaternion(
                land.x, land.z, speed, targetId * 16f + (lionId & 15)));
        }

        public void SvLionSplash(int lionId, Vector3 at)
        {
            // Only the low 4 bits of the lion id are sent, so ids 3 and 19 look the same to
            // clients.
            RpcPlayEffect((SpellEffectType)LionSplashFx, at, new Quaternion(lionId & 15, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case ScrollFx:
                {
                    Fx.SaiScroll(position, rotation.x, Mathf.RoundToInt(rotation.y), rotation.z,
                        Mathf.RoundToInt(rotation.w));
                    break;
                }
                case LionLeapFx:
                {
                    int lionId = Mathf.RoundToInt(rotation.w);
                    // The landing height is rebuilt on each client by dropping to the floor from
                    // 0.2 above the leap's start height.
                    Vector3 land = Combat.FloorBelow(new Vector3(rotation.x, position.y + 0.2f, rotation.y), null, 4f);
                    // The speed is clamped to 2–60 here, on the receiving side.
                    Fx.SaiLion(lionId & 15, (uint)(lionId >> 4), position, land, Mathf.Clamp(rotation.z, 2f, 60f));
                    break;
                }
                case LionSplashFx:
                {
                    int lionId = Mathf.RoundToInt(rotation.x);
                    Vector3 at = position;
                    // With no spellData, a default EventReference is passed in place of the impact
                    // event.
                    Fx.SaiLionSplash(lionId, at, spellData != null ? spellData.impactEvent : new FMODUnity.EventReference());
                    break;
                }
                default:
                    // Any other effect code goes to the base Spell handling.
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    break;
            }
        }
    }
}
