/*
 * Makes a position-swap spell that reuses SwapSpell's serialized setup but shows a grey-out
 * instead of the swap visuals. On Awake it copies SwapSpell's fields from a donor and then clears
 * the particle and VFX fields. A Harmony prefix on the swap-VFX RPC plays the swap sound at both
 * ends and a grey-out for Rinnegan casts, and it skips the original method for them.
 */
using System;
using HarmonyLib;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Rinnegan: the position swap, with a grey-out flash in place of the swap visuals.
    /// </summary>
    public class SasukeRinneganSpell : SwapSpell
    {
        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
                // Fields are copied from the donor only when one exists; the VFX fields below are
                // cleared after the copy either way.
                if (GameParts.SwapDonor != null)
                    Registry.CopyDeclaredSerializedFields(typeof(SwapSpell), GameParts.SwapDonor, this);
                swapParticles = new ParticleSystem[0];
                swapStartVFX = null;
                swapEndVFX = null;
            }
            base.Awake();
        }
    }

    [HarmonyPatch(typeof(SwapSpell), "UserCode_RpcSpawnSwapVfx__Vector3__Vector3__NetworkIdentity")]
    static class RinneganSwapPatch
    {
        static bool Prefix(SwapSpell __instance, Vector3 playerPos, Vector3 objectPos)
        {
            // Other SwapSpell instances go on to the original method.
            if (!(__instance is SasukeRinneganSpell)) return true;
            try
            {
                Fx.PlaySound(__instance.swapSfx, playerPos);
                Fx.PlaySound(__instance.swapSfx, objectPos);
                // The grey-out lasts between 0.1 and 10 seconds.
                Fx.Greyout(Mathf.Clamp(Cfg.RinneganGreySeconds.Value, 0.1f, 10f));
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Rinnegan effect failed: " + ex.Message); }
            // Returning false skips the original VFX method, even when the effect above threw.
            return false;
        }
    }
}
