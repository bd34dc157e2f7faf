using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Chainsaw Man's signature spell: a chainsaw arm held out in front
/// of the caster for a few seconds, shredding whatever sits at its tip.</summary>
public class DenjiSawSpell : EdwardKitSpell
{
    private const int SawEffect = Fx.DenjiSawCode;

    protected override string Label => "Chainsaw";

    protected override void Cast()
    {
        float seconds = Mathf.Clamp(Cfg.DenjiSawSeconds.Value, 0.2f, 10f);
        // The shredding runs on the server for the whole duration.
        new GameObject("MOD_DenjiSaw").AddComponent<DenjiSawRunner>()
            .Init(casterPawn, NetworkcasterIdentity, seconds);
        // Packs caster netId, duration and reach into x, y, z; Show reads them back in that order.
        Send(SawEffect, casterPawn.transform.position,
            new Quaternion(casterPawn.netId, seconds,
                Mathf.Clamp(Cfg.DenjiSawReach.Value, 0.5f, 5f), 0f));
    }

    protected override bool Show(int code, Vector3 pos, Quaternion q)
    {
        if (code != SawEffect) return false;
        Fx.PlaySound(CastSound, pos);
        Pawn caster = CasterNamed(q.x);
        // A client that cannot resolve the caster still hears the sound but draws no arm.
        if (caster != null)
            new GameObject("MOD_DenjiSawFx").AddComponent<DenjiArmSawFx>()
                .Init(caster, q.y, q.z, Impact);
        return true;
    }
}

/// <summary>Server-side saw for one cast: every 0.2 s, strikes everything in
/// a small sphere at the aimed tip. Dies with the caster, the round, or the clock.</summary>
internal class DenjiSawRunner : MonoBehaviour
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
        // Guards against a round event arriving after Unity has already destroyed this runner.
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time > until)
        {
            Destroy(gameObject); return;
        }
        // next starts at 0, so the first strike lands on the first Update.
        if (Time.time < next) return;
        next = Time.time + 0.2f;

        PokeAim.Get(pawn, out Vector3 eye, out Vector3 dir);
        // Read every tick, so config changes apply mid-cast. The clamp matches the reach sent to
        // clients.
        float reach = Mathf.Clamp(Cfg.DenjiSawReach.Value, 0.5f, 5f);
        // stop the arm at the nearest wall/prop instead of reaching through it
        float lane = Combat.FreeDistance(eye, dir, reach, 0.2f, pawn.transform);
        // The tip goes 0.3 m past the free distance: reach 3 with a wall at 1.2 m puts it at 1.5
        // m, just into the wall.
        Vector3 tip = eye + dir * Mathf.Min(reach, lane + 0.3f);
        float radius = Mathf.Clamp(Cfg.DenjiSawRadius.Value, 0.3f, 4f);
        EdwardKit.Strike(Combat.GatherSphere(caster, tip, radius, Combat.BreakValuables),
            caster, dir,
            Mathf.Max(0, Cfg.DenjiSawEnemyDamage.Value),
            Mathf.Max(0, Cfg.DenjiSawPlayerDamage.Value),
            Mathf.Max(0, Cfg.DenjiSawPropDamage.Value), 1.5f);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
    }
}
