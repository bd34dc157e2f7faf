/*
 * Runs timed area strikes on the server and packs spell settings into one effect message for the
 * client-side visuals of two buffs. TengenBeadsRunner gets a caster and a list of spots in Init,
 * waits 0.9 seconds, then strikes every breakable target in a sphere around each spot and holds
 * the monsters it hits. After that single strike it destroys itself, and a round start or end
 * destroys it earlier. Each spell class packs its settings into one Send in Cast, and Show unpacks
 * them. Show applies hide and speed only to the local caster and spawns the visual effect.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// ====================== Pearl Shield ========================================

// Runs on the server. After a short wait it hits everything breakable around
// each spot, and holds the monsters it hits in place for a while.
internal class TengenBeadsRunner : MonoBehaviour
{
    private NetworkIdentity caster;
    private List<Vector3> spots;
    /// <summary>
    /// Time.time at which the strike fires, set 0.9 s after Init.
    /// </summary>
    private float at;

    public void Init(NetworkIdentity caster, List<Vector3> spots)
    {
        this.caster = caster;
        this.spots = spots;
        at = Time.time + 0.9f;
        // A round starting or ending destroys the runner, so a pending strike is dropped;
        // OnDestroy removes both handlers again.
        RoundEvents.Started += Stop;
        RoundEvents.Ended += Stop;
    }

    private void Stop()
    {
        // The Unity null check skips Destroy once this component has already been destroyed.
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        // Off the server the runner removes itself without striking.
        if (!NetworkServer.active) { Destroy(gameObject); return; }

        if (Time.time < at) return;

        float radius = Mathf.Clamp(Cfg.TengenBeadsRadius.Value, 0.3f, 6f);
        float stun = Mathf.Clamp(Cfg.TengenBeadsStunSeconds.Value, 0f, 20f);
        // Spots can overlap, so each monster is recorded here and struck only once across all
        // spots. Victims without an Npc are not recorded and can be struck from each spot that
        // reaches them.
        var hit = new HashSet<NpcBehaviour>();

        foreach (var spot in spots)
        {

            foreach (var victim in Combat.GatherSphere(caster, spot + Vector3.up * 0.4f, radius, Combat.BreakValuables))
            {
                if (victim.Npc != null && !hit.Add(victim.Npc)) continue;

                // The push points from the spot to the victim, tilted up by one unit before
                // normalizing; player damage is passed as zero and force as 4.
                Combat.Strike(victim, caster, (victim.Point - spot + Vector3.up).normalized,
                    Mathf.Max(0, Cfg.TengenBeadsEnemyDamage.Value), 0,
                    Mathf.Max(0, Cfg.TengenBeadsPropDamage.Value), 4f);

                // A stun of zero, dead monsters and protected monsters get no hold.
                if (victim.Npc != null && stun > 0f && !victim.Npc.IsKilled && !Combat.IsProtectedNpc(victim.Npc))
                    NpcHold.Add(victim.Npc, "TengenBeads", stun);
            }
        }

        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
    }
}


// ============================== Ninja Smoke ================================

public class TengenSmokeSpell : DemonSlayerSpell
{
    private const int SmokeEffect = Fx.TengenSmokeCode;

    protected override string Label => "Ninja Smoke";

    protected override void Cast()
    {
        // Two numbers share each of the z and w slots. The speed seconds keep
        // one decimal place, the speed itself two.
        float speed = Mathf.Round(Mathf.Clamp(Cfg.TengenSmokeSpeedSeconds.Value, 0f, 30f) * 10f);
        float mult = Mathf.Round(Mathf.Clamp(Cfg.TengenSmokeSpeed.Value, 1f, 4f) * 100f);
        // Worked example: speed seconds 5 and cloud 8 give z = 8 + 50 × 1000 = 50008; speed 1.5
        // and radius 6 give w = 6 + 150 × 100 = 15006. The clamps keep the cloud below 1000 and
        // the radius below 100, so the low part never reaches the packed part.
        Send(SmokeEffect, casterPawn.transform.position,
            new Quaternion(casterPawn.netId,
                           Mathf.Clamp(Cfg.TengenSmokeHideSeconds.Value, 0f, 60f),
                           Mathf.Clamp(Cfg.TengenSmokeCloudSeconds.Value, 0.5f, 60f) + speed * 1000f,
                           Mathf.Clamp(Cfg.TengenSmokeRadius.Value, 1f, 15f) + mult * 100f));
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != SmokeEffect) return false;

        var pawn = CasterNamed(data.x);

        // Reverses Cast: 50008 splits into 50 and 8, and 15006 into 150 and 6. The divisions by 10
        // and 100 below turn them back into 5 seconds and a 1.5 multiplier.
        float speedSeconds = Mathf.Floor(data.z / 1000f);
        float cloudSeconds = data.z - speedSeconds * 1000f;
        float multiplier = Mathf.Floor(data.w / 100f);
        float radius = data.w - multiplier * 100f;

        // Hide and speed only affect the caster's own machine. The cloud below is spawned even
        // when the caster can't be found.
        if (pawn != null && pawn.isLocalPlayer)
        {
            if (data.y > 0f) LocalHide.Add(pawn, "TengenSmoke", data.y);
            SpeedBoost.Apply(pawn, "TengenSmoke", Mathf.Clamp(multiplier / 100f, 1f, 4f), Mathf.Clamp(speedSeconds / 10f, 0f, 30f));
        }

        var go = new GameObject("MOD_TengenSmokeFx");
        go.AddComponent<TengenSmokeFx>().Init(position, radius, cloudSeconds);
        Fx.PlaySound(CastSound, position);
        return true;
    }
}


// =========================== DJ Gives Score ================================

public class TengenScoreSpell : DemonSlayerSpell
{
    private const int ScoreEffect = Fx.TengenScoreCode;

    protected override string Label => "Musical Score";

    protected override void Cast()
    {
        float seconds = Mathf.Clamp(Cfg.TengenScoreSeconds.Value, 1f, 120f);
        // The guard is keyed TengenScore for the clamped seconds; y carries the same seconds and z
        // the clamped speed multiplier.
        DemonSlayerGuard.Add(casterPawn, "TengenScore", seconds, 0f, null);
        Send(ScoreEffect, casterPawn.transform.position,
            new Quaternion(casterPawn.netId, seconds, Mathf.Clamp(Cfg.TengenScoreSpeed.Value, 1f, 4f), 0f));
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != ScoreEffect) return false;

        var pawn = CasterNamed(data.x);
        // An unknown caster still counts as handled, but nothing is shown.
        if (pawn == null) return true;

        // Speed goes only to the caster's own machine, while the effect is attached to the pawn
        // wherever this runs.
        if (pawn.isLocalPlayer) SpeedBoost.Apply(pawn, "TengenScore", data.z, data.y);

        var go = new GameObject("MOD_TengenScoreFx");
        go.AddComponent<TengenScoreFx>().Init(pawn, data.y);
        Fx.PlaySound(CastSound, position);
        return true;
    }
}
