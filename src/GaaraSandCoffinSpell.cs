/*
 * Turns a cast into a sand coffin on whatever is under the crosshair. The server aims, starts or
 * refreshes a GaaraCoffinRunner for that target and broadcasts a start effect. The runner then
 * calls SvSqueeze for every squeeze and for its close. Clients unpack the quaternion of each RPC
 * to draw the coffin and its squeezes. Only the server does any targeting or damage; clients only
 * draw.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// --- Sand Coffin ---

public class GaaraSandCoffinSpell : Spell
{
    /// <summary>
    /// Both codes are matched in the effect handler below, and any other code falls through to the
    /// base handler.
    /// </summary>
    private const SpellEffectType EfGaaraCoffinStart = (SpellEffectType)9001;
    private const SpellEffectType EfGaaraCoffinSqueeze = (SpellEffectType)9002;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        // Set before base.Awake(): Spell's Awake sizes its charge pool from
        // spellData.maxSpellCharges.
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // Clients return here and only ever see the coffin through the RPCs.
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            PokeAim.Get(casterPawn, out Vector3 at, out Vector3 dir);
            Mirror.NetworkIdentity caster = NetworkcasterIdentity;
            // Monsters are the point, but a player or a prop under the crosshair counts too.
            Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity, at, dir,
                Mathf.Clamp(Cfg.SandCoffinRange.Value, 3f, 100f));
            // Only monster and player coffins use this clamp; prop coffins always run for
            // ObjectCapSeconds (30 s).
            float seconds = Mathf.Clamp(Cfg.SandCoffinSeconds.Value, 1f, 60f);

            // Sand looks for a monster first, then another player (friendly fire only),
            // then a breakable prop. With none of them, the charge goes back in the pool.
            if (hit.Npc != null && !hit.Npc.IsKilled && hit.Npc.netIdentity != null
                && !Combat.IsPlayerControlled(hit.Npc))
            {
                // On a target that already has a live coffin this refreshes it, and SvStart
                // rebroadcasts with the same Id.
                GaaraCoffinRunner r = GaaraCoffinRunner.ForNpc(this, hit.Npc, caster, seconds);
                SvStart(r, hit.Npc.transform.position);
                Plugin.Log.LogInfo("Sand Coffin wrapped " + hit.Npc.name + ".");
                return;
            }
            if (hit.Player != null && Cfg.FriendlyFire.Value)
            {
                Pawn victim = hit.Player.GetComponentInParent<Pawn>();
                // The caster can never wrap themselves, even with friendly fire on.
                if (victim != null && !victim.IsDead && victim != casterPawn)
                {
                    GaaraCoffinRunner r = GaaraCoffinRunner.ForPlayer(this, victim, caster, seconds);
                    SvStart(r, victim.transform.position);
                    Plugin.Log.LogInfo("Sand Coffin wrapped " + victim.PlayerName + ".");
                    return;
                }
            }
            NetworkPhysicsPropDestroy p = hit.Obstacle != null
                ? hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>() : null;
            if (p != null && p.netIdentity != null
                && Combat.IsBreakable(p, Combat.BreakValuables))
            {
                GaaraCoffinRunner r = GaaraCoffinRunner.ForObject(this, p, caster);
                SvStart(r, p.transform.position);
                Plugin.Log.LogInfo("Sand Coffin wrapped " + p.name + ".");
                return;
            }
            // This refunds the charge. For example, 2 charges with a chargePerCast of 0 still gain
            // Max(1, 0) = 1, capped at MaxCharges.
            SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges
                + Mathf.Max(1, spellData.chargePerCast)));
            Plugin.Log.LogInfo("Sand Coffin: no monster or breakable object under the crosshair, charge returned.");
        }
        catch (System.Exception e) { Plugin.Log.LogError("Sand Coffin failed: " + e); }
    }

    // Every client draws the coffin, not just whoever dealt it.
    private void SvStart(GaaraCoffinRunner r, Vector3 at) =>
        RpcPlayEffect(EfGaaraCoffinStart, at, new Quaternion(r.TargetId, r.Remaining, r.Kind, r.Id));

    /// <summary>
    /// x carries the coffin id and y carries 1 for the final squeeze or 0 otherwise, so clients can
    /// close the matching visual.
    /// </summary>
    public void SvSqueeze(int coffinId, Vector3 at, bool final) =>
        RpcPlayEffect(EfGaaraCoffinSqueeze, at, new Quaternion(coffinId, final ? 1f : 0f, 0f, 0f));

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == EfGaaraCoffinStart)
        {
            // The packing is w = coffin id, x = target netId, y = seconds remaining, z = kind. Ids
            // are rounded back from floats, which stays exact because the runner wraps ids before
            // 1000000.
            Fx.GaaraCoffin(Mathf.RoundToInt(rotation.w), (uint)Mathf.RoundToInt(rotation.x),
                position, rotation.y, Mathf.RoundToInt(rotation.z));
            return;
        }
        if (effectType == EfGaaraCoffinSqueeze)
        {
            // Values above 0.5 read the 1/0 final flag back from its float.
            Fx.GaaraCoffinSqueeze(Mathf.RoundToInt(rotation.x), position,
                rotation.y > 0.5f, spellData != null ? spellData.impactEvent : default);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
