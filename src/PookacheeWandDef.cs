/*
 * Defines a four-spell voice wand built on a copy of the fire wand prop when that prop casts by
 * voice. PickBase falls back to a mine wand, then a push wand. Phrases maps each key to its
 * configured phrase. Setup first adds all four spell components, then clones their data, then
 * assigns and registers each clone in SpellDataStore. The VoiceSpell receives the components last.
 */
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // POOKACHEE WAND: Thunderbolt, Fire Blast, Hyper Beam and Earthquake on a copy of a
    // native voice-casting wand.
    internal sealed class PookacheeWandDef : CustomWand
    {
        public override string Id { get { return "PookacheeWand"; } }
        public override string NameKey { get { return "POKE_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.PokeWandName.Value; } }
        public override Color Tint { get { return new Color(1f, 0.88f, 0.2f, 1f); } }
        protected override System.Type KeepSpellType { get { return null; } }

        // The spellPhrase overrides.
        public const string KeyThunder = "POKE_THUNDERBOLT";
        public const string KeyFireBlast = "POKE_FIRE_BLAST";
        public const string KeyHyperBeam = "POKE_HYPER_BEAM";
        public const string KeyQuake = "POKE_EARTHQUAKE";

        public override System.Collections.Generic.Dictionary<string, string> Phrases()
        {
            var d = new System.Collections.Generic.Dictionary<string, string>();
            d.Add(KeyThunder, Cfg.ThunderPhrase.Value);
            d.Add(KeyFireBlast, Cfg.FireBlastPhrase.Value);
            d.Add(KeyHyperBeam, Cfg.HyperBeamPhrase.Value);
            d.Add(KeyQuake, Cfg.QuakePhrase.Value);
            return d;
        }

        // The voice-casting fire wand; a mine or push wand is the fallback.
        protected override GameObject PickBase(Catalog catalog)
        {
            // Only one named prefab is tried. If it is absent or holds a non-voice spell, the mine
            // wand is used, and the push wand only when the mine lookup gives null.
            var voiceUp = catalog.PrefabNamed("PropWandOfFire");
            if (voiceUp != null)
            {
                var prop = voiceUp.GetComponent<YAPYAP.NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is YAPYAP.VoiceSpell) return voiceUp;
            }
            var mine = catalog.WandWith<YAPYAP.MineSpell>();
            if (mine != null) return mine;
            return catalog.WandWith<YAPYAP.PushSpell>();
        }

        // Builds the four clones and wires them into the copy's VoiceSpell.
        // Returns false (wand aborted) when nothing sensible to base the spells on exists.
        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // src is checked before any component is added, so a failed lookup returns false
            // without adding spells.
            var src = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (src == null) { Plugin.Log.LogError("Pookachee: couldn't find any of the game's spells to base it on."); return false; }
            PokeThunderSpell thunder = tpl.AddComponent<PokeThunderSpell>();
            PokeFireBlastSpell fireBlast = tpl.AddComponent<PokeFireBlastSpell>();
            PokeHyperBeamSpell hyperBeam = tpl.AddComponent<PokeHyperBeamSpell>();
            PokeQuakeSpell quake = tpl.AddComponent<PokeQuakeSpell>();
            // Thunderbolt names only tele blast and otherwise uses src. It passes 0.5f in the last
            // slot where the other three pass 1f.
            SpellData td = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_BLAST") ?? src, "Thunderbolt", KeyThunder, Cfg.ThunderCharges.Value, Cfg.ThunderRecharge.Value, 0.5f));
            SpellData fbd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_FIR_BALLS", "SPELL_FIR_MINE") ?? src, "Fire Blast", KeyFireBlast, Cfg.FireBlastCharges.Value, Cfg.FireBlastRecharge.Value, 1f));
            SpellData hbd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_FIR_TONGUE", "SPELL_TEL_TELE_BLAST") ?? src, "Hyper Beam", KeyHyperBeam, Cfg.HyperBeamCharges.Value, Cfg.HyperBeamRecharge.Value, 1f));
            // Hyper Beam keeps the rest of its cloned data but takes tele blast's impact cue
            // whenever that cue is real.
            var tele = c.Data("SPELL_TEL_TELE_BLAST");
            if (tele != null && !tele.impactEvent.IsNull) hbd.impactEvent = tele.impactEvent;
            SpellData qd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_FIR_MINE") ?? src, "Earthquake", KeyQuake, Cfg.QuakeCharges.Value, Cfg.QuakeRecharge.Value, 1f));
            thunder.spellData = td;
            fireBlast.spellData = fbd;
            hyperBeam.spellData = hbd;
            quake.spellData = qd;
            // Only Earthquake's secret flag is read from config.
            quake.isSecret = Cfg.QuakeSecret.Value;
            SpellDataStore.Set(typeof(PokeThunderSpell), td);
            SpellDataStore.Set(typeof(PokeFireBlastSpell), fbd);
            SpellDataStore.Set(typeof(PokeHyperBeamSpell), hbd);
            SpellDataStore.Set(typeof(PokeQuakeSpell), qd);
            // The array order is the order of spells on the copied VoiceSpell.
            voice.spells = new YAPYAP.Spell[] { thunder, fireBlast, hyperBeam, quake };
            return true;
        }
    }
}
