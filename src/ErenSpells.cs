/*
 * Four spells and one helper that keeps one of them running. Each spell's OnSpellActivate does its
 * work only on an active server with a caster pawn: it reads clamped config values, deals damage,
 * sets shields or timers, then sends one RpcPlayEffect. That RPC's Quaternion carries packed
 * numbers such as net ids, times, speeds and radii, not a rotation. Each spell's override of the
 * RPC body checks the effect code, unpacks those numbers and plays visuals, sounds and, for the
 * gear pull, the local player's move; other codes go to the base spell. ErenTitanRunner keeps
 * per-pawn state in a static map, cuts hits on that pawn and sends stomp and shrink effects
 * through the spell until its time ends.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Basic Slate: **Thunder Spear** — throws a concussive blast at the crosshair. It
    /// lands after its flight time and a short fuse, in a burst of noise and light,
    /// and hurts monsters, players and props around the landing point.
    /// </summary>
    public class ErenSpearSpell : Spell
    {
        private const int SpearFly = Fx.ErenSpearCode;
        private const int SpearBoom = Fx.ErenSpearBoomCode;

        /// <summary>
        /// Fills spellData from SpellDataStore when none is assigned, before base.Awake runs. The
        /// RPC handlers still guard against it being null and fall back to default sound events.
        /// </summary>
        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override bool IsInstantCast => true;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients return here after the base call; damage, timing and the effect RPC come only
            // from the server.
            if (!NetworkServer.active || casterPawn == null)
                return;

            try
            {
                PokeAim.Get(casterPawn, out var from, out var dir);
                var caster = NetworkcasterIdentity;
                // Search range is clamped to 3–80 units from config; 0.4 is passed as the cast's
                // width argument.
                var target = Combat.CastForTarget(caster, netIdentity, from, dir,
                    Mathf.Clamp(Cfg.ErenSpearRange.Value, 3f, 80f), 0.4f);
                var tip = PokeAim.WandTip(this, out var wandTip) ? wandTip : from;
                // On a miss the landing point is stepped back 0.2 units along the aim, toward the
                // caster.
                var point = target.Found ? target.Point : target.Point - dir * 0.2f;
                var speed = Mathf.Clamp(Cfg.ErenSpearSpeed.Value, 5f, 100f);
                // Flight time is the tip-to-point distance over speed, kept in 0.05–4 s; for
                // example, 30 units at speed 20 gives 1.5 s.
                var flight = Mathf.Clamp(Vector3.Distance(tip, point) / speed, 0.05f, 4f);
                var fuse = Mathf.Clamp(Cfg.ErenSpearFuse.Value, 0f, 5f);
                var radius = Mathf.Clamp(Cfg.ErenSpearRadius.Value, 1f, 12f);
                var enemy = target.Npc;
                // 0 means no enemy and becomes the whole part of the packed value sent to clients.
                var enemyId = enemy != null ? enemy.netId : 0u;
                // The delayed callback captures this local and checks it for null before sending,
                // because the spell object can be destroyed within the flight-plus-fuse delay
                // (Unity's == null is true for destroyed objects).
                var spell = this;

                // Damage is dealt once, on the server, after flight plus fuse; for example, 1.5 s
                // flight and 1 s fuse give a blast 2.5 s after the cast.
                JinwooKit.After(flight + fuse, () =>
                {
                    // Track a live enemy as it moves: land where it is now, not where
                    // it was when this was cast.
                    var at = enemy != null && !enemy.IsKilled ? enemy.CenterPosition : point;
                    // Player and prop damage are set separately from enemy damage, and negative
                    // config values become 0. BlastArea returns the count that is logged below.
                    var hits = Combat.BlastArea(caster, at, radius,
                        Mathf.Max(0, Cfg.ErenSpearEnemyDamage.Value),
                        Mathf.Max(0, Cfg.ErenSpearPlayerDamage.Value),
                        Mathf.Max(0, Cfg.ErenSpearPropDamage.Value), 18f, 0.4f);
                    if (spell != null)
                        spell.RpcPlayEffect((SpellEffectType)SpearBoom, at, new Quaternion(radius, 0f, 0f, 0f));
                    Plugin.Log.LogInfo($"Thunder Spear exploded, hitting {hits} thing(s).");
                });

                // Packs the tip in x, y, z and enemyId plus hundredths of the flight time over
                // 1000 in w. For example, id 57 and flight 1.234 s give 57 + 123/1000 = 57.123.
                // Because flight is at most 4 s, the fraction stays at or below 0.4.
                RpcPlayEffect((SpellEffectType)SpearFly, point,
                    new Quaternion(tip.x, tip.y, tip.z, enemyId + Mathf.Floor(flight * 100f) / 1000f));
            }
            catch (Exception e) { Plugin.Log.LogError("Thunder Spear failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            var code = (int)effectType;
            if (code == SpearFly)
            {
                // The flight effect carries the target's network id in the whole part
                // and the flight time in the fraction.
                var enemyId = Mathf.FloorToInt(rotation.w);
                // Undoes the packing: fraction 0.123 times 10 gives 1.23 s, kept at 0.05 s or
                // more, matching the server's lower clamp.
                var offsetSeconds = Mathf.Max(0.05f, (rotation.w - enemyId) * 10f);
                ErenFx.Spear(
                    PokeAim.StartPoint(this,
                        new Vector3(rotation.x, rotation.y, rotation.z)),
                    position, offsetSeconds, (uint)enemyId,
                    Mathf.Clamp(Cfg.ErenSpearFuse.Value, 0f, 5f));
                return;
            }

            if (code == SpearBoom)
            {
                // rotation.x is the radius sent by the delayed blast. It scales the burst, then
                // half of it sizes the poof and four times it sets the shake strength.
                JinwooKitBurstFx.Play(position, rotation.x, ErenFx.Blast, ErenFx.Spark, 40, false);
                Fx.GamePoof(position, rotation.x * 0.5f);
                Fx.Shake(position, rotation.x * 4f, 0.6f);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default, position);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Basic Slate: **Omitsu Gear** — hooks the crosshair and pulls the caster to it.
    /// </summary>
    public class ErenGearSpell : Spell
    {
        private const int GearPull = Fx.ErenGearCode;

        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override bool IsInstantCast => true;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;

            try
            {
                PokeAim.Get(casterPawn, out var from, out var dir);
                var range = Mathf.Clamp(Cfg.ErenGearRange.Value, 3f, 60f);
                // Measures clear distance along the aim, excluding the caster's own transform. A
                // result near the full range means nothing was hit.
                var hookDist = Combat.FreeDistance(from, dir, range, 0.15f, casterPawn.transform);

                // Refuses, with a refund, when nothing blocks the ray within range (within 0.05 of
                // it) or the hook would be closer than 1.5 units.
                if (hookDist >= range - 0.05f || hookDist < 1.5f)
                {
                    JinwooKit.Refund(this, "Maneuver Gear",
                        hookDist < 1.5f ? "too close to hook" : "nothing to hook onto in range");
                    return;
                }

                var hook = from + dir * hookDist;
                var speed = Mathf.Clamp(Cfg.ErenGearSpeed.Value, 4f, 60f);

                // Shield the caster for the whole pull.
                PlayerShield.Add(casterPawn, "ErenGear", hookDist / speed + 0.8f);

                // Packs the caster's net id in x and the aim direction scaled by speed in y, z, w,
                // so the receiver gets both direction and speed from one vector.
                RpcPlayEffect((SpellEffectType)GearPull, hook,
                    new Quaternion(casterPawn.netId, dir.x * speed, dir.y * speed, dir.z * speed));
            }
            catch (Exception e) { Plugin.Log.LogError("Maneuver Gear failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == GearPull)
            {
                // Resolves the caster from the packed id; without a pawn there is nothing to move
                // or draw, so the effect is dropped.
                var pawn = JinwooKit.CasterOf(this, rotation.x);
                if (pawn == null)
                    return;

                var dir = new Vector3(rotation.y, rotation.z, rotation.w);
                var pathLength = dir.magnitude;

                // A near-zero vector cannot be normalized, so the pawn's facing is used instead.
                if (dir.sqrMagnitude < 0.0001f)
                    dir = pawn.transform.forward;
                dir.Normalize();

                // The pull stops 0.9 units short of the hook. When aiming more than about 30°
                // upward (dir.y over 0.5), it also stops 1.4 units lower.
                var end = position - dir * 0.9f;
                if (dir.y > 0.5f)
                    end -= Vector3.up * 1.4f;

                // The packed direction's length is the server's pull speed; below 2 the
                // configured speed is used instead.
                var speed = pathLength >= 2f
                    ? Mathf.Clamp(pathLength, 4f, 60f)
                    : Mathf.Clamp(Cfg.ErenGearSpeed.Value, 4f, 60f);
                // Travel time is the distance to the end over speed plus 0.5 s, and this time is
                // shared by the mover and the rope effect.
                var seconds = Vector3.Distance(pawn.transform.position, end) / speed + 0.5f;

                // Only the client that owns the pawn moves it; every receiver still draws the gear
                // effect and plays the cast sound.
                if (pawn.isLocalPlayer)
                    MayuriMover.Begin(pawn, end, speed, seconds);
                ErenFx.Gear(pawn, position, seconds);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default, pawn.transform.position);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// **Smoke Signal** (Gold) — drops a flare/marker at where the caster is standing,
    /// visible to everyone. Nothing else; no heal, no ward.
    /// </summary>
    public class ErenSignalSpell : Spell
    {
        private const int SignalFlare = Fx.ErenSignalCode;

        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override bool IsInstantCast => true;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;

            try
            {
                // Flare lifetime is clamped to 3–300 s and packed in y; it drives both the flare
                // effect and the screen marker.
                var seconds = Mathf.Clamp(Cfg.ErenSignalSeconds.Value, 3f, 300f);
                var at = casterPawn.transform.position;
                // Measured ceiling above the caster's head, for the flare's lift.
                var ceiling = Combat.HeadroomAbove(at + Vector3.up * 1.5f, casterPawn.transform, 12f);
                // Packs the caster id in x, seconds in y and the measured headroom in z.
                RpcPlayEffect((SpellEffectType)SignalFlare, at, new Quaternion(casterPawn.netId, seconds, ceiling, 0f));
                Plugin.Log.LogInfo($"Smoke Signal for {seconds:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Smoke Signal failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == SignalFlare)
            {
                var pawn = JinwooKit.CasterOf(this, rotation.x);
                // When the caster can't be resolved from the packed id, the marker reads "Signal's
                // signal".
                var who = pawn != null ? pawn.PlayerName : "Signal";
                ErenFx.Signal(position, rotation.y, rotation.z);
                // The marker sits 2 units above the drop point and lasts the same seconds as the
                // flare.
                JinwooKitScreenMarker.Show(position + Vector3.up * 2f, null, who + "'s signal",
                    ErenFx.Smoke, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default, position);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// **Titan Shift** (Snowblind) — grow the caster for a while: lightning and steam on
    /// cast, a shove around the caster, then while walking a stomp every few seconds.
    /// </summary>
    public class ErenTitanSpell : Spell
    {
        internal const int TitanOn = Fx.ErenTitanCode;
        internal const int TitanStomp = Fx.ErenTitanStompCode;
        internal const int TitanOff = Fx.ErenTitanEndCode;

        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override bool IsInstantCast => true;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;

            try
            {
                var seconds = Mathf.Clamp(Cfg.ErenTitanSeconds.Value, 2f, 120f);
                var scale = Mathf.Clamp(Cfg.ErenTitanScale.Value, 1.2f, 4f);
                var at = casterPawn.transform.position;

                // Opening shove centred one unit above the feet, dealing no player damage; only
                // enemies and props take the configured amounts.
                Combat.BlastArea(NetworkcasterIdentity, at + Vector3.up,
                    Mathf.Clamp(Cfg.ErenTitanShiftRadius.Value, 1f, 15f),
                    Mathf.Max(0, Cfg.ErenTitanShiftDamage.Value), 0,
                    Mathf.Max(0, Cfg.ErenTitanPropDamage.Value), 20f, 0.5f);

                // Starts the runner before the grow effect is sent. On a recast the runner only
                // restarts its clock, while a new TitanOn is still sent with the new seconds.
                ErenTitanRunner.Begin(this, casterPawn, seconds);
                RpcPlayEffect((SpellEffectType)TitanOn, at,
                    new Quaternion(casterPawn.netId, seconds, scale, 0f));
                Plugin.Log.LogInfo($"Titan Shift for {seconds:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Titan Shift failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            var code = (int)effectType;
            if (code == TitanOn)
            {
                var pawn = JinwooKit.CasterOf(this, rotation.x);
                ErenFx.Lightning(position);
                if (pawn != null)
                {
                    PawnScaleFx.Apply(pawn, rotation.z, rotation.y);
                    ErenFx.Steam(pawn, rotation.y);
                }
                Fx.Shake(position, 20f, 1f);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default, position);
                return;
            }

            // Stomps carry only the radius, in x, which sizes the dust burst.
            if (code == TitanStomp)
            {
                JinwooKitBurstFx.Play(position + Vector3.up * 0.1f, rotation.x,
                    ErenFx.Dust, ErenFx.Smoke * 0.6f, 16, true);
                Fx.Shake(position, 10f, 0.35f);
                return;
            }

            // Sent by the runner on teardown; restores the pawn's scale when the pawn still
            // resolves.
            if (code == TitanOff)
            {
                var pawn = JinwooKit.CasterOf(this, rotation.x);
                if (pawn != null)
                    PawnScaleFx.End(pawn);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Drives the time a caster spends grown (`ErenTitanSeconds`): the stomp that
    /// knocks back what is around their feet every so often while walking, and the
    /// cut to the damage they take. One per pawn, not one per cast — casting again
    /// while already grown refreshes the clock instead of stacking two runners.
    /// </summary>
    internal class ErenTitanRunner : MonoBehaviour
    {
        /// <summary>
        /// Maps each grown pawn to its runner so Begin can find it and refresh it. Entries are
        /// removed in OnDestroy only by the runner that owns them.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<Pawn, ErenTitanRunner> Active =
            new System.Collections.Generic.Dictionary<Pawn, ErenTitanRunner>();

        private Spell spell;
        private Pawn pawn;
        /// <summary>
        /// Kept apart from pawn so the shrink RPC can still name the pawn after the Pawn object is
        /// gone.
        /// </summary>
        private uint pawnId;
        private float until;
        private float nextStomp;
        private Vector3 lastPos;
        private string key;

        public static void Begin(Spell spell, Pawn pawn, float seconds)
        {
            // The null check also catches an entry whose runner object was already destroyed; a
            // new runner then replaces it.
            if (Active.TryGetValue(pawn, out var existing) && existing != null)
            {
                existing.until = Time.time + seconds;
                return;
            }

            var runner = new GameObject("MOD_ErenTitan").AddComponent<ErenTitanRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.pawnId = pawn.netId;
            runner.until = Time.time + seconds;
            runner.lastPos = pawn.transform.position;
            // The first stomp check comes 0.6 s after growing.
            runner.nextStomp = Time.time + 0.6f;
            // The filter key is per pawn, so two grown pawns keep separate hit filters.
            runner.key = "ErenTitan" + pawn.netId;
            Active[pawn] = runner;

            PlayerHits.AddFilter(runner.key, 100, runner.Filter);
            // Either round event destroys the runner, and OnDestroy then sends the shrink.
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        // Cuts the damage and the push the grown pawn takes.
        private void Filter(PlayerHits.Hit hit)
        {
            // Registered filters see every player hit, so only hits on this runner's pawn are
            // changed.
            if (hit == null || hit.Pawn != pawn)
                return;

            // Scales damage by the config factor clamped to 0–1; for example, 20 damage at 0.5
            // becomes 10. Knockback is cut to 30%.
            hit.Damage = Mathf.RoundToInt(hit.Damage *
                                          Mathf.Clamp01(Cfg.ErenTitanDamageTaken.Value));
            hit.ImpactForce *= 0.3f;
        }

        private void Stop()
        {
            // Round events can fire after the runner is already destroyed; Unity's null check
            // skips the second Destroy.
            if (this != null)
                Destroy(gameObject);
        }

        private void Update()
        {
            // Ends the effect when the server stops, the pawn is gone or dead, or time is up;
            // destroying runs OnDestroy's cleanup.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }

            if (Time.time < nextStomp)
                return;

            var interval = Mathf.Clamp(Cfg.ErenTitanStompEvery.Value, 0.2f, 10f);
            // The next check is scheduled before the movement test, so a check while standing
            // still still waits a full interval.
            nextStomp = Time.time + interval;

            var pos = pawn.transform.position;

            // Only while actually walking — standing still doesn't stomp.
            var moved = JinwooKit.Flat(pos - lastPos).magnitude;
            lastPos = pos;
            // Requires an average of 0.8 units per second over the interval; for example, with a 2
            // s interval the pawn must have moved 1.6 units.
            if (moved < 0.8f * interval)
                return;

            var radius = Mathf.Clamp(Cfg.ErenTitanStompRadius.Value, 1f, 12f);
            // The stomp is credited to the grown pawn and deals no player damage.
            Combat.BlastArea(pawn.netIdentity, pos + Vector3.up * 0.4f, radius,
                Mathf.Max(0, Cfg.ErenTitanEnemyDamage.Value), 0,
                Mathf.Max(0, Cfg.ErenTitanPropDamage.Value), 14f, 0.5f);
            Send(ErenTitanSpell.TitanStomp, pos, radius);
        }

        private void Send(int code, Vector3 at, float x)
        {
            try
            {
                if (spell != null)
                    spell.RpcPlayEffect((SpellEffectType)code, at,
                        new Quaternion(x, 0f, 0f, 0f));
            }
            catch (Exception) { spell = null; }
        }

        private void OnDestroy()
        {
            // Undoes every registration Begin made.
            PlayerHits.RemoveFilter(key);
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (pawn != null && Active.TryGetValue(pawn, out var current) && current == this)
                Active.Remove(pawn);

            // Always send the shrink, also when torn down at a round change.
            try
            {
                // The shrink is sent only from the server and with a usable spell, using the saved
                // pawnId; position falls back to the origin when the pawn is gone.
                if (NetworkServer.active && spell != null)
                    spell.RpcPlayEffect((SpellEffectType)ErenTitanSpell.TitanOff,
                        pawn != null ? pawn.transform.position : Vector3.zero,
                        new Quaternion(pawnId, 0f, 0f, 0f));
            }
            catch (Exception) { }
        }
    }
}
