/*
 * Builds the Nen wand from a game wand prefab and four voice spells. PickBase chooses the base
 * wand. Setup then adds one component per spell to the template and gives each a clone of a game
 * spell's data, with visuals stripped and its name, key, configured charges and recharge set. It
 * registers each clone with SpellDataStore under that component's type and finally replaces the
 * voice spell's list. Setup returns false only when none of its three base spells can be found; if
 * only Spiritual Message fails, the error is logged and the wand is built without it.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // "Nen" wand: Bungee Gum, Godspeed, the 100-Type Guanyin Bodhisattva barrier, and
    // Spiritual Message (a Guidance beam).
    internal sealed class NenWandDef : CustomWand
    {
        public override string Id { get { return "NenWand"; } }
        public override string NameKey { get { return "NEN_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.NenWandName.Value; } }

        // The palette: stone pink.
        public override Color Tint { get { return new Color(0.95f, 0.5f, 0.82f, 1f); } }

        /// <summary>
        /// Each key is passed both to Phrases and to the matching Clone call in Setup, so a renamed
        /// key must change in both places.
        /// </summary>
        public const string KeyBungee = "NEN_BUNGEE_GUM", KeyGodspeed = "NEN_GODSPEED",
                            KeySpiritual = "NEN_SPIRITUAL_MESSAGE", KeyGuanyin = "NEN_GUANYIN_BODHISATTVA";

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyBungee, Cfg.BungeePhrase.Value }, { KeyGodspeed, Cfg.GodspeedPhrase.Value },
                { KeySpiritual, Cfg.SpiritualPhrase.Value }, { KeyGuanyin, Cfg.GuanyinPhrase.Value },
            };
        }

        protected override Type KeepSpellType { get { return null; } }

        /// <summary>
        /// Returns the first listed prefab that exists and whose NetworkPuppetWandProp holds a
        /// VoiceSpell; if none qualify, the catalog's wand carrying PushSpell is used.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            foreach (var name in new[] { "PropWandOfElements", "PropWandOfBlessed",
                                         "PropWandOfMinorArcanes", "PropWandOfBasics" })
            {
                var prefab = catalog.PrefabNamed(name);
                if (prefab == null) continue;
                var net = prefab.GetComponent<NetworkPuppetWandProp>();
                if (net != null && net.Spell is VoiceSpell) return prefab;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // The three keys are tried in turn, Tele-Blast first; a null result means none was
            // found, and Setup stops before any component is added.
            var baseData = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (baseData == null) { Plugin.Log.LogError("Nen Wand: couldn't find any of the game's spells to base it on."); return false; }

            // telePrefab is Tele-Blast's data when present, else whatever baseData resolved to, so
            // every later `?? telePrefab` fallback is non-null.
            var telePrefab = c.Data("SPELL_TEL_TELE_BLAST") ?? baseData;

            var bungee = tpl.AddComponent<NenBungeeGumSpell>();
            var godspeed = tpl.AddComponent<NenGodspeedSpell>();
            var guanyin = tpl.AddComponent<NenGuanyinSpell>();

            // Bungee Gum — based on Grab Anaheim.
            var bungeeData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ARC_GRAB_ANA") ?? telePrefab, "Bungee Gum", KeyBungee,
                Cfg.BungeeCharges.Value, Cfg.BungeeRecharge.Value, 0.5f));
            // When telePrefab has an impact event it overwrites the clone's own; Godspeed and
            // Guanyin below get the same copy.
            if (!telePrefab.impactEvent.IsNull) bungeeData.impactEvent = telePrefab.impactEvent;

            // Godspeed — based on Legs or Blink.
            var godspeedData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_LEGS", "SPELL_ARC_BLINK") ?? telePrefab, "Godspeed", KeyGodspeed,
                Cfg.GodspeedCharges.Value, Cfg.GodspeedRecharge.Value, 1f));
            if (!telePrefab.impactEvent.IsNull) godspeedData.impactEvent = telePrefab.impactEvent;

            // 100-Type Guanyin Bodhisattva — based on Divine Aegis.
            var guanyinData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BLS_AEGIS", "SPELL_TEL_TELE_LOCK") ?? telePrefab, "100-Type Guanyin Bodhisattva", KeyGuanyin,
                Cfg.GuanyinCharges.Value, Cfg.GuanyinRecharge.Value, 1f));
            if (!telePrefab.impactEvent.IsNull) guanyinData.impactEvent = telePrefab.impactEvent;
            var aegis = c.Data("SPELL_BLS_AEGIS");
            // Guanyin takes Aegis's cast event as its custom event only when Aegis itself exists,
            // even if its data was cloned from Tele Lock or telePrefab instead.
            if (aegis != null && !aegis.castEvent.IsNull) guanyinData.customEvent = aegis.castEvent;

            bungee.spellData = bungeeData;
            godspeed.spellData = godspeedData;
            guanyin.spellData = guanyinData;
            guanyin.isSecret = Cfg.GuanyinSecret.Value;

            SpellDataStore.Set(typeof(NenBungeeGumSpell), bungeeData);
            SpellDataStore.Set(typeof(NenGodspeedSpell), godspeedData);
            SpellDataStore.Set(typeof(NenGuanyinSpell), guanyinData);

            var spells = new List<Spell> { bungee, godspeed };

            // Spiritual Message — the Guidance beam, renamed, with its duration from the config.
            // The base wand may already carry a line renderer; it is shared then.
            try
            {
                if (tpl.GetComponent<LineRenderer>() != null)
                    Plugin.Log.LogWarning("Nen Wand: the base wand already has a line renderer; Spiritual Message will share it.");
                // An existing renderer is reused, otherwise one is added; it is then switched off
                // with zero points so it starts hidden and empty.
                var line = tpl.GetComponent<LineRenderer>() ?? tpl.AddComponent<LineRenderer>();
                line.enabled = false; line.positionCount = 0;
                var spiritual = tpl.AddComponent<NenSpiritualMessageSpell>();
                spiritual.lineRenderer = line;
                // The configured duration is held to the range 5 to 600: 2 becomes 5, 900 becomes
                // 600, 60 stays 60.
                spiritual.lineDuration = Mathf.Clamp(Cfg.SpiritualDuration.Value, 5f, 600f);
                // Data comes from GameParts.GuidanceDonor when both it and its SpellData are set,
                // else from Lux Ana, else from telePrefab.
                var gdata = GameParts.GuidanceDonor != null ? GameParts.GuidanceDonor.SpellData : null;
                if (gdata == null) gdata = c.Data("SPELL_ARC_LUX_ANA") ?? telePrefab;
                var spiritualData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                    gdata, "Spiritual Message", KeySpiritual,
                    Cfg.SpiritualCharges.Value, Cfg.SpiritualRecharge.Value, 1f));
                spiritual.spellData = spiritualData;
                SpellDataStore.Set(typeof(NenSpiritualMessageSpell), spiritualData);
                spells.Add(spiritual);
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so Setup still returns true with the
                // other three spells.
                Plugin.Log.LogError("Nen Wand: Spiritual Message couldn't be set up: " + e);
            }

            // Guanyin is appended after the try block, so it is always last; on success the order
            // is Bungee Gum, Godspeed, Spiritual Message, Guanyin.
            spells.Add(guanyin);
            voice.spells = spells.ToArray();
            return true;
        }
    }
}
