/*
 * Draws a gate that grows open, stays, then squeezes shut and destroys itself. It has three
 * shapes: a door, a hole and a slash. A gate with a nonzero id is registered in the static Active
 * map so CloseId can close it. Update runs everything on the gate's own clock t. closeAt stays
 * below zero while the gate is open, and it is set by Close, by the timeout, or, for a slash,
 * after 0.4 s. Round start or end destroys the gate outright.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // A gate opening on the spot. One effect whatever the shape, so a door and a hole
    // and a slash all open the same way and close the same way.
    //
    // The gate is a dark void inside a bright rim with a swirl drawn in it. It opens,
    // stays until its time runs out or it is closed by id, then squeezes shut.
    internal class FinralGateFx : MonoBehaviour
    {
        public static void CloseId(int id)
        {
            FinralGateFx g;
            // An unknown id does nothing, and so does an entry whose gate was already destroyed,
            // because Unity's null check catches destroyed objects.
            if (Active.TryGetValue(id, out g) && g != null) g.Close();
        }

        // kind: 0 a door, 1 a hole, 2 a slash.
        public void Init(int id, Vector3 at, float seconds, int kind, float yaw)
        {
            this.id = id;
            this.kind = kind;
            // A gate is kept open for at least 0.2 s.
            until = Time.time + Mathf.Max(0.2f, seconds);
            // Id 0 is never registered, so that gate cannot be closed by id. A later gate with the
            // same id replaces the entry, and the earlier gate can no longer be reached.
            if (id != 0) Active[id] = this;
            transform.position = at;

            frame = new GameObject("frame").transform;
            frame.SetParent(transform, false);
            // Any kind other than 1 or 2 falls to the door. The hole is tipped 90° to lie flat,
            // and the door is raised 1.15 units so its 2.2-unit height starts near the feet.
            switch (kind)
            {
                case 1:
                    width = 1.8f; height = 1.8f;
                    frame.localRotation = Quaternion.Euler(90f, yaw, 0f);
                    break;

                case 2:
                    width = 2.2f; height = 2.6f;
                    frame.localRotation = Quaternion.Euler(0f, yaw, 0f);
                    break;

                default:
                    width = 1.3f; height = 2.2f;
                    frame.localPosition = Vector3.up * 1.15f;
                    frame.localRotation = Quaternion.Euler(0f, yaw, 0f);
                    break;
            }

            voidMat = Fx.Tinted(Fx.FinralVoid);
            disc = Fx.Part(frame, PrimitiveType.Sphere, Vector3.zero,
                new Vector3(width, height, 0.04f), Vector3.zero, voidMat).transform;

            rim = CharmyShared.Ring(frame, "rim", 48);
            inner = CharmyShared.Ring(frame, "inner", 40);
            swirl = Fx.NewLine(frame, "swirl");
            swirl.positionCount = 40;
            rim.sharedMaterial = Fx.SoftLine;

            sparkles = Fx.NewParticles(transform, "sparkles", 200, 0f);

            // A gate does not outlive the round.
            RoundEvents.Started += Kill;
            // Both handlers are removed in OnDestroy.
            RoundEvents.Ended += Kill;
        }

        public void Close()
        {
            // Only the first close counts; later calls do not restart the squeeze.
            if (closeAt < 0f) closeAt = t;
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The gate begins closing once its time runs out, unless Close already started it.
            if (closeAt < 0f && Time.time >= until) closeAt = t;
            // The gate eases open over 0.3 s.
            float open = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.3f));

            // The gate squeezes shut over 0.3 s, or over 0.12 s for a slash. A door closed at t =
            // 2 is half shut at t = 2.15.
            float close = closeAt >= 0f
                ? Mathf.Clamp01((t - closeAt) / (kind == 2 ? 0.12f : 0.3f)) : 0f;
            // A slash is one cut: it is open and gone in a heartbeat.
            if (kind == 2 && closeAt < 0f && t > 0.4f) closeAt = t;

            // This block runs once: disabling the component stops Update, the visuals are hidden,
            // and destruction is delayed 0.6 s so the final sparkles can play.
            if (close >= 1f)
            {
                if (kind == 2)
                {
                    Fx.Slash(transform.position, frame.forward, Color.white, Fx.FinralRim, 1.2f, 1, 1);
                    Fx.Shake(transform.position, 10f, 0.2f);
                }
                if (sparkles != null)
                    for (int i = 0; i < 16; i++)
                        Fx.Emit(sparkles, frame.position,
                            Random.insideUnitSphere * 2.5f,
                            Random.Range(0.05f, 0.1f), 0.5f, Fx.FinralRim);
                Destroy(gameObject, 0.6f);
                enabled = false;
                if (disc != null) disc.gameObject.SetActive(false);
                rim.enabled = false; inner.enabled = false; swirl.enabled = false;
                return;
            }

            float sx = open;
            // Only the height collapses, to a floor of 0.02, so the gate pinches into a thin
            // horizontal sliver.
            float sy = Mathf.Max(0.02f, open * (1f - close));
            if (disc != null)
                disc.localScale = new Vector3(width * sx, height * sy, 0.04f);

            Vector3 c = frame.position;
            Vector3 right = frame.right;
            Vector3 up = frame.up;

            // The rim: a bright line, breathing a little.
            int n = rim.positionCount;
            for (int i = 0; i < n; i++)
            {
                float a = (float)i / n * Mathf.PI * 2f;
                // The rim swells by up to ±3%, with five bulges that travel around it.
                float breath = 1f + Mathf.Sin(a * 5f + t * 6f) * 0.03f;
                rim.SetPosition(i, c + (right * Mathf.Cos(a) * width * 0.5f * sx
                    + up * Mathf.Sin(a) * height * 0.5f * sy) * breath);
            }
            n = inner.positionCount;
            for (int i = 0; i < n; i++)
            {
                float a = (float)i / n * Mathf.PI * 2f - t * 2f;
                inner.SetPosition(i, c + right * Mathf.Cos(a) * width * 0.4f * sx
                    + up * Mathf.Sin(a) * height * 0.4f * sy - frame.forward * 0.01f);
            }

            // A swirl turning inside the gate.
            n = swirl.positionCount;
            for (int i = 0; i < n; i++)
            {
                // Dividing by n − 1 makes the last point reach u = 1, where r = 0 at the centre.
                // The spiral spans 2.5 turns.
                float u = (float)i / (n - 1);
                float a = u * Mathf.PI * 5f + t * 3f;
                float r = (1f - u) * 0.42f;
                swirl.SetPosition(i, c
                    + right * Mathf.Cos(a) * width * r * sx
                    + up * Mathf.Sin(a) * height * r * sy
                    - frame.forward * 0.02f);
            }

            Fx.SetLine(rim, Fx.FinralRim, 1f, 0.12f);
            Fx.SetLine(inner, Fx.FinralInner, 0.8f, 0.05f);
            Fx.SetLine(swirl, Fx.FinralInner, 0.5f, 0.03f);

            // On about 60% of frames a sparkle starts just outside the rim, at 0.6 of the size,
            // and moves toward the centre.
            if (sparkles != null && Random.value < 0.6f)
            {
                float a = Random.value * Mathf.PI * 2f;
                Vector3 p = c + right * Mathf.Cos(a) * width * 0.6f * sx
                    + up * Mathf.Sin(a) * height * 0.6f * sy;
                Fx.Emit(sparkles, p, (c - p) * 1.5f,
                    Random.Range(0.04f, 0.08f), 0.6f,
                    Random.value < 0.5f ? Fx.FinralRim : Fx.FinralInner);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            FinralGateFx g;
            // The entry is removed only if it still points to this gate, so a newer gate with the
            // same id keeps its entry.
            if (Active.TryGetValue(id, out g) && g == this) Active.Remove(id);
            if (voidMat != null) Destroy(voidMat);
        }

        private static readonly Dictionary<int, FinralGateFx> Active
            = new Dictionary<int, FinralGateFx>();
        private int id, kind;
        /// <summary>
        /// A closeAt of −1 means the gate has not started closing.
        /// </summary>
        private float until, t, width, height, closeAt = -1f;
        private Transform frame, disc;
        private Material voidMat;
        private LineRenderer rim, inner, swirl;
        private ParticleSystem sparkles;
    }
}
