/*
 * Conjures a pushing ward. On the server, OnSpellActivate flattens the caster's aim onto the
 * ground plane, places the ward 1 m ahead and spawns a PatronusWard to run it. It then sends one
 * effect RPC with the horizontal direction and duration packed into the quaternion. The ward polls
 * every 0.2 s, finds monsters around its current PatronusPath position and pushes each one outward
 * with zero damage, at most once per second per monster.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;
using YAPYAP.Npc;
using YAPYAP.Npc.Jester;

namespace JujutsuWand;

/// <summary>
/// Harry-Potter side — Expecto Patronum: conjure a ward just in front of you that
/// glides for several seconds and pushes monsters back.
/// </summary>
public class RonPatronusSpell : Spell
{
    private const SpellEffectType PatronusEffect = (SpellEffectType)Fx.PatronusCode;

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
        if (!NetworkServer.active || casterPawn == null)
        {
            return;
        }

        try
        {
            Vector3 fwd = casterPawn.AimDirection;
            // Y is zeroed before the length check, so aiming straight up or down counts as empty
            // and falls back to the body's forward.
            fwd.y = 0f;
            if (fwd.sqrMagnitude < 0.0001f)
            {
                fwd = casterPawn.transform.forward;
            }
            // Zeroed again because transform.forward can tilt; after Normalize, fwd is a unit
            // horizontal vector.
            fwd.y = 0f;
            fwd.Normalize();
            Vector3 start = casterPawn.transform.position + fwd * 1.0f;
            // Duration has a 2 s floor and no ceiling.
            float dur = Mathf.Max(2f, Cfg.PatronusDuration.Value);

            GameObject helperGo = new GameObject("MOD_PatronusWard");
            PatronusWard ward = helperGo.AddComponent<PatronusWard>();
            ward.Init(NetworkcasterIdentity, casterPawn.transform, start, fwd, dur);

            // Only the direction's x and z are sent, in the quaternion's x and y, with duration in
            // z; the receiver rebuilds the vector with y = 0.
            RpcPlayEffect(PatronusEffect, start,
                new Quaternion(fwd.x, fwd.z, dur, 0f));
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Expecto Patronum failed: " + e);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == PatronusEffect)
        {
            Transform caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
            Fx.Patronus(position, new Vector3(rotation.x, 0f, rotation.y), rotation.z, caster);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>
/// Drives one ward along its path on the server, pushing nearby monsters away. The
/// ward lives on a dedicated GameObject that outlives the spell, so it keeps working
/// for its full duration.
/// </summary>
internal class PatronusWard : MonoBehaviour
{
    private NetworkIdentity casterId;
    private Transform caster;
    private Vector3 start;
    private Vector3 dir;
    private float duration;
    private float t;
    private float nextTick;

    public void Init(NetworkIdentity casterId, Transform caster, Vector3 start, Vector3 dir, float duration)
    {
        this.casterId = casterId;
        this.caster = caster;
        this.start = start;
        this.dir = dir;
        this.duration = duration;
    }

    /// <summary>
    /// Holds the time of each monster's last push. Entries are never removed, but the dictionary
    /// lives only as long as the ward.
    /// </summary>
    private readonly Dictionary<NpcBehaviour, float> lastHit = new Dictionary<NpcBehaviour, float>();

    private void Update()
    {
        t += Time.deltaTime;
        if (!NetworkServer.active || t > duration)
        {
            Destroy(gameObject);
            return;
        }

        if (Time.time < nextTick)
        {
            return;
        }
        nextTick = Time.time + 0.2f;

        // If the caster's transform is gone, the start point stands in as the caster position for
        // the path.
        Vector3 casterPos = caster != null ? caster.position : start;
        Vector3 wardPos = PatronusPath.Position(start, dir, casterPos, t);
        foreach (NpcBehaviour e in Combat.FindEnemies(wardPos + Vector3.up * 1f, Cfg.PatronusWardRadius.Value))
        {
            // A monster pushed less than 1 s ago is skipped. With 0.2 s polling, one that stays in
            // range is pushed roughly every 1.0–1.2 s.
            if (lastHit.TryGetValue(e, out float when) && Time.time - when < 1.0f)
            {
                continue;
            }
            lastHit[e] = Time.time;
            Vector3 away = e.CenterPosition - wardPos;
            away.y = 0f;
            // A monster almost exactly at the ward's horizontal centre is pushed along the ward's
            // direction instead.
            if (away.sqrMagnitude < 0.01f)
            {
                away = dir;
            }
            // Adding 0.3 up before renormalising gives a slight lift: a flat unit push becomes
            // about 0.96 outward and 0.29 up.
            away = (away.normalized + Vector3.up * 0.3f).normalized;
            // Damage 0: the hit only applies the configured push force.
            Combat.HitNpc(e, 0, away, Cfg.PatronusPushForce.Value, casterId);
        }
    }
}
