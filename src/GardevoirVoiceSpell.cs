/*
 * On the server, strikes everything in a sphere of the clamped range around the aim start that
 * also lies within a horizontal cone around the flattened aim direction and is not behind a wall.
 * The cone angle is measured from the caster's position, while the sphere and the wall test use
 * the aim start. One RPC then sends the start point, the direction's x and z, the range and the
 * half-angle, and clients draw the cone from these.
 */
using System;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using FMODUnity;
using YAPYAP;

namespace JujutsuWand
{
    // Gardevoir's Disarming Voice: a wide, forward cone of sound - everything within the cast's
    // range and inside the cone gets struck once, on the server: valuables break, other things
    // are struck and pushed away. Walls still cut the line from the cast's start.
    public class GardevoirVoiceSpell : Spell
    {
        const SpellEffectType VoiceEffect = (SpellEffectType)Fx.GardevoirVoiceCode;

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
                PokeAim.Get(casterPawn, out Vector3 start, out Vector3 dir);
                Vector3 forward = DomainHelpers.Flat(dir);
                // Aiming straight up or down leaves no horizontal part, so the pawn's facing is
                // used instead.
                if (forward.sqrMagnitude < 0.0001f) forward = DomainHelpers.Flat(casterPawn.transform.forward);
                forward.Normalize();
                float range = Mathf.Clamp(Cfg.GardevoirVoiceRange.Value, 1f, 30f);
                // The configured 10–360 is the full width, so the half-angle is 5–180; 180 lets
                // every direction pass.
                float halfAngle = Mathf.Clamp(Cfg.GardevoirVoiceAngle.Value, 10f, 360f) * 0.5f;
                float force = Mathf.Clamp(Cfg.GardevoirVoiceForce.Value, 0f, 60f);
                NetworkIdentity casterId = NetworkcasterIdentity;
                Vector3 mouth = casterPawn.transform.position;
                int hits = 0;
                foreach (Combat.Victim v in Combat.GatherSphere(casterId, start, range, Combat.BreakValuables))
                {
                    Vector3 toPoint = DomainHelpers.Flat(v.Point - mouth);
                    // Anything within 0.5 horizontally of the caster is never filtered by angle.
                    if (toPoint.sqrMagnitude > 0.25f && Vector3.Angle(forward, toPoint) > halfAngle) continue;
                    if (Combat.BlockedByWall(start, v.Point, casterPawn.transform, v.Root)) continue;
                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    // Outward along the ground with a slight lift; at the caster's own spot,
                    // forward is used.
                    Vector3 push = (toPoint.sqrMagnitude > 0.01f ? toPoint.normalized : forward)
                                   + Vector3.up * 0.2f;
                    if (Combat.Strike(v, casterId, push.normalized, Mathf.Max(0, Cfg.GardevoirVoiceEnemyDamage.Value),
                            Mathf.Max(0, Cfg.GardevoirVoicePlayerDamage.Value),
                            Mathf.Max(0, Cfg.GardevoirVoicePropDamage.Value), force))
                        hits++;
                }
                // x,y two-float dir (y = the world Z of it), z radius, w half-angle
                RpcPlayEffect(VoiceEffect, start, new Quaternion(forward.x, forward.z, range, halfAngle));
                // The hit count is logged after the effect has been sent.
                Plugin.Log.LogInfo(string.Format("Disarming Voice: {0} hit(s).", hits));
            }
            catch (Exception e) { Plugin.Log.LogError("Disarming Voice failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == VoiceEffect)
                Fx.GardevoirVoice(PokeAim.StartPoint(this, position),
                    new Vector3(rotation.x, 0f, rotation.y), rotation.z, rotation.w);
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
