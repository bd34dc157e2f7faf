using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using FMODUnity;
using YAPYAP;

namespace JujutsuWand
{
    // A short burst where something is hit: sparks, a puff of flame and smoke, and a quick flash.
    internal static class JogoBurstFx
    {
        public static void Spawn(Vector3 at, float size)
        {
            var go = new GameObject("MOD_JogoBurst");
            go.transform.position = at;

            var sparks = Fx.NewParticles(go.transform, "sparks", 60, 0.8f);
            // Half the sparks are lava-core coloured and half ember coloured. Their speed of 2–6
            // scales with size.
            for (int i = 0; i < 22; i++)
                Fx.Emit(sparks, at, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(2f, 6f) * size,
                    UnityEngine.Random.Range(0.04f, 0.1f) * size, UnityEngine.Random.Range(0.25f, 0.55f),
                    UnityEngine.Random.value < 0.5f ? Fx.JogoLavaCore : Fx.JogoEmber);

            var flame = Fx.NewParticles(go.transform, "flame", 30, -0.2f);
            for (int i = 0; i < 10; i++)
                Fx.Emit(flame, at + UnityEngine.Random.insideUnitSphere * 0.2f * size,
                    UnityEngine.Random.insideUnitSphere * 1.4f * size + Vector3.up * 0.6f,
                    UnityEngine.Random.Range(0.35f, 0.7f) * size, UnityEngine.Random.Range(0.25f, 0.45f),
                    Color.Lerp(Fx.JogoLava, Fx.JogoFlameRed, UnityEngine.Random.value * 0.6f));
            // Four smoke puffs that rise slowly and outlast the flames.
            for (int i = 0; i < 4; i++)
                Fx.Emit(flame, at + UnityEngine.Random.insideUnitSphere * 0.2f,
                    Vector3.up * UnityEngine.Random.Range(0.4f, 1.0f) + UnityEngine.Random.insideUnitSphere * 0.3f,
                    UnityEngine.Random.Range(0.5f, 0.8f) * size, UnityEngine.Random.Range(0.6f, 1.0f), Fx.JogoSmoke);

            // The light's range scales with size: 5 units at size 1.
            var flash = Fx.AddLight(go, new Color(1f, 0.6f, 0.25f), 5f * size);
            flash.intensity = 4f;
            go.AddComponent<FadeLight>().Init(flash, 0.22f);
            // The object lives 1.5 s, longer than the longest particle lifetime of 1.0 s and the
            // 0.22 s light fade.
            UnityEngine.Object.Destroy(go, 1.5f);
        }
    }

    // A burning insect launched from the cast, steering toward its target and circling it once it arrives.
    internal class JogoInsectFx : MonoBehaviour
    {
        private static readonly Dictionary<int, JogoInsectFx> Active = new Dictionary<int, JogoInsectFx>();

        // how fast they can turn — a cap on how much the velocity changes per second, so they swing
        // round toward the target rather than doing a right angle.
        private const float Turn = 28f;

        private int id;
        private uint targetId;
        private Transform target;
        private NpcBehaviour targetNpc;
        private Vector3 dir;
        private float speed;
        private Vector3 pos;
        private Vector3 vel;
        private float t;
        private Transform wingL, wingR;
        private ParticleSystem trail;
        private Light glow;

        public static void Launch(int id, Vector3 start, uint targetId, float yaw, float speed)
        {
            JogoInsectFx stale;
            // Relaunching an id that is still flying replaces it. Destroy is deferred to the end
            // of the frame, so the stale insect's OnDestroy runs after Active[id] already points
            // at the new one, which is why OnDestroy checks identity before removing.
            if (Active.TryGetValue(id, out stale) && stale != null) Destroy(stale.gameObject);
            var g = new GameObject("MOD_JogoInsect");
            var f = g.AddComponent<JogoInsectFx>();
            f.Init(id, start, targetId, yaw, speed);
            Active[id] = f;
        }

        public static void Pop(int id)
        {
            JogoInsectFx f;
            if (Active.TryGetValue(id, out f) && f != null) Destroy(f.gameObject);
            // The entry is removed even when the stored insect is already destroyed, so the
            // dictionary doesn't keep dead references under ids that are never popped again.
            Active.Remove(id);
        }

        private void Init(int id, Vector3 start, uint targetId, float yaw, float speed)
        {
            this.id = id;
            this.targetId = targetId;
            // Speed is floored at 1 so a zero or negative value can't leave the insect hanging in
            // place.
            this.speed = Mathf.Max(1f, speed);

            dir = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            pos = start;
            Resolve();
            var tp = TargetPoint();
            // toward the target if there is one, otherwise along the cast's heading, with a lift so
            // they start out rising
            var toward = tp.HasValue ? (tp.Value - start).normalized : dir;
            // The launch heading is 0.6 parts toward the target plus 0.5 parts up, normalized. It
            // starts at 70% of full speed and steering brings it up to speed.
            vel = (toward * 0.6f + Vector3.up * 0.5f).normalized * this.speed * 0.7f;

            // a small body and two wings so it reads as an insect rather than a floating marker
            Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.09f, 0.07f, 0.15f),
                Vector3.zero, JogoLook.InsectBody);
            Fx.Part(transform, PrimitiveType.Sphere, new Vector3(0f, 0.01f, 0.09f), Vector3.one * 0.06f,
                Vector3.zero, JogoLook.InsectBody);
            wingL = Wing(-1f);
            wingR = Wing(1f);

            trail = Fx.NewParticles(transform, "trail", 120, -0.1f);
            glow = Fx.AddLight(gameObject, Fx.JogoEmber, 2.5f);
            glow.intensity = 1.3f;

            transform.position = pos;
        }

        private Transform Wing(float side)
        {
            var w = new GameObject(side < 0 ? "wingL" : "wingR").transform;
            w.SetParent(transform, false);
            w.localPosition = new Vector3(0.03f * side, 0.03f, 0.01f);
            Fx.Part(w, PrimitiveType.Cube,
                new Vector3(0.07f * side, 0f, -0.01f), new Vector3(0.14f, 0.004f, 0.07f),
                Vector3.zero, JogoLook.InsectWing);
            return w;
        }

        private void Resolve()
        {
            // Lookup happens at most once per target. Id 0 means there is no target, and a found
            // transform is kept. Until the object appears in NetworkClient.spawned this is retried
            // every frame from Update.
            if (target != null || targetId == 0u) return;
            NetworkIdentity identity;
            if (NetworkClient.spawned.TryGetValue(targetId, out identity) && identity != null)
            {
                target = identity.transform;
                targetNpc = identity.GetComponent<NpcBehaviour>();
            }
        }

        // where they're aimed: the creature's centre, or the middle of the target's bounds; nothing once
        // the creature is dead
        private Vector3? TargetPoint()
        {
            // A killed creature yields no point, so the insects drop back to flying along the cast
            // heading instead of circling a corpse.
            if (targetNpc != null) return targetNpc.IsKilled ? (Vector3?)null : targetNpc.CenterPosition;
            if (target != null)
            {
                var b = Transmute.BoundsOf(target.gameObject);
                return b.center;
            }
            return null;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            // The insect's own clock drives the timeout, the orbit angle, the wingbeat and the
            // glow flicker.
            t += dt;
            // a long lifetime so a swarm with far to travel doesn't fade midway
            if (t > 12f) { Destroy(gameObject); return; }

            Resolve();
            var tp = TargetPoint();

            // Inside 0.9 units the insect stops steering and eases onto the orbit. Vel is left
            // untouched there, so on leaving the circle it resumes steering from the velocity it
            // had on arrival.
            if (tp.HasValue && (tp.Value - pos).sqrMagnitude < 0.9f * 0.9f)
            {
                // close enough: circle in on it, buzzing, rather than ramming straight through
                float a = t * 9f;
                var orbit = tp.Value + new Vector3(Mathf.Cos(a), 0.3f * Mathf.Sin(a * 1.3f), Mathf.Sin(a)) * 0.4f;
                // This is frame-rate independent smoothing: each frame covers 1 - e^(-10·dt) of
                // the gap, about 15% at 60 fps and 28% at 30 fps.
                pos = Vector3.Lerp(pos, orbit, 1f - Mathf.Exp(-dt * 10f));
            }
            else
            {
                // steering with inertia: the current velocity turns toward the wanted one at a capped
                // rate, so it swings round a target that is behind it rather than redirecting instantly
                var want = tp.HasValue ? (tp.Value - pos).normalized * speed : (dir + Vector3.up * 0.04f).normalized * speed;
                // The velocity changes by at most Turn·dt per frame. With speed 10, a full
                // reversal from +10 to -10 is a change of 20, so it takes about 20/28 ≈ 0.7 s.
                vel = Vector3.MoveTowards(vel, want, Turn * dt);
                pos += vel * dt;
            }
            transform.position = pos;
            // This skips near-zero velocities, where LookRotation has no direction. The insect
            // then keeps its last facing.
            if (vel.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(vel.normalized);

            // wingbeat: fast flap, mirrored on each wing
            float s = Mathf.Sin(t * Mathf.PI * 2f * 28f) * 55f;
            if (wingL != null) wingL.localRotation = Quaternion.Euler(0f, 0f, -s);
            if (wingR != null) wingR.localRotation = Quaternion.Euler(0f, 0f, s);

            if (glow != null) glow.intensity = 1.1f + 0.4f * Mathf.Sin(t * 23f);
            // The chance per frame is dt·45, which gives about 45 trail puffs a second at any
            // frame rate. Above dt ≈ 0.022 it saturates at one per frame.
            if (UnityEngine.Random.value < dt * 45f)
                Fx.Emit(trail, pos + UnityEngine.Random.insideUnitSphere * 0.04f,
                    -vel * 0.1f + UnityEngine.Random.insideUnitSphere * 0.3f + Vector3.up * 0.2f,
                    UnityEngine.Random.Range(0.04f, 0.1f), UnityEngine.Random.Range(0.2f, 0.45f),
                    UnityEngine.Random.value < 0.6f ? Fx.JogoEmber : Fx.JogoLavaCore);
        }

        private void OnDestroy()
        {
            JogoInsectFx f;
            // Remove the entry only if it still points at this insect. A replacement launched
            // under the same id must keep its slot when the old one is torn down.
            if (Active.TryGetValue(id, out f) && f == this) Active.Remove(id);
        }
    }

    // A volcano: cracks open in the floor, a rocky cone rises over them, then it erupts lava and smoke
    // for a while before sinking back into the ground.
    internal class JogoVolcanoFx : MonoBehaviour
    {
        private Vector3 spot;
        private float radius, lavaSeconds, delay;
        private EventReference sound;

        private readonly List<LineRenderer> cracks = new List<LineRenderer>();
        private readonly List<Material> mats = new List<Material>();

        private float t, life, s;
        private bool erupted;

        private Transform cone, cap, pool;
        private float poolR;
        private ParticleSystem lava, smoke, chips;
        private Light glow;
        private Material rockMat, capMat, poolMat;

        public void Init(Vector3 spot, float radius, float lavaSeconds, float delay, EventReference sound)
        {
            this.spot = spot;
            this.radius = Mathf.Max(0.5f, radius);
            this.lavaSeconds = Mathf.Max(0f, lavaSeconds);
            // The floor of 0.05 also keeps t / delay in Update away from a division by zero.
            this.delay = Mathf.Clamp(delay, 0.05f, 3f);
            this.sound = sound;
            // The visual scale follows radius but is kept in 0.5–2.5. Radius 7 gives s = 2, and
            // any radius of 1.75 or less gives 0.5.
            s = Mathf.Clamp(this.radius / 3.5f, 0.5f, 2.5f);
            poolR = this.radius * 0.65f;
            // The total life is delay, then lava time, then 1.2 s of wane, plus 0.4 s of slack so
            // the sinking finishes before the object is destroyed.
            life = this.delay + this.lavaSeconds + 1.6f;

            transform.position = spot;

            rockMat = JogoLook.Rock(mats);
            capMat = JogoLook.Lava(mats, 2.5f);
            poolMat = JogoLook.Lava(mats, 2f);

            // the cone of rock that rises over the cracks
            var coneGo = new GameObject("cone");
            coneGo.transform.SetParent(transform, false);
            coneGo.AddComponent<MeshFilter>().sharedMesh = JogoMeshes.Cone;
            var cr = coneGo.AddComponent<MeshRenderer>();
            cr.sharedMaterial = rockMat;
            cr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            cone = coneGo.transform;
            // starts flat on the ground and is lifted as it opens
            cone.localScale = new Vector3(1.5f * s, 0.01f, 1.5f * s);
            cone.localPosition = Vector3.down * 0.05f;
            // A random yaw so that repeated casts don't look identical.
            cone.localRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);

            cap = Fx.Part(cone, PrimitiveType.Cylinder,
                new Vector3(0f, 0.8f, 0f), new Vector3(0.30f, 0.01f, 0.30f), Vector3.zero, capMat).transform;

            pool = Fx.Part(transform, PrimitiveType.Cylinder,
                Vector3.up * 0.035f, new Vector3(0.01f, 0.005f, 0.01f), Vector3.zero, poolMat).transform;

            // the cracks radiating flat on the floor
            var root = JogoLook.Flat(transform);
            for (int i = 0; i < 7; i++)
            {
                // The cracks are spaced evenly round the circle, each jittered by up to ±0.3 of a
                // slot so they don't look regular.
                float a = (i + UnityEngine.Random.Range(-0.3f, 0.3f)) / 7f * Mathf.PI * 2f;
                var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                var l = Fx.NewLine(root, "crack");
                l.sharedMaterial = Fx.SoftLine;
                l.alignment = LineAlignment.TransformZ;
                // Each crack starts 0.4·s out from the centre, under the cone, and runs 60–100% of
                // the radius.
                var pts = JogoLook.Crack(spot + dir * 0.4f * s, dir, this.radius * UnityEngine.Random.Range(0.6f, 1f), 7, 0.3f);
                l.positionCount = pts.Length;
                l.SetPositions(pts);
                l.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.2f);
                Fx.SetLine(l, Fx.JogoLava, 0f, 0f);
                cracks.Add(l);
            }

            lava = Fx.NewParticles(transform, "lava", 400, 1.3f);
            smoke = Fx.NewParticles(transform, "smoke", 200, -0.04f);
            var ss = smoke.sizeOverLifetime;
            ss.enabled = true;
            ss.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.8f));

            // small dark chips of rock, thrown while the ground opens and while it sinks back
            chips = Fx.NewParticles(transform, "chips", 120, 1.1f);

            var gGo = new GameObject("glow");
            gGo.transform.SetParent(transform, false);
            gGo.transform.localPosition = Vector3.up * 1.5f * s;
            glow = Fx.AddLight(gGo, Fx.JogoLava, this.radius * 2.5f);
            glow.intensity = 0.5f;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            if (t >= life) { Destroy(gameObject); return; }

            // the cone rises as the ground opens
            float rise = Mathf.Clamp01(t / delay);
            // Ease-out: the cone rises fast and then slows. At half the delay it is already 75% of
            // full height.
            rise = 1f - (1f - rise) * (1f - rise);
            // Wane stays 0 until delay + lavaSeconds, then ramps to 1 over 1.2 s. Cone, cracks,
            // pool, glow and emission all scale by (1 - wane).
            float wane = Mathf.Clamp01((t - delay - lavaSeconds) / 1.2f);
            // The 0.01 floor keeps the cone's y scale from reaching zero at the start and the end.
            float h = 1.6f * s * Mathf.Max(0.01f, rise * (1f - wane));
            if (cone != null)
            {
                cone.localScale = new Vector3(1.5f * s * (1f - 0.3f * wane), h, 1.5f * s * (1f - 0.3f * wane));
                // sinks into the floor as it wanes
                cone.localPosition = Vector3.down * (0.05f + 0.4f * wane);
            }

            // the cracks along the ground: glow in early, fade out with the rest
            float crackIn = Mathf.Clamp01(t / 0.25f) * (1f - wane);
            foreach (var l in cracks)
                Fx.SetLine(l, Fx.JogoLava, 0.9f * crackIn, 0.22f * s * crackIn + 0.01f);

            // while the ground is still opening: dark rock thrown out
            if (!erupted && t < delay && UnityEngine.Random.value < dt * 30f)
                Fx.Emit(chips, spot + UnityEngine.Random.insideUnitSphere * 0.8f * s,
                    UnityEngine.Random.insideUnitSphere * 3f + Vector3.up * UnityEngine.Random.Range(2f, 5f),
                    UnityEngine.Random.Range(0.08f, 0.2f) * s, UnityEngine.Random.Range(0.5f, 0.9f),
                    new Color(0.2f, 0.16f, 0.13f, 1f));

            // Erupt runs exactly once, on the first frame at or past delay. Nothing else sets
            // erupted.
            if (!erupted && t >= delay) Erupt();

            // the lava pool spreads fast after the eruption, then shrinks as it wanes
            float pourIn = erupted ? Mathf.Clamp01((t - delay) / 0.3f) * (1f - wane) : 0f;
            if (pool != null)
                pool.localScale = new Vector3(2f * poolR * pourIn + 0.01f, 0.005f, 2f * poolR * pourIn + 0.01f);

            float flow = 1.7f + 0.5f * Mathf.Sin(t * 7f) + 0.3f * Mathf.Sin(t * 17f);
            JogoLook.Glow(poolMat, Fx.JogoLava, flow * (1f - wane) + 0.2f);
            JogoLook.Glow(capMat, Fx.JogoLavaCore, (erupted ? 2.6f : 1.2f * rise) * (1f - wane));

            if (glow != null)
                glow.intensity = erupted
                    ? Mathf.Lerp(glow.intensity, (1.8f + 0.4f * Mathf.Sin(t * 9f)) * (1f - wane), 1f - Mathf.Exp(-dt * 6f))
                    : 0.5f + 1.5f * rise;

            // lava shoots up once the ground is open
            if (erupted && wane < 1f)
            {
                // fewer particles when the camera is right at the mouth
                bool near = JogoLook.CameraNear(spot, 1.5f + 0.5f * s, h);

                // Each passing roll emits three blobs. That is about 10 rolls a second at full
                // strength, cut to 3 when the camera is near, and fewer as it wanes.
                if (UnityEngine.Random.value < dt * (near ? 3f : 10f) * (1f - wane))
                {
                    var top = spot + Vector3.up * h;
                    for (int i = 0; i < 3; i++)
                        Fx.Emit(lava, top + UnityEngine.Random.insideUnitSphere * 0.15f * s,
                            (UnityEngine.Random.insideUnitSphere * 1.6f + Vector3.up * UnityEngine.Random.Range(3f, 6f)) * s,
                            UnityEngine.Random.Range(0.1f, 0.22f) * s, UnityEngine.Random.Range(0.6f, 1.1f),
                            UnityEngine.Random.value < 0.4f ? Fx.JogoLavaCore : Fx.JogoLava);
                }
                // Smoke is skipped entirely near the camera, as in Erupt.
                if (!near && UnityEngine.Random.value < dt * 6f)
                    Fx.Emit(smoke, spot + Vector3.up * h + UnityEngine.Random.insideUnitSphere * 0.2f,
                        Vector3.up * UnityEngine.Random.Range(0.6f, 1.4f) + UnityEngine.Random.insideUnitSphere * 0.3f,
                        UnityEngine.Random.Range(0.6f, 1.1f) * s, UnityEngine.Random.Range(1.4f, 2.2f), Fx.JogoSmoke);
                if (UnityEngine.Random.value < dt * 8f)
                {
                    // a little bubbles up from the pool rather than it all blowing out of the top
                    var rim = UnityEngine.Random.insideUnitCircle * poolR * 0.9f;
                    Fx.Emit(lava, spot + new Vector3(rim.x, 0.08f, rim.y),
                        Vector3.up * UnityEngine.Random.Range(0.6f, 1.6f),
                        UnityEngine.Random.Range(0.08f, 0.16f), UnityEngine.Random.Range(0.3f, 0.5f), Fx.JogoLavaCore);
                }
            }

            // Chips fly only while the volcano sinks, strictly between the start and end of the
            // wane.
            if (wane > 0f && wane < 1f && UnityEngine.Random.value < dt * 25f)
                Fx.Emit(chips, spot + UnityEngine.Random.insideUnitSphere * 0.8f * s + Vector3.up * h * UnityEngine.Random.value,
                    UnityEngine.Random.insideUnitSphere * 1.5f + Vector3.up * 0.5f,
                    UnityEngine.Random.Range(0.1f, 0.25f) * s, UnityEngine.Random.Range(0.6f, 1f),
                    new Color(0.18f, 0.14f, 0.12f, 1f));
        }

        // the eruption itself: sound, camera shake, and a burst of lava and smoke from the top
        private void Erupt()
        {
            erupted = true;
            Fx.PlaySound(sound, spot);
            Fx.Shake(spot, Mathf.Max(10f, radius * 3.5f), 0.5f);

            // The burst comes from full cone height even though the rising cone has only just
            // reached it.
            var top = spot + Vector3.up * 1.6f * s;
            bool near = JogoLook.CameraNear(spot, 1.5f + 0.5f * s, 1.6f * s);
            // With the camera at the mouth, the burst drops to 12 lava blobs and no smoke.
            int lavaN = near ? 12 : 70;
            int smokeN = near ? 0 : 26;
            for (int i = 0; i < lavaN; i++)
                Fx.Emit(lava, top + UnityEngine.Random.insideUnitSphere * 0.3f * s,
                    (UnityEngine.Random.insideUnitSphere * 3.5f + Vector3.up * UnityEngine.Random.Range(6f, 12f))
                    * Mathf.Sqrt(s),
                    UnityEngine.Random.Range(0.15f, 0.35f) * s, UnityEngine.Random.Range(0.9f, 1.6f),
                    UnityEngine.Random.value < 0.35f ? Fx.JogoLavaCore
                        : UnityEngine.Random.value < 0.7f ? Fx.JogoLava : Fx.JogoFlameRed);
            for (int i = 0; i < smokeN; i++)
                Fx.Emit(smoke, top + UnityEngine.Random.insideUnitSphere * 0.5f,
                    Vector3.up * UnityEngine.Random.Range(1.5f, 3.5f) + UnityEngine.Random.insideUnitSphere * 1.2f,
                    UnityEngine.Random.Range(0.8f, 1.6f) * s, UnityEngine.Random.Range(1.5f, 2.6f), Fx.JogoSmoke);

            if (glow != null) glow.intensity = 7f;
        }

        private void OnDestroy()
        {
            // The materials collected in mats belong to this instance and are destroyed with it.
            // Shared ones like Fx.SoftLine aren't in the list.
            foreach (var m in mats) if (m != null) Destroy(m);
        }
    }

    // A red whirlwind of fire: three strands wound round a column, flames thrown off along it, embers
    // and a swirl of dark smoke. It follows one networked object if given one, otherwise it stays
    // where it was cast.
    internal class JogoTornadoFireFx : MonoBehaviour
    {
        private const int Strands = 3;
        private const int Points = 28;
        private const float Height = 4.5f;

        private uint netId;
        private Transform follow;
        private bool everFound;
        private Vector3 anchor;
        private float seconds;
        private float t;

        private readonly LineRenderer[] strands = new LineRenderer[Strands];
        private readonly Vector3[] pts = new Vector3[Points];
        private ParticleSystem flames, embers, swirl;
        private Light lamp;
        private float fadeAt = -1f;

        // netId names the one being followed, 0 means there isn't one — the wind then stays at anchor.
        public void Init(uint netId, Vector3 at, float seconds)
        {
            this.netId = netId;
            anchor = at;
            // The duration is kept between 1 and 120 seconds.
            this.seconds = Mathf.Clamp(seconds, 1f, 120f);

            var gradient = new Gradient();
            gradient.SetKeys(
                new[] { new GradientColorKey(Fx.JogoTornadoHot, 0f), new GradientColorKey(Fx.JogoTornadoRed, 0.45f),
                        new GradientColorKey(Fx.JogoTornadoDeep, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0.9f, 0.6f), new GradientAlphaKey(0f, 1f) });

            for (int s = 0; s < Strands; s++)
            {
                var l = Fx.NewLine(transform, "strand");
                l.sharedMaterial = Fx.SoftLine;
                l.positionCount = Points;
                l.colorGradient = gradient;
                l.widthCurve = new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0.3f));
                strands[s] = l;
            }

            flames = Fx.NewParticles(transform, "flames", 500, -0.25f);
            embers = Fx.NewParticles(transform, "embers", 200, -0.05f);
            swirl = Fx.NewParticles(transform, "swirl", 600, -0.02f);

            lamp = Fx.AddLight(gameObject, Fx.JogoTornadoRed, 8f);

            Find();
        }

        private void Find()
        {
            if (netId == 0u || follow != null) return;
            NetworkIdentity identity;
            if (NetworkClient.spawned.TryGetValue(netId, out identity) && identity != null)
            {
                follow = identity.transform;
                everFound = true;
            }
        }

        // Everything is computed off the anchor, which is wherever the followed object is now, so the
        // wind moves with them. The spirals are parameterised by height, so the strands are drawn at
        // every angle at once.

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;

            if (netId != 0u)
            {
                Find();
                // If the followed object vanishes, the anchor keeps its last position for the
                // fade-out.
                if (follow != null) anchor = follow.position;
            }

            // a followed effect ends with the one it follows, or if it never shows up within two seconds
            bool gone = netId != 0u && (everFound ? follow == null : t > 2f);
            // fadeAt is latched only once, so the one-second fade-out isn't restarted on later
            // frames.
            if (fadeAt < 0f && (t >= seconds || gone)) fadeAt = t;
            // Fade in over 0.4 s, then fade out over 1 s from fadeAt. Example: t = fadeAt + 0.5
            // gives 0.5.
            float fade = Mathf.Clamp01(t / 0.4f) * (fadeAt < 0f ? 1f : 1f - Mathf.Clamp01((t - fadeAt) / 1.0f));
            // The wind is destroyed only after the fade-out has fully run.
            if (fadeAt >= 0f && t - fadeAt >= 1f) { Destroy(gameObject); return; }

            // waiting for the followed object to be found: draw nothing rather than at a stale anchor
            if (!everFound && netId != 0u)
            {
                // The strand widths are zeroed rather than redrawn. No particles or light updates
                // run until the object is found, though the timeout above still applies.
                foreach (var l in strands) l.widthMultiplier = 0f;
                return;
            }

            Vector3 at = anchor;

            // strands: three threads of one helix
            for (int s = 0; s < Strands; s++)
            {
                for (int i = 0; i < Points; i++)
                {
                    // Heights run from 0 to 4.5 over 28 points. The radius grows from 0.45 at the
                    // base to 0.45 + 0.32·4.5 ≈ 1.89 at the top.
                    float hV = i / (float)(Points - 1) * Height;
                    // The three strands are offset by 120 degrees. The hV term twists each one
                    // about 6.75 radians from bottom to top.
                    float phase = t * 5.5f + s * Mathf.PI * 2f / 3f + hV * 1.5f;
                    // the radius widens linearly with height
                    float r = 0.45f + 0.32f * hV;
                    pts[i] = at + new Vector3(Mathf.Cos(phase) * r, hV, Mathf.Sin(phase) * r);
                }
                strands[s].SetPositions(pts);
                strands[s].widthMultiplier = 0.35f * fade;
            }

            // threads of fire peeled off the wind, following its strands
            if (UnityEngine.Random.value < dt * 70f * fade)
            {
                for (int i = 0; i < 2; i++)
                {
                    float hV = UnityEngine.Random.Range(0f, Height * 0.9f);
                    // This uses the same spiral as the strands, at a random angle, so the flames
                    // appear on the column's surface.
                    float phase = t * 5.5f + UnityEngine.Random.value * Mathf.PI * 2f + hV * 1.5f;
                    float r = 0.45f + 0.32f * hV;
                    var pos = at + new Vector3(Mathf.Cos(phase) * r, hV, Mathf.Sin(phase) * r);
                    // tangent along the strand + a little outward, so they read as thrown off
                    var tangent = new Vector3(-Mathf.Sin(phase), 0f, Mathf.Cos(phase));
                    var outward = new Vector3(Mathf.Cos(phase), 0f, Mathf.Sin(phase));
                    var vel = tangent * UnityEngine.Random.Range(1.5f, 3f) + outward * UnityEngine.Random.Range(0.6f, 1.6f)
                        + Vector3.up * UnityEngine.Random.Range(1f, 2.2f);
                    Fx.Emit(flames, pos, vel, UnityEngine.Random.Range(0.35f, 0.75f), UnityEngine.Random.Range(0.35f, 0.75f),
                        Color.Lerp(Fx.JogoTornadoRed, UnityEngine.Random.value < 0.35f ? Fx.JogoTornadoHot : Fx.JogoTornadoDeep,
                            UnityEngine.Random.value * 0.8f));
                }
            }

            // embers: short-lived sparks scattered from the column
            if (UnityEngine.Random.value < dt * 20f * fade)
                Fx.Emit(embers, at + Vector3.up * UnityEngine.Random.Range(1f, Height),
                    UnityEngine.Random.insideUnitSphere * 2.5f + Vector3.up,
                    UnityEngine.Random.Range(0.04f, 0.09f), UnityEngine.Random.Range(0.8f, 1.4f), Fx.JogoTornadoHot);

            // swirl shell: faint dark smoke woven into the wind, a couple at a time
            if (UnityEngine.Random.value < dt * 60f * fade)
            {
                for (int i = 0; i < 2; i++)
                {
                    float hV = UnityEngine.Random.Range(0f, Height);
                    float phase = t * 6.5f + UnityEngine.Random.value * Mathf.PI * 2f + hV * 1.2f;
                    // The smoke spirals slightly faster and wider than the strands, with ±15%
                    // scatter in radius so it forms a loose shell.
                    var r = (0.35f + 0.38f * hV) * UnityEngine.Random.Range(0.8f, 1.15f);
                    var pos = at + new Vector3(Mathf.Cos(phase) * r, hV, Mathf.Sin(phase) * r);
                    var tangent = new Vector3(-Mathf.Sin(phase), 0f, Mathf.Cos(phase));
                    Color c = Color.Lerp(Fx.JogoTornadoRed, Fx.JogoTornadoDeep, UnityEngine.Random.value * 0.6f);
                    c.a = 0.55f;
                    Fx.Emit(swirl, pos, tangent * UnityEngine.Random.Range(3f, 5f)
                        + Vector3.up * UnityEngine.Random.Range(0.6f, 1.4f),
                        UnityEngine.Random.Range(0.5f, 1.1f), UnityEngine.Random.Range(0.4f, 0.7f), c);
                }
            }

            if (lamp != null)
            {
                // The light sits 2 units up the column and moves with the anchor.
                lamp.transform.position = at + Vector3.up * 2f;
                lamp.intensity = (2.4f + 0.6f * Mathf.Sin(t * 13f) + 0.4f * UnityEngine.Random.value) * fade;
            }
        }
    }
}
