/*
 * On the server, a cast aims for a monster within reach (reach is longer when Unguarded is true).
 * It refunds if there is no monster, if the monster is protected or too far away horizontally, or
 * if NpcHold refuses it; otherwise it starts MachampTossRunner and broadcasts the lift code. The
 * runner raises the monster from its floor to a top point over LiftTime with an ease-out while
 * spinning it, brings it down over SlamTime with an ease-in, then runs Slam. Slam damages the
 * monster, strikes others in a sphere and calls SvSlam to broadcast the slam. OnDestroy returns an
 * unslammed monster to its floor and releases the hold.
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
    // ---------------------------------------------------------------- Seismic Toss: lift a monster and
    // slam it down, with a shockwave around the impact. (The Seismic Toss.)
    public class MachampTossSpell : Spell
    {
        private const int TossRise = Fx.MachampTossLiftCode;
        private const int TossSlam = Fx.MachampTossSlamCode;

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
                bool strong = MachampShared.Unguarded(casterPawn);
                float reach = Mathf.Clamp(Cfg.MachampTossReach.Value, 1f, 10f) * (strong ? 1.6f : 1f);
                PokeAim.Get(casterPawn, out var start, out var dir);
                var npc = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, start, dir,
                    reach + 1f, strong ? 1.4f : 0.8f).Npc;
                // The horizontal check allows reach + 0.8, so a monster the cast finds high above
                // or far below but outside that distance is still refused.
                if (npc == null || Combat.IsProtectedNpc(npc) || Flat(npc.transform.position - casterPawn.transform.position) > reach + 0.8f)
                    { ToshiroKit.Refund(this, "Seismic Toss", npc != null ? "that monster can't be lifted" : "no monster within reach"); return; }
                // Begin fails when NpcHold won't take the monster.
                if (!MachampTossRunner.Begin(this, casterPawn, npc))
                    { ToshiroKit.Refund(this, "Seismic Toss", "that monster can't be held"); return; }
                // x is the monster's netId, y is 0.5 (equal to LiftTime) and z is the caster's
                // netId.
                RpcPlayEffect((SpellEffectType)TossRise, npc.transform.position, new Quaternion(npc.netId, 0.5f, casterPawn.netId, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Seismic Toss failed: " + e); }
        }

        /// <summary>
        /// Horizontal length only. Example: (3, 4, 0) gives 3.
        /// </summary>
        private static float Flat(Vector3 v) { v.y = 0f; return v.magnitude; }

        // Server: plays the slam effect on every client.
        public void SvSlam(Vector3 at, float radius)
        {
            // The radius travels in x, and clients draw at least a radius of 1.
            RpcPlayEffect((SpellEffectType)TossSlam, at, new Quaternion(radius, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == TossRise)
            {
                // The netId is rounded back from x. The lift effect lasts 0.5 + 0.3 = 0.8 seconds.
                Fx.MachampTossLift((uint)Mathf.RoundToInt(rotation.x), rotation.y + 0.3f);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default, position);
            }
            else if (code == TossSlam)
            {
                Fx.MachampTossSlam(position, Mathf.Max(1f, rotation.x));
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default, position);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Server: the monster is lifted above its floor, brought straight down, and slammed.
    internal class MachampTossRunner : MonoBehaviour
    {
        public const float LiftTime = 0.5f;
        private const float SlamTime = 0.16f;

        private MachampTossSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private NpcBehaviour npc;
        private string key;
        private Vector3 floor, top;
        private float t;
        private bool slammed;

        public static bool Begin(MachampTossSpell spell, Pawn caster, NpcBehaviour npc)
        {
            string key = "MachampToss#" + npc.netId;
            // The hold lasts 0.5 + 0.16 + 1.5 = 2.16 seconds, which covers the whole toss with
            // margin.
            if (!NpcHold.Add(npc, key, LiftTime + SlamTime + 1.5f)) return false;
            var runner = new GameObject("MOD_MachampToss").AddComponent<MachampTossRunner>();
            runner.spell = spell;
            runner.caster = caster;
            runner.casterId = caster.netIdentity;
            runner.npc = npc;
            runner.key = key;
            runner.floor = npc.transform.position;
            // If no ground is found, the monster's current position is used as the floor.
            if (ToshiroKit.Floor(runner.floor, out var ground)) runner.floor = ground;
            float want = Mathf.Clamp(Cfg.MachampTossHeight.Value, 0.5f, 10f);
            // Headroom is probed up to two units above the wanted height.
            float roof = Combat.HeadroomAbove(npc.CenterPosition, npc.transform, want + 2f);
            // Example: a wanted height of 3 with a roof at 4 gives min(3, 2.4) = 2.4. A roof at
            // 1.5 gives -0.1, and Max raises it to 0.3.
            runner.top = runner.floor + Vector3.up * Mathf.Max(0.3f, Mathf.Min(want, roof - 1.6f));
            RoundEvents.Started += runner.Cancel;
            RoundEvents.Ended += runner.Cancel;
            return true;
        }

        private void Cancel() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled)
                { Destroy(gameObject); return; }
            t += Time.deltaTime;
            try
            {
                if (t < LiftTime)
                {
                    float frac = t / LiftTime;
                    // Ease-out: at frac 0.5 the monster has covered 1 - 0.25 = 0.75 of the rise.
                    GojoShared.MoveNpc(npc, Vector3.Lerp(floor, top, 1f - (1f - frac) * (1f - frac)));
                    // spin in place while held.
                    npc.transform.rotation = Quaternion.Euler(0f, npc.transform.eulerAngles.y + 720f * Time.deltaTime, 0f);
                }
                else if (t < LiftTime + SlamTime)
                {
                    float frac = (t - LiftTime) / SlamTime;
                    // Ease-in: at frac 0.5 only 0.25 of the fall is covered, so the monster speeds
                    // up into the slam.
                    GojoShared.MoveNpc(npc, Vector3.Lerp(top, floor, frac * frac));
                }
                else
                {
                    // After the slam the runner destroys itself on the same frame.
                    if (!slammed) Slam();
                    Destroy(gameObject);
                }
            }
            catch (Exception e)
            {
                // On an error the runner is destroyed, and OnDestroy puts an unslammed monster
                // back on its floor.
                Plugin.Log.LogError("Seismic Toss failed: " + e);
                Destroy(gameObject);
            }
        }

        private void Slam()
        {
            // The flag is set first, so OnDestroy won't move the monster again even if the rest of
            // Slam throws.
            slammed = true;
            GojoShared.MoveNpc(npc, floor);
            int hp = MachampShared.Scale(Cfg.MachampTossEnemyDamage.Value, caster);
            ToshiroKit.Hit(npc, hp, Vector3.down, 2f, casterId, true);
            // Radii of 0.1 or less skip the shockwave entirely.
            float radius = Mathf.Clamp(Cfg.MachampTossSplashRadius.Value, 0f, 12f);
            int splash = MachampShared.Scale(Cfg.MachampTossSplashDamage.Value, caster);
            int scuffed = 0;
            if (radius > 0.1f)
            {
                foreach (var v in Combat.GatherSphere(casterId, floor + Vector3.up * 0.6f, radius, Combat.BreakValuables))
                {
                    if (v.Npc == npc) continue; // already hit above
                    Vector3 outward = v.Point - floor;
                    outward.y = 0f;
                    // A target within 0.1 of the impact point horizontally is pushed along world
                    // forward instead.
                    if (outward.sqrMagnitude < 0.01f) outward = Vector3.forward;
                    // The outward direction is tilted up by half and renormalized, to about (0.89,
                    // 0.45). Only strikes that return true are counted.
                    if (Combat.Strike(v, casterId, (outward.normalized + Vector3.up * 0.5f).normalized,
                        splash, splash, Cfg.MachampTossPropDamage.Value, 6f)) scuffed++;
                }
            }
            if (spell != null) spell.SvSlam(floor, radius);
            Plugin.Log.LogInfo("Seismic Toss slammed " + npc.name + " (" + hp + " damage, "
                + scuffed + " other(s) in the shockwave).");
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Cancel;
            RoundEvents.Ended -= Cancel;
            // Only an unslammed monster is put back, so a cancelled toss doesn't leave it hanging
            // in the air.
            if (npc != null && !slammed && NetworkServer.active)
                try { GojoShared.MoveNpc(npc, floor); } catch (Exception) { }
            if (npc != null) NpcHold.Release(npc, key);
        }
    }
}
