/*
 * Casts a fireball on the server. OnSpellActivate aims from the caster's look origin, picks the
 * blast point and spawns a standalone FireBlastRunner that applies area damage after the computed
 * flight time. It then broadcasts one effect RPC with the launch point in the quaternion's x, y, z
 * and the flight time in w. The client-side override unpacks these for Fx.FireBlast, so the visual
 * flight and the runner's timer share the same travel value.
 */
using Mirror;
using UnityEngine;
using YAPYAP;
using YAPYAP.Npc;
using YAPYAP.Npc.Jester;

namespace JujutsuWand;

/// <summary>
/// Pokémon — Fire Blast: a fireball that bursts where it lands, damaging players,
/// monsters and props in the blast radius. Without a found target it still detonates
/// just short of where the shot stopped.
/// </summary>
public class PokeFireBlastSpell : Spell
{
    /// <summary>
    /// Casting the Fx code to the game's enum lets this spell reuse the shared effect RPC; the
    /// override below claims only this value and hands every other one to the base.
    /// </summary>
    private const SpellEffectType FireBlastEffect = (SpellEffectType)Fx.FireBlastCode;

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
        // Only the server resolves hits and spawns the runner; clients learn the result only
        // through the effect RPC.
        if (!Mirror.NetworkServer.active || casterPawn == null)
        {
            return;
        }

        try
        {
            PokeAim.Get(casterPawn, out Vector3 aimOrigin, out Vector3 aimDir);
            NetworkIdentity casterId = NetworkcasterIdentity;

            Combat.TargetHit hit = Combat.CastForTarget(casterId, netIdentity, aimOrigin, aimDir,
                Mathf.Max(5f, Cfg.FireBlastRange.Value), 0.8f);

            // With no target found, detonate just short of where the shot stopped.
            Vector3 point = hit.Found ? hit.Point : hit.Point - aimDir * 0.3f;

            // The fireball flies from the wand tip to where the blast happens.
            Vector3 launch = PokeAim.WandTip(this, out Vector3 tip) ? tip : aimOrigin;
            // Flight time is distance over speed, with speed floored at 1 and time at 0.15 s: 12 m
            // at speed 20 gives 0.6 s, while 1 m at speed 20 gives 0.05 s, which is raised to 0.15
            // s.
            float travel = Mathf.Max(0.15f, Vector3.Distance(launch, point) / Mathf.Max(1f, Cfg.FireBlastSpeed.Value));

            // Detonating can outlive the wand, so a separate helper object runs the
            // delayed explosion on the server.
            // launch rides along in the packed quaternion so every client can
            // start the fireball's visual flight at the wand tip.
            GameObject helperGo = new GameObject("MOD_FireBlast");
            FireBlastRunner runner = helperGo.AddComponent<FireBlastRunner>();
            // Init runs before the runner's first Update; until it runs, explodeAt is 0 and the
            // runner would explode on its first frame.
            runner.Init(casterId, point, travel);

            RpcPlayEffect(FireBlastEffect, point,
                new Quaternion(launch.x, launch.y, launch.z, travel));
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Fire Blast failed: " + e);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == FireBlastEffect)
        {
            Vector3 launch = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
            Fx.FireBlast(launch, position, rotation.w, Cfg.FireBlastRadius.Value);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>
/// Detonates a Fire Blast where the shot hit, after the fireball's travel time.
/// Lives on a dedicated helper GameObject that survives the wand's network despawn.
/// </summary>
internal class FireBlastRunner : MonoBehaviour
{
    private NetworkIdentity caster;
    private Vector3 point;
    private float explodeAt;

    public void Init(NetworkIdentity caster, Vector3 point, float travel)
    {
        this.caster = caster;
        this.point = point;
        // Stored as an absolute Time.time deadline, so Update only has to compare clocks.
        this.explodeAt = Time.time + travel;
    }

    private void Update()
    {
        // If the server stops before the deadline, the runner removes itself without exploding.
        if (!NetworkServer.active)
        {
            Destroy(gameObject);
            return;
        }

        if (Time.time < explodeAt)
        {
            return;
        }

        try
        {
            // Radius is floored at 0.5 m, and each target kind gets its own configured damage; the
            // returned count is only logged.
            int hits = Combat.BlastArea(caster, point,
                Mathf.Max(0.5f, Cfg.FireBlastRadius.Value),
                Cfg.FireBlastEnemyDamage.Value,
                Cfg.FireBlastPlayerDamage.Value,
                Cfg.FireBlastPropDamage.Value,
                14f, 0.45f);
            Plugin.Log.LogInfo($"Fire Blast exploded, hitting {hits} thing(s).");
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Fire Blast explosion failed: " + e);
        }

        // Destroyed after one attempt whether or not the blast threw, so each runner detonates at
        // most once.
        Destroy(gameObject);
    }
}
