/*
 * Defines a five-trick voice wand whose keys link each trick's configured phrase, its description
 * and its spell component. PickBase walks its own ordered list of wand prefabs and looks for one
 * whose puppet prop carries a VoiceSpell, falling back to a catalog lookup. Setup resolves a
 * fallback spell, builds each trick through CharmySetup.Add and then lists all five on the voice
 * spell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// Finral (Black Clover) — a spatial cut and four gates.
internal sealed class FinralWandDef : CustomWand
{
    public override string Id => "FinralWand";
    public override string NameKey => "FINRAL_WAND_NAME";
    /// <summary>
    /// Read from config on each access.
    /// </summary>
    public override string DisplayName => Cfg.FinralWandName.Value;
    public override Color Tint => new(0.78f, 0.8f, 1f, 1f);     // pale shikigami paper
    public override string Series => "BlackClover";

    /// <summary>
    /// Each key is used once in Phrases, once in SpellAbout and once in Setup; all three must
    /// agree.
    /// </summary>
    public const string KeyCut    = "FINRAL_SPATIAL_CUT";
    public const string KeyDrop   = "FINRAL_DROP_GATE";
    public const string KeyMark   = "FINRAL_MARK_GATE";
    public const string KeyTeam   = "FINRAL_TEAM_GATE";
    public const string KeyExit   = "FINRAL_EXIT_GATE";

    protected override Type KeepSpellType => null;     // merge onto a clean slate — no garbage from the base wand

    public override Dictionary<string, string> Phrases() => new()
    {
        { KeyCut,  Cfg.FinralCutPhrase.Value  },
        { KeyDrop, Cfg.FinralDropPhrase.Value },
        { KeyMark, Cfg.FinralMarkPhrase.Value },
        { KeyTeam, Cfg.FinralTeamPhrase.Value },
        { KeyExit, Cfg.FinralExitPhrase.Value },
    };

    public override Dictionary<string, string> SpellAbout() => new()
    {
        { KeyCut,  "A gate opens around what you aim at and snaps shut on it." },
        { KeyDrop, "A gate opens under a monster and drops it somewhere far away." },
        { KeyMark, "Mark the spot you stand on. Say it again to step through a gate back to it." },
        { KeyTeam, "Gates open beside every teammate; stepping in brings them to you." },
        { KeyExit, "A gate straight to the exit, for you and whoever stands beside you." },
    };

    protected override GameObject PickBase(Catalog catalog)
    {
        // Checks the names in order and returns the first prefab that exists and whose
        // NetworkPuppetWandProp holds a VoiceSpell. A missing prefab, a missing component or a
        // non-voice spell moves on to the next name. For example, if PropWandOfMinorArcanes is
        // absent but PropWandOfAstral carries a VoiceSpell, the Astral prefab is returned and
        // Basics is never checked.
        foreach (var m in new[] { "PropWandOfMinorArcanes", "PropWandOfAstral", "PropWandOfBasics" })
        {
            var go = catalog.PrefabNamed(m);
            if (go == null) continue;
            var pup = go.GetComponent<NetworkPuppetWandProp>();
            if (pup != null && pup.Spell is VoiceSpell) return go;
        }
        // Reached only when none of the three names qualifies.
        return catalog.WandWith<PushSpell>(null);
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // Resolved once and passed to every Add call. A null result logs an error and returns
        // false before any component is added.
        var f = c.Data("SPELL_ARC_BLINK", "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_BLS_AEGIS");
        if (f == null) { Plugin.Log.LogError("Finral Wand: couldn't find any of the game's spells to base it on."); return false; }

        // Each trick gets its charges and recharge from config and two donor names of its own,
        // alongside fallback f.
        var cut  = CharmySetup.Add<FinralCutSpell> (tpl, c, f, "Spatial Cut", KeyCut,  Cfg.FinralCutCharges.Value,  Cfg.FinralCutRecharge.Value,  "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
        var drop = CharmySetup.Add<FinralDropSpell>(tpl, c, f, "Drop Gate",   KeyDrop, Cfg.FinralDropCharges.Value, Cfg.FinralDropRecharge.Value, "SPELL_ARC_SWAP",          "SPELL_ARC_BLINK");
        var mark = CharmySetup.Add<FinralMarkSpell>(tpl, c, f, "Mark Gate",   KeyMark, Cfg.FinralMarkCharges.Value, Cfg.FinralMarkRecharge.Value, "SPELL_ARC_BLINK",          "SPELL_ARC_TELE_PORT_ANA");
        var team = CharmySetup.Add<FinralTeamSpell>(tpl, c, f, "Team Gate",   KeyTeam, Cfg.FinralTeamCharges.Value, Cfg.FinralTeamRecharge.Value, "SPELL_ARC_TELE_PORT_ANA", "SPELL_ARC_BLINK");
        var exit = CharmySetup.Add<FinralExitSpell>(tpl, c, f, "Exit Gate",   KeyExit, Cfg.FinralExitCharges.Value, Cfg.FinralExitRecharge.Value, "SPELL_ARC_TELE_PORT_ANA", "SPELL_ARC_BLINK");
        // CharmySetup.Add takes no secret flag, so the exit gate's flag is set on the built spell
        // afterwards. It is the only trick that can be secret.
        exit.isSecret = Cfg.FinralExitSecret.Value;

        // This array fixes the order in which the voice spell holds the five tricks.
        voice.spells = new Spell[] { cut, drop, mark, team, exit };
        return true;
    }
}
