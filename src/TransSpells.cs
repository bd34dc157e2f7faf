/*
 * Two transformation spells that change the caster's size. On the server, each spell's activation
 * clamps its config values and packs them into the rotation argument of RpcPlayEffect, and every
 * client unpacks them to apply scale, voice and speed locally. Super Size also starts a
 * SuperSizeRunner on the server, one per pawn, which damages what the giant touches and reports
 * hits back through the spell's SvTouch so each client plays a smack. Each spell cancels the
 * other: Mini Me ends a running giant, and both drop the other's speed entry on the caster's
 * client.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Mini Me: the caster shrinks, speeds up and goes high-pitched. Scale and
    // voice are applied on every client (PawnScaleFx / VoiceFx), the speed
    // boost on the caster's own client (SpeedBoost), all for the duration.
    public class TransMiniMeSpell : Spell
    {
        /// <summary>
        /// Names of the SpeedBoost entries. They are public so that either spell can remove the
        /// other's entry by name.
        /// </summary>
        public const string MiniMeKey = "minime";
        public const string SuperSizeKey = "supersize";

        private const int MiniMeEffect = Fx.MiniMeCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // Loads spellData from SpellDataStore when none is set, so it is filled before
            // base.Awake runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server decides and broadcasts. Clients act only when the RPC reaches them.
            if (!NetworkServer.active || casterPawn == null) return;
            // A giant ends early if Mini Me is cast mid-effect; one avatar change at a time.
            SuperSizeRunner.End(casterPawn);
            float dur = Mathf.Clamp(Cfg.MiniMeDuration.Value, 1f, 600f);
            // The Quaternion only carries numbers: x is the duration, y the scale and z the speed
            // factor. For example, a configured scale of 1.5 is clamped to 0.9 and a speed of 10
            // to 6.
            RpcPlayEffect((SpellEffectType)MiniMeEffect,
                casterPawn.transform.position,
                new Quaternion(dur,
                    Mathf.Clamp(Cfg.MiniMeScale.Value, 0.1f, 0.9f),
                    Mathf.Clamp(Cfg.MiniMeSpeed.Value, 1f, 6f), 0f));
            Plugin.Log.LogInfo(string.Format("Mini Me for {0:0}s.", dur));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == MiniMeEffect)
            {
                // Runs on every client. Without a resolvable caster pawn, nothing is shown.
                Pawn owner = casterIdentity != null ? casterIdentity.GetComponent<Pawn>() : null;
                if (owner == null) return;
                float dur = rotation.x;
                PawnScaleFx.Apply(owner, rotation.y, dur);
                // Passes 1 where Super Size passes -1, giving the high voice rather than the deep
                // one.
                VoiceFx.Apply(owner, 1f, 0f, dur);
                // The speed change is made only on the client that owns the caster.
                if (owner.isLocalPlayer)
                {
                    // One speed effect at a time: a Giant's slowdown ends here.
                    SpeedBoost.Remove(owner, SuperSizeKey);
                    SpeedBoost.Apply(owner, MiniMeKey, rotation.z, dur);
                }
                Fx.Sparkle(owner.transform.position, Fx.TransmuteGreen, 0.6f);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Super Size: the caster grows and his voice deepens. While giant the
    // server smashes whatever he walks into: enemies, players and props, with
    // a smack effect per hit.
    public class TransSuperSizeSpell : Spell
    {
        private const int SuperSizeEffect = Fx.SuperSizeCode;
        private const int SuperSizeTouchEffect = Fx.SuperSizeHitCode;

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
                // Duration is kept within 1 to 600 seconds and scale within 1.1 to 3, so Super
                // Size never shrinks the caster.
                float dur = Mathf.Clamp(Cfg.SuperSizeDuration.Value, 1f, 600f);
                float scale = Mathf.Clamp(Cfg.SuperSizeScale.Value, 1.1f, 3f);
                // Starts or extends the runner before broadcasting, so the damage sweep exists as
                // soon as clients grow the avatar.
                SuperSizeRunner.Begin(this, casterPawn, casterIdentity, scale, dur);
                RpcPlayEffect((SpellEffectType)SuperSizeEffect,
                    casterPawn.transform.position,
                    new Quaternion(dur, scale, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Super Size (x{0:0.#}) for {1:0}s.", scale, dur));
            }
            catch (Exception e) { Plugin.Log.LogError("Super Size failed: " + e); }
        }

        // Server: something got smashed; play the smack on every client.
        public void SvTouch(Vector3 at)
        {
            // Only the position matters here. The identity rotation carries no data for the smack.
            RpcPlayEffect((SpellEffectType)SuperSizeTouchEffect, at, Quaternion.identity);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int et = (int)effectType;
            if (et == SuperSizeEffect)
            {
                Pawn owner = casterIdentity != null ? casterIdentity.GetComponent<Pawn>() : null;
                if (owner == null) return;
                float dur = rotation.x;
                PawnScaleFx.Apply(owner, rotation.y, dur);
                VoiceFx.Apply(owner, -1f, 0f, dur);
                // Drops any Mini Me speed boost so the giant does not keep its speed.
                if (owner.isLocalPlayer) SpeedBoost.Remove(owner, TransMiniMeSpell.MiniMeKey);
                Fx.Sparkle(owner.transform.position, Fx.TransmuteGreen, 1.6f);
                Fx.Shake(position, 14f, 0.35f);
                return;
            }
            if (et == SuperSizeTouchEffect)
            {
                Vector3 at = position;
                Fx.Smack(at, spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // The server-side giant runner: every 0.15s it sweeps an avatar-sized
    // capsule around the caster and strikes whatever Combat.GatherCapsule finds.
    // Each object is hit at most once per 0.8s so a sweeping caster doesn't
    // multi-shot the same body.
    internal class SuperSizeRunner : MonoBehaviour
    {
        /// <summary>
        /// Maps each pawn to its live runner. Begin reuses an entry, End destroys one, and
        /// OnDestroy clears it.
        /// </summary>
        private static readonly Dictionary<Pawn, SuperSizeRunner> Active =
            new Dictionary<Pawn, SuperSizeRunner>();

        private TransSuperSizeSpell spell;
        private Pawn pawn;
        private NetworkIdentity casterId;
        private float scale;
        /// <summary>
        /// An absolute Time.time deadline, not a remaining duration.
        /// </summary>
        private float until;
        private float next;
        /// <summary>
        /// Last hit time for each victim key, read by the 0.8 second cooldown.
        /// </summary>
        private readonly Dictionary<UnityEngine.Object, float> lastHit = new Dictionary<UnityEngine.Object, float>();
        private int hits;
        /// <summary>
        /// Shared across all victims, so smack effects are limited to one every 0.3 seconds no
        /// matter how many things are hit.
        /// </summary>
        private float nextEffect;

        /// <summary>
        /// Only destroys the GameObject. The Active entry is removed later, in OnDestroy.
        /// </summary>
        public static void End(Pawn pawn)
        {
            SuperSizeRunner runner;
            if (pawn != null && Active.TryGetValue(pawn, out runner) && runner != null)
                UnityEngine.Object.Destroy(runner.gameObject);
        }

        public static void Begin(TransSuperSizeSpell spell, Pawn pawn, NetworkIdentity casterId, float scale, float duration)
        {
            SuperSizeRunner runner;
            // A recast during the effect keeps whichever end time is later and takes the new
            // scale. For example, with 5 seconds left, a recast of 10 seconds sets the end to now
            // plus 10.
            if (Active.TryGetValue(pawn, out runner) && runner != null)
            {
                runner.until = Mathf.Max(runner.until, Time.time + duration);
                runner.scale = scale;
                return;
            }
            SuperSizeRunner fresh = new GameObject("MOD_SuperSizeRunner").AddComponent<SuperSizeRunner>();
            fresh.spell = spell;
            fresh.pawn = pawn;
            fresh.casterId = casterId;
            fresh.scale = scale;
            fresh.until = Time.time + duration;
            Active[pawn] = fresh;
        }

        private void Update()
        {
            // The runner ends itself on losing server status, or when the pawn is gone, dead or
            // out of time.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            next = Time.time + 0.15f;
            try
            {
                Vector3 foot = pawn.transform.position;
                // The capsule grows with scale. At scale 2, the radius is 0.84 + 0.35 = 1.19, the
                // lower sphere centre sits 1.24 above the feet, and the top sits at max(1.29, 3.5
                // - 1.19) = 2.31.
                float radius = 0.42f * scale + 0.35f;
                Vector3 top = foot + Vector3.up * Mathf.Max(radius + 0.1f, 1.75f * scale - radius);
                foreach (Combat.Victim v in Combat.GatherCapsule(casterId,
                    foot + Vector3.up * (radius + 0.05f), top, radius, Combat.BreakValuables))
                {
                    if (v.Player != null && !Cfg.FriendlyFire.Value) continue; // host opt-out
                    UnityEngine.Object key = v.Key;
                    if (key == null) continue;
                    float at;
                    // Skips anything struck less than 0.8 seconds ago.
                    if (lastHit.TryGetValue(key, out at) && Time.time - at < 0.8f) continue;
                    // Push away from the caster (along his facing if the thing is
                    // right at his feet), tilted a little upward.
                    Vector3 dir = DomainHelpers.Flat(v.Point - foot);
                    if (dir.sqrMagnitude < 0.01f) dir = DomainHelpers.Flat(pawn.transform.forward);
                    Vector3 upward = (dir.normalized + Vector3.up * 0.35f).normalized;
                    // When Strike reports no hit, no time is recorded, so the same victim is tried
                    // again on the next 0.15 second sweep.
                    if (!Combat.Strike(v, casterId, upward,
                        Cfg.SuperSizeEnemyDamage.Value, Cfg.SuperSizePlayerDamage.Value,
                        Cfg.SuperSizePropDamage.Value, 10f)) continue;
                    lastHit[key] = Time.time;
                    hits++;
                    // The smack is placed 70% of the way from a point one scale unit above the
                    // feet toward the hit point.
                    if (spell != null && v.Body == null && Time.time >= nextEffect)
                    {
                        nextEffect = Time.time + 0.3f;
                        spell.SvTouch(Vector3.Lerp(foot + Vector3.up * scale, v.Point, 0.7f));
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Super Size failed: " + e);
                // A failure ends the giant's damage sweep rather than letting it throw every tick.
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            SuperSizeRunner self;
            // Removes the entry only when it still points to this runner, leaving any other
            // runner's entry in place.
            if (pawn != null && Active.TryGetValue(pawn, out self) && self == this)
                Active.Remove(pawn);
            Plugin.Log.LogInfo(string.Format("Super Size ended ({0} thing(s) smashed).", hits));
        }
    }
}
