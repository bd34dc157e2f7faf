/*
 * Shared Machamp state. NoGuard holds the netIds of pawns under No Guard, and Mult and Scale raise
 * damage for those pawns. Aura reads a pawn and duration from an RPC quaternion and plays the
 * matching start or end aura.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    internal static class MachampShared
    {
        public static readonly HashSet<uint> NoGuard = new HashSet<uint>();

        public static bool Unguarded(Pawn p) =>
            p != null && NoGuard.Contains(p.netId);

        public static float Mult(Pawn p) =>
            Unguarded(p) ? Mathf.Clamp(Cfg.MachampNoGuardDamageMultiplier.Value, 1f, 10f) : 1f;

        /// <summary>
        /// Damage 20 at a multiplier of 1.5 gives 30. Negative damage becomes 0.
        /// </summary>
        public static int Scale(int damage, Pawn p) =>
            Mathf.RoundToInt(Mathf.Max(0, damage) * Mult(p));

        // Auras ride the rpc's own fields: r.x = who, r.y = how long it lasts (start).
        public static void Aura(Spell s, int code, int startCode, string kind, Quaternion r)
        {
            Pawn t = Who.Named(r.x, ToshiroKit.Caster(s));
            if (t == null) return;
            // Any kind other than "bulk" or "strength" plays the No Guard visual.
            if (code == startCode)
            {
                if (kind == "bulk") Fx.MachampBulk(t, r.y);
                else if (kind == "strength") Fx.MachampStrength(t, r.y);
                else Fx.MachampNoGuard(t, r.y);
            }
            else Fx.MachampAuraEnd(t, kind);
        }
    }
}
