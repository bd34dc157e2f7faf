/*
 * Performs an instant stab on the server. The caster's aim is cast forward up to a clamped range.
 * The first creature, player or networked prop that is hit sets a kind code and a holder netId. An
 * OrochimaruStabRunner object then receives the hit and the blade's travel time. The same values
 * are packed into an effect RPC's rotation, and this class's override unpacks them to play the
 * visual.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Sword of Kusanagi: a fast stab along the crosshair at the first creature, player or prop.
public class OrochimaruKusanagiSpell : Spell
{
    /// <summary>
    /// Effect code sent and recognised by the RPC override below; any other code falls through to
    /// the base handler.
    /// </summary>
    private const SpellEffectType KusanagiEffect = (SpellEffectType)8902;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null)
        {
            // Filled from SpellDataStore only when unassigned, and before base.Awake runs, so the
            // base sees it.
            spellData = SpellDataStore.Get(this);
        }

        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // Only the server resolves the hit and spawns the runner; other peers see the result
        // through the RPC.
        if (!NetworkServer.active || casterPawn == null)
        {
            return;
        }

        try
        {
            PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 fwd);
            NetworkIdentity caster = NetworkcasterIdentity;
            // A configured range of 200 becomes 80, and 1 becomes 3.
            float range = Mathf.Clamp(Cfg.KusanagiRange.Value, 3f, 80f);

            Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity, origin, fwd, range, 0.35f);
            // Kind codes are 0 for nothing, 1 for a creature, 3 for a player and 2 for a prop;
            // holder stays 0 when nothing was hit.
            int kind = 0;
            uint holder = 0u;
            NetworkPhysicsPropDestroy grabProp = null;
            if (hit.Npc != null)
            {
                kind = 1;
                holder = hit.Npc.netId;
            }
            else if (hit.Player != null)
            {
                kind = 3;
                holder = hit.Player.netId;
            }
            else if (hit.Obstacle != null
                && (grabProp = hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>()) != null)
            {
                kind = 2;
                holder = grabProp.netId;
            }

            // Blade travel time to the hit point at 110 m/s, kept between 0.1 and 0.32 seconds.
            float flight = Mathf.Clamp(Vector3.Distance(origin, hit.Point) / 110f, 0.1f, 0.32f);
            new GameObject("MOD_Kusanagi").AddComponent<OrochimaruStabRunner>()
                .Init(caster, hit.Npc, hit.Player, grabProp, hit.Point, fwd, flight);
            // The rotation carries data: x is the holder netId, y the flight time and z the kind.
            RpcPlayEffect(KusanagiEffect, hit.Point,
                new Quaternion(holder, flight, kind, 0f));
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Sword of Kusanagi failed: " + e);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == KusanagiEffect)
        {
            Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            Fx.OrochimaruKusanagi(pawn, (uint)Mathf.RoundToInt(rotation.x), position, rotation.y,
                Mathf.RoundToInt(rotation.z), spellData != null ? spellData.impactEvent : default);
            return;
        }

        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
