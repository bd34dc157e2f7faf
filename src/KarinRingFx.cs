using BepInEx;
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// A ring on the ground that swells out fast from a point, then fades and
// thins until it is gone.
internal class KarinRingFx : MonoBehaviour
{
    LineRenderer ring;
    Vector3 center;
    float radius, life, width;
    Color color;
    float t;

    public void Init(Vector3 at, float radius, float life, Color color, float width)
    {
        // The ring is lifted 0.08 above the point so it isn't drawn inside a flat floor.
        center = at + Vector3.up * 0.08f;
        this.radius = radius;
        // Life is at least 0.1 s, so t / life never divides by zero.
        this.life = Mathf.Max(0.1f, life);
        this.color = color;
        this.width = width;
        ring = Fx.NewLine(transform, "ring");
        ring.sharedMaterial = Fx.SoftLine;
        ring.loop = true;
        ring.positionCount = 48;
        // The ring is drawn once here so the first frame shows it before Update runs.
        Step();
    }

    void Update()
    {
        t += Time.deltaTime;
        if (t >= life) { Destroy(gameObject); return; }
        Step();
    }

    void Step()
    {
        float k = Mathf.Clamp01(t / life);
        // At half its life the ring is already at 75% of its radius.
        float r = radius * (1f - (1f - k) * (1f - k));  // fast out, then lingering
        Fx.Circle(ring, center, Vector3.right, Vector3.forward,
                  Mathf.Max(0.05f, r));
        // Alpha falls to 0, while width never drops below 0.04.
        Fx.SetLine(ring, color, 1f - k, width * (1f - k) + 0.04f);
    }
}
