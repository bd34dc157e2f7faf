using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// =====================================================================
//  GENGAR - Destiny Bond: if a monster kills you within the window, it
//  goes down with you (a hit above anything that survives in this game).
//  The death itself isn't cancelled.
//
//  GETO - Cursed Spirit Absorption: aim at a monster and it's taken - an
//  absorption flash, the monster is gone, and its KIND is stored on Geto
//  (up to a configured cap, oldest forgotten). Cursed Spirit Manipulation
//  releases a stored kind as the game's own decoy, shown as that kind,
//  cycling through the stored kinds from the newest.
//  =====================================================================

/// <summary>Server: hurts one monster once a second for a while; stops when the monster
/// dies or the round starts or ends.</summary>
internal class GengarCurseRunner : MonoBehaviour
{
    NpcBehaviour npc;
    NetworkIdentity caster;
    int damage;
    float until;
    float next;

    public static void Begin(NpcBehaviour npc, NetworkIdentity caster, int damage, float seconds)
    {
        var runner = new GameObject("MOD_GengarCurse").AddComponent<GengarCurseRunner>();
        runner.npc = npc;
        runner.caster = caster;
        runner.damage = damage;
        runner.until = Time.time + seconds;
        runner.next = Time.time + 1f;
        RoundEvents.Started += runner.Stop;
        RoundEvents.Ended += runner.Stop;
    }

    void Stop()
    {
        // Unity's == reports a destroyed component as null, so a round event that arrives before
        // OnDestroy unsubscribes does not reach gameObject of a destroyed runner.
        if (this != null) Destroy(gameObject);
    }

    void Update()
    {
        // The 0.05s margin lets a tick that is due exactly at the end still land if a frame
        // arrives within it. For example, 3 seconds gives ticks at +1, +2 and +3.
        if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time >= until + 0.05f)
        {
            Destroy(gameObject);
            return;
        }
        if (Time.time < next) return;
        // Stepping from the previous due time keeps the one-second cadence steady against frame
        // jitter. After a long frame, the missed ticks follow one per frame.
        next += 1f;
        CharizardKit.Hit(npc, damage, Vector3.up, 0f, caster, false);
    }

    void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
    }
}

/// <summary>Gengar's Destiny Bond: once placed, the next monster that kills/downs you
/// also goes down - strong enough that nothing in the game survives it.</summary>
public class GengarDestinyBondSpell : Spell
{
    const SpellEffectType BondEffect = (SpellEffectType)Fx.GengarBondCode;
    const SpellEffectType BondHitEffect = (SpellEffectType)Fx.GengarBondHitCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        // Filled before base.Awake, so it already sees spellData.
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            float seconds = Mathf.Clamp(Cfg.GengarBondSeconds.Value, 1f, 60f);
            GengarBondRunner.Begin(this, casterPawn, NetworkcasterIdentity, seconds);
            // The Quaternion is only four floats for the RPC: x is the caster netId and y the bond
            // seconds.
            RpcPlayEffect(BondEffect, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds, 0f, 0f));
            Plugin.Log.LogInfo($"Destiny Bond for {seconds:0}s.");
        }
        catch (Exception e) { Plugin.Log.LogError("Destiny Bond failed: " + e); }
    }

    /// <summary>Server: the bond claimed the monster that took the caster down.</summary>
    public void SvTriggered(Pawn caster, NpcBehaviour npc)
    {
        try
        {
            RpcPlayEffect(BondHitEffect, npc.CenterPosition,
                new Quaternion(caster != null ? caster.netId : 0u, npc.netId, 0f, 0f));
        }
        catch (Exception) { }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == BondEffect)
        {
            Fx.GengarBond(Who.Named(rotation.x, NetworkcasterIdentity != null
                ? NetworkcasterIdentity.GetComponent<Pawn>() : null), rotation.y);
            return;
        }
        if (effectType == BondHitEffect)
        {
            Pawn caster = Who.Named(rotation.x, null);
            Fx.GengarBondHit(caster, position, spellData != null ? spellData.impactEvent : default);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>Server: watches one caster's pawn. The instant it is dead or downed by a monster's
/// hit, that monster takes an overwhelming hit credited to the caster. A second bond while one
/// is live refreshes it: the later expiry wins and the newer spell is kept.</summary>
internal class GengarBondRunner : MonoBehaviour
{
    static readonly Dictionary<Pawn, GengarBondRunner> Active = new Dictionary<Pawn, GengarBondRunner>();

    GengarDestinyBondSpell spell;
    Pawn caster;
    NetworkIdentity casterId;
    float until;
    bool fired;

    public static void Begin(GengarDestinyBondSpell spell, Pawn caster, NetworkIdentity casterId, float seconds)
    {
        // A runner that is destroyed but has not yet run OnDestroy compares as null, so a fresh
        // runner is made and overwrites the map entry.
        if (Active.TryGetValue(caster, out GengarBondRunner running) && running != null)
        {
            // Taking the Max means a shorter second bond never cuts a longer one short. Caster and
            // casterId stay those of the first runner.
            running.until = Mathf.Max(running.until, Time.time + seconds); // refresh, never duplicate
            running.spell = spell;
            return;
        }
        var runner = new GameObject("MOD_GengarBond").AddComponent<GengarBondRunner>();
        runner.spell = spell;
        runner.caster = caster;
        runner.casterId = casterId;
        runner.until = Time.time + seconds;
        Active[caster] = runner;

        PlayerHits.Landed += runner.OnLanded;
        RoundEvents.Started += runner.Stop;
        RoundEvents.Ended += runner.Stop;
    }

    void OnLanded(PlayerHits.Hit hit, int taken)
    {
        if (fired || hit == null || hit.Pawn != caster || caster == null) return;
        try
        {
            // The bond only matters when the death is real: the caster must be dead or
            // downed by this very hit. Still alive -> the bond stays armed for the next
            // lethal hit.
            bool downed = caster.IsDead || (hit.Hurtbox != null && !(hit.Hurtbox.Health > 0));
            // Health is tested as !(Health > 0) above, so zero or below counts as down.
            if (!downed) return;

            NpcBehaviour npc = hit.AttackerNpc;
            if (npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc)) return;
            // Set before the hit so the bond fires once even if the hit throws. Update then
            // destroys the runner on its next frame.
            fired = true;
            // One overwhelming hit, credited to the caster's identity.
            CharizardKit.Hit(npc, 100000, Vector3.up, 4f, casterId, true);
            if (spell != null) spell.SvTriggered(caster, npc);
            Plugin.Log.LogInfo($"Destiny Bond: {npc.name} went down with {caster.PlayerName}.");
        }
        catch (Exception e) { Plugin.Log.LogError("Destiny Bond failed: " + e); }
    }

    void Stop()
    {
        if (this != null) Destroy(gameObject);
    }

    void Update()
    {
        if (!NetworkServer.active || caster == null || fired || Time.time >= until) Destroy(gameObject);
    }

    void OnDestroy()
    {
        PlayerHits.Landed -= OnLanded;
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
        // Only its own entry is removed, so a runner replaced by a newer one for the same pawn
        // leaves the newer entry in place.
        if (caster != null && Active.TryGetValue(caster, out GengarBondRunner running) && running == this)
            Active.Remove(caster);
    }
}

/// <summary>Server helpers: Geto's storage (kinds absorbed, shown off one per cast), plus
/// the short numeric codes that carry a kind over the network.</summary>
internal static class GetoCurses
{
    static readonly Dictionary<Pawn, List<string>> Stored = new Dictionary<Pawn, List<string>>();
    static readonly Dictionary<int, string> Names = new Dictionary<int, string>(); // reverse map fx can use

    static void Prune()
    {
        List<Pawn> gone = null;
        foreach (KeyValuePair<Pawn, List<string>> p in Stored)
            if (p.Key == null) (gone ?? (gone = new List<Pawn>())).Add(p.Key);
        if (gone != null) foreach (Pawn p in gone) Stored.Remove(p);
    }

    static List<string> ListOf(Pawn player, bool create)
    {
        Prune();
        if (player == null) return null;
        if (!Stored.TryGetValue(player, out List<string> list) && create)
        { list = new List<string>(); Stored[player] = list; }
        return list;
    }

    public static int Count(Pawn player)
    {
        List<string> list = ListOf(player, false);
        return list == null ? 0 : list.Count;
    }

    public static void Add(Pawn player, string kind)
    {
        List<string> list = ListOf(player, true);
        if (list == null) return;
        // A null kind is stored as an empty string.
        list.Add(kind ?? "");
        Cursor.Remove(player);                       // new catch starts the show from the top
        // For example, with cap 3 and [a, b, c] stored, adding d leaves [b, c, d].
        int cap = Mathf.Clamp(Cfg.GetoMaxStored.Value, 1, 20);
        while (list.Count > cap) list.RemoveAt(0);   // past the cap the oldest is forgotten
    }

    /// <summary>Server: the NEXT kind to show, round-robin from the newest - with one stored,
    /// every pick is that kind.</summary>
    public static string Next(Pawn player)
    {
        List<string> list = ListOf(player, false);
        if (list == null || list.Count == 0) return null;
        Cursor.TryGetValue(player, out int at);
        // Walks back from the newest entry and wraps round: with [a, b, c] stored, cursor 0 gives
        // c, 1 gives b, 2 gives a and 3 gives c again. The entry is only read, never removed.
        string kind = list[list.Count - 1 - (at % list.Count)];
        Cursor[player] = at + 1;
        return kind;
    }

    public static void ResetCursor(Pawn player)
    {
        if (player != null) Cursor.Remove(player);
    }

    /// <summary>
    /// Declared below its first use. All static initializers run before any member of the class is
    /// used.
    /// </summary>
    static readonly Dictionary<Pawn, int> Cursor = new Dictionary<Pawn, int>();

    public static string Pop(Pawn player)
    {
        List<string> list = ListOf(player, false);
        if (list == null || list.Count == 0) return null;
        string kind = list[list.Count - 1];
        list.RemoveAt(list.Count - 1);
        return kind;
    }

    /// <summary>Server: everything stored, oldest first; the storage is emptied.</summary>
    public static List<string> TakeAll(Pawn player)
    {
        List<string> list = ListOf(player, false);
        if (list == null) return new List<string>();
        // A copy is returned, so clearing the stored list leaves the caller's list intact. The
        // emptied list stays in the map.
        List<string> kinds = new List<string>(list);
        list.Clear();
        return kinds;
    }

    /// <summary>FNV-1a of a monster's kind, cut to 24 bits; 0 means unknown. Every code made
    /// is remembered in the local name map.</summary>
    public static int Code(string kind)
    {
        if (string.IsNullOrEmpty(kind)) return 0;
        uint h = 2166136261u;
        // Each char is mixed in as a UTF-16 code unit, not as bytes.
        foreach (char c in kind) { h ^= c; h *= 16777619u; }
        // Masking to 24 bits keeps every code at or below 16777215, an integer a float holds
        // exactly, so the code survives the trip as a Quaternion component and RoundToInt on the
        // client gives it back unchanged.
        int code = (int)(h & 0xFFFFFF);
        if (code == 0) code = 1;                              // 0 stays reserved for "unknown"
        // When two kinds share a code, the kind coded last owns the name-map entry.
        Names[code] = kind;
        return code;
    }

    public static string NameOf(int code)
    {
        if (code == 0) return null;
        if (Names.TryGetValue(code, out string kind)) return kind;
        // Fallback: derive the code of every kind the game knows and look again
        // (it only ever matches a name the game itself has).
        foreach (string k in GameCreatures.AllKeys()) Code(k);
        // The loop above fills the name map as a side effect. A code that still misses repeats the
        // whole scan on the next call.
        return Names.TryGetValue(code, out kind) ? kind : null;
    }

    /// <summary>Server: the monster's kind from the name of its "...StateMachine" component,
    /// without that suffix and lowercased, or null.</summary>
    public static string KindOf(NpcBehaviour npc)
    {
        if (npc == null) return null;
        foreach (Component sm in npc.GetComponentsInChildren<Component>(true))
        {
            if (sm == null) continue;
            string n = sm.GetType().Name;
            // Requiring more than 12 characters skips a type named exactly "StateMachine", so the
            // kind is never empty. The first match in component order wins, and inactive children
            // are included.
            if (n.Length > 12 && n.EndsWith("StateMachine", StringComparison.Ordinal))
                return n.Substring(0, n.Length - 12).ToLowerInvariant();
        }
        return null;
    }
}

/// <summary>Geto's Curse Absorption: aim at a monster and it stops existing (absorbed) -
/// the kind is stored, the monster is gone as far as the round is concerned.</summary>
public class GetoAbsorbSpell : Spell
{
    public const float AbsorbTime = 1.5f;
    const SpellEffectType AbsorbEffect = (SpellEffectType)Fx.GetoAbsorbCode;
    static readonly List<GetoAbsorbSpell> Live = new List<GetoAbsorbSpell>();
    static bool hooked;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        // Destroyed spells compare as null and are purged here.
        Live.RemoveAll(s => s == null);
        Live.Add(this);
        // The handler is added once for the whole type, and destroyed spells are dropped from Live
        // before each refill.
        if (!hooked) { hooked = true; RoundEvents.Started += Refill; }
        base.Awake();
    }

    static void Refill()
    {
        if (!NetworkServer.active || !Cfg.GetoAbsorbRefillEachRaid.Value) return;
        Live.RemoveAll(s => s == null);
        foreach (GetoAbsorbSpell spell in Live)
        {
            try
            {
                if (spell.isInitialized && spell.currentCharges < spell.MaxCharges)
                    spell.SetCurrentCharges(spell.MaxCharges);
            }
            catch (Exception) { }
        }
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            NpcBehaviour npc = Pick();
            if (npc == null)
            {
                // The returned amount is at least 1 and never lifts charges above MaxCharges. For
                // example, Max 3, current 1 and chargePerCast 0 give 2.
                SetCurrentCharges(Mathf.Min(MaxCharges,
                    currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                Plugin.Log.LogInfo("Curse Absorption: no monster to absorb, charge returned.");
                return;
            }
            string kind = GetoCurses.KindOf(npc) ?? "";
            int code = GetoCurses.Code(kind);
            GetoAbsorbRunner.Begin(npc, casterPawn, NetworkcasterIdentity, kind, AbsorbTime);
            // Payload: x is the monster netId, y the caster netId, z the absorb time and w the
            // kind code (0 when the kind is unknown).
            RpcPlayEffect(AbsorbEffect, npc.CenterPosition,
                new Quaternion(npc.netId, casterPawn.netId, AbsorbTime, code));
            Plugin.Log.LogInfo($"Curse Absorption: taking {npc.name} ({(kind.Length > 0 ? kind : "unknown kind")}).");
        }
        catch (Exception e) { Plugin.Log.LogError("Curse Absorption failed: " + e); }
    }

    NpcBehaviour Pick()
    {
        PokeAim.Get(casterPawn, out Vector3 from, out Vector3 dir);
        Combat.TargetHit hit = Combat.CastForMonster(NetworkcasterIdentity, netIdentity,
            from, dir, Mathf.Clamp(Cfg.GetoAbsorbRange.Value, 2f, 80f), 1f);
        if (Usable(hit.Npc)) return hit.Npc;
        // Nothing on the aim line: the nearest usable monster within range counts, as long as
        // it isn't on the far side of a wall. 0 disables.
        float near = Mathf.Clamp(Cfg.GetoAbsorbNearRange.Value, 0f, 40f);
        if (near <= 0.1f) return null;
        NpcBehaviour best = null;
        float bestSqr = float.MaxValue;
        Vector3 origin = casterPawn.transform.position;
        Vector3 blockFrom = origin + Vector3.up * 1.2f;
        foreach (NpcBehaviour npc in Combat.FindEnemies(origin, near))
        {
            if (!Usable(npc)) continue;
            float sqr = (npc.transform.position - origin).sqrMagnitude;
            // The cheaper distance test runs first, so the wall test only runs for monsters closer
            // than the current best.
            if (sqr >= bestSqr) continue;
            if (Combat.BlockedByWall(blockFrom, npc.CenterPosition, casterPawn.transform, npc.transform)) continue;
            bestSqr = sqr;
            best = npc;
        }
        return best;
    }

    static bool Usable(NpcBehaviour npc)
    {
        // Excluding monsters that are already being taken keeps two casts from absorbing the same
        // one.
        return npc != null && !npc.IsKilled && npc.netIdentity != null
            && !Combat.IsProtectedNpc(npc) && !GetoAbsorbRunner.IsTaking(npc);
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == AbsorbEffect)
        {
            uint npcId = (uint)Mathf.RoundToInt(rotation.x);
            // w carries the kind code, and 0 means the server had no kind, so there is nothing to
            // learn.
            if (Mathf.RoundToInt(rotation.w) != 0
                && Mirror.NetworkClient.spawned.TryGetValue(npcId, out NetworkIdentity idn) && idn != null)
            {
                // Teach this client's name map the monster's kind from the real object,
                // so later codes for it can be read back.
                string kind = GetoCurses.KindOf(idn.GetComponent<NpcBehaviour>());
                // The name map is per process, so each client registers the code itself here.
                // NameOf can then resolve later codes for this kind without its fallback scan.
                if (kind != null) GetoCurses.Code(kind);
            }
            Fx.GetoAbsorb(Who.Named(rotation.y, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null), npcId,
                position, rotation.z, spellData != null ? spellData.castEvent : default);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>Server: the absorption beat - the monster is held and provoked for its length,
/// then it is killed and its kind is stored. IsTaking tells whether a monster is being absorbed.</summary>
internal class GetoAbsorbRunner : MonoBehaviour
{
    static readonly HashSet<NpcBehaviour> Taking = new HashSet<NpcBehaviour>();
    public static bool IsTaking(NpcBehaviour npc) => npc != null && Taking.Contains(npc);

    NpcBehaviour npc;
    NetworkIdentity casterId;
    Pawn caster;
    string kind, key;
    float at;

    public static void Begin(NpcBehaviour npc, Pawn caster, NetworkIdentity casterId, string kind, float time)
    {
        var runner = new GameObject("MOD_GetoAbsorb").AddComponent<GetoAbsorbRunner>();
        runner.npc = npc;
        runner.casterId = casterId;
        runner.caster = caster;
        runner.kind = kind;
        // The key holds the monster's netId, so each release names this absorption's hold.
        runner.key = "GetoAbsorb" + npc.netId;
        runner.at = Time.time + time;
        Taking.Add(npc);
        NpcHold.Add(npc, runner.key, 0f);                 // held for the whole absorption
        Combat.HitNpc(npc, 0, Vector3.zero, 0f, casterId); // provocation for its length
        RoundEvents.Started += runner.Stop;
        RoundEvents.Ended += runner.Stop;
    }

    void Stop()
    {
        if (this != null) Destroy(gameObject);
    }

    void Update()
    {
        // A monster that dies or is removed during the beat ends the runner with nothing stored.
        if (!NetworkServer.active || npc == null || npc.IsKilled) { Destroy(gameObject); return; }
        if (Time.time < at) return;
        try
        {
            // The hold is released before the kill, and the kind is stored only after SvKill
            // returns. If it throws, nothing is stored.
            NpcHold.Release(npc, key);
            npc.SvKill(true, casterId);
            // A null caster gets nothing stored, since ListOf returns null for it.
            GetoCurses.Add(caster, kind);
            Plugin.Log.LogInfo($"Curse Absorption: absorbed ({GetoCurses.Count(caster)} stored).");
        }
        catch (Exception e) { Plugin.Log.LogError("Curse Absorption failed: " + e); }
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
        if (npc != null) { Taking.Remove(npc); NpcHold.Release(npc, key); }
        // Entries whose monster was destroyed compare as null and can't be removed through npc
        // above, so they are swept here.
        Taking.RemoveWhere(n => n == null);
    }
}

/// <summary>Geto's Cursed Spirit Manipulation: releases the next stored curse as one of the
/// game's decoys, shown as the absorbed kind. The stored curse is kept; a cast with nothing
/// stored, or no room to spawn, returns its charge.</summary>
public class GetoReleaseSpell : Spell, IHelperArmySpell
{
    const SpellEffectType PoolEffect = (SpellEffectType)Fx.GetoPoolCode;
    const SpellEffectType CurseEffect = (SpellEffectType)Fx.GetoCurseCode;
    const SpellEffectType SlashEffect = (SpellEffectType)Fx.GetoCurseHitCode;
    const SpellEffectType CurseGoneEffect = (SpellEffectType)Fx.GetoCurseGoneCode;

    public override bool IsInstantCast => true;

    class Outgoing
    {
        public Vector3 Spot;
        public int Code;
        public string Kind;
        public Pawn Owner;     // whose curse this is
        public float At;
        public int Cast;       // which cast brought this spirit out
    }
    readonly List<Outgoing> outgoing = new List<Outgoing>();
    int castSerial;
    Outgoing next;     // the curse being released right now (server turn)

    /// <summary>Server: a spot whose decoy never showed up within 6s is dropped.</summary>
    void GiveBackStale()
    {
        // Spots that were tagged but never matched by a decoy within 6s are dropped, so an old
        // spot can't lend its code to a later decoy nearby.
        for (int i = outgoing.Count - 1; i >= 0; i--)
            if (Time.time - outgoing[i].At >= 6f) outgoing.RemoveAt(i);
    }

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
            GiveBackStale();
            Pawn owner = casterPawn;
            string kind = GetoCurses.Next(owner);
            if (kind == null)
            {
                SetCurrentCharges(Mathf.Min(MaxCharges,
                    currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                Plugin.Log.LogInfo("Cursed Spirit Manipulation: no curse stored (absorb a monster first), charge returned.");
                return;
            }
            int code = GetoCurses.Code(kind);
            var settings = new HelperArmySettings
            {
                Label = "Cursed Spirit Manipulation", Count = 1,
                Duration = Mathf.Clamp(Cfg.GetoReleaseDuration.Value, 3f, 300f),
                Damage = Mathf.Max(0, Cfg.GetoReleaseDamage.Value),
                PropDamage = Mathf.Max(0, Cfg.GetoReleasePropDamage.Value),
                HitsToBreak = Mathf.Max(1, Cfg.GetoReleaseHitsToBreak.Value),
                OpenTime = 0.7f, RiseTime = 0.9f, FanDegrees = 0f,
                Distances = new float[] { 2.6f, 1.9f, 1.3f },
            };
            int cast = ++castSerial;
            // Spots reported while Begin runs are tagged from next. Clearing it right after keeps
            // spots reported outside this cast untagged.
            next = new Outgoing { Code = code, Kind = kind, Owner = owner, Cast = cast };
            // Without the game's decoy prefab, the cast counts as zero made.
            int made = GameParts.DecoyPrefab == null ? 0
                : HelperArmyRunner.Begin(this, settings, casterPawn, NetworkcasterIdentity);
            next = null;
            if (made == 0)
            {
                // No room (walls/no floor) - or the game's own decoy wasn't available:
                // the curse stays stored, and the charge comes back.
                outgoing.RemoveAll(o => o.Cast == cast);
                SetCurrentCharges(Mathf.Min(MaxCharges,
                    currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                Plugin.Log.LogInfo("Cursed Spirit Manipulation: no room for the curse here (or the game's decoy isn't available), charge returned.");
                return;
            }
            Plugin.Log.LogInfo($"Cursed Spirit Manipulation: releasing {(kind.Length > 0 ? kind : "a curse")} ({GetoCurses.Count(owner)} in memory).");
        }
        catch (Exception e) { Plugin.Log.LogError("Cursed Spirit Manipulation failed: " + e); }
    }

    // --- IHelperArmySpell ---
    public void SvHelperSpot(Vector3 at, float riseAt)
    {
        if (next != null)
            outgoing.Add(new Outgoing { Spot = at, Code = next.Code, Kind = next.Kind,
                Owner = next.Owner, At = Time.time, Cast = next.Cast });
        RpcPlayEffect(PoolEffect, at, new Quaternion(riseAt, 0f, 0f, 0f));
    }
    public void SvHelperDress(Pawn decoy, float duration, float rise)
    {
        // The decoy's own pawn material is hidden so that only the curse effect shows.
        try { if (decoy.PawnMaterial != null) decoy.PawnMaterial.SetVisibility(false); } catch (Exception) { }
        float size = Mathf.Clamp(Cfg.GetoReleaseSize.Value, 0.3f, 4f);
        // The decoy takes the code of the nearest pending spot (within 4m).
        int soulCode = 0;
        int arriving = -1;
        // 16 is 4 squared, because it is compared with squared distances. The first spot at the
        // smallest distance wins, and a decoy with no spot within 4m gets code 0, which NameOf
        // turns into null.
        float best = 16f;
        Vector3 spot = decoy.transform.position;
        for (int i = 0; i < outgoing.Count; i++)
        {
            float d = (outgoing[i].Spot - spot).sqrMagnitude;
            if (d < best) { best = d; arriving = i; }
        }
        if (arriving >= 0)
        {
            soulCode = outgoing[arriving].Code;
            // Each pending spot is consumed by one decoy only.
            outgoing.RemoveAt(arriving);
        }
        // Payload: x is the decoy netId, y the visible time, z the kind code and w the size,
        // clamped to 0.3..4.
        RpcPlayEffect(CurseEffect, decoy.transform.position,
            new Quaternion(decoy.netId, duration + rise, soulCode, size));
    }
    public void SvHelperHit(Vector3 at, Vector3 dir)
    {
        RpcPlayEffect(SlashEffect, at, new Quaternion(dir.x, dir.y, dir.z, 0f));
    }

    public void SvHelperGone(uint decoyId, Vector3 at)
    {
        RpcPlayEffect(CurseGoneEffect, at, new Quaternion(decoyId, 0f, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == PoolEffect)
        {
            Fx.GetoPool(position, rotation.x);
            return;
        }
        if (effectType == CurseEffect)
        {
            uint decoyId = (uint)Mathf.RoundToInt(rotation.x);
            // The code travels as a float in rotation.z, and rounding restores the exact integer
            // that Code produced.
            int code = Mathf.RoundToInt(rotation.z);
            Fx.GetoCurse(decoyId, rotation.y, GetoCurses.NameOf(code), rotation.w);
            return;
        }
        if (effectType == SlashEffect)
        {
            // The slash faces away from the viewer's camera; without one, along the hit direction.
            Camera cam = Camera.main;
            Vector3 axis = cam != null ? position - cam.transform.position
                : new Vector3(rotation.x, rotation.y, rotation.z);
            Fx.Slash(position, axis, Fx.CursedCore, Fx.CursedEdge, 0.8f, 2, 3);
            Fx.PlaySound(spellData != null ? spellData.impactEvent : default, position);
            return;
        }
        if (effectType == CurseGoneEffect)
        {
            Fx.GetoCurseGone((uint)Mathf.RoundToInt(rotation.x), position);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
