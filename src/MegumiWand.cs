/*
 * Defines a five-spell shadow-summoning wand. PickBase chooses a template prefab, Phrases and
 * SpellAbout attach a configured phrase and a description to each Key constant, and Setup adds one
 * custom spell component per key. For each spell, Setup clones the first available game spell data
 * from a short preference list, renames and re-keys it with configured charges and recharge, swaps
 * in the shared impact sound when one exists, and registers the data by component type. Shadow
 * Garden and Divine General take their secret flags from config, and Divine General alone also
 * borrows a cast sound as its custom event.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using YAPYAP.AI;
using YAPYAP.Spells;
namespace JujutsuWand
{internal sealed class MegumiWandDef : CustomWand {
    public const string KeyDogs = "MEGUMI_DIVINE_DOGS";
    public const string KeyBird = "MEGUMI_SUMMON_BIRD";
    public const string KeyElephant = "MEGUMI_SUMMON_ELEPHANT";
    public const string KeyGarden = "MEGUMI_SHADOW_GARDEN";
    public const string KeyGeneral = "MEGUMI_DIVINE_GENERAL";
    public override string Id { get { return "MegumiWand"; } }
    public override string NameKey { get { return "MEGUMI_WAND_NAME"; } }
    public override string DisplayName { get { return Cfg.MegumiWandName.Value; } }
    public override Color Tint { get { return new Color(0.24f,0.20f,0.36f,1f); } }
    protected override Type KeepSpellType { get { return null; } }
    /// <summary>
    /// Each call builds a fresh dictionary and reads the phrases from config, so the result
    /// reflects the current settings.
    /// </summary>
    public override Dictionary<string,string> Phrases() { Dictionary<string,string> d=new Dictionary<string,string>(); d.Add(KeyDogs, Cfg.MegumiDogsPhrase.Value); d.Add(KeyBird, Cfg.MegumiBirdPhrase.Value); d.Add(KeyElephant, Cfg.MegumiElephantPhrase.Value); d.Add(KeyGarden, Cfg.MegumiGardenPhrase.Value); d.Add(KeyGeneral, Cfg.MegumiGeneralPhrase.Value); return d; }
    public override Dictionary<string,string> SpellAbout() { Dictionary<string,string> s=new Dictionary<string,string>(); s.Add(KeyDogs,"A white and a black shadow wolf rise up and hunt down the nearest monsters."); s.Add(KeyBird,"A giant shadow bird circles above you and dive-bombs monsters with lightning."); s.Add(KeyElephant,"A huge shadow elephant drops onto where you aim, then blasts monsters with its trunk."); s.Add(KeyGarden,"Domain Expansion: the floor floods with shadow. Crouch to sink into it; shadow beasts maul every monster inside."); s.Add(KeyGeneral,"A giant shadow general that attacks everyone, you included, and adapts to whatever hurts it."); return s; }
    /// <summary>
    /// Illusions is preferred, then Minor Arcanes, then Basics. A prefab is used only if its
    /// NetworkPuppetWandProp's spell is a VoiceSpell.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog) { string[] names=new string[]{"PropWandOfIllusions","PropWandOfMinorArcanes","PropWandOfBasics"}; for(int i=0;i<names.Length;i++){ GameObject c=catalog.PrefabNamed(names[i]); if(c!=null){ NetworkPuppetWandProp q=c.GetComponent<NetworkPuppetWandProp>(); if(q!=null && q.Spell is VoiceSpell) return c; } } return catalog.WandWith<PushSpell>(null); }
    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c) {
        // basic tries five keys, starting with the two the summon spells prefer. If all five miss,
        // Setup logs an error and returns false before the template is touched.
        SpellData basic=c.Data("SPELL_ILU_ECHO_ME","SPELL_ARC_LUX_ANA","SPELL_TEL_TELE_BLAST","SPELL_BAS_VENTO","SPELL_FIR_MINE");
        if(basic==null){ Plugin.Log.LogError("Megumi Wand: couldn't find any of the game's spells to base it on."); return false; }
        SpellData snd=c.Data("SPELL_TEL_TELE_BLAST","SPELL_BAS_VENTO");
        // Fetched once up front but used only by Divine General. If it is null, that spell's
        // custom event stays as cloned.
        SpellData sergeant=c.Data("SPELL_BLS_AEGIS");
        // Divine Dogs
        MegumiDivineDogsSpell dogs=tpl.AddComponent<MegumiDivineDogsSpell>();
        // Unlike the Kisame spells, these clones do not have loopEvent reset, so it stays as Clone
        // and StripVisuals leave it.
        SpellData dogsSrc=c.Data("SPELL_ILU_ECHO_ME","SPELL_ARC_LUX_ANA")??basic;
        SpellData dogsData=SpellDataStore.StripVisuals(SpellDataStore.Clone(dogsSrc,"Divine Dogs",KeyDogs,Cfg.MegumiDogsCharges.Value,Cfg.MegumiDogsRecharge.Value,1f));
        // The impact sound is replaced whenever snd has one, even if the clone already carried its
        // own.
        if(snd!=null && !snd.impactEvent.IsNull) dogsData.impactEvent=snd.impactEvent;
        dogs.spellData=dogsData; SpellDataStore.Set(typeof(MegumiDivineDogsSpell),dogsData);
        // Summon Bird
        MegumiSummonBirdSpell bird=tpl.AddComponent<MegumiSummonBirdSpell>();
        SpellData birdSrc=c.Data("SPELL_ARC_LUX_ANA","SPELL_BAS_UPDOG")??basic;
        SpellData birdData=SpellDataStore.StripVisuals(SpellDataStore.Clone(birdSrc,"Summon Bird",KeyBird,Cfg.MegumiBirdCharges.Value,Cfg.MegumiBirdRecharge.Value,1f));
        if(snd!=null && !snd.impactEvent.IsNull) birdData.impactEvent=snd.impactEvent;
        bird.spellData=birdData; SpellDataStore.Set(typeof(MegumiSummonBirdSpell),birdData);
        // Summon Elephant
        MegumiSummonElephantSpell elefant=tpl.AddComponent<MegumiSummonElephantSpell>();
        SpellData elefantSrc=c.Data("SPELL_ARC_LUX_ANA","SPELL_TEL_TELE_BLAST")??basic;
        SpellData elefantData=SpellDataStore.StripVisuals(SpellDataStore.Clone(elefantSrc,"Summon Elephant",KeyElephant,Cfg.MegumiElephantCharges.Value,Cfg.MegumiElephantRecharge.Value,1f));
        if(snd!=null && !snd.impactEvent.IsNull) elefantData.impactEvent=snd.impactEvent;
        elefant.spellData=elefantData; SpellDataStore.Set(typeof(MegumiSummonElephantSpell),elefantData);
        // Shadow Garden
        MegumiShadowGardenSpell garden=tpl.AddComponent<MegumiShadowGardenSpell>();
        SpellData gardenSrc=c.Data("SPELL_ILU_SCOUT","SPELL_TEL_TELE_LOCK")??basic;
        // Clone receives the full domain title as the display name, while the key stays the short
        // KeyGarden.
        SpellData gardenData=SpellDataStore.StripVisuals(SpellDataStore.Clone(gardenSrc,"Domain Expansion: Chimera Shadow Garden",KeyGarden,Cfg.MegumiGardenCharges.Value,Cfg.MegumiGardenRecharge.Value,1f));
        if(snd!=null && !snd.impactEvent.IsNull) gardenData.impactEvent=snd.impactEvent;
        garden.spellData=gardenData; garden.isSecret=Cfg.MegumiGardenSecret.Value; SpellDataStore.Set(typeof(MegumiShadowGardenSpell),gardenData);
        // Divine General
        MegumiDivineGeneralSpell general=tpl.AddComponent<MegumiDivineGeneralSpell>();
        SpellData genSrc=c.Data("SPELL_BLS_AEGIS","SPELL_TEL_TELE_LOCK")??basic;
        SpellData genData=SpellDataStore.StripVisuals(SpellDataStore.Clone(genSrc,"Divine General",KeyGeneral,Cfg.MegumiGeneralCharges.Value,Cfg.MegumiGeneralRecharge.Value,1f));
        if(snd!=null && !snd.impactEvent.IsNull) genData.impactEvent=snd.impactEvent;
        // Divine General gets both overrides: the shared impact sound and the Aegis cast sound as
        // its custom event.
        if(sergeant!=null && !sergeant.castEvent.IsNull) genData.customEvent=sergeant.castEvent;
        general.spellData=genData; general.isSecret=Cfg.MegumiGeneralSecret.Value; SpellDataStore.Set(typeof(MegumiDivineGeneralSpell),genData);
        // The array order matches the Key constants and the Phrases dictionary.
        voice.spells=new Spell[]{dogs,bird,elefant,garden,general}; return true; }}}
