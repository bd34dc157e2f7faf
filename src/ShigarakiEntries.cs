/*
 * Draws three short-lived crumbling effects from line renderers and particles: cracks and ash on
 * an upright plane, a swirling mist gate, and ground cracks spreading in a ring. Each component
 * gets one Init call that builds its lines and particle system and schedules its own destruction.
 * Update then animates everything from the elapsed time t that it keeps. The door and wave effects
 * fix random crack paths in Init and show a longer prefix of each path every frame. The gate
 * effect rebuilds its spirals every frame so they face the main camera.
 */
namespace JujutsuWand {
    using Mirror;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Rendering.Universal;
    using UnityEngine.TextCore;
    using UnityEngine.VFX;
    using YAPYAP;
    using static YAPYAP.CauldronPotionManager;
    using static UnityEngine.GraphicsBuffer;

    /// <summary>
    /// Cracks spread across an upright rectangle just in front of a center point, on the caster's
    /// side, while a single burst of ash drifts toward the caster; the whole effect lasts Life
    /// seconds.
    /// </summary>
    internal class ShigarakiDoorFx : MonoBehaviour {
        const float Life = 2f;
        readonly List<LineRenderer> cracks = new();
        /// <summary>
        /// paths[i] holds the fixed points for cracks[i]; both lists are filled in the same loop,
        /// so their indices line up.
        /// </summary>
        readonly List<Vector3[]> paths = new();
        ParticleSystem ash;
        float t;

        public void Init(Vector3 center, Vector3 extents, Pawn caster) {
            transform.position = center;
            // away is the horizontal direction from the center toward the caster, which puts the
            // crack plane on the caster's side; without a caster it falls back to world forward.
            var away = caster != null ? DomainHelpers.Flat(caster.transform.position - center).normalized : Vector3.forward;
            // A caster standing almost exactly above the center gives a near-zero flattened
            // vector, which has no usable direction.
            if (away.sqrMagnitude < 0.01f) away = Vector3.forward;
            var sideward = Vector3.Cross(Vector3.up, away).normalized;
            // Half sizes are clamped, so extents of (3, 1, 0.2) give halfWidth 2 and halfHeight 1.
            var halfWidth = Mathf.Clamp(Mathf.Max(extents.x, extents.z), 0.4f, 2f);
            var halfHeight = Mathf.Clamp(extents.y, 0.6f, 2.5f);
            var plane = center + away * 0.12f;
            for (int i = 0; i < 10; i++) {
                var line = ShigarakiFx.CrackLine(transform, 8);
                var points = new Vector3[8];
                var p = plane;
                // Each crack is a random walk: heading is a 2D direction jittered every step, with
                // x mapped to sideward and y to up, and each step is 22% of the half sizes.
                var heading = Random.insideUnitCircle.normalized;
                for (int k = 0; k < points.Length; k++) {
                    points[k] = p;
                    heading = (heading + Random.insideUnitCircle * 0.8f).normalized;
                    p += sideward * heading.x * halfWidth * 0.22f + Vector3.up * heading.y * halfHeight * 0.22f;
                    var offset = p - plane;
                    // Projecting the point back onto the plane and clamping it keeps every point
                    // inside the halfWidth by halfHeight rectangle; steps have no component along
                    // away, so the points stay on the plane.
                    var side = Mathf.Clamp(Vector3.Dot(offset, sideward), -halfWidth, halfWidth);
                    var up = Mathf.Clamp(offset.y, -halfHeight, halfHeight);
                    p = plane + sideward * side + Vector3.up * up;
                }
                paths.Add(points);
                cracks.Add(line);
            }
            ash = Fx.NewParticles(transform, "ash", 300, 0.35f);
            for (int i = 0; i < 120; i++) {
                // The 120 particles are emitted once: about three quarters use the ash colour and
                // the rest the crack colour, and all of them move toward the caster with some
                // random spread.
                Fx.Emit(ash, plane + sideward * Random.Range(-halfWidth, halfWidth)
                    + Vector3.up * Random.Range(-halfHeight, halfHeight), away * Random.Range(0.2f, 1.2f)
                    + Random.insideUnitSphere * 0.3f, Random.Range(0.04f, 0.12f), Random.Range(1f, 2f),
                    Random.value < 0.75f ? ShigarakiFx.Ash : ShigarakiFx.Crack);
            }
            // The object outlives Life by a tenth of a second, so the fade to zero finishes on
            // screen.
            Destroy(gameObject, Life + 0.1f);
        }
        void Update() {
            t += Time.deltaTime;
            // split rises from 0 to 1 over the first half second; fade holds at 1 until 1.2 s and
            // reaches 0 at Life.
            var split = Mathf.Clamp01(t / 0.5f);
            var fade = Mathf.Clamp01((Life - t) / 0.8f);
            for (int i = 0; i < cracks.Count; i++) {
                var path = paths[i];
                // At least two points are always shown; at t = 0.2, split is 0.4 and ceil(3.2)
                // gives 4 of the 8 points.
                var shown = Mathf.Clamp(Mathf.CeilToInt(split * path.Length), 2, path.Length);
                cracks[i].positionCount = shown;
                for (int k = 0; k < shown; k++) cracks[i].SetPosition(k, path[k]);
                Fx.SetLine(cracks[i], ShigarakiFx.Crack, fade, 0.05f);
            }
        }
    }

    /// <summary>
    /// Four spiral lines and mist gather at a point 1.05 above the given position, swell and
    /// collapse again over Life seconds.
    /// </summary>
    internal class ShigarakiGateFx : MonoBehaviour {
        const float Life = 1.3f;
        readonly List<LineRenderer> swirls = new();
        ParticleSystem mist;
        Vector3 c;
        float t;

        public void Init(Vector3 at) {
            c = at + Vector3.up * 1.05f;
            for (int i = 0; i < 4; i++) swirls.Add(GokuKitFx.Line(transform, "swirl" + i, 40, true));
            mist = Fx.NewParticles(transform, "mist", 300, -0.05f);
            Destroy(gameObject, Life + 0.6f);
        }
        void Update() {
            t += Time.deltaTime;
            var p = Mathf.Clamp01(t / Life);
            // k follows half a sine wave: 0 at the start, 1 at 0.65 s and 0 again at Life. It
            // scales the spiral radius, its opacity and the spread of the mist.
            var k = Mathf.Sin(p * Mathf.PI);
            var cam = Camera.main;
            // The spirals lie in the vertical plane facing the main camera; right is the
            // horizontal direction across the view.
            var toward = cam != null ? DomainHelpers.Flat(c - cam.transform.position).normalized : Vector3.forward;
            if (toward.sqrMagnitude < 0.01f) toward = Vector3.forward;
            var right = Vector3.Cross(Vector3.up, toward).normalized;
            for (int a = 0; a < swirls.Count; a++) {
                var line = swirls[a];
                int count = line.positionCount;
                for (int j = 0; j < count; j++) {
                    var u = (float)j / (count - 1);
                    // Each line turns 1.5 times along its length and spins at 5 + a radians per
                    // second, with a 1.6 radian offset per line so the lines don't overlap.
                    var angle = u * Mathf.PI * 3f + t * (5f + a) + a * 1.6f;
                    // The radius grows from 0.2k at the first point to 1.0k at the last; the
                    // ellipse is 0.75 wide and 1.1 tall.
                    var rr = (0.2f + u * 0.8f) * k;
                    line.SetPosition(j, c + right * Mathf.Cos(angle) * rr * 0.75f + Vector3.up * Mathf.Sin(angle) * rr * 1.1f);
                }
                Fx.SetLine(line, a % 2 == 0 ? ShigarakiFx.Mist : ShigarakiFx.Glint, k * 0.9f, 0.14f);
            }
            // Mist is only emitted while p < 1, so particles emitted earlier can keep playing
            // until the object is destroyed at Life + 0.6.
            if (mist != null && p < 1f) {
                for (int i = 0; i < 3; i++) {
                    var off = right * Random.Range(-0.8f, 0.8f) + Vector3.up * Random.Range(-1.1f, 1.1f);
                    Fx.Emit(mist, c + off * k, Random.insideUnitSphere * 0.5f, Random.Range(0.2f, 0.45f),
                        Random.Range(0.6f, 1.1f), ShigarakiFx.Mist);
                }
            }
        }
    }

    /// <summary>
    /// Ground cracks branch outward from a center point over the given seconds, ash rises from
    /// their growing tips, and a pale ring expands with them; everything fades after the growth
    /// finishes.
    /// </summary>
    internal class ShigarakiWaveFx : MonoBehaviour {
        readonly List<LineRenderer> cracks = new();
        readonly List<Vector3[]> paths = new();
        ParticleSystem ash;
        LineRenderer front;
        Vector3 c;
        float radius, seconds, t;

        public void Init(Vector3 center, float radius, float seconds) {
            c = center + Vector3.up * 0.06f;
            this.radius = Mathf.Clamp(radius, 1f, 40f);
            this.seconds = Mathf.Clamp(seconds, 0.2f, 10f);
            int n = 18;
            for (int i = 0; i < n; i++) {
                // The 18 cracks start at evenly spaced angles, each jittered by up to ±0.1
                // radians.
                var angle = (float)i / n * Mathf.PI * 2f + Random.Range(-0.1f, 0.1f);
                var dir = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                var points = new Vector3[16];
                var p = Vector3.zero;
                for (int k = 0; k < points.Length; k++) {
                    points[k] = p;
                    // Each step turns by up to 25 degrees and has length radius/16, so every path
                    // is radius long in total, though its end can land closer to the center.
                    dir = Quaternion.AngleAxis(Random.Range(-25f, 25f), Vector3.up) * dir;
                    p += dir * this.radius / points.Length;
                }
                paths.Add(points);
                cracks.Add(ShigarakiFx.CrackLine(transform, 16));
            }
            front = GokuKitFx.Line(transform, "front", 72, true);
            ash = Fx.NewParticles(transform, "ash", 600, 0.2f);
            // The object lives for seconds + 2.2; fade starts at seconds + 0.8 and reaches 0 at
            // seconds + 2, and paths are stored relative to the center c.
            Destroy(gameObject, this.seconds + 2.2f);
        }
        void Update() {
            t += Time.deltaTime;
            var grow = Mathf.Clamp01(t / seconds);
            var fade = Mathf.Clamp01((seconds + 2f - t) / 1.2f);
            for (int i = 0; i < cracks.Count; i++) {
                var path = paths[i];
                var shown = Mathf.Clamp(Mathf.CeilToInt(grow * path.Length), 2, path.Length);
                cracks[i].positionCount = shown;
                for (int k = 0; k < shown; k++) cracks[i].SetPosition(k, c + path[k]);
                Fx.SetLine(cracks[i], ShigarakiFx.Crack, fade, 0.09f);
                // While the cracks are still growing, each crack's current tip has a 50% chance
                // per frame to throw out one rising ash particle.
                if (grow < 1f && ash != null && Random.value < 0.5f) {
                    Fx.Emit(ash, c + path[shown - 1], Vector3.up * Random.Range(0.5f, 1.5f)
                        + Random.insideUnitSphere * 0.3f, Random.Range(0.08f, 0.2f), 1.3f, ShigarakiFx.Ash);
                }
            }
            // The front ring has radius × grow, with a minimum of 0.1, and its opacity drops from
            // 0.6 to 0 as grow reaches 1.
            GokuKitFx.Circle(front, c + Vector3.up * 0.1f, Vector3.right, Vector3.forward,
                Mathf.Max(0.1f, radius * grow), 0.04f, t * 3f);
            Fx.SetLine(front, ShigarakiFx.Pale, (1f - grow) * 0.6f, 0.4f);
        }
    }
}
