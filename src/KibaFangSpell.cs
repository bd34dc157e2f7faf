/*
 * Handles a ground dash on the server. A cast while already drilling or fused is refunded.
 * Otherwise it casts along the aim for a monster or player, works out a ground end point short of
 * the target or of a wall, picks the side with more room, starts KibaFangRunner and broadcasts an
 * effect. The Quaternion carries the start in x, y, z and KibaTiming.Pack in w. Each client
 * unpacks it, only the caster's own client moves the pawn along the line, and everyone draws the
 * dash. SvHit sends a second effect with an impact point and direction.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Kiba's Training Grounds P1, Fang Over Fang: an instant dash along the ground toward the
    /// aimed monster or player, stopping short of it, or as far as the way is free. Without room,
    /// or while already drilling, the charge is returned.
    /// </summary>
    public class KibaFangSpell : Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                if (KibaFangRunner.IsDrilling(casterPawn) || KibaWolfRunner.IsWolf(casterPawn))
                {
                    GiveBack("you're already drilling");
                    return;
                }
                Transform self = casterPawn.transform;
                // The caster's height scale, clamped to 0.3–3, scales every offset below.
                float scale = Mathf.Clamp(self.lossyScale.y, 0.3f, 3f);
                PokeAim.Get(casterPawn, out Vector3 fromPoint, out Vector3 aimForward);
                float range = Mathf.Clamp(Cfg.KibaFangRange.Value, 3f, 40f);
                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity,
                    fromPoint, aimForward, range, 0.8f);
                Vector3 start = self.position;
                Vector3 end;
                string what;
                bool found = false;
                Vector3 target = hit.Point;
                // Default stopping radius for players and empty points.
                float targetRadius = 0.35f * scale;
                if (hit.Npc != null)
                {
                    found = true;
                    target = hit.Npc.CenterPosition;
                    Bounds bounds = Transmute.BoundsOf(hit.Npc.gameObject);
                    // A monster's radius is its larger horizontal bounds extent, clamped to
                    // 0.3–2.5 m.
                    targetRadius = Mathf.Clamp(Mathf.Max(bounds.extents.x, bounds.extents.z), 0.3f, 2.5f);
                    what = hit.Npc.name;
                }
                else if (hit.Player != null)
                {
                    Pawn victim = hit.Player.GetComponentInParent<Pawn>();
                    found = true;
                    // Players are aimed at about chest height, 0.9 m times their scale.
                    target = victim != null
                        ? victim.transform.position
                            + Vector3.up * 0.9f * Mathf.Clamp(victim.transform.lossyScale.y, 0.3f, 3f)
                        : hit.Point;
                    what = victim != null ? victim.PlayerName : "a player";
                }
                else
                {
                    what = "nothing";
                }

                if (found)
                {
                    // Stop just short of the target, or before a wall in between.
                    Vector3 dir = KibaTiming.FlatDir(target - start, aimForward);
                    // At 10 m flat distance, radius 0.5 and scale 1, the dash covers 10 − 0.5 −
                    // 0.55 = 8.95 m; if only 6 m is free, it stops at 5.7 m.
                    float dist = Mathf.Max(0f,
                        KibaTiming.Flat(target - start).magnitude - targetRadius - 0.55f * scale);
                    float free = Combat.FreeDistance(start + Vector3.up * 0.9f * scale, dir, dist, 0.3f, self);
                    if (free < dist) dist = Mathf.Max(0f, free - 0.3f);
                    Vector3 stop = start + dir * dist;
                    Vector3 ground = Combat.GroundBelow(stop + Vector3.up * 1f * scale, self, 4f);
                    // The end height is raised to at least 0.85 m below the target's center, so a
                    // lower ground hit does not drop the dash under the target.
                    end = new Vector3(stop.x, Mathf.Max(ground.y, target.y - 0.85f * scale), stop.z);
                }
                else
                {
                    // No target: run along the aim, ending 0.4 m short of a wall.
                    Vector3 dir = KibaTiming.FlatDir(aimForward, self.forward);
                    float free = Combat.FreeDistance(start + Vector3.up * 0.9f * scale, dir, range, 0.35f, self);
                    float dist = Mathf.Max(0f, free - 0.4f);
                    // A run shorter than 1.2 m is refunded instead of cast.
                    if (dist < 1.2f)
                    {
                        GiveBack("there's a wall right in front of you");
                        return;
                    }
                    end = Combat.GroundBelow(start + dir * dist + Vector3.up * 1f * scale, self, 4f);
                }

                float speed = Mathf.Clamp(Cfg.KibaFangSpeed.Value, 4f, 45f);
                // At 18 m/s a 9 m dash takes 0.5 s, kept within 0.15–3 s.
                float travel = Mathf.Clamp(Vector3.Distance(start, end) / speed, 0.15f, 3f);
                float grind = found ? KibaTiming.FangGrind : KibaTiming.FangShortGrind;
                Vector3 forward = KibaTiming.FlatDir(end - start, aimForward);
                Vector3 right = Vector3.Cross(Vector3.up, forward);
                float freeRight = Combat.FreeDistance(start + Vector3.up * 0.6f * scale, right, 1.5f * scale, 0.25f, self);
                float freeLeft = Combat.FreeDistance(start + Vector3.up * 0.6f * scale, -right, 1.5f * scale, 0.25f, self);
                // The hound peels toward the side with more free space; a tie goes right.
                float side = freeRight >= freeLeft ? 1f : -1f;
                KibaFangRunner.Begin(this, casterPawn, NetworkcasterIdentity, start, end, travel, grind, side);
                RpcPlayEffect((SpellEffectType)9701, end,
                    new Quaternion(start.x, start.y, start.z, KibaTiming.Pack(travel, found, side)));
                Plugin.Log.LogInfo($"Fang Over Fang at {what} ({Vector3.Distance(start, end):0.#}m).");
            }
            catch (Exception e) { Plugin.Log.LogError("Fang Over Fang failed: " + e); }
        }

        private void GiveBack(string why)
        {
            SetCurrentCharges(Mathf.Min(MaxCharges,
                currentCharges + Mathf.Max(1, spellData.chargePerCast)));
            Plugin.Log.LogInfo("Fang Over Fang: " + why + ", charge returned.");
        }

        public void SvHit(Vector3 at, Vector3 dir)
        {
            // The direction rides in x, y, z; w is unused.
            RpcPlayEffect((SpellEffectType)9702, at, new Quaternion(dir.x, dir.y, dir.z, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            if (kind == 9701)
            {
                Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // Reverses Pack: the sign gives the side and a magnitude of 50 or more means a
                // target was found.
                KibaTiming.Unpack(rotation.w, out float travel, out bool found, out float side);
                float grind = found ? KibaTiming.FangGrind : KibaTiming.FangShortGrind;
                Vector3 start = new Vector3(rotation.x, rotation.y, rotation.z);
                // Only the caster's own client moves the pawn along the line; every client draws
                // the effect.
                if (pawn != null && pawn.isLocalPlayer)
                    KibaDrillMove.BeginLine(pawn, position, travel, grind);
                Fx.KibaFang(pawn, start, position, travel, grind, side);
                return;
            }
            if (kind == 9702)
            {
                Fx.KibaDrillHit(position, new Vector3(rotation.x, rotation.y, rotation.z), 0.6f);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
