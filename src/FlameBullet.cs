/*
 * Casts a fire shot on the server. The spell aims from the caster's eye, finds where the shot ends
 * and looks for floor under that end. It then hands these points to a new runner object and sends
 * clients the effect data packed into Quaternion fields. The runner waits the travel time and
 * strikes everything along the path and around the end once. Only when a floor was found does it
 * then burn a cylinder around the patch every half second until the fire time runs out; every
 * number it needs is copied in by Init.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using Object = UnityEngine.Object;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Flame Bullet: the toad oil, shot forward as a ball of fire.
    /// It strikes whatever lies along its path and where it ends, then lights a burning
    /// patch on the floor beneath the landing point when there is floor close enough.
    /// </summary>
    public class JiraiyaFlameBulletSpell : Spell
    {
        /// <summary>
        /// Effect codes are cast to SpellEffectType so the RPC override below can tell this spell's
        /// two effects from the ones it forwards to the base class.
        /// </summary>
        private const SpellEffectType FlameEffect = (SpellEffectType)Fx.JiraiyaFlameBulletCode;
        private const SpellEffectType FirePatchEffect = (SpellEffectType)Fx.JiraiyaFirePatchCode;

        /// <summary>
        /// Activation does all its work at once; the runner carries the timed part.
        /// </summary>
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // spellData is filled only when none was assigned, and before base.Awake so the base
            // setup already has it.
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Target search, damage and the runner exist only on the server; clients get their
            // part through RpcPlayEffect.
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                Vector3 eye, dir;
                PokeAim.Get(casterPawn, out eye, out dir);
                NetworkIdentity caster = NetworkcasterIdentity;
                // Clamping keeps a bad setting from giving a zero-length or unbounded shot; a
                // configured 100 becomes 60 m.
                float range = Mathf.Clamp(Cfg.FlameBulletRange.Value, 3f, 60f);
                // The mouth offset follows the caster's scale.
                float scale = Mathf.Clamp(casterPawn.transform.lossyScale.y, 0.2f, 3f);
                // 0.3 m forward of the eye and a little below it.
                Vector3 mouth = eye + dir * 0.3f * scale - Vector3.up * 0.2f * scale;

                // The cast starts at the eye rather than the mouth, so the shot ends where the
                // caster looks; its point is used as the end whether or not a target was found.
                Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity, eye, dir, range, 0.35f);
                Vector3 end = hit.Point;
                // With no target found, the end is pulled 0.15 m back toward the caster along the
                // aim.
                if (!hit.Found)
                {
                    end -= dir * 0.15f;
                }

                float patchRadius = Mathf.Clamp(Cfg.FlameBulletFireRadius.Value, 0.5f, 15f);
                // A fire time of zero is allowed; it skips the floor search below, so no patch is
                // made.
                float patchSeconds = Mathf.Clamp(Cfg.FlameBulletFireSeconds.Value, 0f, 60f);

                // The patch belongs on the floor under the end of the shot, not in mid-air.
                Vector3 patchCentre = end;
                // The && short-circuits, so FindPatch runs only when the fire lasts longer than
                // zero.
                bool grounded = patchSeconds > 0f && FindPatch(end, dir, out patchCentre);
                // A failed or skipped search leaves the centre on the shot's end, which still goes
                // to the runner but with a radius of zero.
                if (!grounded)
                {
                    patchCentre = end;
                }
                // Travel models a 32 m/s stream: a 16 m shot takes 0.5 s, and a 1 m shot gives
                // 0.03 s and is raised to the 0.06 s floor. The same value sets the runner's
                // strike delay and is sent to clients with both effects.
                float travel = Mathf.Clamp(Vector3.Distance(mouth, end) / 32f, 0.06f, 2f);

                // The runner lives on its own GameObject, so it outlives this cast and destroys
                // itself when done.
                GameObject runnerObject = new GameObject("MOD_FlameBullet");
                JiraiyaFireRunner runner = runnerObject.AddComponent<JiraiyaFireRunner>();
                // A radius of 0 tells the runner to stop right after the stream strike.
                runner.Init(caster, mouth, end, patchCentre, grounded ? patchRadius : 0f, patchSeconds, travel);

                // The Quaternion carries plain numbers here: x is the travel time, read back by
                // the override below.
                RpcPlayEffect(FlameEffect, end, new Quaternion(travel, 0f, 0f, 0f));
                if (grounded)
                {
                    // For the patch, x is the radius, y the fire seconds and z the travel time.
                    RpcPlayEffect(FirePatchEffect, patchCentre, new Quaternion(patchRadius, patchSeconds, travel, 0f));
                }
                Plugin.Log.LogInfo("Toad Oil Flame Bullet: stream " + Vector3.Distance(mouth, end).ToString("0.#") + "m"
                    + (grounded ? ", fire patch " + patchRadius.ToString("0.#") + "m for " + patchSeconds.ToString("0") + "s." : ", no floor for a fire patch."));
            }
            catch (Exception e)
            {
                // Failures are logged instead of thrown, so they do not escape OnSpellActivate.
                Plugin.Log.LogError("Toad Oil Flame Bullet failed: " + e);
            }
        }

        /// <summary>
        /// The floor under the shot's end. The sample starts a step behind and below the end
        /// point and looks up to 8 m down. A decoy floor near the spot is preferred. False
        /// when no floor is found, when it lies above the end, or when the ground is more
        /// than 3 m below the end.
        /// </summary>
        private bool FindPatch(Vector3 end, Vector3 dir, out Vector3 patch)
        {
            patch = end;
            // The sample starts 0.3 m back and 0.5 m down from the end; an end at height 2 samples
            // from height 1.5.
            Vector3 sample = end - dir * 0.3f - Vector3.up * 0.5f;
            Vector3 ground = Combat.FloorBelow(sample, casterPawn.transform, 8f);
            // A ground point at the sample itself counts as no floor, and ground more than 0.1 m
            // above the end would put the fire above the shot; both fail.
            if ((ground - sample).sqrMagnitude < 0.0001f || ground.y > end.y + 0.1f)
            {
                return false;
            }
            Vector3 onDecoy;
            // A decoy floor within 1.5 m of the ground point wins and skips the 3 m depth limit,
            // but must still not sit above the end.
            if (Decoys.OnFloor(ground, 1.5f, out onDecoy))
            {
                if (onDecoy.y > end.y + 0.1f)
                {
                    return false;
                }
                patch = onDecoy;
                return true;
            }
            // Example: an end at height 5 over ground at 1.5 is 3.5 m down, so no patch.
            if (end.y - ground.y > 3f)
            {
                return false;
            }
            patch = ground;
            return true;
        }

        /// <summary>
        /// Runs on each client; effect types this class does not handle go to the base.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == FlameEffect)
            {
                // When the caster identity is not set, null is passed as the caster.
                Pawn caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                Vector3 hitAt = position;
                float travel = rotation.x;
                // A missing spellData gives a default EventReference instead of a null access.
                EventReference impact = spellData != null ? spellData.impactEvent : new EventReference();
                Fx.JiraiyaFlameBullet(caster, hitAt, travel, impact);
            }
            else if (effectType == FirePatchEffect)
            {
                Fx.JiraiyaFirePatch(position, rotation.x, rotation.y, rotation.z);
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }

    /// <summary>
    /// Server runner: the stream strikes once when it reaches its end, then the burning
    /// patch deals damage every half second for its lifetime.
    /// </summary>
    internal class JiraiyaFireRunner : MonoBehaviour
    {
        /// <summary>
        /// Burn cadence in seconds, counted from the moment the stream hits.
        /// </summary>
        private const float Tick = 0.5f;

        private NetworkIdentity caster;
        private Vector3 from;
        private Vector3 to;
        private Vector3 patch;
        private float radius;
        /// <summary>
        /// Absolute Time.time marks set by Init: when the stream strikes, when the fire ends and
        /// when the next burn is due.
        /// </summary>
        private float hitAt;
        private float until;
        private float nextTick;
        /// <summary>
        /// Set once the stream strike has run, so it happens only once.
        /// </summary>
        private bool streamed;
        /// <summary>
        /// Counts monster burns only, for the log in OnDestroy.
        /// </summary>
        private int burns;

        public void Init(NetworkIdentity caster, Vector3 from, Vector3 to, Vector3 patch, float radius, float seconds, float travel)
        {
            this.caster = caster;
            this.from = from;
            this.to = to;
            this.patch = patch;
            this.radius = radius;
            // Example: travel 0.5 s and 3 s of fire at time 10 give hitAt 10.5, until 13.5 and a
            // first burn at 11.0.
            hitAt = Time.time + travel;
            until = hitAt + seconds;
            nextTick = hitAt + Tick;
        }

        private void Update()
        {
            // If the server stops, the runner removes itself without striking.
            if (!NetworkServer.active)
            {
                Object.Destroy(gameObject);
                return;
            }
            try
            {
                // Nothing happens before hitAt; the first frame at or past it runs the stream
                // strike once.
                if (!streamed)
                {
                    if (Time.time < hitAt)
                    {
                        return;
                    }
                    streamed = true;
                    StreamHits();
                }
                // Ungrounded shots (radius 0) end here right after the strike. Grounded ones end
                // once until is reached, and this check comes before the tick, so no burn lands at
                // or after it.
                if (radius <= 0f || Time.time >= until)
                {
                    Object.Destroy(gameObject);
                    return;
                }
                if (Time.time < nextTick)
                {
                    return;
                }
                // Adding to nextTick rather than resetting from Time.time keeps burns on the
                // half-second grid; after a long frame, late ticks run one per frame. In the
                // example above, burns fall at 11.0 through 13.0, five in all.
                nextTick += Tick;
                Burn();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Toad Oil Flame Bullet fire failed: " + e);
                // Any exception ends the runner, so the same fault does not repeat every frame.
                Object.Destroy(gameObject);
            }
        }

        /// <summary>
        /// The instant contact: everything along the stream's path and around its end,
        /// deduplicated by key so nothing is struck twice.
        /// </summary>
        private void StreamHits()
        {
            // A near-zero path falls back to world forward, so the push direction has a length to
            // normalize.
            Vector3 forward = to - from;
            if (forward.sqrMagnitude < 0.0001f)
            {
                forward = Vector3.forward;
            }
            // The push direction tilts slightly upwards.
            Vector3 dir = (forward.normalized + Vector3.up * 0.15f).normalized;
            int hitCount = 0;
            // Keyed by victim.Key; the capsule pass runs first, so a thing found by both passes
            // keeps its capsule entry.
            Dictionary<UnityEngine.Object, Combat.Victim> seen = new Dictionary<UnityEngine.Object, Combat.Victim>();
            // A capsule of radius 0.85 m spans the whole stream from mouth to end.
            foreach (Combat.Victim victim in Combat.GatherCapsule(caster, from, to, 0.85f, Combat.BreakValuables))
            {
                // Victims with a null key are skipped entirely.
                if (victim.Key != null && !seen.ContainsKey(victim.Key))
                {
                    seen[victim.Key] = victim;
                }
            }
            // A 1.6 m sphere at the end catches things beside the landing point.
            foreach (Combat.Victim victim in Combat.GatherSphere(caster, to, 1.6f, Combat.BreakValuables))
            {
                if (victim.Key != null && !seen.ContainsKey(victim.Key))
                {
                    seen[victim.Key] = victim;
                }
            }
            foreach (Combat.Victim victim in seen.Values)
            {
                // Only victims for which Strike returns true are counted.
                if (Combat.Strike(victim, caster, dir, Cfg.FlameBulletEnemyDamage.Value, Cfg.FlameBulletPlayerDamage.Value, Cfg.FlameBulletPropDamage.Value, 7f))
                {
                    hitCount++;
                }
            }
            if (hitCount > 0)
            {
                Plugin.Log.LogInfo("Toad Oil Flame Bullet hit " + hitCount + " thing(s).");
            }
        }

        private void Burn()
        {
            // Damage values are read each tick and floored at zero; a zero value skips that kind
            // of victim.
            int dose = Mathf.Max(0, Cfg.FlameBulletFireEnemyDamage.Value);
            int playerDose = Mathf.Max(0, Cfg.FlameBulletFirePlayerDamage.Value);
            int propDose = Mathf.Max(0, Cfg.FlameBulletFirePropDamage.Value);
            // The sphere is raised 0.8 m above the patch, and the loop trims its results to a
            // cylinder: at most radius away horizontally and from 1 m below to 2.6 m above the
            // patch. With radius 3, a victim 2 m away and 3 m up is skipped.
            foreach (Combat.Victim victim in Combat.GatherSphere(caster, patch + Vector3.up * 0.8f, radius, Combat.BreakValuables))
            {
                Vector3 flat = victim.Point - patch;
                float dy = flat.y;
                flat.y = 0f;
                if (flat.magnitude > radius || dy < -1f || dy > 2.6f)
                {
                    continue;
                }
                if (victim.Npc != null)
                {
                    // Monsters already killed are not hit again; only these hits add to burns.
                    if (dose > 0 && !victim.Npc.IsKilled)
                    {
                        victim.Npc.OnHit(dose, Vector3.up, false, caster);
                        burns++;
                    }
                }
                else if (victim.Player != null)
                {
                    // Players burn only when FriendlyFire is on.
                    if (Cfg.FriendlyFire.Value && playerDose > 0)
                    {
                        Combat.HitPlayer(victim.Player, playerDose, 0f, Vector3.up, caster, false);
                    }
                }
                else if (victim.Prop != null && propDose > 0 && !victim.Prop.isDestroyed)
                {
                    // Props already destroyed are skipped.
                    Combat.DamageProp(victim.Prop, propDose, Vector3.up * 0.5f, caster);
                }
            }
        }

        private void OnDestroy()
        {
            // Logs once per runner, and only when a monster burned.
            if (burns > 0)
            {
                Plugin.Log.LogInfo("Toad Oil Flame Bullet: the fire burned monsters " + burns + " time(s).");
            }
        }
    }
}
