/*
 * On the server, the Heavenly Meteorite cast aims from PokeAim, takes a point from
 * Combat.CastForTarget and drops it to the floor. It then starts a MadaraMeteorRunner that deals
 * two BlastArea strikes at that spot: the first after the fall time, the second after a further
 * delay. One RPC sends the floor point, fall, delay and yaw to clients, which read both radii from
 * their own config for the visuals. Runners exist only on the server, and every one is destroyed
 * when a round starts or ends.
 */
using BepInEx;
using FMODUnity;
using HarmonyLib;
using Mirror;
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Linq;
using TMPro;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.VFX;
using YAPYAP;

namespace JujutsuWand
{
    // ---- Spells ----

    public class MadaraMeteorSpell : Spell
    {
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
                PokeAim.Get(casterPawn, out Vector3 from, out Vector3 dir);
                float range = Mathf.Clamp(Cfg.MadaraMeteorRange.Value, 3f, 200f);

                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, from, dir, range, 0.4f);
                Vector3 aim = hit.Point;
                if (hit.Npc != null) aim = hit.Npc.transform.position;

                // The impact goes on the floor below where you aimed.
                Vector3 at = aim + Vector3.up * 0.5f;
                Vector3 ground = Combat.FloorBelow(at, casterPawn.transform, 60f);
                // FloorBelow returning its own input counts as no floor. The cast then refunds,
                // unless the ray hit an NPC or an obstacle, in which case the raw aim point is
                // used.
                if (ground == at)
                {
                    if (hit.Npc == null && hit.Obstacle == null) { MadaraHelpers.Refund(this, "Heavenly Meteorite", "no floor where you aimed"); return; }
                    ground = aim;
                }

                float fall = Mathf.Clamp(Cfg.MadaraMeteorFallSeconds.Value, 0.3f, 6f);
                float delay = Mathf.Clamp(Cfg.MadaraMeteorSecondDelay.Value, 0.2f, 10f);

                // A straight-up or straight-down aim has almost no horizontal part, so world
                // forward is used before LookRotation.
                Vector3 heading = DomainHelpers.Flat(dir).sqrMagnitude > 0.0001f ? DomainHelpers.Flat(dir) : Vector3.forward;
                // Only the yaw of the flattened aim is sent; aiming along +X gives 90.
                float heave = Quaternion.LookRotation(heading).eulerAngles.y;

                GameObject go = new GameObject("MOD_MadaraMeteor");
                MadaraMeteorRunner runner = go.AddComponent<MadaraMeteorRunner>();
                runner.Init(NetworkcasterIdentity, ground, fall, delay);
                RpcPlayEffect((SpellEffectType)Fx.MadaraMeteorCode, ground, new Quaternion(fall, delay, heave, 0f));
                Plugin.Log.LogInfo($"Heavenly Meteorite falling {Vector3.Distance(casterPawn.transform.position, ground):0}m away.");
            }
            catch (Exception e) { Plugin.Log.LogError("Heavenly Meteorite failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.MadaraMeteorCode)
            {
                Vector3 at = position;
                float fall = rotation.x, delay = rotation.y, heave = rotation.z;
                // Radii come from each client's own config with the same clamp ranges the server
                // uses, not from the RPC.
                float baseR = Mathf.Clamp(Cfg.MadaraMeteorRadius.Value, 1f, 30f);
                float quakeR = Mathf.Clamp(Cfg.MadaraMeteorSecondRadius.Value, 1f, 40f);
                Fx.MadaraMeteor(at, fall, delay, heave, baseR, quakeR, spellData == null ? default : spellData.impactEvent);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// The two strikes of Heavenly Meteorite, server only. Every runner is cleared when a
    /// round starts or ends.
    /// </summary>
    class MadaraMeteorRunner : MonoBehaviour
    {
        static readonly List<MadaraMeteorRunner> Running = new List<MadaraMeteorRunner>();
        static bool hooked;

        NetworkIdentity caster;
        Vector3 at;
        /// <summary>
        /// first and second are elapsed-time thresholds from spawn; with fall 1.5 and delay 2, the
        /// strikes land at t = 1.5 and t = 3.5.
        /// </summary>
        float first, second, t;
        /// <summary>
        /// Is 0 before the first strike, 1 between the strikes and 2 after, so each strike runs at
        /// most once and in order.
        /// </summary>
        int landed;

        public void Init(NetworkIdentity caster, Vector3 at, float fall, float delay)
        {
            if (!hooked) { hooked = true; RoundEvents.Started += EndAll; RoundEvents.Ended += EndAll; }
            Running.Add(this);
            this.caster = caster;
            this.at = at;
            this.first = fall;
            this.second = fall + delay;
        }

        static void EndAll()
        {
            // Copies the list because OnDestroy removes entries from Running.
            foreach (MadaraMeteorRunner r in Running.ToArray())
                if (r != null) Destroy(r.gameObject);
        }

        void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            try
            {
                // Both stages are checked in the same Update, so one long frame can land both
                // strikes together.
                if (landed == 0 && t >= first)
                {
                    landed = 1;
                    // The first strike.
                    int hits = Combat.BlastArea(caster, at + Vector3.up * 0.6f,
                        Mathf.Clamp(Cfg.MadaraMeteorRadius.Value, 1f, 30f),
                        Cfg.MadaraMeteorEnemyDamage.Value, Cfg.MadaraMeteorPlayerDamage.Value,
                        Cfg.MadaraMeteorPropDamage.Value, 14f, 0.6f);
                    Plugin.Log.LogInfo($"Heavenly Meteorite: first impact hit {hits} thing(s).");
                }
                if (landed == 1 && t >= second)
                {
                    // Reuses the player and prop damage settings of the first strike.
                    landed = 2;
                    // The bigger one, on the same spot, with its own radius and a harder lift.
                    int hits = Combat.BlastArea(caster, at + Vector3.up * 0.6f,
                        Mathf.Clamp(Cfg.MadaraMeteorSecondRadius.Value, 1f, 40f),
                        Cfg.MadaraMeteorSecondEnemyDamage.Value, Cfg.MadaraMeteorPlayerDamage.Value,
                        Cfg.MadaraMeteorPropDamage.Value, 18f, 0.7f);
                    Plugin.Log.LogInfo($"Heavenly Meteorite: second impact hit {hits} thing(s).");
                    Destroy(gameObject);
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Heavenly Meteorite failed: " + e); Destroy(gameObject); }
        }

        void OnDestroy() { Running.Remove(this); }
    }
}
