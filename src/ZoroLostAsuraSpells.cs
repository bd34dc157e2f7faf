/*
 * Two instant spells that act on the server and are drawn on clients from numeric effect codes.
 * Lost teleports the caster to a reachable floor spot at a configured distance, sometimes next to
 * loot, and refunds the charge if no spot is found. Asura repeatedly hits the nearest enemy, or
 * else the nearest breakable prop, within reach for a configured time. In each effect message the
 * quaternion is a four-float payload holding a position or direction plus the caster's netId,
 * which Show reads back.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    //   Lost   You vanish in a puff of game smoke and come back somewhere else.
    //          Near some loot, when there is any.
    //          (19904 = the two poofs)
    //
    //   Asura  A burst of hits on whatever gets near you, for a few seconds.
    //          (19905 = the wind-up / 19906 = each hit)

    // ---------------------------------------------------------------- 19904
    public class ZoroLostSpell : SanjiKitSpell
    {
        protected override string Label => "Lost";

        protected override void Cast()
        {
            Vector3 here = casterPawn.transform.position;
            // Max always exceeds min by at least 1 m: with min set to 10 and max set to 5, the
            // range becomes 10 to 11.
            float min = Mathf.Clamp(Cfg.ZoroLostMinDistance.Value, 2f, 200f), max = Mathf.Clamp(Cfg.ZoroLostMaxDistance.Value, min + 1f, 400f);

            Vector3 spot = here;
            // Prefer something with a price on it nearby.
            bool loot = UnityEngine.Random.value < Mathf.Clamp01(Cfg.ZoroLostLootChance.Value) && NearLoot(here, min, max, out spot);
            if (!loot && !Somewhere(here, min, max, out spot)) { Refund("couldn't find anywhere to wander off to"); return; }

            casterPawn.NotifyTeleported();
            // Sent from the old position before SvTeleport, with the destination in x, y, z and
            // the caster's netId in w.
            Send(Fx.ZoroLostCode, here, new Quaternion(spot.x, spot.y, spot.z, (float)casterPawn.netId));
            casterPawn.SvTeleport(spot, false, false);
            Plugin.Log.LogInfo($"Lost: wandered {Vector3.Distance(here, spot):0} m{(loot ? " (next to some loot)" : "")}.");
        }

        // A spot on the floor next to something valuable, between min and max away and reachable from here.
        private static bool NearLoot(Vector3 here, float min, float max, out Vector3 dest)
        {
            dest = here;
            List<Vector3> spots = new List<Vector3>();
            foreach (ValuableObject v in UnityEngine.Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None))
            {
                if (v == null || !v.gameObject.activeInHierarchy) continue;
                NetworkPuppetProp prop = v.GetComponent<NetworkPuppetProp>();
                if (prop != null && (prop.IsShopItem || prop.CurrentState.state != PropState.Idle)) continue;           // nothing for sale
                float d = Vector3.Distance(v.transform.position, here);
                if (d < min || d > max) continue;
                Vector3 spot;
                // A candidate must have floor within 2.5 m of the item, no locked door between
                // that spot and the item, and a route from the caster.
                if (!SanjiKit.FloorNear(v.transform.position, 2.5f, out spot)) continue;
                if (Combat.LockedDoorBetween(spot + Vector3.up, v.transform.position + Vector3.up * 0.3f)) continue;
                if (!Reachable(here, spot)) continue;
                spots.Add(spot);
            }
            if (spots.Count == 0) return false;
            dest = spots[UnityEngine.Random.Range(0, spots.Count)];
            return true;
        }

        private static bool Reachable(Vector3 here, Vector3 spot)
        {
            // Reachable means no locked door on the straight line at 1 m height and a non-null
            // path from TanjiroShared.Path.
            if (Combat.LockedDoorBetween(here + Vector3.up, spot + Vector3.up)) return false;
            return TanjiroShared.Path(here, spot) != null;
        }

        private static bool Somewhere(Vector3 here, float min, float max, out Vector3 dest)
        {
            dest = here;
            // Up to 24 tries: a random horizontal direction scaled to a distance in the range, a
            // vertical offset of up to 4 m, then the nearest floor within 6 m.
            for (int i = 0; i < 24; i++)
            {
                Vector2 dir = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(min, max);
                if (!SanjiKit.FloorNear(here + new Vector3(dir.x, UnityEngine.Random.Range(-4f, 4f), dir.y), 6f, out Vector3 spot)) continue;
                // Snapping to the floor can pull a spot back toward the caster, so spots under 80%
                // of min, for example under 8 m when min is 10, are rejected.
                if (Vector3.Distance(spot, here) < min * 0.8f) continue;
                if (Reachable(here, spot)) { dest = spot; return true; }
            }
            return false;
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != Fx.ZoroLostCode) return false;
            Vector3 dest = new Vector3(data.x, data.y, data.z);
            new GameObject("MOD_ZoroLostFx").AddComponent<ZoroLostFx>().Init(position, dest);
            Fx.GamePoof(position + Vector3.up, 1f);
            Fx.GamePoof(dest + Vector3.up, 1f);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // ---------------------------------------------------------------- 19905, 19906
    public class ZoroAsuraSpell : SanjiKitSpell
    {
        protected override string Label => "Asura";

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.ZoroAsuraSeconds.Value, 1f, 120f);
            float reach = Mathf.Clamp(Cfg.ZoroAsuraReach.Value, 1f, 20f);
            float every = Mathf.Clamp(Cfg.ZoroAsuraStrikeEvery.Value, 0.1f, 5f);

            NetworkIdentity caster = NetworkcasterIdentity;
            Pawn pawn = casterPawn;
            int strikes = 0;
            Send(Fx.ZoroAsuraCode, pawn.transform.position, new Quaternion((float)pawn.netId, seconds, 0, 0));          // data.y = seconds, for the wind-up
            // The callback returns false once the caster is gone or dead. The closing action logs
            // the count of enemy hits.
            SanjiKitRepeat.Run("ZoroAsura", 0.3f, every, seconds - 0.3f, k =>
            {
                if (pawn == null || pawn.IsDead) return false;
                Vector3 from = pawn.transform.position + Vector3.up;

                NpcBehaviour foe = Combat.NearestEnemy(from, reach, true, pawn.transform);
                // An enemy takes priority, and a prop is tried only when no enemy is in reach, so
                // each tick hits at most one target.
                if (foe != null && !foe.IsKilled)
                {
                    Vector3 to = SanjiKit.Flat((foe.CenterPosition) - from);
                    Combat.HitNpc(foe, Mathf.Max(0, Cfg.ZoroAsuraEnemyDamage.Value), to, 6f, caster);
                    strikes++;
                    // Carries the direction's x and z in x and y and the caster's netId in z,
                    // which Show uses to place the visual.
                    Send(Fx.ZoroAsuraStrikeCode, foe.CenterPosition, new Quaternion(to.x, to.z, (float)pawn.netId, 0));
                    return true;
                }
                NetworkPhysicsPropDestroy dent = Combat.NearestBreakable(from, reach, false);
                if (dent != null && !Combat.BlockedByWall(from, dent.transform.position, pawn.transform, dent.transform))
                {
                    Vector3 to = SanjiKit.Flat(dent.transform.position - from);
                    // Prop hits push along the direction times 4 and are not added to strikes.
                    Combat.DamageProp(dent, Mathf.Max(0, Cfg.ZoroAsuraPropDamage.Value), to * 4f, caster);
                    Send(Fx.ZoroAsuraStrikeCode, dent.transform.position, new Quaternion(to.x, to.z, (float)pawn.netId, 0));
                }
                return true;
            }, () => Plugin.Log.LogInfo($"Asura: {strikes} strike(s)."));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code == Fx.ZoroAsuraCode)
            {
                // When no caster matches the netId in data.x, the wind-up visual is skipped but
                // the sound still plays.
                Pawn who = CasterNamed(data.x);
                if (who != null) new GameObject("MOD_ZoroAsuraFx").AddComponent<ZoroAsuraFx>().Init(who, data.y);
                Fx.PlaySound(CastSound, position);
                return true;
            }
            if (code == Fx.ZoroAsuraStrikeCode)
            {
                Pawn who = CasterNamed(data.z);
                // Without a caster, the strike visual starts at the hit point itself instead of
                // 1.2 m above the caster.
                new GameObject("MOD_ZoroStrikeFx").AddComponent<ZoroStrikeFx>().Init(who != null ? who.transform.position + Vector3.up * 1.2f : position, position);
                Fx.PlaySound(Impact, position);
                return true;
            }
            return false;
        }
    }
}
