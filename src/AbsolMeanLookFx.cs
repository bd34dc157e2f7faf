/*
 * Marks an NPC with two floor rings around a fixed center and with an eye that floats above the
 * NPC and pulses. The outer ring is plain and the inner ring is wavy. The eye is built from three
 * stacked spheres whose materials are collected in mats and released in OnDestroy. The object
 * destroys itself when the timer runs out, when the NPC is killed, or when a round starts or ends.
 */
using System.Collections.Generic;

using UnityEngine;

using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// A marked enemy gets the mean look: a dark eye above it and a pulsing ring at its feet, until
/// the timer runs out, the enemy dies or the round changes.
/// </summary>
internal class AbsolMeanLookFx : MonoBehaviour
{
    NpcBehaviour npc;
    LineRenderer ring, inner;
    Transform eye;
    readonly List<Material> mats = new List<Material>();
    float until, t, radius;
    Vector3 center;

    public void Init(NpcBehaviour npc, Vector3 center, float radius, float seconds)
    {
        this.npc = npc;
        // The rings sit 0.06 above the point that ToshiroKit.FloorAt returns, and they stay there
        // even if the NPC moves.
        this.center = ToshiroKit.FloorAt(center) + Vector3.up * 0.06f;
        this.radius = radius;
        // until is an absolute time, and the duration is clamped to 0.5–60 seconds.
        until = Time.time + Mathf.Clamp(seconds, 0.5f, 60f);

        ring = Circle("ring");
        inner = Circle("inner");

        eye = new GameObject("eye").transform;
        eye.SetParent(transform, false);
        // The three layers step further along local negative z. The camera-facing rotation in
        // Update puts that side toward the viewer, so the later layers sit in front of the earlier
        // ones.
        ToshiroKit.Glow(eye, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.7f, 0.28f, 0.08f), Vector3.zero, new Color(0.08f, 0.02f, 0.1f, 0.85f), mats);
        ToshiroKit.Glow(eye, PrimitiveType.Sphere, new Vector3(0f, 0f, -0.03f), new Vector3(0.24f, 0.24f, 0.08f), Vector3.zero, new Color(1f, 0.12f, 0.2f, 1f), mats);
        ToshiroKit.Glow(eye, PrimitiveType.Sphere, new Vector3(0f, 0f, -0.05f), new Vector3(0.06f, 0.2f, 0.06f), Vector3.zero, new Color(0f, 0f, 0f, 1f), mats);

        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }

    LineRenderer Circle(string name)
    {
        LineRenderer l = Fx.NewLine(transform, name);
        l.sharedMaterial = Fx.SoftLine;
        l.loop = true;
        l.positionCount = 64;
        return l;
    }

    void Kill() { if (this != null) { Destroy(gameObject); } }

    void Update()
    {
        t += Time.deltaTime;

        // A destroyed NPC, unlike a killed one, does not end the effect. The rings then stay until
        // the timer expires, and the eye stops following.
        if (Time.time >= until || (npc != null && npc.IsKilled))
        {
            Destroy(gameObject);

            return;
        }

        // The pulse swings between 0.55 and 0.85, about 1.4 times per second.
        float pulse = 0.7f + Mathf.Sin(t * 9f) * 0.15f;

        for (int i = 0; i < 64; i++)
        {
            float a = (float)i / 64f * Mathf.PI * 2f;
            Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            ring.SetPosition(i, center + dir * radius);
            // The inner radius is radius - 0.35, rippling by ±0.12 in six lobes that drift with t.
            // For example, radius 2 gives an inner radius between 1.53 and 1.77.
            inner.SetPosition(i, center + dir * (radius - 0.35f + Mathf.Sin(a * 6f + t * 4f) * 0.12f));
        }

        Fx.SetLine(ring, Fx.AbsolDark, pulse, 0.18f);
        Fx.SetLine(inner, Fx.AbsolRed, 0.5f * pulse, 0.05f);

        if (npc != null && eye != null)
        {
            Collider col = npc.GetComponentInChildren<Collider>();
            float top = col != null ? col.bounds.max.y : npc.CenterPosition.y + 1f;
            eye.position = new Vector3(npc.CenterPosition.x, top + 0.6f + Mathf.Sin(t * 2f) * 0.05f, npc.CenterPosition.z);

            Camera cam = Camera.main;
            if (cam != null)
            {
                // The eye's forward axis points away from the camera, so its negative-z side faces
                // the viewer.
                eye.rotation = Quaternion.LookRotation(eye.position - cam.transform.position);
            }

            // The eye's scale breathes by ±8%.
            eye.localScale = Vector3.one * (1f + Mathf.Sin(t * 3f) * 0.08f);
        }
    }

    void OnDestroy()
    {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
        ToshiroKit.FreeMats(mats);
    }
}
