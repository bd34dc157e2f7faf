/*
 * Builds and animates three clay effects: a tiered explosion, a clay bird mount, and a falling
 * statue that ends in an explosion. DeidaraBlastFx and DeidaraC3Fx are set up once through Init.
 * Each then runs its own timeline in Update from one elapsed-time counter and destroys its
 * GameObject when that timeline ends. OnDestroy releases the materials each one made. When the
 * statue lands, DeidaraC3Fx calls Fx.DeidaraBlast with tier 2 and camera clearing off.
 * DeidaraClayBirdMount supplies the timings, seat offset and build, form, animate, end and vanish
 * hooks that its MountFx base uses.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // =================================================================
    //  Deidara's clay visuals: the blast, the clay bird mount, C3's drop
    // =================================================================

    // One clay explosion, scaled by tier: vanilla explosion VFX, a flash, a swelling
    // fireball, a ground ring, smoke, sparks and clay shards. Bigger tiers echo.
    internal class DeidaraBlastFx : MonoBehaviour
    {
        /// <summary>
        /// Clamped to 0..2 in Init; the tier picks every count, duration and scale factor below.
        /// </summary>
        int tier;
        float radius;
        /// <summary>
        /// Seconds since Init. Every fade, growth and echo in Update is measured against it.
        /// </summary>
        float t;
        /// <summary>
        /// Total lifetime in seconds: 2, 4.5 or 6.5 by tier. Shards shrink during its last 0.8
        /// seconds.
        /// </summary>
        float life;
        /// <summary>
        /// Ground height under the blast. The ring is drawn just above it and shards bounce on it.
        /// </summary>
        float floorY;
        Vector3 at;
        EventReference sound;
        Light flash;
        float flashStart;
        float flashTime;
        Transform ball;
        Transform core;
        Material ballMat;
        Material coreMat;
        float ballTime;
        float ballSize;
        LineRenderer ring;
        float ringTime;
        ParticleSystem smoke;
        ParticleSystem sparks;
        Material shardMat;
        /// <summary>
        /// Radius in metres of the sphere around the camera that puffs and blast spots are pushed
        /// out of.
        /// </summary>
        const float CameraClearance = 4f;
        /// <summary>
        /// True only when Init was asked to clear the camera and Camera.main existed. The camera
        /// position is taken once at Init and is not tracked after that.
        /// </summary>
        bool clearCamera;
        Vector3 cameraPos;
        readonly List<Shard> shards = new List<Shard>();
        /// <summary>
        /// Times in seconds at which the sound replays. Each entry is removed once it plays.
        /// </summary>
        readonly List<float> echoes = new List<float>();

        /// <summary>
        /// One flying clay chip: V is its velocity in metres per second and Spin is in degrees per
        /// second.
        /// </summary>
        class Shard
        {
            public Transform T;
            public Vector3 V;
            public Vector3 Spin;
        }

        // pushes a point out to the clearance sphere around the camera, never below it
        Vector3 AwayFromCamera(Vector3 p)
        {
            if (!clearCamera) return p;
            var offset = p - cameraPos;
            // Points already outside the sphere are returned unchanged.
            if (offset.sqrMagnitude >= CameraClearance * CameraClearance) return p;
            // Clamping y to zero moves a point below the camera level with it, so the point is
            // pushed sideways or up, not down. Example: camera at the origin and point (1,-2,0)
            // gives offset (1,0,0), so the result is (4,0,0).
            offset.y = Mathf.Max(offset.y, 0f);
            // A point at the camera, or straight below it, leaves a zero offset that has no
            // direction. A random horizontal direction is used instead.
            if (offset.sqrMagnitude < 0.0001f)
                offset = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward;
            return cameraPos + offset.normalized * CameraClearance;
        }

        public void Init(Vector3 at, float radius, int tier, EventReference sound, bool keepCameraClear)
        {
            // Camera.main is looked up only when clearing is requested.
            var cam = keepCameraClear ? Camera.main : null;
            clearCamera = cam != null;
            if (clearCamera) cameraPos = cam.transform.position;
            this.at = at;
            // Every later size comes from this clamped radius, so 0.5..80 bounds the whole effect.
            this.radius = Mathf.Clamp(radius, 0.5f, 80f);
            this.tier = Mathf.Clamp(tier, 0, 2);
            this.sound = sound;
            transform.position = at;
            // The ground probe starts half a metre above the point and searches at least 3 metres.
            floorY = Combat.GroundBelow(at + Vector3.up * 0.5f, null, Mathf.Max(3f, radius)).y;
            life = tier == 0 ? 2f : tier == 1 ? 4.5f : 6.5f;
            // Tier 1 gets one echo at 0.14 s. Tier 2 gets echoes at 0.14, 0.35 and 0.7 s.
            if (tier >= 1) echoes.Add(0.14f);
            if (tier == 2)
            {
                echoes.Add(0.35f);
                echoes.Add(0.7f);
            }

            // the game's own explosions: one in the middle, more scattered around for bigger tiers
            int blasts = tier == 0 ? 1 : tier == 1 ? 5 : 11;
            for (int i = 0; i < blasts; i++)
            {
                // The first explosion sits at the centre. The rest scatter inside 0.35 or 0.45 of
                // the radius, so tier 2 with radius 10 stays within 4.5 metres.
                var spot = i == 0 ? at : at + Random.insideUnitSphere * this.radius * (tier == 1 ? 0.35f : 0.45f);
                // Scattered spots are kept at least 0.3 metres above the floor. The centre spot is
                // not lifted.
                if (i > 0) spot.y = Mathf.Max(floorY + 0.3f, spot.y);
                spot = AwayFromCamera(spot);
                try
                {
                    if (GameParts.ExplosionVfx != null && VfxManager.Instance != null)
                        VfxManager.Instance.SpawnVfx(GameParts.ExplosionVfx, spot, Quaternion.identity, (Transform)null, 4f);
                }
                catch (System.Exception)
                {
                    // The first failed spawn stops the remaining explosions, but the rest of Init
                    // still runs.
                    break;
                }
            }

            // The light range is 2.6 × radius + 4, capped at 70. Radius 10 gives 30.
            flash = Fx.AddLight(gameObject, new Color(1f, 0.78f, 0.45f), Mathf.Min(70f, this.radius * 2.6f + 4f));
            flashStart = tier == 0 ? 6f : tier == 1 ? 14f : 24f;
            flashTime = tier == 0 ? 0.3f : tier == 1 ? 0.75f : 1.1f;
            flash.intensity = flashStart;

            // the fireball is skipped if the camera would end up inside it
            ballTime = tier == 0 ? 0.28f : tier == 1 ? 0.5f : 0.8f;
            // Final diameter of the fireball. Radius 10 gives 11 for tier 2 and 13 for the lower
            // tiers.
            ballSize = this.radius * (tier == 2 ? 0.55f : 0.65f) * 2f;
            // The fireball is skipped when the camera lies within its final radius plus 1 metre.
            // Tier 1 with radius 10 skips it inside 7.5 metres. In that case ball and core stay
            // null and Update passes over them.
            if (!clearCamera || (cameraPos - at).magnitude > ballSize * 0.5f + 1f)
            {
                ballMat = Fx.Tinted(new Color(Fx.DeidaraFire.r, Fx.DeidaraFire.g, Fx.DeidaraFire.b, 0.85f));
                coreMat = Fx.Tinted(Fx.DeidaraFireCore);
                ball = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.3f, Vector3.zero, ballMat).transform;
                core = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.2f, Vector3.zero, coreMat).transform;
            }

            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            // 64 points joined in a closed loop make the ground circle.
            ring.positionCount = 64;
            ringTime = tier == 0 ? 0.35f : tier == 1 ? 0.6f : 0.95f;

            smoke = Fx.NewParticles(transform, "smoke", 400, -0.05f);
            var growth = smoke.sizeOverLifetime;
            growth.enabled = true;
            // Each smoke puff grows from 0.5 to 1.6 times its start size over its life.
            growth.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.5f, 1f, 1.6f));
            sparks = Fx.NewParticles(transform, "sparks", 300, 0.9f);

            int puffCount = tier == 0 ? 14 : tier == 1 ? 50 : 110;
            for (int i = 0; i < puffCount; i++)
            {
                var dir = Random.onUnitSphere;
                // Forces the vertical part up to between 0.1 and 0.9, so smoke spreads outward and
                // rises, never downward.
                dir.y = Mathf.Abs(dir.y) * 0.8f + 0.1f;
                // The base puff size is 0.35 × radius, clamped to 0.6..6, times a random 0.4..1.
                // Radius 10 gives between 1.4 and 3.5.
                var size = Random.Range(0.4f, 1f) * Mathf.Clamp(this.radius * 0.35f, 0.6f, 6f);
                var spot = at + dir * this.radius * Random.Range(0.1f, 0.5f);
                if (clearCamera)
                {
                    spot = AwayFromCamera(spot);
                    // A second push moves the puff's whole size outside the sphere, not only its
                    // centre. It ends at least clearance + size away.
                    if ((spot - cameraPos).magnitude < CameraClearance + size)
                        spot = cameraPos + (spot - cameraPos).normalized * (CameraClearance + size);
                }
                // Speed scales with the square root of the radius, so large blasts do not throw
                // smoke as far as their size would suggest.
                Fx.Emit(smoke, spot,
                    dir * Random.Range(0.6f, 1.6f) * Mathf.Sqrt(this.radius) + Vector3.up * Random.Range(0.5f, 2f),
                    size, Random.Range(1.2f, 2.6f) * (tier == 0 ? 0.6f : 1f),
                    Color.Lerp(Fx.DeidaraSmoke, new Color(0.85f, 0.82f, 0.78f, 0.5f), Random.value));
            }

            int sparkCount = tier == 0 ? 25 : tier == 1 ? 70 : 140;
            for (int i = 0; i < sparkCount; i++)
            {
                Fx.Emit(sparks, at,
                    Random.onUnitSphere * Random.Range(3f, 9f) * Mathf.Sqrt(Mathf.Max(1f, this.radius * 0.5f)) + Vector3.up * 2f,
                    Random.Range(0.05f, 0.14f), Random.Range(0.3f, 0.9f),
                    Random.value < 0.5f ? Fx.DeidaraFire : Fx.DeidaraFireCore);
            }

            shardMat = DeidaraLook.Clay(Fx.DeidaraClayShade, 0.1f);
            int shardCount = tier == 0 ? 6 : tier == 1 ? 16 : 28;
            for (int i = 0; i < shardCount; i++)
            {
                var piece = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero,
                    Vector3.one * Random.Range(0.06f, 0.18f) * (tier == 0 ? 1f : 1.8f),
                    Random.insideUnitSphere * 180f, shardMat);
                var vel = Random.onUnitSphere * Random.Range(4f, 10f) * (tier == 0 ? 0.7f : 1.2f);
                // Each shard leaves upward at 2 m/s or more.
                vel.y = Mathf.Abs(vel.y) + 2f;
                // With camera clearing on, shards start 1.5 metres out along their flight path,
                // not jittered at the centre.
                piece.transform.position = clearCamera ? at + vel.normalized * 1.5f : at + Random.insideUnitSphere * 0.3f;
                shards.Add(new Shard { T = piece.transform, V = vel, Spin = Random.insideUnitSphere * 720f });
            }
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;

            // Walking backwards lets RemoveAt drop a played echo without skipping the next one.
            for (int i = echoes.Count - 1; i >= 0; i--)
            {
                if (t < echoes[i]) continue;
                echoes.RemoveAt(i);
                Fx.PlaySound(sound, at + Random.insideUnitSphere * radius * 0.3f);
            }

            // Intensity falls linearly to zero at flashTime. The light itself stays attached.
            if (flash != null) flash.intensity = flashStart * Mathf.Clamp01(1f - t / flashTime);

            float k = Mathf.Clamp01(t / ballTime);
            // Ease-out growth: quick at first and slowing near the end. At half of ballTime, grow
            // is 0.75.
            float grow = 1f - (1f - k) * (1f - k);
            // Fading starts at 0.6 × ballTime and reaches zero at 2 × ballTime. Tier 0 starts
            // fading at 0.168 s and is gone by 0.56 s.
            float fade = 1f - Mathf.Clamp01((t - ballTime * 0.6f) / (ballTime * 1.4f));
            if (ball != null)
            {
                ball.localScale = Vector3.one * Mathf.Lerp(0.3f, ballSize, grow);
                // Green drops as the ball fades, which shifts the fire toward red while its alpha
                // falls.
                Fx.SetColor(ballMat, new Color(Fx.DeidaraFire.r, Fx.DeidaraFire.g * (0.6f + 0.4f * fade), Fx.DeidaraFire.b, 0.8f * fade));
                if (fade <= 0f)
                {
                    Destroy(ball.gameObject);
                    ball = null;
                }
            }
            if (core != null)
            {
                core.localScale = Vector3.one * Mathf.Lerp(0.2f, ballSize * 0.55f, grow);
                // Squaring fade makes the inner core vanish sooner than the outer ball.
                Fx.SetColor(coreMat, new Color(1f, 0.95f, 0.75f, 0.9f * fade * fade));
                if (fade <= 0f)
                {
                    Destroy(core.gameObject);
                    core = null;
                }
            }

            if (ring != null)
            {
                float r = Mathf.Clamp01(t / ringTime);
                // The ring uses the same ease-out to spread from 0.3 to 1.25 × radius, flat on the
                // floor.
                Fx.Circle(ring, new Vector3(at.x, floorY + 0.1f, at.z), Vector3.right, Vector3.forward,
                    Mathf.Lerp(0.3f, radius * 1.25f, 1f - (1f - r) * (1f - r)));
                // Alpha falls to zero. Width starts at 0.25 + 0.2 × tier + 0.04 and thins to 0.04.
                Fx.SetLine(ring, new Color(1f, 0.85f, 0.6f, 1f), 1f - r, (0.25f + 0.2f * tier) * (1f - r) + 0.04f);
                if (r >= 1f)
                {
                    Destroy(ring.gameObject);
                    ring = null;
                }
            }

            foreach (var s in shards)
            {
                if (s.T == null) continue;
                // Gravity of 14 m/s² pulls shards down.
                s.V += Vector3.down * 14f * dt;
                var pos = s.T.position + s.V * dt;
                // On floor contact a shard is held 5 cm above it. It keeps 40% of its horizontal
                // speed, bounces up with 25% of its vertical speed, and halves its spin.
                if (pos.y < floorY + 0.05f)
                {
                    pos.y = floorY + 0.05f;
                    s.V = new Vector3(s.V.x * 0.4f, -s.V.y * 0.25f, s.V.z * 0.4f);
                    s.Spin *= 0.5f;
                }
                s.T.position = pos;
                s.T.Rotate(s.Spin * dt, Space.World);
                // Shards shrink each frame near the end. The 0.01 floor stops a long frame from
                // flipping the scale negative.
                if (t > life - 0.8f) s.T.localScale *= Mathf.Max(0.01f, 1f - dt * 2f);
            }

            if (t >= life) Destroy(gameObject);
        }

        void OnDestroy()
        {
            // Releases the materials Init created for this blast. The shared line material is left
            // alone.
            if (ballMat != null) Destroy(ballMat);
            if (coreMat != null) Destroy(coreMat);
            if (shardMat != null) Destroy(shardMat);
        }
    }

    // The giant clay bird: puffs into shape, flaps harder when climbing or moving,
    // and crumbles into chunks when the ride ends.
    internal class DeidaraClayBirdMount : MountFx
    {
        Transform bird;
        Transform wingL;
        Transform wingR;
        Transform elbowL;
        Transform elbowR;
        Transform tail;
        Transform head;
        /// <summary>
        /// Wing-beat angle in radians that keeps growing. Each flap cycle is 2π.
        /// </summary>
        float flapPhase;
        ParticleSystem puffs;
        Material chunkMat;
        /// <summary>
        /// Chunks and their velocities are parallel lists with the same index. They are filled only
        /// in OnEnd.
        /// </summary>
        readonly List<Transform> chunks = new List<Transform>();
        readonly List<Vector3> chunkVel = new List<Vector3>();

        protected override float FormTime => 1f;
        protected override float VanishTime => 1.2f;
        protected override Vector3 Seat => new Vector3(0f, -0.05f, 0.1f);

        /// <summary>
        /// The three materials go into the base Materials list. The chunks reuse the shade
        /// material, not a new one. GiantBird returns the body and the joints through out
        /// parameters, and Animate turns those joints. The opening puff burst plays only when there
        /// is a rider.
        /// </summary>
        protected override void Build(Transform root)
        {
            var clay = DeidaraLook.Clay(Fx.DeidaraClay, 0.08f);
            var shade = DeidaraLook.Clay(Fx.DeidaraClayShade, 0.06f);
            var dark = Fx.Solid(Fx.DeidaraClayDark, 0f, false);
            Materials.Add(clay);
            Materials.Add(shade);
            Materials.Add(dark);
            chunkMat = shade;
            bird = DeidaraModels.GiantBird(root, clay, shade, dark, out wingL, out wingR, out elbowL, out elbowR, out tail, out head);
            puffs = Fx.NewParticles(transform, "puffs", 200, -0.04f);
            var growth = puffs.sizeOverLifetime;
            growth.enabled = true;
            growth.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.5f));
            if (Rider != null)
            {
                for (int i = 0; i < 24; i++)
                    Fx.Emit(puffs, PuffSpot(0.8f), Random.insideUnitSphere * 1.5f + Vector3.up * 0.5f,
                        Random.Range(0.4f, 0.9f), Random.Range(0.6f, 1.1f), new Color(0.97f, 0.97f, 0.95f, 0.6f));
            }
        }

        // in first person, puffs ring the rider instead of filling the view
        Vector3 PuffSpot(float spread)
        {
            // The centre is the rider, else the model, else this object.
            var center = Rider != null ? Rider.transform.position : Model != null ? Model.position : transform.position;
            float s = Scale;
            if (Rider != null && Bones.InFirstPerson(Rider))
            {
                // In first person, puffs sit on a flat ring 0.9 to 1.7 × Scale from the rider, at
                // or below rider height, so none appear at the camera.
                var flat = Random.insideUnitCircle.normalized * Random.Range(0.9f, 1.7f) * s;
                return center + new Vector3(flat.x, Random.Range(-0.8f, 0f) * s, flat.y);
            }
            return center + Random.insideUnitSphere * spread * s;
        }

        protected override void OnForm(float k)
        {
            if (Model == null) return;
            // The size overshoots to 1.08 in the first 75% of forming, then settles to 1. At k =
            // 0.5 it is about 0.77.
            float size = k < 0.75f ? Mathf.Lerp(0.15f, 1.08f, k / 0.75f) : Mathf.Lerp(1.08f, 1f, (k - 0.75f) / 0.25f);
            // A wobble of 1.5 cycles that dies out as k nears 1. Width and depth are multiplied
            // while height is divided, so the bird squashes instead of simply swelling.
            float squash = 1f + 0.12f * Mathf.Sin(k * Mathf.PI * 3f) * (1f - k);
            Model.localScale = new Vector3(size * squash, size / squash, size * squash) * Scale;
        }

        protected override void OnMount()
        {
            if (puffs == null || Model == null) return;
            for (int i = 0; i < 16; i++)
                Fx.Emit(puffs, PuffSpot(1.2f), Random.insideUnitSphere, Random.Range(0.3f, 0.7f), 0.8f, new Color(1f, 1f, 1f, 0.5f));
        }

        protected override void Animate(float dt)
        {
            // Climbing means rising faster than 1 m/s. Moving means horizontal speed above 2 m/s.
            bool climbing = Velocity.y > 1f;
            bool moving = new Vector2(Velocity.x, Velocity.z).sqrMagnitude > 4f;
            float rate = climbing ? 3.4f : moving ? 2.4f : 1.7f;
            float sweep = climbing ? 42f : moving ? 32f : 24f;
            // The rate is in flaps per second: climbing beats 3.4 times a second through ±42
            // degrees, and idling beats 1.7 times through ±24.
            flapPhase += dt * rate * Mathf.PI * 2f;
            float flap = Mathf.Sin(flapPhase);
            // The elbows trail the shoulders by 0.8 radians at half the sweep, which bends the
            // wingtips.
            float lag = Mathf.Sin(flapPhase - 0.8f);
            if (wingL != null) wingL.localRotation = Quaternion.Euler(0f, 0f, -flap * sweep);
            if (wingR != null) wingR.localRotation = Quaternion.Euler(0f, 0f, flap * sweep);
            if (elbowL != null) elbowL.localRotation = Quaternion.Euler(0f, 0f, -lag * sweep * 0.5f);
            if (elbowR != null) elbowR.localRotation = Quaternion.Euler(0f, 0f, lag * sweep * 0.5f);
            if (tail != null) tail.localRotation = Quaternion.Euler(-Pitch * 0.5f, 0f, -Bank * 0.3f);
            if (head != null) head.localRotation = Quaternion.Euler(Mathf.Sin(flapPhase * 0.5f) * 4f - Pitch * 0.3f, -Bank * 0.4f, 0f);
            // The body bobs up to 4 cm against the wing stroke.
            if (bird != null) bird.localPosition = new Vector3(0f, -flap * 0.04f, 0f);
        }

        protected override void OnEnd()
        {
            // Eighteen chunks spawn in a box around the model. Each carries half the bird's last
            // velocity plus an upward kick.
            if (Model == null) return;
            for (int i = 0; i < 18; i++)
            {
                var chunk = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero,
                    Vector3.one * Random.Range(0.15f, 0.4f) * Scale, Random.insideUnitSphere * 180f, chunkMat);
                chunk.transform.position = Model.position
                    + new Vector3(Random.Range(-1.6f, 1.6f), Random.Range(-0.7f, 0f), Random.Range(-1f, 1.2f)) * Scale;
                chunks.Add(chunk.transform);
                chunkVel.Add(Random.insideUnitSphere * 2.5f + Vector3.up * 1.5f + Velocity * 0.5f);
            }
            if (puffs != null)
            {
                for (int i = 0; i < 20; i++)
                    Fx.Emit(puffs, PuffSpot(1.2f), Random.insideUnitSphere, Random.Range(0.4f, 0.9f), 0.9f, new Color(0.95f, 0.95f, 0.92f, 0.55f));
            }
        }

        protected override void OnVanish(float k, float dt)
        {
            // The model shrinks to its 0.01 floor once k reaches 0.4, leaving only the falling
            // chunks.
            if (Model != null) Model.localScale = Vector3.one * Scale * Mathf.Max(0.01f, 1f - k * 2.5f);
            for (int i = 0; i < chunks.Count; i++)
            {
                var chunk = chunks[i];
                if (chunk == null) continue;
                chunkVel[i] += Vector3.down * 14f * dt;
                chunk.position += chunkVel[i] * dt;
                // A new random rotation each frame makes the chunks tumble unevenly.
                chunk.Rotate(Random.insideUnitSphere * 300f * dt, Space.World);
                // Chunks shrink quickly during the last 40% of vanishing.
                if (k > 0.6f) chunk.localScale *= Mathf.Max(0.01f, 1f - dt * 4f);
            }
        }
    }

    // C3: a clay statue appears in a puff above the spot, falls with a growing shadow
    // under it, and bursts as a top-tier blast on landing.
    internal class DeidaraC3Fx : MonoBehaviour
    {
        /// <summary>
        /// The landing point. Drop is the start height above it and fall is the fall time in
        /// seconds.
        /// </summary>
        Vector3 floor;
        float drop;
        float fall;
        float scale;
        float radius;
        EventReference sound;
        float t;
        bool exploded;
        Transform statue;
        Transform shadow;
        Material shadowMat;
        ParticleSystem puffs;
        float spin;
        readonly List<Material> mats = new List<Material>();

        public void Init(Vector3 floor, float drop, float fall, float scale, float radius, EventReference sound)
        {
            this.floor = floor;
            // Drop and fall are at least 0.2, which keeps t / fall finite. Scale is clamped to
            // 0.2..2. Radius goes to the blast unchanged.
            this.drop = Mathf.Max(0.2f, drop);
            this.fall = Mathf.Max(0.2f, fall);
            this.scale = Mathf.Clamp(scale, 0.2f, 2f);
            this.radius = radius;
            this.sound = sound;
            transform.position = floor;
            var clay = DeidaraLook.Clay(Fx.DeidaraClay, 0.08f);
            var shade = DeidaraLook.Clay(Fx.DeidaraClayShade, 0.06f);
            var dark = Fx.Solid(Fx.DeidaraClayDark, 0f, false);
            mats.Add(clay);
            mats.Add(shade);
            mats.Add(dark);
            // The model is built under a holder, and the scale, height and yaw set below are
            // applied to that holder.
            var holder = new GameObject("holder").transform;
            holder.SetParent(transform, false);
            statue = DeidaraModels.Statue(holder, clay, shade, dark);
            statue = holder;
            statue.localScale = Vector3.one * this.scale;
            statue.position = floor + Vector3.up * this.drop;
            statue.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            // The shadow starts fully transparent. Update sets its alpha.
            shadowMat = Fx.Tinted(new Color(0f, 0f, 0f, 0f));
            mats.Add(shadowMat);
            // A cylinder flattened to a disc, 3 cm above the floor.
            shadow = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.up * 0.03f, new Vector3(0.01f, 0.005f, 0.01f), Vector3.zero, shadowMat).transform;
            puffs = Fx.NewParticles(transform, "puffs", 120, -0.05f);
            var growth = puffs.sizeOverLifetime;
            growth.enabled = true;
            growth.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.5f));
            // Puffs burst around the statue's starting height, 1.3 × scale higher.
            var puffCenter = floor + Vector3.up * (this.drop + 1.3f * this.scale);
            for (int i = 0; i < 30; i++)
                Fx.Emit(puffs, puffCenter + Random.insideUnitSphere * 1.2f * this.scale, Random.insideUnitSphere * 1.6f,
                    Random.Range(0.5f, 1.2f) * this.scale, Random.Range(0.6f, 1.1f), new Color(0.97f, 0.97f, 0.95f, 0.65f));
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            if (!exploded)
            {
                // Progress of the fall from 0 to 1.
                float k = Mathf.Clamp01(t / fall);
                if (statue != null)
                {
                    spin += dt * 25f;
                    // Height is drop × (1 − k²), so the fall speeds up. Drop 10 at k = 0.5 gives
                    // 7.5.
                    statue.position = floor + Vector3.up * (drop * (1f - k * k));
                    // Tilts by up to 4 degrees on two axes and turns 10 degrees a second about the
                    // vertical.
                    statue.rotation = Quaternion.Euler(Mathf.Sin(t * 5f) * 4f, statue.eulerAngles.y + dt * 10f, Mathf.Cos(t * 4f) * 4f);
                }
                if (shadow != null)
                {
                    // The shadow diameter grows from 0.8 to 3.4 × scale, and its alpha from 0.15
                    // to 0.45.
                    float size = Mathf.Lerp(0.4f, 1.7f, k) * scale * 2f;
                    shadow.localScale = new Vector3(size, 0.005f, size);
                    Fx.SetColor(shadowMat, new Color(0f, 0f, 0f, 0.15f + 0.3f * k));
                }
                if (k >= 1f)
                {
                    exploded = true;
                    if (statue != null) Destroy(statue.gameObject);
                    if (shadow != null) Destroy(shadow.gameObject);
                    // The blast fires 1 metre above the landing point at tier 2, with camera
                    // clearing off.
                    Fx.DeidaraBlast(floor + Vector3.up * 1f, radius, 2, sound, false);
                }
                // The early return means the lifetime check runs only after the explosion.
                return;
            }
            // The object stays about 2.5 seconds after the explosion so the puffs can finish.
            if (t > fall + 2.5f) Destroy(gameObject);
        }

        void OnDestroy()
        {
            // Releases the clay and shadow materials made in Init.
            foreach (var m in mats)
                if (m != null) Destroy(m);
        }
    }
}
