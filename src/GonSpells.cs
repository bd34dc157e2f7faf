/*
 * Five Gon spells run their gameplay only on the server inside OnSpellActivate, then broadcast a
 * coded effect whose numbers travel in the four Quaternion components. Each class's RPC override
 * unpacks those numbers on every client. GonAdultSpell records a timed Adult Form in
 * GonAdultState. Rock, Paper and Scissors read that state when they compute damage, so a cast made
 * inside the window hits harder, and Rock also gains reach and a larger crater.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Server-side end time of each pawn's Adult Form. Expired entries are not removed; the whole
    /// table is only wiped by Clear when a round starts or ends.
    /// </summary>
    internal static class GonAdultState
    {
        /// <summary>
        /// Makes Clear subscribe to the round events only once, so repeated casts do not stack
        /// handlers.
        /// </summary>
        private static bool hooked;
        private static readonly Dictionary<Pawn, float> Until = new Dictionary<Pawn, float>();

        public static void Set(Pawn p, float seconds)
        {
            if (p == null) return;
            // A recast replaces the end time instead of adding to it: with 20 s left, a 30 s
            // recast gives 30 s from now.
            Until[p] = Time.time + seconds;
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += Clear;
            RoundEvents.Ended += Clear;
        }

        private static void Clear()
        {
            Until.Clear();
        }

        public static bool Active(Pawn p)
        {
            // Expiry is checked lazily against Time.time, and a dead pawn counts as inactive even
            // before its time runs out.
            return p != null && !p.IsDead && Until.TryGetValue(p, out float end) && Time.time < end;
        }

        public static float Mult(Pawn p)
        {
            // Returns 1 outside the form, so callers can multiply unconditionally; inside it the
            // configured multiplier is held to 1–10.
            if (!Active(p)) return 1f;
            return Mathf.Clamp(Cfg.GonAdultDamageMultiplier.Value, 1f, 10f);
        }

        public static int Scale(int damage, Pawn p)
        {
            // Example: 30 damage with a 1.5 multiplier gives 45; outside the form the value passes
            // through unchanged.
            return Mathf.RoundToInt(damage * Mult(p));
        }
    }
    /// <summary>
    /// Delayed punch: a charge effect plays first, then the callback handed to FriezaKit.Later with
    /// the windup picks the impact point and blasts it.
    /// </summary>
    public class GonRockSpell : FriezaKitSpell
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients stop here and see the results only through the effect RPCs below.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // The caster and its identity are copied into locals so the callback uses the
                // cast-time values instead of reading the spell's fields later.
                Pawn me = casterPawn;
                NetworkIdentity caster = NetworkcasterIdentity;
                float windup = Mathf.Clamp(Cfg.GonRockWindup.Value, 0f, 3f);
                // x carries the windup and y the caster's netId, which the handler turns back into
                // a pawn with CasterFrom(rotation.y).
                Send(Fx.GonRockChargeCode, me.transform.position, new Quaternion(windup, me.netId, 0f, 0f));

                FriezaKit.Later(windup, () =>
                {
                    // The caster may have died or been destroyed during the windup, and then the
                    // punch is dropped.
                    if (me == null || me.IsDead) return;
                    // Adult Form is tested when the punch lands, not when it was cast.
                    bool adult = GonAdultState.Active(me);
                    PokeAim.Get(me, out Vector3 aimFrom, out Vector3 aimDir);
                    Vector3 fwd = FriezaKit.Flat(aimDir);
                    Vector3 from = me.transform.position + Vector3.up * 1.1f;
                    float reach = Mathf.Clamp(Cfg.GonRockReach.Value, 0.5f, 8f) * (adult ? 1.3f : 1f);
                    // The impact sits at Combat.FreeDistance plus 0.4 m, capped at reach: reach 4
                    // with a free distance of 2.1 gives 2.5.
                    float dist = Mathf.Min(reach,
                        Combat.FreeDistance(from, fwd, reach, 0.3f, me.transform) + 0.4f);
                    Vector3 impact = from + fwd * dist;

                    // Adult Form swaps in the separate crater radius setting instead of scaling
                    // the normal radius.
                    float radius = adult ? Mathf.Clamp(Cfg.GonAdultCraterRadius.Value, 1f, 15f) : Mathf.Clamp(Cfg.GonRockRadius.Value, 0.5f, 8f);
                    int hit = FriezaKit.Blast(caster, impact, radius,
                        GonAdultState.Scale(Mathf.Max(0, Cfg.GonRockEnemyDamage.Value), me),
                        GonAdultState.Scale(Mathf.Max(0, Cfg.GonRockPlayerDamage.Value), me),
                        GonAdultState.Scale(Mathf.Max(0, Cfg.GonRockPropDamage.Value), me),
                        Mathf.Max(0f, Cfg.GonRockForce.Value), 0.35f, true);

                    Vector3 ground = Combat.GroundBelow(impact, me.transform, 3f);
                    // The spell object can be destroyed during the windup; the damage above still
                    // applies, but the hit effect is then skipped.
                    if (this != null)
                        Send(Fx.GonRockHitCode, impact, new Quaternion(radius, adult ? 1f : 0f, ground.y, 0f));

                    Plugin.Log.LogInfo($"Rock hit {hit} thing(s){(adult ? " (Adult Form)" : "")}.");
                });
            }
            catch (Exception ex) { Plugin.Log.LogError("Rock failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int t = (int)effectType;
            if (t == Fx.GonRockChargeCode)
            {
                Fx.GonRockCharge(CasterFrom(rotation.y), rotation.x);
                Fx.PlaySound(spellData != null ? spellData.startEvent : default, position);
                return;
            }
            if (t == Fx.GonRockHitCode)
            {
                // rotation.y holds the Adult flag as 1 or 0, so it is tested against 0.5;
                // rotation.z is the ground height from GroundBelow.
                Fx.GonRockHit(position, rotation.x, rotation.y > 0.5f, rotation.z);
                PlayImpact(position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
    /// <summary>
    /// The target point is fixed at cast time, and damage lands after a travel time derived from
    /// distance and speed, matching the flight visual.
    /// </summary>
    public class GonPaperSpell : FriezaKitSpell
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Pawn pawn = casterPawn;
                NetworkIdentity caster = NetworkcasterIdentity;
                PokeAim.Get(pawn, out Vector3 from, out Vector3 aimDir);
                var hit = Combat.CastForTarget(caster, netIdentity, from, aimDir,
                    Mathf.Clamp(Cfg.GonPaperRange.Value, 3f, 100f), 0.5f);
                // On a miss the point is pulled 0.3 m back toward the caster along the aim.
                Vector3 center = hit.Found ? hit.Point : hit.Point - aimDir * 0.3f;
                Vector3 launch = PokeAim.WandTip(this, out Vector3 tip) ? tip : from;
                // Example: 20 m at speed 10 gives 2 s. The 0.05–8 s clamp keeps travel below 10,
                // which the packing in Send relies on.
                float travel = Mathf.Clamp(Vector3.Distance(launch, center) / Mathf.Clamp(Cfg.GonPaperSpeed.Value, 2f, 80f), 0.05f, 8f);
                float radius = Mathf.Clamp(Cfg.GonPaperRadius.Value, 0.5f, 12f);
                // Damage is scaled now, so Adult Form is judged at cast time even though the blast
                // comes later.
                int npcDmg = GonAdultState.Scale(Mathf.Max(0, Cfg.GonPaperEnemyDamage.Value), pawn),
                    playerDmg = GonAdultState.Scale(Mathf.Max(0, Cfg.GonPaperPlayerDamage.Value), pawn),
                    propDmg = GonAdultState.Scale(Mathf.Max(0, Cfg.GonPaperPropDamage.Value), pawn);

                NpcBehaviour target = hit.Npc;
                FriezaKit.Later(travel, () =>
                {
                    // The blast follows the aimed enemy if it is still alive and within 3 m
                    // (squared 9) of the planned point; otherwise it stays at the planned point.
                    Vector3 at = (target != null && !target.IsKilled && (target.CenterPosition - center).sqrMagnitude < 9f) ? target.CenterPosition : center;
                    FriezaKit.Blast(caster, at, radius, npcDmg, playerDmg, propDmg, 14f, 0.4f, true);
                });
                // w packs travel and radius together: radius 3.5 and travel 0.8 give 0.8 + 35 × 10
                // = 350.8.
                Send(Fx.GonPaperCode, center, new Quaternion(launch.x, launch.y, launch.z,
                    travel + Mathf.Round(radius * 10f) * 10f));
            }
            catch (Exception ex) { Plugin.Log.LogError("Paper failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.GonPaperCode)
            {
                // Unpacking 350.8 gives floor(35.08) = 35, the radius in tenths, and 350.8 − 350 =
                // 0.8 s of travel.
                float radius = Mathf.Floor(rotation.w / 10f);
                float travel = rotation.w - radius * 10f;
                Vector3 from = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                // radius / 10 turns tenths back into metres (35 becomes 3.5), with 0.5 as the
                // smallest visual size.
                FriezaKitShot.Fly(from, position, travel, Fx.GonAura, 0.5f, Mathf.Max(0.5f, radius / 10f));
                Fx.PlaySound(spellData != null ? spellData.startEvent : default, from);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
    /// <summary>
    /// An instant cut in front of the caster that damages and pushes everything in a forward cone,
    /// and can also stun enemies.
    /// </summary>
    public class GonScissorsSpell : FriezaKitSpell
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Pawn pawn = casterPawn;
                NetworkIdentity caster = NetworkcasterIdentity;
                PokeAim.Get(pawn, out Vector3 from, out Vector3 aimDir);
                Vector3 fwd = FriezaKit.Flat(aimDir);
                float reach = Mathf.Clamp(Cfg.GonScissorsReach.Value, 1f, 12f);
                Vector3 center = pawn.transform.position + Vector3.up * 1.1f;
                float stun = Mathf.Clamp(Cfg.GonScissorsStunSeconds.Value, 0f, 10f);
                int npcDmg = GonAdultState.Scale(Mathf.Max(0, Cfg.GonScissorsEnemyDamage.Value), pawn),
                    playerDmg = GonAdultState.Scale(Mathf.Max(0, Cfg.GonScissorsPlayerDamage.Value), pawn),
                    propDmg = GonAdultState.Scale(Mathf.Max(0, Cfg.GonScissorsPropDamage.Value), pawn);
                int cut = 0;
                // The sphere is centred half a reach ahead; the loop then trims it to the cone
                // measured from the caster's chest.
                foreach (var victim in Combat.GatherSphere(caster, center + fwd * reach * 0.5f, reach, Combat.BreakValuables))
                {
                    Vector3 toTarget = victim.Point - center;
                    toTarget.y = 0f;
                    // Height is ignored, so targets above or below are cut if their horizontal
                    // distance is within reach.
                    if (toTarget.sqrMagnitude > reach * reach) continue;
                    // Anything within 0.5 m (squared 0.25) is kept at any angle; farther targets
                    // must lie within 65° of forward, a 130° arc.
                    if (toTarget.sqrMagnitude > 0.25f && Vector3.Angle(fwd, toTarget) > 65f) continue;
                    if (Combat.BlockedByWall(center, victim.Point, pawn.transform, victim.Root)) continue;
                    // Cross(up, fwd) points to the caster's right, so victims are shoved right and
                    // half as much forward.
                    Vector3 push = (Vector3.Cross(Vector3.up, fwd) + fwd * 0.5f).normalized;
                    if (victim.Npc != null)
                    {
                        // Enemies are hit and held here; other victims go through Combat.Strike,
                        // counted only when it returns true.
                        FriezaKit.HitFresh(victim.Npc, npcDmg, push, 6f, true, caster);
                        if (stun > 0f) NpcHold.Add(victim.Npc, "GonScissors", stun);
                        cut++;
                    }
                    else if (Combat.Strike(victim, caster, push, npcDmg, playerDmg, propDmg, 6f)) cut++;
                }
                // fwd was flattened, so only its x and z are sent; the handler rebuilds it with y
                // = 0.
                Send(Fx.GonScissorsCode, center, new Quaternion(fwd.x, fwd.z, reach, pawn.netId));
                Plugin.Log.LogInfo($"Scissors cut {cut} thing(s).");
            }
            catch (Exception ex) { Plugin.Log.LogError("Scissors failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.GonScissorsCode)
            {
                Fx.GonScissors(position, new Vector3(rotation.x, 0f, rotation.y), rotation.z);
                PlayImpact(position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
    /// <summary>
    /// Keeps no server state: the server only broadcasts the caster and the duration.
    /// </summary>
    public class GonZetsuSpell : FriezaKitSpell
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float seconds = Mathf.Clamp(Cfg.GonZetsuSeconds.Value, 1f, 120f);
                Send(Fx.GonZetsuCode, casterPawn.transform.position, new Quaternion(casterPawn.netId, seconds, 0f, 0f));
            }
            catch (Exception ex) { Plugin.Log.LogError("Zetsu failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.GonZetsuCode)
            {
                Pawn pawn = CasterFrom(rotation.x);
                if (pawn == null) return;
                // Only the owning client applies the local hide, while every client plays the
                // visual.
                if (pawn.isLocalPlayer) LocalHide.Add(pawn, "GonZetsu", rotation.y);
                Fx.GonZetsu(pawn, rotation.y);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
    public class GonAdultSpell : FriezaKitSpell
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float seconds = Mathf.Clamp(Cfg.GonAdultSeconds.Value, 1f, 120f);
                // Only the server sets the state, which is where the other Gon spells compute
                // damage.
                GonAdultState.Set(casterPawn, seconds);
                // x, y, z and w carry the netId, the duration, the body scale (1–2.5) and the
                // speed factor (1–3).
                Send(Fx.GonAdultCode, casterPawn.transform.position, new Quaternion(casterPawn.netId, seconds,
                    Mathf.Clamp(Cfg.GonAdultScale.Value, 1f, 2.5f), Mathf.Clamp(Cfg.GonAdultSpeed.Value, 1f, 3f)));
                Plugin.Log.LogInfo($"Adult Form for {seconds:0}s.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Adult Form failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.GonAdultCode)
            {
                Pawn pawn = CasterFrom(rotation.x);
                if (pawn == null) return;
                // A scale at or near 1 skips resizing.
                if (rotation.z > 1.01f) PawnScaleFx.Apply(pawn, rotation.z, rotation.y);
                // The speed boost is applied only on the owning client, with w as the factor and y
                // as the duration.
                if (pawn.isLocalPlayer) SpeedBoost.Apply(pawn, "GonAdult", rotation.w, rotation.y);
                Fx.GonAdult(pawn, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.startEvent : default, position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
