/*
 * Charge-and-dash spell. The server shields the caster for the charge time plus 0.8s, broadcasts a
 * charge effect, and calls Dive once the charge ends. Dive picks a flat forward direction and
 * measures the free distance ahead. It then steps back along that line until it finds floor with
 * no locked door in the way. It strikes everything in a capsule from eye height to the landing
 * spot, teleports the caster there and broadcasts the dive effect. Clients use the netId in the
 * RPC to find the pawn for the charge visual and trail.
 */
using System;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    public class LugiaSkySpell : Spell
    {
        const SpellEffectType LugiaSkyEffect = (SpellEffectType)Fx.LugiaSkyChargeCode;
        const SpellEffectType LugiaSkyDiveEffect = (SpellEffectType)Fx.LugiaSkyDiveCode;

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
                float charge = Mathf.Clamp(Cfg.LugiaSkyChargeSeconds.Value, 0f, 5f);
                var pawn = casterPawn;
                var caster = NetworkcasterIdentity;
                // The key is tied to the pawn's netId, so repeat casts by the same pawn reuse one
                // shield entry.
                var key = "LugiaSky#" + pawn.netId;
                PlayerShield.Add(pawn, key, charge + 0.8f);              // takes no hits while it climbs
                RpcPlayEffect(LugiaSkyEffect, pawn.transform.position,
                    new Quaternion(pawn.netId, charge, 0f, 0f));

                // Dive gets the pawn and identity from cast time and checks them again, since the
                // charge can outlast them.
                ToshiroKit.After(charge, () => Dive(pawn, caster));
            }
            catch (Exception e) { Plugin.Log.LogError("Sky Attack failed: " + e); }
        }

        void Dive(Pawn pawn, NetworkIdentity caster)
        {
            // The pawn may have died, or the server stopped, during the charge.
            if (pawn == null || pawn.IsDead || !NetworkServer.active) return;

            // Uses the aim direction, falling back to the body's facing. If aim flattens to
            // nothing (straight up or down), world forward is used.
            var aim = pawn.AimDirection.sqrMagnitude > 0.0001f ? pawn.AimDirection : pawn.transform.forward;
            var fwd = DomainHelpers.Flat(aim);
            if (fwd.sqrMagnitude < 0.0001f) fwd = Vector3.forward;
            fwd.Normalize();

            Vector3 start = pawn.transform.position;
            Vector3 eyes = start + Vector3.up;
            float want = Mathf.Clamp(Cfg.LugiaSkyDistance.Value, 2f, 50f);
            float free = Combat.FreeDistance(eyes, fwd, want, 0.4f, pawn.transform);
            // With a wanted 12 units and a wall at 8, reach is 7.4.
            float reach = Mathf.Max(0f, free - 0.6f);                // stop just short of the wall

            // Land on the floor at the end of a (maybe nudged-in) column.
            Vector3 land = start;
            // Tests 7.4, 6.65, 5.9 and so on, down to just above 0.5. If no spot passes, land
            // stays at start and no teleport happens.
            for (float u = reach; u > 0.5f; u -= 0.75f)
            {
                if (!Decoys.OnFloor(start + fwd * u, 1.5f, out var hit)) continue;
                if (Combat.LockedDoorBetween(eyes, hit + Vector3.up)) continue;
                land = hit;
                break;
            }

            float width = Mathf.Clamp(Cfg.LugiaSkyWidth.Value, 0.3f, 5f);
            int hits = 0;
            foreach (var v in Combat.GatherCapsule(caster, eyes, land + Vector3.up, width, Combat.BreakValuables))
            {
                if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;   // let a second body count
                var around = DomainHelpers.Flat(v.Point - eyes);
                // The push is forward, plus half the sideways offset from the line, plus a little
                // upward lift, then normalised.
                Vector3 push = fwd + (around.sqrMagnitude > 0.01f
                    ? Vector3.ProjectOnPlane(around, fwd).normalized * 0.5f : Vector3.zero) + Vector3.up * 0.3f;
                if (Combat.Strike(v, caster, push.normalized,
                        Cfg.LugiaSkyEnemyDamage.Value, Cfg.LugiaSkyPlayerDamage.Value,
                        Cfg.LugiaSkyPropDamage.Value, 14f))
                    hits++;
            }

            // Only moves the caster if the landing is more than 0.5 units away.
            if ((land - start).sqrMagnitude > 0.25f)
                pawn.SvTeleport(land + Vector3.up * 0.05f, false, false);

            // An RPC failure is swallowed so the damage already done and the log line still stand.
            try
            {
                RpcPlayEffect(LugiaSkyDiveEffect, land,
                    new Quaternion(start.x, start.y, start.z, pawn.netId));   // visual only; damage done
            }
            catch (Exception) { }

            Plugin.Log.LogInfo($"Sky Attack: dove {Vector3.Distance(start, land):0.#}m, hit {hits} thing(s).");
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == LugiaSkyEffect)
            {
                // Resolves the charging pawn from the netId sent in x.
                var target = Who.Named(rotation.x, ToshiroKit.Caster(this));
                Fx.LugiaSkyCharge(target, rotation.y);
                if (target != null)
                    new GameObject("MOD_LugiaHot").AddComponent<LugiaTrailFx>()
                        .Init(target, rotation.y + 0.6f, true);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default(EventReference), position);
                return;
            }
            if (effectType == LugiaSkyDiveEffect)
            {
                // The dive visual runs from the start point sent in x, y and z to the landing
                // point.
                Fx.LugiaSkyDive(new Vector3(rotation.x, rotation.y, rotation.z), position);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
