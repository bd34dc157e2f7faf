/*
 * drives a client-side clay bomb that walks or flies toward a point or a networked target until
 * its time runs out. A static registry keeps one instance per key: Init replaces any earlier one,
 * and Boom removes it. Each Update asks Goal where to go, steps the shared mover toward it, and
 * smooths the heading. It then animates the wings or legs, and 2.5 s after the fuse it puffs dust
 * and destroys itself. OnDestroy unregisters only the instance that still owns its key and
 * destroys the materials it made.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    // local visual for a clay bomb: a flying bird or a crawling spider that chases a target
    // or a point until its fuse runs out. the model is cosmetic only.
    internal class DeidaraBombFx : MonoBehaviour
    {
        /// <summary>
        /// registry key, shared with Boom and OnDestroy.
        /// </summary>
        private int key;
        private bool flying;
        private bool toPoint;
        private uint targetId;
        private Vector3 point;
        /// <summary>
        /// t is the number of seconds since Init.
        /// </summary>
        private float speed, fuse, t;
        private readonly DeidaraMover mover = new DeidaraMover();
        private readonly DeidaraTargetPoint targetPoint = new DeidaraTargetPoint();
        /// <summary>
        /// horizontal facing, smoothed toward the direction of movement.
        /// </summary>
        private Vector3 heading = Vector3.forward;
        private Transform caster, model, wingL, wingR;
        private readonly List<Transform> legs = new List<Transform>();
        /// <summary>
        /// last resolved goal, used when the target can no longer be found.
        /// </summary>
        private Vector3 lastGoal;
        private ParticleSystem dust;
        /// <summary>
        /// materials created in Init, destroyed in OnDestroy.
        /// </summary>
        private readonly List<Material> mats = new List<Material>();

        /// <summary>
        /// static, so it is shared by every bomb on this client.
        /// </summary>
        private static readonly Dictionary<int, DeidaraBombFx> Active = new Dictionary<int, DeidaraBombFx>();

        /// <summary>
        /// destroys the bomb registered under key. An unknown key does nothing, and the entry is
        /// dropped even if it held an already-destroyed object.
        /// </summary>
        public static void Boom(int key, Vector3 at)
        {
            if (Active.TryGetValue(key, out var existing) && existing != null) Destroy(existing.gameObject);
            Active.Remove(key);
        }

        /// <summary>
        /// bit 0 of kind clear means a flying bird and set means a spider; bit 1 set means it heads
        /// to a point. kind 3 is a spider going to a point. target is a distance for points and a
        /// network id otherwise.
        /// </summary>
        public void Init(int key, Vector3 start, float target, int kind, float yaw, float speed, float fuse, Transform caster)
        {
            this.key = key;
            this.caster = caster;
            flying = (kind & 1) == 0;
            toPoint = (kind & 2) != 0;
            // speed is kept to 0.5–40 and the fuse to 0.3–30 s.
            this.speed = Mathf.Clamp(speed, 0.5f, 40f);
            this.fuse = Mathf.Clamp(fuse, 0.3f, 30f);
            mover.Pos = start;
            Vector3 dir = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            if (toPoint)
            {
                // the point lies at least 1 m ahead along yaw and is dropped to the ground from
                // 0.5 up. It is then lifted 0.6 for birds or 0.05 for spiders.
                point = Combat.GroundBelow(start + dir * Mathf.Max(1f, target) + Vector3.up * 0.5f, caster, 6f) + Vector3.up * (flying ? 0.6f : 0.05f);
                heading = dir;
            }
            else targetId = (uint)Mathf.RoundToInt(target);
            // a chasing bomb starts with its own start as the fallback goal, so it holds still
            // until the target resolves.
            lastGoal = toPoint ? point : start;

            // Destroy is deferred, so the replaced bomb's OnDestroy later sees this instance under
            // the key and leaves the entry alone.
            if (Active.TryGetValue(key, out var existing) && existing != null) Destroy(existing.gameObject);
            Active[key] = this;

            var clay = DeidaraLook.Clay(Fx.DeidaraClay, 0.08f);
            var dark = Fx.Solid(Fx.DeidaraClayDark, 0f, false);
            mats.Add(clay);
            mats.Add(dark);
            if (flying) model = DeidaraModels.SmallBird(transform, 1.6f, clay, dark, out wingL, out wingR);
            else model = DeidaraModels.GameSpider(transform, clay) ?? DeidaraModels.Spider(transform, 1.7f, clay, dark, legs);
            transform.position = start;

            dust = Fx.NewParticles(transform, "dust", 80, -0.02f);
            for (int i = 0; i < 8; i++)
                Fx.Emit(dust, start + UnityEngine.Random.insideUnitSphere * 0.1f, UnityEngine.Random.insideUnitSphere * 0.6f, UnityEngine.Random.Range(0.08f, 0.16f), UnityEngine.Random.Range(0.3f, 0.5f), new Color(1f, 1f, 1f, 0.5f));
        }

        /// <summary>
        /// root is the target transform handed to the mover. It is null for point goals and for the
        /// fallback.
        /// </summary>
        private Vector3 Goal(out Transform root)
        {
            root = null;
            if (toPoint) return point;
            if (targetId != 0 && NetworkClient.spawned.TryGetValue(targetId, out var identity) && identity != null)
            {
                root = identity.transform;
                // the position is stored so the bomb heads to the last seen spot if the target
                // despawns.
                return lastGoal = targetPoint.Of(identity.GetComponent<NpcBehaviour>(), null, identity.gameObject, out _);
            }
            return lastGoal;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // total lifetime is fuse + 2.5 s, ending in a ten-puff dust burst.
            if (t > fuse + 2.5f)
            {
                if (dust != null)
                    for (int i = 0; i < 10; i++)
                        Fx.Emit(dust, mover.Pos, UnityEngine.Random.insideUnitSphere, UnityEngine.Random.Range(0.08f, 0.15f), 0.5f, new Color(0.9f, 0.88f, 0.84f, 0.6f));
                Destroy(gameObject);
                return;
            }
            Vector3 goal = Goal(out Transform highTarget);
            Vector3 before = mover.Pos;
            Vector3 p = mover.Step(goal, speed, dt, flying, caster, highTarget);
            Vector3 d = p - before;
            d.y = 0f;
            // framerate-independent smoothing. At 60 fps (dt ≈ 0.0167) the heading turns about 18%
            // of the way each frame.
            if (d.sqrMagnitude > 1e-6f) heading = Vector3.Slerp(heading, d.normalized, 1f - Mathf.Exp(-dt * 12f));
            // without a model the bomb still moves, but nothing is shown or animated.
            if (model == null) return;
            // birds bob ±0.05 at 9 radians per second.
            transform.position = p + (flying ? Vector3.up * Mathf.Sin(t * 9f) * 0.05f : Vector3.zero);
            if (heading.sqrMagnitude > 1e-4f) transform.rotation = Quaternion.LookRotation(heading);
            if (flying)
            {
                // seven flaps per second, ±55°, with the two wings mirrored.
                float flap = Mathf.Sin(t * Mathf.PI * 2f * 7f) * 55f;
                if (wingL != null) wingL.localRotation = Quaternion.Euler(0f, 0f, -flap);
                if (wingR != null) wingR.localRotation = Quaternion.Euler(0f, 0f, flap);
                return;
            }
            for (int i = 0; i < legs.Count; i++)
            {
                var leg = legs[i];
                if (leg == null) continue;
                // indices 0–3 are left and 4–7 are right, matching Spider's build order. The two
                // sides run half a cycle apart, and each pair is offset 1.6 rad.
                float side = i < 4 ? -1f : 1f;
                int pair = i % 4;
                float gait = Mathf.Sin(t * 22f + pair * 1.6f + (side > 0 ? Mathf.PI : 0f)) * 18f;
                // the base yaw repeats Spider's splay. The forward lift (x rotation) is applied
                // only on the positive half of the gait.
                leg.localRotation = Quaternion.Euler(Mathf.Max(0f, gait) * 0.6f, (pair - 1.5f) * 22f * side + gait, 0f);
            }
            // a chance of dt × 10 per frame gives about ten trail puffs a second.
            if (dust != null && UnityEngine.Random.value < dt * 10f)
                Fx.Emit(dust, p, UnityEngine.Random.insideUnitSphere * 0.2f + Vector3.up * 0.2f, UnityEngine.Random.Range(0.05f, 0.1f), 0.4f, new Color(0.7f, 0.65f, 0.58f, 0.4f));
        }

        private void OnDestroy()
        {
            // the owner check stops a replaced bomb from unregistering its successor.
            if (Active.TryGetValue(key, out var cur) && cur == this) Active.Remove(key);
            foreach (var m in mats) if (m != null) Destroy(m);
        }
    }
}
