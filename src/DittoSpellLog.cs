using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>A rolling log of the spells cast on the server this round, so
/// another player's spell instance can be found again. A spell destroyed
/// since it was logged reads back as null and is skipped.</summary>
internal static class DittoSpellLog
{
    public struct Entry
    {
        public Spell Spell;
        public uint CasterId;
        public Vector3 At;
        public float Time;
    }

    private static readonly List<Entry> Recent = new List<Entry>();
    private static bool hooked;

    private const int Keep = 64;

    public static event System.Action<Spell, Pawn> Cast;

    /// <summary>Hooks the game's spell casts once; later calls do nothing. The log
    /// holds this round's casts only, so a round starting or ending empties it.</summary>
    public static void Ensure()
    {
        if (hooked) return;
        hooked = true;
        Spell.OnSpellCast += OnCast;
        RoundEvents.Started += Recent.Clear;
        RoundEvents.Ended += Recent.Clear;
    }

    private static void OnCast(Spell s)
    {
        try
        {
            // Voice spells and borrowed copies are never logged.
            if (!NetworkServer.active || s == null || s is VoiceSpell
                || DittoBorrow.IsBorrowed(s)) return;
            NetworkIdentity id = s.NetworkcasterIdentity;
            Pawn caster = id != null ? id.GetComponent<Pawn>() : null;
            if (caster == null) return;
            Recent.Add(new Entry
            {
                Spell = s, CasterId = caster.netId,
                At = caster.transform.position, Time = Time.time,
            });
            // At most 64 entries are kept. The oldest is dropped first.
            if (Recent.Count > Keep) Recent.RemoveAt(0);
            // Fires only for spells that were logged, after the entry is added.
            Cast?.Invoke(s, caster);
        }
        catch (System.Exception e)
        {
            // Errors are logged and swallowed here, never rethrown.
            Plugin.Log.LogWarning($"Ditto spell log: {e.Message}");
        }
    }

    /// <summary>The newest spell cast near a point, if still fresh enough.</summary>
    public static Spell Latest(Vector3 near, float radius, float maxAge)
    {
        float r2 = radius * radius;
        for (int i = Recent.Count - 1; i >= 0; i--)
        {
            Entry e = Recent[i];
            // Entries are appended in time order. Once one is too old, every earlier one is too,
            // so the scan stops.
            if (Time.time - e.Time > maxAge) break;
            // A destroyed spell compares equal to null under Unity and is skipped.
            if (e.Spell == null) continue;
            if ((e.At - near).sqrMagnitude > r2) continue;
            if (DittoBorrow.Copyable(e.Spell)) return e.Spell;
        }
        return null;
    }
}
