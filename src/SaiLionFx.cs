using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// The drawing, walking. It leaps from its start to its landing point, then trots along the ground after its target
    /// while the target lives, and bursts when its time runs out or when it is told to splash.
    /// </summary>
    internal class SaiLionFx : MonoBehaviour
    {
        /// <summary>
        /// There is one live lion per id. Launching again under an id retires the old lion without
        /// a splash.
        /// </summary>
        private static readonly Dictionary<int, SaiLionFx> Active = new Dictionary<int, SaiLionFx>();
        private static Material inkMat, whiteMat;

        /// <summary>
        /// One material is shared by every lion and created on first use. Unity's null check means
        /// a destroyed material is built again on the next access.
        /// </summary>
        private static Material Ink
        {
            get { return inkMat != null ? inkMat : (inkMat = SaiInk.Body()); }
        }
        private static Material White
        {
            get { return whiteMat != null ? whiteMat : (whiteMat = SaiInk.White()); }
        }

        private int id;
        private Transform target;
        private NpcBehaviour npc;
        private Vector3 start, land, heading;
        private float speed;
        private float t;
        private Vector3 pos;
        private Transform model, head, tail;
        private ParticleSystem drips;
        private readonly List<Transform> legs = new List<Transform>();

        public static void Launch(int id, uint targetId, Vector3 start, Vector3 land, float speed)
        {
            if (Fx.LineMaterial == null) return;
            SaiLionFx have;
            // own is false here, so the replaced lion leaves no splash. Burst also removes it from
            // Active before the new lion is stored.
            if (Active.TryGetValue(id, out have) && have != null) have.Burst(have.pos, false);
            SaiLionFx l = new GameObject("MOD_SaiLion").AddComponent<SaiLionFx>();
            l.Init(id, targetId, start, land, speed);
            Active[id] = l;
        }

        public static void SplashFor(int id, Vector3 at)
        {
            SaiLionFx have;
            if (Active.TryGetValue(id, out have) && have != null) have.Burst(at, false);
        }

        private void Init(int id, uint targetId, Vector3 start, Vector3 land, float speed)
        {
            this.id = id;
            this.start = start;
            this.land = land;
            this.speed = speed;
            pos = start;
            heading = DomainHelpers.Flat(land - start);
            NetworkIdentity ni;
            // A targetId of 0, or one not in the client's spawned table, leaves the lion without a
            // target, walking along its launch heading.
            if (targetId != 0 && NetworkClient.spawned.TryGetValue(targetId, out ni) && ni != null)
            {
                target = ni.transform;
                npc = ni.GetComponent<NpcBehaviour>();
            }

            model = new GameObject("lion").transform;
            model.SetParent(transform, false);
            Build(model);
            drips = Fx.NewParticles(transform, "drips", 200, 0.8f);
            transform.position = start;
            transform.rotation = Quaternion.LookRotation(heading);
        }

        /// <summary>
        /// A SQUAT, BROAD-CHESTED BODY LOWER THAN IT IS LONG, A ROUND HEAD WITH A RUFF OF MANE AROUND IT, JOINTED LEGS,
        /// AND AN EYE ON EACH SIDE OF THE SNOUT.
        /// </summary>
        private void Build(Transform m)
        {
            // BODY — SQUAT, CHEST FORWARD.
            Fx.Part(m, PrimitiveType.Sphere, new Vector3(0f, 0.55f, -0.1f), new Vector3(0.42f, 0.4f, 0.95f), Vector3.zero, Ink);
            Fx.Part(m, PrimitiveType.Sphere, new Vector3(0f, 0.62f, 0.28f), new Vector3(0.5f, 0.5f, 0.5f), Vector3.zero, Ink);
            head = new GameObject("head").transform;
            head.SetParent(m, false);
            head.localPosition = new Vector3(0f, 0.82f, 0.55f);
            Fx.Part(head, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.34f, 0.32f, 0.36f), Vector3.zero, Ink);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, -0.07f, 0.17f), new Vector3(0.2f, 0.16f, 0.2f), Vector3.zero, Ink);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0.08f, 0.06f, 0.15f), Vector3.one * 0.05f, Vector3.zero, White);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(-0.08f, 0.06f, 0.15f), Vector3.one * 0.05f, Vector3.zero, White);
            for (int i = 0; i < 12; i++)
            {
                float a = i / 12f * Mathf.PI * 2f;
                Vector3 d = new Vector3(Mathf.Cos(a), Mathf.Sin(a), -0.35f).normalized;
                Fx.Part(head, PrimitiveType.Sphere, d * 0.2f + new Vector3(0f, 0f, -0.05f), new Vector3(0.12f, 0.12f, 0.3f), Vector3.zero, Ink)
                    .transform.localRotation = Quaternion.LookRotation(d);
            }

            // LEGS — SHOULDER AND HIP JOINTS SO THE WALK READS AS ARTICULATED RATHER THAN SLID.
            foreach (Vector3 hip in new[] {
                new Vector3(0.14f, 0.5f, 0.3f), new Vector3(-0.14f, 0.5f, 0.3f),
                new Vector3(0.14f, 0.5f, -0.42f), new Vector3(-0.14f, 0.5f, -0.42f) })
            {
                Transform l = new GameObject("leg").transform;
                l.SetParent(m, false); l.localPosition = hip;
                Fx.Bone(l, Vector3.zero, new Vector3(0f, -0.47f, 0.04f), 0.11f, Ink);
                Fx.Part(l, PrimitiveType.Sphere, new Vector3(0f, -0.49f, 0.07f), new Vector3(0.13f, 0.07f, 0.16f), Vector3.zero, Ink);
                legs.Add(l);
            }
            // TAIL — HELD UP AND SWUNG.
            tail = new GameObject("tail").transform;
            tail.SetParent(m, false);
            tail.localPosition = new Vector3(0f, 0.68f, -0.58f);
            Fx.Bone(tail, Vector3.zero, new Vector3(0f, 0.2f, -0.45f), 0.045f, Ink);
            Fx.Part(tail, PrimitiveType.Sphere, new Vector3(0f, 0.22f, -0.48f), new Vector3(0.1f, 0.1f, 0.14f), Vector3.zero, Ink);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // The lion has a hard lifetime of 6 s and ends it with its own splash.
            if (t > 6f) { Burst(pos, true); return; }

            // THE FIRST STRETCH LANDS THE LION AT THE POINT IT WAS GIVEN; AFTER THAT IT FOLLOWS THE MARK LIVE.
            if (t < 0.35f)
            {
                float u = t / 0.35f;
                // The hop peaks 0.45 above the straight line at the halfway point. The model
                // reaches full size halfway through the leap, at 0.175 s.
                pos = Vector3.Lerp(start, land, u) + Vector3.up * Mathf.Sin(u * Mathf.PI) * 0.45f;
                model.localScale = Vector3.one * Mathf.Lerp(0.3f, 1f, Mathf.Clamp01(u * 2f));
            }
            else
            {
                Vector3 want = heading;
                if (target != null && (npc == null || !npc.IsKilled))
                {
                    Vector3 d = target.position - pos; d.y = 0f;
                    // Within 0.2 of the target (0.04 squared) the lion keeps its last heading
                    // rather than turning about on top of it.
                    if (d.sqrMagnitude > 0.04f) want = d.normalized;
                }
                // The turn rate does not depend on frame rate: at 60 fps the heading moves about
                // 18 % of the way to want each frame.
                heading = Vector3.Slerp(heading, want, 1f - Mathf.Exp(-dt * 12f));
                pos += heading * speed * dt;

                Vector3 ground = Combat.FloorBelow(pos + Vector3.up * 0.9f, null, 3f);
                // Ground is eased toward only when it lies below pos.y + 0.85. So the lion settles
                // down slopes and climbs rises lower than that, and ignores anything higher.
                if (ground.y < pos.y + 0.85f)
                    pos.y = Mathf.Lerp(pos.y, ground.y, 1f - Mathf.Exp(-dt * 20f));
                model.localScale = Vector3.one;
            }

            transform.position = pos;
            if (heading.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(heading);

            // THE WALK ITSELF — TWO LEGS PULLED FORWARD, TWO BACK, AND THE WHOLE BODY SETTLING OVER EACH PACE, WITH THE
            // TAIL AND THE HEAD SWINGING ON TOP OF THAT. DURING THE LEAP THE LEGS HOLD STILL.
            float ph = t < 0.35f ? 0.5f : (t - 0.35f) * 9f;
            float s = Mathf.Sin(ph * Mathf.PI * 2f);
            for (int i = 0; i < legs.Count; i++)
                legs[i].localRotation = Quaternion.Euler((i < 2 ? s : -s) * 38f, 0f, 0f);
            // Abs makes the body bob twice per stride.
            model.localPosition = Vector3.up * Mathf.Abs(s) * 0.1f;
            model.localRotation = Quaternion.Euler(s * 6f, 0f, 0f);
            if (tail != null) tail.localRotation = Quaternion.Euler(-s * 15f, Mathf.Sin(t * 7f) * 20f, 0f);
            if (head != null) head.localRotation = Quaternion.Euler(-s * 5f, 0f, 0f);

            // This gives about 25 drips a second, but never more than one per frame, so there are
            // fewer below 25 fps.
            if (UnityEngine.Random.value < dt * 25f)
                Fx.Emit(drips, pos + Vector3.up * UnityEngine.Random.Range(0.3f, 0.8f) + UnityEngine.Random.insideUnitSphere * 0.2f,
                    UnityEngine.Random.insideUnitSphere * 0.3f, UnityEngine.Random.Range(0.04f, 0.08f), UnityEngine.Random.Range(0.3f, 0.6f), Fx.SaiInkColor);
        }

        /// <summary>
        /// THE SPLASH IS ONLY COSMETIC. A LION THAT RUNS OUT ITS OWN TIME LEAVES AN INK SPLASH WHERE IT STOOD; ONE THAT IS
        /// REPLACED OR TOLD TO SPLASH SIMPLY GOES.
        /// </summary>
        private void Burst(Vector3 at, bool own)
        {
            SaiLionFx have;
            // The entry is removed only while it is still this lion, so a replacement under the
            // same id stays registered.
            if (Active.TryGetValue(id, out have) && have == this) Active.Remove(id);
            if (own && Fx.LineMaterial != null)
            {
                GameObject g = new GameObject("MOD_SaiInkSplash");
                g.AddComponent<SaiInkSplashFx>().Init(at, 0.8f);
            }
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            SaiLionFx have;
            // The same check covers a lion destroyed other than through Burst.
            if (Active.TryGetValue(id, out have) && have == this) Active.Remove(id);
        }
    }
}
