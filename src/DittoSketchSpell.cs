using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Ditto in the rulebook: "Sketch — Saving one of your moves, stay
    /// as Ditto gain that move." The first cast copies the newest spell cast
    /// nearby and remembers it; later casts cast that remembered spell.</summary>
    public class DittoSketchSpell : Spell
    {
        /// <summary>
        /// Effect ids travel over the RPC and must stay distinct; 15101–15104 belong to the
        /// Dragonite spells.
        /// </summary>
        private const int SketchEffect = Fx.DittoCopyCode;

        private static bool hooked;

        public override bool IsInstantCast { get { return true; } }

        /// <summary>What Ditto has sketched, per player: one slot each,
        /// replaced by the newest sketch.</summary>
        private struct Sketched
        {
            public GameObject Prefab;
            public int Index;
            public string Label;
        }

        /// <summary>
        /// Static and keyed by the caster's netId, so every Sketch instance shares one book.
        /// </summary>
        private static readonly Dictionary<uint, Sketched> Book = new Dictionary<uint, Sketched>();

        private readonly FreeRecast free = new FreeRecast();

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            // Pairs with the Save at the start of OnSpellActivate.
            free.Restore(this);
        }

        public override void OnSpellActivate()
        {
            // Runs before base activation so it records the state from before this cast.
            free.Save(this);
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                DittoSpellLog.Ensure();

                // Already sketched: cast that for the rest of the round.
                Sketched kept;
                // A template that has since been destroyed compares equal to null, so the caster
                // copies afresh.
                if (Book.TryGetValue(casterPawn.netId, out kept) && kept.Prefab != null)
                {
                    if (DittoBorrow.Cast(casterPawn, kept.Prefab, kept.Index, kept.Label))
                        DittoCasts.Announce(this, casterPawn, kept.Prefab, 3);
                    else
                        VenusaurKit.Refund(this, "Sketch: " + kept.Label + " couldn't be cast");
                    // A sketched player never sketches again, even when the remembered cast fails.
                    return;
                }

                // First use: copy the newest spell someone around apparently
                // cast, then keep it instead of refunding the copy.
                Spell spell = DittoSpellLog.Latest(casterPawn.transform.position,
                    Mathf.Clamp(Cfg.DittoSketchRadius.Value, 1f, 100f),
                    Mathf.Clamp(Cfg.DittoSketchMemorySeconds.Value, 1f, 600f));
                GameObject p; int idx; string lbl;
                // Refunds when nothing was logged nearby or the spell can't be traced back to a
                // wand template.
                if (spell == null || !DittoBorrow.Locate(spell, out p, out idx, out lbl))
                {
                    VenusaurKit.Refund(this, "Sketch: no spell to copy nearby");
                    return;
                }
                // Replaces any earlier entry, keeping one slot per player.
                Book[casterPawn.netId] = new Sketched { Prefab = p, Index = idx, Label = lbl };
                // Only a successful first copy reaches this; both refund paths return earlier.
                free.Keep(this);

                // Tell every client about the new sketch; rotation carries the
                // caster's id.
                RpcPlayEffect((SpellEffectType)SketchEffect, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, 2f, 0f, 0f));
                // The rotation's x carries the netId as a float, which holds whole numbers exactly
                // only up to 16,777,216.
                Plugin.Log.LogInfo("Sketch copied " + lbl + " for the rest of the round.");
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Sketch failed: " + e);
            }
        }

        /// <summary>Effects that DittoCasts recognises are handled there; all
        /// others go to the base spell.</summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (DittoCasts.Handle(this, (int)effectType, rotation)) return;
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
