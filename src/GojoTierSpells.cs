/*
 * Two spells, Amplified Blue and Reversal Red, plus shared aim, path and hit helpers. On the
 * server, each spell's OnSpellActivate works out the aim point and creates a standalone runner
 * GameObject. It starts that runner with Init and broadcasts a start effect tagged with a fresh id
 * from NextId. The Blue runner later calls SvCollapse to broadcast an end effect with the same id,
 * and the Red spell's SvBurst sends the same kind of id-tagged effect. The Blue runner works
 * through Update on a timer. It scans for enemies every 0.25 s, eases them onto a floor point,
 * deals damage once a second, crushes them when time runs out, and on destroy snaps and releases
 * every enemy it held. A start or end of round destroys the runner early. Red curves along a
 * quadratic Bezier whose bend side flips on each cast.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Security.Cryptography;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using FMODUnity;
using YAPYAP;

namespace JujutsuWand
{
    // Amplified Blue and Reversal Red.

    // ---------------- Shared helpers ----------
    internal static class GojoShared
    {
        /// <summary>
        /// Ids cycle from 1 to 100000. Every value in that range is exact as a float, and ids
        /// travel in Quaternion fields and are read back with RoundToInt.
        /// </summary>
        static int nextId = 1;
        public static int NextId()
        {
            int id = nextId; nextId++;
            if (nextId > 100000) nextId = 1;
            return id;
        }

        // Endpoint along the aim, pulled back a little from whatever it hits.
        public static Vector3 AimPoint(Spell spell, Pawn caster, NetworkIdentity casterId,
            float range, out Vector3 origin, out Vector3 dir)
        {
            // The returned point is pulled back 0.6 m from the aim hit but kept at least 1.5 m
            // from the origin, so a hit at 10 m gives 9.4 m and a hit at 1 m gives 1.5 m.
            PokeAim.Get(caster, out origin, out dir);
            Combat.TargetHit aim = Combat.CastForTarget(casterId, spell.netIdentity,
                origin, dir, range, 0.5f);
            float reach = Vector3.Distance(origin, aim.Point);
            return origin + dir * Mathf.Max(1.5f, reach - 0.6f);
        }

        public static void Hit(NpcBehaviour npc, int damage, Vector3 dir, float force,
            NetworkIdentity caster)
        {
            // Null, dead enemies and damage of zero or less are skipped.
            if (npc == null || npc.IsKilled || damage <= 0) return;
            npc.CollisionHitThisFrame = false;
            Combat.HitNpc(npc, damage, dir, force, caster);
        }

        // Teleports an enemy and stops its body.
        public static void MoveNpc(NpcBehaviour npc, Vector3 p)
        {
            if (npc == null) return;
            // Both the transform and the Rigidbody position are set; velocities are zeroed only on
            // non-kinematic bodies.
            npc.transform.position = p;
            Rigidbody rb = npc.Rigidbody;
            if (rb == null) return;
            rb.position = p;
            if (!rb.isKinematic) { rb.linearVelocity = Vector3.zero; rb.angularVelocity = Vector3.zero; }
        }

        // Quadratic Bezier from start to the aimed end, bent to one side.
        public static Vector3 RedPath(Vector3 start, Vector3 dir, float range, float side, float k)
        {
            // The bend direction is horizontal and perpendicular to the aim, and the control point
            // sits at mid-range, offset side * 2 m.
            Vector3 flat = DomainHelpers.Flat(dir);
            Vector3 spread = Vector3.Cross(Vector3.up, flat).normalized;
            Vector3 end = start + dir * range;
            Vector3 control = start + dir * (range * 0.5f) + spread * (side * 2f);
            float u = 1f - k;
            // k runs from 0 (start) to 1 (start + dir * range); at k = 0.5 the point is 0.25 start
            // + 0.5 control + 0.25 end, so it sits side * 1 m off the straight line.
            return u * u * start + 2f * u * k * control + k * k * end;
        }

        public static float RedLength(Vector3 start, Vector3 dir, float range, float side)
        {
            // Approximates the arc length by adding up 24 straight chords along RedPath, with a
            // floor of 0.5.
            float total = 0f; Vector3 prev = start;
            for (int i = 1; i <= 24; i++)
            {
                Vector3 cur = RedPath(start, dir, range, side, i / 24f);
                total += Vector3.Distance(prev, cur); prev = cur;
            }
            return Mathf.Max(0.5f, total);
        }
    }

    // Amplified Blue: every enemy within the radius and in line of sight is carried
    // to a floor point near the centre, takes damage each second, and is crushed when
    // the pull ends. Loose props are dragged in too.
    public class GojoBlueSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }
        protected override void Awake()
        {
            // Fills in spellData before base.Awake runs, so the base class already sees it.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Range is clamped to 3 to 80, radius to 1 to 30 and duration to 0.5 to 10 s.
                float range = Mathf.Clamp(Cfg.GojoBlueRange.Value, 3f, 80f);
                Vector3 origin, dir;
                Vector3 point = GojoShared.AimPoint(this, casterPawn, NetworkcasterIdentity,
                    range, out origin, out dir);
                float radius = Mathf.Clamp(Cfg.GojoBlueRadius.Value, 1f, 30f);
                float seconds = Mathf.Clamp(Cfg.GojoBlueSeconds.Value, 0.5f, 10f);
                int id = GojoShared.NextId();
                // The runner is not a network object and works only on the server; clients see the
                // pull only through the effect sent next.
                GameObject runnerObj = new GameObject("MOD_GojoBlue");
                GojoBlueRunner runner = runnerObj.AddComponent<GojoBlueRunner>();
                runner.Init(this, NetworkcasterIdentity, point, radius, seconds, id);
                // Packs radius, duration, id and the caster's netId; the handler rounds z back to
                // the integer id.
                RpcPlayEffect((SpellEffectType)Fx.GojoBlueCode, point,
                    new Quaternion(radius, seconds, id, casterPawn.netId));
                Plugin.Log.LogInfo("Amplified Blue: pulling " + radius.ToString("0.#")
                    + "m around the point for " + seconds.ToString("0.#") + "s.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Amplified Blue failed: " + ex); }
        }

        /// <summary>
        /// Called by the runner when the pull ends, with the same id that was sent in the start
        /// effect.
        /// </summary>
        public void SvCollapse(int id, Vector3 point, float radius)
        {
            RpcPlayEffect((SpellEffectType)Fx.GojoBlueEndCode, point, new Quaternion(id, radius, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int t = (int)effectType;
            if (t == Fx.GojoBlueCode)
            {
                Fx.GojoBlue(this, position, rotation.x, rotation.y,
                    Mathf.RoundToInt(rotation.z));
                return;
            }
            if (t == Fx.GojoBlueEndCode)
            {
                Fx.GojoBlueCollapse(this, position, Mathf.RoundToInt(rotation.x), rotation.y,
                    spellData != null ? spellData.impactEvent : new EventReference());
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }

    internal class GojoBlueRunner : MonoBehaviour
    {
        GojoBlueSpell spell;
        NetworkIdentity caster;
        Vector3 point;
        /// <summary>
        /// floorPoint is only meaningful when hasFloor is true; without a floor, enemies are still
        /// damaged and crushed but not dragged.
        /// </summary>
        Vector3 floorPoint;
        bool hasFloor;
        float radius, seconds;
        int id;
        /// <summary>
        /// A hold key unique to this cast, used to add and release each enemy's NpcHold.
        /// </summary>
        string key;
        float t, nextScan;
        /// <summary>
        /// Makes sure the crush runs at most once.
        /// </summary>
        bool collapsed;
        /// <summary>
        /// Each enemy is caught once and stays in this table even if it later leaves the radius.
        /// </summary>
        readonly Dictionary<NpcBehaviour, Caught> caught = new Dictionary<NpcBehaviour, Caught>();
        float nextTick = 1f;

        class Caught
        {
            /// <summary>
            /// Start and Dest bound the drag, Progress runs from 0 to 1, and Distance turns the
            /// pull speed into progress per second.
            /// </summary>
            public NpcBehaviour Npc;
            public Vector3 Start;
            public Vector3 Dest;
            public bool Drag;
            public float Progress;
            public float Distance;
        }

        /// <summary>
        /// Sets up the pull and subscribes Cancel to round start and end; OnDestroy removes both
        /// subscriptions.
        /// </summary>
        public void Init(GojoBlueSpell spell, NetworkIdentity caster, Vector3 point,
            float radius, float seconds, int id)
        {
            this.spell = spell; this.caster = caster; this.point = point;
            this.radius = radius; this.seconds = seconds; this.id = id;
            key = "GojoBlue#" + id;

            // Looks up to 8 m below the aim point, ignoring the caster, then checks within 2.5 m
            // for a floor point to pull enemies onto.
            Vector3 under = Combat.FloorBelow(point,
                caster != null ? caster.transform : null, 8f);
            hasFloor = Decoys.OnFloor(under, 2.5f, out floorPoint);
            RoundEvents.Started += Cancel;
            RoundEvents.Ended += Cancel;
        }

        void Cancel()
        {
            // The Unity null check skips a round event that arrives after the runner is already
            // gone.
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            // When not the server, the runner removes itself, and OnDestroy then also skips
            // snapping enemies.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            float dt = Time.deltaTime;
            t += dt;
            try
            {
                // Scanning runs every 0.25 s, while dragging runs every frame.
                if (t >= nextScan) { nextScan = t + 0.25f; Scan(); }
                Pull(dt);
                // Damage ticks once a second, starting at 1.0s.
                if (t >= nextTick && t < seconds)
                {
                    // With a 3.5 s duration, ticks land at about 1, 2 and 3 s; with 3 s only at 1
                    // and 2, because by the third tick t is no longer below seconds.
                    nextTick += 1f;
                    // Damage is read on every tick, so a config change takes effect during the
                    // pull.
                    int d = Mathf.Max(0, Cfg.GojoBlueEnemyDamage.Value);
                    foreach (Caught c in caught.Values)
                        if (c.Npc != null && !c.Npc.IsKilled)
                            GojoShared.Hit(c.Npc, d, (point - c.Npc.CenterPosition).normalized, 0f, caster);
                }
                // The crush happens on the final frame; destroying the runner then releases all
                // holds through OnDestroy.
                if (t >= seconds) { Collapse(); Destroy(gameObject); }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Amplified Blue failed: " + ex);
                // Any exception ends the pull early, and OnDestroy still snaps enemies and
                // releases holds.
                Destroy(gameObject);
            }
        }

        void Scan()
        {
            Transform ignore = caster != null ? caster.transform : null;
            List<NpcBehaviour> found = Combat.FindEnemies(point, radius);
            for (int i = 0; i < found.Count; i++)
            {
                NpcBehaviour npc = found[i];
                if (npc == null || caught.ContainsKey(npc)) continue;
                // An enemy is skipped if a wall stands between the aim point and its centre; it
                // can still be caught by a later scan.
                if (Combat.BlockedByWall(point, npc.CenterPosition, ignore, npc.transform)) continue;
                Caught c = new Caught { Npc = npc, Start = npc.transform.position };
                // Enemies are dragged only when a floor exists, they are not protected, and
                // NpcHold accepts the hold for the duration plus 2 s. Any other enemy is still
                // tracked, so it takes ticks and the crush but stays where it is.
                if (hasFloor && !Combat.IsProtectedNpc(npc)
                    && NpcHold.Add(npc, key, seconds + 2f))
                {
                    // Spread around the floor point rather than stacking on it.
                    Vector2 j = UnityEngine.Random.insideUnitCircle.normalized
                        * UnityEngine.Random.Range(0.4f, 1.1f);
                    Vector3 g = floorPoint + new Vector3(j.x, 0f, j.y);
                    // Falls back to the floor point itself when the random offset is not on a
                    // floor.
                    if (!Decoys.OnFloor(g, 1.2f, out c.Dest)) c.Dest = floorPoint;
                    // A 0.1 floor on Distance keeps the progress division in Pull from dividing by
                    // zero.
                    c.Distance = Mathf.Max(0.1f, Vector3.Distance(c.Start, c.Dest));
                    c.Drag = true;
                }
                caught[npc] = c;
            }
        }

        void Pull(float dt)
        {
            float step = Mathf.Clamp(Cfg.GojoBluePullSpeed.Value, 0.5f, 40f);
            foreach (Caught c in caught.Values)
            {
                if (!c.Drag || c.Npc == null || c.Npc.IsKilled || c.Progress >= 1f) continue;
                // Progress grows by step metres per second over the path length, so a 5 m drag at
                // a speed of 10 takes 0.5 s.
                c.Progress = Mathf.Min(1f, c.Progress + step * dt / c.Distance);
                // Smoothstep eases the move in and out; progress 0.5 gives 0.5 and progress 0.25
                // gives about 0.16.
                float e = c.Progress * c.Progress * (3f - 2f * c.Progress);
                GojoShared.MoveNpc(c.Npc, Vector3.Lerp(c.Start, c.Dest, e));
            }

            // Props: pulled toward the point every third frame.
            if (Time.frameCount % 3 != 0) return;
            List<Combat.Victim> near = Combat.GatherSphere(caster, point, radius, true);
            for (int i = 0; i < near.Count; i++)
            {
                Rigidbody body = near[i].Body;
                // A prop's own Rigidbody, or one in its children, is used instead of the victim's
                // body.
                if (near[i].Prop != null)
                    body = near[i].Prop.GetComponent<Rigidbody>()
                        ?? near[i].Prop.GetComponentInChildren<Rigidbody>();
                if (body == null || body.isKinematic) continue;
                Vector3 toward = point - body.worldCenterOfMass;
                float d = toward.magnitude;
                // Bodies within 0.3 m of the point have their velocity halved instead of being
                // pushed further.
                if (d < 0.3f) { body.linearVelocity *= 0.5f; continue; }
                // The speed is the smaller of the pull speed and 4 × distance, so at 1 m with a
                // speed of 10 a body moves at 4 m/s. A little random drift and spin are added.
                body.linearVelocity = toward / d * Mathf.Min(step, d * 4f)
                    + UnityEngine.Random.insideUnitSphere * 0.5f;
                body.angularVelocity = UnityEngine.Random.insideUnitSphere * 4f;
            }
        }

        void Collapse()
        {
            // The collapsed flag makes this run only once.
            if (collapsed) return;
            collapsed = true;
            int crush = Mathf.Max(0, Cfg.GojoBlueCrushDamage.Value);
            int hit = 0;
            foreach (Caught c in caught.Values)
            {
                if (c.Npc == null || c.Npc.IsKilled) continue;
                // Dragged enemies are placed exactly on their destination before the crush, even
                // if their drag had not finished.
                if (c.Drag) GojoShared.MoveNpc(c.Npc, c.Dest);
                GojoShared.Hit(c.Npc, crush, Vector3.up, 4f, caster);
                hit++;
            }
            // The inner sphere is half the radius but at least 1.5 m; enemies are skipped there
            // because the loop above has already crushed them.
            List<Combat.Victim> inner = Combat.GatherSphere(caster, point,
                Mathf.Max(1.5f, radius * 0.5f), Combat.BreakValuables);
            for (int i = 0; i < inner.Count; i++)
            {
                Combat.Victim v = inner[i];
                if (v.Npc != null) continue;
                Vector3 away = v.Point - point;
                // Victims within 0.1 m of the centre are pushed straight up; enemy damage is 0 and
                // only players and props take damage here.
                if (Combat.Strike(v, caster, away.sqrMagnitude > 0.01f ? away : Vector3.up,
                    0, Cfg.GojoBluePlayerDamage.Value, Cfg.GojoBluePropDamage.Value, 6f))
                    hit++;
            }
            // The spell may have been destroyed during the pull, in which case no collapse effect
            // is sent.
            if (spell != null) spell.SvCollapse(id, point, radius);
            Plugin.Log.LogInfo("Amplified Blue collapsed on " + hit + " thing(s).");
        }

        void OnDestroy()
        {
            // Unsubscribes before anything else, so later round events never reach this runner.
            RoundEvents.Started -= Cancel;
            RoundEvents.Ended -= Cancel;
            if (!NetworkServer.active) return;
            // Unfinished pulls are snapped to their destination, and every hold is released.
            foreach (Caught c in caught.Values)
            {
                if (c.Npc == null || !c.Drag) continue;
                // The try keeps a failed move from skipping the hold release for that enemy.
                try
                {
                    if (!c.Npc.IsKilled && c.Progress < 1f) GojoShared.MoveNpc(c.Npc, c.Dest);
                }
                catch (Exception) { }
                NpcHold.Release(c.Npc, key);
            }
        }
    }

    // ---------------- Reversal Red: a curving shot to the aimed point, then a burst --------
    public class GojoRedSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }
        /// <summary>
        /// Per-spell bend side; it flips before use, so the first cast bends to -1, then +1, and so
        /// on.
        /// </summary>
        int side = 1;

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
                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                Vector3 start; Vector3 tip;
                // The wand tip is used only within 2 m of the aim origin; otherwise the shot
                // starts 0.6 m along the aim.
                if (PokeAim.WandTip(this, out tip) && (tip - origin).sqrMagnitude < 4f)
                    start = tip; else start = origin + dir * 0.6f;

                float range = Mathf.Clamp(Cfg.GojoRedRange.Value, 3f, 80f);
                Vector3 end = Combat.CastForTarget(NetworkcasterIdentity, netIdentity,
                    origin, dir, range, 0f).Point;
                // An end point closer than 1 m to the start is moved to 1 m along the aim.
                if ((end - start).sqrMagnitude < 1f) end = start + dir * 1f;

                side = -side;
                int id = GojoShared.NextId();
                GameObject runnerObj = new GameObject("MOD_GojoRed");
                GojoRedRunner runner = runnerObj.AddComponent<GojoRedRunner>();
                runner.Init(this, NetworkcasterIdentity, start, end, side, id);
                // w carries side * id, so side -1 with id 42 is sent as -42. Ids start at 1, so
                // the sign is never lost on a zero.
                RpcPlayEffect((SpellEffectType)Fx.GojoRedCode, start,
                    new Quaternion(end.x, end.y, end.z, side * id));
            }
            catch (Exception ex) { Plugin.Log.LogError("Reversal Red failed: " + ex); }
        }

        /// <summary>
        /// Called when the shot reaches its end; the blast radius is read here and clamped to 1 to
        /// 15.
        /// </summary>
        public void SvBurst(int id, Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)Fx.GojoRedBurstCode, at,
                new Quaternion(id, Mathf.Clamp(Cfg.GojoRedBlastRadius.Value, 1f, 15f), 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int t = (int)effectType;
            if (t == Fx.GojoRedCode)
            {
                Vector3 end = new Vector3(rotation.x, rotation.y, rotation.z);
                int packed = Mathf.RoundToInt(rotation.w);
                // Splits the packed value back into side (the sign) and id (the absolute value).
                Fx.GojoRed(this, position, end, packed < 0 ? -1 : 1, Mathf.Abs(packed));
                return;
            }
            if (t == Fx.GojoRedBurstCode)
            {
                Fx.GojoRedBurst(this, position, Mathf.RoundToInt(rotation.x), rotation.y,
                    spellData != null ? spellData.impactEvent : new EventReference());
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }
}
