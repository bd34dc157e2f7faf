/*
 * Builds the Sukuna wand with four main voice-cast spells and two secret ones: flying and healing.
 * PickBase picks a game wand prefab with a VoiceSpell, checking the elements wand first. Setup
 * clones and strips a donor spell's data for each main spell, gives it its own name, key, charges
 * and recharge, and registers it by spell type. A shared impact sound is only filled in where the
 * clone has none of its own. The two secret spells are built by helper methods from grouped config
 * entries. Without a fallback donor, Setup logs an error and returns false.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand {
    // ============================  SUKUNA (Jujutsu Kaisen)  ============================

    internal sealed class SukunaWandDef : CustomWand {
        /// <summary>
        /// The last two keys belong to the secret spells, whose phrases come from the grouped
        /// SukunaFly and SukunaReverse config entries rather than from single settings.
        /// </summary>
        public const string KeyDismantle = "SUKUNA_DISMANTLE";
        public const string KeyCleave = "SUKUNA_CLEAVE";
        public const string KeyFuga = "SUKUNA_FUGA";
        public const string KeyShrine = "SUKUNA_MALEVOLENT_SHRINE";
        public const string KeyFlySecret = "SUKUNA_FLY";
        public const string KeyReverseSecret = "SUKUNA_REVERSE";

        public override string Id { get { return "SukunaWand"; } }
        public override string NameKey { get { return "SUKUNA_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.SukunaWandName.Value; } }
        public override Color Tint { get { return new Color(0.82f, 0.18f, 0.2f, 1f); } }
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// A new dictionary is built on each call, with the phrases read from config at that time.
        /// </summary>
        public override Dictionary<string, string> Phrases() {
            return new Dictionary<string, string> {
                { KeyDismantle, Cfg.SukunaDismantlePhrase.Value },
                { KeyCleave, Cfg.SukunaCleavePhrase.Value },
                { KeyFuga, Cfg.SukunaFugaPhrase.Value },
                { KeyShrine, Cfg.SukunaShrinePhrase.Value },
                { KeyFlySecret, Cfg.SukunaFly.Phrase.Value },
                { KeyReverseSecret, Cfg.SukunaReverse.Phrase.Value },
            };
        }

        public override Dictionary<string, string> SpellAbout() {
            return new Dictionary<string, string> {
                { KeyDismantle, "Invisible slashes fly out far ahead and cut through every monster and object in their path." },
                { KeyCleave, "Everything around you, all the way round, is cut at once." },
                { KeyFuga, "A bow of fire forms in your hands and looses a huge flame arrow that explodes, destroying everything nearby." },
                { KeyShrine, "Domain Expansion with no barrier: a shrine rises behind you and everything around is shredded by endless slashes." },
                { KeyFlySecret, "Fly where you look for a minute: jump climbs, crouch dives." },
                { KeyReverseSecret, "Positive energy heals you and every player around you." },
            };
        }

        /// <summary>
        /// Same selection as the other wands, but the elements wand is tried first. The first
        /// existing prefab whose prop casts a VoiceSpell wins, and otherwise the catalog's
        /// PushSpell wand is used.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog) {
            foreach (string prefabName in new string[] { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" }) {
                GameObject prefab = catalog.PrefabNamed(prefabName);
                if (prefab == null) {
                    continue;
                }
                NetworkPuppetWandProp prop = prefab.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) {
                    return prefab;
                }
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c) {
            // The shared fallback tries the VENTO spell first. If none of the four spells is
            // found, nothing is added and the method returns false.
            SpellData fallback = c.Data(new string[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS" });
            if (fallback == null) {
                Plugin.Log.LogError("Sukuna Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            SpellData impactDonor = c.Data(new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_BALLS" });
            // The impact event is read once and shared by Dismantle, Cleave and Shrine. When no
            // donor is found, it is the default EventReference.
            EventReference impact = impactDonor != null ? impactDonor.impactEvent : default(EventReference);

            SukunaDismantleSpell dismantle = tpl.AddComponent<SukunaDismantleSpell>();
            SpellData dismantleData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                    c.Data(new string[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST" }) ?? fallback,
                    "Dismantle", KeyDismantle, Cfg.SukunaDismantleCharges.Value, Cfg.SukunaDismantleRecharge.Value, 0.3f));
            // Here the shared impact only fills a gap: a clone that already has its own impact
            // event keeps it.
            if (dismantleData.impactEvent.IsNull) {
                dismantleData.impactEvent = impact;
            }
            dismantle.spellData = dismantleData;
            SpellDataStore.Set(typeof(SukunaDismantleSpell), dismantleData);

            SukunaCleaveSpell cleave = tpl.AddComponent<SukunaCleaveSpell>();
            SpellData cleaveData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                    c.Data(new string[] { "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO" }) ?? fallback,
                    "Cleave", KeyCleave, Cfg.SukunaCleaveCharges.Value, Cfg.SukunaCleaveRecharge.Value, 1f));
            if (cleaveData.impactEvent.IsNull) {
                cleaveData.impactEvent = impact;
            }
            cleave.spellData = cleaveData;
            SpellDataStore.Set(typeof(SukunaCleaveSpell), cleaveData);

            SukunaFugaSpell fuga = tpl.AddComponent<SukunaFugaSpell>();
            SpellData fugaData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                    c.Data(new string[] { "SPELL_FIR_BALLS", "SPELL_FIR_MINE" }) ?? fallback,
                    "Fuga", KeyFuga, Cfg.SukunaFugaCharges.Value, Cfg.SukunaFugaRecharge.Value, 1f));
            // Fuga gets no impact override and keeps whatever its clone inherited.
            fuga.spellData = fugaData;
            SpellDataStore.Set(typeof(SukunaFugaSpell), fugaData);

            SukunaShrineSpell shrine = tpl.AddComponent<SukunaShrineSpell>();
            SpellData shrineData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                    c.Data(new string[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST" }) ?? fallback,
                    "Malevolent Shrine", KeyShrine, Cfg.SukunaShrineCharges.Value, Cfg.SukunaShrineRecharge.Value, 1f));
            // The Aegis cast sound, when found and set, goes into the Shrine's customEvent slot,
            // separate from its impact event.
            SpellData castDonor = c.Data(new string[] { "SPELL_BLS_AEGIS" });
            if (castDonor != null && !castDonor.castEvent.IsNull) {
                shrineData.customEvent = castDonor.castEvent;
            }
            if (shrineData.impactEvent.IsNull) {
                shrineData.impactEvent = impact;
            }
            shrine.spellData = shrineData;
            // Only the Shrine reads its secret flag straight from config. The fly and reverse
            // spells are passed their config groups instead.
            shrine.isSecret = Cfg.SukunaShrineSecret.Value;
            SpellDataStore.Set(typeof(SukunaShrineSpell), shrineData);

            // Both secret spells are created by helper methods that take the template, the
            // catalog, the shared fallback, their key and their config group. The results join the
            // array like the other spells.
            SukunaFlySpell fly = SecretFlySpell.AddTo<SukunaFlySpell>(tpl, c, fallback, KeyFlySecret, Cfg.SukunaFly);
            SukunaReverseSpell reverse = SecretReverseSpell.AddTo<SukunaReverseSpell>(tpl, c, fallback, KeyReverseSecret, Cfg.SukunaReverse);

            // Six spells are stored in this order, with the two secret ones last.
            voice.spells = new Spell[] { dismantle, cleave, fuga, shrine, fly, reverse };
            return true;
        }
    }
}
