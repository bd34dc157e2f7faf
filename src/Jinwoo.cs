/*
 * Summons a temporary shadow minion on the server that hunts nearby enemies and mirrors its
 * movement to every client through the spell's effect RPC. On cast, JinwooAriseSpell reads the
 * record JinwooKills.LastNear gives for the caster, spawns a JinwooShadowRunner beside the caster
 * and broadcasts a rise effect. From then on the runner drives the shadow by itself. It waits out
 * a short rise, replans every half second, strikes targets in reach, and sends move, strike and
 * end codes that the RPC handler forwards to JinwooShadowFx under the same id. Every message packs
 * its arguments into the Quaternion's four floats, so the id travels as a float.
 */
using System;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class JinwooAriseSpell : Spell
    {
        /// <summary>
        /// The four codes are cast to SpellEffectType and matched in the RPC handler, and any other
        /// value falls through to the base handler.
        /// </summary>
        internal const int RiseCode = Fx.JinwooAriseCode;
        internal const int MoveCode = Fx.JinwooShadowMoveCode;
        internal const int StrikeCode = Fx.JinwooShadowStrikeCode;
        internal const int OverCode = Fx.JinwooShadowEndCode;

        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            // spellData is filled from SpellDataStore only when unset, and before base.Awake runs,
            // so the cast and impact sounds used in the RPC handler come from it.
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();

            // Kill tracking is set up only where the server runs, and in this file it is read only
            // on the server too.
            if (NetworkServer.active)
                JinwooKills.Ensure();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // All shadow logic runs on the server, and clients only receive the RPCs.
            if (!NetworkServer.active || casterPawn == null)
                return;

            try {
                JinwooKills.Ensure();
                var kill = JinwooKills.LastNear(casterPawn);
                // kind stays -1 and height stays 1.7 when no record with a kind is found, and the
                // log then calls the shadow a knight.
                var kind = -1;
                var height = 1.7f;
                if (kill != null && !string.IsNullOrEmpty(kill.Kind)) {
                    kind = JinwooFx.KindIndex(kill.Kind);
                    height = kill.Height;
                }

                var seconds = Mathf.Clamp(Cfg.JinwooAriseSeconds.Value, 3f, 120f);
                var forward = JinwooKit.Flat(casterPawn.transform.forward).normalized;
                // The spawn point is 1.5 m ahead on the flattened facing, passed through
                // JinwooKit.OnNav with 2f.
                var at = JinwooKit.OnNav(casterPawn.transform.position + forward * 1.5f, 2f);
                var id = JinwooKit.NewId();
                var go = new GameObject("MOD_JinwooShadow");
                var runner = go.AddComponent<JinwooShadowRunner>();
                runner.Init(this, casterPawn, id, at, seconds);

                // Payload is x = id, y = kind, z = height, w = seconds. For example id 7 and kind
                // 2 arrive as (7, 2, 1.7, 30), and both are rounded back to ints on receipt.
                RpcPlayEffect((SpellEffectType)RiseCode,
                    at, new Quaternion(id, kind, height, seconds));

                Plugin.Log.LogInfo(string.Format(
                    "Arise: a shadow {0} rises for {1:0}s.",
                    kind >= 0 ? kill.Kind : "knight", seconds));
            } catch (Exception e) {
                Plugin.Log.LogError("Arise failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            var type = (int)effectType;
            // Every code carries the shadow id in x, rounded because it was sent as a float.
            var id = Mathf.RoundToInt(rotation.x);

            if (type == RiseCode) {
                JinwooShadowFx.Begin(id, position,
                    Mathf.RoundToInt(rotation.y), rotation.z, rotation.w);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default(EventReference), position);
            }
            else if (type == MoveCode)
                JinwooShadowFx.Move(id, position, rotation.y, rotation.z > 0.5f);
            else if (type == StrikeCode) {
                JinwooShadowFx.Strike(id, position);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(EventReference), position);
            }
            else if (type == OverCode)
                JinwooShadowFx.End(id);
            else
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                    effectType, position, rotation);
        }
    }

    /// <summary>
    /// Server-side brain of one shadow, living on its own GameObject. It destroys itself when its
    /// master is missing or dead, its time runs out, or a round starts or ends.
    /// </summary>
    internal class JinwooShadowRunner : MonoBehaviour
    {
        private Spell spell;
        private Pawn master;
        private NetworkIdentity caster;
        private int id;
        private Vector3 pos;
        private float until;
        private NpcBehaviour target;
        private Vector3[] path;
        private int pathIndex;
        private float nextThink, nextSend, nextHit;
        private bool moving;
        private float riseUntil;

        public void Init(Spell spell, Pawn master, int id, Vector3 at, float seconds)
        {
            this.spell = spell; this.master = master;
            this.caster = master.netIdentity; this.id = id;
            pos = at; until = Time.time + seconds;
            // The shadow holds still for 0.8 s while rising, and the first think waits until then.
            riseUntil = Time.time + 0.8f; nextThink = riseUntil;
            // These handlers are removed again in OnDestroy, so the static events keep no
            // reference to a destroyed runner.
            RoundEvents.Started += Stop; RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            // Unity's overloaded null check skips a runner that is already destroyed.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || master == null || master.IsDead ||
                Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < riseUntil) return;

            if (Time.time >= nextThink) {
                nextThink = Time.time + 0.5f;
                var radius = Mathf.Clamp(Cfg.JinwooAriseHuntRadius.Value, 3f, 100f);
                // Retargets when the target is gone, dead, or too far from the master. The factor
                // 1.4 applies to the squared distance, so radius 10 allows about 11.8 m.
                if (target == null || target.IsKilled ||
                    (target.CenterPosition - master.transform.position).sqrMagnitude
                        > radius * radius * 1.4f)
                    target = Combat.NearestEnemy(master.transform.position, radius);

                // Without a target, the goal is 1.8 m behind the master.
                var goal = target != null ? target.transform.position
                    : master.transform.position -
                      JinwooKit.Flat(master.transform.forward).normalized * 1.8f;
                var p = JinwooKit.Flat(goal - pos).magnitude;
                var need = target != null ? 1.4f : 2.5f;
                // No path is planned within 1.4 m of a target or 2.5 m of the follow point, so the
                // shadow stops instead of crowding.
                path = p > need ? MalfoyShared.Path(pos, goal) : null;
                // Stepping restarts at the path's second entry.
                pathIndex = 1;
            }

            var speed = Mathf.Clamp(Cfg.JinwooAriseSpeed.Value, 1f, 20f);
            var before = pos;
            if (path != null) {
                pos = MalfoyShared.StepAlong(path, ref pathIndex, pos, speed * Time.deltaTime);
                if (pathIndex >= path.Length) path = null;
            }
            // The shadow counts as moving when it covered more than 1 mm this frame, since the
            // threshold is on the squared distance.
            moving = (pos - before).sqrMagnitude > 0.000001f;

            if (target != null && !target.IsKilled) {
                var gap = JinwooKit.Flat(target.transform.position - pos).magnitude;
                // Strikes when within 1.8 m horizontally and after the hit cooldown, clamped to
                // 0.2–10 s, has elapsed.
                if (gap < 1.8f && Time.time >= nextHit) {
                    nextHit = Time.time + Mathf.Clamp(Cfg.JinwooAriseHitEvery.Value, 0.2f, 10f);
                    var flat = JinwooKit.Flat(target.transform.position - pos);
                    JinwooKit.Hit(target, Mathf.Max(0, Cfg.JinwooAriseDamage.Value),
                        (flat.normalized + Vector3.up * 0.2f).normalized, 6f, caster);
                    Send(JinwooAriseSpell.StrikeCode, target.CenterPosition, 0f, 0f);
                }
            }

            if (Time.time >= nextSend) {
                // Position and facing go out five times a second, not every frame.
                nextSend = Time.time + 0.2f;
                // The shadow faces the target, else the next path point, else the master.
                var dir = target != null ? target.transform.position - pos
                    : (path != null && pathIndex < path.Length ? path[pathIndex] - pos
                    : master.transform.position - pos);
                // A near-zero flat direction gives no usable LookRotation, so yaw falls back to 0.
                var yaw = JinwooKit.Flat(dir).sqrMagnitude > 0.0001f
                    ? Quaternion.LookRotation(JinwooKit.Flat(dir)).eulerAngles.y : 0f;
                Send(JinwooAriseSpell.MoveCode, pos, yaw, moving ? 1f : 0f);
            }
        }

        private void Send(int code, Vector3 at, float y, float z)
        {
            try {
                if (spell != null)
                    spell.RpcPlayEffect((SpellEffectType)code, at,
                        new Quaternion(id, y, z, 0f));
            } catch (Exception) { spell = null; }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop;
            // The end code tells clients to remove this shadow, and it is only sent while the
            // server runs.
            if (NetworkServer.active)
                Send(JinwooAriseSpell.OverCode, pos, 0f, 0f);
        }
    }
}
