using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.VFX;
using YAPYAP;
using System.Reflection.Emit;

namespace JujutsuWand
{
    /// <summary>
    /// Server-side driver for one healing-summon cast. It shields each covered player, heals them
    /// in quarter-second steps and destroys itself once nobody is still covered.
    /// </summary>
    internal class SakuraSlugRunner : MonoBehaviour
    {
        private class Covered
        {
            public Pawn Pawn;
            public uint Id;
            public float Acc;
            public bool Flashed;
            public bool Done;
        }
        /// <summary>
        /// All healing is paid in whole points. With perSecond 3, each tick adds 0.75 to Acc, so a
        /// player gains 0, 1, 1, 1 points over the first four ticks.
        /// </summary>
        private const float Tick = 0.25f;
        /// <summary>
        /// A player who is already full stays shielded for at least this many seconds after the
        /// cast before being released.
        /// </summary>
        private const float MinCover = 2f;
        private static int nextId;
        private static int runners;
        /// <summary>
        /// Counts how many live runners cover each netId, shared across all runners. SvUncover is
        /// sent only when the count for a player reaches zero, so overlapping casts do not drop
        /// each other's cover effect.
        /// </summary>
        private static readonly Dictionary<uint, int> Covers = new Dictionary<uint, int>();
        private readonly List<Covered> covered = new List<Covered>();
        private SakuraSlugHealSpell spell;
        private string key;
        private float start;
        private float until;
        private float perSecond;
        private float nextTick;
        private int healed;
        public static void Begin(SakuraSlugHealSpell spell, List<Pawn> players, float perSecond, float maxSeconds)
        {
            // With no runner alive, any leftover counts are stale, so the table is reset before
            // the first new runner adds to it.
            if (runners == 0)
            {
                Covers.Clear();
            }
            runners++;
            SakuraSlugRunner runner = new GameObject("MOD_SakuraSlugRunner").AddComponent<SakuraSlugRunner>();
            runner.spell = spell;
            // Each runner uses its own shield key, so removing this runner's shield leaves shields
            // from other casts on the same player in place.
            runner.key = "SakuraSlug#" + (++nextId);
            runner.start = Time.time;
            runner.until = Time.time + maxSeconds;
            runner.perSecond = perSecond;
            runner.nextTick = Time.time + Tick;
            foreach (Pawn player in players)
            {
                // The shield is given one second more than the runner can live. The runner removes
                // it explicitly in Uncover, so it does not lapse before the timeout tick.
                PlayerShield.Add(player, runner.key, maxSeconds + 1f);
                runner.covered.Add(new Covered { Pawn = player, Id = player.netId });
                int count;
                Covers[player.netId] = (Covers.TryGetValue(player.netId, out count) ? count : 0) + 1;
                spell.SvCover(player, maxSeconds);
            }
        }
        private void Update()
        {
            // Only the server heals. If the server stops, the runner removes itself, and OnDestroy
            // then skips the network cleanup.
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < nextTick)
            {
                return;
            }
            // The next tick is advanced from its last due time, not from now. After a long frame,
            // the missed ticks run on the following frames instead of being lost.
            nextTick += Tick;
            bool alive = false;
            bool timedOut = Time.time >= until;
            foreach (Covered c in covered)
            {
                if (c.Done)
                {
                    continue;
                }
                try
                {
                    if (c.Pawn == null || c.Pawn.IsDead || timedOut)
                    {
                        Uncover(c);
                        continue;
                    }
                    // Acc only grows while the player is below full, so a full player builds up no
                    // stored healing.
                    if (!SakuraHeal.Full(c.Pawn))
                    {
                        c.Acc += perSecond * Tick;
                        int point = Mathf.FloorToInt(c.Acc);
                        if (point > 0)
                        {
                            // The fraction below one point is kept for the next tick.
                            c.Acc -= point;
                            // The heal flash plays once per player per cast, on that player's
                            // first actual heal.
                            if (!c.Flashed)
                            {
                                c.Flashed = true;
                                SakuraHeal.Flash(c.Pawn);
                            }
                            healed += SakuraHeal.Quiet(c.Pawn, point);
                        }
                    }
                    // This is checked again after healing, so a player topped up this tick can be
                    // released on the same tick once MinCover has passed.
                    if (SakuraHeal.Full(c.Pawn) && Time.time - start >= MinCover)
                    {
                        Uncover(c);
                        continue;
                    }
                    // One player still being healed keeps the whole runner alive.
                    alive = true;
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning("Slug Heal: " + ex.Message);
                    // A failing player is released rather than retried, so one bad pawn cannot
                    // stop the loop for the others.
                    Uncover(c);
                }
            }
            if (!alive)
            {
                Destroy(gameObject);
            }
        }
        private void Uncover(Covered c)
        {
            // Done makes release idempotent. Update, the catch block and OnDestroy can all reach
            // the same entry, but each entry lowers the shared count only once.
            if (c.Done)
            {
                return;
            }
            c.Done = true;
            try
            {
                if (c.Pawn != null)
                {
                    PlayerShield.Remove(c.Pawn, key);
                }
                int count;
                // A missing entry is treated as a count of one. That way it still falls through to
                // removal and sends the uncover effect.
                int remaining = (Covers.TryGetValue(c.Id, out count) ? count : 1) - 1;
                if (remaining > 0)
                {
                    Covers[c.Id] = remaining;
                }
                else
                {
                    Covers.Remove(c.Id);
                    if (spell != null)
                    {
                        // If the pawn is gone, the uncover effect is sent for the stored netId at
                        // the origin.
                        spell.SvUncover(c.Id, c.Pawn != null ? c.Pawn.transform.position : Vector3.zero);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void OnDestroy()
        {
            if (NetworkServer.active)
            {
                // Releases any players still covered when the runner is destroyed early, such as
                // on timeout or scene unload, so counts and shields are not left behind.
                foreach (Covered c in covered)
                {
                    Uncover(c);
                }
            }
            // Clamped so an extra destroy cannot drive the count negative. A negative count would
            // stop Begin from ever clearing Covers.
            runners = Mathf.Max(0, runners - 1);
            Plugin.Log.LogInfo("Slug Heal over (healed " + healed + " in all).");
        }
    }
    public class SakuraHundredSealSpell : Spell
    {
        public override bool IsInstantCast
        {
            get
            {
                return true;
            }
        }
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
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                float duration = Mathf.Clamp(Cfg.HundredSealDuration.Value, 1f, 600f);
                SakuraSealRunner.Begin(casterPawn, duration, Mathf.Max(1, Cfg.HundredSealHealthPerTick.Value), Mathf.Clamp(Cfg.HundredSealTickSeconds.Value, 0.1f, 10f));
                // The quaternion only carries data: x is the duration and y is the speed
                // multiplier. Both are read back on each client.
                RpcPlayEffect((SpellEffectType)8407, casterPawn.transform.position, new Quaternion(duration, Mathf.Clamp(Cfg.HundredSealSpeed.Value, 1f, 5f), 0f, 0f));
                Plugin.Log.LogInfo("Strength of a Hundred Seal for " + duration.ToString("0") + "s.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Strength of a Hundred Seal failed: " + ex);
            }
        }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Effect code 8407 is handled here and never reaches the base handler.
            if ((int)effectType == 8407)
            {
                Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                if (pawn != null)
                {
                    // Speed and stamina boosts act only on the owning client's own pawn. The
                    // visual plays for everyone.
                    if (pawn.isLocalPlayer)
                    {
                        SpeedBoost.Apply(pawn, "SakuraSeal", rotation.y, rotation.x);
                        StaminaBoost.Apply(pawn, rotation.x);
                    }
                    Fx.SakuraSeal(pawn, rotation.x);
                }
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
    internal class SakuraSealRunner : MonoBehaviour
    {
        /// <summary>
        /// There is at most one seal runner per pawn. Later casts extend the running one instead of
        /// stacking regeneration.
        /// </summary>
        private static readonly Dictionary<Pawn, SakuraSealRunner> Active = new Dictionary<Pawn, SakuraSealRunner>();
        private Pawn pawn;
        private float until;
        private int perTick;
        private float tick;
        private float next;
        private int healed;
        public static void Begin(Pawn pawn, float duration, int perTick, float tick)
        {
            SakuraSealRunner running;
            if (Active.TryGetValue(pawn, out running) && running != null)
            {
                // A recast only pushes the end time later. The heal amount and tick interval stay
                // those of the first cast, and no new flash plays.
                running.until = Mathf.Max(running.until, Time.time + duration);
                return;
            }
            SakuraSealRunner runner = new GameObject("MOD_SakuraSealRunner").AddComponent<SakuraSealRunner>();
            runner.pawn = pawn;
            runner.until = Time.time + duration;
            runner.perTick = perTick;
            runner.tick = tick;
            runner.next = Time.time + tick;
            Active[pawn] = runner;
            SakuraHeal.Flash(pawn);
        }
        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next)
            {
                return;
            }
            // This advances from the last due time, like the slug runner, so ticks missed during a
            // long frame are caught up.
            next += tick;
            healed += SakuraHeal.Quiet(pawn, perTick);
        }
        private void OnDestroy()
        {
            SakuraSealRunner running;
            // The table entry is removed only if it still points to this runner, so a newer runner
            // for the same pawn is not dropped.
            if (pawn != null && Active.TryGetValue(pawn, out running) && running == this)
            {
                Active.Remove(pawn);
            }
            Plugin.Log.LogInfo("Strength of a Hundred Seal over (regenerated " + healed + ").");
        }
    }
    internal static class SasoriHelpers
    {
        public static bool Hittable(NpcBehaviour npc)
        {
            // Players are only hit when friendly fire is on. NPCs judged friendly are never hit.
            return npc != null && !npc.IsKilled && npc.gameObject.activeInHierarchy && !Combat.IsFriendlyNpc(npc) && (Cfg.FriendlyFire.Value || !Combat.IsPlayerControlled(npc));
        }
        public static void Hit(NpcBehaviour npc, int damage, Vector3 dir, float force, NetworkIdentity caster)
        {
            if (npc == null || npc.IsKilled)
            {
                return;
            }
            // The flag is cleared before the hit is sent.
            npc.CollisionHitThisFrame = false;
            // A near-zero direction would normalize badly, so straight up is used instead.
            Combat.HitNpc(npc, damage, dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.up, force, caster);
        }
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
            // A plain poison tick uses a tiny upward push, and the flag is set again once the hit
            // is sent.
            npc.CollisionHitThisFrame = false;
            npc.OnHit(damage, Vector3.up * 0.05f, false, caster);
            npc.CollisionHitThisFrame = true;
        }
        public static float Scale(Pawn p)
        {
            return p != null ? Mathf.Clamp(p.transform.lossyScale.y, 0.2f, 3f) : 1f;
        }
        /// <summary>
        /// Packs range and angle at one decimal each into one float: range 12.5 and angle 30 give
        /// 125 × 1000 + 300 = 125300. Angle is capped at 99.9 so its part stays below 1000. The
        /// largest value, about 9,990,999, is under 2^24, so a float holds it exactly.
        /// </summary>
        public static float Pack(float range, float angle)
        {
            return Mathf.Round(Mathf.Clamp(range, 0f, 999f) * 10f) * 1000f + Mathf.Round(Mathf.Clamp(angle, 0f, 99.9f) * 10f);
        }
        public static void Unpack(float packed, out float range, out float angle)
        {
            // Rounding first removes float drift before the thousands are split off. For example,
            // 125300 gives a range of 12.5 and an angle of 30.
            float p = Mathf.Round(packed);
            range = Mathf.Floor(p / 1000f) / 10f;
            angle = (p - Mathf.Floor(p / 1000f) * 1000f) / 10f;
        }
    }
    public abstract class SasoriSpellBase : Spell
    {
        public override bool IsInstantCast
        {
            get
            {
                return true;
            }
        }
        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }
        public void SvPoisoned(uint targetId, Vector3 at, float seconds, int kind)
        {
            // x carries the target netId as a float. It reads back exactly only while ids stay
            // below 2^24.
            RpcPlayEffect((SpellEffectType)10402, at, new Quaternion(targetId, seconds, kind, 0f));
        }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            // The poison marker is handled before OnEffect, so subclasses never see code 10402.
            if (code == 10402)
            {
                Fx.SasoriPoisoned((uint)Mathf.RoundToInt(rotation.x), position, rotation.y);
                return;
            }
            try
            {
                if (OnEffect(code, position, rotation))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Sasori Wand effect failed: " + ex.Message);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
        protected abstract bool OnEffect(int code, Vector3 position, Quaternion rotation);
    }
    /// <summary>
    /// A single persistent server-side poison ticker for all targets, keyed by netId. It is made on
    /// first use and cleared at round start and round end.
    /// </summary>
    internal class SasoriPoison : MonoBehaviour
    {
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
        private const float Tick = 0.5f;
        private static SasoriPoison instance;
        private static bool listening;
        private readonly Dictionary<uint, Entry> entries = new Dictionary<uint, Entry>();
        private readonly List<uint> scratch = new List<uint>();
        private float next;
        private static SasoriPoison Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("MOD_SasoriPoison").AddComponent<SasoriPoison>();
                    // The ticker survives scene loads, so the round events are what empty it.
                    DontDestroyOnLoad(instance.gameObject);
                }
                if (!listening)
                {
                    // The handlers are added only once per process, even if the object is rebuilt
                    // later.
                    listening = true;
                    RoundEvents.Started += ClearAll;
                    RoundEvents.Ended += ClearAll;
                }
                return instance;
            }
        }
        public static void OnNpc(SasoriSpellBase spell, NpcBehaviour npc, float seconds, float dps, NetworkIdentity caster)
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled || npc.netIdentity == null || seconds <= 0f || dps <= 0f)
            {
                return;
            }
            Add(spell, npc.netId, npc, null, npc.CenterPosition, seconds, dps, caster, 0);
        }
        public static void OnPlayer(SasoriSpellBase spell, Pawn player, float seconds, float dps, NetworkIdentity caster)
        {
            // Poison on players needs friendly fire to be on when applied, and Update drops it if
            // friendly fire is later turned off.
            if (!NetworkServer.active || player == null || player.IsDead || player.Hurtbox == null || !Cfg.FriendlyFire.Value || seconds <= 0f || dps <= 0f)
            {
                return;
            }
            Add(spell, player.netId, null, player, player.transform.position + Vector3.up, seconds, dps, caster, 1);
        }
        private static void Add(SasoriSpellBase spell, uint id, NpcBehaviour npc, Pawn player, Vector3 at, float seconds, float dps, NetworkIdentity caster, int kind)
        {
            SasoriPoison holder = Instance;
            float until = Time.time + seconds;
            Entry entry;
            if (!holder.entries.TryGetValue(id, out entry))
            {
                entry = new Entry { Npc = npc, Player = player, Id = id };
                holder.entries[id] = entry;
            }
            // Reapplying never shortens poison and never lowers its damage. The later end time and
            // the higher DPS win, while the newest caster takes the credit.
            entry.Until = Mathf.Max(entry.Until, until);
            entry.Dps = Mathf.Max(entry.Dps, dps);
            entry.Caster = caster;
            // The marker is resent only when the poison is extended by more than 0.75s, so a rapid
            // reapply does not flood clients.
            if (spell != null && entry.Until > entry.ShownUntil + 0.75f)
            {
                entry.ShownUntil = entry.Until;
                spell.SvPoisoned(id, at, entry.Until - Time.time, kind);
            }
        }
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
            if (!NetworkServer.active)
            {
                entries.Clear();
                return;
            }
            if (Time.time < next || entries.Count == 0)
            {
                return;
            }
            // Unlike the heal runners, this is measured from now, so a long frame skips ticks
            // instead of catching up.
            next = Time.time + Tick;
            // Expired ids are collected here and removed after the loop, because a dictionary
            // cannot be changed while it is being enumerated.
            scratch.Clear();
            foreach (KeyValuePair<uint, Entry> pair in entries)
            {
                Entry entry = pair.Value;
                try
                {
                    bool gone = Time.time >= entry.Until
                        || (entry.Npc == null && entry.Player == null)
                        || (entry.Npc != null && entry.Npc.IsKilled)
                        || (entry.Player != null && (entry.Player.IsDead || entry.Player.Hurtbox == null || !Cfg.FriendlyFire.Value));
                    if (gone)
                    {
                        scratch.Add(pair.Key);
                        continue;
                    }
                    // With DPS 3 and a half-second tick, each tick adds 1.5, so the damage dealt
                    // alternates between 1 and 2.
                    entry.Carry += entry.Dps * Tick;
                    int damage = Mathf.FloorToInt(entry.Carry);
                    if (damage <= 0)
                    {
                        continue;
                    }
                    entry.Carry -= damage;
                    entry.Dealt += damage;
                    if (entry.Npc != null)
                    {
                        SasoriHelpers.Tick(entry.Npc, damage, entry.Caster, false, Vector3.up);
                    }
                    else
                    {
                        Combat.HitPlayer(entry.Player.Hurtbox, damage, 0f, Vector3.up, entry.Caster, false);
                    }
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning("Sasori poison: " + ex.Message);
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
            if (instance == this)
            {
                instance = null;
            }
        }
    }
    public class SasoriNeedlesSpell : SasoriSpellBase
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                NetworkIdentity caster = NetworkcasterIdentity;
                Transform casterRoot = casterPawn.transform;
                // Range grows with caster scale, limited to half or double the configured value.
                float range = Mathf.Clamp(Cfg.SasoriNeedlesRange.Value, 2f, 60f) * Mathf.Clamp(SasoriHelpers.Scale(casterPawn), 0.5f, 2f);
                float coneAngle = Mathf.Clamp(Cfg.SasoriNeedlesConeAngle.Value, 3f, 80f);
                float poisonSeconds = Mathf.Clamp(Cfg.SasoriPoisonSeconds.Value, 0f, 60f);
                int hitEnemies = 0;
                int hitPlayers = 0;
                int hitProps = 0;
                // The search radius is a little wider than the range, so large bodies just past
                // the range can still pass the cone test.
                foreach (NpcBehaviour npc in Combat.FindEnemies(origin, range + 2f))
                {
                    if (!SasoriHelpers.Hittable(npc) || !InCone(origin, dir, range, coneAngle, npc.CenterPosition, 0.7f) || Combat.BlockedByWall(origin, npc.CenterPosition, casterRoot, npc.transform))
                    {
                        continue;
                    }
                    Vector3 away = DomainHelpers.Flat(npc.CenterPosition - origin);
                    // The knockback is flattened to horizontal. It falls back to the aim direction
                    // when the target is directly above or below.
                    SasoriHelpers.Hit(npc, Mathf.Max(0, Cfg.SasoriNeedlesEnemyDamage.Value), away.sqrMagnitude > 0.0001f ? away.normalized : dir, 2f, caster);
                    SasoriPoison.OnNpc(this, npc, poisonSeconds, Mathf.Max(0f, Cfg.SasoriPoisonEnemyDps.Value), caster);
                    hitEnemies++;
                }
                if (Cfg.FriendlyFire.Value)
                {
                    foreach (Pawn other in ShadowHelpers.Players())
                    {
                        if (other == null || other == casterPawn || other.IsDead || other.Hurtbox == null)
                        {
                            continue;
                        }
                        // Players are aimed at one scaled unit above their feet.
                        Vector3 spot = other.transform.position + Vector3.up * 1f * SasoriHelpers.Scale(other);
                        if (!InCone(origin, dir, range, coneAngle, spot, 0.4f) || Combat.BlockedByWall(origin, spot, casterRoot, other.transform))
                        {
                            continue;
                        }
                        int pain = Mathf.Max(0, Cfg.SasoriNeedlesPlayerDamage.Value);
                        if (pain > 0)
                        {
                            Combat.HitPlayer(other.Hurtbox, pain, 2f, dir, caster, false);
                        }
                        SasoriPoison.OnPlayer(this, other, poisonSeconds, Mathf.Max(0f, Cfg.SasoriPoisonPlayerDps.Value), caster);
                        hitPlayers++;
                    }
                }
                int propDamage = Mathf.Max(0, Cfg.SasoriNeedlesPropDamage.Value);
                if (propDamage > 0)
                {
                    foreach (Combat.Victim v in Combat.GatherSphere(caster, origin, range + 0.5f, Combat.BreakValuables))
                    {
                        if (v.Prop == null || v.Prop.isDestroyed || !InCone(origin, dir, range, coneAngle, v.Point, 0.3f) || Combat.BlockedByWall(origin, v.Point, casterRoot, v.Root))
                        {
                            continue;
                        }
                        if (Combat.Strike(v, caster, dir, 0, 0, propDamage, 3f))
                        {
                            hitProps++;
                        }
                    }
                }
                // w carries the packed range and angle, and xyz carry the aim direction.
                RpcPlayEffect((SpellEffectType)10401, origin, new Quaternion(dir.x, dir.y, dir.z, SasoriHelpers.Pack(range, coneAngle)));
                Plugin.Log.LogInfo("Poison Needle Barrage hit " + hitEnemies + " monster(s), " + hitPlayers + " player(s) and " + hitProps + " object(s).");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Poison Needle Barrage failed: " + ex);
            }
        }
        private static bool InCone(Vector3 origin, Vector3 dir, float range, float angle, Vector3 point, float size)
        {
            Vector3 delta = point - origin;
            float dist = delta.magnitude;
            // A point right at the origin counts as inside. Any other point past range plus size
            // is outside.
            if (dist > range + size || dist < 0.001f)
            {
                return dist < 0.001f;
            }
            // Widens the cone by the target's apparent size, using a distance of at least 0.5 so
            // near targets do not get a huge margin. For example, size 0.7 at a distance of 10
            // adds about 4°.
            float spread = Mathf.Atan2(size, Mathf.Max(0.5f, dist)) * Mathf.Rad2Deg;
            return Vector3.Angle(dir, delta) <= angle + spread;
        }
        protected override bool OnEffect(int code, Vector3 position, Quaternion rotation)
        {
            if (code != 10401)
            {
                return false;
            }
            Pawn caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            float range, coneAngle;
            SasoriHelpers.Unpack(rotation.w, out range, out coneAngle);
            Vector3 at = position;
            Vector3 dir = new Vector3(rotation.x, rotation.y, rotation.z);
            float r = range;
            float a = coneAngle;
            EventReference impact = spellData != null ? spellData.impactEvent : default(EventReference);
            Fx.SasoriNeedles(caster, at, dir, r, a, impact);
            return true;
        }
    }
    public class SasoriHirukoSpell : SasoriSpellBase
    {
        public const string CameraKey = "SasoriHiruko";
        /// <summary>
        /// Keeps the cooldown state from before the cast, so leaving the puppet can restore it and
        /// make the exit recast free.
        /// </summary>
        private readonly FreeRecast free = new FreeRecast();
        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            free.Restore(this);
        }
        public override bool CanCast()
        {
            // While inside the puppet, only casting, cooldown and initialization are checked, so
            // the recast that climbs out is not blocked by the other base conditions.
            if (NetworkServer.active && NetworkcasterIdentity != null && SasoriHirukoRunner.For(NetworkcasterIdentity.GetComponent<Pawn>()) != null)
            {
                return !isCasting && !base.IsOnCooldown && isInitialized;
            }
            return base.CanCast();
        }
        public override void OnSpellActivate()
        {
            // Saved before the base activation, which may change the state that FreeRecast
            // restores.
            free.Save(this);
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                SasoriHirukoRunner inside = SasoriHirukoRunner.For(casterPawn);
                // Casting again while inside ends the form instead of starting another one.
                if (inside != null)
                {
                    inside.End("climbed out");
                    free.Keep(this);
                    return;
                }
                float duration = Mathf.Clamp(Cfg.SasoriHirukoDuration.Value, 2f, 600f);
                SasoriHirukoRunner.Begin(this, casterPawn, NetworkcasterIdentity, duration);
                Plugin.Log.LogInfo("Hiruko: inside the puppet for " + duration.ToString("0") + "s.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Hiruko failed: " + ex);
            }
        }
        public void SvEnter(Pawn pawn, float duration)
        {
            // x is the netId, y the duration, z the speed factor clamped to 0.1–1, and w is 1 for
            // third person.
            RpcPlayEffect((SpellEffectType)10403, pawn.transform.position, new Quaternion(pawn.netId, duration, Mathf.Clamp(Cfg.SasoriHirukoSpeed.Value, 0.1f, 1f), Cfg.SasoriHirukoThirdPerson.Value ? 1f : 0f));
        }
        public void SvExit(uint pawnId, Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)10404, at, new Quaternion(pawnId, 0f, 0f, 0f));
        }
        public void SvStab(uint pawnId, Vector3 target)
        {
            RpcPlayEffect((SpellEffectType)10405, target, new Quaternion(pawnId, 0f, 0f, 0f));
        }
        protected override bool OnEffect(int code, Vector3 position, Quaternion rotation)
        {
            if (code == 10403)
            {
                Pawn pawn = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (pawn == null)
                {
                    return true;
                }
                float seconds = Mathf.Max(1f, rotation.y);
                Fx.SasoriHiruko(pawn, seconds);
                if (pawn.isLocalPlayer)
                {
                    // The slow and the camera hold run slightly longer than the form. The exit
                    // effect removes them explicitly, and if it never arrives they lapse on their
                    // own.
                    SasoriSlow.Apply(pawn, rotation.z, seconds + 1f);
                    if (rotation.w > 0.5f)
                    {
                        ThirdPersonHold.Hold(pawn, CameraKey, seconds + 0.5f);
                    }
                }
                return true;
            }
            if (code == 10404)
            {
                int exitId = Mathf.RoundToInt(rotation.x);
                Fx.SasoriHirukoEnd((uint)exitId, position);
                Pawn exiting = SakuraHeal.PawnById((uint)exitId);
                if (exiting != null && exiting.isLocalPlayer)
                {
                    SasoriSlow.Remove(exiting);
                    ThirdPersonHold.Release(exiting, CameraKey);
                }
                return true;
            }
            if (code == 10405)
            {
                int puppetId = Mathf.RoundToInt(rotation.x);
                Vector3 at = position;
                EventReference stabSound = spellData != null ? spellData.impactEvent : default(EventReference);
                Fx.SasoriHirukoStab((uint)puppetId, at, stabSound);
                return true;
            }
            return false;
        }
    }
}
