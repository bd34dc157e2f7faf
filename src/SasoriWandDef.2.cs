/*
 * Defines the red-clay Sasori wand, with four voice casts built on a game wand prefab. Setup
 * requires at least one spell from a short list; without one it logs an error and returns false.
 * Each cast component then gets spell data cloned from a preferred game spell, or from that
 * required spell when the preferred one is missing. The data is stripped of visuals, given the
 * impact event of one shared source spell and registered in SpellDataStore by component type. Iron
 * Sand also borrows another spell's cast event. The four components end up on the voice spell in
 * the order Needles, Hiruko, Iron Sand, Puppets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

namespace JujutsuWand
{
    // ── Sasori's four casts (all from Naruto SS) ───────────────────────────
    // 1. Poison Needles  - the puppet opens an arm and sprays needles; whoever's hit keeps taking poison damage.
    // 2. Hiruko          - climb into the hunched puppet: far less damage taken, but you move slowly and
    //                      its scorpion tail stabs anything that gets close. Cast it again to climb out.
    // 3. Iron Sand       - a taller puppet rises beside you and rains iron sand spikes where you aim it.
    // 4. Hundred Puppets - a hundred puppets fall on glowing threads and swarm every monster around you.

    internal sealed class SasoriWandDef : CustomWand
    {
        // Each cast uses its own name.
        public const string KeyNeedles = "SASORI_POISON_NEEDLES";
        public const string KeyHiruko = "SASORI_HIRUKO";
        public const string KeyIronSand = "SASORI_IRON_SAND";
        /// <summary>
        /// Each key is used three times, as the dictionary key in Phrases and SpellAbout and as the
        /// key passed to Clone in Setup, so the three uses must match.
        /// </summary>
        public const string KeyPuppets = "SASORI_HUNDRED_PUPPETS";

        public override string Id { get { return "SasoriWand"; } }
        public override string NameKey { get { return "SASORI_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.SasoriWandName.Value; } }
        public override Color Tint { get { return new Color(0.62f, 0.36f, 0.22f, 1f); } } // red clay

        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyNeedles, Cfg.SasoriNeedlesPhrase.Value);
            d.Add(KeyHiruko, Cfg.SasoriHirukoPhrase.Value);
            d.Add(KeyIronSand, Cfg.SasoriIronSandPhrase.Value);
            d.Add(KeyPuppets, Cfg.SasoriPuppetsPhrase.Value);
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyNeedles, "A puppet arm opens up and sprays poisoned needles in a cone. Whatever they hit keeps taking poison damage.");
            d.Add(KeyHiruko, "Climb into a hunched wooden puppet: you take far less damage but move slowly, and its scorpion tail stabs anything that comes close. Say it again to climb out.");
            d.Add(KeyIronSand, "A tall puppet rises beside you and rains iron sand spikes down on where you aim.");
            d.Add(KeyPuppets, "A hundred puppets drop down on glowing threads and swarm every monster around you.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // The selection rule is the same as in the other wand definitions, but the list starts
            // from PropWandOfGrotesque. The first named prefab whose prop holds a VoiceSpell is
            // returned; otherwise the push-spell wand is.
            string[] names = { "PropWandOfGrotesque", "PropWandOfMinorArcanes", "PropWandOfBasics" };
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
            // boomData is the gate and the last fallback for every clone. If none of these ids
            // resolves, no component is added and Setup reports failure.
            YAPYAP.SpellData boomData = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (boomData == null) { Plugin.Log.LogError("Sasori Wand: couldn't find any of the game's spells to base it on."); return false; }
            // plainData falls back to boomData, so it is never null past this point. That is why
            // the impactEvent checks below test only IsNull.
            YAPYAP.SpellData plainData = c.Data("SPELL_TEL_TELE_BLAST") ?? boomData;
            YAPYAP.SpellData plainSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_FIR_BALLS", "SPELL_TEL_TELE_BLAST") ?? boomData,
                    "Poison Needle Barrage", KeyNeedles, Cfg.SasoriNeedlesCharges.Value, Cfg.SasoriNeedlesRecharge.Value, 0.5f));
            // All four Sasori casts take plainData's impact event when it is set, so they share
            // one impact event whichever spell each was cloned from.
            if (!plainData.impactEvent.IsNull) plainSd.impactEvent = plainData.impactEvent;
            SasoriNeedlesSpell needles = tpl.AddComponent<SasoriNeedlesSpell>();
            needles.spellData = plainSd;
            SpellDataStore.Set(typeof(SasoriNeedlesSpell), plainSd);

            SasoriHirukoSpell hiruko = tpl.AddComponent<SasoriHirukoSpell>();
            YAPYAP.SpellData hSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BLS_AEGIS", "SPELL_TEL_TELE_LOCK") ?? boomData,
                    "Hiruko", KeyHiruko, Cfg.SasoriHirukoCharges.Value, Cfg.SasoriHirukoRecharge.Value, 1f));
            if (!plainData.impactEvent.IsNull) hSd.impactEvent = plainData.impactEvent;
            hiruko.spellData = hSd;
            SpellDataStore.Set(typeof(SasoriHirukoSpell), hSd);

            SasoriIronSandSpell ironSand = tpl.AddComponent<SasoriIronSandSpell>();
            YAPYAP.SpellData isSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_FIR_BALLS") ?? boomData,
                    "Iron Sand Drizzle", KeyIronSand, Cfg.SasoriIronSandCharges.Value, Cfg.SasoriIronSandRecharge.Value, 1f));
            if (!plainData.impactEvent.IsNull) isSd.impactEvent = plainData.impactEvent;
            // poof0 is looked up without a fallback. When it is missing or has no cast event, Iron
            // Sand keeps the customEvent that came with its cloned source.
            YAPYAP.SpellData poof0 = c.Data("SPELL_ILU_POOF");
            if (poof0 != null && !poof0.castEvent.IsNull) isSd.customEvent = poof0.castEvent;
            ironSand.spellData = isSd;
            SpellDataStore.Set(typeof(SasoriIronSandSpell), isSd);

            SasoriPuppetsSpell puppets = tpl.AddComponent<SasoriPuppetsSpell>();
            YAPYAP.SpellData psSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_ILL_DECOY", "SPELL_ILU_POOF", "SPELL_TEL_TELE_FLOAT") ?? boomData,
                    "Performance of a Hundred Puppets", KeyPuppets, Cfg.SasoriPuppetsCharges.Value, Cfg.SasoriPuppetsRecharge.Value, 1f));
            if (!plainData.impactEvent.IsNull) psSd.impactEvent = plainData.impactEvent;
            puppets.spellData = psSd;
            SpellDataStore.Set(typeof(SasoriPuppetsSpell), psSd);

            // The four components added above are handed to the voice spell in this order.
            voice.spells = new YAPYAP.Spell[] { needles, hiruko, ironSand, puppets };
            return true;
        }
    }
}
