/*
 * Animates one summoned beast striking a single enemy, purely as visuals. Init must run first: it
 * finds the target point and a body radius from the NPC, or uses a point above the given position
 * if the lookup fails. It then lays out a start and end point for the chosen kind and builds the
 * beast from parts under a child transform. Update then runs the approach until `reach`, fires the
 * impact effects once, shrinks the beast as it leaves, and destroys the object when `Life` runs
 * out.
 */
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A summoned beast striking one enemy, in three forms: a shadow hound that
    // rises out of the ground and bites, a winged beast sweeping across the
    // target, or a large beast dropping onto it from above. Locally drawn,
    // visuals only; the hit itself is the caller's to apply.
    internal class MegumiGardenStrikeFx : MonoBehaviour
    {
        /// <summary>
        /// Total lifetime in seconds. The approach and the fade after the hit share this window.
        /// </summary>
        const float Life = 0.95f;
        int kind;
        /// <summary>
        /// World-space points set once by Init. `target` is where the hit lands, and `start` and
        /// `end` bound the beast's path.
        /// </summary>
        Vector3 target, start, end;
        float t;
        Transform beast, jaw;
        /// <summary>
        /// Latches so the impact sound and effects fire on only the first frame after the approach
        /// ends.
        /// </summary>
        bool hit;
        EventReference sound;

        /// <summary>
        /// `kind` 0 is the hound, 1 the winged beast, and any other value the heavy beast. `side`
        /// is a yaw in degrees that picks the horizontal direction the beast comes from.
        /// </summary>
        public void Init(Vector3 at, uint npcId, int kind, float side, EventReference sound)
        {
            this.kind = kind;
            this.sound = sound;
            var npc = MegumiHelpers.NpcById(npcId);
            // Fallback radius, used when no NPC is found.
            float r = 0.8f;
            if (npc != null)
            {
                target = npc.CenterPosition;
                var b = Transmute.BoundsOf(npc.gameObject);
                // Horizontal half-size, clamped to 0.4–3. For example, extents x 0.3 and z 1.2
                // give r = 1.2; a value of 0.1 becomes 0.4, and 5 becomes 3.
                r = Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z), 0.4f, 3f);
                at = npc.transform.position;
            }
            else target = at + Vector3.up;
            // A side of 0 gives world +Z, and 90 gives +X.
            var outward = Quaternion.Euler(0f, side, 0f) * Vector3.forward;
            transform.position = at;
            var dark = MegumiShadow.Ink;
            beast = new GameObject("beast").transform;
            beast.SetParent(transform, false);
            switch (kind)
            {
                case 0: // SHADOW HOUND — the black beast with a biting jaw
                    // The hound starts r + 1.1 out and 0.6 below the root, and its end stops 85%
                    // of the way to the target.
                    start = at + outward * (r + 1.1f) + Vector3.down * 0.6f;
                    end = Vector3.Lerp(start, target, 0.85f);
                    Fx.Bone(beast, new Vector3(0f, -0.6f, -0.3f), Vector3.zero, 0.30f, dark);
                    Fx.Part(beast, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.34f, 0.32f, 0.38f), Vector3.zero, dark);
                    Fx.Part(beast, PrimitiveType.Cube, new Vector3(0f, -0.02f, 0.26f), new Vector3(0.17f, 0.13f, 0.32f), Vector3.zero, dark);
                    Fx.Part(beast, PrimitiveType.Cube, new Vector3(0.09f, 0.18f, -0.02f), new Vector3(0.07f, 0.18f, 0.05f), new Vector3(-10, 0, -12), dark);
                    Fx.Part(beast, PrimitiveType.Cube, new Vector3(-0.09f, 0.18f, -0.02f), new Vector3(0.07f, 0.18f, 0.05f), new Vector3(-10, 0, 12), dark);
                    Fx.Part(beast, PrimitiveType.Sphere, new Vector3(0.08f, 0.06f, 0.16f), Vector3.one * 0.05f, Vector3.zero, MegumiShadow.Glow);
                    Fx.Part(beast, PrimitiveType.Sphere, new Vector3(-0.08f, 0.06f, 0.16f), Vector3.one * 0.05f, Vector3.zero, MegumiShadow.Glow);
                    // Only the hound gets a jaw. For the other kinds it stays null, which Update
                    // checks before rotating it.
                    jaw = new GameObject("jaw").transform;
                    jaw.SetParent(beast, false);
                    jaw.localPosition = new Vector3(0f, -0.09f, 0.10f);
                    Fx.Part(jaw, PrimitiveType.Cube, new Vector3(0f, -0.02f, 0.15f), new Vector3(0.14f, 0.05f, 0.28f), Vector3.zero, dark);
                    // A shadow pool is placed on the ground found below a point one unit above the
                    // hound's start.
                    Fx.MegumiPool(Combat.GroundBelow(start + Vector3.up * 1f, null, 3f), 1.25f, 0.7f);
                    break;
                case 1: // WINGED BEAST — sweeps across the target
                    // The winged beast starts high on the outward side and ends on the opposite
                    // side one unit lower, so its path crosses over the target.
                    start = target + outward * (r + 2.5f) + Vector3.up * 3f;
                    end = target - outward * (r + 2.5f) + Vector3.up * 2f;
                    Fx.Part(beast, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.35f, 0.30f, 0.8f), Vector3.zero, dark);
                    Fx.Part(beast, PrimitiveType.Cube, new Vector3(0.6f, 0f, -0.05f), new Vector3(1.1f, 0.04f, 0.45f), new Vector3(0, 0, -12), dark);
                    Fx.Part(beast, PrimitiveType.Cube, new Vector3(-0.6f, 0f, -0.05f), new Vector3(1.1f, 0.04f, 0.45f), new Vector3(0, 0, 12), dark);
                    Fx.Part(beast, PrimitiveType.Sphere, new Vector3(0f, 0.12f, 0.45f), Vector3.one * 0.26f, Vector3.zero, dark);
                    Fx.Part(beast, PrimitiveType.Sphere, new Vector3(0.07f, 0.16f, 0.55f), Vector3.one * 0.05f, Vector3.zero, MegumiShadow.Glow);
                    Fx.Part(beast, PrimitiveType.Sphere, new Vector3(-0.07f, 0.16f, 0.55f), Vector3.one * 0.05f, Vector3.zero, MegumiShadow.Glow);
                    break;
                default: // HEAVY BEAST — drops onto the target from above
                    start = new Vector3(target.x, target.y + 3.2f, target.z); // above the target
                    // Uses the root height `at`, not the target centre, so the drop ends 0.75
                    // above the NPC's transform position.
                    end = new Vector3(target.x, at.y + 0.75f, target.z);      // lands just above the target's feet
                    Fx.Part(beast, PrimitiveType.Capsule, Vector3.zero, new Vector3(1.1f, 0.75f, 1.1f), Vector3.zero, dark);
                    Fx.Part(beast, PrimitiveType.Capsule, Vector3.down * 0.7f, new Vector3(1.2f, 0.06f, 1.2f), Vector3.zero, MegumiShadow.Ivory);
                    break;
            }
            beast.position = start;
            // The length guard avoids calling LookRotation with a zero vector, for example when
            // start equals end.
            beast.rotation = Quaternion.LookRotation((end - start).sqrMagnitude > 0.0001f ? (end - start).normalized : Vector3.forward);
            if (kind == 2) beast.rotation = Quaternion.identity; // stays upright while dropping
            // This is only the starting size; Update's first frame resets the scale from its own
            // lerp.
            beast.localScale = Vector3.one * 0.2f;
        }

        void Update()
        {
            t += Time.deltaTime;
            if (t >= Life) { Destroy(gameObject); return; }
            // The winged beast needs 0.5 s to reach the target, the others 0.38 s.
            float reach = kind == 1 ? 0.5f : 0.38f;
            if (t <= reach)
            {
                // The heavy beast accelerates (u²), while the others ease out. At u = 0.5, the
                // heavy beast's e is 0.25 and the others' is 0.75.
                float u = t / reach, e = kind == 2 ? u * u : 1f - (1f - u) * (1f - u);
                // At e = 1, the winged beast sits halfway between the target and `end`, so it
                // passes through the target on the way.
                Vector3 p = kind == 1
                    ? Vector3.Lerp(Vector3.Lerp(start, target, e), Vector3.Lerp(target, end, e), e * 0.5f) // arcs through the prey
                    : Vector3.Lerp(start, end, e);
                beast.position = p;
                // Grows from 0.3 and reaches full size at the midpoint of the approach.
                beast.localScale = Vector3.one * Mathf.Lerp(0.3f, 1f, Mathf.Clamp01(u * 2f));
                // The jaw opens from 5° to 40° during the approach.
                if (jaw != null) jaw.localRotation = Quaternion.Euler(Mathf.Lerp(5f, 40f, u), 0f, 0f);
            }
            else
            {
                if (!hit)
                {
                    hit = true;
                    // Snaps the jaw shut at the bite.
                    if (jaw != null) jaw.localRotation = Quaternion.Euler(2f, 0f, 0f);
                    Fx.PlayQuiet(sound, target, 0.6f);
                    Fx.MegumiSplash(target, 0.7f, 12);
                    if (kind == 1) Fx.Zap(beast.position, target);
                    if (kind == 2) Fx.Shake(target, 8f, 0.2f);
                }
                // Normalises the time after the hit: 0.57 s for the hound and heavy beast, 0.45 s
                // for the winged one.
                float u = Mathf.Clamp01((t - reach) / (Life - reach));
                // Frame-rate independent smoothing keeps the winged beast gliding on toward `end`.
                if (kind == 1) beast.position = Vector3.Lerp(beast.position, end, 1f - Mathf.Exp(-Time.deltaTime * 6f));
                else beast.position += (kind == 2 ? Vector3.up * 2f : Vector3.down * 1.6f) * Time.deltaTime;
                // Shrinks linearly, floored at 0.02.
                beast.localScale = Vector3.one * Mathf.Max(0.02f, 1f - u);
            }
        }
    }
}
