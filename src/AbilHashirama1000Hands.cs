/*
 * Runs a timed volley of hand slams on the server. Activation finds a flat facing, a floor spot
 * 2.6 m behind the caster and the headroom there, broadcasts one hands effect, and spawns a runner
 * object. On each interval the runner picks palm points, announces each through SvPalm, and queues
 * the damage to land PalmFall seconds later. Effect parameters travel packed into the four floats
 * of a Quaternion, and the client handler unpacks them by effect code. The runner destroys itself
 * once the duration has passed and no queued palm is left, or as soon as the server stops or the
 * spell is gone.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Hands slam down around the caster over the next few seconds. Every palm lands where an
/// enemy is standing, so it reads as "hits them", not as area damage.
/// </summary>
public class HashiramaThousandHandsSpell : Spell
{
    private const int HandsEffect = Fx.HashiramaHandsCode;
    private const int PalmEffect = Fx.HashiramaPalmCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        // Filled in first so spellData is already set by the time base.Awake runs.
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // Only the server does the work; clients only see the effects it broadcasts.
        if (!NetworkServer.active || casterPawn == null) return;

        try
        {
            PokeAim.Get(casterPawn, out _, out Vector3 aim);
            Vector3 forward = DomainHelpers.Flat(aim);
            // An aim close to straight up or down flattens to a length under 0.1, so the caster's
            // own facing is used instead.
            if (forward.sqrMagnitude < 0.01f) forward = DomainHelpers.Flat(casterPawn.transform.forward);
            forward.Normalize();

            Transform root = casterPawn.transform;
            Vector3 at = root.position - forward * 2.6f;
            Vector3 feet = Combat.FloorBelow(at + Vector3.up, root, 4f);
            // FloorBelow handing back its probe unchanged is treated as "no floor found", and the
            // unraised point is used instead.
            if (feet == at + Vector3.up) feet = at;

            // Headroom minus 0.3 m, kept in 3.5 to 12 m: 8 m of headroom gives 7.7 m, and 2 m
            // gives the 3.5 m floor.
            float heightMax = Mathf.Clamp(Combat.HeadroomAbove(feet + Vector3.up * 0.2f, root, 13f) - 0.3f, 3.5f, 12f);
            float duration = Mathf.Clamp(Cfg.HashiramaHandsDuration.Value, 2f, 30f);
            float yaw = Quaternion.LookRotation(forward).eulerAngles.y;

            GameObject go = new("MOD_HashiramaHandsRunner");
            var runner = go.AddComponent<HashiramaHandsRunner>();
            runner.Init(this, casterPawn, NetworkcasterIdentity, forward, duration);

            // Packing: x is yaw, y is height, z is duration; w is unused.
            RpcPlayEffect((SpellEffectType)HandsEffect, feet, new Quaternion(yaw, heightMax, duration, 0f));
            Plugin.Log.LogInfo($"Thousand Hands ({heightMax:0.#}m tall) for {duration:0.#}s.");
        }
        catch (Exception ex) { Plugin.Log.LogError($"Thousand Hands failed: {ex}"); }
    }

    // Runs on the server for every palm.
    public void SvPalm(Vector3 point, Vector3 from)
    {
        // x and z carry the horizontal origin of the hands, z carries the fall time (0.26, the
        // same as the runner's PalmFall), and w carries the clamped palm radius.
        RpcPlayEffect((SpellEffectType)PalmEffect, point,
            new Quaternion(from.x, from.z, 0.26f, Mathf.Clamp(Cfg.HashiramaHandsPalmRadius.Value, 1f, 6f)));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        switch ((int)effectType)
        {
            case HandsEffect:
                Fx.HashiramaHands(position, rotation.x, rotation.y, rotation.z, spellData != null ? spellData.customEvent : default);
                return;
            case PalmEffect:
                // The origin is rebuilt at the palm's own height from the packed x and z.
                Fx.HashiramaPalm(position, new Vector3(rotation.x, position.y, rotation.y), rotation.z, rotation.w,
                    spellData != null ? spellData.impactEvent : default);
                return;
        }
        // Any other effect code goes to the base handler.
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>
/// Drives the slams on the server. While enemies are in range every palm lands on one; with
/// nobody about the palms come down over the ground ahead.
/// </summary>
internal class HashiramaHandsRunner : MonoBehaviour
{
    /// <summary>
    /// Delay between a palm being announced and its damage landing, so the hit lines up with the
    /// visible fall.
    /// </summary>
    public const float PalmFall = 0.26f;

    private HashiramaThousandHandsSpell spell;
    private Pawn caster;
    private NetworkIdentity casterId;
    private Vector3 forward;
    private float duration;
    /// <summary>
    /// Seconds since the runner started, measured against pending[i].At, next and duration.
    /// </summary>
    private float t;
    private float next;
    /// <summary>
    /// Rotating target index; it persists across strikes so the next strike picks up where the last
    /// one stopped.
    /// </summary>
    private int turn;
    private int strikes;
    private int hits;

    private readonly List<Pending> pending = new();

    public void Init(HashiramaThousandHandsSpell spell, Pawn caster, NetworkIdentity casterId, Vector3 forward, float duration)
    {
        this.spell = spell;
        this.caster = caster;
        this.casterId = casterId;
        this.forward = forward;
        this.duration = duration;
        // The first strike comes 1.6 s in.
        next = 1.6f;
    }

    private void Update()
    {
        if (!NetworkServer.active || spell == null)
        {
            Destroy(gameObject);
            return;
        }
        t += Time.deltaTime;

        try
        {
            // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                if (t < pending[i].At) continue;

                // `CollisionHitThisFrame` is this game's guard against one swing being counted
                // twice; every palm is its own swing, so each gets its own chance to land.
                foreach (NpcBehaviour n in Combat.FindEnemies(pending[i].Point, Mathf.Clamp(Cfg.HashiramaHandsPalmRadius.Value, 1f, 6f) + 2f))
                    n.CollisionHitThisFrame = false;

                // SmashArea's return value is added to hits, which only feeds the final log line.
                hits += Combat.SmashArea(casterId, pending[i].Point,
                    Mathf.Clamp(Cfg.HashiramaHandsPalmRadius.Value, 1f, 6f),
                    Cfg.HashiramaHandsEnemyDamage.Value, Cfg.HashiramaHandsPlayerDamage.Value,
                    Cfg.HashiramaHandsPropDamage.Value, 12f, 0.15f);
                pending.RemoveAt(i);
            }

            // New strikes stop at duration or when the caster dies, but queued palms still land
            // after that.
            if (t >= next && t < duration && caster != null && !caster.IsDead)
            {
                // The interval is at least 0.1 s whatever the config says.
                next = t + Mathf.Max(0.1f, Cfg.HashiramaHandsInterval.Value);
                Strike();
            }
        }
        catch (Exception ex) { Plugin.Log.LogError($"Thousand Hands failed: {ex}"); pending.Clear(); t = Mathf.Max(t, duration); }

        // The runner ends only after the last queued palm has landed.
        if (t >= duration && pending.Count == 0)
        {
            Plugin.Log.LogInfo($"Thousand Hands struck {strikes} time(s), hitting {hits} thing(s).");
            Destroy(gameObject);
        }
    }

    private void Strike()
    {
        Transform root = caster.transform;
        Vector3 centre = root.position;
        float range = Mathf.Max(3f, Cfg.HashiramaHandsRadius.Value);
        int palms = Mathf.Clamp(Cfg.HashiramaHandsPalms.Value, 1, 6);

        // Rotate through the enemies in range instead of picking at random, so all of them get
        // their turn rather than the same one twice running.
        List<NpcBehaviour> targets = Combat.FindEnemies(centre, range);
        // Palms come from the same point 2.6 m behind the caster where the hands effect was
        // placed.
        Vector3 from = centre - forward * 2.6f;

        var landed = new List<Vector3>();
        for (int i = 0; i < palms; i++)
        {
            Vector3 point;
            if (targets.Count > 0)
            {
                // Example: targets A and B with 3 palms and turn 0 give A, B, A; the third palm
                // has i=2, which is not below 2, so it is jittered 1.5 to 3 m off A. The next
                // strike starts at turn 3, which is B.
                Vector3 target = targets[turn++ % targets.Count].CenterPosition;
                if (i >= targets.Count)
                {
                    Vector2 jitter = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(1.5f, 3f);
                    target += new Vector3(jitter.x, 0f, jitter.y);
                }
                point = Combat.FloorBelow(target, root, 6f);
            }
            else
            {
                // Nobody in range: spread the palms over the ground ahead.
                Vector3 side = Vector3.Cross(Vector3.up, forward);
                // With range 10 the probe lands 3 to 4.5 m ahead and up to 3 m to either side,
                // starting 1.5 m up.
                Vector3 probe = centre + forward * UnityEngine.Random.Range(3f, Mathf.Max(4f, range * 0.45f))
                    + side * UnityEngine.Random.Range(-range * 0.3f, range * 0.3f) + Vector3.up * 1.5f;
                point = Combat.FloorBelow(probe, root, 6f);
                // With no floor under the probe, this palm is dropped rather than retried.
                if (point == probe) continue;
            }

            bool duplicate = false;
            // Any point within 1 m of a palm already placed in this strike is dropped, so one
            // strike never stacks two palms on the same spot.
            foreach (Vector3 p in landed) if ((p - point).sqrMagnitude < 1f) duplicate = true;
            if (duplicate) continue;
            landed.Add(point);

            strikes++;
            // Damage is queued for PalmFall seconds from now; Update applies it.
            pending.Add(new Pending { Point = point, At = t + PalmFall });
            spell.SvPalm(point, from);
        }
    }

    private class Pending { public Vector3 Point; public float At; }
}
