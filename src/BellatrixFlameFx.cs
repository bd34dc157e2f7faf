/*
 * Keeps at most one flame effect per network id. It spawns flames and smoke across the target's
 * bounds and flickers a light over it until its time ends. The effect also ends if the target is
 * destroyed or made inactive, or when a round starts or ends. A repeat Attach on a burning object
 * only extends its time.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Fire licking out of an object as it burns, spread over its bounds. Follows the target
/// by NetId so it does not leak if the object vanishes (and auto-ends with the round).</summary>
internal class BellatrixFlameFx : MonoBehaviour
{
    /// <summary>
    /// Live effects by network id; an entry is removed only by its own instance.
    /// </summary>
    private static readonly Dictionary<uint, BellatrixFlameFx> Active = new();

    private uint id;
    private Transform target;
    private float until;
    private float t;
    private Bounds local;

    private ParticleSystem flames;
    private ParticleSystem smoke;
    private Light lamp;

    public static void Attach(uint netId, float seconds)
    {
        // Ids not spawned on this client are ignored.
        if (!NetworkClient.spawned.TryGetValue(netId, out NetworkIdentity ni) || ni == null) return;

        if (Active.TryGetValue(netId, out var existing) && existing != null)
        {
            // Time is only ever extended, never shortened, by a repeat call.
            existing.until = Mathf.Max(existing.until, Time.time + seconds);
            return;
        }

        var go = new GameObject("MOD_BellatrixFlames");
        var fx = go.AddComponent<BellatrixFlameFx>();
        fx.Init(netId, ni.transform, seconds);
        Active[netId] = fx;
    }

    private void Init(uint netId, Transform target, float seconds)
    {
        id = netId;
        this.target = target;
        until = Time.time + seconds;

        // Bounds are measured in the target's local space so the flames ride along with it.
        Bounds b = Transmute.BoundsOf(target.gameObject);
        // The centre is stored in the target's local space, but the size keeps the world-space
        // measure taken now.
        local = new Bounds(target.InverseTransformPoint(b.center), b.size);

        // Scale the light with the object's footprint.
        float size = Mathf.Clamp(Mathf.Max(b.size.x, b.size.z), 0.4f, 4f);

        flames = Fx.NewParticles(transform, "flames", 300, -0.35f);
        smoke = Fx.NewParticles(transform, "smoke", 120, -0.3f);

        var lampGO = new GameObject("lamp");
        lampGO.transform.SetParent(transform, false);
        lamp = Fx.AddLight(lampGO, Fx.BellaFlame, 3f + size * 1.5f);

        RoundEvents.Started += End;
        RoundEvents.Ended += End;
    }

    private void End()
    {
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        t += Time.deltaTime;

        if (target == null || Time.time >= until || !target.gameObject.activeInHierarchy)
        {
            Destroy(gameObject);
            return;
        }

        Vector3 origin = target.TransformPoint(local.center);
        Vector3 ext = local.extents;

        if (lamp != null)
        {
            lamp.transform.position = origin + Vector3.up * ext.y;
            // Flicker rather than a steady glow, so it reads as fire.
            lamp.intensity = 1.6f + Mathf.PerlinNoise(t * 6f, id) * 1.6f;
        }

        // The rate is 40 per second plus 60 per unit of footprint: extents of 1 by 1 give 100 per
        // second, about 2 per frame at 60 fps. The count is held to between 1 and 14 per frame.
        int n = Mathf.Clamp(Mathf.CeilToInt(Time.deltaTime * (40f + ext.x * ext.z * 60f)), 1, 14);
        for (int i = 0; i < n; i++)
        {
            // Points reach from the bottom of the bounds to 0.6 of the way up the top half, pulled
            // in to 85 percent.
            Vector3 p = origin + new Vector3(Random.Range(-ext.x, ext.x), Random.Range(-ext.y, ext.y * 0.6f),
                Random.Range(-ext.z, ext.z)) * 0.85f;
            Fx.Emit(flames, p, Vector3.up * Random.Range(0.8f, 1.8f) + Random.insideUnitSphere * 0.3f,
                Random.Range(0.12f, 0.35f), Random.Range(0.3f, 0.6f), Color.Lerp(Fx.BellaFlameCore,
                    Random.value < 0.6f ? Fx.BellaFlame : Fx.BellaFlameRed, Random.value));
        }
        // On average this adds about eight smoke puffs a second at the top of the bounds.
        if (Random.value < Time.deltaTime * 8f)
            Fx.Emit(smoke, origin + Vector3.up * ext.y, Vector3.up * Random.Range(0.6f, 1.2f),
                Random.Range(0.3f, 0.6f), Random.Range(0.8f, 1.4f), Fx.BellaSmoke);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= End;
        RoundEvents.Ended -= End;
        // The identity check keeps a newer effect for the same id in the table.
        if (Active.TryGetValue(id, out var me) && me == this) Active.Remove(id);
    }
}
