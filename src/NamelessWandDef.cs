/*
 * Defines a custom wand with six voice spells: its identity, tint and display name, a spoken
 * phrase and a description for each spell key, a base wand prefab, and the setup that attaches
 * spell components to that prefab. PickBase chooses the template GameObject. Setup then adds one
 * component per spell and gives each a cloned, visually stripped copy of an existing game
 * SpellData. It registers that copy in SpellDataStore under the component's type and finally
 * replaces the voice spell list. The Key constants tie Phrases, SpellAbout and the cloned data
 * together, so a key changed in one place must change in all three.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal sealed class NamelessWandDef : CustomWand
    {
        public override string Id => "NamelessWand";
        public override string NameKey => "NAMELESS_WAND_NAME";
        public override string DisplayName => Cfg.NamelessWandName.Value;
        public override Color Tint => new Color(0.42f, 0.50f, 0.40f);

        protected override System.Type KeepSpellType => null;
        /// <summary>
        /// These keys are shared by Phrases, SpellAbout and the Clone calls in Setup. The
        /// dictionaries use collection initializers, so two equal keys would throw when a
        /// dictionary is built.
        /// </summary>
        public const string KeyShatter = "NAMELESS_SHATTER", KeyNagini = "NAMELESS_NAGINI", KeyImperio = "NAMELESS_IMPERIO",
                            KeyHorcrux = "NAMELESS_HORCRUX", KeyCrucio = "NAMELESS_CRUCIO", KeyAvada = "NAMELESS_AVADA_KEDAVRA";

        public override System.Collections.Generic.Dictionary<string, string> Phrases() => new System.Collections.Generic.Dictionary<string, string>
        {
            { KeyShatter, Cfg.NamelessShatterPhrase.Value },
            { KeyNagini, Cfg.NamelessNaginiPhrase.Value },
            { KeyImperio, Cfg.NamelessImperioPhrase.Value },
            { KeyHorcrux, Cfg.NamelessHorcruxPhrase.Value },
            { KeyCrucio, Cfg.NamelessCrucioPhrase.Value },
            { KeyAvada, Cfg.NamelessAvadaPhrase.Value },
        };

        public override System.Collections.Generic.Dictionary<string, string> SpellAbout() => new System.Collections.Generic.Dictionary<string, string>
        {
            { KeyShatter, "Every fragile thing in the room breaks at once, and the shards fly at the monsters nearby." },
            { KeyNagini, "A snake slithers off to scout and you see through its eyes; it bites the first monster it reaches. Say it again to come back." },
            { KeyImperio, "Take control of the monster you aim at for 30 seconds: walk it around, or make it attack. Shift lets go." },
            { KeyHorcrux, "Leave a locket where you stand. The next time you'd die, you wake up at the locket, fully healed." },
            { KeyCrucio, "A red beam locks onto a monster and keeps hurting it while you stand still. Say it again to stop." },
            { KeyAvada, "A green jet of light that kills the monster under your crosshair." },
        };

        /// <summary>
        /// Returns the first listed prefab that exists and whose NetworkPuppetWandProp holds a
        /// VoiceSpell. Props without the component or with another spell type are skipped, and if
        /// none qualify it falls back to the catalog's PushSpell wand.
        /// </summary>
        protected override UnityEngine.GameObject PickBase(Catalog catalog)
        {
            foreach (string n in new[] { "PropWandOfIllusions", "PropWandOfTelekinesis", "PropWandOfMinorArcanes", "PropWandOfBasics" })
            {
                var t = catalog.PrefabNamed(n); if (t == null) continue;
                var comp = t.GetComponent<NetworkPuppetWandProp>();
                if (comp != null && comp.Spell is VoiceSpell) return t;
            }
            return catalog.WandWith<PushSpell>();
        }

        protected override bool Setup(UnityEngine.GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // sflash is the only required lookup: if none of these three names resolves, Setup
            // logs and returns false before any component is added to the template.
            SpellData sflash = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (sflash == null) { Plugin.Log.LogError("Wand Who Shall Not Be Named: couldn't find any of the game's spells to base it on."); return false; }
            // Each later base ends in ?? sflash, so anyFlash, anyTele and anyLife are non-null
            // from here on. anyAvada alone has no fallback and is null-checked where it is used.
            SpellData anyFlash = c.Data("SPELL_TEL_TELE_BLAST") ?? sflash;
            SpellData anyTele = c.Data("SPELL_WIP_MIND_CONTROL", "SPELL_ILU_SCOUT") ?? sflash;
            SpellData anyLife = c.Data("SPELL_BLS_AEGIS", "SPELL_BLS_REVIVE") ?? sflash;
            SpellData anyAvada = c.Data("SPELL_FIR_MINE");

            var shatter = tpl.AddComponent<NamelessShatterSpell>();
            // Each spell follows the same steps: add the component, clone a base SpellData under
            // the spell's name and key with its configured charges and recharge, and strip
            // visuals. The returned object is then assigned to the component and stored by type.
            var sShatter = SpellDataStore.StripVisuals(SpellDataStore.Clone(anyFlash, "Shatter", KeyShatter, Cfg.NamelessShatterCharges.Value, Cfg.NamelessShatterRecharge.Value, 1f));
            shatter.spellData = sShatter; SpellDataStore.Set(typeof(NamelessShatterSpell), sShatter);

            var nagini = tpl.AddComponent<NamelessNaginiSpell>();
            var sNagini = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILU_SCOUT", "SPELL_ARC_GRAB_ANA") ?? anyTele, "Nagini", KeyNagini, Cfg.NamelessNaginiCharges.Value, Cfg.NamelessNaginiRecharge.Value, 1f));
            // Nagini's data may come from a scout or grab spell, but it takes anyFlash's impact
            // event whenever that event is non-null. Otherwise the cloned event remains.
            if (!anyFlash.impactEvent.IsNull) sNagini.impactEvent = anyFlash.impactEvent;
            nagini.spellData = sNagini; SpellDataStore.Set(typeof(NamelessNaginiSpell), sNagini);

            var imperio = tpl.AddComponent<NamelessImperioSpell>();
            var sImperio = SpellDataStore.StripVisuals(SpellDataStore.Clone(anyTele, "Imperio", KeyImperio, Cfg.NamelessImperioCharges.Value, Cfg.NamelessImperioRecharge.Value, 1f));
            imperio.spellData = sImperio; SpellDataStore.Set(typeof(NamelessImperioSpell), sImperio);

            var horcrux = tpl.AddComponent<NamelessHorcruxSpell>();
            var sHorcrux = SpellDataStore.StripVisuals(SpellDataStore.Clone(anyLife, "Horcrux", KeyHorcrux, Cfg.NamelessHorcruxCharges.Value, Cfg.NamelessHorcruxRecharge.Value, 1f));
            horcrux.spellData = sHorcrux; horcrux.isSecret = Cfg.NamelessHorcruxSecret.Value; SpellDataStore.Set(typeof(NamelessHorcruxSpell), sHorcrux);

            var crucio = tpl.AddComponent<NamelessCrucioSpell>();
            var sCrucio = SpellDataStore.StripVisuals(SpellDataStore.Clone(anyFlash, "Crucio", KeyCrucio, Cfg.NamelessCrucioCharges.Value, Cfg.NamelessCrucioRecharge.Value, 1f));
            crucio.spellData = sCrucio; crucio.isSecret = Cfg.NamelessCrucioSecret.Value; SpellDataStore.Set(typeof(NamelessCrucioSpell), sCrucio);

            var avada = tpl.AddComponent<NamelessAvadaSpell>();
            var sAvada = SpellDataStore.StripVisuals(SpellDataStore.Clone(anyFlash, "Avada Kedavra", KeyAvada, Cfg.NamelessAvadaCharges.Value, Cfg.NamelessAvadaRecharge.Value, 1f));
            // Avada is cloned from anyFlash but takes the mine spell's impact event when that
            // spell was found and has one. If SPELL_FIR_MINE is absent, anyFlash's own event
            // stays.
            if (anyAvada != null && !anyAvada.impactEvent.IsNull) sAvada.impactEvent = anyAvada.impactEvent;
            avada.spellData = sAvada; avada.isSecret = Cfg.NamelessAvadaSecret.Value; SpellDataStore.Set(typeof(NamelessAvadaSpell), sAvada);

            voice.spells = new Spell[] { shatter, nagini, imperio, horcrux, crucio, avada };
            return true;
        }
    }
}
