/*
 * static builders that assemble clay figures from Fx.Part primitives and Fx.Bone segments under a
 * new root parented to the caller. They return either the root alone or extra pivot transforms the
 * caller animates, such as wings, elbows, tail, head and legs. The small figures scale every
 * offset by s, while the giant bird and the statue use fixed sizes. GameSpider returns null when
 * the game's rig is unavailable, which lets callers fall back to the primitive Spider.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // clay figures built from primitives. local +z is each model's forward.
    internal static class DeidaraModels
    {
        // little clay bird; the wings are returned for flapping.
        public static Transform SmallBird(Transform parent, float s, Material clay, Material dark, out Transform wingL, out Transform wingR)
        {
            var root = new GameObject("bird").transform;
            root.SetParent(parent, false);
            Fx.Part(root, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.16f, 0.13f, 0.27f) * s, Vector3.zero, clay); // body
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 0.06f, 0.14f) * s, Vector3.one * 0.12f * s, Vector3.zero, clay); // head
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0f, 0.05f, 0.22f) * s, new Vector3(0.035f, 0.03f, 0.08f) * s, new Vector3(12f, 0f, 0f), clay); // beak
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0.04f, 0.08f, 0.18f) * s, Vector3.one * 0.022f * s, Vector3.zero, dark); // eyes
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(-0.04f, 0.08f, 0.18f) * s, Vector3.one * 0.022f * s, Vector3.zero, dark);
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0f, 0.02f, -0.17f) * s, new Vector3(0.11f, 0.016f, 0.11f) * s, new Vector3(-10f, 0f, 0f), clay); // tail
            // the wings are empty pivots at the shoulders, so a rotation about local z flaps the
            // whole panel.
            wingL = Wing(root, -1f, s, clay);
            wingR = Wing(root, 1f, s, clay);
            return root;
        }

        /// <summary>
        /// side is −1 for left and +1 for right and mirrors every x offset. The 0.22-wide panel is
        /// centred 0.11 × s out, so its inner edge sits on the pivot and it hinges from the
        /// shoulder. Each panel is also toed out by 8°.
        /// </summary>
        private static Transform Wing(Transform root, float side, float s, Material clay)
        {
            var w = new GameObject(side < 0f ? "wingL" : "wingR").transform;
            w.SetParent(root, false);
            w.localPosition = new Vector3(0.07f * side, 0.04f, 0.02f) * s;
            Fx.Part(w, PrimitiveType.Cube, new Vector3(0.11f * side, 0f, -0.01f) * s, new Vector3(0.22f, 0.016f, 0.12f) * s, new Vector3(0f, -8f * side, 0f), clay);
            return w;
        }

        // the game's own spider rig in clay, playing its walk clip (or its resting clip).
        public static Transform GameSpider(Transform parent, Material clay)
        {
            GameCreatures.Kind kind = GameCreatures.Get("spider");
            if (kind == null) return null;
            GameCreatureRig rig = kind.Spawn(parent, 0.55f, false);
            if (rig == null) return null;
            rig.SetMaterial(clay);
            AnimationClip clip = kind.Find(GameCreatures.Walk, GameCreatures.NotMove) ?? kind.Resting();
            rig.Play(clip, 0f, 1.5f, true);
            return rig.transform;
        }

        // primitive spider fallback: abdomen, head, eyes, eight two-bone legs. legs are
        // added to the list so the caller can animate them.
        public static Transform Spider(Transform parent, float s, Material clay, Material dark, List<Transform> legs)
        {
            var root = new GameObject("spider").transform;
            root.SetParent(parent, false);
            // a smaller front body and a larger rear abdomen; the eyes sit further forward at z
            // 0.1 × s.
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 0.08f, 0.04f) * s, new Vector3(0.12f, 0.08f, 0.13f) * s, Vector3.zero, clay);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 0.1f, -0.1f) * s, new Vector3(0.17f, 0.13f, 0.19f) * s, Vector3.zero, clay);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0.025f, 0.1f, 0.1f) * s, Vector3.one * 0.02f * s, Vector3.zero, dark);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(-0.025f, 0.1f, 0.1f) * s, Vector3.one * 0.02f * s, Vector3.zero, dark);
            for (int i = 0; i < 8; i++)
            {
                float side = i < 4 ? -1f : 1f;
                int pair = i % 4;
                var leg = new GameObject("leg").transform;
                leg.SetParent(root, false);
                // hips step back 0.045 × s per pair, from z 0.08 × s at pair 0 to −0.055 × s at
                // pair 3.
                leg.localPosition = new Vector3(0.04f * side, 0.08f, 0.08f - pair * 0.045f) * s;
                // splay yaw is (pair − 1.5) × 22°, which gives −33°, −11°, 11° and 33° for pairs
                // 0–3, mirrored by side.
                leg.localRotation = Quaternion.Euler(0f, (pair - 1.5f) * 22f * side, 0f);
                // the knee is 0.1 × s out and 0.06 × s up, and the foot is 0.18 × s out and 0.08 ×
                // s below the hip. The two bones thin from 0.014 × s to 0.012 × s.
                Vector3 knee = new Vector3(0.1f * side, 0.06f, 0f) * s;
                Vector3 foot = new Vector3(0.18f * side, -0.08f, 0f) * s;
                Fx.Bone(leg, Vector3.zero, knee, 0.014f * s, clay);
                Fx.Bone(leg, knee, foot, 0.012f * s, clay);
                legs.Add(leg);
            }
            return root;
        }

        // large clay bird: body, neck, head with beak and comb, fanned tail, two jointed
        // wings and legs. the pivots are returned for animation.
        public static Transform GiantBird(Transform parent, Material clay, Material shade, Material dark,
            out Transform wingL, out Transform wingR, out Transform elbowL, out Transform elbowR, out Transform tail, out Transform head)
        {
            var root = new GameObject("clayBird").transform;
            root.SetParent(parent, false);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, -0.38f, 0f), new Vector3(0.95f, 0.72f, 1.8f), Vector3.zero, clay);
            // a shaded underbelly, slightly lower and smaller than the body.
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, -0.52f, 0.1f), new Vector3(0.8f, 0.55f, 1.4f), Vector3.zero, shade);
            Fx.Bone(root, new Vector3(0f, -0.3f, 0.7f), new Vector3(0f, 0.05f, 1.2f), 0.26f, clay); // neck
            head = new GameObject("head").transform;
            head.SetParent(root, false);
            head.localPosition = new Vector3(0f, 0.12f, 1.3f);
            Fx.Part(head, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.36f, 0.34f, 0.44f), Vector3.zero, clay);
            Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, -0.03f, 0.3f), new Vector3(0.1f, 0.08f, 0.28f), new Vector3(14f, 0f, 0f), shade); // beak
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0.12f, 0.06f, 0.14f), Vector3.one * 0.07f, Vector3.zero, dark); // eyes
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(-0.12f, 0.06f, 0.14f), Vector3.one * 0.07f, Vector3.zero, dark);
            for (int i = 0; i < 3; i++)
            {
                // three comb plates, each 0.12 further back, 0.02 higher and tilted back another
                // 12°.
                Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, 0.18f + i * 0.02f, -0.06f - i * 0.12f), new Vector3(0.04f, 0.1f, 0.14f), new Vector3(-30f - i * 12f, 0f, 0f), shade); // comb
            }
            tail = new GameObject("tail").transform;
            tail.SetParent(root, false);
            tail.localPosition = new Vector3(0f, -0.32f, -0.85f);
            // five tail feathers from i = −2 to 2, fanned 14° apart, with the centre one in shade.
            for (int i = -2; i <= 2; i++)
            {
                var fan = Fx.Part(tail, PrimitiveType.Cube, Vector3.zero, new Vector3(0.2f, 0.04f, 0.75f), new Vector3(-6f, i * 14f, 0f), i == 0 ? shade : clay);
                // each feather's offset is turned by its own yaw, so all five radiate from the
                // tail pivot with their centres 0.36 behind it.
                fan.transform.localPosition = Quaternion.Euler(0f, i * 14f, 0f) * new Vector3(0f, 0f, -0.36f);
            }
            wingL = BigWing(root, -1f, clay, shade, out elbowL);
            wingR = BigWing(root, 1f, clay, shade, out elbowR);
            for (int side = -1; side <= 1; side += 2)
                Fx.Part(root, PrimitiveType.Sphere, new Vector3(0.2f * side, -0.82f, -0.25f), new Vector3(0.14f, 0.12f, 0.3f), Vector3.zero, shade); // legs
            return root;
        }

        /// <summary>
        /// two-segment wing. The 1.1-wide inner panel spans from the shoulder to 1.1 out, and the
        /// elbow sits at 1.08, so bending the elbow folds only the outer panel.
        /// </summary>
        private static Transform BigWing(Transform body, float side, Material clay, Material shade, out Transform elbow)
        {
            var w = new GameObject(side < 0f ? "wingL" : "wingR").transform;
            w.SetParent(body, false);
            w.localPosition = new Vector3(0.38f * side, -0.25f, 0.2f);
            Fx.Part(w, PrimitiveType.Cube, new Vector3(0.55f * side, 0f, -0.05f), new Vector3(1.1f, 0.08f, 0.75f), Vector3.zero, clay);
            elbow = new GameObject("elbow").transform;
            elbow.SetParent(w, false);
            elbow.localPosition = new Vector3(1.08f * side, 0f, -0.05f);
            Fx.Part(elbow, PrimitiveType.Cube, new Vector3(0.42f * side, 0f, -0.1f), new Vector3(0.85f, 0.06f, 0.6f), Vector3.zero, clay);
            // four shaded flight feathers along the outer panel, each 0.12 further back. Their
            // sweeps are −12°, 0°, 12° and 24°, mirrored by side.
            for (int i = 0; i < 4; i++)
            {
                float sweep = (i - 1f) * 12f;
                var f = Fx.Part(elbow, PrimitiveType.Cube, Vector3.zero, new Vector3(0.55f, 0.04f, 0.16f), new Vector3(0f, -sweep * side, 0f), shade);
                // each feather is pushed 0.24 along its own swept direction from a base 0.82 out,
                // so the fan spreads from a common line.
                f.transform.localPosition = new Vector3(0.82f * side, 0f, -0.1f - i * 0.12f) + Quaternion.Euler(0f, -sweep * side, 0f) * new Vector3(0.24f * side, 0f, 0f);
            }
            return w;
        }

        // clay statue: rounded torso and head, eyes, mouth, arms with hands, and feet.
        public static Transform Statue(Transform parent, Material clay, Material shade, Material dark)
        {
            var root = new GameObject("statue").transform;
            root.SetParent(parent, false);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 0.95f, 0f), new Vector3(1.6f, 1.5f, 1.45f), Vector3.zero, clay); // torso
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.95f, 0.02f), new Vector3(0.9f, 0.82f, 0.85f), Vector3.zero, clay); // head
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 2.42f, 0f), Vector3.one * 0.26f, Vector3.zero, shade); // top cap
            // the trims are flattened spheres slightly wider than the body, so they show as thin
            // bands.
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 0.95f, 0f), new Vector3(1.66f, 0.07f, 1.5f), Vector3.zero, shade); // waist trim
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.45f, 0f), new Vector3(1.12f, 0.06f, 1.04f), Vector3.zero, shade); // collar
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0.18f, 2.02f, 0.4f), Vector3.one * 0.12f, Vector3.zero, dark);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(-0.18f, 2.02f, 0.4f), Vector3.one * 0.12f, Vector3.zero, dark);
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0f, 1.8f, 0.41f), new Vector3(0.36f, 0.05f, 0.04f), Vector3.zero, dark); // mouth
            // side takes −1 then 1, mirroring the arms, hands and feet.
            for (int side = -1; side <= 1; side += 2)
            {
                // the arms run from the shoulders down and forward, so the hands rest in front of
                // the torso at z 0.68.
                Fx.Bone(root, new Vector3(0.72f * side, 1.4f, 0.05f), new Vector3(0.62f * side, 0.85f, 0.55f), 0.24f, clay); // arm
                Fx.Part(root, PrimitiveType.Sphere, new Vector3(0.45f * side, 0.82f, 0.68f), Vector3.one * 0.26f, Vector3.zero, shade); // hand
                Fx.Part(root, PrimitiveType.Capsule, new Vector3(0.38f * side, 0.15f, 0f), new Vector3(0.38f, 0.17f, 0.38f), Vector3.zero, clay); // foot
            }
            return root;
        }
    }
}
