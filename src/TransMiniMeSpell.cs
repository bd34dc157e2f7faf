/*
 * Changes the caster's size with two spells that cancel each other. Mini me ends any super-size
 * runner for the caster, then sends one RPC on which every client shrinks the caster and raises
 * their voice. On the caster's own machine it also swaps super size's speed entry for its own.
 * Super size starts or extends a server-side SuperSizeRunner and sends an RPC to grow the caster,
 * lower their voice and drop mini me's speed. While it runs, SuperSizeRunner sweeps a capsule
 * around the grown body every 0.15 seconds. It strikes each thing it touches at most once per 0.8
 * seconds and pushes it outward and slightly up.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Server. Mini me: shrink and, while it lasts, move faster.</summary>
    public class TransMiniMeSpell : Spell
    {
        /// <summary>
        /// SpeedBoost entries are stored under these keys, so each spell can cancel the other's
        /// speed change by removing its key.
        /// </summary>
        public const string MiniMeKey = "minime";
        public const string SuperSizeKey = "supersize";
        private const int EfMiniMe = 8201;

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

            // The super-size runner is ended on the server first, so smacking stops as soon as the
            // caster shrinks.
            SuperSizeRunner.End(casterPawn);
            float seconds = Mathf.Clamp(Cfg.MiniMeDuration.Value, 1f, 600f);
            // The rotation packs the settings: x is the duration, y the scale clamped to 0.1–0.9,
            // and z the speed value clamped to 1–6.
            RpcPlayEffect((SpellEffectType)EfMiniMe, casterPawn.transform.position,
                new Quaternion(seconds, Mathf.Clamp(Cfg.MiniMeScale.Value, 0.1f, 0.9f),
                    Mathf.Clamp(Cfg.MiniMeSpeed.Value, 1f, 6f), 0f));
            Plugin.Log.LogInfo($"Mini Me for {seconds:0}s.");
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == EfMiniMe)
            {
                Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                if (pawn == null) return;
                float dur = rotation.x;
                PawnScaleFx.Apply(pawn, rotation.y, dur);
                VoiceFx.Apply(pawn, +1f, 0f, dur);
                // Speed is applied only on the machine where this pawn is the local player.
                if (pawn.isLocalPlayer)
                {
                    SpeedBoost.Remove(pawn, SuperSizeKey); // super size's speed change goes while you're mini
                    SpeedBoost.Apply(pawn, MiniMeKey, rotation.z, dur);
                }
                Fx.Sparkle(pawn.transform.position, Fx.TransmuteGreen, 0.6f);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Server. Super size: grow while it lasts; anything close gets smacked away.</summary>
    public class TransSuperSizeSpell : Spell
    {
        private const int EfSuperSize = 8202;
        private const int EfSuperSizeHit = 8203;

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
                float seconds = Mathf.Clamp(Cfg.SuperSizeDuration.Value, 1f, 600f);
                float scale = Mathf.Clamp(Cfg.SuperSizeScale.Value, 1.1f, 3f);
                // The runner starts before the RPC. A recast extends the end time and takes the
                // new scale.
                SuperSizeRunner.Begin(this, casterPawn, NetworkcasterIdentity, scale, seconds);
                RpcPlayEffect((SpellEffectType)EfSuperSize, casterPawn.transform.position,
                    new Quaternion(seconds, scale, 0f, 0f));
                Plugin.Log.LogInfo($"Super Size (x{scale:0.#}) for {seconds:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Super Size failed: " + e); }
        }

        /// <summary>Server. Used by the runner to mark a smack.</summary>
        public void SvTouch(Vector3 at) => RpcPlayEffect((SpellEffectType)EfSuperSizeHit, at, Quaternion.identity);

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int ef = (int)effectType;
            if (ef == EfSuperSize)
            {
                Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                if (pawn == null) return;
                float dur = rotation.x;
                PawnScaleFx.Apply(pawn, rotation.y, dur);
                VoiceFx.Apply(pawn, -1f, 0f, dur);
                // This literal matches MiniMeKey, so it removes the entry mini me adds.
                if (pawn.isLocalPlayer) SpeedBoost.Remove(pawn, "minime"); // mini me's own speed goes while you're big
                Fx.Sparkle(pawn.transform.position, Fx.TransmuteGreen, 1.6f);
                Fx.Shake(position, 14f, 0.35f);
                return;
            }
            if (ef == EfSuperSizeHit)
            {
                Fx.Smack(position, spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Server. Super size: while it lasts, whatever the grown body touches - players (with friendly fire on), NPCs and
    /// movable objects - gets struck and knocked away.
    /// </summary>
    internal class SuperSizeRunner : MonoBehaviour
    {
        /// <summary>
        /// Holds one runner per pawn; End looks a runner up here to stop it.
        /// </summary>
        private static readonly Dictionary<Pawn, SuperSizeRunner> Active = new Dictionary<Pawn, SuperSizeRunner>();
        /// <summary>
        /// Last successful strike time per target, used for the 0.8 second per-target cooldown.
        /// </summary>
        private readonly Dictionary<UnityEngine.Object, float> lastHit = new Dictionary<UnityEngine.Object, float>();
        private TransSuperSizeSpell spell;
        private Pawn pawn;
        private NetworkIdentity casterId;
        private float scale;
        private float until;
        private float next;
        private int hits;
        /// <summary>
        /// Limits touch effects to one every 0.3 seconds, however many things are struck.
        /// </summary>
        private float nextEffect;

        public static void End(Pawn pawn)
        {
            if (pawn != null && Active.TryGetValue(pawn, out SuperSizeRunner current) && current != null)
                Destroy(current.gameObject);
        }

        public static void Begin(TransSuperSizeSpell spell, Pawn pawn, NetworkIdentity casterId, float scale, float duration)
        {
            if (Active.TryGetValue(pawn, out SuperSizeRunner current) && current != null)
            {
                current.until = Mathf.Max(current.until, Time.time + duration);
                // A recast applies the new scale even when the end time does not move.
                current.scale = scale;
                return;
            }
            var runner = new GameObject("MOD_SuperSizeRunner").AddComponent<SuperSizeRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.casterId = casterId;
            runner.scale = scale;
            runner.until = Time.time + duration;
            Active[pawn] = runner;
        }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            next = Time.time + 0.15f;
            try
            {
                Vector3 position = pawn.transform.position;
                // The radius grows with scale: at scale 2 it is 0.42 × 2 + 0.35 = 1.19.
                float bodyRadius = 0.42f * scale + 0.35f;
                // The capsule's lower centre sits one radius plus 0.05 above the feet, and its
                // upper centre at the larger of radius + 0.1 and 1.75 × scale − radius. At scale 2
                // that gives 1.24 and max(1.29, 2.31) = 2.31. At scale 1.1 it gives 0.862 and
                // max(0.912, 1.113) = 1.113.
                foreach (Combat.Victim victim in Combat.GatherCapsule(casterId,
                             position + Vector3.up * (bodyRadius + 0.05f),
                             position + Vector3.up * Mathf.Max(bodyRadius + 0.1f, 1.75f * scale - bodyRadius),
                             bodyRadius, Combat.BreakValuables))
                {
                    if (victim.Player != null && !Cfg.FriendlyFire.Value) continue; // friendly fire off: don't swat team-mates
                    var key = victim.Key;
                    if (key == null) continue;
                    // The same target is skipped until 0.8 seconds have passed since it was last
                    // struck.
                    if (lastHit.TryGetValue(key, out float at) && Time.time - at < 0.8f) continue;

                    Vector3 flat = DomainHelpers.Flat(victim.Point - position);
                    // A target almost on the caster's axis has no usable horizontal direction, so
                    // the caster's facing is used instead.
                    if (flat.sqrMagnitude < 0.01f) flat = DomainHelpers.Flat(pawn.transform.forward);
                    // Adding 0.35 up to a horizontal unit vector tilts the push about 19 degrees
                    // above level.
                    Vector3 pushDir = (flat.normalized + Vector3.up * 0.35f).normalized;
                    // Only a successful strike records the time and counts toward the total logged
                    // at the end.
                    if (Combat.Strike(victim, casterId, pushDir, Cfg.SuperSizeEnemyDamage.Value, Cfg.SuperSizePlayerDamage.Value, Cfg.SuperSizePropDamage.Value, 10f))
                    {
                        lastHit[key] = Time.time;
                        hits++;
                        // Touch effects are sent only for victims whose Body is null, and only
                        // when the 0.3 second throttle allows.
                        if (spell != null && victim.Body == null && Time.time >= nextEffect)
                        {
                            nextEffect = Time.time + 0.3f;
                            // The effect plays 70% of the way from a point scale units above the
                            // feet to the contact point.
                            spell.SvTouch(Vector3.Lerp(position + Vector3.up * scale, victim.Point, 0.7f));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure ends the runner instead of repeating the same error on every scan.
                Plugin.Log.LogError("Super Size failed: " + e);
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // The table entry is removed only if it still points at this runner.
            if (pawn != null && Active.TryGetValue(pawn, out SuperSizeRunner cur) && cur == this) Active.Remove(pawn);
            Plugin.Log.LogInfo($"Super Size ended ({hits} thing(s) smashed).");
        }
    }
}
