/*
 * Five spell visuals and one screen overlay. SnapeGashFx, SnapeHangFx, SnapeDoeFx and SnapeSmokeFx
 * derive from NoelleFxBase: Init builds lines, particles or primitives and calls Hook, and Tick
 * then uses the inherited t and life to grow, fade and move them. SnapeHangFx also poses the NPC's
 * animated child in LateUpdate and restores that pose in OnDestroy. SnapeMindWindow stands alone:
 * a static field keeps it to one instance, and it shows a camera placed at the NPC's head in a
 * corner of the screen until a timeout, the NPC's death, or a round starting or ending.
 */
namespace JujutsuWand
{
    using System;
    using FMODUnity;
    using UnityEngine;
    using YAPYAP;

    // Sectumsempra: one slash from nowhere — three long cuts sweeping
    // across the body and dripping blood.
    internal class SnapeGashFx : NoelleFxBase
    {
        private static readonly Color Gash = new Color(0.85f, 0.05f, 0.08f, 1f);
        private static readonly Color Blood = new Color(0.45f, 0.02f, 0.03f, 1f);

        /// <summary>
        /// Each of the three cuts is a two-point line. The starts and ends arrays hold its
        /// endpoints relative to the hit point.
        /// </summary>
        private readonly LineRenderer[] cuts = new LineRenderer[3];
        private readonly Vector3[] starts = new Vector3[3];
        private readonly Vector3[] ends = new Vector3[3];
        private Transform follow;
        private Vector3 at;
        private Vector3 offset;
        private ParticleSystem drips;

        public void Init(Transform follow, Vector3 at, Vector3 dir, float bleed)
        {
            this.follow = follow;
            this.at = at;
            // The offset from the followed transform lets the cuts ride along with it. With no
            // transform, they stay at the world point at.
            this.offset = follow != null ? at - follow.position : Vector3.zero;
            // The cuts are gone by t = 0.9 (see fade), so bleed only adds time for the drips. A
            // negative bleed counts as 0.
            this.life = 0.9f + Mathf.Max(0f, bleed);
            // A near-zero direction falls back to world forward.
            Vector3 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
            Vector3 right = Vector3.Cross(Vector3.up, d).normalized;
            for (int i = 0; i < 3; i++)
            {
                // Cuts 0, 1 and 2 get base angles of -0.35, 0 and 0.35 radians, plus up to 0.1 of
                // jitter. The added 0.6 tilts each cut from the horizontal right axis toward up,
                // giving rising diagonals.
                float ang = ((float)i - 1f) * 0.35f + UnityEngine.Random.Range(-0.1f, 0.1f);
                Vector3 r = (right * Mathf.Cos(ang + 0.6f) + Vector3.up * Mathf.Sin(ang + 0.6f)).normalized;
                // Cut centres are stacked 0.25 apart vertically and set 0.4 back along the
                // direction. Each cut spans 1.1 from start to end.
                Vector3 c = Vector3.up * ((i - 1) * 0.25f) - d * 0.4f;
                this.starts[i] = c - r * 0.55f;
                this.ends[i] = c + r * 0.55f;
                this.cuts[i] = NoelleKit.Line(this.transform, "cut" + i, 2, false, true);
            }

            this.drips = Fx.NewParticles(this.transform, "drips", 120, 1.2f);
            this.Hook();
        }

        protected override void Tick(float k)
        {
            Vector3 origin = this.follow != null ? this.follow.position + this.offset : this.at;
            for (int i = 0; i < 3; i++)
            {
                // Cut i starts at t = 0.06 * i and reaches full length 0.08 later. For example,
                // cut 2 starts at 0.12 and is full at 0.2.
                float grow = Mathf.Clamp01((this.t - i * 0.06f) / 0.08f);
                // All cuts hold full opacity until t = 0.3 and fade to 0 at t = 0.9.
                float fade = Mathf.Clamp01(1f - (this.t - 0.3f) / 0.6f);
                this.cuts[i].SetPosition(0, origin + this.starts[i]);
                this.cuts[i].SetPosition(1, origin + Vector3.Lerp(this.starts[i], this.ends[i], grow));
                Fx.SetLine(this.cuts[i], Gash, fade, 0.05f);
            }

            // Drips begin at t = 0.2 and appear on roughly 35% of ticks, falling from within 0.35
            // of the cut area.
            if (this.t > 0.2f && UnityEngine.Random.value < 0.35f)
            {
                Fx.Emit(this.drips, origin + UnityEngine.Random.insideUnitSphere * 0.35f,
                    Vector3.down * 0.3f, UnityEngine.Random.Range(0.04f, 0.08f), 0.8f, Blood);
            }
        }
    }

    // The target is flipped upside down and lifted, hanging from a pale
    // line while a ring spins around it.
    internal class SnapeHangFx : NoelleFxBase
    {
        private static readonly Color Line = new Color(0.85f, 0.9f, 1f, 1f);

        private NpcBehaviour npc;
        private Transform visual;
        /// <summary>
        /// The local pose of the animated child, captured in Init. LateUpdate and OnDestroy restore
        /// it.
        /// </summary>
        private Vector3 basePos;
        private Quaternion baseRot;
        /// <summary>
        /// The lift scale stays 1.5 unless the animated child's bounds can be measured, in which
        /// case it is clamped to 0.5 to 4.
        /// </summary>
        private float height = 1.5f;
        private LineRenderer rope;
        private LineRenderer swirl;
        private Vector3 at;

        public void Init(NpcBehaviour npc, Vector3 at, float seconds)
        {
            this.npc = npc;
            this.at = at;
            this.life = Mathf.Max(0.5f, seconds);
            this.rope = NoelleKit.Line(this.transform, "rope", 2, false, true);
            this.swirl = NoelleKit.Line(this.transform, "swirl", 24, true, true);
            if (npc != null)
            {
                try
                {
                    Animator anim = npc.GetComponentInChildren<Animator>();
                    Transform t = anim != null ? anim.transform : null;
                    // Only a child that carries the Animator is moved, never the NPC's own root
                    // transform. If there is no such child, visual stays null and only the rope
                    // and ring show.
                    if (t != null && t != npc.transform)
                    {
                        this.visual = t;
                        this.baseRot = t.localRotation;
                        this.basePos = t.localPosition;
                        Bounds b = Transmute.BoundsOf(t.gameObject);
                        this.height = Mathf.Clamp(b.size.y, 0.5f, 4f);
                    }
                }
                catch (Exception)
                {
                    // Any failure while probing leaves visual null, the same as having no animated
                    // child.
                    this.visual = null;
                }
            }

            this.Hook();
        }

        /// <summary>
        /// This runs after the animation update each frame. The pose is reset to the captured local
        /// values first, so the flip and lift are applied once per frame instead of stacking.
        /// </summary>
        private void LateUpdate()
        {
            if (this.visual == null || this.npc == null)
            {
                return;
            }

            // The blend weight rises from 0 to 1 over the first 0.25 of t and falls back over the
            // last 0.2 before life, so the NPC ends upright and at its original height.
            float up = Mathf.Clamp01(this.t / 0.25f) * Mathf.Clamp01((this.life - this.t) / 0.2f);
            this.visual.localRotation = this.baseRot;
            this.visual.localPosition = this.basePos;
            Vector3 keep = this.visual.position;
            // At full weight, this turns the visual 180 degrees about the NPC's right axis,
            // head-down.
            Quaternion flip = Quaternion.AngleAxis(180f * up, this.npc.transform.right);
            this.visual.rotation = flip * this.visual.rotation;
            // The lift at full weight is height + 0.6, so the default height of 1.5 raises the
            // visual by 2.1.
            this.visual.position = keep + Vector3.up * (this.height + 0.6f) * up;
        }

        protected override void Tick(float k)
        {
            // The rope and ring anchor to the posed visual, or half a unit above the cast point
            // when there is no visual.
            Vector3 head = this.npc != null && this.visual != null ? this.visual.position : this.at + Vector3.up * 0.5f;
            this.rope.SetPosition(0, head);
            this.rope.SetPosition(1, head + Vector3.up * 3f);
            // The lines fade in over 0.2 of t and out over the last 0.3 of life.
            float f = Mathf.Clamp01(this.t / 0.2f) * Mathf.Clamp01((this.life - this.t) / 0.3f);
            Fx.SetLine(this.rope, Line, f * 0.7f, 0.03f);
            // The ring's radius breathes between 0.3 and 0.4 while it spins.
            NoelleKit.Circle(this.swirl, head, 0.35f + Mathf.Sin(this.t * 5f) * 0.05f,
                Vector3.right, Vector3.forward, this.t * 6f, 0f, 0);
            Fx.SetLine(this.swirl, Line, f * 0.8f, 0.04f);
        }

        protected override void OnDestroy()
        {
            if (this.visual != null)
            {
                // This puts the animated child back in its captured local pose, so the NPC is not
                // left flipped or lifted.
                this.visual.localRotation = this.baseRot;
                this.visual.localPosition = this.basePos;
            }

            base.OnDestroy();
        }
    }

    // Legilimens: a small window into the victim's eyes, floating at the
    // corner of the screen and fading in and out.
    internal class SnapeMindWindow : MonoBehaviour
    {
        private NpcBehaviour npc;
        private Camera cam;
        private RenderTexture rt;
        private UnityEngine.UI.RawImage view;
        private UnityEngine.UI.Image frame;
        private float until;
        private float t;

        /// <summary>
        /// Only one window exists at a time. Open destroys the previous instance before creating a
        /// new one, and OnDestroy clears this field only if it still points at that window.
        /// </summary>
        private static SnapeMindWindow current;

        public static void Open(NpcBehaviour npc, float seconds)
        {
            if (current != null)
            {
                Destroy(current.gameObject);
            }

            GameObject g = new GameObject("MOD_SnapeMindWindow");
            current = g.AddComponent<SnapeMindWindow>();
            current.Build(npc, seconds);
        }

        private void Build(NpcBehaviour npc, float seconds)
        {
            this.npc = npc;
            // The closing time, checked against Time.time in LateUpdate.
            this.until = Time.time + seconds;
            try
            {
                // 480 by 270 matches the 16:9 ratio that the AspectRatioFitter in Place enforces.
                // The 16 sets the depth buffer bits.
                this.rt = new RenderTexture(480, 270, 16);
                GameObject camGo = new GameObject("eyes");
                camGo.transform.SetParent(this.transform, false);
                this.cam = camGo.AddComponent<Camera>();
                this.cam.targetTexture = this.rt;
                this.cam.fieldOfView = 75f;
                this.cam.nearClipPlane = 0.05f;
                this.cam.farClipPlane = 120f;
                Camera main = Camera.main;
                if (main != null)
                {
                    // The camera copies the main camera's culling mask so it sees the same layers.
                    // Without a main camera, the default mask stays.
                    this.cam.cullingMask = main.cullingMask;
                }

                Canvas canvas = this.gameObject.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = 29000;

                // The frame is created before the view, so it draws behind it. Place makes the
                // frame 12 wider, so a green border shows around the picture.
                this.frame = new GameObject("frame").AddComponent<UnityEngine.UI.Image>();
                this.frame.transform.SetParent(this.transform, false);
                this.frame.raycastTarget = false;
                this.frame.color = new Color(0.35f, 0.8f, 0.4f, 0.85f);
                Place(this.frame.rectTransform, 6f);
                this.view = new GameObject("view").AddComponent<UnityEngine.UI.RawImage>();
                this.view.transform.SetParent(this.transform, false);
                this.view.raycastTarget = false;
                this.view.texture = this.rt;
                this.view.color = new Color(0.82f, 1f, 0.85f, 1f);
                Place(this.view.rectTransform, 0f);
            }
            catch (Exception e)
            {
                // If setup fails, the window logs a warning and destroys itself before the round
                // events are subscribed.
                Plugin.Log.LogWarning("Legilimens: couldn't open the window into the monster's mind (" + e.Message + ").");
                Destroy(this.gameObject);
                return;
            }

            // Any round start or end closes the window.
            RoundEvents.Started += this.Close;
            RoundEvents.Ended += this.Close;
        }

        /// <summary>
        /// This anchors the rect to a strip from 68% to 98% of screen width at 66% of the height,
        /// pivoted at its bottom-right corner. A nonzero grow widens the rect by 2 * grow and
        /// shifts it by grow to the right and down. The fitter then derives the height from the
        /// width at 16:9.
        /// </summary>
        private static void Place(RectTransform r, float grow)
        {
            r.anchorMin = new Vector2(0.68f, 0.66f);
            r.anchorMax = new Vector2(0.98f, 0.66f);
            r.pivot = new Vector2(1f, 0f);
            r.sizeDelta = new Vector2(grow * 2f, 0f);
            r.anchoredPosition = new Vector2(grow, -grow);
            UnityEngine.UI.AspectRatioFitter fitter = r.gameObject.AddComponent<UnityEngine.UI.AspectRatioFitter>();
            fitter.aspectMode = UnityEngine.UI.AspectRatioFitter.AspectMode.WidthControlsHeight;
            fitter.aspectRatio = 16f / 9f;
        }

        private void Close()
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so an
            // event arriving after destruction does nothing.
            if (this == null)
            {
                return;
            }

            Destroy(this.gameObject);
        }

        private void LateUpdate()
        {
            this.t += Time.deltaTime;
            // The window closes when the NPC is gone or killed, when time runs out, or when the
            // camera has been lost.
            if (this.npc == null || this.npc.IsKilled || Time.time >= this.until || this.cam == null)
            {
                Destroy(this.gameObject);
                return;
            }

            Vector3 forward = this.npc.transform.forward;
            Bounds b = Transmute.BoundsOf(this.npc.gameObject);
            // The camera sits at the NPC's x and z, 0.15 below the top of its bounds. It is pushed
            // forward by half the bounds' z extent plus 0.2 and looks along the NPC's forward,
            // tilted slightly down.
            this.cam.transform.position = new Vector3(this.npc.transform.position.x, b.max.y - 0.15f, this.npc.transform.position.z)
                + forward * (b.extents.z * 0.5f + 0.2f);
            this.cam.transform.rotation = Quaternion.LookRotation(forward + Vector3.down * 0.1f);
            // The window fades in over the first 0.3 of its own timer and out over the final 0.4
            // before until. Both the picture and the frame use this alpha.
            float life = Mathf.Clamp01(this.t / 0.3f) * Mathf.Clamp01((this.until - Time.time) / 0.4f);
            if (this.view != null)
            {
                this.view.color = new Color(0.82f, 1f, 0.85f, life);
            }

            if (this.frame != null)
            {
                this.frame.color = new Color(0.35f, 0.8f, 0.4f, 0.85f * life);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= this.Close;
            RoundEvents.Ended -= this.Close;
            if (current == this)
            {
                current = null;
            }

            if (this.cam != null)
            {
                // The texture is detached from the camera before it is released and destroyed.
                this.cam.targetTexture = null;
            }

            if (this.rt != null)
            {
                this.rt.Release();
                Destroy(this.rt);
            }
        }
    }

    // Doe Patronus: a silver doe trots along the path from the caster to
    // the target and pulses with light once it arrives.
    internal class SnapeDoeFx : NoelleFxBase
    {
        private static readonly Color Silver = new Color(0.82f, 0.9f, 1f, 1f);

        /// <summary>
        /// Waypoints come from TanjiroShared.Path, or are just the two endpoints when it returns
        /// null. The index field is the next waypoint, advanced by StepAlong.
        /// </summary>
        private Vector3[] path;
        private int index;
        private float speed;
        private Transform doe;
        /// <summary>
        /// This stays at -1 while the doe is walking and is set to the t of arrival.
        /// </summary>
        private float arrivedAt = -1f;
        private readonly Transform[] legs = new Transform[4];
        private ParticleSystem sparkle;
        private Material mat;
        private Vector3 pos;
        private Vector3 facing = Vector3.forward;

        public void Init(Vector3 from, Vector3 to, float speed, float seconds)
        {
            this.life = seconds;
            this.speed = speed;
            this.path = TanjiroShared.Path(from, to) ?? new[] { from, to };
            this.pos = this.path[0];
            this.doe = new GameObject("doe").transform;
            this.doe.SetParent(this.transform, false);
            this.mat = Fx.Tinted(new Color(Silver.r, Silver.g, Silver.b, 0.55f));
            if (this.mat != null)
            {
                this.mats.Add(this.mat);
            }

            Fx.Part(this.doe, PrimitiveType.Sphere, new Vector3(0f, 0.85f, 0f), new Vector3(0.36f, 0.38f, 0.9f), Vector3.zero, this.mat);
            Fx.Part(this.doe, PrimitiveType.Capsule, new Vector3(0f, 1.15f, 0.42f), new Vector3(0.13f, 0.28f, 0.13f), new Vector3(35f, 0f, 0f), this.mat);
            Fx.Part(this.doe, PrimitiveType.Sphere, new Vector3(0f, 1.42f, 0.6f), new Vector3(0.17f, 0.17f, 0.32f), new Vector3(15f, 0f, 0f), this.mat);
            Fx.Part(this.doe, PrimitiveType.Sphere, new Vector3(0.08f, 1.56f, 0.5f), new Vector3(0.05f, 0.14f, 0.04f), new Vector3(0f, 0f, -20f), this.mat);
            Fx.Part(this.doe, PrimitiveType.Sphere, new Vector3(-0.08f, 1.56f, 0.5f), new Vector3(0.05f, 0.14f, 0.04f), new Vector3(0f, 0f, 20f), this.mat);
            Fx.Part(this.doe, PrimitiveType.Sphere, new Vector3(0f, 0.98f, -0.45f), new Vector3(0.08f, 0.12f, 0.08f), new Vector3(-30f, 0f, 0f), this.mat);
            for (int i = 0; i < 4; i++)
            {
                Transform leg = new GameObject("hip" + i).transform;
                leg.SetParent(this.doe, false);
                // Even i places the hip on the +x side, and i of 0 and 1 place it at the front.
                // Each leg is a cylinder hanging 0.37 below its hip, so rotating the hip swings
                // the whole leg.
                leg.localPosition = new Vector3(i % 2 == 0 ? 0.13f : -0.13f, 0.75f, i < 2 ? 0.3f : -0.3f);
                Fx.Part(leg, PrimitiveType.Cylinder, new Vector3(0f, -0.37f, 0f), new Vector3(0.05f, 0.37f, 0.05f), Vector3.zero, this.mat);
                this.legs[i] = leg;
            }

            this.sparkle = Fx.NewParticles(this.transform, "sparkle", 200, -0.1f);
            Fx.GamePoof(this.pos + Vector3.up, 0.8f);
            this.Hook();
        }

        protected override void Tick(float k)
        {
            // The doe fades in over 0.6 of t and out over the last 1.2 before life.
            float show = Mathf.Clamp01(this.t / 0.6f) * Mathf.Clamp01((this.life - this.t) / 1.2f);
            if (this.arrivedAt < 0f)
            {
                var prev = this.pos;
                // The doe advances by speed * deltaTime along the path. Arrival is detected when
                // StepAlong pushes index past the last waypoint.
                this.pos = MalfoyShared.StepAlong(this.path, ref this.index, this.pos, this.speed * Time.deltaTime);
                Vector3 move = this.pos - prev;
                move.y = 0f;
                if (move.sqrMagnitude > 1e-6f)
                {
                    // Facing eases toward the horizontal motion instead of snapping to it. Very
                    // small moves leave it unchanged.
                    this.facing = Vector3.Slerp(this.facing, move.normalized, Time.deltaTime * 6f);
                }

                if (this.index >= this.path.Length)
                {
                    this.arrivedAt = this.t;
                    // After arrival the doe stays at most 4 more, but never past its original
                    // life.
                    this.life = Mathf.Min(this.life, this.t + 4f);
                }
            }

            this.doe.position = this.pos;
            if (this.facing.sqrMagnitude > 0.0001f)
            {
                this.doe.rotation = Quaternion.LookRotation(this.facing);
            }

            float mover = this.arrivedAt < 0f ? 1f : 0f;
            for (int i = 0; i < 4; i++)
            {
                // Legs 0 and 3 (front right and back left) swing together, with 1 and 2 opposite
                // them, giving a diagonal trot of up to 28 degrees. mover freezes the legs after
                // arrival.
                float ph = this.t * this.speed * 3.2f + (i == 0 || i == 3 ? 0f : Mathf.PI);
                float y = Mathf.Sin(ph) * 28f * mover;
                this.legs[i].localRotation = Quaternion.Euler(y, 0f, 0f);
            }

            // After arrival the glow pulses between 0.55 and 0.9; before arrival it holds at 0.55.
            // In both cases it is then scaled by show.
            float glow = this.arrivedAt >= 0f ? 0.55f + 0.35f * Mathf.Abs(Mathf.Sin((this.t - this.arrivedAt) * 3f)) : 0.55f;
            if (this.mat != null)
            {
                NoelleKit.Tint(this.mat, Silver, glow * show);
            }

            if (UnityEngine.Random.value < 0.6f)
            {
                Fx.Emit(this.sparkle,
                    this.pos + Vector3.up * UnityEngine.Random.Range(0.3f, 1.4f) + UnityEngine.Random.insideUnitSphere * 0.3f,
                    UnityEngine.Random.insideUnitSphere * 0.2f + Vector3.up * 0.2f, UnityEngine.Random.Range(0.04f, 0.09f), UnityEngine.Random.Range(0.8f, 1.6f), Silver);
            }
        }
    }

    // Snape trail: a cloud of dark smoke following its target, with two
    // wisps spiralling through it.
    internal class SnapeSmokeFx : NoelleFxBase
    {
        private static readonly Color Smoke = new Color(0.04f, 0.04f, 0.05f, 1f);
        private static readonly Color Grey = new Color(0.2f, 0.2f, 0.22f, 1f);

        private readonly LineRenderer[] wisps = new LineRenderer[2];
        private Transform follow;
        private ParticleSystem puffs;
        /// <summary>
        /// The followed position on the previous tick, used to estimate velocity.
        /// </summary>
        private Vector3 last;

        public void Init(Transform follow, float seconds)
        {
            this.follow = follow;
            this.life = seconds;
            this.puffs = Fx.NewParticles(this.transform, "puffs", 700, -0.05f);
            for (int i = 0; i < this.wisps.Length; i++)
            {
                this.wisps[i] = NoelleKit.Line(this.transform, "wisp" + i, 20, false, true);
            }

            this.last = follow.position;
            this.Hook();
        }

        protected override void Tick(float k)
        {
            if (this.follow == null)
            {
                this.Kill();
                return;
            }

            Vector3 at = this.follow.position + Vector3.up * 1.0f;
            // Velocity comes from the last tick's move. The 0.001 floor avoids dividing by a zero
            // deltaTime.
            Vector3 vel = (this.follow.position - this.last) / Mathf.Max(Time.deltaTime, 0.001f);
            this.last = this.follow.position;
            float life = Mathf.Clamp01(this.t / 0.3f) * Mathf.Clamp01((this.life - this.t) / 0.6f);
            // Up to 6 puffs are emitted per tick at full strength, and none at the very start or
            // end. The puffs are pushed backward against the motion.
            int n = Mathf.RoundToInt(6f * life);
            for (int i = 0; i < n; i++)
            {
                Fx.Emit(this.puffs, at + UnityEngine.Random.insideUnitSphere * 0.6f,
                    -vel * 0.15f + UnityEngine.Random.insideUnitSphere * 0.4f,
                    UnityEngine.Random.Range(0.35f, 0.75f), UnityEngine.Random.Range(0.5f, 1.1f),
                    UnityEngine.Random.value < 0.75f ? Smoke : Grey);
            }

            for (int i = 0; i < this.wisps.Length; i++)
            {
                LineRenderer wisp = this.wisps[i];
                int points = wisp.positionCount;
                for (int p = 0; p < points; p++)
                {
                    // s runs from 0 to 1 along the wisp, which needs at least two points.
                    float s = (float)p / (points - 1);
                    float ang = this.t * 5f + s * 7f + i * Mathf.PI;
                    // Each wisp is a helix turning 7 radians along its length. Its radius shrinks
                    // from 0.7 to 0.4 and its height runs from 0.7 below the centre to 0.4 above.
                    // The second wisp is offset by pi, and the whole shape is bent back against
                    // the velocity.
                    Vector3 o = new Vector3(Mathf.Cos(ang), s * 2f - 1f, Mathf.Sin(ang)) * (0.7f - s * 0.3f);
                    wisp.SetPosition(p, at + o - vel * s * 0.12f);
                }

                Fx.SetLine(wisp, Smoke, life * 0.8f, 0.12f);
            }
        }
    }
}
