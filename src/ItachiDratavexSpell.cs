/*
 * Instant-cast server spell. It picks one trap target, collects other nearby monsters for
 * illusions, and starts ItachiDratavexRunner on the target and GenjutsuRunner on the illusion
 * group, refunding the charge if neither starts. The runners call back into SvTrapped, SvReleased
 * and SvIllusion. Each of these broadcasts an effect code with netIds and timings packed into a
 * quaternion, and the effect handler sends codes 10201–10204 to the matching Fx call on each
 * client.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

public class ItachiDratavexSpell : Spell
{
    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        // spellData is filled before base.Awake, so base.Awake runs with it already set.
        if (spellData == null)
        {
            spellData = SpellDataStore.Get(this);
        }
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null)
        {
            return;
        }
        try
        {
            float seconds = Mathf.Clamp(Cfg.ItachiDratavexDuration.Value, 2f, 120f);
            float radius = Mathf.Clamp(Cfg.ItachiDratavexRadius.Value, 2f, 100f);
            Vector3 me = casterPawn.transform.position;
            NpcBehaviour target = PickTarget(radius);
            List<NpcBehaviour> illusioned = new List<NpcBehaviour>();
            foreach (NpcBehaviour npc in Combat.FindEnemies(me, radius))
            {
                // Excludes the trap target and any polymorphed or sealed monster; the other Usable
                // checks are not applied to illusion candidates.
                if (npc != target && !npc.IsPolymorphed && !ItachiSealRunner.IsSealed(npc))
                {
                    illusioned.Add(npc);
                }
            }
            // Sorted nearest first by squared distance to the caster, so the cap keeps the
            // closest. For example, with a cap of 2 and monsters at 3, 8 and 5 units, the ones at
            // 3 and 5 are kept.
            illusioned.Sort((a, b) =>
            {
                Vector3 da = a.transform.position - me;
                float sa = da.sqrMagnitude;
                float sb = (b.transform.position - me).sqrMagnitude;
                return sa.CompareTo(sb);
            });
            // A cap of 0 removes every candidate, so no illusions start.
            int maxIllusions = Mathf.Clamp(Cfg.ItachiDratavexMaxIllusions.Value, 0, 20);
            if (illusioned.Count > maxIllusions)
            {
                illusioned.RemoveRange(maxIllusions, illusioned.Count - maxIllusions);
            }
            // Illusions start only when there are candidates and a decoy prefab exists; started is
            // GenjutsuRunner's count, used in the log and the refund check.
            int started = illusioned.Count > 0 && GameParts.DecoyPrefab != null
                ? GenjutsuRunner.Begin(this, SvIllusion, casterPawn, NetworkcasterIdentity, illusioned, seconds)
                : 0;
            bool trapped = target != null && ItachiDratavexRunner.Begin(this, target, NetworkcasterIdentity, seconds);
            if (!trapped && started == 0)
            {
                ItachiHelpers.Refund(this, spellData.chargePerCast, "Dratavex", "no monsters nearby");
                return;
            }
            // x carries the trapped NPC's netId, or 0 when nothing was trapped; the client handler
            // reads only z, the radius, for this code.
            RpcPlayEffect((SpellEffectType)10204, me,
                new Quaternion(trapped ? target.netId : 0, seconds, radius, 0f));
            Plugin.Log.LogInfo($"Dratavex: {(trapped ? target.name + " trapped" : "nothing trapped")}, {started} monster(s) fighting illusions.");
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogError($"Dratavex failed: {ex}");
        }
    }

    /// <summary>
    /// Prefers a usable monster hit along the aim within the clamped range. Otherwise it takes the
    /// nearest usable monster within the radius of the caster that has no wall between it and the
    /// aim origin. Distances are measured from the aim origin, although the search is centred on
    /// the caster.
    /// </summary>
    private NpcBehaviour PickTarget(float radius)
    {
        PokeAim.Get(casterPawn, out Vector3 from, out Vector3 aim);
        Combat.TargetHit cast = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, from, aim,
            Mathf.Clamp(Cfg.ItachiDratavexRange.Value, 3f, 200f), 1f);
        if (ItachiHelpers.Usable(cast.Npc))
        {
            return cast.Npc;
        }
        NpcBehaviour best = null;
        float bestSqr = float.MaxValue;
        foreach (NpcBehaviour npc in Combat.FindEnemies(casterPawn.transform.position, radius))
        {
            if (!ItachiHelpers.Usable(npc))
            {
                continue;
            }
            float sqr = (npc.CenterPosition - from).sqrMagnitude;
            if (sqr >= bestSqr || Combat.BlockedByWall(from, npc.CenterPosition, casterPawn.transform, npc.transform))
            {
                continue;
            }
            bestSqr = sqr;
            best = npc;
        }
        return best;
    }

    public void SvIllusion(Pawn decoy, NpcBehaviour npc, float duration)
    {
        RpcPlayEffect((SpellEffectType)10203, decoy.transform.position,
            new Quaternion(decoy.netId, npc.netId, duration, 0f));
    }

    public void SvTrapped(NpcBehaviour npc, float duration, float firstStab, float interval)
    {
        RpcPlayEffect((SpellEffectType)10201, npc.transform.position,
            new Quaternion(npc.netId, duration, firstStab, interval));
    }

    public void SvReleased(uint npcId, Vector3 at)
    {
        RpcPlayEffect((SpellEffectType)10202, at, new Quaternion(npcId, 0f, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        int code = (int)effectType;
        if (code == 10203)
        {
            // The netIds arrive as floats and are rounded back: x is the decoy, y the monster and
            // z the duration.
            Fx.Illusion((uint)Mathf.RoundToInt(rotation.x), (uint)Mathf.RoundToInt(rotation.y),
                rotation.z, position);
        }
        else if (code == 10201)
        {
            // Falls back to a default event reference when there is no spell data.
            EventReference impact = spellData != null ? spellData.impactEvent : default;
            Fx.ItachiDratavex((uint)Mathf.RoundToInt(rotation.x), position, rotation.y,
                rotation.z, rotation.w, impact);
        }
        else if (code == 10202)
        {
            Fx.ItachiDratavexEnd((uint)Mathf.RoundToInt(rotation.x));
        }
        else if (code == 10204)
        {
            Fx.ItachiDratavexCast(ItachiHelpers.CasterPawn(this), position, rotation.z);
        }
        else
        {
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
