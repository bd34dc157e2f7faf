/*
 * Defines a five-spell wand of traps, ash and disguise. Each spell gets its own component, cloned
 * and visually stripped spell data, and an entry in SpellDataStore under the component's type. One
 * fire-spell lookup is shared by three spells. Burning Trap and Trap Field clone from it, and Ash
 * Trap takes its impact event. PickBase chooses the template wand. Setup returns false if the
 * general donor is missing; otherwise it replaces the VoiceSpell's list with the five spells.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;
using YAPYAP;
using YAPYAP.Library;

namespace JujutsuWand;

// =====================================================================
// Zora Wand  -  Black Clover's Zora: a master of fire ash and invisible traps.
//
//   "Burning trap"      places a trap that blows up under the next monster
//   "Ash trap"          places a trap that buries the next monster's legs
//   "Ash blinder"       cloud of ash that blinds monsters and hides players
//   "Disguise"          looks like a monster for a while
//   "Trap field"        burning + ash traps across the floor
// =====================================================================

internal sealed class ZoraWandDef : CustomWand
{
    public const string KeyBurning = "ZORA_BURNING_TRAP";
    public const string KeyAshTrap = "ZORA_ASH_TRAP";
    public const string KeyBlinder = "ZORA_ASH_BLINDER";
    public const string KeyDisguise = "ZORA_DISGUISE";
    public const string KeyField = "ZORA_TRAP_FIELD";

    public override string Id          => "ZoraWand";
    public override string NameKey     => "ZORA_WAND_NAME";
    public override string DisplayName => Cfg.ZoraWandName.Value;
    public override Color  Tint        => new(0.68f, 0.66f, 0.64f);

    public override Dictionary<string, string> Phrases() => new()
    {
        { KeyBurning,  Cfg.ZoraBurningPhrase.Value },
        { KeyAshTrap,  Cfg.ZoraAshTrapPhrase.Value },
        { KeyBlinder,  Cfg.ZoraBlinderPhrase.Value },
        { KeyDisguise, Cfg.ZoraDisguisePhrase.Value },
        { KeyField,    Cfg.ZoraFieldPhrase.Value },
    };

    public override Dictionary<string, string> SpellAbout() => new()
    {
        { KeyBurning,  "Set a trap on the floor that bursts into flames when a monster steps near." },
        { KeyAshTrap,  "Set a trap on the floor that buries a monster's legs in hardened ash and holds it." },
        { KeyBlinder,  "An ash cloud: monsters in it are blinded for a moment, and players in it can't be found." },
        { KeyDisguise, "Look like one of the dungeon's monsters for a while; monsters ignore you. Say it again to stop." },
        { KeyField,    "Burning and ash traps scattered all over the floor around where you aim." },
    };

    public override string Series => "BlackClover";

    // Uncapped by design.
    protected override Type? KeepSpellType => null;

    /// <summary>
    /// Returns the first preferred prefab whose NetworkPuppetWandProp carries a VoiceSpell, checked
    /// in listed order. If none qualifies, it returns the catalog's PushSpell wand, which may be
    /// null.
    /// </summary>
    protected override GameObject? PickBase(Catalog catalog)
    {
        // Elements suits Zora (fire + rock); basics works too.
        string[] prefereds = { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" };
        foreach (string name in prefereds)
        {
            var tpl = catalog.PrefabNamed(name);
            if (tpl == null) continue;
            var script = tpl.GetComponent<NetworkPuppetWandProp>();
            if (script != null && script.Spell is VoiceSpell) return tpl;
        }
        return catalog.WandWith<PushSpell>();
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // The general donor is the fallback for every clone. If it is null, nothing is added and
        // Setup returns false.
        SpellData? donor = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
        if (donor == null)
        {
            Plugin.Log.LogError("Zora Wand: couldn't find any of the game's spells to base it on.");
            return false;
        }

        // Looked up once and used three times: as the clone source for Burning Trap and Trap
        // Field, and as the source of Ash Trap's impact event. When it is null, donor is cloned
        // instead and Ash Trap keeps its clone's own impact event.
        SpellData? fireDonor = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");

        var burning = tpl.AddComponent<ZoraBurningSpell>();
        // Clone, then StripVisuals, then assignment to the component and the store: every spell in
        // this wand follows this order.
        SpellData bd = SpellDataStore.Clone(fireDonor ?? donor, "Burning Trap", KeyBurning,
            Cfg.ZoraBurningCharges.Value, Cfg.ZoraBurningRecharge.Value);
        SpellData bv = SpellDataStore.StripVisuals(bd);
        burning.spellData = bv;
        SpellDataStore.Set(typeof(ZoraBurningSpell), bv);

        var ash = tpl.AddComponent<ZoraAshTrapSpell>();
        SpellData ad = SpellDataStore.Clone(c.Data("SPELL_ICE_LOCK_FROST", "SPELL_FIR_MINE") ?? donor,
            "Ash Trap", KeyAshTrap, Cfg.ZoraAshTrapCharges.Value, Cfg.ZoraAshTrapRecharge.Value);
        SpellData av = SpellDataStore.StripVisuals(ad);
        // The event is copied onto the stripped data, so it is what the component and the store
        // receive. An IsNull event is skipped.
        if (fireDonor != null && !fireDonor.impactEvent.IsNull) av.impactEvent = fireDonor.impactEvent;
        ash.spellData = av;
        SpellDataStore.Set(typeof(ZoraAshTrapSpell), av);

        var blinder = tpl.AddComponent<ZoraBlinderSpell>();
        // Falls back to donor when neither the scout spell nor the tempest spell is found.
        SpellData bid = SpellDataStore.Clone(c.Data("SPELL_ILU_SCOUT", "SPELL_BAS_TEMPEST") ?? donor,
            "Ash Blinder", KeyBlinder, Cfg.ZoraBlinderCharges.Value, Cfg.ZoraBlinderRecharge.Value);
        SpellData biv = SpellDataStore.StripVisuals(bid);
        blinder.spellData = biv;
        SpellDataStore.Set(typeof(ZoraBlinderSpell), biv);

        var disguise = tpl.AddComponent<ZoraDisguiseSpell>();
        // Like the others, uses its own preferred lookup with donor as the last fallback.
        SpellData dd = SpellDataStore.Clone(c.Data("SPELL_ILU_ECHO_ME", "SPELL_ARC_BLINK") ?? donor,
            "Disguise", KeyDisguise, Cfg.ZoraDisguiseCharges.Value, Cfg.ZoraDisguiseRecharge.Value);
        SpellData dv = SpellDataStore.StripVisuals(dd);
        disguise.spellData = dv;
        SpellDataStore.Set(typeof(ZoraDisguiseSpell), dv);

        var field = tpl.AddComponent<ZoraFieldSpell>();
        // Uses the same source as Burning Trap but makes a separate clone with its own name, key
        // and config values, so the two don't share SpellData.
        SpellData fd = SpellDataStore.Clone(fireDonor ?? donor, "Trap Field", KeyField,
            Cfg.ZoraFieldCharges.Value, Cfg.ZoraFieldRecharge.Value);
        SpellData fv = SpellDataStore.StripVisuals(fd);
        field.spellData = fv;
        // Trap Field is the only spell whose isSecret is set here, from config.
        field.isSecret = Cfg.ZoraFieldSecret.Value;
        SpellDataStore.Set(typeof(ZoraFieldSpell), fv);

        // Replaces the base wand's spell list with these five spells, in this order.
        voice.spells = new Spell[] { burning, ash, blinder, disguise, field };
        return true;
    }
}
