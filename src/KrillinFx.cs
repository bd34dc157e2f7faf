/*
 * Visual effects for several moves, with the KrillinDiscFx, KrillinBulletFx, KrillinFlareFx and
 * KrillinAfterimageFx classes built on FriezaKitFx. Each Init stores its endpoints, calls Begin
 * with a lifetime and builds its parts, and Tick(k) repositions and fades them. The disc and
 * bullet OnDestroy overrides spawn a FriezaKitBurst only when enough time has passed. A helper
 * finds the local player's Pawn through Mirror. A screen-flash component keeps one full-screen
 * veil at a time, replacing any earlier one and removing itself when a round starts or ends.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Find the local player's pawn (null in menus).
    internal static class FriezaKitLocal
    {
        public static Pawn LocalPawn()
        {
            // Mirror's local player identity; when there is none, null is returned instead of a
            // Pawn.
            NetworkIdentity id = NetworkClient.localPlayer;
            return id != null ? id.GetComponent<Pawn>() : null;
        }
    }

    // ── Krillin ───────────────────────────────────────────────────────────
    // The disc flies from start to end, spinning with a jagged glowing rim and throwing sparks,
    // and bursts where it lands.
    internal class KrillinDiscFx : FriezaKitFx
    {
        private Vector3 start, end;
        private float travel, scale;
        private Transform disc;
        private LineRenderer rim;

        public void Init(Vector3 start, Vector3 end, float travel, float scale)
        {
            this.start = start;
            this.end = end;
            // Travel is clamped to at least 0.05 s before Begin, so the progress and the burst
            // threshold work from a positive length.
            this.travel = Mathf.Max(0.05f, travel);
            this.scale = scale;
            Begin(this.travel);
            transform.position = start;
            Vector3 flat = end - start;
            // The forward fallback keeps LookRotation from receiving a zero direction.
            if (flat.sqrMagnitude < 0.0001f) flat = Vector3.forward;
            transform.rotation = Quaternion.LookRotation(flat.normalized);

            Material mat = Glow(new Color(1f, 0.95f, 0.55f, 0.8f));
            disc = FriezaKit.Part(transform, PrimitiveType.Cylinder, Vector3.zero,
                new Vector3(1.1f, 0.012f, 1.1f) * scale, Vector3.zero, mat).transform;
            rim = Line("rim", 36, Fx.KrillinYellow, 0.05f);
            rim.loop = true;
        }

        protected override void Tick(float k)
        {
            transform.position = Vector3.Lerp(start, end, k);
            // 1800°/s is five turns per second.
            disc.localRotation = Quaternion.Euler(0f, t * 1800f, 0f);
            int segs = rim.positionCount;
            Vector3 right = transform.right, fwd = transform.forward;
            for (int i = 0; i < segs; i++)
            {
                // Rim points sit every 10° and rotate at 30 rad/s. Even points lie at 0.55 ×
                // scale, the disc's edge, since the disc is 1.1 wide; odd points sit at 88% of
                // that, giving a jagged rim in the transform's right–forward plane.
                float a = (float)i / segs * Mathf.PI * 2f + t * 30f;
                float r = 0.55f * scale * (i % 2 == 0 ? 1f : 0.88f);
                rim.SetPosition(i, transform.position + (right * Mathf.Cos(a) + fwd * Mathf.Sin(a)) * r);
            }
            Fx.SetLine(rim, Fx.KrillinYellow, 1f, 0.05f * scale);
            ParticleSystem spark = Sparks(40);
            if (Random.value < 0.5f)
                Fx.Emit(spark, transform.position + Random.insideUnitSphere * 0.3f * scale,
                    Vector3.zero, 0.05f, 0.25f, Fx.KrillinYellow);
        }

        protected override void OnDestroy()
        {
            // Bursts only if the disc lived at least 90% of its travel, so one destroyed early
            // leaves no burst at the end point.
            if (t >= travel * 0.9f) FriezaKitBurst.At(end, 0.6f * scale, Fx.KrillinYellow, 14);
            base.OnDestroy();
        }
    }

    // A ki bullet: hidden for its delay, then falls from the burst point onto its target with a
    // streak behind it, following the NPC while it lives, and bursts on arrival.
    internal class KrillinBulletFx : FriezaKitFx
    {
        private Vector3 from, land;
        private uint npcId;
        private float delay;
        private const float Fall = 0.3f;
        private Transform ball;
        private LineRenderer streak;

        public void Init(Vector3 burst, Vector3 land, uint npcId, float delay)
        {
            this.from = burst;
            this.land = land;
            this.npcId = npcId;
            // A negative delay is treated as none; the lifetime is the delay plus the fall time.
            this.delay = Mathf.Max(0f, delay);
            Begin(this.delay + Fall);
            transform.position = burst;

            ball = FriezaKit.Part(transform, PrimitiveType.Sphere, Vector3.zero,
                Vector3.one * 0.22f, Vector3.zero, Glow(Fx.KrillinKi)).transform;
            // The ball stays hidden until the delay passes.
            ball.gameObject.SetActive(false);
            streak = Line("streak", 2, Fx.KrillinKi, 0f);
        }

        protected override void Tick(float k)
        {
            if (t < delay) return;
            NpcBehaviour npc = FriezaKit.Npc(npcId);
            // The ball follows the target while it lives; once the target is killed or gone, land
            // keeps its last value.
            if (npc != null && !npc.IsKilled) land = npc.CenterPosition; // follow the target while it lives
            // Squaring g makes the ball accelerate like a fall: at g 0.5 it is 25% of the way.
            float g = Mathf.Clamp01((t - delay) / Fall);
            ball.gameObject.SetActive(true);
            transform.position = Vector3.Lerp(from, land, g * g);
            // The tail lags 0.2 of the eased progress and is clamped at the start point. At g 0.5
            // the tail is at 0% and the head at 25%; at g 0.7 the tail is at 29% and the head at
            // 49%.
            streak.SetPosition(0, Vector3.Lerp(from, land, Mathf.Max(0f, g * g - 0.2f)));
            streak.SetPosition(1, transform.position);
            Fx.SetLine(streak, Fx.KrillinKi, 0.8f, 0.12f);
        }

        protected override void OnDestroy()
        {
            // Bursts at the final landing point only past 80% of the fall, that is, delay + 0.24
            // s.
            if (t >= delay + Fall * 0.8f) FriezaKitBurst.At(land, 0.9f, Fx.KrillinKi, 10);
            base.OnDestroy();
        }
    }

    // Krillin's flare: a white flash at the eye that grows while a ring widens and rays reach
    // out, all fading together with a bright light.
    internal class KrillinFlareFx : FriezaKitFx
    {
        private float radius;
        private Transform glare;
        private Material glareMat;
        private LineRenderer ring;
        private readonly List<LineRenderer> rays = new List<LineRenderer>();
        private readonly List<Vector3> rayDirs = new List<Vector3>();
        private Light lamp;

        public void Init(Vector3 eye, float radius)
        {
            this.radius = radius;
            transform.position = eye;
            Begin(0.9f);
            glareMat = Glow(new Color(1f, 1f, 0.9f, 0.9f));
            glare = FriezaKit.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.3f,
                Vector3.zero, glareMat).transform;
            ring = Line("ring", 48, Color.white, 0.2f);
            ring.loop = true;
            // Fourteen rays get random directions that stay fixed for the effect's life.
            for (int i = 0; i < 14; i++)
            {
                rays.Add(Line("ray" + i, 2, new Color(1f, 0.98f, 0.8f, 1f), 0.1f));
                rayDirs.Add(Random.onUnitSphere);
            }
            lamp = gameObject.AddComponent<Light>();
            lamp.type = LightType.Point;
            lamp.color = new Color(1f, 0.98f, 0.85f);
            // The light reaches 1.5 × radius and starts at 12; Tick decays it.
            lamp.range = radius * 1.5f;
            lamp.intensity = 12f;
        }

        protected override void Tick(float k)
        {
            // The flash grows quickly, the ring widens to the full radius and thins, and
            // everything fades over the remainder.
            float inv = 1f - k;
            // The square root front-loads growth: at k 0.25 the glare is already halfway from 0.3
            // to 3.5.
            glare.localScale = Vector3.one * Mathf.Lerp(0.3f, 3.5f, Mathf.Sqrt(k));
            // Squaring the fade keeps things bright early: at k 0.5 it is 0.25.
            Fade(glareMat, new Color(1f, 1f, 0.9f, 0.9f), inv * inv);
            Circle(ring, transform.position, Mathf.Lerp(0.5f, radius, Mathf.Sqrt(k)));
            Fx.SetLine(ring, Color.white, inv, 0.25f * inv + 0.02f);
            for (int i = 0; i < rays.Count; i++)
            {
                rays[i].SetPosition(0, transform.position);
                // At full progress a ray reaches 1.5 + 0.4 × radius.
                rays[i].SetPosition(1, transform.position + rayDirs[i] * (1.5f + radius * 0.4f * Mathf.Sqrt(k)));
                Fx.SetLine(rays[i], new Color(1f, 0.98f, 0.8f, 1f), inv, 0.12f * inv);
            }
            if (lamp != null) lamp.intensity = 12f * inv * inv;
        }
    }

    // Three flickering afterimages and a streak between where the body was and where it
    // reappears, with a poof on arrival.
    internal class KrillinAfterimageFx : FriezaKitFx
    {
        private static readonly Color Ghost = new Color(1f, 0.85f, 0.6f, 0.45f);
        private readonly List<Material> ghosts = new List<Material>();
        private Vector3 from, to;
        private LineRenderer streak;

        public void Init(Vector3 from, Vector3 to)
        {
            this.from = from;
            this.to = to;
            Begin(0.8f);
            Vector3 flat = to - from;
            flat.y = 0f;
            // The direction is flattened so the ghosts stand upright; a purely vertical or zero
            // move leaves them unrotated.
            Quaternion rot = flat.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(flat.normalized) : Quaternion.identity;
            for (int i = 1; i <= 3; i++)
            {
                Material mat = Glow(Ghost);
                ghosts.Add(mat);
                Transform g = new GameObject("ghost" + i).transform;
                g.SetParent(transform, false);
                // The ghosts sit a quarter, half and three quarters of the way along the path.
                g.position = Vector3.Lerp(from, to, i / 4f);
                g.rotation = rot;
                // The body and head share one material per ghost, so one Fade call fades the whole
                // ghost.
                FriezaKit.Part(g, PrimitiveType.Capsule, new Vector3(0f, 0.95f, 0f), new Vector3(0.5f, 0.6f, 0.35f), Vector3.zero, mat);
                FriezaKit.Part(g, PrimitiveType.Sphere, new Vector3(0f, 1.7f, 0f), Vector3.one * 0.32f, Vector3.zero, mat);
            }
            streak = Line("streak", 2, Ghost, 0.6f);
            streak.SetPosition(0, from + Vector3.up);
            streak.SetPosition(1, to + Vector3.up);
            // The game's poof plays first; the ki burst plays only when Fx.GamePoof returns false.
            if (!Fx.GamePoof(to + Vector3.up, 0f)) FriezaKitBurst.At(to + Vector3.up, 0.6f, Fx.KrillinKi, 8);
        }

        protected override void Tick(float k)
        {
            for (int i = 0; i < ghosts.Count; i++)
                Fade(ghosts[i], Ghost, (1f - k) * (0.5f + 0.5f * Mathf.Sin(t * 40f + i)));
            Fx.SetLine(streak, Ghost, (1f - k) * 0.6f, 0.6f * (1f - k));
        }
    }

    // A full-screen coloured veil that fades out, removed at once when a round starts or ends.
    internal class FriezaKitScreenFlash : MonoBehaviour
    {
        /// <summary>
        /// Holds the one active flash so a new Show can replace it.
        /// </summary>
        private static FriezaKitScreenFlash current;
        private UnityEngine.UI.Image veil;
        private Color color;
        private float life, t;

        public static void Show(Color color, float seconds)
        {
            if (current != null) Destroy(current.gameObject);
            GameObject go = new GameObject("MOD_W18ScreenFlash");
            Canvas canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // The high sorting order draws the veil above overlay canvases with lower orders.
            canvas.sortingOrder = 30001;
            UnityEngine.UI.Image img = new GameObject("veil").AddComponent<UnityEngine.UI.Image>();
            img.transform.SetParent(go.transform, false);
            // The veil ignores raycasts, so clicks pass through it.
            img.raycastTarget = false;
            RectTransform r = img.rectTransform;
            // Stretch anchors with zero offsets make the image fill the whole canvas.
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;
            r.offsetMin = Vector2.zero;
            r.offsetMax = Vector2.zero;
            current = go.AddComponent<FriezaKitScreenFlash>();
            current.veil = img;
            current.color = color;
            // The flash lasts at least 0.1 s.
            current.life = Mathf.Max(0.1f, seconds);
            // The component unsubscribes these handlers in OnDestroy.
            RoundEvents.Started += HideNow;
            RoundEvents.Ended += HideNow;
        }

        private static void HideNow()
        {
            if (current != null) Destroy(current.gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= life)
            {
                Destroy(gameObject);
                return;
            }
            // Alpha is (1 − k)² × 0.95, so halfway through it is about 0.24.
            float k = t / life; // fade out
            if (veil != null)
                veil.color = new Color(color.r, color.g, color.b,
                    (1f - k) * (1f - k) * 0.95f);
        }

        private void OnDestroy()
        {
            // current is cleared only if it still points here, because Show assigns the new flash
            // before the old one's destroy completes.
            if (current == this) current = null;
            RoundEvents.Started -= HideNow;
            RoundEvents.Ended -= HideNow;
        }
    }
}
