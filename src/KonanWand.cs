/*
 * Defines a four-spell paper-themed wand with the same structure as the other wand definitions:
 * PickBase picks a template prefab, each key gets a configured phrase and a description, and Setup
 * clones existing game spell data for each custom component. The sound handling differs from spell
 * to spell. Paper Shuriken fills its impact sound only when its own is empty, Wings and Dispersal
 * get no sound overrides, and Paper Ocean borrows the Aegis cast sound as its custom event.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using JujutsuWand.Spells;
using Mirror;
using UnityEngine;
using YAPYAP;
using YAPYAP.AI;
using YAPYAP.Spells;
using static JujutsuWand.SpellLab;
namespace JujutsuWand
{internal sealed class KonanWandDef : CustomWand {
    public const string KeyShuriken = "KONAN_PAPER_SHURIKEN";
    public const string KeyWings = "KONAN_PAPER_WINGS";
    public const string KeyDispersal = "KONAN_PAPER_DISPERSAL";
    public const string KeyOcean = "KONAN_PAPER_OCEAN";
    public override string Id { get { return "KonanWand"; } }
    public override string NameKey { get { return "KONAN_WAND_NAME"; } }
    public override string DisplayName { get { return Cfg.KonanWandName.Value; } }
    public override Color Tint { get { return new Color(0.78f,0.74f,1.00f,1f); } }
    protected override Type KeepSpellType { get { return null; } }
    public override Dictionary<string,string> Phrases() { Dictionary<string,string> d=new Dictionary<string,string>(); d.Add(KeyShuriken, Cfg.KonanShurikenPhrase.Value); d.Add(KeyWings, Cfg.KonanWingsPhrase.Value); d.Add(KeyDispersal, Cfg.KonanDispersalPhrase.Value); d.Add(KeyOcean, Cfg.KonanOceanPhrase.Value); return d; }
    public override Dictionary<string,string> SpellAbout() { Dictionary<string,string> s=new Dictionary<string,string>(); s.Add(KeyShuriken,"A stream of razor-sharp paper shuriken cuts whatever your crosshair is on."); s.Add(KeyWings,"Huge paper wings unfold from your back and you fly. Say it again to fold them away."); s.Add(KeyDispersal,"Scatter into a cloud of paper that nothing can hurt, fly it anywhere, and reform. Say it again to reform."); s.Add(KeyOcean,"The floor around you becomes a sea of paper tags that keep exploding for several seconds."); return s; }
    /// <summary>
    /// Prefers the Blessed prefab, then Astral, then Basics, taking the first whose
    /// NetworkPuppetWandProp carries a VoiceSpell. Otherwise WandWith&lt;PushSpell&gt; decides.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog) { string[] names=new string[]{"PropWandOfBlessed","PropWandOfAstral","PropWandOfBasics"}; for(int i=0;i<names.Length;i++){ GameObject c=catalog.PrefabNamed(names[i]); if(c!=null){ NetworkPuppetWandProp q=c.GetComponent<NetworkPuppetWandProp>(); if(q!=null && q.Spell is VoiceSpell) return c; } } return catalog.WandWith<PushSpell>(null); }
    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c) {
        // If all four keys miss, Setup logs an error and returns false without adding any
        // component.
        SpellData basic=c.Data("SPELL_BAS_VENTO","SPELL_TEL_TELE_BLAST","SPELL_FIR_MINE","SPELL_BLS_AEGIS");
        if(basic==null){ Plugin.Log.LogError("Konan Wand: couldn't find any of the game's spells to base it on."); return false; }
        // Beyond the keys Kisame uses, this lookup also tries SPELL_FIR_BALLS, but it can still
        // return null.
        SpellData snd=c.Data("SPELL_TEL_TELE_BLAST","SPELL_BAS_VENTO","SPELL_FIR_BALLS");
        // Paper Shuriken
        KonanPaperShurikenSpell shuriken=tpl.AddComponent<KonanPaperShurikenSpell>();
        SpellData shurikenSrc=c.Data("SPELL_BAS_VENTO","SPELL_TEL_TELE_BLAST")??basic;
        SpellData shurikenData=SpellDataStore.StripVisuals(SpellDataStore.Clone(shurikenSrc,"Paper Shuriken",KonanWandDef.KeyShuriken,Cfg.KonanShurikenCharges.Value,Cfg.KonanShurikenRecharge.Value,0.30f));
        // Only an empty impact event is filled. An impact event the clone already has is kept, and
        // nothing changes when snd is null.
        if(shurikenData.impactEvent.IsNull && snd!=null) shurikenData.impactEvent=snd.impactEvent;
        shuriken.spellData=shurikenData; SpellDataStore.Set(typeof(KonanPaperShurikenSpell),shurikenData);
        // Paper Wings
        KonanPaperWingsSpell wings=tpl.AddComponent<KonanPaperWingsSpell>();
        SpellData wingsSrc=c.Data("SPELL_BAS_UPDOG","SPELL_TEL_FLOAT_DOG","SPELL_TEL_TELE_FLOAT")??basic;
        SpellData wingsData=SpellDataStore.StripVisuals(SpellDataStore.Clone(wingsSrc,"Paper Wings",KonanWandDef.KeyWings,Cfg.KonanWingsCharges.Value,Cfg.KonanWingsRecharge.Value,0.50f));
        // Wings and Dispersal get no event overrides and keep whatever events their clones carry
        // after StripVisuals.
        wings.spellData=wingsData; SpellDataStore.Set(typeof(KonanPaperWingsSpell),wingsData);
        // Paper Dispersal
        KonanPaperDispersalSpell disp=tpl.AddComponent<KonanPaperDispersalSpell>();
        SpellData dispSrc=c.Data("SPELL_ILU_POOF","SPELL_ARC_BLINK","SPELL_BAS_UPDOG")??basic;
        SpellData dispData=SpellDataStore.StripVisuals(SpellDataStore.Clone(dispSrc,"Paper Dispersal",KonanWandDef.KeyDispersal,Cfg.KonanDispersalCharges.Value,Cfg.KonanDispersalRecharge.Value,0.50f));
        disp.spellData=dispData; SpellDataStore.Set(typeof(KonanPaperDispersalSpell),dispData);
        // Paper Ocean
        KonanPaperOceanSpell ocean=tpl.AddComponent<KonanPaperOceanSpell>();
        SpellData oceanSrc=c.Data("SPELL_FIR_MINE","SPELL_FIR_BALLS")??basic;
        SpellData oceanData=SpellDataStore.StripVisuals(SpellDataStore.Clone(oceanSrc,"Paper Ocean",KonanWandDef.KeyOcean,Cfg.KonanOceanCharges.Value,Cfg.KonanOceanRecharge.Value,1.0f));
        // This is a separate lookup, so Ocean's custom event is replaced only when SPELL_BLS_AEGIS
        // exists and has a cast event. Otherwise it stays as cloned.
        SpellData sergeant=c.Data("SPELL_BLS_AEGIS");
        if(sergeant!=null && !sergeant.castEvent.IsNull) oceanData.customEvent=sergeant.castEvent;
        // Ocean is the only Konan spell whose secret flag comes from config.
        ocean.spellData=oceanData; ocean.isSecret=Cfg.KonanOceanSecret.Value; SpellDataStore.Set(typeof(KonanPaperOceanSpell),oceanData);
        // Four components, in the same order as the Key constants.
        voice.spells=new Spell[]{shuriken,wings,disp,ocean}; return true; }}}
