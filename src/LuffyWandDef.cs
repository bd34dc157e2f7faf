/*
 * Declares Luffy's wand for the custom wand framework: fixed identity values, a tint, and voice
 * phrases and descriptions for each spell, keyed by the five constants. PickBase chooses which
 * game wand prefab to build on. Setup then adds five spell components to that template and
 * installs them on the voice spell in a fixed order. Each key constant ties one spell's phrase,
 * description and component together.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using static JujutsuWand.SanjiKit;

namespace JujutsuWand
{
    // Luffy's wand (Gum-Gum): stretchy attacks with long casting ranges.
    // • "Gum-Gum Pistol"  — punch a stretched arm at what you aim at, far away
    //                      (ranged Meowch).
    // • "Gum-Gum Gatling" — near-melee punch volley (Marowch).
    // • "Gum-Gum Rocket"  — stretch to a wall / ledge, sling yourself there
    //                      (Blinkwink).
    // • "Gum-Gum Balloon" — inflate: reflect incoming attacks
    //                      (Bubble Anavar).
    // • "Gear Second"     — speed + hit boost (Mercy).
    internal sealed class LuffyWandDef : CustomWand
    {
        /// <summary>
        /// Each key is used in three places: Phrases, SpellAbout, and the key argument to
        /// SanjiKit.Add in Setup. All five must stay distinct, because a duplicate would make
        /// Dictionary.Add throw.
        /// </summary>
        public const string KeyPistol  = "LUFFY_GUM_GUM_PISTOL";
        public const string KeyGatling = "LUFFY_GUM_GUM_GATLING";
        public const string KeyRocket  = "LUFFY_GUM_GUM_ROCKET";
        public const string KeyBalloon = "LUFFY_GUM_GUM_BALLOON";
        public const string KeyGear    = "LUFFY_GEAR_SECOND";

        public override string Id { get { return "LuffyWand"; } }
        public override string NameKey { get { return "LUFFY_WAND_NAME"; } }
        /// <summary>
        /// Read from config on every access, so it returns the setting's value at the time of the
        /// call.
        /// </summary>
        public override string DisplayName { get { return Cfg.LuffyWandName.Value; } }
        public override Color Tint { get { return new Color(0.95f, 0.70f, 0.62f, 1f); } }
        public override string Series { get { return "OnePiece"; } }

        // overwrites the host spell; we have 5 custom spells
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// Builds a fresh dictionary on each call, mapping every spell key to its spoken phrase
        /// from config. Only duplicate keys make Add throw; two config entries with the same phrase
        /// text are not checked here.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyPistol,  Cfg.LuffyPistolPhrase.Value);
            p.Add(KeyGatling, Cfg.LuffyGatlingPhrase.Value);
            p.Add(KeyRocket,  Cfg.LuffyRocketPhrase.Value);
            p.Add(KeyBalloon, Cfg.LuffyBalloonPhrase.Value);
            p.Add(KeyGear,    Cfg.LuffyGearPhrase.Value);
            return p;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyPistol,  "Your arm stretches out and punches what you aim at, far away.");
            p.Add(KeyGatling, "A blur of stretching punches pounds everything in front of you.");
            p.Add(KeyRocket,  "Stretch your arms to a wall or ledge and sling yourself there.");
            p.Add(KeyBalloon, "Puff up like a balloon: every attack bounces off you and back at the monster.");
            p.Add(KeyGear,    "Steam pours off you: you move faster and hit harder for a while.");
            return p;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Telekinesis first, then Basics, then Elements
            return SanjiKit.PickBase(catalog,
                new[] { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" });
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // The array is a list of candidates, and only one of them has to exist. A null result
            // means none was found, and Setup returns false before any component is added to tpl.
            SpellData baseData = c.Data(new[] {
                "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_BLS_AEGIS" });
            if (baseData == null)
            {
                Plugin.Log.LogError("Luffy Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }

            // Each Add call gets the template, the catalog and the shared baseData, then a display
            // name, a key, charges and recharge from config, and a bool. That bool is false here
            // and is the Gear Second secret setting below. Two game spell ids follow.
            var pistol = SanjiKit.Add<LuffyPistolSpell>(tpl, c, baseData,
                "Gum-Gum Pistol", KeyPistol, Cfg.LuffyPistolCharges.Value, Cfg.LuffyPistolRecharge.Value, false,
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            var gatling = SanjiKit.Add<LuffyGatlingSpell>(tpl, c, baseData,
                "Gum-Gum Gatling", KeyGatling, Cfg.LuffyGatlingCharges.Value, Cfg.LuffyGatlingRecharge.Value, false,
                "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST");
            var rocket = SanjiKit.Add<LuffyRocketSpell>(tpl, c, baseData,
                "Gum-Gum Rocket", KeyRocket, Cfg.LuffyRocketCharges.Value, Cfg.LuffyRocketRecharge.Value, false,
                "SPELL_ARC_BLINK", "SPELL_BAS_UPDOG");
            var balloon = SanjiKit.Add<LuffyBalloonSpell>(tpl, c, baseData,
                "Gum-Gum Balloon", KeyBalloon, Cfg.LuffyBalloonCharges.Value, Cfg.LuffyBalloonRecharge.Value, false,
                "SPELL_BLS_AEGIS", "SPELL_BLS_BUB_ANA");
            var gear = SanjiKit.Add<LuffyGearSpell>(tpl, c, baseData,
                "Gear Second", KeyGear, Cfg.LuffyGearCharges.Value, Cfg.LuffyGearRecharge.Value, Cfg.LuffyGearSecret.Value,
                "SPELL_BLS_MERCI", "SPELL_BAS_TEMPEST");

            // This order sets the spells' order on the wand. Returning true reports that the wand
            // was built.
            voice.spells = new Spell[] { pistol, gatling, rocket, balloon, gear };
            return true;
        }
    }
}
