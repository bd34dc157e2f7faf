using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The borrow spells' visuals, announced on the casting spell's own effect channel so every
    // client can reconstruct them. Packing: x = pawn or copy id, y = kind.
    internal static class DittoCasts
    {
        /// <summary>
        /// Custom codes cast to SpellEffectType; they must stay apart from 15301 to 15303 used by
        /// the other Ditto spells.
        /// </summary>
        private const int DittoCopy = Fx.DittoCopyCode;
        private const int DittoHush = Fx.DittoHushCode;

        public static void Hush(Spell spell, Pawn pawn, UnityEngine.GameObject prefab)
        {
            try
            {
                // 0 means no live copy, and nothing is sent.
                uint copy = DittoBorrow.LastCopyFor(pawn, prefab);
                if (copy != 0 && spell != null)
                {
                    // x = the borrowed copy's netId: everyone hushes that copy
                    spell.RpcPlayEffect((SpellEffectType)DittoHush, Vector3.zero, new Quaternion(copy, 0, 0, 0));
                }
            }
            catch (System.Exception) { }
        }

        public static void Announce(Spell spell, Pawn pawn, UnityEngine.GameObject prefab, int kind)
        {
            try
            {
                // Hush goes first, so clients hide the copy before the cast visual plays.
                Hush(spell, pawn, prefab);
                spell.RpcPlayEffect((SpellEffectType)DittoCopy, pawn.transform.position,
                    new Quaternion(pawn.netId, kind, 0, 0));
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// True when the code was one of these, so the caller skips the base handler.
        /// </summary>
        public static bool Handle(Spell spell, int code, Quaternion rotation)
        {
            if (code == DittoHush)
            {
                // The netId travels as a float and is rounded back; ids come back exact only up to
                // 16,777,216.
                DittoBorrow.HushById((uint)Mathf.RoundToInt(rotation.x));
                return true;
            }
            if (code == DittoCopy)
            {
                Fx.DittoCopy(SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x)),
                    Mathf.RoundToInt(rotation.y));
                return true;
            }
            return false;
        }
    }
}
