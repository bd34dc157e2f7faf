using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// The server's watch over a caster mid-flash. After a short moment it strikes when the caster is beside the monster,
/// or, when set above it, once they come down over it to its top or onto ground, or when its time runs out. The strike
/// releases the hold, hurts the monster and sets off a shockwave at the floor beneath it.
/// </summary>
internal class MinatoFlashRunner : MonoBehaviour
{
    private const float MaxTime = 1.4f;

    private MinatoFlashRasenganSpell spell;
    private Pawn caster;
    private NetworkIdentity casterId;
    private NpcBehaviour npc;

    private bool held;
    private float top;          // the monster's top
    private bool above;         // the caster was set above it rather than beside it
    private Vector3 center;
    private float reach;         // its footprint, for working out whether the caster has come down over it
    private float t;
    private float doneAt = -1f;

    private static readonly HashSet<Pawn> Striking = new HashSet<Pawn>();

    public static string ShieldKey(Pawn p) => "MinatoFlash#" + (p != null ? (uint)p.netId : 0u);

    public static string HoldKey(Pawn caster, NpcBehaviour n) =>
        "MinatoFlash#" + (caster != null ? (uint)caster.netId : 0u) + "#" + (n != null ? (uint)n.netId : 0u);

    public static bool IsStriking(Pawn p)
    {
        // Casters destroyed without their runner's OnDestroy are pruned so they do not linger.
        Striking.RemoveWhere(x => x == null);
        return p != null && Striking.Contains(p);
    }

    public static void Begin(MinatoFlashRasenganSpell spell, Pawn caster, NetworkIdentity casterId, NpcBehaviour npc,
        bool held, float top, bool above, Vector3 center, float reach)
    {
        var go = new GameObject("MOD_MinatoFlashRunner");
        var r = go.AddComponent<MinatoFlashRunner>();
        r.spell = spell;
        r.caster = caster;
        r.casterId = casterId;
        r.npc = npc;
        r.held = held;
        r.top = top;
        r.above = above;
        r.center = center;
        r.reach = Mathf.Max(1f, reach);
        Striking.Add(caster);
    }

    private void Update()
    {
        // Losing the server or the caster ends the runner; OnDestroy releases the hold and the
        // shield.
        if (!NetworkServer.active || caster == null || caster.IsDead) { Destroy(gameObject); return; }
        t += Time.deltaTime;

        if (doneAt >= 0f)
        {
            // After the strike the runner lingers 0.6 s before it is destroyed and the shield
            // comes off.
            if (t >= doneAt + 0.6f) Destroy(gameObject);
            return;
        }

        bool strike = false;
        // The first 0.2 s are skipped so the teleport has landed before the caster's position is
        // read.
        if (t >= 0.2f)
        {
            var pos = caster.transform.position;
            if (!above)
                strike = true;                                   // beside it: already on the ground
            else
            {
                var flat = pos - center; flat.y = 0f;
                bool over = flat.sqrMagnitude <= reach * reach;
                // Above the monster, the strike waits until the caster is within its footprint and
                // down to 0.35 over its top or near the ground.
                if (over && (pos.y <= top + 0.35f || NearGround(pos))) strike = true;
            }
        }
        if (strike || t >= MaxTime) Strike();
    }

    /// <summary>Something of the world, not a player or a monster, is just under the caster's feet.</summary>
    private bool NearGround(Vector3 p)
    {
        foreach (var h in Physics.RaycastAll(p + Vector3.up * 0.3f, Vector3.down, 0.85f, ~0, QueryTriggerInteraction.Ignore))
        {
            var c = h.collider;
            if (c == null) continue;
            if (c.transform.IsChildOf(caster.transform)) continue;
            if (Combat.IsPlayerRagdoll(c)) continue;
            if (c.GetComponentInParent<Pawn>() != null || c.GetComponentInParent<NpcBehaviour>() != null) continue;
            return true;
        }
        return false;
    }

    private void Strike()
    {
        // Set before any work so a throwing strike still never runs twice.
        doneAt = t;
        try
        {
            bool hit = npc != null && !npc.IsKilled && npc.gameObject.activeInHierarchy;
            var monster = hit ? npc.CenterPosition : caster.transform.position + Vector3.up * 0.5f;
            var floor = Combat.FloorBelow(monster, caster.transform, 6f);
            if (floor.y > monster.y) floor = monster;       // nothing under it (a window, a hole): burst where it is

            // The hold is released before the hit so the knockback can move the monster.
            Release();
            float force = Mathf.Clamp(Cfg.MinatoFlashForce.Value, 0f, 100f);
            if (hit)
            {
                var flat = DomainHelpers.Flat(npc.CenterPosition - caster.transform.position);
                var dir = (flat.sqrMagnitude > 0.0001f ? flat.normalized * 0.5f : Vector3.zero) + Vector3.up * 0.4f;
                Combat.HitNpc(npc, Mathf.Max(0, Cfg.MinatoFlashTargetDamage.Value), dir.normalized, force * 2f, casterId);
                // The flag is cleared after the direct hit, leaving the shockwave free to hit the
                // same monster in this frame.
                npc.CollisionHitThisFrame = false;
            }
            float radius = Mathf.Clamp(Cfg.MinatoFlashRadius.Value, 1f, 30f);
            int area = Combat.BlastArea(casterId, floor + Vector3.up * 0.5f, radius,
                Mathf.Max(0, Cfg.MinatoFlashEnemyDamage.Value), Mathf.Max(0, Cfg.MinatoFlashPlayerDamage.Value),
                Mathf.Max(0, Cfg.MinatoFlashPropDamage.Value), force, 0.8f);
            if (spell != null) spell.SvImpact(floor, radius);
            Plugin.Log.LogInfo($"Flash Rasengan landed{(hit ? " on " + npc.name : "")}, the shockwave hit {area} thing(s).");
        }
        catch (Exception ex) { Plugin.Log.LogError("Flash Rasengan failed: " + ex); }
    }

    private void Release()
    {
        if (!held) return;
        held = false;
        try { if (npc != null) NpcHold.Release(npc, HoldKey(caster, npc)); }
        catch (Exception) { }
    }

    private void OnDestroy()
    {
        Release();
        Striking.Remove(caster);
        try { if (caster != null && NetworkServer.active) PlayerShield.Remove(caster, ShieldKey(caster)); } catch (Exception) { }
    }
}
