/*
 * Marks one target under the caster's aim. PokeAim gives the ray, and Combat.CastForTarget picks
 * the hit within the clamped range. An NPC with a network identity, or a living player other than
 * the caster, yields a netId. With no id the charge is refunded. Otherwise a single RpcPlayEffect
 * packs the id, flight time, duration and a player flag into the Quaternion, and each client's
 * override passes them to Fx.KibaMark.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;
namespace JujutsuWand;

/// <summary>
/// Kiba: Dynamic Marking. Marks the NPC or player under the crosshair so it shows through walls
/// for a while; every client draws the mark on its own.
/// </summary>
public class KibaMarkSpell : Spell
{
    private const int FxMark = Fx.KibaMarkCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        // spellData is filled from SpellDataStore only when unset, before base.Awake.
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            PokeAim.Get(casterPawn, out Vector3 from, out Vector3 to);
            // A configured 100 m becomes 80 and 1 m becomes 3.
            float range = Mathf.Clamp(Cfg.KibaMarkRange.Value, 3f, 80f);
            // The cast only resolves on the NPC/player the crosshair is on.
            Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, base.netIdentity, from, to, range, 1f);
            uint id = 0;
            bool isPlayer = false;
            Vector3 at = hit.Point;
            string who = null;
            // The NPC branch is tried first, so an NPC hit takes precedence over a player hit.
            if (hit.Npc != null && hit.Npc.netIdentity != null)
            {
                id = hit.Npc.netId;
                at = hit.Npc.transform.position;
                who = hit.Npc.name;
            }
            else if (hit.Player != null)
            {
                Pawn p = hit.Player.GetComponentInParent<Pawn>();
                // Aiming at yourself or at a dead player leaves id at 0, which counts as no
                // target.
                if (p != null && p != casterPawn && !p.IsDead)
                {
                    id = p.netId;
                    isPlayer = true;
                    at = p.transform.position;
                    who = p.PlayerName;
                }
            }
            // The refund returns at least one charge, capped at MaxCharges.
            if (id == 0)
            {
                SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                Plugin.Log.LogInfo("Dynamic Marking: nothing to mark under the crosshair, charge returned.");
                return;
            }
            // Distance divided by 9: a target 18 m away gives 2 s, kept between 0.3 and 6 s.
            float flight = Mathf.Clamp(Vector3.Distance(casterPawn.transform.position, at) / 9f, 0.3f, 6f);
            float seconds = Mathf.Clamp(Cfg.KibaMarkSeconds.Value, 3f, 600f);
            // w is 1 or 0 for the player flag; the client reads it back as w > 0.5.
            RpcPlayEffect((SpellEffectType)FxMark, at, new Quaternion(id, flight, seconds, isPlayer ? 1f : 0f));
            Plugin.Log.LogInfo($"Dynamic Marking on {who}: shown through walls for {seconds:0}s.");
        }
        catch (Exception err) { Plugin.Log.LogError("Dynamic Marking failed: " + err); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == FxMark)
        {
            Transform node = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
            // The id travels as a float and is rounded back to a uint here; y is the flight time
            // and z the seconds.
            Fx.KibaMark(node, (uint)Mathf.RoundToInt(rotation.x), rotation.w > 0.5f, position, rotation.y, rotation.z);
        }
        else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
