using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Tobirama's Water Shockwave: a ring of water that travels outward from
    // him along the ground and hits every damageable thing it reaches, once
    // each, as the wave front passes (so it takes a moment to arrive, it is
    // not a blast that lands at once).
    public class TobiramaShockwaveSpell : Spell
    {
        private const int ShockwaveEffect = 9904;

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
                Transform ct = casterPawn.transform;
                // Wave centre is the ground under the caster, probing from 0.3 m up so a caster
                // standing on the floor still finds it.
                Vector3 center = Combat.GroundBelow(ct.position + Vector3.up * 0.3f, ct, 3f);
                float radius = Mathf.Clamp(Cfg.TobiramaShockwaveRadius.Value, 3f, 40f);
                float seconds = Mathf.Clamp(Cfg.TobiramaShockwaveSeconds.Value, 0.3f, 6f);
                new GameObject("MOD_TobiramaShockwave").AddComponent<TobiramaShockwaveRunner>()
                    .Init(casterIdentity, center, radius, seconds);

                // The burst of water at the caster's feet, sized and timed to the wave.
                RpcPlayEffect((SpellEffectType)ShockwaveEffect, center,
                    new Quaternion(radius, seconds, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Water Shockwave: {0:0.#}m wave.", radius));
            }
            catch (Exception e) { Plugin.Log.LogError("Water Shockwave failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == ShockwaveEffect)
            {
                Vector3 center = position;
                float radius = rotation.x;
                float seconds = rotation.y;
                Transform src = casterIdentity != null ? casterIdentity.transform : null;
                Fx.TobiramaShockwave(center, radius, seconds, src,
                    spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // The server-side shockwave: expands a ring from its center and hits each
    // valuable, prop, monster or player (players only with friendly fire on)
    // once, when the front reaches it and no wall is in the way.
    internal class TobiramaShockwaveRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private Vector3 center;
        private float radius;
        private float seconds;
        private float t;
        private float nextTick;
        /// <summary>
        /// Keys already handled; a key is added before the wall check, so something behind a wall
        /// at the moment the front passes is never hit later.
        /// </summary>
        private readonly HashSet<UnityEngine.Object> done = new HashSet<UnityEngine.Object>();
        private int hits;

        public void Init(NetworkIdentity caster, Vector3 center, float radius, float seconds)
        {
            this.caster = caster;
            this.center = center;
            this.radius = radius;
            this.seconds = seconds;
        }

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            // Ticks at most every 0.05 s of accumulated time; at low frame rates one frame covers
            // one tick.
            if (t < nextTick) return;
            nextTick = t + 0.05f;     // 20 Hz as the wave front sweeps out
            try
            {
                float front = TobiramaWater.WaveFront(t, radius, seconds);
                int enemyDmg = Mathf.Max(0, Cfg.TobiramaShockwaveEnemyDamage.Value);
                int playerDmg = Mathf.Max(0, Cfg.TobiramaShockwavePlayerDamage.Value);
                int propDmg = Mathf.Max(0, Cfg.TobiramaShockwavePropDamage.Value);
                float blast = Mathf.Clamp(Cfg.TobiramaShockwaveForce.Value, 0f, 80f);
                Transform ct = caster != null ? caster.transform : null;
                Vector3 eye = center + Vector3.up * 0.8f;
                // The gather sphere is 0.6 m beyond the front so things just reaching it are
                // found; the flat check below trims to front + 0.3 m.
                foreach (Combat.Victim v in Combat.GatherSphere(caster, center + Vector3.up * 1f, front + 0.6f,
                    Combat.BreakValuables))
                {
                    UnityEngine.Object key = v.Key;
                    if (key == null || done.Contains(key)) continue;
                    Vector3 flat = v.Point - center;
                    flat.y = 0f;
                    float d = flat.magnitude;
                    if (d > front + 0.3f) continue;            // the wave hasn't reached it yet
                    if (v.Point.y > center.y + 4.5f) continue; // well above the wave
                    if (v.Point.y < center.y - 3f) continue;    // well below the ground
                    done.Add(key);
                    if (Combat.BlockedByWall(eye, v.Point, ct, v.Root)) continue;
                    // Push outward from the centre, tilted up; something at the very centre is
                    // pushed along +Z.
                    Vector3 dir = ((d > 0.05f ? flat / d : Vector3.forward) + Vector3.up * 0.35f).normalized;
                    if (v.Player != null)
                    {
                        // Players still go into done, so enabling friendly fire mid-wave won't hit
                        // them.
                        if (!Cfg.FriendlyFire.Value || playerDmg <= 0) continue;
                        Combat.HitPlayer(v.Player, playerDmg, blast, dir, caster, true);
                        hits++;
                    }
                    else if (Combat.Strike(v, caster, dir, enemyDmg, playerDmg, propDmg, blast))
                        hits++;
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Water Shockwave failed: " + e); t = seconds + 1f; }
            // Runs 0.15 s past the wave time so the last ticks reach the full radius.
            if (t >= seconds + 0.15f)
            {
                Plugin.Log.LogInfo(string.Format("Water Shockwave: {0} hit(s).", hits));
                Destroy(gameObject);
            }
        }
    }
}
