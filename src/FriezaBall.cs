using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace JujutsuWand;

// =====================================================================================
// FRIEZA — DEATH BALL
// =====================================================================================
// A slow ball that charges above the caster, flies along the aim and detonates at the
// end of its path. Everything it passes through on the way is crushed once, and
// anything in the blast range at the end gets caught too. The blast spares the caster.
//   - server:  the runner flies the ball, crushes what it touches, then blasts
//   - clients: draw the ball from the start effect and the explosion from the boom

public class FriezaBallSpell : FriezaKitSpell
{
    private const YAPYAP.SpellEffectType EfFriezaBall = (YAPYAP.SpellEffectType)Fx.FriezaBallCode;
    private const YAPYAP.SpellEffectType EfFriezaBallBoom = (YAPYAP.SpellEffectType)Fx.FriezaBallBoomCode;

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            PokeAim.Get(casterPawn, out Vector3 aim, out Vector3 dir);
            // Probes how much room there is above the caster's head.
            float up = Combat.HeadroomAbove(
                casterPawn.transform.position + Vector3.up * 1.8f, casterPawn.transform, 2.5f);
            // Charges 0.4 to 1.6 above head height. Headroom 2.5 puts it 3.4 above the feet, and
            // headroom 1.0 puts it 2.2 above.
            Vector3 origin = casterPawn.transform.position
                + Vector3.up * (1.8f + Mathf.Clamp(up - 0.6f, 0.4f, 1.6f));
            float range = Mathf.Clamp(Cfg.FriezaBallRange.Value, 3f, 100f);
            float free = FriezaKit.Reach(origin, dir, range, 0.8f, casterPawn.transform);
            Vector3 end = origin + dir * free;
            float speed = Mathf.Clamp(Cfg.FriezaBallSpeed.Value, 1f, 40f);
            // The 0.1 floor keeps the runner's division by travel non-zero. Free 20 at speed 10
            // takes 2 s.
            float travel = Mathf.Clamp(free / speed, 0.10f, 60f);
            float windup = Mathf.Clamp(Cfg.FriezaBallWindup.Value, 0f, 5f);
            float radius = Mathf.Clamp(Cfg.FriezaBallRadius.Value, 1f, 20f);

            new GameObject("MOD_FriezaBall").AddComponent<FriezaBallRunner>()
                .Init(this, NetworkcasterIdentity, origin, end, windup, travel, radius);
            // w packs radius×10 into the thousands, travel×10 into the units and windup/10 into
            // the fraction. Radius 6, travel 2.0 and windup 1.5 give 60020.15. The decode below
            // must mirror this.
            Send((int)EfFriezaBall, end,
                new Quaternion(origin.x, origin.y, origin.z,
                    Mathf.Floor(radius * 10f) * 1000f + Mathf.Round(travel * 10f) + windup * 0.1f));
        }
        catch (System.Exception e) { Plugin.Log.LogError("Death Ball failed: " + e); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == EfFriezaBall)
        {
            float packed = rotation.w;
            float radius = Mathf.Floor(packed / 1000f) / 10f, rest = packed - Mathf.Floor(packed / 1000f) * 1000f;
            float travel = Mathf.Floor(rest) / 10f;
            float windup = (rest - Mathf.Floor(rest)) * 10f;
            Fx.FriezaBall(new Vector3(rotation.x, rotation.y, rotation.z), position, windup, travel, radius);
            Fx.PlaySound(spellData != null ? spellData.startEvent : default, position);
            return;
        }
        // The end of the ball: the detonation, sent on its own so it lands the instant
        // the server's blast does.
        if (effectType == EfFriezaBallBoom) { PlayImpact(position); return; }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }

    internal void Boom(Vector3 at)
    {
        if (this == null) return;
        // Failures are swallowed, so the runner still reaches its Destroy after the blast.
        try { Send((int)EfFriezaBallBoom, at, Quaternion.identity); }
        catch (System.Exception) { }
    }
}

internal class FriezaBallRunner : MonoBehaviour
{
    private FriezaBallSpell spell;
    private Mirror.NetworkIdentity caster;
    private Vector3 start, end;
    private float windup, travel, radius;
    private float t, nextCrush;
    /// <summary>
    /// Keys already hit. Each victim is crushed at most once per ball.
    /// </summary>
    private readonly HashSet<Object> crushed = new HashSet<Object>();

    public void Init(FriezaBallSpell spell, Mirror.NetworkIdentity caster,
        Vector3 start, Vector3 end, float windup, float travel, float radius)
    {
        this.spell = spell; this.caster = caster;
        this.start = start; this.end = end;
        this.windup = windup; this.travel = travel; this.radius = radius;
        RoundEvents.Started += Stop; RoundEvents.Ended += Stop;
    }

    private void Stop()
    {
        if (this == null) return;
        Destroy(gameObject);
    }

    private void Update()
    {
        if (!NetworkServer.active) { Destroy(gameObject); return; }
        t += Time.deltaTime;
        if (t < windup) return;

        // Counts from the end of the windup. The ball sits at start until then.
        float k = Mathf.Clamp01((t - windup) / travel);
        Vector3 at = Vector3.Lerp(start, end, k);

        // Crushes everything it passes through on the way, once each, at half the enemy
        // and player damage of the blast.
        if (Time.time >= nextCrush)
        {
            // Gathers about every 0.15 s, not every frame.
            nextCrush = Time.time + 0.15f;
            // Integer halving: 25 becomes 12.
            int enemy = Mathf.Max(0, Cfg.FriezaBallEnemyDamage.Value) / 2;
            foreach (Combat.Victim v in Combat.GatherSphere(caster, at, 1.6f, Combat.BreakValuables))
                if (crushed.Add(v.Key))
                {
                    // Pushes along the flight line, tilted slightly up.
                    Vector3 dir = (end - start).normalized + Vector3.up * 0.2f;
                    if (v.Npc != null) FriezaKit.HitFresh(v.Npc, enemy, dir, 10f, true, caster);
                    else Combat.Strike(v, caster, dir, enemy, Mathf.Max(0, Cfg.FriezaBallPlayerDamage.Value) / 2,
                        Mathf.Max(0, Cfg.FriezaBallPropDamage.Value), 10f);
                }
        }

        // The final frame still runs the crush check above before the blast.
        if (k >= 1f)
        {
            int hit = FriezaKit.Blast(caster, end, radius,
                Mathf.Max(0, Cfg.FriezaBallEnemyDamage.Value),
                Mathf.Max(0, Cfg.FriezaBallPlayerDamage.Value),
                Mathf.Max(0, Cfg.FriezaBallPropDamage.Value),
                25f, 0.5f, true);
            // The boom is sent only after the server's blast has been applied.
            if (spell != null) spell.Boom(end);
            Plugin.Log.LogInfo($"Death Ball exploded, hitting {hit} thing(s).");
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop;
    }
}
