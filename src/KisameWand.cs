/*
 * Defines a five-spell water-themed wand by picking a game wand prefab as its template and
 * attaching custom spell components to it. PickBase chooses the template. Phrases and SpellAbout
 * map each spell key to its configured voice phrase and to a description. Setup builds each
 * spell's data by cloning an existing game spell's data under a new name and key, with charges and
 * recharge from config. Each data object is assigned to its component and registered with
 * SpellDataStore under the component's type. The five components then become the voice spell's
 * list.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using JujutsuWand.Spells;
using Mirror;
using UnityEngine;
using YAPYAP;
using YAPYAP.Spells;
using static JujutsuWand.SpellLab;
namespace JujutsuWand
{internal sealed class KisameWandDef : CustomWand {
    /// <summary>
    /// These keys are shared by Phrases, SpellAbout and the cloned spell data. They must stay
    /// distinct, because Dictionary.Add throws on a repeated key.
    /// </summary>
    public const string KeySharkBomb = "KISAME_SHARK_BOMB";
    public const string KeySamehada = "KISAME_SAMEHADA";
    public const string KeyWave = "KISAME_EXPLODING_WAVE";
    public const string KeyPrison = "KISAME_WATER_PRISON";
    public const string KeySneak = "KISAME_SHARK_SNEAK";
    public override string Id { get { return "KisameWand"; } }
    public override string NameKey { get { return "KISAME_WAND_NAME"; } }
    public override string DisplayName { get { return Cfg.KisameWandName.Value; } }
    public override Color Tint { get { return new Color(0.34f,0.50f,0.66f,1f); } }
    protected override Type KeepSpellType { get { return null; } }
    /// <summary>
    /// Builds a new dictionary on every call and reads each phrase from config at that moment, so
    /// the result holds the current settings.
    /// </summary>
    public override Dictionary<string,string> Phrases() { Dictionary<string,string> d=new Dictionary<string,string>(); d.Add(KeySharkBomb, Cfg.KisameSharkBombPhrase.Value); d.Add(KeySamehada, Cfg.KisameSamehadaPhrase.Value); d.Add(KeyWave, Cfg.KisameWavePhrase.Value); d.Add(KeyPrison, Cfg.KisamePrisonPhrase.Value); d.Add(KeySneak, Cfg.KisameSneakPhrase.Value); return d; }
    public override Dictionary<string,string> SpellAbout() { Dictionary<string,string> s=new Dictionary<string,string>(); s.Add(KeySharkBomb,"A shark made of water flies at what you aim at and bursts on impact."); s.Add(KeySamehada,"A shark-skin sword for 30 seconds: left click to swing, and every hit heals you."); s.Add(KeyWave,"You spit out a gigantic flood that sweeps away everything in front of you."); s.Add(KeyPrison,"A dome of water traps the monster you aim at and slowly drowns it."); s.Add(KeySneak,"Hold sprint to sink into the floor and swim as a shark fin at triple speed."); return s; }
    /// <summary>
    /// Tries the preferred prefabs in order and takes the first that has a NetworkPuppetWandProp
    /// whose spell is a VoiceSpell. A prefab that lacks either is skipped, and if none qualifies,
    /// whatever WandWith&lt;PushSpell&gt; returns is used.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog) { string[] names=new string[]{"PropWandOfElements","PropWandOfBasics"}; for(int i=0;i<names.Length;i++){ GameObject c=catalog.PrefabNamed(names[i]); if(c!=null){ NetworkPuppetWandProp q=c.GetComponent<NetworkPuppetWandProp>(); if(q!=null && q.Spell is VoiceSpell) return c; } } return catalog.WandWith<PushSpell>(null); }
    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c) {
        // basic is the last-resort source for every spell below. If none of these keys resolves,
        // Setup logs an error and returns false before any component is added to the template.
        SpellData basic=c.Data("SPELL_TEL_TELE_BLAST","SPELL_BAS_VENTO","SPELL_FIR_MINE","SPELL_BLS_AEGIS");
        if(basic==null){ Plugin.Log.LogError("Kisame Wand: couldn't find any of the game's spells to base it on."); return false; }
        // snd only supplies an impact sound and can be null even when basic is not, for example
        // when only SPELL_FIR_MINE exists. In that case every spell keeps its clone's own impact
        // event.
        SpellData snd=c.Data("SPELL_TEL_TELE_BLAST","SPELL_BAS_VENTO");
        // Shark Bomb
        KisameSharkBombSpell bomb=tpl.AddComponent<KisameSharkBombSpell>();
        // Each spell tries its own preferred sources and falls back to basic through ??, so Clone
        // never receives null here.
        SpellData bombSrc=c.Data("SPELL_ARC_GRAB_ANA","SPELL_TEL_TELE_BLAST")??basic;
        SpellData bombData=SpellDataStore.StripVisuals(SpellDataStore.Clone(bombSrc,"Shark Bomb",KisameWandDef.KeySharkBomb,Cfg.KisameSharkBombCharges.Value,Cfg.KisameSharkBombRecharge.Value,1f));
        // The loop event is reset to default on all five Kisame spells, so none of them keeps its
        // source's loop sound.
        bombData.loopEvent=default(EventReference);
        if(snd!=null && !snd.impactEvent.IsNull) bombData.impactEvent=snd.impactEvent;
        // The same data object goes on the component and into SpellDataStore under the component's
        // type.
        bomb.spellData=bombData; SpellDataStore.Set(typeof(KisameSharkBombSpell),bombData);
        // Samehada
        KisameSamehadaSpell blade=tpl.AddComponent<KisameSamehadaSpell>();
        SpellData bladeSrc=c.Data("SPELL_BAS_TEMPEST","SPELL_TEL_TELE_BLAST")??basic;
        SpellData bladeData=SpellDataStore.StripVisuals(SpellDataStore.Clone(bladeSrc,"Samehada",KisameWandDef.KeySamehada,Cfg.KisameSamehadaCharges.Value,Cfg.KisameSamehadaRecharge.Value,1f));
        bladeData.loopEvent=default(EventReference);
        if(snd!=null && !snd.impactEvent.IsNull) bladeData.impactEvent=snd.impactEvent;
        blade.spellData=bladeData; SpellDataStore.Set(typeof(KisameSamehadaSpell),bladeData);
        // Exploding Wave
        KisameExplodingWaveSpell wave=tpl.AddComponent<KisameExplodingWaveSpell>();
        SpellData waveSrc=c.Data("SPELL_BAS_TEMPEST","SPELL_BAS_VENTO")??basic;
        SpellData waveData=SpellDataStore.StripVisuals(SpellDataStore.Clone(waveSrc,"Exploding Wave",KisameWandDef.KeyWave,Cfg.KisameWaveCharges.Value,Cfg.KisameWaveRecharge.Value,1f));
        waveData.loopEvent=default(EventReference);
        if(snd!=null && !snd.impactEvent.IsNull) waveData.impactEvent=snd.impactEvent;
        wave.spellData=waveData; SpellDataStore.Set(typeof(KisameExplodingWaveSpell),waveData);
        // Water Prison
        KisameWaterPrisonSpell prison=tpl.AddComponent<KisameWaterPrisonSpell>();
        SpellData prisonSrc=c.Data("SPELL_TEL_TELE_LOCK","SPELL_GRS_FISH_YUK","SPELL_BLS_AEGIS")??basic;
        SpellData prisonData=SpellDataStore.StripVisuals(SpellDataStore.Clone(prisonSrc,"Water Prison",KisameWandDef.KeyPrison,Cfg.KisamePrisonCharges.Value,Cfg.KisamePrisonRecharge.Value,1f));
        prisonData.loopEvent=default(EventReference);
        if(snd!=null && !snd.impactEvent.IsNull) prisonData.impactEvent=snd.impactEvent;
        prison.spellData=prisonData; SpellDataStore.Set(typeof(KisameWaterPrisonSpell),prisonData);
        // Shark Sneak
        KisameSharkSneakSpell sneak=tpl.AddComponent<KisameSharkSneakSpell>();
        SpellData sneakSrc=c.Data("SPELL_ILU_SCOUT","SPELL_BAS_UPDOG","SPELL_TEL_TELE_FLOAT")??basic;
        SpellData sneakData=SpellDataStore.StripVisuals(SpellDataStore.Clone(sneakSrc,"Shark Sneak",KisameWandDef.KeySneak,Cfg.KisameSneakCharges.Value,Cfg.KisameSneakRecharge.Value,1f));
        sneakData.loopEvent=default(EventReference);
        if(snd!=null && !snd.impactEvent.IsNull) sneakData.impactEvent=snd.impactEvent;
        // Shark Sneak is the only Kisame spell whose secret flag is set, taken from config. The
        // other four keep their default isSecret.
        sneak.spellData=sneakData; sneak.isSecret=Cfg.KisameSneakSecret.Value; SpellDataStore.Set(typeof(KisameSharkSneakSpell),sneakData);
        // The array holds the five components in the same order as the Key constants.
        voice.spells=new Spell[]{bomb,blade,wave,prison,sneak}; return true; }}}
