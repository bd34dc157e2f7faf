/*
 * Spawns and animates an ink lion effect and the splash it leaves behind. Launch keys each lion by
 * an integer id in a shared static dictionary and ends any lion already holding that id. SplashFor
 * ends the lion for an id. Each lion hops from start to land in 0.35 s, then steers toward a
 * networked target while following the floor, and bursts with a splash after 6 s. Burst and
 * OnDestroy remove the dictionary entry only while it still points at that same instance, so a
 * replacement lion keeps its slot. SaiInkSplashFx sprays drops, grows a floor stain, fades it over
 * 3.2 s, then destroys itself and its material.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // An ink lion: it leaps from the start point to where it lands, then
    // runs after its target until it bursts.
    internal class SaiLionFx : MonoBehaviour
    {
        /// <summary>
        /// Maps a launch id to its live lion, so at most one lion per id is tracked; entries leave
        /// only through Burst or OnDestroy.
        /// </summary>
        static readonly Dictionary<int, SaiLionFx> Active = new Dictionary<int, SaiLionFx>();

        public static void Launch(int id, uint targetId, Vector3 start, Vector3 land, float speed)
        {
            // Without the shared line material nothing is spawned, and the call returns without
            // any signal.
            if (Fx.LineMaterial == null) return;
            SaiLionFx old;
            // Reusing an id ends the earlier lion at its current position without a splash before
            // the new one is registered.
            if (Active.TryGetValue(id, out old) && old != null) old.Burst(old.pos, false);
            var go = new GameObject("MOD_SaiLion");
            var lion = go.AddComponent<SaiLionFx>();
            lion.Init(id, targetId, start, land, speed);
            Active[id] = lion;
        }

        public static void SplashFor(int id, Vector3 at)
        {
            SaiLionFx lion;
            if (Active.TryGetValue(id, out lion) && lion != null) lion.Burst(at, false);
        }

        static Material inkMat, whiteMat;
        /// <summary>
        /// Created on first use and shared by all lions; Unity's overloaded null check also
        /// rebuilds the material if it was destroyed.
        /// </summary>
        static Material Ink { get { return inkMat != null ? inkMat : inkMat = SaiInk.Body(); } }
        static Material White { get { return whiteMat != null ? whiteMat : whiteMat = SaiInk.White(); } }

        int id;
        Transform target;
        NpcBehaviour npc;
        Vector3 start, land, heading;
        float speed, t;
        Vector3 pos;
        Transform model, head, tail;
        readonly List<Transform> legs = new List<Transform>();
        ParticleSystem drips;

        /// <summary>
        /// A targetId of 0, or one not found in NetworkClient.spawned, leaves target null, and
        /// Update then keeps the lion running along its launch heading.
        /// </summary>
        void Init(int id, uint targetId, Vector3 start, Vector3 land, float speed)
        {
            this.id = id;
            this.start = start; this.land = land; this.speed = speed;
            pos = start;
            heading = DomainHelpers.Flat(land - start);
            NetworkIdentity ni;
            if (targetId != 0 && NetworkClient.spawned.TryGetValue(targetId, out ni) && ni != null)
            {
                target = ni.transform;
                npc = target.GetComponent<NpcBehaviour>();
            }
            model = new GameObject("lion").transform;
            model.SetParent(transform, false);
            Build(model);
            drips = Fx.NewParticles(transform, "drips", 200, 0.8f);
            transform.position = start;
            transform.rotation = Quaternion.LookRotation(heading);
        }

        /// <summary>
        /// Local +z is the lion's forward, because the root is turned to face heading; head, tail
        /// and legs get their own pivot transforms so Update can rotate them.
        /// </summary>
        void Build(Transform m)
        {
            Material ink = Ink, white = White;
            // body, chest, head
            Fx.Part(m, PrimitiveType.Sphere, new Vector3(0f, 0.55f, -0.1f), new Vector3(0.42f, 0.4f, 0.95f), Vector3.zero, ink);
            Fx.Part(m, PrimitiveType.Sphere, new Vector3(0f, 0.62f, 0.28f), new Vector3(0.5f, 0.5f, 0.5f), Vector3.zero, ink);
            head = new GameObject("head").transform;
            head.SetParent(m, false);
            head.localPosition = new Vector3(0f, 0.82f, 0.55f);
            Fx.Part(head, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.34f, 0.32f, 0.36f), Vector3.zero, ink);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, -0.07f, 0.17f), new Vector3(0.2f, 0.16f, 0.2f), Vector3.zero, ink);
            // eyes
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0.08f, 0.06f, 0.15f), Vector3.one * 0.05f, Vector3.zero, white);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(-0.08f, 0.06f, 0.15f), Vector3.one * 0.05f, Vector3.zero, white);
            // mane
            for (int i = 0; i < 12; i++)
            {
                // Twelve tufts on a ring around the head, pointed outward; for i = 3, a = π/2 and
                // d ≈ (0, 0.944, -0.330), which puts the tuft at about (0, 0.189, -0.116).
                float a = i / 12f * Mathf.PI * 2f;
                var d = new Vector3(Mathf.Cos(a), Mathf.Sin(a), -0.35f).normalized;
                var o = Fx.Part(head, PrimitiveType.Sphere, d * 0.2f + new Vector3(0f, 0f, -0.05f),
                    new Vector3(0.12f, 0.12f, 0.3f), Vector3.zero, ink);
                o.transform.localRotation = Quaternion.LookRotation(d);
            }
            // legs
            Vector3[] pos = { new Vector3(0.14f, 0.5f, 0.3f), new Vector3(-0.14f, 0.5f, 0.3f), new Vector3(0.14f, 0.5f, -0.42f), new Vector3(-0.14f, 0.5f, -0.42f) };
            // Pivots sit at hip height so rotating them about x swings the paw; indices 0 and 1
            // are the front legs, and Update depends on this order to swing them against the rear
            // pair.
            for (int i = 0; i < 4; i++)
            {
                var leg = new GameObject("leg").transform;
                leg.SetParent(m, false);
                leg.localPosition = pos[i];
                Fx.Bone(leg, Vector3.zero, new Vector3(0f, -0.47f, 0.04f), 0.11f, ink);
                Fx.Part(leg, PrimitiveType.Sphere, new Vector3(0f, -0.49f, 0.07f), new Vector3(0.13f, 0.07f, 0.16f), Vector3.zero, ink);
                legs.Add(leg);
            }
            // tail
            tail = new GameObject("tail").transform;
            tail.SetParent(m, false);
            tail.localPosition = new Vector3(0f, 0.68f, -0.58f);
            Fx.Bone(tail, Vector3.zero, new Vector3(0f, 0.2f, -0.45f), 0.045f, ink);
            Fx.Part(tail, PrimitiveType.Sphere, new Vector3(0f, 0.22f, -0.48f), new Vector3(0.1f, 0.1f, 0.14f), Vector3.zero, ink);
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Hard lifetime: after 6 s the lion bursts with a splash whether or not it reached
            // anything.
            if (t > 6f) { Burst(pos, true); return; }

            float gait;
            if (t < 0.35f)
            {
                // Leap phase: k runs 0→1 over 0.35 s, height adds sin(kπ)·0.45 (peak 0.45 at k =
                // 0.5), and scale grows 0.3→1 over the first half; at t = 0.0875, k = 0.25 and
                // scale is 0.65.
                float k = t / 0.35f;
                pos = Vector3.Lerp(start, land, k) + Vector3.up * Mathf.Sin(k * Mathf.PI) * 0.45f;
                model.localScale = Vector3.one * Mathf.Lerp(0.3f, 1f, Mathf.Clamp01(k * 2f));
                gait = 0.5f;
            }
            else
            {
                Vector3 want = heading;
                // The chase stops once the target is gone or its NpcBehaviour reports killed; a
                // target without an NpcBehaviour is chased for the whole lifetime.
                if (target != null && (npc == null || !npc.IsKilled))
                {
                    Vector3 d = target.position - pos;
                    d.y = 0f;
                    // Within 0.2 m horizontally (0.04 squared) the old heading is kept rather than
                    // normalizing a near-zero vector.
                    if (d.sqrMagnitude > 0.04f) want = d.normalized;
                }
                // Frame-rate-independent turning: each frame moves 1 − e^(−12·dt) of the way,
                // about 0.18 at 60 fps.
                heading = Vector3.Slerp(heading, want, 1f - Mathf.Exp(-dt * 12f));
                pos += heading * speed * dt;
                // Probes from 0.9 m up and eases toward the hit only when it is below pos.y +
                // 0.85, so higher surfaces leave the height unchanged.
                float floorY = Combat.FloorBelow(pos + Vector3.up * 0.9f, null, 3f).y;
                if (floorY < pos.y + 0.85f) pos.y = Mathf.Lerp(pos.y, floorY, 1f - Mathf.Exp(-dt * 20f));
                model.localScale = Vector3.one;
                // Nine strides per second, since the swing below uses sin(gait·2π).
                gait = (t - 0.35f) * 9f;
            }

            transform.position = pos;
            if (heading.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(heading);

            // The front pair swings ±38° against the rear pair, and the body bobs up to 0.1 twice
            // per stride from |swing|.
            float swing = Mathf.Sin(gait * Mathf.PI * 2f);
            for (int i = 0; i < legs.Count; i++)
                legs[i].localRotation = Quaternion.Euler(((i < 2) ? swing : -swing) * 38f, 0f, 0f);
            model.localPosition = Vector3.up * Mathf.Abs(swing) * 0.1f;
            model.localRotation = Quaternion.Euler(swing * 6f, 0f, 0f);
            if (tail != null) tail.localRotation = Quaternion.Euler(-swing * 15f, Mathf.Sin(t * 7f) * 20f, 0f);
            if (head != null) head.localRotation = Quaternion.Euler(-swing * 5f, 0f, 0f);
            // Chance dt·25 per frame gives about 25 drips per second; once a frame lasts more than
            // 0.04 s, every frame emits one.
            if (Random.value < dt * 25f)
                Fx.Emit(drips, pos + Vector3.up * Random.Range(0.3f, 0.8f) + Random.insideUnitSphere * 0.2f,
                    Random.insideUnitSphere * 0.3f, Random.Range(0.04f, 0.08f), Random.Range(0.3f, 0.6f), Fx.SaiInkColor);
        }

        /// <summary>
        /// own = true adds a splash of size 0.8 at the given point. Destroy takes effect at the end
        /// of the frame, so OnDestroy runs too, and its identity check makes that second removal do
        /// nothing.
        /// </summary>
        void Burst(Vector3 at, bool own)
        {
            SaiLionFx cur;
            if (Active.TryGetValue(id, out cur) && cur == this) Active.Remove(id);
            if (own && Fx.LineMaterial != null)
            {
                var go = new GameObject("MOD_SaiInkSplash");
                go.AddComponent<SaiInkSplashFx>().Init(at, 0.8f);
            }
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            SaiLionFx cur;
            if (Active.TryGetValue(id, out cur) && cur == this) Active.Remove(id);
        }
    }

    // Ink splash: a burst of black drops and a stain on the floor that fades.
    internal class SaiInkSplashFx : MonoBehaviour
    {
        const float Life = 3.2f;
        Transform splat;
        Material splatMat;
        float size, t;

        public void Init(Vector3 at, float size)
        {
            // Keeps size in 0.2–4, which scales drop speed, drop size, mist spread and stain
            // radius.
            this.size = Mathf.Clamp(size, 0.2f, 4f);
            transform.position = at;

            var ps = Fx.NewParticles(transform, "drops", 220, 1.2f);
            for (int i = 0; i < 70; i++)
            {
                Vector3 v = Random.onUnitSphere * Random.Range(1.5f, 6f) * this.size;
                // The vertical speed is forced positive, scaled by 1.2 and raised by 1, so every
                // drop starts moving upward.
                v.y = Mathf.Abs(v.y) * 1.2f + 1f;
                Fx.Emit(ps, at + Vector3.up * 0.5f * this.size + Random.insideUnitSphere * 0.3f,
                    v, Random.Range(0.05f, 0.16f) * this.size, Random.Range(0.4f, 1f), Fx.SaiInkColor);
            }
            // black mist hanging for a while
            for (int i = 0; i < 18; i++)
                Fx.Emit(ps, at + Vector3.up * 0.3f + Random.insideUnitSphere * 0.4f * this.size,
                    Random.insideUnitSphere * 0.6f, Random.Range(0.3f, 0.6f) * this.size, Random.Range(0.5f, 0.9f),
                    new Color(0.05f, 0.05f, 0.07f, 0.55f));

            // The stain starts at 0.01 scale, 0.02 above the floor found below the burst point;
            // Update grows it.
            Vector3 g = Combat.FloorBelow(at + Vector3.up * 0.5f, null, 3f);
            splatMat = Fx.Tinted(new Color(0.02f, 0.02f, 0.03f, 0.85f));
            splat = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero, Vector3.one * 0.01f,
                Vector3.zero, splatMat).transform;
            splat.position = g + Vector3.up * 0.02f;
            splat.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (t >= Life) { Destroy(gameObject); return; }
            // Ease-out growth over 0.18 s: r = 1.6·size·(1 − (1 − k)²); with size 0.8, r is 0.96
            // at t = 0.09 and settles at 1.28.
            float k = Mathf.Clamp01(t / 0.18f);
            float r = 1.6f * size * (1f - (1f - k) * (1f - k));
            if (splat != null) splat.localScale = new Vector3(r, 0.005f, r * 0.85f);
            // Alpha stays 0.85 until 1.2 s before Life (t = 2.0), then falls linearly to 0 at 3.2
            // s.
            Fx.SetColor(splatMat, new Color(0.02f, 0.02f, 0.03f, 0.85f * (1f - Mathf.Clamp01((t - Life + 1.2f) / 1.2f))));
        }

        /// <summary>
        /// Releases the material this splash got from Fx.Tinted in Init.
        /// </summary>
        void OnDestroy() { if (splatMat != null) Destroy(splatMat); }
    }
}
