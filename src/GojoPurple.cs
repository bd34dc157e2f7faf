/*
 * Fires a straight, server-side blast that waits through a charge-up and then sweeps a capsule
 * forward at a fixed speed until it reaches its range. Anything it touches is damaged and flung,
 * and nothing is hit more than once. The spell works out the start point from the caster's aim and
 * spawns a host object carrying GojoPurpleRunner. It then sends an effect RPC whose quaternion
 * carries the direction in x, y, z and the speed in w, and clients unpack it to play the visuals.
 * The runner destroys itself when a round starts or ends and unhooks those events in OnDestroy.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class GojoPurpleSpell : Spell
    {
        /// <summary>
        /// The custom effect type is cast from an int code, so the RPC override can pick it out and
        /// hand every other type to the base handler.
        /// </summary>
        const SpellEffectType GojoPurpleFx = (SpellEffectType)Fx.GojoPurpleCode;

        public override bool IsInstantCast
        {
            get { return true; }
        }

        /// <summary>
        /// spellData is filled from SpellDataStore before base.Awake, so it is already set during
        /// base setup and when the effect handler later reads impactEvent.
        /// </summary>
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
            // Only the server spawns the runner and deals damage; clients only react to the RPC.
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                Vector3 head;
                Vector3 dir;
                PokeAim.Get(casterPawn, out head, out dir);
                float radius = Mathf.Clamp(Cfg.GojoPurpleRadius.Value, 0.5f, 8f);
                // The capsule's rear edge starts 0.8 m ahead of the head point. With radius 2, the
                // start is 2.8 m along dir.
                Vector3 start = head + dir * (radius + 0.8f);
                float speed = Mathf.Clamp(Cfg.GojoPurpleSpeed.Value, 1, 60);
                GameObject host = new GameObject("MOD_GojoPurple");
                GojoPurpleRunner runner = host.AddComponent<GojoPurpleRunner>();
                runner.Init(NetworkcasterIdentity, start, dir, radius, speed);
                // The quaternion is used as four floats, not as a rotation: xyz holds the aim
                // direction and w holds the speed.
                RpcPlayEffect(GojoPurpleFx, start, new Quaternion(dir.x, dir.y, dir.z, speed));
                Plugin.Log.LogInfo("Hollow Purple.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Hollow Purple failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == GojoPurpleFx)
            {
                Vector3 dir = new Vector3(rotation.x, rotation.y, rotation.z);
                // A direction shorter than 0.01 cannot be normalized meaningfully, so no effect is
                // played.
                if (dir.sqrMagnitude < 0.0001f)
                {
                    return;
                }
                Fx.GojoPurple(position, dir.normalized, rotation.w,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }

    class GojoPurpleRunner : MonoBehaviour
    {
        NetworkIdentity caster;
        Vector3 start;
        Vector3 dir;
        float radius;
        float speed;
        float range;
        float charge;
        float t;
        Vector3 last;
        /// <summary>
        /// Victim keys already struck, kept across frames so each thing takes damage at most once
        /// per blast.
        /// </summary>
        readonly HashSet<UnityEngine.Object> hit = new HashSet<UnityEngine.Object>();

        public void Init(NetworkIdentity caster, Vector3 start, Vector3 dir, float radius, float speed)
        {
            this.caster = caster;
            this.start = start;
            this.dir = dir;
            this.radius = radius;
            this.speed = speed;
            range = Mathf.Clamp(Cfg.GojoPurpleRange.Value, 5, 200);
            charge = Mathf.Clamp(Cfg.GojoPurpleChargeUp.Value, 0.2f, 5f);
            last = start;
            RoundEvents.Started += Cancel;
            RoundEvents.Ended += Cancel;
        }

        void Cancel()
        {
            // Unity's overloaded null check makes a late event on an already destroyed runner do
            // nothing.
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        void Update()
        {
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }
            t += Time.deltaTime;
            if (t < charge)
            {
                return;
            }
            try
            {
                // Distance travelled since the charge ended, capped at range. With charge 1, speed
                // 20 and t = 1.5, along is 10.
                float along = Mathf.Min(range, (t - charge) * speed);
                Vector3 now = start + dir * along;
                // Sweeping from last frame's tip to this frame's tip covers all ground crossed in
                // between, so a large step cannot skip a victim.
                foreach (Combat.Victim v in Combat.GatherCapsule(caster, last, now, radius,
                    Combat.BreakValuables))
                {
                    if (!hit.Add(v.Key))
                    {
                        continue;
                    }
                    Vector3 push = v.Point - now;
                    // Blends the travel direction with half-weight outward from the tip. A victim
                    // straight to the side is flung about 27 degrees off dir.
                    Vector3 fling = (dir + push.normalized * 0.5f).normalized;
                    if (v.Npc != null)
                    {
                        // NPCs take enemy damage with force 30; other victims go through Strike
                        // with player and prop damage and force 25.
                        GojoShared.Hit(v.Npc, Cfg.GojoPurpleEnemyDamage.Value, fling, 30, caster);
                    }
                    else
                    {
                        Combat.Strike(v, caster, fling, 0, Cfg.GojoPurplePlayerDamage.Value,
                            Cfg.GojoPurplePropDamage.Value, 25);
                    }
                }
                last = now;
                // Because along is clamped, the last sweep ends exactly at range before the runner
                // logs and removes itself.
                if (along >= range)
                {
                    Plugin.Log.LogInfo(string.Format("Hollow Purple hit {0} thing(s).", hit.Count));
                    Destroy(gameObject);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Hollow Purple failed: " + e);
                // Destroying on error stops the same exception from repeating every frame.
                Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Cancel;
            RoundEvents.Ended -= Cancel;
        }
    }
}
