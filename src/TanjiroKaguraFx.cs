/*
 * Plays a series of slashes around a followed transform: a spinning halo at its feet, plus three
 * arc renderers. The arcs redraw the current slash and the two before it on each Tick. dance is
 * how long new slashes keep coming, and life adds a 0.6 tail that fade covers.
 */
using UnityEngine;

namespace JujutsuWand;

internal class TanjiroKaguraFx : NoelleFxBase
{
    private Transform follow;
    private float radius;
    private int slashes;
    private float dance;
    private LineRenderer halo;
    private readonly LineRenderer[] arcs = new LineRenderer[3];
    private ParticleSystem embers;

    public static float SlashAngle(int i, int n) => i * 2.39996f; // golden-angle spread

    public void Init(Transform follow, float seconds, float radius, int slashes)
    {
        this.follow = follow;
        this.radius = radius;
        this.slashes = Mathf.Max(1, slashes);
        dance = seconds;
        life = seconds + 0.6f;

        halo = NoelleKit.Line(transform, "halo", 48, true, true);
        for (int i = 0; i < arcs.Length; i++)
            arcs[i] = NoelleKit.Line(transform, "arc" + i, 20, false, true);
        embers = Fx.NewParticles(transform, "embers", 500, -0.5f);
        Hook();
    }

    protected override void Tick(float k)
    {
        // A destroyed Unity object compares equal to null, so a removed target also lands here and
        // calls Kill.
        if (follow == null) { Kill(); return; }
        Vector3 o = follow.position + Vector3.up * 1.0f;
        float fade = Mathf.Clamp01((life - t) / 0.6f);

        NoelleKit.Circle(halo, follow.position + Vector3.up * 0.05f, radius * 0.8f,
            Vector3.right, Vector3.forward, t * 2, 0.1f, 12);
        Fx.SetLine(halo, TanjiroColors.Sun, fade * 0.7f, 0.12f);

        float interval = dance / slashes;
        // Suppose dance is 2 and there are 4 slashes, giving an interval of 0.5. At t 1.3 the
        // current slash is 2, so the arcs draw slashes 2, 1 and 0. After dance the index stays
        // clamped at the last slash.
        int current = Mathf.Min(slashes - 1, Mathf.FloorToInt(t / interval));
        for (int a = 0; a < arcs.Length; a++)
        {
            int idx = current - a; // arc a draws the slash from a steps ago
            var lr = arcs[a];
            // An arc with no slash yet, and every arc once 0.4 has passed after dance, gets a 0
            // passed to Fx.SetLine and skips the drawing below.
            if (idx < 0 || t > dance + 0.4f) { Fx.SetLine(lr, TanjiroColors.Flame, 0f, 0.1f); continue; }
            float age = t - idx * interval;
            float ang = SlashAngle(idx, slashes);
            Vector3 fwd = new(Mathf.Cos(ang), 0, Mathf.Sin(ang));
            Vector3 side = Vector3.Cross(Vector3.up, fwd);
            float tilt = idx % 2 == 0 ? 0.5f : -0.5f; // alternate lift
            // Even slashes tilt their plane one way and odd slashes the other, so consecutive cuts
            // cross.
            Vector3 norm = (Vector3.up + side * tilt).normalized;
            float sweep = Mathf.Clamp01(age / 0.15f);
            for (int i = 0; i < lr.positionCount; i++)
            {
                float f = (float)i / (lr.positionCount - 1);
                // The blade opens out to ±1.4 radians during the first 0.15 of the slash's age.
                float th = Mathf.Lerp(-1.4f, 1.4f, f * sweep);
                lr.SetPosition(i, o + (fwd * Mathf.Cos(th) + Vector3.Cross(norm, fwd).normalized * Mathf.Sin(th)) * radius * 0.75f);
            }
            // Reaches 0 at an age of 0.5, so an older arc shows only while its slash is younger
            // than that.
            float life1 = Mathf.Clamp01(1 - age / 0.5f);
            Fx.SetLine(lr, a == 0 ? TanjiroColors.Sun : TanjiroColors.Flame, life1 * fade, 0.35f);
            if (a == 0 && age < 0.2f)
                for (int i = 0; i < 4; i++)
                    Fx.Emit(embers, lr.GetPosition(Random.Range(0, lr.positionCount)),
                        Vector3.up * Random.Range(0.5f, 2f) + Random.insideUnitSphere, Random.Range(0.08f, 0.2f), 0.7f,
                        Random.value < 0.5f ? TanjiroColors.Flame : TanjiroColors.Ember);
        }
    }
}
