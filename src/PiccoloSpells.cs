/*
 * Five wand spells are defined here on top of GokuKitSpell, and each splits its work in two. Cast
 * runs the game logic and then calls Send with an effect code. Effect matches that code and draws
 * visuals from the position and the four quaternion slots. Cast packs floats and network ids into
 * those slots and Effect reads the same slots back, so the two sides must change together. Delayed
 * work goes through GokuKit.Later using values captured up front, while Regenerate and Giant Form
 * hand ongoing work to self-destroying MonoBehaviour runners that stop when the server goes
 * inactive, the pawn dies, or a round starts or ends.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Charges for a configured delay, then fires a piercing line from the caster's aim as it is
    /// when the charge ends, so the caster can re-aim while charging.
    /// </summary>
    public class PiccoloCannonSpell : GokuKitSpell
    {
        private const int ChargeCode = Fx.PiccoloCannonChargeCode;
        private const int FireCode = Fx.PiccoloCannonBeamCode;

        protected override string Label { get { return "Special Beam Cannon"; } }

        protected override void Cast()
        {
            float charge = Mathf.Clamp(Cfg.PiccoloCannonChargeSeconds.Value, 0f, 5f);
            float range = Mathf.Clamp(Cfg.PiccoloCannonRange.Value, 3f, 100f);
            // The charge effect carries the duration in x and the caster's net id in y, matching
            // the ChargeCode branch of Effect.
            Send(ChargeCode, casterPawn.transform.position,
                new Quaternion(charge, casterPawn.netId, 0f, 0f));

            // Caster and identity are copied to locals so the delayed callback uses the values
            // held at cast time; it still checks for null or death because the charge takes time.
            Pawn caster = casterPawn;
            NetworkIdentity id = NetworkcasterIdentity;
            GokuKit.Later(charge, delegate
            {
                if (caster == null || caster.IsDead) return;
                Vector3 origin, forward;
                PokeAim.Get(caster, out origin, out forward);
                Vector3 end = GokuKit.BeamEnd(origin, forward, range, 0.1f, caster.transform);
                // The segment starts 0.4 units along the aim rather than at the origin itself, and
                // every damage value is floored at zero so negative settings count as zero.
                int hit = GokuKit.HitLine(id, origin + forward * 0.4f, end, 0.45f,
                    Mathf.Max(0, Cfg.PiccoloCannonEnemyDamage.Value),
                    Mathf.Max(0, Cfg.PiccoloCannonPlayerDamage.Value),
                    Mathf.Max(0, Cfg.PiccoloCannonPropDamage.Value), 10f, null);
                // WandTip writes into forward, which is reused here as scratch; when it returns
                // false, the visual start of the beam falls back to the aim origin.
                Vector3 tip = PokeAim.WandTip(this, out forward) ? forward : origin;
                // The tip goes in x, y and z and the caster net id in w, while the end point of
                // the hit travels as the effect position.
                Send(FireCode, end,
                    new Quaternion(tip.x, tip.y, tip.z, caster.netId));
                Plugin.Log.LogInfo("Special Beam Cannon pierced " + hit + " thing(s).");
            });
        }

        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code == ChargeCode)
            {
                PiccoloFx.Fingertip(Named(q.y), q.x);
                return true;
            }
            if (code == FireCode)
            {
                // StartPoint is given the tip that was sent, and the beam is drawn from there to
                // the end point with the impact sound at the end.
                PiccoloFx.Cannon(PokeAim.StartPoint(this, new Vector3(q.x, q.y, q.z)), position);
                Fx.PlaySound(Impact, position);
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Marks a target, may hold it in place, and after a delay detonates a damage sphere on it.
    /// </summary>
    public class PiccoloHellzoneSpell : GokuKitSpell
    {
        private const int HellzoneCode = Fx.PiccoloHellzoneCode;

        protected override string Label { get { return "Hellzone Grenade"; } }

        protected override void Cast()
        {
            Vector3 origin, forward;
            PokeAim.Get(casterPawn, out origin, out forward);
            NetworkIdentity id = NetworkcasterIdentity;
            Combat.TargetHit target = Combat.CastForTarget(id, netIdentity, origin, forward,
                Mathf.Clamp(Cfg.PiccoloHellzoneRange.Value, 3f, 80f), 0.8f);

            float hold = Mathf.Clamp(Cfg.PiccoloHellzoneHoldSeconds.Value, 0.2f, 10f);
            float radius = Mathf.Clamp(Cfg.PiccoloHellzoneRadius.Value, 1f, 10f);
            int balls = Mathf.Clamp(Cfg.PiccoloHellzoneBalls.Value, 2, 24);
            // Friendly NPCs are not targeted; without an NPC the blast goes at the hit point, or,
            // when nothing was found, 0.6 units back along the aim from target.Point.
            NpcBehaviour npc = target.Npc != null && !Combat.IsFriendlyNpc(target.Npc)
                ? target.Npc : null;
            Vector3 center = npc != null ? npc.CenterPosition
                : target.Found ? target.Point : target.Point - forward * 0.6f;
            string key = null;
            // Protected NPCs are still followed but never held. The hold lasts 0.3 seconds past
            // the delay so it outlasts it, and if Add refuses, key is cleared so the callback does
            // not release a hold it never took.
            if (npc != null && !Combat.IsProtectedNpc(npc))
            {
                key = "PiccoloHellzone" + npc.netId;
                if (!NpcHold.Add(npc, key, hold + 0.3f)) key = null;
            }

            GokuKit.Later(hold, delegate
            {
                // The blast follows the NPC while it is still alive; otherwise it uses the centre
                // chosen at cast time.
                Vector3 fire = npc != null && !npc.IsKilled ? npc.CenterPosition : center;
                if (npc != null && key != null) NpcHold.Release(npc, key);
                int hit = GokuKit.HitBall(id, fire, radius,
                    Mathf.Max(0, Cfg.PiccoloHellzoneEnemyDamage.Value),
                    Mathf.Max(0, Cfg.PiccoloHellzonePlayerDamage.Value),
                    Mathf.Max(0, Cfg.PiccoloHellzonePropDamage.Value), 8f, 0.4f, null);
                Plugin.Log.LogInfo("Hellzone Grenade hit " + hit + " thing(s).");
            });

            // Sent after scheduling, with the NPC net id (0 for none), the ball count, the hold
            // time and the caster net id; Effect rounds the ball count back to an int.
            Send(HellzoneCode, center,
                new Quaternion(npc != null ? npc.netId : 0, balls, hold, casterPawn.netId));
        }

        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code != HellzoneCode) return false;
            Pawn c = Named(q.w);
            Vector3 tip;
            // The visual origin falls back from the wand tip to the caster's hand, and then to the
            // target point itself.
            Vector3 from = PokeAim.WandTip(this, out tip) ? tip
                : (c != null ? GokuKitFx.Hand(c) : position);
            PiccoloFx.Hellzone(from, position, GokuKit.Id(q.x), Mathf.RoundToInt(q.y), q.z, Impact);
            return true;
        }
    }

    /// <summary>
    /// Pulls an aimed teammate to a spot beside the caster, or, with no teammate there, yanks the
    /// nearest loose networked physics object toward the caster.
    /// </summary>
    public class PiccoloStretchSpell : GokuKitSpell
    {
        private const int StretchCode = Fx.PiccoloArmCode;

        protected override string Label { get { return "Stretch Arm"; } }

        protected override void Cast()
        {
            Vector3 origin, forward;
            PokeAim.Get(casterPawn, out origin, out forward);
            float range = Mathf.Clamp(Cfg.PiccoloStretchRange.Value, 2f, 60f);
            Pawn mate = GokuKit.AimedTeammate(casterPawn, NetworkcasterIdentity, range);
            if (mate != null)
            {
                Vector3 landing;
                // When SpotBeside finds no spot, Refund is called and nothing moves.
                if (!GokuKit.SpotBeside(casterPawn, mate, out landing))
                {
                    Refund("no room beside you");
                    return;
                }
                // Read before the teleport so the arm effect starts where the teammate stood.
                Vector3 from = mate.transform.position + Vector3.up;
                mate.SvTeleport(landing, false, false);
                Send(StretchCode, from,
                    new Quaternion(casterPawn.netId, mate.netId, 0f, 0f));
                Plugin.Log.LogInfo("Stretch Arm pulled " + mate.PlayerName + " over.");
                return;
            }

            Rigidbody body = LooseBody(origin, forward, range);
            if (body == null)
            {
                Refund("no teammate or loose object there");
                return;
            }
            // Captured before the move, so the arm is drawn from the object's old place.
            Vector3 start = body.worldCenterOfMass;
            Vector3 side = DomainHelpers.Flat(casterPawn.transform.forward).normalized;
            // The target spot is 1.2 units along the caster's flattened facing and 1.2 units up;
            // if a wall lies between a point one unit above the caster and that spot, the object
            // goes 1.6 units above the caster instead.
            Vector3 dest = casterPawn.transform.position + side * 1.2f + Vector3.up * 1.2f;
            if (Combat.BlockedByWall(casterPawn.transform.position + Vector3.up, dest,
                    casterPawn.transform, body.transform))
            {
                dest = casterPawn.transform.position + Vector3.up * 1.6f;
            }
            // Both the rigidbody and transform positions are set and both velocities cleared, so
            // the object does not carry its old motion from the new spot.
            body.position = dest;
            body.transform.position = dest;
            body.linearVelocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
            // Effect reads only the caster id in x and the position, so the other slots do not
            // change the visuals.
            Send(StretchCode, start,
                new Quaternion(casterPawn.netId, 0f, 1f, 0f));
            Plugin.Log.LogInfo("Stretch Arm grabbed " + body.name + ".");
        }

        /// <summary>
        /// Walks a sphere cast nearest-first and returns the first non-kinematic, networked, intact
        /// body that is not a door, pawn, NPC or part of the caster. The first non-candidate that
        /// Combat.IsPassable rejects ends the search with null, so nothing is grabbed from behind
        /// it.
        /// </summary>
        private Rigidbody LooseBody(Vector3 o, Vector3 d, float range)
        {
            RaycastHit[] hits = Physics.SphereCastAll(o, 0.25f, d, range, ~0,
                QueryTriggerInteraction.Ignore);
            // SphereCastAll returns hits in no set order, so they are sorted by distance before
            // the walk.
            Array.Sort(hits, delegate(RaycastHit a, RaycastHit b) { return a.distance.CompareTo(b.distance); });
            foreach (RaycastHit h in hits)
            {
                Collider col = h.collider;
                if (col == null || col.transform.IsChildOf(casterPawn.transform)
                    || col.GetComponentInParent<Pawn>() != null
                    || col.GetComponentInParent<NpcBehaviour>() != null) continue;
                Rigidbody body = col.attachedRigidbody;
                if (body != null && !body.isKinematic
                    && col.GetComponentInParent<LockableDoor>() == null)
                {
                    // Unity reports distance 0 for colliders already overlapping the sphere at its
                    // start, so those are skipped.
                    if (h.distance <= 0f) continue;
                    NetworkPhysicsPropDestroy d2 = body.GetComponent<NetworkPhysicsPropDestroy>();
                    // Props already destroyed or held in an inventory are passed over.
                    if (d2 != null && (d2.isDestroyed || d2.IsInInventory())) continue;
                    if (body.GetComponent<NetworkIdentity>() == null) continue;
                    return body;
                }
                if (!Combat.IsPassable(col, casterPawn.transform)) return null;
            }
            return null;
        }

        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code != StretchCode) return false;
            PiccoloFx.Arm(Named(q.x), position);
            return true;
        }
    }

    public class PiccoloRegenerateSpell : GokuKitSpell
    {
        private const int RegenerateCode = Fx.PiccoloRegenCode;

        protected override string Label { get { return "Regenerate"; } }

        protected override void Cast()
        {
            // Refunds when there is no hurtbox or health is already full, so no runner is made.
            PawnHurtbox body = casterPawn.Hurtbox;
            if (body == null || body.Health >= body.MaxHealth)
            {
                Refund("already at full health");
                return;
            }
            float seconds = Mathf.Clamp(Cfg.PiccoloRegenerateSeconds.Value, 0.1f, 30f);
            // A separate runner object spreads the heal over time instead of applying it here; a
            // negative setting becomes 0.
            new GameObject("MOD_PiccoloRegen").AddComponent<PiccoloRegenRunner>()
                .Init(casterPawn, Mathf.Max(0, Cfg.PiccoloRegenerateHealth.Value), seconds);
            Send(RegenerateCode, casterPawn.transform.position,
                new Quaternion(seconds, casterPawn.netId, 0f, 0f));
        }

        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code != RegenerateCode) return false;
            PiccoloFx.Regen(Named(q.y), q.x);
            return true;
        }
    }

    /// <summary>Heals a little at a time so the change is clear while it runs.</summary>
    internal class PiccoloRegenRunner : MonoBehaviour
    {
        private Pawn pawn;
        /// <summary>
        /// Health still to give. It drops by perStep on every tick even when less was applied, so
        /// the number of ticks is fixed by the settings.
        /// </summary>
        private int left;
        private int perStep;
        /// <summary>
        /// Time of the next tick; its starting value of 0 makes the first tick happen on the first
        /// Update.
        /// </summary>
        private float next;

        public void Init(Pawn pawn, int health, float seconds)
        {
            this.pawn = pawn;
            left = health;
            // Ticks are 0.25 seconds apart: 50 health over 3 seconds gives 12 steps and
            // ceil(50/12) = 5 per step, so left reaches 0 after 10 ticks, about 2.25 seconds after
            // the first.
            int steps = Mathf.Max(1, Mathf.RoundToInt(seconds / 0.25f));
            perStep = Mathf.Max(1, Mathf.CeilToInt((float)health / (float)steps));
            // A round starting or ending destroys the runner; OnDestroy removes both handlers.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        /// <summary>
        /// this != null is Unity's destroyed-object test, so a call arriving after destruction does
        /// nothing.
        /// </summary>
        private void Stop() { if (this != null) UnityEngine.Object.Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead
                || pawn.Hurtbox == null || left <= 0)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            next = Time.time + 0.25f;
            PawnHurtbox body = pawn.Hurtbox;
            // The heal is capped by the step, by what is left and by the missing health: with
            // perStep 5, left 5 and 2 missing, it heals 2 yet still uses up 5.
            int amount = Mathf.Min(new[] { perStep, left, body.MaxHealth - body.Health });
            left -= perStep;
            if (amount > 0) body.SvApplyHeal(amount);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    /// <summary>
    /// A timed giant state: the runner cuts the damage the caster takes and stomps as they move,
    /// while the effect codes scale the pawn up, scale it back and draw the stomps.
    /// </summary>
    public class PiccoloGiantSpell : GokuKitSpell
    {
        internal const int GiantStartCode = Fx.PiccoloGiantCode;
        internal const int GiantEndCode = Fx.PiccoloGiantEndCode;
        internal const int StompCode = Fx.PiccoloStompCode;

        protected override string Label { get { return "Giant Form"; } }

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.PiccoloGiantSeconds.Value, 1f, 120f);
            float scale = Mathf.Clamp(Cfg.PiccoloGiantScale.Value, 1.1f, 4f);
            // Recasting while a runner exists only extends its end time, yet the start effect
            // below is still sent with the new scale and duration.
            PiccoloGiantRunner.Begin(this, casterPawn, NetworkcasterIdentity, seconds);
            Send(GiantStartCode, casterPawn.transform.position,
                new Quaternion(scale, seconds, casterPawn.netId, 0f));
            Plugin.Log.LogInfo("Giant Form for " + seconds.ToString("0") + "s.");
        }

        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            // Start slots hold the scale in x, the duration in y and the pawn net id in z; the end
            // code carries the net id in x.
            if (code == GiantStartCode)
            {
                Pawn p = Named(q.z);
                if (p != null)
                {
                    PawnScaleFx.Apply(p, q.x, q.y);
                    GokuKitFx.Burst(p.transform.position + Vector3.up, PiccoloFx.Green, 60, 4f, 0.25f, 0.8f);
                }
                return true;
            }
            if (code == GiantEndCode)
            {
                Pawn p = Named(q.x);
                if (p != null) PawnScaleFx.End(p);
                return true;
            }
            if (code == StompCode)
            {
                PiccoloFx.Stomp(position, q.x);
                return true;
            }
            return false;
        }
    }

    internal class PiccoloGiantRunner : MonoBehaviour
    {
        /// <summary>
        /// One runner per pawn; Begin uses it to extend a running form instead of stacking a second
        /// one.
        /// </summary>
        private static readonly Dictionary<Pawn, PiccoloGiantRunner> Active =
            new Dictionary<Pawn, PiccoloGiantRunner>();

        private PiccoloGiantSpell spell;
        private Pawn pawn;
        private uint pawnId;
        private NetworkIdentity casterId;
        private string key;
        private float until;
        private float nextStomp;
        private Vector3 lastStomp;
        private bool early;

        public static void Begin(PiccoloGiantSpell spell, Pawn pawn,
            NetworkIdentity casterId, float seconds)
        {
            PiccoloGiantRunner existing;
            // existing != null is Unity's destroyed check, so an entry left pointing at a dead
            // runner gets replaced.
            if (Active.TryGetValue(pawn, out existing) && existing != null)
            {
                // Only lengthens: a shorter recast never cuts the time left.
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                return;
            }
            PiccoloGiantRunner r = new GameObject("MOD_PiccoloGiant").AddComponent<PiccoloGiantRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.pawnId = pawn.netId;
            r.casterId = casterId;
            r.until = Time.time + seconds;
            r.lastStomp = pawn.transform.position;
            r.key = "PiccoloGiant" + pawn.netId;
            Active[pawn] = r;

            // Damage to this pawn is multiplied by the share, clamped to 0..1, and rounded, so a
            // share of 0.5 turns a 30-damage hit into 15. The filter is keyed per pawn and removed
            // in OnDestroy.
            float share = Mathf.Clamp01(Cfg.PiccoloGiantDamageTaken.Value);
            PlayerHits.AddFilter(r.key, 100, delegate(PlayerHits.Hit hit)
            {
                if (hit.Pawn == pawn)
                    hit.Damage = Mathf.RoundToInt(hit.Damage * share);
            });
            RoundEvents.Started += r.Early;
            RoundEvents.Ended += r.Early;
        }

        /// <summary>
        /// Round boundaries count as cutting the form short, so OnDestroy sends the end effect.
        /// </summary>
        private void Early() { early = true; if (this != null) UnityEngine.Object.Destroy(gameObject); }

        private void Update()
        {
            // When the server is inactive or the pawn is gone, the runner is destroyed with early
            // false, so no end effect is sent.
            if (!NetworkServer.active || pawn == null)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            if (pawn.IsDead || Time.time >= until)
            {
                // Death counts as early. Plain expiry sends no end effect; the duration was
                // already passed to PawnScaleFx.Apply by the start effect.
                early = pawn.IsDead;
                UnityEngine.Object.Destroy(gameObject);
                return;
            }

            if (Time.time < nextStomp) return;
            Vector3 here = pawn.transform.position;
            // A stomp needs the interval to have passed and at least 0.6 units of flat movement
            // since the last one (0.36 is 0.6 squared), so standing still never stomps.
            if (MayuriKit.Flat(here - lastStomp).sqrMagnitude < 0.36f) return;
            nextStomp = Time.time + Mathf.Clamp(Cfg.PiccoloGiantStompInterval.Value, 0.2f, 10f);
            lastStomp = here;
            float radius = Mathf.Clamp(Cfg.PiccoloGiantStompRadius.Value, 0.5f, 10f);
            // Player damage is fixed at 0, so stomps hurt only enemies and props.
            GokuKit.HitBall(casterId, here + Vector3.up * 0.5f, radius,
                Mathf.Max(0, Cfg.PiccoloGiantStompDamage.Value), 0,
                Mathf.Max(0, Cfg.PiccoloGiantStompPropDamage.Value), 6f, 0.6f, null);
            if (spell != null)
                spell.Send(PiccoloGiantSpell.StompCode, here, new Quaternion(radius, 0f, 0f, 0f));
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Early;
            RoundEvents.Ended -= Early;
            PlayerHits.RemoveFilter(key);
            PiccoloGiantRunner this2;
            // The entry is removed only while it still points at this runner, so a newer runner
            // for the same pawn keeps its slot.
            if (pawn != null && Active.TryGetValue(pawn, out this2) && this2 == this)
                Active.Remove(pawn);
            if (early && spell != null && NetworkServer.active)
                spell.Send(PiccoloGiantSpell.GiantEndCode, Vector3.zero,
                    new Quaternion(pawnId, 0f, 0f, 0f));
        }
    }
}
