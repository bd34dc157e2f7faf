namespace JujutsuWand;

using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

/// <summary>Obito's Izanagi: for a while, the caster's next death is undone.</summary>
public class ObitoIzanagiSpell : Spell
{
    private const int IzanagiBeginEffect = Fx.ObitoIzanagiCode;
    private const int IzanagiSavedEffect = Fx.ObitoIzanagiSavedCode;
    private const int IzanagiEndEffect = Fx.ObitoIzanagiEndCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;

        try
        {
            // Out-of-range config is pinned, so 1 gives 5s and 7200 gives 3600s.
            float seconds = Mathf.Clamp(Cfg.ObitoIzanagiSeconds.Value, 5f, 3600f);
            bool renewed = ObitoIzanagiRunner.Begin(this, casterPawn, seconds);
            RpcPlayEffect(
                (SpellEffectType)IzanagiBeginEffect,
                casterPawn.transform.position,
                new Quaternion((float)casterPawn.netId, seconds, 0f, 0f));
            Plugin.Log.LogInfo(renewed
                ? $"Izanagi: a death will be undone for the next {seconds:0}s."
                : $"Izanagi: renewed for {seconds:0}s.");
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Izanagi failed: " + e);
        }
    }

    /// <summary>Server: a death was undone — the reversal's finish.</summary>
    public void SvSaved(uint pawnId, Vector3 deathAt, Vector3 backTo)
    {
        RpcPlayEffect(
            (SpellEffectType)IzanagiSavedEffect,
            deathAt, new Quaternion((float)pawnId, backTo.x, backTo.y, backTo.z));
    }

    /// <summary>Server: the seconds are up (or you left) without anything happening.</summary>
    public void SvEnd(uint pawnId)
    {
        RpcPlayEffect(
            (SpellEffectType)IzanagiEndEffect,
            Vector3.zero, new Quaternion((float)pawnId, 0f, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        switch ((int)effectType)
        {
            case IzanagiBeginEffect:
            {
                Pawn who = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (who != null)
                {
                    Fx.ObitoIzanagi(who, rotation.y,
                        spellData != null ? spellData.castEvent : new FMODUnity.EventReference());
                }
                return;
            }
            case IzanagiSavedEffect:
            {
                Fx.ObitoIzanagiSaved((uint)Mathf.RoundToInt(rotation.x), position,
                    new Vector3(rotation.y, rotation.z, rotation.w),
                    spellData != null ? spellData.customEvent : new FMODUnity.EventReference());
                return;
            }
            case IzanagiEndEffect:
            {
                Fx.ObitoIzanagiEnd((uint)Mathf.RoundToInt(rotation.x));
                return;
            }
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>
/// Server: watches over the caster for the seconds. A death caught on its way in (a kill
/// request, or the hurtbox holding at one hit under its death lock) is undone: the pawn
/// is revived to full health and sent back along the path it walked.
/// A death that runs its course anyway ends the watch.
/// </summary>
internal class ObitoIzanagiRunner : MonoBehaviour
{
    private static readonly Dictionary<Pawn, ObitoIzanagiRunner> Active = new Dictionary<Pawn, ObitoIzanagiRunner>();
    private static bool hooked;

    private struct Sample
    {
        public float T;
        public Vector3 P;
    }

    private ObitoIzanagiSpell spell;
    private Pawn pawn;
    private uint pawnId;
    private PawnHurtbox hurtbox;
    private readonly List<Sample> samples = new List<Sample>();
    private float until;
    private bool locked;
    private bool saved;
    private bool ended;
    private Vector3 deathAt;
    private float heldAt = -1f;
    private float nextSample;

    /// <summary>
    /// Begins (or renews) Izanagi for this pawn, seconds from now. Returns false
    /// when one was already running and only had its time renewed.
    /// </summary>
    public static bool Begin(ObitoIzanagiSpell spell, Pawn pawn, float seconds)
    {
        Hook();
        // A watch still running, and not yet used on a death, is renewed in place rather than
        // doubled.
        if (Active.TryGetValue(pawn, out ObitoIzanagiRunner existing) && existing != null && !existing.ended && !existing.saved)
        {
            // Max means a renewal can lengthen the watch but never shorten it. For example, 50s
            // left plus a 30s cast still leaves 50s.
            existing.until = Mathf.Max(existing.until, Time.time + seconds);
            existing.spell = spell;
            return false;
        }

        ObitoIzanagiRunner runner = new GameObject("MOD_ObitoIzanagiRunner").AddComponent<ObitoIzanagiRunner>();
        runner.spell = spell;
        runner.pawn = pawn;
        runner.pawnId = pawn.netId;
        runner.hurtbox = pawn.Hurtbox;
        runner.until = Time.time + seconds;
        Active[pawn] = runner;
        try
        {
            if (runner.hurtbox != null)
            {
                // At most 250 locks are taken. locked records whether this runner added one, so
                // OnDestroy only removes its own.
                if (runner.hurtbox.DeathInvulnerableLocks < 250)
                {
                    runner.hurtbox.DeathInvulnerableLocks++;
                    runner.locked = true;
                }
                // The event is unsubscribed in OnDestroy, which stops a destroyed runner from
                // being called later.
                runner.hurtbox.DeathInvulnerableTriggeredEvent += runner.OnLockHeld;
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogWarning("Izanagi: couldn't watch over you: " + e.Message);
        }
        // The first sample is taken at once, so a rewind always has at least one place to go back
        // to.
        runner.Record();
        return true;
    }

    /// <summary>Hooks round start and round end, once.</summary>
    private static void Hook()
    {
        if (hooked) return;
        hooked = true;
        RoundEvents.Started += EndAll;
        RoundEvents.Ended += EndAll;
    }

    /// <summary>Every Izanagi coming back now (a new round started or ended).</summary>
    private static void EndAll()
    {
        List<ObitoIzanagiRunner> all = new List<ObitoIzanagiRunner>(Active.Values); // End() edits the roster
        foreach (ObitoIzanagiRunner runner in all)
        {
            if (runner != null) runner.End("the round changed");
        }
    }

    /// <summary>
    /// Patch target: a kill request for any pawn this mod runs an Izanagi over.
    /// Returns true when the death was caught — the caller must then stay out of the way.
    /// </summary>
    public static bool CatchKill(PawnHurtbox hurtbox)
    {
        if (hurtbox == null) return false;
        Pawn pawn = hurtbox.GetComponentInParent<Pawn>();
        if (pawn == null || pawn.IsDead) return false;
        if (!Active.TryGetValue(pawn, out ObitoIzanagiRunner runner) || runner == null || runner.ended) return false;
        // Outside a playing round, kills are not caught.
        if (GameManager.Instance == null || !GameManager.Instance.RoundPlaying) return false;

        // A pawn under the complete shield is left to that shield.
        if (PlayerShield.Protects(pawn)) return false;

        runner.Save();
        return true;
    }

    /// <summary>Izanagi runs over this pawn and has not caught a death yet.</summary>
    public static bool Watching(Pawn pawn) =>
        pawn != null && Active.TryGetValue(pawn, out ObitoIzanagiRunner r) && r != null && !r.ended && !r.saved;

    /// <summary>Izanagi has first claim on this pawn's death: watching, or a caught death awaits its rewind.</summary>
    public static bool Pending(Pawn pawn) =>
        pawn != null && Active.TryGetValue(pawn, out ObitoIzanagiRunner r) && r != null && !r.ended;

    /// <summary>The pin noticed a death hold: a death is in progress (server side).</summary>
    private void OnLockHeld()
    {
        try
        {
            // Only a real hold counts when we still own the pin (a shield or
            // another lock over it isn't a held death).
            if (hurtbox != null && hurtbox.DeathInvulnerableLocks > (locked ? 1 : 0)) return;
            if (hurtbox != null && hurtbox.Health > 1) return; // the shield won: a graceful save
        }
        catch (System.Exception) { }
        // Only the first notice is kept. Update judges it on a later frame, once health has
        // settled.
        if (heldAt < 0f) heldAt = Time.time;
    }

    private void Save()
    {
        if (ended || saved) return;
        saved = true;
        deathAt = pawn != null ? pawn.transform.position : Vector3.zero;
        Plugin.Log.LogInfo("Izanagi: a death was undone.");
    }

    /// <summary>Notes where the pawn is now, keeping a few seconds more than the rewind reaches (server).</summary>
    private void Record()
    {
        if (pawn == null) return;
        // Samples are taken every 0.2s. With a 5s rewind, 8s are kept, which is about 40 samples.
        nextSample = Time.time + 0.2f;
        samples.Add(new Sample { T = Time.time, P = pawn.transform.position });
        float keep = Mathf.Clamp(Cfg.ObitoIzanagiRewindSeconds.Value, 0.5f, 30f) + 3f;
        // At least two samples always stay, so PlaceAgo still has a trail after a long stall.
        while (samples.Count > 2 && Time.time - samples[0].T > keep)
        {
            samples.RemoveAt(0);
        }
    }

    private Vector3 PlaceAgo(float seconds)
    {
        float then = Time.time - seconds;
        // The result is the newest sample taken at or before the wanted moment. If every sample is
        // newer, the oldest is used.
        Vector3 best = samples.Count > 0 ? samples[0].P : (pawn != null ? pawn.transform.position : Vector3.zero);
        foreach (Sample s in samples)
        {
            if (s.T > then) break;
            best = s.P;
        }
        return best;
    }

    private void Update()
    {
        if (ended) return;
        if (!NetworkServer.active) { ended = true; Destroy(gameObject); return; }

        if (pawn == null || hurtbox == null) { End("you left"); return; }

        // The strict comparison puts the check at least one frame after the hold.
        if (heldAt >= 0f && Time.time > heldAt) // a moment after the hold was noticed
        {
            heldAt = -1f;
            bool won = false;
            try { won = !pawn.IsDead && hurtbox.Health > 1; }
            catch (System.Exception) { }
            if (won) Plugin.Log.LogInfo("Izanagi: something else saved you; Izanagi keeps watching.");
            else Save();
        }
        // A caught death is handled before the IsDead check, so a dying pawn is revived rather
        // than let go.
        if (saved) { Rewind(); return; }

        if (pawn.IsDead) { End("you fell anyway"); return; } // the death ran its course elsewhere
        if (Time.time >= nextSample) Record();
        if (Time.time >= until) End("time's up");
    }

    /// <summary>The rewind itself: full health, the place the steps trace, the reversal's sight.</summary>
    private void Rewind()
    {
        // ended is set first, so End cannot also send the plain end effect.
        ended = true;
        try
        {
            float back = Mathf.Clamp(Cfg.ObitoIzanagiRewindSeconds.Value, 0.5f, 30f);
            // Starting half a metre up lets the ground search find the floor under the traced
            // spot.
            Vector3 place = Combat.GroundBelow(PlaceAgo(back) + Vector3.up * 0.5f, pawn.transform, 3f);
            // Revive only applies to a dead pawn. Full health is then set in either case.
            if (pawn.IsDead) hurtbox.SvDoRevive();
            hurtbox.SvSetHealth(hurtbox.MaxHealth);
            SakuraHeal.Flash(pawn); // the revival's flash
            pawn.SvTeleport(place, false, false);
            if (spell != null) spell.SvSaved(pawnId, deathAt, place);
            Plugin.Log.LogInfo($"Izanagi: healed and sent back {Vector3.Distance(deathAt, place):0.#}m along your steps.");
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Izanagi failed: " + e);
        }
        // Destroy runs even after a failure, so the runner never lingers.
        Destroy(gameObject);
    }

    /// <summary>The seconds are over without a death caught (or you fell anyway): let go.</summary>
    private void End(string why)
    {
        if (ended) return;
        ended = true;
        try
        {
            if (spell != null) spell.SvEnd(pawnId);
        }
        catch (System.Exception) { }
        Plugin.Log.LogInfo($"Izanagi over ({why}).");
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        if (pawn != null && Active.TryGetValue(pawn, out ObitoIzanagiRunner runner) && runner == this)
        {
            Active.Remove(pawn);
        }
        try
        {
            if (hurtbox != null)
            {
                hurtbox.DeathInvulnerableTriggeredEvent -= OnLockHeld;
                // Only the lock this runner added is released, and the count never goes below 0.
                if (locked && NetworkServer.active && hurtbox.DeathInvulnerableLocks > 0)
                {
                    hurtbox.DeathInvulnerableLocks--;
                }
            }
        }
        catch (System.Exception) { }
    }
}

/// <summary>
/// Every SvDoKill on the server passes here, at the lowest priority: a kill that
/// Izanagi catches does not run.
/// </summary>
[HarmonyLib.HarmonyPatch(typeof(PawnHurtbox), nameof(PawnHurtbox.SvDoKill))]
internal static class ObitoIzanagiKillPatch
{
    /// <summary>
    /// Running last lets other prefixes decide first. __runOriginal is false when one of them has
    /// already cancelled the kill.
    /// </summary>
    [HarmonyLib.HarmonyPriority(HarmonyLib.Priority.Last)]
    private static bool Prefix(PawnHurtbox __instance, bool __runOriginal)
    {
        try
        {
            if (!__runOriginal || !Mirror.NetworkServer.active) return true;
            // A kill of everyone is let through untouched.
            if (PlayerShieldKillPatch.KillingEveryone) return true;
            // Returning false skips SvDoKill, so a caught kill never runs.
            return !ObitoIzanagiRunner.CatchKill(__instance);
        }
        catch (System.Exception) { return true; }
    }
}
