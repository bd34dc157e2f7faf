using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // ---- Red moon -------------------------------------------------------------
    /// <summary>
    /// A large red moon in the sky with slowly drifting veins and hot spots,
    /// fading in and out over its duration.
    /// </summary>
    internal class MadaraMoonFx : MonoBehaviour
    {
        /// <summary>
        /// Distance is how far from the camera the moon's root is placed. Size scales the globe,
        /// and every part offset and scale below is a multiple of it.
        /// </summary>
        private const float Distance = 70f;
        private const float Size = 14f;

        /// <summary>
        /// mats and colors are parallel lists filled by M. colors[i] holds the base colour of
        /// mats[i], and LateUpdate rescales its alpha by the fade every frame.
        /// </summary>
        private readonly List<Material> mats = new List<Material>();
        private readonly List<Color> colors = new List<Color>();
        /// <summary>
        /// A vein is a line renderer plus a fixed 2D path on the moon's plane. Phase offsets its
        /// breathing and pulse, and Width is passed to SetLine.
        /// </summary>
        private class Vein
        {
            public LineRenderer Line;
            public Vector2[] Path;   // points on the moon's plane, from the edge inwards
            public float Phase, Width;
        }
        private readonly List<Vein> veins = new List<Vein>();
        private readonly List<Spot> spots = new List<Spot>();
        /// <summary>
        /// A spot is an orbiting hot patch. Angle is in degrees and advances by Speed degrees per
        /// second. Radius is its base distance from the centre, and Phase offsets its wobble and
        /// brightness.
        /// </summary>
        private class Spot
        {
            public Transform T;
            public Material M;
            public float Angle, Radius, Speed, Phase;
        }

        /// <summary>
        /// t counts seconds since the component started updating. yaw is the heading in degrees
        /// that Place uses for the moon's direction.
        /// </summary>
        private float duration, yaw, t;
        private Transform root;
        /// <summary>
        /// With 9 points per vein, u steps 0, 0.125, …, 1 along each path.
        /// </summary>
        private const int VeinPoints = 9;

        /// <summary>
        /// Duration is clamped to 1–120 s, and the effect lives one second longer for its fade-out.
        /// For example, 200 becomes 120, and the object is destroyed at t = 121.
        /// </summary>
        public void Init(float duration, float yaw)
        {
            this.duration = Mathf.Clamp(duration, 1f, 120f);
            this.yaw = yaw;

            // The globe parts hang under root so Place can move and turn them as one. The veins
            // hang on transform instead, because LateUpdate sets their world positions itself.
            root = new GameObject("moon").transform;
            root.SetParent(transform, false);

            bool overlay = InoOverlay.Available;
            // Dim soft corona, red globe, drifting hot spots, bright core, dark vertical pupil and a highlight.
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 0f, 0.30f), new Vector3(Size * 1.25f, Size * 1.25f, 0.05f), Vector3.zero,
                M(new Color(1f, 0.10f, 0.05f, 0.25f), overlay, 3997));

            // Render queues rise from back to front: corona 3997, globe 3998, spots 3999, veins
            // 4000, core 4001, pupil 4002, highlight 4003. Local z shrinks in the same order (0.30
            // down to 0.02), and root's forward points away from the camera.
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 0f, 0.2f), new Vector3(Size, Size, 0.05f), Vector3.zero,
                M(new Color(0.85f, 0.12f, 0.08f, 0.92f), overlay, 3998));

            // Spots are created at the origin because LateUpdate sets their localPosition every
            // frame. The random z roll turns each ellipse differently.
            for (int i = 0; i < 3; i++)
            {
                Material m = M(new Color(1f, 0.32f, 0.16f, 0.35f), overlay, 3999);
                // Base orbit radius is 0.2–0.32 of Size, which is 2.8–4.48 units.
                float r0 = Size * Random.Range(0.2f, 0.32f);
                Transform spot = Fx.Part(root, PrimitiveType.Sphere, Vector3.zero,
                    new Vector3(Size * Random.Range(0.22f, 0.34f), Size * Random.Range(0.16f, 0.26f), 0.05f),
                    new Vector3(0f, 0f, Random.Range(0f, 180f)), m).transform;
                spots.Add(new Spot { T = spot, M = m, Angle = Random.Range(0f, 360f), Radius = r0,
                    Speed = Random.Range(-9f, 9f), Phase = Random.value * 6f });
            }
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 0f, 0.1f), new Vector3(Size * 0.36f, Size * 0.36f, 0.05f), Vector3.zero,
                M(new Color(1f, 0.32f, 0.18f, 0.95f), overlay, 4001));
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 0f, 0.05f), new Vector3(Size * 0.07f, Size * 0.30f, 0.05f), Vector3.zero,
                M(new Color(0.10f, 0f, 0f, 1f), overlay, 4002));
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(-Size * 0.06f, Size * 0.07f, 0.02f), new Vector3(Size * 0.04f, Size * 0.04f, 0.05f), Vector3.zero,
                M(new Color(1f, 0.85f, 0.75f, 0.9f), overlay, 4003));

            // veinMat does not go through M, so it is not in mats and its alpha is not rescaled
            // there. OnDestroy frees it separately. Without the overlay, veins share Fx.SoftLine,
            // which is never destroyed here.
            veinMat = overlay ? InoOverlay.OnTop(Color.white) : null;
            if (veinMat != null) veinMat.renderQueue = 4000;
            // The integer Random.Range excludes its upper bound, so there are 4 to 6 veins.
            int count = Random.Range(4, 7);
            float baseAng = Random.Range(0f, 360f);
            for (int i = 0; i < count; i++)
            {
                // Veins are spread evenly from a random base angle, each jittered by ±35°. For
                // example, 4 veins from base 10° sit near 10°, 100°, 190° and 280°.
                float a = (baseAng + i * (360f / count) + Random.Range(-35f, 35f)) * Mathf.Deg2Rad;
                float reach = Random.Range(0.24f, 0.4f) * Size;
                Vector2[] path = new Vector2[VeinPoints];
                // Each vein starts at 0.49·Size, just inside the globe's 0.5·Size edge. It ends at
                // a point built from angles within ±0.6 rad of a, scaled by reach.
                Vector2 from = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * Size * 0.49f;
                Vector2 to = new Vector2(Mathf.Cos(a + Random.Range(-0.6f, 0.6f)), Mathf.Sin(a + Random.Range(-0.6f, 0.6f))) * reach;
                for (int p = 0; p < VeinPoints; p++)
                {
                    // Sin(u·π) is zero at both ends, so the endpoints stay fixed and the sideways
                    // wave peaks mid-vein at up to ±0.6 units.
                    float u = p / (float)(VeinPoints - 1);
                    Vector2 at = Vector2.Lerp(from, to, u);
                    // perp is perpendicular to the radius through the current point, so the wave
                    // runs across that radius.
                    Vector2 perp = new Vector2(-at.y, at.x).normalized;
                    path[p] = at + perp * Random.Range(-0.6f, 0.6f) * Mathf.Sin(u * Mathf.PI); // wavy
                }
                LineRenderer vein = Fx.NewLine(transform, "vein" + i);
                vein.sharedMaterial = veinMat != null ? veinMat : Fx.SoftLine;
                vein.positionCount = VeinPoints;
                // The width tapers from full at the edge to 20% at the inner end.
                vein.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.2f));
                veins.Add(new Vein { Line = vein, Path = path, Phase = Random.value * 6f, Width = Random.Range(0.18f, 0.35f) });
            }

            // Placing the moon now puts the parts at their starting spot before the first
            // LateUpdate.
            Place();
        }

        /// <summary>
        /// Creates one moon part's material and records it with its base colour so fading can
        /// rescale its alpha. If OnTop returns null, it falls back to a tinted material.
        /// </summary>
        private Material M(Color c, bool onTop, int queue)
        {
            Material m = onTop ? InoOverlay.OnTop(c) : Fx.Tinted(c);
            if (m == null) m = Fx.Tinted(c);   // fallback if the overlay material isn't available
            m.renderQueue = queue;
            mats.Add(m); colors.Add(c);
            return m;
        }

        /// <summary>
        /// Alpha is a 1.5 s fade-in times a 1 s fade-out. With duration 10: t = 0.75 gives 0.5, t =
        /// 5 gives 1, and t = 10.5 gives 0.5. It reaches 0 at t = 11, when LateUpdate destroys the
        /// object.
        /// </summary>
        private float Alpha
        {
            get { return Mathf.Clamp01(t / 1.5f) * Mathf.Clamp01((duration + 1f - t) / 1f); }
        }

        /// <summary>
        /// With no main camera, Place returns and root keeps its last position.
        /// </summary>
        private void Place()
        {
            Camera cam = Camera.main;
            if (cam == null || root == null) return;
            // The moon rises over a couple of seconds near the horizon, then climbs high.
            float rise = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 2f));
            // Camera-relative, so it never ends up behind the camera.
            Vector3 direction = Quaternion.Euler(-Mathf.Lerp(18f, 42f, rise), yaw, 0f) * Vector3.forward;
            // Over the first 2 s, the pitch eases from 18° to 42° above the horizon; at t = 1 it
            // is 30°. The moon follows the camera's position but not its rotation, and stays 70
            // units away along the fixed yaw.
            root.position = cam.transform.position + direction * Distance;
            root.rotation = Quaternion.LookRotation(direction, Vector3.up);
        }

        /// <summary>
        /// LateUpdate places the moon after ordinary Update movement of the camera in the same
        /// frame.
        /// </summary>
        private void LateUpdate()
        {
            t += Time.deltaTime;
            // The object is destroyed exactly when Alpha's fade-out reaches zero.
            if (t >= duration + 1f) { Destroy(gameObject); return; }
            Place();
            if (root == null) return;

            float a = Alpha;
            // The spot materials are in mats too, but the spot loop below sets their colour
            // afterwards, and that later value is what they show.
            for (int i = 0; i < mats.Count; i++)
            {
                Color c = colors[i];
                Fx.SetColor(mats[i], new Color(c.r, c.g, c.b, c.a * a));
            }
            // The hot patches drift over the globe, bright one moment, quiet the next.
            foreach (Spot s in spots)
            {
                if (s.T == null) continue;
                s.Angle += s.Speed * Time.deltaTime;
                // The orbit radius wobbles by ±0.04·Size (±0.56 units), with a period of about
                // 15.7 s.
                float r = s.Radius + Mathf.Sin(t * 0.4f + s.Phase) * Size * 0.04f;
                // z 0.15 keeps the spots between the globe (0.2) and the core (0.1).
                s.T.localPosition = new Vector3(Mathf.Cos(s.Angle * Mathf.Deg2Rad) * r, Mathf.Sin(s.Angle * Mathf.Deg2Rad) * r, 0.15f);
                // Spot alpha pulses between 0.2·0.35 and 0.35, times the fade.
                Fx.SetColor(s.M, new Color(1f, 0.32f, 0.16f, 0.35f * a * (0.6f + 0.4f * Mathf.Sin(t * 0.9f + s.Phase))));
            }
            // Veins drift and pulse, slightly in front of the globe.
            Vector3 inFront = root.position - root.forward * 0.25f;
            // Veins are drawn in world space, 0.25 units towards the camera from root's centre.
            // Each point breathes radially by ±1.5%, with the phase shifting along the vein.
            foreach (Vein v in veins)
            {
                if (v.Line == null) continue;
                for (int p = 0; p < VeinPoints; p++)
                {
                    float u = p / (float)(VeinPoints - 1);
                    Vector2 q = v.Path[p] * (1f + Mathf.Sin(t * 1.3f + v.Phase + u * 3f) * 0.015f);
                    v.Line.SetPosition(p, inFront + root.right * q.x + root.up * q.y);
                }
                // Vein opacity swings between 0.4 and 0.9 of the fade.
                Fx.SetLine(v.Line, new Color(0.35f, 0.01f, 0.03f, 1f), a * (0.65f + 0.25f * Mathf.Sin(t * 0.8f + v.Phase)), v.Width);
            }
        }

        private void OnDestroy()
        {
            // Only materials this component created are destroyed. Shared Fx materials are left
            // alone.
            foreach (Material m in mats) if (m != null) Destroy(m);
            if (veinMat != null) Destroy(veinMat);
        }
        /// <summary>
        /// veinMat is declared here but assigned in Init and freed in OnDestroy.
        /// </summary>
        private Material veinMat;
    }

    // ---- Flesh bits -----------------------------------------------------------
    /// <summary>Little flesh specks puffing off.</summary>
    internal static class MahitoBits
    {
        /// <summary>
        /// One particle system is shared by every burst. It is created on the first call and kept
        /// across scene loads by its DontDestroyOnLoad carrier.
        /// </summary>
        private static ParticleSystem ps;
        /// <summary>
        /// Burst emits count specks within 0.3·size of the point. Velocity is random within a
        /// sphere of 3·size, but the upward part is forced to at least 1.5·size, so every speck
        /// rises; for size 0.8, vel.y ≥ 1.2. Nothing is emitted when Fx.LineMaterial is null.
        /// </summary>
        public static void Burst(Vector3 at, float size, int count)
        {
            if (Fx.LineMaterial == null) return;
            if (ps == null)
            {
                GameObject carrier = new GameObject("MOD_MahitoBits");
                Object.DontDestroyOnLoad(carrier);
                ps = Fx.NewParticles(carrier.transform, "bits", 600, 1f);
            }
            for (int i = 0; i < count; i++)
            {
                Vector3 vel = Random.insideUnitSphere * 3f * size; vel.y = Mathf.Abs(vel.y) + 1.5f * size;
                // Each speck takes a random colour from MahitoFlesh.
                Color c = Fx.MahitoFlesh[Random.Range(0, Fx.MahitoFlesh.Length)];
                Fx.Emit(ps, at + Random.insideUnitSphere * 0.3f * size, vel, Random.Range(0.05f, 0.14f) * size, Random.Range(0.5f, 1f), c);
            }
        }
    }

    // ---- Transfiguration touch ------------------------------------------------
    /// <summary>
    /// A wavy thread from the caster's hand to the touched spot, with two widening
    /// camera-facing rings there.
    /// </summary>
    internal class MahitoTouchFx : MonoBehaviour
    {
        /// <summary>
        /// The effect lasts 0.7 s, and fade falls linearly from 1 to 0 over that time.
        /// </summary>
        private const float Life = 0.7f;
        /// <summary>
        /// When caster is null, the thread starts at the touched point instead of a hand.
        /// </summary>
        private YAPYAP.Pawn caster;
        private Vector3 at;
        private float t;
        private LineRenderer thread, ringA, ringB;
        private ParticleSystem motes;

        /// <summary>
        /// Init builds a 12-point thread and two 32-point loops, and emits 24 motes once at the
        /// touched spot.
        /// </summary>
        public void Init(YAPYAP.Pawn caster, Vector3 at)
        {
            this.caster = caster;
            this.at = at;
            transform.position = at;
            // The thread's 12 points must match the loop count in Update.
            thread = Line("thread", 12, false);
            ringA = Line("ringA", 32, true);
            ringB = Line("ringB", 32, true);
            motes = Fx.NewParticles(transform, "motes", 80, -0.1f);
            for (int i = 0; i < 24; i++)
                Fx.Emit(motes, at + Random.insideUnitSphere * 0.5f, Random.insideUnitSphere * 1.5f, Random.Range(0.04f, 0.09f), Random.Range(0.4f, 0.8f), Fx.MahitoSoul);
        }

        private LineRenderer Line(string name, int points, bool loop)
        {
            LineRenderer l = Fx.NewLine(transform, name);
            l.sharedMaterial = Fx.SoftLine;
            l.positionCount = points; l.loop = loop;
            return l;
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life) { Destroy(gameObject); return; }
            float fade = 1f - t / Life;

            // A little wavy thread from the caster's hand.
            Vector3 hand = caster != null ? Bones.Hand(caster, false) : at;
            // i/11 spreads u from 0 to 1 over the 12 points. The thread arcs up to 0.15 in the
            // middle, with a fast ±0.04 jitter that moves with t.
            for (int i = 0; i < 12; i++)
            {
                float u = i / 11f;
                Vector3 p = Vector3.Lerp(hand, at, u) + Vector3.up * Mathf.Sin(u * Mathf.PI) * 0.15f
                    + new Vector3(Mathf.Sin(u * 13f + t * 30f), Mathf.Cos(u * 11f + t * 25f), 0f) * 0.04f;
                thread.SetPosition(i, p);
            }
            Fx.SetLine(thread, Fx.MahitoSoul, fade, 0.05f);

            Camera cam = Camera.main;
            // This builds a basis facing the camera. right falls back to world right when the view
            // direction is almost vertical, where the cross product with up vanishes. up completes
            // the plane that the rings lie in.
            Vector3 toCam = cam != null ? (at - cam.transform.position).normalized : Vector3.forward;
            Vector3 right = Vector3.Cross(toCam, Vector3.up);
            if (right.sqrMagnitude < 0.0001f) right = Vector3.right;
            right.Normalize();
            Vector3 up = Vector3.Cross(right, toCam).normalized;
            // Ring radii grow linearly: ringA from 0.2 to about 1.88 and ringB from 0.1 to about
            // 1.08 by the end of life.
            Fx.Circle(ringA, at, right, up, 0.2f + t * 2.4f);
            Fx.Circle(ringB, at, right, up, 0.1f + t * 1.4f);
            Fx.SetLine(ringA, Fx.MahitoSoul, fade, 0.08f);
            Fx.SetLine(ringB, Color.white, fade * 0.8f, 0.05f);
        }
    }

    // ---- Transfiguration of the Human Body ------------------------------------
    /// The little creature stands in for the victim (their own body hidden) while they're
    /// held, wandering a few steps around where they were placed, then the change is
    /// undone. Death or the round starting or ending cancels it.
    internal class MahitoReshapeFx : MonoBehaviour
    {
        /// <summary>
        /// Compared against horizontal distance from the anchor only.
        /// </summary>
        private const float WalkOff = 2.5f;   // if they drift this far, the disguise drops
        /// <summary>
        /// hooked makes the round events subscribe once for all instances. warnedNoStandIn keeps
        /// the warning to a single log line.
        /// </summary>
        private static bool hooked, warnedNoStandIn;
        /// <summary>
        /// Holds one effect per network id. Entries leave through Finish, OnDestroy or EndAll.
        /// </summary>
        private static readonly Dictionary<uint, MahitoReshapeFx> Active = new Dictionary<uint, MahitoReshapeFx>();

        private uint id;
        /// <summary>
        /// serial identifies one cast. A repeat Begin with the same serial extends it, and End only
        /// acts when the serial matches, so an earlier cast's End cannot cancel a newer one.
        /// </summary>
        private int serial;
        private YAPYAP.NpcBehaviour npc;
        private float creatureHeight = 0.7f;
        private float until, t;
        private readonly List<Renderer> hidden = new List<Renderer>();
        private Vector3 anchor;
        private Transform body;
        private GameCreatureRig rig;
        private float heading;   // creature faces its walk direction
        private float wanderAngle, wanderPhase;
        private float nextHide;
        private bool hiding;
        private ParticleSystem motes;

        /// Called on every peer. Shows the little wandering creature in place of the monster,
        /// whose own renderers are hidden while it's shown. A repeat with the same serial just
        /// extends it.
        public static void Begin(uint id, float seconds, int serial)
        {
            // Returns silently if the id is not spawned on this client, has no NpcBehaviour, or is
            // already killed. seconds is clamped to 1–300.
            Mirror.NetworkIdentity identity;
            if (!Mirror.NetworkClient.spawned.TryGetValue(id, out identity) || identity == null) return;
            YAPYAP.NpcBehaviour npc = identity.GetComponent<YAPYAP.NpcBehaviour>();
            if (npc == null || npc.IsKilled) return;
            seconds = Mathf.Clamp(seconds, 1f, 300f);

            MahitoReshapeFx existing;
            if (Active.TryGetValue(id, out existing) && existing != null)
            {
                // The end time is never shortened. For example, with existing until 20, now 15 and
                // seconds 3, max(20, 18.5) keeps 20.
                if (existing.serial == serial) { existing.until = Mathf.Max(existing.until, Time.time + seconds + 0.5f); return; }
                // A different serial replaces the old effect, first giving back the renderers it
                // hid.
                existing.Restore();
                Destroy(existing.gameObject);
                Active.Remove(id);
            }

            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += EndAll; RoundEvents.Ended += EndAll;
            }

            GameObject go = new GameObject("MOD_MahitoReshape");
            MahitoReshapeFx self = go.AddComponent<MahitoReshapeFx>();
            // The new instance is registered before Init, so the dictionary already points at it
            // while Init runs.
            Active[id] = self;
            self.Init(id, serial, npc, seconds);
        }

        /// <summary>
        /// A matching End finishes early, with the closing poof.
        /// </summary>
        public static void End(uint id, int serial)
        {
            MahitoReshapeFx fx;
            if (Active.TryGetValue(id, out fx) && fx != null && fx.serial == serial) fx.Finish();
        }

        /// <summary>
        /// Each effect's renderers are restored before the dictionary is cleared. The later
        /// OnDestroy calls then find no entry to remove.
        /// </summary>
        private static void EndAll()
        {
            foreach (MahitoReshapeFx fx in new List<MahitoReshapeFx>(Active.Values))
                if (fx != null) { fx.Restore(); Destroy(fx.gameObject); }
            Active.Clear();
        }

        private void Init(uint id, int serial, YAPYAP.NpcBehaviour npc, float seconds)
        {
            this.id = id;
            this.serial = serial;
            this.npc = npc;
            // The extra 0.5 s matches the grace added when an effect is extended.
            until = Time.time + seconds + 0.5f;
            // anchor stays fixed at the starting spot, and Update measures the NPC's drift from
            // it.
            anchor = npc.transform.position;
            transform.position = anchor;

            // The start angle comes only from serial and id, so every peer starts the same cast at
            // the same angle. For example, serial 100 and id 5 give 3·0.37 + 5·0.5 = 3.61 rad.
            wanderAngle = serial % 97 * 0.37f + (id % 13u) * 0.5f;
            wanderPhase = serial % 31 * 0.2f;

            // A build failure is logged and the effect carries on. HasStandIn then decides whether
            // to hide the NPC.
            try { BuildCreature(); }
            catch (System.Exception e) { Plugin.Log.LogWarning("Idle Transfiguration: couldn't build the little creature (" + e.Message + ")."); }

            // Only hide the victim if something's actually there to stand in; otherwise
            // they'd just vanish on-screen while still being held.
            hiding = HasStandIn();
            // hiding is decided once here, and Update re-hides only while it is true.
            if (hiding) Hide();
            else if (!warnedNoStandIn)
            {
                warnedNoStandIn = true;
                Plugin.Log.LogWarning("Idle Transfiguration: no little creature could be shown, so reshaped monsters keep their own look (they're still held).");
            }

            Vector3 c = npc.CenterPosition;
            // If the game's poof is not shown, a burst of flesh bits is used instead.
            if (!Fx.GamePoof(c, 1f) && Fx.LineMaterial != null) MahitoBits.Burst(c, 0.8f, 16);
            if (Fx.LineMaterial != null) motes = Fx.NewParticles(transform, "motes", 60, -0.05f);
        }

        /// The game's own nightmare rig where available; simple modeled parts as a fallback.
        private void BuildCreature()
        {
            // holder is body. Update bobs and turns it while moving this object itself.
            Transform holder = new GameObject("creature").transform;
            holder.SetParent(transform, false);
            body = holder;

            GameCreatures.Kind nightmare = GameCreatures.Get("usenemy");
            if (nightmare != null)
            {
                rig = nightmare.Spawn(holder, creatureHeight, true);
                if (rig != null)
                {
                    // Prefers a non-moving walk clip, then a resting clip.
                    AnimationClip still = nightmare.Find(GameCreatures.Walk, GameCreatures.NotMove) ?? nightmare.Resting();
                    if (still != null) rig.Play(still, 0f, 1.3f, true);
                    // The rig is kept only if it produced a visible renderer. DestroyImmediate
                    // removes it now, where Destroy would leave its renderers counting in later
                    // HasStandIn checks this frame.
                    if (HasStandIn()) return;
                    DestroyImmediate(rig.gameObject);   // spawned, but nothing visible came of it
                    rig = null;
                }
            }

            // Fallback: a pale little thing made of simple parts.
            Material flesh = Fx.MahitoMat(new Color(0.95f, 0.9f, 0.78f, 1f), 0.05f);
            Material accent = Fx.MahitoMat(new Color(0.95f, 0.55f, 0.15f, 1f), 0.05f);
            Material dark = Fx.MahitoMat(new Color(0.05f, 0.05f, 0.06f, 1f), 0f);
            Material red = Fx.MahitoMat(new Color(0.85f, 0.15f, 0.15f, 1f), 0.05f);
            // If any material is missing, no fallback is built. holder stays empty, HasStandIn
            // returns false, and the NPC is not hidden.
            if (flesh == null || accent == null || dark == null || red == null) return;

            // The fallback is a body, a head forward on +z, then horn, tuft, two eyes at ±0.08,
            // side flaps tilted ±15° and two legs.
            Fx.Part(holder, PrimitiveType.Sphere, new Vector3(0f, 0.30f, 0f), new Vector3(0.42f, 0.38f, 0.50f), Vector3.zero, flesh);
            Fx.Part(holder, PrimitiveType.Sphere, new Vector3(0f, 0.56f, 0.16f), new Vector3(0.26f, 0.26f, 0.26f), Vector3.zero, flesh);
            Fx.Part(holder, PrimitiveType.Sphere, new Vector3(0f, 0.55f, 0.30f), new Vector3(0.08f, 0.06f, 0.12f), Vector3.zero, accent);   // horn
            Fx.Part(holder, PrimitiveType.Sphere, new Vector3(0f, 0.71f, 0.14f), new Vector3(0.06f, 0.10f, 0.12f), Vector3.zero, red);       // hair tuft
            Fx.Part(holder, PrimitiveType.Sphere, new Vector3(0.08f, 0.60f, 0.26f), Vector3.one * 0.045f, Vector3.zero, dark);
            Fx.Part(holder, PrimitiveType.Sphere, new Vector3(-0.08f, 0.60f, 0.26f), Vector3.one * 0.045f, Vector3.zero, dark);
            Fx.Part(holder, PrimitiveType.Sphere, new Vector3(0.21f, 0.32f, -0.02f), new Vector3(0.06f, 0.18f, 0.28f), new Vector3(0f, 0f, -15f), flesh);
            Fx.Part(holder, PrimitiveType.Sphere, new Vector3(-0.21f, 0.32f, -0.02f), new Vector3(0.06f, 0.18f, 0.28f), new Vector3(0f, 0f, 15f), flesh);
            Fx.Part(holder, PrimitiveType.Cylinder, new Vector3(0.08f, 0.07f, 0f), new Vector3(0.04f, 0.07f, 0.04f), Vector3.zero, accent);
            Fx.Part(holder, PrimitiveType.Cylinder, new Vector3(-0.08f, 0.07f, 0f), new Vector3(0.04f, 0.07f, 0.04f), Vector3.zero, accent);
        }

        /// True once the stand-in has something visible to show.
        private bool HasStandIn()
        {
            // Renderers count only if enabled, with a material, and not particle renderers.
            if (body == null) return false;
            foreach (Renderer r in body.GetComponentsInChildren<Renderer>(true))
                if (r != null && r.enabled && r.sharedMaterial != null && !(r is ParticleSystemRenderer)) return true;
            return false;
        }

        /// <summary>
        /// Renderers already forced off are skipped, so Restore will not switch on ones hidden by
        /// something else. Renderers that Fx.IsEffectOrCamera matches are left visible.
        /// </summary>
        private void Hide()
        {
            if (npc == null) return;
            foreach (Renderer r in npc.GetComponentsInChildren<Renderer>(true))
            {
                if (r == null || r.forceRenderingOff || Fx.IsEffectOrCamera(r.transform, npc.transform)) continue;
                r.forceRenderingOff = true;
                hidden.Add(r);
            }
        }

        /// <summary>
        /// Restore only touches renderers this effect hid, and it is harmless to call twice.
        /// </summary>
        private void Restore()
        {
            foreach (Renderer r in hidden) if (r != null) r.forceRenderingOff = false;
            hidden.Clear();
            hiding = false;
        }

        /// <summary>
        /// The position is read before destroying, so the closing burst appears where the creature
        /// stood.
        /// </summary>
        private void Finish()
        {
            Vector3 at = body != null ? body.position : transform.position;
            Restore();
            MahitoReshapeFx self;
            // The identity check stops a finished old instance from removing its replacement.
            if (Active.TryGetValue(id, out self) && self == this) Active.Remove(id);
            Destroy(gameObject);
            if (!Fx.GamePoof(at + Vector3.up * 0.4f, 0.8f) && Fx.LineMaterial != null) MahitoBits.Burst(at + Vector3.up * 0.4f, 0.6f, 14);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The effect ends when the NPC is gone or killed, or when its time is up.
            if (npc == null || npc.IsKilled || Time.time >= until) { Finish(); return; }

            Vector3 here = npc.transform.position;
            // Only horizontal drift counts. Moving 2 units sideways and 3 up gives 2, which stays
            // under 2.5.
            Vector3 drift = here - anchor; drift.y = 0f;
            // They got up to something else - drop the disguise rather than
            // fight their own AI.
            if (drift.sqrMagnitude > WalkOff * WalkOff) { Finish(); return; }

            // Hide their renderers again if the game brings them back, with a little
            // cooldown so this doesn't run every frame.
            if (hiding && Time.time >= nextHide)
            {
                // Re-hiding runs at most every 0.5 s.
                nextHide = Time.time + 0.5f;
                Hide();
            }

            // A slow little wander around where they got placed.
            wanderAngle += Time.deltaTime * (1.1f + 0.4f * Mathf.Sin(t * 0.7f + wanderPhase));
            // The angle advances at 1.1 ± 0.4 rad/s on a 0.6-unit circle around the NPC's current
            // position. The bounce is |sin 9t|·0.12, so 0 to 0.12 units.
            Vector3 off = new Vector3(Mathf.Cos(wanderAngle), 0f, Mathf.Sin(wanderAngle)) * 0.6f;
            float bounce = Mathf.Abs(Mathf.Sin(t * 9f)) * 0.12f;
            transform.position = here + off;
            // Bob and sway as it goes.
            if (body != null)
            {
                body.localPosition = Vector3.up * bounce;
                // heading works out to −wanderAngle in degrees, wrapped to ±180. The body's yaw is
                // therefore wanderAngle in degrees plus 180, plus a ±12° sway.
                heading = Mathf.Atan2(-Mathf.Sin(wanderAngle), Mathf.Cos(wanderAngle)) * Mathf.Rad2Deg;
                body.rotation = Quaternion.Euler(0f, -heading + 180f + Mathf.Sin(t * 6f) * 12f, 0f);
            }

            // About 15% of frames emit a mote, so the emission rate follows the frame rate.
            if (motes != null && Random.value < 0.15f)
                Fx.Emit(motes, transform.position + Vector3.up * 0.5f + Random.insideUnitSphere * 0.3f, Vector3.up * 0.4f, 0.04f, 0.8f, Fx.MahitoSoul);
        }

        private void OnDestroy()
        {
            // Renderers are given back even when the object is destroyed some other way.
            Restore();
            MahitoReshapeFx self;
            if (Active.TryGetValue(id, out self) && self == this) Active.Remove(id);
        }
    }

    /// <summary>A little doll arcing off the caster's hand, then bursting.</summary>
    internal class MahitoTossFx : MonoBehaviour
    {
        private Vector3 from, to;
        private float life, t;
        private Transform doll;

        /// <summary>
        /// life is at least 0.3 s. The first 60% is the flight and the rest is swelling, then the
        /// doll bursts. For example, riseAt 1 gives a 0.6 s flight and a 0.4 s swell.
        /// </summary>
        public void Init(YAPYAP.Pawn caster, Vector3 spot, float riseAt)
        {
            // Without a caster, the doll starts 1.5 units above the target spot.
            from = caster != null ? Bones.Hand(caster, false) : spot + Vector3.up * 1.5f;
            to = spot + Vector3.up * 0.12f;
            life = Mathf.Max(0.3f, riseAt);

            doll = new GameObject("doll").transform;
            doll.SetParent(transform, false);
            Material flesh = Fx.MahitoMat(Fx.MahitoFlesh[Random.Range(0, Fx.MahitoFlesh.Length)], 0.05f);
            Material stitch = Fx.MahitoMat(Fx.MahitoStitch, 0f);
            Fx.Part(doll, PrimitiveType.Capsule, Vector3.zero, new Vector3(0.12f, 0.12f, 0.12f), Vector3.zero, flesh);
            Fx.Part(doll, PrimitiveType.Sphere, new Vector3(0.02f, 0.17f, 0f), Vector3.one * 0.13f, Vector3.zero, flesh);
            Fx.Part(doll, PrimitiveType.Sphere, new Vector3(-0.07f, 0.04f, 0f), Vector3.one * 0.09f, Vector3.zero, flesh);
            Fx.Part(doll, PrimitiveType.Cube, new Vector3(0f, 0.02f, 0.06f), new Vector3(0.1f, 0.012f, 0.012f), new Vector3(0f, 0f, 30f), stitch);
            doll.position = from;
        }

        private void Update()
        {
            t += Time.deltaTime;
            float phase = life * 0.6f;
            if (t < phase)
            {
                float u = t / phase;
                // The arc peaks 1.2 units above the straight path at mid-flight while the doll
                // tumbles.
                doll.position = Vector3.Lerp(from, to, u) + Vector3.up * Mathf.Sin(u * Mathf.PI) * 1.2f;
                doll.rotation = Quaternion.Euler(t * 720f, t * 300f, 0f);
            }
            else if (t < life)
            {
                doll.position = to;   // sitting and swelling
                doll.rotation = Quaternion.Euler(0f, t * 90f, Mathf.Sin(t * 40f) * 20f);
                // Scale grows linearly from 1 to 2.5 over the swell. The Max guard keeps the
                // divisor above zero.
                doll.localScale = Vector3.one * (1f + (t - phase) / Mathf.Max(0.01f, life - phase) * 1.5f);
            }
            else
            {
                // This runs in the first frame where t reaches life, and then the object is
                // removed.
                MahitoBits.Burst(to + Vector3.up * 0.3f, 0.7f, 16);
                Destroy(gameObject);
            }
        }
    }
}
