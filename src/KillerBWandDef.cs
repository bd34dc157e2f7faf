/*
 * Builds a four-spell voice wand on a base wand prefab through the CustomWand hooks. Fixed keys
 * tie each config phrase and description to a SpellData clone, and Setup attaches one spell
 * component per key to the template. Each clone takes its shape from the first catalog spell found
 * in a short list, falling back to a required host spell. It then gets cast or impact sounds from
 * other spells and is registered in SpellDataStore under its component type. The ink spray's
 * sounds go to the static KillerBSounds.Spray slot, and the last spell's secret flag comes from
 * config.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Killer B's wand: Seven Swords Dance, Octopus Ink, Octopus Clone and
    // the Eight-Tails transformation
    internal sealed class KillerBWandDef : CustomWand
    {
        /// <summary>
        /// Shared by the phrase table, the description table and the SpellData clones in Setup. The
        /// four must stay distinct, because a repeated key would make the dictionary initializers
        /// throw.
        /// </summary>
        public const string KeySwords = "KILLERB_SEVEN_SWORDS_DANCE";
        public const string KeyInk = "KILLERB_OCTOPUS_INK";
        public const string KeyClone = "KILLERB_OCTOPUS_CLONE";
        public const string KeyBeast = "KILLERB_EIGHT_TAILS";

        public override string Id { get { return "KillerBWand"; } }
        public override string NameKey { get { return "KILLERB_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.KillerBWandName.Value; } }
        public override Color Tint { get { return new Color(0.66f, 0.34f, 0.86f, 1f); } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            // Builds a new dictionary on each call from the current config values. Two phrases may
            // be equal, since only the keys must differ.
            return new Dictionary<string, string>
            {
                { KeySwords, Cfg.KillerBSwordsPhrase.Value },
                { KeyInk, Cfg.KillerBInkPhrase.Value },
                { KeyClone, Cfg.KillerBClonePhrase.Value },
                { KeyBeast, Cfg.KillerBBeastPhrase.Value }
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeySwords, "Seven swords in your hands, armpits and mouth: you spin into a whirlwind of blades that cuts everything around you again and again." },
                { KeyInk, "A giant tentacle sprays ink ahead of you. Inked monsters can't see anyone and crawl along for a while." },
                { KeyClone, "Clones of you run off and monsters chase them. Hit one and it turns back into a tentacle." },
                { KeyBeast, "Turn into a giant tentacled sea beast for a while. You barely feel hits, and its tentacles slam down and throw everything around you." }
            };
        }

        // the first of these wands that carries a voice spell is the base
        protected override GameObject PickBase(Catalog catalog)
        {
            // PropWandOfDestruction is tried second, ahead of Illusions and Basics. The first
            // prefab whose NetworkPuppetWandProp holds a VoiceSpell is returned.
            string[] bases = { "PropWandOfGrotesque", "PropWandOfDestruction",
                "PropWandOfIllusions", "PropWandOfBasics" };
            for (int i = 0; i < bases.Length; i++)
            {
                GameObject candidate = catalog.PrefabNamed(bases[i]);
                if (candidate == null)
                {
                    continue;
                }
                NetworkPuppetWandProp wand = candidate.GetComponent<NetworkPuppetWandProp>();
                if (wand != null && wand.Spell is VoiceSpell)
                {
                    return candidate;
                }
            }
            // Used only when no listed prefab qualifies.
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // each spell copies the shape of a catalog spell
            SpellData host = c.Data(new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE" });
            // With none of the three host names found, Setup reports false before adding any
            // component to tpl.
            if (host == null)
            {
                Plugin.Log.LogError("Killer B Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // Unlike host, fire has no fallback and can be null, so each use of its impact sound
            // below first checks fire for null.
            SpellData fire = c.Data(new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });

            KillerBSevenSwordsSpell swords = tpl.AddComponent<KillerBSevenSwordsSpell>();
            // Shaped from TEMPEST, then VENTO, then host.
            SpellData s = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new string[] { "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO" }) ?? host, "Seven Swords Dance", KeySwords,
                Cfg.KillerBSwordsCharges.Value, Cfg.KillerBSwordsRecharge.Value, 1f));
            // The impact sound is replaced only when fire exists and has one.
            if (fire != null && !fire.impactEvent.IsNull)
            {
                s.impactEvent = fire.impactEvent;
            }
            swords.spellData = s;
            SpellDataStore.Set(typeof(KillerBSevenSwordsSpell), s);

            KillerBOctopusInkSpell ink = tpl.AddComponent<KillerBOctopusInkSpell>();
            // The third name, FISH_YUK, gives a base when neither piss spell exists.
            SpellData i = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new string[] { "SPELL_GRS_PISS_YUK", "SPELL_GRS_PISS_YUK_2", "SPELL_GRS_FISH_YUK" }) ?? host, "Octopus Ink", KeyInk,
                Cfg.KillerBInkCharges.Value, Cfg.KillerBInkRecharge.Value, 1f));
            // Set to the Default casting loop regardless of the source spell's setting.
            i.castingLoopAnimationType = CastingLoopAnimationType.Default;
            // the spray plays the piss spell's sounds on its own, so the
            // ink's own start, loop and end sounds go
            SpellData piss = c.Data(new string[] { "SPELL_GRS_PISS_YUK", "SPELL_GRS_PISS_YUK_2" });
            // The ink's start, loop and end sounds are cleared only when a piss spell is found.
            // For example, if only FISH_YUK was found, piss is null, Spray is left unchanged and
            // the ink keeps whatever sounds its clone carries.
            if (piss != null)
            {
                KillerBSounds.Spray = SpellDataStore.Clone(piss, "Octopus Ink sounds", "MOD_KILLERB_INK_SOUNDS",
                    1, 1f, 0f);
                i.startEvent = default(EventReference);
                i.loopEvent = default(EventReference);
                i.endEvent = default(EventReference);
            }
            ink.spellData = i;
            SpellDataStore.Set(typeof(KillerBOctopusInkSpell), i);

            KillerBOctopusCloneSpell cloneSpell = tpl.AddComponent<KillerBOctopusCloneSpell>();
            SpellData cl = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new string[] { "SPELL_ILL_DECOY", "SPELL_TEL_TELE_FLOAT" }) ?? host, "Octopus Clone", KeyClone,
                Cfg.KillerBCloneCharges.Value, Cfg.KillerBCloneRecharge.Value, 1f));
            // the clones keep the decoy spell's summon sound
            SpellData decoySummon = GameParts.DecoyPrefab != null
                ? c.Spell<AIDecoySpell>(null, false)?.SpellData : null;
            // decoySummon is null when there is no decoy prefab or no AIDecoySpell, and the clone
            // then keeps its source's cast sound. Its start, loop and end sounds are not cleared
            // here.
            if (decoySummon != null && !decoySummon.castEvent.IsNull)
            {
                cl.castEvent = decoySummon.castEvent;
            }
            cloneSpell.spellData = cl;
            SpellDataStore.Set(typeof(KillerBOctopusCloneSpell), cl);

            KillerBEightTailsSpell beast = tpl.AddComponent<KillerBEightTailsSpell>();
            // Shaped from SHRINK, then AEGIS, then host.
            SpellData bt = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new string[] { "SPELL_ILU_SHRINK", "SPELL_BLS_AEGIS" }) ?? host, "Eight-Tails Transformation", KeyBeast,
                Cfg.KillerBBeastCharges.Value, Cfg.KillerBBeastRecharge.Value, 1f));
            if (fire != null && !fire.impactEvent.IsNull)
            {
                bt.impactEvent = fire.impactEvent;
            }
            beast.spellData = bt;
            // A bool copied from config when Setup runs; later config changes do not reach this
            // component unless Setup runs again.
            beast.isSecret = Cfg.KillerBBeastSecret.Value;
            SpellDataStore.Set(typeof(KillerBEightTailsSpell), bt);

            // The array replaces whatever the voice spell held, in the same order the components
            // were added.
            voice.spells = new Spell[] { swords, ink, cloneSpell, beast };
            return true;
        }
    }
}
