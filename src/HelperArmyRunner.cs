using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// A small group of short-lived helpers that appear around the caster, rise, fight, and vanish on
/// their own. Each army is one instance of this behaviour on its own game object. It owns the helpers
/// spread in a fan in front of the caster. Each helper picks its own nearest enemy, and enemies
/// already chased by other helpers are less likely to be picked. When no enemy is near, a helper goes
/// for a breakable prop instead. Presentation is supplied by the concrete spell through
/// IHelperArmySpell.
/// </summary>
internal class HelperArmyRunner : MonoBehaviour
{
    private class Helper
    {
        public Vector3   Spot;
        public Pawn      Pawn;
        public NpcBehaviour Target;
        public NetworkPhysicsPropDestroy Prop;
        public float     NextBlow;
        public int       Hits;
        public bool      WasHit;
        public Action    OnHit;
        public bool      Gone;
        public Vector3   PropCenter;
    }

    static readonly List<HelperArmyRunner> Running = new List<HelperArmyRunner>();
    static bool hooked;

    IHelperArmySpell     spell;
    Spell                spellComponent;
    HelperArmySettings   settings;
    Pawn                 caster;
    NetworkIdentity      casterId;
    readonly List<Helper> helpers = new List<Helper>();
    float spawnAt, readyAt, until;
    bool spawned;
    float nextThink;
    int blows;

    static void Hook()
    {
        if (hooked) return;
        hooked = true;

        // The handlers are added only once for the whole process, and EndAll clears every army at
        // the start and end of each round.
        RoundEvents.Started += EndAll;
        RoundEvents.Ended   += EndAll;
    }

    static void EndAll()
    {
        // This loops over a copy because each Destroy runs OnDestroy, which removes the runner
        // from Running.
        foreach (var r in Running.ToArray())
            if (r != null) Destroy(r.gameObject);
    }

    /// <summary>
    /// Run a helper army around a caster. The helpers stand in a fan in front of the caster and rise
    /// after the spell's `settings` timing. Returns how many helpers were placed.
    /// </summary>
    public static int Begin(IHelperArmySpell spell, HelperArmySettings settings, Pawn caster, NetworkIdentity casterId)
    {
        if (spell == null || caster == null || GameParts.DecoyPrefab == null) return 0;

        // At least one and at most eight helpers, whatever the settings ask for.
        int count = Mathf.Clamp(settings.Count, 1, 8);

        // The caster's aim direction, or where the caster is facing.
        PokeAim.Get(caster, out var eye, out var aimPoint);
        Vector3 aimHere = DomainHelpers.Flat(aimPoint);
        // When the aim is nearly vertical, the flattened vector is close to zero and cannot be
        // normalized. The caster's facing is used instead.
        if (aimHere.sqrMagnitude < 0.0001f)
            aimHere = DomainHelpers.Flat(caster.transform.forward);
        aimHere.Normalize();

        // One spot per heading of the fan. Each distance is tried in turn. The first spot that is
        // not behind a wall, stands on the floor and is not too close to another spot is taken.
        // A heading with no such spot is skipped.
        var spots = new List<Vector3>();
        for (int i = 0; i < count; i++)
        {
            // The headings are spread evenly from -FanDegrees to +FanDegrees. For example, with
            // count 3 and 40 degrees they are -40, 0 and 40. With one helper it goes straight
            // ahead.
            float deg = count == 1 ? 0f : Mathf.Lerp(-settings.FanDegrees, settings.FanDegrees, i / (float)(count - 1));
            Vector3 heading = Quaternion.Euler(0f, deg, 0f) * aimHere;
            foreach (float r in settings.Distances)
            {
                Vector3 want = caster.transform.position + heading * r;
                if (Combat.BlockedByWall(caster.transform.position + Vector3.up, want + Vector3.up, caster.transform)) continue;
                if (!Decoys.OnFloor(want, 1.5f, out var spot)) continue;
                // Spots closer than 1.2m to a spot already taken are rejected. The squared
                // distance avoids a square root.
                if (spots.Exists(s => (s - spot).sqrMagnitude < 1.2f * 1.2f)) continue;
                spots.Add(spot);
                break;
            }
        }
        if (spots.Count == 0) return 0;

        // Hook runs only once a spot exists, so a cast that places nothing subscribes to nothing.
        Hook();

        var runner = new GameObject("MOD_HelperArmy_" + settings.Label).AddComponent<HelperArmyRunner>();
        Running.Add(runner);
        runner.spell        = spell;
        runner.spellComponent = spell as Spell;
        runner.settings     = settings;
        runner.caster       = caster;
        runner.casterId     = casterId;
        runner.spawnAt      = Time.time + Mathf.Max(0f, settings.OpenTime);
        runner.readyAt      = runner.spawnAt + Mathf.Max(0f, settings.RiseTime);
        // The active phase lasts between 3 and 300 seconds after the rise, whatever Duration says.
        // until is the hard end of the army.
        runner.until        = runner.readyAt + Mathf.Clamp(settings.Duration, 3f, 300f);

        foreach (var s in spots)
        {
            runner.helpers.Add(new Helper { Spot = s });
            spell.SvHelperSpot(s, settings.OpenTime);   // every spot is announced at once; the helpers rise after OpenTime
        }
        Plugin.Log.LogInfo($"{settings.Label}: {spots.Count} helper(s) on the way.");
        return spots.Count;
    }

    void Update()
    {
        // Unity's == on a destroyed object is true while the reference is still set. So this ends
        // the army only when the spell component existed and has since been destroyed. A spell
        // that is not a Spell at all leaves spellComponent a real null and keeps running.
        if (!NetworkServer.active || spell == null || spellComponent == null && !ReferenceEquals(spellComponent, null))
        {
            Destroy(gameObject);
            return;
        }

        try
        {
            // Losses are not checked before Raise, because Pawn is still null then and the loop
            // would break every helper.
            if (!spawned)
            {
                if (Time.time >= spawnAt) Raise();
                return;
            }

            // Losses: a helper breaks when it is dead, has been hit too often, or is low on health.
            bool anyAlive = false;
            foreach (var s in helpers)
            {
                if (s.Gone) continue;
                if (s.Pawn == null || s.Pawn.IsDead) { Break(s); continue; }
                if (s.WasHit)
                {
                    s.WasHit = false;
                    s.Hits++;
                    // HitsToBreak of zero or less still breaks a helper on its first hit.
                    if (s.Hits >= Mathf.Max(1, settings.HitsToBreak)
                        || s.Pawn.Hurtbox != null && s.Pawn.Hurtbox.Health <= 35)
                    { Break(s); continue; }
                }
                anyAlive = true;
            }
            // The army ends when every helper is gone or time is up. OnDestroy then removes any
            // helpers still standing.
            if (!anyAlive || Time.time >= until) { Destroy(gameObject); return; }

            // They come to life once fully risen.
            if (Time.time < readyAt) return;

            // Targets are re-chosen every 0.5 seconds, but blows are checked every frame.
            if (Time.time >= nextThink) { nextThink = Time.time + 0.5f; Think(); }
            Fight();
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"{settings.Label} failed: {e}");
            Destroy(gameObject);
        }
    }

    void Raise()
    {
        spawned = true;
        // Each helper is given the time left to the army's hard end, so its look lasts exactly as
        // long as the army.
        float liveFor = until - Time.time;
        foreach (var s in helpers)
        {
            // Face away from the caster.
            Vector3 toCaster = caster != null ? DomainHelpers.Flat(s.Spot - caster.transform.position) : Vector3.forward;
            if (toCaster.sqrMagnitude < 0.0001f) toCaster = Vector3.forward;

            var p = Decoys.Spawn(s.Spot, Quaternion.LookRotation(toCaster), casterId, spellComponent, settings.Scale);
            // A helper that fails to spawn is marked Gone, so the loss check skips it and does not
            // count it as alive.
            if (p == null) { s.Gone = true; continue; }

            s.Pawn = p;
            if (p.Hurtbox != null)
                p.Hurtbox.HitEvent += s.OnHit = () => { s.WasHit = true; };
            spell.SvHelperDress(p, liveFor, settings.RiseTime);
        }
    }

    /// <summary>
    /// Each helper picks an enemy to attack. The choice avoids sending many helpers to the same enemy.
    /// </summary>
    void Think()
    {
        // How many of my surviving helpers each foe already has, so nobody gets a third while others starve.
        var load = new Dictionary<NpcBehaviour, int>();
        foreach (var s in helpers)
        {
            // Only foes that are still alive count toward the load.
            if (s.Gone || s.Target == null || s.Target.IsKilled) continue;
            load[s.Target] = load.TryGetValue(s.Target, out int n) ? n + 1 : 1;
        }

        foreach (var s in helpers)
        {
            if (s.Gone || s.Pawn == null) continue;

            Vector3 me = s.Pawn.transform.position;

            // Keep the one you have unless it died or wandered off.
            if (s.Target != null && (s.Target.IsKilled || (s.Target.transform.position - me).sqrMagnitude > 40f * 40f))
            {
                // This step lowers the count for the dropped foe, so the pick below sees one fewer
                // helper on it. The entry stays in the dictionary, and a count of zero adds no
                // penalty.
                if (load.ContainsKey(s.Target)) load[s.Target]--;
                s.Target = null;
            }

            if (s.Target == null)
            {
                // Nearest enemy in range, with a penalty for those that other helpers already chase.
                NpcBehaviour best = null;
                float bestScore = float.MaxValue;
                foreach (var n in Combat.FindEnemies(me, 30f))
                {
                    float score = (n.transform.position - me).sqrMagnitude
                                  + (load.TryGetValue(n, out int c) ? c * 60f : 0f);   // a heavy detour for the choice that would double up
                    if (score < bestScore) { bestScore = score; best = n; }
                }
                s.Target = best;
                // The load is raised at once, so helpers later in this same pass already see this
                // choice.
                if (best != null) load[best] = load.TryGetValue(best, out int c) ? c + 1 : 1;
            }

            if (s.Target != null)
            {
                // A foe always comes before a prop. The prop is dropped so the other helpers can
                // take it.
                s.Prop = null;
                Decoys.Send(s.Pawn, s.Target.transform, sprint: true);
                s.Target.OnAggro(s.Pawn.netIdentity);
                continue;
            }

            // No living foe nearby: go for a breakable prop.
            if (s.Prop == null || !Combat.IsBreakable(s.Prop, false) || (s.Prop.transform.position - me).sqrMagnitude > 16 * 16)
            {
                s.Prop = null;
                if (settings.PropDamage > 0)
                {
                    var prop = Combat.NearestBreakable(me + Vector3.up, 12f, false);
                    // Two helpers never go for the same prop.
                    if (prop != null && !helpers.Exists(o => !ReferenceEquals(o, s) && !o.Gone && o.Prop == prop))
                        s.Prop = prop;
                }
            }

            if (s.Prop != null)
            {
                // The center is cached at think time, and Fight measures reach against it.
                s.PropCenter = Transmute.BoundsOf(s.Prop.gameObject).center;
                Decoys.Send(s.Pawn, s.Prop.transform, sprint: true);
            }
            else if (caster != null && !caster.IsDead)
            {
                Decoys.Send(s.Pawn, caster.transform, sprint: false);   // nothing to do: stay with the caster
            }
        }
    }

    /// <summary>Each helper that is in reach lands the spell's blows, on its own clock.</summary>
    void Fight()
    {
        int dmg = Mathf.Max(0, settings.Damage);
        int propDmg = Mathf.Max(0, settings.PropDamage);

        foreach (var s in helpers)
        {
            // NextBlow is set only when a blow lands, so a helper out of reach tries again on the
            // next frame.
            if (s.Gone || s.Pawn == null || Time.time < s.NextBlow) continue;

            Vector3 at = s.Pawn.transform.position + Vector3.up;

            if (s.Target != null && !s.Target.IsKilled)
            {
                Vector3 target = s.Target.CenterPosition;
                // Reach grows with the foe's scale. For example, a foe of scale 2 gives 2.3 + 0.7
                // = 3.0m.
                float reach = 2.3f + 0.35f * s.Target.transform.lossyScale.x;
                if ((target - at).sqrMagnitude > reach * reach) continue;

                s.NextBlow = Time.time + UnityEngine.Random.Range(0.9f, 1.3f);
                // The blow is aimed level at the foe and then tilted slightly upward.
                Vector3 dir = (DomainHelpers.Flat(target - at)).normalized + Vector3.up * 0.2f;
                dir = dir.normalized;
                Vector3 at2 = Vector3.Lerp(at, target, 0.65f);

                Combat.HitNpc(s.Target, dmg, dir, 5f, casterId);
                if (propDmg > 0) Combat.SmashObjects(casterId, at2, 1.4f, propDmg, 6f);
                blows++;
                spell.SvHelperHit(at2, dir);
            }
            else if (s.Prop != null && propDmg > 0)
            {
                Vector3 c = s.PropCenter;
                Vector2 d = new Vector2(c.x - at.x, c.z - at.z);   // distance on the ground plane only
                if (d.sqrMagnitude > 1.9f * 1.9f) continue;

                // This is checked only once the helper is in reach. A prop broken in the meantime
                // is dropped here and picked again on the next think.
                if (!Combat.IsBreakable(s.Prop, false)) { s.Prop = null; continue; }
                s.NextBlow = Time.time + UnityEngine.Random.Range(0.8f, 1.2f);
                Vector3 dir = (DomainHelpers.Flat(c - at)).normalized + Vector3.up * 0.2f;
                dir = dir.normalized;

                Combat.SmashObjects(casterId, c, 1.1f, propDmg, 6f, false);
                blows++;
                spell.SvHelperHit(Vector3.Lerp(at, c, 0.7f), dir);
            }
        }
    }

    void Break(Helper s)
    {
        // Break can run from both Update and OnDestroy. Gone makes the second call do nothing.
        if (s.Gone) return;
        s.Gone = true;
        try
        {
            if (s.Pawn != null)
            {
                if (s.OnHit != null && s.Pawn.Hurtbox != null) s.Pawn.Hurtbox.HitEvent -= s.OnHit;
                // This is the same destroyed-object test as in Update. SvHelperGone is skipped
                // only when the spell component was destroyed. A spell that is not a Spell still
                // gets the call.
                if (spell != null && (spellComponent != null || ReferenceEquals(spellComponent, null)))
                    spell.SvHelperGone(s.Pawn.netId, s.Pawn.transform.position);
                Decoys.Remove(s.Pawn);
            }
        }
        catch (Exception e) { Plugin.Log.LogWarning($"{settings.Label} cleanup: {e.Message}"); }
    }

    void OnDestroy()
    {
        Running.Remove(this);
        // Off the server, the helpers are not removed and the log line is skipped.
        if (!NetworkServer.active) return;
        foreach (var s in helpers) Break(s);
        Plugin.Log.LogInfo($"{settings?.Label ?? "Helpers"} over ({blows} blow(s) landed).");
    }
}

internal class NpcHold : MonoBehaviour
{
    private class Entry
    {
        public NpcBehaviour Npc;
        public bool Locked;
        public float NextCheck;
        public readonly Dictionary<string, float> Until = new Dictionary<string, float>();
    }

    static NpcHold instance;
    static NpcHold Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("MOD_NpcHold").AddComponent<NpcHold>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }

    readonly Dictionary<NpcBehaviour, Entry> held = new Dictionary<NpcBehaviour, Entry>();
    readonly List<NpcBehaviour> scratch = new List<NpcBehaviour>();

    /// <summary>
    /// Keep a monster locked where it is. Several holds can share one monster. Each hold is named
    /// by its key, and the monster is let go only when every hold has ended.
    /// </summary>
    public static bool Add(NpcBehaviour npc, string key, float seconds = 0f)
    {
        if (!NetworkServer.active || npc == null || npc.IsKilled || npc.npcToggler == null || Combat.IsPlayerControlled(npc)) return false;

        var n = Instance;
        // One entry is kept per monster, and each hold is a key inside it.
        if (!n.held.TryGetValue(npc, out var e)) n.held[npc] = e = new Entry { Npc = npc };

        // Zero or negative seconds hold the monster until it is released.
        float until = seconds > 0f ? Time.time + seconds : float.PositiveInfinity;
        // Adding the same key again only extends the end time. It never shortens it.
        e.Until[key] = e.Until.TryGetValue(key, out float already) ? Mathf.Max(already, until) : until;
        // If the lock RPC threw, Locked stays false, and Update tries the lock again on its next
        // check.
        if (!e.Locked) n.Lock(e);
        return true;
    }

    /// <summary>Let one hold go (the others keep theirs).</summary>
    public static void Release(NpcBehaviour npc, string key)
    {
        if (instance == null || npc == null || !instance.held.TryGetValue(npc, out var e)) return;
        e.Until.Remove(key);
        if (e.Until.Count == 0) instance.Let(e);
    }

    /// <summary>Let go of every monster that is being held with this key.</summary>
    public static void ReleaseKey(string key)
    {
        if (instance == null) return;
        instance.scratch.Clear();
        instance.scratch.AddRange(instance.held.Keys);
        foreach (var n in instance.scratch)
            Release(n, key);
    }

    /// <summary>Drop every hold whose key starts with this prefix.</summary>
    public static void ReleasePrefix(string prefix)
    {
        if (instance == null) return;
        instance.scratch.Clear();
        instance.scratch.AddRange(instance.held.Keys);
        foreach (var n in instance.scratch)
        {
            if (n == null || !instance.held.TryGetValue(n, out var e)) continue;
            var stale = new List<string>();
            foreach (string k in e.Until.Keys) if (k.StartsWith(prefix, StringComparison.Ordinal)) stale.Add(k);
            foreach (string k in stale) e.Until.Remove(k);
            if (e.Until.Count == 0) instance.Let(e);
        }
    }

    /// <summary>
    /// Is this monster being held? With a `key`, it checks for that hold only. Without a key, it
    /// checks for any hold.
    /// </summary>
    public static bool IsHeld(NpcBehaviour npc, string key = null)
    {
        if (instance == null || npc == null || !instance.held.TryGetValue(npc, out var e)) return false;
        return key != null ? e.Until.ContainsKey(key) : e.Until.Count > 0;
    }

    void Lock(Entry e)
    {
        try { e.Npc.npcToggler.RpcLockNpc(); e.Locked = true; }
        catch (Exception ex) { Plugin.Log.LogWarning($"Couldn't hold a monster: {ex.Message}"); }
        e.NextCheck = Time.time + 0.25f;
    }

    void Let(Entry e)
    {
        // The entry leaves the table first. Settle sees a monster still in the table as locked
        // again and skips it.
        held.Remove(e.Npc);
        if (!e.Locked || e.Npc == null || e.Npc.IsKilled) return;
        try { if (e.Npc.npcToggler != null) e.Npc.npcToggler.RpcUnlockNpc(); } catch (Exception) { }
        e.Locked = false;
        // The grounding check waits 0.35 seconds after the unlock.
        settle[e.Npc] = Time.time + 0.35f;   // a released monster may be left off the NavMesh
    }

    // Released monsters to check shortly after they were let go.
    readonly Dictionary<NpcBehaviour, float> settle = new Dictionary<NpcBehaviour, float>();
    readonly List<NpcBehaviour> settleScratch = new List<NpcBehaviour>();

    void Settle()
    {
        settleScratch.Clear();
        float now = Time.time;
        foreach (var kv in settle) if (now >= kv.Value) settleScratch.Add(kv.Key);
        foreach (var n in settleScratch)
        {
            settle.Remove(n);
            if (n == null || n.IsKilled || held.ContainsKey(n)) continue;   // locked again since: leave it be
            try { Ground(n); } catch (Exception) { }
        }
    }

    /// <summary>
    /// Put a released monster that is off the NavMesh back on it when a nearby point exists.
    /// Otherwise turn its navigation off so it drops to the floor.
    /// </summary>
    static void Ground(NpcBehaviour npc)
    {
        var agent = npc.Agent;
        // Only a monster whose navigation agent is on but off the NavMesh is touched.
        if (agent == null || !agent.enabled || agent.isOnNavMesh || Combat.IsPlayerControlled(npc)) return;

        Vector3 at = npc.transform.position;
        if (NavMesh.SamplePosition(at, out var on, 3f, NavMesh.AllAreas)
            && Mathf.Abs(on.position.y - at.y) < 2.5f && agent.Warp(on.position))
        {
            Plugin.Log.LogInfo($"A monster let go off the floor was set back on it ({Vector3.Distance(at, on.position):0.#}m away).");
            return;
        }
        if (npc.npcToggler == null) return;
        npc.npcToggler.SvDisableNavigation(true);
        Plugin.Log.LogInfo("A monster let go in mid-air drops to the floor.");
    }

    void Update()
    {
        if (!NetworkServer.active) { held.Clear(); settle.Clear(); Destroy(gameObject); return; }
        if (settle.Count > 0) Settle();
        if (held.Count == 0) return;

        scratch.Clear();
        scratch.AddRange(held.Keys);
        float now = Time.time;
        foreach (var n in scratch)
        {
            if (!held.TryGetValue(n, out var e)) continue;
            if (n == null || n.IsKilled) { held.Remove(n); continue; }

            List<string> done = null;
            // The list is made only when some hold has expired, so a frame with nothing due
            // allocates nothing.
            foreach (var kv in e.Until) if (now >= kv.Value) (done ?? (done = new List<string>())).Add(kv.Key);
            if (done != null) foreach (string k in done) e.Until.Remove(k);
            if (e.Until.Count == 0) { Let(e); continue; }
            if (now < e.NextCheck) continue;
            e.NextCheck = now + 0.25f;

            try
            {
                // Whoever is wearing the body owns it: stop re-locking it.
                if (Combat.IsPlayerControlled(n))
                {
                    if (e.Locked) { n.npcToggler.RpcUnlockNpc(); e.Locked = false; }
                    continue;
                }
                // The lock is sent again if it failed earlier or if the monster's agent has come
                // back on.
                if (!e.Locked || (n.Agent != null && n.Agent.enabled)) Lock(e);
            }
            catch (Exception) { held.Remove(n); }
        }
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

[HarmonyPatch(typeof(PawnHurtbox), "SvDoKill")]
internal static class PlayerShieldKillPatch
{
    internal static bool KillingEveryone;

    [HarmonyPriority(Priority.First)]
    static bool Prefix(PawnHurtbox __instance)
    {
        // On the server, a kill on a protected pawn is cancelled. KillingEveryone and any
        // exception let the original kill run.
        try { return KillingEveryone || !NetworkServer.active || !PlayerShield.Protects(__instance.pawn); }
        catch (Exception) { return true; }
    }
}

/// <summary>
/// Protects players from death only. While a player has an active shield entry, the killing blow is
/// not applied. A player can have several entries, one for each key.
/// </summary>
internal class PlayerShield : MonoBehaviour
{
    private class Entry
    {
        public Pawn Pawn;
        public PawnHurtbox Hurtbox;
        public readonly Dictionary<string, float> Until = new Dictionary<string, float>();   // key -> end time
    }

    static PlayerShield instance;
    static PlayerShield Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("MOD_PlayerShield").AddComponent<PlayerShield>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }

    readonly Dictionary<Pawn, Entry> shielded = new Dictionary<Pawn, Entry>();
    readonly List<Pawn> scratch = new List<Pawn>();

    /// <summary>
    /// Keep a player from dying until `seconds` are over (0: until released).
    /// </summary>
    public static void Add(Pawn pawn, string key, float seconds)
    {
        if (!NetworkServer.active || pawn == null || pawn.Hurtbox == null) return;

        var i = Instance;
        if (!i.shielded.TryGetValue(pawn, out var e)) i.shielded[pawn] = e = new Entry { Pawn = pawn, Hurtbox = pawn.Hurtbox };
        float until = seconds > 0f ? Time.time + seconds : float.PositiveInfinity;
        // Each key adds exactly one invulnerable lock, and Drop takes one off per key removed. A
        // repeated key must not add a second lock.
        if (e.Until.TryGetValue(key, out float already))
        {
            e.Until[key] = Mathf.Max(already, until);   // the same key again extends it, not doubles it
            return;
        }

        e.Until[key] = until;
        try
        {
            e.Hurtbox.SvIncreaseInvulnerableLocks();
            // Also count a death lock, capped.
            if (e.Hurtbox.DeathInvulnerableLocks < 250) e.Hurtbox.DeathInvulnerableLocks++;
        }
        catch (Exception ex)
        {
            // If adding the locks threw, the key is removed again, so no later Drop is made for a
            // lock that was never added.
            e.Until.Remove(key);
            Plugin.Log.LogWarning($"Couldn't protect a player: {ex.Message}");
        }
    }

    /// <summary>Is this player protected from death right now?</summary>
    public static bool Protects(Pawn pawn)
    {
        if (instance == null || pawn == null || !instance.shielded.TryGetValue(pawn, out var e)) return false;
        float now = Time.time;
        // This checks the end times directly, so an expired key stops protecting at once, even
        // before Update removes it.
        foreach (var kv in e.Until) if (now < kv.Value) return true;
        return false;
    }

    /// <summary>Take one shield down off a player.</summary>
    public static void Remove(Pawn pawn, string key)
    {
        if (instance == null || pawn == null || !instance.shielded.TryGetValue(pawn, out var e)) return;
        if (!e.Until.Remove(key)) return;
        Drop(e);
        if (e.Until.Count == 0) instance.shielded.Remove(pawn);
    }

    /// <summary>Does this player already have this shield up?</summary>
    public static bool Has(Pawn pawn, string key)
    {
        return instance != null && pawn != null && instance.shielded.TryGetValue(pawn, out var e) && e.Until.ContainsKey(key);
    }

    static void Drop(Entry e)
    {
        try
        {
            if (e.Hurtbox == null) return;
            e.Hurtbox.SvDecreaseInvulnerableLocks();
            if (e.Hurtbox.DeathInvulnerableLocks > 0) e.Hurtbox.DeathInvulnerableLocks--;
        }
        catch (Exception) { }
    }

    void Update()
    {
        if (!NetworkServer.active) { shielded.Clear(); Destroy(gameObject); return; }
        if (shielded.Count == 0) return;

        scratch.Clear();
        scratch.AddRange(shielded.Keys);
        float now = Time.time;
        foreach (var p in scratch)
        {
            if (!shielded.TryGetValue(p, out var e)) continue;
            // The entry is removed without Drop, so its locks are not given back here.
            if (p == null || e.Hurtbox == null) { shielded.Remove(p); continue; }

            List<string> done = null;
            foreach (var kv in e.Until) if (now >= kv.Value) (done ?? (done = new List<string>())).Add(kv.Key);
            if (done == null) continue;
            // Each expired key gives back its own lock.
            foreach (string k in done) { e.Until.Remove(k); Drop(e); }
            if (e.Until.Count == 0) shielded.Remove(p);
        }
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}
