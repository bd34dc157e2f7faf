/*
 * Holds the round cleanup for the Killer B spells and the Seven Swords cast. KillerBRounds
 * subscribes once to round start and end, then ends the Swords and Beast runners and releases the
 * ink server state. The Seven Swords cast clamps duration, radius and hit count on the server and
 * starts KillerBSwordsRunner with a scale-enlarged radius. It broadcasts one start effect carrying
 * the unscaled radius. The runner's hits come back through SvHit as per-hit effects.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

internal static class KillerBRounds
{
    private static bool hooked;

    public static void Hook()
    {
        if (hooked) return;
        hooked = true;
        RoundEvents.Started += EndAll;
        RoundEvents.Ended += EndAll;
    }

    private static void EndAll()
    {
        // Round start and round end both run the same cleanup across all three Killer B systems.
        KillerBSwordsRunner.EndAll();
        KillerBInkServer.ReleaseAll();
        KillerBBeastRunner.EndAll();
    }
}

/// <summary>Seven Swords Dance: a number of timed cuts in a sphere around the caster's chest
/// for the length of the hold.</summary>
public class KillerBSevenSwordsSpell : Spell
{
    private const int FxSwords = Fx.KillerBSwordsCode;
    private const int FxSwordHit = Fx.KillerBSwordsHitCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }
    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            float duration = Mathf.Clamp(Cfg.KillerBSwordsDuration.Value, 0.5f, 10f);
            float radius = Mathf.Clamp(Cfg.KillerBSwordsRadius.Value, 1f, 12f);
            // A configured 50 hits becomes 30, and 0 becomes 1.
            int hits = Mathf.Clamp(Cfg.KillerBSwordsHits.Value, 1, 30);
            // A bigger caster reaches further; a smaller one never reaches less than the configured radius.
            float scale = Mathf.Clamp(casterPawn.transform.lossyScale.y, 0.3f, 3f);
            // With radius 4, a scale of 2 gives 8 m, while a scale of 0.5 still gives 4 m.
            KillerBSwordsRunner.Begin(this, casterPawn, NetworkcasterIdentity, duration, radius * Mathf.Max(1f, scale), hits);
            // Clients receive the unscaled radius in y and the duration in x.
            RpcPlayEffect((SpellEffectType)FxSwords, casterPawn.transform.position, new Quaternion(duration, radius, 0, 0));
            Plugin.Log.LogInfo($"Seven Swords Dance: {hits} hit(s) over {duration:0.#}s within {radius:0.#}m.");
        }
        catch (Exception err) { Plugin.Log.LogError("Seven Swords Dance failed: " + err); }
    }

    public void SvHit(Vector3 at) => RpcPlayEffect((SpellEffectType)FxSwordHit, at, Quaternion.identity);

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        int kind = (int)effectType;
        if (kind == FxSwords)
        {
            Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            // No visual plays when the caster's Pawn can't be resolved on this client.
            if (pawn != null) Fx.KillerBSwords(pawn, rotation.x, rotation.y);
        }
        else if (kind == FxSwordHit) Fx.KillerBSwordHit(position, spellData != null ? spellData.impactEvent : default(EventReference));
        else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
