/*
 * Three cosmetic effects for Jinwoo, each kept in a static registry keyed by a pawn, an owner id
 * or an int id, so later Begin, Move, Strike and End calls can find the live instance. A stealth
 * veil and wisps follow a pawn, a shadow knight stands at a mark, and an arisen shadow rises from
 * a pool and follows Move targets. Begin either extends the effect already running or replaces it,
 * and End plays a burst and destroys the object. Each OnDestroy clears its registry slot only
 * while the slot still points at itself. The stealth and shadow effects also subscribe Kill to the
 * round start and end events, so a round change tears them down.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    // Jinwoo's stealth look, owned by its pawn: a violet-black burst under them, a few slow shadow
    // wisps drifting up off the body, and a translucent veil over the screen for whoever's playing.
    // Purely cosmetic.
    internal class JinwooStealthFx : MonoBehaviour
    {
        /// <summary>
        /// One stealth effect per pawn. Entries whose component was destroyed compare equal to null
        /// under Unity's overloaded check, so Begin and End treat them as absent.
        /// </summary>
        readonly static Dictionary<Pawn, JinwooStealthFx> Active = new Dictionary<Pawn, JinwooStealthFx>();
        Pawn pawn;
        /// <summary>
        /// Time.time at which Update self-destructs; a repeat Begin pushes it later.
        /// </summary>
        float until;
        ParticleSystem wisps;
        float nextWisp;
        GameObject veil;

        /// <summary>
        /// Calling Begin again while the effect is live only extends the deadline: no second burst,
        /// no second veil and no second event subscription. For example, with seconds 5 at time 10,
        /// until becomes 16.
        /// </summary>
        public static void Begin(Pawn pawn, float seconds)
        {
            if (Active.TryGetValue(pawn, out JinwooStealthFx f) && f != null)
            {
                f.until = Time.time + seconds + 1f;
                return;
            }
            // The dictionary slot is overwritten here, which also replaces a stale entry for a
            // destroyed effect.
            JinwooStealthFx fx = new GameObject("MOD_JinwooStealth").AddComponent<JinwooStealthFx>();
            Active[pawn] = fx;
            fx.pawn = pawn;
            fx.until = Time.time + seconds + 1f;
            // The particles and the burst are created only when Fx.LineMaterial exists. Otherwise
            // wisps stays null, and Update skips emission but still runs the timer.
            if (Fx.LineMaterial != null)
            {
                fx.wisps = Fx.NewParticles(fx.transform, "wisps", 120, -0.1f);
                // Under them: a wide violet-black burst.
                JinwooKitBurstFx.Play(pawn.transform.position + Vector3.up, 1.1f, JinwooFx.Shadow, JinwooFx.Glow);
            }
            if (pawn.isLocalPlayer)
            {
                // The world dims: an over-everything translucent wash, local player only.
                fx.veil = new GameObject("MOD_JinwooVeil");
                Canvas canvas = fx.veil.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // A high sorting order puts the wash above overlay canvases with a lower order.
                canvas.sortingOrder = 29500;
                Image image = new GameObject("veil").AddComponent<Image>();
                image.transform.SetParent(fx.veil.transform, false);
                // Without this the full-screen image would take UI pointer events meant for
                // elements under it.
                image.raycastTarget = false;
                image.color = new Color(0.16f, 0.06f, 0.3f, 0.2f);
                RectTransform r = image.rectTransform;
                // Zero offsets with anchors at the screen's corners stretch the image over the
                // whole canvas at any resolution.
                r.anchorMin = Vector2.zero;
                r.anchorMax = Vector2.one;
                r.offsetMin = Vector2.zero;
                r.offsetMax = Vector2.zero;
            }
            // These subscriptions are made once per instance, and OnDestroy removes them.
            RoundEvents.Started += fx.Kill;
            RoundEvents.Ended += fx.Kill;
        }

        public static void End(Pawn pawn)
        {
            // The null check must come before TryGetValue, because a Dictionary lookup with a null
            // key throws.
            if (pawn != null && Active.TryGetValue(pawn, out JinwooStealthFx f) && f != null)
            {
                if (Fx.LineMaterial != null)
                {
                    JinwooKitBurstFx.Play(pawn.transform.position + Vector3.up, 1f, JinwooFx.Glow, JinwooFx.Shadow, 16);
                }
                Destroy(f.gameObject);
            }
        }
        /// <summary>
        /// Unity's `this != null` is false once the object is destroyed, so an event arriving after
        /// teardown does nothing.
        /// </summary>
        void Kill()
        {
            if (this != null) Destroy(gameObject);
        }
        void Update()
        {
            // The effect ends on its own when the pawn is gone, the pawn dies or the deadline
            // passes, even if End is never called.
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (wisps == null || Time.time < nextWisp) return;
            // Spawns at most one wisp per frame, roughly every 0.07 s, so at high frame rates this
            // is about 14 per second, and fewer when frames are slower than that.
            nextWisp = Time.time + 0.07f;
            // Shadow wisps curling up off him.
            Vector3 at = pawn.transform.position + new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(0.05f, 1.6f),
                Random.Range(-0.3f, 0.3f));
            Fx.Emit(wisps, at, Vector3.up * 0.4f + Random.insideUnitSphere * 0.2f, Random.Range(0.08f, 0.18f), 0.9f,
                new Color(JinwooFx.Shadow.r, JinwooFx.Shadow.g, JinwooFx.Shadow.b, 0.5f));
        }
        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (veil != null) Destroy(veil);
            // Removes the entry only if it still refers to this component, so an entry that now
            // belongs to another effect is left alone.
            if (pawn != null && Active.TryGetValue(pawn, out JinwooStealthFx f) && f == this)
            {
                Active.Remove(pawn);
            }
        }
    }

    // A shadow knight left standing at a mark: glowing eyes, a dark pool under it, a dim cloud of
    // shadow wisps over it, fading in and out over its life. Purely cosmetic — its owner's End or
    // the timer removes it.
    internal class JinwooMarkFx : JinwooKitFx
    {
        /// <summary>
        /// One mark per owner id; a new Begin for the same owner replaces the old mark.
        /// </summary>
        readonly static Dictionary<uint, JinwooMarkFx> Active = new Dictionary<uint, JinwooMarkFx>();
        uint owner;
        Material body;
        Material pool;
        ParticleSystem wisps;
        float nextWisp;

        public static void Begin(uint owner, Vector3 at, float seconds, float yaw)
        {
            // Destroy is deferred to the end of the frame. The old mark's OnDestroy therefore runs
            // after the new mark has taken the slot, and the identity check there leaves the new
            // one registered.
            if (Active.TryGetValue(owner, out JinwooMarkFx f) && f != null) Object.Destroy(f.gameObject);
            JinwooMarkFx fx = new GameObject("MOD_JinwooMark").AddComponent<JinwooMarkFx>();
            Active[owner] = fx;
            fx.Init(owner, at, seconds, yaw);
        }
        public static void End(uint owner)
        {
            if (Active.TryGetValue(owner, out JinwooMarkFx f) && f != null) Object.Destroy(f.gameObject);
        }
        void Init(uint owner, Vector3 at, float seconds, float yaw)
        {
            this.owner = owner;
            // Sets the base class's life, which Tick uses together with the elapsed time t for the
            // fade.
            this.life = seconds;
            transform.position = at;
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            // These alphas are only starting values; from then on Tick overwrites both colors
            // every call.
            body = Mat(new Color(JinwooFx.Shadow.r, JinwooFx.Shadow.g, JinwooFx.Shadow.b, 0.6f));
            pool = Mat(new Color(JinwooFx.Shadow.r, JinwooFx.Shadow.g, JinwooFx.Shadow.b, 0.7f));
            Material eyes = Mat(JinwooFx.Glow);
            JinwooFx.Knight(transform, 1.8f, body, eyes, body);
            // The dark pool under it.
            Part(transform, PrimitiveType.Cylinder, new Vector3(0f, 0.02f, 0f), new Vector3(1.4f, 0.01f, 1.4f), Vector3.zero,
                pool);
            wisps = Fx.NewParticles(transform, "wisps", 60, -0.1f);
            // Called last, after the materials and particles exist that Tick writes to.
            Hook();
        }
        protected override void Tick(float k)
        {
            // Fades in over the first 0.4 s and out over the last second of life. With life 5: at
            // t 0.2 fade is 0.5, at t 2 it is 1, and at t 4.5 it is 0.5.
            float fade = Mathf.Clamp01((life - t) / 1f) * Mathf.Clamp01(t / 0.4f);
            Fx.SetColor(body,
                new Color(JinwooFx.Shadow.r, JinwooFx.Shadow.g, JinwooFx.Shadow.b, (0.5f + Mathf.Sin(t * 2f) * 0.08f) * fade));
            Fx.SetColor(pool, new Color(JinwooFx.Shadow.r, JinwooFx.Shadow.g, JinwooFx.Shadow.b, 0.7f * fade));
            if (wisps != null && Time.time >= nextWisp)
            {
                // About one wisp every 0.12 s, rising from a random point on a disc of radius 0.6
                // at the mark's base.
                nextWisp = Time.time + 0.12f;
                Vector2 c = Random.insideUnitCircle * 0.6f;
                Fx.Emit(wisps, transform.position + new Vector3(c.x, 0.05f, c.y), Vector3.up * 0.6f, Random.Range(0.08f, 0.15f),
                    1.2f, new Color(JinwooFx.Glow.r, JinwooFx.Glow.g, JinwooFx.Glow.b, 0.4f));
            }
        }
        protected override void OnDestroy()
        {
            // Same ownership rule as the stealth effect: the slot is cleared only when it still
            // points at this mark, and then the base cleanup runs.
            if (Active.TryGetValue(owner, out JinwooMarkFx f) && f == this) Active.Remove(owner);
            base.OnDestroy();
        }
    }

    // One of Jinwoo's arisen shadows: the body grows out of the ground in pitch shadow with glowing
    // eyes, out of a dark pool that shrinks as it rises, with small wisps curling off it. Move() says
    // where it goes (position, which way it faces, walk or idle); Strike() lets it lunge where an
    // attack lands.
    internal class JinwooShadowFx : MonoBehaviour
    {
        /// <summary>
        /// Arisen shadows are keyed by an int id that the caller chooses, and Move, Strike and End
        /// all look them up by that id.
        /// </summary>
        readonly static Dictionary<int, JinwooShadowFx> Active = new Dictionary<int, JinwooShadowFx>();
        /// <summary>
        /// Every material created for this shadow is collected here through Own and destroyed in
        /// OnDestroy.
        /// </summary>
        readonly List<Material> mats = new List<Material>();

        int id;
        Transform body;
        GameCreatureRig rig;
        GameCreatures.Kind kind;
        AnimationClip walk, idle, attack;
        bool walking;
        Vector3 goal;
        float goalYaw;
        float height;
        float rise;                         // 0..1 growing out of the ground
        float until;
        /// <summary>
        /// Lunge progress runs from 1 down to 0. Strike sets it, and Update decays it and turns it
        /// into a forward offset.
        /// </summary>
        float lunge;
        ParticleSystem wisps;
        float nextWisp;
        Transform pool;

        public static void Begin(int id, Vector3 at, int kindIndex, float height, float seconds)
        {
            // Replaces any live shadow with the same id; the deferred destroy plus the identity
            // check in OnDestroy keep the new entry registered.
            if (Active.TryGetValue(id, out JinwooShadowFx f) && f != null) Destroy(f.gameObject);
            JinwooShadowFx fx = new GameObject("MOD_JinwooShadow").AddComponent<JinwooShadowFx>();
            Active[id] = fx;
            fx.Init(id, at, kindIndex, height, seconds);
        }
        /// <summary>
        /// Only stores targets; Update eases the shadow toward them over the next frames instead of
        /// snapping.
        /// </summary>
        public static void Move(int id, Vector3 at, float yaw, bool moving)
        {
            if (!Active.TryGetValue(id, out JinwooShadowFx f) || f == null) return;
            f.goal = at;
            f.goalYaw = yaw;
            f.SetWalking(moving);
        }
        public static void Strike(int id, Vector3 at)
        {
            // The hit burst plays at the strike point even when no shadow with that id exists.
            if (Fx.LineMaterial != null)
            {
                JinwooKitBurstFx.Play(at, 0.8f, JinwooFx.Glow, JinwooFx.Shadow, 12);
            }
            if (!Active.TryGetValue(id, out JinwooShadowFx f) || f == null) return;
            f.lunge = 1f;
            // The attack clip is restarted with a short 0.05 blend and played faster than normal.
            if (f.rig != null && f.attack != null) f.rig.Play(f.attack, 0.05f, 1.2f, true);
        }
        public static void End(int id)
        {
            if (Active.TryGetValue(id, out JinwooShadowFx f) && f != null)
            {
                if (Fx.LineMaterial != null)
                {
                    // The burst is raised 0.6 above the shadow's root, which sits at ground level.
                    JinwooKitBurstFx.Play(f.transform.position + Vector3.up * 0.6f, 1.2f, JinwooFx.Shadow, JinwooFx.Glow, 24);
                }
                Destroy(f.gameObject);
            }
        }

        /// <summary>
        /// Registers a material for cleanup and passes it through, so creation and ownership fit in
        /// one expression. Null is skipped.
        /// </summary>
        Material Own(Material m)
        {
            if (m != null) mats.Add(m);
            return m;
        }
        void Init(int id, Vector3 at, int kindIndex, float height, float seconds)
        {
            this.id = id;
            // Height is clamped to 0.6..3. It sets the creature rig's size, how deep the body
            // starts underground and the top of the wisp band.
            this.height = Mathf.Clamp(height, 0.6f, 3f);
            goal = at;
            transform.position = at;
            // The shadow outlives the requested time by three seconds unless End or a round event
            // removes it first.
            until = Time.time + seconds + 3f;
            body = new GameObject("body").transform;
            body.SetParent(transform, false);

            // KindAt may return null, and Get may find no creature; in both cases kind stays null
            // and the knight fallback is used.
            string name = JinwooFx.KindAt(kindIndex);
            kind = name != null ? GameCreatures.Get(name) : null;
            Material shadowMat = Own(Fx.Solid(JinwooFx.Shadow, 0.6f, false));
            if (kind != null)
            {
                try
                {
                    rig = kind.Spawn(body, this.height, true);
                    if (rig != null)
                    {
                        if (shadowMat != null) rig.SetMaterial(shadowMat);
                        walk = kind.Find(GameCreatures.Walk, GameCreatures.NotMove);
                        idle = kind.Resting();
                        // Picks an attack clip by the names in the first list while excluding any
                        // match from the second, so death animations are never used as the lunge.
                        attack = kind.Find(new[]
                        {
                            "attack", "bite", "swipe", "slash", "punch", "strike"
                        }, new[]
                        {
                            "death", "die", "dead"
                        });
                        if (idle != null) rig.Play(idle, 0f, 1f, true);
                    }
                }
                catch (System.Exception e)
                {
                    // If spawning the creature copy throws, the rig is cleared so the shadow
                    // knight is built instead and the shadow still appears.
                    Plugin.Log.LogWarning("Arise: couldn't build the shadow copy (" + e.Message + "); using a shadow knight.");
                    rig = null;
                }
            }
            // With no rig and no Fx.LineMaterial, nothing visible is built; the shadow only runs
            // its timers.
            if (rig == null && Fx.LineMaterial != null)
            {
                // No creature to borrow: a shadow knight instead.
                Material glow = Own(Fx.Tinted(JinwooFx.Glow));
                Material pale = Own(Fx.Tinted(JinwooFx.Pale));
                // If shadowMat could not be made, a tinted shadow material is created here and
                // also registered for cleanup.
                JinwooFx.Knight(body, 1.8f, shadowMat != null ? shadowMat : Own(Fx.Tinted(JinwooFx.Shadow)), glow, pale);
            }
            if (Fx.LineMaterial != null)
            {
                Material poolMat = Own(Fx.Tinted(new Color(JinwooFx.Shadow.r, JinwooFx.Shadow.g, JinwooFx.Shadow.b, 0.75f)));
                GameObject pl = Fx.Part(transform, PrimitiveType.Cylinder, new Vector3(0f, 0.02f, 0f), new Vector3(1.8f, 0.01f, 1.8f),
                    Vector3.zero, poolMat);
                pool = pl != null ? pl.transform : null;
                // Once detached, the pool stays where the shadow rose instead of following Move.
                // Because it is no longer a child, OnDestroy has to destroy it separately.
                if (pool != null) pool.SetParent(null, true);   // world-space; scaled down as it rises
                wisps = Fx.NewParticles(transform, "wisps", 80, -0.1f);
            }
            // The body starts a full height below the root, and Update raises it to zero.
            body.localPosition = Vector3.down * this.height;    // starts in the ground
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }
        void SetWalking(bool on)
        {
            // Repeated Move calls with the same state return early, so the current clip is not
            // restarted every time.
            if (on == walking) return;
            walking = on;
            if (rig == null) return;
            // Falls back to the idle clip when no walk clip was found, and walks at 1.3× speed.
            AnimationClip pick = on ? (walk ?? idle) : idle;
            if (pick != null) rig.Play(pick, 0.15f, on ? 1.3f : 1f, false);
        }
        void Kill()
        {
            if (this != null) Destroy(gameObject);
        }
        void Update()
        {
            // The expiry check comes first, before any transform is touched for the frame.
            if (Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            // ----- grow out of the ground --------------------------------------
            rise = Mathf.Min(1f, rise + Time.deltaTime / 0.8f);
            // The body's depth is multiplied by (1 − rise)², so it slows as it surfaces. With
            // height 2 at rise 0.5, it sits 0.5 below. This line also resets the local position
            // every frame, so the lunge offset added later never builds up.
            body.localPosition = Vector3.down * height * (1f - rise) * (1f - rise);     // eases up
            if (pool != null)
            {
                // The pool radius shrinks from 1.8 toward 0.01, and the pool is destroyed once the
                // body is fully up.
                float r = 1.8f * (1f - rise) + 0.01f;
                pool.localScale = new Vector3(r, 0.01f, r);
                if (rise >= 1f)
                {
                    Destroy(pool.gameObject);
                    pool = null;
                }
            }
            // ----- follow --------------------------------------------------------
            transform.position = Vector3.Lerp(transform.position, goal, 1f - Mathf.Exp(-Time.deltaTime * 10f));
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0f, goalYaw, 0f),
                1f - Mathf.Exp(-Time.deltaTime * 8f));
            // ----- the lunge ------------------------------------------------------
            lunge = Mathf.Max(0f, lunge - Time.deltaTime * 4f);
            // The body's local forward follows the root's rotation, so the lunge points along
            // goalYaw.
            body.localPosition += Vector3.forward * Mathf.Sin(lunge * Mathf.PI) * 0.4f;
            // ----- soul wisps -----------------------------------------------------
            if (wisps != null && Time.time >= nextWisp)
            {
                // About one wisp every 0.09 s, from a random point between 0.1 above the root and
                // the shadow's height.
                nextWisp = Time.time + 0.09f;
                Vector3 c = transform.position + new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(0.1f, height),
                    Random.Range(-0.4f, 0.4f));
                Fx.Emit(wisps, c, Vector3.up * 0.5f, Random.Range(0.06f, 0.14f), 0.8f,
                    new Color(JinwooFx.Glow.r, JinwooFx.Glow.g, JinwooFx.Glow.b, 0.45f));
            }
        }
        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // The registry is cleaned before the owned objects are destroyed, and only when the
            // slot still belongs to this instance.
            if (Active.TryGetValue(id, out JinwooShadowFx f) && f == this) Active.Remove(id);
            if (pool != null) Destroy(pool.gameObject);
            // The materials made for this copy are ours to clean up.
            foreach (Material m in mats)
            {
                if (m != null) Destroy(m);
            }
        }
    }
}
