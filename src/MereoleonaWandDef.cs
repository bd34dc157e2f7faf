/*
 * Defines the Mereoleona wand on CustomWand. Phrases and SpellAbout map five spell keys to
 * configured phrases and descriptions. PickBase chooses a game wand prefab whose prop holds a
 * VoiceSpell, and Setup fills it with five spell components. Each spell is created through
 * NoelleKit.Add, which is handed the catalog, the shared fallback donor and the donor names rather
 * than Setup looking donors up itself. Setup returns false before adding any component when no
 * fallback donor is found.
 */
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using PlayerController = YAPYAP.PlayerController;

namespace JujutsuWand
{
    // Mereoleona (Black Clover). Five spells: Calidos Brachium (giant flaming fists punch out one by one),
    // Leo Rugiens (a lion of fire charges ahead along the floor), Leonine Roar (stuns every monster around),
    // Mana Zone (a fire aura: heal and burn anything close), Volcano (secret word, the floor around you
    // erupts in rings of fire).

    internal sealed class MereoleonaWandDef : CustomWand
    {
        /// <summary>
        /// These keys link Phrases, SpellAbout and the Add calls. They must stay unique among the
        /// five, since a collection initializer with a duplicate key throws.
        /// </summary>
        public const string KeyFists  = "MEREOLEONA_CALIDOS_BRACHIUM";
        public const string KeyLion   = "MEREOLEONA_LEO_RUGIENS";
        public const string KeyRoar   = "MEREOLEONA_LEONINE_ROAR";
        public const string KeyZone   = "MEREOLEONA_MANA_ZONE";
        public const string KeyVolcano = "MEREOLEONA_VOLCANO";

        public override string Id => "MereoleonaWand";
        public override string NameKey => "MEREOLEONA_WAND_NAME";
        public override string DisplayName => Cfg.MereoleonaWandName.Value;
        public override Color Tint => new Color(1f, 0.72f, 0.55f);
        public override string Series => "BlackClover";

        protected override System.Type KeepSpellType => null;

        /// <summary>
        /// A new dictionary is built on every call, so the current phrase settings are read each
        /// time.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, string> Phrases()
        {
            return new System.Collections.Generic.Dictionary<string, string>
            {
                { KeyFists,   Cfg.MereoleonaFistsPhrase.Value },
                { KeyLion,    Cfg.MereoleonaLionPhrase.Value },
                { KeyRoar,    Cfg.MereoleonaRoarPhrase.Value },
                { KeyZone,    Cfg.MereoleonaZonePhrase.Value },
                { KeyVolcano, Cfg.MereoleonaVolcanoPhrase.Value },
            };
        }

        public override System.Collections.Generic.Dictionary<string, string> SpellAbout()
        {
            return new System.Collections.Generic.Dictionary<string, string>
            {
                { KeyFists,   "Giant flaming fists punch out one after another, each exploding where it lands." },
                { KeyLion,    "A lion of flame charges ahead along the floor, mauling everything it runs through." },
                { KeyRoar,    "A roar that stuns every monster around you for a few seconds." },
                { KeyZone,    "A fire aura: you heal a little every second and monsters that get close are burned." },
                { KeyVolcano, "The floor around you erupts in rings of fire rolling outward." },
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Tries the elements wand, then basics, then telekinesis. It takes the first whose
            // prop holds a VoiceSpell and otherwise falls back to the PushSpell lookup.
            string[] prefer = { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" };
            foreach (string p in prefer)
            {
                GameObject g = catalog.PrefabNamed(p);
                if (g == null) continue;
                NetworkPuppetWandProp prop = g.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return g;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // This fallback donor is passed to all five Add calls. A null result stops the wand
            // before anything is added to the template.
            SpellData anySpell = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            if (anySpell == null) { Plugin.Log.LogError("Mereoleona Wand: couldn't find any of the game's spells to base it on."); return false; }
            // NoelleKit.Add takes the shared fallback, the secret flag, then this spell's donor
            // names. Only Volcano passes a secret flag from settings; the other four always pass
            // false.
            MereoleonaFistsSpell fi = NoelleKit.Add<MereoleonaFistsSpell>(tpl, c, anySpell, "Calidos Brachium", KeyFists, Cfg.MereoleonaFistsCharges.Value, Cfg.MereoleonaFistsRecharge.Value, false, "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
            MereoleonaLionSpell li = NoelleKit.Add<MereoleonaLionSpell>(tpl, c, anySpell, "Leo Rugiens", KeyLion, Cfg.MereoleonaLionCharges.Value, Cfg.MereoleonaLionRecharge.Value, false, "SPELL_FIR_MINE", "SPELL_BAS_TEMPEST");
            MereoleonaRoarSpell ro = NoelleKit.Add<MereoleonaRoarSpell>(tpl, c, anySpell, "Leonine Roar", KeyRoar, Cfg.MereoleonaRoarCharges.Value, Cfg.MereoleonaRoarRecharge.Value, false, "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            // Mana Zone is the only call that lists SPELL_BLS_MERCI, naming the fire mine second.
            MereoleonaZoneSpell mz = NoelleKit.Add<MereoleonaZoneSpell>(tpl, c, anySpell, "Mana Zone", KeyZone, Cfg.MereoleonaZoneCharges.Value, Cfg.MereoleonaZoneRecharge.Value, false, "SPELL_BLS_MERCI", "SPELL_FIR_MINE");
            MereoleonaVolcanoSpell vo = NoelleKit.Add<MereoleonaVolcanoSpell>(tpl, c, anySpell, "Volcano", KeyVolcano, Cfg.MereoleonaVolcanoCharges.Value, Cfg.MereoleonaVolcanoRecharge.Value, Cfg.MereoleonaVolcanoSecret.Value, "SPELL_FIR_MINE", "SPELL_BAS_TEMPEST");
            // The array order is Fists, Lion, Roar, Zone, Volcano, the same order as the keys in
            // Phrases and SpellAbout.
            voice.spells = new Spell[] { fi, li, ro, mz, vo };
            return true;
        }
    }
}
