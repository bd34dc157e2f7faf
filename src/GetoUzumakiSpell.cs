/*
 * On the server, a cast picks a blast point along the caster's aim. It scales the blast radius and
 * enemy damage by how many curses the caster holds, then spawns a GetoBlastRunner that waits out
 * the charge plus the effect's travel time before smashing the area. The same numbers are packed
 * into the RPC's rotation so each client can play a matching effect. The runner destroys itself
 * when it fires, when a round starts or ends, or when the server stops.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Maximum: Uzumaki detonates at your aim point after a charge. Every curse the caster
// holds widens the blast and adds to its damage.
public class GetoUzumakiSpell : Spell
{
    private const int UzumakiEffect = Fx.GetoUzumakiCode;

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
            // The curse count is read once at cast, so curses gained or lost during the charge
            // don't change this blast.
            int curses = GetoCurses.Count(casterPawn);
            PokeAim.Get(casterPawn, out var from, out var dir);
            var hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, from, dir,
                Mathf.Clamp(Cfg.GetoUzumakiRange.Value, 3f, 120f), 0.6f);
            // When no target is found, the centre is pulled 0.4 m back along the aim from
            // hit.Point.
            var point = hit.Found ? hit.Point : hit.Point - dir * 0.4f;
            float charge = Mathf.Clamp(Cfg.GetoUzumakiChargeSeconds.Value, 0.2f, 4f);
            // The burst lands once the charge is done and the effect has travelled from
            // the caster to the point.
            float effectLength = Mathf.Clamp(
                Vector3.Distance(from, point) / Mathf.Max(1f, Cfg.GetoUzumakiSpeed.Value), 0.05f, 9.9f);
            // Example: a radius of 4, 0.5 per curse and 3 curses give 4 + 1.5 = 5.5 m, kept within
            // 1..30 m.
            float radius = Mathf.Clamp(
                Cfg.GetoUzumakiRadius.Value + curses * Mathf.Max(0f, Cfg.GetoUzumakiRadiusPerCurse.Value),
                1f, 30f);
            // Only enemy damage grows with curses; player and prop damage are passed on as
            // configured.
            int npcDamage = Mathf.Max(0,
                Cfg.GetoUzumakiEnemyDamage.Value + curses * Mathf.Max(0, Cfg.GetoUzumakiDamagePerCurse.Value));
            var relay = new GameObject("MOD_GetoUzumaki").AddComponent<GetoBlastRunner>();
            // The delay is charge plus travel, for example 1 s + 0.5 s = 1.5 s.
            relay.Init(NetworkcasterIdentity, point, charge + effectLength, radius, npcDamage,
                Cfg.GetoUzumakiPlayerDamage.Value, Cfg.GetoUzumakiPropDamage.Value,
                Mathf.Max(0f, Cfg.GetoUzumakiForce.Value), "Maximum: Uzumaki");
            // The caster, the charge, the curse count in hundreds plus the effect length,
            // and the radius ride in the rotation.
            RpcPlayEffect((SpellEffectType)UzumakiEffect, point,
                new Quaternion(casterPawn.netId, charge,
                    Mathf.Min(curses, 99) * 100f + effectLength, radius));
            Plugin.Log.LogInfo($"Maximum: Uzumaki with {curses} curse(s): {npcDamage} damage, {radius:0.#}m blast.");
        }
        catch (System.Exception e) { Plugin.Log.LogError("Maximum: Uzumaki failed: " + e); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == UzumakiEffect)
        {
            // The x slot carries the caster's netId as a float; the caster's own pawn is passed
            // alongside when this object has one.
            var who = Who.Named(rotation.x,
                NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
            // z packs curses × 100 + effectLength. effectLength is clamped to at most 9.9, so
            // flooring z / 100 gives back the count, and the 0.001 absorbs float rounding.
            // Example: 3 curses and 0.5 s travel send 300.5, which decodes to 3 and 0.5.
            int curses = Mathf.Clamp(Mathf.FloorToInt(rotation.z / 100f + 0.001f), 0, 99);
            float effectLength = rotation.z - curses * 100f;
            var er = spellData != null ? spellData.customEvent : new EventReference();
            Fx.GetoUzumaki(this, who, position, rotation.y, effectLength, rotation.w, curses, er);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

internal class GetoBlastRunner : MonoBehaviour
{
    private NetworkIdentity caster;
    private Vector3 point;
    private float at, radius;
    private int npcDamage, playerDamage, propDamage;
    private float force;
    private string label;

    public void Init(NetworkIdentity caster, Vector3 point, float delay, float radius,
        int npcDamage, int playerDamage, int propDamage, float force, string label)
    {
        this.caster = caster;
        this.point = point;
        this.radius = radius;
        this.npcDamage = npcDamage;
        this.playerDamage = playerDamage;
        this.propDamage = propDamage;
        this.force = force;
        this.label = label;
        // The absolute fire time is stored so Update only has to compare it against Time.time.
        at = Time.time + delay;
        RoundEvents.Started += Cancel;
        RoundEvents.Ended += Cancel;
    }

    private void Cancel()
    {
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        if (!NetworkServer.active)
        {
            Destroy(gameObject);
            return;
        }
        if (Time.time < at) return;
        try
        {
            // This runs over a radius 2 m wider than the blast, before the smash itself.
            SukunaCuts.Fresh(point, radius + 2f);
            // The smash centre sits 0.8 m below the aim point.
            int n = Combat.SmashArea(caster, point - Vector3.up * 0.8f, radius,
                Mathf.Max(0, npcDamage), Mathf.Max(0, playerDamage), Mathf.Max(0, propDamage),
                force, 0.35f);
            Plugin.Log.LogInfo($"{label} burst, {n} thing(s) hit.");
        }
        catch (System.Exception e) { Plugin.Log.LogError(label + " failed: " + e); }
        // The runner is one-shot and is destroyed after firing, even when the burst threw.
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Unsubscribing keeps the round events from calling Cancel on a destroyed runner.
        RoundEvents.Started -= Cancel;
        RoundEvents.Ended -= Cancel;
    }
}
