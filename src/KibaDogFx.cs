/*
 * Builds three pieces for the Kiba effects out of primitives and line renderers, and animates two
 * of them. KibaHound and KibaDrill each have a static Build that creates a transform tree under a
 * given parent. Build adds every material it makes to the caller's list, which the caller keeps in
 * order to release them. The caller then drives them each frame: the hound through Animate,
 * optionally followed by pose methods layered on top, and the drill through Update, with Active
 * showing or hiding either one. KibaOverlay lazily creates a material drawn through walls, or
 * returns null when its shader is missing.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace JujutsuWand
{
    // A dog built from primitives: coat, a darker saddle, pale belly and muzzle, ears, jaw and tongue,
    // four legs and a tail, with trotting, peeing, scratching, shaking and howling poses.
    internal class KibaHound
    {
        /// <summary>
        /// Root of the hound's hierarchy; every animation method returns early when it is null or
        /// destroyed.
        /// </summary>
        public Transform Root;
        /// <summary>
        /// Pivots moved by the pose methods; head, legs and tail hang off the body and the tongue
        /// off the jaw, so each follows its parent.
        /// </summary>
        private Transform body, head, jaw, tongue, tail;
        private readonly Transform[] ears = new Transform[2];
        private readonly Transform[] legs = new Transform[4];
        /// <summary>
        /// Standing body offset; Animate adds the trot bounce to it each frame instead of
        /// accumulating.
        /// </summary>
        private Vector3 bodyRest;
        /// <summary>
        /// phase drives the gait, wag the tail and the idle head sway, and shakeT the fur shake;
        /// all keep growing.
        /// </summary>
        private float phase, wag, shakeT;

        public static KibaHound Build(Transform parent, float size, List<Material> mats)
        {
            // Creates a glowing solid and records it in mats, so the caller owns every material
            // the hound uses.
            Material M(Color c, float glow)
            {
                Material m = Fx.Solid(c, glow);
                mats.Add(m);
                return m;
            }

            var d = new KibaHound();
            Material coat = M(Fx.KibaCoat, 0.06f), trim = M(Fx.KibaSaddle, 0.04f),
                ear = M(Fx.KibaEar, 0.03f), pale = M(Fx.KibaPale, 0.06f),
                nose = M(new Color(0.05f, 0.04f, 0.04f), 0f),
                eye = M(new Color(0.95f, 0.94f, 0.9f), 0.1f),
                tongueMat = M(new Color(0.86f, 0.38f, 0.42f), 0.1f);

            d.Root = new GameObject("hound").transform;
            d.Root.SetParent(parent, false);
            // The whole body sits in this one so the size can be set in one go.
            Transform sized = new GameObject("size").transform;
            sized.SetParent(d.Root, false);
            // Sizes below 0.1 are raised to 0.1.
            sized.localScale = Vector3.one * Mathf.Max(0.1f, size);

            d.body = new GameObject("body").transform;
            d.body.SetParent(sized, false);
            d.bodyRest = new Vector3(0f, 0.62f, 0f);
            d.body.localPosition = d.bodyRest;
            Transform torso = d.body;
            Fx.Part(torso, PrimitiveType.Sphere, new Vector3(0f, 0f, -0.02f),
                new Vector3(0.36f, 0.34f, 0.84f), Vector3.zero, coat);
            Fx.Part(torso, PrimitiveType.Sphere, new Vector3(0f, -0.02f, 0.28f),
                new Vector3(0.38f, 0.42f, 0.4f), Vector3.zero, coat); // chest
            // Darker saddle on the back.
            Fx.Part(torso, PrimitiveType.Sphere, new Vector3(0f, 0.09f, -0.08f),
                new Vector3(0.33f, 0.2f, 0.66f), Vector3.zero, trim);
            // A pale belly.
            Fx.Part(torso, PrimitiveType.Sphere, new Vector3(0f, -0.1f, 0.04f),
                new Vector3(0.27f, 0.18f, 0.62f), Vector3.zero, pale);
            // A pale patch on the front of the chest.
            Fx.Part(torso, PrimitiveType.Sphere, new Vector3(0f, -0.06f, 0.40f),
                new Vector3(0.22f, 0.26f, 0.14f), Vector3.zero, pale);
            // Spots along the back and ribs.
            var spots = new[]
            {
                new Vector3(0.14f, 0.12f, 0.22f), new Vector3(-0.14f, 0.12f, 0.22f),
                new Vector3(0f, 0.18f, 0.12f), new Vector3(0.16f, 0.01f, -0.24f),
                new Vector3(-0.16f, 0.01f, -0.24f), new Vector3(0f, 0.16f, -0.30f),
                new Vector3(0.10f, -0.15f, 0.34f), new Vector3(-0.10f, -0.15f, 0.34f)
            };
            // Every third spot (indices 0, 3 and 6) uses the darker saddle colour, and index-based
            // Euler angles give each spot a different fixed tilt.
            for (int i = 0; i < spots.Length; i++)
                Fx.Part(torso, PrimitiveType.Sphere, spots[i],
                    new Vector3(0.10f, 0.08f, 0.13f), new Vector3(i * 37f, i * 53f, i * 29f),
                    i % 3 == 0 ? trim : coat);
            // The neck up towards the head.
            Fx.Bone(torso, new Vector3(0f, 0.08f, 0.30f), new Vector3(0f, 0.25f, 0.47f), 0.2f, coat);

            // --- Head -----------------------------------------------------------
            d.head = new GameObject("head").transform;
            d.head.SetParent(torso, false);
            // The head is a child of the torso, so the body's bounce and tilt carry it along.
            d.head.localPosition = new Vector3(0f, 0.30f, 0.52f);
            Transform h = d.head;
            Fx.Part(h, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.27f, 0.25f, 0.29f),
                Vector3.zero, coat);
            Fx.Part(h, PrimitiveType.Sphere, new Vector3(0f, 0.06f, 0.02f),
                new Vector3(0.13f, 0.12f, 0.22f), Vector3.zero, trim); // back of the skull
            Fx.Part(h, PrimitiveType.Sphere, new Vector3(0f, -0.045f, 0.17f),
                new Vector3(0.15f, 0.12f, 0.23f), Vector3.zero, pale); // muzzle
            Fx.Part(h, PrimitiveType.Sphere, new Vector3(0f, -0.005f, 0.29f),
                Vector3.one * 0.055f, Vector3.zero, nose);
            Fx.Part(h, PrimitiveType.Sphere, new Vector3(0.075f, 0.045f, 0.105f),
                Vector3.one * 0.038f, Vector3.zero, nose);
            Fx.Part(h, PrimitiveType.Sphere, new Vector3(-0.075f, 0.045f, 0.105f),
                Vector3.one * 0.038f, Vector3.zero, nose);
            // Markings over the eyes.
            Fx.Part(h, PrimitiveType.Sphere, new Vector3(0.07f, 0.085f, 0.09f),
                new Vector3(0.06f, 0.03f, 0.05f), new Vector3(0f, 0f, -12f), trim);
            Fx.Part(h, PrimitiveType.Sphere, new Vector3(-0.07f, 0.085f, 0.09f),
                new Vector3(0.06f, 0.03f, 0.05f), new Vector3(0f, 0f, 12f), trim);
            // Cheeks.
            Fx.Part(h, PrimitiveType.Sphere, new Vector3(0.12f, -0.04f, 0.03f),
                new Vector3(0.08f, 0.1f, 0.1f), new Vector3(0f, 0f, 20f), coat);
            Fx.Part(h, PrimitiveType.Sphere, new Vector3(-0.12f, -0.04f, 0.03f),
                new Vector3(0.08f, 0.1f, 0.1f), new Vector3(0f, 0f, -20f), coat);
            // Small pale teeth under the muzzle.
            Fx.Part(h, PrimitiveType.Cube, new Vector3(0.03f, -0.075f, 0.25f),
                new Vector3(0.012f, 0.028f, 0.012f), Vector3.zero, eye);
            Fx.Part(h, PrimitiveType.Cube, new Vector3(-0.03f, -0.075f, 0.25f),
                new Vector3(0.012f, 0.028f, 0.012f), Vector3.zero, eye);

            // --- Ears -----------------------------------------------------------
            for (int i = 0; i < 2; i++)
            {
                // s mirrors position, tilt and lobe offset, so ear 0 goes on +x and ear 1 on −x.
                float s = i == 0 ? 1f : -1f;
                Transform e = new GameObject("ear").transform;
                e.SetParent(h, false);
                e.localPosition = new Vector3(0.115f * s, 0.09f, -0.03f);
                e.localRotation = Quaternion.Euler(0f, 0f, 18f * s);
                // The lobe hangs 0.08 below the ear pivot, so rotating the pivot swings it like a
                // flap.
                Fx.Part(e, PrimitiveType.Sphere, new Vector3(0.02f * s, -0.08f, 0f),
                    new Vector3(0.05f, 0.18f, 0.11f), Vector3.zero, ear);
                d.ears[i] = e;
            }

            // --- Jaw and tongue ------------------------------------------------
            d.jaw = new GameObject("jaw").transform;
            d.jaw.SetParent(h, false);
            // The jaw pivot sits under the back of the muzzle with its parts forward of it, so
            // pitching the jaw opens the mouth.
            d.jaw.localPosition = new Vector3(0f, -0.085f, 0.07f);
            Fx.Part(d.jaw, PrimitiveType.Cube, new Vector3(0f, -0.012f, 0.10f),
                new Vector3(0.10f, 0.035f, 0.17f), Vector3.zero, pale);
            Fx.Part(d.jaw, PrimitiveType.Cube, new Vector3(0.03f, 0.02f, 0.16f),
                new Vector3(0.012f, 0.025f, 0.012f), Vector3.zero, eye); // little fangs on the lower jaw
            Fx.Part(d.jaw, PrimitiveType.Cube, new Vector3(-0.03f, 0.02f, 0.16f),
                new Vector3(0.012f, 0.025f, 0.012f), Vector3.zero, eye);
            d.tongue = new GameObject("tongue").transform;
            d.tongue.SetParent(d.jaw, false);
            // The tongue hangs from the jaw and opens with it.
            d.tongue.localPosition = new Vector3(0f, 0.006f, 0.04f);
            Fx.Part(d.tongue, PrimitiveType.Cube, new Vector3(0f, 0f, 0.07f),
                new Vector3(0.06f, 0.012f, 0.13f), Vector3.zero, tongueMat);

            // --- Legs ------------------------------------------------------------
            // Four legs, each a bone with a darker paw, hanging from the torso.
            var legPos = new[]
            {
                new Vector3(0.12f, -0.06f, 0.30f), new Vector3(-0.12f, -0.06f, 0.30f),
                new Vector3(0.12f, -0.06f, -0.30f), new Vector3(-0.12f, -0.06f, -0.30f)
            };
            // Index order matters to the poses: 0 is front +x, 1 front −x, 2 hind +x, 3 hind −x.
            for (int i = 0; i < 4; i++)
            {
                Transform l = new GameObject("leg").transform;
                l.SetParent(torso, false);
                l.localPosition = legPos[i];
                // Each leg's pivot is its hip, with the bone running 0.5 down from it, so rotating
                // l swings the whole leg.
                Fx.Bone(l, Vector3.zero, new Vector3(0f, -0.5f, 0.02f), 0.09f, coat);
                Fx.Part(l, PrimitiveType.Sphere, new Vector3(0f, -0.53f, 0.04f),
                    new Vector3(0.10f, 0.06f, 0.13f), Vector3.zero, trim); // paw
                d.legs[i] = l;
            }

            // --- Tail -------------------------------------------------------------
            d.tail = new GameObject("tail").transform;
            d.tail.SetParent(torso, false);
            d.tail.localPosition = new Vector3(0f, 0.08f, -0.42f);
            Fx.Bone(d.tail, Vector3.zero, new Vector3(0f, 0.15f, -0.26f), 0.07f, coat);
            Fx.Part(d.tail, PrimitiveType.Sphere, new Vector3(0f, 0.17f, -0.29f),
                new Vector3(0.09f, 0.09f, 0.12f), Vector3.zero, trim); // darker tip

            // A random start phase keeps several hounds from trotting in step.
            d.phase = Random.value * 10f;
            return d;
        }

        public bool Active
        {
            get { return Root != null && Root.gameObject.activeSelf; }
            set
            {
                // SetActive is called only when the state really changes.
                if (Root != null && Root.gameObject.activeSelf != value)
                    Root.gameObject.SetActive(value);
            }
        }

        // Keeping pace at the caster's side: trotting legs and a bounce. gait is 0 standing, 1 trotting.
        public void Animate(float dt, float gait)
        {
            if (Root == null) return;
            gait = Mathf.Clamp01(gait);
            // Phase speed goes from 5 rad/s when standing to 14 rad/s at a full trot.
            phase += dt * (5f + 9f * gait);
            wag += dt * 14f;
            float swing = 38f * gait;
            // Legs swing up to ±38° at gait 1 and not at all when standing.
            float a = Mathf.Sin(phase) * swing;
            // Diagonal pairs, 0 with 3 and 1 with 2, swing together, which makes a trot.
            legs[0].localRotation = Quaternion.Euler(a, 0f, 0f);
            legs[3].localRotation = Quaternion.Euler(a, 0f, 0f);
            legs[1].localRotation = Quaternion.Euler(-a, 0f, 0f);
            legs[2].localRotation = Quaternion.Euler(-a, 0f, 0f);
            // The absolute sine gives two bounces per stride, up to 0.035 above the rest height.
            body.localPosition = bodyRest + Vector3.up * (Mathf.Abs(Mathf.Sin(phase)) * 0.035f * gait);
            body.localRotation = Quaternion.Euler(Mathf.Sin(phase * 2f) * 3f * gait, 0f, 0f);
            // Blends a stride bob while trotting with a slow idle look-around when standing; at
            // gait 0.5 each is at half strength.
            head.localRotation = Quaternion.Euler(Mathf.Sin(phase * 2f) * 4f * gait
                + Mathf.Sin(wag * 0.13f) * 3f * (1f - gait),
                Mathf.Sin(wag * 0.07f) * 8f * (1f - gait), 0f);
            // The tail is lowered 15° when standing and 3° when trotting, and its wag swings ±30°
            // standing and ±16° trotting.
            tail.localRotation = Quaternion.Euler(-15f + 12f * gait,
                Mathf.Sin(wag) * (30f - 14f * gait), 0f);
            // At a full trot the ears tilt back 20° with a ±10° bob, and their outward roll grows
            // from 18° to 43°.
            for (int i = 0; i < 2; i++)
                ears[i].localRotation = Quaternion.Euler(Mathf.Sin(phase * 2f) * 10f * gait
                    - 20f * gait, 0f, (i == 0 ? 18f : -18f) + (i == 0 ? 1f : -1f) * 25f * gait);
            // The jaw hangs 8° open when standing and 20° when trotting.
            jaw.localRotation = Quaternion.Euler(8f + 12f * gait, 0f, 0f);
            tongue.localRotation = Quaternion.Euler(20f * gait, 0f, 0f);
        }

        // Cocking its leg. k is 0..1.
        public void Pee(float k)
        {
            if (Root == null) return;
            k = Mathf.Clamp01(k);
            // The hind −x leg is rolled up to 72° and pitched 12° at k=1, replacing Animate's trot
            // for that leg.
            legs[3].localRotation = Quaternion.Euler(-12f * k, 0f, -72f * k);
            // Animate writes absolute rotations each frame, so this and the other rotations
            // multiplied onto the current ones in Pee, Shake and Howl only stay bounded when
            // called after Animate in the same frame.
            body.localRotation = body.localRotation * Quaternion.Euler(0f, 0f, -9f * k);
            // Pre-multiplying adds a 35° tail pitch at k=1 on top of its wag.
            tail.localRotation = Quaternion.Euler(-35f * k, 0f, 0f) * tail.localRotation;
        }

        // Scratching at the ground with the hind legs.
        public void Scratch(float time)
        {
            if (Root == null) return;
            // sin(time·28) gives about 4.5 scratches a second, ±40° around −30°.
            float scratch = Mathf.Sin(time * 28f) * 40f;
            // The two hind legs move in opposite phase and override Animate's trot for them.
            legs[2].localRotation = Quaternion.Euler(-30f + scratch, 0f, 0f);
            legs[3].localRotation = Quaternion.Euler(-30f - scratch, 0f, 0f);
        }

        // Shaking out its fur.
        public void Shake(float dt, float k)
        {
            if (Root == null) return;
            // shakeT keeps its value between calls, so a new shake continues from where the last
            // one stopped.
            shakeT += dt;
            // About 7.6 Hz, with up to ±24° of body roll at k=1.
            float shake = Mathf.Sin(shakeT * 48f) * 24f * k;
            body.localRotation = body.localRotation * Quaternion.Euler(0f, 0f, shake);
            // The head counter-rolls 1.3 times as far and the ears roll 1.8 times with the body,
            // all on top of Animate's pose.
            head.localRotation = head.localRotation * Quaternion.Euler(0f, 0f, -shake * 1.3f);
            for (int i = 0; i < 2; i++)
                ears[i].localRotation = ears[i].localRotation * Quaternion.Euler(0f, 0f, shake * 1.8f);
        }

        // Howling. k is 0..1.
        public void Howl(float k)
        {
            if (Root == null) return;
            // Tips the head up to 45° on top of its current rotation; the jaw is set absolutely,
            // to 34° at k=1, replacing Animate's value.
            head.localRotation = Quaternion.Euler(-45f * k, 0f, 0f) * head.localRotation;
            jaw.localRotation = Quaternion.Euler(8f + 26f * k, 0f, 0f);
        }
    }

    // A spinning fang drill with wind threads streaming off it.
    internal class KibaDrill
    {
        public Transform Root;
        /// <summary>
        /// Entries stay null when no line material exists, and Update skips them.
        /// </summary>
        private readonly LineRenderer[] wind = new LineRenderer[3];
        /// <summary>
        /// One 20-point buffer, refilled for each wind line in turn.
        /// </summary>
        private readonly Vector3[] pts = new Vector3[20];
        private Transform spin;
        /// <summary>
        /// angle is the spin in degrees, growing by spinSpeed each second.
        /// </summary>
        private float length, radius, spinSpeed, angle;

        public static KibaDrill Build(Transform parent, float length, float radius, Color fur,
            Color dark, float spinSpeed, List<Material> mats)
        {
            var d = new KibaDrill { length = length, radius = radius, spinSpeed = spinSpeed };
            Material furMat = Fx.Solid(fur, 0.12f), blackMat = Fx.Solid(dark, 0.06f);
            mats.Add(furMat);
            mats.Add(blackMat);

            d.Root = new GameObject("drill").transform;
            d.Root.SetParent(parent, false);
            d.spin = new GameObject("spin").transform;
            d.spin.SetParent(d.Root, false);

            JiraiyaMeshes.ConePart(d.spin, new Vector3(0f, 0f, -length * 0.5f),
                Quaternion.Euler(90f, 0f, 0f), new Vector3(radius * 2f, length, radius * 2f), furMat);
            // A flattened dark disc at z = −length/2.
            Fx.Part(d.spin, PrimitiveType.Sphere, new Vector3(0f, 0f, -length * 0.5f),
                new Vector3(radius * 2f, radius * 2f, radius * 0.5f), Vector3.zero, blackMat);
            // Fang spikes staggered along the drill.
            for (int i = 0; i < 16; i++)
            {
                // Sixteen teeth spiral two full turns (4π) toward +z. Their ring radius shrinks
                // from 1.08·radius to about 0.12·radius and their size from 0.5 to about 0.22 of
                // radius, following the drill's taper.
                float t = i / 16f;
                float rr = radius * (1f - t) * 1.02f + radius * 0.06f;
                float aa = t * Mathf.PI * 4f;
                Vector3 p = new Vector3(Mathf.Cos(aa) * rr, Mathf.Sin(aa) * rr,
                    -length * 0.5f + t * length * 0.92f);
                float w = radius * Mathf.Lerp(0.5f, 0.2f, t);
                Transform tooth = Fx
                    .Part(d.spin, PrimitiveType.Sphere, p, new Vector3(w, w * 0.6f, w * 1.6f),
                        Vector3.zero, i % 2 == 0 ? blackMat : furMat)
                    .transform;
                // Each tooth points along the spiral's tangent tilted toward +z, with its up axis
                // pointing outward from the shaft.
                tooth.localRotation = Quaternion.LookRotation(
                    new Vector3(-Mathf.Sin(aa), Mathf.Cos(aa), 0.6f), new Vector3(Mathf.Cos(aa), Mathf.Sin(aa), 0f));
            }

            // Wind threads streaming back off it.
            if (Fx.LineMaterial != null)
                for (int i = 0; i < d.wind.Length; i++)
                {
                    LineRenderer l = Fx.NewLine(d.Root, "wind");
                    // The position count is fixed at the buffer length so SetPositions can fill a
                    // line in one call.
                    l.positionCount = d.pts.Length;
                    l.numCapVertices = 2;
                    d.wind[i] = l;
                }
            return d;
        }

        public bool Active
        {
            get { return Root != null && Root.gameObject.activeSelf; }
            set
            {
                if (Root != null && Root.gameObject.activeSelf != value)
                    Root.gameObject.SetActive(value);
            }
        }

        public void Update(float dt, float alpha)
        {
            if (Root == null || !Root.gameObject.activeSelf) return;
            angle += spinSpeed * dt;
            // The spin is about local z, the drill's axis.
            spin.localRotation = Quaternion.Euler(0f, 0f, angle);

            // Wind: threads arcing back and twisting around the shaft as they go.
            float rad = angle * Mathf.Deg2Rad;
            for (int i = 0; i < wind.Length; i++)
            {
                LineRenderer thread = wind[i];
                if (thread == null) continue;
                for (int j = 0; j < pts.Length; j++)
                {
                    // t runs from 0 to 1 across the 20 points.
                    float t = j / (float)(pts.Length - 1);
                    // The line radius narrows from 1.25·radius at the back to 0.3·radius at the
                    // front.
                    float rr = radius * (1.25f - 0.95f * t);
                    // Lines sit 2.09 rad (about 120°) apart, turn 1.3 times as fast as the drill
                    // and twist 9 rad along their length.
                    float a = rad * 1.3f + i * 2.09f + t * 9f;
                    // z runs from −0.65·length to +0.45·length, and each point is converted to
                    // world space through Root.
                    pts[j] = Root.TransformPoint(new Vector3(Mathf.Cos(a) * rr, Mathf.Sin(a) * rr,
                        -length * 0.65f + t * length * 1.1f));
                }
                thread.SetPositions(pts);
                // alpha scales the opacity up to at most 0.5; the width is 7% of the drill radius.
                Fx.SetLine(thread, Fx.KibaWind, 0.5f * alpha, radius * 0.07f);
            }
        }
    }

    // A material that's visible through walls, for scent marks.
    internal static class KibaOverlay
    {
        private static Shader shader;
        /// <summary>
        /// Makes the shader lookup, and its warning, happen only once even when the lookup fails.
        /// </summary>
        private static bool checkedShader;

        public static Material Make(Color c)
        {
            if (!checkedShader)
            {
                checkedShader = true;
                shader = Shader.Find("UI/Default");
                if (shader == null)
                    Plugin.Log.LogWarning("Kiba Wand: the UI shader wasn't found, so marks can't be shown " +
                        "through walls.");
            }
            // Callers get null when the shader is missing and must handle it.
            if (shader == null) return null;
            // Render queue 4000 is Unity's Overlay queue, drawn after geometry and transparents.
            // HideAndDontSave keeps the material out of scenes and out of automatic unloading, so
            // whoever receives it must destroy it.
            var m = new Material(shader) { name = "MOD_KibaScent", hideFlags = HideFlags.HideAndDontSave,
                renderQueue = 4000 };
            // Setting the UI shader's z-test to Always draws it regardless of depth, which is what
            // shows it through walls; if this throws, the error is ignored and the material is
            // still returned.
            try { m.SetInt("unity_GUIZTestMode", (int)UnityEngine.Rendering.CompareFunction.Always); }
            catch (System.Exception) { }
            Fx.SetColor(m, c);
            return m;
        }
    }
}
