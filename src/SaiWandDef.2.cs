/*
 * Sets up an ink-themed voice wand. PickBase picks a voice wand prefab, and Setup adds Lions,
 * Snakes, Mice and Bird components, each with cloned game SpellData registered under its spell
 * type. The spells are gathered in a list instead of a fixed array. This lets Ink Mice, whose
 * setup runs inside a try block, be left out if it throws, while the other three still reach
 * voice.spells. Ink Mice also gets a LineRenderer on the template and takes its data from
 * GameParts.GuidanceDonor when that is set.
 */
using System;
using System.Collections.Generic;
using YAPYAP;
using UnityEngine;

namespace JujutsuWand
{
    internal sealed class SaiWandDef : CustomWand
    {
        /// <summary>
        /// These keys match each voice phrase and description to the SpellData cloned for that
        /// spell.
        /// </summary>
        public const string KeyLions = "SAI_SUPER_BEASTS";
        public const string KeySnakes = "SAI_INK_SNAKES";
        public const string KeyMice = "SAI_INK_MICE";
        public const string KeyBird = "SAI_INK_BIRD";

        public override string Id { get { return "SaiWand"; } }
        public override string NameKey { get { return "SAI_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.SaiWandName.Value; } }
        public override Color Tint { get { return new Color(0.22f, 0.22f, 0.28f, 1f); } } // ink dark

        protected override Type KeepSpellType { get { return null; } } // nothing carries over

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyLions, Cfg.SaiLionsPhrase.Value },
                { KeySnakes, Cfg.SaiSnakesPhrase.Value },
                { KeyMice, Cfg.SaiMicePhrase.Value },
                { KeyBird, Cfg.SaiBirdPhrase.Value },
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyLions, "Ink lions leap off your scroll, charge at monsters and splash on whatever they hit." },
                { KeySnakes, "Ink snakes slither to the monster you aim at and wrap around it, holding it in place." },
                { KeyMice, "Ink mice scatter everywhere: monsters they touch show through walls, and a trail leads to the exit." },
                { KeyBird, "Paint a giant ink bird and ride it through the air." },
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Candidates are tried as "PropWandOfIllusions", "PropWandOfMinorArcanes", then
            // "PropWandOfBasics". The first whose prop holds a VoiceSpell is returned, and the
            // PushSpell wand is the last resort.
            string[] bases = { "PropWandOfIllusions", "PropWandOfMinorArcanes", "PropWandOfBasics" };
            foreach (string from in bases)
            {
                GameObject prefab = catalog.PrefabNamed(from);
                if (prefab == null)
                {
                    continue;
                }
                NetworkPuppetWandProp prop = prefab.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell)
                {
                    return prefab;
                }
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Returning false here happens before any component is added, and every later "??
            // basis" depends on basis being non-null.
            SpellData basis = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (basis == null)
            {
                Plugin.Log.LogError("Sai Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // tele only supplies the Lions' impact event and can be null even when basis exists.
            SpellData tele = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            // --- Super Beasts Imitating Drawing
            SaiLionsSpell lions = tpl.AddComponent<SaiLionsSpell>();
            SpellData dLions = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ILU_ECHO_ME", "SPELL_TEL_TELE_BLAST") ?? basis,
                "Super Beasts Imitating Drawing", KeyLions, Cfg.SaiLionsCharges.Value, Cfg.SaiLionsRecharge.Value, 1f));
            // The Lions' impact event is overwritten whenever tele has one, even if the clone
            // carried its own.
            if (tele != null && !tele.impactEvent.IsNull)
            {
                dLions.impactEvent = tele.impactEvent;
            }
            lions.spellData = dLions;
            SpellDataStore.Set(typeof(SaiLionsSpell), dLions);

            // --- Ink Snakes
            SaiSnakesSpell snakes = tpl.AddComponent<SaiSnakesSpell>();
            SpellData dSnakes = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_LOCK", "SPELL_ARC_GRAB_ANA") ?? basis,
                "Ink Snakes", KeySnakes, Cfg.SaiSnakesCharges.Value, Cfg.SaiSnakesRecharge.Value, 1f));
            snakes.spellData = dSnakes;
            SpellDataStore.Set(typeof(SaiSnakesSpell), dSnakes);

            // --- Ink Mice
            List<Spell> rollKeep = new List<Spell>();
            // The list order becomes the spell order: lions, snakes, then mice if its setup
            // succeeded, then bird.
            rollKeep.Add(lions);
            rollKeep.Add(snakes);
            // Any exception in the Ink Mice block is logged and skipped, which leaves mice out of
            // the list and gives the wand three spells.
            try
            {
                // Reuses a LineRenderer already on the template or adds one, then disables it with
                // zero positions so it starts hidden and empty.
                LineRenderer scouts = tpl.GetComponent<LineRenderer>() ?? tpl.AddComponent<LineRenderer>();
                scouts.enabled = false;
                scouts.positionCount = 0;
                SaiMiceSpell mice = tpl.AddComponent<SaiMiceSpell>();
                mice.lineRenderer = scouts;
                // The route time is clamped to 5 to 600 seconds, so a config value of 2 becomes 5
                // and 900 becomes 600.
                mice.lineDuration = Mathf.Clamp(Cfg.SaiMiceRouteSeconds.Value, 5f, 600f);
                // The data source order is the guidance donor's SpellData, then the scout or light
                // spell, then basis. A donor whose SpellData is null also falls through to the
                // catalog lookup.
                SpellData scoutData = GameParts.GuidanceDonor != null ? ((Spell)GameParts.GuidanceDonor).SpellData : null;
                scoutData = scoutData ?? (c.Data("SPELL_ILU_SCOUT", "SPELL_ARC_LUX_ANA") ?? basis);
                SpellData dMice = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                    scoutData,
                    "Ink Mice", KeyMice, Cfg.SaiMiceCharges.Value, Cfg.SaiMiceRecharge.Value, 1f));
                mice.spellData = dMice;
                SpellDataStore.Set(typeof(SaiMiceSpell), dMice);
                rollKeep.Add(mice);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Sai Wand: Ink Mice couldn't be set up: " + ex);
            }

            // --- Ink Bird
            SaiBirdSpell bird = tpl.AddComponent<SaiBirdSpell>();
            // Ink Bird sits outside the try block, so it is always added and always ends the list.
            SpellData dBird = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG") ?? basis,
                "Ink Bird", KeyBird, Cfg.SaiBirdCharges.Value, Cfg.SaiBirdRecharge.Value, 1f));
            bird.spellData = dBird;
            SpellDataStore.Set(typeof(SaiBirdSpell), dBird);
            rollKeep.Add(bird);

            // voice.spells gets three or four entries depending on whether Ink Mice was set up.
            voice.spells = rollKeep.ToArray();
            return true;
        }
    }
}
