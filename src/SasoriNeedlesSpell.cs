/*
 * On the server, fires a cone of needles along the caster's aim. Each enemy inside the cone and
 * not behind a wall takes damage and a poison handed to SasoriPoison. With friendly fire on, other
 * players are treated the same way, and breakable props in reach take prop damage. The cone is
 * then sent out in one effect call: the direction sits in a quaternion's x, y and z, and range and
 * angle are packed into its w. OnEffect reads these back to draw the needles. InCone is the one
 * test used for all three kinds of target, each with its own slack size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.VFX;
using YAPYAP;
using System.Reflection.Emit;

namespace JujutsuWand
{
    public class SasoriNeedlesSpell : SasoriSpellBase
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server resolves hits, and without a caster there is no aim to read.
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                NetworkIdentity caster = NetworkcasterIdentity;
                Transform casterRoot = casterPawn.transform;
                // Range is the configured value held to 2–60, times the caster's size held to
                // 0.5–2; e.g. 20 at size 1.5 gives 30.
                float range = Mathf.Clamp(Cfg.SasoriNeedlesRange.Value, 2f, 60f) * Mathf.Clamp(SasoriHelpers.Scale(casterPawn), 0.5f, 2f);
                float coneAngle = Mathf.Clamp(Cfg.SasoriNeedlesConeAngle.Value, 3f, 80f);
                float poisonSeconds = Mathf.Clamp(Cfg.SasoriPoisonSeconds.Value, 0f, 60f);
                int hitEnemies = 0;
                int hitPlayers = 0;
                int hitProps = 0;
                // Enemies are searched 2 units past range so that those just beyond it can still
                // pass InCone with their 0.7 slack.
                foreach (NpcBehaviour npc in Combat.FindEnemies(origin, range + 2f))
                {
                    if (!SasoriHelpers.Hittable(npc) || !InCone(origin, dir, range, coneAngle, npc.CenterPosition, 0.7f) || Combat.BlockedByWall(origin, npc.CenterPosition, casterRoot, npc.transform))
                    {
                        continue;
                    }
                    // Knockback points from the origin toward the enemy, flattened by
                    // DomainHelpers.Flat; when that leaves a near-zero vector, the aim direction
                    // is used instead.
                    Vector3 away = DomainHelpers.Flat(npc.CenterPosition - origin);
                    SasoriHelpers.Hit(npc, Mathf.Max(0, Cfg.SasoriNeedlesEnemyDamage.Value), away.sqrMagnitude > 0.0001f ? away.normalized : dir, 2f, caster);
                    SasoriPoison.OnNpc(this, npc, poisonSeconds, Mathf.Max(0f, Cfg.SasoriPoisonEnemyDps.Value), caster);
                    hitEnemies++;
                }
                if (Cfg.FriendlyFire.Value)
                {
                    foreach (Pawn other in ShadowHelpers.Players())
                    {
                        if (other == null || other == casterPawn || other.IsDead || other.Hurtbox == null)
                        {
                            continue;
                        }
                        Vector3 spot = other.transform.position + Vector3.up * 1f * SasoriHelpers.Scale(other);
                        if (!InCone(origin, dir, range, coneAngle, spot, 0.4f) || Combat.BlockedByWall(origin, spot, casterRoot, other.transform))
                        {
                            continue;
                        }
                        int pain = Mathf.Max(0, Cfg.SasoriNeedlesPlayerDamage.Value);
                        // A zero damage setting skips the hit, but the player is still poisoned
                        // below.
                        if (pain > 0)
                        {
                            Combat.HitPlayer(other.Hurtbox, pain, 2f, dir, caster, false);
                        }
                        SasoriPoison.OnPlayer(this, other, poisonSeconds, Mathf.Max(0f, Cfg.SasoriPoisonPlayerDps.Value), caster);
                        hitPlayers++;
                    }
                }
                int propDamage = Mathf.Max(0, Cfg.SasoriNeedlesPropDamage.Value);
                if (propDamage > 0)
                {
                    foreach (Combat.Victim v in Combat.GatherSphere(caster, origin, range + 0.5f, Combat.BreakValuables))
                    {
                        if (v.Prop == null || v.Prop.isDestroyed || !InCone(origin, dir, range, coneAngle, v.Point, 0.3f) || Combat.BlockedByWall(origin, v.Point, casterRoot, v.Root))
                        {
                            continue;
                        }
                        // Only props that Combat.Strike reports as struck count toward the logged
                        // total.
                        if (Combat.Strike(v, caster, dir, 0, 0, propDamage, 3f))
                        {
                            hitProps++;
                        }
                    }
                }
                RpcPlayEffect((SpellEffectType)Fx.SasoriNeedleCode, origin, new Quaternion(dir.x, dir.y, dir.z, SasoriHelpers.Pack(range, coneAngle)));
                Plugin.Log.LogInfo("Poison Needle Barrage hit " + hitEnemies + " monster(s), " + hitPlayers + " player(s) and " + hitProps + " object(s).");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Poison Needle Barrage failed: " + ex);
            }
        }
        private static bool InCone(Vector3 origin, Vector3 dir, float range, float angle, Vector3 point, float size)
        {
            Vector3 delta = point - origin;
            float dist = delta.magnitude;
            // A point beyond range plus its size is out; a point almost on the origin counts as
            // in, since no angle can be measured there.
            if (dist > range + size || dist < 0.001f)
            {
                return dist < 0.001f;
            }
            // The target's size widens the allowed angle by the angle it subtends, with distance
            // floored at 0.5 so near targets don't get a huge bonus; e.g. size 0.7 at 10 units
            // adds about 4°.
            float spread = Mathf.Atan2(size, Mathf.Max(0.5f, dist)) * Mathf.Rad2Deg;
            return Vector3.Angle(dir, delta) <= angle + spread;
        }
        protected override bool OnEffect(int code, Vector3 position, Quaternion rotation)
        {
            if (code != Fx.SasoriNeedleCode)
            {
                return false;
            }
            Pawn caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            float range, coneAngle;
            // Range and angle come back out of w, where OnSpellActivate packed them; x, y and z
            // hold the aim direction.
            SasoriHelpers.Unpack(rotation.w, out range, out coneAngle);
            Vector3 at = position;
            Vector3 dir = new Vector3(rotation.x, rotation.y, rotation.z);
            float r = range;
            float a = coneAngle;
            EventReference impact = spellData != null ? spellData.impactEvent : default(EventReference);
            Fx.SasoriNeedles(caster, at, dir, r, a, impact);
            return true;
        }
    }
}
