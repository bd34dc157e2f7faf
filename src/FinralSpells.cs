/*
 * Server-side gate spells and the effects they share. FinralGates packs a gate id, lifetime, kind
 * and yaw into the RpcPlayEffect Quaternion, and FinralSpellBase unpacks them on receivers to draw
 * or close gates by id. FinralCutSpell strikes the monster, player or prop under the crosshair and
 * opens a gate around it. FinralDropSpell holds a monster, opens a floor gate under it, then after
 * a delay warps it to a distant floor spot and opens a second gate there.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Shared gate effects and teleport helpers for the Finral spells.
    /// </summary>
    internal static class FinralGates
    {
        /// <summary>
        /// Gate kinds, sent as the Quaternion's z and rounded back on receipt.
        /// </summary>
        public const int Standing = 0;
        public const int Floor = 1;
        public const int Around = 2;

        public const int GateOpen = Fx.FinralGateOpenCode;
        public const int GateClose = Fx.FinralGateCloseCode;

        /// <summary>
        /// Ids fall in 1 to 7,999,999; below 2^24, so a float carries them exactly and rounding
        /// restores the same id.
        /// </summary>
        public static int NewId() => UnityEngine.Random.Range(1, 8000000);

        public static void Open(Spell spell, int id, Vector3 at, float seconds, int kind, float yaw)
        {
            try
            {
                // Packs id in x, lifetime seconds in y, kind in z and yaw in w, in the order the
                // receiver reads them back.
                spell.RpcPlayEffect((SpellEffectType)GateOpen, at,
                    new Quaternion(id, seconds, kind, yaw));
            }
            catch (Exception e) { Plugin.Log.LogWarning("Finral gate: " + e.Message); }
        }

        public static void Close(Spell spell, int id, Vector3 at)
        {
            try
            {
                if (spell != null)
                    spell.RpcPlayEffect((SpellEffectType)GateClose, at, new Quaternion(id, 0f, 0f, 0f));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Teleports a pawn to a floor near `to`, optionally spread out. Keeps `to`
        /// when no floor is found or a wall stands between `to` and the spread spot.
        /// </summary>
        public static void Send(Pawn p, Vector3 to, float spread)
        {
            if (p == null || p.IsDead || !NetworkServer.active)
                return;

            var dest = to;
            if (spread > 0f)
            {
                // Picks a random offset within `spread` on the flat plane, then accepts it only if
                // a floor is found within 1.2 and no wall stands between points one unit above
                // `to` and that floor.
                var o = UnityEngine.Random.insideUnitCircle * spread;
                if (Decoys.OnFloor(to + new Vector3(o.x, 0f, o.y), 1.2f, out var floor) &&
                    !Combat.BlockedByWall(to + Vector3.up, floor + Vector3.up, null, null))
                    dest = floor;
            }
            else if (Decoys.OnFloor(to, 1.5f, out var floor2))
                dest = floor2;

            p.SvTeleport(dest, false, false);
        }

        public static float Yaw(Vector3 dir)
        {
            dir = DomainHelpers.Flat(dir);
            // Returns degrees clockwise from +Z: +Z gives 0 and +X gives 90. A direction with no
            // flat part gives 0.
            return dir.sqrMagnitude < 0.0001f
                ? 0f
                : Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
        }
    }

    public abstract class FinralSpellBase : CharmySpellBase
    {
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            var code = (int)effectType;

            if (code == FinralGates.GateOpen)
            {
                // Ids and kinds were sent as floats and are rounded back to ints before drawing.
                Fx.FinralGate(Mathf.RoundToInt(rotation.x), position, rotation.y,
                    Mathf.RoundToInt(rotation.z), rotation.w);
                Sound(position, false);
                return;
            }

            if (code == FinralGates.GateClose)
            {
                // Closes the drawn gate with the matching id, whichever spell opened it.
                FinralGateFx.CloseId(Mathf.RoundToInt(rotation.x));
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    public class FinralCutSpell : FinralSpellBase
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;

            try
            {
                PokeAim.Get(casterPawn, out var from, out var dir);
                var caster = NetworkcasterIdentity;
                // Search range is clamped to 2–80 units, with 0.8 as the width argument.
                var target = Combat.CastForTarget(caster, netIdentity, from, dir,
                    Mathf.Clamp(Cfg.FinralCutRange.Value, 2f, 80f), 0.8f);
                Vector3 at;
                var hit = false;

                // Target priority: a live monster, then a player, then a prop; each branch sets
                // `at` to the struck thing's centre.
                if (target.Npc != null && !target.Npc.IsKilled)
                {
                    at = target.Npc.CenterPosition;
                    target.Npc.CollisionHitThisFrame = false;
                    Combat.HitNpc(target.Npc, Mathf.Max(0, Cfg.FinralCutEnemyDamage.Value),
                        dir, 2f, caster);
                    hit = true;
                }
                else if (target.Player != null)
                {
                    CharmyShared.Center(CharmyShared.IdOf(target, out _), out at);
                    var pawn = target.Player.GetComponentInParent<Pawn>();
                    var victim = new Combat.Victim { Player = target.Player, Point = at };
                    // Strikes from the pawn root when the player belongs to a pawn, otherwise from
                    // the player's own transform.
                    victim.Root = pawn != null ? pawn.transform : target.Player.transform;
                    Combat.Strike(victim, caster, dir,
                        0, Mathf.Max(0, Cfg.FinralCutPlayerDamage.Value), 0, 2f);
                    hit = true;
                }
                else
                {
                    var prop = target.Obstacle != null
                        ? target.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>()
                        : null;
                    // When the cast hit no prop directly, the nearest breakable within 0.8 of the
                    // hit point is used.
                    if (prop == null)
                        prop = Combat.NearestBreakable(target.Point, 0.8f, Combat.BreakValuables);
                    // Props already destroyed or held in an inventory are skipped, so the cut
                    // counts as a miss.
                    if (prop != null && !prop.isDestroyed && !prop.IsInInventory())
                    {
                        CharmyShared.Center(prop.netId, out at);
                        Combat.DamageProp(prop, Mathf.Max(0, Cfg.FinralCutPropDamage.Value), dir, caster);
                        hit = true;
                    }
                    else
                        at = target.Point;
                }

                if (!hit)
                {
                    Refund("Spatial Cut", "nothing to cut under the crosshair");
                    return;
                }

                // Open a gate around whatever was cut: monster, player or prop alike.
                FinralGates.Open(this, FinralGates.NewId(), at, 0.55f,
                    FinralGates.Around, FinralGates.Yaw(-dir));
            }
            catch (Exception e) { Plugin.Log.LogError("Spatial Cut failed: " + e); }
        }
    }

    public class FinralDropSpell : FinralSpellBase
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;

            try
            {
                Vector3 aimFrom, dir;
                PokeAim.Get(casterPawn, out aimFrom, out dir);
                var target = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, aimFrom, dir,
                    Mathf.Clamp(Cfg.FinralDropRange.Value, 2f, 80f), 1f);
                var npc = target.Npc;

                // Monsters that are protected or player-controlled are refused, with a refund.
                if (npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc) ||
                    Combat.IsPlayerControlled(npc))
                {
                    Refund("Drop Gate", "no monster that can be moved under the crosshair");
                    return;
                }

                var from = npc.transform.position;
                var minDistance = Mathf.Clamp(Cfg.FinralDropMinDistance.Value, 3f, 200f);
                // The maximum is clamped with the minimum as its floor, so the ring range is never
                // inverted.
                var maxDistance = Mathf.Clamp(Cfg.FinralDropMaxDistance.Value, minDistance, 300f);
                if (!FarSpot(from, minDistance, maxDistance, out var dest))
                {
                    Refund("Drop Gate", "no floor far enough away to drop it on");
                    return;
                }

                // Hold it in the gate first, then move it through to the far gate.
                var holdKey = HoldKeys.New("FinralDrop");
                // The hold lasts 1 s, longer than the 0.55 s before the warp, and is released
                // right after the warp.
                NpcHold.Add(npc, holdKey, 1f);
                FinralGates.Open(this, FinralGates.NewId(), from + Vector3.up * 0.04f, 1.30f,
                    FinralGates.Floor, 0f);
                var self = this;

                // If the monster dies or is removed within the delay, no warp or second gate
                // happens; the hold is still timed out by its 1 s length.
                CharmyLater.Run(0.55f, () =>
                {
                    if (npc == null || npc.IsKilled)
                        return;
                    CharmyShared.WarpNpc(npc, dest);
                    NpcHold.Release(npc, holdKey);
                    FinralGates.Open(self, FinralGates.NewId(), dest + Vector3.up * 0.04f,
                        1.00f, FinralGates.Floor, 0f);
                });

                // The logged distance is the planned one, computed before the delayed warp.
                Plugin.Log.LogInfo($"Drop Gate: {npc.name} sent {Vector3.Distance(from, dest):0}m away.");
            }
            catch (Exception e) { Plugin.Log.LogError("Drop Gate failed: " + e); }
        }

        private static bool FarSpot(Vector3 from, float min, float max, out Vector3 spot)
        {
            spot = from;
            // Try random spots in the ring around `from`, at three heights, and take the
            // first floor that is still far enough away.
            for (var i = 0; i < 24; i++)
            {
                // Each of 24 tries picks a random angle and distance in the ring, then tests
                // floors at 3 below, level and 3 above: at most 72 checks.
                var a = UnityEngine.Random.value * Mathf.PI * 2f;
                var d = UnityEngine.Random.Range(min, max);
                var q = from + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * d;
                for (var layer = -1; layer <= 1; layer++)
                {
                    if (Decoys.OnFloor(q + Vector3.up * layer * 3f, 6f, out var floor))
                    {
                        // The found floor may sit away from the sample, so it must still be at
                        // least 70% of the minimum away; for example, with a minimum of 10 the
                        // floor must be 7 or more.
                        if (MayuriKit.Flat(floor - from).magnitude >= min * 0.7f)
                        {
                            spot = floor;
                            return true;
                        }
                    }
                }
            }
            // On failure `spot` is left at `from`, and the caller refunds.
            return false;
        }
    }
}
