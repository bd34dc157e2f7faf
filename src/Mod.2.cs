using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>A pawn by its net id (ids below one mean none), else the fallback.</summary>
    internal static class Who
    {
        public static Pawn Named(float id, Pawn fallback)
        {
            // Ids arrive as floats, so anything at or below 0.5 counts as none; 3.0 is rounded to
            // pawn 3.
            if (id > 0.5f)
            {
                Pawn pawn = SakuraHeal.PawnById((uint)Mathf.RoundToInt(id));
                if (pawn != null)
                {
                    return pawn;
                }
            }
            return fallback;
        }
    }

    /// <summary>An effect RPC of one of this mod's spells that throws is logged once and skipped instead of
    /// breaking the message; exceptions from the game's own spells pass through.</summary>
    [HarmonyPatch(typeof(Spell), "InvokeUserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion")]
    internal static class SpellEffectGuardPatch
    {
        private static readonly HashSet<string> Logged = new HashSet<string>();

        /// <summary>
        /// Returning null swallows the exception; returning it rethrows.
        /// </summary>
        private static Exception Finalizer(Exception __exception, NetworkBehaviour obj)
        {
            if (__exception == null)
            {
                return null;
            }
            // Only spells defined in this mod's assembly are guarded; the game's spells keep their
            // normal exception behaviour.
            if (obj == null || obj.GetType().Assembly != typeof(SpellEffectGuardPatch).Assembly)
            {
                return __exception;
            }
            try
            {
                string key = obj.GetType().Name + ": " + __exception.GetType().Name + " " + __exception.Message;
                // Each distinct spell, type and message is logged once, and at most 200 keys are
                // kept so the set cannot grow without bound.
                if (Logged.Count < 200 && Logged.Add(key))
                {
                    Plugin.Log.LogError("A spell effect failed and was skipped (" + key + ")\n" + __exception);
                }
            }
            catch (Exception) { }
            return null;
        }
    }

    /// <summary>How much slow a player may get: never below a quarter of crouch speed (at least 0.5).</summary>
    internal static class PlayerSlowLimit
    {
        /// <summary>
        /// Returns how much extra slow may be applied now, clamped to zero or more; without
        /// settings none is allowed.
        /// </summary>
        public static float Allowed(ControllerMovementComponent m, float want, float mineNow)
        {
            if ((object)m == null || (object)m._settings == null)
            {
                return 0f;
            }
            float crouch = m._settings.crouchSpeed;
            // With crouch speed 4 the floor is 1; with crouch speed 1 it is 0.5.
            float floor = Mathf.Max(0.5f, crouch * 0.25f);
            float additive = m.AdditiveWalkSpeed + mineNow;
            // Room left is crouch speed plus current additive speed, counting this mod's own slow,
            // minus the floor: crouch 4, additive 0 gives at most 3.
            return Mathf.Clamp(want, 0f, Mathf.Max(0f, crouch + additive - floor));
        }
    }
}
