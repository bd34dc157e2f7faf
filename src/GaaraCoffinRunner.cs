using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// --- Sand Coffin, server half. One coffin, one target, one class to unwind it: a
// monster, a player or a prop.

internal class GaaraCoffinRunner : MonoBehaviour
{
    /// <summary>
    /// Props always get this fixed length, not the configured seconds.
    /// </summary>
    public const float ObjectCapSeconds = 30f;

    private GaaraSandCoffinSpell spell;
    private NetworkIdentity caster;
    public int Id { get; private set; }
    public uint TargetId { get; private set; }
    /// <summary>
    /// 0 is a monster, 1 a prop, 2 a player. This is sent to clients as z.
    /// </summary>
    public int Kind { get; private set; }
    private YAPYAP.NpcBehaviour npc;
    private Pawn player;
    private NetworkPhysicsPropDestroy prop;
    private Rigidbody body;
    private string key;
    private float until, interval, next;
    private int squeezes;
    private bool done;

    private static int nextId = 1;
    /// <summary>
    /// One live coffin per target netId, shared by every spell instance.
    /// </summary>
    private static readonly Dictionary<uint, GaaraCoffinRunner> ByTarget = new Dictionary<uint, GaaraCoffinRunner>();

    private static GaaraCoffinRunner Wrap(GaaraSandCoffinSpell spell, NetworkIdentity caster,
        uint targetId, int kind, float seconds, Vector3 at)
    {
        // Re-casting refreshes the coffin already on that target instead of stacking a
        // second squeeze on top of it.
        if (ByTarget.TryGetValue(targetId, out GaaraCoffinRunner r) && r != null && !r.done)
        {
            // A refresh can only lengthen the coffin. It never shortens it, and keeps the original
            // caster and interval.
            r.until = Mathf.Max(r.until, Time.time + seconds);
            r.spell = spell;
            return r;
        }
        r = new GameObject("MOD_SandCoffin").AddComponent<GaaraCoffinRunner>();
        r.spell = spell; r.caster = caster;
        // Ids run from 1 to 1000000, then start again at 1.
        r.Id = nextId++;
        // The id travels as a float, so it wraps around long before it could lose precision.
        if (nextId > 1000000) nextId = 1;
        r.TargetId = targetId;
        r.Kind = kind;
        r.key = "GaaraCoffin:" + r.Id;
        r.interval = Mathf.Clamp(Cfg.SandCoffinCrushInterval.Value, 0.2f, 10f);
        r.until = Time.time + seconds;
        // Interval 2 makes the first squeeze land at 0.6 s. Interval 0.3 makes it land at 0.3 s.
        r.next = Time.time + Mathf.Min(r.interval, 0.6f); // first squeeze lands quickly
        r.lastPos = at;
        // Replaces any entry left by a finished runner.
        ByTarget[targetId] = r;
        return r;
    }

    public static GaaraCoffinRunner ForNpc(GaaraSandCoffinSpell spell, YAPYAP.NpcBehaviour npc,
        NetworkIdentity caster, float seconds)
    {
        GaaraCoffinRunner r = Wrap(spell, caster, npc.netId, 0, seconds, npc.CenterPosition);
        r.npc = npc;
        // +0.5: the hold outlasts the coffin a little.
        NpcHold.Add(npc, r.key, r.Remaining + 0.5f);
        return r;
    }

    public static GaaraCoffinRunner ForPlayer(GaaraSandCoffinSpell spell, Pawn victim,
        NetworkIdentity caster, float seconds)
    {
        GaaraCoffinRunner r = Wrap(spell, caster, victim.netId, 2, seconds,
            victim.transform.position + Vector3.up);
        r.player = victim;
        // Keep the player in place for as long as the coffin lasts.
        GameParts.HoldInPlace(victim, r.Remaining);
        return r;
    }

    public static GaaraCoffinRunner ForObject(GaaraSandCoffinSpell spell, NetworkPhysicsPropDestroy prop,
        NetworkIdentity caster)
    {
        GaaraCoffinRunner r = Wrap(spell, caster, prop.netId, 1, ObjectCapSeconds, prop.transform.position);
        r.prop = prop;
        r.body = prop.GetComponent<Rigidbody>();
        return r;
    }

    /// <summary>
    /// The 0.1 floor keeps holds and clients from ever getting zero or a negative time.
    /// </summary>
    public float Remaining => Mathf.Max(0.1f, until - Time.time);

    // The runner for a networked entity is not parented to it, so its own
    // transform would be stale the moment the entity moves away. Every branch
    // below still checks the object is alive on its own -- a stale position
    // while the target survives is a wrong spot, never a harm.
    private Vector3 lastPos;

    private Vector3 Where()
    {
        try
        {
            // If the target is gone or throws, the last known position is kept.
            if (npc != null) lastPos = npc.CenterPosition;
            else if (player != null) lastPos = player.transform.position + Vector3.up;
            else if (prop != null) lastPos = Transmute.BoundsOf(prop.gameObject).center;
        }
        catch (System.Exception) { }
        return lastPos;
    }

    private bool TargetGone()
    {
        // kind 0 monster, 1 prop, 2 player. A prop that stops being breakable counts as
        // gone.
        if (Kind == 0) return npc == null || npc.IsKilled;
        if (Kind == 2) return player == null || player.IsDead;
        return prop == null || prop.isDestroyed || !Combat.IsBreakable(prop, Combat.BreakValuables);
    }

    // Holds a wrapped prop still while it lasts: the squeeze, not the rolling, is the
    // whole point of this spell, and a rolling prop would leave its coffin behind.
    private void FixedUpdate()
    {
        // Kinematic bodies are left alone. Once done is set, the prop is free to move.
        if (body != null && !body.isKinematic && !done)
        {
            body.linearVelocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }
    }

    private void Update()
    {
        // Without a spell no effect can be sent, so the runner ends without Finish.
        if (!NetworkServer.active || spell == null) { Destroy(gameObject); return; }
        try
        {
            if (TargetGone()) { Finish(squeezed: false); return; }
            // Passes squeezed: true, so Finish sends no second closing effect.
            if (Time.time >= until) { Squeeze(final: true); Finish(squeezed: true); return; }
            if (Time.time >= next)
            {
                // With interval 1 and next 5.0, a frame at 5.3 sets next to 6.0, not 6.3. After a
                // long stall, it squeezes once per frame until it catches up.
                next += interval; // not "now +": a slow frame must not swallow a beat
                Squeeze(final: false);
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Sand Coffin failed: " + e);
            // An error still closes the coffin on the clients.
            Finish(squeezed: false);
        }
    }

    private void Squeeze(bool final)
    {
        Vector3 at = Where();
        squeezes++;
        if (npc != null && !npc.IsKilled)
        {
            Combat.HitNpc(npc,
                Mathf.Max(0, final ? Cfg.SandCoffinFinalDamage.Value : Cfg.SandCoffinCrushDamage.Value),
                Vector3.up, 0f, caster);
            // The final squeeze also smashes what is around it.
            if (final) Combat.SmashObjects(caster, at, 1.6f,
                Mathf.Max(0, Cfg.SandCoffinPropDamage.Value), 4f);
        }
        else if (player != null && !player.IsDead && Cfg.FriendlyFire.Value && player.Hurtbox != null)
        {
            // Doubled on the final squeeze. Friendly fire is checked again on every squeeze.
            int dmg = Mathf.Max(0, Cfg.SandCoffinPlayerDamage.Value) * (final ? 2 : 1);
            if (dmg > 0) Combat.HitPlayer(player.Hurtbox, dmg, 0f, Vector3.up, caster);
        }
        else if (prop != null && !prop.isDestroyed)
        {
            Combat.DamageProp(prop,
                Mathf.Max(0, Cfg.SandCoffinPropDamage.Value) * (final ? 2 : 1),
                Vector3.zero, caster);
        }
        // Clients get every squeeze, even when no damage was dealt.
        if (spell != null) spell.SvSqueeze(Id, at, final);
    }

    private void Finish(bool squeezed)
    {
        if (done) return;
        done = true;
        // The coffin ended without its last squeeze; tell the clients so the visual
        // closes too.
        if (!squeezed && spell != null) spell.SvSqueeze(Id, Where(), true);
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Only removes its own entry. A newer coffin may already hold that target.
        if (ByTarget.TryGetValue(TargetId, out GaaraCoffinRunner r) && r == this) ByTarget.Remove(TargetId);
        // The player's hold was timed, so only the monster hold needs releasing here.
        if (npc != null) NpcHold.Release(npc, key);
        if (NetworkServer.active)
            Plugin.Log.LogInfo($"Sand Coffin over ({squeezes} squeeze(s)).");
    }
}
