/*
 * Builds the Dragonite wand on a fresh template. PickBase takes the first of three game wand
 * prefabs whose prop spell is a VoiceSpell, or a PushSpell wand if none is. Setup gives each of
 * five new spell components data derived from donor game spells. It fills any missing impact event
 * from a thump spell and lists them as Rush, Hurricane, Roost, Tail, Meteor. Setup returns false,
 * after logging, when no fallback data can be found.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>A big friendly dragon wand: <see cref="DragoniteRushSpell"/> charges the caster in a straight
    /// line wrapped in a dragon aura, ploughing through every monster in the way; <see cref="DragoniteHurricaneSpell"/>
    /// is a whirlwind where you aim that drags monsters in and spins them;
    /// <see cref="DragoniteRoostSpell"/> is a calm one: settle down for a moment, feathers drifting around
    /// you, and heal; <see cref="DragoniteTailSpell"/> flings the monster in front of you far away down the
    /// halls; and <see cref="DragoniteMeteorSpell"/> rains meteors down where you're looking.</summary>
    internal sealed class DragoniteWandDef : CustomWand
    {
        /// <summary>
        /// The five keys link each spell's configured phrase, its description and the key written
        /// into its spell data by Add.
        /// </summary>
        public const string KeyRush = "DRAGONITE_DRAGON_RUSH", KeyHurricane = "DRAGONITE_HURRICANE",
            KeyRoost = "DRAGONITE_ROOST", KeyTail = "DRAGONITE_DRAGON_TAIL", KeyMeteor = "DRAGONITE_DRACO_METEOR";

        public override string Id => "DragoniteWand";
        public override string NameKey => "DRAGONITE_WAND_NAME";
        public override string DisplayName => Cfg.DragoniteWandName.Value;
        public override Color Tint => new Color(1f, 0.76f, 0.45f, 1f); // warm dragon orange, idle
        public override string Series => "Pokemon";
        protected override Type KeepSpellType => null; // a fresh wand

        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyRush, Cfg.DragoniteRushPhrase.Value },
            { KeyHurricane, Cfg.DragoniteHurricanePhrase.Value },
            { KeyRoost, Cfg.DragoniteRoostPhrase.Value },
            { KeyTail, Cfg.DragoniteTailPhrase.Value },
            { KeyMeteor, Cfg.DragoniteMeteorPhrase.Value },
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyRush, "You charge in a straight line wrapped in a dragon aura, ploughing through every monster in the way." },
            { KeyHurricane, "A whirlwind forms where you aim, dragging monsters in and spinning them." },
            { KeyRoost, "Settle down for a moment, feathers drifting around you, and heal." },
            { KeyTail, "A tail-whip of dragon energy flings the monster in front of you far away down the halls." },
            { KeyMeteor, "Meteors rain down where you look, blasting everything they land on." },
        };

        /// <summary>
        /// A candidate is accepted only if the prefab exists, has a NetworkPuppetWandProp, and that
        /// prop's spell is a VoiceSpell. The fallback lookup passes null instead of a spell key.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            string[] tryNames = { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" };
            for (int i = 0; i < tryNames.Length; i++)
            {
                GameObject w = catalog.PrefabNamed(tryNames[i]);
                if (w == null) continue;
                var prop = w.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return w;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        /// <summary>
        /// Spell data comes from the donor keys, or from the fallback when the lookup yields null.
        /// Clone then applies title, key, charges and recharge, and StripVisuals runs on that
        /// result. The data ends up both on the component and in SpellDataStore under the spell's
        /// type.
        /// </summary>
        static T Add<T>(GameObject tpl, Catalog c, SpellData fallback, SpellData thump,
                        string title, string key, int charges, float recharge, params string[] donors) where T : Spell
        {
            T sp = tpl.AddComponent<T>();
            SpellData data = c.Data(donors) ?? fallback;
            data = SpellDataStore.Clone(data, title, key, charges, recharge);
            data = SpellDataStore.StripVisuals(data);
            // A donor that already has an impact event keeps it; the thump's event only fills a
            // gap.
            if (thump != null && !thump.impactEvent.IsNull && data.impactEvent.IsNull) data.impactEvent = thump.impactEvent;
            sp.spellData = data;
            SpellDataStore.Set(typeof(T), data);
            return sp;
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Four keys are offered, so the wand still builds if some of the game's spells are
            // absent; null from all of them stops setup.
            SpellData fallback = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (fallback == null) { Plugin.Log.LogError("Dragonite Wand: couldn't find any of the game's spells to base it on."); return false; }
            // May be null; Add then skips the impact-event borrowing.
            SpellData thump = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            var rush = Add<DragoniteRushSpell>(tpl, c, fallback, thump, "Dragon Rush", KeyRush, Cfg.DragoniteRushCharges.Value, Cfg.DragoniteRushRecharge.Value,
                "SPELL_ARC_BLINK", "SPELL_BAS_VENTO");
            var hurricane = Add<DragoniteHurricaneSpell>(tpl, c, fallback, thump, "Hurricane", KeyHurricane, Cfg.DragoniteHurricaneCharges.Value, Cfg.DragoniteHurricaneRecharge.Value,
                "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO");
            var roost = Add<DragoniteRoostSpell>(tpl, c, fallback, thump, "Roost", KeyRoost, Cfg.DragoniteRoostCharges.Value, Cfg.DragoniteRoostRecharge.Value,
                "SPELL_BLS_MERCI", "SPELL_BLS_AEGIS");
            var tail = Add<DragoniteTailSpell>(tpl, c, fallback, thump, "Dragon Tail", KeyTail, Cfg.DragoniteTailCharges.Value, Cfg.DragoniteTailRecharge.Value,
                "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST");
            var meteor = Add<DragoniteMeteorSpell>(tpl, c, fallback, thump, "Draco Meteor", KeyMeteor, Cfg.DragoniteMeteorCharges.Value, Cfg.DragoniteMeteorRecharge.Value,
                "SPELL_FIR_BALLS", "SPELL_FIR_MINE");
            // Draco Meteor is the only spell here whose secret flag is read from config.
            meteor.isSecret = Cfg.DragoniteMeteorSecret.Value;

            // Slot order on the voice spell follows this array.
            voice.spells = new Spell[] { rush, hurricane, roost, tail, meteor };
            return true;
        }
    }
}
