/*
 * Two server-driven spells. Spiritual Message looks for an exit route on activation: with no route
 * it refunds a charge, and with a route of a kind other than Game it sends the points through the
 * guidance RPC. The Harmony prefix catches that RPC's user code for any IGuidanceRouteSpell and
 * hands the points to ShowRoute instead of the stock line. Guanyin broadcasts one figure effect
 * and starts a GuanyinRunner. Each Update, the runner queues palm strikes at an interval and lands
 * each one after a short fall. It removes itself once the duration has passed and its queue is
 * empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using HarmonyLib;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Jujutsu Sensei: Spiritual Message — sends copies of the caster along the way to an exit.
    /// </summary>
    public class NenSpiritualMessageSpell : GuidanceSpell, IGuidanceRouteSpell
    {
        public override bool IsInstantCast => true;

        /// <summary>
        /// spellData and the LineRenderer are filled in only when unset, and both happen before
        /// base.Awake is called.
        /// </summary>
        protected override void Awake()
        {
            if (spellData == null) { spellData = SpellDataStore.Get(this); }
            if (lineRenderer == null)
            {
                lineRenderer = GetComponent<LineRenderer>();
                if (lineRenderer == null) { lineRenderer = gameObject.AddComponent<LineRenderer>(); }
            }
            base.Awake();
        }

        /// <summary>
        /// The route search runs only on the server and only with a caster. base.OnSpellActivate
        /// runs on every path, after the search.
        /// </summary>
        public override void OnSpellActivate()
        {
            Vector3[] route = null;
            bool noWay = false;
            if (NetworkServer.active && casterPawn != null)
            {
                // The search starts from the caster identity's transform and falls back to the
                // pawn's own transform.
                Transform from = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : casterPawn.transform;
                ExitRoute.Kind kind = ExitRoute.Find(from, out Vector3[] points);
                if (kind == ExitRoute.Kind.None)
                {
                    noWay = true;
                }
                else if (kind != ExitRoute.Kind.Game)
                {
                    // A Game kind leaves route null, so nothing extra is sent. Any other kind
                    // sends these points at the end.
                    route = points;
                    Plugin.Log.LogInfo($"Spiritual Message: the exit is behind a closed door; using a {kind} route of {points.Length} points.");
                }
            }
            base.OnSpellActivate();
            // The refund is at least one charge and is capped at MaxCharges. For example, with
            // MaxCharges 3, currentCharges 1 and chargePerCast 0, charges become Min(3, 1 + 1) =
            // 2.
            if (noWay)
            {
                // Nowhere to lead, so the charge goes back.
                SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                Plugin.Log.LogInfo("Spiritual Message: no way to an exit from here, charge returned.");
            }
            if (route != null)
            {
                // The RPC's user code is intercepted by SpiritualMessageRoutePatch, so receivers
                // end up in ShowRoute rather than the plain guidance line.
                try { RpcShowGuidanceLine(route, lineDuration); }
                catch (System.Exception ex) { Plugin.Log.LogError("Spiritual Message: sending the route failed: " + ex); }
            }
        }

        /// <summary>
        /// Called from the patch with the received points. The Pawn is null when there is no caster
        /// identity.
        /// </summary>
        public void ShowRoute(Vector3[] points, float duration)
        {
            Fx.SpiritualMessage(NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null,
                points, duration);
            // The clamp to 1–12 applies only to this logged number.
            Plugin.Log.LogInfo($"Spiritual Message: {Mathf.Clamp(Cfg.SpiritualCopies.Value, 1, 12)} copies running a {points.Length}-point route.");
        }
    }

    /// <summary>Lets spells with their own route display take over the guidance line.</summary>
    [HarmonyPatch(typeof(GuidanceSpell), "UserCode_RpcShowGuidanceLine__Vector3[]__Single")]
    internal static class SpiritualMessageRoutePatch
    {
        /// <summary>
        /// Returning true lets the original run, which happens for spells without
        /// IGuidanceRouteSpell. For route spells the original is always skipped, even when nothing
        /// is drawn or ShowRoute throws.
        /// </summary>
        private static bool Prefix(GuidanceSpell __instance, Vector3[] points, float duration)
        {
            IGuidanceRouteSpell routeSpell = __instance as IGuidanceRouteSpell;
            if (routeSpell == null) { return true; }
            try
            {
                // A null route or one with fewer than two points draws nothing.
                if (points != null && points.Length > 1) { routeSpell.ShowRoute(points, duration); }
            }
            catch (System.Exception ex) { Plugin.Log.LogError(__instance.GetType().Name + " route failed: " + ex); }
            return false;
        }
    }

    /// <summary>
    /// Jujutsu Sensei: 100-Type Guanyin Bodhisattva — a colossal figure rises behind the caster and,
    /// while it lasts, brings palms down onto the enemies around it, flattening whatever is underneath.
    /// </summary>
    public class NenGuanyinSpell : Spell
    {
        private const int GuanyinCode = Fx.GuanyinCode;
        private const int GuanyinPalmCode = Fx.GuanyinPalmCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) { spellData = SpellDataStore.Get(this); }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            // The base activation runs on every peer. The figure itself is set up only on the
            // server with a caster.
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) { return; }
            try
            {
                PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 forward);
                Vector3 fwd = DomainHelpers.Flat(forward);
                Transform me = casterPawn.transform;
                // The figure rises behind the caster, far enough back that its own body is never in it.
                Vector3 baseAt = me.position - fwd * 2.6f;
                Vector3 groundAt = Combat.FloorBelow(baseAt + Vector3.up, me, 4f);
                // A result equal to the probe start is taken as no floor found, and the unprobed
                // base position is used.
                if (groundAt == baseAt + Vector3.up) { groundAt = baseAt; }
                // The height is the headroom, up to 13 m, less 0.3, clamped to 3.5–12. For
                // example, headroom 8 gives 7.7, headroom 2 gives 3.5, and 13 gives 12.
                float height = Mathf.Clamp(Combat.HeadroomAbove(groundAt + Vector3.up * 0.2f, me, 13f) - 0.3f, 3.5f, 12f);
                float duration = Mathf.Clamp(Cfg.GuanyinDuration.Value, 2f, 30f);
                float facingY = Quaternion.LookRotation(fwd).eulerAngles.y;
                new GameObject("MOD_GuanyinRunner").AddComponent<GuanyinRunner>()
                    .Init(this, casterPawn, NetworkcasterIdentity, fwd, duration);
                // The quaternion is only a carrier: x is the facing yaw in degrees, y the height
                // and z the duration. The override below unpacks it in that order.
                RpcPlayEffect((SpellEffectType)GuanyinCode, groundAt, new Quaternion(facingY, height, duration, 0f));
                Plugin.Log.LogInfo($"100-Type Guanyin Bodhisattva ({height:0.#}m tall) for {duration:0.#}s.");
            }
            catch (System.Exception ex) { Plugin.Log.LogError("100-Type Guanyin Bodhisattva failed: " + ex); }
        }

        /// <summary>One palm, coming down.</summary>
        public void SvPalm(Vector3 point, Vector3 from)
        {
            // x and z carry the horizontal position of the point the palm comes from, z also
            // carries the 0.22 fall time that matches GuanyinRunner.PalmFall, and w carries the
            // radius clamped to 1–6.
            RpcPlayEffect((SpellEffectType)GuanyinPalmCode, point,
                new Quaternion(from.x, from.z, 0.22f, Mathf.Clamp(Cfg.GuanyinPalmRadius.Value, 1f, 6f)));
        }

        /// <summary>
        /// Handles the two custom codes and passes every other effect to the base.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == GuanyinCode)
            {
                Fx.Guanyin(position, rotation.x, rotation.y, rotation.z,
                    spellData != null ? spellData.customEvent : default(FMODUnity.EventReference));
                return;
            }
            if ((int)effectType == GuanyinPalmCode)
            {
                // The source point is rebuilt at the palm's own height, because only its x and z
                // were sent.
                Fx.GuanyinPalm(position, new Vector3(rotation.x, position.y, rotation.y),
                    rotation.z, rotation.w,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Runs the figure on the server: the palms that come down while it lasts.</summary>
    internal class GuanyinRunner : MonoBehaviour
    {
        /// <summary>
        /// The first strike cannot come before this many seconds, because next starts here.
        /// </summary>
        public const float RiseTime = 1.1f;
        /// <summary>
        /// The delay between queuing a palm and its damage.
        /// </summary>
        public const float PalmFall = 0.22f;

        private NenGuanyinSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private Vector3 forward;
        private float duration;
        /// <summary>
        /// Seconds since the runner started, summed from deltaTime.
        /// </summary>
        private float t;
        private float next;
        private readonly List<Pending> pending = new List<Pending>();
        /// <summary>
        /// Round-robin index into the enemies found by each strike.
        /// </summary>
        private int turn;
        private int strikes;
        private int hits;

        private class Pending
        {
            public Vector3 Point;
            public float At;
        }

        public void Init(NenGuanyinSpell spell, Pawn caster, NetworkIdentity casterId, Vector3 forward, float duration)
        {
            this.spell = spell;
            this.caster = caster;
            this.casterId = casterId;
            this.forward = forward;
            this.duration = duration;
            next = RiseTime;
        }

        private void Update()
        {
            if (!NetworkServer.active || spell == null) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            try
            {
                // The palms hit once they have come down.
                for (int i = pending.Count - 1; i >= 0; i--)
                {
                    // The loop runs backwards so that RemoveAt does not shift entries still to be
                    // visited.
                    if (t < pending[i].At) { continue; }
                    hits += Combat.SmashArea(casterId, pending[i].Point,
                        Mathf.Clamp(Cfg.GuanyinPalmRadius.Value, 1f, 6f),
                        Cfg.GuanyinEnemyDamage.Value, Cfg.GuanyinPlayerDamage.Value,
                        Cfg.GuanyinPropDamage.Value, 12f, 0.15f);
                    pending.RemoveAt(i);
                }
                // New strikes stop at the duration or when the caster dies. Palms already queued
                // still land.
                if (t >= next && t < duration && caster != null && !caster.IsDead)
                {
                    // next is counted from the current t with a floor of 0.05 s. For example,
                    // interval 0.6 at t 1.12 gives next 1.72.
                    next = t + Mathf.Max(0.05f, Cfg.GuanyinStrikeInterval.Value);
                    Strike();
                }
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError("100-Type Guanyin Bodhisattva failed: " + ex);
                pending.Clear();
                // Clearing the queue and pushing t to the duration makes the check below end the
                // runner this same frame.
                t = Mathf.Max(t, duration);
            }
            // The runner ends only once the duration has passed and no palm is still falling.
            if (t >= duration && pending.Count == 0)
            {
                Plugin.Log.LogInfo($"100-Type Guanyin Bodhisattva struck {strikes} time(s), hitting {hits} thing(s).");
                Destroy(gameObject);
            }
        }

        private void Strike()
        {
            Transform me = caster.transform;
            Vector3 centre = me.position;
            // The search radius is never below 3.
            float radius = Mathf.Max(3f, Cfg.GuanyinRadius.Value);
            // Comes down where enemies are, cycling through them; otherwise somewhere ahead of the caster.
            List<NpcBehaviour> around = Combat.FindEnemies(centre, radius);
            Vector3 point;
            if (around.Count > 0)
            {
                // turn++ % Count cycles through whoever is found now. With 3 enemies, turns 0, 1,
                // 2, 3 hit indices 0, 1, 2, 0.
                point = Combat.FloorBelow(around[turn++ % around.Count].CenterPosition, me, 6f);
            }
            else
            {
                Vector3 side = Vector3.Cross(Vector3.up, forward);
                // With radius 10, the mark lies 3 to 4.5 m ahead, up to 3 m to either side, and
                // 1.5 m up.
                Vector3 mark = centre + forward * UnityEngine.Random.Range(3f, Mathf.Max(4f, radius * 0.45f))
                    + side * UnityEngine.Random.Range(-radius * 0.3f, radius * 0.3f) + Vector3.up * 1.5f;
                point = Combat.FloorBelow(mark, me, 6f);
                // With no floor within 6 m the strike is dropped uncounted, while next has already
                // moved on.
                if (point == mark) { return; }
            }
            strikes++;
            pending.Add(new Pending { Point = point, At = t + PalmFall });
            // The palm comes from 2.6 m behind the caster, the same offset the figure rose at.
            spell.SvPalm(point, centre - forward * 2.6f);
        }
    }
}
