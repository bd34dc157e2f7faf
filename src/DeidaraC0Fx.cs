/*
 * Plays a per-pawn effect that charges, blasts, keeps the pawn hidden for a while and then reforms
 * it. Begin creates one effect object per pawn and replaces any earlier one through the static
 * Active map. LateUpdate runs the whole timeline from the elapsed time t. During the charge,
 * glowing crack lines creep along the limb bones, a light brightens, sparks fly and the local
 * player's view shakes. At t >= charge, Blast hides the cracks and fires the blast. After a
 * further hidden seconds, Reform shows the name tag again and draws clay cubes together; OnDestroy
 * restores the tag and clears the map entry.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace JujutsuWand
{
    internal class DeidaraC0Fx : MonoBehaviour
    {
        /// <summary>
        /// Each bone-to-bone segment gets 4 line points, so a chain of n bones has (n-1)*4+1
        /// points; a two-bone forearm chain gives 5.
        /// </summary>
        private const int PointsPerBone = 4;
        /// <summary>
        /// Holds one effect per pawn. OnDestroy removes an entry only if it still points to that
        /// instance, so an old effect that Begin replaced cannot remove its successor's entry.
        /// </summary>
        private static readonly Dictionary<YAPYAP.Pawn, DeidaraC0Fx> Active = new Dictionary<YAPYAP.Pawn, DeidaraC0Fx>();
        /// <summary>
        /// These chains get the cracks that show only in first person; ForearmBones below lists the
        /// same bones flat, for picking a spark origin.
        /// </summary>
        private static readonly HumanBodyBones[][] Forearms =
        {
            new[] { HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand },
            new[] { HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand },
        };
        private static readonly HumanBodyBones[] ForearmBones =
        {
            HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand,
            HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand,
        };

        /// <summary>
        /// One glowing line pair (soft glow plus thin core) traced along a bone chain; Points is
        /// rewritten every charge frame.
        /// </summary>
        private class Crack
        {
            public HumanBodyBones[] Chain;
            /// <summary>
            /// Subtracted from the scaled charge progress, so a larger delay starts the crack
            /// later.
            /// </summary>
            public float Delay;
            public float Radius;
            /// <summary>
            /// A per-point sideways offset, in units of the crack radius.
            /// </summary>
            public float[] Jitter;
            public LineRenderer Glow, Core;
            public Vector3[] Points;
            /// <summary>
            /// When true, the crack shows only while the pawn is seen in first person; when false,
            /// only while it is not.
            /// </summary>
            public bool FirstPersonOnly;
        }

        public static void Begin(YAPYAP.Pawn pawn, float charge, float hidden, float radius, EventReference sound)
        {
            DeidaraC0Fx old;
            if (Active.TryGetValue(pawn, out old) && old != null)
                Destroy(old.gameObject);
            var fx = new GameObject("MOD_C0").AddComponent<DeidaraC0Fx>();
            fx.Init(pawn, charge, hidden, radius, sound);
            Active[pawn] = fx;
        }

        /// <summary>
        /// Does nothing once the blast has happened, so the hidden and reform stages always run to
        /// the end after that.
        /// </summary>
        public static void Cancel(YAPYAP.Pawn pawn)
        {
            DeidaraC0Fx fx;
            if (pawn != null && Active.TryGetValue(pawn, out fx) && fx != null && !fx.blasted) Destroy(fx.gameObject);
        }

        private YAPYAP.Pawn pawn;
        private float charge, hidden, radius;
        private EventReference sound;
        /// <summary>
        /// reformAt stays -1 until Reform records the time the cubes start gathering.
        /// </summary>
        private float t, reformAt = -1f;
        private bool blasted, reformed;
        private Light glow;
        private ParticleSystem sparks;
        private readonly List<Crack> cracks = new List<Crack>();
        private readonly List<Transform> clay = new List<Transform>();
        private readonly List<Vector3> clayFrom = new List<Vector3>();
        private Material clayMat;
        /// <summary>
        /// Set only when this instance itself turned the tag off, so ShowName re-enables only what
        /// was disabled here.
        /// </summary>
        private bool nameHidden;
        private float nextName;

        private void Init(YAPYAP.Pawn pawn, float charge, float hidden, float radius, EventReference sound)
        {
            // The minimum values keep t / charge finite; a charge of 0 becomes 0.2 s.
            this.pawn = pawn; this.charge = Mathf.Max(0.2f, charge); this.hidden = Mathf.Max(0.1f, hidden);
            this.radius = radius; this.sound = sound;
            // Without the line material, no cracks or spark system are built, so sparks stays
            // null. Reform later skips its cubes for the same reason.
            if (Fx.LineMaterial != null)
            {
                // Limb 0 gets delay 0 and radius 0.15, limbs 1 and 2 get delay 0.12 and radius
                // 0.06, and the rest get delay 0.25 and radius 0.08.
                for (int i = 0; i < Bones.Limbs.Length; i++)
                    AddCracks(Bones.Limbs[i], i == 0 ? 0f : i <= 2 ? 0.12f : 0.25f, i == 0 ? 0.15f : i <= 2 ? 0.06f : 0.08f, false);
                foreach (var chain in Forearms) AddCracks(chain, 0.1f, 0.05f, true);
                sparks = Fx.NewParticles(transform, "sparks", 300, 0.4f);
            }
            var g = new GameObject("glow");
            g.transform.SetParent(transform, false);
            glow = Fx.AddLight(g, Fx.DeidaraFire, 6f);
        }

        private void AddCracks(HumanBodyBones[] chain, float delay, float radius, bool firstPersonOnly)
        {
            // Builds two cracks per chain. Their jitter is biased by -0.5 and +0.5, giving ranges
            // of [-1.5, 0.5] and [-0.5, 1.5], so the pair tends to lie on opposite sides of the
            // bone.
            for (int w = 0; w < 2; w++)
            {
                int pts = (chain.Length - 1) * PointsPerBone + 1;
                var c = new Crack { Chain = chain, Delay = delay, Radius = radius, Jitter = new float[pts], Points = new Vector3[pts], FirstPersonOnly = firstPersonOnly };
                for (int i = 0; i < pts; i++) c.Jitter[i] = UnityEngine.Random.Range(-1f, 1f) + (w == 0 ? -0.5f : 0.5f);
                c.Glow = Line("glow", Fx.SoftLine, pts);
                c.Core = Line("core", Fx.LineMaterial, pts);
                cracks.Add(c);
            }
        }

        private LineRenderer Line(string name, Material mat, int points)
        {
            var lr = Fx.NewLine(transform, name);
            lr.sharedMaterial = mat; lr.positionCount = points; lr.numCapVertices = 0; lr.alignment = LineAlignment.View;
            return lr;
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;
            // If the pawn is gone, the effect removes itself before any bone lookups.
            if (pawn == null) { Destroy(gameObject); return; }
            // The pawn's height scale, clamped to 0.2–3, scales every size below.
            float s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            Vector3 chest = Bones.Position(pawn, HumanBodyBones.Chest);

            if (!blasted)
            {
                float k = Mathf.Clamp01(t / charge);
                bool fp = Bones.InFirstPerson(pawn);
                UpdateCracks(k, s, fp);
                if (glow != null)
                {
                    glow.transform.position = chest + Vector3.up * 0.1f;
                    // Brightness rises with the square of progress, from 1 to 8; at k = 0.5 it is
                    // 2.75. Each frame has a 15% chance of dropping to 60% for a flicker.
                    glow.intensity = (1f + 7f * k * k) * (UnityEngine.Random.value < 0.15f ? 0.6f : 1f);
                    glow.range = 3f + 5f * k;
                }
                if (pawn.isLocalPlayer) Fx.HoldShake(0.08f + 0.3f * k);
                // The spawn chance per frame is 0.3 + k, so a spark comes every frame once k
                // reaches 0.7.
                if (sparks != null && UnityEngine.Random.value < 0.3f + k)
                {
                    HumanBodyBones b;
                    if (fp) b = ForearmBones[UnityEngine.Random.Range(0, ForearmBones.Length)];
                    else
                    {
                        var limb = Bones.Limbs[UnityEngine.Random.Range(0, Bones.Limbs.Length)];
                        b = limb[UnityEngine.Random.Range(0, limb.Length)];
                    }
                    var pos = Bones.Position(pawn, b);
                    Fx.Emit(sparks, pos, UnityEngine.Random.insideUnitSphere * 1.5f + Vector3.up, UnityEngine.Random.Range(0.03f, 0.07f) * s, UnityEngine.Random.Range(0.2f, 0.45f), UnityEngine.Random.value < 0.5f ? Fx.DeidaraFire : Fx.DeidaraFireCore);
                }
                // The return means the post-blast branch starts on the next frame.
                if (t >= charge) Blast(chest);
                return;
            }

            // HideName acts only while the tag is active, so calling it every 0.25 s switches the
            // tag off again whenever it becomes active during the hidden stage.
            if (!reformed && Time.time >= nextName) { nextName = Time.time + 0.25f; HideName(); }
            if (!reformed && t >= charge + hidden) Reform();
            if (reformed)
            {
                // The cubes converge over 0.5 s. The k*k ease starts them slowly, and their size
                // shrinks from 0.14 to 0.03, times the scale.
                float k = Mathf.Clamp01((t - reformAt) / 0.5f);
                Vector3 c = pawn.transform.position + Vector3.up * 0.9f * s;
                for (int i = 0; i < clay.Count; i++)
                {
                    if (clay[i] == null) continue;
                    clay[i].position = Vector3.Lerp(clayFrom[i], c + UnityEngine.Random.insideUnitSphere * 0.1f, k * k);
                    clay[i].localScale = Vector3.one * Mathf.Lerp(0.14f, 0.03f, k) * s;
                }
                // Once they have converged, the cubes are destroyed, a poof plays for non-local
                // pawns, and the effect ends. With no cubes, this still happens 0.5 s after
                // Reform.
                if (k >= 1f)
                {
                    foreach (var p in clay) if (p != null) Destroy(p.gameObject);
                    clay.Clear();
                    if (!pawn.isLocalPlayer) Fx.Poof(c);
                    Destroy(gameObject);
                }
            }
            // Safety end, 3 s after the reform time, in case the branch above never finishes.
            if (t > charge + hidden + 3f) Destroy(gameObject);
        }

        /// <summary>
        /// Rebuilds every crack's points from the current bone positions, reveals each one
        /// progressively with its delay, and sets its colour and width.
        /// </summary>
        private void UpdateCracks(float k, float s, bool firstPerson)
        {
            var cam = Camera.main;
            // Without a main camera, the lines face a point 3 units above the pawn.
            var viewer = cam != null ? cam.transform.position : pawn.transform.position + Vector3.up * 3f;
            foreach (var c in cracks)
            {
                // The enabled flags are written only when they change.
                bool visible = c.FirstPersonOnly == firstPerson;
                if (c.Glow.enabled != visible) c.Glow.enabled = visible;
                if (c.Core.enabled != visible) c.Core.enabled = visible;
                if (!visible) continue;
                // Progress is scaled by 1.35 so delayed cracks still finish. With delay 0.25 the
                // crack starts at k ≈ 0.185 and is complete at k ≈ 0.926.
                float wave = Mathf.Clamp01(k * 1.35f - c.Delay);
                int n = c.Points.Length;
                // This is the count of points already revealed. With n = 5 and wave = 0.3:
                // ceil(1.2) + 1 = 3.
                int live = Mathf.Clamp(Mathf.CeilToInt(wave * (n - 1)) + 1, 1, n);
                for (int i = 0; i < n; i++)
                {
                    // The clamp keeps the last point on the final segment with f = 1. For a
                    // two-bone chain, i = 4 gives seg 0 and f = 1, which lands exactly on the
                    // second bone.
                    int seg = Mathf.Min(i / PointsPerBone, c.Chain.Length - 2);
                    float f = (i - seg * PointsPerBone) / (float)PointsPerBone;
                    var a = Bones.Position(pawn, c.Chain[seg]);
                    var b = Bones.Position(pawn, c.Chain[seg + 1]);
                    Vector3 on = Vector3.Lerp(a, b, f);
                    // Each direction falls back to a fixed axis when it is too short to normalise.
                    var along = (b - a).sqrMagnitude > 1e-6f ? (b - a).normalized : Vector3.up;
                    var toViewer = (viewer - on).sqrMagnitude > 1e-6f ? (viewer - on).normalized : Vector3.forward;
                    var axis = Vector3.Cross(along, toViewer);
                    axis = axis.sqrMagnitude > 1e-6f ? axis.normalized : Vector3.right;
                    float r = c.Radius * s;
                    // Each point is pushed 1.05 radii toward the viewer so the line sits in front
                    // of the limb. It is then moved sideways along the screen-perpendicular axis
                    // by jitter × 0.55 radii.
                    c.Points[i] = on + toViewer * r * 1.05f + axis * c.Jitter[i] * r * 0.55f;
                }
                // Points not yet revealed collapse onto the last revealed one, so the line appears
                // to grow along the bone.
                for (int i = live; i < n; i++) c.Points[i] = c.Points[live - 1];

                c.Glow.SetPositions(c.Points);
                c.Core.SetPositions(c.Points);
                // A crack stays invisible until its wave starts; f2 adds a 10% chance per frame of
                // dimming to 60%.
                float fade = wave > 0f ? 1f : 0f;
                float f2 = UnityEngine.Random.value < 0.1f ? 0.6f : 1f;
                Fx.SetLine(c.Glow, Fx.DeidaraFire, 0.8f * fade * f2, (0.07f + 0.05f * k) * s);
                Fx.SetLine(c.Core, Fx.DeidaraFireCore, fade * f2, (0.018f + 0.012f * k) * s);
            }
        }

        /// <summary>
        /// Setting blasted switches LateUpdate to the post-blast branch and makes Cancel a no-op.
        /// </summary>
        private void Blast(Vector3 chest)
        {
            blasted = true;
            foreach (var c in cracks)
            {
                if (c.Glow != null) c.Glow.enabled = false;
                if (c.Core != null) c.Core.enabled = false;
            }
            if (glow != null) glow.intensity = 0f;
            Fx.DeidaraBlast(chest, radius, 2, sound, pawn.isLocalPlayer);
            HideName();
        }

        /// <summary>
        /// Never touches the local player's own tag. Exceptions from the view lookup are swallowed
        /// so the effect keeps running.
        /// </summary>
        private void HideName()
        {
            if (pawn == null || pawn.isLocalPlayer) return;
            try
            {
                var n = pawn.View != null ? pawn.View.PlayerNameText : null;
                if (n != null && n.gameObject.activeSelf) { n.gameObject.SetActive(false); nameHidden = true; }
            }
            catch (Exception) { }
        }

        private void ShowName()
        {
            if (!nameHidden) return;
            nameHidden = false;
            try
            {
                if (pawn != null && !pawn.isLocalPlayer && pawn.View != null && pawn.View.PlayerNameText != null)
                    pawn.View.PlayerNameText.gameObject.SetActive(true);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// ShowName runs before the material check so the tag always returns. reformAt anchors the
        /// 0.5 s convergence in LateUpdate.
        /// </summary>
        private void Reform()
        {
            reformed = true;
            reformAt = t;
            ShowName();
            if (Fx.LineMaterial == null) return;
            clayMat = DeidaraLook.Clay(Fx.DeidaraClay, 0.1f);
            float s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            Vector3 c = pawn.transform.position + Vector3.up * 0.9f * s;
            // Places 26 cubes at random points 1.5–3 scaled units from the body centre. No cube
            // starts lower than 0.05 above the pawn's feet.
            for (int i = 0; i < 26; i++)
            {
                var go = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero, Vector3.one * 0.14f * s, UnityEngine.Random.insideUnitSphere * 180f, clayMat);
                var from = c + UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(1.5f, 3f) * s;
                from.y = Mathf.Max(pawn.transform.position.y + 0.05f, from.y);
                go.transform.position = from;
                clay.Add(go.transform);
                clayFrom.Add(from);
            }
        }

        /// <summary>
        /// Runs on every kind of removal, including Cancel, replacement and pawn loss, so the tag
        /// is restored and the entry cleared in all cases.
        /// </summary>
        private void OnDestroy()
        {
            ShowName();
            DeidaraC0Fx cur;
            if (pawn != null && Active.TryGetValue(pawn, out cur) && cur == this) Active.Remove(pawn);
            if (clayMat != null) Destroy(clayMat);
        }
    }
}
