using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Sand Coffin: wraps a monster, a breakable object, or a player (when friendly fire is on) in a sand coffin
/// and squeezes it for a while.
///
/// A monster under the crosshair is preferred, then a player, then a breakable object. With nothing to wrap
/// the charge is given back.
/// </summary>
public class GaaraSandCoffinSpell : Spell
{
    /// <summary>
    /// Effect ids outside the game's own SpellEffectType values, carried through the shared
    /// RpcPlayEffect.
    /// </summary>
    private const int CoffinStartEffect = Fx.GaaraCoffinCode;
    private const int CoffinPumpEffect = Fx.GaaraCoffinSqueezeCode;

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
            PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
            NetworkIdentity casterId = NetworkcasterIdentity;

            // Range clamped to 3..100 whatever the config says.
            Combat.TargetHit hit = Combat.CastForTarget(casterId, netIdentity, origin, dir, Mathf.Clamp(Cfg.SandCoffinRange.Value, 3f, 100f), 1f);
            float seconds = Mathf.Clamp(Cfg.SandCoffinSeconds.Value, 1f, 60f);
            // Player-controlled monsters are left to the player branch, which needs friendly fire.
            if (hit.Npc != null && !hit.Npc.IsKilled && hit.Npc.netIdentity != null && !Combat.IsPlayerControlled(hit.Npc))
            {
                GaaraCoffinRunner r = GaaraCoffinRunner.ForNpc(this, hit.Npc, casterId, seconds);
                SvStart(r, hit.Npc.transform.position);
                Plugin.Log.LogInfo("Sand Coffin wrapped " + hit.Npc.name + ".");
                return;
            }

            if (hit.Player != null && Cfg.FriendlyFire.Value)
            {
                Pawn victim = hit.Player.GetComponentInParent<Pawn>();
                if (victim != null && !victim.IsDead && victim != casterPawn)
                {
                    GaaraCoffinRunner r = GaaraCoffinRunner.ForPlayer(this, victim, casterId, seconds);
                    SvStart(r, victim.transform.position);
                    Plugin.Log.LogInfo("Sand Coffin wrapped " + victim.PlayerName + ".");
                    return;
                }
            }

            NetworkPhysicsPropDestroy prop = hit.Obstacle != null
                ? hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>()
                : null;
            // Breakable is checked with the same rule the runner uses to tell that the object is
            // gone.
            if (prop != null && prop.netIdentity != null && Combat.IsBreakable(prop, Combat.BreakValuables))
            {
                GaaraCoffinRunner r = GaaraCoffinRunner.ForObject(this, prop, casterId);
                SvStart(r, prop.transform.position);
                Plugin.Log.LogInfo("Sand Coffin wrapped " + prop.name + ".");
                return;
            }

            // Nothing wrapped: one charge per cast at least is returned, never above MaxCharges.
            SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
            Plugin.Log.LogInfo("Sand Coffin: no monster or breakable object under the crosshair, charge returned.");
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Sand Coffin failed: " + e);
        }
    }

    private void SvStart(GaaraCoffinRunner r, Vector3 at)
    {
        // The Quaternion only carries four numbers to clients: x target net id, y seconds left, z
        // kind, w coffin id.
        RpcPlayEffect((SpellEffectType)CoffinStartEffect, at, new Quaternion(r.TargetId, r.Remaining, r.Kind, r.Id));
    }

    /// <summary>Server only, from the runner: one effect per squeeze so every client sees the pump.</summary>
    public void SvSqueeze(int coffinId, Vector3 at, bool final)
    {
        // x is the coffin id, y is 1 on the final squeeze and 0 otherwise; z and w are unused.
        RpcPlayEffect((SpellEffectType)CoffinPumpEffect, at, new Quaternion(coffinId, final ? 1f : 0f, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        switch ((int)effectType)
        {
            case CoffinStartEffect:
                // Ids travel as floats, so they are rounded back; a float holds whole numbers
                // exactly only up to 2^24.
                Fx.GaaraCoffin(Mathf.RoundToInt(rotation.w), (uint)Mathf.RoundToInt(rotation.x), position,
                    rotation.y, Mathf.RoundToInt(rotation.z));
                break;
            case CoffinPumpEffect:
            {
                int coffinId = Mathf.RoundToInt(rotation.x);
                Vector3 at = position;
                // Compared against 0.5 instead of tested for equality, to absorb float error.
                bool final = rotation.y > 0.5f;
                Fx.GaaraCoffinSqueeze(coffinId, at, final, spellData != null ? spellData.impactEvent : default);
                break;
            }
            default:
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                break;
        }
    }
}

/// <summary>
/// Owns one coffin's whole life on its own GameObject, so it outlives the pooled spell. Host only: it
/// squeezes the target at a fixed interval, deals the damage, and sends one effect per squeeze to every
/// client. Casting on a target that already has a coffin extends that coffin instead.
/// </summary>
internal class GaaraCoffinRunner : MonoBehaviour
{
    /// <summary>
    /// How long a coffin around a breakable object lasts.
    /// </summary>
    public const float ObjectCapSeconds = 30f;

    /// <summary>
    /// Keyed by target net id, so a second cast on the same target finds and extends the live
    /// coffin.
    /// </summary>
    private static readonly Dictionary<uint, GaaraCoffinRunner> ByTarget = new Dictionary<uint, GaaraCoffinRunner>();
    private static int nextId = 1;

    private GaaraSandCoffinSpell spell;
    private NetworkIdentity caster;
    private NpcBehaviour npc;
    private Pawn player;
    private NetworkPhysicsPropDestroy prop;
    private Rigidbody body;
    private string key;
    private float until, interval, next;
    private int squeezes;
    private bool done;

    public int Id { get; private set; }
    public uint TargetId { get; private set; }
    public int Kind { get; private set; }

    public float Remaining => Mathf.Max(0.1f, until - Time.time);

    private static GaaraCoffinRunner Wrap(GaaraSandCoffinSpell spell, NetworkIdentity caster, uint targetId,
        int kind, float seconds, Vector3 at)
    {
        // A coffin already finishing is not reused; a new one replaces it in the map.
        if (ByTarget.TryGetValue(targetId, out GaaraCoffinRunner live) && live != null && !live.done)
        {
            // Extending never shortens: until only moves later.
            live.until = Mathf.Max(live.until, Time.time + seconds);
            live.spell = spell;
            return live;
        }

        GaaraCoffinRunner r = new GameObject("MOD_SandCoffin").AddComponent<GaaraCoffinRunner>();
        r.spell = spell;
        r.caster = caster;
        r.Id = nextId++;
        // Ids wrap at one million so they stay well inside what a float carries exactly.
        if (nextId > 1000000)
        {
            nextId = 1;
        }

        r.TargetId = targetId;
        r.Kind = kind;
        r.key = "GaaraCoffin:" + r.Id;
        // Interval clamped to 0.2..10 seconds.
        r.interval = Mathf.Clamp(Cfg.SandCoffinCrushInterval.Value, 0.2f, 10f);
        r.until = Time.time + seconds;
        // The first squeeze comes early.
        r.next = Time.time + Mathf.Min(r.interval, 0.6f);
        r.lastPos = at;
        ByTarget[targetId] = r;
        return r;
    }

    public static GaaraCoffinRunner ForNpc(GaaraSandCoffinSpell spell, NpcBehaviour npc,
        NetworkIdentity caster, float seconds)
    {
        GaaraCoffinRunner r = Wrap(spell, caster, npc.netId, kind: 0, seconds, npc.CenterPosition);
        r.npc = npc;
        // The hold outlasts the coffin by half a second; OnDestroy releases it by key anyway.
        NpcHold.Add(npc, r.key, r.Remaining + 0.5f);
        return r;
    }

    public static GaaraCoffinRunner ForPlayer(GaaraSandCoffinSpell spell, Pawn victim,
        NetworkIdentity caster, float seconds)
    {
        // Kind: 0 monster, 1 object, 2 player, matching TargetGone.
        GaaraCoffinRunner r = Wrap(spell, caster, victim.netId, kind: 2, seconds,
            victim.transform.position + Vector3.up);
        r.player = victim;
        // Held in place for as long as the coffin lasts.
        GameParts.HoldInPlace(victim, r.Remaining);
        return r;
    }

    public static GaaraCoffinRunner ForObject(GaaraSandCoffinSpell spell, NetworkPhysicsPropDestroy prop,
        NetworkIdentity caster)
    {
        // Objects always get ObjectCapSeconds, not the configured coffin time.
        GaaraCoffinRunner r = Wrap(spell, caster, prop.netId, kind: 1, ObjectCapSeconds, prop.transform.position);
        r.prop = prop;
        r.body = prop.GetComponent<Rigidbody>();
        return r;
    }

    private Vector3 lastPos;

    /// <summary>
    /// Where the squeeze happens: the target's centre, or the last known one if it can no longer be read.
    /// </summary>
    private Vector3 Where()
    {
        try
        {
            if (npc != null)
            {
                lastPos = npc.CenterPosition;
            }
            else if (player != null)
            {
                lastPos = player.transform.position + Vector3.up;
            }
            else if (prop != null)
            {
                lastPos = Transmute.BoundsOf(prop.gameObject).center;
            }
        }
        catch (Exception)
        {
            // Keep the last position read.
        }

        return lastPos;
    }

    private bool TargetGone()
    {
        switch (Kind)
        {
            // Kind 1 falls to default: an object that stops being breakable also ends the coffin.
            case 0: return npc == null || npc.IsKilled;
            case 2: return player == null || player.IsDead;
            default: return prop == null || prop.isDestroyed || !Combat.IsBreakable(prop, Combat.BreakValuables);
        }
    }

    /// <summary>
    /// Keeps a wrapped object still: its velocities are zeroed every physics step while the coffin lasts.
    /// </summary>
    private void FixedUpdate()
    {
        // Kinematic bodies are skipped; their velocities are not driven by physics.
        if (body != null && !body.isKinematic && !done)
        {
            body.linearVelocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }
    }

    private void Update()
    {
        // Host only.
        if (!NetworkServer.active || spell == null)
        {
            Destroy(gameObject);
            return;
        }

        try
        {
            // Checked before the timeout, so a target lost on the last frame ends without a final
            // squeeze.
            if (TargetGone())
            {
                Finish(squeezed: false);
                return;
            }

            if (Time.time >= until)
            {
                Squeeze(final: true);
                Finish(squeezed: true);
                return;
            }

            if (Time.time >= next)
            {
                // Stepping from next rather than Time.time keeps the squeezes on a fixed beat
                // despite frame jitter.
                next += interval;
                Squeeze(final: false);
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Sand Coffin failed: " + e);
            Finish(squeezed: false);
        }
    }

    private void Squeeze(bool final)
    {
        Vector3 at = Where();
        squeezes++;

        if (npc != null && !npc.IsKilled)
        {
            Combat.HitNpc(npc, Mathf.Max(0, final ? Cfg.SandCoffinFinalDamage.Value : Cfg.SandCoffinCrushDamage.Value),
                Vector3.up, 0f, caster);

            // The final squeeze also smashes the objects right around the target. No knockback.
            if (final)
            {
                Combat.SmashObjects(caster, at, 1.6f, Mathf.Max(0, Cfg.SandCoffinPropDamage.Value), 4f);
            }
        }
        else if (player != null && !player.IsDead && Cfg.FriendlyFire.Value && player.Hurtbox != null)
        {
            // Only with friendly fire on; the final squeeze hits twice as hard.
            int each = Mathf.Max(0, Cfg.SandCoffinPlayerDamage.Value) * (final ? 2 : 1);
            if (each > 0)
            {
                Combat.HitPlayer(player.Hurtbox, each, 0f, Vector3.up, caster, false);
            }
        }
        else if (prop != null && !prop.isDestroyed)
        {
            Combat.DamageProp(prop, Mathf.Max(0, Cfg.SandCoffinPropDamage.Value) * (final ? 2 : 1),
                Vector3.zero, caster);
        }

        if (spell != null)
        {
            spell.SvSqueeze(Id, at, final);
        }
    }

    private void Finish(bool squeezed)
    {
        // Guards against a second call, such as an exception after a finish in the same frame.
        if (done)
        {
            return;
        }

        done = true;
        if (!squeezed && spell != null)
        {
            // Ended early: close the coffin on every client.
            spell.SvSqueeze(Id, Where(), final: true);
        }

        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // A replacing coffin may already own this target's entry; only our own entry is removed.
        if (ByTarget.TryGetValue(TargetId, out GaaraCoffinRunner live) && live == this)
        {
            ByTarget.Remove(TargetId);
        }

        if (npc != null)
        {
            NpcHold.Release(npc, key);
        }

        if (NetworkServer.active)
        {
            Plugin.Log.LogInfo($"Sand Coffin over ({squeezes} squeeze(s)).");
        }
    }
}
