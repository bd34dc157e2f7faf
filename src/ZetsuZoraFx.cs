using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Spore Technique: after a delay the monster is shown through walls and a cluster of slow-drifting
    // spherical spores gathers on it until the reveal runs out; before that only a few motes drift off it.
    internal class ZetsuSporeFx : MonoBehaviour
    {
        static readonly List<ZetsuSporeFx> Live = new List<ZetsuSporeFx>();
        static bool hooked;

        uint npcId;
        NpcBehaviour npc;
        float reveal;
        float latchAt;            // when the reveal and the cluster start
        float until;              // when the whole effect ends
        bool latched;
        ParticleSystem motes;
        Transform cluster;
        Material puffMat;

        public void Init(uint npcId, float reveal, float delay)
        {
            // Round events are hooked once per class, not per instance; EndAll then clears every
            // live effect of this kind.
            if (!hooked) { hooked = true; RoundEvents.Started += EndAll; RoundEvents.Ended += EndAll; }
            Live.Add(this);
            this.npcId = npcId;
            this.reveal = reveal;
            latchAt = Time.time + Mathf.Max(0f, delay);
            // The effect runs delay plus reveal seconds in all. Delay 2 and reveal 5 give 2s of
            // motes only, then 5s of cluster, ending 7s after Init.
            until = latchAt + reveal;
            NetworkIdentity id;
            if (NetworkClient.spawned.TryGetValue(npcId, out id) && id != null) npc = id.GetComponent<NpcBehaviour>();
            if (Fx.LineMaterial != null)
                motes = Fx.NewParticles(transform, "motes", 160, -0.02f);
        }

        static void EndAll()
        {
            // Walks a copy, since OnDestroy removes entries from Live.
            foreach (var f in Live.ToArray()) if (f != null) Destroy(f.gameObject);
        }

        void Update()
        {
            // A monster that isn't spawned on this client, dies or is gone ends the effect at
            // once; if that happens before latchAt the reveal is never requested.
            if (npc == null || npc.IsKilled || Time.time >= until) { Destroy(gameObject); return; }
            Vector3 at = npc.CenterPosition;
            if (!latched && Time.time >= latchAt)
            {
                latched = true;
                // latched makes this run once; a failure is logged and the cluster is still built.
                try { SaiRevealFx.Reveal(npcId, reveal, Fx.ZetsuSporeGlow); }
                catch (Exception e) { Plugin.Log.LogWarning("Spore Technique: couldn't show a monster through walls: " + e.Message); }
                if (Fx.LineMaterial != null)
                {
                    puffMat = Fx.Tinted(new Color(Fx.ZetsuSpore.r, Fx.ZetsuSpore.g, Fx.ZetsuSpore.b, 0.85f));
                    cluster = new GameObject("cluster").transform;
                    cluster.SetParent(transform, false);
                    Bounds b = Transmute.BoundsOf(npc.gameObject);
                    // Extents of (0.5, 1, 0.5) have a magnitude of about 1.22, giving a reach of
                    // about 0.67m; tiny and huge monsters stay within 0.3 to 2.5m.
                    float reach = Mathf.Clamp(b.extents.magnitude * 0.55f, 0.3f, 2.5f);
                    for (int i = 0; i < 9; i++)
                        Fx.Part(cluster, PrimitiveType.Sphere, UnityEngine.Random.onUnitSphere * reach * UnityEngine.Random.Range(0.6f, 0.9f),
                            Vector3.one * UnityEngine.Random.Range(0.08f, 0.18f) * (1f + reach * 0.3f), Vector3.zero, puffMat);
                }
            }
            // The cluster is moved onto the monster each frame; the effect's own root isn't moved.
            if (cluster != null) { cluster.position = at; cluster.Rotate(0f, 20f * Time.deltaTime, 0f); }
            // This is a per-frame chance, so more motes come at higher frame rates: 0.8 before the
            // reveal, 0.15 once the cluster is there.
            if (motes != null && UnityEngine.Random.value < (latched ? 0.15f : 0.8f))
                Fx.Emit(motes, at + UnityEngine.Random.insideUnitSphere * 0.6f, Vector3.up * 0.2f + UnityEngine.Random.insideUnitSphere * 0.2f,
                    UnityEngine.Random.Range(0.04f, 0.1f), UnityEngine.Random.Range(0.6f, 1.2f),
                    new Color(Fx.ZetsuSpore.r, Fx.ZetsuSpore.g, Fx.ZetsuSpore.b, 0.7f));
        }

        void OnDestroy()
        {
            Live.Remove(this);
            // puffMat is only made once the cluster is built, so it is null if the effect ends
            // before the reveal.
            if (puffMat != null) Destroy(puffMat);
        }
    }

    // A faceless, leaf-crowned figure built from primitives: after a delay it rises out of the ground with a
    // rustle of leaves, stands swaying its head and arms for the duration, then sinks back down and goes.
    internal class ZetsuFigureFx : MonoBehaviour
    {
        static readonly List<ZetsuFigureFx> Live = new List<ZetsuFigureFx>();
        static bool hooked;
        const float Rise = 0.9f;      // how long growing (and shrinking) takes

        Transform body, head, armL, armR;
        Vector3 at;
        float delay, duration;
        float t, phase, yaw;
        bool popped;

        public void Init(Vector3 at, float yaw, float duration, float delay)
        {
            if (!hooked) { hooked = true; RoundEvents.Started += EndAll; RoundEvents.Ended += EndAll; }
            Live.Add(this);
            this.at = at; this.yaw = yaw;
            this.delay = Mathf.Max(0f, delay); this.duration = Mathf.Clamp(duration, 2f, 300f);
            // A random phase keeps figures standing side by side from swaying in step.
            phase = UnityEngine.Random.value * 10f;
            transform.position = at;
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            Material skin = ZetsuShared.Skin, vein = ZetsuShared.Vein, leaf = ZetsuShared.Leaf, eye = ZetsuShared.Eye;

            body = new GameObject("body").transform;
            body.SetParent(transform, false);
            Fx.Part(body, PrimitiveType.Capsule, new Vector3(-0.12f, 0.45f, 0f), new Vector3(0.16f, 0.45f, 0.16f), Vector3.zero, skin);
            Fx.Part(body, PrimitiveType.Capsule, new Vector3(0.12f, 0.45f, 0f), new Vector3(0.16f, 0.45f, 0.16f), Vector3.zero, skin);
            Fx.Part(body, PrimitiveType.Capsule, new Vector3(0f, 1.2f, 0f), new Vector3(0.42f, 0.42f, 0.3f), Vector3.zero, skin);
            Fx.Part(body, PrimitiveType.Cylinder, new Vector3(0f, 1.2f, 0.14f), new Vector3(0.05f, 0.6f, 0.04f), Vector3.zero, vein);
            Fx.Part(body, PrimitiveType.Cylinder, new Vector3(0.1f, 1.15f, 0.13f), new Vector3(0.03f, 0.4f, 0.03f), new Vector3(0f, 0f, 20f), vein);
            armL = Limb(body, new Vector3(-0.27f, 1.5f, 0f), skin);
            armR = Limb(body, new Vector3(0.27f, 1.5f, 0f), skin);

            head = new GameObject("head").transform;
            head.SetParent(body, false);
            head.localPosition = new Vector3(0f, 1.78f, 0f);
            Fx.Part(head, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.36f, 0.4f, 0.36f), Vector3.zero, skin);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(-0.07f, 0.03f, 0.16f), Vector3.one * 0.05f, Vector3.zero, eye);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0.07f, 0.03f, 0.16f), Vector3.one * 0.05f, Vector3.zero, eye);
            for (int i = 0; i < 4; i++)
            {
                Transform sprout = Fx.Part(head, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.07f, 0.2f, 0.03f), Vector3.zero, leaf).transform;
                sprout.localRotation = Quaternion.Euler(0f, i * 90f + 45f, 0f) * Quaternion.Euler(30f, 0f, 0f);
                // Each leaf is pushed 0.1 along its own tilted up axis and then raised to the
                // crown, so the four fan out at 45°, 135°, 225° and 315°.
                sprout.localPosition = sprout.localRotation * new Vector3(0f, 0.1f, 0f) + new Vector3(0f, 0.2f, 0f);
            }
            // hidden until the delay runs out
            body.localPosition = Vector3.down * 2.1f;   // deeper than the body is tall, so he
            body.gameObject.SetActive(false);           // can start hidden in the dirt
        }

        static Transform Limb(Transform parent, Vector3 shoulder, Material m)
        {
            Transform arm = new GameObject("arm").transform;
            arm.SetParent(parent, false);
            arm.localPosition = shoulder;
            Fx.Part(arm, PrimitiveType.Capsule, new Vector3(0f, -0.35f, 0f), new Vector3(0.11f, 0.38f, 0.11f), Vector3.zero, m);
            return arm;
        }

        static void EndAll()
        {
            foreach (var f in Live.ToArray()) if (f != null) Destroy(f.gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            float up = t - delay;
            if (up < 0f) return;
            if (!popped)
            {
                popped = true;
                body.gameObject.SetActive(true);
                // the world rustles as he forms, not when he's already standing there
                Fx.ZetsuLeaves(at + Vector3.up * 0.2f, 0.6f, default(EventReference));
            }
            // rooting up out of the ground at the start, and back down into it at the end
            float rise = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(up / Rise));
            // fall stays 0 until the figure has stood for duration. Delay 1 and duration 5 rise
            // from 1s to 1.9s, sink from 6s and are destroyed at 6.9s.
            float fall = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((up - duration) / Rise));
            // The factor 1 - rise + fall is 1 while buried, 0 while standing and 1 again once
            // sunk. Duration is at least 2s, longer than Rise, so the rise always ends before the
            // fall starts.
            body.localPosition = Vector3.down * 2.1f * (1f - rise + fall);
            if (head != null) head.localRotation = Quaternion.Euler(0f, Mathf.Sin((t + phase) * 0.7f) * 50f, Mathf.Sin((t + phase) * 1.3f) * 8f);
            if (armL != null) armL.localRotation = Quaternion.Euler(Mathf.Sin((t + phase) * 1.1f) * 10f, 0f, -8f);
            if (armR != null) armR.localRotation = Quaternion.Euler(-Mathf.Sin((t + phase) * 1.1f) * 10f, 0f, 8f);
            if (up >= duration + Rise) Destroy(gameObject);
        }

        void OnDestroy() { Live.Remove(this); }
    }

    // A faint vine line along the given points, dropped onto the floor below them, with little leaf
    // sprouts every 2.5m that sway; it grows in, then fades out at the end of its duration.
    internal class ZetsuTrailFx : MonoBehaviour
    {
        static readonly List<ZetsuTrailFx> Live = new List<ZetsuTrailFx>();
        static bool hooked;
        LineRenderer line;
        Material leaf;
        readonly List<Transform> sprouts = new List<Transform>();
        float duration;
        float t;

        public void Init(Vector3[] points, float duration)
        {
            if (!hooked) { hooked = true; RoundEvents.Started += EndAll; RoundEvents.Ended += EndAll; }
            Live.Add(this);
            this.duration = Mathf.Clamp(duration, 3f, 600f);
            // each point goes onto the floor below it (or 1.4m down when there's none within reach)
            var pts = new List<Vector3>();
            // The 0.08 lift keeps the line just above the surface; a result equal to the point is
            // taken as no floor found.
            foreach (Vector3 pp in points) { Vector3 f = Combat.FloorBelow(pp, null, 3f); pts.Add((f == pp ? pp - Vector3.up * 1.4f : f) + Vector3.up * 0.08f); }
            line = Fx.NewLine(transform, "trail");
            line.sharedMaterial = Fx.SoftLine;
            line.positionCount = pts.Count;
            line.SetPositions(pts.ToArray());
            line.numCornerVertices = 2;
            leaf = Fx.Solid(Fx.ZetsuLeaf, 0.3f, false);
            float spent = 0f;
            for (int i = 1; i < pts.Count; i++)
            {
                Vector3 a = pts[i - 1], b = pts[i];
                float total = Vector3.Distance(a, b);
                // spent carries the distance walked since the last sprout across segments, so
                // sprouts stay 2.5m apart along the whole path. Segments of 4m and 3m give a
                // sprout at 2.5m, then spent = 1.5 and the next lands 1m into the second segment.
                // At most 60 sprouts; zero-length segments add none.
                for (float d = 2.5f - spent; d < total && sprouts.Count < 60; d += 2.5f)
                {
                    Transform s = Fx.Part(transform, PrimitiveType.Sphere, Vector3.Lerp(a, b, d / total), new Vector3(0.06f, 0.25f, 0.06f), Vector3.zero, leaf).transform;
                    s.position = Vector3.Lerp(a, b, d / total) + Vector3.up * 0.12f;
                    sprouts.Add(s);
                }
                spent = (spent + total) % 2.5f;
            }
        }

        static void EndAll()
        {
            foreach (var fx in Live.ToArray()) if (fx != null) Destroy(fx.gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            // The trail grows in over 0.6s and shrinks over the last 1.5s. With duration 3, grow
            // is 0.5 at t = 2.25.
            float grow = Mathf.Clamp01(t / 0.6f) * Mathf.Clamp01((duration - t) / 1.5f);
            Fx.SetLine(line, Fx.ZetsuPale, grow * (0.7f + 0.2f * Mathf.Sin(t * 3f)), 0.2f);
            for (int i = 0; i < sprouts.Count; i++)
            {
                if (sprouts[i] == null) continue;
                sprouts[i].localScale = new Vector3(0.06f, 0.25f, 0.06f) * grow;
                // i * 37 gives each sprout a different heading, and i offsets its sway so they
                // don't move together.
                sprouts[i].rotation = Quaternion.Euler(Mathf.Sin(t * 2f + i) * 12f, i * 37f, 0f);
            }
            if (t >= duration) Destroy(gameObject);
        }

        void OnDestroy()
        {
            Live.Remove(this);
            if (leaf != null) Destroy(leaf);
        }
    }

    // Two root strands that follow a player along the ground: a footprint is dropped each time he has moved
    // `Spacing` from the last one, each footprint lives `Life` seconds, and the strands wind along them.
    internal class ZetsuVineTrail : MonoBehaviour
    {
        class Point { public Vector3 Pos; public Vector3 Side; public float Born; }
        readonly List<Point> points = new List<Point>();
        Pawn pawn;
        LineRenderer a, b;
        ParticleSystem leaves;
        bool stopped;
        float stopAt;
        const int MaxPoints = 90;
        const float Spacing = 0.3f;
        const float Life = 3f;           // footprints (and the root over them) retract in a few seconds
        static readonly Color VineDark = new Color(0.18f, 0.36f, 0.12f, 1f);
        static readonly Color VineLight = new Color(0.42f, 0.68f, 0.24f, 1f);
        float t;

        public ZetsuVineTrail Init(Pawn pawn)
        {
            this.pawn = pawn;
            a = Line("vineA"); b = Line("vineB");
            leaves = Fx.NewParticles(transform, "leaves", 200, 0.05f);
            // These handlers are per instance, so OnDestroy must unsubscribe them.
            RoundEvents.Started += Kill; RoundEvents.Ended += Kill;
            return this;
        }

        LineRenderer Line(string name)
        {
            var lr = Fx.NewLine(transform, name);
            lr.sharedMaterial = Fx.SoftLine;
            lr.positionCount = 0;
            lr.numCapVertices = 3;
            lr.alignment = LineAlignment.TransformZ;
            // With TransformZ alignment and the line turned 90° about X, the strands lie flat on
            // the ground instead of facing the camera.
            lr.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            // Spacing also sets a key time and the end width here, so changing it reshapes the
            // strands too.
            lr.widthCurve = new AnimationCurve(new Keyframe(0f, 0.2f), new Keyframe(Spacing, 1f), new Keyframe(0.9f, 0.9f), new Keyframe(1f, Spacing));
            return lr;
        }

        // stop dropping footprints; the part already laid fades out and the whole thing goes. One-way.
        public void Stop()
        {
            // this == null catches a component Unity has already destroyed, so a late Stop does
            // nothing.
            if (stopped || this == null) return;
            stopped = true;
            stopAt = Time.time;
        }

        void Kill() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            t += Time.deltaTime;
            // Stopping here also keeps the code below from touching a missing pawn.
            if (!stopped && (pawn == null || pawn.IsDead)) Stop();
            // The extra Life + 0.5s lets every footprint laid before the stop age out and the fade
            // finish first.
            if (stopped && Time.time > stopAt + Life + 0.5f) { Destroy(gameObject); return; }
            // drop a footprint on the ground below him once he's moved far enough from the last one
            if (!stopped)
            {
                // Cast from 0.5m above the feet, skipping the pawn's own transform, and lifted
                // 0.03m off the ground.
                Vector3 p = Combat.GroundBelow(pawn.transform.position + Vector3.up * 0.5f, pawn.transform, 2f) + Vector3.up * 0.03f;
                Point last = points.Count > 0 ? points[points.Count - 1] : null;
                if (last == null || (p - last.Pos).sqrMagnitude >= Spacing * Spacing)
                {
                    // Side is perpendicular to the flat step. The first footprint uses the pawn's
                    // facing, and a purely vertical step falls back to world forward.
                    Vector3 dir = last != null ? DomainHelpers.Flat(p - last.Pos) : pawn.transform.forward;
                    if (dir.sqrMagnitude < 0.0001f) dir = Vector3.forward;
                    points.Add(new Point { Pos = p, Side = Vector3.Cross(Vector3.up, dir.normalized), Born = Time.time });
                    while (points.Count > MaxPoints) points.RemoveAt(0);
                    if (leaves != null && UnityEngine.Random.value < 0.6f)
                        Fx.Emit(leaves, p + UnityEngine.Random.insideUnitSphere * 0.15f,
                            Vector3.up * UnityEngine.Random.Range(0.1f, 0.4f) + UnityEngine.Random.insideUnitSphere * 0.2f,
                            UnityEngine.Random.Range(0.06f, 0.12f), UnityEngine.Random.Range(0.8f, 1.6f),
                            UnityEngine.Random.value < 0.5f ? VineLight : VineDark);
                }
            }
            // retract: footprints older than Life drop off the tail
            while (points.Count > 0 && Time.time - points[0].Born > Life) points.RemoveAt(0);
            Draw(a, 0f, VineDark, 0.11f);
            Draw(b, Mathf.PI, VineLight, 0.07f);
        }

        // each strand winds side to side along the footprints, out of phase with the other
        void Draw(LineRenderer lr, float phase, Color c, float width)
        {
            if (lr == null) return;
            lr.positionCount = points.Count;
            for (int i = 0; i < points.Count; i++)
            {
                Point pt = points[i];
                // Each footprint is pushed up to 0.12m along Side. Strand b's phase of π puts it
                // on the opposite side, so the two cross.
                float bob = Mathf.Sin(i * 0.9f + phase + t * 1.5f) * 0.12f;
                lr.SetPosition(i, pt.Pos + pt.Side * bob);
            }
            float fade = stopped ? Mathf.Clamp01(1f - (Time.time - stopAt) / Life) : 1f; // fades out once stopped
            Fx.SetLine(lr, c, 0.9f * fade, width);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill;
        }
    }

    // A small magic circle dropped on the floor where a cast landed, ember or ash coloured: two rings, a
    // triangle and three dots, slowly turning, with a mote or two drifting off it. It ends with a bright
    // flare when the cast fires, or thins out when it's released.
    internal class ZoraGlyphFx : MonoBehaviour
    {
        static readonly Dictionary<int, ZoraGlyphFx> Active = new Dictionary<int, ZoraGlyphFx>();
        int id;
        float until, t;
        Color color;
        bool ending, flare;
        float endT;
        LineRenderer outer, inner, tri;
        readonly List<LineRenderer> dots = new List<LineRenderer>();
        ParticleSystem motes;

        public static void Set(int id, Vector3 at, int kind, float life)
        {
            // Without the line material no glyph is made, and Fired and Fade then find nothing.
            if (Fx.LineMaterial == null) return;
            ZoraGlyphFx old;
            // A glyph already under this id is replaced, so there is never more than one per id;
            // see the check in OnDestroy.
            if (Active.TryGetValue(id, out old) && old != null) Destroy(old.gameObject);
            var fx = new GameObject("MOD_ZoraGlyph").AddComponent<ZoraGlyphFx>();
            fx.id = id;
            fx.transform.position = at + Vector3.up * 0.04f; // just above the floor it landed on
            // The extra 2s past the clamped 1 to 600s life is a hard end in case neither Fired nor
            // Fade arrives.
            fx.until = Time.time + Mathf.Clamp(life, 1f, 600f) + 2f;
            // kind 0 is ember; every other value is ash.
            fx.color = kind == 0 ? Fx.ZoraEmber : Fx.ZoraAsh;
            fx.Build();
            Active[id] = fx;
        }

        // the cast just fired: the glyph flares up bright and dies
        public static void Fired(int id)
        {
            ZoraGlyphFx fx;
            // Only the first of Fired or Fade counts; later calls find ending set.
            if (Active.TryGetValue(id, out fx) && fx != null && !fx.ending) { fx.ending = true; fx.flare = true; fx.endT = 0f; }
        }

        // the cast was released: the glyph thins out
        public static void Fade(int id)
        {
            ZoraGlyphFx fx;
            if (Active.TryGetValue(id, out fx) && fx != null && !fx.ending) { fx.ending = true; fx.endT = 0f; }
        }

        LineRenderer Loop(string name, int n)
        {
            var lr = Fx.NewLine(transform, name);
            lr.sharedMaterial = Fx.SoftLine;
            // Local points let the scale and spin set in Update apply to the whole glyph.
            lr.useWorldSpace = false;
            lr.loop = true;
            lr.positionCount = n;
            return lr;
        }

        void Build()
        {
            outer = Loop("outer", 40);
            inner = Loop("inner", 32);
            tri = Loop("tri", 3);
            // rings on the flat, in local space (the whole glyph turns slowly); a dot sits opposite each corner
            for (int i = 0; i < 40; i++)
            { float a = i / 40f * Mathf.PI * 2f; outer.SetPosition(i, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.75f); }
            for (int i = 0; i < 32; i++)
            { float a = i / 32f * Mathf.PI * 2f; inner.SetPosition(i, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.6f); }
            for (int i = 0; i < 3; i++)
            {
                // The quarter-turn offset puts the first corner on local +Z: corners sit at 90°,
                // 210° and 330°, and dots at 270°, 30° and 150°, 0.22m out.
                float a = i / 3f * Mathf.PI * 2f + Mathf.PI * 0.5f;
                tri.SetPosition(i, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.58f);
                var dot = Loop("dot", 8);
                for (int j = 0; j < 8; j++)
                {
                    float da = j / 8f * Mathf.PI * 2f;
                    dot.SetPosition(j, new Vector3(Mathf.Cos(a + Mathf.PI) * 0.22f + Mathf.Cos(da) * 0.05f, 0f,
                        Mathf.Sin(a + Mathf.PI) * 0.22f + Mathf.Sin(da) * 0.05f));
                }
                dots.Add(dot);
            }
            motes = Fx.NewParticles(transform, "motes", 60, -0.1f);
            RoundEvents.Started += Kill; RoundEvents.Ended += Kill;
        }

        void Kill() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            t += Time.deltaTime;
            if (Time.time > until) { Destroy(gameObject); return; }
            // Reaches full strength after 0.5s, then pulses between 0.4 and 0.7.
            float fade = Mathf.Clamp01(t * 2f) * (0.55f + Mathf.Sin(t * 2.5f) * 0.15f); // fades in, then pulses
            float grow = Mathf.Min(1f, t * 3f);
            if (ending)
            {
                endT += Time.deltaTime;
                // A flare lasts 0.35s, going from full brightness to nothing while growing to
                // 1.8x; a fade takes 0.8s from the current pulse level at constant size.
                float p = Mathf.Clamp01(endT / (flare ? 0.35f : 0.8f));
                fade = flare ? 1f - p : fade * (1f - p);
                grow *= flare ? 1f + p * 0.8f : 1f;
                if (p >= 1f) { Destroy(gameObject); return; }
            }
            transform.localScale = Vector3.one * grow;
            transform.rotation = Quaternion.Euler(0f, t * 20f, 0f);
            Fx.SetLine(outer, color, fade, 0.05f);
            Fx.SetLine(inner, color, fade * 0.8f, 0.03f);
            Fx.SetLine(tri, color, fade, 0.035f);
            foreach (var dot in dots) Fx.SetLine(dot, color, fade, 0.03f);
            if (!ending && UnityEngine.Random.value < 0.15f) // a mote or two drift off it
                Fx.Emit(motes, transform.position + UnityEngine.Random.insideUnitSphere * 0.5f, Vector3.up * 0.3f, 0.04f, 1f, color);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill;
            ZoraGlyphFx cur;
            // Only drop the entry if it still points at this glyph. Set destroys the old glyph and
            // stores the new one under the same id before the old one's OnDestroy runs, so an
            // unconditional remove would lose the new glyph.
            if (Active.TryGetValue(id, out cur) && cur == this) Active.Remove(id);
        }
    }

    // A short fountain of particles shooting up from a spot: embers when it's fire, ash otherwise.
    internal class ZoraGeyserFx : MonoBehaviour
    {
        Vector3 at;
        bool fire;
        float t;
        ParticleSystem ps;

        public void Init(Vector3 at, bool fire)
        {
            this.at = at;
            this.fire = fire;
            ps = Fx.NewParticles(transform, "geyser", 300, fire ? -0.4f : 0.9f);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (t > 1.6f) { Destroy(gameObject); return; }
            // Ten particles a frame for the first 0.5s, so the count depends on frame rate; then
            // it waits until 1.6s before going.
            if (t > 0.5f) return;
            for (int i = 0; i < 10; i++)
            {
                // d is flattened to a horizontal disc of radius 0.35m and also spreads the
                // velocity outward.
                Vector3 d = UnityEngine.Random.insideUnitSphere * 0.35f; d.y = 0f;
                Color c = fire ? Color.Lerp(Fx.ZoraEmberHot, Fx.ZoraEmber, UnityEngine.Random.value)
                    : Color.Lerp(Fx.ZoraAsh, Fx.ZoraAshDark, UnityEngine.Random.value);
                Fx.Emit(ps, at + d, Vector3.up * UnityEngine.Random.Range(3f, 6f) + d * 3f,
                    UnityEngine.Random.Range(0.15f, 0.4f), UnityEngine.Random.Range(0.4f, 0.9f), c);
            }
        }
    }
}
