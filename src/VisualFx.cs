/*
 * Three self-running effects: a portal that opens in the ground with bony hands rising round it, a
 * skeleton look applied to a networked pawn, and a burst of bone fragments that fall, land and
 * shrink. Each takes its parameters through Init, advances its own elapsed time in Update and
 * destroys its GameObject when done, and OnDestroy frees the materials it made. The skeleton
 * effect keeps a static map from network id to its live instance so Forget can end it from
 * outside. It finds its pawn through the client's spawned objects and puts the pawn's model and
 * material back when destroyed.
 */
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using YAPYAP;
using static JujutsuWand.DomainHelpers;

namespace JujutsuWand
{
    // ═══════════════════════════════════════════
    // Black flash recast - raise the buried
    // ═══════════════════════════════════════════
    internal class RaisePortalFx : MonoBehaviour
    {
        private Vector3 at;
        private float riseAt;
        private float t;
        private Transform disc;
        private Material discMat;
        private Material boneMat;
        private LineRenderer ring;
        private LineRenderer runes;
        private ParticleSystem mist;
        private Light glow;
        private readonly List<Transform> hands = new List<Transform>();
        private readonly List<float> handPhase = new List<float>();
        private float life;

        public void Init(Vector3 at, float riseAt)
        {
            this.at = at;
            this.riseAt = riseAt;
            // Lasts 2.4 s beyond riseAt, e.g. riseAt 1 gives a life of 3.4 s.
            life = riseAt + 2.4f;
            transform.position = at;

            // opening disc in the pavement
            discMat = Fx.Tinted(new Color(0.05f, 0f, 0.08f, 0f));
            disc = Fx.Part(transform, PrimitiveType.Cylinder,
                Vector3.up * 0.03f, new Vector3(0.01f, 0.01f, 0.01f), Vector3.zero, discMat).transform;

            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            // Fixed at 48 points for Fx.Circle; the rune line's 40 points must match the 40-step
            // loop in Update that fills it.
            ring.positionCount = 48;

            runes = Fx.NewLine(transform, "runes");
            runes.sharedMaterial = Fx.SoftLine;
            runes.loop = true;
            runes.positionCount = 40;

            mist = Fx.NewParticles(transform, "mist", 300, -0.05f);
            var lo = new GameObject("glow");
            lo.transform.SetParent(transform, false);
            lo.transform.localPosition = Vector3.up * 0.4f;
            glow = Fx.AddLight(lo, Fx.ShadowPurple, 5f);

            boneMat = Fx.Solid(Fx.BoneWhite, 0.15f);
            // three forearms around the opening, each ending in a hand
            // of four fingers
            for (var a = 0; a < 3; a++)
            {
                // Three arms at thirds of a turn, each offset by up to a tenth of a turn (36°) at
                // random, placed 0.45 from the centre.
                var ang = (a / 3f + Random.value * 0.1f) * Mathf.PI * 2f;
                var arm = new GameObject("hand").transform;
                arm.SetParent(transform, false);
                arm.localPosition = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * 0.45f;
                // A yaw of 90° minus the angle turns each arm's local forward to (cos ang, 0, sin
                // ang), the direction pointing away from the centre.
                arm.localRotation = Quaternion.Euler(0f, -ang * Mathf.Rad2Deg + 90f, 0f);
                Fx.Bone(arm, new Vector3(0f, -0.6f, 0f), new Vector3(0f, -0.15f, 0f), 0.045f, boneMat);
                Fx.Part(arm, PrimitiveType.Sphere, new Vector3(0f, -0.1f, 0f),
                    new Vector3(0.11f, 0.08f, 0.06f), Vector3.zero, boneMat);
                // four fingers, two joints each
                for (var f = 0; f < 4; f++)
                {
                    // Finger offsets are −0.045, −0.015, 0.015 and 0.045, and the joints spread
                    // them by 1.4 and then 1.5 times toward the tips.
                    var fx = (f - 1.5f) * 0.03f;
                    Fx.Bone(arm, new Vector3(fx, -0.07f, 0f), new Vector3(fx * 1.4f, 0.06f, 0.03f), 0.016f, boneMat);
                    Fx.Bone(arm, new Vector3(fx * 1.4f, 0.06f, 0.03f), new Vector3(fx * 1.5f, 0.11f, 0.07f), 0.014f, boneMat);
                }
                // Starts hidden at zero scale; Update grows it with rise.
                arm.localScale = Vector3.zero;
                hands.Add(arm);
                // A random phase of 0..6 rad keeps the arms from swaying in step.
                handPhase.Add(Random.value * 6f);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= life) { Destroy(gameObject); return; }

            // opens before anyone rises and closes again at the end
            var open = Mathf.Clamp01(t / 0.35f) * Mathf.Clamp01((life - t) / 0.5f);
            var r = 0.85f * open;

            disc.localScale = new Vector3(r * 2f, 0.01f, r * 2f);
            Fx.SetColor(discMat, new Color(0.05f, 0f, 0.08f, 0.92f * open));

            Fx.Circle(ring, at + Vector3.up * 0.05f, Vector3.right, Vector3.forward, r);
            Fx.SetLine(ring, Fx.ShadowPurple, open, 0.12f);

            for (var i = 0; i < 40; i++)
            {
                var a = i / 40f * Mathf.PI * 2f + t * 1.2f;
                // Every third rune point sits at 1.18×r and the rest at 1.08×r, making a jagged
                // band just outside the ring that turns at 1.2 rad/s.
                var rr = r * (i % 3 == 0 ? 1.18f : 1.08f);
                runes.SetPosition(i, at + new Vector3(Mathf.Cos(a) * rr, 0.06f, Mathf.Sin(a) * rr));
            }
            Fx.SetLine(runes, Fx.ShadowGreen, 0.8f * open, 0.05f);

            if (glow != null) glow.intensity = 3f * open;

            if (Random.value < 0.7f)
            {
                var inside = Random.insideUnitCircle * r;
                Fx.Emit(mist, at + new Vector3(inside.x, 0.05f, inside.y), Vector3.up * Random.Range(0.3f, 1f),
                    Random.Range(0.1f, 0.3f), Random.Range(0.6f, 1.1f),
                    Random.value < 0.5f ? new Color(0.35f, 0.08f, 0.55f, 0.75f) : new Color(0f, 0f, 0f, 0.75f));
            }

            // arms come up a beat after the opening and sink back down
            // shortly after the rise
            var rise = Mathf.Clamp01((t - 0.15f) / 0.35f) * (1f - Mathf.Clamp01((t - riseAt - 0.3f) / 0.4f));
            for (var i = 0; i < hands.Count; i++)
            {
                var arm = hands[i];
                arm.localScale = Vector3.one * rise;
                // Only the height moves, from −0.25 to 0.25 as rise goes 0 to 1; x and z keep
                // their Init placement.
                arm.localPosition = new Vector3(arm.localPosition.x, -0.25f + 0.5f * rise, arm.localPosition.z);
                var sway = Mathf.Sin(t * 7f + handPhase[i]) * 20f;
                // Pitch sways ±20° while the outward yaw set in Init is read back and kept.
                arm.localRotation = Quaternion.Euler(sway, arm.localEulerAngles.y, 0f);
            }
        }

        private void OnDestroy()
        {
            // Both materials were created for this instance in Init, so they are freed here along
            // with it.
            if (discMat != null) Destroy(discMat);
            if (boneMat != null) Destroy(boneMat);
        }
    }

    // ═══════════════════════════════════════════
    // Skeleton - a struck pawn rises as bones
    // ═══════════════════════════════════════════
    [DefaultExecutionOrder(10000)]
    internal class SkeletonFx : MonoBehaviour
    {
        /// <summary>
        /// The component runs after scripts with a lower execution order, so the model offset set
        /// in LateUpdate is written after their work for that frame.
        /// </summary>
        private uint id;
        private float duration;
        private float rise;
        private float t;
        private Pawn pawn;
        private Transform model;
        private Vector3 modelStart;
        private bool applied;
        private bool sawPawn;
        private float nextApply;
        private Light eyes;
        private ParticleSystem wisps;
        private Material pale;
        private bool paleApplied;
        /// <summary>
        /// One live instance per pawn id; a later Init for the same id overwrites the entry, and
        /// OnDestroy removes the entry only if it still points to itself, so an older instance
        /// dying does not unregister the newer one.
        /// </summary>
        private static readonly Dictionary<uint, SkeletonFx> Active = new Dictionary<uint, SkeletonFx>();

        public static void Forget(uint id)
        {
            // Does nothing when no live instance is registered for the id.
            if (Active.TryGetValue(id, out var fx) && fx != null) Destroy(fx.gameObject);
        }

        public void Init(uint id, float duration, float rise)
        {
            this.id = id;
            // Duration is clamped to 1..600 s and the object ends 2 s after it; rise has a floor
            // of 0.05 so LateUpdate's t/rise never divides by zero.
            this.duration = Mathf.Clamp(duration, 1f, 600f);
            this.rise = Mathf.Max(0.05f, rise);
            Active[id] = this;
            // Without the line material the wisps are skipped, but the eye light is still added in
            // Apply.
            if (Fx.LineMaterial != null)
            {
                wisps = Fx.NewParticles(transform, "wisps", 200, -0.08f);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t > duration + 2f) { Destroy(gameObject); return; }

            // Looks the pawn up by network id in the client's spawned table each frame until it is
            // found.
            if (pawn == null && NetworkClient.spawned.TryGetValue(id, out var identity) && identity != null)
                pawn = identity.GetComponent<Pawn>();
            if (pawn == null)
            {
                // gone with the round - the first frames it simply may not
                // have synced yet
                if (sawPawn || t > 3f) Destroy(gameObject);
                return;
            }
            sawPawn = true;
            // Apply runs once, on the first frame the pawn is found.
            if (!applied) Apply();

            // re-assert the look every half second
            if (Time.time >= nextApply)
            {
                nextApply = Time.time + 0.5f;
                Dress();
            }

            var head = pawn.View != null ? pawn.View.HeadBone : null;
            // Without a head bone the eyes fall back to 1.6 above the pawn's origin.
            var eyePos = head != null ? head.position + head.forward * 0.08f : pawn.transform.position + Vector3.up * 1.6f;
            if (eyes != null)
            {
                eyes.transform.position = eyePos;
                // Flickers between 0.8 and 1.6.
                eyes.intensity = 1.2f + 0.4f * Mathf.Sin(t * 9f);
            }
            if (wisps != null && Random.value < 0.6f)
            {
                Fx.Emit(wisps, eyePos + Random.insideUnitSphere * 0.05f,
                    Vector3.up * Random.Range(0.3f, 0.8f) + Random.insideUnitSphere * 0.1f,
                    Random.Range(0.03f, 0.07f), Random.Range(0.3f, 0.6f), Fx.ShadowGreen);
            }
        }

        // the model starts below the ground and rises back into place over
        // the rise time, scaled by the pawn's size
        private void LateUpdate()
        {
            // Stops adjusting 0.5 s after the rise, leaving the model at modelStart from then on.
            if (pawn == null || model == null || model.parent == null || t > rise + 0.5f) return;
            var k = Mathf.Clamp01(t / rise);
            var eased = 1f - (1f - k) * (1f - k);
            // The depth scales with pawn height, with a floor of 0.2: at scale 1 it starts at 1.9
            // below, and at k 0.5 the ease-out gives 0.75, so the depth is 0.475.
            var depth = 1.9f * Mathf.Max(0.2f, pawn.transform.lossyScale.y) * (1f - eased);
            // Converting into the parent's space keeps the drop straight down in world units even
            // when the parent is rotated or scaled, and since it is set from modelStart each frame
            // it does not accumulate.
            model.localPosition = modelStart + model.parent.InverseTransformVector(Vector3.down * depth);
        }

        private void Apply()
        {
            applied = true;
            try
            {
                // Only a model separate from the pawn root is moved, since moving the root would
                // move the pawn itself.
                if (pawn.View != null && pawn.View.AnimatorTransform != null && pawn.View.AnimatorTransform != pawn.transform)
                {
                    model = pawn.View.AnimatorTransform;
                    modelStart = model.localPosition;
                }
            }
            catch (System.Exception) { model = null; }
            var lo = new GameObject("eyes");
            lo.transform.SetParent(transform, false);
            eyes = Fx.AddLight(lo, Fx.ShadowGreen, 2.5f);
            Dress();
        }

        // reapplied every half second rather than every frame
        private void Dress()
        {
            try
            {
                // The skeleton visual comes first; the pale override is made only when this call
                // throws.
                pawn.PawnMaterial.SetPawnSkeletonVisual(true);
            }
            catch (System.Exception)
            {
                // without the skeleton visual, fall back to a pale override
                if (!paleApplied && pawn.PawnMaterial != null)
                {
                    try
                    {
                        // paleApplied stops later Dress calls from creating and applying another
                        // override once one is in place.
                        pale = Fx.Solid(Fx.BoneWhite, 0.1f);
                        pawn.PawnMaterial.SetOverrideMaterial(pale);
                        paleApplied = true;
                    }
                    catch (System.Exception) { }
                }
            }
            // hide the name tag and the follower light
            try
            {
                TMP_Text nameText = pawn.View != null ? pawn.View.PlayerNameText : null;
                // Each object is switched off only while active, so the half-second Dress calls
                // re-hide anything turned back on.
                if (nameText != null && nameText.gameObject.activeSelf) nameText.gameObject.SetActive(false);
                var follower = pawn.GetComponent<PawnAIFollower>();
                if (follower != null && follower.followLight != null && follower.followLight.gameObject.activeSelf)
                    follower.followLight.gameObject.SetActive(false);
            }
            catch (System.Exception) { }
        }

        private void OnDestroy()
        {
            if (Active.TryGetValue(id, out var fx) && fx == this) Active.Remove(id);
            // put the model back and undo the pale override
            try
            {
                // Restores the model's stored position and removes the override before the
                // material itself is freed below.
                if (model != null) model.localPosition = modelStart;
                if (paleApplied && pawn != null && pawn.PawnMaterial != null) pawn.PawnMaterial.RevertOverrideMaterial(pale);
            }
            catch (System.Exception) { }
            if (pale != null) Destroy(pale);
        }
    }

    // ═══════════════════════════════════════════
    // Black flash crumble - fragments that fall and shrink
    // ═══════════════════════════════════════════
    internal class CrumbleFx : MonoBehaviour
    {
        private readonly List<Piece> pieces = new List<Piece>();
        private Material bone;
        private float groundY;
        private float t;

        private class Piece
        {
            public Transform T;
            public Vector3 V;
            public Vector3 Spin;
            public bool Landed;
        }

        public void Init(Vector3 at)
        {
            transform.position = at;
            // The ground is sampled from half a unit above the impact point; fragments land at
            // 0.04 above it.
            groundY = Combat.GroundBelow(at + Vector3.up * 0.5f).y;
            bone = Fx.Solid(Fx.BoneWhite, 0.1f);
            for (var i = 0; i < 14; i++)
            {
                // The first piece is a skull-sized sphere and the other 13 are randomly turned
                // cylinders.
                var p = i == 0
                    ? Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.2f, 0.22f, 0.24f), Vector3.zero, bone)
                    : Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero,
                        new Vector3(0.05f, Random.Range(0.1f, 0.22f), 0.05f), Random.insideUnitSphere * 180f, bone);
                p.transform.position = at + Vector3.up * Random.Range(0.3f, 1.6f) + Random.insideUnitSphere * 0.2f;
                pieces.Add(new Piece
                {
                    T = p.transform,
                    V = Random.insideUnitSphere * 2.5f + Vector3.up * Random.Range(1f, 3f),
                    Spin = Random.insideUnitSphere * 600f
                });
            }
            var dust = Fx.NewParticles(transform, "dust", 120, -0.03f);
            for (var i = 0; i < 40; i++)
            {
                Fx.Emit(dust, at + Vector3.up * Random.Range(0.1f, 1.6f), Random.insideUnitSphere * 1.2f,
                    Random.Range(0.3f, 0.7f), Random.Range(0.6f, 1.2f),
                    Random.value < 0.6f ? new Color(0.75f, 0.72f, 0.65f, 0.5f) : new Color(0.35f, 0.1f, 0.5f, 0.5f));
            }
            Fx.Shake(at, 8f, 0.12f);
        }

        private void Update()
        {
            var dt = Time.deltaTime;
            t += dt;
            // Lasts 2.6 s in all, the last 0.6 s of it spent shrinking.
            if (t >= 2.6f) { Destroy(gameObject); return; }
            var shrink = 1f - Mathf.Clamp01((t - 2f) / 0.6f);
            foreach (var p in pieces)
            {
                if (p.T == null) continue;
                if (!p.Landed)
                {
                    // Gravity of 14 units/s² is applied by hand; these parts are moved directly
                    // rather than by physics.
                    p.V += Vector3.down * 14f * dt;
                    var np = p.T.position + p.V * dt;
                    // Landing requires a downward velocity, so a piece still rising is not pinned;
                    // once landed it stops moving and spinning.
                    if (np.y <= groundY + 0.04f && p.V.y < 0f)
                    {
                        np.y = groundY + 0.04f;
                        p.Landed = true;
                    }
                    p.T.position = np;
                    p.T.Rotate(p.Spin * dt, Space.World);
                }
                // Each frame multiplies the scale by 1−dt/0.6, never by less than 0.01: at 60 fps
                // about 36 frames of ×0.972 leave roughly 0.36 of the size when the object is
                // destroyed.
                if (shrink < 1f) p.T.localScale *= Mathf.Max(0.01f, 1f - dt / 0.6f);
            }
        }

        private void OnDestroy()
        {
            // Every fragment shares this one material, made in Init.
            if (bone != null) Destroy(bone);
        }
    }
}
