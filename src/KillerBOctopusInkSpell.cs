/*
 * Server-side cast of a cone-shaped ink spray plus client-side dispatch of its visuals. The cast
 * clamps its config and takes the aim from PokeAim, flattened onto the ground plane. It then picks
 * a floor point beside the caster for the spray effect. Each enemy that passes the cone and wall
 * tests goes to KillerBInkServer and gets a hit effect. With friendly fire on, players go through
 * the same tests but only get the effect. The total hit count decides whether FreeRecast keeps the
 * charge.
 */
using System;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using FMODUnity;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Octopus Ink. One instant cast: a cone spray in the caster's aim direction. Every enemy in range,
    /// inside the cone and not shielded by a wall is blinded and slowed by KillerBInkServer (server side).
    /// With friendly fire on, players in the spray are marked too. If nobody is hit the charge is returned.
    /// </summary>
    public class KillerBOctopusInkSpell : Spell
    {
        private const int InkEffect = Fx.KillerBInkCode;
        private const int InkHitEffect = Fx.KillerBInkHitCode;
        private const int InkHitPlayerEffect = Fx.KillerBInkPlayerCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        private readonly FreeRecast free = new FreeRecast();

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            free.Restore(this);
        }

        public override void OnSpellActivate()
        {
            free.Save(this);
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Pawn caster = casterPawn;
                // Each setting is clamped, e.g. a range of 50 becomes 30 and a cone of 5 becomes
                // 10.
                float range = Mathf.Clamp(Cfg.KillerBInkRange.Value, 2f, 30f);
                float cone = Mathf.Clamp(Cfg.KillerBInkConeAngle.Value, 10f, 170f);
                float seconds = Mathf.Clamp(Cfg.KillerBInkBlindSeconds.Value, 0.5f, 60f);
                float slow = Mathf.Clamp(Cfg.KillerBInkSlow.Value, 0.05f, 1f);
                Transform eyes = caster.transform;
                // s scales every offset below to the caster's size, held between 0.3 and 3.
                float s = Mathf.Clamp(eyes.lossyScale.y, 0.3f, 3f);
                Vector3 p;
                Vector3 fwd;
                // Only the second out value is used as the aim; hit is reused further down as a
                // scratch vector.
                PokeAim.Get(caster, out Vector3 hit, out p);
                fwd = DomainHelpers.Flat(p);
                // When the aim is close to vertical its flat part is nearly zero, so the caster's
                // facing is used instead.
                if (fwd.sqrMagnitude < 0.0001f) fwd = DomainHelpers.Flat(eyes.forward);
                fwd.Normalize();
                Vector3 side = Vector3.Cross(Vector3.up, fwd);
                Vector3 eye = eyes.position;
                // Probes 1.3 s of free space along side at 1 s height. If at least 1.1 s is clear
                // the spray point goes that way, otherwise to the opposite side.
                float left = Combat.FreeDistance(eye + Vector3.up * 1f * s, side,
                    1.3f * s, 0.2f, eyes);
                float sign = left >= 1.1f * s ? 1f : -1f;
                // With s = 1, ePoint lies 1 m to the chosen side and 0.3 m ahead of the caster
                // position.
                Vector3 ePoint = eye + side * sign * 1f * s + fwd * 0.3f * s;
                Vector3 fAbove = ePoint + Vector3.up * 0.6f * s;
                Vector3 floorPoint = Combat.FloorBelow(fAbove, eyes, 2.5f);
                hit = floorPoint - fAbove;
                // The code falls back to ePoint at caster height in three cases: no drop was
                // measured, the floor found is more than 0.8 above the caster position, or it is
                // more than 2 below.
                if (hit.sqrMagnitude < 0.000001f || floorPoint.y > eye.y + 0.8f ||
                    floorPoint.y < eye.y - 2f)
                {
                    floorPoint = new Vector3(ePoint.x, eye.y, ePoint.z);
                }
                // All targets are tested from 1.2 s above the caster position.
                Vector3 origin = eye + Vector3.up * 1.2f * s;
                int hit2 = 0;
                foreach (NpcBehaviour npc in Combat.FindEnemies(origin, range))
                {
                    // The hit effect sends npc.netId, so NPCs without a network identity are
                    // skipped.
                    if (npc.netIdentity == null || Combat.IsProtectedNpc(npc)) continue;
                    if (!InCone(origin, fwd, npc.CenterPosition, cone) ||
                        Combat.BlockedByWall(origin, npc.CenterPosition, eyes, npc.transform)) continue;
                    // The server applies the blind and slow; the RPC only carries visuals, with x
                    // as the net id, y the seconds, z the slow and w the delay.
                    KillerBInkServer.Ink(npc, seconds, slow);
                    RpcPlayEffect((SpellEffectType)InkHitEffect, npc.CenterPosition,
                        new Quaternion(npc.netId, seconds, slow, Delay(origin, npc.CenterPosition)));
                    hit2++;
                }
                if (Cfg.FriendlyFire.Value)
                {
                    foreach (Pawn pawn in ShadowHelpers.Players())
                    {
                        if (pawn == null || pawn == casterPawn || pawn.IsDead) continue;
                        // A player's test point is 1 m times their own clamped scale above their
                        // feet.
                        Vector3 p3 = pawn.transform.position + Vector3.up * 1f *
                            Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 3f);
                        hit = p3 - origin;
                        // The range test compares squared lengths, e.g. range 10 admits
                        // sqrMagnitude up to 100.
                        if (hit.sqrMagnitude > range * range) continue;
                        if (!InCone(origin, fwd, p3, cone) || Combat.BlockedByWall(origin, p3, eyes, pawn.transform)) continue;
                        // Players only get the effect, with half the seconds; nothing is sent to
                        // KillerBInkServer for them.
                        RpcPlayEffect((SpellEffectType)InkHitPlayerEffect, p3,
                            new Quaternion(pawn.netId, seconds * 0.5f, slow, Delay(origin, p3)));
                        hit2++;
                    }
                }
                // Yaw is in degrees about Y with 0 along +Z, e.g. fwd (1,0,0) gives 90.
                float yaw = Mathf.Atan2(fwd.x, fwd.z) * Mathf.Rad2Deg;
                RpcPlayEffect((SpellEffectType)InkEffect, floorPoint, new Quaternion(yaw, range, cone, s));
                // NPC and player hits share one count, so with friendly fire a hit on a player
                // alone still spends the charge.
                if (hit2 == 0)
                {
                    free.Keep(this);
                    Plugin.Log.LogInfo("Octopus Ink: nobody in the spray, charge returned.");
                }
                else Plugin.Log.LogInfo($"Octopus Ink: inked {hit2} for {seconds:0.#}s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Octopus Ink failed: " + e);
            }
        }

        /// <summary>
        /// Tests the flattened offset against fwd, which the caller has already flattened and
        /// normalized.
        /// </summary>
        private static bool InCone(Vector3 eye, Vector3 fwd, Vector3 p, float cone)
        {
            Vector3 d = p - eye;
            Vector3 flat = DomainHelpers.Flat(d);
            // Inside ~1.2 m horizontally the bearing is noise, so only a target behind the caster's back
            // is left out.
            if (flat.sqrMagnitude < 1.44f) return Vector3.Dot(flat, fwd) > -0.2f;
            // Far above or below the eyes compared to the horizontal distance: not in the cone.
            if (Mathf.Abs(d.y) > flat.magnitude * 1.2f + 1.5f) return false;
            // Beyond 1.2 m the horizontal angle must lie within half the cone, e.g. cone 90 admits
            // up to 45 degrees either side.
            return Vector3.Angle(fwd, flat) <= cone * 0.5f;
        }

        private static float Delay(Vector3 eye, Vector3 p)
        {
            // 0.35 s plus 1 s per 16 m of distance, e.g. 8 m gives 0.85 s.
            return 0.35f + Vector3.Distance(eye, p) / 16f;
        }

        // ---------- RpcPlayEffect dispatch ----------
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Runs on clients. The hit effect rounds its net id back from a float, and the last
            // argument tells the player variant from the NPC one.
            int i = (int)effectType;
            if (i == InkEffect)
            {
                // The spray: yaw, range, cone angle and caster scale.
                Fx.KillerBInk(position, rotation.x, rotation.y, rotation.z, rotation.w, KillerBSounds.Spray);
            }
            else if (i == InkHitEffect || i == InkHitPlayerEffect)
            {
                // An NPC (or a player) marked as inked: net id, seconds, slow and delay.
                Fx.KillerBInkHit((uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z, rotation.w,
                    i == InkHitPlayerEffect);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
