using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// The sand cloud: a flat, spinning disc of sand blocks carrying the caster, with grains
    /// whirling around it while it forms, moves and sinks away, and dust left on the ground
    /// beneath it.
    /// </summary>
    internal class GaaraSandCloudMount : MountFx
    {
        Transform spin;
        ParticleSystem grains, dust;
        float phase;

        protected override float FormTime { get { return 0.9f; } }
        protected override float VanishTime { get { return 1.1f; } }

        protected override Vector3 Seat { get { return new Vector3(0f, -0.06f, 0f); } }
        protected override float MaxBank { get { return 18f; } }
        protected override float MaxPitch { get { return 10f; } }

        protected override void Build(Transform root)
        {
            spin = new GameObject("spin").transform;
            spin.SetParent(root, false);

            // These three materials are added to Materials, which the base class is handed for
            // ownership.
            var sila = GaaraLook.Sand(Fx.GaaraSandLight, 0.06f, 2.5f, false);
            var silmid = GaaraLook.Sand(Fx.GaaraSandMid, 0.05f, 2.5f, false);
            var sildark = GaaraLook.Sand(Fx.GaaraSandDark, 0.03f, 2.5f, false);
            Materials.Add(sila);
            Materials.Add(silmid);
            Materials.Add(sildark);

            // the thin disc
            Fx.Part(spin, PrimitiveType.Cube, new Vector3(0f, -0.13f, 0f),
                new Vector3(1.75f, 0.26f, 1.75f), Vector3.zero, silmid);

            // the ring of blocks around it, plus a core underneath
            for (int i = 0; i < 7; i++)
            {
                float a = i / 7f * Mathf.PI * 2f;
                float r = Random.Range(0.45f, 0.65f);
                Fx.Part(spin, PrimitiveType.Cube,
                    new Vector3(Mathf.Cos(a) * r, Random.Range(-0.2f, -0.12f), Mathf.Sin(a) * r),
                    new Vector3(Random.Range(0.8f, 1.1f), Random.Range(0.22f, 0.3f), Random.Range(0.8f, 1.1f)),
                    new Vector3(0f, Random.Range(0f, 360f), 0f), i % 2 == 0 ? sila : silmid);
            }
            for (int i = 0; i < 5; i++)
            {
                float a = i / 5f * Mathf.PI * 2f + 0.4f;
                Fx.Part(spin, PrimitiveType.Cube,
                    new Vector3(Mathf.Cos(a) * 0.32f, -0.34f, Mathf.Sin(a) * 0.32f),
                    new Vector3(0.75f, 0.4f, 0.75f), Vector3.zero, sildark);
            }
            Fx.Part(spin, PrimitiveType.Cube, new Vector3(0f, -0.52f, 0f),
                new Vector3(0.6f, 0.38f, 0.6f), Vector3.zero, sildark);

            // the grain whirl, and the dust where it meets the ground
            grains = Fx.NewParticles(transform, "grains", 600, 0.9f);
            // The negative value gives dust the opposite sign from the grains' 0.9.
            dust = Fx.NewParticles(transform, "dust", 150, -0.01f);
        }

        protected override void OnForm(float k)
        {
            base.OnForm(k);
            if (grains == null || Rider == null) return;
            // Forming draws grains up from the ground around the caster.
            var p = Rider.transform.position;
            var floor = Combat.GroundBelow(p + Vector3.up * 0.3f, Rider.transform, 4f);
            for (int i = 0; i < 8; i++)
            {
                float a = Random.value * Mathf.PI * 2f;
                // The offset is scaled with the mount. (-r.z, 0, r.x) is the tangent of the
                // circle, which gives the rising grains a swirl.
                var r = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * Random.Range(0.4f, 1.4f) * Scale;
                var at = floor + r + Vector3.up * 0.05f;
                // Grains head for a point just below the rider, where the disc forms.
                var goal = p + Vector3.down * 0.2f * Scale;
                Fx.Emit(grains, at, (goal - at) * Random.Range(1.6f, 2.4f) + new Vector3(-r.z, 0f, r.x) * 1.5f,
                    Random.Range(0.03f, 0.08f) * Scale, Random.Range(0.35f, 0.6f),
                    GaaraLook.Dust(1f));
            }
        }

        protected override void Animate(float dt)
        {
            phase += dt;
            if (spin != null)
            {
                // The disc turns at 22 degrees per second and bobs ±0.03 with a period of about
                // 3.7 s.
                spin.localRotation = Quaternion.Euler(0f, phase * 22f, 0f);
                spin.localPosition = new Vector3(0f, Mathf.Sin(phase * 1.7f) * 0.03f, 0f);
            }
            if (grains == null || Model == null) return;

            float scale = Scale;
            // The grain whirl is thicker the faster it moves.
            int emit = Velocity.sqrMagnitude > 4f ? 4 : 2;
            for (int i = 0; i < emit; i++)
            {
                float a = Random.value * Mathf.PI * 2f;
                var p = Model.position
                      + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * Random.Range(0.6f, 0.95f) * scale
                      + Vector3.down * Random.Range(0.1f, 0.4f) * scale;
                Fx.Emit(grains, p, -Velocity * 0.25f + Vector3.down * Random.Range(0.5f, 1.5f) + Random.insideUnitSphere * 0.3f,
                    Random.Range(0.025f, 0.06f) * scale, Random.Range(0.6f, 1.2f),
                    GaaraLook.Dust(1f));
            }
            // Dust trailing below it.
            if (dust != null && Random.value < dt * 6f)
            {
                Fx.Emit(dust, Model.position + Vector3.down * 0.4f * scale + Random.insideUnitSphere * 0.4f * scale,
                    -Velocity * 0.15f + Vector3.down * 0.3f, Random.Range(0.4f, 0.8f) * scale,
                    Random.Range(0.8f, 1.4f), GaaraLook.Dust(0.35f));
            }
        }

        protected override void OnEnd()
        {
            // It bursts into a cloud of grains when it ends.
            if (grains == null || Model == null) return;
            for (int i = 0; i < 70; i++)
            {
                Fx.Emit(grains, Model.position + Random.insideUnitSphere * 0.8f * Scale,
                    Random.insideUnitSphere * 1.5f + Vector3.down, Random.Range(0.03f, 0.08f) * Scale,
                    Random.Range(0.6f, 1.2f), GaaraLook.Dust(1f));
            }
        }

        // And it rains back down: the disc flattens and widens while it sinks, shedding grains.
        protected override void OnVanish(float k, float dt)
        {
            if (Model == null) return;
            // At k=1 the disc is 1.2 wide and 0.01 high. The 0.01 floor keeps the scale from
            // reaching zero.
            Model.localScale = new Vector3(1f + 0.2f * k, Mathf.Max(0.01f, 1f - k), 1f + 0.2f * k) * Scale;
            Model.position += Vector3.down * dt * 1.5f;
            // Shedding stops once the vanish is complete.
            if (grains != null && k < 1f)
            {
                for (int i = 0; i < 4; i++)
                {
                    Fx.Emit(grains, Model.position + Random.insideUnitSphere * 0.7f * Scale,
                        Vector3.down * Random.Range(0.5f, 2f) + Random.insideUnitSphere * 0.3f,
                        Random.Range(0.03f, 0.07f) * Scale, Random.Range(0.5f, 1f),
                        GaaraLook.Dust(1f));
                }
            }
        }
    }

    /// <summary>
    /// Sand Tsunami: one curling sheet of sand rolling forward along its line, fitted to the
    /// free width and headroom it finds, leaving mounds of sand behind it that sink again,
    /// and breaking down at the end of its run.
    /// </summary>
    internal class GaaraTsunamiFx : MonoBehaviour
    {
        /// <summary>The rising profile of the wall, base to crest to foot.</summary>
        static readonly Vector2[] Mound =
        {
            new Vector2(-2.2f, 0f), new Vector2(-1.7f, .2f), new Vector2(-1.2f, .45f),
            new Vector2(-0.75f, .7f), new Vector2(-0.35f, .88f), new Vector2(0.05f, .97f),
            new Vector2(0.45f, .9f), new Vector2(0.8f, .7f), new Vector2(1.1f, .45f),
            new Vector2(1.35f, .2f), new Vector2(1.5f, 0f)
        };

        /// <summary>The curled profile: the crest pulled forward so the top of the wall
        /// pours over its own foot.</summary>
        static readonly Vector2[] Curl =
        {
            new Vector2(-2.2f, 0f), new Vector2(-1.7f, .18f), new Vector2(-1.2f, .42f),
            new Vector2(-0.75f, .68f), new Vector2(-0.35f, .88f), new Vector2(0.05f, .99f),
            new Vector2(0.45f, 1f), new Vector2(0.78f, .92f), new Vector2(0.98f, .76f),
            new Vector2(1f, .58f), new Vector2(0.85f, .46f)
        };

        const int Columns = 22;            // across the wall, edge to edge
        const int Rows = 11;               // along the profile
        const float Depth = 1.5f;          // depth scale of the profile

        const float CrashTime = 0.75f;     // how long the breaking wall takes to pour down

        Vector3 start, dir, side;
        float travel, seconds, halfWidth;
        float left, right;                  // the width it could really take
        float maxHeight, heightCap;
        float floorY;
        readonly float[] columnNoise = new float[Columns];
        readonly List<SandMound> mounds = new List<SandMound>();
        readonly List<Material> mats = new List<Material>();
        float t;
        float nextProbe, nextShake, nextMound;
        bool crashed;
        float crashAt;
        FMODUnity.EventReference sound;
        Mesh mesh;
        Transform wave;
        Vector3[] verts;
        Vector2[] uvs;
        ParticleSystem spray, dust;
        Material waveMat, moundMat, moundMat2;
        Transform caster;

        public void Init(Vector3 start, Vector3 dir, float travel, float width, float seconds,
            FMODUnity.EventReference sound, Transform caster)
        {
            this.caster = caster;
            this.start = start;
            this.dir = dir;
            this.travel = Mathf.Max(1f, travel);
            this.seconds = Mathf.Max(0.3f, seconds);
            this.sound = sound;
            // Horizontal right-hand axis of the run, used for every lateral offset.
            side = Vector3.Cross(Vector3.up, dir).normalized;
            halfWidth = Mathf.Max(1f, width * 0.5f);
            floorY = start.y;
            left = right = halfWidth;
            // The first probe snaps the width, the headroom and the floor. Later probes only ease
            // toward their new readings.
            Probe(GaaraTsunamiRunner.Front(0f, this.travel, this.seconds), snap: true);

            for (int i = 0; i < Columns; i++) columnNoise[i] = Random.Range(-1f, 1f);

            // Its own copy of the sand, readable from both sides at once.
            waveMat = GaaraLook.Sand(Fx.GaaraSandMid, 0.05f, 1f, GameLook.Active && !GameLook.HasProperty("_Cull"));
            // Culling is turned off where the shader exposes _Cull, so the curled underside of the
            // sheet stays visible.
            if (waveMat.HasProperty("_Cull")) waveMat.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Off);
            mats.Add(waveMat);
            // The mounds left behind.
            moundMat = GaaraLook.Sand(Fx.GaaraSandLight, 0.04f, 2f, false);
            moundMat2 = GaaraLook.Sand(Fx.GaaraSandMid, 0.04f, 2f, false);
            mats.Add(moundMat);
            mats.Add(moundMat2);

            wave = new GameObject("wave").transform;
            wave.SetParent(transform, false);
            // A HideAndDontSave mesh is not cleaned up with the scene, so OnDestroy has to destroy
            // it explicitly.
            mesh = new Mesh { name = "MOD_SandWave", hideFlags = HideFlags.HideAndDontSave };
            mesh.MarkDynamic();
            verts = new Vector3[Columns * Rows];
            uvs = new Vector2[Columns * Rows];
            // (22-1) × (11-1) quads × 6 indices = 1260 triangle indices. The topology never
            // changes, so only the vertices and uvs are rewritten each frame.
            int[] tris = new int[(Columns - 1) * (Rows - 1) * 6];
            int n = 0;
            for (int c = 0; c < Columns - 1; c++)
            {
                for (int r = 0; r < Rows - 1; r++)
                {
                    // Vertices are laid out column by column, with Rows entries per column. Each
                    // quad between column c and c+1 becomes two triangles; for c=0, r=0 this gives
                    // a=0 and b=11.
                    int a = c * Rows + r, b = (c + 1) * Rows + r;
                    tris[n++] = a; tris[n++] = a + 1; tris[n++] = b;
                    tris[n++] = b; tris[n++] = a + 1; tris[n++] = b + 1;
                }
            }
            mesh.vertices = verts;
            mesh.uv = uvs;
            mesh.triangles = tris;
            wave.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = wave.gameObject.AddComponent<MeshRenderer>();
            mr.sharedMaterial = waveMat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;

            spray = Fx.NewParticles(transform, "spray", 900, 0.9f);
            dust = Fx.NewParticles(transform, "dust", 400, -0.02f);
            var s = dust.sizeOverLifetime; s.enabled = true;
            s.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.6f));

            Fx.Shake(start, 22f, 0.45f);
            Build(0f);
        }

        /// <summary>How far the wall has travelled along its line.</summary>
        float Front() { return GaaraTsunamiRunner.Front(t, travel, seconds); }

        /// <summary>Measures the ground under the wall, the free width beside it, and how
        /// high the roof lets it rise.</summary>
        void Probe(float front, bool snap)
        {
            float floorY = GaaraTsunamiRunner.FloorAt(start, dir, front, this.floorY);
            Vector3 at = start + dir * Mathf.Max(0f, front);
            // The probe point is raised 1.2 m off the floor so that the side casts clear low
            // clutter.
            at.y = floorY + 1.2f;
            // Each side keeps at least 1.2 m, even against a wall, so the sheet never collapses to
            // nothing.
            float l = Mathf.Max(1.2f, Combat.FreeDistance(at, -side, halfWidth, 0.35f, null));
            float r = Mathf.Max(1.2f, Combat.FreeDistance(at, side, halfWidth, 0.35f, null));
            // The 1.2 m added back makes the headroom count from the floor instead of from the
            // raised probe point.
            float head = Combat.HeadroomAbove(at, null, 8f) + 1.2f;
            if (snap) { left = l; right = r; heightCap = head; this.floorY = floorY; }
            else
            {
                left = Mathf.Lerp(left, l, 0.5f);
                right = Mathf.Lerp(right, r, 0.5f);
                heightCap = Mathf.Lerp(heightCap, head, 0.5f);
                // The foot slides toward the new floor instead of snapping to it.
                this.floorY = Mathf.Lerp(this.floorY, floorY, CrashTime);
            }
            // Clamped to 1.2–4.8 m. For example, a 3 m roof gives a cap of 4.2 m and a height of
            // 3.95 m.
            maxHeight = Mathf.Clamp(heightCap - 0.25f, 1.2f, 4.8f);
        }

        void Build(float dt)
        {
            float front = Front();
            // Ease-out over the first 0.45 s: when the linear value is 0.5, the eased rise is
            // already 0.75.
            float rise = Mathf.Clamp01(t / 0.45f);
            rise = 1f - (1f - rise) * (1f - rise);
            // The wall starts at a quarter of its height. With maxHeight 4 it is 1 m at t=0 and 4
            // m from 0.45 s on.
            float wallH = maxHeight * (0.25f + 0.75f * rise);

            // It rises as a bulging sheet and then curls: the crest pours forward over its
            // own foot.
            float curl = Mathf.Clamp01((t - 0.45f) / 0.5f);
            if (crashed)
            {
                // After the run it pours down over CrashTime.
                float f = Mathf.Clamp01((t - crashAt) / CrashTime);
                wallH *= Mathf.Pow(1f - f, Depth);
                curl = 1f + 0.4f * f;
            }

            // The wall's origin sits behind the front so that curl point 8 (x 0.98 × Depth 1.5 =
            // 1.47 m) lands exactly on the front line. The pushed-forward crest therefore marks
            // where the run has reached.
            Vector3 wallPos = start + dir * (front - Curl[8].x * Depth);
            wallPos.y = floorY;
            wave.position = wallPos;
            wave.rotation = Quaternion.LookRotation(dir);
            // Where the caster is, in the wall's own frame, so the sheet thins over him.
            Vector3 me = Quaternion.Inverse(wave.rotation)
                       * ((caster != null ? caster.position : start) - wallPos);

            float travelT = t * 0.9f;
            for (int c = 0; c < Columns; c++)
            {
                float u = c / (float)(Columns - 1);
                // Thinner toward the edges of the free width, with a little ripple per column.
                float x = Mathf.Lerp(-left, right, u);
                // This is the distance to the nearer free edge. Solidity fades once a column is
                // within 1.4 m of an edge.
                float edge = Mathf.Min(x + left, right - x);
                float solid = Mathf.SmoothStep(0.25f, 1f, Mathf.Clamp01(edge / 1.4f))
                            * (0.86f + 0.10f * Mathf.Sin(u * 9f + t * 1.6f) + 0.06f * columnNoise[c]);
                // The bit over the caster's head thins too.
                if (Mathf.Abs(x - me.x) < 1.4f)
                {
                    // me.z is depth in the wall's frame. Thinning applies only between -3.8
                    // (Curl[0].x × 1.5 - 0.5) and about 2.08 (Curl[10].x × 1.5 + 0.8).
                    float u2 = me.z;
                    if (u2 > Curl[0].x * Depth - 0.5f && u2 < Curl[10].x * Depth + 0.8f)
                        solid *= Mathf.Lerp(0.22f, 1f, Mathf.Abs(x - me.x) / 1.4f);
                }
                for (int r = 0; r < Rows; r++)
                {
                    // Curl is capped at 1 for the blend; anything above 1 is handled by the crash
                    // push on the next line.
                    Vector2 p = Vector2.Lerp(Mound[r], Curl[r], Mathf.Min(curl, 1f));
                    // While crashing, curl runs from 1 to 1.4. That pushes upper rows forward and
                    // lowers every point in proportion to its own height.
                    if (curl > 1f) p += new Vector2(0.25f * (curl - 1f) * (r / (float)Rows), -0.3f * (curl - 1f) * p.y);
                    // Heights are clamped at zero so that no vertex drops below the floor line.
                    float py = Mathf.Max(0f, p.y * wallH * solid);
                    float pz = p.x * Depth * (0.9f + 0.1f * solid);
                    verts[c * Rows + r] = new Vector3(x, py, pz);
                    // the v scrolls with time: scrolled, not stretched
                    uvs[c * Rows + r] = new Vector2(x * 0.35f, r / (Rows - 1f) * 1.6f - travelT);
                }
            }
            mesh.vertices = verts;
            mesh.uv = uvs;
            // The crest moves, so its normals have to follow it.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }

        void LateUpdate()
        {
            float dt = Time.deltaTime; t += dt;
            float front = Front();
            // The run lasts the 0.45 s rise plus the requested seconds, which Init keeps at 0.3 s
            // or more.
            float total = 0.45f + seconds;
            if (!crashed && t >= total)
            {
                crashed = true;                                         // it pours now
                crashAt = t;
                Crash();
            }
            // The floor and width are re-measured every 0.2 s, and not at all once the wall has
            // crashed.
            if (Time.time >= nextProbe && !crashed)
            {
                nextProbe = Time.time + 0.2f;
                Probe(front, snap: false);
            }
            if (wave != null)
            {
                // The sheet is removed CrashTime after the crash. Spray and mounds keep updating
                // after that.
                if (crashed && t - crashAt >= CrashTime) { Destroy(wave.gameObject); wave = null; }
                else Build(dt);
            }
            // Shakes and mounds start only once the rise is over, and stop at the crash.
            if (!crashed && t > 0.45f)
            {
                if (Time.time >= nextShake)
                {
                    nextShake = Time.time + 0.25f;
                    Fx.Shake(start + dir * Mathf.Max(0f, front), 16f, 0.1f);
                }
                if (front >= nextMound)
                {
                    // A row of mounds is dropped every 2.2 m of travel, 1 m behind the front.
                    nextMound = front + 2.2f;
                    LeaveMounds(front - 1f);
                }
            }
            Spray(front, dt);
            UpdateMounds();
            // The object removes itself only when the sheet is gone, every mound has sunk, and 2 s
            // have passed since the run ended.
            if (wave == null && mounds.Count == 0 && t > total + 2f) Destroy(gameObject);
        }

        void Spray(float front, float dt)
        {
            if (wave == null || spray == null) return;
            // Spray needs a wall at least 0.3 m high, measured by the sampled vertices.
            float h = verts.Length > 0 ? MaxY() : 0f;
            if (h < 0.3f) return;
            for (int i = crashed ? 3 : 7, n = 0; n < i; n++)
            {
                int c = Random.Range(0, Columns);
                // Row Rows-4 (row 7) sits just past the crest, so the grains leave from the top
                // lip.
                var at = wave.TransformPoint(verts[c * Rows + Rows - 4]);
                Fx.Emit(spray, at + Random.insideUnitSphere * 0.3f,
                    dir * Random.Range(2f, 6f) + Vector3.up * Random.Range(0.5f, 2.5f) + Random.insideUnitSphere,
                    Random.Range(0.04f, 0.11f), Random.Range(0.5f, 1.1f), GaaraLook.Dust(0.8f + 0.2f));
            }
            if (dust != null && Random.value < 0.6f)
            {
                float lat = Random.Range(-left, right);
                var at = start + dir * front + side * lat;
                at.y = floorY + 0.2f;
                Fx.Emit(dust, at, dir * Random.Range(2f, 5f) + Vector3.up * Random.Range(0.2f, 1f),
                    Random.Range(0.8f, 2f), Random.Range(0.7f, 1.4f), GaaraLook.Dust(0.5f));
            }
        }

        float MaxY()
        {
            float m = 0f;
            // Samples row 5 (near the crest) of columns 0, 4, 8, 12, 16 and 20 instead of every
            // vertex.
            for (int c = 0; c < Columns; c += 4) m = Mathf.Max(m, verts[c * Rows + 5].y);
            return m;
        }

        void Crash()
        {
            // The wall breaks at the end of its run: a sound, a shake, a burst of sand and
            // the last mounds on either side of where it stops.
            var at = start + dir * travel;
            at.y = floorY;
            Fx.PlaySound(sound, at);
            Fx.Shake(at, 24f, 0.6f);
            if (dust == null) return;
            for (int i = 0; i < 70; i++)
            {
                float lat = Random.Range(-left, right);
                var p = at + side * lat + Vector3.up * Random.Range(0.2f, maxHeight * 0.6f);
                Fx.Emit(dust, p,
                    dir * Random.Range(1f, 4f) + Vector3.up * Random.Range(0.5f, 2.5f) + Random.insideUnitSphere * Depth,
                    Random.Range(1f, 2.4f), Random.Range(1f, 1.8f), GaaraLook.Dust(0.55f));
            }
            LeaveMounds(travel - 0.5f);
            LeaveMounds(travel + 0.6f);
        }

        /// <summary>
        /// Leaves mounds of sand on the ground across the wall's width at the given distance
        /// along its line.
        /// </summary>
        void LeaveMounds(float along)
        {
            // Once more than 48 mounds exist, no new batch is added. A batch holds at most 5, so
            // the total peaks at 53.
            if (mounds.Count > 48) return;
            // One mound per 3 m of free width, limited to 1–5. For example, 2.5 m on each side
            // gives 2 mounds.
            int n = Mathf.Clamp(Mathf.RoundToInt((left + right) / 3f), 1, 5);
            for (int i = 0; i < n; i++)
            {
                // The width, inset 0.6 m at each edge, is cut into n slots, and each mound is
                // jittered inside its own slot.
                float lat = Mathf.Lerp(-left + 0.6f, right - 0.6f, (i + Random.Range(0.2f, 0.8f)) / n);
                // Mounds stay at least 0.5 m along the line, so none lands behind the start.
                var at = start + dir * Mathf.Max(0.5f, along + Random.Range(-0.6f, 0.6f)) + side * lat;
                // The cast starts Depth above the point so that mounds settle onto ground a little
                // higher than the line.
                at = Combat.GroundBelow(at + Vector3.up * Depth, null, 4f);
                Vector3 size = new Vector3(Random.Range(1.2f, 2.4f), Random.Range(0.35f, CrashTime),
                    Random.Range(1.2f, 2.4f));
                // The part starts at zero size; UpdateMounds grows it to Size.
                var o = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero, Vector3.zero,
                    new Vector3(0f, Random.Range(0f, 360f), 0f), Random.value < 0.5f ? moundMat : moundMat2);
                o.transform.position = at;
                // it rises over a fraction of a second and sits there
                mounds.Add(new SandMound { T = o.transform, Born = t, Size = size });
            }
        }

        void UpdateMounds()
        {
            // Iterates backwards because entries are removed inside the loop.
            for (int i = mounds.Count - 1; i >= 0; i--)
            {
                var m = mounds[i];
                // Mounds already destroyed elsewhere are dropped from the list.
                if (m.T == null) { mounds.RemoveAt(i); continue; }
                float s = t - m.Born;
                // Height grows over 0.3 s, holds, and from 6 s sinks over Depth seconds; the
                // object is destroyed once fully sunk.
                float grow = Mathf.Clamp01(s / 0.3f);
                // after six seconds it sinks away
                float sink = Mathf.Clamp01((s - 6f) / Depth);
                if (sink >= 1f) { Destroy(m.T.gameObject); mounds.RemoveAt(i); continue; }
                m.T.localScale = new Vector3(m.Size.x, m.Size.y * grow * (1f - sink), m.Size.z);
            }
        }

        void OnDestroy()
        {
            if (mesh != null) Destroy(mesh);
            // The materials were created in Init and belong to this object only, so they are freed
            // with it.
            foreach (var m in mats) if (m != null) Destroy(m);
        }

        class SandMound
        {
            public Transform T;
            public float Born;
            public Vector3 Size;
        }
    }

    /// <summary>
    /// Cached materials for the wood style: the statue's grained wood, skin, canopy, the
    /// vermilion mark, black lacquer and a glowing eye.
    /// </summary>
    internal static class HashiramaWood
    {
        public static readonly Color Glow = new Color(0.62f, 0.86f, 0.42f, 1f);
        public static readonly Color Red = new Color(0.86f, 0.17f, 0.08f, 1f);
        static Material statue;               // his own body — the robe and the helmet
        static Material pale;                 // the bare skin of his face and hands
        static Material canopy;               // the wood the tree is cast from
        static Material vermilion;            // the clan mark
        static Material lacquer;              // black lacquer
        static Material eye;                  // lit eyes

        public static Material Statue
        {
            get
            {
                // Built lazily on first use and shared by every caller afterward.
                if (statue == null)
                {
                    // grained wood texture, built once
                    if (statueTex == null) statueTex = YamatoWood.Grain(64, 128,
                        new Color(0.30f, 0.19f, 0.10f), new Color(0.47f, 0.31f, 0.17f), new Color(0.60f, 0.43f, 0.26f), 4f);
                    // The emissive colour is a dim share of the mid wood tone, so the statue
                    // barely glows.
                    statue = YamatoWood.Make(statueTex, new Color(0.40f, 0.26f, 0.13f) * 0.18f);
                }
                return statue;
            }
        }
        /// <summary>
        /// Each material is created once and then reused. Keep shields it from scene unloads, so it
        /// outlives any single effect.
        /// </summary>
        public static Material Pale { get { return pale != null ? pale : (pale = Keep(Fx.Solid(new Color(0.80f, 0.64f, 0.42f, 1f), 0.6f))); } }
        public static Material Canopy { get { return canopy != null ? canopy : (canopy = Keep(Fx.Solid(new Color(0.18f, 0.42f, 0.15f, 1f), 0.12f))); } }
        public static Material Vermilion { get { return vermilion != null ? vermilion : (vermilion = Keep(Fx.Solid(Red, 0.3f))); } }
        public static Material Lacquer { get { return lacquer != null ? lacquer : (lacquer = Keep(Fx.Solid(new Color(0.07f, 0.06f, 0.06f, 1f), 0.05f))); } }
        public static Material Eye { get { return eye != null ? eye : (eye = Keep(Fx.Solid(new Color(0.55f, 1f, 0.45f, 1f), 1.4f))); } }

        // Cached materials get hideFlags so a scene load does not destroy them.
        static Material Keep(Material m) { if (m != null) m.hideFlags = HideFlags.HideAndDontSave; return m; }
        static Texture2D statueTex;
    }
}
