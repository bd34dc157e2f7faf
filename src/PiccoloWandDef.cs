/*
 * Defines a five-spell wand whose spell components and data are built through GokuKit helpers
 * rather than by inline cloning. PickBase hands the prop choice to GokuKit with telekinesis,
 * elements and basics as candidates. Setup resolves a fallback src and a sound donor src2. It then
 * calls GokuKit.Add for each spell with its display name, key, configured charges and recharge, a
 * secret flag, an optional donor and the game spells to draw on. The VoiceSpell gets the five
 * components in the listed order.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // PICCOLO WAND 🟢: Special Beam Cannon, Hellzone Grenade, Stretch Arm, Regenerate, and
    // Giant Form. Same def pattern as the other wands.


    // The wand: phrases, the mod clones, and a copy of a native voice-casting wand
    // to wire them into.
    internal sealed class PiccoloWandDef : CustomWand
    {
        public override string Id { get { return "PiccoloWand"; } }
        public override string NameKey { get { return "PICCOLO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.PiccoloWandName.Value; } }
        public override Color Tint { get { return new Color(0.6f, 0.9f, 0.6f, 1f); } }
        /// <summary>
        /// Of the wands here, only this one overrides Series.
        /// </summary>
        public override string Series { get { return "DragonBall"; } }
        protected override System.Type KeepSpellType { get { return null; } }

        // The spellPhrase overrides.
        public const string KeyCannon = "PICCOLO_SPECIAL_BEAM_CANNON";
        public const string KeyHellzone = "PICCOLO_HELLZONE_GRENADE";
        public const string KeyStretch = "PICCOLO_STRETCH_ARM";
        public const string KeyRegen = "PICCOLO_REGENERATE";
        public const string KeyGiant = "PICCOLO_GIANT_FORM";

        public override System.Collections.Generic.Dictionary<string, string> Phrases()
        {
            var d = new System.Collections.Generic.Dictionary<string, string>();
            d.Add(KeyCannon, Cfg.PiccoloCannonPhrase.Value);
            d.Add(KeyHellzone, Cfg.PiccoloHellzonePhrase.Value);
            d.Add(KeyStretch, Cfg.PiccoloStretchPhrase.Value);
            d.Add(KeyRegen, Cfg.PiccoloRegeneratePhrase.Value);
            d.Add(KeyGiant, Cfg.PiccoloGiantPhrase.Value);
            return d;
        }
        /// <summary>
        /// Keys match Phrases one for one, so each spoken phrase has a description.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, string> SpellAbout()
        {
            var d = new System.Collections.Generic.Dictionary<string, string>();
            d.Add(KeyCannon, "A thin drilling beam that pierces every monster on its way to the wall.");
            d.Add(KeyHellzone, "Energy balls surround your target, hold it, then all close in at once.");
            d.Add(KeyStretch, "Your arm stretches out to pull a teammate or something loose back to you.");
            d.Add(KeyRegen, "Heal yourself quickly.");
            d.Add(KeyGiant, "Grow huge: tougher, and your steps stomp everything near you.");
            return d;
        }

        // Voice-casting wand base, telekinesis first, then the other props.
        protected override GameObject PickBase(Catalog catalog)
        {
            return GokuKit.PickBase(catalog, "PropWandOfTelekinesis", "PropWandOfElements", "PropWandOfBasics");
        }

        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // src must resolve or Setup logs and returns false before any GokuKit call. It is the
            // fallback data passed to every Add call.
            var src = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (src == null) { Plugin.Log.LogError("Piccolo Wand: couldn't find any of the game's spells to base it on."); return false; }
            // src2 goes only to Cannon and Hellzone; the other three pass null in that slot.
            var src2 = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            PiccoloCannonSpell cannon = GokuKit.Add<PiccoloCannonSpell>(tpl, c, src,
                "Special Beam Cannon", KeyCannon, Cfg.PiccoloCannonCharges.Value, Cfg.PiccoloCannonRecharge.Value, false, src2, "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            PiccoloHellzoneSpell hellzone = GokuKit.Add<PiccoloHellzoneSpell>(tpl, c, src,
                "Hellzone Grenade", KeyHellzone, Cfg.PiccoloHellzoneCharges.Value, Cfg.PiccoloHellzoneRecharge.Value, false, src2, "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
            // Stretch Arm and Regenerate name grab, lock, mercy and aegis game spells, but still
            // receive src as the shared fallback.
            PiccoloStretchSpell stretchArm = GokuKit.Add<PiccoloStretchSpell>(tpl, c, src,
                "Stretch Arm", KeyStretch, Cfg.PiccoloStretchCharges.Value, Cfg.PiccoloStretchRecharge.Value, false, null, "SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_LOCK");
            PiccoloRegenerateSpell regenerate = GokuKit.Add<PiccoloRegenerateSpell>(tpl, c, src,
                "Regenerate", KeyRegen, Cfg.PiccoloRegenerateCharges.Value, Cfg.PiccoloRegenerateRecharge.Value, false, null, "SPELL_BLS_MERCI", "SPELL_BLS_AEGIS");
            // Giant Form is the only spell here whose secret flag comes from config; the others
            // pass false.
            PiccoloGiantSpell giantForm = GokuKit.Add<PiccoloGiantSpell>(tpl, c, src,
                "Giant Form", KeyGiant, Cfg.PiccoloGiantCharges.Value, Cfg.PiccoloGiantRecharge.Value, Cfg.PiccoloGiantSecret.Value, null, "SPELL_BAS_TEMPEST", "SPELL_BAS_UPDOG");

            // The array order is the wand's spell order.
            voice.spells = new YAPYAP.Spell[] { cannon, hellzone, stretchArm, regenerate, giantForm };
            return true;
        }
    }
}
