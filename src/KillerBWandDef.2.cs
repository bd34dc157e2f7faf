/*
 * Defines a custom wand with four voice-triggered spells, each built on a stripped clone of some
 * stock spell's data. PickBase chooses a stock wand prefab whose prop carries a VoiceSpell, and
 * Setup fills that template. Setup adds each spell component and gives it its name, key and Cfg
 * charges and recharge. Selected sounds are swapped in, and the data is recorded in SpellDataStore
 * by spell type. The ink spell also keeps a separate copy of its spray sounds in KillerBSounds.
 * Setup ends by installing the four spells on the voice spell in phrase order.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // -------------------------------------------------------------------------
    // The Killer B Wand: swords, octopus ink, tentacle clones, and an eight-tailed beast.
    //
    // Same blueprint as the Kakuzu, Kakashi and Kiba wands: copy a wand prefab,
    // give it a VoiceSpell, strip the copy's spells, build ours in order.
    // -------------------------------------------------------------------------

    internal sealed class KillerBWandDef : CustomWand
    {
        /// <summary>
        /// Each key is used in Phrases, in SpellAbout and in a Clone call in Setup.
        /// </summary>
        public const string KeySwords = "KILLERB_SEVEN_SWORDS_DANCE";
        public const string KeyInk = "KILLERB_OCTOPUS_INK";
        public const string KeyClone = "KILLERB_OCTOPUS_CLONE";
        public const string KeyBeast = "KILLERB_EIGHT_TAILS";

        public override string Id { get { return "KillerBWand"; } }
        public override string NameKey { get { return "KILLERB_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.KillerBWandName.Value; } }
        public override Color Tint { get { return new Color(0.66f, 0.34f, 0.86f, 1f); } }  // octopus purple

        protected override System.Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeySwords, Cfg.KillerBSwordsPhrase.Value);
            p.Add(KeyInk, Cfg.KillerBInkPhrase.Value);
            p.Add(KeyClone, Cfg.KillerBClonePhrase.Value);
            p.Add(KeyBeast, Cfg.KillerBBeastPhrase.Value);
            return p;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var a = new Dictionary<string, string>();
            a.Add(KeySwords, "Seven swords in your hands, armpits and mouth: you spin into a whirlwind of blades that cuts everything around you again and again.");
            a.Add(KeyInk, "A giant tentacle sprays ink ahead of you. Inked monsters can't see anyone and crawl along for a while.");
            a.Add(KeyClone, "Clones of you run off and monsters chase them. Hit one and it turns back into a tentacle.");
            a.Add(KeyBeast, "Turn into a giant tentacled sea beast for a while. You barely feel hits, and its tentacles slam down and throw everything around you.");
            return a;
        }

        // Grotesque first, then Destruction, Illusions and Basics.
        protected override UnityEngine.GameObject PickBase(Catalog catalog)
        {
            // Wands are tried in this order. The first that exists and whose NetworkPuppetWandProp
            // holds a VoiceSpell is returned.
            string[] order = { "PropWandOfGrotesque", "PropWandOfDestruction", "PropWandOfIllusions", "PropWandOfBasics" };
            foreach (string w in order)
            {
                GameObject p = catalog.PrefabNamed(w);
                if (p == null) continue;
                NetworkPuppetWandProp prop = p.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return p;
            }
            // Used only when none of the four listed wands qualifies.
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // If none of these three spells exists, Setup logs an error and returns false before
            // any component is added.
            SpellData blast = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (blast == null)
            {
                Plugin.Log.LogError("Killer B Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }

            // Impact sound shared by every body: Tele Blast if there's one, else Vento.
            SpellData impactSrc = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            // 1. SEVEN SWORDS DANCE  --  built on Tempest.
            KillerBSevenSwordsSpell swords = tpl.AddComponent<KillerBSevenSwordsSpell>();
            // impactSrc has no fallback and may be null here, hence the null check on the next
            // line. The same check guards the beast's impact below.
            SpellData swordsData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO") ?? blast,
                "Seven Swords Dance", KeySwords, Cfg.KillerBSwordsCharges.Value, Cfg.KillerBSwordsRecharge.Value, 1f));
            if (impactSrc != null && !impactSrc.impactEvent.IsNull) swordsData.impactEvent = impactSrc.impactEvent;
            swords.spellData = swordsData;
            SpellDataStore.Set(typeof(KillerBSevenSwordsSpell), swordsData);

            // 2. OCTOPUS INK  --  built on Piss Yuk (or Fish Yuk).
            KillerBOctopusInkSpell ink = tpl.AddComponent<KillerBOctopusInkSpell>();
            // Ink prefers either Piss Yuk variant, then Fish Yuk, then blast.
            SpellData inkData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_GRS_PISS_YUK", "SPELL_GRS_PISS_YUK_2", "SPELL_GRS_FISH_YUK") ?? blast,
                "Octopus Ink", KeyInk, Cfg.KillerBInkCharges.Value, Cfg.KillerBInkRecharge.Value, 1f));
            // The loop animation is cleared whichever donor was used.
            inkData.castingLoopAnimationType = CastingLoopAnimationType.None;
            // The ink's loop sounds are moved out only when a Piss Yuk spell exists. If ink was
            // built on Fish Yuk or blast, inkData keeps its start, loop and end events.
            SpellData writeData = c.Data("SPELL_GRS_PISS_YUK", "SPELL_GRS_PISS_YUK_2");
            // The spray keeps its own copy of the sounds; the spell itself plays no loop sounds.
            if (writeData != null)
            {
                // The spray's own copy is cloned from the unstripped Piss Yuk data, with 1 charge,
                // 1f recharge and 0f as the last argument.
                KillerBSounds.Spray = SpellDataStore.Clone(writeData, "Octopus Ink sounds", "MOD_KILLERB_INK_SOUNDS", 1, 1f, 0f);
                inkData.startEvent = default(EventReference);
                inkData.loopEvent = default(EventReference);
                inkData.endEvent = default(EventReference);
            }
            ink.spellData = inkData;
            SpellDataStore.Set(typeof(KillerBOctopusInkSpell), inkData);

            // 3. OCTOPUS CLONE  --  built on Decoy, with the decoy spell's cast sound.
            KillerBOctopusCloneSpell clone = tpl.AddComponent<KillerBOctopusCloneSpell>();
            // Clone prefers Decoy, then Tele Float, then blast.
            SpellData cloneData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILL_DECOY", "SPELL_TEL_TELE_FLOAT") ?? blast,
                "Octopus Clone", KeyClone, Cfg.KillerBCloneCharges.Value, Cfg.KillerBCloneRecharge.Value, 1f));
            // The decoy spell is only looked up when GameParts.DecoyPrefab is set. ?. yields null
            // when the catalog has no such spell, and the next line then keeps the cloned cast
            // sound.
            SpellData decoyData = GameParts.DecoyPrefab != null ? c.Spell<AIDecoySpell>(null, false)?.SpellData : null;
            if (decoyData != null && !decoyData.castEvent.IsNull) cloneData.castEvent = decoyData.castEvent;
            // Unlike the other three spells, the clone's impact sound is not replaced.
            clone.spellData = cloneData;
            SpellDataStore.Set(typeof(KillerBOctopusCloneSpell), cloneData);

            // 4. EIGHT-TAILS TRANSFORMATION  --  built on Shrink (or Aegis), with the shared impact.
            KillerBEightTailsSpell beast = tpl.AddComponent<KillerBEightTailsSpell>();
            // The beast prefers Shrink, then Aegis, then blast.
            SpellData beastData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILU_SHRINK", "SPELL_BLS_AEGIS") ?? blast,
                "Eight-Tails Transformation", KeyBeast, Cfg.KillerBBeastCharges.Value, Cfg.KillerBBeastRecharge.Value, 1f));
            if (impactSrc != null && !impactSrc.impactEvent.IsNull) beastData.impactEvent = impactSrc.impactEvent;
            beast.spellData = beastData;
            // Read from Cfg each time Setup runs; the other three spells' isSecret is not set
            // here.
            beast.isSecret = Cfg.KillerBBeastSecret.Value;   // optional: its incantation hides from the spell lists
            SpellDataStore.Set(typeof(KillerBEightTailsSpell), beastData);

            // In the order the phrases are listed.
            voice.spells = new Spell[] { swords, ink, clone, beast };
            // The spells were already added to the template above, so a false return is only
            // possible before the first AddComponent.
            return true;
        }
    }

}
