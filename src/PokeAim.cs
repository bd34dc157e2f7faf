/*
 * Supplies spell start points. Get gives the aim ray. WandTip reads the wand model's tip on
 * whichever machine calls it. StartPoint lets a client prefer its own tip over a position sent by
 * the server when the two are close.
 */
using BepInEx.Bootstrap;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using System.Runtime.CompilerServices;
using UnityEngine;
using YAPYAP;
using YAPYAP.Npc;
using YAPYAP.Npc.Jester;

namespace JujutsuWand;

/// <summary>
/// Where a player's spell comes out: straight from the wand tip (when the held
/// wand model is ready on this client) and the way its owner is looking.
/// </summary>
internal static class PokeAim
{
    /// <summary>The pawn's look origin and normalized aim, falling back to its forward direction.</summary>
    public static void Get(Pawn pawn, out Vector3 origin, out Vector3 dir)
    {
        origin = pawn.LookOrigin;
        dir = pawn.AimDirection;
        // An aim shorter than 0.01 falls back to the body's forward, so callers get a nonzero
        // direction.
        if (dir.sqrMagnitude < 0.0001f)
        {
            dir = pawn.transform.forward;
        }
        dir.Normalize();
    }

    /// <summary>
    /// The wand model's client-side tip transform, if it's available right now.
    /// </summary>
    public static bool WandTip(Spell spell, out Vector3 tip)
    {
        tip = Vector3.zero;
        if (spell == null)
        {
            return false;
        }
        NetworkPuppetWandProp wand = spell.GetComponent<NetworkPuppetWandProp>();
        if (wand == null)
        {
            return false;
        }
        Transform t = wand.VFXTip != null ? wand.VFXTip : wand.WandTip;
        // An inactive tip object counts as unavailable, so callers use their fallback point.
        if (t == null || !t.gameObject.activeInHierarchy)
        {
            return false;
        }
        tip = t.position;
        return true;
    }

    /// <summary>
    /// The wand tip if it agrees with the sent origin (within a few metres —
    /// anything bigger is stale client state); otherwise the sent origin.
    /// </summary>
    public static Vector3 StartPoint(Spell spell, Vector3 sent)
    {
        // Compared on squared distance against 9: a tip 2 m from the sent point is used, while one
        // 4 m away is not.
        if (WandTip(spell, out Vector3 tip) && (tip - sent).sqrMagnitude < 3f * 3f)
        {
            return tip;
        }
        return sent;
    }
}
