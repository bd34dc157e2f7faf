/*
 * Raises a short, bowed wall of six sand pillars on the ground at a point, turned to face a
 * direction. The pillars shoot up, hold, then sink and widen while grains drain off, and the
 * object destroys itself about 2.4 s after it starts. Init snaps the wall to the ground and caps
 * its height by the headroom. Update drives every pillar from the elapsed time alone. The two
 * materials it creates are destroyed with it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand;

class GaaraWallFx : MonoBehaviour
{
    const float Rise = 0.12f, Hold = 0.5f, Fall = 0.55f;

    readonly List<Transform> pillars = new List<Transform>();
    readonly List<float> pillarHeight = new List<float>();
    readonly List<Material> mats = new List<Material>();
    ParticleSystem grains;
    float t, floorY;

    public void Init(Vector3 at, Vector3 dir)
    {
        floorY = Combat.GroundBelow(at + Vector3.up * 0.6f).y;
        transform.position = new Vector3(at.x, floorY, at.z);
        transform.rotation = Quaternion.LookRotation(dir);
        var lightM = GaaraLook.Sand(Fx.GaaraSandLight, glow: 0.05f, tiling: 2f, plain: false);
        var midM = GaaraLook.Sand(Fx.GaaraSandMid, glow: 0.04f, tiling: 2f, plain: false);
        mats.Add(lightM); mats.Add(midM);
        // Height is the headroom plus 0.1, clamped to 0.8–2.4.
        float high = Mathf.Clamp(Combat.HeadroomAbove(transform.position + Vector3.up * 0.2f) + 0.2f - 0.1f, 0.8f, 2.4f);
        for (int i = 0; i < 6; i++)
        {
            // across runs from -1.05 to 1.05 in steps of 0.42. The end pillars sit 0.243 back and
            // are yawed inward, bowing the wall. They are also up to 12.6% shorter.
            float across = (i - 2.5f) * 0.42f;
            var off = new Vector3(across, 0f, -across * across * 0.22f);
            float h = high * Random.Range(0.82f, 1f) * (1f - Mathf.Abs(across) * 0.12f);
            // Pillars start at zero scale; Update grows them.
            var mt = Fx.Part(transform, PrimitiveType.Sphere, off, Vector3.zero,
                new Vector3(Random.Range(-6f, 6f), Mathf.Atan(across * 0.44f) * Mathf.Rad2Deg, Random.Range(-8f, 8f)),
                i % 2 == 0 ? lightM : midM).transform;
            pillars.Add(mt); pillarHeight.Add(h);
        }
        grains = Fx.NewParticles(transform, "grains", 300, 0.8f);
        for (int i = 0; i < 50; i++)
        {
            var o = transform.TransformPoint(new Vector3(Random.Range(-1.2f, 1.2f), 0.05f, Random.Range(-0.3f, 0.3f)));
            Fx.Emit(grains, o, transform.forward * Random.Range(0.5f, 2.5f) + Vector3.up * Random.Range(2f, 5f) + Random.insideUnitSphere * 0.6f,
                Random.Range(0.03f, 0.08f), Random.Range(0.4f, 0.9f), GaaraLook.Dust());
        }
    }

    void Update()
    {
        t += Time.deltaTime;
        // k reaches 1 at 0.12 s. shrink stays 0 until 0.62 s and reaches 1 at 1.17 s, leaving 10%
        // of the height, 0.4 lower.
        float k = Mathf.Clamp01(t / Rise);
        float shrink = Mathf.Clamp01((t - Rise - Hold) / Fall);
        for (int i = 0; i < pillars.Count; i++)
        {
            var m = pillars[i];
            if (m == null) continue;
            float h = pillarHeight[i] * k * (1f - shrink * 0.9f);
            m.localScale = new Vector3(0.62f * (1f + 0.2f * shrink), Mathf.Max(0.01f, h), 0.48f);
            var lp = m.localPosition; lp.y = h * 0.5f - shrink * 0.4f;
            m.localPosition = lp;
        }
        if (shrink > 0f && shrink < 1f && grains != null && Random.value < 0.8f)
        {
            var o = transform.TransformPoint(new Vector3(Random.Range(-1.1f, 1.1f), Random.Range(0.2f, 1.6f) * (1f - shrink), 0f));
            Fx.Emit(grains, o, Random.insideUnitSphere * 0.5f, Random.Range(0.03f, 0.07f), Random.Range(0.4f, 0.8f), GaaraLook.Dust());
        }
        if (t > Rise + Hold + Fall + 1.2f) Destroy(gameObject);
    }

    void OnDestroy()
    {
        foreach (var m in mats) if (m != null) Destroy(m);
    }
}
