/*
 * Builds a small kitchen sink out of primitives in front of a player or NPC and loops a
 * plate-washing animation until a timer runs out or the target is gone. Init takes its size and
 * placement from the target's scale or bounds, then calls Build. Build creates the parts and keeps
 * the transforms that later frames move. Each Update advances the shared clock t, fades the whole
 * sink in or out, animates the water, suds and bubbles, and then calls Wash. Wash turns t into a
 * cycle count and a phase within the current cycle. Every material created along the way is kept
 * so OnDestroy can free it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand {
    /// <summary>
    /// Init must run before the first Update, because Update returns early while root is still
    /// null.
    /// </summary>
    internal class InoSinkFx : MonoBehaviour {
        private const int StackSize = 5;
        private const float Cycle = 2.3f;        // scrub + turn + place a plate

        private YAPYAP.NpcBehaviour npc;
        private YAPYAP.Pawn pawn;
        /// <summary>
        /// t is the time since spawn in seconds, and s is the size factor applied to the whole
        /// sink, with 1 being a 1.75-unit-tall target.
        /// </summary>
        private float duration, t, s;
        private bool gone;
        private Transform root, washing, sponge, water;
        private readonly List<Transform> stack = new List<Transform>();
        private readonly List<Transform> rack = new List<Transform>();
        private readonly List<Transform> suds = new List<Transform>();
        private readonly List<Material> mats = new List<Material>();
        private ParticleSystem bubbles;
        /// <summary>
        /// cycleShown starts at -1 so that cycle 0, on the first Wash call, already counts as a new
        /// cycle and sets up the stack.
        /// </summary>
        private int washed, cycleShown = -1;
        private Vector3 stackTop, basinCenter, rackBase;
        private float plateRadius;

        public void Init(uint targetId, Vector3 at, float yaw, float seconds, bool isPlayer) {
            // Any duration below one second, including zero or a negative value, is raised to one
            // second.
            duration = Mathf.Max(1f, seconds);
            float height = 1.75f;
            Vector3 stand = at;
            float presence = 0.35f;
            // If the id isn't spawned, the defaults stand: height 1.75 gives s = 1, the sink is
            // placed from `at`, and presence is 0.35.
            if (NetworkClient.spawned.TryGetValue(targetId, out NetworkIdentity ni) && ni != null) {
                if (isPlayer) {
                    pawn = ni.GetComponent<Pawn>();
                    // Player height comes from the vertical world scale, clamped to 0.2–3; for
                    // example, a scale of 2 gives 3.5, which makes s = 2.
                    if (pawn != null)
                        height = 1.75f * Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
                } else {
                    npc = ni.GetComponent<NpcBehaviour>();
                    if (npc != null) {
                        Bounds b = Transmute.BoundsOf(npc.gameObject);
                        height = Mathf.Max(0.4f, b.size.y);
                        // presence is three quarters of the NPC's wider horizontal half-extent, so
                        // larger bodies push the sink further out.
                        presence = Mathf.Max(b.extents.x, b.extents.z) * 0.75f;
                        // The stand point is lowered to just above the bottom of the bounds, so a
                        // high `at` doesn't leave the sink floating.
                        stand = new Vector3(at.x, Mathf.Min(at.y, b.min.y + 0.05f), at.z);
                    }
                }
            }
            // The factor is clamped, for example height 0.5 → 0.286 → 0.55, and height 5 → 2.86 →
            // 2.4.
            s = Mathf.Clamp(height / 1.75f, 0.55f, 2.4f);

            Vector3 fwd = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            float depth = 0.55f * s;                 // the basin's own depth
            root = new GameObject("sink").transform;
            root.SetParent(transform, false);
            // With the defaults (s = 1), the sink's centre sits 0.35 + 0.2 + 0.275 = 0.825 units
            // along fwd.
            root.position = stand + fwd * (presence + 0.2f * s + depth * 0.5f);
            // The sink is turned to face back toward the target.
            root.rotation = Quaternion.LookRotation(-fwd);
            root.localScale = Vector3.one * s;

            // Build places every part in root's local space, so the scale set just above applies
            // to all of them.
            Build();
            // Sparkle is only a fallback for when GamePoof returns false.
            if (!Fx.GamePoof(root.position + Vector3.up * 0.5f * s, 0.6f * s)) Fx.Sparkle(root.position + Vector3.up * 0.6f * s, Color.white, 0.8f * s);
        }

        /// <summary>
        /// Both helpers record their material in mats, which is what lets OnDestroy release it.
        /// </summary>
        private Material Solid(Color c, float glow) { Material m = Fx.Solid(c, glow); mats.Add(m); return m; }
        private Material Clear(Color c) { Material m = Fx.Tinted(c); mats.Add(m); return m; }

        private void Build() {
            // Counter and cabinet.
            Material wood = Solid(new Color(0.9f, 0.86f, 0.74f), 0.08f);
            Material woodDark = Solid(new Color(0.55f, 0.5f, 0.42f), 0.04f);
            Material steel = Solid(new Color(0.72f, 0.76f, 0.8f), 0.08f);
            Material chrome = Solid(new Color(0.78f, 0.8f, 0.84f), 0.12f);
            Fx.SetSmoothness(chrome, 0.75f);
            Material basin = Solid(new Color(0.22f, 0.25f, 0.3f), 0.02f);
            Material plate = Solid(new Color(0.97f, 0.97f, 0.94f), 0.15f);
            Material clean = Solid(new Color(0.45f, 0.62f, 0.85f), 0.1f);
            Material water_ = Clear(new Color(0.65f, 0.85f, 1f, 0.55f));
            Material sponge_ = Solid(new Color(1f, 0.85f, 0.2f), 0.12f);
            Material soap = Solid(new Color(0.25f, 0.6f, 0.3f), 0.05f);
            Material bub = Clear(new Color(1f, 1f, 1f, 0.92f));

            // The unit and its doors.
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0f, 0.207f * 2f, 0f), new Vector3(1f, 0.414f * 2f, 0.55f), Vector3.zero, wood);
            // side takes only the values -1 and 1, giving two doors, each a dark frame with a
            // lighter panel just in front of it and a chrome handle.
            for (int side = -1; side <= 1; side += 2) {
                Fx.Part(root, PrimitiveType.Cube, new Vector3(side * (0.12f * 2f), 0.198f * 2f, 0.55f * 0.5f + 0.006f),
                        new Vector3(0.22f * 2f, 0.333f * 2f, 0.012f), Vector3.zero, woodDark);
                Fx.Part(root, PrimitiveType.Cube, new Vector3(side * (0.12f * 2f), 0.198f * 2f, 0.55f * 0.5f + 0.012f),
                        new Vector3(0.2f * 2f, 0.315f * 2f, 0.012f), Vector3.zero, wood);
                Fx.Part(root, PrimitiveType.Cube, new Vector3(side * 0.06f, 0.279f * 2f, 0.30f),
                        new Vector3(0.02f, 0.06f * 2f, 0.02f), Vector3.zero, chrome);
            }

            // Counter top.
            float top = 0.414f * 2f;
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0f, top + 0.015f * 2f, 0f), new Vector3(1.06f, 0.03f * 2f, 0.6f), Vector3.zero, steel);

            // The bowl.
            float bowlY = top + 0.065f;
            float bowlW = 0.5f, bowlD = 0.341f;
            basinCenter = new Vector3(0f, bowlY, 0.02f);
            Fx.Part(root, PrimitiveType.Cube, basinCenter, new Vector3(bowlW, 0.006f * 2f, bowlD), Vector3.zero, basin);
            Fx.Part(root, PrimitiveType.Cube, basinCenter + new Vector3(0f, 0.012f, bowlD * 0.5f), new Vector3(bowlW + 0.04f, 0.03f, 0.03f), Vector3.zero, chrome);
            Fx.Part(root, PrimitiveType.Cube, basinCenter + new Vector3(0f, 0.012f, -bowlD * 0.5f), new Vector3(bowlW + 0.04f, 0.03f, 0.03f), Vector3.zero, chrome);
            Fx.Part(root, PrimitiveType.Cube, basinCenter + new Vector3(bowlW * 0.5f, 0.012f, 0f), new Vector3(0.03f, 0.03f, bowlD), Vector3.zero, chrome);
            Fx.Part(root, PrimitiveType.Cube, basinCenter + new Vector3(-bowlW * 0.5f, 0.012f, 0f), new Vector3(0.03f, 0.03f, bowlD), Vector3.zero, chrome);

            // The tap comes up at the back and over, and the water runs out of it.
            Vector3 tapBase = new Vector3(0f, top + 0.03f * 2f, -0.209f);
            Fx.Bone(root, tapBase, tapBase + Vector3.up * 0.3f, 0.025f * 2f, chrome);
            Vector3 spout = tapBase + new Vector3(0f, 0.135f * 2f, 0.1f * 2f);
            Fx.Bone(root, tapBase + Vector3.up * 0.3f, spout, 0.02f * 2f, chrome);
            Fx.Part(root, PrimitiveType.Cube, tapBase + new Vector3(-0.05f * 2f, 0.025f * 2f, 0f), new Vector3(0.03f * 2f, 0.015f * 2f, 0.015f * 2f), Vector3.zero, chrome);
            Fx.Part(root, PrimitiveType.Cube, tapBase + new Vector3(0.05f * 2f, 0.025f * 2f, 0f), new Vector3(0.03f * 2f, 0.015f * 2f, 0.015f * 2f), Vector3.zero, chrome);
            // The water is a thin column from the spout down to just above the basin floor, and
            // Update jitters its width every frame.
            water = Fx.Bone(root, spout, new Vector3(spout.x, basinCenter.y + 0.01f * 2f, spout.z), 0.025f, water_).transform;

            // Suds.
            for (int i = 0; i < 9; i++) {
                Vector3 c = new Vector3(UnityEngine.Random.Range(-bowlW * 0.38f, bowlW * 0.38f),
                                        basinCenter.y + 0.02f * 2f,
                                        basinCenter.z + UnityEngine.Random.Range(-bowlD * 0.35f, bowlD * 0.35f));
                // The suds get random sizes here, but Update overwrites their scale every frame.
                suds.Add(Fx.Part(root, PrimitiveType.Sphere, c, Vector3.one * UnityEngine.Random.Range(0.08f, 0.15f), Vector3.zero, bub).transform);
            }

            // The stack to wash, on the left.
            plateRadius = 0.11f;
            stackTop = new Vector3(-0.19f * 2f, top + 0.035f * 2f, 0.02f);
            for (int i = 0; i < StackSize; i++) {
                // Plates are stacked 0.022 units apart going up from stackTop, with index 0 at the
                // bottom; each one gets a blue rim cylinder as a child.
                Transform p = Fx.Part(root, PrimitiveType.Cylinder, stackTop + Vector3.up * (i * 0.011f * 2f),
                                      new Vector3(plateRadius * 2f, 0.004f * 2f, plateRadius * 2f), Vector3.zero, plate).transform;
                Fx.Part(p, PrimitiveType.Cylinder, Vector3.up * 0.4f, new Vector3(1.04f, 0.3f, 1.04f), Vector3.zero, clean);
                stack.Add(p);
            }

            // The dish rack, on the right.
            rackBase = new Vector3(0.36f, top + 0.035f * 2f, 0.02f);
            Fx.Part(root, PrimitiveType.Cube, rackBase + new Vector3(0f, 0.005f, 0f), new Vector3(0.12f * 2f, 0.006f * 2f, 0.15f * 2f), Vector3.zero, chrome);
            for (int i = 0; i < 4; i++)
                Fx.Bone(root, rackBase + new Vector3(-0.05f * 2f, 0f, -0.06f * 2f + i * 0.04f * 2f), rackBase + new Vector3(0.05f * 2f, 0.03f * 2f, -0.06f * 2f + i * 0.04f * 2f), 0.005f * 2f, chrome);

            // The plate in hand.
            washing = Fx.Part(root, PrimitiveType.Cylinder, stackTop, new Vector3(plateRadius * 2f, 0.004f * 2f, plateRadius * 2f), Vector3.zero, plate).transform;
            Fx.Part(washing, PrimitiveType.Cylinder, Vector3.up * 0.4f, new Vector3(1.04f, 0.3f, 1.04f), Vector3.zero, clean);
            washing.gameObject.SetActive(false);

            // The scourer.
            sponge = Fx.Part(root, PrimitiveType.Cube, basinCenter + Vector3.up * 0.06f * 2f, new Vector3(0.05f * 2f, 0.045f, 0.065f), Vector3.zero, sponge_).transform;
            Fx.Part(sponge, PrimitiveType.Cube, new Vector3(0f, 0.55f, 0f), new Vector3(1f, 0.25f, 1f), Vector3.zero, soap);

            bubbles = Fx.NewParticles(transform, "bubbles", 200, -0.05f);
        }

        /// <summary>
        /// When neither an NPC nor a pawn was found, this returns false, so only the duration ends
        /// the effect.
        /// </summary>
        private bool TargetGone() {
            if (npc != null) return npc.IsKilled || !npc.gameObject.activeInHierarchy;
            if (pawn != null) return pawn.IsDead;
            return false;
        }

        private void Update() {
            float dt = Time.deltaTime;
            t += dt;
            // This block runs only once, and pulling t up to duration makes an early end start its
            // fade-out right away.
            if (!gone && (t >= duration || TargetGone())) {
                gone = true;
                if (root != null && !Fx.GamePoof(root.position + Vector3.up * 0.5f * s, 0.6f * s)) Fx.Sparkle(root.position + Vector3.up * 0.6f * s, Color.white, 0.8f * s);
                t = Mathf.Max(t, duration);
            }

            // The fade-in is a 0.3 s SmoothStep, while the fade-out is linear; for example, 0.15 s
            // after ending, a = 0.5.
            float a = gone ? 1f - Mathf.Clamp01((t - duration) / 0.3f) : Mathf.SmoothStep(0f, 1f, t / 0.3f);
            // Destruction waits until the fade-out is complete.
            if (gone && a <= 0f) { Destroy(gameObject); return; }
            if (root == null) return;
            // The floor of 0.01 keeps the scale from reaching zero while the sink is still drawn.
            root.localScale = Vector3.one * s * Mathf.Max(0.01f, a);

            // The water moves.
            if (water != null)
                water.localScale = new Vector3((0.0125f * 2f) * (0.8f + 0.4f * UnityEngine.Random.value), water.localScale.y,
                                               (0.0125f * 2f) * (0.8f + 0.4f * UnityEngine.Random.value));
            // Base sizes cycle through 0.09, 0.12 and 0.15 by index, and a sine with a 1.7-radian
            // offset per index makes them pulse between ×0.65 and ×1.05.
            for (int i = 0; i < suds.Count; i++) {
                float r = 0.85f + 0.2f * Mathf.Sin(t * 3f + i * 1.7f);
                suds[i].localScale = Vector3.one * (0.09f + 0.03f * (i % 3)) * r;
            }

            // The chance per frame is dt × 14, which is roughly 14 bubbles a second (about 0.23
            // per frame at 60 fps); no new bubbles spawn once the effect has ended.
            if (!gone && UnityEngine.Random.value < dt * 14f) {
                // TransformPoint turns the basin-local point into world space, taking root's
                // current fade scale into account.
                Vector3 bw = root.TransformPoint(basinCenter + new Vector3(UnityEngine.Random.Range(-0.2f, 0.2f), 0.06f, UnityEngine.Random.Range(-0.12f, 0.12f)));
                // About 60% of the bubbles are white and the rest pale blue.
                Fx.Emit(bubbles, bw, Vector3.up * UnityEngine.Random.Range(0.25f, 0.6f) * s + UnityEngine.Random.insideUnitSphere * 0.1f,
                        UnityEngine.Random.Range(0.03f, 0.07f) * s, UnityEngine.Random.Range(0.6f, 1.2f),
                        UnityEngine.Random.value < 0.6f ? Color.white : new Color(0.75f, 0.9f, 1f));
            }

            Wash();
        }

        private void Wash() {
            if (washing == null) return;
            // Nothing moves for the first 0.35 s, after which into counts whole cycles and p is
            // the fraction through the current one; for example, at t = 3.0 the phase is 2.65, so
            // into = 1 and p ≈ 0.15.
            float phase = Mathf.Max(0f, t - 0.35f), into = Mathf.Floor(phase / Cycle);
            float p = (phase - into * Cycle) / Cycle;
            // The stack and rack are recomputed only when a new cycle begins, not on every frame.
            if (into != cycleShown) {
                cycleShown = (int)into;
                // Cycle 0 adds nothing; each later cycle counts one more washed plate.
                if (into > 0) washed++;
                // With washed = 0, four stacked plates show because the fifth is the one in hand;
                // with washed = 4, none show; at 5 the stack shows four again.
                int inHand = Mathf.Max(0, StackSize - (washed % StackSize) - 1);
                for (int i = 0; i < stack.Count; i++)
                    stack[i].gameObject.SetActive(i < inHand);
                // row runs from 0 to 5, so the rack holds up to five plates before it is emptied
                // each time washed reaches a multiple of 6.
                int row = washed % (StackSize + 1);
                while (rack.Count < row) {
                    // Clones of the hand plate, including its rim, are stood upright in the rack;
                    // the slot index wraps every four plates, so the fifth plate shares the first
                    // plate's position.
                    Transform q = Instantiate(washing.gameObject, root).transform;
                    q.gameObject.SetActive(true);
                    q.localPosition = rackBase + new Vector3(0f, plateRadius + 0.01f, -0.06f * 2f + (rack.Count % 4) * 0.04f * 2f);
                    q.localRotation = Quaternion.Euler(90f, 0f, 0f);
                    rack.Add(q);
                }
                // At row 0 the loop above added nothing, and here every rack plate is destroyed.
                if (row == 0) { foreach (Transform trn in rack) if (trn != null) Destroy(trn.gameObject); rack.Clear(); }
            }
            // Once the effect has ended, the counts above still update, but the plate and sponge
            // stop moving while root shrinks.
            if (gone) return;

            washing.gameObject.SetActive(true);
            Vector3 top = stackTop + Vector3.up * 0.05f * 2f;
            Vector3 bowl = basinCenter + Vector3.up * 0.08f * 2f;
            Vector3 rackSlot = rackBase + new Vector3(0f, plateRadius + 0.025f * 2f, 0f);
            Vector3 pos; Quaternion rot; Vector3 rubAt;
            // The cycle has three phases: lift from the stack to the bowl (first 15%), scrub (up
            // to 80%), then carry to the rack.
            if (p < 0.15f) {
                float k = Mathf.SmoothStep(0f, 1f, p / 0.15f);
                // The arc rises by sin(kπ) × 0.12 and peaks halfway along.
                pos = Vector3.Lerp(top, bowl, k) + Vector3.up * Mathf.Sin(k * Mathf.PI) * 0.06f * 2f;
                rot = Quaternion.Slerp(Quaternion.identity, Quaternion.Euler(50f, 0f, 0f), k);
                rubAt = bowl + new Vector3(0.06f * 2f, 0.025f * 2f, 0.025f * 2f);
            } else if (p < 0.8f) {
                float k = (p - 0.15f) / 0.65f;
                // The plate wobbles ±4° five times while its yaw goes from 0 to 180; at k = 1 the
                // wobble is zero, so the last pose equals the Slerp start used in the final phase.
                float wob = Mathf.Sin(k * Mathf.PI * 10f) * 4f;
                pos = bowl + new Vector3(0f, Mathf.Sin(k * Mathf.PI * 6f) * 0.005f * 2f, 0f);
                rot = Quaternion.Euler(50f + wob, k * 180f, 0f);
                float orb = k * Mathf.PI * 10f;
                // The sponge's target circles the plate face five times at 0.6 of its radius,
                // turning with the plate.
                rubAt = bowl + (rot * new Vector3(Mathf.Cos(orb) * plateRadius * 0.6f, 0.015f * 2f, Mathf.Sin(orb) * plateRadius * 0.6f));
            } else {
                float k = Mathf.SmoothStep(0f, 1f, (p - 0.8f) / 0.2f);
                pos = Vector3.Lerp(bowl, rackSlot, k) + Vector3.up * Mathf.Sin(k * Mathf.PI) * 0.075f * 2f;
                // The plate ends at 90° about X, the same rotation given to the rack clones.
                rot = Quaternion.Slerp(Quaternion.Euler(50f, 180f, 0f), Quaternion.Euler(90f, 0f, 0f), k);
                rubAt = bowl + new Vector3(0.06f * 2f, 0.025f * 2f, 0.025f * 2f);
            }
            washing.localPosition = pos;
            washing.localRotation = rot;
            if (sponge != null) {
                // The sponge eases toward its target at a rate clamped to at most 1 per frame, so
                // it trails the target rather than jumping to it, and it spins at 220° per second.
                sponge.localPosition = Vector3.Lerp(sponge.localPosition, rubAt, Mathf.Clamp01(Time.deltaTime * 18f));
                sponge.localRotation = Quaternion.Euler(0f, t * 220f, 0f);
            }
        }

        /// <summary>
        /// Only the materials recorded by Solid and Clear are freed here.
        /// </summary>
        private void OnDestroy() { foreach (Material m in mats) if (m != null) Destroy(m); }
    }
}
