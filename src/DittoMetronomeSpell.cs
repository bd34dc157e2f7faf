using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Ditto in the rulebook: "Metronome — Randomly picks a move".
    /// When Ditto is cast, it casts a random spell from the wands this mod has
    /// built. Casting runs through the shared DittoBorrow; if nothing could be
    /// cast, the spell is refunded.</summary>
    public class DittoMetronomeSpell : Spell
    {
        /// <summary>
        /// Activation completes in the same call, with no channel or hold phase.
        /// </summary>
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // Fills spellData before base.Awake runs so the base class never sees it empty.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server builds the list and casts; clients run just the base activation.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Every copyable spell of every built wand except Ditto's own.
                // A secret spell stays off the list unless config asks for it.
                List<KeyValuePair<GameObject, int>> all = new List<KeyValuePair<GameObject, int>>();
                // Kept in step with all: index k names the same spell in both lists, so they are
                // always removed together.
                List<string> label = new List<string>();
                bool secrets = Cfg.DittoMetronomeSecrets.Value;

                foreach (CustomWand w in Registry.Wands)
                {
                    // Ditto's own wand is skipped so Metronome can never pick a Ditto spell.
                    if (w == null || w.Failed || w.Template == null || w is DittoWandDef) continue;
                    NetworkPuppetWandProp prop = w.Template.GetComponent<NetworkPuppetWandProp>();
                    VoiceSpell vs = prop != null ? prop.Spell as VoiceSpell : null;
                    if (vs == null || vs.spells == null) continue;
                    for (int i = 0; i < vs.spells.Length; i++)
                    {
                        Spell s = vs.spells[i];
                        if (!DittoBorrow.Copyable(s)) continue;
                        if (!secrets && s.IsSecret) continue;
                        // Stores the wand template and the spell index, not the spell itself.
                        all.Add(new KeyValuePair<GameObject, int>(w.Template, i));
                        label.Add(w.DisplayName + ": " + DittoBorrow.Label(s));
                    }
                }

                // Up to four tries, then one refund.
                for (int attempt = 0; attempt < 4 && all.Count > 0; attempt++)
                {
                    // The int overload excludes the upper bound, so k is always a valid index.
                    int k = Random.Range(0, all.Count);
                    KeyValuePair<GameObject, int> pick = all[k];

                    if (DittoBorrow.Cast(casterPawn, pick.Key, pick.Value, label[k]))
                    {
                        DittoCasts.Announce(this, casterPawn, pick.Key, 1);
                        Plugin.Log.LogInfo("Metronome picked " + label[k] + ".");
                        return;
                    }

                    // A failed pick is dropped so a retry can't choose it again; at most four
                    // distinct spells are tried.
                    all.RemoveAt(k);
                    label.RemoveAt(k);
                }

                // Reached when the list was empty from the start or all tries failed.
                VenusaurKit.Refund(this, "Metronome: nothing could be cast");
            }
            catch (System.Exception e)
            {
                // An exception is logged only; no refund is made on this path.
                Plugin.Log.LogError("Metronome failed: " + e);
            }
        }

        /// <summary>Effects that DittoCasts recognises are handled there; all
        /// others go to the base spell.</summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Handle returns true when it consumed the effect.
            if (DittoCasts.Handle(this, (int)effectType, rotation)) return;
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
