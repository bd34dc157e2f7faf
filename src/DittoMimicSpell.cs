/*
 * Re-fires, as the caster, the most recent spell logged near the caster. On the server, an instant
 * cast looks up that spell within a clamped radius and memory window, resolves it with
 * DittoBorrow.Locate and recasts it through DittoBorrow.Cast. If no spell is found or the cast
 * fails, the Mimic is refunded. On success, DittoCasts.Announce broadcasts the hush and copy
 * visuals, which every client handles in the effect RPC override.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Ditto's copy-to-use: re-fire the most recent spell cast nearby, through a borrowed copy.
    public class DittoMimicSpell : Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // spellData is filled from the store only when it is missing, before base.Awake uses
            // it.
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
            DittoSpellLog.Ensure();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                DittoSpellLog.Ensure();
                // The radius is clamped to 1–100 and the memory to 1–600 s, so a configured radius
                // of 0 searches 1 unit.
                YAPYAP.Spell target = DittoSpellLog.Latest(casterPawn.transform.position,
                    Mathf.Clamp(Cfg.DittoMimicRadius.Value, 1f, 100f),
                    Mathf.Clamp(Cfg.DittoMimicMemorySeconds.Value, 1f, 600f));
                UnityEngine.GameObject prefab;
                int index;
                string label;
                if (target == null || !DittoBorrow.Locate(target, out prefab, out index, out label))
                {
                    VenusaurKit.Refund(this, "Mimic: no spell to copy nearby");
                    return;
                }
                if (!DittoBorrow.Cast(casterPawn, prefab, index, label))
                {
                    VenusaurKit.Refund(this, "Mimic: " + label + " couldn't be cast");
                    return;
                }
                DittoCasts.Announce(this, casterPawn, prefab, 0);
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Mimic failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Ditto effect codes are consumed here; every other effect type goes to the base
            // handler.
            if (DittoCasts.Handle(this, (int)effectType, rotation))
            {
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
