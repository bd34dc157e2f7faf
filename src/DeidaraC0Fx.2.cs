/*
 * Plays a timed charge, blast and reform sequence on one pawn, driven each frame by the elapsed
 * time t. Begin replaces any running effect for that pawn through the static Active map, and
 * OnDestroy removes the entry only when it still points to the same instance. Before charge
 * seconds have passed, LateUpdate grows the cracks, light, camera shake and sparks. At t >= charge
 * it calls Blast once. From then on a remote pawn's name is kept hidden until Reform, which runs
 * after hidden more seconds and pulls 26 clay cubes onto the pawn over 0.5 s before the object
 * destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Deidara's C0: glowing cracks open along the caster's limbs and brighten with the charge until the
    // body blows outward. After the hidden time, clay slabs fly back together where the caster stands.
    // Destroying this object before the blast cancels the wind-up with no blast.
    internal class DeidaraC0Fx : MonoBehaviour
    {
        /// <summary>
        /// One live effect per pawn. Begin overwrites the entry, and OnDestroy removes it only if
        /// it still maps to the instance being destroyed.
        /// </summary>
        private static readonly Dictionary<Pawn, DeidaraC0Fx> Active = new Dictionary<Pawn, DeidaraC0Fx>();

        /// <summary>
        /// Two-bone chains that get cracks shown only in first person. ForearmBones below is the
        /// same four bones as a flat list for picking spark origins.
        /// </summary>
        private static readonly HumanBodyBones[][] Forearms =
        {
            new[] { HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand },
            new[] { HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand }
        };
        private static readonly HumanBodyBones[] ForearmBones =
        {
            HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand,
            HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand
        };

        /// <summary>
        /// Each bone-to-bone segment is split into 4 steps, so a chain of c bones gives (c-1)*4+1
        /// points; a two-bone forearm chain gives 5.
        /// </summary>
        private const int PointsPerBone = 4;

        /// <summary>
        /// One crack band. Delay is subtracted from the scaled charge, Radius is the unscaled
        /// offset from the bone, and Jitter holds a fixed sideways amount per point. Glow and Core
        /// both draw the shared Points buffer.
        /// </summary>
        private class Crack
        {
            public HumanBodyBones[] Chain;
            public float Delay;
            public float Radius;
            public float[] Jitter;
            public LineRenderer Glow;
            public LineRenderer Core;
            public Vector3[] Points;
            public bool FirstPersonOnly;
        }

        private YAPYAP.Pawn pawn;
        private float charge;
        private float hidden;
        private float radius;
        private FMODUnity.EventReference sound;
        private float t;
        private bool blasted;
        private bool reformed;
        /// <summary>
        /// Stays -1 until Reform stores the t at which the slabs start flying in.
        /// </summary>
        private float reformAt = -1f;
        private readonly List<Crack> cracks = new List<Crack>();
        private Light glow;
        private ParticleSystem sparks;
        private Material clayMat;
        private readonly List<Transform> clay = new List<Transform>();
        /// <summary>
        /// Start positions of the slabs, kept parallel to clay by index.
        /// </summary>
        private readonly List<Vector3> clayFrom = new List<Vector3>();
        /// <summary>
        /// Set only when this effect turned the name text off, so ShowName reactivates only what it
        /// hid.
        /// </summary>
        private bool nameHidden;
        /// <summary>
        /// Time.time before which HideName is not repeated, which throttles it to every 0.25 s.
        /// </summary>
        private float nextName;

        public static void Begin(YAPYAP.Pawn pawn, float charge, float hidden, float radius, FMODUnity.EventReference sound)
        {
            // Object.Destroy takes effect later, so the old effect's OnDestroy runs after
            // Active[pawn] already holds the new one and leaves that entry alone.
            if (Active.TryGetValue(pawn, out var old) && old != null) Object.Destroy(old.gameObject);
            var fx = new GameObject("MOD_C0").AddComponent<DeidaraC0Fx>();
            fx.Init(pawn, charge, hidden, radius, sound);
            Active[pawn] = fx;
        }

        /// <summary>
        /// Only an effect that has not blasted yet can be cancelled; once blasted it runs on to
        /// reform. A null pawn or a missing entry does nothing.
        /// </summary>
        public static void Cancel(YAPYAP.Pawn pawn)
        {
            if (pawn != null && Active.TryGetValue(pawn, out var fx) && fx != null && !fx.blasted)
                Object.Destroy(fx.gameObject);
        }

        private void Init(YAPYAP.Pawn pawn, float charge, float hidden, float radius,
            FMODUnity.EventReference sound)
        {
            this.pawn = pawn;
            // The floors keep t / charge finite and make reform come at least 0.1 s after the
            // blast.
            this.charge = Mathf.Max(0.2f, charge);
            this.hidden = Mathf.Max(0.1f, hidden);
            this.radius = radius;
            this.sound = sound;
            // With no line material there are no cracks or sparks: cracks stays empty and sparks
            // stays null, so LateUpdate skips both. The light is still made.
            if (Fx.LineMaterial != null)
            {
                // Limb 0 opens first (delay 0, offset 0.15), limbs 1 and 2 follow at delay 0.12
                // and offset 0.06, and every later limb uses delay 0.25 and offset 0.08.
                for (var i = 0; i < Bones.Limbs.Length; i++)
                    AddCracks(Bones.Limbs[i], i == 0 ? 0f : i <= 2 ? 0.12f : 0.25f, i == 0 ? 0.15f : i <= 2 ? 0.06f : 0.08f, false);
                foreach (var chain in Forearms)
                    AddCracks(chain, 0.1f, 0.05f, true);
                sparks = Fx.NewParticles(transform, "sparks", 300, 0.4f);
            }
            var lightGo = new GameObject("glow");
            lightGo.transform.SetParent(transform, false);
            glow = Fx.AddLight(lightGo, Fx.DeidaraFire, 6f);
        }

        // Two crack bands per chain, each with its own frozen jitter pattern.
        private void AddCracks(HumanBodyBones[] chain, float delay, float radius, bool firstPersonOnly)
        {
            for (var band = 0; band < 2; band++)
            {
                // Point count from the chain length, for example (2-1)*4+1 = 5 for a forearm
                // chain.
                var n = (chain.Length - 1) * PointsPerBone + 1;
                var c = new Crack { Chain = chain, Delay = delay, Radius = radius, Jitter = new float[n],
                    Points = new Vector3[n], FirstPersonOnly = firstPersonOnly };
                for (var i = 0; i < n; i++)
                    c.Jitter[i] = Random.Range(-1f, 1f) + (band == 0 ? -0.5f : 0.5f);   // bias to either side
                c.Glow = Line("glow", Fx.SoftLine, n);
                c.Core = Line("core", Fx.LineMaterial, n);
                cracks.Add(c);
            }
        }

        private LineRenderer Line(string name, Material mat, int points)
        {
            var l = Fx.NewLine(transform, name);
            l.sharedMaterial = mat;
            l.positionCount = points;
            l.numCapVertices = 0;
            l.alignment = LineAlignment.View;
            return l;
        }

        /// <summary>
        /// Runs after animation has posed the bones this frame, so the bone positions read here
        /// match the drawn body.
        /// </summary>
        private void LateUpdate()
        {
            var dt = Time.deltaTime;
            t += dt;
            if (pawn == null) { Object.Destroy(gameObject); return; }
            // Clamped height scale (0.2..3) that multiplies every offset, width, spark size and
            // slab size.
            var s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            var chest = Bones.Position(pawn, HumanBodyBones.Chest);

            if (!blasted)
            {
                var k = Mathf.Clamp01(t / charge);                  // 0..1 through the charge
                var firstPerson = Bones.InFirstPerson(pawn);
                UpdateCracks(k, s, firstPerson);
                if (glow != null)
                {
                    glow.transform.position = chest + Vector3.up * 0.1f;
                    // Intensity rises from 1 at k=0 to 8 at k=1, and about 15% of frames drop to
                    // 60% for a flicker. Range grows from 3 to 8.
                    glow.intensity = (1f + 7f * k * k) * (Random.value < 0.15f ? 0.6f : 1f);
                    glow.range = 3f + 5f * k;
                }
                if (pawn.isLocalPlayer)
                    Fx.HoldShake(0.08f + 0.3f * k);                 // a shudder building with the charge
                // Spark chance per frame is 0.3+k, so from k >= 0.7 a spark comes out every frame.
                if (sparks != null && Random.value < 0.3f + k)
                {
                    HumanBodyBones bone;                            // in first person, sparks come from the forearms
                    if (firstPerson)
                    {
                        bone = ForearmBones[Random.Range(0, ForearmBones.Length)];
                    }
                    else
                    {
                        var limb = Bones.Limbs[Random.Range(0, Bones.Limbs.Length)];
                        bone = limb[Random.Range(0, limb.Length)];
                    }
                    var at = Bones.Position(pawn, bone);
                    Fx.Emit(sparks, at, Random.insideUnitSphere * 1.5f + Vector3.up, Random.Range(0.03f, 0.07f) * s,
                        Random.Range(0.2f, 0.45f), Random.value < 0.5f ? Fx.DeidaraFire : Fx.DeidaraFireCore);
                }
                // The blast fires on the frame the charge completes, and the return makes the
                // blasted branch start on the next frame.
                if (t >= charge) Blast(chest);
                return;
            }
            {
                // Blasted: keep the name hidden through the hidden time, then reform from flying clay slabs.
                if (!reformed && Time.time >= nextName) { nextName = Time.time + 0.25f; HideName(); }
                if (!reformed && t >= charge + hidden) Reform();
                if (reformed)
                {
                    // rk runs 0..1 over 0.5 s after reform. The rk*rk ease makes slabs start
                    // slowly and snap in, while they shrink from 0.14 to 0.03 scaled units.
                    var rk = Mathf.Clamp01((t - reformAt) / 0.5f);
                    var target = pawn.transform.position + Vector3.up * 0.9f * s;
                    for (var i = 0; i < clay.Count; i++)
                    {
                        if (clay[i] == null) continue;
                        // The target gets a fresh 0.1-unit offset each frame, so the slabs quiver
                        // as they converge.
                        clay[i].position = Vector3.Lerp(clayFrom[i], target + Random.insideUnitSphere * 0.1f, rk * rk);
                        clay[i].localScale = Vector3.one * Mathf.Lerp(0.14f, 0.03f, rk) * s;
                    }
                    // Once the slabs arrive they are destroyed, remote pawns get a poof at the
                    // target, and the effect ends.
                    if (rk >= 1f)
                    {
                        foreach (var p in clay) if (p != null) Object.Destroy(p.gameObject);
                        clay.Clear();
                        if (!pawn.isLocalPlayer) Fx.Poof(target, default);
                        Object.Destroy(gameObject);
                    }
                }
                // Hard end 3 s past the reform time. The reform itself normally finishes 0.5 s
                // after it starts.
                if (t > charge + hidden + 3f) Object.Destroy(gameObject);   // failsafe
            }
        }

        // Crack geometry each frame: points along each bone chain, pushed toward the camera and jittered
        // sideways, revealed progressively as the charge grows.
        private void UpdateCracks(float k, float s, bool firstPerson)
        {
            // Cracks are pushed toward the main camera, or toward a point 3 units above the pawn
            // when there is none.
            var cam = Camera.main;
            var toward = cam != null ? cam.transform.position
                                     : pawn.transform.position + Vector3.up * 3f;
            foreach (var c in cracks)
            {
                // Limb bands show in third person and forearm bands in first person. The renderers
                // are toggled only when their state changes.
                var show = c.FirstPersonOnly == firstPerson;
                if (c.Glow.enabled != show) c.Glow.enabled = show;
                if (c.Core.enabled != show) c.Core.enabled = show;
                if (!show) continue;
                // With delay 0.25, a band starts at k of about 0.185 and is fully grown at about
                // 0.926. With delay 0 it is full at about 0.74.
                var grown = Mathf.Clamp01(k * 1.35f - c.Delay);   // stagger by the chain's delay
                var last = c.Points.Length - 1;
                // Example for a 5-point band: last=4 and grown=0.5 give ceil(2)+1 = 3 drawn
                // points. The clamp keeps at least one point.
                var drawn = Mathf.Clamp(Mathf.CeilToInt(grown * last) + 1, 1, c.Points.Length);
                for (var i = 0; i < c.Points.Length; i++)
                {
                    // The Min puts the final point on the last segment. For 5 points on a two-bone
                    // chain, i=4 gives bone 0 and f=1, which lands exactly on the end bone.
                    var bone = Mathf.Min(i / PointsPerBone, c.Chain.Length - 2);
                    var f = (i - bone * PointsPerBone) / (float)PointsPerBone;
                    var a = Bones.Position(pawn, c.Chain[bone]);
                    var b = Bones.Position(pawn, c.Chain[bone + 1]);
                    var p = Vector3.Lerp(a, b, f);
                    // The fallback directions avoid normalizing a zero vector when bones or the
                    // camera coincide with the point.
                    var along = (b - a).sqrMagnitude > 1e-6f ? (b - a).normalized : Vector3.up;
                    var outward = (toward - p).sqrMagnitude > 1e-6f ? (toward - p).normalized : Vector3.forward;
                    var ripple = Vector3.Cross(along, outward);
                    ripple = ripple.sqrMagnitude > 1e-6f ? ripple.normalized : Vector3.right;
                    var r2 = c.Radius * s;
                    // The 1.05*radius push toward the viewer keeps the line in front of the body
                    // surface, and the jitter moves it sideways by up to 0.55*radius per unit of
                    // jitter.
                    c.Points[i] = p + outward * r2 * 1.05f + ripple * c.Jitter[i] * r2 * 0.55f;
                }
                // Undrawn points collapse onto the last drawn one, so the line shows only its
                // grown part without changing positionCount.
                for (var i = drawn; i < c.Points.Length; i++) c.Points[i] = c.Points[drawn - 1];
                c.Glow.SetPositions(c.Points);
                c.Core.SetPositions(c.Points);
                // Before its delay has passed (grown is 0) a band is fully transparent. After that
                // only the blink dims it.
                var openness = grown > 0f ? 1f : 0f;
                var pulse = Random.value < 0.1f ? 0.6f : 1f;    // the blink
                Fx.SetLine(c.Glow, Fx.DeidaraFire, 0.8f * openness * pulse, (0.07f + 0.05f * k) * s);
                Fx.SetLine(c.Core, Fx.DeidaraFireCore, openness * pulse, (0.018f + 0.012f * k) * s);
            }
        }

        // The blast: hide the cracks and the glow, play the explosion and hide the caster's name.
        private void Blast(Vector3 chest)
        {
            // Setting blasted first makes Cancel stop working and switches LateUpdate to the
            // reform branch. The lines must be disabled here because UpdateCracks is no longer
            // called.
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

        // Hide the name above other players' pawns while they are blasted.
        private void HideName()
        {
            // The local player's own name is never touched. Any exception while reaching the text
            // is swallowed.
            if (pawn == null || pawn.isLocalPlayer) return;
            try
            {
                var tmp = pawn.View != null ? pawn.View.PlayerNameText : null;
                if (tmp != null && tmp.gameObject.activeSelf) { tmp.gameObject.SetActive(false); nameHidden = true; }
            }
            catch (System.Exception) { }
        }

        private void ShowName()
        {
            // The guard makes ShowName safe to call twice, since both Reform and OnDestroy call
            // it.
            if (!nameHidden) return;
            nameHidden = false;
            try
            {
                if (pawn != null && !pawn.isLocalPlayer && pawn.View != null && pawn.View.PlayerNameText != null)
                    pawn.View.PlayerNameText.gameObject.SetActive(true);
            }
            catch (System.Exception) { }
        }

        // Reforming: show the name again and scatter clay slabs around the caster that fly back together.
        private void Reform()
        {
            reformed = true;
            reformAt = t;
            ShowName();
            // Without the line material no slabs are made. The reform still proceeds with an empty
            // clay list and ends 0.5 s later.
            if (Fx.LineMaterial == null) return;
            clayMat = DeidaraLook.Clay(Fx.DeidaraClay, 0.1f);
            var scale = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            var chest = pawn.transform.position + Vector3.up * 0.9f * scale;
            for (var i = 0; i < 26; i++)
            {
                var p = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero, Vector3.one * 0.14f * scale,
                    Random.insideUnitSphere * 180f, clayMat);
                // Each slab starts 1.5–3 scaled units from the chest in a random direction, and
                // its height is floored at 0.05 above the pawn's feet.
                var from = chest + Random.onUnitSphere * Random.Range(1.5f, 3f) * scale;
                from.y = Mathf.Max(pawn.transform.position.y + 0.05f, from.y);
                p.transform.position = from;
                clay.Add(p.transform);
                clayFrom.Add(from);
            }
        }

        /// <summary>
        /// Runs on every ending (cancel, replacement, finish or failsafe), so a hidden name is
        /// always restored and the clay material instance is released.
        /// </summary>
        private void OnDestroy()
        {
            ShowName();
            // The identity check keeps a replaced effect from removing its successor's entry.
            if (pawn != null && Active.TryGetValue(pawn, out var f) && f == this) Active.Remove(pawn);
            if (clayMat != null) Object.Destroy(clayMat);
        }

    }
}
