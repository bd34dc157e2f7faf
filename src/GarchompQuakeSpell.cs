/*
 * An instant earthquake spell that strikes everything in a sphere around the ground under the
 * caster, then has every client draw the quake. OnSpellActivate does its work only on the server
 * and only when there is a caster. It finds the floor below the caster and gathers victims around
 * a point just above it. Victims that stand too high or sit behind a wall are dropped, and the
 * rest are struck outward and upward. It then sends RpcPlayEffect with the radius packed into the
 * quaternion, and the overridden handler unpacks it on each client.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ═════════════════════════════════════════════════════════════════════
    //  GARCHOMP — Earthquake
    // ═════════════════════════════════════════════════════════════════════
    public class GarchompQuakeSpell : Spell
    {
        public override bool IsInstantCast => true;

        /// <summary>
        /// Fills spellData from the store before base.Awake runs, so the base class starts with it
        /// set.
        /// </summary>
        protected override void Awake()
        {
            if (spellData == null) { spellData = SpellDataStore.Get(this); }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) { return; }
            try
            {
                Transform caster = casterPawn.transform;
                float radius = Mathf.Clamp(Cfg.GarchompQuakeRadius.Value, 1f, 30f);
                // The ground probe starts 0.4 above the caster's position with a reach of 3, and
                // the strike centre sits 0.8 above the ground found.
                Vector3 ground = Combat.GroundBelow(caster.position + Vector3.up * 0.4f, caster, 3f);
                Vector3 center = ground + Vector3.up * 0.8f;

                int hits = 0;
                foreach (Combat.Victim v in Combat.GatherSphere(NetworkcasterIdentity, center, radius, Combat.BreakValuables))
                {
                    // Only victims at most 3.5 above the ground are hit, so things high above the
                    // caster escape the quake.
                    if (v.Point.y > ground.y + 3.5f)                          { continue; } // not under it
                    if (Combat.BlockedByWall(center, v.Point, caster, v.Root)) { continue; } // a wall blocks the quake
                    // Example: a victim offset (3, 0, 4) from the ground point flattens to
                    // direction (0.6, 0, 0.8). Scaled by 0.4 and added to up, that normalises to
                    // about (0.22, 0.93, 0.30), a mostly upward launch. A victim straight above
                    // the point falls back to Vector3.forward.
                    Vector3 away = DomainHelpers.Flat(v.Point - ground);
                    Vector3 dir = ((away.sqrMagnitude > 0.01f ? away.normalized : Vector3.forward) * 0.4f
                        + Vector3.up).normalized;
                    if (v.Npc != null) { v.Npc.CollisionHitThisFrame = false; }
                    // Negative configured damages become 0 and force is held to 0–60. hits counts
                    // only strikes that report success, and it is used only for the log line.
                    if (Combat.Strike(v, NetworkcasterIdentity, dir,
                            Mathf.Max(0, Cfg.GarchompQuakeEnemyDamage.Value),
                            Mathf.Max(0, Cfg.GarchompQuakePlayerDamage.Value),
                            Mathf.Max(0, Cfg.GarchompQuakePropDamage.Value),
                            Mathf.Clamp(Cfg.GarchompQuakeForce.Value, 0f, 60f))) { hits++; }
                }

                // The RPC carries only a type, a position and a quaternion, so the radius rides in
                // x and the other fields are unused.
                RpcPlayEffect((SpellEffectType)Fx.GarchompQuakeCode, ground, new Quaternion(radius, 0f, 0f, 0f));
                Plugin.Log.LogInfo($"Earthquake: {hits} hit(s).");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Earthquake failed: " + e); }
        }

        /// <summary>
        /// Runs on every client: the quake code plays the quake effect at the given ground point
        /// with radius rotation.x, and any other code falls through to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.GarchompQuakeCode)
            {
                Fx.GarchompQuake(position, rotation.x,
                    spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
