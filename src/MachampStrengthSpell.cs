/*
 * Casting on the server starts a "strength" buff runner with no hit filter and attaches a Tick
 * that, at most every 0.15 seconds, sweeps a capsule in front of the caster and pushes monsters
 * and loose rigidbodies forward. The start RPC carries the caster netId, the duration and a
 * clamped speed multiplier. The client that owns that pawn applies speed and stamina boosts under
 * one tag, and the end code the runner sends removes them. All clients show the aura for both
 * codes.
 */
using System;
using BepInEx.Configuration;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using JujutsuWand;

namespace JujutsuWand
{
    // ---------------------------------------------------------------- Strength: haste plus a shove that
    // sends monsters and loose objects you walk into flying. (The Strength.)
    public class MachampStrengthSpell : Spell
    {
        private const int FxStart = Fx.MachampStrengthCode;
        private const int FxEnd = Fx.MachampStrengthEndCode;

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
                float seconds = Mathf.Clamp(Cfg.MachampStrengthSeconds.Value, 1f, 300f);
                // On a recast Begin returns the running runner, and the assignment below replaces
                // its Tick with this cast's closure.
                var run = MachampBuffRunner.Begin(this, casterPawn, "strength", seconds, FxEnd, null, 0);
                // Each cast's closure has its own throttle timestamp.
                float next = 0f;
                run.Tick = r =>
                {
                    if (Time.time < next || r.Pawn == null) return;
                    // A 0.15 s throttle gives at most about 6.7 sweeps per second.
                    next = Time.time + 0.15f;
                    Shove(r.Pawn);
                };
                // z carries the speed multiplier clamped to 1 to 3, and y carries the duration in
                // seconds.
                RpcPlayEffect((SpellEffectType)FxStart, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds,
                        Mathf.Clamp(Cfg.MachampStrengthSpeed.Value, 1f, 3f), 0f));
                Plugin.Log.LogInfo("Strength for " + seconds.ToString("0") + "s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Strength failed: " + e); }
        }

        private static void Shove(Pawn p)
        {
            Vector3 dir = DomainHelpers.Flat(p.transform.forward);
            // A near-zero facing is skipped before normalizing so it doesn't give a meaningless
            // direction.
            if (dir.sqrMagnitude < 0.0001f) return;
            dir.Normalize();
            float reach = Mathf.Clamp(Cfg.MachampStrengthReach.Value, 0.5f, 4f);
            float force = Mathf.Clamp(Cfg.MachampStrengthShove.Value, 0f, 60f);
            var caster = p.netIdentity;
            // The capsule starts 0.5 up and 0.4 ahead of the pawn and ends reach farther and 0.6
            // higher, with radius 0.6. Example: reach 2 puts the far end 2.4 ahead and 1.1 up.
            Vector3 a = p.transform.position + Vector3.up * 0.5f + dir * 0.4f;
            Vector3 b = a + dir * reach + Vector3.up * 0.6f;
            foreach (var v in Combat.GatherCapsule(caster, a, b, 0.6f, true))
            {
                if (v.Player != null) continue; // no shoving teammates
                if (v.Npc != null)
                {
                    if (!Combat.IsProtectedNpc(v.Npc))
                        v.Npc.AddForce((dir + Vector3.up * 0.1f) * force * 4f);
                    continue;
                }
                Rigidbody body = v.Body;
                // For a prop, the rigidbody is looked up on the prop or its children instead of
                // using v.Body.
                if (v.Prop != null) body = v.Prop.GetComponent<Rigidbody>() ?? v.Prop.GetComponentInChildren<Rigidbody>();
                if (body == null || body.isKinematic) continue;
                Vector3 impulse = (dir + Vector3.up * 0.15f) * force;
                // Bodies already moving along the shove at 60% of force or more are skipped, so
                // repeated sweeps don't keep speeding them up. Example: a shove of 20 gives a
                // cutoff of 12.
                if (Vector3.Dot(body.linearVelocity, dir) >= force * 0.6f) continue;
                // VelocityChange ignores mass, and subtracting 30% of the current velocity damps
                // the motion the body already has.
                body.AddForce(impulse - body.linearVelocity * 0.3f, ForceMode.VelocityChange);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == FxStart || code == FxEnd)
            {
                var pawn = Who.Named(rotation.x, ToshiroKit.Caster(this));
                // Boosts are applied only on the machine where the pawn is the local player. The
                // aura below runs everywhere.
                if (pawn != null && pawn.isLocalPlayer)
                {
                    if (code == FxStart)
                    {
                        // Both boosts share one tag so the end code can remove exactly them.
                        SpeedBoost.Apply(pawn, "MachampStrength", rotation.z, rotation.y);
                        StaminaBoost.Apply(pawn, rotation.y, "MachampStrength");
                    }
                    else
                    {
                        SpeedBoost.Remove(pawn, "MachampStrength");
                        StaminaBoost.Remove(pawn, "MachampStrength");
                    }
                }
                MachampShared.Aura(this, code, FxStart, "strength", rotation);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
