/*
 * Draws three stacked rings that spin above an NPC's collider top and go dark one at a time as a
 * countdown runs. When the countdown finishes, the target dies or the target is lost, the object
 * destroys itself. If the countdown had reached at least 0.95 and the target still exists, it
 * first spawns a dark burst and flash. The object subscribes to the round start and end events at
 * Init and unsubscribes in OnDestroy.
 */
using System.Collections.Generic;

using UnityEngine;

using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Doom on the Absol: three spinning rings over the target's head count it down, going dark one
/// by one. When the countdown completes the target is engulfed in a dark burst and flash.
/// </summary>
internal class AbsolDoomFx : MonoBehaviour
{
    NpcBehaviour npc;
    readonly List<LineRenderer> rings = new List<LineRenderer>();
    float start, seconds;

    public void Init(NpcBehaviour npc, float seconds)
    {
        this.npc = npc;
        // Clamping the duration to 0.5–120 seconds keeps the progress division away from zero.
        this.seconds = Mathf.Clamp(seconds, 0.5f, 120f);
        this.start = Time.time;

        for (int i = 0; i < 3; i++)
        {
            LineRenderer l = Fx.NewLine(transform, "ring");
            l.sharedMaterial = Fx.SoftLine;
            l.loop = true;
            l.positionCount = 24;
            rings.Add(l);
        }

        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }

    /// <summary>
    /// Unity's overloaded null check is true for a destroyed component, so a round event arriving
    /// after destruction does not call Destroy again.
    /// </summary>
    void Kill() { if (this != null) { Destroy(gameObject); } }

    void Update()
    {
        float progress = (Time.time - start) / seconds;

        if (npc == null || progress >= 1f || npc.IsKilled)
        {
            // A target killed before 95% of the countdown gets no final burst. A null target also
            // gets no burst.
            if (npc != null && progress >= 0.95f)
            {
                ToshiroKit.Burst(npc.CenterPosition, 50, 3f, 0.3f, 0.9f, new Color(0.05f, 0.02f, 0.08f, 1f), Fx.AbsolDark, -0.2f, 0f);
                ToshiroKit.Flash(npc.CenterPosition, 1.2f, new Color(0.1f, 0f, 0.15f, 0.8f), 0.5f);
            }

            Destroy(gameObject);

            return;
        }

        Collider col = npc.GetComponentInChildren<Collider>();
        // Without a collider, the rings sit 1 unit above the NPC's center.
        float top = col != null ? col.bounds.max.y : npc.CenterPosition.y + 1f;
        Vector3 center = new Vector3(npc.CenterPosition.x, top + 0.45f, npc.CenterPosition.z);

        // For example, progress 0.4 gives floor(1.2) = 1 and remaining = 2, so rings 0 and 1 are
        // lit and ring 2 is dark.
        int remaining = 3 - Mathf.FloorToInt(progress * 3f);

        for (int r = 0; r < 3; r++)
        {
            LineRenderer l = rings[r];

            float radius = 0.22f + r * 0.12f;

            for (int i = 0; i < 24; i++)
            {
                // Ring r turns at 1.5 + r radians per second, so the outer, higher rings spin
                // faster.
                float a = (float)i / 24f * Mathf.PI * 2f + Time.time * (1.5f + r);
                l.SetPosition(i, center + new Vector3(Mathf.Cos(a) * radius, r * 0.12f, Mathf.Sin(a) * radius));
            }

            Fx.SetLine(l, r < remaining ? new Color(0.35f, 0.1f, 0.55f, 1f) : Fx.AbsolDark, r < remaining ? 0.9f : 0.15f, 0.05f);
        }
    }

    void OnDestroy()
    {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
    }
}
