/*
 * Draws a shark-fin effect that follows a pawn: a fin model, two foam wake lines, an expanding
 * ripple ring, foam particles and, for the local player only, a blue full-screen tint. Begin
 * creates one effect per pawn or extends the one already running, and a static dictionary keeps
 * that per-pawn entry. Each frame Update either moves everything with the pawn through Place or
 * plays the sinking exit that Finish starts. The exit lasts 1.2 s and then destroys the host. A
 * round starting or ending destroys every effect at once.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
    internal class KisameFinFx : MonoBehaviour
    {
        /// <summary>
        /// One live effect per pawn. Finish and OnDestroy remove an entry only while it still
        /// points at that instance, so an effect that is sinking never removes a newer effect for
        /// the same pawn.
        /// </summary>
        private static readonly Dictionary<Pawn, KisameFinFx> Active = new Dictionary<Pawn, KisameFinFx>();
        /// <summary>
        /// Makes sure the round handlers are added only once for the whole process.
        /// </summary>
        private static bool listening;

        private Pawn pawn;
        private float started;
        private float until;
        private bool ending;
        private float endT;

        private Transform fin, finModel;
        private LineRenderer wakeL, wakeR, ripple;
        private ParticleSystem foam;
        private Vector3 heading = Vector3.forward, pos;
        private float speed;
        private GameObject overlay;
        private Image tint;

        public static void Begin(Pawn pawn, float remaining, FMODUnity.EventReference sound)
        {
            if (pawn == null)
            {
                return;
            }
            if (!listening)
            {
                listening = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            // Example: remaining 10 gives a span of 11 s, and remaining 0 gives 1.5 s. The extra
            // second outlasts the requested time.
            float span = Mathf.Clamp(remaining, 0.5f, 300f) + 1f;

            KisameFinFx fx;
            // An effect that is already sinking is not reused. A fresh one is built, and it
            // replaces the old dictionary entry.
            if (Active.TryGetValue(pawn, out fx) && fx != null && !fx.ending)
            {
                // Resetting started also replays the 0.2 s fin scale-in and the fade-in of the
                // tint.
                fx.started = Time.time;
                fx.until = Time.time + span;
                return;
            }
            var host = new GameObject("MOD_KisameFin");
            fx = host.AddComponent<KisameFinFx>();
            fx.pawn = pawn;
            fx.started = Time.time;
            fx.until = Time.time + span;
            Active[pawn] = fx;
            fx.Build();
            Fx.PlayQuiet(sound, pawn.transform.position, 0.6f);
        }

        public static void End(Pawn pawn, bool splash)
        {
            KisameFinFx fx;
            if (pawn != null && Active.TryGetValue(pawn, out fx) && fx != null)
            {
                fx.Finish(true);
            }
            else if (splash && pawn != null && Fx.LineMaterial != null)
            {
                KisameLook.SplashAt(pawn.transform.position + Vector3.up * 0.2f, 0.9f);
            }
        }

        private static void EndAll()
        {
            // The values are copied to a list first, so the loop does not depend on the dictionary
            // while OnDestroy removes entries.
            foreach (var key in new List<KisameFinFx>(Active.Values))
            {
                if (key != null)
                {
                    Destroy(key.gameObject);
                }
            }
            Active.Clear();
        }

        private float Size
        {
            get
            {
                // Effect sizes scale with how tall the pawn is, clamped to 0.3–3. With no pawn the
                // size is 1.
                return pawn == null ? 1f : Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 3f);
            }
        }

        private void Build()
        {
            // The host stays at the world origin. Place sets every part's position in world space
            // each frame.
            transform.position = Vector3.zero;
            pos = pawn.transform.position;
            var fwd = DomainHelpers.Flat(pawn.transform.forward);
            // A pawn facing almost straight up or down gives a flat forward near zero, so the
            // heading falls back to world forward.
            heading = fwd.sqrMagnitude > 0.0001f ? fwd.normalized : Vector3.forward;

            fin = new GameObject("fin").transform;
            fin.SetParent(transform, false);
            finModel = new GameObject("model").transform;
            finModel.SetParent(fin, false);
            var mat = KisameLook.Solid(KisameLook.Fin, 0.05f);
            var belly = KisameLook.Solid(KisameLook.FinBelly, 0.05f);
            Fx.Part(finModel, PrimitiveType.Cube, new Vector3(0f, 0.30f, -0.05f), new Vector3(0.05f, 0.62f, 0.42f), new Vector3(-28f, 0f, 0f), mat);
            Fx.Part(finModel, PrimitiveType.Cube, new Vector3(0f, 0.12f, 0.12f), new Vector3(0.06f, 0.30f, 0.38f), new Vector3(-10f, 0f, 0f), mat);
            Fx.Part(finModel, PrimitiveType.Cube, new Vector3(0f, 0.58f, -0.26f), new Vector3(0.04f, 0.12f, 0.20f), new Vector3(-58f, 0f, 0f), mat);
            Fx.Part(finModel, PrimitiveType.Sphere, new Vector3(0f, 0.02f, 0.00f), new Vector3(0.38f, 0.10f, 1.20f), Vector3.zero, mat);
            Fx.Part(finModel, PrimitiveType.Cube, new Vector3(0f, 0.12f, -1.05f), new Vector3(0.04f, 0.26f, 0.16f), new Vector3(-35f, 0f, 0f), mat);
            Fx.Part(finModel, PrimitiveType.Sphere, new Vector3(0f, 0.005f, 0.35f), new Vector3(0.22f, 0.06f, 0.40f), Vector3.zero, belly);

            wakeL = Fx.NewLine(transform, "wakeL");
            wakeR = Fx.NewLine(transform, "wakeR");
            ripple = Fx.NewLine(transform, "ripple");
            foreach (var line in new LineRenderer[] { wakeL, wakeR, ripple })
            {
                line.sharedMaterial = Fx.SoftLine;
                // The ripple is a 24-point closed ring. Each wake line has 6 points, one per step
                // of the loop in Place.
                line.positionCount = line == ripple ? 24 : 6;
            }
            ripple.loop = true;
            foam = Fx.DagonDroplets(transform, 600);
            Fx.DagonSplash(foam, pos + Vector3.up * 0.1f, 0.9f * Size, Vector3.up);

            if (pawn.isLocalPlayer)
            {
                BuildOverlay();
            }
            // With dt 0, Place skips the speed estimate (which would divide by zero) and the foam
            // emission, and only lays out the first frame.
            Place(0f);
        }

        private void BuildOverlay()
        {
            overlay = new GameObject("MOD_KisameUnderwater");
            var canvas = overlay.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // The overlay is a root object, not a child of the host. OnDestroy therefore destroys
            // it separately.
            canvas.sortingOrder = -99;
            var go = new GameObject("tint");
            go.transform.SetParent(overlay.transform, false);
            tint = go.AddComponent<Image>();
            tint.raycastTarget = false;
            // Starts fully transparent. Place raises the alpha up to 0.22.
            tint.color = new Color(0.10f, 0.35f, 0.70f, 0f);
            var rt = tint.rectTransform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            if (ending)
            {
                endT += dt;
                // k goes from 0 to 1 over 0.3 s, sinking the fin model 0.8 units and fading the
                // tint. The host lives on until 1.2 s, presumably so splash particles can finish.
                float k = Mathf.Clamp01(endT / 0.3f);
                if (finModel != null)
                {
                    finModel.localPosition = Vector3.down * 0.8f * k;
                }
                if (tint != null)
                {
                    tint.color = new Color(0.10f, 0.35f, 0.70f, 0.22f * (1f - k));
                }
                foreach (var line in new LineRenderer[] { wakeL, wakeR, ripple })
                {
                    if (line != null)
                    {
                        Fx.SetLine(line, Fx.DagonFoam, 0f, 0f);
                    }
                }
                if (endT > 1.2f)
                {
                    Destroy(gameObject);
                }
                return;
            }

            bool dead = false;
            try
            {
                // After the first 0.6 s, the effect finishes as soon as the pawn's material
                // reports visible. Any exception while reading it also ends the effect.
                dead = Time.time - started > 0.6f && pawn != null && pawn.PawnMaterial != null && pawn.PawnMaterial.IsVisible;
            }
            catch (System.Exception)
            {
                dead = true;
            }
            if (pawn == null || pawn.IsDead || Time.time >= until || dead)
            {
                // Only a living pawn gets the exit splash.
                Finish(pawn != null && !pawn.IsDead);
                return;
            }
            Place(dt);
        }

        private void Place(float dt)
        {
            float size = Size;
            var cur = pawn.transform.position;
            if (dt > 0f)
            {
                var delta = MayuriKit.Flat((cur - pos) / dt);
                // Velocity is measured from the position stored last frame and smoothed
                // exponentially. At 60 fps, 1 − e^(−8/60) ≈ 0.125 of the gap is closed each frame.
                speed = Mathf.Lerp(speed, delta.magnitude, 1f - Mathf.Exp(-dt * 8f));
                // The heading turns only above 0.5 units/s, so a pawn standing still keeps its
                // last direction.
                if (delta.sqrMagnitude > 0.25f)
                {
                    heading = Vector3.Slerp(heading, delta.normalized, 1f - Mathf.Exp(-dt * 10f)).normalized;
                }
            }
            pos = cur;

            float t = Time.time - started;
            float wiggle = Mathf.Clamp(speed * 1.5f, 0f, 14f);
            fin.position = cur + Vector3.up * (0.02f + 0.03f * Mathf.Sin(t * 7f));
            // Pitch tilts back by 0.3 × wiggle, at most 4.2° once speed reaches about 9.3. Roll
            // sways ±6°.
            fin.rotation = Quaternion.LookRotation(heading) * Quaternion.Euler(-wiggle * 0.3f, 0f, Mathf.Sin(t * 5f) * 6f);
            fin.localScale = Vector3.one * size * Mathf.Clamp01((Time.time - started) / 0.2f);

            // Foam wake trailing behind, spreading wider toward the back.
            float len = Mathf.Clamp(0.6f + speed * 0.35f, 0.6f, 4.5f) * size;
            var side = Vector3.Cross(Vector3.up, heading).normalized;
            // The wake starts half a size-unit along the heading from the pawn, and each point
            // steps back from there.
            var tail = cur + heading * 0.5f * size + Vector3.up * 0.04f;
            for (int i = 0; i < 6; i++)
            {
                float frac = i / 5f;
                var mid = tail - heading * len * frac;
                // Example: at speed 3 and size 1, len = 1.65. The last point (frac 1) sits 1.65
                // behind the start, with its sides spread about 0.74 each way.
                float spread = len * frac * 0.45f + Mathf.Sin(t * 9f + frac * 6f) * 0.03f;
                wakeL.SetPosition(i, mid - side * spread);
                wakeR.SetPosition(i, mid + side * spread);
            }
            // 0 at rest and 1 at speed 3 or more. It drives the wake alpha (0.225 to 0.75) and the
            // chance of foam.
            float faster = Mathf.Clamp01(speed / 3f);
            Fx.SetLine(wakeL, Fx.DagonFoam, 0.75f * (0.3f + 0.7f * faster), 0.14f * size);
            Fx.SetLine(wakeR, Fx.DagonFoam, 0.75f * (0.3f + 0.7f * faster), 0.14f * size);

            // The ring restarts about every 0.77 s, growing from 0.4 to 1.6 × size while its alpha
            // falls from 0.5 to 0.
            float ph = (t * 1.3f) % 1f;
            Fx.Circle(ripple, cur + Vector3.up * 0.03f, Vector3.right, Vector3.forward, (0.4f + 1.2f * ph) * size);
            Fx.SetLine(ripple, new Color(0.7f, 0.9f, 1f, 1f), 0.5f * (1f - ph), 0.05f * size);

            // The chance per frame runs from 30% at rest to 90% at speed 3 or more, so the amount
            // emitted depends on frame rate.
            if (foam != null && dt > 0f && Random.value < 0.30f + 0.6f * faster)
            {
                var c = Random.value < 0.6f ? Fx.DagonFoam : Fx.DagonWater;
                c.a = 0.85f;
                Fx.Emit(foam, tail + Random.insideUnitSphere * 0.1f * size, heading * (speed * 0.3f) + side * Random.Range(-1.5f, 1.5f) + Vector3.up * Random.Range(0.8f, 2f), Random.Range(0.04f, 0.09f) * size, Random.Range(0.30f, 0.6f), c);
            }

            if (tint != null)
            {
                // The tint reaches its full 0.22 after 0.275 s and then pulses by ±10%.
                float fade = Mathf.Min(0.22f, (Time.time - started) * 0.8f);
                tint.color = new Color(0.10f, 0.35f, 0.70f, fade * (0.9f + 0.1f * Mathf.Sin(Time.time * 3f)));
            }
        }

        private void Finish(bool splash)
        {
            // Guards against running twice. Update and End can both call it.
            if (ending)
            {
                return;
            }
            ending = true;
            KisameFinFx own;
            if (pawn != null && Active.TryGetValue(pawn, out own) && own == this)
            {
                // Removed at once rather than on destroy, so a Begin during the sink creates a new
                // effect.
                Active.Remove(pawn);
            }
            if (splash && foam != null)
            {
                Fx.DagonSplash(foam, pos + Vector3.up * 0.2f, 1.0f * Size, Vector3.up * 2f);
            }
        }

        private void OnDestroy()
        {
            KisameFinFx own;
            if (pawn != null && Active.TryGetValue(pawn, out own) && own == this)
            {
                Active.Remove(pawn);
            }
            if (overlay != null)
            {
                Destroy(overlay);
            }
        }
    }
}
