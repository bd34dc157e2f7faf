/*
 * Builds the Starrk wand, a voice-cast wand with up to five spells. Shared key constants tie each
 * spell's configurable phrase and description to its cloned spell data. PickBase picks a game wand
 * prefab with a VoiceSpell. Setup attaches spell components to that template, gives each a
 * visual-stripped clone of a donor spell's data with its own name, key, charges and recharge, and
 * registers that data by spell type. The spells go into a list because Lilynette sits inside a try
 * block and may drop out. Without a fallback donor, Setup logs an error and returns false.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand {
    // ====================  STARRK THE SIXTH (Bleach)  ====================

    internal sealed class StarrkWandDef : CustomWand {
        /// <summary>
        /// These keys must match between Phrases, SpellAbout and the Clone calls in Setup, since
        /// each one binds a phrase to one spell's data.
        /// </summary>
        public const string KeyMetralla = "STARRK_CERO_METRALLETA";
        public const string KeyLobos = "STARRK_LOBOS";
        public const string KeySiesta = "STARRK_SIESTA";
        public const string KeyLily = "STARRK_LILYNETTE";
        public const string KeyStampede = "STARRK_LOS_LOBOS";

        public override string Id { get { return "StarrkWand"; } }
        public override string NameKey { get { return "STARRK_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.StarrkWandName.Value; } }
        public override Color Tint { get { return new Color(0.7f, 0.82f, 1f, 1f); } }
        public override string Series { get { return "Bleach"; } }
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// A fresh dictionary is returned on every call, holding the phrase values as they are in
        /// config at that moment.
        /// </summary>
        public override Dictionary<string, string> Phrases() {
            return new Dictionary<string, string> {
                { KeyMetralla, Cfg.StarrkMetrallaPhrase.Value },
                { KeyLobos, Cfg.StarrkLobosPhrase.Value },
                { KeySiesta, Cfg.StarrkSiestaPhrase.Value },
                { KeyLily, Cfg.StarrkLilyPhrase.Value },
                { KeyStampede, Cfg.StarrkStampedePhrase.Value },
            };
        }

        public override Dictionary<string, string> SpellAbout() {
            return new Dictionary<string, string> {
                { KeyMetralla, "A rattling volley of small blue ceros, each aimed where you look as it fires." },
                { KeyLobos, "Pale spirit wolves run out after the nearest monsters and explode when they reach them." },
                { KeySiesta, "Curl up for a nap: you can't move, but monsters ignore you and you heal. Say it again to wake." },
                { KeyLily, "A small glowing helper bounds off toward the exit, leaving glowing prints to follow." },
                { KeyStampede, "A whole pack of bigger exploding wolves spreads over every monster in range." },
            };
        }

        /// <summary>
        /// Returns the first prefab, in this order, that exists and whose puppet prop casts a
        /// VoiceSpell. If none does, it uses the catalog's wand with a PushSpell.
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
            // Any spell whose own donors are all absent falls back to this data; if even this is
            // missing, setup fails before any component is added.
            SpellData fallback = c.Data(new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS" });
            if (fallback == null) {
                Plugin.Log.LogError("Starrk Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // This impact donor differs from the fallback list and may be null. It is applied to
            // Metralla, Lobos and Los Lobos only.
            SpellData impactDonor = c.Data(new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE" });

            StarrkMetrallaSpell metralla = tpl.AddComponent<StarrkMetrallaSpell>();
            SpellData metrallaData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                    c.Data(new string[] { "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST" }) ?? fallback,
                    "Cero Metralleta", KeyMetralla, Cfg.StarrkMetrallaCharges.Value, Cfg.StarrkMetrallaRecharge.Value, 1f));
            // The clone's own impact event is replaced only when the donor exists and has a set
            // event.
            if (impactDonor != null && !impactDonor.impactEvent.IsNull) {
                metrallaData.impactEvent = impactDonor.impactEvent;
            }
            metralla.spellData = metrallaData;
            SpellDataStore.Set(typeof(StarrkMetrallaSpell), metrallaData);

            StarrkLobosSpell lobos = tpl.AddComponent<StarrkLobosSpell>();
            SpellData lobosData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                    c.Data(new string[] { "SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST" }) ?? fallback,
                    "Lobos", KeyLobos, Cfg.StarrkLobosCharges.Value, Cfg.StarrkLobosRecharge.Value, 1f));
            if (impactDonor != null && !impactDonor.impactEvent.IsNull) {
                lobosData.impactEvent = impactDonor.impactEvent;
            }
            lobos.spellData = lobosData;
            SpellDataStore.Set(typeof(StarrkLobosSpell), lobosData);

            StarrkSiestaSpell siesta = tpl.AddComponent<StarrkSiestaSpell>();
            SpellData siestaData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                    c.Data(new string[] { "SPELL_BLS_MERCI", "SPELL_BLS_AEGIS" }) ?? fallback,
                    "Siesta", KeySiesta, Cfg.StarrkSiestaCharges.Value, Cfg.StarrkSiestaRecharge.Value, 1f));
            siesta.spellData = siestaData;
            SpellDataStore.Set(typeof(StarrkSiestaSpell), siestaData);

            // A list is used because the final count depends on whether Lilynette is set up
            // successfully.
            List<Spell> spells = new List<Spell> { metralla, lobos, siesta };

            // Lilynette is optional: if her trail can't be set up, the wand still works without her.
            try {
                // Reuses a LineRenderer that is already on the template, or adds one, so the
                // template never ends up with a second one.
                LineRenderer lineRenderer = tpl.GetComponent<LineRenderer>() ?? tpl.AddComponent<LineRenderer>();
                // Starts hidden and with no points, so no trail is drawn until the spell sets
                // positions.
                lineRenderer.enabled = false;
                lineRenderer.positionCount = 0;
                StarrkLilySpell lily = tpl.AddComponent<StarrkLilySpell>();
                lily.lineRenderer = lineRenderer;
                // The configured trail duration is clamped to between 3 and 600 seconds. For
                // example, a value of 1 becomes 3, and a value of 1000 becomes 600.
                lily.lineDuration = Mathf.Clamp(Cfg.StarrkLilySeconds.Value, 3f, 600f);
                // The donor is tried in a chain: first the guidance donor's spell data, read
                // through a Spell cast, then the ARC_LUX_ANA spell, then the shared fallback.
                SpellData donorData = (GameParts.GuidanceDonor != null ? ((Spell)GameParts.GuidanceDonor).SpellData : null)
                        ?? c.Data(new string[] { "SPELL_ARC_LUX_ANA" }) ?? fallback;
                SpellData lilyData = SpellDataStore.StripVisuals(SpellDataStore.Clone(donorData,
                        "Lilynette", KeyLily, Cfg.StarrkLilyCharges.Value, Cfg.StarrkLilyRecharge.Value, 1f));
                lily.spellData = lilyData;
                SpellDataStore.Set(typeof(StarrkLilySpell), lilyData);
                // Lilynette is only added to the list after every earlier step in the block has
                // succeeded.
                spells.Add(lily);
            } catch (System.Exception ex) {
                // The whole exception, stack trace included, is logged. Setup then goes on without
                // Lilynette instead of failing.
                Plugin.Log.LogError("Starrk Wand: Lilynette couldn't be set up: " + ex);
            }

            // Los Lobos is created after the Lilynette block, so it stays last in the list whether
            // or not Lilynette was added.
            StarrkStampedeSpell stampede = tpl.AddComponent<StarrkStampedeSpell>();
            SpellData stampedeData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                    c.Data(new string[] { "SPELL_FIR_MINE", "SPELL_BAS_TEMPEST" }) ?? fallback,
                    "Los Lobos", KeyStampede, Cfg.StarrkStampedeCharges.Value, Cfg.StarrkStampedeRecharge.Value, 1f));
            if (impactDonor != null && !impactDonor.impactEvent.IsNull) {
                stampedeData.impactEvent = impactDonor.impactEvent;
            }
            stampede.spellData = stampedeData;
            // Los Lobos is the only spell here whose secret flag comes from config.
            stampede.isSecret = Cfg.StarrkStampedeSecret.Value;
            SpellDataStore.Set(typeof(StarrkStampedeSpell), stampedeData);
            spells.Add(stampede);

            // The array holds five spells, or four when Lilynette failed. Its order is Metralla,
            // Lobos, Siesta, Lilynette if present, then Los Lobos.
            voice.spells = spells.ToArray();
            return true;
        }
    }
}
