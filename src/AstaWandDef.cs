/*
 * Defines a five-spell wand that chooses its own base prop and builds its own spell data instead
 * of using a shared helper. PickBase walks three prefab names and returns the first whose
 * NetworkPuppetWandProp holds a VoiceSpell, falling back to catalog.WandWith<PushSpell>. Setup
 * finds a shared fallback source and a shared impact source. For each spell it asks the catalog
 * for a preferred pair of names and uses the fallback when that lookup returns null. The private
 * Add then clones, strips and registers that SpellData per spell type. The last spell's secret
 * flag is set on the component after it is created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Asta Wand. A meteor down, a piercing thrust, a black guard,
    /// a ki scan, and Black Asta, a black-winged form. All five are built on
    /// the game's own spells.</summary>
    internal sealed class AstaWandDef : CustomWand
    {
        public const string KeyMeteor = "ASTA_BLACK_METEORITE";
        public const string KeyThrust = "ASTA_BULL_THRUST";
        public const string KeyGuard = "ASTA_ANTI_MAGIC_GUARD";
        public const string KeySense = "ASTA_KI_SENSE";
        public const string KeyBlack = "ASTA_BLACK_ASTA";

        public override string Id => "AstaWand";
        public override string NameKey => "ASTA_WAND_NAME";
        public override string DisplayName => Cfg.AstaWandName.Value;
        public override Color Tint => new Color(0.45f, 0.42f, 0.48f); // iron black with a faint violet rim
        public override string Series => "BlackClover";

        protected override Type KeepSpellType => null;

        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyMeteor, Cfg.AstaMeteorPhrase.Value },
            { KeyThrust, Cfg.AstaThrustPhrase.Value },
            { KeyGuard, Cfg.AstaGuardPhrase.Value },
            { KeySense, Cfg.AstaSensePhrase.Value },
            { KeyBlack, Cfg.AstaBlackPhrase.Value }
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyMeteor, "Leap forward and come down like a meteor, smashing everything where you land." },
            { KeyThrust, "Rocket forward blade-first, hitting everything you pass through." },
            { KeyGuard, "A black blade held up in front of you blocks every hit from the front for a few seconds." },
            { KeySense, "Feel the life around you: arrows at your feet point to every monster near." },
            { KeyBlack, "A black-winged form: faster, half damage taken, and your meteorite and thrust hit harder." }
        };

        protected override GameObject PickBase(Catalog catalog)
        {
            // The array order is the order of preference, telekinesis first.
            foreach (string tpl in new string[] { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" })
            {
                GameObject o = catalog.PrefabNamed(tpl);
                // A missing prefab is skipped instead of ending the search.
                if (o == null) continue;
                NetworkPuppetWandProp prop = o.GetComponent<NetworkPuppetWandProp>();
                // The prop's Spell must be a VoiceSpell; otherwise the next name is tried.
                if (prop != null && prop.Spell is VoiceSpell) return o;
            }
            // This is reached only when none of the three prefabs qualifies.
            return catalog.WandWith<PushSpell>(null);
        }

        // Adds the spell with its own stripped copy of the source data, optionally taking another spell's impact sound.
        private static T Add<T>(GameObject tpl, SpellData src, string name, string key, int charges,
            float recharge, SpellData impact) where T : Spell
        {
            T spell = tpl.AddComponent<T>();
            // The clone takes the new name, key, charges and recharge plus a fixed 1f, so each
            // spell owns its own SpellData instead of sharing src.
            SpellData d = SpellDataStore.StripVisuals(SpellDataStore.Clone(src, name, key, charges, recharge, 1f));
            // The impact event is copied only when an impact source exists and its event is set;
            // otherwise the clone keeps the event from its own source.
            if (impact != null && !impact.impactEvent.IsNull) d.impactEvent = impact.impactEvent;
            spell.spellData = d;
            // The data is registered under the component type, so each spell class has its own
            // entry.
            SpellDataStore.Set(typeof(T), d);
            return spell;
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // A null result from all four names ends Setup before any component is added.
            SpellData src = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (src == null)
            {
                Plugin.Log.LogError("Asta Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // torch is the impact source for the first three spells; if it is null, Add leaves
            // their impact events unchanged.
            SpellData torch = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            // If the catalog returns null for both preferred names, ?? makes Black Meteorite clone
            // the shared src instead.
            AstaMeteorSpell meteor = Add<AstaMeteorSpell>(tpl,
                c.Data("SPELL_BAS_UPDOG", "SPELL_TEL_TELE_BLAST") ?? src,
                "Black Meteorite", KeyMeteor, Cfg.AstaMeteorCharges.Value,
                Cfg.AstaMeteorRecharge.Value, torch);
            AstaThrustSpell thrust = Add<AstaThrustSpell>(tpl,
                c.Data("SPELL_ARC_BLINK", "SPELL_BAS_VENTO") ?? src,
                "Bull Thrust", KeyThrust, Cfg.AstaThrustCharges.Value,
                Cfg.AstaThrustRecharge.Value, torch);
            AstaGuardSpell guard = Add<AstaGuardSpell>(tpl,
                c.Data("SPELL_BLS_AEGIS", "SPELL_BLS_MERCI") ?? src,
                "Anti-Magic Guard", KeyGuard, Cfg.AstaGuardCharges.Value,
                Cfg.AstaGuardRecharge.Value, torch);
            // Ki Sense passes null for impact, so it keeps whatever impact event its own source
            // carries.
            AstaSenseSpell sense = Add<AstaSenseSpell>(tpl,
                c.Data("SPELL_ILU_SCOUT", "SPELL_ARC_LUX_ANA") ?? src,
                "Ki Sense", KeySense, Cfg.AstaSenseCharges.Value,
                Cfg.AstaSenseRecharge.Value, null);
            AstaBlackSpell blak = Add<AstaBlackSpell>(tpl,
                c.Data("SPELL_BLS_AEGIS", "SPELL_BAS_TEMPEST") ?? src,
                "Black Asta", KeyBlack, Cfg.AstaBlackCharges.Value,
                Cfg.AstaBlackRecharge.Value, null);
            // This flag is set after Add because this Add takes no secret argument.
            blak.isSecret = Cfg.AstaBlackSecret.Value;
            // The voice spell's list is replaced with these five components, in key order.
            voice.spells = new Spell[] { meteor, thrust, guard, sense, blak };
            return true;
        }
    }
}
