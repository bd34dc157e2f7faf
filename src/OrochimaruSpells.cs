/*
 * Three instant-cast spells make their game decisions only on the server and send visual and sound
 * effects to clients through RpcPlayEffect, packing extra numbers into the Quaternion rotation
 * argument instead of an orientation. The stab spell picks one target and spawns a short-lived
 * runner object that deals the damage after a delay that grows with distance. The curse spell
 * either puts a timed damage multiplier for another player into a static table, or starts a
 * damage-over-time runner on a monster or breakable prop. Three Harmony prefixes read that table
 * to scale damage, and a watcher object prunes it. The snake spell finds the floor under the aim
 * and hands the run to a snake runner, and its Sv methods broadcast the snake's effects. The curse
 * and snake spells give the charge back when they find no valid target.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Orochimaru - Totsuka Sword ("Kusanagi no Tsurugi").
    ///
    /// A quick stab at whatever is under the crosshair. After a short delay that grows with distance it hits a
    /// monster and smashes objects around it, another player when friendly fire is on, or a breakable prop.
    ///
    /// Awake fills in the spell data from the store when the spell has none.
    /// </summary>
    public class OrochimaruKusanagiSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        /// <summary>
        /// Fills spellData from the store only when nothing was assigned, and does so before
        /// base.Awake runs.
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
            // Target choice and damage happen only on the server with a live caster pawn; any
            // other call stops after the base handling.
            if (!NetworkServer.active || casterPawn == null) { return; }

            try
            {
                PokeAim.Get(casterPawn, out Vector3 from, out Vector3 dir);
                NetworkIdentity caster = NetworkcasterIdentity;
                // A configured range of 100 becomes 80, and 1 becomes 3.
                float range = Mathf.Clamp(Cfg.KusanagiRange.Value, 3f, 80f);

                Combat.TargetHit impact = Combat.CastForTarget(caster, netIdentity, from, dir, range, 0.35f);

                int kind = 0;
                uint victimId = 0;
                NetworkPhysicsPropDestroy hitProp = null;

                // Priority is monster, then player, then a prop found in the obstacle's parents.
                // An obstacle with no NetworkPhysicsPropDestroy leaves kind 0 and id 0, so only
                // the effect plays.
                if (impact.Npc != null) { kind = 1; victimId = impact.Npc.netId; }
                else if (impact.Player != null) { kind = 3; victimId = impact.Player.netId; }
                else if (impact.Obstacle != null)
                {
                    hitProp = impact.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>();
                    if (hitProp != null) { kind = 2; victimId = hitProp.netId; }
                }

                // Worked values: a hit 22 units away gives 22/110 = 0.2 s. At 5 units, 0.045 is
                // raised to 0.1. At 50 units, 0.45 is cut to 0.32.
                float stabDelay = Mathf.Clamp(Vector3.Distance(from, impact.Point) / 110f, 0.1f, 0.32f);

                // The runner gets the same stabDelay that the RPC below carries, so the server's
                // hit and the clients' effect are timed from one value.
                new GameObject("MOD_Kusanagi").AddComponent<OrochimaruStabRunner>()
                    .Init(caster, impact.Npc, impact.Player, hitProp, impact.Point, dir, stabDelay);

                // The handler reads x and z back with RoundToInt, because every packed value
                // travels as a float.
                RpcPlayEffect((SpellEffectType)Fx.OrochimaruKusanagiCode, impact.Point, new Quaternion(
                    victimId, stabDelay, kind, 0f));
            }
            catch (Exception e)
            {
                // Any failure in targeting or spawning is logged and swallowed, so the cast ends
                // with no runner or effect.
                Plugin.Log.LogError("Sword of Kusanagi failed: " + e);
            }
        }

        // code-1 play: rotation.x = victim netId, .y = stab delay, .z = victim kind (0 none, 1 NPC, 2 prop, 3 player).
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Only the sword's effect code is handled here; every other code goes to the base
            // handler unchanged.
            if ((int)effectType == Fx.OrochimaruKusanagiCode)
            {
                // ownerPawn is null when the caster identity no longer exists, and the effect call
                // still runs.
                Pawn ownerPawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                Fx.OrochimaruKusanagi(ownerPawn, (uint)Mathf.RoundToInt(rotation.x), position, rotation.y, Mathf.RoundToInt(rotation.z), spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// One-shot server object that holds the chosen target until its delay passes, then strikes at
    /// most one of monster, player or prop, checked in that order, and destroys itself.
    /// </summary>
    internal class OrochimaruStabRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private NpcBehaviour npc;
        private PawnHurtbox player;
        private NetworkPhysicsPropDestroy prop;
        private Vector3 point;
        private Vector3 dir;
        private float at;

        public void Init(NetworkIdentity caster, NpcBehaviour npc, PawnHurtbox player, NetworkPhysicsPropDestroy prop,
                         Vector3 point, Vector3 dir, float delay)
        {
            this.caster = caster;
            this.npc = npc;
            this.player = player;
            this.prop = prop;
            this.point = point;
            this.dir = dir;
            // at is an absolute Time.time deadline, so Update only has to compare against it.
            this.at = Time.time + delay;
        }

        private void Update()
        {
            // If the server stops before the deadline, the runner removes itself without dealing
            // damage.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            if (Time.time < at) { return; }

            try
            {
                if (npc != null)
                {
                    // A monster killed during the delay gets neither the hit nor the object smash.
                    if (!npc.IsKilled)
                    {
                        Combat.HitNpc(npc, Cfg.KusanagiEnemyDamage.Value, dir, 10f, caster);
                        // Objects within 0.7 of the point take half the prop damage with integer
                        // division: a configured 5 gives 2, and a negative value gives 0.
                        Combat.SmashObjects(caster, point, 0.7f, Mathf.Max(0, Cfg.KusanagiPropDamage.Value / 2), 5f);
                        Plugin.Log.LogInfo("Sword of Kusanagi stabbed a monster.");
                    }
                }
                else if (player != null)
                {
                    // Friendly fire is read when the stab lands, not when it was cast, so a
                    // setting change during the delay counts.
                    if (Cfg.FriendlyFire.Value)
                    {
                        Combat.HitPlayer(player, Cfg.KusanagiPlayerDamage.Value, 8f, dir, caster, true);
                    }
                }
                else if (prop != null && !prop.isDestroyed)
                {
                    Combat.DamageProp(prop, Cfg.KusanagiPropDamage.Value, dir * 6f, caster);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Sword of Kusanagi failed: " + e);
            }

            // Runs after the one attempt even if it threw or hit nothing, so no runner outlives
            // its stab.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Orochimaru - the Curse Mark of Heaven. Cast on another player it gives them a timed damage boost.
    /// Cast on a monster or a breakable prop it marks it and deals damage at a fixed interval for a while.
    /// With nobody under the crosshair the charge is returned.
    /// </summary>
    public class OrochimaruHeavenCurseSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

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
            if (!NetworkServer.active || casterPawn == null) { return; }

            try
            {
                PokeAim.Get(casterPawn, out Vector3 from, out Vector3 dir);
                NetworkIdentity caster = NetworkcasterIdentity;
                float range = Mathf.Clamp(Cfg.HeavenCurseRange.Value, 2f, 60f);

                // Decides between the ally boost, the monster mark and the prop mark from this
                // single cast.
                Combat.TargetHit impact = Combat.CastForTarget(caster, netIdentity, from, dir, range, 1.0f);

                // Another living player gets the damage boost rather than a mark. Everything else in the
                // crosshair takes the damage-over-time path below.
                if (impact.Player != null)
                {
                    Pawn pawn = impact.Player.GetComponentInParent<Pawn>();
                    // The caster, dead players and pawns with a PawnAIFollower fall through.
                    // impact.Player is still set then, so the prop path is blocked, and unless a
                    // monster was also hit the charge is returned.
                    if (pawn != null && pawn != casterPawn && !pawn.IsDead && pawn.GetComponent<PawnAIFollower>() == null)
                    {
                        float fxDuration = Mathf.Clamp(Cfg.HeavenCurseAllySeconds.Value, 1f, 600f);
                        float fxMultiplier = Mathf.Clamp(Cfg.HeavenCurseDamageMultiplier.Value, 1f, 10f);
                        // The speed multiplier is only sent to the effect; the boost table stores
                        // just the duration and the damage multiplier.
                        float fxSpeed = Mathf.Clamp(Cfg.HeavenCurseSpeedMultiplier.Value, 1f, 5f);
                        OrochimaruCurseBoost.Add(pawn, fxDuration, fxMultiplier);
                        // rotation.w marks the case for the effect handler: 1 ally, 2 monster, 3
                        // prop. z carries speed here and the pain interval in the other two cases.
                        RpcPlayEffect((SpellEffectType)Fx.OrochimaruHeavenCurseCode, pawn.transform.position,
                            new Quaternion(pawn.netId, fxDuration, fxSpeed, 1f));
                        Plugin.Log.LogInfo("Curse Mark of Heaven: " + pawn.PlayerName + " does x"
                            + fxMultiplier.ToString("0.##") + " damage and moves x" + fxSpeed.ToString("0.##")
                            + " faster for " + fxDuration.ToString("0") + "s.");
                        return;
                    }
                }

                float durationFx = Mathf.Clamp(Cfg.HeavenCurseEnemySeconds.Value, 1f, 600f);
                float interval = Mathf.Clamp(Cfg.HeavenCursePainInterval.Value, 0.5f, 60f);
                if (impact.Npc != null && !impact.Npc.IsKilled)
                {
                    // A protected monster is still marked and gets the effect; only the canHurt
                    // flag handed to the runner changes.
                    bool canHurt = !Combat.IsProtectedNpc(impact.Npc);
                    // Pain damage below zero is raised to 0 before the runner gets it.
                    OrochimaruDotRunner.Begin(impact.Npc, null, null, caster,
                        Mathf.Max(0, Cfg.HeavenCursePainDamage.Value), interval, canHurt, durationFx, 1f, "Curse Mark of Heaven");
                    RpcPlayEffect((SpellEffectType)Fx.OrochimaruHeavenCurseCode, impact.Npc.transform.position, new Quaternion(impact.Npc.netId, durationFx, interval, 2f));
                    Plugin.Log.LogInfo("Curse Mark of Heaven cursed " + impact.Npc.name + ".");
                    return;
                }

                NetworkPhysicsPropDestroy hitProp = impact.Obstacle != null ? impact.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>() : null;
                // The prop mark needs no player in the crosshair, a prop that IsBreakable accepts,
                // and a positive configured prop damage.
                if (impact.Player == null && Combat.IsBreakable(hitProp, Combat.BreakValuables)
                    && Cfg.HeavenCursePropDamage.Value > 0)
                {
                    OrochimaruDotRunner.Begin(null, null, hitProp, caster, Cfg.HeavenCursePropDamage.Value,
                        interval, false, durationFx, 1f, "Curse Mark of Heaven");
                    RpcPlayEffect((SpellEffectType)Fx.OrochimaruHeavenCurseCode, hitProp.transform.position, new Quaternion(hitProp.netId, durationFx, interval, 3f));
                    Plugin.Log.LogInfo("Curse Mark of Heaven cursed " + hitProp.name + ".");
                    return;
                }

                // Adds at least one charge and never goes past MaxCharges. For example, 2 of 3
                // with chargePerCast 0 becomes 3, and 3 of 3 stays 3.
                SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                Plugin.Log.LogInfo("Curse Mark of Heaven: nobody under the crosshair, charge returned.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Curse Mark of Heaven failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.OrochimaruHeavenCurseCode)
            {
                Pawn ownerPawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // Unpacks the target netId, duration, speed or interval, and the case number from
                // w.
                Fx.OrochimaruHeavenCurse(ownerPawn, (uint)Mathf.RoundToInt(rotation.x), position, rotation.y,
                    rotation.z, Mathf.RoundToInt(rotation.w),
                    spellData != null ? spellData.impactEvent : default(EventReference),
                    spellData != null ? spellData.customEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Static table of active damage boosts keyed by the boosted pawn's netId. Add fills it, the
    /// Harmony prefixes read it through MultiplierFor, and the watcher and the round events empty
    /// it.
    /// </summary>
    internal static class OrochimaruCurseBoost
    {
        /// <summary>
        /// The pawn reference is kept beside the key, so a netId later reused by another pawn does
        /// not extend the old entry's expiry.
        /// </summary>
        private class Boost { public Pawn Pawn; public float Until; public float Multiplier; }
        private static readonly Dictionary<uint, Boost> Boosts = new Dictionary<uint, Boost>();
        private static bool hooked;

        public static bool Any { get { return Boosts.Count > 0; } }

        public static void Add(Pawn pawn, float seconds, float multiplier)
        {
            if (pawn == null) { return; }
            // The round start and end handlers are subscribed once, on the first boost, and each
            // clears every boost.
            if (!hooked) { hooked = true; RoundEvents.Started += Clear; RoundEvents.Ended += Clear; }
            float until = Time.time + seconds;
            // Recasting on the same pawn keeps the later expiry: with 30 s left, a new 20 s cast
            // leaves it at 30 s. The multiplier is always replaced and never drops below 1.
            if (Boosts.TryGetValue(pawn.netId, out Boost old) && old.Pawn == pawn) { until = Mathf.Max(until, old.Until); }
            Boosts[pawn.netId] = new Boost { Pawn = pawn, Until = until, Multiplier = Mathf.Max(1f, multiplier) };
            OrochimaruCurseBoostWatcher.Ensure();
        }

        /// <summary>
        /// Turns a damage source into the netId of the pawn responsible for it. It tries the pawn
        /// itself, a hitbox owner, a channeled spell's caster, a projectile's caster, and then a
        /// valuable's recent interactor, returning 0 when none match.
        /// </summary>
        public static uint AttackerOf(NetworkIdentity source)
        {
            if (source == null) { return 0; }
            if (source.GetComponent<Pawn>() != null) { return source.netId; }
            HitboxBase hitbox = source.GetComponentInChildren<HitboxBase>(true);
            if (hitbox != null && hitbox.owner != null) { return hitbox.owner.netId; }
            BaseChanneledController channel = source.GetComponentInChildren<BaseChanneledController>(true);
            if (channel != null && channel.Networkcaster != null) { return channel.Networkcaster.netId; }
            BaseProjectile projectile = source.GetComponentInChildren<BaseProjectile>(true);
            if (projectile != null && projectile.Caster != null) { return projectile.Caster.netId; }
            ValuableObject valuable = source.GetComponent<ValuableObject>();
            if (valuable != null) { return valuable.RecentInteractorNetId; }
            return 0;
        }

        public static float MultiplierFor(NetworkIdentity source)
        {
            if (source == null || Boosts.Count == 0) { return 1f; }
            uint attacker = AttackerOf(source);
            if (attacker == 0 || !Boosts.TryGetValue(attacker, out Boost b)) { return 1f; }
            // An expired or dead boost is dropped here as soon as it is met, without waiting for
            // the watcher's next sweep.
            if (!Valid(b)) { Boosts.Remove(attacker); return 1f; }
            return b.Multiplier;
        }

        private static bool Valid(Boost b)
        {
            return b != null && b.Pawn != null && !b.Pawn.IsDead && Time.time < b.Until;
        }

        public static void Prune()
        {
            if (Boosts.Count == 0) { return; }
            List<uint> stale = null;
            foreach (KeyValuePair<uint, Boost> kv in Boosts)
            {
                // Keys are collected first, because removing from a Dictionary while enumerating
                // it throws.
                if (!Valid(kv.Value)) { (stale ?? (stale = new List<uint>())).Add(kv.Key); }
            }
            if (stale != null) { foreach (uint id in stale) { Boosts.Remove(id); } }
        }

        public static void Clear() { Boosts.Clear(); }
    }

    /// <summary>
    /// Single instance that survives scene loads and sweeps the boost table every 0.25 s. It
    /// destroys itself once the table is empty, and the next Add creates it again.
    /// </summary>
    internal class OrochimaruCurseBoostWatcher : MonoBehaviour
    {
        private static OrochimaruCurseBoostWatcher instance;
        private float next;
        public static void Ensure()
        {
            if (instance != null) { return; }
            instance = new GameObject("MOD_CurseBoostWatcher").AddComponent<OrochimaruCurseBoostWatcher>();
            DontDestroyOnLoad(instance.gameObject);
        }
        private void Update()
        {
            // Once this is no longer the server, every boost is dropped along with the watcher.
            if (!NetworkServer.active) { OrochimaruCurseBoost.Clear(); Destroy(gameObject); return; }
            if (Time.time < next) { return; }
            next = Time.time + 0.25f;
            OrochimaruCurseBoost.Prune();
            if (!OrochimaruCurseBoost.Any) { Destroy(gameObject); }
        }
        /// <summary>
        /// The static reference is cleared only when it points to this instance, so Ensure can
        /// create a fresh one.
        /// </summary>
        private void OnDestroy() { if (instance == this) { instance = null; } }
    }

    /// <summary>
    /// Scales a monster hurtbox hit before the original OnHit runs. Multipliers of 1.001 or less
    /// leave damage untouched, and any exception keeps the original damage. Example: 7 at x1.5 is
    /// 10.5, which RoundToInt rounds to the even 10.
    /// </summary>
    [HarmonyPatch(typeof(NpcHurtbox), "OnHit")]
    internal static class OrochimaruCurseNpcHurtboxPatch
    {
        private static void Prefix(ref int damage, NetworkIdentity source)
        {
            if (damage <= 0 || !OrochimaruCurseBoost.Any || !NetworkServer.active) { return; }
            try
            {
                float multiplier = OrochimaruCurseBoost.MultiplierFor(source);
                if (multiplier > 1.001f) { damage = Mathf.RoundToInt(damage * multiplier); }
            }
            catch (Exception) { }
        }
    }

    [HarmonyPatch(typeof(NpcBehaviour), "OnHit")]
    internal static class OrochimaruCurseNpcDamagePatch
    {
        private static void Prefix(NpcBehaviour __instance, ref int damage, NetworkIdentity source)
        {
            if (damage <= 0 || !OrochimaruCurseBoost.Any || !NetworkServer.active) { return; }
            try
            {
                // Monsters carrying an NpcHurtbox are left to the hurtbox prefix, so this prefix
                // scales only monsters without one.
                if (__instance == null || __instance.GetComponent<NpcHurtbox>() != null) { return; }
                float multiplier = OrochimaruCurseBoost.MultiplierFor(source);
                if (multiplier > 1.001f) { damage = Mathf.RoundToInt(damage * multiplier); }
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Same scaling for prop damage, with the attacker taken from sourceObj.
    /// </summary>
    [HarmonyPatch(typeof(NetworkPhysicsPropDestroy), "ApplyDamage")]
    internal static class OrochimaruCursePropDamagePatch
    {
        private static void Prefix(ref int damageAmount, NetworkIdentity sourceObj)
        {
            if (damageAmount <= 0 || !OrochimaruCurseBoost.Any || !NetworkServer.active) { return; }
            try
            {
                float multiplier = OrochimaruCurseBoost.MultiplierFor(sourceObj);
                if (multiplier > 1.001f) { damageAmount = Mathf.RoundToInt(damageAmount * multiplier); }
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Orochimaru - the Giant Snake Summoning. It finds the floor under the aimed spot and hands the run to the
    /// snake runner; with no floor there the charge is returned. The Sv methods play the snake's effects on
    /// every client.
    /// </summary>
    public class OrochimaruGiantSnakeSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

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
            if (!NetworkServer.active || casterPawn == null) { return; }

            try
            {
                PokeAim.Get(casterPawn, out Vector3 from, out Vector3 dir);
                float range = Mathf.Clamp(Cfg.GiantSnakeRange.Value, 3f, 80f);

                Combat.TargetHit impact = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, from, dir, range, 0.8f);
                // Aims at the monster's position, or at a point 0.3 back along the ray from the
                // hit, and then lifts it 0.5 up.
                Vector3 aim = (impact.Npc != null ? impact.Npc.transform.position : impact.Point - dir * 0.3f) + Vector3.up * 0.5f;

                // The snake rises through the ground, so the burst starts on the floor below the aimed spot,
                // not at whatever wall or monster filled the crosshair.
                Vector3 floor = Combat.FloorBelow(aim, casterPawn.transform, 12f);
                // A floor point within 0.01 of the aim counts as no floor found. Decoys.OnFloor
                // must also supply a spot, or the charge is returned.
                if ((floor - aim).sqrMagnitude < 0.0001f || !Decoys.OnFloor(floor, 3f, out Vector3 spot))
                {
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Summoning: Giant Snake: no floor to burst out of where you aimed, charge returned.");
                    return;
                }

                // Passing this spell gives the runner the Sv methods below for sending effects.
                OrochimaruSnakeRunner.Begin(this, casterPawn, NetworkcasterIdentity, spot);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Summoning: Giant Snake failed: " + e);
            }
        }

        // Entrance burst.
        public void SvErupt(Vector3 spot, float delay, float duration, float size)
        {
            // rotation carries delay, duration and size in x, y and z.
            RpcPlayEffect((SpellEffectType)Fx.OrochimaruSnakeEruptCode, spot, new Quaternion(delay, duration, size, 0f));
        }

        // The run from one point to the next; rotation carries the start point and the travel time.
        public void SvMove(Vector3 from, Vector3 to, float time)
        {
            RpcPlayEffect((SpellEffectType)Fx.OrochimaruSnakeMoveCode, to, new Quaternion(from.x, from.y, from.z, time));
        }

        // Squeeze pulse on a held monster.
        public void SvSqueeze(NpcBehaviour npc, int pulse)
        {
            // The monster's netId and the pulse number travel in x and y; y is rounded back to an
            // int by the handler.
            RpcPlayEffect((SpellEffectType)Fx.OrochimaruSnakeSqueezeCode, npc.transform.position, new Quaternion(npc.netId, pulse, 0f, 0f));
        }

        // Withdrawing under the ground.
        public void SvSink(Vector3 at)
        {
            // Needs only a position, so the rotation carries no data.
            RpcPlayEffect((SpellEffectType)Fx.OrochimaruSnakeSinkCode, at, Quaternion.identity);
        }

        // The held target dropped at the end of the run.
        public void SvRelease(Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)Fx.OrochimaruSnakeReleaseCode, at, Quaternion.identity);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Dispatches on the effect code; any code not matched here goes to the base handler.
            int code = (int)effectType;
            if (code == Fx.OrochimaruSnakeEruptCode)
            {
                Fx.OrochimaruSnakeErupt(this, NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null, position,
                    rotation.x, rotation.y, rotation.z,
                    spellData != null ? spellData.impactEvent : default(EventReference),
                    spellData != null ? spellData.customEvent : default(EventReference));
                return;
            }
            if (code == Fx.OrochimaruSnakeMoveCode) { Fx.OrochimaruSnakeMove(this, new Vector3(rotation.x, rotation.y, rotation.z), position, rotation.w); return; }
            if (code == Fx.OrochimaruSnakeSqueezeCode) { Fx.OrochimaruSnakeSqueeze(this, (uint)Mathf.RoundToInt(rotation.x), position, Mathf.RoundToInt(rotation.y)); return; }
            if (code == Fx.OrochimaruSnakeSinkCode) { Fx.OrochimaruSnakeSink(this, position); return; }
            if (code == Fx.OrochimaruSnakeReleaseCode) { Fx.OrochimaruSnakeRelease(this, position); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
