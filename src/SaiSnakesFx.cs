/*
 * Three ink snakes, each a LineRenderer body plus a sphere head, slither from just in front of the
 * caster along the floor to the target, then wind up it as turning helices. Init records the
 * component under its cast id so EndFor can end it early, measures the target's bounds and builds
 * the snakes; Update then runs approach, coil and ending. At arrive seconds the snakes coil once,
 * which slows the target's animation and plays the sound. Burst comes at arrive+hold, on EndFor,
 * or when the target disappears or is killed: it restores animation speed, splashes ink and
 * destroys the object, and OnDestroy restores again, unregisters and destroys the materials.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using FMODUnity;
using YAPYAP;

namespace JujutsuWand
{
    // SAI: the snakes arrive and BIND. They coil around the target and slow it
    // while the hold lasts, and when the hold is up they burst into ink.
    internal class SaiSnakesFx : MonoBehaviour
    {
        const int Snakes = 3;
        const int Points = 30;
        /// <summary>
        /// Minimum spacing between stored trail points.
        /// </summary>
        const float Segment = 0.09f;
        /// <summary>
        /// Keyed by cast id; a later Init with the same id replaces the entry.
        /// </summary>
        static readonly Dictionary<int, SaiSnakesFx> Active = new Dictionary<int, SaiSnakesFx>();

        int castId;
        string animKey;
        /// <summary>
        /// Set only while a slowdown is applied, so Restore clears it just once.
        /// </summary>
        Transform slowedRoot;
        Transform target;
        NpcBehaviour npc;
        Vector3 fixedTarget;
        /// <summary>
        /// World-space bounds taken once at Init; the coil size comes from them, while Center
        /// follows the moving target through offset.
        /// </summary>
        Bounds bounds;
        Vector3 offset;
        float arrive;
        float hold;
        EventReference sound;
        /// <summary>
        /// Seconds since the first Update; arrive and hold are measured on this clock.
        /// </summary>
        float t;
        bool coiled;
        bool burst;
        readonly List<Snake> snakes = new List<Snake>();
        readonly List<Material> mats = new List<Material>();
        /// <summary>
        /// Scratch buffer that every snake overwrites in turn before SetPositions.
        /// </summary>
        readonly Vector3[] pts = new Vector3[Points];

        class Snake
        {
            public LineRenderer Body;
            public Transform Head;
            public Vector3 Pos;
            /// <summary>
            /// Recent head positions, newest at index 0.
            /// </summary>
            public readonly List<Vector3> Trail = new List<Vector3>();
            public float Phase;
            public float Lateral; // offset across the path
        }

        // The hold ended early. Just disperse.
        public static void EndFor(int castId)
        {
            SaiSnakesFx fx;
            // Unknown ids and effects that have already burst are ignored.
            if (Active.TryGetValue(castId, out fx) && fx != null && !fx.burst) fx.Burst();
        }

        public void Init(int castId, uint targetId, Vector3 casterPos, Vector3 targetPos, float arrive, float hold, EventReference sound)
        {
            this.castId = castId;
            animKey = "SaiSnakes:" + castId;
            Active[castId] = this;
            this.arrive = arrive;
            this.hold = hold;
            this.sound = sound;
            fixedTarget = targetPos;

            NetworkIdentity id;
            // When the target is spawned on this client, its rendered model gives the bounds.
            if (NetworkClient.spawned.TryGetValue(targetId, out id) && id != null)
            {
                target = id.transform;
                npc = id.GetComponent<NpcBehaviour>();
                // Measure the model as it is on screen.
                bounds = Transmute.BoundsOf(id.gameObject);
                offset = bounds.center - target.position;
            }
            else
            {
                // Fallback box 0.8 wide and 1.6 tall, standing on targetPos.
                bounds = new Bounds(targetPos + Vector3.up * 0.8f, new Vector3(0.8f, 1.6f, 0.8f));
                offset = bounds.center - targetPos;
            }

            Vector3 dir = DomainHelpers.Flat(targetPos - casterPos);
            // Start is 1 unit from the caster toward the target, dropped to the floor.
            Vector3 start = Combat.FloorBelow(casterPos + dir * 1f + Vector3.up * 0.5f);
            Vector3 perp = Vector3.Cross(Vector3.up, dir).normalized;
            Material bodyMat = SaiInk.Body();
            Material eyeParts = SaiInk.White();
            // Tracked so that OnDestroy destroys these material instances.
            mats.Add(bodyMat);
            mats.Add(eyeParts);

            for (int i = 0; i < Snakes; i++)
            {
                // Lateral offsets of -0.25, 0 and 0.25 across the path. Phases of 0, 2.1 and 4.2
                // stagger the wiggle and the coil angle.
                Snake s = new Snake { Phase = i * 2.1f, Lateral = (i - 1) * 0.25f };
                s.Pos = start + perp * s.Lateral;
                s.Body = Fx.NewLine(transform, "snake");
                s.Body.positionCount = Points;
                s.Body.numCapVertices = 4;
                // Index 0 is the head end: thin there, full width three quarters along, and 0.85
                // at the tail.
                s.Body.widthCurve = new AnimationCurve(
                    new Keyframe(0f, 0.25f), new Keyframe(0.75f, 1f), new Keyframe(1f, 0.85f));
                Fx.SetLine(s.Body, Fx.SaiInkColor, 1f, 0.085f);
                s.Head = new GameObject("head").transform;
                s.Head.SetParent(transform, false);
                Fx.Part(s.Head, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.11f, 0.08f, 0.16f), Vector3.zero, bodyMat);
                Fx.Part(s.Head, PrimitiveType.Sphere, new Vector3(0.035f, 0.03f, 0.04f), Vector3.one * 0.025f, Vector3.zero, eyeParts);
                Fx.Part(s.Head, PrimitiveType.Sphere, new Vector3(-0.035f, 0.03f, 0.04f), Vector3.one * 0.025f, Vector3.zero, eyeParts);
                // Pre-fills the trail so every line point is valid before the snake moves.
                for (int k = 0; k < Points; k++) s.Trail.Add(s.Pos);
                snakes.Add(s);
            }
        }

        Vector3 Center()
        {
            // Once the target is gone, the stored bounds centre is used.
            return target != null ? target.position + offset : bounds.center;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // The target was destroyed or killed: disperse.
            bool gone = target == null ? !ReferenceEquals(target, null) : npc != null && npc.IsKilled;
            // Disappearance is ignored during the first 0.2 s.
            if (!burst && (t >= arrive + hold || (gone && t > 0.2f))) { Burst(); return; }

            Vector3 c = Center();
            // Coil radius comes from the larger horizontal extent, clamped to 0.2–3. E.g. extent
            // 0.4 gives squeeze 0.46.
            float baseR = Mathf.Clamp(Mathf.Max(bounds.extents.x, bounds.extents.z), 0.2f, 3f);
            float h = Mathf.Clamp(bounds.size.y, 0.3f, 5f);
            float squeeze = baseR * 0.95f + 0.08f;
            // Bottom of the clamped height, centred on the bounds centre.
            float ground = c.y - h * 0.5f;

            if (t >= arrive && !coiled)
            {
                coiled = true;
                Slow();
                Fx.PlayQuiet(sound, c, 0.6f);
            }

            for (int i = 0; i < snakes.Count; i++)
            {
                Snake s = snakes[i];
                // The snakes stay hidden for the first moment of the cast.
                bool shown = t >= 0.55f;
                s.Body.enabled = shown;
                s.Head.gameObject.SetActive(shown);
                if (shown && !coiled)
                {
                    Vector3 goal = new Vector3(c.x, ground, c.z);
                    Vector3 to = goal - s.Pos;
                    to.y = 0f;
                    float remaining = Mathf.Max(0.05f, arrive - t);
                    // Speed is set to reach the goal by arrive; e.g. 6 units with 0.5 s left gives
                    // 12, clamped to 2–30.
                    float speed = Mathf.Clamp(to.magnitude / remaining, 2f, 30f);
                    Vector3 dir = to.sqrMagnitude > 0.0001f ? to.normalized : Vector3.forward;
                    Vector3 sideways = Vector3.Cross(Vector3.up, dir);
                    // Min stops the step from overshooting the goal.
                    s.Pos += dir * Mathf.Min(to.magnitude, speed * dt);
                    Vector3 down = Combat.FloorBelow(s.Pos + Vector3.up * 0.6f, target, 2f);
                    // Floors more than 0.55 above the body are ignored; lower floors pull it down.
                    if (down.y < s.Pos.y + 0.55f) s.Pos.y = down.y; // hover along the ground, not through it
                    // Side-to-side wiggle of up to 0.12 units.
                    Vector3 headPos = s.Pos + sideways * Mathf.Sin(t * 14f + s.Phase) * 0.12f + Vector3.up * 0.05f;
                    // A new trail point is added only after the head moves a full Segment; until
                    // then the newest point slides with it.
                    if ((headPos - s.Trail[0]).sqrMagnitude >= Segment * Segment)
                    {
                        s.Trail.Insert(0, headPos);
                        if (s.Trail.Count > Points) s.Trail.RemoveAt(s.Trail.Count - 1);
                    }
                    else s.Trail[0] = headPos;
                    // Pads any missing points with the oldest one.
                    for (int k = 0; k < Points; k++) pts[k] = s.Trail[Mathf.Min(k, s.Trail.Count - 1)];
                    s.Head.position = headPos;
                    s.Head.rotation = Quaternion.LookRotation(dir);
                }
                else if (shown)
                {
                    // Coiled: the body winds around the target, blending in from the trail.
                    float blend = Mathf.Clamp01((t - arrive) / 0.35f);
                    float breathe = 1f + 0.06f * Mathf.Sin(t * 6f + s.Phase);
                    for (int k = 0; k < Points; k++)
                    {
                        // u runs from 1 at the head to 0 at the tail.
                        float u = 1f - k / (Points - 1f);
                        // 2.3 turns along the body, turning at 0.6 rad per second.
                        float ang = s.Phase + u * Mathf.PI * 2f * 2.3f + t * 0.6f;
                        Vector3 coil = new Vector3(
                            c.x + Mathf.Cos(ang) * squeeze * breathe,
                            ground + 0.1f + u * h * 0.72f,
                            c.z + Mathf.Sin(ang) * squeeze * breathe);
                        Vector3 prev = s.Trail[Mathf.Min(k, s.Trail.Count - 1)];
                        pts[k] = Vector3.Lerp(prev, coil, blend);
                    }
                    if (blend >= 1f)
                    {
                        for (int k = 0; k < Points && k < s.Trail.Count; k++) s.Trail[k] = pts[k];
                    }
                    // Pushes the head 0.05 outward from the coil axis.
                    s.Head.position = pts[0] + (pts[0] - new Vector3(c.x, pts[0].y, c.z)).normalized * 0.05f;
                    Vector3 hd = pts[0] - pts[1];
                    if (hd.sqrMagnitude > 0.00001f)
                        s.Head.rotation = Quaternion.LookRotation(hd.normalized + Vector3.up * 0.4f);
                }
                if (shown) s.Body.SetPositions(pts);
            }
        }

        // SAI: the target's animation is slowed while it is bound.
        void Slow()
        {
            if (target == null) return;
            slowedRoot = target;
            // Slows animation to 0.12 under this cast's key; with no target nothing is slowed.
            AnimSpeed.SetAll(target, animKey, 0.12f);
        }

        void Restore()
        {
            if (slowedRoot != null) AnimSpeed.ClearAll(slowedRoot, animKey);
            slowedRoot = null;
        }

        void Burst()
        {
            // Set first so that later EndFor calls and Update checks do not burst again.
            burst = true;
            Restore();
            foreach (Snake s in snakes)
            {
                // Snakes still hidden before 0.55 s leave no splash.
                if (s.Body == null || !s.Body.enabled) continue;
                // Splashes at points 0, 10 and 20, three per snake.
                for (int i = 0; i < Points; i += 10)
                    Fx.SaiInkSplash(s.Body.GetPosition(i), 0.35f);
            }
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            // Covers destruction that did not go through Burst.
            Restore();
            SaiSnakesFx fx;
            // Removes the entry only if a newer cast with the same id has not replaced it.
            if (Active.TryGetValue(castId, out fx) && fx == this) Active.Remove(castId);
            foreach (Material m in mats) if (m != null) Destroy(m);
        }
    }
}
