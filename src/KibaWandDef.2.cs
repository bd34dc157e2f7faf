/*
 * Defines a custom wand whose four spells are all built from stock spell data. PickBase picks a
 * stock wand prefab that carries a VoiceSpell, and Setup fills that template. Setup first gathers
 * shared sound sources: an impact donor, a wind donor and the marking spell's data. It then sets
 * the drilling loop and hit sounds on KibaSounds. Each spell then gets a stripped clone of a
 * donor's data, adjusted sounds, and a SpellDataStore entry by type. The private NoLoopSounds
 * helper clears the start, loop and end events of a spell's data.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // -------------------------------------------------------------------------
    // The Kiba Wand.
    //
    // Same blueprint as the Kakuzu and Kakashi wands: copy a wand prefab,
    // strip its spells, build ours and give them their own phrases.
    // -------------------------------------------------------------------------

    internal sealed class KibaWandDef : CustomWand
    {
        /// <summary>
        /// These keys are shared by Phrases, SpellAbout and the Clone calls in Setup.
        /// </summary>
        public const string KeyFang = "KIBA_FANG_OVER_FANG";
        public const string KeyClone = "KIBA_MAN_BEAST_CLONE";
        public const string KeyMark = "KIBA_DYNAMIC_MARKING";
        public const string KeyWolf = "KIBA_TWO_HEADED_WOLF";

        public override string Id { get { return "KibaWand"; } }
        public override string NameKey { get { return "KIBA_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.KibaWandName.Value; } }
        public override Color Tint { get { return new Color(0.82f, 0.5f, 0.3f, 1f); } }  // warm orange-brown

        protected override System.Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyFang, Cfg.KibaFangPhrase.Value);
            p.Add(KeyClone, Cfg.KibaClonePhrase.Value);
            p.Add(KeyMark, Cfg.KibaMarkPhrase.Value);
            p.Add(KeyWolf, Cfg.KibaWolfPhrase.Value);
            return p;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var a = new Dictionary<string, string>();
            a.Add(KeyFang, "You and your hound spin into two drills and slam into what you aim at, hitting it again and again.");
            a.Add(KeyClone, "Your hound turns into a copy of you and fights at your side.");
            a.Add(KeyMark, "Your hound marks what you aim at, the dog way. Everyone sees it through walls for a while.");
            a.Add(KeyWolf, "You and your hound fuse into a giant two-headed wolf and drill through everything in your path.");
            return a;
        }

        // Grotesque first, then Illusions, then Basics.
        protected override UnityEngine.GameObject PickBase(Catalog catalog)
        {
            string[] order = { "PropWandOfGrotesque", "PropWandOfIllusions", "PropWandOfBasics" };
            // The first listed prefab that exists and whose prop holds a VoiceSpell wins. Missing
            // or non-voice wands are skipped in order.
            foreach (string w in order)
            {
                GameObject p = catalog.PrefabNamed(w);
                if (p == null) continue;
                NetworkPuppetWandProp prop = p.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return p;
            }
            // Used only when none of the three listed wands qualifies.
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Setup fails and logs an error when none of these three spells is found, because
            // every fallback below ends at this data.
            SpellData blast = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (blast == null)
            {
                Plugin.Log.LogError("Kiba Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }

            // Impact sound shared by every body: Tele Blast if there's one, else
            // the spell found above.
            SpellData impactSrc = c.Data("SPELL_TEL_TELE_BLAST") ?? blast;
            // windSrc and pissData may be null. Every later use either checks them or falls back
            // with ??, ending at impactSrc, which is never null past the check above.
            SpellData windSrc = c.Data("SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO");
            // The marking sounds are copied into KibaSounds.Piss only when a Piss Yuk spell
            // exists; otherwise KibaSounds.Piss is not assigned here.
            SpellData pissData = c.Data("SPELL_GRS_PISS_YUK", "SPELL_GRS_PISS_YUK_2");
            // Own copy of the marking sounds.
            if (pissData != null) KibaSounds.Piss = SpellDataStore.Clone(pissData, "Dynamic Marking sounds", "MOD_KIBA_PISS_SOUNDS", 1, 1f, 0f);

            // Drilling sound: the first of these spells that has a loop sound.
            foreach (string ck in new string[] { "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_FLOAT", "SPELL_ARC_GRAB_ANA", "SPELL_FIR_TONGUE" })
            {
                // Stops at the first spell that exists and has a non-empty loop event. If none
                // does, DrillLoop is not assigned here.
                SpellData ds = c.Data(ck);
                if (ds != null && !ds.loopEvent.IsNull) { KibaSounds.DrillLoop = ds.loopEvent; break; }
            }
            // Needs no null check: impactSrc is Tele Blast's data or, failing that, blast.
            KibaSounds.Hit = impactSrc.impactEvent;

            // 1. FANG OVER FANG  --  built on Tempest, no loop sounds.
            KibaFangSpell fang = tpl.AddComponent<KibaFangSpell>();
            // Fang prefers the wind donor, falling back to the impact donor. Fang is given 0.5f as
            // Clone's last argument, while the other three spells get 1f.
            SpellData fangData = SpellDataStore.StripVisuals(SpellDataStore.Clone(windSrc ?? impactSrc,
                "Fang Over Fang", KeyFang, Cfg.KibaFangCharges.Value, Cfg.KibaFangRecharge.Value, 0.5f));
            // NoLoopSounds leaves impactEvent alone, so the override on the next line is kept
            // either way.
            NoLoopSounds(fangData);
            if (!impactSrc.impactEvent.IsNull) fangData.impactEvent = impactSrc.impactEvent;
            fang.spellData = fangData;
            SpellDataStore.Set(typeof(KibaFangSpell), fangData);

            // 2. MAN BEAST CLONE  --  built on Decoy, with the decoy spell's cast sound.
            KibaCloneSpell clone = tpl.AddComponent<KibaCloneSpell>();
            SpellData cloneData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILL_DECOY", "SPELL_TEL_TELE_FLOAT") ?? impactSrc,
                "Man Beast Clone", KeyClone, Cfg.KibaCloneCharges.Value, Cfg.KibaCloneRecharge.Value, 1f));
            // The decoy spell is only looked up when GameParts.DecoyPrefab is set. ?. turns a
            // missing spell into null data, and the following check skips the cast-sound swap.
            SpellData decoyData = GameParts.DecoyPrefab != null ? c.Spell<AIDecoySpell>(null, false)?.SpellData : null;
            if (decoyData != null && !decoyData.castEvent.IsNull) cloneData.castEvent = decoyData.castEvent;
            NoLoopSounds(cloneData);
            if (!impactSrc.impactEvent.IsNull) cloneData.impactEvent = impactSrc.impactEvent;
            clone.spellData = cloneData;
            SpellDataStore.Set(typeof(KibaCloneSpell), cloneData);

            // 3. DYNAMIC MARKING  --  built on Piss Yuk.
            KibaMarkSpell mark = tpl.AddComponent<KibaMarkSpell>();
            // Falls back to the impact donor when no Piss Yuk spell exists.
            SpellData markData = SpellDataStore.StripVisuals(SpellDataStore.Clone(pissData ?? impactSrc,
                "Dynamic Marking", KeyMark, Cfg.KibaMarkCharges.Value, Cfg.KibaMarkRecharge.Value, 1f));
            NoLoopSounds(markData);
            // The loop animation is always cleared. A Default cast animation becomes Throw, and
            // any other cast animation is kept.
            markData.castingLoopAnimationType = CastingLoopAnimationType.None;
            if (markData.castingAnimationType == CastingAnimationType.Default)
            {
                markData.castingAnimationType = CastingAnimationType.Throw;
            }
            mark.spellData = markData;
            SpellDataStore.Set(typeof(KibaMarkSpell), markData);

            // 4. TWO-HEADED WOLF  --  built on Tempest (or Fire Balls), no loop sounds.
            KibaWolfSpell wolf = tpl.AddComponent<KibaWolfSpell>();
            // Wolf prefers the wind donor, then Fire Balls, then the impact donor.
            SpellData wolfData = SpellDataStore.StripVisuals(SpellDataStore.Clone(windSrc ?? c.Data("SPELL_FIR_BALLS") ?? impactSrc,
                "Two-Headed Wolf", KeyWolf, Cfg.KibaWolfCharges.Value, Cfg.KibaWolfRecharge.Value, 1f));
            NoLoopSounds(wolfData);
            if (!impactSrc.impactEvent.IsNull) wolfData.impactEvent = impactSrc.impactEvent;
            wolf.spellData = wolfData;
            SpellDataStore.Set(typeof(KibaWolfSpell), wolfData);

            // In the order the phrases are listed.
            voice.spells = new Spell[] { fang, clone, mark, wolf };
            // The array order matches the order in which Phrases adds its keys: fang, clone, mark,
            // wolf.
            return true;
        }

        /// <summary>
        /// Resets the three loop-related events to an empty EventReference. castEvent and
        /// impactEvent stay as they are.
        /// </summary>
        private static void NoLoopSounds(SpellData d)
        {
            d.startEvent = default(EventReference);
            d.loopEvent = default(EventReference);
            d.endEvent = default(EventReference);
        }
    }

}
