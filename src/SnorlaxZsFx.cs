/*
 * Spawns a Z glyph every 0.55 s above a followed transform while its time lasts and the target
 * exists and is active. Each Z faces the camera and floats and fades over 1.8 s, and an optional
 * pulsing bubble shows only during that time. Init sets the target, height and duration and hooks
 * round events, and Stop ends spawning early. Update keeps the object over the target and destroys
 * it once spawning has ended and the last Z is gone.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Drowsy z's and an optional pale bubble over a sleeping pawn's head — camera-facing Z shapes
    /// that float up and fade. Stops making z's on its own when the time runs out or the target
    /// goes away (they keep floating up and out); bubble only while still awake. Own round lifetime.
    /// </summary>
    internal class SnorlaxZsFx : MonoBehaviour
    {
        /// <summary>
        /// One floating Z: its line, the t it was born at, its base size and a random phase for its
        /// sideways sway.
        /// </summary>
        private class Z
        {
            public LineRenderer Line;
            public float Born;
            public float Size;
            public float Sway;
        }

        private Transform target;
        private float height;
        private float until;
        private float nextZ;
        private float t;
        private readonly List<Z> zs = new List<Z>();
        private Transform bubble;
        private Material bubbleMat;

        public void Init(Transform target, float height, float seconds, bool withBubble)
        {
            this.target = target;
            this.height = height;
            // The requested duration is clamped to 0.2–120 s.
            until = Time.time + Mathf.Clamp(seconds, 0.2f, 120f);
            if (withBubble)
            {
                bubbleMat = Fx.Tinted(new Color(0.75f, 0.9f, 1f, 0.45f));
                bubble = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero,
                    Vector3.one * 0.2f, Vector3.zero, bubbleMat).transform;
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>Stop spawning new z's; existing ones drift out and fade. The bubble goes right away.</summary>
        public void Stop()
        {
            // Because of Min, Stop can only bring the end forward, never extend it.
            until = Mathf.Min(until, Time.time);
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // awake gates both spawning and the bubble. Once it is false, the object only waits
            // for the remaining Zs to expire.
            bool awake = target != null && target.gameObject.activeInHierarchy && Time.time < until;
            if (target != null) transform.position = target.position + Vector3.up * height;

            if (awake && Time.time >= nextZ)
            {
                nextZ = Time.time + 0.55f;
                var line = Fx.NewLine(transform, "z");
                line.positionCount = 4;
                line.useWorldSpace = true;
                line.numCapVertices = 1;
                zs.Add(new Z { Line = line, Born = t, Size = Random.Range(0.12f, 0.2f), Sway = Random.Range(0f, 6f) });
            }

            var cam = Camera.main;
            Vector3 r = cam != null ? cam.transform.right : Vector3.right;
            Vector3 u = cam != null ? cam.transform.up : Vector3.up;
            for (int i = zs.Count - 1; i >= 0; i--)
            {
                Z z = zs[i];
                float age = t - z.Born;
                if (age > 1.8f || z.Line == null)
                {
                    if (z.Line != null) Destroy(z.Line.gameObject);
                    zs.RemoveAt(i);
                    continue;
                }
                // Size grows 60% per second of age: 1.6× at 1 s and 2.08× at 1.8 s.
                float size = z.Size * (1f + age * 0.6f);
                Vector3 center = transform.position + Vector3.up * age * 0.55f + r * (0.25f + Mathf.Sin(age * 3f + z.Sway) * 0.15f);
                // The points go top-left, top-right, bottom-left, bottom-right along the camera
                // axes. Joined in that order they draw a Z that faces the viewer.
                z.Line.SetPosition(0, center - r * size + u * size);
                z.Line.SetPosition(1, center + r * size + u * size);
                z.Line.SetPosition(2, center - r * size - u * size);
                z.Line.SetPosition(3, center + r * size - u * size);
                // Alpha ramps in over 0.2 s, holds, then fades between 1.2 and 1.8 s, reaching 0
                // just as the Z is removed.
                float alpha = Mathf.Clamp01(age / 0.2f) * (1f - Mathf.Clamp01((age - 1.2f) / 0.6f));
                Fx.SetLine(z.Line, Fx.SnorlaxZ, alpha, 0.04f + size * 0.12f);
            }

            if (bubble != null)
            {
                float p = Mathf.Sin(t * 2.2f) * 0.5f + 0.5f;
                bubble.gameObject.SetActive(awake);
                bubble.position = transform.position + r * -0.3f + Vector3.down * 0.55f;
                bubble.localScale = Vector3.one * Mathf.Lerp(0.08f, 0.32f, p);
            }

            // Destroys the object once spawning has ended and the last Z has expired.
            if (!awake && zs.Count == 0) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (bubbleMat != null) Destroy(bubbleMat);
        }
    }
}
