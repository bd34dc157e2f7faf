/*
 * Two self-running visual effects, each set up by one Init call and then driven by its own Update
 * timeline until it destroys its own GameObject. GetsugaFx flies a tilted, layered crescent along
 * a straight line, leaks particles while flying, bursts when its travel distance is used up, and
 * fades out. KurohitsugiFx builds a box from walls, a lid, edge lines, a ground seal and twelve
 * spears, then animates them on fixed time marks up to a crush, a shatter into falling shards, and
 * removal. Init must run before the first Update, because Update reads the objects Init creates.
 * Both classes destroy the materials they created in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // Getsuga Tensho: a flying crescent of white and blue reiatsu, tilted off
    // its flight plane, that grows as it leaves the blade and bursts at the end
    // of its travel.
    class GetsugaFx : MonoBehaviour
    {
        const float Tilt = 22f;  // roll of the crescent around the flight direction
        const float Span = 140f; // how much of the circle the crescent covers

        Vector3 from, dir;     // flight start, flight direction
        float travel, speed;   // metres to travel, metres per second
        float width;           // widest point of the crescent
        float t, burstAt = -1f;
        FMODUnity.EventReference impact;

        Transform body;          // tilted holder for the crescent layers
        Vector3[] arc;           // core crescent outline in body-local space
        LineRenderer rim;        // sharp edge drawn along the crescent
        float rimWidth;
        ParticleSystem motes;    // reiatsu leaking off the rim
        Light glow;
        readonly List<Material> materials = new List<Material>();
        readonly List<Color> baseColors = new List<Color>();
        readonly List<Mesh> meshes = new List<Mesh>();

        public void Init(Vector3 from, Vector3 dir, float travel, float speed, float width,
                         FMODUnity.EventReference impact)
        {
            this.from = from;
            // A near-zero direction cannot be normalised, so it falls back to world forward
            // instead of producing NaN positions.
            this.dir = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.forward;
            // Clamps keep the flight from finishing instantly (at least 0.5 m at 1 m/s) and keep
            // the crescent between 1 and 12 m wide.
            this.travel = Mathf.Max(0.5f, travel);
            this.speed = Mathf.Max(1f, speed);
            this.width = Mathf.Clamp(width, 1f, 12f);
            this.impact = impact;

            transform.position = from;
            transform.rotation = Quaternion.LookRotation(this.dir);

            body = new GameObject("crescent").transform;
            body.SetParent(transform, false);
            // The roll sits on the child, so the root can keep looking along the flight direction
            // while the crescent is tilted about that axis.
            body.localRotation = Quaternion.Euler(0f, 0f, Tilt);

            // Three nested arcs: soft aura, blue glow, white core
            float r0 = this.width * 0.5f / Mathf.Sin(70f * Mathf.Deg2Rad);
            // The radius makes 2·r0·sin(70°) equal width, where 70° is half of Span; with width
            // 4.5, r0 ≈ 2.39 and b = 1.
            float b  = this.width / 4.5f;                             // tip thickness
            Vector3[] gAura, gGlow;
            // Render queues 3000, 3001 and 3002 draw the aura first and the white core last, on
            // top.
            Layer("aura", Fx.CrescentMesh(r0 + 0.35f * b, 1.5f * b, Span + 14f, 0.5f, 48, 0f, 0f, out gAura),
                  new Color(0.15f, 0.4f, 1f, 0.28f), 3000);
            Layer("glow", Fx.CrescentMesh(r0 + 0.15f * b, 0.8f * b, Span + 6f, 0.5f, 48, 0f, 0.10f, out gGlow),
                  new Color(Fx.GetsugaBlue.r, Fx.GetsugaBlue.g, Fx.GetsugaBlue.b, 0.65f), 3001);
            Layer("core", Fx.CrescentMesh(r0, 0.34f * b, Span, 0.5f, 48, 1f, 0.35f, out arc),
                   new Color(Fx.GetsugaCore.r, Fx.GetsugaCore.g, Fx.GetsugaCore.b, 0.95f), 3002);

            rim = Fx.NewLine(body, "rim");
            rim.useWorldSpace = false;
            rim.sharedMaterial = Fx.SoftLine;
            // The rim reuses the core outline's points, in local space, so it follows the body's
            // tilt and growth scale.
            rim.positionCount = arc.Length;
            rim.SetPositions(arc);
            // The width curve tapers the rim to zero at both tips and to full width at the middle.
            rim.widthCurve = new AnimationCurve(
                new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
            rimWidth = 0.14f * b;
            Fx.SetLine(rim, Color.white, 0.9f, rimWidth);

            motes = Fx.NewParticles(transform, "motes", 600, 0f);
            glow = Fx.AddLight(gameObject, new Color(0.45f, 0.75f, 1f), 10f);
            glow.intensity = 5f;

            // The crescent grows as it leaves the blade
            body.localScale = Vector3.one * 0.15f;
        }

        /// <summary>
        /// Adds one mesh layer under body and records its mesh, material and base colour. materials
        /// and baseColors stay index-aligned, which SetFade relies on.
        /// </summary>
        void Layer(string name, Mesh mesh, Color color, int queue)
        {
            meshes.Add(mesh);

            GameObject go = new GameObject(name);
            go.transform.SetParent(body, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer r = go.AddComponent<MeshRenderer>();

            Material m = Fx.Tinted(color);
            m.renderQueue = queue;
            r.sharedMaterial = m;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;

            materials.Add(m);
            baseColors.Add(color);
        }

        /// <summary>
        /// Scales only alpha, always from the stored base colour, so repeated calls never compound
        /// the fade.
        /// </summary>
        void SetFade(float k)
        {
            for (int i = 0; i < materials.Count; i++)
            {
                Color c = baseColors[i];
                Fx.SetColor(materials[i], new Color(c.r, c.g, c.b, c.a * k));
            }
        }

        void Update()
        {
            t += Time.deltaTime;

            if (burstAt < 0f)
            {
                // Distance is capped at travel, so a long frame cannot carry the crescent past its
                // end point.
                float travelled = Mathf.Min(travel, speed * t);
                transform.position = from + dir * travelled;

                float grow = Mathf.Clamp01(t / 0.15f);
                // Ease-out growth over 0.15 s: at t = 0.075, grow = 0.5, the eased value is 0.75,
                // and the scale is 0.15 + 0.85·0.75 ≈ 0.79.
                body.localScale = Vector3.one * Mathf.Lerp(0.15f, 1f, 1f - (1f - grow) * (1f - grow));
                // Fast alpha flicker between 0.76 and 1.0 of each layer's base alpha.
                SetFade(0.88f + 0.12f * Mathf.Sin(t * 37f));

                if (arc != null && motes != null)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        // Five motes per frame start at random outline vertices, taken to world
                        // space through body, and drift backward along the flight.
                        Vector3 p = body.TransformPoint(arc[Random.Range(0, arc.Length)]);
                        Fx.Emit(motes, p,
                                -dir * Random.Range(1f, 4f) + Random.insideUnitSphere * 0.6f,
                                Random.Range(0.08f, 0.22f), Random.Range(0.25f, 0.50f),
                                Random.value < 0.5f ? Fx.GetsugaBlue : Color.white);
                    }
                }

                // Reaching the end calls Burst, which sets burstAt and switches later frames to
                // the dissipating branch; for example, travel 20 at speed 40 bursts after 0.5 s.
                if (travelled >= travel) Burst();
                return;
            }

            // Dissipating
            float d = (t - burstAt) / 0.35f;
            if (d >= 3f) { Destroy(gameObject); return; }
            float left = 1f - Mathf.Clamp01(d);
            body.localScale = Vector3.one * Mathf.Lerp(1f, 1.35f, Mathf.Clamp01(d));
            SetFade(left);
            Fx.SetLine(rim, Color.white, 0.9f * left, rimWidth * left);
            if (glow != null) glow.intensity = 10f * left;
        }

        /// <summary>
        /// Records the burst time first, so that Update stops the flight from the next frame on.
        /// </summary>
        void Burst()
        {
            burstAt = t;
            Vector3 p = transform.position;
            if (arc != null)
            {
                for (int i = 0; i < 50; i++)
                {
                    Vector3 q = body.TransformPoint(arc[Random.Range(0, arc.Length)]);
                    Fx.Emit(motes, q,
                            Random.onUnitSphere * Random.Range(2f, 6f) - dir * Random.Range(0f, 3f),
                            Random.Range(0.08f, 0.22f), Random.Range(0.3f, 0.7f),
                            Random.value < 0.5f ? Fx.GetsugaBlue : Color.white);
                }
            }
            // Slash thickness scales with the same tip thickness b used for the layers (2.2 at
            // width 4.5).
            Fx.Slash(p, dir, Fx.GetsugaCore, Fx.GetsugaBlue, 2.2f * (width / 4.5f), 2, 3);
            Fx.PlaySound(impact, p);
            Fx.Shake(p, 16f, 0.35f);
        }

        /// <summary>
        /// Releases the materials from Fx.Tinted and the meshes built in Init, which belong to this
        /// effect.
        /// </summary>
        void OnDestroy()
        {
            foreach (Material m in materials) if (m != null) Destroy(m);
            foreach (Mesh m in meshes) if (m != null) Destroy(m);
        }
    }

    // Kurohitsugi: a seal draws on the ground, black walls rise into a box, the
    // lid closes, spears pierce it from the sides and from above, then the box
    // is crushed and shatters into falling shards.
    class KurohitsugiFx : MonoBehaviour
    {
        /// <summary>
        /// Time marks in seconds from Init: seal 0–0.35; walls from 0.20, each 0.07 s after the
        /// last, over 0.65 s; lid 0.95–1.17; spears 1.15–1.7. crushAt is clamped to at least 1.8,
        /// so the crush always comes after the last spear.
        /// </summary>
        const float SealTime = 0.35f;    // seal draws before anything physical
        const float WallsFrom = 0.20f, WallsTime = 0.65f;
        const float LidAt = 0.95f, LidTime = 0.22f;
        const float SpearsFrom = 1.15f, SpearsTo = 1.7f;

        class Spear
        {
            public Transform T;
            public Vector3 From, To, Dir;
            public float At;
            public bool Landed;
        }

        class Shard
        {
            public Transform T;
            public Vector3 Velocity, Spin;
            public float Size;
        }

        /// <summary>
        /// Wall i is yawed i·90° and pushed out along its own forward, which gives the face order
        /// noted.
        /// </summary>
        readonly Transform[] walls = new Transform[4];   // +Z, +X, -Z, -X
        /// <summary>
        /// Indices 0–3 are the floor ring, 4–7 the vertical edges and 8–11 the top ring, as
        /// UpdateEdges fills them.
        /// </summary>
        readonly LineRenderer[] edges = new LineRenderer[12];
        readonly Vector3[] corners = new Vector3[8];     // floor ring then ceiling ring
        readonly List<Spear> spears = new List<Spear>();
        readonly List<Shard> shards = new List<Shard>();
        readonly List<Material> materials = new List<Material>();

        float size;    // box side length
        float height;  // full box height
        float crushAt; // seconds until the box is crushed
        float t;

        Transform box;
        Transform lid;
        LineRenderer seal, sealInner;
        Material black;
        ParticleSystem motes;
        Light glow;
        FMODUnity.EventReference impact;
        bool crushed, shattered;
        int spearSounds;

        public void Init(Vector3 floor, float size, float height, float yaw, float crushAt,
                         FMODUnity.EventReference formSound, FMODUnity.EventReference impact)
        {
            // Clamps bound the box to 1–12 m wide and 1.5–16 m tall, and put the crush 1.8–5 s
            // after Init.
            this.size = Mathf.Clamp(size, 1f, 12f);
            this.height = Mathf.Clamp(height, 1.5f, 16f);
            this.crushAt = Mathf.Clamp(crushAt, 1.8f, 5f);
            this.impact = impact;

            transform.position = floor;
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);

            // Mat records each created material so that OnDestroy can destroy it.
            black = Mat(Fx.Solid(new Color(0.025f, 0.02f, 0.035f, 1f), 0f, false));
            // Seams and capital bands on the wall faces
            Material seam = Mat(Fx.Solid(new Color(0.35f, 0.12f, 0.6f, 1f), 0.9f, false));

            box = new GameObject("coffin").transform;
            box.SetParent(transform, false);

            float hs = this.size * 0.5f;
            for (int i = 0; i < 4; i++)
            {
                Transform w = new GameObject("wall" + i).transform;
                w.SetParent(box, false);
                w.localRotation = Quaternion.Euler(0f, i * 90f, 0f);
                w.localPosition = w.localRotation * new Vector3(0f, 0f, hs);

                // Wall slab
                Fx.Part(w, PrimitiveType.Cube, new Vector3(0f, 0.5f, 0f),
                        new Vector3(this.size + 0.14f, 1f, 0.14f), Vector3.zero, black);

                // Central seam running up the middle of the face
                Fx.Part(w, PrimitiveType.Cube, new Vector3(0f, 0.55f, 0.08f),
                        new Vector3(0.08f, 0.7f, 0.03f), Vector3.zero, seam);

                // Capital band along the top edge
                Fx.Part(w, PrimitiveType.Cube, new Vector3(0f, 0.7f, 0.08f),
                        new Vector3(this.size * 0.45f, 0.05f, 0.03f), Vector3.zero, seam);

                // Starts nearly flat rather than at zero scale; Update then raises it.
                w.localScale = new Vector3(1f, 0.001f, 1f);
                walls[i] = w;
            }

            lid = new GameObject("lid").transform;
            lid.SetParent(box, false);
            lid.localPosition = new Vector3(0f, this.height, 0f);
            Fx.Part(lid, PrimitiveType.Cube, Vector3.zero,
                    new Vector3(this.size + 0.14f, 0.16f, this.size + 0.14f), Vector3.zero, black);
            // The lid stays hidden and zero-sized until its time mark, when Update scales it open
            // in X and Z.
            lid.localScale = Vector3.zero;
            lid.gameObject.SetActive(false);

            for (int i = 0; i < edges.Length; i++)
            {
                LineRenderer lr = Fx.NewLine(transform, "edge");
                lr.sharedMaterial = Fx.SoftLine;
                edges[i] = lr;
            }

            seal = NewLoop("seal");
            sealInner = NewLoop("sealInner");

            motes = Fx.NewParticles(transform, "motes", 600, 0f);

            GameObject go = new GameObject("glow");
            go.transform.SetParent(transform, false);
            go.transform.localPosition = new Vector3(0f, this.height * 0.5f, 0f);
            glow = Fx.AddLight(go, Fx.CoffinViolet, this.size * 3f);

            // Per-spear arrival positions and spread, so the volley is not a line.
            float span = hs;
            // Twelve spears: indices 4 and 9 (i % 5 == 4) drop from the ceiling plane, and the
            // other ten enter through a side face picked by i % 4, at a random point 20–85% up the
            // wall.
            for (int i = 0; i < 12; i++)
            {
                // Every fifth spear drops from above; the rest come in through the side walls.
                Vector3 from, dir;
                if (i % 5 == 4)
                {
                    from = new Vector3(Random.Range(-span * 0.6f, span * 0.6f),
                                       this.height, Random.Range(-span * 0.6f, span * 0.6f));
                    dir = Vector3.up;
                }
                else
                {
                    Quaternion face = Quaternion.Euler(0f, (i % 4) * 90f, 0f);
                    dir = face * Vector3.forward;
                    from = face * new Vector3(Random.Range(-span * 0.7f, span * 0.7f),
                                              0f, span) + Vector3.up * Random.Range(this.height * 0.2f, this.height * 0.85f);
                }

                // The aim points into the box with a random wobble; any wobble beyond 60° from
                // straight inward (dot below 0.5) snaps back to straight inward.
                Vector3 aim = (-dir + Random.insideUnitSphere * 0.35f).normalized;
                if (Vector3.Dot(aim, -dir) < 0.5f) aim = -dir;

                Vector3 worldFrom = transform.TransformPoint(from);
                Vector3 worldDir = transform.TransformDirection(aim);

                Transform t = new GameObject("spear").transform;
                // Keeps world placement, because Update moves spears in world space.
                t.SetParent(transform, true);
                // Shaft, with the head in a stretched child
                Fx.Part(t, PrimitiveType.Cylinder, new Vector3(0f, 0f, -1.6f),
                        new Vector3(0.07f, 1.5f, 0.07f), new Vector3(90f, 0f, 0f), black);

                Transform charge = new GameObject("head").transform;
                charge.SetParent(t, false);
                charge.localPosition = new Vector3(0f, 0f, -0.05f);
                charge.localScale = new Vector3(1f, 1f, 3f);
                // The cube is turned so that a corner points along Z, then stretched threefold by
                // its parent, which gives a pointed head.
                Fx.Part(charge, PrimitiveType.Cube, Vector3.zero, Vector3.one * 0.13f,
                        new Vector3(35.264f, 45f, 0f), black);
                t.gameObject.SetActive(false);

                // Each spear starts 4.2 m before its entry point and ends 0.6 m past it. Arrival
                // times spread evenly from 1.15 s (i = 0) to 1.7 s (i = 11), with ±0.04 s jitter.
                spears.Add(new Spear
                {
                    T = t,
                    From = worldFrom - worldDir * 4.2f,
                    To = worldFrom + worldDir * 0.6f,
                    Dir = worldDir,
                    At = Mathf.Lerp(SpearsFrom, SpearsTo, i / 11f) + Random.Range(-0.04f, 0.04f)
                });
            }

            Fx.PlaySound(formSound, floor + Vector3.up * this.height * 0.5f);
            Fx.Shake(floor, 18f, 0.15f);
        }

        Material Mat(Material m) { materials.Add(m); return m; }

        /// <summary>
        /// The loop is turned 90° about X so that its local XY plane lies on the ground; local -Z
        /// then points up, which is why SetSquare passes -y.
        /// </summary>
        LineRenderer NewLoop(string name)
        {
            LineRenderer lr = Fx.NewLine(transform, name);
            lr.sharedMaterial = Fx.SoftLine;
            lr.useWorldSpace = false;
            lr.loop = true;
            lr.positionCount = 4;
            lr.alignment = LineAlignment.TransformZ;
            lr.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            return lr;
        }

        /// <summary>
        /// Puts four corners at radius half·√2 starting at 45° + angle, so angle 0 gives an
        /// axis-aligned square of half-width half, and 45 gives a diamond. With half = 2.6, the
        /// corners are about 3.68 from the centre.
        /// </summary>
        static void SetSquare(LineRenderer lr, float half, float angle, float y)
        {
            for (int i = 0; i < 4; i++)
            {
                float a = (45f + angle + i * 90f) * Mathf.Deg2Rad;
                // half is already the wall's half-width - corners sit sqrt(2)*half out
                float r = half * 1.41421f;
                lr.SetPosition(i, new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, -y));
            }
        }

        void Update()
        {
            t += Time.deltaTime;
            // The object removes itself 1.4 s after the crush, once the shards have shrunk away.
            if (t >= crushAt + 1.4f) { Destroy(gameObject); return; }

            float hs = size * 0.5f;
            // The seal fades only after the shatter, over 0.8 s counted from crushAt, so it is
            // already about 18% down when the shatter starts.
            float wallFade = shattered ? 1f - Mathf.Clamp01((t - crushAt) / 0.8f) : 1f;

            // Seal and inner square grow up from nothing at the centre
            float sealK = Fx.Smooth(t / SealTime);
            SetSquare(seal, hs * 1.3f * sealK, 0f, 0.03f);
            SetSquare(sealInner, hs * LidAt * sealK, 45f, 0.03f);
            Fx.SetLine(seal, Fx.CoffinViolet, 0.9f * wallFade, 0.12f);
            Fx.SetLine(sealInner, Fx.CoffinViolet, 0.6f * wallFade, 0.07f);

            float wallHeight = 0f;
            for (int i = 0; i < 4; i++)
            {
                // Each wall begins 0.07 s after the previous one.
                float k = Fx.Smooth((t - WallsFrom - i * 0.07f) / WallsTime);
                walls[i].localScale = new Vector3(1f, Mathf.Max(0.001f, height * k), 1f);
                // The four weights of 0.25 make wallHeight the mean wall height, which UpdateEdges
                // uses for the vertical edges.
                wallHeight += height * k * 0.25f;
            }

            float lidK = Fx.Smooth((t - LidAt) / LidTime);
            lid.gameObject.SetActive(lidK > 0.001f);
            lid.localScale = new Vector3(lidK, 1f, lidK);

            // Spear by spear - fly to contact, then burst
            foreach (Spear s in spears)
            {
                // Spears wait for their own arrival time and are no longer updated after the
                // shatter hides them.
                if (shattered || t < s.At) continue;
                if (!s.T.gameObject.activeSelf) s.T.gameObject.SetActive(true);

                // Each spear covers its full path in 0.10 s with ease-out.
                float p = Mathf.Clamp01((t - s.At) / 0.10f);
                // No intermediate arc - the shaft should read as a straight spear.
                float e = 1f - (1f - p) * (1f - p);
                s.T.position = Vector3.Lerp(s.From, s.To, e);
                s.T.rotation = Quaternion.LookRotation(s.Dir);

                // Landed makes the impact burst run only once per spear.
                if (p >= 1f && !s.Landed)
                {
                    s.Landed = true;
                    // The impact point is the spear's entry point on the wall (To minus the 0.6 m
                    // overshoot).
                    Vector3 hit = s.To - s.Dir * 0.6f;
                    for (int i = 0; i < 10; i++)
                        Fx.Emit(motes, hit,
                                Random.onUnitSphere * Random.Range(1.5f, 4f) - s.Dir * 1.5f,
                                Random.Range(0.06f, 0.16f), Random.Range(0.25f, 0.5f),
                                Random.value < 0.7f ? Fx.CoffinViolet : Color.white);
                    // At most three impact sounds play across all twelve spears.
                    if (spearSounds < 3)
                    {
                        spearSounds++;
                        Fx.PlaySound(impact, hit);
                    }
                }
            }

            // Motes swirling inward while the box forms
            if (!crushed && motes != null)
            {
                Vector3 center = transform.position + Vector3.up * height * 0.5f;
                for (int i = 0; i < 4; i++)
                {
                    float a = Random.Range(0f, Mathf.PI * 2f);
                    // Motes appear on a ring 0.9–1.6 sizes from the centre and get an inward push
                    // plus a horizontal tangential swirl.
                    float r = size * Random.Range(0.9f, 1.6f);
                    Vector3 p = transform.TransformPoint(new Vector3(Mathf.Cos(a) * r,
                        Random.Range(0f, height), Mathf.Sin(a) * r));
                    Vector3 inward = (center - p).normalized;
                    Vector3 swirl = Vector3.Cross(Vector3.up, inward);
                    Fx.Emit(motes, p, inward * Random.Range(2f, 4f) + swirl * 1.5f,
                            Random.Range(0.06f, 0.16f), Random.Range(0.5f, 0.8f),
                            Random.value < 0.65f ? Fx.CoffinViolet : new Color(0.08f, 0.04f, 0.12f, 0.9f));
                }
            }

            if (glow != null)
                glow.intensity = crushed ? 12f * Mathf.Clamp01(1f - (t - crushAt) / 0.8f)
                                         : 3f * Fx.Smooth(t) * (0.85f + 0.15f * Mathf.Sin(t * 20f));

            // After the last spear, the box jitters by up to 3 cm; the edge lines follow it
            // because corners are taken through box.
            if (!crushed && t > SpearsTo)
                box.localPosition = Random.insideUnitSphere * 0.03f;

            // crushed guards this, so Crush runs only once.
            if (!crushed && t >= crushAt) Crush();

            // Brief squeeze before the box shatters
            if (crushed && !shattered)
            {
                float sh = Mathf.Clamp01((t - crushAt) / 0.1f);
                // The squeeze reaches 0.82 wide and 0.92 tall in 0.1 s, and the box shatters 0.14
                // s after the crush.
                box.localScale = new Vector3(Mathf.Lerp(1f, 0.82f, sh), Mathf.Lerp(1f, 0.92f, sh), Mathf.Lerp(1f, 0.82f, sh));
                if (t >= crushAt + 0.14f) Shatter();
            }

            if (shattered) UpdateShards();

            UpdateEdges(hs, wallHeight, lidK);
        }

        /// <summary>
        /// Builds corner points in box space and converts them to world space, so the edges track
        /// the jitter and squeeze. The top ring appears only once the lid is more than half open.
        /// </summary>
        void UpdateEdges(float hs, float wallHeight, float lidK)
        {
            bool show = !shattered && wallHeight > 0.02f;
            for (int i = 0; i < 4; i++)
            {
                float a = (45f + i * 90f) * Mathf.Deg2Rad;
                Vector3 local = new Vector3(Mathf.Cos(a) * hs * 1.41421f, 0f, Mathf.Sin(a) * hs * 1.41421f);
                corners[i] = box.TransformPoint(local);
                corners[i + 4] = box.TransformPoint(local + Vector3.up * wallHeight);
            }

            float pulse = 0.75f + 0.25f * Mathf.Sin(t * 9f);
            for (int i = 0; i < 4; i++)
            {
                // Edge i runs along the floor, edge i + 4 up a corner, and edge i + 8 along the
                // top.
                SetEdge(edges[i], corners[i], corners[(i + 1) % 4], show, pulse);
                SetEdge(edges[i + 4], corners[i], corners[i + 4], show, pulse);
                SetEdge(edges[i + 8], corners[i + 4], corners[(i + 1) % 4 + 4], show && lidK > 0.5f, pulse);
            }
        }

        static void SetEdge(LineRenderer lr, Vector3 a, Vector3 b, bool show, float alpha)
        {
            if (lr == null) return;
            lr.enabled = show;
            if (!show) return;
            lr.SetPosition(0, a);
            lr.SetPosition(1, b);
            Fx.SetLine(lr, Fx.CoffinViolet, alpha, 0.07f);
        }

        /// <summary>
        /// Sets crushed first; this stops the inward motes and box jitter and switches the light to
        /// its fade.
        /// </summary>
        void Crush()
        {
            crushed = true;
            Vector3 center = transform.position + Vector3.up * height * 0.5f;
            Fx.PlaySound(GameParts.ExplosionSfx, center);
            // Heavy camera shake and a burst of motes
            Fx.Shake(center, 25f, 0.55f);
            for (int i = 0; i < 40; i++)
                Fx.Emit(motes, center + Random.insideUnitSphere * size * 0.4f,
                        Random.onUnitSphere * Random.Range(1f, 3f),
                        Random.Range(0.10f, 0.25f), Random.Range(0.3f, 0.6f),
                        Random.value < 0.6f ? Fx.CoffinViolet : Color.white);
        }

        void Shatter()
        {
            shattered = true;
            // Hiding the box and every spear leaves only the shards and particles.
            box.gameObject.SetActive(false);
            foreach (Spear s in spears) s.T.gameObject.SetActive(false);

            Vector3 center = transform.position + Vector3.up * height * 0.5f;
            float hs = size * 0.5f;
            for (int i = 0; i < 32; i++)
            {
                // Random.Range with ints excludes 4, so axis picks one of the four side faces, and
                // the shard's position is moved onto that face.
                Vector3 local = new Vector3(Random.Range(-hs, hs), Random.Range(0.1f, height),
                                            Random.Range(-hs, hs));
                // Snap one axis onto a random face so shards leave the walls
                int axis = Random.Range(0, 4);
                if (axis == 0) local.x = hs; else if (axis == 1) local.x = -hs;
                else if (axis == 2) local.z = hs; else local.z = -hs;

                Vector3 worldPos = transform.TransformPoint(local);
                // Shards fly outward from the box centre, with an extra random upward kick.
                Vector3 push = (worldPos - center).normalized;
                float s = Random.Range(0.12f, 0.4f);

                // A black cube flung outward from the wall it came from
                GameObject go = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero,
                                        Vector3.one * s, Vector3.zero, black);
                go.transform.position = worldPos;
                go.transform.rotation = Random.rotation;
                shards.Add(new Shard
                {
                    T = go.transform,
                    Velocity = push * Random.Range(2f, 7f) + Vector3.up * Random.Range(0f, 4f),
                    Spin = Random.onUnitSphere * Random.Range(180f, 720f),
                    Size = s
                });
            }

            for (int i = 0; i < 60; i++)
                Fx.Emit(motes, center + Random.insideUnitSphere * size * 0.5f,
                        Random.onUnitSphere * Random.Range(2f, 6f),
                        Random.Range(0.08f, 0.20f), Random.Range(0.4f, 0.8f),
                        Random.value < 0.6f ? Fx.CoffinViolet : new Color(0.1f, 0.05f, 0.15f, 0.9f));
        }

        void UpdateShards()
        {
            float dt = Time.deltaTime;
            // Shards fall and shrink away over a second.
            float shrink = 1f - Mathf.Clamp01((t - crushAt - 0.14f) / 1.0f);
            foreach (Shard s in shards)
            {
                if (s.T == null) continue;
                // Simple gravity of 12 m/s², integrated per frame with the velocity each shard got
                // in Shatter.
                s.Velocity += Vector3.down * 12f * dt;
                s.T.position += s.Velocity * dt;
                s.T.rotation = Quaternion.Euler(s.Spin * dt) * s.T.rotation;
                s.T.localScale = Vector3.one * s.Size * shrink;
            }
        }

        /// <summary>
        /// Destroys the black and seam materials recorded through Mat; the shards and spears share
        /// the black one.
        /// </summary>
        void OnDestroy()
        {
            foreach (Material m in materials) if (m != null) Destroy(m);
        }
    }
}
