/*
 * Keeps one cat puppet per pawn in the static Active map. Begin either pushes back an existing
 * cat's deadline or creates a new GameObject and runs Init, and End asks the registered cat to
 * Finish. Init builds the puppet from primitive pieces and a line-renderer tail. Update moves the
 * root onto the pawn every frame and drives the bob, facing and tail from the pawn's horizontal
 * speed. Finish plays a poof and destroys the object, and OnDestroy unsubscribes from the round
 * events and clears the map entry.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A small black cat body that scampers along a player's path (it stops when they do) with a
    // tail that swishes while they're standing. Pure visuals, one per player.
    internal class YoruichiCatFx : MonoBehaviour
    {
        private static readonly Dictionary<Pawn, YoruichiCatFx> Active = new Dictionary<Pawn, YoruichiCatFx>();

        private Pawn pawn;
        /// <summary>
        /// until is an absolute Time.time deadline, padded 0.5 s beyond the requested duration.
        /// </summary>
        private float until;
        private float t;
        private Transform body;
        private LineRenderer tail;
        /// <summary>
        /// last holds the pawn position from the previous frame and is used to measure movement.
        /// </summary>
        private Vector3 last;
        private float phase;
        private readonly List<Material> mats = new List<Material>();

        // Start the cat, or extend the deadline of the one already following this player.
        public static void Begin(Pawn pawn, float seconds)
        {
            // A registered cat that Unity has already destroyed compares equal to null, so the
            // code below replaces it with a fresh one.
            if (Active.TryGetValue(pawn, out YoruichiCatFx existing) && existing != null)
            {
                // Max means a shorter new request never cuts an existing cat short: a cat due at
                // 20 s that is asked for 3 more seconds at 10 s stays at 20 s.
                existing.until = Mathf.Max(existing.until, Time.time + seconds + 0.5f);
                return;
            }
            YoruichiCatFx fx = new GameObject("MOD_YoruichiCat").AddComponent<YoruichiCatFx>();
            Active[pawn] = fx;
            fx.Init(pawn, seconds);
        }

        public static void End(Pawn pawn)
        {
            if (pawn != null && Active.TryGetValue(pawn, out YoruichiCatFx fx) && fx != null)
                fx.Finish();
        }

        private void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            until = Time.time + seconds + 0.5f;
            last = pawn.transform.position;
            transform.position = last;

            // The cat appears out of a poof: the game's own one when it's there, a dark burst otherwise.
            if (!Fx.GamePoof(last + Vector3.up * 0.5f, 0.8f) && Fx.LineMaterial != null)
                SoulReaperDraw.Burst(last + Vector3.up * 0.5f, new Color(0.3f, 0.25f, 0.35f, 0.8f), 25, 2f, 0.3f, 0.6f);
            // Without the line material the cat is only an invisible root that follows the pawn
            // until the deadline or its death. body stays null, so Update stops right after moving
            // it.
            if (Fx.LineMaterial == null)
                return;

            Material black = Fx.Solid(Fx.YoruichiCatBlack, 0.05f, false);
            Material eye = Fx.Solid(Fx.YoruichiEye, 0.9f, false);
            if (black == null || eye == null)
                return;
            mats.Add(black);
            mats.Add(eye);

            body = new GameObject("cat").transform;
            body.SetParent(transform, false);
            // Body + head + ears + four legs + two gold eyes, all in one small puppet under body.
            SoulReaperDraw.Piece(body, PrimitiveType.Capsule, new Vector3(0f, 0.28f, 0f), new Vector3(0.22f, 0.25f, 0.22f), new Vector3(90f, 0f, 0f), black);
            SoulReaperDraw.Piece(body, PrimitiveType.Sphere, new Vector3(0f, 0.42f, 0.27f), new Vector3(0.2f, 0.18f, 0.19f), Vector3.zero, black);
            SoulReaperDraw.Piece(body, PrimitiveType.Cube, new Vector3(0.06f, 0.53f, 0.27f), new Vector3(0.06f, 0.07f, 0.03f), new Vector3(0f, 0f, 45f), black);
            SoulReaperDraw.Piece(body, PrimitiveType.Cube, new Vector3(-0.06f, 0.53f, 0.27f), new Vector3(0.06f, 0.07f, 0.03f), new Vector3(0f, 0f, 45f), black);
            SoulReaperDraw.Piece(body, PrimitiveType.Sphere, new Vector3(0.045f, 0.44f, 0.36f), new Vector3(0.035f, 0.03f, 0.02f), Vector3.zero, eye);
            SoulReaperDraw.Piece(body, PrimitiveType.Sphere, new Vector3(-0.045f, 0.44f, 0.36f), new Vector3(0.035f, 0.03f, 0.02f), Vector3.zero, eye);
            // Even and odd i put the legs on the two sides, and the first and second pairs put
            // them front and back: i 0 sits at (0.06, 0.12) and i 3 at (-0.06, -0.12).
            for (int i = 0; i < 4; i++)
            {
                float sx = i % 2 == 0 ? 0.06f : -0.06f;
                float sz = i < 2 ? 0.12f : -0.12f;
                SoulReaperDraw.Piece(body, PrimitiveType.Cylinder, new Vector3(sx, 0.08f, sz), new Vector3(0.05f, 0.08f, 0.05f), Vector3.zero, black);
            }

            tail = Fx.NewLine(body, "tail");
            tail.positionCount = 8;
            tail.sharedMaterial = black;
            tail.widthMultiplier = 0.045f;
            tail.startColor = tail.endColor = Color.white;

            RoundEvents.Started += Finish;
            RoundEvents.Ended += Finish;
        }

        // The cat poofs away where it last stood.
        private void Finish()
        {
            // Finish can be reached through a round event on a component that is already
            // destroyed; such a call does nothing.
            if (this == null)
                return;
            Vector3 at = transform.position + Vector3.up * 0.4f;
            if (!Fx.GamePoof(at, 0.8f) && Fx.LineMaterial != null)
                SoulReaperDraw.Burst(at, new Color(0.3f, 0.25f, 0.35f, 0.8f), 25, 2f, 0.3f, 0.6f);
            Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                Finish();
                return;
            }

            Vector3 now = pawn.transform.position;
            Vector3 step = now - last;
            step.y = 0f;
            // Speed is horizontal only because y is dropped. The floor on deltaTime avoids
            // dividing by zero on a zero-length frame.
            float speed = step.magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
            last = now;
            transform.position = now;
            if (body == null)
                return;

            // Scamper: a quick bob while they're moving, face the way they're going.
            phase += Time.deltaTime * (speed > 0.3f ? 10f + speed * 1.5f : 2f);
            float bob = speed > 0.3f ? Mathf.Abs(Mathf.Sin(phase)) * 0.06f : 0f;
            body.localPosition = Vector3.up * bob;
            // While moving, the cat faces its step; while standing, it turns to the pawn's
            // flattened forward. The Slerp factor of deltaTime * 12 spreads the turn over a few
            // frames.
            Vector3 facing = speed > 0.3f ? step : SoulReaperShared.Flat(pawn.transform.forward);
            if (facing.sqrMagnitude > 0.0001f)
                body.rotation = Quaternion.Slerp(body.rotation, Quaternion.LookRotation(facing.normalized), Time.deltaTime * 12f);

            // Tail: a few segments swishing behind.
            if (tail != null)
                for (int i = 0; i < tail.positionCount; i++)
                {
                    // u runs from 0 to 1 over the eight points. Sway is scaled by u, so the root
                    // stays put while the tip swings up to 0.08, rising from 0.3 to about 0.6 and
                    // ending at z -0.28 behind the body.
                    float u = i / (tail.positionCount - 1f);
                    Vector3 p = new Vector3(Mathf.Sin(t * 3f + u * 2f) * 0.08f * u, 0.3f + u * 0.3f + Mathf.Sin(u * 2.2f) * 0.05f, -0.22f - u * 0.18f + u * u * 0.12f);
                    tail.SetPosition(i, body.TransformPoint(p));
                }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Finish;
            RoundEvents.Ended -= Finish;
            // Removes the entry only if it still points to this cat, so a newer cat registered for
            // the same pawn is left in place.
            if (pawn != null && Active.TryGetValue(pawn, out YoruichiCatFx fx) && fx == this)
                Active.Remove(pawn);
        }
    }
}
