/*
 * Casts Orochimaru's shadow snakes on the server: one cast picks a target under the crosshair,
 * schedules a bite, and tells every client which effect to draw. Target choice runs NPC, then
 * player when friendly fire is on, then a loose prop or networked rigidbody; with nothing valid
 * the charge is refunded. OrochimaruSnakeBiteRunner waits out the snake's travel time, bites once,
 * then either pulls an NPC along an arc to a spot in front of the caster or lobs an object there,
 * holding the NPC until it is destroyed. OrochimaruDotRunner then ticks poison on its own clock.
 * Timing, kind and poison length travel to clients packed inside the effect's quaternion.
 */
using System;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Orochimaru's Striking Shadow Snakes.
    ///
    /// Aim at something and a snake lunges at it, bites it and leaves poison that keeps working for a
    /// little while. A bitten NPC is pulled to in front of the caster; aim at a loose object or a prop
    /// instead of a person and it bites that and throws it to the same spot.
    /// </summary>
    public class OrochimaruShadowSnakesSpell : Spell
    {
        /// <summary>
        /// Custom effect value; the RPC handler matches it to draw the snakes and passes every
        /// other effect to the base.
        /// </summary>
        private const SpellEffectType SnakesEffect = (SpellEffectType)8901;

        /// <summary>Bitten on the spot, nothing to wind up.</summary>
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // The refund below reads spellData.chargePerCast, so the data is looked up when
            // nothing set it.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Targeting, damage and movement happen only on the server; clients only get the
            // effect RPC.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                Vector3 origin, aim;
                PokeAim.Get(casterPawn, out origin, out aim);
                NetworkIdentity caster = NetworkcasterIdentity;
                float range = Mathf.Clamp(Cfg.ShadowSnakesRange.Value, 3f, 60f);
                var hit = Combat.CastForTarget(caster, netIdentity, origin, aim, range, 0.8f);
                NpcBehaviour npc = hit.Npc;
                PawnHurtbox player = hit.Player;
                NetworkPhysicsPropDestroy prop = null;
                Rigidbody body = null;

                // Without friendly fire, players are not bitten.
                if (player != null && !Cfg.FriendlyFire.Value) player = null;
                // Objects are only considered when the cast found no NPC and no allowed player.
                if (npc == null && player == null && hit.Obstacle != null)
                {
                    prop = hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>();
                    // Props held in an inventory or already destroyed are dropped as targets.
                    if (prop != null && (prop.IsInInventory() || prop.isDestroyed)) prop = null;

                    body = hit.Obstacle.attachedRigidbody;
                    // A body qualifies only if physics moves it, it is not part of a pawn, and it
                    // has a NetworkIdentity for the target id.
                    if (body != null && (body.isKinematic
                        || body.GetComponentInParent<Pawn>() != null
                        || body.GetComponentInParent<NetworkIdentity>() == null)) body = null;
                    // A loose body belonging to an inventory prop is also rejected.
                    if (body != null && prop == null)
                    {
                        var owned = body.GetComponentInParent<NetworkPhysicsPropDestroy>();
                        if (owned != null && owned.IsInInventory()) body = null;
                    }
                }

                if (npc == null && player == null && prop == null && body == null)
                {
                    // Nothing to bite: give the charge back.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges
                        + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Striking Shadow Snakes: nothing to bite under the crosshair, charge returned.");
                    return;
                }

                float size = Mathf.Clamp(casterPawn.transform.lossyScale.y, 0.2f, 3f);
                Vector3 snakeFrom = casterPawn.transform.position + Vector3.up * 1.1f * size;
                // Snake travel time is distance over 34, kept between 0.12 and 0.8 s. Example: 10
                // units gives about 0.29 s; 40 units would be 1.18 and is capped to 0.8.
                float bite = Mathf.Clamp(Vector3.Distance(snakeFrom, hit.Point) / 34f, 0.12f, 0.8f);
                // Only unprotected NPCs and loose bodies are pulled; players and props without a
                // body get 0.
                float yank = Cfg.ShadowSnakesYank.Value && (
                    (npc != null && !Combat.IsProtectedNpc(npc)) || body != null) ? 0.55f : 0f;

                // The last branch is reached only with a body, which the filter above guaranteed
                // has a NetworkIdentity parent.
                uint targetId = npc != null ? npc.netId
                    : player != null ? player.netId
                    : prop != null ? prop.netId
                    : body.GetComponentInParent<NetworkIdentity>().netId;
                // Kind 1 is an NPC, 2 a player, 3 any object.
                byte kind = npc != null ? (byte)1 : player != null ? (byte)2 : (byte)3;
                // Objects never get poison.
                float poison = kind == 3 ? 0f
                    : Mathf.Clamp(Cfg.ShadowSnakesPoisonSeconds.Value, 0f, 60f);

                new GameObject("MOD_ShadowSnakes").AddComponent<OrochimaruSnakeBiteRunner>()
                    .Init(caster, casterPawn, npc, player, prop, body, hit.Point, bite, yank, poison);

                // The quaternion carries the target id, the bite and yank times, and the kind packed
                // together with the poison seconds.
                RpcPlayEffect(SnakesEffect, hit.Point,
                    new Quaternion(targetId, bite, yank, kind + 10f * Mathf.Round(poison)));
                Plugin.Log.LogInfo("Striking Shadow Snakes on "
                    + (npc != null ? npc.name : player != null ? "a player" : prop != null ? prop.name : body.name) + ".");
            }
            catch (Exception ex) { Plugin.Log.LogError("Striking Shadow Snakes failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == SnakesEffect)
            {
                Pawn caster = NetworkcasterIdentity != null
                    ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // Unpacks w as built on the server: 51 gives kind 51 % 10 = 1 and 51 / 10 = 5
                // poison seconds.
                int packed = Mathf.RoundToInt(rotation.w);
                int targetId = Mathf.RoundToInt(rotation.x);
                Vector3 target = position;
                float bite = rotation.y;
                float yank = rotation.z;
                int kind = packed % 10;
                int poisonSeconds = packed / 10;
                // Without spell data the sound is left at its default.
                EventReference sound = spellData != null
                    ? spellData.impactEvent
                    : default(EventReference);
                Fx.OrochimaruShadowSnakes(caster, (uint)targetId, target, bite, yank, kind,
                    poisonSeconds, sound);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }

    /// <summary>
    /// The bite and the pull.
    ///
    /// The snake lands and deals its hit and poison. A live NPC is then held and pulled to in front of
    /// the caster; a prop or a loose object is thrown there instead, since it has no AI to move it.
    /// </summary>
    internal class OrochimaruSnakeBiteRunner : MonoBehaviour
    {
        /// <summary>
        /// Flight time of a lobbed object, also used to aim its throw.
        /// </summary>
        private const float LobTime = 0.75f;
        private NetworkIdentity caster;
        private Pawn casterPawn;
        private NpcBehaviour npc;
        private PawnHurtbox player;
        private NetworkPhysicsPropDestroy prop;
        private Rigidbody body;
        private Vector3 point;
        private float biteAt;
        private float yankTime;
        private float poison;
        private bool bitten;
        private bool yanking;
        private bool held;
        private string holdKey;
        /// <summary>
        /// Built once per runner instance, so each bite claims and frees its own hold on the NPC.
        /// </summary>
        private string HoldKey { get { return holdKey ?? (holdKey = "OrochimaruYank" + GetInstanceID()); } }
        /// <summary>
        /// Negative until the first pulling frame, so yankTime is measured from there, not from the
        /// bite.
        /// </summary>
        private float pullStart = -1f;
        private int pullFrame;
        private Vector3 start, dest;
        private bool lobbing;
        private Vector3 lobSpot;
        private float lobAt;

        public void Init(NetworkIdentity caster, Pawn casterPawn, NpcBehaviour npc,
                         PawnHurtbox player, NetworkPhysicsPropDestroy prop, Rigidbody body,
                         Vector3 point, float bite, float yankTime, float poison)
        {
            this.caster = caster;
            this.casterPawn = casterPawn;
            this.npc = npc;
            this.player = player;
            this.prop = prop;
            this.body = body;
            this.point = point;
            biteAt = Time.time + bite;
            this.yankTime = yankTime;
            this.poison = poison;
        }

        private void Update()
        {
            // The runner lives only on the server.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            try
            {
                // The bite runs exactly once, when the snake's travel time is over; afterwards the
                // runner keeps pulling or lobbing each frame until that part finishes.
                if (!bitten)
                {
                    if (Time.time < biteAt) return;
                    Bite();
                }

                if (yanking) { UpdateYank(); return; }
                if (lobbing) { UpdateLob(); return; }
                // Neither a pull nor a lob started, so the bite was the whole job.
                Destroy(gameObject);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Striking Shadow Snakes failed: " + ex);
                Destroy(gameObject);
            }
        }

        private void UpdateYank()
        {
            if (npc == null) { Destroy(gameObject); return; }
            // Waits for the frame set in Bite.
            if (Time.frameCount < pullFrame) return;
            if (pullStart < 0f) pullStart = Time.time;
            // A target killed mid-pull is dropped straight at the destination.
            if (npc.IsKilled) { Move(dest); Destroy(gameObject); return; }
            float t = Mathf.Clamp01((Time.time - pullStart) / Mathf.Max(0.05f, yankTime));
            // Smoothstep easing: slow at both ends. Example: t 0.25 gives e 0.156.
            float e = t * t * (3f - 2f * t);
            // A low arch, so the victim travels the way something grabbed by a jaw would.
            Move(Vector3.Lerp(start, dest, e) + Vector3.up * 0.6f * Mathf.Sin(e * Mathf.PI));
            // At the midpoint, e 0.5, the arch is 0.6 units above the straight line; it is back at
            // 0 when e reaches 1.
            if (t >= 1f) { Move(dest); Destroy(gameObject); }
        }

        /// <summary>
        /// Moves the Transform and the rigidbody together, so the next physics step does not put the
        /// NPC back where it was.
        /// </summary>
        private void Move(Vector3 p)
        {
            npc.transform.position = p;
            Rigidbody r = npc.Rigidbody;
            if (r == null) return;
            r.position = p;
            if (!r.isKinematic) { r.linearVelocity = Vector3.zero; r.angularVelocity = Vector3.zero; }
        }

        private void UpdateLob()
        {
            // Gives up 1.35 s (LobTime plus 0.6) after the throw, or once the body is gone or made
            // kinematic.
            if (body == null || body.isKinematic || Time.time > lobAt + LobTime + 0.6f)
            { Destroy(gameObject); return; }
            Vector3 flatGap = body.position - lobSpot;
            flatGap.y = 0f;
            // Keeps flying until it is within 0.9 units of the spot horizontally, or until LobTime
            // has passed.
            if (flatGap.magnitude > 0.9f && Time.time < lobAt + LobTime) return;
            Vector3 vel = body.linearVelocity;
            // Cuts horizontal speed to 15% and keeps only downward speed, so it drops near the
            // spot instead of sliding or bouncing on.
            body.linearVelocity = new Vector3(vel.x * 0.15f, Mathf.Min(vel.y, 0f), vel.z * 0.15f);
            body.angularVelocity *= 0.3f;
            Destroy(gameObject);
        }

        private void Bite()
        {
            bitten = true;
            // Horizontal direction from the bite point toward the caster, used to knock the target
            // toward him; zero without a caster.
            Vector3 from = DomainHelpers.Flat((casterPawn != null
                ? casterPawn.transform.position : point) - point);
            int damage = Mathf.Max(0, Cfg.ShadowSnakesBiteDamage.Value);
            int poisonDamage = Mathf.Max(0, Cfg.ShadowSnakesPoisonDamage.Value);

            if (npc != null)
            {
                // An NPC that died during the snake's travel gets no hit, poison or pull.
                if (npc.IsKilled) return;
                Combat.HitNpc(npc, damage, (from + Vector3.up * 0.2f).normalized, 2f, caster);
                if (poison > 0f && poisonDamage > 0)
                    OrochimaruDotRunner.Begin(npc, null, null, caster, poisonDamage, 1f, false,
                        poison, 1f, "Shadow snake poison");
                if (yankTime > 0f && casterPawn != null && !npc.IsKilled && !Combat.IsProtectedNpc(npc))
                {
                    start = npc.transform.position;
                    dest = Destination(start, npc.transform);
                    // The pull needs a destination more than about 0.71 units away (squared 0.5)
                    // and a granted hold; otherwise the NPC only takes the bite.
                    if ((dest - start).sqrMagnitude > 0.5f
                        && NpcHold.Add(npc, HoldKey, yankTime + 0.5f))
                    {
                        // Marks that OnDestroy must release the hold.
                        held = true;
                        yanking = true;
                        // Start pulling on the next frame, after the bite's own hit reaction.
                        pullFrame = Time.frameCount + 1;
                    }
                }
                return;
            }

            if (player != null)
            {
                // Friendly fire is checked again here, since it may have changed since the cast.
                if (!Cfg.FriendlyFire.Value) return;
                Combat.HitPlayer(player, damage, 2f, (from + Vector3.up * 0.2f).normalized, caster, true);
                if (poison > 0f && poisonDamage > 0)
                    OrochimaruDotRunner.Begin(null, player, null, caster, poisonDamage, 1f, false,
                        poison, 1f, "Shadow snake poison");
                return;
            }

            // Valuables are not damaged by the bite.
            bool isValuable = prop != null && prop.GetComponent<ValuableObject>() != null;
            int propDamage = Mathf.Max(0, Cfg.ShadowSnakesPropDamage.Value);
            if (prop != null && !prop.isDestroyed && !isValuable && propDamage > 0)
                Combat.DamageProp(prop, propDamage, from * 2f, caster);

            if (body != null && yankTime > 0f && casterPawn != null && !body.isKinematic
                && (prop == null || !prop.isDestroyed))
            {
                // Aims a quarter unit above the destination.
                lobSpot = Destination(body.position, body.transform) + Vector3.up * 0.25f;
                // Horizontal speed covers the gap in LobTime.
                Vector3 vel = (lobSpot - body.position) / LobTime;
                // Adds the upward speed that gravity removes over LobTime, so the arc ends at the
                // spot's height. Example: g 9.81 and 0.75 s add about 3.68 units/s.
                vel.y += 0.5f * Physics.gravity.magnitude * LobTime;
                // Speed is capped at 25 units/s, so a very long throw falls short.
                body.linearVelocity = Vector3.ClampMagnitude(vel, 25f);
                body.angularVelocity = UnityEngine.Random.insideUnitSphere * 2f;
                lobbing = true;
                lobAt = Time.time;
            }
        }

        /// <summary>A little way out from the caster along the aim, stopped by a wall and kept on the ground.</summary>
        private Vector3 Destination(Vector3 from, Transform victim)
        {
            float size = Mathf.Clamp(casterPawn.transform.lossyScale.y, 0.2f, 3f);
            Vector3 aimDir, muzzle;
            PokeAim.Get(casterPawn, out muzzle, out aimDir);
            // The goal is 1.6 times the caster's scale ahead along his flattened aim.
            Vector3 goal = casterPawn.transform.position + DomainHelpers.Flat(aimDir) * 1.6f * size;
            Vector3 snapped;
            // Snaps to floor within 2 units, else keeps the raw goal.
            if (!Decoys.OnFloor(goal, 2f, out snapped)) snapped = goal;
            // Both ends are tested 0.8 units up; with a clear path the floor point is used as is.
            if (!Combat.BlockedByWall(from + Vector3.up * 0.8f, snapped + Vector3.up * 0.8f,
                casterPawn.transform, victim)) return snapped;

            Vector3 gap = snapped - from; gap.y = 0f;
            float wanted = gap.magnitude;
            // Under half a unit to go, the victim stays where it is.
            if (wanted < 0.5f) return from;
            float free = Combat.FreeDistance(from + Vector3.up * 0.8f, gap / wanted,
                wanted, 0.3f, casterPawn.transform);
            Vector3 stop;
            // Stops 0.6 units short of the wall; with no floor there the victim stays at its
            // start.
            return Decoys.OnFloor(from + gap / wanted * Mathf.Max(0f, free - 0.6f), 2f, out stop)
                ? stop : from;
        }

        private void OnDestroy()
        {
            // Releases only a hold this runner actually got.
            if (held && npc != null) NpcHold.Release(npc, HoldKey);
        }
    }

    /// <summary>
    /// The poison lingering in the wound: one damage tick on a clock for a few seconds, optionally
    /// stunning the victim with each tick.
    /// </summary>
    internal class OrochimaruDotRunner : MonoBehaviour
    {
        private NpcBehaviour npc;
        private PawnHurtbox player;
        private NetworkPhysicsPropDestroy prop;
        private NetworkIdentity caster;
        private int damage;
        private float interval;
        private bool stun;
        private float next;
        private float until;
        private string label;
        private int ticks;

        public static void Begin(NpcBehaviour npc, PawnHurtbox player, NetworkPhysicsPropDestroy prop,
                                 NetworkIdentity caster, int damage, float interval, bool stun,
                                 float seconds, float firstAfter, string label)
        {
            var runner = new GameObject("MOD_Dot").AddComponent<OrochimaruDotRunner>();
            runner.npc = npc;
            runner.player = player;
            runner.prop = prop;
            runner.caster = caster;
            runner.damage = damage;
            // Ticks at least every 0.2 s, and the first one at least 0.05 s after Begin.
            runner.interval = Mathf.Max(0.2f, interval);
            runner.stun = stun;
            runner.next = Time.time + Mathf.Max(0.05f, firstAfter);
            // The extra 0.05 s keeps the tick due exactly at the end. Example: 5 seconds, first
            // after 1, interval 1 gives ticks at 1, 2, 3, 4 and 5.
            runner.until = Time.time + seconds + 0.05f;
            runner.label = label;
        }

        private void Update()
        {
            if (!NetworkServer.active || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            // Advancing from the scheduled time rather than the current one keeps ticks on a fixed
            // clock; at most one tick fires per frame.
            next += interval;
            try
            {
                // Only the first non-null target is used; with none set the runner stops.
                if (npc != null)
                {
                    if (npc.IsKilled) { Destroy(gameObject); return; }
                    // Stun goes through Combat.HitNpc; without it the NPC's own OnHit takes the
                    // damage.
                    if (stun) Combat.HitNpc(npc, damage, Vector3.up, 2f, caster);
                    else npc.OnHit(damage, Vector3.up, false, caster);
                }
                else if (player != null)
                {
                    // Stop once the player is gone or dead.
                    var pawn = player.GetComponentInParent<Pawn>();
                    if (pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
                    // Without friendly fire the ticks go on but deal nothing to the player.
                    if (Cfg.FriendlyFire.Value)
                        Combat.HitPlayer(player, damage, 0f, Vector3.up, caster, false);
                }
                else if (prop != null)
                {
                    if (prop.isDestroyed) { Destroy(gameObject); return; }
                    Combat.DamageProp(prop, damage, Vector3.up * 0.5f, caster);
                }
                else { Destroy(gameObject); return; }
                ticks++;
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the poison stops.
                Plugin.Log.LogWarning(label + ": " + ex.Message);
                Destroy(gameObject);
            }
        }
    }
}
