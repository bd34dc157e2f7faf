/*
 * Performs a server-side dash: it finds a landing point along the flattened aim, cuts everything
 * inside a capsule running from chest height to that point, teleports the caster there and sends
 * one effect with the start point and the cut count. Destination pulls the stopping point back
 * from walls and from NPCs or players standing there, then moves it down to a floor when one is
 * found below. A dash shorter than 0.6 m refunds the charge and strikes nothing. A victim is
 * skipped when a wall stands between the blade's path and it; otherwise it is pushed forward and
 * out toward its own side of the path.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Yuta (Cursed Wand No. 8) – Cursed Katana: a dash that cuts everything along its path.</summary>
    /// <remarks>
    /// The caster dashes forward up to the configured distance, stopping short of walls and
    /// anyone standing in the way, and everything within the blade's width along the path is
    /// struck. With a wall right in front, the charge is given back.
    /// </remarks>
    public class YutaCursedKatanaSpell : Spell
    {
        /// <summary>
        /// Shared buffer for Occupied; overlaps past 32 colliders are not seen.
        /// </summary>
        private static readonly Collider[] Near = new Collider[32];

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate(); // plays ActionEvent ("Cast")
            if (!NetworkServer.active || casterPawn == null)
                return;
            try
            {
                Vector3 start = casterPawn.transform.position;
                Vector3 aimOrigin, aimDirection;
                PokeAim.Get(casterPawn, out aimOrigin, out aimDirection);
                Vector3 forward = DomainHelpers.Flat(aimDirection);
                Vector3 end = Destination(casterPawn.transform, start, forward,
                    Mathf.Clamp(Cfg.YutaKatanaDistance.Value, 1f, 30f));
                // 0.36 is 0.6 squared, so a move under 0.6 m counts as blocked by a wall.
                if ((end - start).sqrMagnitude < 0.36f)
                {
                    // Gives back at least one charge, never exceeding MaxCharges.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Cursed Katana: there's a wall right in front of you, charge returned.");
                    return;
                }

                float width = Mathf.Clamp(Cfg.YutaKatanaWidth.Value, 0.3f, 5f);
                Transform self = casterPawn.transform;
                Vector3 from = start + Vector3.up;
                float along = Mathf.Max(0f, Vector3.Dot(end - start, forward));
                float free = Combat.FreeDistance(from, forward, along + 1f, 0.05f, self);
                // The blade runs 0.8 m past the landing point but stops 0.1 m short of the first
                // wall, and is at least 0.3 m: along 8 with free 20 gives 8.8, with free 5 gives
                // 4.9.
                float length = Mathf.Max(0.3f, Mathf.Min(along + 0.8f, free - 0.1f));
                Vector3 to = from + forward * length;
                // The blade's far end follows the landing height, so a dash onto a step tilts it.
                to.y = end.y + 1f;
                Vector3 side = Vector3.Cross(Vector3.up, forward);

                int cut = 0;
                foreach (Combat.Victim victim in Combat.GatherCapsule(casterIdentity, from, to, width, Combat.BreakValuables))
                {
                    // Sight is tested from the blade's nearest point to the victim, not from the
                    // caster.
                    if (Combat.BlockedByWall(ClosestOnSegment(from, to, victim.Point), victim.Point, self, victim.Root))
                        continue;
                    // side is the caster's right; victims on that side are pushed right, the rest
                    // left.
                    float sign = Vector3.Dot(victim.Point - from, side) >= 0f ? 1f : -1f;
                    Vector3 push = (forward + side * (0.45f * sign) + Vector3.up * 0.2f).normalized;
                    // Only strikes that Strike reports as landing are counted.
                    if (Combat.Strike(victim, casterIdentity, push, Cfg.YutaKatanaEnemyDamage.Value,
                            Cfg.YutaKatanaPlayerDamage.Value, Cfg.YutaKatanaPropDamage.Value,
                            Mathf.Max(0f, Cfg.YutaKatanaForce.Value)))
                        cut++;
                }

                // The teleport comes after the cut, so the capsule is built from the original
                // start.
                casterPawn.SvTeleport(end, false, true);
                // The start goes in xyz and the cut count in w; the client reads w above 0.5 as
                // something cut.
                RpcPlayEffect((SpellEffectType)Fx.YutaKatanaCode, end, new Quaternion(start.x, start.y, start.z, cut));
                Plugin.Log.LogInfo(string.Format("Cursed Katana: {0:0.#}m dash, {1} thing(s) cut.",
                    Vector3.Distance(start, end), cut));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Cursed Katana failed: " + e);
            }
        }

        /// <summary>The point on the segment from <paramref name="a"/> to <paramref name="b"/> nearest to <paramref name="p"/>.</summary>
        private static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 segment = b - a;
            float lengthSq = segment.sqrMagnitude;
            // A near-zero segment would divide by almost zero, so its start is returned.
            if (lengthSq < 1e-06f)
                return a;
            // The projection is clamped to the segment's ends.
            return a + segment * Mathf.Clamp01(Vector3.Dot(p - a, segment) / lengthSq);
        }

        /// <summary>Where the dash ends: short of walls and of anyone standing there, on the floor.</summary>
        private static Vector3 Destination(Transform root, Vector3 start, Vector3 forward, float distance)
        {
            float reach = Combat.FreeDistance(start + Vector3.up, forward, distance, 0.3f, root);
            // A blocked sweep backs off 0.4 m from the hit: a wall at 5 m of a 10 m dash gives 4.6
            // m.
            if (reach < distance)
                reach = Mathf.Max(0f, reach - 0.4f);
            Vector3 end = start + forward * reach;
            // Up to 12 steps of 0.5 m, so at most 6 m back, while reach stays above 0.3 m and
            // someone stands at the spot.
            for (int tries = 0; tries < 12 && reach > 0.3f && Occupied(end + Vector3.up * 0.9f, root); tries++)
            {
                reach -= 0.5f;
                end = start + forward * Mathf.Max(0f, reach);
            }
            Vector3 above = end + Vector3.up;
            Vector3 floor = Combat.FloorBelow(above, root, 2.5f);
            // When FloorBelow hands back its own probe point, the unadjusted end is kept.
            return floor != above ? floor : end;
        }

        /// <summary>Whether an NPC or another player stands at <paramref name="at"/>.</summary>
        private static bool Occupied(Vector3 at, Transform self)
        {
            // A capsule of radius 0.3 spanning 0.4 to 1.4 m above the landing point, on all layers
            // and ignoring triggers.
            int count = Physics.OverlapCapsuleNonAlloc(at + Vector3.down * 0.5f, at + Vector3.up * 0.5f, 0.3f,
                Near, -1, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                Collider hit = Near[i];
                // The caster's own colliders are skipped.
                if (hit == null || hit.transform.IsChildOf(self))
                    continue;
                if (hit.GetComponentInParent<NpcBehaviour>() != null || hit.GetComponentInParent<Pawn>() != null)
                    return true;
            }
            return false;
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.YutaKatanaCode)
            {
                Pawn caster = casterIdentity != null ? casterIdentity.GetComponent<Pawn>() : null;
                Fx.YutaKatana(caster, new Vector3(rotation.x, rotation.y, rotation.z), position, rotation.w > 0.5f,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
