/*
 * Defines the Gojo wand with six spells on one template. Four are built by hand here, and two
 * secret ones are added through the SecretFlySpell and SecretReverseSpell helpers. Each hand-built
 * spell adds its component and clones a catalog SpellData with its name, key, config charges and
 * recharge, using the blueprint when the lookup gives null. It then strips visuals, borrows an
 * event from another game spell when one is present, and registers the data in SpellDataStore
 * under the spell's type.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Satoru Gojo's six cursed techniques.
    internal sealed class GojoWandDef : CustomWand
    {
        public const string KeyBlue = "GOJO_AMPLIFIED_BLUE";
        public const string KeyRed = "GOJO_REVERSAL_RED";
        public const string KeyPurple = "GOJO_HOLLOW_PURPLE";
        public const string KeyVoid = "GOJO_INFINITE_VOID";
        public const string KeyFlySecret = "GOJO_FLY";
        public const string KeyReverseSecret = "GOJO_REVERSE";

        public override string Id => "GojoWand";
        public override string NameKey => "GOJO_WAND_NAME";
        public override string DisplayName => Cfg.GojoWandName.Value;
        public override Color Tint => new Color(0.55f, 0.75f, 1f, 1f);

        protected override Type KeepSpellType => null;

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyBlue, Cfg.GojoBluePhrase.Value }, { KeyRed, Cfg.GojoRedPhrase.Value },
                { KeyPurple, Cfg.GojoPurplePhrase.Value }, { KeyVoid, Cfg.GojoVoidPhrase.Value },
                { KeyFlySecret, Cfg.GojoFly.Phrase.Value }, { KeyReverseSecret, Cfg.GojoReverse.Phrase.Value }
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyBlue, "A point of crushing blue pull drags monsters and objects in, then collapses on them." },
                { KeyRed, "A red sphere sweeps out in an arc, flinging away everything it passes, and explodes at the end." },
                { KeyPurple, "Blue and red merge into a colossal purple ball that grinds slowly through everything in a straight line, walls included." },
                { KeyVoid, "Domain Expansion: everyone around you is frozen solid in an endless starry void." },
                { KeyFlySecret, "Fly where you look for a minute: jump climbs, crouch dives." },
                { KeyReverseSecret, "Positive energy heals you and every player around you." }
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Tries the three prefabs in order and takes the first that has a
            // NetworkPuppetWandProp whose Spell is a VoiceSpell. For example, if the telekinesis
            // prefab is missing and the elements one carries a VoiceSpell, the elements prefab is
            // returned and basics is never looked at.
            foreach (string name in new[] { "PropWandOfTelekinesis", "PropWandOfElements", "PropWandOfBasics" })
            {
                GameObject go = catalog.PrefabNamed(name);
                if (go == null) continue;
                NetworkPuppetWandProp puppet = go.GetComponent<NetworkPuppetWandProp>();
                if (puppet != null && puppet.Spell is VoiceSpell) return go;
            }
            // Reached only when none of the three qualifies, including when all are missing.
            // Whatever WandWith<PushSpell> returns, null included, goes back to the caller.
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            SpellData blueprint = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (blueprint == null)
            {
                Plugin.Log.LogError("Gojo Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // shock is optional. When it is null, or its impactEvent IsNull, Blue, Red and Purple
            // keep the impact event from their own clone.
            SpellData shock = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            GojoBlueSpell blue = tpl.AddComponent<GojoBlueSpell>();
            // The ?? makes the blueprint the clone source when neither listed spell exists, so
            // Clone always gets a non-null source, because blueprint passed the check above.
            SpellData blueData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST") ?? blueprint,
                "Amplified Blue", KeyBlue, Cfg.GojoBlueCharges.Value, Cfg.GojoBlueRecharge.Value, 1f));
            if (shock != null && !shock.impactEvent.IsNull) blueData.impactEvent = shock.impactEvent;
            blue.spellData = blueData;
            SpellDataStore.Set(typeof(GojoBlueSpell), blueData);

            GojoRedSpell red = tpl.AddComponent<GojoRedSpell>();
            SpellData redData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? blueprint,
                "Reversal Red", KeyRed, Cfg.GojoRedCharges.Value, Cfg.GojoRedRecharge.Value, 1f));
            if (shock != null && !shock.impactEvent.IsNull) redData.impactEvent = shock.impactEvent;
            red.spellData = redData;
            SpellDataStore.Set(typeof(GojoRedSpell), redData);

            GojoPurpleSpell purple = tpl.AddComponent<GojoPurpleSpell>();
            SpellData purpleData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST") ?? blueprint,
                "Hollow Purple", KeyPurple, Cfg.GojoPurpleCharges.Value, Cfg.GojoPurpleRecharge.Value, 1f));
            if (shock != null && !shock.impactEvent.IsNull) purpleData.impactEvent = shock.impactEvent;
            purple.spellData = purpleData;
            SpellDataStore.Set(typeof(GojoPurpleSpell), purpleData);

            GojoVoidSpell domain = tpl.AddComponent<GojoVoidSpell>();
            SpellData voidData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_ARC_LUX_ANA") ?? blueprint,
                "Infinite Void", KeyVoid, Cfg.GojoVoidCharges.Value, Cfg.GojoVoidRecharge.Value, 1f));
            // Infinite Void borrows a different event: AEGIS's cast event goes into customEvent.
            // This happens only when AEGIS exists and that event is not null, and shock is not
            // used here.
            SpellData stasis = c.Data("SPELL_BLS_AEGIS");
            if (stasis != null && !stasis.castEvent.IsNull) voidData.customEvent = stasis.castEvent;
            domain.spellData = voidData;
            // Of the four hand-built spells, only Infinite Void gets isSecret set, from
            // Cfg.GojoVoidSecret. The others are left as the component had them.
            domain.isSecret = Cfg.GojoVoidSecret.Value;
            SpellDataStore.Set(typeof(GojoVoidSpell), voidData);

            // Both secret spells share the main blueprint and take a whole config block
            // (Cfg.GojoFly, Cfg.GojoReverse) rather than separate charge and recharge values.
            GojoFlySpell fly = SecretFlySpell.AddTo<GojoFlySpell>(tpl, c, blueprint, KeyFlySecret, Cfg.GojoFly);
            GojoReverseSpell reverse = SecretReverseSpell.AddTo<GojoReverseSpell>(tpl, c, blueprint, KeyReverseSecret, Cfg.GojoReverse);

            // These six entries, in this order, replace the voice spell's list, with the two
            // secret spells last.
            voice.spells = new Spell[] { blue, red, purple, domain, fly, reverse };
            return true;
        }
    }
}
