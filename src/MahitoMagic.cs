using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
    // Mahito's transfiguration on one pawn. It adds flesh growths on the pawn's
    // bones and lays a flesh skin over its material. It eases the model up from
    // small and hides the name tag and the follow light. All of it is undone
    // when the effect is destroyed.
    internal class MahitoBruteFx : MonoBehaviour
    {
        // Idempotent: a pawn re-stood into the light restarts its growing rather
        // than stacking a second set.
        private static readonly Dictionary<uint, MahitoBruteFx> Active =
            new Dictionary<uint, MahitoBruteFx>();

        private readonly List<GameObject> growths = new List<GameObject>();
        private uint id;
        private float duration;
        private float rise;
        private float t;
        private int seed;
        private Pawn pawn;
        private bool applied;
        private bool sawPawn;
        private float nextApply;

        // The body, eased in. Only the model (the animator transform) is scaled.
        // It rises from small to its height over the rise, with a little
        // breathing. Its scale is given back in OnDestroy.
        private Transform model;
        private Vector3 modelScale;
        private bool growing;
        private float growStart;
        private float growLen;

        // The flesh override on the pawn's material, reverted in OnDestroy.
        private Material skin;
        private bool skinApplied;

        public static void Forget(uint id)
        {
            if (Active.TryGetValue(id, out var fx) && fx != null) Destroy(fx.gameObject);
        }

        public void Init(uint id, float duration, float rise, int seed)
        {
            this.id = id;
            // Duration is held to 1 to 600 seconds. The rise is held to at least 0.05, so the grow
            // length worked out from it is never zero.
            this.duration = Mathf.Clamp(duration, 1f, 600f);
            this.rise = Mathf.Max(0.05f, rise);
            this.seed = seed;
            // One growth per pawn: a newer one replaces the old.
            if (Active.TryGetValue(id, out var old) && old != null) Destroy(old.gameObject);
            Active[id] = this;
            // These are removed in OnDestroy. A destroyed effect still on these events would go on
            // being called.
            RoundEvents.Started += Gone;
            RoundEvents.Ended += Gone;
        }

        // Growths don't outlive the round.
        private void Gone()
        {
            // This is Unity's destroyed-object check, since a round event can fire after the
            // object is already gone.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The effect removes itself two seconds after its duration. For example, a duration of
            // 10 ends once t passes 12.
            if (t > duration + 2f) { Destroy(gameObject); return; }

            // The pawn is looked up by network id on each frame until it has spawned on this
            // client.
            if (pawn == null && NetworkClient.spawned.TryGetValue(id, out var ni) && ni != null)
                pawn = ni.GetComponent<Pawn>();
            // The effect ends if the pawn never turns up within three seconds, or if it was seen
            // and then went away.
            if (pawn == null)
            {
                if (sawPawn || t > 3f) Destroy(gameObject); // gone while it grew
                return;
            }
            sawPawn = true;

            if (!applied) Apply();
            // Dress is repeated every half second. It turns the name tag and light off again if
            // they come back on, and puts the skin on as soon as the material exists.
            if (Time.time >= nextApply) { nextApply = Time.time + 0.5f; Dress(); }
        }

        // The rise, written in LateUpdate so it comes after the animation and
        // before rendering.
        private void LateUpdate()
        {
            if (!growing || pawn == null || model == null) return;
            // p runs from 0 to 1 over growLen, and q is a cubic ease-out. For example, p = 0.5
            // gives q = 0.875.
            float p = Mathf.Clamp01((t - growStart) / growLen);
            // At the end the exact stored scale is written back, so the ease and the breath leave
            // no leftover error.
            if (p >= 1f) { model.localScale = modelScale; growing = false; return; }
            float q = 1f - (1f - p) * (1f - p) * (1f - p);
            // The breathing and the rise multiply, so the breath swells about
            // whatever size the body has reached.
            float breath = 1f + Mathf.Sin(t * 30f) * 0.06f * (1f - p);
            // Scale never goes below 15%, which is also the size Apply starts the model at. The
            // breath falls from ±6% to nothing as p reaches 1.
            model.localScale = modelScale * Mathf.Max(0.15f, q) * breath;
        }

        private void Apply()
        {
            applied = true;
            if (Fx.LineMaterial != null)
            {
                // A failure in Grow is logged and does not stop the scaling and the skin below.
                try { Grow(); }
                catch (Exception e) { Plugin.Log.LogWarning("Transfigured Humans: couldn't add the growths (" + e.Message + ")."); }
            }
            // Only a separate animator transform is scaled. A pawn whose view
            // has no separate model is left standing as it is.
            try
            {
                // If reading the view throws, model is cleared, so neither LateUpdate nor
                // OnDestroy touches the scale.
                if (pawn.View != null && pawn.View.AnimatorTransform != null
                    && pawn.View.AnimatorTransform != pawn.transform)
                {
                    model = pawn.View.AnimatorTransform;
                    // This is the scale given back at the end of the rise and in OnDestroy.
                    modelScale = model.localScale;
                    // A pawn found late grows over what is left of the rise, but never in less
                    // than 0.3 s. For example, rise 2 at t 1.5 gives growLen 0.5.
                    if (t < rise)
                    {
                        growing = true; growStart = t; growLen = Mathf.Max(0.3f, rise - t);
                        model.localScale = modelScale * 0.15f;
                    }
                }
            }
            catch (Exception) { model = null; }
            Dress();
        }

        // Two lumps on one forearm and two on that hand. A lump and a stitch
        // go on the chest, and three dark sockets on the head.
        private void Grow()
        {
            // The draws are seeded, so the same seed always picks the same colour, side and tints.
            var rng = new System.Random(seed);
            Color skinC = Fx.MahitoFlesh[rng.Next(Fx.MahitoFlesh.Length)];

            // Two tints of the flesh colour, plus a dark and a stitch material.
            Material m1 = Fx.MahitoMat(Color.Lerp(skinC, Fx.MahitoFlesh[2], 0.35f), 0.05f);
            Material m2 = Fx.MahitoMat(Color.Lerp(skinC, Fx.MahitoFlesh[4], 0.4f), 0.05f);
            Material v = Fx.MahitoMat(new Color(0.04f, 0.03f, 0.05f, 1f), 0f);
            Material stitch = Fx.MahitoMat(Fx.MahitoStitch, 0f);
            bool left = rng.Next(2) == 0;

            Transform upper1 = Bones.Get(pawn, left ? HumanBodyBones.LeftLowerArm : HumanBodyBones.RightLowerArm);
            Transform upper2 = Bones.Get(pawn, left ? HumanBodyBones.LeftHand : HumanBodyBones.RightHand);
            if (upper1 != null) { Add(upper1, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.22f, 0.22f, 0.22f), m1); Add(upper1, PrimitiveType.Sphere, Vector3.up * 0.05f, new Vector3(0.16f, 0.19f, 0.16f), m2); }
            if (upper2 != null) { Add(upper2, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.30f, 0.26f, 0.30f), m1); Add(upper2, PrimitiveType.Sphere, new Vector3(0.08f, 0.06f, 0f), Vector3.one * 0.15f, m2); }

            // On a rig without a chest bone, the spine is used instead.
            Transform ribs = Bones.Get(pawn, HumanBodyBones.Chest) ?? Bones.Get(pawn, HumanBodyBones.Spine);
            if (ribs != null)
            {
                var tongue = Add(ribs, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.42f, 0.36f, 0.32f), m2);
                // This is set in world space after parenting. It sits 0.16 behind the bone, scaled
                // by the pawn's height scale, and 0.08 up.
                if (tongue != null) tongue.transform.position = ribs.position - pawn.transform.forward * 0.16f * pawn.transform.lossyScale.y + Vector3.up * 0.08f;
                var thread = Add(ribs, PrimitiveType.Cube, Vector3.zero, new Vector3(0.26f, 0.015f, 0.015f), stitch);
                // The stitch sits 0.13 in front of the chest, rolled 25° about the pawn's forward
                // axis.
                if (thread != null) { thread.transform.position = ribs.position + pawn.transform.forward * 0.13f * pawn.transform.lossyScale.y; thread.transform.rotation = pawn.transform.rotation * Quaternion.Euler(0f, 0f, 25f); }
            }

            Transform head = Bones.Get(pawn, HumanBodyBones.Head);
            if (head != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    var s = Add(head, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.045f, v);
                    if (s == null) continue;
                    // x is -0.07, 0 and 0.07. With the 0.09 shift the sockets sit 0.02, 0.09 and
                    // 0.16 to the right, at heights 0.10, 0.13 and 0.16.
                    float x = (i - 1) * 0.07f;
                    s.transform.position = head.position + pawn.transform.right * (x + 0.09f) * pawn.transform.lossyScale.y
                        + Vector3.up * (0.10f + 0.03f * i) * pawn.transform.lossyScale.y
                        + pawn.transform.forward * 0.08f * pawn.transform.lossyScale.y;
                }
            }
        }

        // A growth is a child of its bone, so it turns with the body. It is
        // sized against the bone's lossyScale, and the pawn's own scale
        // multiplies in.
        private GameObject Add(Transform bone, PrimitiveType type, Vector3 localPos,
                               Vector3 worldSize, Material mat)
        {
            var go = Fx.Part(bone, type, localPos, Vector3.one, Vector3.zero, mat);
            go.name = "MOD_MahitoGrowth";
            Vector3 ls = bone.lossyScale;
            // Dividing by the bone's lossyScale makes worldSize a world size. For example, 0.22 on
            // a bone with lossy scale 0.01 gives a local scale of 22. Abs and the 0.001 floor stop
            // a mirrored or zero bone scale from flipping the growth or dividing by zero.
            go.transform.localScale = new Vector3(
                worldSize.x / Mathf.Max(0.001f, Mathf.Abs(ls.x)),
                worldSize.y / Mathf.Max(0.001f, Mathf.Abs(ls.y)),
                worldSize.z / Mathf.Max(0.001f, Mathf.Abs(ls.z))) * Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 3f);
            // A flesh clot has no shadow; left on, the slightly-scaled shells
            // fringe the pawn's own ground shadow.
            foreach (var rend in go.GetComponentsInChildren<Renderer>())
                rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // Every growth is listed here so OnDestroy can take it off its bone.
            growths.Add(go);
            return go;
        }

        // Puts the flesh skin on once the pawn's material is there, and keeps
        // the name tag and the follow light switched off.
        private void Dress()
        {
            try
            {
                // The skin goes on once only, on the first call where PawnMaterial exists.
                if (!skinApplied && pawn.PawnMaterial != null)
                {
                    // Seeding with seed + 7 keeps this colour draw apart from the growth colour
                    // drawn from seed in Grow.
                    var rng = new System.Random(seed + 7);
                    skin = Fx.Solid(Fx.MahitoFlesh[rng.Next(Fx.MahitoFlesh.Length)], 0.08f, false);
                    pawn.PawnMaterial.SetOverrideMaterial(skin);
                    skinApplied = true;
                }
            }
            catch (Exception) { }

            try
            {
                var name = pawn.View != null ? pawn.View.PlayerNameText : null;
                if (name != null && name.gameObject.activeSelf) name.gameObject.SetActive(false);
                var follower = pawn.GetComponent<PawnAIFollower>();
                if (follower != null && follower.followLight != null && follower.followLight.gameObject.activeSelf)
                    follower.followLight.gameObject.SetActive(false);
            }
            catch (Exception) { }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Gone;
            RoundEvents.Ended -= Gone;
            // The entry is removed only if it still points here. A newer effect for the same pawn
            // may already hold the id.
            if (Active.TryGetValue(id, out var cur) && cur == this) Active.Remove(id);
            foreach (var g in growths) if (g != null) Destroy(g);
            growths.Clear();
            try
            {
                // Scale and override are given back before the skin material is destroyed below.
                if (model != null) model.localScale = modelScale;
                if (skinApplied && pawn != null && pawn.PawnMaterial != null)
                    pawn.PawnMaterial.RevertOverrideMaterial(skin);
            }
            catch (Exception) { }
            if (skin != null) Destroy(skin);
        }
    }


    // A stand of flesh lumps and arms that swell up out of the floor along a
    // line. They hold there and then sink back into the floor.
    internal class MahitoIsomerFx : MonoBehaviour
    {
        /// <summary>
        /// Timeline: growth ends at 0.3 s, sinking starts at 1.2 s, and the stand is gone at 1.8 s.
        /// </summary>
        private const float Hold = 0.9f;
        private const float Sink = 0.6f;

        private readonly List<Lump> lumps = new List<Lump>();
        private float t;
        private float grownAt;
        private Vector3 start;
        private Vector3 fwd;
        private float length;
        private EventReference impact;
        private bool hitPlayed;

        private class Lump
        {
            public Transform T;
            public float At;      // when it starts to grow
            public float Size;    // the size it grows to
            public Vector3 Rest;  // where it comes to rest, on the floor
            public Quaternion Turn;
        }

        public void Init(Vector3 floor, Vector3 dir, float length, float width,
                         EventReference impact)
        {
            start = floor;
            // A near-zero direction falls back to world forward.
            fwd = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.forward;
            this.length = Mathf.Clamp(length, 1f, 60f);
            this.impact = impact;
            width = Mathf.Clamp(width, 0.5f, 12f);
            transform.position = floor;
            var side = Vector3.Cross(Vector3.up, fwd);

            // There is one segment per 0.8 of length, held to 3 to 50. For example, a length of 10
            // gives 13 segments.
            int segs = Mathf.Clamp(Mathf.CeilToInt(this.length / 0.8f), 3, 50);
            grownAt = 0.30f;
            for (int i = 0; i < segs; i++)
            {
                float d = (i + 0.5f) / segs;
                // d is the segment's midpoint as a fraction of the line. anim places it between
                // 0.8 and the full length.
                float anim = 0.8f + d * (this.length - 0.8f);
                // Girth is 0.55 at the ends of the line and 1.0 in the middle.
                float girth = 0.55f + 0.45f * Mathf.Sin(d * Mathf.PI);
                // Segments alternate between 2 and 3 lumps.
                int lumpsHere = 2 + (i % 2);
                for (int j = 0; j < lumpsHere; j++)
                {
                    float size = width * UnityEngine.Random.Range(0.32f, 0.5f) * girth;
                    var at = floor + fwd * anim + side * UnityEngine.Random.Range(-0.35f, 0.35f) * width;
                    at = Combat.FloorBelow(at + Vector3.up * 1.5f, null, 4f);
                    var mat = Fx.MahitoMat(Fx.MahitoFlesh[UnityEngine.Random.Range(0, Fx.MahitoFlesh.Length)], 0.05f);
                    var go = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero,
                                     Vector3.one, Vector3.zero, mat);
                    // Start times are staggered along the line by d, so every lump begins before
                    // 0.3 s.
                    lumps.Add(new Lump
                    {
                        T = go.transform,
                        At = d * grownAt,
                        Size = size,
                        Rest = at + Vector3.up * size * UnityEngine.Random.Range(0.15f, 0.35f),
                        Turn = Quaternion.Euler(UnityEngine.Random.Range(-20f, 20f),
                            UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(-20f, 20f)),
                    });
                    lumps[lumps.Count - 1].T.rotation = lumps[lumps.Count - 1].Turn;
                    // A lump starts at zero scale, so nothing shows before its own start time.
                    lumps[lumps.Count - 1].T.localScale = Vector3.zero;
                }
                // Segments 1, 4, 7 and so on each get an arm.
                if (i % 3 == 1) Arm(floor + fwd * anim + side * UnityEngine.Random.Range(-0.3f, 0.3f) * width, width * 0.35f * girth, d * grownAt);
            }
            Fx.Shake(floor + fwd * this.length * 0.5f, this.length + 6f, 0.5f);
        }

        // An arm: a capsule forearm, a flattened palm, four fingers and a
        // thumb, leaning over sideways.
        private void Arm(Vector3 at, float size, float when)
        {
            var go = new GameObject("arm").transform;
            go.SetParent(transform, false);
            var mat = Fx.MahitoMat(Fx.MahitoFlesh[UnityEngine.Random.Range(0, 2)], 0.05f);
            Fx.Part(go, PrimitiveType.Capsule, new Vector3(0, 1f, 0), new Vector3(0.35f, 1f, 0.35f), Vector3.zero, mat);
            Fx.Part(go, PrimitiveType.Sphere, new Vector3(0, 2.05f, 0), new Vector3(0.55f, 0.3f, Sink), Vector3.zero, mat);
            for (int i = 0; i < 4; i++)
            {
                float z = -0.21f + i * 0.14f;
                Fx.Part(go, PrimitiveType.Capsule, new Vector3(z, 2.4f, 0.05f), new Vector3(0.10f, 0.25f, 0.10f), new Vector3(10f, 0f, (i - 1.5f) * 8f), mat);
            }
            Fx.Part(go, PrimitiveType.Capsule, new Vector3(0.32f, 2.1f, 0.05f), new Vector3(0.10f, 0.2f, 0.10f), new Vector3(0f, 0f, -55f), mat);
            // The arm leans 55° about the sideways axis.
            var dir = Quaternion.AngleAxis(55f, Vector3.Cross(Vector3.up, fwd)) * Vector3.up;
            lumps.Add(new Lump
            {
                T = go, At = when, Size = size,
                Rest = Combat.FloorBelow(at + Vector3.up * 1.5f, null, 4f),
                Turn = Quaternion.FromToRotation(Vector3.up, dir),
            });
            lumps[lumps.Count - 1].T.rotation = Quaternion.FromToRotation(Vector3.up, dir);
            lumps[lumps.Count - 1].T.localScale = Vector3.zero;
        }

        private void Update()
        {
            t += Time.deltaTime;
            float sinkAt = grownAt + Hold;
            float gone = sinkAt + Sink;
            if (t >= gone) { Destroy(gameObject); return; }

            // The impact sound and burst play once, when the growth finishes.
            if (!hitPlayed && t >= grownAt)
            {
                hitPlayed = true;
                Fx.PlaySound(impact, start + fwd * length * 0.5f);
                MahitoBits.Burst(start + fwd * length * 0.7f + Vector3.up, 1.2f, 30);
            }

            // eat goes from 0 to 1 over the sink. It shrinks a lump to 60% while lowering it.
            float eat = Mathf.Clamp01((t - sinkAt) / Sink);
            foreach (var l in lumps)
            {
                if (l.T == null) continue;
                // Grown: from nothing to full size with an overshoot, which
                // reads as a swell rather than a pop.
                float p = Mathf.Clamp01((t - l.At) / 0.18f);
                // Each lump grows over 0.18 s with a quadratic ease-out.
                float grow = 1f - (1f - p) * (1f - p);
                float over = p < 1f ? 1f + 0.25f * Mathf.Sin(p * Mathf.PI) : 1f
                    + 0.04f * Mathf.Sin(t * 14f + l.Size * 9f); // and still breathing
                float s = l.Size * grow * over * (1f - eat * 0.4f);
                l.T.localScale = Vector3.one * Mathf.Max(0f, s);
                // Risen up out of the floor, then eaten back down into it.
                l.T.position = l.Rest - Vector3.up * (l.Size * (1f - grow) * Sink + eat * l.Size * 1.3f);
            }
        }
    }
}
