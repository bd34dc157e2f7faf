/*
 * Builds a set of arms around a base point, either an NPC or a fixed spot, and animates them
 * before removing itself. Init creates the arms and records their offsets, Place moves them every
 * frame so they follow the NPC, and Update scales them through grow, hold and shrink phases before
 * destroying the object. The arms and roots lists are filled together and read by the same index,
 * so they must stay the same length.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A ring of petaled arms grows around the target (or a spot), holds for a while and then shrinks away.
    internal class RobinArmsFx : OnePieceAnim
    {
        private NpcBehaviour npc;     // the pulled-in NPC, when there is one
        private Vector3 at;
        private float seconds;
        private bool ring;            // the wide ring on the floor
        private bool squeezed;
        private readonly List<Transform> arms = new List<Transform>();
        private readonly List<Vector3> roots = new List<Vector3>();

        public void Init(NpcBehaviour npc, Vector3 at, float seconds, bool ring)
        {
            Hook();
            this.npc = npc;
            this.at = at;
            // The hold is floored at 0.2s, so a requested 0.1 becomes 0.2.
            this.seconds = Mathf.Max(0.2f, seconds);
            this.ring = ring;
            int n = ring ? 8 : 6;
            for (int i = 0; i < n; i++)
            {
                // The arms are spaced evenly with a small jitter in radians: with 8 arms, each
                // step is 45° plus or minus about 8.6°.
                float a = i * Mathf.PI * 2f / n + Random.Range(-0.15f, 0.15f);
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                // Roots are offsets from Base(), not world positions. Ring roots lie flat at 1.1
                // out; holding roots sit at 0.55 out with a random height.
                roots.Add(ring ? dir * 1.1f : dir * 0.55f + Vector3.up * Random.Range(-0.25f, 0.35f));
                Transform arm = Fx.RobinArm(transform, ring ? 1.2f : 0.7f, ring ? 0.09f : 0.07f);
                // Each arm starts almost invisible, and Update grows it.
                arm.localScale = Vector3.one * 0.01f;
                arms.Add(arm);
            }
            Place();
            Fx.RobinPetals(Base() + Vector3.up * (ring ? 0.2f : 0.9f), 1f, 24);
        }

        private Vector3 Base()
        {
            // Ring arms sit at the NPC's transform position, while holding arms centre on its
            // CenterPosition.
            if (npc != null) return ring ? npc.transform.position : npc.CenterPosition;
            return at;
        }

        private void Place()
        {
            Vector3 b = Base();
            transform.position = b;
            for (int i = 0; i < arms.Count; i++)
            {
                Transform a = arms[i];
                // Destroyed arms are skipped, and i still indexes roots, so the offsets stay
                // matched.
                if (a == null) continue;
                Vector3 wrist = b + roots[i];
                a.position = wrist;
                // ring arms point up toward the body's middle; holding arms wrap around it
                Vector3 toward = (ring ? b + Vector3.up * 0.9f : b) - wrist;
                // Crossing with up turns the inward vector sideways. Adding 0.3 of the inward
                // vector makes the arm curl around the base instead of pointing at it.
                if (!ring) toward = Vector3.Cross(toward, Vector3.up) + toward * 0.3f;
                // A near-zero direction is skipped so a zero vector is never normalized.
                if (toward.sqrMagnitude > 0.0001f) a.rotation = Quaternion.FromToRotation(Vector3.up, toward.normalized);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            float grow = Mathf.Clamp01(t / 0.3f);
            // For example, with seconds=2: at t=0.15, grow is 0.5; at t=2.175, away is 0.5; at
            // t≥2.35, away is 1 and the object is destroyed.
            float away = Mathf.Clamp01((t - seconds) / 0.35f);
            float s = grow * (1f - away);
            // The squeezed flag makes this burst fire once, and only for holding arms.
            if (!ring && !squeezed && t >= seconds)
            {
                squeezed = true;
                Fx.RobinPetals(Base(), 1.2f, 30);
                OnePieceFx.Burst(Base(), 0.8f, new Color(1f, 1f, 1f, 1f), Fx.RobinPetal, 12);
            }
            Place();
            // the holding arms tighten just before they let go; the ring only breathes
            float squeeze = ring ? 1f + Mathf.Sin(t * 6f) * 0.04f : 1f + Mathf.Clamp01((t - seconds + 0.15f) / 0.15f) * 0.25f;
            foreach (Transform a in arms)
            {
                // The scale is floored at 0.001 so it never collapses to zero.
                if (a != null) a.localScale = Vector3.one * Mathf.Max(0.001f, s * squeeze);
            }
            if (away >= 1f)
            {
                if (ring) Fx.RobinPetals(Base() + Vector3.up * 0.3f, 1f, 16);
                Destroy(gameObject);
            }
        }
    }
}
