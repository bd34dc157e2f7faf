/*
 * Five plant spells run their gameplay on the server in OnSpellActivate and tell clients what to
 * draw through RpcPlayEffect with a custom effect code. Each class overrides the RPC's user code,
 * matches its own codes and passes any other code to the base. The RPC carries only a position and
 * a Quaternion, so the quaternion's four components are reused as packed numbers such as ids,
 * durations, radii, hit counts and positions, not as a rotation. Effects that last are driven by
 * server-side MonoBehaviour runners on their own GameObjects. These tick in Update, destroy
 * themselves when they expire or the server stops, and hook round start and end for cleanup. The
 * trap runner calls back into its spell to broadcast the snap, bite and wither phases.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Thorn Whip: instant spell. SERVER fires a virtual strip along the aim. RpcPlayEffect draws it.
    public class MimosaWhipSpell : Spell
    {
        /// <summary>
        /// The RPC override compares the incoming effect type against this code to tell the whip's
        /// effect apart from base effects.
        /// </summary>
        const int WhipEffect = Fx.MimosaWhipCode;

        public override bool IsInstantCast => true;
        protected override void Awake()
        {
            // spellData is loaded from SpellDataStore before base.Awake only when it is not
            // already assigned.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }
        // SERVER ONLY side.
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;
            try
            {
                Vector3 s, d;
                PokeAim.Get(casterPawn, out s, out d);
                float reach = Mathf.Clamp(Cfg.MimosaWhipReach.Value, 2f, 30f);
                // FreeDistance gives the clear distance along the aim, up to reach. travel is then
                // held between 1 and reach: with reach 12 and a wall at 4, travel is 4; with a
                // wall at 0.3, travel is still 1.
                float w = Combat.FreeDistance(s, d, reach, 0.2f, casterPawn.transform);
                float travel = Mathf.Max(1f, Mathf.Min(reach, w));
                Vector3 end = s + d * travel;

                float wide = Mathf.Clamp(Cfg.MimosaWhipWidth.Value, 0.2f, 3f);
                int hit = 0;
                // The capsule starts half a unit along the aim from s and runs to end, with wide
                // (clamped 0.2–3) as its size. It passes false where the Psycho Boost passes
                // Combat.BreakValuables.
                foreach (Combat.Victim v in Combat.GatherCapsule(this.NetworkcasterIdentity, s + d * 0.5f, end, wide, false))
                {
                    if (v.Npc != null)
                        v.Npc.CollisionHitThisFrame = false;
                    // Victims are pushed along the aim with a slight 0.2 upward lift. Each damage
                    // value is floored at 0, and the force is clamped to 0–40.
                    if (Combat.Strike(v, this.NetworkcasterIdentity, (d + Vector3.up * 0.2f).normalized,
                        Mathf.Max(0, Cfg.MimosaWhipEnemyDamage.Value), Mathf.Max(0, Cfg.MimosaWhipPlayerDamage.Value),
                        Mathf.Max(0, Cfg.MimosaWhipPropDamage.Value), Mathf.Clamp(Cfg.MimosaWhipForce.Value, 0f, 40f)))
                        hit++;
                }
                // The visual starts at the wand hand when WandTip finds it, otherwise at the aim
                // origin s.
                Vector3 hand; Vector3 tip = PokeAim.WandTip(this, out hand) ? hand : s;
                // The quaternion packs the start point in x, y, z and the hit count in w.
                RpcPlayEffect((SpellEffectType)WhipEffect, end,
                    new Quaternion(tip.x, tip.y, tip.z, hit));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Thorn Whip failed: " + e);
            }
        }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == WhipEffect)
            {
                Vector3 start = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Vector3 end = position;
                // w holds a whole-number hit count, so above 0.5 means at least one victim was
                // struck.
                bool connected = rotation.w > 0.5f;
                // Without spellData, a default EventReference is passed for the snap sound.
                EventReference snap = spellData != null ? spellData.impactEvent : default;

                Fx.MimosaWhip(start, end, connected, snap);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Plant Trap: a deferred spell, but it may MISS.
    public class MimosaTrapSpell : Spell
    {
        /// <summary>
        /// The runner sends these four codes for the trap's phases: bud planted, snap shut, each
        /// bite, and wither on removal.
        /// </summary>
        const int BudEffect = Fx.MimosaBudCode;
        const int SnapEffect = Fx.MimosaSnapCode;
        const int BiteEffect = Fx.MimosaBiteCode;
        const int GoneEffect = Fx.MimosaWitherCode;

        public override bool IsInstantCast => true;
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;
            try
            {
                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                float range = Mathf.Clamp(Cfg.MimosaTrapRange.Value, 3f, 80f);
                Combat.TargetHit th = Combat.CastForMonster(this.NetworkcasterIdentity, this.netIdentity,
                    origin, dir, range, 0.6f);

                // One id ties every effect of this trap together, so clients update the same plant
                // instance.
                int id = HermioneShared.NewId();
                // A live, unprotected NPC on the aim line is caught at once. This path sends no
                // bud effect, only the snap.
                if (th.Npc != null && !th.Npc.IsKilled && !Combat.IsProtectedNpc(th.Npc))
                {
                    // Aimed at someone: it snaps up on them, no wind-up (you already took the shot).
                    MimosaTrapRunner runner = new GameObject("MOD_MimosaTrap").AddComponent<MimosaTrapRunner>();
                    // A wait of 0 sets the deadline to now. Snap must follow at once to replace it
                    // with the hold time, or the next Update would destroy the runner.
                    runner.Init(this, this.NetworkcasterIdentity, id, th.Npc.transform.position, 0f);
                    runner.Snap(th.Npc);
                    return;
                }

                Vector3 spot; Vector3 ignore;
                // When no floor is found along the aim, the cast is refunded and nothing is
                // planted.
                if (!HermioneShared.AimFloor(this, casterPawn, range, out spot, out ignore))
                {
                    HermioneShared.Refund(this, "Plant Trap", "no floor to grow it on there");
                    return;
                }
                // The wait, clamped 1–300 seconds, is how long an unsprung trap stays armed.
                float wait = Mathf.Clamp(Cfg.MimosaTrapWaitSeconds.Value, 1f, 300f);
                new GameObject("MOD_MimosaTrap").AddComponent<MimosaTrapRunner>()
                    .Init(this, this.NetworkcasterIdentity, id, spot, wait);
                // The bud packs the id in x and the arming time in y.
                RpcPlayEffect((SpellEffectType)BudEffect, spot,
                    new Quaternion(id, wait, 0f, 0f));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Plant Trap failed: " + e);
            }
        }
        /// <summary>
        /// The server-side senders keep the id in x. Snap also carries the hold time in y, and the
        /// other slots stay zero.
        /// </summary>
        public void SvSnap(int id, Vector3 at, float hold)
        { RpcPlayEffect((SpellEffectType)SnapEffect, at, new Quaternion(id, hold, 0f, 0f)); }
        public void SvBite(int id, Vector3 at)
        { RpcPlayEffect((SpellEffectType)BiteEffect, at, new Quaternion(id, 0f, 0f, 0f)); }
        public void SvGone(int id, Vector3 at)
        { RpcPlayEffect((SpellEffectType)GoneEffect, at, new Quaternion(id, 0f, 0f, 0f)); }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            // The id travels as a float and is rounded back to an integer before it is used.
            int id = Mathf.RoundToInt(rotation.x);
            if (kind == BudEffect)
            {
                MimosaPlantFx.Bud(id, position, rotation.y);
                return;
            }
            if (kind == SnapEffect)
            {
                MimosaPlantFx.Snap(id, position, rotation.y);
                // The snap also plays the spell's impact sound at the trap, or a default
                // EventReference when spellData is missing.
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default, position);
                return;
            }
            if (kind == BiteEffect)
            {
                MimosaPlantFx.Bite(id);
                return;
            }
            if (kind == GoneEffect)
            {
                MimosaPlantFx.Wither(id);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Finds what the trap grabs, holds it, bites it, then lets it go.
    internal class MimosaTrapRunner : MonoBehaviour
    {
        MimosaTrapSpell spell;
        Mirror.NetworkIdentity caster;
        int id;
        Vector3 spot;
        float until;
        YAPYAP.NpcBehaviour prey;
        float nextBite;
        float nextLook;
        /// <summary>
        /// The key is unique per trap id, so holds from different traps on the same NPC are added
        /// and released separately.
        /// </summary>
        string key;

        public void Init(MimosaTrapSpell spell, Mirror.NetworkIdentity caster, int id, Vector3 spot, float wait)
        {
            this.spell = spell;
            this.caster = caster;
            this.id = id;
            this.spot = spot;
            key = "MimosaTrap" + id;
            // Before a snap, this is the arming deadline; Snap later reuses it as the end of the
            // hold.
            until = Time.time + wait;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }
        // Holds the prey for a while and starts the bites.
        public void Snap(YAPYAP.NpcBehaviour npc)
        {
            // The hold is clamped to 0.5–30 seconds and also becomes the trap's remaining
            // lifetime.
            float hold = Mathf.Clamp(Cfg.MimosaTrapHoldSeconds.Value, 0.5f, 30f);
            prey = npc;
            NpcHold.Add(npc, key, hold);
            until = Time.time + hold;
            // The first bite lands 0.3 seconds after the snap.
            nextBite = Time.time + 0.3f;
            // spot moves to the prey, so the wither effect sent from OnDestroy appears where the
            // catch happened.
            spot = npc.transform.position;
            if (spell != null)
                spell.SvSnap(id, spot, hold);
            Plugin.Log.LogInfo("Plant Trap: snapped up " + npc.name + ".");
        }
        void Stop()
        { if (this != null) UnityEngine.Object.Destroy(gameObject); }
        void Update()
        {
            // This one deadline check ends both an unsprung trap whose wait ran out and a trap
            // whose hold is over.
            if (!NetworkServer.active || Time.time > until)
            { UnityEngine.Object.Destroy(gameObject); return; }
            try
            {
                if (prey == null)
                {
                    if (Time.time < nextLook) return;
                    // The area scan runs at most five times a second, not every frame.
                    nextLook = Time.time + 0.2f;
                    float radius = Mathf.Clamp(Cfg.MimosaTrapTriggerRadius.Value, 0.5f, 6f);
                    // The broad query is centered 0.8 up with a radius 0.8 larger, then filtered
                    // exactly. With radius 2, an NPC 1.5 away on the flat and 1 up is caught; one
                    // 2.5 away on the flat is skipped.
                    foreach (YAPYAP.NpcBehaviour n in Combat.FindEnemies(spot + Vector3.up * 0.8f, radius + 0.8f))
                    {
                        if (n == null || n.IsKilled || Combat.IsProtectedNpc(n) || Combat.IsPlayerControlled(n))
                            continue;
                        if (MayuriKit.Flat(n.transform.position - spot).magnitude > radius) continue;
                        if (Mathf.Abs(n.transform.position.y - spot.y) > 2f) continue;
                        Snap(n);
                        // Only the first qualifying NPC is caught; a trap never holds more than
                        // one.
                        break;
                    }
                    return;
                }
                // A killed prey ends the trap early, and OnDestroy still releases the hold and
                // sends the wither effect.
                if (prey.IsKilled)
                { UnityEngine.Object.Destroy(gameObject); return; }
                // The bite is server only; the clients get a bite effect.
                if (Time.time >= nextBite)
                {
                    // The bite interval has a floor of 0.2 seconds, however low the config is set.
                    nextBite = Time.time + Mathf.Max(0.2f, Cfg.MimosaTrapBiteEvery.Value);
                    // Bites push straight up with zero force, so they deal damage while the hold
                    // keeps the prey in place.
                    HermioneShared.Hit(prey, Mathf.Max(0, Cfg.MimosaTrapBiteDamage.Value), Vector3.up, 0f, caster);
                    if (spell != null)
                        spell.SvBite(id, prey.CenterPosition);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Plant Trap failed: " + e);
                // After an exception the runner is removed, so it does not throw again every
                // frame.
                UnityEngine.Object.Destroy(gameObject);
            }
        }
        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // The hold is released with the same per-trap key it was added with.
            if (prey != null)
                NpcHold.Release(prey, key);
            // Any exception from sending the wither effect is swallowed, so OnDestroy still
            // completes.
            try
            { if (NetworkServer.active && spell != null) spell.SvGone(id, spot); }
            catch (Exception) { }
        }
    }

    // Healing Cloak: pick a teammate, they glow and heal until it runs out.
    public class MimosaCloakSpell : Spell
    {
        const int CloakEffect = Fx.MimosaCloakCode;

        public override bool IsInstantCast => true;
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;
            try
            {
                // When no teammate is aimed at within range (clamped 2–80), the cloak falls back
                // to the caster.
                Pawn target = HermioneShared.AimedTeammate(this, casterPawn,
                    Mathf.Clamp(Cfg.MimosaCloakRange.Value, 2f, 80f)) ?? casterPawn;
                float seconds = Mathf.Clamp(Cfg.MimosaCloakSeconds.Value, 1f, 120f);
                // Begin does nothing for a zero heal rate, but the glow effect below is still
                // sent.
                MimosaHealRunner.Begin(target, seconds, Mathf.Max(0, Cfg.MimosaCloakHealPerSecond.Value));
                // The target's netId goes in x and the duration in y; ById turns that float back
                // into a pawn on each client.
                RpcPlayEffect((SpellEffectType)CloakEffect, target.transform.position,
                    new Quaternion(target.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo("Healing Cloak on " + target.PlayerName + " for " + seconds.ToString("0") + "s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Healing Cloak failed: " + e);
            }
        }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == CloakEffect)
            {
                Fx.MimosaCloak(HermioneShared.ById(rotation.x), rotation.y);
                Fx.PlaySound(spellData != null ? spellData.startEvent : default, position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Ticks the cloak's healing once a second.
    internal class MimosaHealRunner : MonoBehaviour
    {
        Pawn pawn;
        float until;
        float next;
        int perSecond;
        int healed;
        /// <summary>
        /// This static map keeps one heal runner per pawn, so repeated cloaks merge instead of
        /// stacking.
        /// </summary>
        static readonly Dictionary<Pawn, MimosaHealRunner> Active = new Dictionary<Pawn, MimosaHealRunner>();

        public static void Begin(Pawn pawn, float seconds, int perSecond)
        {
            if (pawn == null || perSecond <= 0)
                return;
            MimosaHealRunner again;
            // The again != null test uses Unity's destroyed-object check. A stale entry counts as
            // absent, and the new runner overwrites it below.
            if (Active.TryGetValue(pawn, out again) && again != null)
            {
                // A second cloak on the same teammate simply lasts longer.
                again.until = Mathf.Max(again.until, Time.time + seconds);
                again.perSecond = Mathf.Max(again.perSecond, perSecond);
                return;
            }
            MimosaHealRunner runner = new GameObject("MOD_MimosaHeal").AddComponent<MimosaHealRunner>();
            runner.pawn = pawn;
            runner.until = Time.time + seconds;
            // The first heal lands one second after the cloak starts.
            runner.next = Time.time + 1f;
            runner.perSecond = perSecond;
            Active[pawn] = runner;
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }
        void Stop()
        { if (this != null) UnityEngine.Object.Destroy(gameObject); }
        void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time > until)
            { UnityEngine.Object.Destroy(gameObject); return; }
            if (Time.time < next) return;
            // The next tick is scheduled from now, so a late frame delays later ticks instead of
            // catching up.
            next = Time.time + 1f;
            // healed totals what HermioneShared.Heal reports, for the log when the runner ends.
            healed += HermioneShared.Heal(pawn, perSecond);
        }
        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            MimosaHealRunner still;
            // The map entry is removed only if it still points at this runner, so a replacement
            // runner stays registered.
            if (pawn != null && Active.TryGetValue(pawn, out still) && still == this)
                Active.Remove(pawn);
            if (healed > 0)
                Plugin.Log.LogInfo("Healing Cloak healed " + healed + ".");
        }
    }

    // Flower Guide: a trail of flowers to the nearest loot, the path is made on the host.
    public class MimosaGuideSpell : Spell
    {
        const int GuideEffect = Fx.MimosaRouteCode;
        const int FlowerEffect = Fx.MimosaRoutePointCode;

        public override bool IsInstantCast => true;
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;
            try
            {
                Vector3 from = casterPawn.transform.position;
                ValuableObject loot = HermioneShared.NearestLoot(from, Mathf.Clamp(Cfg.MimosaGuideRange.Value, 5f, 400f));
                // A route is only requested when loot was found. A missing loot or a null route
                // both lead to the refund below.
                Vector3[] route = loot != null
                    ? HermioneShared.Route(from, loot.transform.position, 1.2f, 90)
                    : null;
                if (route == null)
                {
                    HermioneShared.Refund(this, "Flower Guide", "no loot nearby to lead you to");
                    return;
                }
                // The route is sent under a fresh id, with its length clamped to 2–120 seconds.
                // SendRoute is given both effect codes: one for the route header and one for each
                // flower point.
                HermioneShared.SendRoute(this, GuideEffect, FlowerEffect, HermioneShared.NewId(), route,
                    Mathf.Clamp(Cfg.MimosaGuideSeconds.Value, 2f, 120f), 1);
                Plugin.Log.LogInfo("Flower Guide: leading to " + loot.name + " (" + route.Length + " flowers).");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Flower Guide failed: " + e);
            }
        }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            if (kind == GuideEffect)
            {
                // The header is unpacked from the quaternion as three rounded integers and one
                // float, then handed to HermioneRouteFx.
                HermioneRouteFx.Begin(Mathf.RoundToInt(rotation.x), Mathf.RoundToInt(rotation.y),
                    rotation.z, Mathf.RoundToInt(rotation.w));
                Fx.PlaySound(spellData != null ? spellData.startEvent : default, position);
                return;
            }
            if (kind == FlowerEffect)
            {
                // Each flower point arrives as its own RPC, with two rounded integers and its
                // position.
                HermioneRouteFx.Point(Mathf.RoundToInt(rotation.x), Mathf.RoundToInt(rotation.y), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Sanctuary: a plant ring that heals every player inside it until it runs out.
    public class MimosaSanctuarySpell : Spell
    {
        const int SanctuaryEffect = Fx.MimosaSanctuaryCode;

        public override bool IsInstantCast => true;
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;
            try
            {
                Vector3 at = casterPawn.transform.position;
                float radius = Mathf.Clamp(Cfg.MimosaSanctuaryRadius.Value, 1f, 30f);
                float seconds = Mathf.Clamp(Cfg.MimosaSanctuarySeconds.Value, 1f, 120f);
                new GameObject("MOD_MimosaSanctuary").AddComponent<MimosaSanctuaryRunner>()
                    .Init(at, radius, seconds, Mathf.Max(0, Cfg.MimosaSanctuaryHealPerSecond.Value));
                RpcPlayEffect((SpellEffectType)SanctuaryEffect, at,
                    new Quaternion(radius, seconds, 0f, 0f));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Sanctuary failed: " + e);
            }
        }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == SanctuaryEffect)
            {
                Fx.MimosaSanctuary(position, rotation.x, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.startEvent : default, position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
    /// <summary>
    /// Server-side runner that heals players inside a fixed ring once a second until its time runs
    /// out or a round starts or ends.
    /// </summary>
    internal class MimosaSanctuaryRunner : MonoBehaviour
    {
        Vector3 at;
        float radius;
        float until;
        float next;
        int perSecond;
        int healed;
        public void Init(Vector3 at, float radius, float seconds, int perSecond)
        {
            this.at = at; this.radius = radius; this.perSecond = perSecond;
            until = Time.time + seconds;
            next = Time.time + 1f;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }
        void Stop()
        { if (this != null) UnityEngine.Object.Destroy(gameObject); }
        void Update()
        {
            if (!NetworkServer.active || Time.time > until)
            { UnityEngine.Object.Destroy(gameObject); return; }
            if (Time.time < next) return;
            next = Time.time + 1f;
            // Each tick heals every living player within the flat radius and no more than 3 units
            // above or below. With radius 5, a player 4 away on the flat and 1 up is healed.
            foreach (Pawn pawn in ShadowHelpers.Players())
            {
                if (pawn == null || pawn.IsDead)
                    continue;
                Vector3 d = pawn.transform.position - at;
                if (Mathf.Abs(d.y) > 3f || MayuriKit.Flat(d).magnitude > radius)
                    continue;
                healed += HermioneShared.Heal(pawn, perSecond);
            }
        }
        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // The total is logged on every removal, even when it is zero.
            Plugin.Log.LogInfo("Sanctuary healed " + healed + " in all.");
        }
    }
}
