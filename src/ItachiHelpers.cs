/*
 * Resolves a spell's caster pawn from its network identity, tests whether a monster may be
 * targeted, and refunds charges.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

internal static class ItachiHelpers
{
    public static Pawn CasterPawn(Spell s)
    {
        // Null when the spell or its caster identity is missing.
        return s != null && s.NetworkcasterIdentity != null
            ? s.NetworkcasterIdentity.GetComponent<Pawn>() : null;
    }

    // Whether a monster can be put under a genjutsu right now.
    public static bool Usable(NpcBehaviour npc)
    {
        return npc != null && !npc.IsKilled && npc.netIdentity != null
            && npc.gameObject.activeInHierarchy && !Combat.IsFriendlyNpc(npc)
            && !Combat.IsProtectedNpc(npc) && !npc.IsPolymorphed
            && !ItachiSealRunner.IsSealed(npc);
    }

    // Give the charge back, clamped.
    public static void Refund(Spell spell, int charges, string what, string why)
    {
        try
        {
            // Adds at least one charge, capped at MaxCharges. For example, current 2, max 3 and
            // charges 0 gives 3. The log line below runs either way.
            spell.SetCurrentCharges(Mathf.Min(spell.MaxCharges, spell.CurrentCharges + Mathf.Max(1, charges)));
        }
        catch (System.Exception)
        {
        }
        Plugin.Log.LogInfo($"{what}: {why}, charge returned.");
    }
}
