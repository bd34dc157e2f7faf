using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Saw Devil Form: a timed power-up on the caster - a damage pulse
/// around them, reduced damage taken and, applied by the owning client only,
/// a speed boost.</summary>
public class DenjiFormSpell : EdwardKitSpell
{
    private const int FormEffect = Fx.DenjiFormCode;

    protected override string Label => "Saw Devil";

    protected override void Cast()
    {
        float seconds = Mathf.Clamp(Cfg.DenjiFormSeconds.Value, 1f, 120f);
        // The pulse runs on the server, and the damage guard is added here too. The speed boost is
        // applied only by the owning client in Show.
        new GameObject("MOD_DenjiForm").AddComponent<DenjiFormRunner>()
            .Init(casterPawn, NetworkcasterIdentity, seconds);
        // reduced damage taken for the duration of the form
        EdwardKitGuard.Add(casterPawn, "DenjiForm", seconds,
            Mathf.Clamp01(Cfg.DenjiFormDamageTaken.Value));
        // Packs caster netId, seconds, speed multiplier and pulse radius into x, y, z, w.
        Send(FormEffect, casterPawn.transform.position,
            new Quaternion(casterPawn.netId, seconds,
                Mathf.Clamp(Cfg.DenjiFormSpeed.Value, 1f, 2.5f),
                Mathf.Clamp(Cfg.DenjiFormRadius.Value, 0.5f, 8f)));
        Plugin.Log.LogInfo($"Saw Devil for {seconds:0}s.");
    }

    protected override bool Show(int code, Vector3 pos, Quaternion q)
    {
        if (code != FormEffect) return false;
        Fx.PlaySound(CastSound, pos);
        Pawn caster = CasterNamed(q.x);
        if (caster == null) return true;
        // A multiplier of 1 changes nothing, so the boost is applied only above 1.001.
        if (caster.isLocalPlayer && q.z > 1.001f)
            SpeedBoost.Apply(caster, "DenjiForm", q.z, q.y);
        new GameObject("MOD_DenjiFormFx").AddComponent<DenjiFormFx>()
            .Init(caster, q.y, q.w, Impact);
        return true;
    }
}

/// <summary>Server-side pulse: every 0.4 s, strikes everything but players in
/// a sphere around the caster. Dies with the caster, the round, or the clock.</summary>
internal class DenjiFormRunner : MonoBehaviour
{
    private Pawn pawn;
    private NetworkIdentity caster;
    private float until;
    private float next;

    // Die with the round instead of carrying over into the next one.
    public void Init(Pawn pawn, NetworkIdentity caster, float seconds)
    {
        // Unsubscribed in OnDestroy, so the static round events never keep a destroyed runner.
        this.pawn = pawn; this.caster = caster;
        until = Time.time + seconds;
        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }

    private void Kill()
    {
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time > until)
        {
            Destroy(gameObject); return;
        }
        if (Time.time < next) return;
        // Pulses every 0.4 s. next starts at 0, so the first pulse lands on the first Update.
        next = Time.time + 0.4f;

        // Centered 1 m above the caster's feet.
        Vector3 center = pawn.transform.position + Vector3.up * 1f;
        float radius = Mathf.Clamp(Cfg.DenjiFormRadius.Value, 0.5f, 8f);
        foreach (Combat.Victim v in Combat.GatherSphere(
                     caster, center, radius, Combat.BreakValuables))
        {
            // Players are never struck, and their damage below is also 0.
            if (v.Player != null) continue;
            Vector3 dir = EdwardKit.Flat(v.Point - center);
            if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
            // The knockback is flattened, with a slight upward lift.
            Combat.Strike(v, caster, (dir + Vector3.up * 0.2f).normalized,
                Mathf.Max(0, Cfg.DenjiFormEnemyDamage.Value), 0,
                Mathf.Max(0, Cfg.DenjiFormPropDamage.Value), 1.5f);
        }
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
    }
}
