using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// A framed still-image pane that follows a target, faces the camera and either fades or
    /// shatters when time runs out or the target dies.
    /// </summary>
    class NaoyaFrameFx : MonoBehaviour
    {
        readonly List<Material> mats = new List<Material>();
        readonly List<float> alphas = new List<float>();
        readonly List<Color> colors = new List<Color>();
        Transform target;
        float seconds;
        bool shatter;
        FMODUnity.EventReference sound;
        float t, w, h;
        Transform pane;
        LineRenderer border, scan;
        bool ending;
        float endT;

        public void Init(Transform target, float seconds, bool shatter, FMODUnity.EventReference sound)
        {
            this.target = target;
            this.seconds = seconds;
            this.shatter = shatter;
            this.sound = sound;
            Bounds b = Transmute.BoundsOf(target.gameObject);
            // The width covers the wider horizontal extent plus a margin. For example, extents x =
            // 0.5 and z = 0.3 give 0.5 * 2 + 0.7 = 1.7, kept within 1.1 to 6.
            w = Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z) * 2f + 0.7f, 1.1f, 6f);
            h = Mathf.Clamp(b.extents.y * 2f + 0.6f, 1.1f, 7f);
            pane = new GameObject("pane").transform;
            pane.SetParent(transform, false);
            Quad(Vector3.zero, new Vector2(w, h), Fx.NaoyaCream, 0.13f);
            // The bar height is 12% of the frame height, capped at 0.28. For example, h = 2 gives
            // 0.24.
            float tb = Mathf.Min(0.28f, h * 0.12f);
            // Local -z faces the camera, so the bars at -0.005 and the teeth at -0.01 stack in
            // front of the cream backing.
            Quad(new Vector3(0f, h * 0.5f - tb * 0.5f, -0.005f), new Vector2(w, tb), new Color(0.12f, 0.10f, 0.08f), 0.42f);
            Quad(new Vector3(0f, -h * 0.5f + tb * 0.5f, -0.005f), new Vector2(w, tb), new Color(0.12f, 0.10f, 0.08f), 0.42f);
            // One tooth per 0.32 of width, kept within 3 to 18. For example, w = 1.7 gives 5
            // teeth.
            int teeth = Mathf.Clamp(Mathf.RoundToInt(w / 0.32f), 3, 18);
            for (int i = 0; i < teeth; i++)
            {
                float x = -w * 0.5f + (i + 0.5f) * w / teeth;
                Vector2 size = new Vector2(Mathf.Min(0.13f, w / teeth * 0.5f), tb * 0.42f);
                Quad(new Vector3(x, h * 0.5f - tb * 0.5f, -0.01f), size, Fx.NaoyaCream, 0.7f);
                Quad(new Vector3(x, -h * 0.5f + tb * 0.5f, -0.01f), size, Fx.NaoyaCream, 0.7f);
            }
            border = Fx.NewLine(transform, "border");
            border.sharedMaterial = Fx.SoftLine;
            border.loop = true;
            border.positionCount = 4;
            scan = Fx.NewLine(transform, "scan");
            scan.sharedMaterial = Fx.SoftLine;
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
            Place(1.3f);
        }

        /// <summary>
        /// mats, alphas and colors share one index per quad, so SetAlpha can rescale each quad's
        /// own base alpha.
        /// </summary>
        void Quad(Vector3 local, Vector2 size, Color c, float alpha)
        {
            Material m = Fx.Tinted(new Color(c.r, c.g, c.b, alpha));
            mats.Add(m);
            alphas.Add(alpha);
            colors.Add(c);
            Fx.Part(pane, PrimitiveType.Quad, local, new Vector3(size.x, size.y, 1f), Vector3.zero, m);
        }

        void End()
        {
            // Unity's overloaded == treats a destroyed component as null, so a round event that
            // reaches this handler after destruction does nothing.
            if (this != null) UnityEngine.Object.Destroy(gameObject);
        }

        Vector3 Facing()
        {
            Camera cam = Camera.main;
            return cam != null ? cam.transform.forward : Vector3.forward;
        }

        void Place(float scale)
        {
            Vector3 c = target != null ? Fx.NaoyaCenter(target) : transform.position;
            Vector3 facing = Facing();
            transform.position = c;
            transform.rotation = Quaternion.LookRotation(facing, Vector3.up);
            // Pulls the pane toward the camera, so it sits in front of the target, by min(w, 2) *
            // 0.35. For example, w = 1.7 gives 0.595.
            pane.position = c - facing * Mathf.Min(w, 2f) * 0.35f;
            pane.rotation = transform.rotation;
            pane.localScale = Vector3.one * scale;
            Vector3 right = pane.right * w * 0.5f * scale;
            Vector3 up = pane.up * h * 0.5f * scale;
            // The border and scan line sit 0.02 in front of the pane so they draw over its quads.
            Vector3 p = pane.position - facing * 0.02f;
            border.SetPosition(0, p - right - up);
            border.SetPosition(1, p - right + up);
            border.SetPosition(2, p + right + up);
            border.SetPosition(3, p + right - up);
            // The scan line sweeps from the top edge to the bottom once every 1.25 s, then jumps
            // back.
            float sweep = Mathf.Repeat(t * 0.8f, 1f);
            Vector3 lp = p + up - up * 2f * sweep;
            scan.SetPosition(0, lp - right);
            scan.SetPosition(1, lp + right);
        }

        void SetAlpha(float k)
        {
            for (int i = 0; i < mats.Count; i++)
                if (mats[i] != null) Fx.SetColor(mats[i], new Color(colors[i].r, colors[i].g, colors[i].b, alphas[i] * k));
            Fx.SetLine(border, Fx.NaoyaCream, 0.9f * k, 0.06f);
            Fx.SetLine(scan, Fx.NaoyaCream, 0.35f * k, 0.03f);
        }

        void Update()
        {
            t += Time.deltaTime;
            // The frame ends early if the target object is destroyed or its NPC is killed.
            bool dead = target == null || (target.GetComponent<NpcBehaviour>() is NpcBehaviour npc && npc.IsKilled);
            if (!ending && (t >= seconds || dead))
            {
                ending = true;
                endT = t;
                // Shattering ends the frame at once. The shards live on their own object so they
                // can keep flying after this one is gone.
                if (shatter)
                {
                    Shards();
                    Destroy(gameObject);
                    return;
                }
            }
            // The pane pops in. Scale starts at 1.3, matching Place(1.3f) in Init, and eases to 1
            // over 0.15 s.
            float scale = 1f + 0.3f * Mathf.Clamp01(1f - t / 0.15f);
            Place(scale);
            // Fades in over 0.1 s. Once ending, it fades from full to zero over 0.3 s, measured
            // from endT.
            float a = ending ? 1f - Mathf.Clamp01((t - endT) / 0.3f) : Mathf.Clamp01(t / 0.1f);
            SetAlpha(a);
            if (ending && t - endT >= 0.3f) Destroy(gameObject);
        }

        void Shards()
        {
            try { Fx.PlaySound(sound, pane.position); } catch (System.Exception) { }
            new GameObject("MOD_NaoyaShards").AddComponent<NaoyaShardsFx>().Init(pane.position, pane.right, pane.up, w, h);
        }

        void OnDestroy()
        {
            // The round events are static, so an unremoved handler would keep this destroyed
            // component reachable and still be called.
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
            // Every material made by Quad is destroyed with the effect.
            foreach (Material m in mats)
                if (m != null) UnityEngine.Object.Destroy(m);
        }
    }

    /// <summary>
    /// Eighteen quads thrown outward from the pane, falling under gravity and fading over Life
    /// seconds.
    /// </summary>
    class NaoyaShardsFx : MonoBehaviour
    {
        const float Life = 0.9f;
        readonly List<Transform> shards = new List<Transform>();
        readonly List<Vector3> vel = new List<Vector3>();
        readonly List<Vector3> spin = new List<Vector3>();
        Material mat;
        float t;

        public void Init(Vector3 center, Vector3 right, Vector3 up, float w, float h)
        {
            mat = Fx.Tinted(new Color(Fx.NaoyaCream.r, Fx.NaoyaCream.g, Fx.NaoyaCream.b, 0.6f));
            // This is the pane's normal, used to orient the shards and to scatter their velocity
            // front and back.
            Vector3 normal = Vector3.Cross(right, up);
            for (int i = 0; i < 18; i++)
            {
                // Each shard starts at a random point inside the w by h rectangle.
                Vector3 p = center + right * UnityEngine.Random.Range(-w, w) * 0.5f + up * UnityEngine.Random.Range(-h, h) * 0.5f;
                float big = UnityEngine.Random.Range(0.12f, 0.32f);
                GameObject s = Fx.Part(transform, PrimitiveType.Quad, Vector3.zero,
                    new Vector3(big, big * UnityEngine.Random.Range(0.5f, 1.4f), 1f),
                    new Vector3(0f, 0f, UnityEngine.Random.Range(0f, 360f)), mat);
                s.transform.position = p;
                s.transform.rotation = Quaternion.LookRotation(normal, up) * Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f));
                shards.Add(s.transform);
                Vector3 dir = (p - center).normalized;
                // Outward speed is 3 to 7, plus up to ±2 along the normal and an upward kick of 1
                // to 3.
                vel.Add(dir * UnityEngine.Random.Range(3f, 7f) + normal * UnityEngine.Random.Range(-2f, 2f) + Vector3.up * UnityEngine.Random.Range(1f, 3f));
                spin.Add(UnityEngine.Random.insideUnitSphere * 720f);
            }
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            for (int i = 0; i < shards.Count; i++)
            {
                if (shards[i] == null) continue;
                vel[i] += Physics.gravity * dt;
                shards[i].position += vel[i] * dt;
                shards[i].Rotate(spin[i] * dt, Space.World);
            }
            // All shards share one material, so a single call fades them all from 0.6 alpha to
            // zero.
            Fx.SetColor(mat, new Color(Fx.NaoyaCream.r, Fx.NaoyaCream.g, Fx.NaoyaCream.b,
                0.6f * (1f - Mathf.Clamp01(t / Life))));
            if (t >= Life) Destroy(gameObject);
        }

        void OnDestroy()
        {
            if (mat != null) UnityEngine.Object.Destroy(mat);
        }
    }

    /// <summary>
    /// A stab done as afterimage streaks out and back. At strikeAt a knife thrusts from the
    /// caster's hand into the target.
    /// </summary>
    class NaoyaStabFx : MonoBehaviour
    {
        YAPYAP.Pawn caster;
        Vector3 start, spot;
        Transform target;
        float strikeAt, backAt;
        FMODUnity.EventReference impact;
        float t;
        bool struck, back;
        Transform knife;
        Vector3 knifeFrom, knifeTo;
        /// <summary>
        /// A negative value means no knife exists yet.
        /// </summary>
        float knifeT = -1f;
        /// <summary>
        /// Created once on first use and shared by every stab. OnDestroy does not destroy them.
        /// </summary>
        static Material steel;
        static Material grip;

        public void Init(YAPYAP.Pawn caster, Vector3 start, Vector3 spot, Transform target, float strikeAt, float backAt, FMODUnity.EventReference impact)
        {
            this.caster = caster;
            this.start = start;
            this.spot = spot;
            this.target = target;
            this.strikeAt = strikeAt;
            this.backAt = backAt;
            this.impact = impact;
            if (caster != null) Fx.Afterimage(caster.transform, start, Fx.NaoyaCream, 0.45f, 0.55f);
            Fx.NaoyaStreak(start, spot, 0.3f);
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
        }

        void End()
        {
            if (this != null) UnityEngine.Object.Destroy(gameObject);
        }

        void Knife(Vector3 from, Vector3 to)
        {
            knife = new GameObject("knife").transform;
            knife.SetParent(transform, false);
            if (steel == null) steel = Fx.Solid(new Color(0.85f, 0.88f, 0.92f), 0.4f);
            if (grip == null) grip = Fx.Solid(new Color(0.16f, 0.12f, 0.10f), 0f);
            Fx.Part(knife, PrimitiveType.Cube, new Vector3(0f, 0f, 0.14f), new Vector3(0.035f, 0.012f, 0.26f), Vector3.zero, steel);
            Fx.Part(knife, PrimitiveType.Cube, new Vector3(0f, 0f, 0.29f), new Vector3(0.02f, 0.01f, 0.05f), new Vector3(0f, 45f, 0f), steel);
            Fx.Part(knife, PrimitiveType.Cube, new Vector3(0f, 0f, -0.07f), new Vector3(0.03f, 0.03f, 0.14f), Vector3.zero, grip);
            Fx.Part(knife, PrimitiveType.Cube, new Vector3(0f, 0f, 0.005f), new Vector3(0.09f, 0.02f, 0.02f), Vector3.zero, grip);
            knifeFrom = from;
            knifeTo = to;
            knifeT = 0f;
        }

        void Update()
        {
            t += Time.deltaTime;
            if (!struck && t >= strikeAt)
            {
                struck = true;
                Vector3 center = target != null ? Fx.NaoyaCenter(target) : spot + Vector3.up;
                Vector3 hand = caster != null ? Bones.Hand(caster, false) : spot + Vector3.up * 1.1f;
                // A hand position more than 3 units from the spot (squared distance 9) is replaced
                // by a point 1.1 above the spot.
                if ((hand - spot).sqrMagnitude > 9f) hand = spot + Vector3.up * 1.1f;
                Vector3 dir = center - hand;
                // Keeps the direction from being zero before it is normalized.
                if (dir.sqrMagnitude < 0.0001f) dir = Vector3.forward;
                // The knife tip stops 0.15 short of the target center.
                Knife(hand, center - dir.normalized * 0.15f);
                Fx.Slash(center, dir.normalized, Color.white, Fx.NaoyaGold, 0.5f);
                // An exception from the sound is swallowed so the rest of Update still runs.
                try { Fx.PlaySound(impact, center); } catch (System.Exception) { }
            }
            if (knifeT >= 0f && knife != null)
            {
                knifeT += Time.deltaTime;
                // The thrust lasts 0.07 s. The knife is removed after 0.25 s.
                float p = Mathf.Clamp01(knifeT / 0.07f);
                Vector3 dir = (knifeTo - knifeFrom);
                knife.position = Vector3.Lerp(knifeFrom, knifeTo, p);
                if (dir.sqrMagnitude > 0.0001f) knife.rotation = Quaternion.LookRotation(dir.normalized, Vector3.up);
                if (knifeT > 0.25f)
                {
                    UnityEngine.Object.Destroy(knife.gameObject);
                    knife = null;
                }
            }
            if (!back && t >= backAt)
            {
                back = true;
                if (caster != null) Fx.Afterimage(caster.transform, spot, Fx.NaoyaCream, 0.4f, 0.5f);
                Fx.NaoyaStreak(spot, start, 0.3f);
            }
            // Lingers 0.4 s after the return streak starts.
            if (t >= backAt + 0.4f) Destroy(gameObject);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
        }
    }

    /// <summary>
    /// A lightning dash flash: a streak, two spheres, two lights and sparks at both ends, all
    /// fading over Life.
    /// </summary>
    class YellowFlashFx : MonoBehaviour
    {
        const float Life = 0.45f;
        Vector3 from, to;
        float t;
        LineRenderer streak;
        GameObject flashA, flashB;
        Material flashMaterial;
        Light lightA, lightB;

        public void Init(Vector3 from, Vector3 to)
        {
            // Both ends are raised 1 unit above the given points.
            this.from = from + Vector3.up;
            this.to = to + Vector3.up;
            transform.position = this.to;

            streak = Fx.NewLine(transform, "streak");
            streak.sharedMaterial = Fx.SoftLine;
            streak.SetPosition(0, this.from);
            streak.SetPosition(1, this.to);

            flashMaterial = Fx.Tinted(new Color(1f, 0.92f, 0.5f, 0.8f));
            flashA = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.4f, Vector3.zero, flashMaterial);
            flashA.transform.position = this.from;
            flashB = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.4f, Vector3.zero, flashMaterial);
            flashB.transform.position = this.to;

            GameObject lightFrom = new GameObject("lightA");
            lightFrom.transform.SetParent(transform, false);
            lightFrom.transform.position = this.from;
            lightA = Fx.AddLight(lightFrom, Fx.RaijinYellow, 8f);
            GameObject lightTo = new GameObject("lightB");
            lightTo.transform.SetParent(transform, false);
            lightTo.transform.position = this.to;
            lightB = Fx.AddLight(lightTo, Fx.RaijinYellow, 8f);

            ParticleSystem sparks = Fx.NewParticles(transform, "sparks", 120, 0.5f);
            for (int i = 0; i < 30; i++)
            {
                Fx.Emit(sparks, this.from, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(2f, 6f),
                    UnityEngine.Random.Range(0.04f, 0.1f), UnityEngine.Random.Range(0.3f, 0.6f), Fx.RaijinYellow);
                Fx.Emit(sparks, this.to, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(2f, 6f),
                    UnityEngine.Random.Range(0.04f, 0.1f), UnityEngine.Random.Range(0.3f, 0.6f), Color.white);
            }
            Step();
        }

        void Step()
        {
            // k falls from 1 to 0 over Life. As it falls, the spheres grow from 0.3 to 1.8 while
            // the streak, material and lights fade.
            float k = 1f - Mathf.Clamp01(t / Life);
            Fx.SetLine(streak, Fx.RaijinYellow, k, 0.7f * k);
            float grow = Mathf.Lerp(1.8f, 0.3f, k);
            if (flashA != null) flashA.transform.localScale = Vector3.one * grow;
            if (flashB != null) flashB.transform.localScale = Vector3.one * grow;
            Fx.SetColor(flashMaterial, new Color(1f, 0.92f, 0.5f, 0.8f * k));
            if (lightA != null) lightA.intensity = 8f * k;
            if (lightB != null) lightB.intensity = 8f * k;
        }

        void Update()
        {
            t += Time.deltaTime;
            // The object stays 0.6 s past Life so sparks with lifetimes up to 0.6 s can finish.
            if (t >= Life + 0.6f)
            {
                Destroy(gameObject);
                return;
            }
            if (t <= Life)
                Step();
        }

        void OnDestroy()
        {
            if (flashMaterial != null) UnityEngine.Object.Destroy(flashMaterial);
        }
    }

    /// <summary>
    /// An energy orb that travels from one point to another over travel seconds, then bursts into
    /// an expanding shell and ground ring and shakes the camera.
    /// </summary>
    class RasenganFx : MonoBehaviour
    {
        Vector3 from, to;
        float travel, radius;
        float t;
        FMODUnity.EventReference impact;
        Transform orb, shell;
        readonly List<Transform> rings = new List<Transform>();
        readonly List<Vector3> ringAxes = new List<Vector3>();
        readonly List<Material> materials = new List<Material>();
        Material shellMaterial;
        Light glow;
        ParticleSystem particles;
        float burstAt = -1f;
        GameObject burstShell;
        Material burstMaterial;
        LineRenderer shock;
        Color blue = Fx.ChakraBlue;

        public void Init(Vector3 from, Vector3 to, float travel, float radius, FMODUnity.EventReference impact, float lighten = 0f)
        {
            // lighten is clamped to 0..1 and blends every colour toward white.
            float k = Mathf.Clamp01(lighten);
            blue = Color.Lerp(Fx.ChakraBlue, Color.white, k);
            this.from = from;
            this.to = to;
            this.travel = travel;
            this.radius = Mathf.Clamp(radius, 0.5f, 8f);
            this.impact = impact;
            transform.position = from;

            orb = new GameObject("orb").transform;
            orb.SetParent(transform, false);
            Material coreMaterial = Fx.Tinted(Color.Lerp(Fx.ChakraCore, Color.white, k));
            materials.Add(coreMaterial);
            Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.24f, Vector3.zero, coreMaterial);
            shellMaterial = Fx.Tinted(new Color(blue.r, blue.g, blue.b, 0.45f));
            materials.Add(shellMaterial);
            shell = Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.55f, Vector3.zero, shellMaterial).transform;

            for (int i = 0; i < 3; i++)
            {
                GameObject ring = new GameObject("ring");
                ring.transform.SetParent(orb, false);
                LineRenderer line = ring.AddComponent<LineRenderer>();
                line.useWorldSpace = false;
                line.loop = true;
                line.positionCount = 24;
                line.sharedMaterial = Fx.SoftLine;
                line.widthMultiplier = 0.06f;
                line.shadowCastingMode = ShadowCastingMode.Off;
                line.receiveShadows = false;
                line.startColor = Color.Lerp(new Color(0.75f, 0.92f, 1f, 0.9f), new Color(1f, 1f, 1f, 0.9f), k);
                line.endColor = line.startColor;
                for (int p = 0; p < 24; p++)
                {
                    float a = p / 24f * Mathf.PI * 2f;
                    line.SetPosition(p, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.34f);
                }
                rings.Add(ring.transform);
                ringAxes.Add(UnityEngine.Random.onUnitSphere);
            }

            glow = Fx.AddLight(gameObject, Color.Lerp(new Color(0.4f, 0.7f, 1f), Color.white, k), 6f);
            glow.intensity = 4f;
            particles = Fx.NewParticles(transform, "particles", 400, 0.4f);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (burstAt < 0f)
            {
                // With travel zero, t / travel is infinite once t > 0, so p clamps to 1 and the
                // orb bursts on its first moving frame.
                float p = Mathf.Clamp01(t / travel);
                Vector3 previous = transform.position;
                transform.position = Vector3.Lerp(from, to, p);
                for (int i = 0; i < rings.Count; i++)
                    rings[i].localRotation = Quaternion.AngleAxis(t * (540f + 180f * i), ringAxes[i]);
                if (shell != null) shell.localScale = Vector3.one * (0.55f + 0.06f * Mathf.Sin(t * 40f));
                for (int j = 0; j < 3; j++)
                {
                    // Particles are spread along the segment covered this frame, so the trail has
                    // no gaps at high speed.
                    Vector3 at = Vector3.Lerp(previous, transform.position, UnityEngine.Random.value) + UnityEngine.Random.insideUnitSphere * 0.15f;
                    Fx.Emit(particles, at, UnityEngine.Random.insideUnitSphere * 0.4f,
                        UnityEngine.Random.Range(0.08f, 0.2f), UnityEngine.Random.Range(0.2f, 0.35f),
                        UnityEngine.Random.value < 0.5f ? blue : Color.white);
                }
                if (p >= 1f) Burst();
                return;
            }
            // age counts in units of 0.4 s. The burst grows and fades over the first unit, and the
            // object is destroyed at 2.5 units, 1 s after the burst.
            float age = (t - burstAt) / 0.4f;
            if (age >= 2.5f) { Destroy(gameObject); return; }
            float fade = 1f - Mathf.Clamp01(age);
            // The shell grows from 0.3 to a diameter of twice the radius.
            if (burstShell != null) burstShell.transform.localScale = Vector3.one * Mathf.Lerp(0.3f, radius * 2f, Mathf.Clamp01(age));
            Fx.SetColor(burstMaterial, new Color(blue.r, blue.g, blue.b, 0.5f * fade));
            if (shock != null)
            {
                // The shock ring widens to 1.4 times the radius, 0.1 above the impact point.
                float grow = radius * 1.4f * Mathf.Clamp01(age);
                for (int i = 0; i < 48; i++)
                {
                    float a = i / 48f * Mathf.PI * 2f;
                    shock.SetPosition(i, to + new Vector3(Mathf.Cos(a) * grow, 0.1f, Mathf.Sin(a) * grow));
                }
                // The line width never drops below 0.02, even when fully faded.
                Fx.SetLine(shock, Color.white, fade, 0.25f * fade + 0.02f);
            }
            if (glow != null) glow.intensity = 9f * fade;
        }

        void Burst()
        {
            burstAt = t;
            transform.position = to;
            // The orb is hidden rather than destroyed, so its rings and shell stay referenced.
            if (orb != null) orb.gameObject.SetActive(false);
            burstMaterial = Fx.Tinted(new Color(blue.r, blue.g, blue.b, 0.5f));
            materials.Add(burstMaterial);
            burstShell = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.3f, Vector3.zero, burstMaterial);
            shock = Fx.NewLine(transform, "shock");
            shock.sharedMaterial = Fx.SoftLine;
            shock.loop = true;
            shock.positionCount = 48;
            for (int i = 0; i < 45; i++)
                Fx.Emit(particles, to, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(3f, 8f),
                    UnityEngine.Random.Range(0.06f, 0.14f), UnityEngine.Random.Range(0.3f, 0.6f),
                    UnityEngine.Random.value < 0.5f ? blue : Color.white);
            Fx.PlaySound(impact, to);
            // Shake strength is at least 8. For example, radius 5 gives 25.
            Fx.Shake(to, Mathf.Max(8f, radius * 5f), 0.3f);
        }

        void OnDestroy()
        {
            foreach (Material m in materials)
                if (m != null) UnityEngine.Object.Destroy(m);
        }
    }
}
