/*
 * Server-side casts for four Yuta spells, each sending its parameters to clients through
 * RpcPlayEffect with values packed into a Quaternion. Cursed Katana dashes the caster along the
 * flattened aim and hits everything in a capsule along the path. It gives the charge back when a
 * wall leaves no room. Dash and Reverse Cursed Technique send a speed and stamina boost to the
 * caster's client or heal nearby players. Come Rika starts a YutaRikaGuard and exposes the strike,
 * visit and dismiss calls that the guard drives.
 */
using UnityEngine;
using Mirror;
using BepInEx.Logging;
using YAPYAP;
using System.Linq;

namespace JujutsuWand
{
    public class YutaCursedKatanaSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }
        /// <summary>
        /// Shared overlap buffer for Occupied. Colliders beyond 32 in one query are not seen.
        /// </summary>
        private static readonly Collider[] Near = new Collider[32];

        protected override void Awake()
        {
            // Falls back to the store when no spell data was assigned before Awake, which needs
            // it.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 origin = casterPawn.transform.position;
                Vector3 aimPoint;
                Vector3 aim;
                PokeAim.Get(casterPawn, out aimPoint, out aim);
                Vector3 forward = DomainHelpers.Flat(aim);
                Vector3 destination = Destination(casterPawn.transform, origin, forward, Mathf.Clamp(Cfg.YutaKatanaDistance.Value, 1f, 30f));
                // 0.36 is 0.6 squared, so any dash shorter than 0.6 m is cancelled. The charge is
                // refunded, adding at least one and capping at MaxCharges.
                if ((destination - origin).sqrMagnitude < 0.36f)
                {
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Cursed Katana: there's a wall right in front of you, charge returned.");
                    return;
                }
                float width = Mathf.Clamp(Cfg.YutaKatanaWidth.Value, 0.3f, 5f);
                Transform skip = casterPawn.transform;
                Vector3 eye = origin + Vector3.up;
                // Only the part of the dash along the aim counts; it is never negative.
                float reach = Mathf.Max(0f, Vector3.Dot(destination - origin, forward));
                float head = Combat.FreeDistance(eye, forward, reach + 1f, 0.05f, skip);
                // The blade runs 0.8 m past the landing spot, stops 0.1 m short of any wall, and
                // is at least 0.3 m long. Example: reach 10 and head 11 give min(10.8, 10.9) =
                // 10.8.
                float length = Mathf.Max(0.3f, Mathf.Min(reach + 0.8f, head - 0.1f));
                Vector3 end = eye + forward * length;
                // The blade end follows the landing height, so a dash onto a step or slope cuts
                // along it.
                end.y = destination.y + 1f;
                // Cross(up, forward) points to the caster's right. Each victim is knocked forward
                // and outward to its own side, with a little lift.
                Vector3 side = Vector3.Cross(Vector3.up, forward);
                int hits = 0;
                foreach (Combat.Victim v in Combat.GatherCapsule(casterIdentity, eye, end, width, Combat.BreakValuables))
                {
                    Vector3 closest = ClosestOnSegment(eye, end, v.Point);
                    // Hits are tested from the nearest point on the blade, so a victim behind
                    // cover beside the path is spared.
                    if (Combat.BlockedByWall(closest, v.Point, skip, v.Root)) continue;
                    float sign = Vector3.Dot(v.Point - eye, side) >= 0f ? 1f : -1f;
                    Vector3 dir = forward + side * (0.45f * sign) + Vector3.up * 0.2f;
                    if (Combat.Strike(v, casterIdentity, dir.normalized,
                        Cfg.YutaKatanaEnemyDamage.Value, Cfg.YutaKatanaPlayerDamage.Value,
                        Cfg.YutaKatanaPropDamage.Value, Mathf.Max(0f, Cfg.YutaKatanaForce.Value))) hits++;
                }
                // come where they aimed: straight along the caster's view to where it struck something
                casterPawn.SvTeleport(destination, false, true);
                // The Quaternion carries the dash origin in xyz and the hit count in w, which the
                // effect handler reads back.
                RpcPlayEffect(YutaEffect.Katana, destination, new Quaternion(origin.x, origin.y, origin.z, hits));
                Plugin.Log.LogInfo("Cursed Katana: " + Vector3.Distance(origin, destination).ToString("0.#") + "m dash, " + hits + " thing(s) cut.");
            }
            catch (System.Exception ex) { Plugin.Log.LogError("Cursed Katana failed: " + ex); }
        }

        private static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float lenSq = ab.sqrMagnitude;
            if (lenSq < 0.000001f) return a;
            // Projects p onto the segment and clamps it to the ends. Example: a (0,0,0), b
            // (10,0,0), p (12,3,0) gives t 1.2, clamped to 1, which is b. A zero-length segment
            // returns a.
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / lenSq);
        }

        // the depth of what's in front, from the eyes; never out past it, and out of a block resolved to its true surface
        private static Vector3 Destination(Transform root, Vector3 start, Vector3 forward, float distance)
        {
            float free = Combat.FreeDistance(start + Vector3.up, forward, distance, 0.3f, root);
            // When a wall is hit, the spot backs off 0.4 m so the caster does not land inside it.
            if (free < distance) free = Mathf.Max(0f, free - 0.4f);
            Vector3 spot = start + forward * free;
            // Steps back 0.5 m, up to 12 times, while an NPC or player stands at the spot, but not
            // past 0.3 m from the start.
            for (int i = 0; i < 12 && free > 0.3f && Occupied(spot + Vector3.up * 0.9f, root); i++, free -= 0.5f, spot = start + forward * Mathf.Max(0f, free)) { }
            Vector3 chest = spot + Vector3.up;
            Vector3 floor = Combat.FloorBelow(chest, root, 2.5f);
            // If FloorBelow hands back the probe point itself, the unsnapped spot is used instead.
            return floor == chest ? spot : floor;
        }

        private static bool Occupied(Vector3 at, Transform self)
        {
            // Checks a 1 m capsule of radius 0.3 on all layers and ignores triggers.
            int n = Physics.OverlapCapsuleNonAlloc(at + Vector3.down * 0.5f, at + Vector3.up * 0.5f, 0.3f, Near, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                Collider col = Near[i];
                if (col == null || col.transform.IsChildOf(self)) continue;
                // Only creatures block a landing spot. Walls and the caster's own colliders do
                // not.
                if (col.GetComponentInParent<NpcBehaviour>() != null || col.GetComponentInParent<Pawn>() != null) return true;
            }
            return false;
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == YutaEffect.Katana)
            {
                Pawn owner = casterIdentity != null ? casterIdentity.GetComponent<Pawn>() : null;
                Vector3 from = new Vector3(rotation.x, rotation.y, rotation.z);
                // w holds the hit count, so above 0.5 means at least one thing was cut.
                bool hit = rotation.w > 0.5f;
                Fx.YutaKatana(owner, from, position, hit, spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    public class YutaDashSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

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
                float duration = Mathf.Clamp(Cfg.YutaDashDuration.Value, 1f, 300f);
                float speed = Mathf.Clamp(Cfg.YutaDashSpeed.Value, 1f, 6f);
                // Duration goes in x and speed in y. The handler passes y as the speed argument
                // and x as the duration.
                RpcPlayEffect(YutaEffect.Dash, casterPawn.transform.position, new Quaternion(duration, speed, 0f, 0f));
                Plugin.Log.LogInfo("Dash: x" + speed.ToString("0.#") + " speed for " + duration.ToString("0") + "s.");
            }
            catch (System.Exception ex) { Plugin.Log.LogError("Dash failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == YutaEffect.Dash)
            {
                Pawn caster = casterIdentity != null ? casterIdentity.GetComponent<Pawn>() : null;
                if (caster != null)
                {
                    // Boosts are applied only on the caster's own client, while every client plays
                    // the visual.
                    if (caster.isLocalPlayer)
                    {
                        SpeedBoost.Apply(caster, "YutaDash", rotation.y, rotation.x);
                        StaminaBoost.Apply(caster, rotation.x);
                    }
                    Fx.YutaDash(caster, rotation.x);
                }
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    public class YutaReverseCursedSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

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
                float radius = Mathf.Clamp(Cfg.YutaReverseRadius.Value, 1f, 100f);
                bool fullHeal = Cfg.YutaReverseFullHeal.Value;
                // Used only when full heal is off, and at least 1.
                int amount = Mathf.Max(1, Cfg.YutaReverseHealth.Value);
                Vector3 origin = casterPawn.transform.position;
                int healed = 0;
                foreach (Pawn target in ShadowHelpers.Players())
                {
                    if (target == null || target.IsDead || target.Hurtbox == null) continue;
                    // Compares squared 3D distances, so height counts toward the radius.
                    if ((target.transform.position - origin).sqrMagnitude > radius * radius) continue;
                    PawnHurtbox box = target.Hurtbox;
                    if (box.Health < box.MaxHealth)
                        box.SvApplyHeal(fullHeal ? box.MaxHealth : amount);
                    // Counts every living player in range with a hurtbox, whether or not they
                    // needed healing.
                    healed++;
                }
                RpcPlayEffect(YutaEffect.Reverse, origin, new Quaternion(radius, 0f, 0f, 0f));
                Plugin.Log.LogInfo("Reverse Cursed Technique reached " + healed + " player(s).");
            }
            catch (System.Exception ex) { Plugin.Log.LogError("Reverse Cursed Technique failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == YutaEffect.Reverse)
            {
                Fx.YutaReverse(position, rotation.x);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    public class YutaComeRikaSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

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
                float duration = Mathf.Clamp(Cfg.YutaRikaDuration.Value, 5f, 1800f);
                // The guard starts before the summon effect, so a recast refreshes the timer even
                // if the effect fails.
                YutaRikaGuard.Begin(this, casterPawn, casterIdentity, duration);
                float scale = Mathf.Clamp(Cfg.YutaRikaScale.Value, 0.3f, 3f);
                RpcPlayEffect(YutaEffect.RikaSummon, casterPawn.transform.position, new Quaternion(duration, scale, 0f, 0f));
                Plugin.Log.LogInfo("Rika (Yuta Wand) summoned for " + duration.ToString("0") + "s.");
            }
            catch (System.Exception ex) { Plugin.Log.LogError("Come Rika (Yuta Wand) failed: " + ex); }
        }

        public void SvStrike(NpcBehaviour npc, Pawn owner, NetworkIdentity ownerId)
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled) return;
            Vector3 at = npc.CenterPosition;
            // Knockback points away from the owner on the ground plane, or along world forward
            // without an owner, with a quarter-unit lift.
            Vector3 away = owner != null ? DomainHelpers.Flat(at - owner.transform.position) : Vector3.forward;
            Combat.HitNpc(npc, Mathf.Max(0, Cfg.YutaRikaStrikeDamage.Value), (away + Vector3.up * 0.25f).normalized, 8f, ownerId);
            // Also breaks props within 1.8 m of the struck enemy.
            Combat.SmashObjects(ownerId, at, 1.8f, Mathf.Max(0, Cfg.YutaRikaPropDamage.Value), 8f);
            RpcPlayEffect(YutaEffect.RikaStrike, at, Quaternion.identity);
        }

        public void SvStrikeObject(NetworkPhysicsPropDestroy prop, NetworkIdentity ownerId)
        {
            if (!NetworkServer.active || prop == null) return;
            Vector3 at = Transmute.BoundsOf(prop.gameObject).center;
            Combat.SmashObjects(ownerId, at, 1.2f, Mathf.Max(0, Cfg.YutaRikaPropDamage.Value), 8f, false);
            RpcPlayEffect(YutaEffect.RikaStrike, at, Quaternion.identity);
        }

        public void SvVisit(Vector3 at, float seconds)
        {
            if (!NetworkServer.active) return;
            RpcPlayEffect(YutaEffect.RikaVisit, at, new Quaternion(seconds, 0f, 0f, 0f));
        }

        /// <summary>
        /// Has no server check of its own; YutaRikaGuard calls it only while the server is active.
        /// </summary>
        public void SvDismiss()
        {
            RpcPlayEffect(YutaEffect.RikaDismiss, transform.position, Quaternion.identity);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == YutaEffect.RikaSummon)
            {
                Fx.RikaSummon(this, casterIdentity != null ? casterIdentity.transform : null, rotation.x, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.customEvent : default(FMODUnity.EventReference), position);
                return;
            }
            if (effectType == YutaEffect.RikaStrike)
            {
                Fx.RikaStrike(this, position, spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                return;
            }
            if (effectType == YutaEffect.RikaVisit)
            {
                Fx.YutaRikaVisit(this, position, rotation.x);
                return;
            }
            if (effectType == YutaEffect.RikaDismiss)
            {
                Fx.RikaDismiss(this);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
