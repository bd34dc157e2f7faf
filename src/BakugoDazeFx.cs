/*
 * Circles four small gold cubes around the head of an NPC found by id, following it while it
 * lives. The stars fade out over the last 0.4 s of the effect's life.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Four little gold stars circling a punched NPC's head.</summary>
internal class BakugoDazeFx : LawKitAnim
{
    private readonly List<Transform> stars = new();
    private NpcBehaviour npc;
    private Material mat;

    public void Init(uint npcId, Vector3 at, float seconds)
    {
        // Lifetime never drops below 0.3 s, even for a zero or negative request.
        Begin(Mathf.Max(0.3f, seconds));
        npc = LawKit.Npc(npcId);
        transform.position = at;

        mat = Mat(Fx.BakugoYellow);
        for (int i = 0; i < 4; i++)
            stars.Add(Part(PrimitiveType.Cube, Vector3.zero, Vector3.one * 0.10f, new Vector3(45, 45, 0), mat, null).transform);
    }

    protected override void Tick(float k)
    {
        // If the id matches no NPC, the stars stay at the given point and circle at a fixed height
        // of 1.9.
        if (npc != null)
        {
            // A killed NPC ends the effect at once rather than leaving stars over a corpse.
            if (npc.IsKilled) { Destroy(gameObject); return; }
            transform.position = npc.transform.position;
        }

        // Head height estimated from the NPC's centre, never lower than 1.2.
        float head = npc != null ? Mathf.Max(1.2f, (npc.CenterPosition.y - npc.transform.position.y) * 2f + 0.3f) : 1.9f;
        for (int i = 0; i < stars.Count; i++)
        {
            // Each star is a quarter turn ahead of the last, so the four sit 90 degrees apart; the
            // orbit turns at 4 radians per second.
            float a = t * 4f + i * Mathf.PI * 0.5f;
            stars[i].localPosition = new Vector3(Mathf.Cos(a) * 0.45f, head + Mathf.Sin(a * 2f) * 0.05f, Mathf.Sin(a) * 0.45f);
            stars[i].localRotation = Quaternion.Euler(45, t * 300f, 45);
        }
        // Alpha is the remaining time over 0.4 s: with 0.2 s left it is 0.5, and above 0.4 s left
        // it stays 1.
        Fx.SetColor(mat, new Color(1f, 0.9f, 0.45f, Mathf.Clamp01((life - t) / 0.4f)));
    }
}
