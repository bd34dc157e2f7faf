/*
 * Runs a set of server-side spells, each of which does its gameplay work in OnSpellActivate and
 * then broadcasts an effect RPC to clients. Each OnSpellActivate returns right after the base call
 * unless the server is active and a caster exists. Settings come from clamped config values. The
 * Quaternion in each RPC carries packed numbers such as net ids, radii and durations, not a
 * rotation. Each handler decodes them by effect code and passes unknown codes on to the base. Two
 * MonoBehaviour runners keep timed server state: one holds monsters asleep until timeout or
 * damage, and one stomps around a growing pawn while it moves. Both destroy themselves when a
 * round starts or ends.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Aims a ray from the caster's eye and drops a sleep cloud on the monster hit, or on the floor
    /// below the hit point. It then gives the cloud to a runner that holds every eligible monster
    /// inside it.
    /// </summary>
    public class CharmySleepSpell : CharmySpellBase
    {
        /// <summary>
        /// These codes are cast to SpellEffectType and sent through the shared RPC, and the handler
        /// below tells them apart by their integer value.
        /// </summary>
        internal const int CloudFx = Fx.CharmySleepCloudCode;
        internal const int SleepZFx = Fx.CharmySleepZCode;
        internal const int WakeFx = Fx.CharmySleepWakeCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 fwd);
                // The range is clamped to 2..60, so a config value of 100 acts as 60.
                var hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, fwd, Mathf.Clamp(Cfg.CharmySleepRange.Value, 2f, 60f), 0.5f);
                // A monster hit centres the cloud on that monster. Otherwise the point is raised
                // 0.3 units before FloorBelow looks for ground below it.
                Vector3 at = hit.Npc != null ? hit.Npc.transform.position : Combat.FloorBelow(hit.Point + Vector3.up * 0.3f, casterPawn.transform, 6f);
                float r = Mathf.Clamp(Cfg.CharmySleepRadius.Value, 1f, 15f);
                float sec = Mathf.Clamp(Cfg.CharmySleepSeconds.Value, 1f, 60f);

                // Only the x component is used, and it carries the cloud radius that the handler
                // passes to the cloud effect.
                RpcPlayEffect((SpellEffectType)CloudFx, at, new Quaternion(r, 0f, 0f, 0f));
                // Init returns how many monsters were put to sleep, and the runner destroys its
                // own GameObject when that count is zero.
                int n = new GameObject("MOD_CharmySleep").AddComponent<CharmySleepRunner>().Init(this, at, r, sec);
                if (n == 0) Refund("Sheep Sleep", "no monster in the cloud");
                else Plugin.Log.LogInfo($"Sheep Sleep: {n} monster(s) asleep.");
            }
            catch (Exception e) { Plugin.Log.LogError("Sheep Sleep failed: " + e); }
        }

        /// <summary>
        /// Runs on each receiving client. For the Z and wake codes, x holds a net id that is
        /// rounded back to an integer after travelling as a float, and for the Z code y holds the
        /// sleep duration.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == CloudFx) { Fx.CharmySleepCloud(position, rotation.x); Sound(position, false); return; }
            if (code == SleepZFx) { Fx.CharmySleepZ((uint)Mathf.RoundToInt(rotation.x), rotation.y); return; }
            if (code == WakeFx) { CharmySleepZFx.End((uint)Mathf.RoundToInt(rotation.x)); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Holds each monster caught in the cloud asleep, waking it early if hurt.</summary>
    internal class CharmySleepRunner : MonoBehaviour
    {
        /// <summary>
        /// Health is the monster's health at capture time, and a later reading below it counts as
        /// being hurt. Awake marks sleepers whose hold has already been released.
        /// </summary>
        private class Sleeper { public NpcBehaviour Npc; public int Health; public bool Awake; }

        private readonly List<Sleeper> sleepers = new List<Sleeper>();
        private CharmySleepSpell spell;
        /// <summary>
        /// A random tag passed to every NpcHold.Add and Release call, so this runner's holds are
        /// registered and released under one key.
        /// </summary>
        private string key;
        /// <summary>
        /// Absolute Time.time deadline. For example, seconds = 8 at time 100 gives 108.
        /// </summary>
        private float until;
        private float nextCheck;

        /// <summary>
        /// Skips null, killed and protected monsters, as well as any that NpcHold.Add refuses. For
        /// each accepted monster it stores the current health and sends a Z effect carrying the net
        /// id and the duration.
        /// </summary>
        public int Init(CharmySleepSpell spell, Vector3 at, float radius, float seconds)
        {
            this.spell = spell;
            key = "CharmySleep" + UnityEngine.Random.Range(1, 9999999);
            until = Time.time + seconds;
            foreach (NpcBehaviour npc in Combat.FindEnemies(at, radius))
            {
                if (npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc)) continue;
                if (!NpcHold.Add(npc, key, seconds)) continue;
                sleepers.Add(new Sleeper { Npc = npc, Health = CharmyShared.NpcHealth(npc) });
                // A failing effect RPC is swallowed, so the monster stays held and counted and the
                // loop goes on to the rest.
                try { spell.RpcPlayEffect((SpellEffectType)CharmySleepSpell.SleepZFx, npc.CenterPosition, new Quaternion(npc.netId, seconds, 0f, 0f)); } catch (Exception) { }
            }
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
            // Destroy is deferred to the end of the frame, so the count is still returned.
            // OnDestroy then removes the round-event handlers added just above.
            if (sleepers.Count == 0) Destroy(gameObject);
            return sleepers.Count;
        }

        /// <summary>
        /// Uses Unity's overloaded null check so an event raised against an already-destroyed
        /// runner does nothing.
        /// </summary>
        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            // Losing the server or passing the deadline ends the sleep, and OnDestroy releases
            // every monster that is still held.
            if (!NetworkServer.active || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < nextCheck) return;
            // Damage is polled every 0.15 seconds instead of every frame.
            nextCheck = Time.time + 0.15f;

            foreach (Sleeper sleeper in sleepers)
            {
                if (sleeper.Awake || sleeper.Npc == null) continue;
                // Compares against the health stored at capture. A monster hit from 100 down to 95
                // wakes, while a monster that never loses health sleeps until the deadline.
                if (sleeper.Npc.IsKilled || CharmyShared.NpcHealth(sleeper.Npc) < sleeper.Health) Wake(sleeper);
            }
        }

        /// <summary>
        /// Sets Awake before releasing so that OnDestroy will not release the same hold again, then
        /// sends the wake code so clients end that monster's Z effect.
        /// </summary>
        private void Wake(Sleeper sleeper)
        {
            sleeper.Awake = true;
            if (sleeper.Npc == null) return;
            NpcHold.Release(sleeper.Npc, key);
            try
            {
                if (spell != null) spell.RpcPlayEffect((SpellEffectType)CharmySleepSpell.WakeFx, sleeper.Npc.CenterPosition, new Quaternion(sleeper.Npc.netId, 0f, 0f, 0f));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Covers every way the runner ends (timeout, server loss, round change or an empty catch)
        /// by releasing holds on sleepers not already woken.
        /// </summary>
        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            foreach (Sleeper sleeper in sleepers)
                if (!sleeper.Awake && sleeper.Npc != null) NpcHold.Release(sleeper.Npc, key);
        }
    }

    /// <summary>
    /// Collects living players with a hurtbox within a radius of the caster, plays a serving
    /// effect, and heals those players after a delay.
    /// </summary>
    public class CharmyCookSpell : CharmySpellBase
    {
        private const int CookFx = Fx.CharmyCookCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                float radius = Mathf.Clamp(Cfg.CharmyCookRadius.Value, 1f, 60f);
                float serve = Mathf.Clamp(Cfg.CharmyCookServeSeconds.Value, 0.3f, 6f);
                int heal = Mathf.Max(0, Cfg.CharmyCookHeal.Value);
                Vector3 center = casterPawn.transform.position;

                List<Pawn> fed = new List<Pawn>();
                foreach (Pawn p in ShadowHelpers.Players())
                {
                    if (p == null || p.IsDead || p.Hurtbox == null) continue;
                    // Compares squared distances, so a radius of 10 admits players up to 100
                    // squared units away.
                    if ((p.transform.position - center).sqrMagnitude > radius * radius) continue;
                    fed.Add(p);
                }

                // Packs the radius in x, the serving time in y, the caster's net id in z and the
                // plate count in w. The handler resolves z into the caster through Named.
                RpcPlayEffect((SpellEffectType)CookFx, center, new Quaternion(radius, serve, casterPawn.netId, fed.Count));

                // The dish is handed out once the plates reach the table.
                CharmyLater.Run(serve + 0.6f, () =>
                {
                    // The list was taken at cast time, so each player is checked again because
                    // they may have died or lost a hurtbox during the delay.
                    foreach (Pawn p in fed)
                    {
                        if (p == null || p.IsDead || p.Hurtbox == null) continue;
                        PawnHurtbox box = p.Hurtbox;
                        // Heals no more than the missing health. At 80 of 100 with a heal of 30,
                        // it applies 20, and players at full health are skipped.
                        if (box.Health < box.MaxHealth)
                            box.SvApplyHeal(Mathf.Min(heal, box.MaxHealth - box.Health));
                    }
                });

                // Reports the number of players gathered at cast time, not the number actually
                // healed later.
                Plugin.Log.LogInfo($"Sheep Cook: {fed.Count} plate(s) served.");
            }
            catch (Exception e) { Plugin.Log.LogError("Sheep Cook failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == CookFx)
            {
                Fx.CharmyCook(Named(rotation.z), position, rotation.x, rotation.y);
                Sound(position, false);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Sends each client a ride effect that starts a cloud mount on the caster, using a duration,
    /// speed and climb rate clamped from config.
    /// </summary>
    public class CharmyCloudSpell : CharmySpellBase
    {
        private const int RideFx = Fx.CharmyCloudCode;
        /// <summary>
        /// Added to the net id so that the sign of w can carry the third-person flag even when the
        /// net id is 0. For example, id 12 becomes 12.25 (third person) or -12.25.
        /// </summary>
        private const float NetIdOffset = 0.25f;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                float seconds = Mathf.Clamp(Cfg.CharmyCloudSeconds.Value, 3f, 600f);
                casterPawn.NotifyTeleported();
                RpcPlayEffect((SpellEffectType)RideFx, casterPawn.transform.position, new Quaternion(
                    seconds,
                    Mathf.Clamp(Cfg.CharmyCloudSpeed.Value, 1f, 40f),
                    Mathf.Clamp(Cfg.CharmyCloudClimb.Value, 0.5f, 30f),
                    Cfg.CharmyCloudThirdPerson.Value ? casterPawn.netId + NetIdOffset : -(casterPawn.netId + NetIdOffset)));
                Plugin.Log.LogInfo($"Cotton Cloud for {seconds:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Cotton Cloud failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == RideFx)
            {
                // Reverses the packing: abs(-12.25) - 0.25 gives 12, and the sign of w picks third
                // person.
                Pawn pawn = Named(Mathf.Abs(rotation.w) - NetIdOffset);
                if (pawn != null) MountFx.Begin<CharmyCottonCloudMount>(pawn, rotation.x, rotation.y, rotation.z, rotation.w > 0f);
                Sound(position, false);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Broadcasts a grow effect that scales the caster, then starts the stomp runner on the server
    /// for the same duration.
    /// </summary>
    public class CharmyGiantSpell : CharmySpellBase
    {
        internal const int GrowFx = Fx.CharmyGiantCode;
        internal const int StompFx = Fx.CharmyGiantStompCode;
        internal const int ShrinkFx = Fx.CharmyGiantEndCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                float seconds = Mathf.Clamp(Cfg.CharmyGiantSeconds.Value, 2f, 120f);
                float scale = Mathf.Clamp(Cfg.CharmyGiantScale.Value, 1.1f, 4f);
                // x is the caster's net id, y is seconds and z is scale. The handler passes z and
                // then y to PawnScaleFx.Apply.
                RpcPlayEffect((SpellEffectType)GrowFx, casterPawn.transform.position, new Quaternion(casterPawn.netId, seconds, scale, 0f));
                // If a runner is already active for this pawn, Begin extends its deadline instead
                // of creating a second one.
                CharmyGiantRunner.Begin(this, casterPawn, seconds);
                Plugin.Log.LogInfo($"Dwarf Giant for {seconds:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Dwarf Giant failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == GrowFx)
            {
                Pawn pawn = Named(rotation.x);
                if (pawn != null) PawnScaleFx.Apply(pawn, rotation.z, rotation.y);
                Sound(position, false);
                return;
            }
            // x carries the stomp radius.
            if (code == StompFx) { Fx.CharmyStomp(position, rotation.x); Sound(position, true); return; }
            // x carries the net id of the pawn whose scaling ends.
            if (code == ShrinkFx) { Pawn pawn = Named(rotation.x); if (pawn != null) PawnScaleFx.End(pawn); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Makes a Dwarf Giant stomp while moving until the spell ends.</summary>
    internal class CharmyGiantRunner : MonoBehaviour
    {
        /// <summary>
        /// Static map with one runner per pawn, shared across all spell instances, so that
        /// recasting extends the existing runner.
        /// </summary>
        private static readonly Dictionary<Pawn, CharmyGiantRunner> Active = new Dictionary<Pawn, CharmyGiantRunner>();

        private CharmyGiantSpell spell;
        private Pawn pawn;
        /// <summary>
        /// The net id is cached so the shrink effect can still name the pawn in OnDestroy.
        /// </summary>
        private uint pawnId;
        private float until;
        private float next;
        private Vector3 lastStomp;

        public static void Begin(CharmyGiantSpell spell, Pawn pawn, float seconds)
        {
            // A destroyed runner left in the map fails the Unity null check and is replaced. Max
            // keeps the deadline from moving earlier: with until 110, now 105 and seconds 10, the
            // deadline becomes 115.
            if (Active.TryGetValue(pawn, out CharmyGiantRunner existing) && existing != null)
            {
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                return;
            }

            CharmyGiantRunner runner = new GameObject("MOD_CharmyGiant").AddComponent<CharmyGiantRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.pawnId = pawn.netId;
            runner.until = Time.time + seconds;
            // The first stomp check comes 0.8 seconds after the spell starts.
            runner.next = Time.time + 0.8f;
            runner.lastStomp = pawn.transform.position;
            Active[pawn] = runner;
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            // The next check time is set before the movement test, so a giant standing still waits
            // a full interval before it is checked again.
            next = Time.time + Mathf.Clamp(Cfg.CharmyGiantStompEvery.Value, 0.3f, 10f);

            Vector3 at = pawn.transform.position;
            // 0.25 is 0.5 units squared, so there is no stomp unless the pawn has moved at least
            // half a unit since the last stomp.
            if ((at - lastStomp).sqrMagnitude < 0.25f) return;
            lastStomp = at;

            float radius = Mathf.Clamp(Cfg.CharmyGiantStompRadius.Value, 1f, 15f);
            try
            {
                // The blast is centred 0.4 units above the feet, with each damage value floored at
                // 0.
                Combat.BlastArea(pawn.netIdentity, at + Vector3.up * 0.4f, radius,
                    Mathf.Max(0, Cfg.CharmyGiantEnemyDamage.Value),
                    Mathf.Max(0, Cfg.CharmyGiantPlayerDamage.Value),
                    Mathf.Max(0, Cfg.CharmyGiantPropDamage.Value), 9f, 0.5f);
                // x carries the radius for the client stomp effect.
                if (spell != null) spell.RpcPlayEffect((SpellEffectType)CharmyGiantSpell.StompFx, at, new Quaternion(radius, pawnId, 0f, 0f));
            }
            catch (Exception e) { Plugin.Log.LogWarning("Dwarf Giant stomp: " + e.Message); }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // Removes the map entry only when it still points to this runner, so a newer runner
            // for the same pawn keeps its entry.
            if (pawn != null && Active.TryGetValue(pawn, out CharmyGiantRunner active) && active == this) Active.Remove(pawn);
            try
            {
                // The shrink RPC is sent only while the server is active. Failures are ignored so
                // that the unsubscribes above still hold.
                if (spell != null && NetworkServer.active)
                    spell.RpcPlayEffect((SpellEffectType)CharmyGiantSpell.ShrinkFx, Vector3.zero, new Quaternion(pawnId, 0f, 0f, 0f));
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Punches a point in front of the caster and strikes each object within a sphere around it
    /// that has no wall between it and the caster, then broadcasts the fist effect.
    /// </summary>
    public class ChopperHeavySpell : OnePieceSpell
    {
        private const int HeavyFx = Fx.ChopperHeavyCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                Vector3 dir = OnePieceKit.FlatAim(casterPawn);
                float reach = Mathf.Clamp(Cfg.ChopperHeavyReach.Value, 1f, 8f);
                Vector3 origin = casterPawn.transform.position + Vector3.up * 1.1f;
                float free = Combat.FreeDistance(origin, dir, reach, 0.3f, casterPawn.transform);
                // The fist sits at 70% of the free distance, with a minimum of 0.8. A free
                // distance of 5 gives 3.5, and a blocked path of 1 gives 0.8.
                Vector3 fist = origin + dir * Mathf.Max(0.8f, free * 0.7f);

                NetworkIdentity casterId = NetworkcasterIdentity;
                HashSet<UnityEngine.Object> hit = new HashSet<UnityEngine.Object>();
                // The sphere radius is reach times 0.55, with a minimum of 1.2. A reach of 8 gives
                // 4.4, and a reach of 1 gives 1.2.
                foreach (Combat.Victim v in Combat.GatherSphere(casterId, fist, Mathf.Max(1.2f, reach * 0.55f), Combat.BreakValuables))
                {
                    // Several victims can share one Key, and the set makes sure each Key is struck
                    // once.
                    if (v.Key == null || !hit.Add(v.Key)) continue;
                    // Skips victims with a wall between the caster's chest height and the victim's
                    // point.
                    if (v.Root != null && Combat.BlockedByWall(origin, v.Point, casterPawn.transform, v.Root)) continue;

                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    // Knockback follows the aim, tilted upward by 0.25 and then normalised.
                    Combat.Strike(v, casterId, (dir + Vector3.up * 0.25f).normalized,
                        Mathf.Max(0, Cfg.ChopperHeavyEnemyDamage.Value),
                        Mathf.Max(0, Cfg.ChopperHeavyPlayerDamage.Value),
                        Mathf.Max(0, Cfg.ChopperHeavyPropDamage.Value),
                        Mathf.Clamp(Cfg.ChopperHeavyForce.Value, 0f, 50f));
                }

                // x is the caster's net id, and y and z are the horizontal aim, which Play
                // rebuilds as a flat vector.
                Send(HeavyFx, fist, new Quaternion(casterPawn.netId, dir.x, dir.z, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Heavy Point failed: " + e); }
        }

        /// <summary>
        /// Returns false for codes that belong to other spells.
        /// </summary>
        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            if (code != HeavyFx) return false;
            Fx.ChopperFist(Named(data.x), position, new Vector3(data.y, 0f, data.z));
            Sound(position, true);
            return true;
        }
    }

    /// <summary>
    /// Charges the caster forward along the free path, knocks each object along the route to one
    /// side, teleports the caster to the end, and broadcasts the horn effect.
    /// </summary>
    public class ChopperHornSpell : OnePieceSpell
    {
        private const int HornFx = Fx.ChopperHornCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                Vector3 dir = OnePieceKit.FlatAim(casterPawn);
                Vector3 start = casterPawn.transform.position;
                Vector3 eye = start + Vector3.up * 1f;
                float reach = Mathf.Clamp(Cfg.ChopperHornDistance.Value, 2f, 30f);
                float free = Combat.FreeDistance(eye, dir, reach, 0.35f, casterPawn.transform);
                // Refunds the cast when less than 1.5 units of path is free.
                if (free < 1.5f) { Refund("Horn Point", "there's no room to charge"); return; }

                // Stops 0.6 units short of the obstacle, so a free distance of 10 gives a charge
                // of 9.4.
                Vector3 end = start + dir * (free - 0.6f);
                // Snaps to the floor found near the end point, but only when that floor is within
                // 2 units of the start height.
                if (Decoys.OnFloor(end, 1.5f, out Vector3 floor) && Mathf.Abs(floor.y - start.y) < 2f) end = floor;

                NetworkIdentity casterId = NetworkcasterIdentity;
                HashSet<UnityEngine.Object> hit = new HashSet<UnityEngine.Object>();
                // A horizontal right-hand perpendicular: an aim of (0,0,1) gives (1,0,0).
                Vector3 side = Vector3.Cross(Vector3.up, dir);
                foreach (Combat.Victim v in Combat.GatherCapsule(casterId, eye, end + Vector3.up, 1.2f, Combat.BreakValuables))
                {
                    if (v.Key == null || !hit.Add(v.Key)) continue;

                    // Knocked off to whichever side they were standing on.
                    Vector3 to = v.Point - eye;
                    // Chooses +1 or -1 from which side of the aim line the victim stands on. A
                    // victim exactly on the line is treated as positive.
                    float sign = Mathf.Sign(Vector3.Dot(to, side) + 0.001f);
                    // Mostly forward, pushed 0.8 sideways and 0.4 up. With an aim of (0,0,1) and a
                    // victim on the right, the vector (0.8,0.4,1) is normalised.
                    Vector3 away = (dir + side * sign * 0.8f + Vector3.up * 0.4f).normalized;
                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    Combat.Strike(v, casterId, away,
                        Mathf.Max(0, Cfg.ChopperHornEnemyDamage.Value),
                        Mathf.Max(0, Cfg.ChopperHornPlayerDamage.Value),
                        Mathf.Max(0, Cfg.ChopperHornPropDamage.Value),
                        Mathf.Clamp(Cfg.ChopperHornForce.Value, 0f, 50f));
                }

                // Strikes are gathered along the path from the pre-teleport eye position before
                // the caster is moved.
                casterPawn.SvTeleport(end, false, true);
                // The effect starts at the original position, and the end point is packed into y,
                // z and w.
                Send(HornFx, start, new Quaternion(casterPawn.netId, end.x, end.y, end.z));
            }
            catch (Exception e) { Plugin.Log.LogError("Horn Point failed: " + e); }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            if (code != HornFx) return false;
            // Plays the horns from start to end, with one sound at each point and the true flag on
            // the one at the end.
            Fx.ChopperHorns(position, new Vector3(data.y, data.z, data.w));
            Sound(position, false);
            Sound(new Vector3(data.y, data.z, data.w), true);
            return true;
        }
    }

    /// <summary>
    /// Heals the teammate the caster is aiming at, or the caster when no teammate is found, then
    /// broadcasts a pill effect on the patient.
    /// </summary>
    public class ChopperDoctorSpell : OnePieceSpell
    {
        private const int DoctorFx = Fx.ChopperDoctorCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                Pawn patient = OnePieceKit.AimedMate(casterPawn, NetworkcasterIdentity, Mathf.Clamp(Cfg.ChopperDoctorRange.Value, 1f, 60f), 12f) ?? casterPawn;
                // The amount returned by Heal is logged and packed into y. The handler reads only
                // x.
                int fine = OnePieceKit.Heal(patient, Mathf.Max(0, Cfg.ChopperDoctorHeal.Value));

                Send(DoctorFx, patient.transform.position, new Quaternion(patient.netId, fine, 0f, 0f));
                Plugin.Log.LogInfo($"Doctor: healed {patient.PlayerName} by {fine}.");
            }
            catch (Exception e) { Plugin.Log.LogError("Doctor failed: " + e); }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            if (code != DoctorFx) return false;
            // Looks up the patient by the rounded net id through SakuraHeal.PawnById rather than
            // Named.
            Fx.ChopperPill(SakuraHeal.PawnById((uint)Mathf.RoundToInt(data.x)), position);
            Sound(position, false);
            return true;
        }
    }

    /// <summary>
    /// Broadcasts a timed speed and stamina boost for the caster, using clamped duration and
    /// multiplier.
    /// </summary>
    public class ChopperWalkSpell : OnePieceSpell
    {
        private const int WalkFx = Fx.ChopperWalkCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                float seconds = Mathf.Clamp(Cfg.ChopperWalkSeconds.Value, 1f, 120f);
                float speed = Mathf.Clamp(Cfg.ChopperWalkSpeed.Value, 1.05f, 4f);
                // x is the net id, y is seconds and z is the speed multiplier, clamped to 1.05..4.
                Send(WalkFx, casterPawn.transform.position, new Quaternion(casterPawn.netId, seconds, speed, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Walk Point failed: " + e); }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            if (code != WalkFx) return false;
            Pawn pawn = Named(data.x);
            // Still returns true so the code counts as handled even when the pawn cannot be found.
            if (pawn == null) return true;
            // Speed and stamina are applied only on the client that owns the pawn, while the
            // gallop effect and sound play on every client.
            if (pawn.isLocalPlayer)
            {
                SpeedBoost.Apply(pawn, "ChopperWalk", data.z, data.y);
                StaminaBoost.Apply(pawn, data.y, "ChopperWalk");
            }
            Fx.ChopperGallop(pawn, data.y);
            Sound(position, false);
            return true;
        }
    }

    /// <summary>
    /// Turns the caster into a beast form for a clamped duration, with its scale and stomps driven
    /// by ChopperMonsterRunner.
    /// </summary>
    public class ChopperMonsterSpell : OnePieceSpell
    {
        private const int MonsterGrowFx = Fx.ChopperMonsterCode;
        private const int MonsterStompFx = Fx.ChopperStompCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                // Refunds instead of stacking while a runner already exists for the caster.
                if (ChopperMonsterRunner.For(casterPawn) != null) { Refund("Monster Point", "already in beast form"); return; }

                float seconds = Mathf.Clamp(Cfg.ChopperMonsterSeconds.Value, 2f, 120f);
                float scale = Mathf.Clamp(Cfg.ChopperMonsterScale.Value, 1.05f, 3f);
                ChopperMonsterRunner.Begin(this, casterPawn, NetworkcasterIdentity, seconds);
                // x is the net id, y is seconds and z is scale, and Play passes z and then y to
                // PawnScaleFx.Apply.
                Send(MonsterGrowFx, casterPawn.transform.position, new Quaternion(casterPawn.netId, seconds, scale, 0f));
                Plugin.Log.LogInfo($"Monster Point for {seconds:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Monster Point failed: " + e); }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            if (code == MonsterGrowFx)
            {
                Pawn pawn = Named(data.x);
                if (pawn != null) { PawnScaleFx.Apply(pawn, data.z, data.y); Fx.ChopperBeast(pawn, data.y); }
                Sound(position, false);
                return true;
            }
            // Stomp effects from this code play at the given position with data.x, and no sound.
            if (code == MonsterStompFx) { Fx.ChopperStomp(position, data.x); return true; }
            return false;
        }
    }
}
