/*
 * Tracks live Gojo blue effects in a static map keyed by string. A shared base destroys each
 * effect when a round starts or ends and frees the materials it made. GojoBlueFx registers itself
 * in Init, then grows a core, a translucent shell, a light and four rings, pulsing and pulling
 * motes inward until life runs out or Collapse is called. Collapsing bursts motes outward and
 * swells and fades the shell over 0.45, then destroys the object. Take hands an effect to a caller
 * by spell and id, and OnDestroy unregisters it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand {
    // Registry of live blue FX, keyed by the spell instance plus an id so several blues keep their identity.
    internal static class GojoFxRegistry {
        /// <summary>
        /// A null spell maps to 0, so null-spell effects are told apart by id alone; spell instance
        /// 123 with id 2 gives the key "123:2".
        /// </summary>
        private static string Key(YAPYAP.Spell spell, int id) => (spell != null ? spell.GetInstanceID() : 0) + ":" + id;

        /// <summary>
        /// Replaces any effect already under the key without destroying it.
        /// </summary>
        public static void Add(YAPYAP.Spell spell, int id, MonoBehaviour fx) { Live[Key(spell, id)] = fx; }

        public static bool Take(YAPYAP.Spell spell, int id, out MonoBehaviour fx) {
            string k = Key(spell, id);
            // The key is removed whether or not it holds a live effect, so an entry whose effect
            // was destroyed is cleared and reported as false.
            if (Live.TryGetValue(k, out fx) && fx != null) { Live.Remove(k); return true; }
            Live.Remove(k);
            fx = null;
            return false;
        }

        public static void Remove(MonoBehaviour fx) {
            string victim = null;
            // A linear scan by value; if one effect sits under several keys, only the last match
            // is removed.
            foreach (var kv in Live) if (kv.Value == fx) victim = kv.Key;
            if (victim != null) Live.Remove(victim);
        }

        private static readonly Dictionary<string, MonoBehaviour> Live = new Dictionary<string, MonoBehaviour>();
    }

    // Shared plumbing for the Gojo blue FX: round-event cleanup and material tracking.
    internal abstract class GojoFxBase : MonoBehaviour {
        protected readonly List<Material> mats = new List<Material>();

        protected virtual void Awake() {
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>
        /// this != null uses Unity's destroyed-object check, so a call on an already destroyed
        /// component does nothing.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        protected Material Glass(Color c) {
            var m = Fx.Tinted(c);
            mats.Add(m);
            return m;
        }

        protected Material Glow(Color c, float glow) {
            var m = Fx.Solid(c, glow);
            if (m != null) mats.Add(m);
            return m;
        }

        protected Transform Ball(string name, Material m) {
            var go = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one, Vector3.zero, m);
            go.name = name;
            return go.transform;
        }

        protected LineRenderer Ring(string name, int points) {
            var lr = Fx.NewLine(transform, name);
            lr.sharedMaterial = Fx.SoftLine;
            lr.loop = true;
            lr.positionCount = points;
            return lr;
        }

        /// <summary>
        /// Spreads the line's existing points evenly around a circle of radius r in the plane of a
        /// and b, which must be perpendicular unit vectors; with 36 points, each step is 10°.
        /// </summary>
        protected static void Circle(LineRenderer lr, Vector3 c, Vector3 a, Vector3 b, float r) {
            int n = lr.positionCount;
            for (int i = 0; i < n; i++) {
                var ang = (float)i / n * Mathf.PI * 2f;
                lr.SetPosition(i, c + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * r);
            }
        }

        /// <summary>
        /// Unsubscribing stops the static round events from keeping dead components. Every material
        /// made through Glass or Glow is destroyed along with the effect.
        /// </summary>
        protected virtual void OnDestroy() {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            GojoFxRegistry.Remove(this);
            foreach (var m in mats) if (m != null) Destroy(m);
        }
    }

    // A glowing blue sphere with a pulsing shell, contracting rings and inward motes.
    internal class GojoBlueFx : GojoFxBase {
        private readonly List<LineRenderer> rings = new List<LineRenderer>();
        private readonly List<Vector3> ringA = new List<Vector3>();
        private readonly List<Vector3> ringB = new List<Vector3>();
        private Vector3 point;
        private float radius;
        private float life;
        private float t;
        private Transform core;
        private Transform shell;
        private Material shellMat;
        private ParticleSystem motes;
        private Light lamp;
        private bool collapsing;
        private float collapseAt;

        public void Init(YAPYAP.Spell spell, Vector3 point, float radius, float seconds, int id) {
            this.point = point;
            this.radius = radius;
            // The effect collapses itself one second after the requested seconds.
            life = seconds + 1f;
            transform.position = point;
            GojoFxRegistry.Add(spell, id, this);
            core = Ball("core", Glow(Fx.GojoBlueDeep, 2.5f));
            shellMat = Glass(new Color(Fx.GojoBlueGlow.r, Fx.GojoBlueGlow.g, Fx.GojoBlueGlow.b, 0.3f));
            shell = Ball("shell", shellMat);
            for (var i = 0; i < 4; i++) {
                rings.Add(Ring("ring" + i, 36));
                var axis = Random.onUnitSphere;
                // a is perpendicular to the random axis and b is perpendicular to both, giving
                // each ring its own tilted plane.
                var a = Vector3.Cross(axis, Random.onUnitSphere).normalized;
                ringA.Add(a);
                ringB.Add(Vector3.Cross(axis, a).normalized);
            }
            motes = Fx.NewParticles(transform, "motes", 500, 0f);
            lamp = Fx.AddLight(gameObject, Fx.GojoBlueGlow, radius * 1.4f);
        }

        // Starts already collapsing.
        public void InitCollapsed(Vector3 point, float radius) {
            this.point = point;
            this.radius = radius;
            life = 2f;
            transform.position = point;
            core = Ball("core", Glow(Fx.GojoBlueDeep, 2.5f));
            shellMat = Glass(new Color(Fx.GojoBlueGlow.r, Fx.GojoBlueGlow.g, Fx.GojoBlueGlow.b, 0.3f));
            shell = Ball("shell", shellMat);
            motes = Fx.NewParticles(transform, "motes", 500, 0f);
            lamp = Fx.AddLight(gameObject, Fx.GojoBlueGlow, radius * 1.4f);
            Collapse();
        }

        public void Collapse() {
            // Only the first call counts; collapseAt anchors the 0.45 shrink to the current t.
            if (collapsing) return;
            collapsing = true;
            collapseAt = t;
            for (int i = 0; i < 70; i++) {
                var dir = Random.onUnitSphere;
                Fx.Emit(motes, point + dir * 0.3f, dir * Random.Range(4f, 11f), Random.Range(0.08f, 0.2f), Random.Range(0.3f, 0.6f),
                    Color.Lerp(Fx.GojoBlueGlow, Color.white, Random.value * 0.5f));
            }
            foreach (var r in rings) if (r != null) r.enabled = false;
        }

        private void Update() {
            float dt = Time.deltaTime;
            t += dt;
            if (collapsing) {
                var u = (t - collapseAt) / 0.45f;
                if (u >= 1f) { Destroy(gameObject); return; }
                // The shell eases from 0.6 out to 0.7 of radius along the square root of u,
                // reaching halfway at u=0.25.
                var r = Mathf.Lerp(0.6f, radius * 0.7f, Mathf.Sqrt(u));
                if (shell != null) shell.localScale = Vector3.one * r * 2f;
                Fx.SetColor(shellMat, new Color(0.8f, 0.92f, 1f, 0.55f * (1f - u)));
                if (core != null) core.localScale = Vector3.one * 0.9f * (1f - u);
                if (lamp != null) lamp.intensity = 8f * (1f - u);
                return;
            }
            if (t >= life) { Collapse(); return; }
            var grow = Mathf.Clamp01(t / 0.35f);
            var beat = 1f + Mathf.Sin(t * 14f) * 0.06f;
            if (core != null) core.localScale = Vector3.one * 0.9f * grow * beat;
            if (shell != null) shell.localScale = Vector3.one * 2.2f * grow * (1f + Mathf.Sin(t * 9f) * 0.08f);
            Fx.SetColor(shellMat, new Color(Fx.GojoBlueGlow.r, Fx.GojoBlueGlow.g, Fx.GojoBlueGlow.b, 0.32f * grow));
            if (lamp != null) lamp.intensity = 4f * grow;
            // Contracting rings.
            for (int i = 0; i < rings.Count; i++) {
                // Rings are offset by a quarter phase, and each cycles about every 1.11. A ring
                // shrinks from 0.55 of radius toward 0.4 while growing brighter and wider, then
                // snaps back out.
                var u = (t * 0.9f + (float)i / rings.Count) % 1f;
                var r = Mathf.Lerp(radius * 0.55f, 0.4f, u * u);
                Circle(rings[i], point, ringA[i], ringB[i], r);
                Fx.SetLine(rings[i], Fx.GojoBlueGlow, 0.75f * u * grow, 0.06f + 0.06f * u);
            }
            // Inward motes.
            var n = Mathf.RoundToInt(dt * 140f);
            for (int i = 0; i < n; i++) {
                var dir = Random.onUnitSphere;
                var d = Random.Range(radius * 0.4f, radius * 0.9f);
                var life = Random.Range(0.35f, 0.7f);
                // A speed of d / life carries each mote the distance d back to point over the
                // lifetime value it is given.
                Fx.Emit(motes, point + dir * d, -dir * (d / life), Random.Range(0.05f, 0.13f), life,
                    Color.Lerp(Fx.GojoBlueGlow, Fx.GojoBlueDeep, Random.value * 0.6f));
            }
        }
    }
}
