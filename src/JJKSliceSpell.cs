/*
 * On the server, an instant cut is placed along the caster's aim and applied with Combat.SlashArea
 * at the chosen center. The center is the nearest ray hit that isn't the caster, or the point at
 * full range if nothing is hit. The server then sends RpcPlayEffect with a custom effect code.
 * Each client's override of the RPC body draws the slash and plays the impact sound for that code,
 * and hands any other code to the base class.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A cut in the direction the caster is aiming, centered where the aim
    // meets something. Everyone in the area takes it at once.
    public class JJKSliceSpell : Spell
    {
        /// <summary>
        /// Cast to SpellEffectType for the RPC; it must match the check in the RPC override, or
        /// clients fall back to the base handling.
        /// </summary>
        const int EffectSlice = 7101;

        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            // Fills spellData before base.Awake runs; the RPC override still guards against it
            // being null.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server resolves hits; clients run base activation and wait for the RPC.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                Transform t = casterPawn.transform;
                Vector3 origin = casterPawn.LookOrigin;
                Vector3 dir = casterPawn.AimDirection;
                // A near-zero aim vector can't be normalized usefully, so the pawn's forward is
                // used instead.
                if (dir.sqrMagnitude < 0.0001f) dir = t.forward;
                dir.Normalize();

                // Range is at least 1, so a configured 0.2 puts the fallback center 1 unit ahead.
                float range = Mathf.Max(1f, Cfg.SliceRange.Value);
                Vector3 center = origin + dir * range;
                // Anchor the cut to what's in front when there's anything
                // in range - don't just fire into the air past a wall.
                RaycastHit[] hits = Physics.RaycastAll(origin, dir, range, ~0, QueryTriggerInteraction.Ignore);
                // RaycastAll returns hits in no set order, so sorting by distance lets the loop
                // take the nearest usable hit.
                Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
                foreach (RaycastHit h in hits)
                {
                    if (h.collider == null) continue;
                    if (h.collider.transform.IsChildOf(t)) continue;
                    NetworkIdentity id = h.collider.GetComponentInParent<NetworkIdentity>();
                    if (id != null && id == netIdentity) continue;
                    center = h.point;
                    break;
                }

                // The count returned is used only for the log line below.
                int hit = Combat.SlashArea(NetworkcasterIdentity, center, dir, Cfg.SliceRadius.Value);
                // The mark faces along the direction of the cut.
                RpcPlayEffect((SpellEffectType)EffectSlice,
                              center, Quaternion.LookRotation(dir));
                if (hit > 0) Plugin.Log.LogInfo("Slice hit " + hit + " target(s).");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Slice failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == EffectSlice)
            {
                // The rotation was built with LookRotation(dir), so its forward vector recovers
                // the cut direction.
                Fx.Slash(position, rotation * Vector3.forward,
                         Fx.SliceCore, Fx.SliceEdge, 1.0f, 4, 6);
                Fx.PlaySound(spellData == null ? default(EventReference) : spellData.impactEvent, position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
