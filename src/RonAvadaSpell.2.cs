/*
 * Instant spell that, on the server, aims from the caster's view, kills the first player,
 * unprotected monster or breakable prop found, and broadcasts a custom effect. OnSpellActivate
 * does the hit work and calls RpcPlayEffect. The RPC handler catches the custom effect type and
 * draws the beam. The wand tip and a hit flag ride inside the Quaternion argument.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Harry-Potter side — Avada Kedavra: kills instantly — monsters, players and
/// breakable props. Jesters, the round's Ghost and monsters a player steers can't be harmed.
/// </summary>
public class RonAvadaSpell : Spell
{
    /// <summary>
    /// Effect id the RPC handler below checks to route to the beam instead of the base handling.
    /// </summary>
    private const SpellEffectType AvadaEffect = (SpellEffectType)Fx.AvadaCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null)
        {
            // Fills missing spell data before base.Awake runs.
            spellData = SpellDataStore.Get(this);
        }

        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // Non-server peers and casts without a pawn stop after base activation, so the hit and RPC
        // happen only on the server.
        if (!Mirror.NetworkServer.active || casterPawn == null)
        {
            return;
        }

        try
        {
            Vector3 aimOrigin = casterPawn.LookOrigin;
            Vector3 aimDir = casterPawn.AimDirection;
            // A near-zero aim vector can't be normalized usefully, so the pawn's facing is used.
            if (aimDir.sqrMagnitude < 0.0001f)
            {
                aimDir = casterPawn.transform.forward;
            }
            aimDir.Normalize();

            // Range is at least 5, e.g. a configured 3 becomes 5.
            Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, aimOrigin, aimDir,
                Mathf.Max(5f, Cfg.AvadaRange.Value), 0.8f);

            bool killed = false;
            // A protected monster fails its branch and falls through to the prop check.
            if (hit.Player != null)
            {
                Combat.KillPlayer(hit.Player, NetworkcasterIdentity, aimDir);
                killed = true;
            }
            else if (hit.Npc != null && !Combat.IsProtectedNpc(hit.Npc))
            {
                // Instakill.
                hit.Npc.SvKill(false, NetworkcasterIdentity);
                killed = true;
            }
            else if (hit.Obstacle != null)
            {
                NetworkPhysicsPropDestroy prop = hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>();
                if (Combat.IsBreakable(prop, Combat.BreakValuables))
                {
                    Combat.DamageProp(prop, 100000, aimDir * 4f, NetworkcasterIdentity);
                    killed = true;
                }
            }

            NetworkPuppetWandProp wandProp = GetComponent<NetworkPuppetWandProp>();
            // Uses the wand tip when present, else the aim origin.
            Vector3 tip = wandProp != null && wandProp.VFXTip != null ? wandProp.VFXTip.position : aimOrigin;
            RpcPlayEffect(AvadaEffect, hit.Point,
                new Quaternion(tip.x, tip.y, tip.z, killed ? 1f : 0f));
            Plugin.Log.LogInfo(killed ? "Avada Kedavra hit its target." : "Avada Kedavra missed.");
        }
        catch (System.Exception e)
        {
            // Errors are logged, not rethrown.
            Plugin.Log.LogError("Avada Kedavra failed: " + e);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == AvadaEffect)
        {
            // Unpacks the tip and reads w above 0.5 as a kill, matching the 1 or 0 sent.
            Fx.AvadaBeam(new Vector3(rotation.x, rotation.y, rotation.z), position, rotation.w > 0.5f);
            Fx.PlaySound(spellData != null ? spellData.impactEvent : default, position);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
