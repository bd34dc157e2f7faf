/*
 * Each public entry point creates a named GameObject with one effect component, hands it its start
 * data and returns, after which the component drives itself from its own Update. Every entry point
 * does nothing while Fx.LineMaterial is null, and every entry point except Beam also does nothing
 * for a null pawn. Gather grows an orb at the caster's hand for the charge time. Beam passes the
 * line work to GokuKitBeamFx and adds an impact burst. BigBang flies an orb, then swells a dome
 * and ring. Scouter tints a screen corner and labels nearby hostile NPCs. Pride, BigBang and
 * Scouter destroy themselves when a round starts or ends and unhook in OnDestroy, while Gather
 * ends only on its own timer or the caster's death.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Vegeta spell effects: Kamehameha charge and beam, Big Bang travel and burst, Scouter, and the
    // Pride aura. Effects carry only scene data.
    internal static class VegetaFx
    {
        /// <summary>
        /// Shared palette: a big Gather or Beam uses Gold and Cream, a small one uses Violet and
        /// Lilac, Spark colours sparks and arcs, and Lens colours the scouter's text and reveal.
        /// </summary>
        public static readonly Color Violet = new Color(0.62f, 0.25f, 1f, 1f);
        public static readonly Color Lilac = new Color(0.92f, 0.80f, 1f, 1f);
        public static readonly Color Gold = new Color(1f, 0.85f, 0.25f, 1f);
        public static readonly Color Cream = new Color(1f, 0.98f, 0.82f, 1f);
        public static readonly Color Spark = new Color(0.7f, 0.85f, 1f, 1f);
        public static readonly Color Lens = new Color(0.25f, 1f, 0.45f, 1f);

        public static void Gather(Pawn pawn, float seconds, bool big)
        {
            if (Fx.LineMaterial == null || pawn == null) return;
            GameObject g = new GameObject("MOD_VegetaGather");
            g.AddComponent<VegetaGatherFx>().Init(pawn, seconds, big);
        }

        /// <summary>
        /// The width is halved before it reaches GokuKitBeamFx, so a width of 2 becomes 1. The
        /// impact burst uses 90 particles at speed 7 when big and 40 at speed 4 otherwise, and only
        /// a big beam adds the game's poof.
        /// </summary>
        public static void Beam(Vector3 from, Vector3 to, float width, bool big)
        {
            if (Fx.LineMaterial == null) return;
            GameObject g = new GameObject("MOD_VegetaBeam");
            GokuKitBeamFx beam = g.AddComponent<GokuKitBeamFx>();
            beam.Init(null, from, to, width * 0.5f, big ? 1.1f : 0.6f, big ? Gold : Violet, big ? Cream : Lilac, false);
            GokuKitFx.Burst(to, big ? Gold : Violet, big ? 90 : 40, big ? 7f : 4f, big ? 0.35f : 0.2f, 0.7f);
            if (big) Fx.GamePoof(to, 1.2f);
        }

        /// <summary>
        /// The impact sound is not played here; it is carried into the effect and played at the
        /// destination once the flight finishes.
        /// </summary>
        public static void BigBang(Vector3 from, Vector3 to, float travel, float radius, EventReference impact)
        {
            if (Fx.LineMaterial == null) return;
            GameObject g = new GameObject("MOD_VegetaBigBang");
            g.AddComponent<VegetaBigBangFx>().Init(from, to, travel, radius, impact);
        }

        public static void Scouter(Pawn pawn, float radius, float seconds)
        {
            if (Fx.LineMaterial == null || pawn == null) return;
            GameObject g = new GameObject("MOD_VegetaScouter");
            g.AddComponent<VegetaScouterFx>().Init(pawn, radius, seconds);
        }

        public static void Pride(Pawn pawn, float seconds)
        {
            if (Fx.LineMaterial == null || pawn == null) return;
            GameObject g = new GameObject("MOD_VegetaPride");
            g.AddComponent<VegetaPrideFx>().Init(pawn, seconds);
        }
    }

    internal class VegetaGatherFx : MonoBehaviour
    {
        private Pawn pawn;
        private GokuKitOrbFx orb;
        private ParticleSystem sparks;
        private LineRenderer[] arcs;
        private float seconds;
        private bool big;
        private float t;

        public void Init(Pawn pawn, float seconds, bool big)
        {
            this.pawn = pawn;
            // The 0.05 floor keeps t / seconds finite in Update even for a zero or negative charge
            // time.
            this.seconds = Mathf.Max(0.05f, seconds);
            this.big = big;
            // The orb sits on a child object so it can follow the hand while the charge grows.
            GameObject core = new GameObject("orb");
            core.transform.SetParent(transform, false);
            orb = core.AddComponent<GokuKitOrbFx>().Build(big ? VegetaFx.Cream : VegetaFx.Lilac, big ? VegetaFx.Gold : VegetaFx.Violet, 0.05f);
            sparks = Fx.NewParticles(transform, "sparks", 300, 0f);
            // A big charge gets five arcs and a small one three, each a six-point line.
            arcs = new LineRenderer[big ? 5 : 3];
            for (int i = 0; i < arcs.Length; i++) arcs[i] = GokuKitFx.Line(transform, "arc" + i, 6, false);
            // The object outlives the full charge by 0.15 s, so a 1.5 s charge is destroyed at
            // 1.65 s even if the caster is never released.
            Destroy(gameObject, this.seconds + 0.15f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
            // k is the charge fraction; the orb radius runs from 0.05 to 0.9 (big) or 0.4 (small),
            // so halfway through a big charge it is 0.475.
            float k = Mathf.Clamp01(t / seconds);
            Vector3 hand = GokuKitFx.Hand(pawn);
            Vector3 fwd, wind;
            // Only the forward vector is used; the orb sits 0.2 ahead of the hand along it and
            // follows the aim every frame.
            PokeAim.Get(pawn, out wind, out fwd);
            Vector3 c = hand + fwd * 0.2f;
            orb.transform.position = c;
            orb.Resize(Mathf.Lerp(0.05f, big ? 0.9f : 0.4f, k));
            // Sparks swarm inward onto the orb, and lightning arcs flicker between the core and points around it.
            float reach = big ? 2.2f : 1.2f;
            if (sparks != null)
            {
                int count = big ? 4 : 2;
                for (int i = 0; i < count; i++)
                {
                    Vector3 from = c + UnityEngine.Random.onUnitSphere * reach;
                    // The velocity (c - from) * 2.5 combined with the 0.4 passed after the size
                    // moves a spark by exactly c - from, so each spark travels from its start
                    // point to the orb.
                    Fx.Emit(sparks, from, (c - from) * 2.5f, 0.06f, 0.4f,
                        UnityEngine.Random.value < 0.5f ? VegetaFx.Spark : (big ? VegetaFx.Gold : VegetaFx.Violet));
                }
            }
            foreach (LineRenderer a in arcs)
            {
                // The end point is re-rolled every frame at 40 to 100 percent of the reach, and a
                // fresh point array is built each time, which is what makes the arcs flicker.
                Vector3 end = c + UnityEngine.Random.onUnitSphere * reach * UnityEngine.Random.Range(0.4f, 1f);
                Vector3[] pts = new Vector3[a.positionCount];
                Fx.Jagged(pts, end, c, 0.15f);
                a.SetPositions(pts);
                // Each arc has a 70 percent chance per frame of being drawn; otherwise its alpha
                // is zero for that frame.
                Fx.SetLine(a, VegetaFx.Spark, UnityEngine.Random.value < 0.7f ? 0.9f : 0f, 0.03f);
            }
        }
    }

    internal class VegetaBigBangFx : MonoBehaviour
    {
        private GokuKitOrbFx orb;
        private Transform dome;
        private Transform ring;
        private Material domeMat;
        private LineRenderer trail;
        private Vector3 from, to;
        private float travel, radius, t;
        private bool burst;
        private EventReference impact;

        public void Init(Vector3 from, Vector3 to, float travel, float radius, EventReference impact)
        {
            // Travel time is floored at 0.05 so t / travel stays finite; the radius is used as
            // given for the blast sizes.
            this.from = from; this.to = to; this.travel = Mathf.Max(0.05f, travel); this.radius = radius;
            this.impact = impact;
            GameObject core = new GameObject("orb");
            core.transform.SetParent(transform, false);
            orb = core.AddComponent<GokuKitOrbFx>().Build(VegetaFx.Cream, VegetaFx.Spark, 0.55f);
            core.transform.position = from;
            trail = GokuKitFx.Line(transform, "trail", 2, true);
            // These hooks let a round transition remove the effect mid-flight or mid-burst;
            // OnDestroy removes them again.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>
        /// Unity's overloaded null check makes this a no-op if the object has already been
        /// destroyed.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            if (!burst)
            {
                float k = Mathf.Clamp01(t / travel);
                Vector3 p = Vector3.Lerp(from, to, k);
                if (orb != null) orb.transform.position = p;
                // The trail tail sits 60 percent of the way from the start to the orb, so the
                // trail is 40 percent of the distance flown: after 10 m it is 4 m long.
                trail.SetPosition(0, Vector3.Lerp(from, p, 0.6f));
                trail.SetPosition(1, p);
                Fx.SetLine(trail, VegetaFx.Spark, 0.6f, 0.35f);
                // Until the orb arrives, each frame returns here; the burst block below runs
                // exactly once because burst is set before it.
                if (k < 1f) return;
                burst = true;
                if (orb != null) Destroy(orb.gameObject);
                trail.enabled = false;
                domeMat = Fx.Tinted(new Color(1f, 0.97f, 0.85f, 0.7f));
                // The dome starts at a tenth of a unit and the ring at zero scale; the burst phase
                // sets both sizes from its first frame.
                dome = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f, Vector3.zero, domeMat).transform;
                dome.position = to;
                ring = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero, Vector3.zero, Vector3.zero,
                    GokuKitFx.Glow(new Color(0.7f, 0.85f, 1f, 0.5f))).transform;
                ring.position = to;
                GokuKitFx.Burst(to, VegetaFx.Cream, 120, radius * 2.2f, 0.35f, 0.9f);
                GokuKitFx.Burst(to, VegetaFx.Spark, 60, radius * 1.5f, 0.5f, 1.1f);
                Fx.GamePoof(to, radius * 0.4f);
                Fx.PlaySound(impact, to);
                // The shake reaches four times the blast radius.
                Fx.Shake(to, radius * 4f, 0.5f);
                // Resetting the clock makes the burst phase time itself from the moment of impact.
                t = 0f;
            }
            else
            {
                // The burst lasts 0.9 s with a quadratic ease-out: at k = 0.5 the ease is 0.75, so
                // the dome is 75 percent of its full diameter of radius * 2.
                float k = Mathf.Clamp01(t / 0.9f);
                float ease = 1f - (1f - k) * (1f - k);
                if (dome != null) dome.localScale = Vector3.one * (radius * 2f * ease);
                // The ring is a cylinder flattened to 0.02 high and widened to 2.8 times the
                // radius.
                if (ring != null) ring.localScale = new Vector3(radius * 2.8f * ease, 0.02f, radius * 2.8f * ease);
                // Dome alpha falls linearly from 0.7 to 0 over the burst.
                if (domeMat != null) Fx.SetColor(domeMat, new Color(1f, 0.97f, 0.85f, 0.7f * (1f - k)));
                if (k >= 1f) Destroy(gameObject);
            }
        }

        // The round can end mid-flight or mid-burst; unhook and free the dome material.
        private void OnDestroy()
        {
            RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill;
            if (domeMat != null) Destroy(domeMat);
        }
    }

    internal class VegetaScouterFx : MonoBehaviour
    {
        /// <summary>
        /// Only one scouter lives at a time: Init destroys the previous one, and OnDestroy clears
        /// this field only when it still points at itself, so the old instance's later teardown
        /// leaves the new one registered.
        /// </summary>
        private static VegetaScouterFx current;
        private Pawn pawn;
        private float radius;
        private float until;
        private float nextScan;
        private UnityEngine.UI.Image lens;
        private TMPro.TMP_FontAsset font;
        private readonly System.Collections.Generic.Dictionary<NpcBehaviour, TMPro.TextMeshPro> labels
            = new System.Collections.Generic.Dictionary<NpcBehaviour, TMPro.TextMeshPro>();

        public void Init(Pawn pawn, float radius, float seconds)
        {
            if (current != null) Destroy(current.gameObject);
            current = this;
            this.pawn = pawn; this.radius = radius;
            // The duration is clamped to between 0.5 and 120 seconds.
            until = Time.time + Mathf.Clamp(seconds, 0.5f, 120f);
            // If building the overlay or finding a font throws, lens and font stay null; Update
            // then skips the tint, and Label returns null, so NPCs are still revealed but get no
            // text.
            try
            {
                Canvas canvas = new GameObject("lens").AddComponent<Canvas>();
                canvas.transform.SetParent(transform, false);
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // The high sorting order puts this overlay above canvases with lower orders.
                canvas.sortingOrder = 29000;
                lens = new GameObject("tint").AddComponent<UnityEngine.UI.Image>();
                lens.transform.SetParent(canvas.transform, false);
                lens.raycastTarget = false;
                RectTransform r = lens.rectTransform;
                // The anchors cover x from 0.55 to 1 and y from 0.45 to 1, which is the
                // upper-right part of the screen.
                r.anchorMin = new Vector2(0.55f, 0.45f); r.anchorMax = new Vector2(1, 1);
                r.offsetMin = r.offsetMax = Vector2.zero;
                lens.color = new Color(0.2f, 1f, 0.4f, 0.12f);
                // The font is borrowed from any TMP text in the scene, including inactive ones,
                // and falls back to TMP's default asset.
                TMPro.TMP_Text any = UnityEngine.Object.FindFirstObjectByType<TMPro.TMP_Text>(FindObjectsInactive.Include);
                font = any != null ? any.font : TMPro.TMP_Settings.defaultFontAsset;
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Scouter: the lens couldn't be drawn (" + e.Message + ").");
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            // The tint alpha pulses between 0.07 and 0.13, with one cycle about every 1.05 s (2π /
            // 6).
            if (lens != null) lens.color = new Color(0.2f, 1f, 0.4f, 0.1f + 0.03f * Mathf.Sin(Time.time * 6f));
            // nextScan starts at zero, so the first frame scans at once; after that, scans run
            // once a second.
            if (Time.time >= nextScan) { nextScan = Time.time + 1f; Scan(); }
            Camera cam = Camera.main;
            // Dead entries are gathered here and removed after the loop because the dictionary
            // cannot change while it is being enumerated.
            System.Collections.Generic.List<NpcBehaviour> dead = new System.Collections.Generic.List<NpcBehaviour>();
            foreach (System.Collections.Generic.KeyValuePair<NpcBehaviour, TMPro.TextMeshPro> kv in labels)
            {
                NpcBehaviour npc = kv.Key;
                TMPro.TextMeshPro tmp = kv.Value;
                if (npc == null || npc.IsKilled)
                {
                    dead.Add(npc);
                    if (tmp != null) Destroy(tmp.gameObject);
                    continue;
                }
                // An entry with no label still counts as scanned, so that NPC is not picked up
                // again.
                if (tmp == null) continue;
                tmp.transform.position = npc.CenterPosition + Vector3.up * 1.7f;
                if (cam != null)
                    tmp.transform.rotation = Quaternion.LookRotation(tmp.transform.position - cam.transform.position);
                NpcHurtbox hb = npc.GetComponentInChildren<NpcHurtbox>();
                int dist = Mathf.RoundToInt(Vector3.Distance(pawn.transform.position, npc.transform.position));
                // Health is floored at zero for display; an NPC without a hurtbox shows "? HP"
                // with only its distance, rounded to whole metres.
                tmp.text = hb != null
                    ? string.Format("HP {0}/{1}\n{2} m", Mathf.Max(0, hb.Health), hb.MaxHealth, dist)
                    : string.Format("? HP\n{0} m", dist);
            }
            foreach (NpcBehaviour d in dead) labels.Remove(d);
        }

        private void Scan()
        {
            // Each reveal lasts for the rest of the scouter's time; at most 24 NPCs in range get a label.
            float left = until - Time.time;
            NpcBehaviour[] all = UnityEngine.Object.FindObjectsByType<NpcBehaviour>(FindObjectsSortMode.None);
            foreach (NpcBehaviour npc in all)
            {
                if (npc == null || npc.IsKilled || Combat.IsFriendlyNpc(npc) || labels.ContainsKey(npc)) continue;
                // Comparing squared distances avoids a square root for every NPC in the scene.
                if ((npc.transform.position - pawn.transform.position).sqrMagnitude > radius * radius) continue;
                // Once 24 entries exist, the scan stops; labels dropped for killed NPCs free slots
                // for later scans.
                if (labels.Count >= 24) break;
                SaiRevealFx.Reveal(npc.netId, left, VegetaFx.Lens);
                labels[npc] = Label();
            }
        }

        private TMPro.TextMeshPro Label()
        {
            if (font == null) return null;
            try
            {
                GameObject go = new GameObject("reading");
                go.transform.SetParent(transform, false);
                TMPro.TextMeshPro txt = go.AddComponent<TMPro.TextMeshPro>();
                txt.font = font;
                txt.fontSize = 2.6f;
                txt.alignment = TMPro.TextAlignmentOptions.Center;
                txt.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
                txt.color = VegetaFx.Lens;
                txt.outlineWidth = 0.2f;
                txt.outlineColor = new Color32(0, 30, 10, 255);
                return txt;
            }
            catch (System.Exception) { font = null; return null; }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (current == this) current = null;
        }
    }

    internal class VegetaPrideFx : MonoBehaviour
    {
        private Pawn pawn;
        private ParticleSystem glow;
        private LineRenderer[] bolts;
        private float until;
        private float t;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // The aura duration is clamped to between 0.5 and 120 seconds.
            until = Time.time + Mathf.Clamp(seconds, 0.5f, 120f);
            glow = Fx.NewParticles(transform, "glow", 300, -0.2f);
            bolts = new LineRenderer[3];
            for (int i = 0; i < bolts.Length; i++) bolts[i] = GokuKitFx.Line(transform, "bolt" + i, 7, false);
            // A single spark burst marks the start; pawn is used directly here because
            // VegetaFx.Pride already rejected null.
            GokuKitFx.Burst(pawn.transform.position + Vector3.up, VegetaFx.Spark, 50, 4f, 0.15f, 0.5f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            // Battle aura is a third-person thing; in first person it only backlights the camera.
            bool fp = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            Vector3 c = pawn.transform.position + Vector3.up;
            if (glow != null && !fp)
                Fx.Emit(glow, c + new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), UnityEngine.Random.Range(-1f, 0.9f), UnityEngine.Random.Range(-0.5f, 0.5f)),
                    Vector3.up * UnityEngine.Random.Range(0.8f, 2f), UnityEngine.Random.Range(0.1f, 0.22f), 0.5f,
                    UnityEngine.Random.value < 0.7f ? new Color(0.85f, 0.92f, 1f, 1f) : VegetaFx.Spark);
            foreach (LineRenderer b in bolts)
            {
                // Each bolt has a 35 percent chance per frame of showing a new jagged segment;
                // otherwise its alpha is zero.
                bool on = !fp && UnityEngine.Random.value < 0.35f;
                if (on)
                {
                    // A bolt starts within 0.8 of the chest point and runs 0.6 in a random
                    // direction.
                    Vector3 a = c + UnityEngine.Random.insideUnitSphere * 0.8f;
                    Vector3[] pts = new Vector3[b.positionCount];
                    Fx.Jagged(pts, a, a + UnityEngine.Random.onUnitSphere * 0.6f, 0.12f);
                    b.SetPositions(pts);
                }
                Fx.SetLine(b, VegetaFx.Spark, on ? 1f : 0f, 0.03f);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
