/*
 * Handles the teleport strike on the server and plays its effects on clients. On activation the
 * server rejects a caster who is mid-strike, extracted or has no target, and returns the charge in
 * each case. Otherwise it measures the target's bounds and floor and picks a landing point above
 * or beside it. It then shields the caster, holds the monster unless it is protected, teleports
 * the caster and hands off to MinatoFlashRunner, which later calls SvImpact. Both effects reach
 * clients through RpcPlayEffect with extra data packed into the Quaternion, and the overridden
 * user code dispatches on the effect code.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// The Flash Rasengan. It picks the nearest monster the cast reaches for, holds it, and teleports the caster above it
/// (or beside it when there is no room overhead). Once the caster comes down, a shockwave hurts the monster and
/// everything caught around it.
/// </summary>
public class MinatoFlashRasenganSpell : Spell
{
    private const int EffectFlashOrb = Fx.MinatoFlashCode;
    private const int EffectFlashImpact = Fx.MinatoFlashImpactCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // Only the server runs the cast. Clients see its result through the effect RPC.
        if (!NetworkServer.active || casterPawn == null) return;

        try
        {
            if (MinatoFlashRunner.IsStriking(casterPawn)) { GiveBack("you're already mid-strike"); return; }
            if (casterPawn.IsExtracted) { GiveBack("you've already left the dungeon"); return; }

            float range = Mathf.Clamp(Cfg.MinatoFlashRange.Value, 3f, 200f);
            var npc = FindTarget(range);
            if (npc == null) { GiveBack("no monster in front of you"); return; }

            var root = casterPawn.transform;
            float scale = Mathf.Clamp(root.lossyScale.y, 0.2f, 3f);
            var bounds = Transmute.BoundsOf(npc.gameObject);
            var monsterFloor = Combat.FloorBelow(bounds.center, root, 8f);
            // If the floor probe comes back above the bounds centre, the bottom of the bounds is
            // used as the floor instead.
            if (monsterFloor.y > bounds.center.y) monsterFloor = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
            // The top is at least 0.4 above the floor, so a flat or empty bounds still gives a
            // usable top.
            float monsterTop = Mathf.Max(bounds.max.y, monsterFloor.y + 0.4f);

            // The caster is set down above the monster when there is enough headroom over it, otherwise beside it.
            var anchor = new Vector3(bounds.center.x, monsterTop + 0.1f, bounds.center.z);
            float headroom = Combat.HeadroomAbove(anchor, root, 6f);
            // Clearance is the gap left under the ceiling for a standing caster, capped at 1.4
            // scaled. At scale 1, headroom 4 gives min(1.4, 4 − 1.9 − 0.2) = 1.4. Headroom 2.3
            // gives 0.2, which is below the required 0.3, so the caster goes beside the monster.
            float clearance = Mathf.Min(1.4f * scale, headroom - 1.9f * scale - 0.2f);

            var pos = root.position;
            bool overhead = clearance >= 0.3f;
            Vector3 goal = overhead ? anchor + Vector3.up * clearance : MinatoMarks.Beside(npc.netIdentity, pos, root);
            // The shield lasts 3 s and the hold 2.2 s. Both are keyed to the caster so the runner
            // can remove them when it ends.
            PlayerShield.Add(casterPawn, MinatoFlashRunner.ShieldKey(casterPawn), 3f);
            bool held = !Combat.IsProtectedNpc(npc) && NpcHold.Add(npc, MinatoFlashRunner.HoldKey(casterPawn, npc), 2.2f);

            casterPawn.SvTeleport(goal, true, true);
            // The last argument is the footprint radius used to tell when the caster has come down
            // over the monster: the larger horizontal half-extent plus 1.2 scaled.
            MinatoFlashRunner.Begin(this, casterPawn, NetworkcasterIdentity, npc, held, monsterTop, overhead, bounds.center, Mathf.Max(bounds.extents.x, bounds.extents.z) + 1.2f * scale);
            // The Quaternion carries the start position in xyz and, in w, whether the landing is
            // overhead.
            RpcPlayEffect((YAPYAP.SpellEffectType)EffectFlashOrb, goal, new Quaternion(pos.x, pos.y, pos.z, overhead ? 1f : 0f));
            Plugin.Log.LogInfo($"Flash Rasengan: flashed {Vector3.Distance(pos, goal):0.#}m to {(overhead ? "above" : "in front of")} {npc.name}.");
        }
        catch (Exception ex) { Plugin.Log.LogError("Flash Rasengan failed: " + ex); }
    }

    private void GiveBack(string why)
    {
        // Refunds at least one charge, capped at MaxCharges.
        SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData != null ? spellData.chargePerCast : 1)));
        Plugin.Log.LogInfo("Flash Rasengan: " + why + ", charge returned.");
    }

    private static bool Usable(NpcBehaviour npc)
    {
        return npc != null && !npc.IsKilled && npc.netIdentity != null && npc.gameObject.activeInHierarchy
            && !Combat.IsFriendlyNpc(npc) && !Combat.IsProtectedNpc(npc);
    }

    private NpcBehaviour FindTarget(float range)
    {
        PokeAim.Get(casterPawn, out var origin, out var aim);
        // Tries the aimed cast first. If that yields no usable monster, it falls back to scoring
        // nearby enemies within 40° of the aim.
        var hit = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, origin, aim, range, 0.6f);
        if (Usable(hit.Npc)) return hit.Npc;
        NpcBehaviour best = null;
        float bestScore = float.MaxValue;
        foreach (var npc in Combat.FindEnemies(casterPawn.transform.position, range))
        {
            if (!Usable(npc)) continue;
            var toTarget = npc.CenterPosition - origin;
            float dist = toTarget.magnitude;
            if (dist < 0.1f) continue;
            float angle = Vector3.Angle(aim, toTarget);
            if (angle > 40f) continue;
            if (Combat.BlockedByWall(origin, npc.CenterPosition, casterPawn.transform, npc.transform)) continue;
            // Lower is better, and angle weighs on distance. A monster 10 away at 30° scores 20,
            // the same as one 20 away dead ahead.
            float score = dist * (1f + angle / 30f);
            if (score < bestScore) { bestScore = score; best = npc; }
        }
        return best;
    }

    /// <summary>Server: have every client show the impact burst.</summary>
    public void SvImpact(Vector3 floor, float radius)
    {
        // The radius travels in the Quaternion's x.
        RpcPlayEffect((YAPYAP.SpellEffectType)EffectFlashImpact, floor, new Quaternion(radius, 0f, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        int kind = (int)effectType;
        if (kind == EffectFlashOrb)
        {
            var caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            Fx.YellowFlash(new Vector3(rotation.x, rotation.y, rotation.z), position);
            Fx.PlaySound(spellData != null ? spellData.customEvent : default, position);
            if (caster != null)
            {
                MinatoHeldOrbFx.Begin(caster, Fx.MinatoLightness);
                // Only the caster's own client starts the local movement, with w above 0.5 meaning
                // an overhead landing.
                if (caster.isLocalPlayer) MinatoFlashMove.Begin(caster, rotation.w > 0.5f);
            }
            return;
        }
        if (kind == EffectFlashImpact)
        {
            var caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            if (caster != null) MinatoHeldOrbFx.End(caster);
            Fx.MinatoFlashImpact(position, rotation.x, spellData != null ? spellData.impactEvent : default);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
