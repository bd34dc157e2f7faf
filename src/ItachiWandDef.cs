/*
 * Defines a four-spell voice wand that does not override the series. PickBase returns the first of
 * three named wand prefabs whose NetworkPuppetWandProp holds a VoiceSpell, and otherwise any wand
 * with a PushSpell. For each spell, Setup adds a component to the template, then clones and strips
 * source data under that spell's name, key and configured charges and recharge. It copies selected
 * events over from other resolved spells and stores the data under the spell's type in
 * SpellDataStore. Finally it lists the four components on the voice spell.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal sealed class ItachiWandDef : CustomWand
    {
        /// <summary>
        /// Phrases, SpellAbout and Setup all use these keys, so each spell's phrase, description
        /// and data stay tied through the same constant.
        /// </summary>
        public const string KeyDratavex = "ITACHI_DRATAVEX";
        public const string KeyCrow = "ITACHI_CROW_CLONE";
        public const string KeySusanoo = "ITACHI_SUSANOO";
        public const string KeyTotsuka = "ITACHI_TOTSUKA_BLADE";

        public override string Id { get { return "ItachiWand"; } }
        public override string NameKey { get { return "ITACHI_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.ItachiWandName.Value; } }
        /// <summary>
        /// Opaque deep red, as RGBA on the 0 to 1 scale.
        /// </summary>
        public override Color Tint { get { return new Color(0.62f, 0.07f, 0.12f, 1f); } }
        protected override System.Type KeepSpellType { get { return null; } }

        public override System.Collections.Generic.Dictionary<string, string> Phrases()
        {
            var d = new System.Collections.Generic.Dictionary<string, string>();
            d[KeyDratavex] = Cfg.ItachiDratavexPhrase.Value;
            d[KeyCrow] = Cfg.ItachiCrowPhrase.Value;
            d[KeySusanoo] = Cfg.ItachiSusanooPhrase.Value;
            d[KeyTotsuka] = Cfg.ItachiTotsukaPhrase.Value;
            return d;
        }

        public override System.Collections.Generic.Dictionary<string, string> SpellAbout()
        {
            var d = new System.Collections.Generic.Dictionary<string, string>();
            d[KeyDratavex] = "Monsters near you fight illusions of themselves; the one you aim at is trapped among copies of itself on crosses while swords stab it.";
            d[KeyCrow] = "Turn into a crow and fly for two minutes. Say it again to turn back.";
            d[KeySusanoo] = "A ghostly red warrior with a mirror shield surrounds you: almost no damage gets through, and attackers get it back.";
            d[KeyTotsuka] = "A ghostly arm drives a spirit sword into the monster you aim at and seals it away for a while.";
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            string[] names = { "PropWandOfIllusions", "PropWandOfAstral", "PropWandOfBasics" };
            // For example, if PropWandOfIllusions exists but its wand prop holds some other spell
            // type, the loop moves on to PropWandOfAstral instead of returning it.
            for (int i = 0; i < names.Length; i++)
            {
                GameObject go = catalog.PrefabNamed(names[i]);
                if (go == null) continue;
                YAPYAP.NetworkPuppetWandProp s = go.GetComponent<YAPYAP.NetworkPuppetWandProp>();
                if (s != null && s.Spell is VoiceSpell) return go;
            }
            // Reached only when none of the three names yields a wand whose prop spell is a
            // VoiceSpell.
            return catalog.WandWith<YAPYAP.PushSpell>();
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // A null result means none of the four ids resolved; Setup then logs and returns
            // false, and no component is added.
            SpellData src = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_ARC_SWAP");
            if (src == null) { Plugin.Log.LogError("Itachi Wand: couldn't find any of the game's spells to base it on."); return false; }
            // Because of the guard above, strong is never null: it falls back to src when neither
            // blast nor vento data resolves. The later "?? strong" fallbacks rely on this.
            SpellData strong = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? src;
            // The shield data may be null, so the Susanoo step checks it before reading its cast
            // event.
            SpellData shield = c.Data("SPELL_BLS_AEGIS");

            var ts = tpl.AddComponent<ItachiDratavexSpell>();
            // Clone gets the spell's name, key and configured charges and recharge, and
            // StripVisuals then runs on the clone. If both preferred ids are missing, strong is
            // cloned instead.
            SpellData data = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_LUX_ANA", "SPELL_TEL_TELE_LOCK") ?? strong, "Dratavex", KeyDratavex,
                Cfg.ItachiDratavexCharges.Value, Cfg.ItachiDratavexRecharge.Value));
            // The impact event is copied from strong only when it is set; otherwise the clone
            // keeps its own event.
            if (!strong.impactEvent.IsNull) data.impactEvent = strong.impactEvent;
            ts.spellData = data;
            // The data is stored under the component's type as well as on the component itself,
            // one entry per spell type.
            SpellDataStore.Set(typeof(ItachiDratavexSpell), data);

            var crow = tpl.AddComponent<ItachiCrowSpell>();
            SpellData crowData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILU_POOF", "SPELL_BAS_UPDOG") ?? strong, "Crow Clone", KeyCrow,
                Cfg.ItachiCrowCharges.Value, Cfg.ItachiCrowRecharge.Value));
            crow.spellData = crowData;
            SpellDataStore.Set(typeof(ItachiCrowSpell), crowData);

            var susa = tpl.AddComponent<ItachiSusanooSpell>();
            // Source preference is Aegis data, then bubble data, then strong.
            SpellData susaData = SpellDataStore.StripVisuals(SpellDataStore.Clone(shield ?? c.Data("SPELL_BLS_BUB_ANA") ?? strong, "Susanoo", KeySusanoo,
                Cfg.ItachiSusanooCharges.Value, Cfg.ItachiSusanooRecharge.Value));
            // The shield's cast event goes into customEvent, not castEvent, and only when shield
            // data resolved and the event is set.
            if (shield != null && !shield.castEvent.IsNull) susaData.customEvent = shield.castEvent;
            if (!strong.impactEvent.IsNull) susaData.impactEvent = strong.impactEvent;
            susa.spellData = susaData;
            SpellDataStore.Set(typeof(ItachiSusanooSpell), susaData);

            var tot = tpl.AddComponent<ItachiTotsukaSpell>();
            SpellData totData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_TELE_PORT_ANA", "SPELL_TEL_TELE_LOCK") ?? strong, "Totsuka Blade", KeyTotsuka,
                Cfg.ItachiTotsukaCharges.Value, Cfg.ItachiTotsukaRecharge.Value));
            if (!strong.impactEvent.IsNull) totData.impactEvent = strong.impactEvent;
            tot.spellData = totData;
            // Only Totsuka's secret flag is set here, from config; the other three components keep
            // whatever value they start with.
            tot.isSecret = Cfg.ItachiTotsukaSecret.Value;
            SpellDataStore.Set(typeof(ItachiTotsukaSpell), totData);

            // The voice spell holds the four spells in this array order.
            voice.spells = new YAPYAP.Spell[] { ts, crow, susa, tot };
            return true;
        }
    }
}
