/*
 * While the pawn is alive and the timer runs, this rescans every 0.5 seconds for up to 24 enemies
 * within radius. It draws one chevron per enemy around the pawn's head, pointing horizontally
 * toward that enemy, and the chevron grows, reddens and pulses faster as the enemy gets closer.
 * Arrow renderers are pooled: the pool only grows, and unused entries are disabled. A round start
 * or end also destroys the object.
 */
using System.Collections.Generic;

using UnityEngine;

using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Spirit Sense on the Absol: pulsing arrows around its head pointing at every living enemy
/// within reach, turning red as they get close. Updates a few times a second and cleans itself up.
/// </summary>
internal class AbsolSenseFx : MonoBehaviour
{
    readonly List<LineRenderer> arrows = new List<LineRenderer>();
    readonly List<NpcBehaviour> found = new List<NpcBehaviour>();
    Pawn pawn;
    float until, radius, next;

    public void Init(Pawn pawn, float seconds, float radius)
    {
        this.pawn = pawn;
        // The radius is at least 2, which also keeps the later closeness division nonzero.
        this.radius = Mathf.Max(2f, radius);
        until = Time.time + Mathf.Clamp(seconds, 0.5f, 120f);

        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }

    void Kill() { if (this != null) { Destroy(gameObject); } }

    void Update()
    {
        if (pawn == null || pawn.IsDead || Time.time >= until)
        {
            Destroy(gameObject);

            return;
        }

        if (Time.time >= next)
        {
            // next starts at 0, so the first Update scans immediately.
            next = Time.time + 0.5f;
            this.found.Clear();
            foreach (NpcBehaviour npc in Combat.FindEnemies(pawn.transform.position, this.radius))
            {
                if (npc != null && this.found.Count < 24)
                {
                    this.found.Add(npc);
                }
            }
        }

        // When fewer enemies are found later, extra arrows stay in the list and are disabled by
        // the loop below.
        while (this.arrows.Count < this.found.Count)
        {
            LineRenderer l = Fx.NewLine(transform, "arrow");
            l.sharedMaterial = Fx.SoftLine;
            l.positionCount = 3;
            this.arrows.Add(l);
        }

        Vector3 head = pawn.transform.position + Vector3.up * 0.75f;

        for (int i = 0; i < this.arrows.Count; i++)
        {
            LineRenderer l = this.arrows[i];

            // An enemy that dies between scans is hidden here until the next rescan drops it.
            if (i >= this.found.Count || this.found[i] == null || this.found[i].IsKilled)
            {
                l.enabled = false;

                continue;
            }

            l.enabled = true;

            Vector3 toEnemy = found[i].CenterPosition - head;
            float dist = toEnemy.magnitude;
            Vector3 dir = DomainHelpers.Flat(toEnemy);

            // An enemy straight above or below the head flattens to a zero vector, so the arrow
            // falls back to world forward instead of normalizing zero.
            if (dir.sqrMagnitude < 0.0001f)
            {
                dir = Vector3.forward;
            }

            dir.Normalize();

            ToshiroKit.Axes(dir, out Vector3 side, out Vector3 _);

            // For example, with radius 10 and an enemy 4 away, closeness is 0.6 and size is 0.18 +
            // 0.22 × 0.6 = 0.312.
            float closeness = 1f - Mathf.Clamp01(dist / this.radius);
            float size = Mathf.Lerp(0.18f, 0.4f, closeness);
            // The tip sits 0.95 + size out from the head and is raised or lowered by 5% of the
            // height difference, capped at ±0.2.
            Vector3 tip = head + dir * (0.95f + size) + Vector3.up * Mathf.Clamp(toEnemy.y * 0.05f, -0.2f, 0.2f);

            // The two back points sit size behind the tip and 0.6 × size to either side, which
            // forms the chevron.
            l.SetPosition(0, tip - dir * size + side * size * 0.6f);
            l.SetPosition(1, tip);
            l.SetPosition(2, tip - dir * size - side * size * 0.6f);

            Color c = Color.Lerp(new Color(0.55f, 0.35f, 0.9f, 1f), Fx.AbsolRed, closeness);
            // The alpha term is 0.6 plus a sine scaled by 0.4 × closeness. Distant enemies hold
            // steady near 0.6, while close ones pulse between 0.2 and 1.0 at up to 12 radians per
            // second.
            Fx.SetLine(l, c, 0.55f + 0.4f * Mathf.Sin(Time.time * (4f + closeness * 8f)) * closeness + 0.05f, 0.05f);
        }
    }

    void OnDestroy()
    {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
    }
}
