/*
 * Casts two area spells, Draco Meteor and Firestorm. For Draco Meteor, only the server acts: it
 * finds a ground centre ahead of the caster and builds a list of timed landing points with
 * DragoniteMeteorPlan.Make. A runner object blasts each landing point once its time comes. One RPC
 * packs area, seed, count, seconds and blast radius into a Quaternion, so every client draws the
 * effect from the same seed. Firestorm starts a runner that swings three hit spheres round the
 * caster and strikes what they touch, then sends the caster's netId, seconds and radius for the
 * client effect. Each runner removes itself when its work ends, the server stops, or a round
 * starts or ends.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Draco Meteor. Meteors fall over a spot ahead, each one blasting where it lands.</summary>
    public class DragoniteMeteorSpell : Spell
    {
        /// <summary>
        /// The effect code travels as a SpellEffectType, and the RPC body compares against it to
        /// pick the meteor effect over the base ones.
        /// </summary>
        const int MeteorEffect = Fx.DragoniteMeteorCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // spellData is filled from the store only when unset, and before base.Awake runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients stop after the base call; the aim, the plan and the blasts come only from
            // the server.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 eye, dir;
                PokeAim.Get(casterPawn, out eye, out dir);
                // The configured range is held to 5 to 80, so a setting of 200 casts only 80
                // units.
                var target = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, eye, dir,
                    Mathf.Clamp(Cfg.DragoniteMeteorRange.Value, 5f, 80f), 0.5f);

                // A monster hit centres the storm on its position; otherwise the centre is pulled
                // half a unit back along the aim from the hit point, toward the caster.
                Vector3 centre = target.Npc != null ? target.Npc.transform.position
                                                    : target.Point - dir * 0.5f;
                // The centre is raised half a unit before it is dropped to the ground, so a point
                // already on the floor still finds that floor.
                centre = Combat.GroundBelow(centre + Vector3.up * 0.5f, casterPawn.transform, 6f);

                float area = Mathf.Clamp(Cfg.DragoniteMeteorArea.Value, 0.5f, 20f);
                int count = Mathf.Clamp(Cfg.DragoniteMeteorCount.Value, 1, 40);
                float seconds = Mathf.Clamp(Cfg.DragoniteMeteorSeconds.Value, 0f, 10f);
                // The int overload of Random.Range excludes its top value, so the seed is 1 to
                // 99998. It is packed as seed × 100 + count: seed 1234 with count 12 gives 123412.
                // Because count is at most 40, it never spills into the seed digits. The largest
                // value, 9999840, is below 2^24, so the float holds it exactly.
                int seed = UnityEngine.Random.Range(1, 99999);
                float blast = Mathf.Clamp(Cfg.DragoniteMeteorBlast.Value, 0.5f, 8f);

                // The runner gets its own GameObject and is not tied to this spell's object.
                var go = new GameObject("MOD_DragoniteMeteorRunner");
                var r = go.AddComponent<DragoniteMeteorRunner>();
                // Init sorts the plan by time, so Make may return it in any order.
                r.Init(NetworkcasterIdentity, DragoniteMeteorPlan.Make(centre, area, count, seconds, seed), blast);
                // x area, y seed and count packed together, z seconds, w the blast radius
                RpcPlayEffect((SpellEffectType)MeteorEffect, centre, new Quaternion(area, seed * 100f + count, seconds, blast));
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown; a runner created before the error is left
                // running.
                Plugin.Log.LogError("Draco Meteor failed: " + ex);
            }
        }

        /// <summary>
        /// Client side of RpcPlayEffect; the meteor code is handled here and everything else falls
        /// through to the base.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == MeteorEffect)
            {
                // Unpacks the packed y: with 123412, seed % 100 gives the count 12 and seed / 100
                // gives the seed 1234.
                int seed = Mathf.RoundToInt(rotation.y);
                // The arguments are centre, area, count, seconds, seed, blast radius and the
                // impact sound, with a default sound when spellData is missing.
                Fx.DragoniteMeteors(position, rotation.x, seed % 100, rotation.z, seed / 100, rotation.w,
                    spellData == null ? default(EventReference) : spellData.impactEvent);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Runs the meteors down in time, blasting each one as its moment comes.</summary>
    internal class DragoniteMeteorRunner : MonoBehaviour
    {
        /// <summary>
        /// Damage is credited to the caster identity when the runner blasts.
        /// </summary>
        NetworkIdentity caster;
        /// <summary>
        /// Each entry's Key is a landing point and its Value is the seconds after start at which it
        /// lands.
        /// </summary>
        List<KeyValuePair<Vector3, float>> plan;
        float blast;
        /// <summary>
        /// Seconds elapsed since the runner began, built up from frame deltas.
        /// </summary>
        float t;
        /// <summary>
        /// Index of the first meteor not yet blasted; the plan is sorted, so every entry before it
        /// is done.
        /// </summary>
        int next;

        public void Init(NetworkIdentity caster, List<KeyValuePair<Vector3, float>> plan, float blast)
        {
            this.caster = caster;
            this.plan = plan;
            this.blast = blast;
            // Ascending time order lets Update walk the plan with a single index instead of
            // searching it.
            plan.Sort(delegate(KeyValuePair<Vector3, float> a, KeyValuePair<Vector3, float> b) { return a.Value.CompareTo(b.Value); });
            // Rounds starting or ending tear down a storm still in flight.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        /// <summary>
        /// The null check uses Unity's destroyed-object test, so an event that arrives after
        /// destruction does nothing.
        /// </summary>
        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            // The runner ends itself off the server or without a plan.
            if (!NetworkServer.active || plan == null) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            try
            {
                // Every meteor whose time has passed fires in the same frame. With times 0.10 and
                // 0.15 and a frame that moves t from 0.08 to 0.20, both blast at once.
                while (next < plan.Count && t >= plan[next].Value)
                {
                    // Each blast is centred 0.4 above the landing point. Damage settings are read
                    // at each blast, clamped at zero, so changing them mid-storm affects the
                    // meteors still to fall.
                    Combat.BlastArea(caster, plan[next].Key + Vector3.up * 0.4f,
                        blast,
                        Mathf.Max(0, Cfg.DragoniteMeteorEnemyDamage.Value),
                        Mathf.Max(0, Cfg.DragoniteMeteorPlayerDamage.Value),
                        Mathf.Max(0, Cfg.DragoniteMeteorPropDamage.Value),
                        14f, 4f);
                    next++;
                }
            }
            catch (Exception ex) { Plugin.Log.LogError("Draco Meteor blast failed: " + ex); next = plan.Count; }

            // The runner is destroyed once every meteor has blasted.
            if (next >= plan.Count) Destroy(gameObject);
        }

        void OnDestroy()
        {
            // Unsubscribing stops the static round events from keeping references to dead runners.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    /// <summary>Firestorm. Flames circle you for a while.</summary>
    public class DumbledoreFirestormSpell : NoelleSpell
    {
        /// <summary>
        /// Code that Show matches to build the firestorm effect.
        /// </summary>
        const int FirestormEffect = Fx.DumbledoreFirestormCode;

        protected override string Label { get { return "Firestorm"; } }

        protected override void Cast()
        {
            // Duration is held to 1 to 30 seconds and the circle radius to 1.5 to 12 units.
            float seconds = Mathf.Clamp(Cfg.DumbledoreFirestormSeconds.Value, 1f, 30f);
            float radius = Mathf.Clamp(Cfg.DumbledoreFirestormRadius.Value, 1.5f, 12f);
            DumbledoreFirestormRunner.Begin(casterPawn, NetworkcasterIdentity, seconds, radius);
            Send(FirestormEffect, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds, radius, 0));
            Plugin.Log.LogInfo(string.Format("Firestorm for {0:0.#}s.", seconds));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != FirestormEffect) return false;
            var p = CasterNamed(data.x);
            // The effect follows the caster's transform; if the caster is not found, only the
            // sound plays.
            if (p != null) new GameObject("MOD_DumbledoreFirestorm").AddComponent<DumbledoreFirestormFx>().Init(p.transform, data.y, data.z);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    /// <summary>Keeps the burn going: three flames circle the caster and hit what they pass.</summary>
    internal class DumbledoreFirestormRunner : MonoBehaviour
    {
        /// <summary>
        /// Angular speed in radians per second; 4.2 is about two thirds of a turn each second.
        /// </summary>
        public const float Turn = 4.2f;
        /// <summary>
        /// The flames are spaced evenly, 2π/3 radians (120°) apart.
        /// </summary>
        public const int Heads = 3;

        YAPYAP.Pawn caster;
        NetworkIdentity casterId;
        float until;
        float radius;
        /// <summary>
        /// Seconds since start; it drives the angle of the flames.
        /// </summary>
        float t;
        /// <summary>
        /// Time of the next hit check, so hits are tested ten times a second, not every frame.
        /// </summary>
        float nextTick;
        /// <summary>
        /// Last hit time per object, shared by all three flames, so a target touched by two flames
        /// still obeys one cooldown.
        /// </summary>
        readonly Dictionary<UnityEngine.Object, float> lastHit = new Dictionary<UnityEngine.Object, float>();

        public static void Begin(YAPYAP.Pawn caster, NetworkIdentity id, float seconds, float radius)
        {
            var r = new GameObject("MOD_DumbledoreFirestormRun").AddComponent<DumbledoreFirestormRunner>();
            r.caster = caster;
            r.casterId = id;
            // Stored as an absolute end time, so Update compares against Time.time.
            r.until = Time.time + seconds;
            r.radius = radius;
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            t += Time.deltaTime;
            // t advances before the end checks; a dead or missing caster, loss of server, or
            // reaching the end time ends the burn.
            if (!NetworkServer.active || caster == null || caster.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < nextTick) return;
            nextTick = Time.time + 0.1f;

            float every = Mathf.Clamp(Cfg.DumbledoreFirestormHitEvery.Value, 0.1f, 5f);
            Vector3 centre = caster.transform.position + Vector3.up * 0.9f;
            for (int h = 0; h < Heads; h++)
            {
                // At t = 1, flame 1 sits at 4.2 + 2.094 ≈ 6.29 radians.
                float ang = t * Turn + h * Mathf.PI * 2f / Heads;
                var c = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                var p = centre + c * radius;
                // (-sin, cos) is the tangent of the circle in the direction of spin, tipped
                // slightly up, so strikes push targets along the turn.
                var dir = new Vector3(-Mathf.Sin(ang), 0.2f, Mathf.Cos(ang));
                foreach (var v in Combat.GatherSphere(casterId, p, 1.3f, Combat.BreakValuables))
                {
                    var key = v.Key;
                    if (key == null) continue;
                    float last;
                    // A target hit less than `every` seconds ago is skipped. `every` is held to
                    // 0.1 to 5 seconds.
                    if (lastHit.TryGetValue(key, out last) && Time.time - last < every) continue;
                    lastHit[key] = Time.time;
                    Combat.Strike(v, casterId, dir,
                        Mathf.Max(0, Cfg.DumbledoreFirestormEnemyDamage.Value),
                        Mathf.Max(0, Cfg.DumbledoreFirestormPlayerDamage.Value),
                        Mathf.Max(0, Cfg.DumbledoreFirestormPropDamage.Value), 6f);
                }
            }
        }

        void OnDestroy()
        {
            // Releases the static round events held since Begin.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
