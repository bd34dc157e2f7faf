/*
 * Channels a damaging beam. On the server, OnSpellActivate clamps duration and range, holds the
 * caster in place for that duration and spawns a HyperBeamRunner. It also sends one effect RPC
 * with duration and range in the quaternion's x and y. The runner re-reads the caster's aim every
 * 0.1 s and applies one damage tick along it, so the beam follows the caster's view. Clients only
 * run the RPC override, which resolves the caster's Pawn and hands it with those two values to
 * Fx.HyperBeam.
 */
using Mirror;
using UnityEngine;
using YAPYAP;
using YAPYAP.Npc;
using YAPYAP.Npc.Jester;

namespace JujutsuWand;

/// <summary>
/// Pokémon — Hyper Beam: channels a beam from the wand for a few seconds, dealing
/// continuous damage to monsters, players and breakables in its path and holding the
/// caster still while it fires.
/// </summary>
public class PokeHyperBeamSpell : Spell
{
    private const SpellEffectType HyperBeamEffect = (SpellEffectType)Fx.HyperBeamCode;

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
        if (!Mirror.NetworkServer.active || casterPawn == null)
        {
            return;
        }

        try
        {
            // Duration is held to 0.5–10 s and range to at least 5 m. The same clamped values go
            // to the hold, the runner and the RPC, so all three agree.
            float duration = Mathf.Clamp(Cfg.HyperBeamDuration.Value, 0.5f, 10f);
            float range = Mathf.Max(5f, Cfg.HyperBeamRange.Value);
            GameParts.HoldInPlace(casterPawn, duration);

            GameObject helperGo = new GameObject("MOD_HyperBeamRunner");
            HyperBeamRunner runner = helperGo.AddComponent<HyperBeamRunner>();
            runner.Init(casterPawn, NetworkcasterIdentity, netIdentity, duration, range);

            RpcPlayEffect(HyperBeamEffect, casterPawn.transform.position,
                new Quaternion(duration, range, 0f, 0f));
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Hyper Beam failed: " + e);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == HyperBeamEffect)
        {
            // The pawn is null when the caster identity is missing and is passed on as is.
            Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            Fx.HyperBeam(this, pawn, rotation.x, rotation.y);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>
/// Sustains a Hyper Beam until its duration runs out or the caster dies. Damage is
/// dealt as a sequence of small continuous ticks along the beam line, computed from
/// the caster's live aim so the beam tracks their camera.
/// </summary>
internal class HyperBeamRunner : MonoBehaviour
{
    private const float Tick = 0.1f;

    private Pawn caster;
    private NetworkIdentity casterId;
    private NetworkIdentity wandId;
    private float duration;
    private float range;
    private float t;
    private float nextTick;
    /// <summary>
    /// Ticks that hit each kind of target, counted only for the summary log when the beam ends.
    /// </summary>
    private int monsterTicks, playerTicks, propTicks;

    public void Init(Pawn caster, NetworkIdentity casterId, NetworkIdentity wandId, float duration, float range)
    {
        this.caster = caster;
        this.casterId = casterId;
        this.wandId = wandId;
        this.duration = duration;
        this.range = range;
    }

    /// <summary>Per-second value to the per-tick value (rounded to at least 1).</summary>
    private static int PerTick(int perSecond) => perSecond > 0 ? Mathf.Max(1, Mathf.RoundToInt(perSecond * Tick)) : 0;

    private void Update()
    {
        t += Time.deltaTime;
        // The beam stops once the server is inactive, the caster is gone or dead, or the
        // accumulated frame time passes the duration. Every such exit writes the summary log.
        bool alive = caster != null && !caster.IsDead;
        if (!NetworkServer.active || !alive || t > duration)
        {
            Plugin.Log.LogInfo($"Hyper Beam ended (hits: monsters {monsterTicks}, players {playerTicks}, objects {propTicks}).");
            Destroy(gameObject);
            return;
        }

        if (Time.time < nextTick)
        {
            return;
        }
        // nextTick starts at 0, so the first tick fires on the first frame. Scheduling from the
        // current Time.time means a slow frame skips ticks instead of firing several at once.
        nextTick = Time.time + Tick;

        try
        {
            PokeAim.Get(caster, out Vector3 aimOrigin, out Vector3 aimDir);
            // Per-second config values become per-tick damage: 30 dps gives 3 per tick. 4 dps
            // gives 0.4, which rounds to 0 and is lifted to 1, so low rates end up as 10 per
            // second. A value of 0 or below disables that kind.
            Combat.TargetHit hit = Combat.BeamTick(casterId, wandId, aimOrigin, aimDir, range,
                PerTick(Cfg.HyperBeamEnemyDps.Value),
                PerTick(Cfg.HyperBeamPlayerDps.Value),
                PerTick(Cfg.HyperBeamPropDps.Value),
                force: 1.5f, stun: true);
            // Each tick counts at most one category, checked in the order monster, player,
            // breakable prop. Obstacles without NetworkPhysicsPropDestroy are not counted.
            if (hit.Npc != null)
            {
                monsterTicks++;
            }
            else if (hit.Player != null)
            {
                playerTicks++;
            }
            else if (hit.Obstacle != null && hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>() != null)
            {
                propTicks++;
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Hyper Beam tick failed: " + e);
            // A tick that throws ends the beam at once, without the summary log.
            Destroy(gameObject);
        }
    }
}
