/*
 * Runs three server-side spells and the client effects that show them. Scythe Throw swings a blade
 * once around a loop ahead of the caster and strikes what the blade passes. Jashin Ritual links
 * the caster to a creature or, with friendly fire on, a player, and passes hits the caster takes
 * on to that target while the caster stands in a circle. Immortality calls
 * HidanImmortalRunner.Begin for a set time. Each cast is worked out on the server, which then
 * sends an RpcPlayEffect whose Quaternion carries packed numbers such as ids, seconds and radius
 * instead of a rotation. Clients unpack these with HidanUtil in the overridden RPC handlers.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Shared helpers for these. Net ids travel packed into a quaternion's floats, so they are
    // rounded back to a whole id on arrival.
    internal static class HidanUtil
    {
        /// <summary>
        /// Checks the client's spawned table first, then the server's only while a server runs, so
        /// on a host the pawn is found on either side. Id 0, an unknown id or an object without a
        /// Pawn gives null.
        /// </summary>
        public static Pawn PawnById(uint netId)
        {
            if (netId == 0) return null;
            if (NetworkClient.spawned.TryGetValue(netId, out var client) && client != null)
                return client.GetComponent<Pawn>();
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(netId, out var server) && server != null)
                return server.GetComponent<Pawn>();
            return null;
        }

        /// <summary>
        /// Same lookup order as PawnById, but returns the identity itself, so the object needs no
        /// Pawn component.
        /// </summary>
        public static NetworkIdentity IdentityById(uint netId)
        {
            if (netId == 0) return null;
            if (NetworkClient.spawned.TryGetValue(netId, out var client) && client != null) return client;
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(netId, out var server) && server != null)
                return server;
            return null;
        }

        /// <summary>
        /// Rounds to the nearest whole id, so a float that arrives as 41.9999 still yields 42.
        /// Zero, negatives and NaN all fail the &gt; 0 test and give 0, which the lookups treat as
        /// nobody.
        /// </summary>
        public static uint Id(float packed) => packed > 0f ? (uint)Mathf.RoundToInt(packed) : 0;

        // The cast is spent before we check whether anything was worth hitting - same as every
        // other miss in this mod.
        public static void GiveBack(Spell spell, string what, string why)
        {
            // Adds back the charge a cast costs, at least 1, capped at MaxCharges. For example,
            // with max 3, current 1 and chargePerCast 0, the result is 2. Any exception here is
            // swallowed so the log line below still runs.
            try
            {
                spell.SetCurrentCharges(Mathf.Min(spell.MaxCharges,
                    spell.currentCharges + Mathf.Max(1, spell.spellData != null ? spell.spellData.chargePerCast : 1)));
            }
            catch (Exception) { }
            Plugin.Log.LogInfo($"{what}: {why}, charge returned.");
        }
    }

    // The scythe's swing. Every decision made on the path - where it sits relative to the
    // blade, whether it crosses a wall - must match the wand's own ghost or the blade will be
    // seen away from where it hits.
    internal static class HidanScythePath
    {
        /// <summary>
        /// Yaw is in degrees around world up, so yaw 90 gives forward (1,0,0) and right (0,0,-1).
        /// </summary>
        public static Vector3 Forward(float yaw) => Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
        public static Vector3 Right(float yaw) => Quaternion.Euler(0f, yaw, 0f) * Vector3.right;

        // One loop of the scythe round a circle that starts at the caster's hand and lies ahead of
        // them, turning out towards their side. Not an even crawl round: the ease below keeps its
        // total turn exactly, but spins quicker at each end and slows through the middle.
        public static Vector3 At(Vector3 start, float yaw, float radius, float sweep, float k)
        {
            // The eased progress becomes a full turn in radians. Ease(0) and Ease(1) are exactly 0
            // and 1, so the loop starts and ends at the hand.
            float angle = Ease(k) * Mathf.PI * 2f;
            Vector3 fwd = Forward(yaw);
            // The centre sits radius ahead of start. The cos term pulls back towards the hand and
            // the sin term moves sideways, scaled by sweep (1 is a true circle). At k 0.5 the
            // point is 2·radius straight ahead. At k 0.25 the angle is about 1.95 rad, so the
            // point is about 0.93·sweep·radius to the right and 1.37·radius ahead.
            return start + fwd * radius - fwd * (radius * Mathf.Cos(angle)) + Right(yaw) * (sweep * radius * Mathf.Sin(angle));
        }

        /// <summary>
        /// The clamp keeps k inside one loop. The sine term is zero at both ends.
        /// </summary>
        public static float Ease(float k)
        {
            k = Mathf.Clamp01(k);
            // The slope is 1 + 0.377·cos(2πk): about 1.38 at the ends and 0.62 at k 0.5. It stays
            // positive, so progress never runs backwards.
            return k + 0.06f * Mathf.Sin(k * Mathf.PI * 2f);
        }

        // Pulled in until the loop fits between the wall ahead and the walls to either side. Two
        // passes, because a smaller loop moves its centre and so changes the room it has sideways.
        public static float Fit(Vector3 start, float yaw, float want, Transform casterRoot)
        {
            Vector3 fwd = Forward(yaw), right = Right(yaw);
            // Probes forward far enough for a full loop (its far point is 2·radius ahead) plus
            // margin, using a 0.2 probe radius. The caster's own colliders are passed so they can
            // be ignored.
            float dist = Combat.FreeDistance(start, fwd, want * 2f + 0.6f, 0.2f, casterRoot);
            // Leaves 0.4 of clearance at the far point. For example, with want 3 and free distance
            // 5, r is min(3, 2.3) = 2.3.
            float r = Mathf.Min(want, (dist - 0.4f) * 0.5f);
            for (int pass = 0; pass < 2; pass++)
            {
                // Centre is at least 0.6 ahead, so a tiny loop still checks sideways room a little
                // in front of the hand.
                Vector3 centre = start + fwd * Mathf.Max(0.6f, r);
                float side = Mathf.Min(Combat.FreeDistance(centre, right, r + 0.5f, 0.2f, casterRoot),
                                       Combat.FreeDistance(centre, -right, r + 0.5f, 0.2f, casterRoot));
                // Keeps 0.35 between the widest sideways point and the nearer side wall.
                r = Mathf.Min(r, side - 0.35f);
            }
            // Never below 0.9, even when walls are closer, and never above want unless want is
            // itself below 0.9.
            return Mathf.Clamp(r, 0.9f, Mathf.Max(0.9f, want));
        }
    }

    // ---------------------------------------------------------------------
    // Scythe Throw
    // ---------------------------------------------------------------------
    public class HidanScytheSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // Fills spellData before base.Awake runs, when nothing assigned it.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients only get base.OnSpellActivate. The path, the runner and the hits exist only
            // on the server.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                Transform casterTf = casterPawn.transform;
                // The caster's height scale, clamped to 0.3–3, sizes the start offset.
                float scale = Mathf.Clamp(casterTf.lossyScale.y, 0.3f, 3f);
                Vector3 aim, fwd;
                PokeAim.Get(casterPawn, out aim, out fwd);
                Vector3 dir = DomainHelpers.Flat(fwd);
                // Atan2(x, z) is the yaw that Forward turns back into dir. For example, dir
                // (1,0,0) gives 90°.
                float startYaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
                // Start is about chest height, a little in front of the caster, both scaled.
                Vector3 start = casterTf.position + Vector3.up * 1.1f * scale + dir * 0.35f * scale;

                // Configured radius clamped to 1–15, times scale clamped to 0.6–2, then pulled in
                // by Fit. For example, config 4 at scale 1 asks for 4.
                float r = HidanScythePath.Fit(start, startYaw,
                    Mathf.Clamp(Cfg.HidanScytheRadius.Value, 1f, 15f) * Mathf.Clamp(scale, 0.6f, 2f), casterTf);
                float seconds = Mathf.Clamp(Cfg.HidanScytheSeconds.Value, 0.4f, 6f);

                GameObject runnerGo = new GameObject("MOD_HidanScythe");
                HidanScytheRunner runner = runnerGo.AddComponent<HidanScytheRunner>();
                // Sweep 1 makes the path a circle. The same 1 travels in the RPC's w so clients
                // draw the same path.
                runner.Init(this, NetworkcasterIdentity, start, startYaw, r, seconds, 1f);

                // Packs (yaw, radius, seconds, sweep) so the client ghost follows the very path
                // the runner sweeps.
                RpcPlayEffect(SpellEffectTypeExtension.HidanScythe, start, new Quaternion(startYaw, r, seconds, 1f));
                // The loop's width is twice the radius.
                Plugin.Log.LogInfo($"Scythe Throw: a {r * 2f:0.#}m loop.");
            }
            catch (Exception e) { Plugin.Log.LogError("Scythe Throw failed: " + e); }
        }

        // Runs on the server, once per creature or player the blade strikes.
        public void SvHit(Vector3 at)
        {
            // The hit point is sent with an identity rotation, since this effect has no packed
            // numbers.
            RpcPlayEffect(SpellEffectTypeExtension.HidanScytheHit, at, Quaternion.identity);
        }

        /// <summary>
        /// Runs on each client when the RPC arrives. Effect types other than the three handled here
        /// fall through to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == SpellEffectTypeExtension.HidanScythe) // (yaw, radius, seconds, 1)
            {
                Fx.HidanScythe(NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null,
                               position, rotation.x, rotation.y, rotation.z, rotation.w, spellData != null ? spellData.startEvent : default(FMODUnity.EventReference));
                return;
            }
            if (effectType == SpellEffectTypeExtension.HidanScytheHit)
            {
                Fx.HidanSpark(position, 1f);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Server-only object that advances the scythe along HidanScythePath over the set seconds,
    /// sweeping a capsule between path points each frame. It destroys itself at the end of the
    /// loop, on error, or once no server is active.
    /// </summary>
    internal class HidanScytheRunner : MonoBehaviour
    {
        private HidanScytheSpell spell;
        private NetworkIdentity caster;
        /// <summary>
        /// Everything already struck this throw, so each thing is hit at most once even though it
        /// overlaps several segments.
        /// </summary>
        private readonly HashSet<UnityEngine.Object> done = new HashSet<UnityEngine.Object>();
        private Vector3 start;
        private float yaw, radius, seconds, sweep;
        /// <summary>
        /// t is elapsed seconds. lastK is the progress reached last frame, where the next sweep
        /// starts.
        /// </summary>
        private float t, lastK;
        private int hits;

        public void Init(HidanScytheSpell spell, NetworkIdentity caster, Vector3 start, float yaw, float radius, float seconds, float sweep)
        {
            this.spell = spell; this.caster = caster;
            this.start = start; this.yaw = yaw; this.radius = radius; this.seconds = seconds; this.sweep = sweep;
        }

        private void Update()
        {
            // A runner left behind after the server stops just removes itself.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / seconds);
            try
            {
                // Splits the progress made since last frame into 1 to 8 straight chords, so a long
                // frame does not skip a stretch of the curve. For example, a 0.25 s frame on a 1 s
                // throw gives ceil(6) = 6 chords, and a normal 60 fps frame on a 1.5 s throw gives
                // 1.
                int steps = Mathf.Clamp(Mathf.CeilToInt((k - lastK) * 24f), 1, 8);
                for (int i = 1; i <= steps; i++)
                {
                    float a = Mathf.Lerp(lastK, k, (i - 1f) / steps);
                    float b = Mathf.Lerp(lastK, k, i / (float)steps);
                    Sweep(HidanScythePath.At(start, yaw, radius, sweep, a), HidanScythePath.At(start, yaw, radius, sweep, b));
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Scythe Throw failed: " + e); Destroy(gameObject); return; }
            // Set only after the sweep, so the next frame starts where this one ended.
            lastK = k;
            // k is clamped, so the throw ends on the first frame whose elapsed time reaches
            // seconds.
            if (k >= 1f) { Plugin.Log.LogInfo($"Scythe Throw hit {hits} thing(s)."); Destroy(gameObject); }
        }

        private void Sweep(Vector3 a, Vector3 b)
        {
            Transform casterTf = caster != null ? caster.transform : null;
            // The centre of the loop.
            Vector3 center = start + HidanScythePath.Forward(yaw) * radius;

            // Damage and force are re-read from config on each sweep and floored at zero.
            int enemy = Mathf.Max(0, Cfg.HidanScytheEnemyDamage.Value);
            int player = Mathf.Max(0, Cfg.HidanScythePlayerDamage.Value);
            int prop = Mathf.Max(0, Cfg.HidanScythePropDamage.Value);
            float force = Mathf.Max(0f, Cfg.HidanScytheForce.Value);

            // A capsule of radius 1.1 along the chord a→b collects candidates.
            foreach (Combat.Victim v in Combat.GatherCapsule(caster, a, b, 1.1f, Combat.BreakValuables))
            {
                if (v == null || v.Key == null || done.Contains(v.Key)) continue;
                // Skip anything with a wall between it and where the throw started. The fit at
                // the start keeps the path inside the room; this keeps something round a corner
                // from getting hit through the wall.
                if (Combat.BlockedByWall(start, v.Point, casterTf, v.Root)) continue;
                // Marked done before the strike, so something whose strike fails is not tried
                // again on later segments.
                done.Add(v.Key);
                // Pushes away from the loop's centre, flattened, with a little lift, so things are
                // flung outward from the swing.
                Vector3 outward = (DomainHelpers.Flat(v.Point - center) + Vector3.up * 0.3f).normalized;
                // A false strike is not counted and gets no spark.
                if (!Combat.Strike(v, caster, outward, enemy, player, prop, force)) continue;
                hits++;
                // Only creatures and players get the spark.
                if (spell != null && (v.Npc != null || v.Player != null)) spell.SvHit(v.Point);
            }
        }
    }

    // ---------------------------------------------------------------------
    // Ritual – Jashin's Blessing
    // ---------------------------------------------------------------------
    public class HidanRitualSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // Fills spellData before base.Awake runs, when nothing assigned it.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Target choice, the link and the broadcast happen only on the server.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                // A dead caster's cast does nothing further.
                if (casterPawn.IsDead) return;

                Vector3 pos, fwd;
                PokeAim.Get(casterPawn, out pos, out fwd);
                // Reach of the target cast, clamped to 2–200.
                float range = Mathf.Clamp(Cfg.HidanRitualRange.Value, 2f, 200f);

                // What's under the crosshair: anyone with friendly fire on, otherwise monsters only.
                Combat.TargetHit hit = Cfg.FriendlyFire.Value
                    ? Combat.CastForTarget(NetworkcasterIdentity, netIdentity, pos, fwd, range, 0.6f)
                    : Combat.CastForMonster(NetworkcasterIdentity, netIdentity, pos, fwd, range, 0.6f);

                NpcBehaviour npc = null;
                // A player is only an option with friendly fire on.
                Pawn player = null;

                // A creature wins when alive and networked. With friendly fire off,
                // player-controlled creatures are refused.
                if (hit.Npc != null && !hit.Npc.IsKilled && hit.Npc.netIdentity != null &&
                    (Cfg.FriendlyFire.Value || !Combat.IsPlayerControlled(hit.Npc)))
                    npc = hit.Npc;
                else if (hit.Player != null && Cfg.FriendlyFire.Value)
                {
                    // The hit may be a child collider, so the owning Pawn is looked up in parents.
                    Pawn p = hit.Player.GetComponentInParent<Pawn>();
                    // The caster, dead pawns and pawns carrying a PawnAIFollower cannot be linked.
                    if (p != null && p != casterPawn && !p.IsDead &&
                        p.GetComponent<PawnAIFollower>() == null)
                        player = p;
                }

                if (npc == null && player == null)
                {
                    // Nothing valid was aimed at, so the charge is returned.
                    HidanUtil.GiveBack(this, "Jashin Ritual", "nobody to link to under the crosshair");
                    return;
                }

                Transform tf = casterPawn.transform;
                // Looks for floor up to 3 below a point half a metre above the caster.
                Vector3 center = Combat.FloorBelow(tf.position + Vector3.up * 0.5f, tf, 3f);
                // A floor found too high or too far down is dropped for the caster's own position.
                // For example, a caster at y 10 with floor found at 6 (below 7.5) uses y 10.
                if (center.y > tf.position.y + 0.6f || center.y < tf.position.y - 2.5f) center = tf.position;

                // Circle radius, clamped to 0.8–10, times height scale clamped to 0.6–2.5.
                float radius = Mathf.Clamp(Cfg.HidanRitualRadius.Value, 0.8f, 10f) * Mathf.Clamp(tf.lossyScale.y, 0.6f, 2.5f);
                float seconds = Mathf.Clamp(Cfg.HidanRitualSeconds.Value, 3f, 900f);
                // Exactly one of npc and player is set here, because the check above returned when
                // both were null.
                uint targetId = npc != null ? npc.netId : player.netId;

                // The link starts on the server before clients are told, replacing any earlier
                // ritual by this caster.
                HidanLinkRunner.Begin(this, casterPawn, NetworkcasterIdentity, npc, player, center, radius, seconds);

                // Encode (targetId, seconds, radius, casterId) for the marks on both clients.
                RpcPlayEffect(SpellEffectTypeExtension.HidanRitual, center,
                    new Quaternion(targetId, seconds, radius, casterPawn.netId));
                Plugin.Log.LogInfo($"Jashin Ritual: linked to {(npc != null ? npc.name : player.PlayerName)} for {seconds:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Jashin Ritual failed: " + e); }
        }

        // The ritual ended - the clients drop its marks.
        public void SvEnd(uint casterId, Vector3 at)
        {
            // Only the caster id is packed, in x. Clients drop marks by that id.
            RpcPlayEffect(SpellEffectTypeExtension.HidanRitualEnd, at, new Quaternion(casterId, 0, 0, 0));
        }

        // The caster passed a hit along - shown on every client.
        public void SvShare(uint casterId, uint targetId, Vector3 at, int damage)
        {
            // Packs caster in x, target in y and damage in z. The client rounds z back to whole
            // damage.
            RpcPlayEffect(SpellEffectTypeExtension.HidanRitualShare, at, new Quaternion(casterId, targetId, damage, 0));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == SpellEffectTypeExtension.HidanRitual)
            {
                // The caster id rides in w, set at cast time. A client that cannot resolve the
                // caster shows no marks but still plays the sound.
                Pawn caster = HidanUtil.PawnById(HidanUtil.Id(rotation.w));
                if (caster != null) Fx.HidanRitual(caster, position, HidanUtil.Id(rotation.x), rotation.y, rotation.z);
                Fx.PlaySound(spellData != null ? spellData.startEvent : default(FMODUnity.EventReference), position);
                return;
            }
            if (effectType == SpellEffectTypeExtension.HidanRitualEnd)
            {
                // Clears this caster's ritual marks on the client.
                Fx.HidanRitualEnd(HidanUtil.Id(rotation.x));
                return;
            }
            if (effectType == SpellEffectTypeExtension.HidanRitualShare)
            {
                // Rebuilds the shared hit from the packed ids and rounds the damage.
                Fx.HidanRitualShare(HidanUtil.Id(rotation.x), HidanUtil.Id(rotation.y), position,
                    Mathf.RoundToInt(rotation.z));
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Runs while a ritual is up: watches the caster and the linked target, and while the caster
    // stands in the circle, passes every hit the caster takes on to whoever's linked. Driven by
    // hit events; the per-frame check only looks for the ritual ending.
    internal class HidanLinkRunner : MonoBehaviour
    {
        /// <summary>
        /// Ensures the static event handlers are attached only once.
        /// </summary>
        private static bool hooked;
        /// <summary>
        /// One live runner per caster. Begin replaces an entry and OnDestroy removes it.
        /// </summary>
        private static readonly Dictionary<Pawn, HidanLinkRunner> Active = new Dictionary<Pawn, HidanLinkRunner>();
        // Guards the re-entrancy once we've passed a hit along: that hit lands on the target too, and
        // would otherwise be shared on again from there.
        private static bool sharing;

        private HidanRitualSpell spell;
        private Pawn caster;
        /// <summary>
        /// The caster's id is kept separately so the end RPC can still name the caster.
        /// </summary>
        private uint casterId;
        private NetworkIdentity casterIdentity;
        private NpcBehaviour npc;
        private Pawn player;
        private uint targetId;
        private string targetName;
        private Vector3 center;
        private float radius;
        /// <summary>
        /// Time.time at which the ritual expires.
        /// </summary>
        private float until;
        /// <summary>
        /// shared is total damage passed on and shares is the number of hits, both for the closing
        /// log line.
        /// </summary>
        private int shared;
        private int shares;
        /// <summary>
        /// Set once the ritual is over, so Finish, Update and OnLanded ignore it afterwards.
        /// </summary>
        private bool ended;

        public static void Begin(HidanRitualSpell spell, Pawn caster, NetworkIdentity casterIdentity, NpcBehaviour npc, Pawn player, Vector3 center, float radius, float seconds)
        {
            Hook();
            HidanLinkRunner old;
            // The old ritual ends without an end RPC. The new ritual's effect follows from the
            // caster's cast.
            if (Active.TryGetValue(caster, out old) && old != null) old.Finish("you started a new ritual", false);

            GameObject go = new GameObject("MOD_HidanLink");
            HidanLinkRunner r = go.AddComponent<HidanLinkRunner>();
            r.spell = spell; r.caster = caster; r.casterId = caster.netId;
            // Falls back to the pawn's own identity when no caster identity was passed.
            r.casterIdentity = casterIdentity != null ? casterIdentity : caster.netIdentity;
            r.npc = npc; r.player = player;
            r.targetId = npc != null ? npc.netId : player.netId;
            r.targetName = npc != null ? npc.name : player.PlayerName;
            r.center = center; r.radius = radius;
            r.until = Time.time + seconds;
            // Overwrites any old entry. The old runner's deferred OnDestroy then sees it is no
            // longer listed and leaves this entry alone.
            Active[caster] = r;
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            PlayerHits.Landed += OnLanded;
            // A round starting or ending wipes every ritual clean.
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }

        private static void EndAll()
        {
            // Iterates a copy of the runners, then clears the map outright, so no entry outlives
            // the round while the runners' destruction is still pending.
            foreach (HidanLinkRunner r in new List<HidanLinkRunner>(Active.Values))
                if (r != null) r.Finish("the round changed", false);
            Active.Clear();
        }

        // Any hit that landed on a pawn gets checked against the rituals: one where THIS pawn is the
        // caster hands it on, in full.
        private static void OnLanded(PlayerHits.Hit hit, int taken)
        {
            // Ignores hits raised while a share is in progress, hits with no pawn, hits that did
            // nothing, and any hit seen without a server.
            if (sharing || hit == null || hit.Pawn == null || hit.Applied <= 0 || !NetworkServer.active) return;
            HidanLinkRunner r;
            if (!Active.TryGetValue(hit.Pawn, out r) || r == null || r.ended) return; // not the caster
            // Passes the amount in hit.Applied, unchanged.
            r.Share(hit.Applied);
        }

        private bool Inside()
        {
            if (caster == null) return false;
            Vector3 d = caster.transform.position - center;
            // The horizontal distance must be within radius, and height must be from 1.6 below to
            // 2 above the centre. For example, with radius 3, standing 2 out and 1 up gives 4 ≤ 9,
            // which is inside.
            return d.y > -1.6f && d.y < 2f && d.x * d.x + d.z * d.z <= radius * radius;
        }

        private Vector3 TargetPoint()
        {
            // Falls back to the circle centre when neither target remains, so the effect still has
            // a point.
            if (npc != null) return npc.CenterPosition;
            if (player != null) return player.transform.position + Vector3.up;
            return center;
        }

        // Pass a hit on to the target, aimed from the caster and credited to the caster.
        private void Share(int damage)
        {
            if (!Inside()) return; // only while the caster stands in the circle
            // Raised before the hit so that any Landed event the hit itself raises is ignored. It
            // is lowered in finally, including on the early returns.
            sharing = true;
            try
            {
                Vector3 target = TargetPoint();
                // Flattened push direction from the caster towards the target.
                Vector3 toward = caster != null ? DomainHelpers.Flat(target - caster.transform.position) : Vector3.forward;
                if (npc != null)
                {
                    if (npc.IsKilled) return;
                    Combat.HitNpc(npc, damage, toward, 1.5f, casterIdentity);
                }
                else if (player != null && player.Hurtbox != null && !player.IsDead)
                {
                    // Friendly fire is checked at each hit, so turning it off mid-ritual stops
                    // shares to a player.
                    if (!Cfg.FriendlyFire.Value) return;
                    Combat.HitPlayer(player.Hurtbox, damage, 0f, toward, casterIdentity, false);
                }
                else return;

                // Counted and broadcast only after a hit was actually passed on.
                shared += damage;
                shares++;
                if (spell != null) spell.SvShare(casterId, targetId, target, damage);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Jashin Ritual couldn't pass a hit on: " + e.Message); }
            finally { sharing = false; }
        }

        private void Update()
        {
            if (ended) return;
            // Marks itself ended so any hit raised before the deferred destroy is ignored.
            if (!NetworkServer.active) { ended = true; Destroy(gameObject); return; }

            // The checks run in order: caster gone or dead, then target gone, then time. Each ends
            // with an end RPC.
            if (caster == null || caster.IsDead) { Finish("you fell", true); return; }
            // A creature counts as gone when killed or inactive. When the link has no creature,
            // the player must still exist and be alive.
            if (npc != null ? (npc.IsKilled || !npc.gameObject.activeInHierarchy) : (player == null || player.IsDead))
            {
                Finish(targetName + " is gone", true);
                return;
            }
            if (Time.time >= until) Finish("time's up", true);
        }

        private void Finish(string why, bool tellEveryone)
        {
            // Safe to call more than once: only the first call sends the RPC, logs and destroys.
            if (ended) return;
            ended = true;
            // An error while sending the end RPC is swallowed so the runner is still destroyed.
            try { if (tellEveryone && spell != null) spell.SvEnd(casterId, center); } catch (Exception) { }
            Plugin.Log.LogInfo($"Jashin Ritual with {targetName} ended ({why}): passed on {shared} damage in {shares} hit(s).");
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Also covers destruction from outside, so later hits find this runner ended.
            ended = true;
            HidanLinkRunner r;
            // Removes the entry only if it is still this runner, so a newer ritual by the same
            // caster keeps its entry.
            if (caster != null && Active.TryGetValue(caster, out r) && r == this) Active.Remove(caster);
        }
    }

    // ---------------------------------------------------------------------
    // Immortality
    // ---------------------------------------------------------------------
    public class HidanImmortalitySpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // Fills spellData before base.Awake runs, when nothing assigned it.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                // A dead caster, or one with no Hurtbox, gets nothing further.
                if (casterPawn.IsDead || casterPawn.Hurtbox == null) return;

                // Duration clamped to 3–1800 seconds.
                float seconds = Mathf.Clamp(Cfg.HidanImmortalitySeconds.Value, 3f, 1800f);
                // The returned flag only chooses between "renewed" and "on" in the log line below.
                bool renewed = HidanImmortalRunner.Begin(this, casterPawn, seconds);

                RpcPlayEffect(SpellEffectTypeExtension.HidanImmortal, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, 0, 0));
                Plugin.Log.LogInfo($"Immortality {(renewed ? "renewed" : "on")} for {seconds:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Immortality failed: " + e); }
        }

        public void SvEnd(uint casterId, Vector3 at)
        {
            // Only the caster id is packed, in x.
            RpcPlayEffect(SpellEffectTypeExtension.HidanImmortalEnd, at, new Quaternion(casterId, 0, 0, 0));
        }

        public void SvSaved(uint casterId, Vector3 at)
        {
            // Only the caster id is packed, in x, with the position where it happened.
            RpcPlayEffect(SpellEffectTypeExtension.HidanImmortalSaved, at, new Quaternion(casterId, 0, 0, 0));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == SpellEffectTypeExtension.HidanImmortal)
            {
                // A client that cannot resolve the caster skips the effect but still plays the
                // sound.
                Pawn caster = HidanUtil.PawnById(HidanUtil.Id(rotation.x));
                if (caster != null) Fx.HidanImmortal(caster, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.startEvent : default(FMODUnity.EventReference), position);
                return;
            }
            if (effectType == SpellEffectTypeExtension.HidanImmortalEnd)
            {
                Fx.HidanImmortalEnd(HidanUtil.Id(rotation.x));
                return;
            }
            if (effectType == SpellEffectTypeExtension.HidanImmortalSaved)
            {
                Fx.HidanImmortalSaved(HidanUtil.Id(rotation.x), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
