using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Shield of Sand: a wall of sand around the caster for a while. A monster that comes within reach is hit
/// and pushed back, and the objects where the sand lands are smashed. Optionally it also blocks damage to
/// the caster.
/// </summary>
public class GaaraSandShieldSpell : Spell
{
    /// <summary>
    /// Ids outside the game's own effect values, carried through RpcPlayEffect.
    /// </summary>
    private const int ShieldStartEffect = Fx.GaaraShieldCode;
    private const int ShieldWallEffect = Fx.GaaraShieldWallCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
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
            // Duration held to 2..600 seconds and radius to 1..10.
            float seconds = Mathf.Clamp(Cfg.SandShieldDuration.Value, 2f, 600f);
            float radius = Mathf.Clamp(Cfg.SandShieldRadius.Value, 1f, 10f);
            GaaraShieldRunner.Begin(this, casterPawn, NetworkcasterIdentity, seconds, radius);
            // x carries the seconds and y the radius for the client effect.
            RpcPlayEffect((SpellEffectType)ShieldStartEffect, casterPawn.transform.position, new Quaternion(seconds, radius, 0f, 0f));
            Plugin.Log.LogInfo($"Shield of Sand for {seconds:0}s.");
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Shield of Sand failed: " + e);
        }
    }

    /// <summary>Server only: one wall, seen by everyone, at where the blow landed.</summary>
    public void SvWall(Vector3 at, Vector3 dir)
    {
        // Only the flat direction is sent: x and z of dir in the Quaternion's x and y.
        RpcPlayEffect((SpellEffectType)ShieldWallEffect, at, new Quaternion(dir.x, dir.z, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        switch ((int)effectType)
        {
            case ShieldStartEffect:
            {
                // Each client finds the caster from the synced identity, since the effect position
                // alone does not say who.
                Pawn pawn = NetworkcasterIdentity != null
                    ? NetworkcasterIdentity.GetComponent<Pawn>()
                    : null;
                if (pawn != null)
                {
                    Fx.GaaraShield(pawn, rotation.x, rotation.y);
                }

                break;
            }
            case ShieldWallEffect:
            {
                Vector3 at = position;
                Vector3 dir = new Vector3(rotation.x, 0f, rotation.y);
                Fx.GaaraSandWall(at, dir, spellData != null ? spellData.impactEvent : default);
                break;
            }
            default:
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                break;
        }
    }
}

/// <summary>
/// Owns one shield on its own GameObject, so it outlives the pooled Spell. Host only: it scans for
/// monsters around the caster a few times a second and throws each one back, with a short per-monster
/// cooldown. Casting again while a shield is up extends it.
/// </summary>
internal class GaaraShieldRunner : MonoBehaviour
{
    private const string ShieldKey = "GaaraSandShield";

    private static readonly Dictionary<Pawn, GaaraShieldRunner> Active = new Dictionary<Pawn, GaaraShieldRunner>();

    private GaaraSandShieldSpell spell;
    private Pawn pawn;
    private NetworkIdentity casterId;
    private float until, radius, nextScan;
    private bool shielded;
    private int blocks;

    private readonly Dictionary<NpcBehaviour, float> cooldown = new Dictionary<NpcBehaviour, float>();

    public static void Begin(GaaraSandShieldSpell spell, Pawn pawn, NetworkIdentity casterId,
        float duration, float radius)
    {
        // Read once, host side, when casting.
        bool wantsCancel = Cfg.SandShieldBlocksDamage.Value;
        if (Active.TryGetValue(pawn, out GaaraShieldRunner live) && live != null)
        {
            live.until = Mathf.Max(live.until, Time.time + duration);
            live.radius = radius;
            live.spell = spell;
            if (wantsCancel)
            {
                // The shield is refreshed to the extended end, so it lasts as long as the runner.
                PlayerShield.Add(pawn, ShieldKey, live.until - Time.time);
                live.shielded = true;
            }

            return;
        }

        GaaraShieldRunner r = new GameObject("MOD_SandShield").AddComponent<GaaraShieldRunner>();
        r.spell = spell;
        r.pawn = pawn;
        r.casterId = casterId;
        r.until = Time.time + duration;
        r.radius = radius;
        if (wantsCancel)
        {
            PlayerShield.Add(pawn, ShieldKey, duration);
            r.shielded = true;
        }

        Active[pawn] = r;
    }

    private void Update()
    {
        // Host only: finds the monsters and throws them; the wall effect is sent to every client.
        if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
        {
            Destroy(gameObject);
            return;
        }

        if (Time.time < nextScan)
        {
            return;
        }

        // Scans run every 0.2 seconds at most, not every frame.
        nextScan = Time.time + 0.2f;
        try
        {
            Vector3 feet = pawn.transform.position;
            Vector3 chest = feet + Vector3.up * 0.9f
                * Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            // The search radius is 4 wider than the reach, since large monsters sit further off by
            // position than by bounds.
            foreach (NpcBehaviour npc in Combat.FindEnemies(chest, radius + 4f))
            {
                if (npc == null || npc.IsKilled)
                {
                    continue;
                }

                if (cooldown.TryGetValue(npc, out float until2) && Time.time < until2)
                {
                    continue;
                }

                // In reach: measured to the monster's bounds rather than to its position.
                Bounds b = Transmute.BoundsOf(npc.gameObject);
                float gap = Mathf.Sqrt(b.SqrDistance(chest));
                if (gap > radius + 0.3f)
                {
                    continue;
                }

                // Not through walls.
                if (Combat.BlockedByWall(chest, npc.CenterPosition, pawn.transform, npc.transform))
                {
                    continue;
                }

                // One hit per monster per second at most.
                cooldown[npc] = Time.time + 1f;
                Vector3 from = DomainHelpers.Flat(npc.CenterPosition - feet);
                Combat.HitNpc(npc, Mathf.Max(0, Cfg.SandShieldDamage.Value),
                    (from + Vector3.up * 0.35f).normalized, Mathf.Clamp(Cfg.SandShieldPushForce.Value, 0f, 500f), casterId);
                // The wall goes up between the caster and the monster, and smashes the objects around it.
                Vector3 wall = feet + from * Mathf.Clamp(gap * 0.5f + 0.5f, 0.8f, 1.6f);
                Combat.SmashObjects(casterId, wall + Vector3.up * 0.8f, 1f,
                    20, 6f, false);

                if (spell != null)
                {
                    spell.SvWall(wall, from);
                }

                blocks++;
            }

            // Prune killed and gone.
            if (cooldown.Count > 32)
            {
                List<NpcBehaviour> rm = new List<NpcBehaviour>();
                foreach (KeyValuePair<NpcBehaviour, float> kv in cooldown)
                {
                    if (kv.Key == null || Time.time > kv.Value + 5f)
                    {
                        rm.Add(kv.Key);
                    }
                }

                foreach (NpcBehaviour n in rm)
                {
                    cooldown.Remove(n);
                }
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning("Shield of Sand: " + e.Message);
        }
    }

    private void OnDestroy()
    {
        if (pawn != null && Active.TryGetValue(pawn, out GaaraShieldRunner live) && live == this)
        {
            Active.Remove(pawn);
        }

        // Only the server added the shield, so only the server removes it.
        if (shielded && pawn != null && NetworkServer.active)
        {
            PlayerShield.Remove(pawn, ShieldKey);
        }

        if (NetworkServer.active)
        {
            Plugin.Log.LogInfo($"Shield of Sand over ({blocks} block(s)).");
        }
    }
}
