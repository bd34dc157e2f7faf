/*
 * Defines the Madara wand: identity and tint, four voice phrases and descriptions keyed by
 * constants, a base-prefab search, and a Setup that builds four spells directly rather than
 * through a kit helper. Setup first resolves three SpellData sources: a required baseData, a
 * meteorBase that falls back to baseData and so is never null, and an optional shieldBase. For
 * each spell it adds the component, clones and strips a chosen SpellData with that spell's name,
 * key and config charges, and copies events from the sources. It then assigns the data to the
 * component and registers it in SpellDataStore under the component's type.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Madara Uchiha (Naruto). Four spells:
    //   "Perfect Susanoo"  — an armored warrior carries you and reflects your hits
    //   "Heavenly Meteorite" — meteor + second (Stinkwink)
    //   "Limbo"            — a shadow clone that only you can see fights and breaks furniture (Poof)
    //   "Infinite Dratavex" — illusion + sword volley
    internal sealed class MadaraWandDef : CustomWand
    {
        /// <summary>
        /// These four keys are shared by Phrases, SpellAbout and the Clone calls in Setup, and must
        /// be distinct for Dictionary.Add.
        /// </summary>
        public const string KeySusanoo    = "MADARA_PERFECT_SUSANOO";
        public const string KeyMeteor     = "MADARA_HEAVENLY_METEORITE";
        public const string KeyLimbo      = "MADARA_LIMBO";
        public const string KeyDratavex  = "MADARA_INFINITE_DRATAVEX";

        public override string Id { get { return "MadaraWand"; } }
        public override string NameKey { get { return "MADARA_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.MadaraWandName.Value; } }
        public override Color Tint { get { return new Color(0.18f, 0.32f, 0.85f, 1f); } }
        protected override System.Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeySusanoo, Cfg.MadaraSusanooPhrase.Value);
            p.Add(KeyMeteor,  Cfg.MadaraMeteorPhrase.Value);
            p.Add(KeyLimbo,   Cfg.MadaraLimboPhrase.Value);
            p.Add(KeyDratavex, Cfg.MadaraDratavexPhrase.Value);
            return p;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeySusanoo,   "A giant blue armored warrior carries you through the air and takes your hits for you, sending them back. Say it again to dismiss it.");
            p.Add(KeyMeteor,    "A giant meteor falls where you aim, then a second, even bigger one right after.");
            p.Add(KeyLimbo,     "A shadow clone only you can see fights the monsters and smashes the furniture around it.");
            p.Add(KeyDratavex, "A red moon rises: every monster around you is trapped in an illusion and stabbed by swords until it ends.");
            return p;
        }

        // tricky + explosive: Illusions wand by preference, then Astral, then Basics.
        protected override GameObject PickBase(Catalog catalog)
        {
            // Returns the first listed prefab that exists and whose NetworkPuppetWandProp holds a
            // VoiceSpell. If none qualifies, the catalog's PushSpell wand is returned.
            foreach (string kw in new[] { "PropWandOfIllusions", "PropWandOfAstral", "PropWandOfBasics" })
            {
                GameObject prefab = catalog.PrefabNamed(kw);
                if (prefab == null) { continue; }
                NetworkPuppetWandProp puppet = prefab.GetComponent<NetworkPuppetWandProp>();
                if (puppet != null && puppet.Spell is VoiceSpell)
                {
                    return prefab;
                }
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            SpellData baseData = c.Data(new[] {
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_ARC_SWAP" });
            if (baseData == null)
            {
                Plugin.Log.LogError("Madara Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }

            // Because baseData was checked above, the ?? makes meteorBase non-null, which is why
            // its impactEvent is read below without a null test. shieldBase has no fallback and
            // may be null.
            SpellData meteorBase = c.Data(new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" }) ?? baseData;
            SpellData shieldBase = c.Data(new[] { "SPELL_BLS_AEGIS" });

            // 1) Perfect Susanoo — armored guardian
            var susanoo = tpl.AddComponent<MadaraSusanooSpell>();
            // Source chain: Aegis data if found, else SPELL_BLS_BUB_ANA, else meteorBase, so a
            // clone source always exists. StripVisuals runs on the clone that carries this spell's
            // name, key, charges and recharge.
            SpellData susanooData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                shieldBase ?? c.Data(new[] { "SPELL_BLS_BUB_ANA" }) ?? meteorBase,
                "Perfect Susanoo", KeySusanoo,
                Cfg.MadaraSusanooCharges.Value, Cfg.MadaraSusanooRecharge.Value));
            // Both events are assigned after StripVisuals returns, so that call cannot undo them.
            // Each is copied only when its source event is set.
            if (shieldBase != null && !shieldBase.castEvent.IsNull) susanooData.customEvent = shieldBase.castEvent;
            if (!meteorBase.impactEvent.IsNull)                      susanooData.impactEvent = meteorBase.impactEvent;
            susanoo.spellData = susanooData;
            // The registration is keyed by the component's Type.
            SpellDataStore.Set(typeof(MadaraSusanooSpell), susanooData);

            // 2) Heavenly Meteorite — meteor pair
            var meteor = tpl.AddComponent<MadaraMeteorSpell>();
            // Example: if neither SPELL_FIR_MINE nor SPELL_TEL_TELE_BLAST exists, the clone comes
            // from meteorBase. That is then the SPELL_BAS_VENTO data if present, and baseData
            // otherwise.
            SpellData meteorData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST" }) ?? meteorBase,
                "Heavenly Meteorite", KeyMeteor,
                Cfg.MadaraMeteorCharges.Value, Cfg.MadaraMeteorRecharge.Value));
            if (!meteorBase.impactEvent.IsNull) meteorData.impactEvent = meteorBase.impactEvent;
            meteor.spellData = meteorData;
            SpellDataStore.Set(typeof(MadaraMeteorSpell), meteorData);

            // 3) Limbo — shadow clone
            var limbo = tpl.AddComponent<MadaraLimboSpell>();
            // Limbo prefers Poof data, then Swap. Like the meteor and Dratavex spells, it takes
            // only the impact event and gets no customEvent.
            SpellData limboData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_ILU_POOF", "SPELL_ARC_SWAP" }) ?? meteorBase,
                "Limbo", KeyLimbo,
                Cfg.MadaraLimboCharges.Value, Cfg.MadaraLimboRecharge.Value));
            if (!meteorBase.impactEvent.IsNull) limboData.impactEvent = meteorBase.impactEvent;
            limbo.spellData = limboData;
            SpellDataStore.Set(typeof(MadaraLimboSpell), limboData);

            // 4) Infinite Dratavex — sword volley
            var dratavex = tpl.AddComponent<MadaraDratavexSpell>();
            SpellData dratavexData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_ARC_LUX_ANA", "SPELL_TEL_TELE_LOCK" }) ?? meteorBase,
                "Infinite Dratavex", KeyDratavex,
                Cfg.MadaraDratavexCharges.Value, Cfg.MadaraDratavexRecharge.Value));
            if (!meteorBase.impactEvent.IsNull) dratavexData.impactEvent = meteorBase.impactEvent;
            dratavex.spellData = dratavexData;
            SpellDataStore.Set(typeof(MadaraDratavexSpell), dratavexData);

            // These four spells, in this order, form the wand.
            voice.spells = new Spell[] { susanoo, meteor, limbo, dratavex };
            return true;
        }
    }
}
