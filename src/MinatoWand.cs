/*
 * Defines a five-spell teleport-themed wand that follows the pattern of the other wand definitions
 * but relies on three shared sources instead of a list per spell. tele is the required fallback.
 * telePush prefers SPELL_TEL_TELE_BLAST, and blink prefers the blink or swap spell. Both fall back
 * to tele, so once tele is found neither can be null. Raijin and Thunder God clone blink, the two
 * rasengans clone telePush, and Reaper does its own lookup.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using JujutsuWand.Spells;
using Mirror;
using UnityEngine;
using YAPYAP;
using YAPYAP.Networking;
using YAPYAP.Spells;
using static JujutsuWand.SpellLab;
namespace JujutsuWand
{internal sealed class MinatoWandDef : CustomWand {
    public const string KeyRaijin = "MINATO_FLYING_RAIJIN";
    public const string KeyMark = "MINATO_THUNDER_GOD_MARK";
    public const string KeyRasengan = "MINATO_RASENGAN";
    public const string KeyReaper = "MINATO_REAPER_DEATH_SEAL";
    public const string KeyFlash = "MINATO_FLASH_RASENGAN";
    public override string Id { get { return "MinatoWand"; } }
    public override string NameKey { get { return "MINATO_WAND_NAME"; } }
    public override string DisplayName { get { return Cfg.MinatoWandName.Value; } }
    public override Color Tint { get { return new Color(1.00f,0.90f,0.32f,1f); } }
    protected override Type KeepSpellType { get { return null; } }
    public override Dictionary<string,string> Phrases() { Dictionary<string,string> d=new Dictionary<string,string>(); d.Add(KeyRaijin, Cfg.MinatoRaijinPhrase.Value); d.Add(KeyMark, Cfg.MinatoMarkPhrase.Value); d.Add(KeyRasengan, Cfg.MinatoRasenganPhrase.Value); d.Add(KeyReaper, Cfg.MinatoReaperPhrase.Value); d.Add(KeyFlash, Cfg.MinatoFlashPhrase.Value); return d; }
    public override Dictionary<string,string> SpellAbout() { Dictionary<string,string> s=new Dictionary<string,string>(); s.Add(KeyRaijin,"Teleport to where you aim."); s.Add(KeyMark,"Mark the monster or player you aim at; say it again to teleport next to them, wherever they are."); s.Add(KeyRasengan,"A spinning orb of pale chakra that bursts on impact."); s.Add(KeyReaper,"A death god drags the monster you aim at underground."); s.Add(KeyFlash,"Teleport above a monster and slam a rasengan down on it. The shockwave throws everything around."); return s; }
    /// <summary>
    /// Four prefabs are tried in order, each accepted only if its NetworkPuppetWandProp carries a
    /// VoiceSpell, before falling back to WandWith&lt;PushSpell&gt;.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog) { string[] names=new string[]{"PropWandOfMinorArcanes","PropWandOfAstral","PropWandOfTelekinesis","PropWandOfBasics"}; for(int i=0;i<names.Length;i++){ GameObject c=catalog.PrefabNamed(names[i]); if(c!=null){ NetworkPuppetWandProp q=c.GetComponent<NetworkPuppetWandProp>(); if(q!=null && q.Spell is VoiceSpell) return c; } } return catalog.WandWith<PushSpell>(null); }
    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c) {
        SpellData tele=c.Data("SPELL_TEL_TELE_BLAST","SPELL_BAS_VENTO","SPELL_FIR_MINE");
        // If none of the three keys matches, Setup stops here and returns false without adding
        // anything to the template.
        if(tele==null){ Plugin.Log.LogError("Minato Wand: couldn't find any of the game's spells to base it on."); return false; }
        SpellData telePush=c.Data("SPELL_TEL_TELE_BLAST")??tele;
        SpellData blink=c.Data("SPELL_ARC_BLINK","SPELL_ARC_SWAP")??tele;
        MinatoRaijinSpell raijin=tpl.AddComponent<MinatoRaijinSpell>();
        // Raijin and Thunder God share the blink source but each gets its own Clone result,
        // registered under its own type.
        SpellData raijinData=SpellDataStore.StripVisuals(SpellDataStore.Clone(blink,"Flying Raijin",MinatoWandDef.KeyRaijin,Cfg.MinatoRaijinCharges.Value,Cfg.MinatoRaijinRecharge.Value,0.5f));
        raijin.spellData=raijinData; SpellDataStore.Set(typeof(MinatoRaijinSpell),raijinData);
        MinatoThunderGodSpell thunder=tpl.AddComponent<MinatoThunderGodSpell>();
        SpellData thunderData=SpellDataStore.StripVisuals(SpellDataStore.Clone(blink,"Flying Thunder God",MinatoWandDef.KeyMark,Cfg.MinatoMarkCharges.Value,Cfg.MinatoMarkRecharge.Value,0.5f));
        thunder.spellData=thunderData; SpellDataStore.Set(typeof(MinatoThunderGodSpell),thunderData);
        MinatoRasenganSpell ras=tpl.AddComponent<MinatoRasenganSpell>();
        SpellData rasData=SpellDataStore.StripVisuals(SpellDataStore.Clone(telePush,"Rasengan",MinatoWandDef.KeyRasengan,Cfg.MinatoRasenganCharges.Value,Cfg.MinatoRasenganRecharge.Value,0.5f));
        ras.spellData=rasData; SpellDataStore.Set(typeof(MinatoRasenganSpell),rasData);
        MinatoReaperSpell reaper=tpl.AddComponent<MinatoReaperSpell>();
        // Reaper is the only spell with its own lookup. It falls back to tele when neither lock
        // nor Aegis data exists.
        SpellData reaperData=SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK","SPELL_BLS_AEGIS")??tele,"Reaper Death Seal",MinatoWandDef.KeyReaper,Cfg.MinatoReaperCharges.Value,Cfg.MinatoReaperRecharge.Value,1f));
        // telePush is never null at this point because it falls back to tele, so only its impact
        // event is checked. When telePush has one, it replaces Reaper's own.
        if(!telePush.impactEvent.IsNull) reaperData.impactEvent=telePush.impactEvent;
        // Reaper is forced visible, while Flash Rasengan's secret flag comes from config.
        reaper.spellData=reaperData; reaper.isSecret=false; SpellDataStore.Set(typeof(MinatoReaperSpell),reaperData);
        MinatoFlashRasenganSpell flash=tpl.AddComponent<MinatoFlashRasenganSpell>();
        SpellData flashData=SpellDataStore.StripVisuals(SpellDataStore.Clone(telePush,"Flash Rasengan",MinatoWandDef.KeyFlash,Cfg.MinatoFlashCharges.Value,Cfg.MinatoFlashRecharge.Value,1f));
        // Flash Rasengan uses blink's cast sound as its custom event. blink is also non-null
        // because of its fallback to tele.
        if(!blink.castEvent.IsNull) flashData.customEvent=blink.castEvent;
        flash.spellData=flashData; flash.isSecret=Cfg.MinatoFlashSecret.Value; SpellDataStore.Set(typeof(MinatoFlashRasenganSpell),flashData);
        // The array holds the components in the same order as the Key constants.
        voice.spells=new Spell[]{raijin,thunder,ras,reaper,flash}; return true; }}}
