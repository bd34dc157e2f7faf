using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Keeps one live mark per caster, decides whether a mark still stands, and puts marks out when they lapse or when a
/// round starts or ends. <see cref="Get"/> resolves the running mark for a caster.
/// </summary>
internal class MinatoMarks : MonoBehaviour
{
    internal class Mark
    {
        public Pawn Caster;       // who hung it; a mark dies with its caster
        public uint CasterId;     // key for the table
        public NetworkIdentity Target;
        public float Until;
        public MinatoThunderGodSpell Spell;   // whoever hung it, so it can be told when the mark ends
    }

    private static readonly Dictionary<uint, Mark> Marks = new Dictionary<uint, Mark>();

    private static MinatoMarks instance;
    private static bool hooked;
    private float next;

    public static Mark Get(Pawn caster)
    {
        // A caster object reused under the same netId does not match the stored Caster, so a stale
        // mark is not handed back.
        if (caster == null || !Marks.TryGetValue(caster.netId, out var m)) return null;
        // A lapsed mark is reported as absent here but stays in the table until Update or ClearAll
        // removes it and tells its spell.
        if (m.Caster != caster || !Live(m)) return null;
        return m;
    }

    public static void Set(MinatoThunderGodSpell spell, Pawn caster, NetworkIdentity target, float seconds)
    {
        // The host object is made on first use and kept across scene loads, so Update keeps
        // sweeping marks after a level change.
        if (instance == null)
        {
            var go = new GameObject("MOD_MinatoMarks");
            instance = go.AddComponent<MinatoMarks>();
            UnityEngine.Object.DontDestroyOnLoad(go);
        }
        // The round events are subscribed once per process; a second subscription would run
        // ClearAll twice per event.
        if (!hooked)
        {
            hooked = true;
            RoundEvents.Started += ClearAll;   // never let a mark straddle a round
            RoundEvents.Ended += ClearAll;
        }
        // A caster holds at most one mark: a new one replaces the old without telling the old
        // mark's spell.
        Marks[caster.netId] = new Mark
        {
            Caster = caster, CasterId = caster.netId, Target = target,
            Until = Time.time + seconds, Spell = spell
        };
    }

    /// <summary>Still standing: its caster alive, its time not run out, and what it homes on still alive.</summary>
    private static bool Live(Mark m)
    {
        return m != null && m.Caster != null && Time.time < m.Until && TargetAlive(m.Target);
    }

    /// <summary>A target is gone when its object is inactive or destroyed, a monster is killed, or a player is dead or has left.</summary>
    public static bool TargetAlive(NetworkIdentity id)
    {
        // A destroyed or disabled object counts as gone before any component is looked at.
        if (id == null || !id.gameObject.activeInHierarchy) return false;
        var npc = id.GetComponent<NpcBehaviour>();
        if (npc != null) return !npc.IsKilled;
        var p = id.GetComponent<Pawn>();
        // An identity that is neither monster nor player counts as alive while its object is
        // active.
        return p == null || (!p.IsDead && !p.IsExtracted);
    }

    /// <summary>Drop every mark, telling each spell on the server.</summary>
    private static void ClearAll()
    {
        // Off the server the spells are not told, since SvClear is server work; the table is only
        // emptied.
        if (!NetworkServer.active) { Marks.Clear(); return; }
        foreach (var m in Marks.Values) Tell(m);
        Marks.Clear();
    }

    private static void Tell(Mark m)
    {
        // A failing spell must not stop the other marks from being cleared, so its exception is
        // swallowed.
        try { if (m.Spell != null) m.Spell.SvClear(m.CasterId); }
        catch (Exception) { }
    }

    private readonly List<uint> scratch = new List<uint>();

    private void Update()
    {
        // Clients keep no marks; anything set there is dropped each frame.
        if (!NetworkServer.active) { Marks.Clear(); return; }
        if (Time.time < next || Marks.Count == 0) return;
        // Marks are checked four times a second, so a mark can outlive its time by up to 0.25 s.
        next = Time.time + 0.25f;     // a quarter second of lateness at most
        scratch.Clear();
        // The keys are copied first because Tell can run spell code that may change the table
        // during the walk.
        scratch.AddRange(Marks.Keys);
        foreach (var k in scratch)
        {
            if (!Marks.TryGetValue(k, out var m) || Live(m)) continue;
            Marks.Remove(k);
            Tell(m);
            // The reason follows the order of the checks in Live: caster gone, then time, then
            // target.
            Plugin.Log.LogInfo("Flying Thunder God: a mark ended (" +
                (m.Caster == null ? "its caster left" : Time.time >= m.Until ? "time's up" : "the marked one is gone") + ").");
        }
    }

    private void OnDestroy() { if (instance == this) instance = null; }

    /// <summary>A readable name for a target: a player's name, otherwise the object's name.</summary>
    public static string Describe(NetworkIdentity id)
    {
        if (id == null) return "nothing";
        var p = id.GetComponent<Pawn>();
        if (p != null) return p.PlayerName;
        return id.name;
    }

    /// <summary>
    /// An aim point on a target: the top centre of a monster's bounds, otherwise head height scaled to the target.
    /// </summary>
    public static Vector3 MarkPoint(NetworkIdentity id)
    {
        if (id == null) return Vector3.zero;
        var npc = id.GetComponent<NpcBehaviour>();
        if (npc != null)
        {
            var b = Transmute.BoundsOf(npc.gameObject);
            return new Vector3(b.center.x, b.max.y, b.center.z);
        }
        // A 1-unit-tall target aims at 1.9 above its feet; scale is clamped to 0.2 to 3, so at
        // most 5.7 above.
        return id.transform.position + Vector3.up * (1.9f * Mathf.Clamp(id.transform.lossyScale.y, 0.2f, 3f));
    }

    /// <summary>
    /// A floor point beside a target for the caster to land on, on the side they come from where it is clear, otherwise
    /// turned a little each way. Falls back to a decoy floor spot, then the floor under the target, then a point beside it.
    /// </summary>
    public static Vector3 Beside(NetworkIdentity target, Vector3 from, Transform casterRoot)
    {
        Vector3 centre; float span;
        var npc = target.GetComponent<NpcBehaviour>();
        if (npc != null)
        {
            var b = Transmute.BoundsOf(npc.gameObject);
            centre = b.center;
            // Span is the larger horizontal half-size, clamped to 0.3 to 4; a 10-wide monster
            // counts as 4.
            span = Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z), 0.3f, 4f);
        }
        else
        {
            centre = target.transform.position + Vector3.up * (0.9f * Mathf.Clamp(target.transform.lossyScale.y, 0.2f, 3f));
            span = 0.35f;
        }
        // A floor above the centre counts as none; a short probe is tried first, then up to 40
        // below.
        var anyFloor = TryFloor(centre, casterRoot, 8f, out var floor) && floor.y <= centre.y;
        if (!anyFloor) anyFloor = TryFloor(centre, casterRoot, 40f, out floor) && floor.y <= centre.y;
        // The landing spot is 0.9 past the body's edge; a player target gives 0.35 + 0.9 = 1.25.
        float reach = span + 0.9f;
        var dir = DomainHelpers.Flat(from - centre);
        // When the caster stands almost on the centre, the target's facing is used instead.
        if (dir.sqrMagnitude < 0.01f) dir = DomainHelpers.Flat(target.transform.forward);
        dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
        var feet = floor + Vector3.up * 0.9f;
        // Straight beside first; if anything is in the way, a little round each way before giving in.
        foreach (float a in new[] { 0f, 40f, -40f, 80f, -80f, 120f, -120f, 180f })
        {
            var o = Quaternion.Euler(0f, a, 0f) * dir;
            // The ray runs 0.35 past reach and must be clear to at least reach + 0.3, leaving room
            // for the 0.3 radius.
            if (Combat.FreeDistance(feet, o, reach + 0.35f, 0.3f, casterRoot) < reach + 0.3f) continue;
            if (!TryFloor(floor + o * reach + Vector3.up * 1f, casterRoot, 3f, out var f)) continue;
            // A spot more than 1.2 above or below the target's floor is rejected as a different
            // level.
            if (Mathf.Abs(f.y - floor.y) > 1.2f) continue;
            return f;
        }
        // Nothing clear all round: try a decoy floor spot near it.
        if (Decoys.OnFloor(anyFloor ? floor : centre, 2f, out var indoors)) return indoors;
        // With no floor found, the point beside the body centre is returned, still in the air.
        return anyFloor ? floor : (centre + dir * reach);
    }

    /// <summary>
    /// The first solid floor below a point within reach, skipping what the caster could pass through.
    /// </summary>
    public static bool TryFloor(Vector3 from, Transform casterRoot, float reach, out Vector3 floor)
    {
        var hits = Physics.RaycastAll(from + Vector3.up * 0.5f, Vector3.down, reach + 0.5f, ~0, QueryTriggerInteraction.Ignore);
        // RaycastAll returns hits in no set order, so they are sorted to find the nearest solid
        // one.
        Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        foreach (var h in hits)
            if (!Combat.IsPassable(h.collider, casterRoot))
            {
                floor = h.point;
                return true;
            }
        // On failure floor is the start point, which callers must not take as ground.
        floor = from;
        return false;
    }
}
