/*
 * Runs Poison Needle Barrage. On the host, a cast finds monsters, players (only while friendly
 * fire is on) and breakable props inside an aim cone. It strikes each of them and hands the
 * monsters and players to a shared poison table, which deals damage every half second until each
 * timer runs out. SasoriHelpers holds the hit, sting, size and packing helpers used on both sides.
 * SasoriSpellBase routes effect RPCs: the poison code is shown directly, other codes go to the
 * subclass's OnEffect, and only codes it declines reach the base spell. The cone's range and angle
 * travel to clients packed into one float next to the aim direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class SasoriHelpers
    {
        /// <summary>
        /// A target counts only if it exists, is alive and active in the scene, and is not
        /// friendly. Unless friendly fire is on, it also must not be player-controlled.
        /// </summary>
        public static bool Hittable(NpcBehaviour npc)
        {
            return !(npc == null || npc.IsKilled || !npc.gameObject.activeInHierarchy)
                && !Combat.IsFriendlyNpc(npc)
                && (Cfg.FriendlyFire.Value || !Combat.IsPlayerControlled(npc));
        }

        /// <summary>
        /// Clears CollisionHitThisFrame before passing the hit on. A direction shorter than 0.01
        /// units is swapped for straight up, so a zero vector is never normalized.
        /// </summary>
        public static void Hit(NpcBehaviour npc, int damage, Vector3 dir, float force, NetworkIdentity caster)
        {
            if (npc == null || npc.IsKilled)
            {
                return;
            }

            npc.CollisionHitThisFrame = false;
            Combat.HitNpc(npc, damage, dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.up, force, caster);
        }

        // A small sting; without stun it skips the knockback of a full hit.
        public static void Tick(NpcBehaviour npc, int damage, NetworkIdentity caster, bool stun, Vector3 dir)
        {
            if (npc == null || npc.IsKilled || damage <= 0)
            {
                return;
            }

            if (stun)
            {
                Hit(npc, damage, dir, 2f, caster);
                return;
            }

            // OnHit gets only a 0.05 upward nudge, and the flag is set back to true once the hit
            // is through.
            npc.CollisionHitThisFrame = false;
            npc.OnHit(damage, Vector3.up * 0.05f, false, caster);
            npc.CollisionHitThisFrame = true;
        }

        // The player's own size, clamped to 0.2-3.0.
        public static float Scale(Pawn p)
        {
            // A missing pawn counts as size 1; a y scale of 5, for example, becomes 3.
            return p == null ? 1f : Mathf.Clamp(p.transform.lossyScale.y, 0.2f, 3f);
        }

        /// <summary>
        /// Range goes into the thousands and up, and angle into the last three digits, both in
        /// tenths: range 12.3 and angle 25 give 123 × 1000 + 250 = 123250. Clamping to 999 and 99.9
        /// keeps the angle part under 1000 and the largest result, 9990999, below 2^24, so a float
        /// holds it exactly.
        /// </summary>
        public static float Pack(float range, float angle)
        {
            return Mathf.Round(Mathf.Clamp(range, 0f, 999f) * 10f) * 1000f + Mathf.Round(Mathf.Clamp(angle, 0f, 99.9f) * 10f);
        }

        /// <summary>
        /// Reverses Pack: 123250 floors to 123 thousands, giving range 12.3, and the remaining 250
        /// gives angle 25. Rounding first removes small float drift before the digits are split.
        /// </summary>
        public static void Unpack(float packed, out float range, out float angle)
        {
            float whole = Mathf.Round(packed);
            range = Mathf.Floor(whole / 1000f) / 10f;
            angle = (whole - Mathf.Floor(whole / 1000f) * 1000f) / 10f;
        }
    }

    /// <summary>
    /// Shared base for the Sasori spells. They cast instantly, spell data is looked up when the
    /// component has none, and effect RPCs are routed through OnEffect.
    /// </summary>
    public abstract class SasoriSpellBase : Spell
    {
        protected const int NeedlesCode = 10401;
        protected const int PoisonCode = 10402;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // Runs before base.Awake, so spellData is already set when the base runs.
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }

            base.Awake();
        }

        /// <summary>
        /// Packs the target id, remaining seconds and kind (0 monster, 1 player) into the
        /// quaternion. The handler reads x back as the id and y as the duration.
        /// </summary>
        public void SvPoisoned(uint targetId, Vector3 at, float seconds, int kind)
        {
            RpcPlayEffect((SpellEffectType)PoisonCode, at,
                new Quaternion(targetId, seconds, kind, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // The poison code is handled here for every subclass; any other code goes to OnEffect
            // first.
            int code = (int)effectType;
            if (code == PoisonCode)
            {
                Fx.SasoriPoisoned((uint)Mathf.RoundToInt(rotation.x), position, rotation.y);
                return;
            }

            // An exception from OnEffect is logged and ends handling, so the base effect does not
            // play either. The base only runs when OnEffect returns false.
            try
            {
                if (OnEffect(code, position, rotation))
                {
                    return;
                }
            }
            catch (Exception exception)
            {
                Plugin.Log.LogWarning("Sasori Wand effect failed: " + exception.Message);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }

        /// <summary>
        /// Returns true when the code is one the subclass plays itself.
        /// </summary>
        protected abstract bool OnEffect(int code, Vector3 position, Quaternion rotation);
    }

    // The sting side of Poison Needle Barrage. One shared component keeps a
    // table keyed by net id, so a target is poisoned once no matter how many
    // casters hit it; a second cast refreshes it.
    internal class SasoriPoison : MonoBehaviour
    {
        /// <summary>
        /// One poisoned target, with either Npc or Player set. Until is when the poison ends, Carry
        /// is fractional damage not yet dealt, ShownUntil is the end time last sent to clients, and
        /// Dealt is the running total.
        /// </summary>
        private class Entry
        {
            public NpcBehaviour Npc;
            public Pawn Player;
            public uint Id;
            public NetworkIdentity Caster;
            public float Until;
            public float Dps;
            public float Carry;
            public float ShownUntil;
            public int Dealt;
        }

        /// <summary>
        /// Seconds between damage ticks.
        /// </summary>
        private const float Tick = 0.5f;
        private static SasoriPoison instance;
        /// <summary>
        /// Static, so the round handlers are added only once, even if the shared object is
        /// destroyed and rebuilt.
        /// </summary>
        private static bool listening;

        private readonly Dictionary<uint, Entry> entries = new Dictionary<uint, Entry>();
        /// <summary>
        /// Keys to remove are gathered during the loop, because the dictionary cannot change while
        /// it is being enumerated.
        /// </summary>
        private readonly List<uint> scratch = new List<uint>();
        private float next;

        /// <summary>
        /// Created on first use and kept across scene loads. Both round start and round end empty
        /// the table.
        /// </summary>
        private static SasoriPoison Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("MOD_SasoriPoison").AddComponent<SasoriPoison>();
                    DontDestroyOnLoad(instance.gameObject);
                }

                if (!listening)
                {
                    listening = true;
                    RoundEvents.Started += ClearAll;
                    RoundEvents.Ended += ClearAll;
                }

                return instance;
            }
        }

        public static void OnNpc(SasoriSpellBase spell, NpcBehaviour npc, float seconds, float dps, NetworkIdentity caster)
        {
            // Only the host records poison. Zero or negative seconds or damage rate add nothing.
            if (!NetworkServer.active || npc == null || npc.IsKilled || npc.netIdentity == null
                || seconds <= 0f || dps <= 0f)
            {
                return;
            }

            Add(spell, npc.netId, npc, null, npc.CenterPosition, seconds, dps, caster, 0);
        }

        public static void OnPlayer(SasoriSpellBase spell, Pawn player, float seconds, float dps, NetworkIdentity caster)
        {
            // Players are only poisoned while friendly fire is on, and they need a hurtbox to take
            // the ticks.
            if (!NetworkServer.active || player == null || player.IsDead || player.Hurtbox == null
                || !Cfg.FriendlyFire.Value || seconds <= 0f || dps <= 0f)
            {
                return;
            }

            // Kind 1 marks a player; the effect sits one unit above the feet.
            Add(spell, player.netId, null, player,
                player.transform.position + Vector3.up, seconds, dps, caster, 1);
        }

        private static void Add(SasoriSpellBase spell, uint id, NpcBehaviour npc, Pawn player,
            Vector3 at, float seconds, float dps, NetworkIdentity caster, int kind)
        {
            SasoriPoison shared = Instance;
            float end = Time.time + seconds;
            // Monster or player references are stored only when the id is first seen; later casts
            // reuse them.
            Entry entry;
            if (!shared.entries.TryGetValue(id, out entry))
            {
                entry = new Entry { Npc = npc, Player = player, Id = id };
                shared.entries[id] = entry;
            }

            // Overlapping casts never shorten the poison or lower its rate. The latest caster is
            // the one credited for the ticks that follow.
            entry.Until = Mathf.Max(entry.Until, end);
            entry.Dps = Mathf.Max(entry.Dps, dps);
            entry.Caster = caster;

            // An overlapping cast only shows the effect again once it extends
            // the poison by more than 0.75 s.
            if (spell != null && entry.Until > entry.ShownUntil + 0.75f)
            {
                // Example: 4 s cast at t = 10 gives Until 14 and is shown. Another 4 s at t = 10.5
                // gives 14.5, which is not past 14 + 0.75, so no new effect is sent.
                entry.ShownUntil = entry.Until;
                spell.SvPoisoned(id, at, entry.Until - Time.time, kind);
            }
        }

        /// <summary>
        /// Also serves as the round start and end handler. Does nothing before the shared object
        /// exists.
        /// </summary>
        public static void ClearAll()
        {
            if (instance == null)
            {
                return;
            }

            instance.entries.Clear();
        }

        private void Update()
        {
            // The clients only show the effect; the host owns the damage.
            if (!NetworkServer.active)
            {
                entries.Clear();
                return;
            }

            // Runs at most once per tick, and the timer only advances while there are entries.
            if (Time.time < next || entries.Count == 0)
            {
                return;
            }

            next = Time.time + Tick;
            scratch.Clear();
            foreach (KeyValuePair<uint, Entry> pair in entries)
            {
                Entry entry = pair.Value;
                try
                {
                    // An entry ends when its time is up or its target is gone, killed or dead. A
                    // player entry also ends when the hurtbox is gone or friendly fire has been
                    // turned off.
                    if (Time.time >= entry.Until || (entry.Npc == null && entry.Player == null)
                        || (entry.Npc != null && entry.Npc.IsKilled)
                        || (entry.Player != null && (entry.Player.IsDead || entry.Player.Hurtbox == null || !Cfg.FriendlyFire.Value)))
                    {
                        scratch.Add(pair.Key);
                        continue;
                    }

                    // Carries the fraction so a low damage rate is not rounded away.
                    entry.Carry += entry.Dps * Tick;
                    // At 1 damage per second each tick adds 0.5: the first tick deals nothing, the
                    // second deals 1 and leaves a carry of 0.
                    int amount = Mathf.FloorToInt(entry.Carry);
                    if (amount <= 0)
                    {
                        continue;
                    }

                    entry.Carry -= amount;
                    entry.Dealt += amount;
                    if (entry.Npc != null)
                    {
                        // Monsters get the light sting without stun, so poison ticks add no
                        // knockback.
                        SasoriHelpers.Tick(entry.Npc, amount, entry.Caster, false, Vector3.up);
                    }
                    else
                    {
                        Combat.HitPlayer(entry.Player.Hurtbox, amount, 0f, Vector3.up, entry.Caster, false);
                    }
                }
                catch (Exception exception)
                {
                    Plugin.Log.LogWarning("Sasori poison: " + exception.Message);
                    // A target that throws is dropped rather than retried every tick.
                    scratch.Add(pair.Key);
                }
            }

            foreach (uint id in scratch)
            {
                entries.Remove(id);
            }
        }

        private void OnDestroy()
        {
            // Clears the static only if it still points here, so Instance builds a fresh object
            // next time.
            if (instance == this)
            {
                instance = null;
            }
        }
    }

    public class SasoriNeedlesSpell : SasoriSpellBase
    {
        /// <summary>
        /// Host only. One barrage hits monsters, then players when friendly fire is on, then props,
        /// each filtered by the cone and a wall check. Last, it sends one effect RPC carrying the
        /// aim and the packed cone.
        /// </summary>
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                Vector3 origin;
                Vector3 direction;
                PokeAim.Get(casterPawn, out origin, out direction);

                NetworkIdentity caster = NetworkcasterIdentity;
                Transform ignore = casterPawn.transform;
                // Range scales with caster size, limited to half to double: a 10 m setting on a
                // caster of scale 1.5 reaches 15 m.
                float range = Mathf.Clamp(Cfg.SasoriNeedlesRange.Value, 2f, 60f)
                    * Mathf.Clamp(SasoriHelpers.Scale(casterPawn), 0.5f, 2f);
                float angle = Mathf.Clamp(Cfg.SasoriNeedlesConeAngle.Value, 3f, 80f);
                float seconds = Mathf.Clamp(Cfg.SasoriPoisonSeconds.Value, 0f, 60f);
                int enemies = 0;
                int players = 0;
                int props = 0;

                // The search radius is 2 units wider than the cone range, more than the 0.7
                // allowance InCone gives monsters.
                foreach (NpcBehaviour npc in Combat.FindEnemies(origin, range + 2f))
                {
                    if (!SasoriHelpers.Hittable(npc) || !InCone(origin, direction, range, angle,
                        npc.CenterPosition, 0.7f) || Combat.BlockedByWall(origin, npc.CenterPosition, ignore, npc.transform))
                    {
                        continue;
                    }

                    // Knockback points away from the caster on the flat plane. A target directly
                    // above or below falls back to the aim direction.
                    Vector3 away = DomainHelpers.Flat(npc.CenterPosition - origin);
                    SasoriHelpers.Hit(npc, Mathf.Max(0, Cfg.SasoriNeedlesEnemyDamage.Value),
                        away.sqrMagnitude > 0.0001f ? away.normalized : direction, 2f, caster);
                    SasoriPoison.OnNpc(this, npc, seconds, Mathf.Max(0f, Cfg.SasoriPoisonEnemyDps.Value), caster);
                    enemies++;
                }

                if (Cfg.FriendlyFire.Value)
                {
                    foreach (Pawn player in ShadowHelpers.Players())
                    {
                        if (player == null || player == casterPawn || player.IsDead || player.Hurtbox == null)
                        {
                            continue;
                        }

                        // Chest height grows with the target's own size.
                        Vector3 chest = player.transform.position + Vector3.up * 1f * SasoriHelpers.Scale(player);
                        if (!InCone(origin, direction, range, angle, chest, 0.4f)
                            || Combat.BlockedByWall(origin, chest, ignore, player.transform))
                        {
                            continue;
                        }

                        // Direct needle damage can be 0 while the poison still applies.
                        int direct = Mathf.Max(0, Cfg.SasoriNeedlesPlayerDamage.Value);
                        if (direct > 0)
                        {
                            Combat.HitPlayer(player.Hurtbox, direct, 2f, direction, caster, false);
                        }

                        SasoriPoison.OnPlayer(this, player, seconds,
                            Mathf.Max(0f, Cfg.SasoriPoisonPlayerDps.Value), caster);
                        players++;
                    }
                }

                // Props are only searched when prop damage is above 0.
                int prop = Mathf.Max(0, Cfg.SasoriNeedlesPropDamage.Value);
                if (prop > 0)
                {
                    foreach (Combat.Victim victim in Combat.GatherSphere(caster, origin, range + 0.5f, Combat.BreakValuables))
                    {
                        if (victim.Prop == null || victim.Prop.isDestroyed
                            || !InCone(origin, direction, range, angle, victim.Point, 0.3f)
                            || Combat.BlockedByWall(origin, victim.Point, ignore, victim.Root))
                        {
                            continue;
                        }

                        // Only strikes that report success are counted.
                        if (Combat.Strike(victim, caster, direction, 0, 0, prop, 3f))
                        {
                            props++;
                        }
                    }
                }

                // Aim goes in x, y and z, and the packed range and angle go in w, which OnEffect
                // decodes on each client.
                RpcPlayEffect((SpellEffectType)NeedlesCode, origin,
                    new Quaternion(direction.x, direction.y, direction.z, SasoriHelpers.Pack(range, angle)));
                Plugin.Log.LogInfo("Poison Needle Barrage hit " + enemies + " monster(s), " + players
                    + " player(s) and " + props + " object(s).");
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError("Poison Needle Barrage failed: " + exception);
            }
        }

        /// <summary>
        /// A point counts when it lies within range plus its size and its angle from the aim is at
        /// most the cone angle plus the angle its size covers. Example: size 0.7 at 7 m adds
        /// atan(0.1), about 5.7°. Distances under 0.5 are treated as 0.5, and a point almost on the
        /// origin is always inside.
        /// </summary>
        private static bool InCone(Vector3 origin, Vector3 dir, float range, float angle, Vector3 point, float size)
        {
            Vector3 to = point - origin;
            float far = to.magnitude;
            if (far > range + size || far < 0.001f)
            {
                return far < 0.001f;
            }

            float slack = Mathf.Atan2(size, Mathf.Max(0.5f, far)) * Mathf.Rad2Deg;
            return Vector3.Angle(dir, to) <= angle + slack;
        }

        protected override bool OnEffect(int code, Vector3 position, Quaternion rotation)
        {
            if (code != NeedlesCode)
            {
                return false;
            }

            // Null when no caster identity is set on this client.
            Pawn caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            float range;
            float angle;
            SasoriHelpers.Unpack(rotation.w, out range, out angle);
            Fx.SasoriNeedles(caster, position, new Vector3(rotation.x, rotation.y, rotation.z),
                range, angle, spellData != null ? spellData.impactEvent : default(EventReference));
            return true;
        }
    }
}
