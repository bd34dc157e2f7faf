/*
 * Builds the Snorlax wand, which has five voice-cast spells. Shared key constants tie each spell's
 * configurable phrase, its fixed description and its spell data together. PickBase chooses a game
 * wand prefab whose puppet prop already casts a VoiceSpell. Setup then attaches the five spell
 * components to that template. Each component gets a visual-stripped clone of a donor spell's data
 * with its own name, key, charges and recharge, and that data is registered by spell type. If no
 * fallback donor spell exists, Setup logs an error and returns false before adding anything.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand {
    // =====================  SNORLAX (Pokémon)  =====================

    internal sealed class SnorlaxWandDef : CustomWand {
        /// <summary>
        /// Each key has to appear unchanged in Phrases, SpellAbout and the Clone call in Setup,
        /// because it is what links a spoken phrase and a description to the spell's data.
        /// </summary>
        public const string KeySlam = "SNORLAX_HEAVY_SLAM";
        public const string KeyYawn = "SNORLAX_YAWN";
        public const string KeyRest = "SNORLAX_REST";
        public const string KeyBlock = "SNORLAX_BLOCK";
        public const string KeyDrum = "SNORLAX_BELLY_DRUM";

        public override string Id { get { return "SnorlaxWand"; } }
        public override string NameKey { get { return "SNORLAX_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.SnorlaxWandName.Value; } }
        public override Color Tint { get { return new Color(0.55f, 0.72f, 0.78f, 1f); } }
        public override string Series { get { return "Pokemon"; } }
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// Builds a new dictionary on each call and reads each phrase from config at that moment,
        /// so an edited config value is picked up the next time this is called.
        /// </summary>
        public override Dictionary<string, string> Phrases() {
            return new Dictionary<string, string> {
                { KeySlam, Cfg.SnorlaxSlamPhrase.Value },
                { KeyYawn, Cfg.SnorlaxYawnPhrase.Value },
                { KeyRest, Cfg.SnorlaxRestPhrase.Value },
                { KeyBlock, Cfg.SnorlaxBlockPhrase.Value },
                { KeyDrum, Cfg.SnorlaxDrumPhrase.Value },
            };
        }

        /// <summary>
        /// Uses the same five keys as Phrases, but with fixed English descriptions.
        /// </summary>
        public override Dictionary<string, string> SpellAbout() {
            return new Dictionary<string, string> {
                { KeySlam, "Leap forward and belly-flop down: a shockwave flattens everything where you land." },
                { KeyYawn, "A drowsy bubble drifts onto the monster you look at. A few seconds later it falls fast asleep." },
                { KeyRest, "Fall asleep where you stand for a few seconds (helpless), then wake up at full health." },
                { KeyBlock, "Grow huge and plant yourself: monsters that come close are shoved back, and you take half damage." },
                { KeyDrum, "Drum your belly: lose half your health, but every hit you land does triple damage for a while." },
            };
        }

        /// <summary>
        /// Tries the three prefab names in order and returns the first one that exists and whose
        /// puppet prop's spell is a VoiceSpell, because Setup needs a VoiceSpell to hold the spell
        /// array. A missing prefab, or one whose prop has some other spell, is skipped. If none
        /// qualifies, it returns whatever the catalog gives for a wand with a PushSpell.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog) {
            foreach (string prefabName in new string[] { "PropWandOfBasics", "PropWandOfTelekinesis", "PropWandOfElements" }) {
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
            // Any spell whose preferred donors are all absent uses this one instead, so without it
            // no spell could get data and setup stops here.
            SpellData fallback = c.Data(new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS" });
            if (fallback == null) {
                Plugin.Log.LogError("Snorlax Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // A second donor, used only to give Slam, Block and Drum an impact sound; it may be
            // null.
            SpellData impactDonor = c.Data(new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });

            SnorlaxSlamSpell slam = tpl.AddComponent<SnorlaxSlamSpell>();
            SpellData slamData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                    c.Data(new string[] { "SPELL_BAS_UPDOG", "SPELL_TEL_TELE_BLAST" }) ?? fallback,
                    "Heavy Slam", KeySlam, Cfg.SnorlaxSlamCharges.Value, Cfg.SnorlaxSlamRecharge.Value, 1f));
            // The clone's inherited impact event is overwritten only when the donor exists and its
            // event is set; otherwise the clone keeps its own.
            if (impactDonor != null && !impactDonor.impactEvent.IsNull) {
                slamData.impactEvent = impactDonor.impactEvent;
            }
            slam.spellData = slamData;
            // Registering the data under the spell type makes it available by type, in addition to
            // the component's own spellData field.
            SpellDataStore.Set(typeof(SnorlaxSlamSpell), slamData);

            SnorlaxYawnSpell yawn = tpl.AddComponent<SnorlaxYawnSpell>();
            SpellData yawnData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                    c.Data(new string[] { "SPELL_ILU_SCOUT", "SPELL_BLS_BUB_ANA" }) ?? fallback,
                    "Yawn", KeyYawn, Cfg.SnorlaxYawnCharges.Value, Cfg.SnorlaxYawnRecharge.Value, 1f));
            yawn.spellData = yawnData;
            SpellDataStore.Set(typeof(SnorlaxYawnSpell), yawnData);

            SnorlaxRestSpell rest = tpl.AddComponent<SnorlaxRestSpell>();
            SpellData restData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                    c.Data(new string[] { "SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA" }) ?? fallback,
                    "Rest", KeyRest, Cfg.SnorlaxRestCharges.Value, Cfg.SnorlaxRestRecharge.Value, 1f));
            rest.spellData = restData;
            SpellDataStore.Set(typeof(SnorlaxRestSpell), restData);

            SnorlaxBlockSpell block = tpl.AddComponent<SnorlaxBlockSpell>();
            SpellData blockData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                    c.Data(new string[] { "SPELL_BLS_AEGIS", "SPELL_TEL_TELE_LOCK" }) ?? fallback,
                    "Block", KeyBlock, Cfg.SnorlaxBlockCharges.Value, Cfg.SnorlaxBlockRecharge.Value, 1f));
            if (impactDonor != null && !impactDonor.impactEvent.IsNull) {
                blockData.impactEvent = impactDonor.impactEvent;
            }
            block.spellData = blockData;
            SpellDataStore.Set(typeof(SnorlaxBlockSpell), blockData);

            SnorlaxDrumSpell drum = tpl.AddComponent<SnorlaxDrumSpell>();
            SpellData drumData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                    c.Data(new string[] { "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST" }) ?? fallback,
                    "Belly Drum", KeyDrum, Cfg.SnorlaxDrumCharges.Value, Cfg.SnorlaxDrumRecharge.Value, 1f));
            if (impactDonor != null && !impactDonor.impactEvent.IsNull) {
                drumData.impactEvent = impactDonor.impactEvent;
            }
            drum.spellData = drumData;
            // Belly Drum is the only spell here whose secret flag comes from config; the other
            // four spells never have it assigned in this method.
            drum.isSecret = Cfg.SnorlaxDrumSecret.Value;
            SpellDataStore.Set(typeof(SnorlaxDrumSpell), drumData);

            // The spells are stored on the voice spell in this order. Slam comes first and Belly
            // Drum last.
            voice.spells = new Spell[] { slam, yawn, rest, block, drum };
            return true;
        }
    }
}
