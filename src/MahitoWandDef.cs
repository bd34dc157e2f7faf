/*
 * Defines the Mahito wand: identity and tint, four voice phrases and descriptions keyed by
 * constants, a base-prefab search, and a Setup that builds four spells directly. Setup requires a
 * baseData and separately looks up an optional soulBase. Each spell adds its component, clones its
 * preferred game SpellData (or baseData), strips visuals, and takes soulBase's impact event when
 * one exists. It then assigns the data and registers it in SpellDataStore by component type. The
 * domain spell also borrows the Aegis cast event and takes its secret flag from config.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Mahito (Jujutsu Kaisen). Four spells:
    //   "Idle Transfiguration"  — touch a monster: reshape its soul into a harmless
    //                             little creature, badly hurt when it snaps back
    //   "Transfigured Humans"   — toss little bodies that grow into brutes and fight for you
    //   "Polymorphic Soul Isomer" — giant mass of flesh crushes what's in front of you
    //   "Domain Expansion"      — giant hands close around an area, every monster
    //                             inside is reshaped until the domain ends
    internal sealed class MahitoWandDef : CustomWand
    {
        /// <summary>
        /// These keys link config phrases, descriptions and the cloned SpellData, and must stay
        /// distinct for Dictionary.Add.
        /// </summary>
        public const string KeyTouch   = "MAHITO_IDLE_TRANSFIGURATION";
        public const string KeyHumans  = "MAHITO_TRANSFIGURED_HUMANS";
        public const string KeyIsomer  = "MAHITO_SOUL_ISOMER";
        public const string KeyDomain  = "MAHITO_DOMAIN";

        public override string Id { get { return "MahitoWand"; } }
        public override string NameKey { get { return "MAHITO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.MahitoWandName.Value; } }
        public override Color Tint { get { return new Color(0.55f, 0.62f, 0.78f, 1f); } }
        protected override System.Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyTouch,  Cfg.MahitoTouchPhrase.Value);
            p.Add(KeyHumans, Cfg.MahitoHumansPhrase.Value);
            p.Add(KeyIsomer, Cfg.MahitoIsomerPhrase.Value);
            p.Add(KeyDomain, Cfg.MahitoDomainPhrase.Value);
            return p;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyTouch,   "Touch a monster to reshape its soul into a harmless little creature. When it snaps back, it's badly hurt.");
            p.Add(KeyHumans,  "Toss out little shrunken bodies that grow into mutated brutes and fight for you.");
            p.Add(KeyIsomer,  "A huge mass of fused flesh bursts out in front of you and crushes everything in its path.");
            p.Add(KeyDomain,  "Domain Expansion: giant hands close in, and every monster inside is reshaped until the domain ends.");
            return p;
        }

        // Elements first, then Telekinesis / Basics.
        protected override GameObject PickBase(Catalog catalog)
        {
            // Returns the first of these prefabs that exists and holds a VoiceSpell in its
            // NetworkPuppetWandProp. Prefabs that are missing or fail the check are skipped, and
            // the PushSpell wand is the last resort.
            foreach (string kw in new[] { "PropWandOfElements", "PropWandOfTelekinesis", "PropWandOfBasics" })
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
            // At least one of these four must exist. Otherwise an error is logged and Setup
            // returns false with nothing added to tpl.
            SpellData baseData = c.Data(new[] {
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS" });
            if (baseData == null)
            {
                Plugin.Log.LogError("Mahito Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }

            // Unlike baseData, soulBase has no fallback, so it may be null and every use below
            // checks it first. Example: a catalog with only SPELL_FIR_MINE gives a non-null
            // baseData but a null soulBase, and then none of the four spells gets soulBase's
            // impact event.
            SpellData soulBase = c.Data(new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });

            // 1) Idle Transfiguration — touch → reshape soul → snap
            var touch = tpl.AddComponent<MahitoTouchSpell>();
            // Tele Lock data is preferred, then SPELL_ARC_GRAB_ANA, and baseData is used only when
            // neither exists.
            SpellData touchData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_TEL_TELE_LOCK", "SPELL_ARC_GRAB_ANA" }) ?? baseData,
                "Idle Transfiguration", KeyTouch,
                Cfg.MahitoTouchCharges.Value, Cfg.MahitoTouchRecharge.Value));
            // Copied after StripVisuals so that the impact event stays on the final data.
            if (soulBase != null && !soulBase.impactEvent.IsNull) touchData.impactEvent = soulBase.impactEvent;
            touch.spellData = touchData;
            // Registered under the component's type after the component already holds the same
            // data object.
            SpellDataStore.Set(typeof(MahitoTouchSpell), touchData);

            // 2) Transfigured Humans — little bodies that grow and fight
            var humans = tpl.AddComponent<MahitoHumansSpell>();
            SpellData humansData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST" }) ?? baseData,
                "Transfigured Humans", KeyHumans,
                Cfg.MahitoHumansCharges.Value, Cfg.MahitoHumansRecharge.Value));
            if (soulBase != null && !soulBase.impactEvent.IsNull) humansData.impactEvent = soulBase.impactEvent;
            humans.spellData = humansData;
            SpellDataStore.Set(typeof(MahitoHumansSpell), humansData);

            // 3) Polymorphic Soul Isomer — giant flesh mass
            var isomer = tpl.AddComponent<MahitoIsomerSpell>();
            // Isomer and Humans both take SPELL_BAS_TEMPEST as first choice and differ only in the
            // second candidate.
            SpellData isomerData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO" }) ?? baseData,
                "Polymorphic Soul Isomer", KeyIsomer,
                Cfg.MahitoIsomerCharges.Value, Cfg.MahitoIsomerRecharge.Value));
            if (soulBase != null && !soulBase.impactEvent.IsNull) isomerData.impactEvent = soulBase.impactEvent;
            isomer.spellData = isomerData;
            SpellDataStore.Set(typeof(MahitoIsomerSpell), isomerData);

            // 4) Domain Expansion — hands close on an area
            var domain = tpl.AddComponent<MahitoDomainSpell>();
            // The clone gets the display name "Self-Embodiment of Perfection" but is stored under
            // KeyDomain, the same key the phrase and description use.
            SpellData domainData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_TEL_TELE_LOCK", "SPELL_BAS_TEMPEST" }) ?? baseData,
                "Self-Embodiment of Perfection", KeyDomain,
                Cfg.MahitoDomainCharges.Value, Cfg.MahitoDomainRecharge.Value));
            // Looked up only here. When Aegis is absent, the domain gets no customEvent.
            SpellData shieldBase = c.Data(new[] { "SPELL_BLS_AEGIS" });
            if (shieldBase != null && !shieldBase.castEvent.IsNull) domainData.customEvent = shieldBase.castEvent;
            if (soulBase    != null && !soulBase.impactEvent.IsNull) domainData.impactEvent = soulBase.impactEvent;
            domain.spellData = domainData;
            // This is the only spell in this wand with a secret flag; it is set from config before
            // registration.
            domain.isSecret = Cfg.MahitoDomainSecret.Value;
            SpellDataStore.Set(typeof(MahitoDomainSpell), domainData);

            // These four spells, in this order, make up the wand; returning true reports success.
            voice.spells = new Spell[] { touch, humans, isomer, domain };
            return true;
        }
    }
}
