using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // -------------------------------------------------------------------------
    // The Kakuzu Wand: threads, stone skin, masked beasts, copies and a
    // stolen heart.
    //
    // We copy an existing wand prefab, strip its spells off the copy, build
    // our five and give each its own phrase.
    // -------------------------------------------------------------------------

    internal sealed class KakuzuWandDef : CustomWand
    {
        /// <summary>
        /// These keys are shared by Phrases and SpellAbout. Each must be unique, or Dictionary.Add
        /// throws.
        /// </summary>
        public const string KeyThreads = "KAKUZU_EARTH_GRUDGE_THREADS";
        public const string KeySpear = "KAKUZU_EARTH_SPEAR";
        public const string KeyBeasts = "KAKUZU_MASK_BEASTS";
        public const string KeyGreed = "KAKUZU_GREED";
        public const string KeyHeart = "KAKUZU_HEART_STEAL";

        // Sounds and effect borrowed from the game's wind and fire spells (see
        // Setup below). Left unset when those spells are missing.
        public static EventReference WindSound;
        public static EventReference FireSound;
        public static GameObject WindVfx;

        public override string Id { get { return "KakuzuWand"; } }
        public override string NameKey { get { return "KAKUZU_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.KakuzuWandName.Value; } }
        public override Color Tint { get { return new Color(0.46f, 0.5f, 0.34f, 1f); } }  // olive

        /// <summary>
        /// Returning null keeps none of the base wand's spells; Setup builds all five of them.
        /// </summary>
        protected override System.Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyThreads, Cfg.KakuzuThreadsPhrase.Value);
            p.Add(KeySpear, Cfg.KakuzuSpearPhrase.Value);
            p.Add(KeyBeasts, Cfg.KakuzuBeastsPhrase.Value);
            p.Add(KeyGreed, Cfg.KakuzuGreedPhrase.Value);
            p.Add(KeyHeart, Cfg.KakuzuHeartPhrase.Value);
            return p;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var a = new Dictionary<string, string>();
            a.Add(KeyThreads, "Black threads shoot out of your body, grab what you aim at and yank it to you, tearing into it.");
            a.Add(KeySpear, "Your skin hardens into dark stone: for a while you take only a quarter of the damage.");
            a.Add(KeyBeasts, "Two masked beasts of black thread burst out of your back and blast everything nearby with fire and wind.");
            a.Add(KeyGreed, "Copies of what you aim at appear. Monster copies fight each other.");
            a.Add(KeyHeart, "Threads seize a monster next to you and tear out its heart: it dies, and you heal.");
            return a;
        }

        // Grotesque first, then Destruction, Elements and Basics.
        protected override UnityEngine.GameObject PickBase(Catalog catalog)
        {
            string[] order = { "PropWandOfGrotesque", "PropWandOfDestruction", "PropWandOfElements", "PropWandOfBasics" };
            foreach (string w in order)
            {
                GameObject p = catalog.PrefabNamed(w);
                if (p == null) continue;
                NetworkPuppetWandProp prop = p.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return p;
            }
            return catalog.WandWith<PushSpell>(null);   // last resort: any wand with Push
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // This is the fallback body used when a spell's preferred donors are absent. If all
            // four are missing, the wand is skipped and Setup returns false.
            SpellData blast = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (blast == null)
            {
                Plugin.Log.LogError("Kakuzu Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }

            // Stock-sound donors.
            SpellData blastSrc = c.Data("SPELL_TEL_TELE_BLAST") ?? blast;
            SpellData windSrc = c.Data("SPELL_BAS_VENTO", "SPELL_BAS_TEMPEST");
            if (windSrc != null)
            {
                // The cast sound is preferred; the impact sound is the fallback, and it may itself
                // be null.
                WindSound = !windSrc.castEvent.IsNull ? windSrc.castEvent : windSrc.impactEvent;
                // The impact effect is preferred over the cast effect, and either one may be null.
                WindVfx = windSrc.impactVFXPrefab != null ? windSrc.impactVFXPrefab : windSrc.castVFXPrefab;
            }
            SpellData fireSrc = c.Data("SPELL_FIR_BALLS", "SPELL_FIR_TONGUE", "SPELL_FIR_MINE");
            if (fireSrc != null)
            {
                FireSound = !fireSrc.castEvent.IsNull ? fireSrc.castEvent : fireSrc.impactEvent;
            }

            // 1. EARTH GRUDGE THREADS  --  built on Grab, with Tele Blast's impact.
            KakuzuThreadsSpell threads = tpl.AddComponent<KakuzuThreadsSpell>();
            SpellData threadsData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST") ?? blast,
                "Earth Grudge Threads", KeyThreads, Cfg.KakuzuThreadsCharges.Value, Cfg.KakuzuThreadsRecharge.Value, 1f));
            // The loop sound is cleared after StripVisuals, so the cloned donor's loop never
            // plays. The other spells do the same.
            threadsData.loopEvent = default(EventReference);     // no loop sound
            // This overrides the donor's impact sound only when Tele Blast, or the fallback,
            // actually has one.
            if (!blastSrc.impactEvent.IsNull) threadsData.impactEvent = blastSrc.impactEvent;
            threads.spellData = threadsData;
            SpellDataStore.Set(typeof(KakuzuThreadsSpell), threadsData);

            // 2. EARTH SPEAR  --  built on Aegis.
            KakuzuSpearSpell spear = tpl.AddComponent<KakuzuSpearSpell>();
            SpellData spearData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BLS_AEGIS", "SPELL_TEL_TELE_LOCK") ?? blast,
                "Earth Spear", KeySpear, Cfg.KakuzuSpearCharges.Value, Cfg.KakuzuSpearRecharge.Value, 1f));
            spearData.loopEvent = default(EventReference);      // no loop sound
            spear.spellData = spearData;
            SpellDataStore.Set(typeof(KakuzuSpearSpell), spearData);

            // 3. MASK BEASTS  --  built on Poof, with an explosion for its impact.
            KakuzuBeastsSpell beasts = tpl.AddComponent<KakuzuBeastsSpell>();
            SpellData beastsData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILU_POOF", "SPELL_ILL_DECOY", "SPELL_FIR_BALLS") ?? blast,
                "Mask Beasts", KeyBeasts, Cfg.KakuzuBeastsCharges.Value, Cfg.KakuzuBeastsRecharge.Value, 1f));
            beastsData.loopEvent = default(EventReference);     // no loop sound
            // This uses the game's explosion sound only when it has been resolved; otherwise the
            // donor's impact sound stays.
            if (!GameParts.ExplosionSfx.IsNull) beastsData.impactEvent = GameParts.ExplosionSfx;

            beasts.spellData = beastsData;
            SpellDataStore.Set(typeof(KakuzuBeastsSpell), beastsData);

            // 4. GREED  --  built on Echo Me, falling back to Poof, Shrink or Fish Yuk.
            KakuzuGreedSpell greed = tpl.AddComponent<KakuzuGreedSpell>();
            // The fallback body for Greed is resolved first, so when Echo Me and Poof are both
            // missing, Shrink or Fish Yuk is used before blast.
            SpellData twin = c.Data("SPELL_ILU_SHRINK", "SPELL_GRS_FISH_YUK") ?? blast;
            SpellData greedData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILU_ECHO_ME", "SPELL_ILU_POOF") ?? twin,
                "Greed", KeyGreed, Cfg.KakuzuGreedCharges.Value, Cfg.KakuzuGreedRecharge.Value, 1f));
            greedData.loopEvent = default(EventReference);      // no loop sound
            if (!blastSrc.impactEvent.IsNull) greedData.impactEvent = blastSrc.impactEvent;
            greed.spellData = greedData;
            SpellDataStore.Set(typeof(KakuzuGreedSpell), greedData);

            // 5. HEART STEAL  --  built on Tele Lock; the heal is the game's HealSfx.
            KakuzuHeartSpell heart = tpl.AddComponent<KakuzuHeartSpell>();
            SpellData heartData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_ARC_GRAB_ANA") ?? blast,
                "Heart Steal", KeyHeart, Cfg.KakuzuHeartCharges.Value, Cfg.KakuzuHeartRecharge.Value, 1f));
            heartData.loopEvent = default(EventReference);      // no loop sound
            // customEvent carries the heal sound only when HealSfx is set; otherwise the donor's
            // customEvent is kept.
            if (!GameParts.HealSfx.IsNull) heartData.customEvent = GameParts.HealSfx;  // the heal ding
            if (!blastSrc.impactEvent.IsNull) heartData.impactEvent = blastSrc.impactEvent;
            heart.spellData = heartData;
            // This flag is read from config each time Setup runs, so a change takes effect only
            // when the wand is rebuilt.
            heart.isSecret = Cfg.KakuzuHeartSecret.Value;        // optional: its incantation hides from the spell lists
            SpellDataStore.Set(typeof(KakuzuHeartSpell), heartData);

            // Hand them to the voice spell, in the order the phrases are listed.
            voice.spells = new Spell[] { threads, spear, beasts, greed, heart };
            return true;
        }
    }

}
