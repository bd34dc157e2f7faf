/*
 * Builds short-lived visual effects for earth and stone abilities: a row of rising spikes, a
 * ground circle, two grasping stone hands, a timed stone wall, orbiting armour plates, a floating
 * red orb, and a star-shaped polyline helper. Most classes derive from EdwardKitFx: they call
 * Hook() first in Init, set the inherited life, and animate in Tick(k) from the inherited elapsed
 * time t. The wall is a plain MonoBehaviour that runs its own Update timer, carries a real
 * BoxCollider and, on the server, a carving NavMeshObstacle, and destroys itself when its time
 * runs out or when a round starts or ends. The spikes and the hands guard their impact sound and
 * crush dust with flags so each plays only once.
 */
using System;
using System.Collections.Generic;
using Mirror;
using Unity.Cinemachine;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // 异能板 — 上钉子、出地刺
    internal class EdwardSpikesFx : EdwardKitFx
    {
        /// <summary>
        /// Parallel per-spike lists: index i in spikes, rise and puffed all describe the same
        /// spike, so Init must add to all three together.
        /// </summary>
        private readonly List<Transform> spikes = new List<Transform>();
        private readonly List<float> rise = new List<float>();
        private readonly List<bool> puffed = new List<bool>();
        private LineRenderer crackle;
        private Vector3 start;
        private Vector3 end;
        private bool boosted;
        private FMODUnity.EventReference impact;
        /// <summary>
        /// Set when the first spike emerges, so the impact sound plays once per effect rather than
        /// once per spike.
        /// </summary>
        private bool sounded;

        public void Init(Vector3 casterPos, float yaw, float length, float spacing, bool boosted, FMODUnity.EventReference impact)
        {
            Hook();
            this.boosted = boosted;
            this.impact = impact;
            Vector3 dir = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            start = casterPos + dir * 0.6f + Vector3.up * 0.05f;
            end = casterPos + dir * length;
            Material stone = EdwardKitMat.Solid(EdwardFx.Stone);
            Material dark = EdwardKitMat.Solid(EdwardFx.StoneDark);
            // Spikes sit 1.2 units ahead of the caster and then every spacing. Example: length 6,
            // spacing 1 gives floor(4.8 / 1) + 1 = 5 spikes, at 1.2, 2.2, 3.2, 4.2 and 5.2. A
            // length of 1.2 or less still yields one spike through the outer Max.
            int count = Mathf.Max(1, Mathf.FloorToInt((length - 1.2f) / Mathf.Max(0.5f, spacing)) + 1);
            float boost = boosted ? 1.35f : 1f;
            for (int i = 0; i < count; i++)
            {
                Vector3 at = casterPos + dir * (1.2f + i * spacing);
                // 按真实地面落点，不穿墙
                at = Combat.GroundBelow(at + Vector3.up * 0.6f, null, 6f);
                Transform sp = new GameObject("s" + i).transform;
                sp.SetParent(transform, false);
                sp.position = at;
                EdwardFx.Spike(sp, UnityEngine.Random.Range(1.5f, 2.1f) * boost, 0.55f * boost, stone, dark);
                // 两侧小尖刺，像一丛
                for (int s = 0; s < 2; s++)
                {
                    Transform side = new GameObject("side").transform;
                    side.SetParent(sp, false);
                    side.localPosition = new Vector3(UnityEngine.Random.Range(-0.55f, 0.55f), 0f, UnityEngine.Random.Range(-0.4f, 0.4f));
                    EdwardFx.Spike(side, UnityEngine.Random.Range(0.7f, 1.1f) * boost, 0.32f * boost, dark, stone);
                }
                // Starts flattened so the spike is hidden until Tick grows its Y scale at its rise
                // time.
                sp.localScale = new Vector3(1f, 0.001f, 1f);
                spikes.Add(sp);
                // Staggered start times: spike 0 rises at 0.08 s and spike 4 at 0.32 s.
                rise.Add(0.08f + i * 0.06f);   // 从决斗者身边往外挨着钻出来
                puffed.Add(false);
            }
            crackle = Line("crackle", 14);
            // Life covers the last spike's delay plus 1.6 s of standing and retracting. With 5
            // spikes that is 0.08 + 0.3 + 1.6 = 1.98 s.
            life = 0.08f + count * 0.06f + 1.6f;
        }

        protected override void Tick(float k)
        {
            if (crackle != null)
            {
                // The crackle line reaches from start to end over the first 0.35 s and fades out
                // completely by 0.45 s.
                float aCr = Mathf.Clamp01(1f - t / 0.45f);
                EdwardFx.Crackle(crackle, start, Vector3.Lerp(start, end, Mathf.Clamp01(t / 0.35f)) + Vector3.up * 0.05f, 0.25f);
                Fx.SetLine(crackle, boosted ? EdwardFx.Red : EdwardFx.Blue, aCr, 0.08f);
            }
            // Retraction uses the final 0.45 s of life for every spike at once, whatever its rise
            // time.
            float retractAt = life - 0.45f;
            for (int i = 0; i < spikes.Count; i++)
            {
                Transform sp = spikes[i];
                if (sp == null) continue;
                float p = t - rise[i];
                float h;
                // Example: a spike with rise 0.2 has p = 0.06 at t = 0.26, so h = 0.5. It reaches
                // full height once p is 0.12 or more.
                if (p < 0f) h = 0.001f;
                else if (t < retractAt) h = Mathf.Min(1f, p / 0.12f);   // 快速钻出
                else h = Mathf.Clamp01(1f - (t - retractAt) / 0.45f);
                sp.localScale = new Vector3(1f, Mathf.Max(0.001f, h), 1f);
                // Fires on the first frame the spike starts rising. The puffed flag keeps its
                // dust, and the extra red puff when boosted, from repeating.
                if (p >= 0f && !puffed[i])
                {
                    puffed[i] = true;
                    EdwardKitPuff.At(sp.position + Vector3.up * 0.2f, 10, 2.2f, 0.18f, 0.7f, EdwardFx.Dust, EdwardFx.StoneDark, 0.4f, Vector3.up * 1.5f);
                    if (boosted)
                        EdwardKitPuff.At(sp.position + Vector3.up * 0.5f, 6, 2.5f, 0.07f, 0.5f, EdwardFx.Red, Color.white, 0f, Vector3.up);
                    if (!sounded) { sounded = true; Fx.PlaySound(impact, sp.position); }
                }
            }
        }
    }

    // 领域 — 脚下两圈线 + 星光
    internal class EdwardCircleFx : EdwardKitFx
    {
        private LineRenderer outer;
        private LineRenderer inner;
        private LineRenderer star;
        private ParticleSystem sparks;
        private Vector3 center;
        private float radius;
        private Color color;

        /// <summary>
        /// Life is kept at 0.3 s or more and radius at 0.5 or more, so the circle is always visible
        /// and not degenerate.
        /// </summary>
        public void Init(Vector3 at, float radius, float life, Color color)
        {
            Hook();
            this.life = Mathf.Max(0.3f, life);
            this.radius = Mathf.Max(0.5f, radius);
            this.color = color;
            center = at + Vector3.up * 0.06f;
            // The two loops use 48 and 40 points. The star line's 7 points are all written each
            // Tick.
            outer = Line("outer", 48, loop: true);
            inner = Line("inner", 40, loop: true);
            star = Line("star", 7);
            sparks = Fx.NewParticles(transform, "sparks", 120, -0.2f);
        }

        protected override void Tick(float k)
        {
            // The rings grow to full radius over the first 0.2 s. Alpha stays 1 until the progress
            // value k reaches 0.6, then falls to 0 at k = 1; for example, k = 0.8 gives 0.5.
            float grow = Mathf.Clamp01(t / 0.2f);
            float a = 1f - Mathf.Clamp01((k - 0.6f) / 0.4f);
            float r = radius * grow;
            // The rings turn in opposite directions at different speeds, and the inner ring is
            // drawn at 78% of the radius.
            Ring(outer, r, t * 0.5f);
            Ring(inner, r * 0.78f, -t * 0.8f);

            // 星光在内圈转一下
            int n = 7;
            for (int i = 0; i < n; i++)
            {
                // Each step adds 4π/6, or 120°, so the 7 points trace a triangle on the inner ring
                // twice and end back on the first point.
                float ang = (i / (float)(n - 1)) * Mathf.PI * 2f * 2f + t * 0.3f;
                star.SetPosition(i, center + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * (r * 0.78f));
            }
            Fx.SetLine(outer, color, a, 0.07f);
            Fx.SetLine(inner, color, a * 0.8f, 0.04f);
            Fx.SetLine(star, color, a * 0.7f, 0.04f);

            // 环上冒点光晕
            if (sparks != null && a > 0.2f && UnityEngine.Random.value < 0.8f)
            {
                float ang = UnityEngine.Random.value * Mathf.PI * 2f;
                Vector3 at = center + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * r;
                Fx.Emit(sparks, at, Vector3.up * UnityEngine.Random.Range(1f, 2.5f), UnityEngine.Random.Range(0.04f, 0.09f), 0.5f,
                    Color.Lerp(color, Color.white, UnityEngine.Random.value * 0.6f));
            }
        }

        /// <summary>
        /// Spaces the line's positionCount points evenly around a horizontal circle at center. The
        /// angle divides by n, not n - 1, because the line is looped and joins its last point to
        /// its first.
        /// </summary>
        private void Ring(LineRenderer lr, float r, float turn)
        {
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                float a = (i / (float)n) * Mathf.PI * 2f + turn;
                lr.SetPosition(i, center + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * r);
            }
        }
    }

    // 地手 — 两只石手从地里出来抓住目标
    internal class EdwardHandsFx : EdwardKitFx
    {
        private readonly List<Transform> hands = new List<Transform>();
        private readonly List<Transform> fingers = new List<Transform>();
        private float hold;
        private FMODUnity.EventReference impact;
        private bool crumbled;
        /// <summary>
        /// Used only in Init, to size the hands from that NPC's bounds.
        /// </summary>
        private uint npcId;
        private float baseY;

        /// <summary>
        /// Hold is kept at 0.3 s or more. Life adds 0.7 s, which covers the 0.6 s crush that starts
        /// when hold ends.
        /// </summary>
        public void Init(Vector3 at, uint npcId, float seconds, FMODUnity.EventReference impact)
        {
            Hook();
            this.npcId = npcId;
            this.impact = impact;
            hold = Mathf.Max(0.3f, seconds);
            life = hold + 0.7f;
            transform.position = Combat.GroundBelow(at + Vector3.up * 0.5f, null, 4f);   // 手从地面冒出来，不能在半空
            baseY = transform.position.y;

            float size = 1f;
            NpcBehaviour nb = EdwardKit.ById<NpcBehaviour>(npcId);
            if (nb != null)
            {
                Bounds b = Transmute.BoundsOf(nb.gameObject);
                // Hand size follows the NPC's wider horizontal extent. Example: a 1.2-wide NPC
                // gives 1.08, and the result is clamped to 0.7–2.5. Without an NPC the size stays
                // 1.
                size = Mathf.Clamp(Mathf.Max(b.size.x, b.size.z) * 0.9f, 0.7f, 2.5f);
            }

            Material mStone = EdwardKitMat.Solid(EdwardFx.Stone);
            Material mDark = EdwardKitMat.Solid(EdwardFx.StoneDark);
            // 两只手，相对而立
            for (int p = 0; p < 2; p++)
            {
                Transform hand = new GameObject("hand" + p).transform;
                hand.SetParent(transform, false);
                // The hands face opposite ways (0° and 180°, each ±20°). Each is offset 0.55 ×
                // size back along its own facing and 1.2 × size down, so the pair starts buried on
                // opposite sides of the target.
                hand.localRotation = Quaternion.Euler(0f, p * 180f + UnityEngine.Random.Range(-20f, 20f), 0f);
                hand.localPosition = hand.localRotation * new Vector3(0f, -1.2f * size, -0.55f * size);
                hand.localScale = Vector3.one * size;

                // 掌
                Part(hand, new Vector3(0f, 0.55f, 0f), new Vector3(0.62f, 0.75f, 0.22f), Vector3.zero, mStone);
                Part(hand, new Vector3(0f, 0.1f, 0f), new Vector3(0.36f, 0.5f, 0.2f), Vector3.zero, mDark);

                // 拇指
                Transform th = Pivot(hand, new Vector3(0.36f, 0.45f, 0.05f), new Vector3(0f, 0f, -35f));
                Part(th, new Vector3(0f, 0.18f, 0f), new Vector3(0.14f, 0.36f, 0.14f), Vector3.zero, mDark);

                // 四指，每指两节
                for (int f = 0; f < 4; f++)
                {
                    Transform fing = Pivot(hand, new Vector3(-0.24f + f * 0.16f, 0.93f, 0f), Vector3.zero);
                    Part(fing, new Vector3(0f, 0.2f, 0f), new Vector3(0.12f, 0.42f, 0.13f), Vector3.zero, (f % 2 == 0) ? mStone : mDark);
                    Transform tip = Pivot(fing, new Vector3(0f, 0.4f, 0f), Vector3.zero);
                    Part(tip, new Vector3(0f, 0.15f, 0f), new Vector3(0.11f, 0.3f, 0.12f), Vector3.zero, mStone);
                    // The list alternates base joint then tip. Tick relies on this: even indices
                    // curl 55° and odd indices 65°.
                    fingers.Add(fing);
                    fingers.Add(tip);
                }
                hands.Add(hand);
            }
            // Dust and sound mark the hands breaking ground. Tick plays a second set once when the
            // crush begins.
            EdwardKitPuff.At(transform.position + Vector3.up * 0.2f, 18, 2.5f, 0.2f, 0.9f, EdwardFx.Dust, EdwardFx.StoneDark, 0.3f, Vector3.up * 1.2f);
            Fx.PlaySound(impact, transform.position);
        }

        /// <summary>
        /// Creates an empty hinge transform. Parts are placed above it, so rotating the pivot bends
        /// a finger at its base.
        /// </summary>
        private Transform Pivot(Transform parent, Vector3 pos, Vector3 euler)
        {
            Transform p = new GameObject("pivot").transform;
            p.SetParent(parent, false);
            p.localPosition = pos;
            p.localRotation = Quaternion.Euler(euler);
            return p;
        }

        /// <summary>
        /// Every piece of a hand is a cube built through the inherited Shape helper.
        /// </summary>
        private void Part(Transform parent, Vector3 pos, Vector3 scale, Vector3 euler, Material m)
        {
            Shape(parent, PrimitiveType.Cube, pos, scale, euler, m);
        }

        protected override void Tick(float k)
        {
            // The hands rise over 0.25 s, the fingers close between 0.15 and 0.45 s, and the crush
            // runs from hold to hold + 0.6 s.
            float rise = Mathf.Clamp01(t / 0.25f);
            float grab = Mathf.Clamp01((t - 0.15f) / 0.3f);     // 抓紧
            float crush = t > hold ? Mathf.Clamp01((t - hold) / 0.6f) : 0f;   // 捏碎

            for (int h = 0; h < hands.Count; h++)
            {
                Transform hand = hands[h];
                if (hand == null) continue;
                Vector3 lp = hand.localPosition;
                float sc = hand.localScale.x;   // 手有大有小，冒出/捏碎都按各自的尺寸算
                float downFromTop = Mathf.Lerp(-1.2f * sc, -0.15f * sc, Mathf.SmoothStep(0f, 1f, rise));
                // Example with scale 1: y moves from -1.2 to -0.15 as the hand rises, then drops
                // by up to 1.4 more, to -1.55, during the crush.
                lp.y = downFromTop - crush * 1.4f * sc;
                hand.localPosition = lp;
            }
            // 手指合拢
            for (int f = 0; f < fingers.Count; f++)
            {
                if (fingers[f] != null)
                    fingers[f].localRotation = Quaternion.Euler(grab * (f % 2 == 0 ? 55f : 65f) * (1f - crush), 0f, 0f);
            }
            if (crush > 0f && !crumbled)
            {
                crumbled = true;
                EdwardKitPuff.At(transform.position + Vector3.up * 0.6f, 22, 3f, 0.16f, 0.9f, EdwardFx.Dust, EdwardFx.Stone, 1f, Vector3.up);
                Fx.PlaySound(impact, transform.position);
            }
        }
    }

    // 地墙 — 按指定宽高升起一面石墙，到时沉回地下
    internal class EdwardWallFx : MonoBehaviour
    {
        /// <summary>
        /// until is an absolute Time.time deadline, t counts seconds since the wall appeared for
        /// the rise, and sinkT counts seconds since sinking began.
        /// </summary>
        private float until;
        private float height;
        private float t;
        private Transform body;
        private BoxCollider box;
        private UnityEngine.AI.NavMeshObstacle obstacle;
        private bool sinking;
        private float sinkT;
        private LineRenderer crackle;
        private float width;

        /// <summary>
        /// The transform sits at the wall's foot, so the collider and obstacle are centred at half
        /// height.
        /// </summary>
        public void Init(Vector3 floor, float yaw, float seconds, float width, float height)
        {
            this.height = height;
            this.width = width;
            until = Time.time + seconds;
            transform.position = floor;
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);

            box = gameObject.AddComponent<BoxCollider>();
            box.size = new Vector3(width, height, 0.7f);
            box.center = new Vector3(0f, height * 0.5f, 0f);

            // The obstacle is added only where NetworkServer is active. Carving cuts the wall out
            // of the NavMesh, and carveOnlyStationary = false keeps carving updated while it is in
            // place.
            if (NetworkServer.active)
            {
                obstacle = gameObject.AddComponent<UnityEngine.AI.NavMeshObstacle>();
                obstacle.shape = UnityEngine.AI.NavMeshObstacleShape.Box;
                obstacle.size = new Vector3(width, height, 0.9f);
                obstacle.center = new Vector3(0f, height * 0.5f, 0f);
                obstacle.carving = true;
                obstacle.carveOnlyStationary = false;
            }

            // The visible stone is built only when Fx.LineMaterial exists. Without it the wall is
            // the collider alone, and Update skips the body and crackle steps.
            if (Fx.LineMaterial != null)
            {
                body = new GameObject("stone").transform;
                body.SetParent(transform, false);
                Material stone = EdwardKitMat.Solid(EdwardFx.Stone);
                Material dark = EdwardKitMat.Solid(EdwardFx.StoneDark);
                // Example: width 4 gives round(4.44) = 4 strips, each 1.0 wide. Each strip is
                // drawn 2% wider than its slot, so neighbours overlap. The count is clamped to
                // 2–14.
                int strips = Mathf.Clamp(Mathf.RoundToInt(width / 0.9f), 2, 14);
                float each = width / strips;
                for (int i = 0; i < strips; i++)
                {
                    float h = height * UnityEngine.Random.Range(0.92f, 1.06f);
                    // 视觉条带只负责观感，碰撞交给上面那块 BoxCollider
                    Strip(Fx.Part(body, PrimitiveType.Cube,
                        new Vector3(-width * 0.5f + each * (i + 0.5f), h * 0.5f, UnityEngine.Random.Range(-0.06f, 0.06f)),
                        new Vector3(each * 1.02f, h, 0.65f),
                        new Vector3(0f, UnityEngine.Random.Range(-3f, 3f), UnityEngine.Random.Range(-2f, 2f)),
                        i % 3 == 1 ? dark : stone));
                }
                // 顶端一条压顶
                Strip(Fx.Part(body, PrimitiveType.Cube, new Vector3(0f, height * 0.98f, 0f),
                    new Vector3(width * 1.04f, 0.18f, 0.8f), Vector3.zero, dark));
                // The body starts buried by its full height, and Update raises it over 0.4 s.
                body.localPosition = new Vector3(0f, -height, 0f);

                crackle = Fx.NewLine(transform, "crackle");
                crackle.sharedMaterial = Fx.SoftLine;
                crackle.positionCount = 12;

                // 升起那一下扬尘
                EdwardKitPuff.At(floor + Vector3.up * 0.3f, 30, 3f, 0.3f, 1.1f, EdwardFx.Dust, EdwardFx.StoneDark, 0.3f, Vector3.up * 0.8f);
                EdwardKit.Shake(floor, 10f, 0.25f);
            }
            // 回合结束一律撤掉，否则上一局的墙会残留在房间里
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>
        /// Removes the primitive's own collider, so only the wall's BoxCollider blocks, and turns
        /// off shadow casting for the strip.
        /// </summary>
        private static void Strip(GameObject go)
        {
            if (go == null) return;
            Collider c = go.GetComponent<Collider>();
            if (c != null) UnityEngine.Object.Destroy(c);
            Renderer r = go.GetComponent<Renderer>();
            if (r != null) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        private void Kill()
        {
            // The this != null check uses Unity's overloaded equality, so a call on an already
            // destroyed component does nothing.
            if (this != null) UnityEngine.Object.Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // At the deadline the collider and obstacle are removed at once, so the wall stops
            // blocking and carving while it sinks.
            if (!sinking && Time.time >= until)
            {
                sinking = true;
                if (box != null) UnityEngine.Object.Destroy(box);
                if (obstacle != null) UnityEngine.Object.Destroy(obstacle);
                if (body != null)
                    EdwardKitPuff.At(transform.position + Vector3.up * 0.3f, 20, 2.5f, 0.25f, 0.9f, EdwardFx.Dust, EdwardFx.StoneDark, 0.3f, Vector3.up);
            }
            if (body != null)
            {
                // Sinking drops the body linearly from 0 to -height over 0.6 s. Rising eases from
                // -height to 0 over the first 0.4 s. A ±0.02 sideways jitter applies only while
                // the body is moving.
                float rise = sinking
                    ? -height * Mathf.Clamp01((sinkT += Time.deltaTime) / 0.6f)
                    : -height * (1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.4f)));
                body.localPosition = new Vector3(
                    UnityEngine.Random.Range(-0.02f, 0.02f) * ((t < 0.4f || sinking) ? 1f : 0f), rise, 0f);
            }
            if (crackle != null)
            {
                // The crackle runs along the wall's front base edge and fades out over the first
                // 0.5 s.
                float a = Mathf.Clamp01(1f - t / 0.5f);
                Vector3 l = transform.TransformPoint(new Vector3(-width * 0.5f, 0.05f, 0.45f));
                Vector3 r = transform.TransformPoint(new Vector3(width * 0.5f, 0.05f, 0.45f));
                EdwardFx.Crackle(crackle, l, r, 0.2f);
                Fx.SetLine(crackle, EdwardFx.Blue, a, 0.07f);
            }
            // The object is removed once the 0.6 s sink has finished.
            if (sinking && sinkT >= 0.6f) UnityEngine.Object.Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    // 装甲 — 贴在目标身上的方片甲
    internal class EdwardPlatingFx : EdwardKitFx
    {
        // 再蓝一点，跟石头金属灰区分开
        private static readonly Color Steel = new Color(0.75f, 0.8f, 0.86f, 1f);
        private readonly List<Transform> plates = new List<Transform>();
        private Transform target;
        private Vector3 at;
        private LineRenderer ring;
        private ParticleSystem glints;

        public void Init(Transform target, Vector3 at, float armorSeconds)
        {
            Hook();
            this.target = target;
            this.at = at;
            // Life is at least 1.4 s, long enough for the plates to finish assembling at 1.1 s.
            life = Mathf.Max(1.4f, armorSeconds);
            Material mat = EdwardKitMat.Solid(Steel, 0.15f);
            // 六片方片甲，从外圈转着收拢贴住
            for (int i = 0; i < 6; i++)
            {
                // Six plates are created at the origin; Tick positions them every frame.
                GameObject pl = Shape(transform, PrimitiveType.Cube, Vector3.zero, new Vector3(0.32f, 0.22f, 0.04f), Vector3.zero, mat);
                if (pl != null) plates.Add(pl.transform);
            }
            ring = Line("ring", 32, loop: true);
            glints = Fx.NewParticles(transform, "glints", 80, -0.3f);
            EdwardKitPuff.At(Center() + Vector3.up * 0.2f, 24, 1.8f, 0.07f, 0.8f, EdwardFx.Blue, Color.white, -0.2f, Vector3.up);
        }

        /// <summary>
        /// Follows the target while it exists, falls back to the fixed point otherwise, and lifts 1
        /// unit to roughly chest height.
        /// </summary>
        private Vector3 Center() { return (target != null ? target.position : at) + Vector3.up * 1f; }

        protected override void Tick(float k)
        {
            Vector3 c = Center();
            // Over 1.1 s the plates slow from 6 to 2 rad/s and spiral in from radius 1.4 to 0.38.
            // Their heights move from 0.9 into three rows at -0.2, 0.1 and 0.4 chosen by i % 3.
            float assemble = Mathf.Clamp01(t / 1.1f);
            for (int i = 0; i < plates.Count; i++)
            {
                Transform pl = plates[i];
                if (pl == null) continue;
                float ang = (i / (float)plates.Count) * Mathf.PI * 2f + t * (6f - assemble * 4f);
                float radius = Mathf.Lerp(1.4f, 0.38f, assemble);
                float ySpread = Mathf.Lerp(0.9f, -0.2f + (i % 3) * 0.3f, assemble);
                pl.position = c + new Vector3(Mathf.Cos(ang) * radius, ySpread, Mathf.Sin(ang) * radius);
                pl.rotation = Quaternion.LookRotation(new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)));
                // After 1.3 s the plates are hidden, and only the ring and glints remain for the
                // rest of life.
                pl.gameObject.SetActive(t < 1.3f);
            }
            // Fades out over the last 0.6 s of life.
            float a = 1f - Mathf.Clamp01((t - (life - 0.6f)) / 0.6f);
            if (ring != null)
            {
                int n = ring.positionCount;
                Vector3 baseP = c - Vector3.up * 0.95f;
                for (int i = 0; i < n; i++)
                {
                    float ang = (i / (float)n) * Mathf.PI * 2f + t;
                    ring.SetPosition(i, baseP + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * (0.7f + Mathf.Sin(t * 3f) * 0.04f));
                }
                // The ring stays invisible until assembly ends at 1.1 s, then shows at half alpha.
                Fx.SetLine(ring, Steel, (t > 1.1f ? 0.5f : 0f) * a, 0.04f);
            }
            if (glints != null && t > 1.1f && UnityEngine.Random.value < 0.15f)
                Fx.Emit(glints, c + UnityEngine.Random.insideUnitSphere * 0.5f, Vector3.up * 0.4f, 0.06f, 0.5f, Steel);
        }
    }

    // 石灵 — 绑在目标身上的一颗红色石灵
    internal class EdwardStoneFx : EdwardKitFx
    {
        private Transform target;
        private Transform orb;
        private Material orbMat;
        private LineRenderer ring;
        private ParticleSystem sparks;

        public void Init(Transform target, float seconds)
        {
            Hook();
            this.target = target;
            life = Mathf.Max(0.5f, seconds);
            // 一颗小球绑在身上
            orbMat = Tinted(EdwardFx.Red);
            GameObject go = Shape(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.22f, Vector3.zero, orbMat);
            orb = go != null ? go.transform : null;
            ring = Line("ring", 36, loop: true);
            sparks = Fx.NewParticles(transform, "sparks", 160, -0.4f);
        }

        protected override void Tick(float k)
        {
            // The effect ends early when its target is destroyed.
            if (target == null) { Destroy(gameObject); return; }
            Vector3 head = target.position + Vector3.up * 1.1f;
            // Fades out over the last 0.8 s of life.
            float a = 1f - Mathf.Clamp01((t - (life - 0.8f)) / 0.8f);
            if (orb != null)
            {
                // 头侧飘着，慢慢转
                orb.position = head + target.right * 0.45f + target.forward * 0.35f + Vector3.up * (0.25f + Mathf.Sin(t * 3f) * 0.05f);
                orb.localScale = Vector3.one * (0.2f + Mathf.Sin(t * 9f) * 0.03f);
                EdwardKitFx.Fade(orbMat, Color.Lerp(EdwardFx.Red, Color.white, 0.2f + Mathf.Sin(t * 9f) * 0.15f), 0.95f * a);
            }
            // 脚边一道细环作底座标记
            if (ring != null)
            {
                int n = ring.positionCount;
                Vector3 floor = target.position + Vector3.up * 0.05f;
                for (int i = 0; i < n; i++)
                {
                    float ang = (i / (float)n) * Mathf.PI * 2f - t * 0.8f;
                    // The radius wobbles by ±6% in six lobes, which rotate with the ring.
                    float rr = 0.9f * (1f + 0.06f * Mathf.Sin(ang * 6f));
                    ring.SetPosition(i, floor + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * rr);
                }
                Fx.SetLine(ring, EdwardFx.Red, 0.6f * a, 0.05f);
            }
            // 指尖一样的地火星
            if (sparks != null && a > 0.1f)
            {
                // While alpha is above 0.1, two sparks are emitted per frame around the head, 70%
                // red and the rest white.
                for (int i = 0; i < 2; i++)
                {
                    Vector3 at = head + UnityEngine.Random.insideUnitSphere * 0.6f;
                    Fx.Emit(sparks, at, UnityEngine.Random.insideUnitSphere * 1.2f + Vector3.up * 0.6f,
                        UnityEngine.Random.Range(0.03f, 0.07f), 0.35f,
                        UnityEngine.Random.value < 0.7f ? EdwardFx.Red : Color.white);
                }
            }
        }
    }

    // 五角星折线
    internal static class EeveeStarShape
    {
        /// <summary>把 11 点折线画成以 c 为心、a/b 为平面两轴的五角星</summary>
        public static void Draw(LineRenderer lr, Vector3 c, Vector3 a, Vector3 b, float r, float spin)
        {
            // Steps are π/5 (36°), so the 11 points cover a full 360° and point 10 lands on point
            // 0, closing the star. The line needs at least 11 positions. Sin is taken along a and
            // cos along b, so with spin 0 the first tip points along b.
            for (int i = 0; i < 11; i++)
            {
                float th = spin + i * Mathf.PI / 5f;
                float rr = (i % 2 == 0) ? r : r * 0.45f; // 偶点=外轮廓半径，奇点=内收半径（形成尖角）
                lr.SetPosition(i, c + (a * Mathf.Sin(th) + b * Mathf.Cos(th)) * rr);
            }
        }
    }
}
