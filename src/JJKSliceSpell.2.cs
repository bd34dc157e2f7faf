using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using Object = UnityEngine.Object;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Dismantle: a slash that reads where the crosshair points and cuts the area where the
    /// sight line first meets something, or at full range when nothing is in the way.
    /// </summary>
    public class JJKSliceSpell : Spell
    {
        /// <summary>
        /// Custom effect id shared by server and clients; it must not collide with the other
        /// spells' effect ids.
        /// </summary>
        private const SpellEffectType SliceEffect = (SpellEffectType)Fx.SlashCode;

        // Fires and dismisses on the same frame it is cast.
        public override bool IsInstantCast { get { return true; } }

        /// <summary>Fills in the spell data when the spell has none assigned.</summary>
        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Damage is decided only on the host; clients only see the effect through the RPC.
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                Vector3 eye = casterPawn.LookOrigin;
                Vector3 dir = casterPawn.AimDirection;
                // A zero aim vector would give NaN after normalising, so the body's forward is
                // used instead.
                if (dir.sqrMagnitude < 0.0001f)
                {
                    dir = casterPawn.transform.forward;
                }
                dir.Normalize();
                // Range is at least 1 m even if configured at zero or below.
                float range = Mathf.Max(1f, Cfg.SliceRange.Value);

                // The cut ends where the crosshair points: walk along the crosshair ray and
                // stop at the first thing hit that is neither the caster nor this spell.
                Vector3 target = eye + dir * range;
                RaycastHit[] rayHits = Physics.RaycastAll(eye, dir, range, ~0, QueryTriggerInteraction.Ignore);
                // RaycastAll returns hits in no set order, so they are sorted nearest first before
                // picking the first valid one.
                Array.Sort(rayHits, delegate(RaycastHit a, RaycastHit b) { return a.distance.CompareTo(b.distance); });
                foreach (RaycastHit rayHit in rayHits)
                {
                    // Skips the caster's own colliders so the slash does not land inside the
                    // caster.
                    if (rayHit.collider == null || rayHit.collider.transform.IsChildOf(casterPawn.transform))
                    {
                        continue;
                    }
                    NetworkIdentity hitId = rayHit.collider.GetComponentInParent<NetworkIdentity>();
                    // Also skips colliders belonging to this spell's own networked object.
                    if (hitId != null && hitId == netIdentity)
                    {
                        continue;
                    }
                    target = rayHit.point;
                    break;
                }

                // No head-height offset: the slash is centred where the crosshair is.
                int hit = Combat.SlashArea(NetworkcasterIdentity, target, dir, Cfg.SliceRadius.Value);

                // The rotation carries the slash direction to clients, which rebuild it as
                // rotation * forward.
                RpcPlayEffect(SliceEffect, target, Quaternion.LookRotation(dir));
                if (hit > 0)
                {
                    Plugin.Log.LogInfo("Slice hit " + hit + " target(s).");
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Slice failed: " + e);
            }
        }

        /// <summary>Local colour only, at the world position the server computed.</summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == SliceEffect)
            {
                Fx.Slash(position, rotation * Vector3.forward, Fx.SliceCore, Fx.SliceEdge, 1.0f, 4, 6);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : new EventReference(), position);
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }
}
