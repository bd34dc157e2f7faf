/*
 * Revives dead players through a server-side cast that places a giant head beside the caster and
 * schedules one revival per fallen player. The spell picks the head's spot and height from the
 * free space around the caster, then hands each target and its arrival time to a
 * PainSamsaraRunner, which waits on the server and revives each one as their soul arrives. Timing
 * for every soul and for the head is sent to clients packed into the rotation of RpcPlayEffect,
 * and the client override unpacks it into the matching Fx call. Each revival calls back into
 * SvRevived, so clients get one more effect per player.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class PainSamsaraSpell : Spell
    {
        // the head takes time to rise before the players wake
        public const float RiseSeconds = 1.4f;
        public override bool IsInstantCast { get { return true; } }
        protected override void Awake()
        {
            // spellData is filled from SpellDataStore when it is not already set, and this comes
            // before base.Awake so the base runs with it in place.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server chooses targets and schedules revivals; on clients the activation
            // ends after the base call, and they just react to the Rpcs.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Candidates are dead players other than the caster that still have a Hurtbox and
                // carry no PawnAIFollower.
                List<Pawn> fallen = new List<Pawn>();
                foreach (Pawn p in ShadowHelpers.Players())
                    if (p != null && p != casterPawn && p.IsDead && p.Hurtbox != null
                        && p.GetComponent<PawnAIFollower>() == null) fallen.Add(p);

                // The refund adds at least one charge even when chargePerCast is zero, and never
                // goes past MaxCharges.
                if (fallen.Count == 0)
                {
                    // Nobody to bring back, so the charge is returned.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Samsara of Heavenly Life: nobody has fallen, charge returned.");
                    return;
                }

                Transform me = casterPawn.transform;
                // body scales the whole layout to the caster's size, clamped to between 0.5 and 2.
                float body = Mathf.Clamp(me.lossyScale.y, 0.5f, 2f);
                // Facing comes from the aim when it has length, else from the transform forward,
                // flattened; world forward is the last fallback, and side is the horizontal
                // perpendicular to it.
                Vector3 fwd = DomainHelpers.Flat(casterPawn.AimDirection.sqrMagnitude > 0.01f
                    ? casterPawn.AimDirection : me.forward);
                if (fwd.sqrMagnitude < 0.01f) fwd = Vector3.forward;
                Vector3 side = Vector3.Cross(Vector3.up, fwd).normalized;

                // Free space is probed from one metre above the caster's position, up to span plus
                // 1.5 m each way; with body 1 that is a 3 m span and a 4.5 m probe.
                Vector3 feet = me.position + Vector3.up * 1f;
                float span = 3f * body;
                float left = Combat.FreeDistance(feet, side, span + 1.5f, 0.5f, me);
                float right = Combat.FreeDistance(feet, -side, span + 1.5f, 0.5f, me);
                float ahead = Combat.FreeDistance(feet, fwd, span + 1.5f, 0.5f, me);
                // The more open of the two sides wins, with ties going to side; if both have under
                // 2.2 m free and straight ahead is more open, the head goes in front instead.
                Vector3 dir = left >= right ? side : -side;
                float open = Mathf.Max(left, right);
                if (open < 2.2f && ahead > open) { dir = fwd; open = ahead; }

                // The giant head rises just beside the caster, never on top of them.
                Vector3 floor = me.position + dir * Mathf.Clamp(open - 1.3f, 1.2f, span);
                // The head sits open minus 1.3 m out, clamped between 1.2 m and span; with 4.5 m
                // free and a span of 3 that is 3 m. The point is then dropped onto the floor,
                // searching 4 m down from 1.5 m above it.
                floor = Combat.FloorBelow(floor + Vector3.up * 1.5f, me, 4f);
                // Height is the headroom above that floor less 0.35 m, clamped to 1.6–3.4 m, then
                // scaled by body clamped to 0.8–1.3; headroom capped at 8 m gives 3.4 m at body 1.
                float headH = Mathf.Clamp(Combat.HeadroomAbove(floor + Vector3.up * 0.2f, me, 8f) - 0.35f,
                    1.6f, 3.4f) * Mathf.Clamp(body, 0.8f, 1.3f);

                // yaw turns the head to face the caster's flattened forward; atan2 of x over z
                // gives the heading in degrees about the up axis.
                float yaw = Mathf.Atan2(fwd.x, fwd.z) * Mathf.Rad2Deg;
                // headRot is reused below to push the soul origin forward; with a 3.4 m head the
                // souls leave about 1.22 m up and 1.43 m in front of the floor point.
                Quaternion headRot = Quaternion.Euler(0f, yaw, 0f);
                // The souls leave from the front of the head.
                Vector3 soulOrigin = floor + Vector3.up * headH * 0.36f
                    + headRot * Vector3.forward * headH * 0.42f;

                // The runner is created before any Add, and Unity runs its first Update only on a
                // later frame, so every revival is queued before it starts checking.
                PainSamsaraRunner runner = PainSamsaraRunner.Begin(this, floor, headH);
                float lastAt = 0f;
                for (int i = 0; i < fallen.Count; i++)
                {
                    Pawn target = fallen[i];
                    // Souls leave 0.25 s apart after a 1.75 s rise, then fly at 8 m/s with flight
                    // clamped to 0.9–4 s; a second player 20 m away is revived 2.0 + 2.5 = 4.5 s
                    // after the cast.
                    float rise = 1.75f + i * 0.25f;
                    float flight = Mathf.Clamp(Vector3.Distance(soulOrigin, ShadowHelpers.BodyOf(target)) / 8f, 0.9f, 4f);
                    runner.Add(target, rise + flight);
                    // lastAt tracks the latest revival, so the head can stay until 1.6 s after it.
                    lastAt = Mathf.Max(lastAt, rise + flight);
                    // The target's netId, rise and flight ride in the rotation's x, y and z, so
                    // each client can aim and time its soul.
                    RpcPlayEffect((SpellEffectType)FxType.PainSamsaraSoul, soulOrigin,
                        new Quaternion(target.netId, rise, flight, 0f));
                }
                float settle = lastAt + 1.6f;
                // The head Rpc carries yaw, height, RiseSeconds and the settle time in the four
                // rotation fields.
                RpcPlayEffect((SpellEffectType)FxType.PainSamsaraHead, floor,
                    new Quaternion(yaw, headH, RiseSeconds, settle));

                Plugin.Log.LogInfo(string.Format("Samsara of Heavenly Life: bringing back {0} player(s).", fallen.Count));
            }
            catch (Exception e) { Plugin.Log.LogError("Samsara of Heavenly Life failed: " + e); }
        }

        // Called by the runner the instant someone is back on their feet.
        public void SvRevived(Pawn p)
        {
            // The revived player's netId rides in rotation.x and is rounded back to a uint on
            // clients.
            RpcPlayEffect((SpellEffectType)FxType.Revived, p.transform.position, new Quaternion(p.netId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Each case unpacks the rotation fields the server packed for that effect; other
            // effect types fall through to the base handler.
            switch ((FxType)effectType)
            {
                case FxType.PainSamsaraHead:
                    // The head uses the spell's impactEvent as its sound when spellData is set,
                    // else an empty event reference.
                    Fx.PainSamsaraHead(position, rotation.x, rotation.y, rotation.z, rotation.w,
                        spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                    break;
                case FxType.PainSamsaraSoul:
                    Fx.PainSamsaraSoul(position, (uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z);
                    break;
                case FxType.Revived:
                    Fx.Revived((uint)Mathf.RoundToInt(rotation.x), position);
                    break;
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    break;
            }
        }
    }

    // Owns the wait on the server and revives each fallen player when their soul arrives.
    internal class PainSamsaraRunner : MonoBehaviour
    {
        /// <summary>
        /// One queued revival: its player, the Time.time it is due, and whether it has already been
        /// handled.
        /// </summary>
        private class Revive
        {
            public Pawn Pawn;
            public float At;
            public bool Done;
        }

        /// <summary>
        /// spell receives the SvRevived callback; head and size are the head's floor point and
        /// height, used to place players whose body has no floor under it.
        /// </summary>
        private PainSamsaraSpell spell;
        private readonly List<Revive> revives = new List<Revive>();
        private Vector3 head;
        private float size;
        /// <summary>
        /// brought counts the revivals that got past the checks in Bring, for the closing log.
        /// </summary>
        private int brought;

        public static PainSamsaraRunner Begin(PainSamsaraSpell spell, Vector3 head, float size)
        {
            // Each cast gets its own GameObject, which the runner destroys itself once nothing is
            // waiting.
            GameObject go = new GameObject("MOD_PainSamsara");
            PainSamsaraRunner r = go.AddComponent<PainSamsaraRunner>();
            r.spell = spell;
            r.head = head;
            r.size = size;
            return r;
        }

        public void Add(Pawn p, float after)
        {
            // after is relative to when Add is called, so it is turned into an absolute Time.time
            // here.
            revives.Add(new Revive { Pawn = p, At = Time.time + after });
        }

        private void Update()
        {
            // If the server stops, any pending revivals are dropped along with the object.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            bool waiting = false;
            foreach (Revive r in revives)
            {
                if (r.Done) continue;
                if (Time.time < r.At) { waiting = true; continue; }
                // Done is set before Bring, so each entry is handled once, even if Bring returns
                // early.
                r.Done = true;
                Bring(r.Pawn);
            }
            // The object goes away on the same frame the last due revival is brought, since
            // waiting only stays true while some entry is still in the future.
            if (!waiting) Destroy(gameObject);
        }

        private void Bring(Pawn p)
        {
            try
            {
                // Players revived some other way, or gone, are skipped and not counted.
                if (p == null || !p.IsDead || p.Hurtbox == null) return;
                Vector3 pos = ShadowHelpers.BodyOf(p);
                // A body is treated as over no floor when FloorBelow, searching 8 m down from 0.3
                // m above it, hands back that same start point, or when its position is NaN.
                bool underBridge = Combat.FloorBelow(pos + Vector3.up * 0.3f, p.transform, 8f)
                    == pos + Vector3.up * 0.3f || float.IsNaN(pos.x);

                // The revive happens first; the configured health is applied only when it is
                // positive and below MaxHealth, otherwise the revive's own health stands.
                p.Hurtbox.SvDoRevive();
                int hp = Cfg.PainSamsaraHealth.Value;
                if (hp > 0 && hp < p.Hurtbox.MaxHealth) p.Hurtbox.SvSetHealth(hp);

                if (underBridge)
                {
                    // No floor was found where they fell, so put them down beside the head.
                    Vector3 spot = head + UnityEngine.Random.insideUnitSphere * size * 0.6f;
                    // The spot is a random offset within 0.6 of the head size around its floor
                    // point, flattened to the head's height; if Decoys.OnFloor finds no floor
                    // within 2.5 m, the head's floor point is used.
                    spot.y = head.y;
                    Vector3 floor;
                    if (!Decoys.OnFloor(spot, 2.5f, out floor)) floor = head;
                    // They are set down 0.1 m above the floor found.
                    p.SvTeleport(floor + Vector3.up * 0.1f, true, false);
                }

                brought++;
                if (spell != null) spell.SvRevived(p);
                Plugin.Log.LogInfo(string.Format("Samsara of Heavenly Life: {0} is back{1} with {2} health.",
                    p.PlayerName, underBridge ? " beside the head" : "", p.Hurtbox.Health));
            }
            catch (Exception e) { Plugin.Log.LogError("Samsara of Heavenly Life failed to revive someone: " + e); }
        }

        private void OnDestroy()
        {
            // Only runners that had revivals queued log a summary, counting those brought against
            // those queued.
            if (revives.Count > 0)
                Plugin.Log.LogInfo(string.Format("Samsara of Heavenly Life brought back {0} of {1}.", brought, revives.Count));
        }
    }
}
