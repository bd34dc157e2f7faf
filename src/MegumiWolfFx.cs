/*
 * Shows a shadow wolf for each network id. Begin builds a wolf out of primitive parts on a new
 * root object, registers it in a static map and keeps it hidden. Update waits for the matching
 * networked Pawn, then shows the wolf, hides the pawn's decoy every half second and emits wisps.
 * It starts the melt on timeout or when the pawn is lost. LateUpdate, which runs after
 * lower-ordered scripts, places the wolf on the pawn and drives its facing, walk cycle, rise and
 * bite. Bite and Gone act on registered wolves from outside; Melt unregisters the wolf, and it is
 * destroyed 0.7 s later.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    // A shadow wolf that follows a networked pawn: it rises out of the ground, walks with it,
    // lunges when a bite lands near it and melts into a dark pool when it goes.
    [DefaultExecutionOrder(10000)]
    class MegumiWolfFx : MonoBehaviour
    {
        /// <summary>
        /// Keyed by the pawn's network id, with at most one wolf per id; removals check that the
        /// entry still points at the remover, so a replacement is never dropped.
        /// </summary>
        static readonly Dictionary<uint, MegumiWolfFx> Active = new Dictionary<uint, MegumiWolfFx>();
        const float Size = 1.05f;

        uint id;
        /// <summary>
        /// biteT and meltT hold -1 while idle and the elapsed seconds while their animation runs; t
        /// counts seconds since Init, even while the wolf is hidden.
        /// </summary>
        float duration, rise, t, biteT = -1f, meltT = -1f;
        bool white;
        Pawn pawn;
        /// <summary>
        /// Once the pawn has been seen, losing it melts the wolf at once instead of waiting out the
        /// 4 s grace.
        /// </summary>
        bool sawPawn;
        Transform model, head, jaw, tail;
        readonly Transform[] legs = new Transform[4];

        // Builds its own body at world origin (a parent at a throw target would move the mesh).
        public static void Begin(uint id, float duration, float rise, bool white)
        {
            // Destroy is deferred, so Init below reassigns Active[id] before the old OnDestroy
            // runs, and that OnDestroy's identity check leaves the new entry alone.
            if (Active.TryGetValue(id, out var old) && old)
                Destroy(old.gameObject);
            var go = new GameObject("MOD_MegumiWolf");
            go.AddComponent<MegumiWolfFx>().Init(id, duration, rise, white);
        }

        // Lunges the nearest visible wolf inside 5 m toward the bite point; a wolf already
        // melting is skipped.
        public static void Bite(Vector3 at, Vector3 dir)
        {
            MegumiWolfFx best = null;
            // Squared 5 m radius that shrinks to each closer hit; with wolves at 3 m and 4 m the 3
            // m one wins.
            float bd = 5f * 5f;
            foreach (var w in Active.Values)
            {
                // Hidden wolves, whose pawn is not found yet, can't bite.
                if (!w || !w.model || !w.model.gameObject.activeSelf || w.meltT >= 0f)
                    continue;
                float sq = (w.model.position - at).sqrMagnitude;
                if (sq < bd) { bd = sq; best = w; }
            }
            if (!best) return;
            best.biteT = 0f;
            // LateUpdate uses this both to face the bite point and to aim the lunge; a near-zero
            // vector leaves normal facing and gives no lunge.
            best.biteDir = DomainHelpers.Flat(at - best.model.position);
        }

        /// <summary>
        /// Returns true only when a live wolf was registered; since Melt unregisters it, a second
        /// call for the same id returns false.
        /// </summary>
        public static bool Gone(uint id)
        {
            if (!Active.TryGetValue(id, out var w) || !w) return false;
            w.Melt();
            return true;
        }

        void Init(uint id, float duration, float rise, bool white)
        {
            this.id = id;
            // The rise floor keeps t / rise in LateUpdate finite.
            this.duration = Mathf.Clamp(duration, 1f, 600f);
            this.rise = Mathf.Max(0.05f, rise);
            this.white = white;
            Active[id] = this;
            Build();
            wisps = Fx.NewParticles(transform, "wisps", 160, -0.06f);
            // Stays hidden until the pawn is found, so the first frames don't flash at origin.
            model.gameObject.SetActive(false);
        }

        void Build()
        {
            // The white flag picks the body material, and Update picks the wisp colour from it the
            // same way.
            var body = white ? MegumiShadow.White : MegumiShadow.Ink;
            var glow = MegumiShadow.Glow;
            model = new GameObject("wolf").transform;
            model.SetParent(transform, false);
            // Uniform scale, so every offset below is in unscaled model units; the melt animation
            // rescales this same transform.
            model.localScale = Vector3.one * Size;

            // Body: barrel, chest, haunch, and a spine; all root-local (origin = ground, nose +z).
            var root = model;
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0, 0.62f, 0), new Vector3(0.42f, 0.42f, 1), Vector3.zero, body);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0, 0.67f, 0.32f), new Vector3(0.48f, 0.52f, 0.52f), Vector3.zero, body);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0, 0.6f, -0.36f), new Vector3(0.4f, 0.42f, 0.44f), Vector3.zero, body);
            Fx.Bone(root, new Vector3(0, 0.74f, 0.42f), new Vector3(0, 0.86f, 0.62f), 0.24f, body);
            for (int i = 0; i < 5; i++)
                Fx.Part(root, PrimitiveType.Cube, new Vector3(0, 0.86f - i * 0.02f, 0.3f - i * 0.18f),
                    new Vector3(0.05f, 0.14f, 0.1f), new Vector3(-35, 0, 0), body); // spine spikes

            // Head (pivot at the neck so it lunges and nods as one piece).
            head = new GameObject("head").transform;
            head.SetParent(root, false);
            head.localPosition = new Vector3(0, 0.88f, 0.66f);
            Fx.Part(head, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.3f, 0.28f, 0.34f), Vector3.zero, body);
            Fx.Part(head, PrimitiveType.Cube, new Vector3(0, -0.03f, 0.24f), new Vector3(0.15f, 0.12f, 0.3f), new Vector3(6, 0, 0), body);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0, 0.01f, 0.39f), Vector3.one * 0.06f, Vector3.zero, MegumiShadow.Ink); // nose
            Fx.Part(head, PrimitiveType.Cube, new Vector3(0.085f, 0.16f, -0.02f), new Vector3(0.06f, 0.17f, 0.05f), new Vector3(-10, 0, -12), body); // ears
            Fx.Part(head, PrimitiveType.Cube, new Vector3(-0.085f, 0.16f, -0.02f), new Vector3(0.06f, 0.17f, 0.05f), new Vector3(-10, 0, 12), body);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0.075f, 0.05f, 0.14f), Vector3.one * 0.045f, Vector3.zero, glow); // eyes
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(-0.075f, 0.05f, 0.14f), Vector3.one * 0.045f, Vector3.zero, glow);

            jaw = new GameObject("jaw").transform;
            jaw.SetParent(head, false);
            jaw.localPosition = new Vector3(0, -0.08f, 0.1f);
            Fx.Part(jaw, PrimitiveType.Cube, new Vector3(0, -0.02f, 0.13f), new Vector3(0.12f, 0.05f, 0.26f), Vector3.zero, body);
            for (int e = -1; e <= 1; e += 2)
                Fx.Part(jaw, PrimitiveType.Cube, new Vector3(0.04f * e, 0.02f, 0.22f),
                    new Vector3(0.015f, 0.05f, 0.015f), Vector3.zero, MegumiShadow.Ivory); // fangs

            // Legs from pivots at the shoulders and haunches, so each one swings from the hip.
            Vector3[] hips = { new Vector3(0.14f, 0.6f, 0.32f), new Vector3(-0.14f, 0.6f, 0.32f),
                               new Vector3(0.14f, 0.58f, -0.38f), new Vector3(-0.14f, 0.58f, -0.38f) };
            // Indices 0 and 1 are the front legs (z +0.32) and 2 and 3 the hind ones, whose knee
            // bends backward.
            for (int l = 0; l < 4; l++)
            {
                var leg = new GameObject("leg").transform;
                leg.SetParent(root, false);
                leg.localPosition = hips[l];
                bool hind = l >= 2;
                Fx.Bone(leg, Vector3.zero, new Vector3(0, -0.32f, hind ? -0.06f : 0.03f), 0.11f, body);
                Fx.Bone(leg, new Vector3(0, -0.32f, hind ? -0.06f : 0.03f),
                    new Vector3(0, -0.56f, 0), 0.08f, body);
                Fx.Part(leg, PrimitiveType.Sphere, new Vector3(0, -0.57f, 0.04f),
                    new Vector3(0.1f, 0.06f, 0.14f), Vector3.zero, body); // paw
                legs[l] = leg;
            }

            // Tail, rooted on the haunch.
            tail = new GameObject("tail").transform;
            tail.SetParent(root, false);
            tail.localPosition = new Vector3(0, 0.68f, -0.55f);
            Fx.Bone(tail, Vector3.zero, new Vector3(0, -0.12f, -0.42f), 0.1f, body);
            Fx.Part(tail, PrimitiveType.Sphere, new Vector3(0, -0.15f, -0.46f), new Vector3(0.1f, 0.1f, 0.18f), Vector3.zero, body);

            // The light comes off the eyes.
            var eyes = new GameObject("eyes");
            eyes.transform.SetParent(head, false);
            eyes.transform.localPosition = new Vector3(0, 0.05f, 0.2f);
            // Its intensity is overwritten every frame in LateUpdate.
            eyeLight = Fx.AddLight(eyes, MegumiShadow.Violet, 2f);
            eyeLight.intensity = 0.8f;
        }

        // Shadow melt: the wolf leaves the active set, drops a dark pool on the ground below and
        // flattens out before it is destroyed.
        void Melt()
        {
            // Repeated calls drop no second pool and don't restart the 0.7 s flatten.
            if (meltT >= 0f) return;
            meltT = 0f;
            if (Active.TryGetValue(id, out var cur) && cur == this)
                Active.Remove(id);
            // Probes from half a metre above the model, or above the root if the model is already
            // gone.
            var at = Combat.GroundBelow((model ? model.position : transform.position) + Vector3.up * 0.5f, null, 3f);
            Fx.MegumiPool(at, 1.4f, 0.8f);
        }

        void Update()
        {
            // Because t runs from Init, a pawn found at t = 2 with rise 1 shows a wolf that has
            // already fully risen.
            t += Time.deltaTime;
            if (meltT >= 0f)
            {
                meltT += Time.deltaTime;
                // 0.7 s matches the flatten length in LateUpdate.
                if (meltT >= 0.7f) Destroy(gameObject);
                return;
            }
            // Hard lifetime: with duration 10 and rise 1 the wolf melts after t = 17 even if the
            // pawn stays.
            if (t > duration + rise + 6f)
            {
                Melt();
                return;
            }
            // Looked up in Mirror's client spawn table each frame until found.
            if (!pawn && NetworkClient.spawned.TryGetValue(id, out var ni) && ni)
                pawn = ni.GetComponent<Pawn>();
            if (!pawn)
            {
                // A pawn that never appears still ends the wolf after 4 s.
                if (sawPawn || t > 4f) Melt();
                return;
            }
            if (!sawPawn)
            {
                sawPawn = true;
                // Seeding lastPos keeps the first velocity from seeing a jump from origin, and
                // seeding yaw avoids a spin from zero.
                lastPos = pawn.transform.position;
                yaw = pawn.transform.eulerAngles.y;
                model.gameObject.SetActive(true);
            }
            if (Time.time >= nextHide)
            {
                nextHide = Time.time + 0.5f;
                MegumiShadow.HideDecoy(pawn);
            }
            // About 40% of frames emit a wisp, drifting up and trailing against the smoothed
            // motion.
            if (Random.value < 0.4f && model)
                Fx.Emit(wisps, model.position + Vector3.up * Random.Range(0.4f, 0.9f) * Size + Random.insideUnitSphere * 0.25f,
                    Vector3.up * Random.Range(0.2f, 0.6f) - vel * 0.15f, Random.Range(0.06f, 0.14f), Random.Range(0.4f, 0.8f),
                    white ? new Color(0.85f, 0.85f, 1f, 0.5f) : new Color(0.05f, 0.02f, 0.1f, 0.7f));
        }

        Vector3 lastPos, vel;
        float phase, yaw;
        Vector3 biteDir;
        float nextHide;
        ParticleSystem wisps;
        Light eyeLight;

        void LateUpdate()
        {
            if (!model || !model.gameObject.activeSelf) return;
            float dt = Time.deltaTime;

            if (meltT >= 0f)
            {
                // m goes 0→1 over 0.7 s; at m = 0.5 the width is 1.15×Size and the height
                // 0.5×Size, floored at 2%.
                float m = Mathf.Clamp01(meltT / 0.7f);
                model.localScale = new Vector3(Size * (1f + 0.3f * m), Size * Mathf.Max(0.02f, 1f - m), Size * (1f + 0.3f * m));
                return;
            }

            if (!pawn) return;
            var pos = pawn.transform.position;
            var v = (pos - lastPos) / Mathf.Max(dt, 0.0001f);
            lastPos = pos;
            // 400 is 20 m/s squared; any faster step counts as a teleport and adds no velocity.
            if (v.sqrMagnitude > 400f) v = Vector3.zero; // teleport
            // Frame-rate-independent smoothing; at 60 fps each frame moves about 12.5% toward the
            // new sample.
            vel = Vector3.Lerp(vel, v, 1f - Mathf.Exp(-dt * 8f));

            // Facing: travel direction when moving, the pawn's own when not.
            var flat = vel;
            flat.y = 0;
            float speed = flat.magnitude;
            // Below 0.6 m/s the travel direction is too noisy, so the pawn's own yaw is used.
            float face = speed > 0.6f
                ? Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg
                : pawn.transform.eulerAngles.y;
            if (biteT >= 0f && biteDir.sqrMagnitude > 0.01f)
                face = Mathf.Atan2(biteDir.x, biteDir.z) * Mathf.Rad2Deg; // bite faces the bite point
            // Turning is capped at 540°/s, so a half turn takes a third of a second.
            yaw = Mathf.MoveTowardsAngle(yaw, face, 540f * dt);

            // Rises out of the ground over the rise time, easing out; a bite lunges toward the
            // bite point, pitches the head and snaps the jaw open and shut.
            float k = Mathf.Clamp01(t / rise);
            // At t / rise = 0.5, k = 0.75, so the wolf sits 0.25 × 0.95 × Size below the pawn.
            k = 1f - (1f - k) * (1f - k); // ease out
            Vector3 lunge = Vector3.zero;
            float pitch = 0f, jawAngle = 4f;
            if (biteT >= 0f)
            {
                biteT += dt;
                // The bite lasts 0.35 s; punch peaks at b = 0.5 with a 0.3 m lunge and 18° pitch,
                // and the jaw opens 4→38° until b = 0.55 and then snaps to 2°.
                float b = Mathf.Clamp01(biteT / 0.35f);
                float punch = Mathf.Sin(b * Mathf.PI);
                lunge = biteDir.normalized * 0.3f * punch;
                pitch = 18f * punch;
                jawAngle = b < 0.55f ? Mathf.Lerp(4f, 38f, b / 0.55f) : Mathf.Lerp(38f, 2f, (b - 0.55f) / 0.45f);
                // Clearing biteT lets facing return to movement next frame.
                if (b >= 1f) biteT = -1f;
            }
            model.position = pos + lunge + Vector3.down * (1f - k) * 0.95f * Size;
            // No bob when standing, and capped at 5 cm from 5 m/s.
            float bob = Mathf.Sin(phase * 2f) * Mathf.Min(0.05f, speed * 0.01f);
            model.position += Vector3.up * bob;
            model.rotation = Quaternion.Euler(0, yaw, 0);

            // Walk cycle: diagonal pairs opposite, amplitude with speed, eased in and out of a stand.
            phase += dt * (2f + speed * 2.4f);
            // 11° per m/s, capped at 42° from about 3.8 m/s.
            float amp = Mathf.Min(42f, speed * 11f);
            for (int i = 0; i < 4; i++)
                if (legs[i])
                {
                    // Legs 1 and 2 run half a cycle behind 0 and 3.
                    float ph = phase + (i == 0 || i == 3 ? 0f : Mathf.PI); // FL+BR together
                    legs[i].localRotation = Quaternion.Euler(Mathf.Sin(ph) * amp, 0, 0);
                }
            if (head) head.localRotation = Quaternion.Euler(pitch + Mathf.Sin(phase * 2f) * Mathf.Min(6f, speed * 1.5f), 0, 0);
            if (jaw) jaw.localRotation = Quaternion.Euler(jawAngle, 0, 0);
            // The tail lifts with speed up to 25° and wags at 9 rad/s while moving, 4 when
            // standing.
            if (tail) tail.localRotation = Quaternion.Euler(-10f + Mathf.Min(25f, speed * 4f), Mathf.Sin(t * (speed > 0.6f ? 9f : 4f)) * 18f, 0);
            // The light flickers between 0.4 and 1.0.
            if (eyeLight) eyeLight.intensity = 0.7f + 0.3f * Mathf.Sin(t * 7f);
        }

        void OnDestroy()
        {
            // The identity check keeps a replacement wolf from Begin registered when this older
            // one is destroyed.
            if (Active.TryGetValue(id, out var cur) && cur == this)
                Active.Remove(id);
        }
    }
}
