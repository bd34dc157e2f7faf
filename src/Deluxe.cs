/*
 * Builds the transmutation wand. PickBase picks a game wand prefab whose prop holds a VoiceSpell
 * to serve as the template. Setup adds Mini Me, Super Size, Copy and Duplicate components to it
 * and gives each one a cloned, visually stripped SpellData with its configured charges and
 * recharge. It registers that data under each spell type and makes the four spells the voice
 * spell's list. Two interfaces declare hooks for helper and route spells.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
    // ================= Mini Me / Super Size / Copy / Duplicate =================

    internal sealed class TransmuteWandDef : CustomWand
    {
        /// <summary>
        /// Each key is used both as the phrase dictionary key and as the key passed to Clone in
        /// Setup, so it must stay the same in both places.
        /// </summary>
        public const string KeyMiniMe = "TRANS_MINI_ME";
        public const string KeySuperSize = "TRANS_SUPER_SIZE";
        public const string KeyCopy = "TRANS_COPY";
        public const string KeyDuplicate = "TRANS_DUPLICATE";

        public override string Id { get { return "TransmutationWand"; } }
        public override string NameKey { get { return "TRANSMUTE_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.TransWandName.Value; } }
        public override Color Tint { get { return new Color(0.35f, 0.95f, 0.5f, 1f); } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyMiniMe, Cfg.MiniMePhrase.Value);
            p.Add(KeySuperSize, Cfg.SuperSizePhrase.Value);
            p.Add(KeyCopy, Cfg.CopyPhrase.Value);
            p.Add(KeyDuplicate, Cfg.DuplicatePhrase.Value);
            return p;
        }

        /// <summary>
        /// Tries the named prefabs in order and returns the first whose NetworkPuppetWandProp holds
        /// a VoiceSpell. If the first name is absent or its spell isn't a VoiceSpell, the next one
        /// is tried. Only when none qualifies does it fall back to a wand carrying a PushSpell.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            string[] names = { "PropWandOfMinorArcanes", "PropWandOfIllusions", "PropWandOfBasics" };
            foreach (string n in names)
            {
                GameObject t = catalog.PrefabNamed(n);
                if (t == null) continue;
                NetworkPuppetWandProp p = t.GetComponent<NetworkPuppetWandProp>();
                if (p != null && p.Spell is VoiceSpell) return t;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // If none of these ids resolves, Setup logs an error and returns false without adding
            // any spell.
            SpellData fallback = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (fallback == null)
            {
                Plugin.Log.LogError("Transmutation Deluxe: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // Mini Me and Super Size both clone shrink, which falls back to the general fallback
            // when neither listed spell exists.
            SpellData shrink = c.Data("SPELL_ILU_SHRINK", "SPELL_GRS_FISH_YUK") ?? fallback;
            // Can be null even when fallback isn't, since it checks only the first two of
            // fallback's ids. In that case Super Size and Duplicate keep the impact event their
            // clone already carries.
            SpellData boom = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            TransMiniMeSpell mini = tpl.AddComponent<TransMiniMeSpell>();
            SpellData mData = SpellDataStore.StripVisuals(SpellDataStore.Clone(shrink, "Mini Me", KeyMiniMe, Cfg.MiniMeCharges.Value, Cfg.MiniMeRecharge.Value, 1f));
            SpellDataStore.Set(typeof(TransMiniMeSpell), mData);
            mini.spellData = mData;

            TransSuperSizeSpell big = tpl.AddComponent<TransSuperSizeSpell>();
            SpellData bData = SpellDataStore.StripVisuals(SpellDataStore.Clone(shrink, "Super Size", KeySuperSize, Cfg.SuperSizeCharges.Value, Cfg.SuperSizeRecharge.Value, 1f));
            if (boom != null && !boom.impactEvent.IsNull) bData.impactEvent = boom.impactEvent;
            SpellDataStore.Set(typeof(TransSuperSizeSpell), bData);
            big.spellData = bData;

            TransCopySpell copy = tpl.AddComponent<TransCopySpell>();
            SpellData puff = c.Data("SPELL_ILU_POOF", "SPELL_ILU_POOF_2") ?? shrink;
            SpellData cData = SpellDataStore.StripVisuals(SpellDataStore.Clone(puff, "Copy", KeyCopy, Cfg.CopyCharges.Value, Cfg.CopyRecharge.Value, 1f));
            SpellDataStore.Set(typeof(TransCopySpell), cData);
            copy.spellData = cData;

            TransDuplicateSpell dup = tpl.AddComponent<TransDuplicateSpell>();
            SpellData echo = c.Data("SPELL_ILU_ECHO_ME", "SPELL_ILU_POOF") ?? shrink;
            SpellData dData = SpellDataStore.StripVisuals(SpellDataStore.Clone(echo, "Duplicate", KeyDuplicate, Cfg.DuplicateCharges.Value, Cfg.DuplicateRecharge.Value, 1f));
            if (boom != null && !boom.impactEvent.IsNull) dData.impactEvent = boom.impactEvent;
            SpellDataStore.Set(typeof(TransDuplicateSpell), dData);
            dup.spellData = dData;
            // Duplicate is the only spell here whose secret flag comes from config.
            dup.isSecret = Cfg.DuplicateSecret.Value;

            // The array order fixes each spell's index in the voice spell.
            voice.spells = new Spell[] { mini, big, copy, dup };
            return true;
        }
    }

    /// <summary>
    /// Declares hooks that take a spot with a rise time, a decoy Pawn with a duration and rise, a
    /// hit position with a direction, and a decoy id with a position.
    /// </summary>
    internal interface IHelperArmySpell
    {
        void SvHelperSpot(Vector3 at, float riseAt);
        void SvHelperDress(Pawn decoy, float duration, float rise);
        void SvHelperHit(Vector3 at, Vector3 dir);
        void SvHelperGone(uint decoyId, Vector3 at);
    }

    /// <summary>
    /// A single hook that receives route points and how long to show them.
    /// </summary>
    internal interface IGuidanceRouteSpell
    {
        void ShowRoute(Vector3[] points, float duration);
    }
}
