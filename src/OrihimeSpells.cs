/*
 * Five instant spells for a networked game, each acting only on the server. On activation a spell
 * clamps its config values and usually creates a short-lived runner GameObject that does the
 * gameplay work, either each frame or through a PlayerHits filter. It then broadcasts
 * RpcPlayEffect with numbers packed into the Quaternion "rotation", which each spell's
 * UserCode_RpcPlayEffect override unpacks on clients and passes to Fx. Each runner subscribes to
 * RoundEvents.Started and Ended to destroy itself, and undoes those subscriptions, and any hit
 * filter, in OnDestroy. A runner must be set up through Begin or Init before its first Update,
 * since Update reads the end time and target those set.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using YAPYAP;
using BepInEx.Logging;
using Object = UnityEngine.Object;
using System.Linq;
using System.Linq.Expressions;
using Random = System.Random;
using System.Collections.Concurrent;


namespace JujutsuWand
{
    // Blocks the next few hits on a player for a limited time.
    internal class OrihimeSantenRunner : MonoBehaviour
    {
        /// <summary>
        /// Counter shared by all shield runners. Each Begin takes the next value, so a replaced
        /// runner and its replacement never share a filter key or serial.
        /// </summary>
        private static int serials;
        /// <summary>
        /// At most one live shield per pawn. Begin replaces the entry, and OnDestroy removes it
        /// only while it still points at the destroyed runner.
        /// </summary>
        static readonly Dictionary<Pawn, OrihimeSantenRunner> Active = new Dictionary<Pawn, OrihimeSantenRunner>();
        private OrihimeSantenSpell spell;
        private Pawn target;
        private uint targetId;
        private string key;
        private float until;
        private int hits;
        private int serial;
        /// <summary>
        /// Object.Destroy is deferred, so the old runner's OnDestroy runs after the new one is
        /// registered. Its filter key carries a different serial, so removing it leaves the new
        /// filter in place. The serial is returned so the cast effect can name this runner.
        /// </summary>
        public static int Begin(OrihimeSantenSpell spell, Pawn target, float seconds, int hits)
        {
            if (Active.TryGetValue(target, out OrihimeSantenRunner old) && old != null)
                Object.Destroy(old.gameObject);

            OrihimeSantenRunner runner = new GameObject("MOD_OrihimeSanten").AddComponent<OrihimeSantenRunner>();
            runner.spell = spell;
            runner.target = target;
            runner.targetId = target.netId;
            runner.serial = ++serials;
            runner.key = "OrihimeSanten:" + target.netId + ":" + runner.serial;
            runner.until = Time.time + seconds;
            runner.hits = hits;
            Active[target] = runner;

            // The filter closes over this runner, so it must be removed in OnDestroy or it would
            // keep blocking hits after the shield ends.
            PlayerHits.AddFilter(runner.key, 0, runner.Filter);
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
            return runner.serial;
        }

        /// <summary>
        /// Runs for each player hit the filter sees, but acts only on hits to this target while
        /// charges remain. With 3 hits, the first three hits on the target are blocked, then until
        /// becomes 0 and the next Update destroys the runner.
        /// </summary>
        private void Filter(PlayerHits.Hit hit)
        {
            if (hit == null || hit.Pawn != target || hits <= 0) return;
            // The hit is blocked before the effect call, so an exception in the effect cannot let
            // the hit through.
            hit.Blocked = true;
            hits--;
            try
            {
                if (spell != null)
                    spell.RpcPlayEffect(
                        (SpellEffectType)Fx.OrihimeSantenHitCode,
                        target.transform.position + Vector3.up * 1.2f,
                        new Quaternion(targetId, 0f, 0f, 0f));
            }
            catch (Exception) { }
            // Setting until to 0 lets Update do the teardown, instead of destroying the runner
            // from inside the hit pipeline.
            if (hits <= 0) until = 0;
        }

        /// <summary>
        /// Unity's overloaded null check is false once the component is destroyed, so a round event
        /// arriving after destruction does nothing.
        /// </summary>
        private void Stop()
        {
            if (this != null) Object.Destroy(gameObject);
        }

        private void Update()
        {
            // The shield also ends if the server stops, the target pawn is gone, or the target
            // dies.
            if (!NetworkServer.active || target == null || target.IsDead || Time.time >= until)
                Object.Destroy(gameObject);
        }

        /// <summary>
        /// Cleanup for every way the runner ends: expiry, spent charges, round change or
        /// replacement.
        /// </summary>
        private void OnDestroy()
        {
            PlayerHits.RemoveFilter(key);
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (target != null && Active.TryGetValue(target, out OrihimeSantenRunner current) && current == this)
                Active.Remove(target);
            try
            {
                // The end effect carries the serial, the same value sent as w in the cast effect,
                // so clients can tie the end to the right shield instance.
                if (NetworkServer.active && spell != null)
                    spell.RpcPlayEffect(
                        (SpellEffectType)Fx.OrihimeSantenEndCode,
                        Vector3.zero,
                        new Quaternion(targetId, serial, 0f, 0f));
            }
            catch (Exception) { }
        }
    }

    // Santen Kesshun: a three-point shield on the aimed teammate (or the caster) that blocks the next few hits.
    public class OrihimeSantenSpell : Spell
    {
        /// <summary>
        /// Instant cast, so OnSpellActivate does all the work at once.
        /// </summary>
        public override bool IsInstantCast { get { return true; } }

        /// <summary>
        /// spellData is filled from the store before base.Awake runs, so the base setup sees it.
        /// </summary>
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        /// <summary>
        /// Clients run only the base activation. The shield and the RPC are issued by the server
        /// alone.
        /// </summary>
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active) return;
            if (casterPawn == null) return;
            try
            {
                // Range is limited to 1–200 and duration to 0.5–120 seconds. A config of 0 hits or
                // fewer still gives one charge.
                float range = Mathf.Clamp(Cfg.OrihimeSantenRange.Value, 1f, 200f);
                float seconds = Mathf.Clamp(Cfg.OrihimeSantenSeconds.Value, 0.5f, 120f);
                int hits = Mathf.Max(1, Cfg.OrihimeSantenHits.Value);
                // With nobody under the crosshair, the shield goes on the caster.
                Pawn target = OrihimeKit.AimedTeammate(casterPawn, NetworkcasterIdentity, range, 0.6f) ?? casterPawn;
                // Begin runs before the RPC because the effect needs the serial it returns.
                int serial = OrihimeSantenRunner.Begin(this, target, seconds, hits);
                // The rotation carries data: x the target's netId, y the duration, z the caster's netId, w the serial.
                RpcPlayEffect((SpellEffectType)Fx.OrihimeSantenCode, target.transform.position,
                    new Quaternion(target.netId, seconds, casterPawn.netId, serial));
                Plugin.Log.LogInfo(string.Format("Santen Kesshun: {0} shielded from {1} hit(s) for {2:0}s.", target.PlayerName, hits, seconds));
            }
            catch (Exception e) { Plugin.Log.LogError("Santen Kesshun failed: " + e); }
        }

        /// <summary>
        /// Each packed netId and serial was stored as a float and is rounded back to an integer.
        /// Codes not used by this spell go to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == Fx.OrihimeSantenCode)
                Fx.OrihimeSanten((uint)Mathf.RoundToInt(rotation.x), rotation.y, (uint)Mathf.RoundToInt(rotation.z), Mathf.RoundToInt(rotation.w));
            else if (code == Fx.OrihimeSantenHitCode)
                Fx.OrihimeSantenHit((uint)Mathf.RoundToInt(rotation.x), position, spellData != null ? spellData.impactEvent : default(EventReference));
            else if (code == Fx.OrihimeSantenEndCode)
                Fx.OrihimeSantenEnd((uint)Mathf.RoundToInt(rotation.x), Mathf.RoundToInt(rotation.y));
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Soten Kisshun: a healing dome at the caster's position.
    public class OrihimeSotenSpell : Spell
    {
        /// <summary>
        /// Instant cast: the dome is placed as soon as the spell activates.
        /// </summary>
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        /// <summary>
        /// The dome is fixed at the caster's position at cast time and does not follow the caster.
        /// </summary>
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active) return;
            if (casterPawn == null) return;
            try
            {
                // Radius is limited to 1–15 m and duration to 1–60 s. A negative heal rate becomes
                // 0.
                float radius = Mathf.Clamp(Cfg.OrihimeSotenRadius.Value, 1f, 15f);
                float seconds = Mathf.Clamp(Cfg.OrihimeSotenSeconds.Value, 1f, 60f);
                Vector3 at = casterPawn.transform.position;
                new GameObject("MOD_OrihimeSoten").AddComponent<OrihimeSotenRunner>()
                    .Init(at, radius, seconds, Mathf.Max(0, Cfg.OrihimeSotenHealPerSecond.Value));
                // Clients get the radius in x and the duration in y, and rebuild the dome visual
                // at the same position.
                RpcPlayEffect((SpellEffectType)Fx.OrihimeSotenCode,
                    at, new Quaternion(radius, seconds, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Soten Kisshun: {0:0.#}m dome for {1:0}s.", radius, seconds));
            }
            catch (Exception e) { Plugin.Log.LogError("Soten Kisshun failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.OrihimeSotenCode) Fx.OrihimeSoten(position, rotation.x, rotation.y);
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Server-side dome that heals living players inside it every half second.
    internal class OrihimeSotenRunner : MonoBehaviour
    {
        /// <summary>
        /// State of one dome, set once by Init and read by Update until it expires.
        /// </summary>
        private Vector3 at;
        private float radius, until;
        private float perSecond, nextTick;
        /// <summary>
        /// Fractional health owed to each pawn that has entered the dome. Entries stay after a pawn
        /// leaves, so a pawn that returns keeps its remainder.
        /// </summary>
        private readonly Dictionary<Pawn, float> owed = new Dictionary<Pawn, float>();
        /// <summary>
        /// The first pulse comes 0.25 s after creation and the rest every 0.5 s. Without Init,
        /// until stays 0 and the first Update destroys the runner.
        /// </summary>
        public void Init(Vector3 at, float radius, float seconds, int perSecond)
        {
            this.at = at;
            this.radius = radius;
            this.perSecond = perSecond;
            until = Time.time + seconds;
            nextTick = Time.time + 0.25f;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this != null) Object.Destroy(gameObject);
        }

        // The long cadence intentionally accumulates fractional health between pulses.
        private void Update()
        {
            if (!NetworkServer.active || Time.time >= until)
            {
                Object.Destroy(gameObject);
                return;
            }
            // Pulses are paced by nextTick rather than frame count, so the healing rate does not
            // depend on frame rate.
            if (Time.time < nextTick) return;
            nextTick = Time.time + 0.5f;
            foreach (Pawn p in ShadowHelpers.Players())
            {
                if (p == null || p.IsDead || p.Hurtbox == null) continue;
                Vector3 d = p.transform.position - at;
                // A living player counts as inside if within radius of the center and no more than
                // radius + 1 m above or below it.
                if (d.sqrMagnitude > radius * radius || Mathf.Abs(d.y) > radius + 1f) continue;
                float accrued;
                owed.TryGetValue(p, out accrued);
                // A zero balance means this pawn has not been pulsed by this dome yet, so the
                // flash plays once per pawn. Every stored balance is at least 0.001.
                if (accrued == 0f) SakuraHeal.Flash(p);
                // Each pulse adds half the per-second rate. Only whole points are healed and the
                // fraction is carried. At 5 per second: 2.5 heals 2 and keeps 0.5, then 3.0 heals
                // 3 and keeps 0.001, then 2.501 heals 2.
                accrued += perSecond * 0.5f;
                int whole = Mathf.FloorToInt(accrued);
                if (whole > 0) SakuraHeal.Quiet(p, whole);
                // The 0.001 floor keeps a balance nonzero after an exact whole heal, so the
                // first-entry flash does not repeat.
                owed[p] = Mathf.Max(0.001f, accrued - whole);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    // Koten Zanshun: cut path is traced from the wand tip to a forward end point.
    public class OrihimeKotenSpell : Spell
    {
        /// <summary>
        /// Instant cast: the cut runner and its effect start on activation.
        /// </summary>
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active) return;
            if (casterPawn == null) return;
            try
            {
                Vector3 camera, forward;
                // The camera point and forward direction decide where the cut ends. The wand tip,
                // or a point near the chest, decides where it starts.
                PokeAim.Get(casterPawn, out camera, out forward);
                Vector3 start = PokeAim.WandTip(this, out Vector3 tip) ? tip : OrihimeKit.Chest(casterPawn) + forward * 0.5f;
                // The cut's length is the free distance along the aim from the camera, with the
                // search range limited to 2–60 m.
                float length = Combat.FreeDistance(camera, forward, Mathf.Clamp(Cfg.OrihimeKotenRange.Value, 2f, 60f), 0.25f, casterPawn.transform);
                // The end is measured from the camera and is at least 1 m away, even when the free
                // distance is shorter.
                Vector3 end = camera + forward * Mathf.Max(1f, length);
                float speed = Mathf.Clamp(Cfg.OrihimeKotenSpeed.Value, 4f, 80f);
                // Travel time is path length divided by speed, with speed limited to 4–80 and time
                // at least 0.05 s. A 20 m path at speed 40 takes 0.5 s.
                float travel = Mathf.Max(0.05f, Vector3.Distance(start, end) / speed);
                new GameObject("MOD_OrihimeKoten").AddComponent<OrihimeKotenRunner>()
                    .Init(NetworkcasterIdentity, start, end, travel);
                // The end point goes in xyz and the travel time in w, so clients can animate the
                // same path over the same time.
                RpcPlayEffect((SpellEffectType)Fx.OrihimeKotenCode,
                    start, new Quaternion(end.x, end.y, end.z, travel));
            }
            catch (Exception e) { Plugin.Log.LogError("Koten Zanshun failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.OrihimeKotenCode)
            {
                // Clients compute their own start point from the broadcast position, so the visual
                // can begin at their local view of the wand.
                Vector3 start = PokeAim.StartPoint(this, position);
                Fx.OrihimeKoten(start,
                    new Vector3(rotation.x, rotation.y, rotation.z),
                    rotation.w,
                    spellData != null ? spellData.impactEvent : default(EventReference));
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Sweeps a cutting capsule along the path toward the end point, striking each target once.
    internal class OrihimeKotenRunner : MonoBehaviour
    {
        /// <summary>
        /// Server-side sweep state. last is the point reached on the previous frame, and done holds
        /// every object already struck by this cut.
        /// </summary>
        private NetworkIdentity caster;
        private Vector3 start, end;
        private float travel, t;
        private Vector3 last;
        private readonly HashSet<UnityEngine.Object> done = new HashSet<UnityEngine.Object>();
        public void Init(NetworkIdentity caster, Vector3 start, Vector3 end, float travel)
        {
            this.caster = caster;
            this.start = start;
            this.end = end;
            this.travel = travel;
            last = start;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this != null) Object.Destroy(gameObject);
        }

        /// <summary>
        /// Each frame moves the cut from last to the new point and checks that whole segment, so a
        /// fast cut leaves no gaps between frames.
        /// </summary>
        private void Update()
        {
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }
            t += Time.deltaTime;
            // u is clamped to 1, so a long final frame stops exactly at the end point.
            float u = Mathf.Clamp01(t / travel);
            Vector3 cur = Vector3.Lerp(start, end, u);
            try
            {
                // done is passed on every frame, so a target that stays inside the capsule over
                // several frames is struck once. Negative damage settings become 0.
                OrihimeKit.StrikeAll(Combat.GatherCapsule(caster, last, cur, 0.8f, false), done, caster, last,
                    Mathf.Max(0, Cfg.OrihimeKotenEnemyDamage.Value),
                    Mathf.Max(0, Cfg.OrihimeKotenPlayerDamage.Value),
                    Mathf.Max(0, Cfg.OrihimeKotenPropDamage.Value), 6f);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Koten Zanshun: a cut failed (" + e.Message + ")."); }
            last = cur;
            // The runner is destroyed only after the final segment has been checked.
            if (u >= 1f) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    // Shiten Koshun: the first direct hit reflects back at its attacker.
    public class OrihimeShitenSpell : Spell
    {
        /// <summary>
        /// Instant cast: the reflect shield is raised on activation.
        /// </summary>
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active) return;
            if (casterPawn == null) return;
            try
            {
                // Duration is limited to 1–120 s. Recasting while the shield is up extends it
                // instead of creating another.
                float life = Mathf.Clamp(Cfg.OrihimeShitenSeconds.Value, 1f, 120f);
                OrihimeShitenRunner.Begin(this, casterPawn, NetworkcasterIdentity, life);
                RpcPlayEffect((SpellEffectType)Fx.OrihimeShitenCode,
                    casterPawn.transform.position, new Quaternion(casterPawn.netId, life, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Shiten Koshun up for {0:0}s.", life));
            }
            catch (Exception e) { Plugin.Log.LogError("Shiten Koshun failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            // Reflect effects carry the shield point in xyz and the caster's netId in w, and the
            // broadcast position is the impact center.
            if (code == Fx.OrihimeShitenCode) Fx.OrihimeShiten(Who.Named(rotation.x, OrihimeKit.CasterOf(this)), rotation.y);
            else if (code == Fx.OrihimeShitenReflectCode)
            {
                int id = Mathf.RoundToInt(rotation.w);
                Vector3 from = new Vector3(rotation.x, rotation.y, rotation.z);
                Fx.OrihimeShitenReflect((uint)id, from, position, spellData != null ? spellData.impactEvent : default(EventReference));
            }
            else if (code == Fx.OrihimeShitenEndCode) Fx.OrihimeShitenEnd((uint)Mathf.RoundToInt(rotation.x));
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Absorbs the first hit on the caster and reflects damage at an attacking NPC.
    internal class OrihimeShitenRunner : MonoBehaviour
    {
        /// <summary>
        /// One reflect shield per caster. The filter key holds only the caster's netId, since Begin
        /// never creates a second runner while one is registered.
        /// </summary>
        private static readonly Dictionary<Pawn, OrihimeShitenRunner> Active = new Dictionary<Pawn, OrihimeShitenRunner>();
        private OrihimeShitenSpell spell;
        private Pawn caster;
        private uint casterId;
        private NetworkIdentity casterIdentity;
        private string key;
        private float until;
        private bool used;
        /// <summary>
        /// A recast keeps the existing runner and its used flag, and only moves the end time to the
        /// later of the two.
        /// </summary>
        public static void Begin(OrihimeShitenSpell spell, Pawn caster, NetworkIdentity id, float seconds)
        {
            if (Active.TryGetValue(caster, out OrihimeShitenRunner old) && old != null)
            {
                old.until = Mathf.Max(old.until, Time.time + seconds);
                return;
            }
            OrihimeShitenRunner runner = new GameObject("MOD_OrihimeShiten").AddComponent<OrihimeShitenRunner>();
            runner.spell = spell;
            runner.caster = caster;
            runner.casterId = caster.netId;
            runner.casterIdentity = id;
            runner.key = "OrihimeShiten:" + caster.netId;
            runner.until = Time.time + seconds;
            Active[caster] = runner;

            PlayerHits.AddFilter(runner.key, 1, runner.Filter);
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        /// <summary>
        /// One-shot: the first hit on the caster is blocked and marks the shield used. Setting
        /// until to 0 makes the next Update destroy the runner.
        /// </summary>
        private void Filter(PlayerHits.Hit hit)
        {
            if (used || hit == null || hit.Pawn != caster) return;
            used = true;
            hit.Blocked = true;
            until = 0f;

            NpcBehaviour npc = hit.AttackerNpc;
            // Reflected damage is the hit's original damage times a multiplier limited to 0–20,
            // rounded, and never below the configured minimum. Example: 10 × 1.5 = 15, raised to
            // 20 if the minimum is 20.
            int damage = Mathf.Max(Mathf.Max(0, Cfg.OrihimeShitenMinDamage.Value),
                Mathf.RoundToInt(hit.Original * Mathf.Clamp(Cfg.OrihimeShitenReflectMultiplier.Value, 0f, 20f)));
            float stun = Mathf.Clamp(Cfg.OrihimeShitenStunSeconds.Value, 0f, 20f);
            // The shield point sits 1.2 m up and 0.7 m in front of the caster. It is the reflect's
            // source and the fallback effect center.
            Vector3 shield = caster.transform.position + Vector3.up * 1.2f +
                             caster.transform.forward * 0.7f;
            // Values are copied into locals because the deferred delegate may run after this
            // runner has been destroyed.
            NetworkIdentity id = casterIdentity;
            OrihimeShitenSpell s = spell;
            uint cid = casterId;
            OrihimeLater.Run(0f, "Shiten Koshun reflect", delegate
            {
                // If there is no attacking NPC, or it is already dead, the effect centers just
                // above the shield point instead.
                Vector3 center = npc != null && !npc.IsKilled ? npc.CenterPosition :
                                 shield + Vector3.up * 0.1f;
                // Protected NPCs take no damage or stun, but the reflect effect still plays.
                if (npc != null && !npc.IsKilled && !Combat.IsProtectedNpc(npc))
                {
                    npc.CollisionHitThisFrame = false;
                    Combat.HitNpc(npc, damage, (npc.CenterPosition - shield).normalized, 18f, id);
                    // The stun key includes the caster's netId, so each caster's reflect stun has
                    // its own entry.
                    if (stun > 0f) NpcHold.Add(npc, "OrihimeShiten" + cid, stun);
                    Plugin.Log.LogInfo(string.Format("Shiten Koshun reflected {0} damage at {1}.", damage, npc.name));
                }
                if (s != null) s.RpcPlayEffect((SpellEffectType)Fx.OrihimeShitenReflectCode,
                    center, new Quaternion(shield.x, shield.y, shield.z, cid));
            });
        }

        private void Stop()
        {
            if (this != null) Object.Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || caster == null || caster.IsDead || Time.time >= until)
                Object.Destroy(gameObject);
        }

        /// <summary>
        /// Runs however the shield ends and sends the end effect with the caster's netId.
        /// </summary>
        private void OnDestroy()
        {
            PlayerHits.RemoveFilter(key);
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // A destroyed runner removes its map entry only if it is still the registered one.
            if (caster != null && Active.TryGetValue(caster, out OrihimeShitenRunner current) && current == this)
                Active.Remove(caster);
            try
            {
                if (NetworkServer.active && spell != null)
                    spell.RpcPlayEffect(
                        (SpellEffectType)Fx.OrihimeShitenEndCode,
                        Vector3.zero,
                        new Quaternion(casterId, 0f, 0f, 0f));
            }
            catch (Exception) { }
        }
    }

    // Hantenha Koshun: revive the nearest downed human; otherwise heal the aimed human fully.
    public class OrihimeRejectSpell : Spell
    {
        /// <summary>
        /// Instant cast: the revive or heal happens on activation.
        /// </summary>
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active) return;
            if (casterPawn == null) return;
            try
            {
                float range = Mathf.Clamp(Cfg.OrihimeRejectRange.Value, 1f, 200f);
                Vector3 from = casterPawn.transform.position;
                Pawn revive = null;
                Vector3 revivePoint = from;
                // The search starts at range squared, so only bodies within range count. Using ≤
                // means the last equally near body found wins.
                float best = range * range;
                foreach (Pawn p in ShadowHelpers.Players())
                {
                    // Candidates are dead players other than the caster, with a hurtbox and no
                    // PawnAIFollower component.
                    if (p == null || p == casterPawn || !p.IsDead || p.Hurtbox == null ||
                        p.GetComponent<PawnAIFollower>() != null) continue;

                    Vector3 body = ShadowHelpers.BodyOf(p);
                    float d = (body - from).sqrMagnitude;
                    if (d <= best) { best = d; revive = p; revivePoint = body; }
                }

                if (revive != null)
                {
                    Pawn target = revive;
                    // The revive spot is found from the body position with a limit of 3, and is
                    // captured before the delayed move.
                    Vector3 spot = OrihimeKit.Floor(revivePoint, 3f);
                    float grace = Mathf.Clamp(Cfg.OrihimeRejectGraceSeconds.Value, 0f, 30f);
                    // Revive comes first. The grace shield (0–30 s, none at 0) is added after it.
                    target.Hurtbox.SvDoRevive();
                    if (grace > 0f) PlayerShield.Add(target, "OrihimeReject", grace);
                    // The move to the body spot runs 0.15 s after the revive, and only if the
                    // target still exists and is alive.
                    OrihimeLater.Run(0.15f, "Rejection", delegate
                    {
                        if (target != null && !target.IsDead) target.SvTeleport(spot, false, false);
                    });
                    // y = 1 marks a revive. The client handler treats y above 0.5 as a revive and
                    // anything lower as a heal.
                    RpcPlayEffect((SpellEffectType)Fx.OrihimeRejectCode, spot,
                        new Quaternion(target.netId, 1f, 0f, 0f));
                    Plugin.Log.LogInfo("Rejection brought back " + target.PlayerName + ".");
                    // Reviving takes priority. The heal branch runs only when no downed player was
                    // found.
                    return;
                }

                // With nobody aimed at, the caster is the heal target.
                Pawn ally = OrihimeKit.AimedTeammate(casterPawn, NetworkcasterIdentity, range, 0.6f) ?? casterPawn;
                PawnHurtbox box = ally.Hurtbox;
                // A missing hurtbox or full health refunds the cast instead of using it.
                if (box == null || box.Health >= box.MaxHealth)
                {
                    OrihimeKit.Refund(this, "Rejection", "nobody is down or hurt");
                    return;
                }
                // The heal amount equals MaxHealth, enough to fill the bar from any current
                // health.
                box.SvApplyHeal(box.MaxHealth);
                RpcPlayEffect((SpellEffectType)Fx.OrihimeRejectCode,
                    ally.transform.position, new Quaternion(ally.netId, 0f, 0f, 0f));
                Plugin.Log.LogInfo("Rejection healed " + ally.PlayerName + " fully.");
            }
            catch (Exception e) { Plugin.Log.LogError("Rejection failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // The netId is rounded back from float, and the y flag picks the revive or heal
            // visual.
            if ((int)effectType == Fx.OrihimeRejectCode)
                Fx.OrihimeReject((uint)Mathf.RoundToInt(rotation.x), position, rotation.y > 0.5f);
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
