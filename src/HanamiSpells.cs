/*
 * Runs two host-side Hanami effects. A root runner walks along a line from a start point and
 * erupts a spear every 1.3 units once elapsed time reaches distance over speed, striking each
 * thing once and optionally pinning it. The domain spell casts instantly, spawns a field runner on
 * the host, and broadcasts the field's parameters packed into a quaternion. That runner drains
 * monsters and props once a second, heals the caster from the life actually lost, and tells
 * clients when it stops early. Both runners destroy themselves when a round starts or ends, or
 * when the host is no longer active.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using FMODUnity;
using YAPYAP;
using BepInEx.Logging;

namespace JujutsuWand
{
    // =====================================================================
    //  HANAMI

    internal class HanamiRootsRunner : MonoBehaviour
    {
        private Mirror.NetworkIdentity caster;
        private Transform casterRoot;
        private Vector3 start, fwd;
        private float length, speed;
        /// <summary>
        /// Seconds since the runner's first Update; a spear at distance d erupts once t reaches d /
        /// speed.
        /// </summary>
        private float t;
        /// <summary>
        /// Counts only strikes that Combat.Strike reported as landing; it is logged when the line
        /// finishes.
        /// </summary>
        private int hits;
        private const string PinKey = "HanamiRoot";

        /// <summary>
        /// Subscribes Stop to both round events, and OnDestroy undoes this, so a line still in
        /// flight is removed when a round starts or ends.
        /// </summary>
        public void Init(Mirror.NetworkIdentity caster,
                         Transform casterRoot, Vector3 start, Vector3 fwd,
                         float length, float speed)
        {
            this.caster = caster;
            this.casterRoot = casterRoot;
            this.start = start; this.fwd = fwd;
            this.length = length; this.speed = speed;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            // Uses Unity's overloaded null test, so a runner Unity already counts as destroyed is
            // skipped.
            if (this != null) Destroy(gameObject);
        }

        /// <summary>
        /// Distance of the next spear along fwd. It starts at 1.2 and grows by 1.3 per spear, so
        /// with length 5 the spears land at 1.2, 2.5 and 3.8.
        /// </summary>
        private float along = 1.2f;
        /// <summary>
        /// Every object struck by any spear of this line, so overlapping sweeps hit each thing only
        /// once.
        /// </summary>
        private HashSet<UnityEngine.Object> speared =
            new HashSet<UnityEngine.Object>();

        private void Update()
        {
            t += Time.deltaTime;
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }
            int spawnedThisFrame = 0;
            // Catches up on every spear whose time has come, at most ten per frame;
            // spawnedThisFrame only increments once both earlier tests pass. Example: speed 10
            // erupts spears at t = 0.12, 0.25 and 0.38 s.
            while (along <= length && t >= along / speed &&
                   spawnedThisFrame++ < 10)
            {
                Burst(HanamiRootsFx.FloorAt(start, fwd, along, casterRoot));
                along += 1.3f;
            }
            // Once the next spear would lie past length, the hit total is logged and the runner
            // removes itself.
            if (along > length)
            {
                Plugin.Log.LogInfo("Root Spears: " + hits + " thing(s) speared.");
                Destroy(gameObject);
            }
        }

        // A small sweep under each spear at the tip as it erupts. Each
        // thing is checked for a wall between the blast and itself, because
        // a vertical spear can surface on the far side of a wall and would
        // otherwise lift whatever that side belongs to.
        private void Burst(Vector3 floor)
        {
            try
            {
                float radius = Mathf.Clamp(Cfg.HanamiRootsRadius.Value,
                                           0.3f, 5f);
                float pin = Mathf.Clamp(Cfg.HanamiRootsPinSeconds.Value,
                                        0f, 10f);
                // The sweep is centred 0.9 above the floor point, with a radius clamped to 0.3–5.
                foreach (Combat.Victim v in Combat.GatherSphere(caster,
                             floor + Vector3.up * 0.9f, radius,
                             Combat.BreakValuables))
                {
                    UnityEngine.Object key = v.Key;
                    if (key == null) continue;
                    // The key is recorded before the wall test, so a thing a wall shields from one
                    // spear is also skipped by later spears.
                    if (!speared.Add(key)) continue;
                    if (Combat.BlockedByWall(floor + Vector3.up * 0.4f, v.Point,
                                             casterRoot, v.Root))
                        continue;

                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    // Pushes up and slightly forward; each damage setting is floored at zero.
                    if (Combat.Strike(v, caster,
                            (Vector3.up * 1.2f + fwd * 0.3f).normalized,
                            Mathf.Max(0, Cfg.HanamiRootsEnemyDamage.Value),
                            Mathf.Max(0, Cfg.HanamiRootsPlayerDamage.Value),
                            Mathf.Max(0, Cfg.HanamiRootsPropDamage.Value),
                            6f))
                        hits++;
                    // Living NPCs are pinned under PinKey for the clamped pin time; pin times of
                    // 0.05 s or less skip the pin.
                    if (v.Npc != null && pin > 0.05f && !v.Npc.IsKilled)
                        NpcHold.Add(v.Npc, PinKey, pin);
                }
            }
            catch (Exception e)
            {
                // An exception ends only this burst, and the runner continues with the next spear.
                Plugin.Log.LogError("Root Spears burst failed: " + e);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    /// <summary>
    /// Ceremonial Sea of Light. Cast on press: a field around the caster
    /// drains monsters and props in range and heals the caster.
    /// </summary>
    public class HanamiDomainSpell : Spell
    {
        /// <summary>
        /// A cast-id counter shared by all instances.
        /// </summary>
        private static int casts;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            // Registers the instance with MahitoSenderList.Hanami, which the field runner later
            // uses to send its end message.
            MahitoSenderList.Hanami.Add(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the host with a live caster pawn creates the field; clients only receive the
            // effect RPC.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float radius =
                    Mathf.Clamp(Cfg.HanamiDomainRadius.Value, 3f, 40f);
                float seconds =
                    Mathf.Clamp(Cfg.HanamiDomainSeconds.Value, 2f, 120f);
                Vector3 center = casterPawn.transform.position;
                // After reaching 8000000 the counter resets to 0, so the next id is 1. This keeps
                // ids below 2^24, where a float holds every integer exactly, which matters because
                // the id travels in a quaternion.
                int castId = ++casts;
                if (casts >= 8000000) casts = 0;

                GameObject go = new GameObject("MOD_HanamiDomain");
                go.AddComponent<HanamiDomainRunner>().Init(this, casterPawn,
                    NetworkcasterIdentity, center, radius, seconds, castId);
                // Besides the radius, y carries the seconds, z the caster's netId and w the cast
                // id.
                RpcPlayEffect((SpellEffectType)Fx.HanamiDomainCode, center,
                    new Quaternion(radius, seconds,
                        (float)casterPawn.netId, castId));

                Plugin.Log.LogInfo("Ceremonial Sea of Light: " +
                    radius.ToString("0") + "m for " +
                    seconds.ToString("0") + "s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Ceremonial Sea of Light failed: " + e);
            }
        }

        // The start event carries the field's radius in rotation.x.
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Plays the spell's customEvent sound at the field centre, for the start code only,
            // before Fx.HanamiHandle sees the event.
            if ((int)effectType == Fx.HanamiDomainCode)
            {
                Fx.PlaySound(spellData != null ? spellData.customEvent
                                               : default(EventReference),
                             position);
            }
            // Codes that Fx.HanamiHandle claims stop here; any other code falls through to the
            // base handler.
            if (Fx.HanamiHandle(this, (int)effectType, position, rotation))
                return;
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }

    internal class HanamiDomainRunner : MonoBehaviour
    {
        /// <summary>
        /// Ensures EndAll is subscribed to the round events only once, for all runners.
        /// </summary>
        private static bool hooked;
        /// <summary>
        /// Every live field, so a round change can end them all.
        /// </summary>
        private static readonly List<HanamiDomainRunner> Running =
            new List<HanamiDomainRunner>();

        private HanamiDomainSpell spell;
        private Pawn caster;
        private Mirror.NetworkIdentity casterId;
        private int castId;
        private Vector3 center;
        private float radius;
        private float until, next;
        /// <summary>
        /// early is cleared when the field ends on time, by a round change or off-host. It stays
        /// set when the caster dies, the spell is gone or a tick throws, and OnDestroy then sends
        /// the end message. flashed limits the heal flash to one per field.
        /// </summary>
        private bool early = true, flashed;
        private int drained, healed;

        public void Init(HanamiDomainSpell spell, Pawn caster,
                         Mirror.NetworkIdentity casterId,
                         Vector3 center, float radius, float duration,
                         int castId)
        {
            this.spell = spell; this.caster = caster;
            this.casterId = casterId;
            this.castId = castId;
            this.center = center; this.radius = radius;
            until = Time.time + duration;
            // First drain one second in.
            next = Time.time + 1f;
            Running.Add(this);
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
        }

        private static void EndAll()
        {
            // Clears early on every live runner first, so a round change removes fields without
            // sending an end message.
            foreach (HanamiDomainRunner r in Running.ToArray())
            {
                if (r == null) continue;
                r.early = false;
                Destroy(r.gameObject);
            }
        }

        private void Update()
        {
            // Host only.
            if (!NetworkServer.active)
            {
                early = false;
                Destroy(gameObject);
                return;
            }
            if (caster == null || caster.IsDead || spell == null)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time >= until)
            {
                early = false;
                Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            // next advances by exactly one second rather than from Time.time, so after a stall
            // each frame runs one catch-up tick. Example: with next at 5 and time at 7.3, ticks
            // fire on three successive frames as next moves to 6, 7 and 8.
            next += 1f;

            try
            {
                int lifeDrained = Mathf.Max(0, Cfg.HanamiDomainDrain.Value);
                int trueLife = 0;
                // The health each monster actually lost is read off its
                // hurtbox before and after the tick.
                foreach (NpcBehaviour npc in Combat.FindEnemies(center, radius))
                {
                    // Skips monsters that SasoriHelpers.Hittable rejects and monsters Combat
                    // treats as protected.
                    if (!SasoriHelpers.Hittable(npc)) continue;
                    if (Combat.IsProtectedNpc(npc)) continue;
                    NpcHurtbox hb =
                        npc.GetComponentInChildren<NpcHurtbox>(true);
                    // A monster without a hurtbox is still ticked but adds nothing to trueLife.
                    int healthBefore = hb != null ? hb.Health : 0;
                    SasoriHelpers.Tick(npc, lifeDrained, casterId, false, Vector3.up);
                    if (hb != null)
                    {
                        // The loss is clamped between zero and the health before the tick.
                        // Example: health 30 dropping to -5 counts as 30, not 35.
                        trueLife += Mathf.Clamp(
                            healthBefore - hb.Health, 0,
                            Mathf.Max(0, healthBefore));
                    }
                }

                // Props in range take damage too.
                int changedProps = 0;
                int propDamage = Mathf.Max(0, Cfg.HanamiDomainPropDrain.Value);
                if (propDamage > 0)
                {
                    foreach (Combat.Victim v in Combat.GatherSphere(casterId,
                                center + Vector3.up, radius, false))
                    {
                        // Each prop that is not yet destroyed takes the same damage, and each one
                        // adds 1 to the heal.
                        if (v.Prop == null || v.Prop.isDestroyed) continue;
                        Combat.DamageProp(v.Prop, propDamage, Vector3.zero,
                                          casterId);
                        changedProps++;
                    }
                }

                // Only monster life counts as drained; props only add to
                // the healing.
                drained += trueLife;

                // Example: 25 life lost at a share of 0.4 gives 10, plus 2 props makes 12; a
                // per-second cap of 8 then cuts it to 8.
                int gained = Mathf.RoundToInt(
                    trueLife * Mathf.Clamp(Cfg.HanamiDomainHealShare.Value,
                                           0f, 5f)) + changedProps;
                gained = Mathf.Min(gained,
                    Mathf.Max(0, Cfg.HanamiDomainMaxHealPerSecond.Value));
                if (gained > 0)
                {
                    // Quiet returns what the caster really gained. Only that amount is added to
                    // healed, and the first positive heal triggers the single flash.
                    int actual = SakuraHeal.Quiet(caster, gained);
                    if (actual > 0 && !flashed)
                    {
                        flashed = true;
                        SakuraHeal.Flash(caster);
                    }
                    healed += actual;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Ceremonial Sea of Light failed: " + e);
                // Destroys the field with early still set, so clients are told it ended.
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            Running.Remove(this);
            Plugin.Log.LogInfo("Ceremonial Sea of Light ended: " +
                               drained + " life drained, " + healed + " healed.");
            // Clients are only told when the field ends early.
            if (!early) return;
            // The end message carries the cast id in x, matching the w of the start event.
            MahitoSenderList.Hanami.Send(spell, Fx.HanamiDomainEndCode, Vector3.zero,
                new Quaternion(castId, 0f, 0f, 0f));
        }
    }
}
