/*
 * Plays a timed ink spray: a tentacle rises from a base point, aims along a yaw, sprays a cone of
 * ink particles, lays ink splats on floors inside the cone, then sinks away. Update drives
 * everything from the elapsed time t. The arm rises until 0.35 s and sprays, with a looping sound,
 * until 1.15 s. It sinks until 1.6 s, and the object destroys itself at 6.1 s. Pose rebuilds the
 * arm shape from t every frame. Spray adds splats that UpdateSplats grows, fades and hides. Three
 * parallel lists keep each splat's transform, birth time and size at the same index.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class KillerBInkFx : MonoBehaviour
    {
        
        public void Init(Vector3 basePos, float yaw, float range, float cone, float scale, SpellData sounds)
        {
            this.root = basePos;
            // yaw is in degrees about the up axis, so fwd is always horizontal.
            this.fwd = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            this.range = Mathf.Clamp(range, 2f, 30f);
            this.cone = Mathf.Clamp(cone, 10f, 170f);
            this.s = Mathf.Clamp(scale, 0.3f, 3f);
            this.sounds = sounds;
            base.transform.position = basePos;
            this.armRoot = new GameObject("arm").transform;
            this.armRoot.SetParent(base.transform, false);
            this.arm = new KillerBTentacle(this.armRoot, 16, 0.3f * this.s, 0.22f, true);
            // Without the line material, ink and dirt stay null, and Spray then returns at once,
            // so there are no ink particles and no splats. The arm still animates.
            if (Fx.LineMaterial != null)
            {
                this.ink = Fx.NewParticles(base.transform, "ink", 600, 0.9f);
                this.dirt = Fx.NewParticles(base.transform, "dirt", 80, 1.2f);
                for (int i = 0; i < 16; i++)
                {
                    Vector3 d = UnityEngine.Random.onUnitSphere;
                    // Forces every dirt chunk upward with a vertical part of at least 0.3.
                    d.y = Mathf.Abs(d.y) + 0.3f;
                    Fx.Emit(this.dirt, basePos + Vector3.up * 0.1f, d * UnityEngine.Random.Range(2f, 4.5f), UnityEngine.Random.Range(0.06f, 0.16f) * this.s, UnityEngine.Random.Range(0.4f, 0.8f), new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.8f));
                }
            }
            Fx.Shake(basePos, 9f, 0.15f);
            // Posing once here gives the arm a shape before the first Update.
            this.Pose();
        }
        
        private void Update()
        {
            float dt = Time.deltaTime;
            this.t += dt;
            // The literals in Update equal RiseTime, SprayTime, SinkTime and SplatLife. The sound
            // starts at 0.35 s and stops once at 1.15 s, and the flags keep each from repeating.
            if (!this.sprayed && this.t >= 0.35f)
            {
                this.sprayed = true;
                this.StartSound();
            }
            if (this.sprayed && !this.stopped && this.t >= 0.35f + 0.8f)
            {
                this.stopped = true;
                this.StopSound();
            }
            this.Pose();
            if (this.sprayed && !this.stopped)
                this.Spray(dt);
            this.UpdateSplats();
            // The arm hides at 1.6 s and the object goes at 6.1 s. The last splat is born no later
            // than about 1.15 s, so it is past its 4.5 s life by then.
            if (this.t >= 0.35f + 0.8f + 0.45f && this.arm != null)
            {
                this.arm.Show(false);
                if (this.t >= 0.35f + 0.8f + 0.45f + 4.5f)
                    UnityEngine.Object.Destroy(base.gameObject);
            }
        }
        
        private void Pose()
        {
            if (this.arm == null)
                return;
            float visible;
            // Cubic ease-out while rising: at t = 0.175 s, visible = 1 - 0.5³ = 0.875. After the
            // spray it drops linearly to 0 over 0.45 s.
            if (this.t < RiseTime)
                visible = 1f - Mathf.Pow(1f - this.t / RiseTime, 3f);
            else if (this.t < 0.35f + SprayTime)
                visible = 1f;
            else
                visible = Mathf.Clamp01(1f - (this.t - 0.35f - SprayTime) / 0.45f);
            const float stiffOnset = 0.14f;
            const float stiffSpan = 0.28f;
            // Stiffness eases from 0 to 1 between 0.14 s and 0.42 s. It raises aim from 0.3 to
            // 1.75 and cuts the third arc value to 40 % of its start. While spraying, aim wobbles
            // by ±0.05. The 0.02 floor keeps the arc length above zero.
            float stiff = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((this.t - stiffOnset) / stiffSpan));
            float aim = Mathf.Lerp(0.3f, 1.75f, stiff) + (this.sprayed && !this.stopped ? Mathf.Sin(this.t * 30f) * 0.05f : 0f);
            KillerBCurves.Arc(this.arm.Points, this.root - Vector3.up * 0.05f, Vector3.up, this.fwd, 3.1f * this.s * Mathf.Max(0.02f, visible), aim, 0.35f * (1f - stiff * 0.6f), this.t * 6f);
            this.arm.Lay(this.fwd, 1f);
        }
        
        private void Spray(float dt)
        {
            if (this.ink == null)
                return;
            Vector3 from = this.arm.Tip;
            const float speed = 16f;
            // Particle life is range over speed, so ink fades near the range: a range of 16 lives
            // about 1 s.
            float life = this.range / speed;
            // About 140 particles a second, rounded up, so every frame with positive dt emits at
            // least one.
            int n = Mathf.CeilToInt(dt * 140f);
            for (int i = 0; i < n; i++)
            {
                float side = UnityEngine.Random.Range(-0.5f, 0.5f) * this.cone;
                // Each drop leaves up to half the cone angle to either side and pitches between
                // -8° and 6°.
                Vector3 d = Quaternion.LookRotation(this.fwd) * Quaternion.Euler(UnityEngine.Random.Range(-8f, 6f), side, 0f) * Vector3.forward;
                Vector3 src = from + UnityEngine.Random.insideUnitSphere * 0.08f * this.s;
                Fx.Emit(this.ink, src, d * speed * UnityEngine.Random.Range(0.8f, 1.1f) + Vector3.up * 2.2f, UnityEngine.Random.Range(0.22f, 0.55f) * this.s, life * UnityEngine.Random.Range(0.85f, 1.1f), new Color(0.03f, 0.025f, 0.05f, UnityEngine.Random.Range(0.75f, 0.95f)));
            }
            // The accumulator gives 14 splat attempts a second at any frame rate. At 60 fps it
            // gains about 0.23 per frame and fires every fourth or fifth frame.
            this.splatAcc += dt * 14f;
            while (this.splatAcc >= 1f)
            {
                this.splatAcc -= 1f;
                // Splat reach follows the spray front at 16 per second after the rise, held to
                // 1.5–range. Example: at t = 0.6 s the reach is 4, so splats land 1.2–4 from the
                // base.
                float dist = Mathf.Clamp((this.t - RiseTime) * speed, 1.5f, this.range);
                float d = UnityEngine.Random.Range(1.2f, dist);
                Vector3 dir = Quaternion.Euler(0f, UnityEngine.Random.Range(-0.5f, 0.5f) * this.cone, 0f) * this.fwd;
                Vector3 pt = this.root + dir * d;
                Vector3 above = pt + Vector3.up * 1.5f;
                Vector3 floor = Combat.FloorBelow(above, null, 4f);
                // FloorBelow returning the probe point itself counts as no floor. A floor is kept
                // only if it lies from 3.5 below to 1.2 above the sample point and no wall stands
                // between it and the arm's base.
                if (!((floor - above).sqrMagnitude < 1E-06f) && floor.y >= pt.y - 3.5f && floor.y <= pt.y + 1.2f && !Combat.BlockedByWall(this.root + Vector3.up * 1.2f * this.s, floor + Vector3.up * 0.3f, null, null))
                    this.AddSplat(floor);
            }
        }
        
        private void AddSplat(Vector3 at)
        {
            // Sizes run from 0.35 to 0.9 times the scale. RiseTime serves here only as the lower
            // bound.
            float size = UnityEngine.Random.Range(RiseTime, 0.9f) * this.s;
            // Created almost zero-sized because UpdateSplats sets the real scale from age each
            // frame.
            GameObject o = Fx.Part(base.transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.01f, Vector3.zero, KillerBLook.Ink);
            o.transform.position = at + Vector3.up * 0.015f;
            o.transform.rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
            this.splats.Add(o.transform);
            this.splatBorn.Add(this.t);
            this.splatSize.Add(size);
        }
        
        private void UpdateSplats()
        {
            for (int i = 0; i < this.splats.Count; i++)
            {
                Transform t = this.splats[i];
                if (t == null)
                    continue;
                float age = this.t - this.splatBorn[i];
                // k reaches 1 within 0.12 s and fades to 0 over the final 1.2 s of the 4.5 s life.
                // Example: at age 3.9, k = 0.6 / 1.2 = 0.5. The splat is flattened to 0.03
                // thickness and made 0.8 as deep as it is wide.
                float k = Mathf.Clamp01(age / 0.12f) * Mathf.Clamp01((4.5f - age) / 1.2f);
                float r = this.splatSize[i] * k;
                t.localScale = new Vector3(r, 0.03f * Mathf.Max(0.01f, k), r * 0.8f);
                if (age >= 4.5f && t.gameObject.activeSelf)
                    t.gameObject.SetActive(false);
            }
        }
        
        private void StartSound()
        {
            if (this.sounds == null)
                return;
            Fx.PlaySound(this.sounds.startEvent, (this.arm != null) ? this.arm.Tip : this.root);
            try
            {
                AudioManager a;
                // The loop starts only when a loop event is set and an AudioManager service is
                // found. A failure is only logged, so the visuals go on without sound.
                if (!this.sounds.loopEvent.IsNull && Service.Get<AudioManager>(out a))
                {
                    this.loop = a.PlayLoopingEvent(this.sounds.loopEvent, (this.arm != null) ? this.arm.Tip : this.root, 1f, true, null, true);
                    this.looping = this.loop.isValid();
                    if (this.looping)
                        this.loop.setParameterByName("piss str", 1f, false);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Octopus Ink sound failed: " + e.Message);
            }
        }
        
        private void StopSound()
        {
            // Clearing looping first means the loop is stopped and released once, whether here
            // with a fade or in OnDestroy immediately.
            if (this.looping)
            {
                this.looping = false;
                try
                {
                    this.loop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    this.loop.release();
                }
                catch (Exception)
                {
                }
            }
            // The end sound plays even when no loop ever started.
            if (this.sounds != null)
                Fx.PlaySound(this.sounds.endEvent, (this.arm != null) ? this.arm.Tip : this.root);
        }
        
        private void OnDestroy()
        {
            // Covers destruction before StopSound ran, so a running loop is never left playing.
            if (this.looping)
            {
                this.looping = false;
                try
                {
                    this.loop.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                    this.loop.release();
                }
                catch (Exception)
                {
                }
            }
        }
        
        public const float RiseTime = 0.35f;
        
        private const float SprayTime = 0.8f;
        
        private const float SinkTime = 0.45f;
        
        private const float SplatLife = 4.5f;
        
        private Vector3 root;
        private Vector3 fwd;
        private float range;
        private float cone;
        /// <summary>
        /// s is the clamped size scale applied to arm, particles and splats, and t is the seconds
        /// since Init.
        /// </summary>
        private float s;
        private float t;
        private KillerBTentacle arm;
        private ParticleSystem ink;
        private ParticleSystem dirt;
        private SpellData sounds;
        private FMOD.Studio.EventInstance loop;
        private bool looping;
        private bool sprayed;
        private bool stopped;
        private float splatAcc;
        private Transform armRoot;
        private readonly List<Transform> splats = new List<Transform>();
        private readonly List<float> splatBorn = new List<float>();
        private readonly List<float> splatSize = new List<float>();
    }
}
