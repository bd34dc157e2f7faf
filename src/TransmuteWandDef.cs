/*
 * Defines a four-spell voice wand whose Setup builds each spell by hand. For each spell it clones
 * a base spell's data with a label, key and configured charges and recharge, then strips its
 * visuals. It assigns that data to the new component and registers it in SpellDataStore under the
 * spell's type. Most data comes from illBase, which is a shrink-style spell or else the general
 * fallback, and two spells copy an impact sound from a blast spell. PickBase prefers the first
 * listed prefab whose networked prop holds a VoiceSpell, else a wand with a PushSpell.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Primary 9: the Transmutation / Illusionist — custom spell set.</summary>
    internal sealed class TransmuteWandDef : CustomWand
    {
        /// <summary>
        /// This class defines no SpellAbout, so these keys appear only in Phrases and Setup.
        /// </summary>
        public const string KeyMiniMe = "TRANS_MINI_ME";   // Mini Me — shrink a monster
        public const string KeySuperSize = "TRANS_SUPER_SIZE"; // Super Size — enlarge a monster
        public const string KeyCopy = "TRANS_COPY";      // Copy — clone a monster
        public const string KeyDuplicate = "TRANS_DUPLICATE";  // Duplicate — a burst of clones

        public override string Id { get { return "TransmutationWand"; } }
        public override string NameKey { get { return "TRANSMUTE_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.TransWandName.Value; } }
        public override Color Tint { get { return new Color(0.35f, 0.95f, 0.5f, 1f); } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var phrases = new Dictionary<string, string>();
            phrases.Add(KeyMiniMe, Cfg.MiniMePhrase.Value);
            phrases.Add(KeySuperSize, Cfg.SuperSizePhrase.Value);
            phrases.Add(KeyCopy, Cfg.CopyPhrase.Value);
            phrases.Add(KeyDuplicate, Cfg.DuplicatePhrase.Value);
            return phrases;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Prefer a base whose spell is a VoiceSpell; else fall back to the wand with the push spell.
            string[] order = { "PropWandOfMinorArcanes", "PropWandOfIllusions", "PropWandOfBasics" };
            foreach (string name in order)
            {
                GameObject pf = catalog.PrefabNamed(name);
                if (pf == null) continue;
                NetworkPuppetWandProp net = pf.GetComponent<NetworkPuppetWandProp>();
                // A prefab counts only if it exists, has the networked prop, and that prop's spell
                // is a VoiceSpell.
                if (net != null && net.Spell is VoiceSpell) return pf;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            var fb = c.Data(new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE" });
            if (fb == null) { Plugin.Log.LogError("Transmutation Deluxe: couldn't find any of the game's spells to base it on."); return false; }
            // Because of the ?? and the fb check above, illBase is never null past this line.
            var illBase = c.Data(new string[] { "SPELL_ILU_SHRINK", "SPELL_GRS_FISH_YUK" }) ?? fb;            // familiar shrink / summon-ish
            var aoeBase = c.Data(new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });                // AOE for the Super Size boom

            var miniMe = tpl.AddComponent<TransMiniMeSpell>();
            var mm = SpellDataStore.StripVisuals(SpellDataStore.Clone(illBase, "Mini Me", KeyMiniMe, Cfg.MiniMeCharges.Value, Cfg.MiniMeRecharge.Value, 1f));
            miniMe.spellData = mm; SpellDataStore.Set(typeof(TransMiniMeSpell), mm);

            var superSize = tpl.AddComponent<TransSuperSizeSpell>();
            var ss = SpellDataStore.StripVisuals(SpellDataStore.Clone(illBase, "Super Size", KeySuperSize, Cfg.SuperSizeCharges.Value, Cfg.SuperSizeRecharge.Value, 1f));
            // The impact sound is copied only when aoeBase was found and its event reference isn't
            // empty.
            if (aoeBase != null && !aoeBase.impactEvent.IsNull) ss.impactEvent = aoeBase.impactEvent;   // a stomp boom when it swells
            superSize.spellData = ss; SpellDataStore.Set(typeof(TransSuperSizeSpell), ss);

            var copy = tpl.AddComponent<TransCopySpell>();
            // Copy tries its own two ids first and drops back to illBase, which may itself be fb.
            var cp = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(new string[] { "SPELL_ILU_POOF", "SPELL_ILU_POOF_2" }) ?? illBase, "Copy", KeyCopy, Cfg.CopyCharges.Value, Cfg.CopyRecharge.Value, 1f));
            copy.spellData = cp; SpellDataStore.Set(typeof(TransCopySpell), cp);

            var duplicate = tpl.AddComponent<TransDuplicateSpell>();
            var dp = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(new string[] { "SPELL_ILU_ECHO_ME", "SPELL_ILU_POOF" }) ?? illBase, "Duplicate", KeyDuplicate, Cfg.DuplicateCharges.Value, Cfg.DuplicateRecharge.Value, 1f));
            if (aoeBase != null && !aoeBase.impactEvent.IsNull) dp.impactEvent = aoeBase.impactEvent;   // a pop when the clones appear
            duplicate.spellData = dp;
            // Duplicate is the only spell whose isSecret is set here, and it comes from config.
            duplicate.isSecret = Cfg.DuplicateSecret.Value;

            // Registered after isSecret is set; the stored object is the same dp that was assigned
            // to the component.
            SpellDataStore.Set(typeof(TransDuplicateSpell), dp);
            voice.spells = new Spell[] { miniMe, superSize, copy, duplicate };
            return true;
        }
    }
}
