/*
 * Client-side visuals built on the shared Fx helpers: flames that follow a burning NPC, bursts and
 * rings, each spawned as a new GameObject that carries its own component. Flames, Burst and Ring
 * do nothing while Fx.LineMaterial is null. Flames looks the NPC up by netId through
 * CharizardKit.NpcById and returns if it isn't found. CharizardFlamesFx emits about 45 particles a
 * second around its target until time runs out or the target is gone, then stops emitting and
 * lingers briefly before it destroys itself, or it is removed at round start or end.
 */
using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class CharizardKitFx
    {
        public static bool On { get { return Fx.LineMaterial != null; } }

        // Огни на горящем монстре (клиент): берёт NPC по netId и следует за его
        // Transform; исчезают, когда горение истекло или NPC пропал.
        public static void Flames(uint npcId, float seconds, Color color)
        {
            if (!On)
            {
                return;
            }
            NpcBehaviour npc = CharizardKit.NpcById(npcId);
            if (npc == null)
            {
                return;
            }
            GameObject go = new GameObject("MOD_CharizardFlames");
            go.AddComponent<CharizardFlamesFx>().Init(npc.transform, seconds, color);
        }

        public static void Burst(Vector3 at, float radius, Color core, Color glow, int count)
        {
            if (!On)
            {
                return;
            }
            GameObject go = new GameObject("MOD_KitBurst");
            go.AddComponent<CharizardBurstFx>().Init(at, radius, core, glow, count);
        }

        public static void Ring(Vector3 at, float radius, float time, Color color, float width)
        {
            if (!On)
            {
                return;
            }
            GameObject go = new GameObject("MOD_KitRing");
            go.AddComponent<CharizardRingFx>().Init(at, radius, time, color, width);
        }

        /// <summary>
        /// Forwards to Fx.NewParticles; the soft argument is not passed on.
        /// </summary>
        public static ParticleSystem Particles(Transform parent, string name, int max, float gravity, bool soft)
        {
            return Fx.NewParticles(parent, name, max, gravity);
        }

        /// <summary>
        /// Builds a point light with no shadows. If adding the component throws, it returns null,
        /// so callers must handle a null result.
        /// </summary>
        public static Light AddLight(GameObject go, Color c, float range = 4f, float intensity = 2f)
        {
            try
            {
                Light li = go.AddComponent<Light>();
                li.type = LightType.Point;
                li.color = c;
                li.range = range;
                li.intensity = intensity;
                li.shadows = LightShadows.None;
                return li;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Spaces the line's existing positionCount points evenly around the circle in the plane
        /// spanned by a and b. Wobble adds five lobes: with radius 2 and wobble 0.1, the radius
        /// swings between 1.8 and 2.2.
        /// </summary>
        public static void Circle(LineRenderer lr, Vector3 center, float radius, Vector3 a, Vector3 b, float wobble = 0f, float phase = 0f)
        {
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                float ang = (float)i / n * Mathf.PI * 2f;
                float rr = radius * (1f + wobble * Mathf.Sin(ang * 5f + phase));
                lr.SetPosition(i, center + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * rr);
            }
        }
    }

    internal class CharizardFlamesFx : MonoBehaviour
    {
        private Transform target;
        private float until;
        private Color color;
        private ParticleSystem ps;
        private float acc;

        public void Init(Transform target, float seconds, Color color)
        {
            this.target = target;
            this.color = color;
            // The duration is clamped to 0.2–30 s.
            until = Time.time + Mathf.Clamp(seconds, 0.2f, 30f);
            ps = Fx.NewParticles(transform, "flames", 160, -0.4f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) { Destroy(gameObject); } }

        private void Update()
        {
            if (target == null || Time.time >= until)
            {
                // Emission stops while live particles keep going. The object is destroyed 1.2 s
                // later, and disabling the component stops this block from running again.
                if (ps != null)
                {
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
                Destroy(gameObject, 1.2f);
                enabled = false;
                return;
            }
            // The accumulator gives 45 particles per second at any frame rate. A 0.05 s frame adds
            // 2.25, so two particles are emitted and 0.25 carries over.
            acc += Time.deltaTime * 45f;
            Vector3 center = target.position + Vector3.up * 0.9f;
            while (acc >= 1f)
            {
                acc -= 1f;
                Vector3 pos = center + new Vector3(UnityEngine.Random.Range(-0.45f, 0.45f),
                    UnityEngine.Random.Range(-0.7f, 0.5f), UnityEngine.Random.Range(-0.45f, 0.45f));
                // Each particle's colour is moved up to 35% of the way toward white.
                Color c = Color.Lerp(color, Color.white, UnityEngine.Random.value * 0.35f);
                Fx.Emit(ps, pos, Vector3.up * UnityEngine.Random.Range(0.6f, 1.6f)
                    + UnityEngine.Random.insideUnitSphere * 0.2f,
                    UnityEngine.Random.Range(0.12f, 0.3f), UnityEngine.Random.Range(0.3f, 0.6f), c);
            }
        }

        /// <summary>
        /// Unsubscribes so that round events don't keep a destroyed component in their handler
        /// lists.
        /// </summary>
        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
