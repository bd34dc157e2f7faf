using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Vine Whip Slam. One vine shoots out of the casting hand at whatever is
    // aimed at: a monster is struck, a player is knocked toward the caster,
    // a loose prop is pulled to the caster's hand, and anything else solid
    // pulls the caster toward it.
    public class VenusaurVineSpell : Spell
    {
        public override bool IsInstantCast => true;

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
            // Targets are resolved only on the server. Clients learn the outcome solely through
            // the effect RPC.
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                Vector3 origin;
                Vector3 dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                // The config value is clamped to 3–50 m whatever it is set to.
                float reach = Mathf.Clamp(Cfg.VenusaurVineRange.Value, 3f, 50f);
                Combat.TargetHit hit = Combat.CastForTarget(
                    base.NetworkcasterIdentity,
                    base.netIdentity,
                    origin,
                    dir,
                    reach,
                    0.2f);

                // This hand point, 1.2 m above the pawn origin, is rebuilt the same way in the RPC
                // handler. Keep the two in step.
                Vector3 hand = casterPawn.transform.position + Vector3.up * 1.2f;
                float lootSpeed = Mathf.Clamp(Cfg.VenusaurVineLootSpeed.Value, 1f, 40f);

                // A monster on the receiving end gets struck by the vine,
                // pushed in the direction of the caster's hand.
                if (hit.Npc != null)
                {
                    Vector3 toHand = (hand - hit.Npc.CenterPosition).normalized;
                    VenusaurKit.Hit(hit.Npc, 0, toHand, 18f, true, base.NetworkcasterIdentity);
                    Send(hit.Point, false, 0.4f);
                    return;
                }

                // A player caught at the other end is just struck: the vine
                // cracks and they are sent sprawling back toward you.
                if (hit.Player != null)
                {
                    Pawn target = hit.Player.GetComponentInParent<Pawn>();
                    // If the ray finds the caster's own pawn, this branch is skipped and the hit
                    // falls through to the prop and surface checks.
                    if (target != null && target != casterPawn)
                    {
                        Vector3 away = hand - target.transform.position;
                        target.SvAddExternalImpulse(
                            (away.normalized + Vector3.up * 0.35f) * Mathf.Clamp(away.magnitude * 1.6f, 6f, 26f));
                        Send(hit.Point, false, 0.4f);
                        return;
                    }
                }

                // A loose physics prop that no pawn is holding is pulled to
                // the caster's hand.
                Rigidbody body = hit.Obstacle != null ? hit.Obstacle.attachedRigidbody : null;
                // Kinematic bodies are excluded because the runner's velocity writes would not
                // move them. Bodies under a pawn hierarchy are also excluded.
                if (body != null && !body.isKinematic && body.GetComponentInParent<Pawn>() == null)
                {
                    // At 12 m and a loot speed of 8, travel is 1.5 s. The result is clamped to
                    // 0.15–4 s.
                    float travel = Mathf.Clamp(Vector3.Distance(hit.Point, hand) / lootSpeed, 0.15f, 4f);
                    new GameObject("MOD_VenusaurVinePull").AddComponent<VenusaurVinePullRunner>()
                        .Init(body, casterPawn, lootSpeed, travel);
                    Send(hit.Point, false, travel);
                    return;
                }

                // The charge is refunded only when the cast hit nothing at all.
                if (hit.Obstacle == null)
                {
                    VenusaurKit.Refund(this, "Vine Whip: nothing to grab within reach");
                    return;
                }

                // Anything else solid: the caster is pulled toward the point.
                float speed = Mathf.Clamp(Cfg.VenusaurVinePullSpeed.Value, 3f, 45f);
                float dist = Vector3.Distance(casterPawn.transform.position, hit.Point);
                // At 20 m and a pull speed of 10, travel is 2 s. The result is clamped to 0.1–4 s.
                Send(hit.Point, true, Mathf.Clamp(dist / speed, 0.1f, 4f));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Vine Whip failed: " + e);
            }
        }

        /// <summary>
        /// Three values ride in the quaternion: caster netId in x, pull flag (1/0) in y, travel
        /// seconds in z. The handler below reads them back from the same slots.
        /// </summary>
        void Send(Vector3 point, bool pullSelf, float travel)
        {
            RpcPlayEffect(
                (SpellEffectType)Fx.VenusaurVineCode,
                point,
                new Quaternion(casterPawn.netId, pullSelf ? 1f : 0f, travel, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType,
            Vector3 position,
            Quaternion rotation)
        {
            // 15005 must match the id sent by Send.
            if ((int)effectType == Fx.VenusaurVineCode)
            {
                Pawn caster = VenusaurKit.CasterOf(this, rotation.x);
                // The flag is sent as exactly 1 or 0, so 0.5 splits them.
                bool pullSelf = rotation.y > 0.5f;
                Vector3 hand = caster != null ? caster.transform.position + Vector3.up * 1.2f : position;

                Fx.VenusaurVine(
                    PokeAim.StartPoint(this, hand),
                    position,
                    caster != null ? caster.netId : 0,
                    pullSelf,
                    rotation.z);

                // When the caster is the one being pulled, only the caster's
                // own client moves them, toward a point just short of the hit
                // (lifted a little when the pull is mostly level).
                if (pullSelf && caster != null && caster.isLocalPlayer)
                {
                    Vector3 toTarget = position - caster.transform.position;
                    Vector3 aim = position - toTarget.normalized * 0.6f;
                    // |y| < 0.5 means the pull is less than 30° from horizontal.
                    if (Mathf.Abs(toTarget.normalized.y) < 0.5f)
                    {
                        aim += Vector3.up * 0.4f;
                    }

                    KibaDrillMove.BeginLine(caster, aim, rotation.z, 0f);
                }

                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Drags a loose physics prop to the caster along the vine.
    internal class VenusaurVinePullRunner : MonoBehaviour
    {
        Rigidbody body;
        Pawn caster;
        float speed;
        float until;

        public void Init(Rigidbody body, Pawn caster, float speed, float travel)
        {
            this.body = body;
            this.caster = caster;
            this.speed = speed;
            // The runner lives 0.6 s past the expected travel time, then gives up even if the prop
            // has not arrived.
            until = Time.time + travel + 0.6f;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        void Stop()
        {
            // The handler can still fire after Destroy is requested but before OnDestroy
            // unsubscribes. Unity's null check skips that case.
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        void FixedUpdate()
        {
            // Moving the prop is server-only. A lost body or caster, or a body that turned
            // kinematic, ends the pull.
            if (!NetworkServer.active || body == null || caster == null || body.isKinematic || Time.time > until)
            {
                Destroy(gameObject);
                return;
            }

            Vector3 toCaster = caster.transform.position + Vector3.up * 1.0f + caster.transform.forward * 0.9f
                - body.worldCenterOfMass;
            // Arrival is within 0.8 m of a point 1 m up and 0.9 m in front of the caster. The prop
            // is stopped there.
            if (toCaster.magnitude < 0.8f)
            {
                body.linearVelocity = Vector3.zero;
                Destroy(gameObject);
                return;
            }

            // Speed tapers near the end at 6 × remaining distance. At 1 m away the prop moves at 6
            // m/s even if the speed is higher.
            body.linearVelocity = toCaster.normalized * Mathf.Min(speed, toCaster.magnitude * 6f);
            // Spin is cut by 10% every physics step.
            body.angularVelocity *= 0.9f;
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
