using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Slug Heal: covers every living player near the caster - the caster included -
/// with a shield for a while and regenerates their health. With nobody to cover the charge
/// goes back.</summary>
public class SakuraSlugHealSpell : Spell
{
    /// <summary>
    /// Custom effect codes. They must differ from every other effect code this spell handles.
    /// </summary>
    private const int CoverOn = Fx.SakuraSlugOnCode;
    private const int CoverOff = Fx.SakuraSlugOffCode;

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
            float r = Mathf.Clamp(Cfg.SlugHealRadius.Value, 1f, 100f);
            Vector3 at = casterPawn.transform.position;
            var players = new List<Pawn>();
            foreach (Pawn p in ShadowHelpers.Players())
            {
                if (p == null || p.IsDead || p.Hurtbox == null) continue;
                // The territory is a sphere around the casting spot, not a column.
                if ((p.transform.position - at).sqrMagnitude > r * r) continue;
                players.Add(p);
            }
            // With nobody in range, the charge is refunded, capped at MaxCharges.
            if (players.Count == 0)
            {
                SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                Plugin.Log.LogInfo("Slug Heal: nobody to cover, charge returned.");
                return;
            }
            SakuraSlugRunner.Begin(this, players,
                Mathf.Clamp(Cfg.SlugHealPerSecond.Value, 0.5f, 500f),
                Mathf.Clamp(Cfg.SlugHealMaxSeconds.Value, 2f, 120f));
            Plugin.Log.LogInfo($"Slug Heal: covering {players.Count} player(s).");
        }
        catch (Exception ex) { Plugin.Log.LogError("Slug Heal failed: " + ex); }
    }

    /// <summary>Tells every client that a player is now covered.</summary>
    public void SvCover(Pawn p, float maxSeconds)
    {
        // The netId goes in x (exact only up to 16,777,216), the duration in y.
        RpcPlayEffect((SpellEffectType)CoverOn, p.transform.position, new Quaternion(p.netId, maxSeconds, 0f, 0f));
    }

    public void SvUncover(uint netId, Vector3 at)
    {
        RpcPlayEffect((SpellEffectType)CoverOff, at, new Quaternion(netId, 0f, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        switch ((int)effectType)
        {
            case CoverOn:
            {
                Pawn p = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                // Without spellData, the default sound event is passed.
                if (p != null) Fx.SakuraSlugCover(p, rotation.y, spellData != null ? spellData.startEvent : default);
                break;
            }
            case CoverOff: Fx.SakuraSlugUncover((uint)Mathf.RoundToInt(rotation.x)); break;
            default: base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation); break;
        }
    }
}

/// <summary>Keeps Slug Heal going: heals covered players every quarter second and uncovers
/// them when time runs out, they die or they are whole - and everyone however it ends.
/// Covers counts the runners covering each player, so the cover effect ends with the last.</summary>
internal class SakuraSlugRunner : MonoBehaviour
{
    private const float Tick = 0.25f;          // 4 Hz heals
    private const float MinCover = 2f;         // seconds under it before full health may end it
    private static int nextId;
    private static int runners;
    /// <summary>
    /// Counts runners per player, so overlapping casts send one uncover effect when the last of
    /// them ends.
    /// </summary>
    private static readonly Dictionary<uint, int> Covers = new();  // player -> runners covering them

    private class Covered
    {
        public Pawn Pawn;
        public uint Id;
        public float Acc;
        public bool Flashed;
        public bool Done;
    }

    private SakuraSlugHealSpell spell;
    private string key;
    private readonly List<Covered> covered = new();
    private float start, until, perSecond, nextTick;
    private int healed;

    public static void Begin(SakuraSlugHealSpell spell, List<Pawn> players, float perSecond, float maxSeconds)
    {
        // With no runners alive, any counts left over are stale and are dropped.
        if (runners == 0) Covers.Clear();          // leftovers from a server restart
        runners++;
        var runner = new GameObject("MOD_SakuraSlugRunner").AddComponent<SakuraSlugRunner>();
        runner.spell = spell;
        // Each runner gets its own shield key, so overlapping casts remove only their own shields.
        runner.key = "SakuraSlug#" + (++nextId);
        runner.start = Time.time;
        runner.until = Time.time + maxSeconds;
        runner.perSecond = perSecond;
        runner.nextTick = Time.time + Tick;
        foreach (Pawn p in players)
        {
            // The shield outlasts the runner's time by a second, so it cannot lapse before the
            // timed uncover removes it.
            PlayerShield.Add(p, runner.key, maxSeconds + 1f);
            runner.covered.Add(new Covered { Pawn = p, Id = p.netId });
            Covers[p.netId] = (Covers.TryGetValue(p.netId, out var have) ? have : 0) + 1;
            spell.SvCover(p, maxSeconds);
        }
    }

    private void Update()
    {
        if (!NetworkServer.active) { Destroy(gameObject); return; }  // the heals are server-side
        if (Time.time < nextTick) return;
        nextTick += Tick;

        bool any = false;
        // Once time is up, everyone is uncovered on the same tick.
        bool timeUp = Time.time >= until;
        foreach (Covered c in covered)
        {
            if (c.Done) continue;
            try
            {
                if (c.Pawn == null || c.Pawn.IsDead || timeUp) { Uncover(c); continue; }
                if (!SakuraHeal.Full(c.Pawn))                // regeneration stops at whole
                {
                    c.Acc += perSecond * Tick;
                    int whole = Mathf.FloorToInt(c.Acc);
                    if (whole > 0)
                    {
                        c.Acc -= whole;
                        if (!c.Flashed) { c.Flashed = true; SakuraHeal.Flash(c.Pawn); }
                        healed += SakuraHeal.Quiet(c.Pawn, whole);
                    }
                }
                // Even a player who is already whole keeps the cover for at least MinCover
                // seconds.
                if (SakuraHeal.Full(c.Pawn) && Time.time - start >= MinCover) { Uncover(c); continue; }
                any = true;
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Slug Heal: " + ex.Message); Uncover(c); }
        }
        // The runner destroys itself once nobody is left covered.
        if (!any) Destroy(gameObject);
    }

    /// <summary>Hands one player back. Idempotent: being covered by two casts means the last
    /// runner out sends the uncover effect, not the first.</summary>
    private void Uncover(Covered c)
    {
        if (c.Done) return;
        c.Done = true;
        try
        {
            if (c.Pawn != null) PlayerShield.Remove(c.Pawn, key);
            // A missing count is treated as one, so the uncover effect is still sent.
            int left = (Covers.TryGetValue(c.Id, out var have) ? have : 1) - 1;
            if (left > 0) { Covers[c.Id] = left; return; }
            Covers.Remove(c.Id);
            if (spell != null)
                spell.SvUncover(c.Id, c.Pawn != null ? c.Pawn.transform.position : Vector3.zero);
        }
        catch (Exception) { }
    }

    private void OnDestroy()
    {
        // Whatever way the runner ends, nobody is left covered by it.
        if (NetworkServer.active) foreach (Covered c in covered) Uncover(c);
        // Kept from going below zero, because Begin clears Covers when the count is 0.
        runners = Mathf.Max(0, runners - 1);
        Plugin.Log.LogInfo($"Slug Heal over (healed {healed} in all).");
    }
}
