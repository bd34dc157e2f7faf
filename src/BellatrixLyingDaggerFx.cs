/*
 * Shows a dagger model lying flat at a point with a small light that pulses briefly now and then.
 * It expires after a set time or when a round starts or ends. Each caller id has at most one
 * dagger; beginning again with the same id replaces it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand;

/// <summary>
/// A dagger left where it fell: the same model as the thrown one, lying flat,
/// glinting faintly until it expires.
/// </summary>
internal class BellatrixLyingDaggerFx : MonoBehaviour
{
    private static readonly Dictionary<int, BellatrixLyingDaggerFx> Active = new();

    private int id;
    private float until;
    private float t;
    private readonly List<Material> owned = new();
    private Light glint;

    public static void Begin(Vector3 at, float yaw, float linger, int id)
    {
        // Any dagger already under this id is removed first.
        End(id);

        var go = new GameObject("MOD_BellatrixLyingDagger");
        var fx = go.AddComponent<BellatrixLyingDaggerFx>();
        fx.id = id;
        fx.until = Time.time + linger;
        // The model sits 0.02 above the given point and turns only about the vertical.
        fx.transform.SetPositionAndRotation(at + Vector3.up * 0.02f, Quaternion.Euler(0, yaw, 0));

        BellatrixDaggerModel.Build(fx.transform, fx.owned);

        var glintGO = new GameObject("glint");
        glintGO.transform.SetParent(fx.transform, false);
        glintGO.transform.localPosition = Vector3.up * 0.15f;
        fx.glint = Fx.AddLight(glintGO, Fx.BellaSilver, 1.2f);

        Active[id] = fx;
        RoundEvents.Started += fx.Stop;
        RoundEvents.Ended += fx.Stop;
    }

    public static void End(int id)
    {
        if (Active.TryGetValue(id, out var fx) && fx != null) Destroy(fx.gameObject);
        // The entry is removed even when it refers to an object that is already gone.
        Active.Remove(id);
    }

    private void Stop()
    {
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        t += Time.deltaTime;
        if (Time.time >= until)
        {
            Destroy(gameObject);
            return;
        }

        // A slow shimmer so it reads as magic rather than as litter.
        if (glint != null)
            glint.intensity = 0.4f + Mathf.Pow(Mathf.Max(0, Mathf.Sin(t * 2.2f)), 12f) * 3f;
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
        // Destroy is deferred, so a replaced dagger's OnDestroy runs after Begin has registered
        // its successor; the check keeps that newer entry.
        if (Active.TryGetValue(id, out var me) && me == this) Active.Remove(id);
        foreach (var m in owned) if (m != null) Destroy(m);
    }
}
