/*
 * Fires a flame bolt from the caster's aim and damages what lies along it when it lands. It can
 * also leave a timed burning patch on the floor under the impact. The spell runs on the server: it
 * aims, finds the impact, looks for a floor with FindPatch, hands everything to a
 * JiraiyaFireRunner, and broadcasts a bolt effect plus a fire effect when a floor was found. The
 * runner waits out the bolt's travel time, strikes the stream once, then burns the patch every
 * half second until it expires. Both RPC payloads pack their numbers into Quaternion fields.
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
    // Toad Oil Flame Bullet: a fireball that burns everything in its path and,
    // where it hits a floor, leaves a burning patch behind.
    public class JiraiyaFlameBulletSpell : Spell
    {
        /// <summary>
        /// These effect codes are matched in the RPC handler, and any other code goes to the base
        /// handler.
        /// </summary>
        private const int BulletCode = 8801;
        private const int FireCode = 8808;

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

            try {
                Vector3 origin, forward;
                PokeAim.Get(casterPawn, out origin, out forward);
                var casterId = NetworkcasterIdentity;
                var range = Mathf.Clamp(Cfg.FlameBulletRange.Value, 3f, 60f);

                var casterScale = Mathf.Clamp(casterPawn.transform.lossyScale.y, 0.2f, 3f);
                // The visual start sits 0.3 m forward and 0.2 m down, both scaled by the caster's
                // height, while the hit test still starts at the aim origin.
                var start = origin + forward * 0.3f * casterScale - Vector3.up * 0.2f * casterScale;
                var hit = Combat.CastForTarget(casterId, netIdentity, origin, forward, range, 0.35f);
                var end = hit.Point;
                // When nothing was hit, the end point is pulled 0.15 m back along the aim.
                if (!hit.Found) end -= forward * 0.15f;

                var radius = Mathf.Clamp(Cfg.FlameBulletFireRadius.Value, 0.5f, 15f);
                var seconds = Mathf.Clamp(Cfg.FlameBulletFireSeconds.Value, 0f, 60f);

                // Find the floor behind the impact point before leaving it.
                Vector3 patch = end;
                // A fire time of 0 skips the floor search, so no patch is made.
                var onFloor = seconds > 0f && FindPatch(end, forward, out patch);
                if (!onFloor) patch = end;

                // Travel time assumes 32 m/s, so 16 m takes 0.5 s. It is held to 0.06–2 s, so a 1
                // m bolt still takes 0.06 s.
                var travel = Mathf.Clamp(Vector3.Distance(start, end) / 32f, 0.06f, 2f);

                var go = new GameObject("MOD_FlameBullet");
                var runner = go.AddComponent<JiraiyaFireRunner>();
                runner.Init(casterId, start, end, patch,
                    onFloor ? radius : 0f, seconds, travel);

                // x carries the travel time, the same value the runner waits before dealing
                // damage.
                RpcPlayEffect((SpellEffectType)BulletCode, end,
                    new Quaternion(travel, 0f, 0f, 0f));
                if (onFloor)
                    RpcPlayEffect((SpellEffectType)FireCode, patch,
                        new Quaternion(radius, seconds, travel, 0f));

                Plugin.Log.LogInfo(string.Format(
                    "Toad Oil Flame Bullet: stream {0:0.#}m",
                    Vector3.Distance(start, end)) +
                    (onFloor ? string.Format(", fire patch {0:0.#}m for {1:0}s.",
                        radius, seconds) : ", no floor for a fire patch."));
            } catch (Exception e) {
                Plugin.Log.LogError("Toad Oil Flame Bullet failed: " + e);
            }
        }

        /// <summary>
        /// Returns false when no usable floor is found, and patch is then left at end.
        /// </summary>
        private bool FindPatch(Vector3 end, Vector3 dir, out Vector3 patch)
        {
            patch = end;
            // The probe starts 0.3 m back along the bolt and 0.5 m below the impact, so a wall hit
            // searches for floor on the caster's side of the wall.
            var probe = end - dir * 0.3f - Vector3.up * 0.5f;
            var floor = Combat.FloorBelow(probe, casterPawn.transform, 8f);
            // FloorBelow returning the probe itself counts as no floor, and a floor above the
            // impact point is rejected as well.
            if ((floor - probe).sqrMagnitude < 0.0001f || floor.y > end.y + 0.1f)
                return false;

            Vector3 onProp;
            // A prop surface within 1.5 m is used before the floor, unless it lies above the
            // impact point.
            if (Decoys.OnFloor(floor, 1.5f, out onProp)) {
                if (onProp.y > end.y + 0.1f) return false;
                patch = onProp; return true;
            }
            // An impact more than 3 m above the floor leaves no patch. An end at y 2 over a floor
            // at 0 burns, while an end at y 5 does not.
            if (end.y - floor.y > 3f) return false;
            patch = floor;
            return true;
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            var type = (int)effectType;
            if (type == BulletCode) {
                var who = NetworkcasterIdentity != null
                    ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // The caster's Pawn, or null when the identity is gone, is passed with the travel
                // time and the impact sound.
                Fx.JiraiyaFlameBullet(who, position, rotation.x,
                    spellData != null ? spellData.impactEvent : default(EventReference));
            }
            else if (type == FireCode)
                Fx.JiraiyaFirePatch(position, rotation.x, rotation.y, rotation.z);
            else
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                    effectType, position, rotation);
        }
    }

    // The stream of fire itself: burns everything along its path when it
    // lands, then a burning patch where it hit a floor.
    internal class JiraiyaFireRunner : MonoBehaviour
    {
        /// <summary>
        /// Seconds between fire-patch damage passes.
        /// </summary>
        private const float Tick = 0.5f;

        private NetworkIdentity caster;
        private Vector3 from, to, patch;
        private float radius;
        private float hitAt;
        private float until;
        private float nextTick;
        /// <summary>
        /// Set once the stream has struck, so StreamHits runs only once per runner.
        /// </summary>
        private bool streamed;
        /// <summary>
        /// Counts enemy burns only, for the log written in OnDestroy.
        /// </summary>
        private int burns;

        public void Init(NetworkIdentity caster, Vector3 from, Vector3 to,
            Vector3 patch, float radius, float seconds, float travel)
        {
            this.caster = caster;
            this.from = from; this.to = to; this.patch = patch;
            this.radius = radius;
            // Damage waits for the bolt's travel time. The fire lasts seconds after impact, and
            // its first burn comes half a second after impact.
            hitAt = Time.time + travel;
            until = hitAt + seconds;
            nextTick = hitAt + Tick;
        }

        private void Update()
        {
            // The runner acts only where the server runs.
            if (!NetworkServer.active) { Destroy(gameObject); return; }

            try {
                if (!streamed) {
                    if (Time.time < hitAt) return;
                    streamed = true;
                    StreamHits();
                }

                // With no patch, the runner ends right after the stream; otherwise it ends at
                // until.
                if (radius <= 0f || Time.time >= until) {
                    Destroy(gameObject); return;
                }
                if (Time.time < nextTick) return;
                // Adding Tick to the schedule keeps a fixed cadence. With 5 s of fire, burns fall
                // at 0.5 through 4.5 s after impact, nine passes, because the pass due at 5 s
                // meets the until check first.
                nextTick += Tick;
                Burn();
            } catch (Exception e) {
                Plugin.Log.LogError("Toad Oil Flame Bullet fire failed: " + e);
                // Any error ends the runner rather than failing again every frame.
                Destroy(gameObject);
            }
        }

        // One hit along the line of the bolt, counted per target.
        private void StreamHits()
        {
            var line = to - from;
            // A zero-length line cannot be normalised, so Vector3.forward gives the push direction
            // instead.
            if (line.sqrMagnitude < 0.0001f) line = Vector3.forward;
            // The push is the bolt's direction tilted up by 0.15.
            var capDir = (line.normalized + Vector3.up * 0.15f).normalized;

            var hits = 0;
            var victims = new System.Collections.Generic.Dictionary<UnityEngine.Object, Combat.Victim>();
            // A 0.85 capsule along the stream and a 1.6 sphere at the impact are merged by Key, so
            // a target caught by both is struck once.
            foreach (var v in Combat.GatherCapsule(caster, from, to, 0.85f,
                Combat.BreakValuables)) {
                if (v.Key != null && !victims.ContainsKey(v.Key))
                    victims[v.Key] = v;
            }
            foreach (var v in Combat.GatherSphere(caster, to, 1.6f, Combat.BreakValuables)) {
                if (v.Key != null && !victims.ContainsKey(v.Key))
                    victims[v.Key] = v;
            }
            foreach (var victim in victims.Values) {
                // hits counts only the strikes that Combat.Strike reports as landed.
                if (Combat.Strike(victim, caster, capDir,
                    Cfg.FlameBulletEnemyDamage.Value,
                    Cfg.FlameBulletPlayerDamage.Value,
                    Cfg.FlameBulletPropDamage.Value, 7f)) hits++;
            }
            if (hits > 0)
                Plugin.Log.LogInfo(string.Format(
                    "Toad Oil Flame Bullet hit {0} thing(s).", hits));
        }

        private void Burn()
        {
            var enemyHit = Mathf.Max(0, Cfg.FlameBulletFireEnemyDamage.Value);
            var playerHit = Mathf.Max(0, Cfg.FlameBulletFirePlayerDamage.Value);
            var propHit = Mathf.Max(0, Cfg.FlameBulletFirePropDamage.Value);

            // The gather sphere is centred 0.8 m above the patch.
            foreach (var victim in Combat.GatherSphere(caster,
                patch + Vector3.up * 0.8f, radius, Combat.BreakValuables)) {
                // Keep only what is genuinely near the floor patch, not a
                // sphere that happened to brush its top.
                var flat = victim.Point - patch;
                var dy = flat.y;
                flat.y = 0f;
                // A victim is kept when it is within radius horizontally and from 1 m below to 2.6
                // m above the patch.
                if (flat.magnitude > radius || dy < -1f || dy > 2f * 1.3f) continue;

                if (victim.Npc != null) {
                    // Dead NPCs are skipped, and so is a damage of 0.
                    if (enemyHit > 0 && !victim.Npc.IsKilled) {
                        victim.Npc.OnHit(enemyHit, Vector3.up, false, caster);
                        burns++;
                    }
                }
                else if (victim.Player != null) {
                    // Players burn only when friendly fire is on.
                    if (Cfg.FriendlyFire.Value && playerHit > 0)
                        Combat.HitPlayer(victim.Player, playerHit, 0f, Vector3.up, caster, false);
                }
                else if (victim.Prop != null) {
                    if (propHit > 0 && !victim.Prop.isDestroyed)
                        Combat.DamageProp(victim.Prop, propHit, Vector3.up * 0.5f, caster);
                }
            }
        }

        private void OnDestroy()
        {
            if (burns > 0)
                Plugin.Log.LogInfo(string.Format(
                    "Toad Oil Flame Bullet: the fire burned monsters {0} time(s).", burns));
        }
    }
}
