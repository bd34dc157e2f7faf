/*
 * Runs a timed Kamui trip on the server and shows it on every client through effect RPCs. A cast
 * with no trip running starts an ObitoKamuiRunner. The runner registers itself per pawn and puts
 * the complete shield on the caster under a key of its own. A cast while a trip runs ends it
 * instead. The runner also ends on timeout, on the pawn's death or loss, or on a round change, and
 * each end sends the end effect. Clients hide the pawn locally on the begin effect and show it
 * again on the end effect.
 */
namespace JujutsuWand;

using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

/// <summary>Obito's Kamui: a timed trip out of sight under the complete shield; casting again comes back early.</summary>
public class ObitoKamuiSpell : Spell
{
    private const int KamuiBeginEffect = 10901;
    private const int KamuiEndEffect = 10902;

    public override bool IsInstantCast => true;

    private readonly FreeRecast free = new FreeRecast();

    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellDeactivate()
    {
        base.OnSpellDeactivate();
        free.Restore(this);
    }

    public override bool CanCast()
    {
        // While the caster already has a trip running, base.CanCast is skipped and only casting
        // state, cooldown and initialization decide, so the recast that comes back early is
        // accepted. For returns null for a null pawn, so a caster without a Pawn falls through to
        // the base check.
        if (NetworkServer.active &&
            NetworkcasterIdentity != null &&
            ObitoKamuiRunner.For(NetworkcasterIdentity.GetComponent<Pawn>()) != null)
        {
            return !isCasting && !IsOnCooldown && isInitialized;
        }
        return base.CanCast();
    }

    public override void OnSpellActivate()
    {
        free.Save(this);
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;

        try
        {
            ObitoKamuiRunner already = ObitoKamuiRunner.For(casterPawn);
            if (already != null)
            {
                // A cast during a running trip only ends it, calls Keep and returns, with no new
                // runner and no begin effect.
                already.End("ended early");
                free.Keep(this);
                return;
            }

            // Config is clamped to 1..600 seconds: a setting of 0 gives a 1 s trip, and 900 gives
            // 600 s.
            float seconds = Mathf.Clamp(Cfg.ObitoKamuiSeconds.Value, 1f, 600f);
            bool walkThrough = Cfg.ObitoKamuiWalkThrough.Value;
            ObitoKamuiRunner.Begin(this, casterPawn, seconds);
            // The quaternion carries data, not a rotation: x is the caster's netId, y the seconds,
            // and z the walk-through flag as 1 or 0.
            RpcPlayEffect(
                (SpellEffectType)KamuiBeginEffect,
                casterPawn.transform.position,
                new Quaternion((float)casterPawn.netId, seconds, walkThrough ? 1f : 0f, 0f));
            Plugin.Log.LogInfo($"Kamui for {seconds:0}s.");
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Kamui failed: " + e);
        }
    }

    /// <summary>Server: the trip is over.</summary>
    public void SvEnd(uint pawnId, Vector3 at)
    {
        RpcPlayEffect(
            (SpellEffectType)KamuiEndEffect,
            at, new Quaternion((float)pawnId, 0f, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        switch ((int)effectType)
        {
            case KamuiBeginEffect:
            {
                Pawn who = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (who != null)
                {
                    // z is read back as a flag with a 0.5 threshold, which recovers the 1 or 0
                    // sent by the server.
                    Fx.ObitoKamui(who, rotation.y, rotation.z > 0.5f,
                        spellData != null ? spellData.startEvent : new FMODUnity.EventReference());
                }
                // The invisible part: this client stops drawing you outright.
                LocalHide.Add(who, "ObitoKamui", rotation.y + 1f);
                return;
            }
            case KamuiEndEffect:
            {
                Fx.ObitoKamuiEnd((uint)Mathf.RoundToInt(rotation.x),
                    spellData != null ? spellData.startEvent : new FMODUnity.EventReference());
                // The hide is dropped here instead of waiting for its timeout, so an early return
                // shows the pawn at once.
                LocalHide.Remove(SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x)),
                    "ObitoKamui");
                return;
            }
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>
/// Server-side: holds the complete shield (PlayerShield) on the caster for the seconds,
/// and brings them back when time's up, when they fall, or when the round changes.
/// </summary>
internal class ObitoKamuiRunner : MonoBehaviour
{
    private static readonly Dictionary<Pawn, ObitoKamuiRunner> Active = new Dictionary<Pawn, ObitoKamuiRunner>();
    private static bool hooked;
    /// <summary>
    /// Incremented on every Begin, so each trip's shield key is unique, e.g. "ObitoKamui#42#3".
    /// Removing an old trip's key cannot lift a newer trip's shield.
    /// </summary>
    private static int serial;

    private ObitoKamuiSpell spell;
    private Pawn pawn;
    private uint pawnId;
    private string key;
    private float until;
    private bool ended;

    public static ObitoKamuiRunner For(Pawn pawn)
    {
        if (pawn != null && Active.TryGetValue(pawn, out ObitoKamuiRunner runner) && runner != null && !runner.ended)
        {
            return runner;
        }
        return null;
    }

    public static void Begin(ObitoKamuiSpell spell, Pawn pawn, float seconds)
    {
        Hook();
        // Begin does not check for an existing runner, and Active[pawn] overwrites one.
        // OnSpellActivate calls For first, so this only happens after the old runner has ended.
        ObitoKamuiRunner runner = new GameObject("MOD_ObitoKamuiRunner").AddComponent<ObitoKamuiRunner>();
        runner.spell = spell;
        runner.pawn = pawn;
        runner.pawnId = pawn.netId;
        runner.key = $"ObitoKamui#{pawn.netId}#{++serial}";
        runner.until = Time.time + seconds;
        Active[pawn] = runner;
        // The complete shield, for the length of the trip and a second more.
        PlayerShield.Add(pawn, runner.key, seconds + 1f);
    }

    /// <summary>Hooks round start and round end, once.</summary>
    private static void Hook()
    {
        if (hooked) return;
        hooked = true;
        RoundEvents.Started += EndAll;
        RoundEvents.Ended += EndAll;
    }

    /// <summary>Every Kamui coming back now (a new round started or ended).</summary>
    private static void EndAll()
    {
        List<ObitoKamuiRunner> all = new List<ObitoKamuiRunner>(Active.Values); // End() edits the roster
        foreach (ObitoKamuiRunner runner in all)
        {
            if (runner != null) runner.End("the round changed");
        }
    }

    private void Update()
    {
        if (ended) return;
        // Off the server the runner is destroyed without End, so no end effect goes out and
        // OnDestroy leaves the shield alone.
        if (!NetworkServer.active)
        {
            ended = true;
            Destroy(gameObject);
            return;
        }

        if (pawn == null || pawn.IsDead) { End("you fell"); return; }
        if (Time.time >= until) { End("time's up"); return; }
    }

    /// <summary>Bring them back (server): the reveal goes out, the shield ends.</summary>
    public void End(string why)
    {
        if (ended) return;
        ended = true;
        try
        {
            if (spell != null)
                spell.SvEnd(pawnId, pawn != null ? pawn.transform.position : Vector3.zero);
        }
        catch (System.Exception) { }
        Plugin.Log.LogInfo($"Kamui over ({why}).");
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Only an entry that still points at this runner is removed, so a newer runner registered
        // for the same pawn stays in Active.
        if (pawn != null && Active.TryGetValue(pawn, out ObitoKamuiRunner runner) && runner == this)
        {
            Active.Remove(pawn);
        }
        if (!NetworkServer.active || pawn == null) return;
        try { PlayerShield.Remove(pawn, key); }
        catch (System.Exception) { }
    }
}
