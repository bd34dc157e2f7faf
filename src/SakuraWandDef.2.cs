/*
 * Defines the pink Sakura wand. It gives the wand's id, name and color, maps four cast keys to
 * configured phrases and descriptions, and picks a wand prefab to build on. Setup attaches four
 * spell components to that template. For each one it clones spell data from a game spell found
 * through the Catalog, passes it through StripVisuals, assigns it to the component and records it
 * in SpellDataStore under the component's type. The voice spell then receives the components in
 * the order Ground Pound, Mystical Palm, Slug Heal, Hundred Seal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

namespace JujutsuWand
{
    // ── Sakura's four casts (all from Naruto SS) ───────────────────────────
    // 1. Ground Pound  - a powerful punch into the floor; the blast throws back the monsters around you.
    // 2. Mystical Palm - hold and your hands glow with healing energy to heal the player you're looking at (or yourself).
    // 3. Slug Heal     - everyone near you is wrapped in a slug that keeps them safe and heals them to full.
    // 4. Hundred Seal  - dark marks spread over you: fast regeneration, double speed, endless stamina.

    internal sealed class SakuraWandDef : CustomWand
    {
        // Each cast uses its own name.
        public const string KeyGroundPound = "SAKURA_GROUND_POUND";
        /// <summary>
        /// These constants are the dictionary keys in Phrases and SpellAbout and the key passed to
        /// each Clone call in Setup, so a renamed key must stay the same across all three uses.
        /// </summary>
        public const string KeyMysticalPalm = "SAKURA_MYSTICAL_PALM";
        public const string KeySlugHeal = "SAKURA_SLUG_HEAL";
        public const string KeyHundredSeal = "SAKURA_HUNDRED_SEAL";

        public override string Id { get { return "SakuraWand"; } }
        public override string NameKey { get { return "SAKURA_WAND_NAME"; } }
        /// <summary>
        /// The config entry is read on every call, so a changed wand name shows on the next read.
        /// </summary>
        public override string DisplayName { get { return Cfg.SakuraWandName.Value; } }
        public override Color Tint { get { return new Color(1f, 0.5f, 0.72f, 1f); } } // sakura pink

        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            // Dictionary.Add throws on a repeated key, so the four Key constants must stay
            // distinct from each other.
            d.Add(KeyGroundPound, Cfg.GroundPoundPhrase.Value);
            d.Add(KeyMysticalPalm, Cfg.MysticalPalmPhrase.Value);
            d.Add(KeySlugHeal, Cfg.SlugHealPhrase.Value);
            d.Add(KeyHundredSeal, Cfg.HundredSealPhrase.Value);
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyGroundPound, "Punch the ground: the shockwave cracks the floor and throws back everything around you.");
            d.Add(KeyMysticalPalm, "Hold still and heal the player you're looking at (or yourself) with glowing hands.");
            d.Add(KeySlugHeal, "Everyone near you is wrapped in a slug that keeps them safe and heals them to full.");
            d.Add(KeyHundredSeal, "Dark marks spread over you: fast regeneration, double speed and endless stamina.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Voice-spell wands only, falling back to any wand with the push spell.
            string[] names = { "PropWandOfBlessed", "PropWandOfMinorArcanes", "PropWandOfBasics" };
            // The names are tried in order, and the first prefab whose NetworkPuppetWandProp holds
            // a VoiceSpell wins; a missing prefab or a prop without one moves on to the next name.
            // For example, if the first name is absent and the second carries a VoiceSpell, the
            // second is returned.
            foreach (string n in names)
            {
                GameObject go = catalog.PrefabNamed(n);
                if (go == null) continue;
                YAPYAP.NetworkPuppetWandProp p = go.GetComponent<YAPYAP.NetworkPuppetWandProp>();
                if (p != null && p.Spell is YAPYAP.VoiceSpell) return go;
            }
            return catalog.WandWith<YAPYAP.PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // punch is both the gate and the last fallback. Setup returns false only when none of
            // these ids yields data, and every later clone falls back to punch through ??, so no
            // Clone call below gets a null source.
            YAPYAP.SpellData punch = c.Data(
                "SPELL_BLS_AEGIS",
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (punch == null) { Plugin.Log.LogError("Sakura Wand: couldn't find any of the game's spells to base it on."); return false; }
            // boomData only supplies Ground Pound's impact event and may be null, which the check
            // further down allows for.
            YAPYAP.SpellData boomData = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            SakuraGroundPoundSpell ground = tpl.AddComponent<SakuraGroundPoundSpell>();
            YAPYAP.SpellData gSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_TEMPEST") ?? punch,
                    "Ground Pound", KeyGroundPound, Cfg.GroundPoundCharges.Value, Cfg.GroundPoundRecharge.Value, 1f));
            // Ground Pound's impact event is swapped only when boomData exists and its event is
            // set; otherwise the event from the cloned source stays.
            if (boomData != null && !boomData.impactEvent.IsNull) gSd.impactEvent = boomData.impactEvent;
            ground.spellData = gSd;
            SpellDataStore.Set(typeof(SakuraGroundPoundSpell), gSd);

            SakuraMysticalPalmSpell palm = tpl.AddComponent<SakuraMysticalPalmSpell>();
            YAPYAP.SpellData paSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA") ?? punch,
                    "Mystical Palm", KeyMysticalPalm, Cfg.MysticalPalmCharges.Value, Cfg.MysticalPalmRecharge.Value, 1f));
            palm.spellData = paSd;
            SpellDataStore.Set(typeof(SakuraMysticalPalmSpell), paSd);

            SakuraSlugHealSpell slug = tpl.AddComponent<SakuraSlugHealSpell>();
            YAPYAP.SpellData slSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BLS_BUB_ANA", "SPELL_BLS_MERCI") ?? punch,
                    "Slug Heal", KeySlugHeal, Cfg.SlugHealCharges.Value, Cfg.SlugHealRecharge.Value, 1f));
            slug.spellData = slSd;
            SpellDataStore.Set(typeof(SakuraSlugHealSpell), slSd);

            SakuraHundredSealSpell seal = tpl.AddComponent<SakuraHundredSealSpell>();
            YAPYAP.SpellData hsSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BLS_AEGIS", "SPELL_FIR_LEGS") ?? punch,
                    "Strength of a Hundred Seal", KeyHundredSeal, Cfg.HundredSealCharges.Value, Cfg.HundredSealRecharge.Value, 1f));
            seal.spellData = hsSd;
            SpellDataStore.Set(typeof(SakuraHundredSealSpell), hsSd);

            // The array holds the same four component instances whose spellData was set above, in
            // this order.
            voice.spells = new YAPYAP.Spell[] { ground, palm, slug, seal };
            return true;
        }
    }
}
