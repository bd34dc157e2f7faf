using UnityEngine;
using YAPYAP;
using FMODUnity;
using static JujutsuWand.Fx;

namespace JujutsuWand
{
    /// <summary>
    /// Orihime knife: one small winged knife that flies from a point to a target point, trailing a
    /// thin line, and plays an impact sound and a burst when it arrives.
    /// </summary>
    internal class OrihimeKotenFx : MonoBehaviour
    {
        private Vector3 from;
        private Vector3 to;
        private float travel;
        private float t;
        private EventReference impact;
        private Transform body;
        private Transform wingL;
        private Transform wingR;
        private Material mat;
        private Material wingMat;
        private LineRenderer trail;

        public void Init(Vector3 from, Vector3 to, float travel, EventReference impact)
        {
            this.from = from;
            this.to = to;
            this.travel = travel;
            this.impact = impact;
            transform.position = from;
            // The knife faces along its flight.
            Vector3 dir = to - from;
            // LookRotation needs a non-zero direction, so a zero-length flight keeps the identity
            // rotation.
            transform.rotation = dir.sqrMagnitude > 1e-4f ? Quaternion.LookRotation(dir.normalized) : Quaternion.identity;
            mat = Tinted(OrihimeWarm);
            wingMat = Tinted(new Color(1f, 0.85f, 0.5f, 0.6f));
            body = new GameObject("body").transform;
            body.SetParent(transform, false);
            // A blade, a grip sphere, two wings, and a thin line out the back as the motion trail.
            Part(body, PrimitiveType.Cube, Vector3.zero, new Vector3(.05f, .05f, .45f), new Vector3(0f, 0f, 45f), mat);
            Part(body, PrimitiveType.Sphere, new Vector3(0, 0, -.1f), Vector3.one * .12f, Vector3.zero, mat);
            wingL = Part(body, PrimitiveType.Cube, new Vector3(-.16f, 0, -.1f), new Vector3(.25f, .015f, .14f), Vector3.zero, wingMat).transform;
            wingR = Part(body, PrimitiveType.Cube, new Vector3(.16f, 0, -.1f), new Vector3(.25f, .015f, .14f), Vector3.zero, wingMat).transform;
            trail = OrihimeKit.Line(transform, "trail", 2, loop: false);
            // Unsubscribed in OnDestroy.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>A round started or ended: the effect should not still be standing there.</summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / travel);
            Vector3 pos = Vector3.Lerp(from, to, k);
            transform.position = pos;
            // Wings swing ±35° at 50 rad/s, about 8 flaps a second.
            float wing = Mathf.Sin(t * 50f) * 35f;
            if (wingL != null) wingL.localRotation = Quaternion.Euler(0, 0, wing);
            if (wingR != null) wingR.localRotation = Quaternion.Euler(0, 0, -wing);
            if (trail != null)
            {
                // The tail of the trail lags a quarter of the path behind the knife and is held at
                // the start point early in the flight.
                trail.SetPosition(0, Vector3.Lerp(from, to, Mathf.Max(0f, k - .25f)));
                trail.SetPosition(1, pos);
                SetLine(trail, OrihimeGold, .8f, .05f);
            }
            // Impact sound and burst play once, because the object is destroyed in the same frame.
            if (k >= 1f)
            {
                Fx.PlaySound(impact, to);
                OrihimeBurstFx.Spawn(to, .7f, OrihimeWarm, OrihimeGold, .35f);
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (mat != null) Destroy(mat);
            if (wingMat != null) Destroy(wingMat);
        }
    }
}
