using System;
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ------------------------------------------------------------------
    // Ron's cracked spells: Eat Slugs, Checkmate and the Deluminator.
    // ------------------------------------------------------------------

    // Eat Slugs. The spell may backfire on the caster; otherwise slugs fly from the wand
    // tip to whoever is under the crosshair and bite it a number of times once they
    // arrive. Nobody under the crosshair refunds the cast.
    public class RonBrokenSlugsSpell : Spell
    {
        private const int SlugsCode = Fx.RonBrokenSlugsCode;
        private const int BackfireCode = Fx.RonBrokenBackfireCode;

        public override bool IsInstantCast => true;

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
                // The backfire roll comes before any aiming, so a backfire is never refunded, even
                // with nobody under the crosshair. A chance of 0 never backfires.
                if (UnityEngine.Random.value < Mathf.Clamp01(Cfg.RonBrokenSlugsBackfireChance.Value))
                {
                    PawnHurtbox self = casterPawn.Hurtbox;
                    int damage = Mathf.Max(0, Cfg.RonBrokenSlugsBackfireDamage.Value);
                    // The backfire never kills: health is floored at 1, and nothing happens at 1
                    // or below. Example: 5 health and 10 damage leaves 1.
                    if (self != null && damage > 0 && self.Health > 1)
                        self.SvSetHealth(Mathf.Max(1, self.Health - damage));
                    float bundle = Mathf.Clamp(Cfg.RonBrokenSlugsBackfireSeconds.Value, 0.5f, 15f);
                    RpcPlayEffect((SpellEffectType)BackfireCode, casterPawn.transform.position,
                        new Quaternion(casterPawn.netId, bundle, 0f, 0f));
                    Plugin.Log.LogInfo("Eat Slugs backfired.");
                    return;
                }

                PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, dir,
                    Mathf.Clamp(Cfg.RonBrokenSlugsRange.Value, 3f, 60f), 0.6f);
                if (!hit.Found) { HermioneShared.Refund(this, "Eat Slugs", "nobody under the crosshair"); return; }

                int hits = Mathf.Clamp(Cfg.RonBrokenSlugsHits.Value, 1, 10);
                // The eating begins when the volley arrives, so the client needs the
                // volley's travel time to time its hits.
                Vector3 barrel = PokeAim.WandTip(this, out Vector3 tipAim) ? tipAim : origin;
                // The travel time assumes the volley flies at 16 m/s, so 8 m takes 0.5 s. Anything
                // past 48 m is capped at 3 s, and very close targets get 0.05 s.
                float travel = Mathf.Clamp(Vector3.Distance(barrel, hit.Point) / 16f, 0.05f, 3f);

                GameObject host = new GameObject("MOD_RonBrokenSlugs");
                host.AddComponent<RonBrokenSlugsRunner>().Init(NetworkcasterIdentity,
                    hit.Npc, hit.Player, hits, travel);
                RpcPlayEffect((SpellEffectType)SlugsCode, hit.Point,
                    new Quaternion(barrel.x, barrel.y, barrel.z, hits + Mathf.Floor(travel * 100f) * 100f));
            }
            catch (Exception ex) { Plugin.Log.LogError("Eat Slugs failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == SlugsCode)
            {
                float keep = rotation.w;
                float travel = Mathf.Floor(keep / 100f) / 100f;
                // This reverses the packing. 5004 gives floor(50.04) = 50, so travel is 0.5 s and
                // hits are 5004 − 5000 = 4.
                int hits = Mathf.RoundToInt(keep - Mathf.Floor(keep / 100f) * 100f);
                Vector3 barrel = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Fx.RonBrokenSlugs(barrel, position, hits, travel,
                    spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            if ((int)effectType == BackfireCode)
            {
                Fx.RonBrokenBackfire(HermioneShared.ById(rotation.x), rotation.y);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Eat Slugs' biting. One per cast, server side: it waits for the volley's travel, then
    // bites every quarter second. The first bite on a monster also holds it in place for a
    // while; a player is only damaged.
    internal class RonBrokenSlugsRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private NpcBehaviour npc;
        private PawnHurtbox player;
        private int left;
        private float next;
        private bool stuck;

        public void Init(NetworkIdentity caster, NpcBehaviour npc, PawnHurtbox player, int hits, float travel)
        {
            this.caster = caster;
            this.npc = npc;
            this.player = player;
            left = hits;
            // The first bite lands when the volley arrives, then one follows every 0.25 s.
            // Example: 4 hits with 0.5 s travel bite at 0.5, 0.75, 1.0 and 1.25 s.
            next = Time.time + travel;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        // round events reach this component directly, so a bite never outlives the round it
        // was cast in
        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            // This also ends the runner on a client.
            if (!NetworkServer.active || left <= 0) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            next = Time.time + 0.25f;
            // A hit is counted before the bite is tried, so a bite that throws still uses it up
            // and the runner always ends.
            left--;
            try
            {
                // Once the monster is dead or gone, the remaining bites go to the player target if
                // one was set.
                if (npc != null && !npc.IsKilled)
                {
                    HermioneShared.Hit(npc, Mathf.Max(0, Cfg.RonBrokenSlugsDamage.Value), Vector3.up, 0f, caster);
                    // The hold is applied once, after the first bite that leaves the monster
                    // alive. A hold of 0 s is allowed.
                    if (!stuck && !npc.IsKilled && !Combat.IsProtectedNpc(npc))
                    {
                        stuck = true;
                        NpcHold.Add(npc, "RonBrokenSlime", Mathf.Clamp(Cfg.RonBrokenSlugsStickSeconds.Value, 0f, 15f));
                    }
                }
                else if (player != null)
                {
                    Combat.Strike(new Combat.Victim { Player = player, Point = player.transform.position,
                        Root = player.transform }, caster, Vector3.up,
                        0, Mathf.Max(0, Cfg.RonBrokenSlugsPlayerDamage.Value), 0, 0f);
                }
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Eat Slugs: " + ex.Message); }
        }

        /// <summary>
        /// Unsubscribing here covers every way the runner ends, so the round events keep no
        /// destroyed runner.
        /// </summary>
        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    // Checkmate. A stone knight steps out in front of the caster and marches along the
    // flat aim, stopping short of walls and striking whatever it meets on the way.
    public class RonBrokenCheckmateSpell : Spell
    {
        private const int CheckmateCode = Fx.RonBrokenCheckmateCode;

        public override bool IsInstantCast => true;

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
                // The flat aim; with none, the caster's own facing.
                PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 horizontal);
                Vector3 dir = DomainHelpers.Flat(horizontal);
                // A nearly vertical aim flattens to almost nothing. Below 1 cm of length, the
                // caster's facing is used instead.
                if (dir.sqrMagnitude < 0.0001f) dir = DomainHelpers.Flat(casterPawn.transform.forward);
                dir.Normalize();

                Vector3 from = casterPawn.transform.position;
                Vector3 start = from + dir * 1.2f;

                // No room to step up into: refund instead of the knight standing in the wall.
                if (Combat.BlockedByWall(from + Vector3.up * 0.8f,
                        start + Vector3.up * 0.8f, casterPawn.transform))
                { HermioneShared.Refund(this, "Checkmate", "no room in front of you"); return; }

                float range = Mathf.Clamp(Cfg.RonBrokenCheckmateDistance.Value, 2f, 60f);
                // The march stops short of the first wall met at knee height.
                float travel = Combat.FreeDistance(start + Vector3.up * 0.8f, dir, range, 0.4f, casterPawn.transform);
                // Example: range 20 with a wall 6 m out marches 5.6 m. A wall 1 m out still gives
                // the 1 m minimum.
                float dist = Mathf.Max(1f, Mathf.Min(range, travel - 0.4f));
                float speed = Mathf.Clamp(Cfg.RonBrokenCheckmateSpeed.Value, 1f, 40f);

                GameObject host = new GameObject("MOD_RonBrokenKnight");
                host.AddComponent<RonBrokenKnightRunner>().Init(NetworkcasterIdentity,
                    start, dir, dist, speed);
                RpcPlayEffect((SpellEffectType)CheckmateCode, start,
                    new Quaternion(Quaternion.LookRotation(dir).eulerAngles.y, dist, speed, 0f));
            }
            catch (Exception ex) { Plugin.Log.LogError("Checkmate failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == CheckmateCode)
            {
                Fx.RonBrokenCheckmate(position, rotation.x, rotation.y, rotation.z,
                    spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // The knight itself: after its windup it marches, strikes whatever it meets (once
    // each), and is gone when the marched length is spent.
    internal class RonBrokenKnightRunner : MonoBehaviour
    {
        private const float Windup = 0.45f;

        private NetworkIdentity caster;
        private Vector3 start, dir;
        private float dist, speed, t;
        private readonly HashSet<UnityEngine.Object> struck = new HashSet<UnityEngine.Object>();

        public void Init(NetworkIdentity caster, Vector3 start, Vector3 dir, float dist, float speed)
        {
            this.caster = caster;
            this.start = start;
            this.dir = dir;
            this.dist = dist;
            this.speed = speed;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        // round events reach this component directly, so the knight never outlives the round
        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            if (t < Windup) return;
            // The knight stands still through the windup, then moves at speed until dist. Example:
            // 5 m at 10 m/s ends at 0.95 s.
            float travelled = Mathf.Min(dist, (t - Windup) * speed);
            Vector3 p = start + dir * travelled;
            try
            {
                // The settings are read every frame, so a change takes effect mid-march.
                float half = Mathf.Clamp(Cfg.RonBrokenCheckmateWidth.Value, 0.3f, 5f);
                foreach (Combat.Victim v in Combat.GatherCapsule(caster,
                             p + Vector3.up * 0.4f, p + Vector3.up * 1.6f, half))
                {
                    // The struck set gives each thing one hit per knight, though it stays in the
                    // capsule for many frames.
                    if (v.Key == null || !struck.Add(v.Key)) continue;
                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    // small upward bias so the bash reads as a bash, not a shove.
                    Vector3 push = dir + (v.Point - p).normalized * 0.4f + Vector3.up * 0.3f;
                    Combat.Strike(v, caster, push.normalized,
                        Mathf.Max(0, Cfg.RonBrokenCheckmateEnemyDamage.Value),
                        Mathf.Max(0, Cfg.RonBrokenCheckmatePlayerDamage.Value),
                        Mathf.Max(0, Cfg.RonBrokenCheckmatePropDamage.Value),
                        Mathf.Clamp(Cfg.RonBrokenCheckmateForce.Value, 0f, 60f));
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Checkmate failed: " + ex);
                // An error ends the knight, so it does not throw again every frame.
                Destroy(gameObject);
                return;
            }

            // On the frame the knight reaches dist, that last position is struck before the knight
            // is removed.
            if (travelled >= dist)
            {
                Plugin.Log.LogInfo($"Checkmate: the knight smashed {struck.Count} thing(s) over {dist:0.#}m.");
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    // The cracked lamp. The first cast pulls the light in and monsters lose track of the
    // caster for a while. Casting again while holding it lets the light go: it floats
    // along a route to the nearest chest, loot or the exit, and the recast's charge is
    // put back. With nowhere to go, the light stays in your hand.
    public class RonBrokenDeluminatorSpell : Spell
    {
        private const int DeluminateCode = Fx.RonBrokenDarkCode;
        private const int OrbCode = Fx.RonBrokenRouteCode;
        private const int OrbPointCode = Fx.RonBrokenRoutePointCode;

        /// <summary>
        /// Holding and the hook are static. That means one subscription serves every instance, and
        /// a caster counts as holding whichever instance cast.
        /// </summary>
        private static bool hooked;
        private readonly FreeRecast free = new FreeRecast();
        // Casters holding the light; cleared whenever a round starts or ends.
        private static readonly HashSet<Pawn> Holding = new HashSet<Pawn>();

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += Forget;
                RoundEvents.Ended += Forget;
            }
            base.Awake();
        }

        private static void Forget() { Holding.Clear(); }
        private static bool Has(Pawn p)
        {
            // Destroyed pawns compare equal to null, so they are pruned before the lookup.
            Holding.RemoveWhere(x => x == null);
            return p != null && Holding.Contains(p);
        }

        public override bool CanCast()
        {
            // On the server, a holder can recast under only these checks instead of base.CanCast.
            // Clients always use base.CanCast.
            if (NetworkServer.active && NetworkcasterIdentity != null &&
                Has(NetworkcasterIdentity.GetComponent<Pawn>()))
                return !isCasting && !IsOnCooldown && isInitialized;
            return base.CanCast();
        }

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            free.Restore(this);
        }

        public override void OnSpellActivate()
        {
            // Recast a lamp you are already carrying and the charge is put back.
            free.Save(this);
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Keep runs before Release whatever Release finds. With nowhere to go, the caster
                // stays in Holding and can recast again.
                if (Has(casterPawn)) { free.Keep(this); Release(); return; }   // catch: let go

                float dark = Mathf.Clamp(Cfg.RonBrokenDeluminatorDarkSeconds.Value, 0.5f, 60f);
                Holding.Add(casterPawn);
                RpcPlayEffect((SpellEffectType)DeluminateCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, dark, 0f, 0f));
                Plugin.Log.LogInfo($"Deluminator: light pulled in; monsters lose track for {dark:0}s.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Deluminator failed: " + ex); }
        }

        // Let go: the light sails to a chest, loot or the exit, in that order -- nowhere
        // to go, the lamp stays in your hand.
        private void Release()
        {
            Vector3 start = casterPawn.transform.position;
            float range = Mathf.Clamp(Cfg.RonBrokenDeluminatorSearchRange.Value, 5f, 300f);

            Vector3[] route = null;
            string aimed = null;
            YAPYAP.XilanhuaChest near = HermioneShared.NearestChest(start, range);
            if (near != null)
            {
                route = HermioneShared.Route(start, near.transform.position, 1.5f, 80);
                aimed = "a chest";
            }
            // A chest with no route falls through to loot, and loot with no route falls through to
            // the exit.
            if (route == null)
            {
                YAPYAP.ValuableObject loot = HermioneShared.NearestLoot(start, range);
                if (loot != null)
                {
                    route = HermioneShared.Route(start, loot.transform.position, 1.5f, 80);
                    aimed = "loot";
                }
            }
            // The exit counts only with a non-default outcome and a route of at least two points.
            if (route == null && ExitRoute.Find(NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : casterPawn.transform,
                    out Vector3[] toExit) != default(ExitRoute.Kind) &&
                toExit != null && toExit.Length > 1)
            {
                route = HermioneShared.Resample(toExit, 1.5f, 80);
                aimed = "the exit";
            }
            if (route == null)
            {
                Plugin.Log.LogInfo("Deluminator: nowhere for the light to go; it stays in your hand.");
                return;
            }

            // The caster leaves Holding only once a route exists.
            Holding.Remove(casterPawn);

            HermioneShared.SendRoute(this, OrbCode, OrbPointCode, HermioneShared.NewId(), route,
                Mathf.Clamp(Cfg.RonBrokenDeluminatorOrbSeconds.Value, 2f, 120f), 2);
            Plugin.Log.LogInfo("Deluminator: the light floats toward " + aimed + ".");
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            // The light pulled in: the holder is hidden on their own screen.
            if (code == DeluminateCode)
            {
                Pawn holder = HermioneShared.ById(rotation.x);
                // Only the holder's own client hides them, for the dark seconds.
                if (holder != null && holder.isLocalPlayer)
                    LocalHide.Add(holder, "RonBrokenDeluminator", rotation.y);
                Fx.RonBrokenDeluminate(holder, position, rotation.y,
                    spellData != null ? spellData.startEvent : default(EventReference));
                return;
            }
            // The loose light starts along its route.
            if (code == OrbCode)
            {
                // The fields arrive as floats and are rounded back to ints.
                HermioneRouteFx.Begin(Mathf.RoundToInt(rotation.x), Mathf.RoundToInt(rotation.y),
                    rotation.z, Mathf.RoundToInt(rotation.w));
                Fx.PlaySound(spellData != null ? spellData.startEvent : default(EventReference), position);
                return;
            }
            // A point of the loose light's route.
            if (code == OrbPointCode)
            {
                HermioneRouteFx.Point(Mathf.RoundToInt(rotation.x), Mathf.RoundToInt(rotation.y), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
