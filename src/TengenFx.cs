/*
 * Holds the shared colours and the two impact helpers; CrossBlast and TengenBeadFx both end in
 * Pop.
 */
using UnityEngine;

namespace JujutsuWand;

internal static class TengenFx
{
    public static readonly Color Gold = new(1f, 0.82f, 0.3f, 1f);
    public static readonly Color Spark = new(1f, 0.95f, 0.8f, 1f);
    public static readonly Color Blast = new(1f, 0.45f, 0.15f, 1f);
    public static readonly Color Gem = new(0.95f, 0.3f, 0.75f, 1f);
    public static readonly Color Smoke = new(0.55f, 0.55f, 0.6f, 0.5f);

    /// "X" of golden arcs + boom + native explosion.
    public static void CrossBlast(Vector3 at, Vector3 fwd, float radius, FMODUnity.EventReference impact)
    {
        // A near-zero direction would normalize to zero, so it falls back to world forward.
        if (fwd.sqrMagnitude < 0.0001f) fwd = Vector3.forward;
        fwd.Normalize();
        // Up is rotated +45° here and -45° in the next call around fwd, so the two arcs meet in an
        // X across fwd.
        var r = Quaternion.AngleAxis(45f, fwd) * Vector3.up;
        DemonSlayerArc.Play(at, -fwd, r, radius * 0.7f, 110f, Gold, Spark, 0.22f, 0.3f);
        DemonSlayerArc.Play(at, -fwd, Quaternion.AngleAxis(-45f, fwd) * Vector3.up, radius * 0.7f, 110f, Gold, Spark, 0.22f, 0.3f);
        Pop(at, radius, impact);
    }

    public static void Pop(Vector3 at, float radius, FMODUnity.EventReference impact)
    {
        // The native explosion is optional, and any exception from it is swallowed. The burst,
        // sound and shake below still run either way.
        try
        {
            if (Cfg.GameEffects.Value && GameParts.ExplosionVfx != null && YAPYAP.VfxManager.Instance != null)
                YAPYAP.VfxManager.Instance.SpawnVfx(GameParts.ExplosionVfx, at, Quaternion.identity, null, 2f);
        }
        catch { }
        DemonSlayerBurst.Play(at, radius, Blast, Gold, 30, 5f, 0.6f, 0.15f);
        Fx.PlaySound(impact, at);
        Fx.Shake(at, 7f, 0.15f);
    }
}
