/*
 * Builds a four-spell wand. PickBase chooses a wand prefab to copy. Setup attaches four spell
 * components whose data is cloned from game spells, stripped of visuals, given configured charges
 * and recharge, and registered in SpellDataStore by component type. Three of the four clones have
 * their loop sound cleared. Impact sounds come from the telekinetic blast or the game's explosion
 * sound. A missing base spell makes Setup log and return false before the template is changed.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Hiruzen Sarutobi's four spells on one wand. All four phrases.</summary>
internal sealed class HiruzenWandDef : CustomWand
{
    public const string KeyShuriken = "HIRUZEN_SHURIKEN_SHADOW_CLONE";
    public const string KeyDragon = "HIRUZEN_DRAGON_FLAME_BULLET";
    public const string KeyEnma = "HIRUZEN_SUMMONING_ENMA";
    public const string KeyReaper = "HIRUZEN_REAPER_DEATH_SEAL";

    public override string Id => "HiruzenWand";
    public override string NameKey => "HIRUZEN_WAND_NAME";
    public override string DisplayName => Cfg.HiruzenWandName.Value;
    public override Color Tint => new Color(0.58f, 0.12f, 0.16f, 1f);
    protected override System.Type KeepSpellType => null;

    public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
    {
        { KeyShuriken, Cfg.HiruzenShurikenPhrase.Value },
        { KeyDragon, Cfg.HiruzenDragonPhrase.Value },
        { KeyEnma, Cfg.HiruzenEnmaPhrase.Value },
        { KeyReaper, Cfg.HiruzenReaperPhrase.Value },
    };

    public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
    {
        { KeyShuriken, "Throw one shuriken; mid-air it splits into a storm of ten that fly at the monsters ahead." },
        { KeyDragon, "A dragon of fire bursts out of your mouth, burns through everything in its way and explodes." },
        { KeyEnma, "A monkey appears and turns into an unbreakable staff: left click to swing it, and it shoots out at far targets." },
        { KeyReaper, "A death god drags the monster you aim at underground." },
    };

    protected override GameObject PickBase(Catalog catalog)
    {
        // The wand of fire first, then destruction, then basics.
        foreach (var name in new[] { "PropWandOfFire", "PropWandOfDestruction", "PropWandOfBasics" })
        {
            var prefab = catalog.PrefabNamed(name);
            if (prefab == null) continue;
            var prop = prefab.GetComponent<NetworkPuppetWandProp>();
            // A prefab counts only if its NetworkPuppetWandProp holds a VoiceSpell; otherwise the
            // loop moves on. After all three names fail, a PushSpell wand is requested.
            if (prop != null && prop.Spell is VoiceSpell) return prefab;
        }
        return catalog.WandWith<PushSpell>(null);
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // Every clone below falls back to anyBase through ??. If anyBase is null, nothing is added
        // and false is returned.
        var anyBase = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_FIR_BALLS", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
        if (anyBase == null) { Plugin.Log.LogError("Hiruzen Wand: couldn't find any of the game's spells to base it on."); return false; }

        // Some spells below carry the telekinetic blast's impact sound.
        var tele = c.Data("SPELL_TEL_TELE_BLAST") ?? anyBase;

        // Shuriken Shadow Clone: telekinetic blast base, without its loop sound.
        var shuriken = tpl.AddComponent<HiruzenShurikenSpell>();
        var shurikenData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? anyBase,
            "Shuriken Shadow Clone", KeyShuriken, Cfg.HiruzenShurikenCharges.Value, Cfg.HiruzenShurikenRecharge.Value));
        // Setting loopEvent to the default reference drops the cloned looping sound. The reaper is
        // the only one of the four that keeps its loop.
        shurikenData.loopEvent = default;
        shuriken.spellData = shurikenData;
        SpellDataStore.Set(typeof(HiruzenShurikenSpell), shurikenData);

        // Dragon Flame Bullet: the fire tongue base, with the explosion sound as its impact.
        var dragon = tpl.AddComponent<HiruzenDragonSpell>();
        var dragonData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_FIR_TONGUE", "SPELL_FIR_BALLS", "SPELL_FIR_MINE") ?? anyBase,
            "Dragon Flame Bullet", KeyDragon, Cfg.HiruzenDragonCharges.Value, Cfg.HiruzenDragonRecharge.Value));
        dragonData.loopEvent = default;
        // The explosion sound replaces the cloned impact only when GameParts holds one; otherwise
        // the fire spell's own impact stays.
        if (!GameParts.ExplosionSfx.IsNull) dragonData.impactEvent = GameParts.ExplosionSfx;
        dragon.spellData = dragonData;
        SpellDataStore.Set(typeof(HiruzenDragonSpell), dragonData);

        // Summoning: Enma: the poof illusion first, then the decoy, then the shield.
        var enma = tpl.AddComponent<HiruzenEnmaSpell>();
        var enmaData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILU_POOF", "SPELL_ILL_DECOY", "SPELL_BLS_AEGIS") ?? anyBase,
            "Summoning: Enma", KeyEnma, Cfg.HiruzenEnmaCharges.Value, Cfg.HiruzenEnmaRecharge.Value));
        enmaData.loopEvent = default;
        // Enma and the reaper take the blast's impact sound whenever it is set, overwriting the
        // cloned one.
        if (!tele.impactEvent.IsNull) enmaData.impactEvent = tele.impactEvent;
        enma.spellData = enmaData;
        SpellDataStore.Set(typeof(HiruzenEnmaSpell), enmaData);

        // Reaper Death Seal: the telekinetic lock base.
        var reaper = tpl.AddComponent<HiruzenReaperSpell>();
        var reaperData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_BLS_AEGIS") ?? anyBase,
            "Reaper Death Seal", KeyReaper, Cfg.HiruzenReaperCharges.Value, Cfg.HiruzenReaperRecharge.Value));
        if (!tele.impactEvent.IsNull) reaperData.impactEvent = tele.impactEvent;
        reaper.spellData = reaperData;
        // The reaper is always marked not secret, whatever value it had before.
        reaper.isSecret = false;
        SpellDataStore.Set(typeof(HiruzenReaperSpell), reaperData);

        // Replaces the voice spell's list; the order matches the keys.
        voice.spells = new Spell[] { shuriken, dragon, enma, reaper };
        return true;
    }
}
