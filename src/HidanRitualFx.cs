/*
 * Draws three kinds of visual effects: a ritual ring on the ground, a smoke-and-light aura over a
 * protected pawn, and spikes that stab at a pawn's chest. The ritual and aura effects are started
 * and stopped through static methods keyed by a pawn's netId. Those methods keep one live
 * component per id in a static dictionary and forward End, Flash and Saved calls to it. Each
 * component animates itself in Update, fades out after StartEnding and then destroys its own
 * object. The stab effect has no registry: Init must run right after the component is added,
 * because Update destroys the object at once while the pawn is still null.
 */
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// The ritual mark, for everyone: a dark red double ring on the ground with runes between
    /// the rings. While the caster stands in it the rings and runes glow brighter, motes drift
    /// up, and a dark thread reaches from him to the hexed player, who carries a small spinning
    /// mark over his head. Other players see the caster in the ritual skin; it is put back when
    /// the ritual ends or on the caster's death.
    /// </summary>
    internal class HidanRitualFx : MonoBehaviour
    {
        /// <summary>
        /// One live ritual per caster netId. OnDestroy removes an entry only while it still points
        /// at the dying instance, so a replacement registered by Begin survives the old object's
        /// destruction.
        /// </summary>
        private static readonly Dictionary<uint, HidanRitualFx> Active = new Dictionary<uint, HidanRitualFx>();
        /// <summary>
        /// Set by the first Begin so that the round events are subscribed only once. It is static,
        /// so it stays set across all instances.
        /// </summary>
        private static bool hooked;

        /// <summary>Six small stroke pictures for the runes: the points of one line each, cycled around the inner ring.</summary>
        private static readonly Vector2[][] Runes =
        {
            new[] { new Vector2(-0.1f, -0.08f), new Vector2(-0.03f, 0.09f), new Vector2(0.03f, -0.09f), new Vector2(0.1f, 0.08f) },
            new[] { new Vector2(-0.08f, 0.1f), new Vector2(-0.08f, -0.08f), new Vector2(0.08f, -0.08f), new Vector2(0.08f, 0.02f) },
            new[] { new Vector2(-0.1f, 0f), new Vector2(0f, 0.1f), new Vector2(0.1f, 0f), new Vector2(0f, 0f), new Vector2(0f, -0.1f) },
            new[] { new Vector2(-0.06f, 0.1f), new Vector2(0.04f, 0.02f), new Vector2(-0.04f, -0.02f), new Vector2(0.06f, -0.1f) },
            new[] { new Vector2(-0.1f, -0.1f), new Vector2(-0.1f, 0.1f), new Vector2(0.02f, 0.1f), new Vector2(0.1f, 0f) },
            new[] { new Vector2(-0.1f, 0f), new Vector2(-0.05f, 0.08f), new Vector2(0f, 0f), new Vector2(0.05f, -0.08f), new Vector2(0.1f, 0f) },
        };

        /// <summary>
        /// Builds a new marker object for the caster. If the caster already has a ritual, that one
        /// is replaced immediately and is not faded out.
        /// </summary>
        public static void Begin(Pawn caster, Vector3 center, uint targetId, float seconds, float radius)
        {
            Hook();
            if (Active.TryGetValue(caster.netId, out var old) && old != null) // a second ritual replaces the old one
            {
                // The skin is put back here rather than left to OnDestroy. Destroy is deferred to
                // the end of the frame, which would be after the new ritual's Init has applied its
                // own skin.
                old.RestoreSkin();
                Destroy(old.gameObject);
            }
            var marker = new GameObject("MOD_HidanRitual");
            var fx = marker.AddComponent<HidanRitualFx>();
            fx.Init(caster, center, targetId, seconds, radius);
            // Overwrites the old entry. When the old object is destroyed, it sees it is no longer
            // registered and leaves this entry alone.
            Active[caster.netId] = fx;
        }

        public static void End(uint casterId)
        {
            // Unknown or already destroyed ids are ignored. The effect is not removed here; it
            // fades over about 0.8 s in Update and then destroys itself.
            if (Active.TryGetValue(casterId, out var fx) && fx != null)
            {
                fx.StartEnding();
            }
        }

        /// <summary>The mark flares brightly for a moment and calms down again.</summary>
        public static void Flash(uint casterId)
        {
            if (Active.TryGetValue(casterId, out var fx) && fx != null)
            {
                // Update lowers flash by 3 per second, so a flash from 1 lasts about a third of a
                // second.
                fx.flash = 1f;
            }
        }

        private static void Hook()
        {
            if (hooked)
            {
                return;
            }
            hooked = true;
            // Ending on both round start and round end clears any ritual left over from the
            // previous round.
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }

        private static void EndAll()
        {
            // Walks over a copy of the values. Each ritual stays in the dictionary until its fade
            // finishes and OnDestroy removes it.
            foreach (var fx in new List<HidanRitualFx>(Active.Values))
            {
                if (fx != null)
                {
                    fx.StartEnding(); // ending it puts the skin back
                }
            }
        }

        /// <summary>
        /// One line renderer per rune, built in Init and recoloured every frame.
        /// </summary>
        private readonly List<LineRenderer> runes = new List<LineRenderer>();
        private Pawn caster;
        private uint casterId;
        private uint targetId;
        private Vector3 center;
        private float radius;
        /// <summary>
        /// Time.time at which the ritual starts ending on its own.
        /// </summary>
        private float until;
        /// <summary>
        /// Seconds since this effect was created; it drives the fade-in, the pulse and the spin.
        /// </summary>
        private float t;
        private bool ending;
        /// <summary>
        /// Seconds since StartEnding, used for the fade-out.
        /// </summary>
        private float endT;
        private float flash;
        /// <summary>
        /// Eases between 0 and 1 depending on whether the caster stands inside the ring.
        /// </summary>
        private float glowLevel;
        /// <summary>
        /// Next Time.time at which the target's position is looked up again.
        /// </summary>
        private float nextTarget;
        private bool targetSeen;
        private Vector3 targetTop;
        private Vector3 targetMid;
        private LineRenderer outer;
        private LineRenderer inner;
        private LineRenderer tether;
        private LineRenderer markRing;
        private Transform markGem;
        private Material gemMat;
        private ParticleSystem motes;
        private Light glow;
        /// <summary>
        /// The fractional number of motes carried from one frame to the next.
        /// </summary>
        private float moteBudget;
        private Material skin;
        /// <summary>
        /// True only while this effect has applied the override material, so the revert happens
        /// once.
        /// </summary>
        private bool skinOn;

        private void Init(Pawn caster, Vector3 center, uint targetId, float seconds, float radius)
        {
            this.caster = caster;
            casterId = caster.netId;
            this.targetId = targetId;
            this.center = center;
            // The radius is kept at no less than 0.5 and the duration at no less than 1 s. A call
            // with 0 seconds still shows the ring for 1 s.
            this.radius = Mathf.Max(0.5f, radius);
            until = Time.time + Mathf.Max(1f, seconds);
            transform.position = center;

            // Both rings are closed loops of 72 points, one every 5 degrees.
            outer = HidanLook.FloorLine(transform, "outer", 72, true);
            inner = HidanLook.FloorLine(transform, "inner", 72, true);
            for (int i = 0; i < 72; ++i)
            {
                float angle = i / 72f * Mathf.PI * 2f;
                var dir = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                // Both rings are raised 0.03 above the center height. The inner ring sits at 78%
                // of the radius.
                outer.SetPosition(i, center + dir * this.radius + Vector3.up * 0.03f);
                inner.SetPosition(i, center + dir * this.radius * 0.78f + Vector3.up * 0.03f);
            }

            // Runes between the two rings, their number growing with the radius, each drawn
            // from one of the stroke pictures.
            int runeCount = Mathf.Clamp(Mathf.RoundToInt(this.radius * 4f), 6, 16);
            // Radius 0.89 places the runes midway between the inner ring (0.78) and the outer ring
            // (1.0). With radius 2 there are 8 runes of size 1.8. With radius 0.5 there are 6
            // runes, the minimum, of size 0.7.
            float runeRadius = this.radius * 0.89f;
            float runeSize = Mathf.Clamp(this.radius * 0.9f, 0.7f, 2.2f);
            for (int i = 0; i < runeCount; ++i)
            {
                // The extra half step keeps the runes evenly spaced around the ring.
                float angle = (i + 0.5f) / runeCount * Mathf.PI * 2f;
                var dir = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                // Dir turned 90 degrees in the ground plane. A stroke's x runs along the ring and
                // its y points outward.
                var across = new Vector3(-dir.z, 0f, dir.x);
                var runeCenter = center + dir * runeRadius + Vector3.up * 0.035f;
                // Because 7 mod 6 is 1, this equals (i + 3) % 6. Rune 0 uses picture 3, rune 1
                // picture 4, and rune 3 picture 0.
                Vector2[] strokes = Runes[(i * 7 + 3) % Runes.Length];
                var rune = HidanLook.FloorLine(transform, "rune", strokes.Length, false);
                for (int k = 0; k < strokes.Length; ++k)
                {
                    // Stroke coordinates lie within about ±0.1, so each rune spans roughly 0.2 ×
                    // runeSize.
                    rune.SetPosition(k, runeCenter + (across * strokes[k].x + dir * strokes[k].y) * runeSize);
                }
                runes.Add(rune);
            }

            tether = Fx.NewLine(transform, "thread");
            // The thread is a 10-point curve, bent and jittered each frame in UpdateThread.
            tether.positionCount = 10;
            tether.numCapVertices = 0;
            markRing = Fx.NewLine(transform, "mark");
            // 24 points alternate between two radii in UpdateMark, giving 12 tips.
            markRing.positionCount = 24;
            markRing.loop = true;
            markRing.numCapVertices = 0;
            // The hexed player's mark: a small gem over his head.
            gemMat = Fx.Tinted(Fx.HidanBlood);
            markGem = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero,
                new Vector3(0.12f, 0.2f, 0.12f), Vector3.zero, gemMat).transform;
            // The gem is hidden until UpdateMark finds the hexed player.
            markGem.gameObject.SetActive(false);

            motes = Fx.NewParticles(transform, "motes", 200, -0.05f);

            var lightGo = new GameObject("glow");
            lightGo.transform.SetParent(transform, false);
            lightGo.transform.position = center + Vector3.up * 0.4f;
            // The light hangs 0.4 above the center. Its size argument grows with the ritual
            // radius.
            glow = Fx.AddLight(lightGo, Fx.HidanBlood, this.radius * 2.2f);

            // Everyone else sees the caster in the ritual skin; the local caster keeps his own.
            if (!caster.isLocalPlayer && caster.PawnMaterial != null)
            {
                // If this fails, skinOn stays false, so RestoreSkin does nothing for this ritual.
                try
                {
                    skin = HidanLook.RitualSkin();
                    caster.PawnMaterial.SetOverrideMaterial(skin);
                    skinOn = true;
                }
                catch (System.Exception e)
                {
                    Plugin.Log.LogWarning($"Jashin Ritual: couldn't change the player's skin: {e.Message}");
                }
            }
            // The ritual starts with a full flare.
            flash = 1f;
        }

        /// <summary>
        /// Repeated calls are ignored, so the fade timer is not restarted. The skin goes back at
        /// the start of the fade, not when the object is destroyed 0.8 s later.
        /// </summary>
        private void StartEnding()
        {
            if (ending)
            {
                return;
            }
            ending = true;
            endT = 0f;
            RestoreSkin();
        }

        /// <summary>
        /// Can be called from Begin, StartEnding and OnDestroy. Clearing skinOn before the revert
        /// means the revert is attempted once, even if it throws.
        /// </summary>
        private void RestoreSkin()
        {
            if (!skinOn)
            {
                return;
            }
            skinOn = false;
            try
            {
                if (caster != null && caster.PawnMaterial != null)
                {
                    caster.PawnMaterial.RevertOverrideMaterial(skin);
                }
            }
            catch (System.Exception)
            {
                // The pawn may already be gone.
            }
        }

        /// <summary>
        /// A cylinder test: within the radius horizontally, and between 1.6 below and 2 above the
        /// center. With radius 2, an offset of (1.5, 0.5, 1.2) gives 2.25 + 1.44 = 3.69 ≤ 4, so the
        /// caster is inside.
        /// </summary>
        private bool Inside()
        {
            if (caster == null || caster.IsDead)
            {
                return false;
            }
            Vector3 rel = caster.transform.position - center;
            return rel.y > -1.6f && rel.y < 2f && rel.x * rel.x + rel.z * rel.z <= radius * radius;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // The ritual ends on timeout, or as soon as the caster is gone or dead.
            if (!ending && (Time.time >= until || caster == null || caster.IsDead))
            {
                StartEnding();
            }

            // Fades in over 0.5 s. While ending, the fade factor reaches 0 at 0.7 s and the object
            // is destroyed at 0.8 s. With t = 2 and endT = 0.35, appear is 0.5.
            float appear = Mathf.Clamp01(t / 0.5f);
            if (ending)
            {
                endT += dt;
                appear *= 1f - Mathf.Clamp01(endT / 0.7f);
                if (endT >= 0.8f)
                {
                    Destroy(gameObject);
                    return;
                }
            }

            // Forcing inside to false while ending lets the glow sink, hides the thread and stops
            // the motes.
            bool inside = !ending && Inside();
            // Moves at 3 per second, so going fully on or off takes about 0.33 s.
            glowLevel = Mathf.MoveTowards(glowLevel, inside ? 1f : 0f, dt * 3f);
            flash = Mathf.Max(0f, flash - dt * 3f);
            float pulse = 0.75f + 0.25f * Mathf.Sin(t * 5f);
            // Outside the ring power is a steady 0.35. Inside it follows the pulse, which swings
            // between 0.5 and 1.0.
            float power = Mathf.Lerp(0.35f, pulse, glowLevel);
            Color c = Color.Lerp(Fx.HidanDarkRed, Fx.HidanBlood, Mathf.Clamp01(glowLevel + flash));
            // Alpha is the larger of power and flash, so a flash shows at full strength even when
            // the caster is outside. Width also swells with flash.
            Fx.SetLine(outer, c, appear * Mathf.Max(power, flash), 0.075f + 0.04f * flash);
            Fx.SetLine(inner, c, appear * Mathf.Max(power * 0.8f, flash), 0.035f + 0.02f * flash);
            foreach (LineRenderer r in runes)
            {
                Fx.SetLine(r, c, appear * Mathf.Max(power, flash), 0.03f);
            }
            if (glow != null)
            {
                // With the caster outside and no flash, the light sits at 0.4. Inside, it peaks
                // near 1.8, and a full flash adds 2.5.
                glow.intensity = appear * (0.4f + 1.4f * glowLevel * pulse + 2.5f * flash);
            }

            // The target is looked up at most every 0.1 s. Between lookups, the stored positions
            // and targetSeen are reused.
            if (Time.time >= nextTarget)
            {
                nextTarget = Time.time + 0.1f;
                targetSeen = HidanLook.TargetPoint(targetId, out targetTop, out targetMid);
            }
            UpdateMark(appear);
            UpdateThread(appear, inside);

            // Motes drift up from the ring while the caster stands in it; the rate grows with
            // the radius.
            if (inside && motes != null)
            {
                // With radius 2 this gives 34 motes per second, about 0.57 per frame at 60 fps.
                // The remainder carries over, so the rate holds at any frame rate.
                moteBudget += dt * (14f + 10f * radius);
                while (moteBudget >= 1f)
                {
                    moteBudget -= 1f;
                    float angle = Random.value * Mathf.PI * 2f;
                    // Motes start within the outer quarter of the ring, just above the ground.
                    var p = center + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius * Random.Range(0.75f, 1f)
                        + Vector3.up * 0.05f;
                    Fx.Emit(motes, p, Vector3.up * Random.Range(0.3f, 0.8f), Random.Range(0.03f, 0.07f),
                        Random.Range(0.8f, 1.6f), Color.Lerp(Fx.HidanBlood, Fx.HidanDarkRed, Random.value));
                }
            }
        }

        private void UpdateMark(float alpha)
        {
            // The mark shows only while the target was found and the ritual is still visible.
            bool sign = targetSeen && alpha > 0.01f;
            if (markGem != null && markGem.gameObject.activeSelf != sign)
            {
                markGem.gameObject.SetActive(sign);
            }
            if (!sign)
            {
                // Zero alpha and width hide the line without disabling its object.
                Fx.SetLine(markRing, Fx.HidanBlood, 0f, 0f);
                return;
            }
            // Bobs 5 cm above the head, with a period of about 2.1 s.
            Vector3 at = targetTop + Vector3.up * (0.05f * Mathf.Sin(t * 3f));
            float r = 0.24f;
            // The ring turns 90 degrees per second.
            float spin = t * 90f * Mathf.Deg2Rad;
            for (int i = 0; i < markRing.positionCount; ++i)
            {
                // Alternating radii give the ring a zigzag, star-like outline.
                float angle = spin + (float)i / markRing.positionCount * Mathf.PI * 2f;
                // With 24 points this makes 12 tips at 0.24 and 12 notches at about 0.17.
                float k = i % 2 == 0 ? 1f : 0.72f;
                markRing.SetPosition(i, at + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * r * k);
            }
            Fx.SetLine(markRing, Fx.HidanBlood, alpha * (0.7f + 0.3f * flash), 0.03f + 0.03f * flash);
            markGem.position = at;
            markGem.rotation = Quaternion.Euler(0f, t * 120f, 0f);
            // The gem swells by half at a full flash.
            markGem.localScale = new Vector3(0.11f, 0.19f, 0.11f) * (1f + 0.5f * flash);
            // The gem's alpha follows the ritual's fade.
            Fx.SetColor(gemMat, new Color(Fx.HidanBlood.r, Fx.HidanBlood.g, Fx.HidanBlood.b, alpha));
        }

        private void UpdateThread(float alpha, bool active)
        {
            // The thread holds at 0.35 while the caster is inside. Outside, only a flash shows it
            // briefly, and a missing target or caster hides it.
            float strength = targetSeen && caster != null ? Mathf.Max(active ? 0.35f : 0f, flash) : 0f;
            if (strength <= 0.01f)
            {
                Fx.SetLine(tether, Fx.HidanBlood, 0f, 0f);
                return;
            }
            // Starts from the hand in first person and from the chest bone otherwise.
            Vector3 from = Bones.InFirstPerson(caster)
                ? Bones.Hand(caster, true)
                : Bones.Position(caster, HumanBodyBones.Chest);
            Vector3 to = targetMid;
            for (int i = 0; i < tether.positionCount; ++i)
            {
                // k runs from 0 to 1 over the 10 points.
                float k = (float)i / (tether.positionCount - 1);
                // Arcs up to 0.25 at the middle. Both the arc and the 2 cm jitter scale with
                // sin(k·π), so the ends stay put. The jitter is re-rolled each frame, which makes
                // the thread tremble.
                Vector3 p = Vector3.Lerp(from, to, k) + Vector3.up * (Mathf.Sin(k * Mathf.PI) * 0.25f)
                    + Random.insideUnitSphere * 0.02f * Mathf.Sin(k * Mathf.PI);
                tether.SetPosition(i, p);
            }
            Fx.SetLine(tether, Color.Lerp(Fx.HidanDarkRed, Fx.HidanBlood, 0.5f + 0.5f * flash),
                alpha * strength, 0.025f + 0.04f * flash);
        }

        private void OnDestroy()
        {
            // Covers the case where the object is destroyed without StartEnding, such as by
            // Begin's replacement or scene teardown.
            RestoreSkin();
            if (skin != null)
            {
                // Both materials were created for this effect alone and are destroyed with it.
                Destroy(skin);
            }
            if (gemMat != null)
            {
                Destroy(gemMat);
            }
            if (Active.TryGetValue(casterId, out var fx) && fx == this)
            {
                Active.Remove(casterId);
            }
        }
    }

    /// <summary>
    /// The immortality, as everyone sees it: dark smoke with red embers rises over the body, a
    /// dark red light glows at it, and when a blow is saved the light flares and a ring on the
    /// ground widens and fades.
    /// </summary>
    internal class HidanImmortalFx : MonoBehaviour
    {
        /// <summary>
        /// One aura per pawn netId. The same registration rule as the ritual applies in OnDestroy.
        /// </summary>
        private static readonly Dictionary<uint, HidanImmortalFx> Active = new Dictionary<uint, HidanImmortalFx>();
        private static bool hooked;

        private Pawn pawn;
        private uint pawnId;
        private float until;
        private float t;
        private bool ending;
        private float endT;
        /// <summary>
        /// Fractional smoke particles carried between frames.
        /// </summary>
        private float budget;
        private float saved; // flare left from the last saved blow
        private ParticleSystem smoke;
        private Light glow;
        private LineRenderer ring;

        /// <summary>Protects <paramref name="pawn"/> for <paramref name="seconds"/>, renewing a present one instead of stacking a second picture.</summary>
        public static void Begin(Pawn pawn, float seconds)
        {
            Hook();
            // A live aura that is not fading is renewed in place: its end time is reset, and a
            // smaller flare (0.6) marks the renewal. An aura that is fading is replaced by a new
            // object, and the old one later leaves the new entry alone in OnDestroy.
            if (Active.TryGetValue(pawn.netId, out var have) && have != null && !have.ending)
            {
                have.until = Time.time + Mathf.Max(1f, seconds);
                have.saved = 0.6f;
                return;
            }
            var marker = new GameObject("MOD_HidanImmortality");
            var fx = marker.AddComponent<HidanImmortalFx>();
            fx.Init(pawn, seconds);
            Active[pawn.netId] = fx;
        }

        public static void End(uint pawnId)
        {
            // Only starts the fade; the object destroys itself about 2.2 s later.
            if (Active.TryGetValue(pawnId, out var fx) && fx != null)
            {
                fx.StartEnding();
            }
        }

        /// <summary>Flares the light and the ring, and sparks where the blow landed.</summary>
        public static void Saved(uint pawnId, Vector3 at)
        {
            if (Active.TryGetValue(pawnId, out var fx) && fx != null)
            {
                // 1 means the fullest flare and the smallest ring, which then widens as saved
                // decays.
                fx.saved = 1f;
            }
            // The spark plays even if no aura is registered for this pawn, 1 unit above the given
            // point.
            Fx.HidanSpark(at + Vector3.up * 1f, 1.4f);
        }

        private static void Hook()
        {
            if (hooked)
            {
                return;
            }
            hooked = true;
            // Round start and round end both fade out every aura.
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }

        private static void EndAll()
        {
            foreach (var fx in new List<HidanImmortalFx>(Active.Values))
            {
                if (fx != null)
                {
                    fx.StartEnding();
                }
            }
        }

        private void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            pawnId = pawn.netId;
            until = Time.time + Mathf.Max(1f, seconds);
            smoke = Fx.NewParticles(transform, "smoke", 400, -0.06f);
            var size = smoke.sizeOverLifetime;
            size.enabled = true;
            // Each particle's size is multiplied from 0.6 at birth up to 1.5 at death.
            size.size = new ParticleSystem.MinMaxCurve(1f,
                AnimationCurve.Linear(0f, 0.6f, 1f, 1.5f)); // each mote grows as it dies
            var lightGo = new GameObject("glow");
            lightGo.transform.SetParent(transform, false);
            // The light is moved to the pawn's middle each frame in Update.
            glow = Fx.AddLight(lightGo, Fx.HidanDarkRed, 3.5f);
            ring = HidanLook.FloorLine(transform, "ring", 48, true);
            // Starts with a flare, so the ring grows outward on appearance.
            saved = 0.8f;
        }

        private void StartEnding()
        {
            if (ending)
            {
                return;
            }
            ending = true;
            endT = 0f;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // The aura ends on timeout, or once the pawn is gone or dead.
            if (!ending && (pawn == null || pawn.IsDead || Time.time >= until))
            {
                StartEnding();
            }
            // While fading, no new smoke is emitted, the light dims at 3 per second and the ring
            // is hidden. Keeping the object for 2.2 s lets particles already in the air finish;
            // the longest lifetime emitted is 1.6 s.
            if (ending)
            {
                endT += dt;
                if (glow != null)
                {
                    glow.intensity = Mathf.MoveTowards(glow.intensity, 0f, dt * 3f);
                }
                Fx.SetLine(ring, Fx.HidanBlood, 0f, 0f);
                if (endT > 2.2f)
                {
                    Destroy(gameObject);
                }
                return;
            }

            // Pawn is not null here, because a missing pawn starts the fade above and returns.
            Vector3 at = pawn.transform.position;
            // The pawn's height scale is clamped to between 0.3 and 3 and sizes the whole aura.
            float scale = Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 3f);
            bool local = Bones.InFirstPerson(pawn);

            // Smoke over the whole body with some red embers; fewer in first person.
            budget += dt * (local ? 10f : 24f);
            // 24 particles per second, or 10 in first person. The budget keeps the rate
            // independent of frame rate.
            while (budget >= 1f)
            {
                budget -= 1f;
                float angle = Random.value * Mathf.PI * 2f;
                float dist = Random.Range(0.15f, 0.42f) * scale;
                var p = at + new Vector3(Mathf.Cos(angle) * dist, Random.Range(0.1f, 1.7f) * scale,
                    Mathf.Sin(angle) * dist);
                // About 22% are small, fast red embers; the rest are larger, slower, dark smoke
                // puffs.
                if (Random.value < 0.22f)
                {
                    Fx.Emit(smoke, p, Vector3.up * Random.Range(0.4f, 0.9f) + Random.insideUnitSphere * 0.1f,
                        Random.Range(0.03f, 0.06f) * scale, Random.Range(0.7f, 1.3f),
                        new Color(0.8f, 0.08f, 0.05f, 0.9f));
                }
                else
                {
                    Fx.Emit(smoke, p, Vector3.up * Random.Range(0.25f, 0.6f) + Random.insideUnitSphere * 0.08f,
                        Random.Range(0.14f, 0.3f) * scale, Random.Range(0.9f, 1.6f),
                        new Color(0.05f, 0.04f, 0.05f, 0.55f));
                }
            }

            // After a saved blow the light flares and the ring widens while it fades.
            saved = Mathf.Max(0f, saved - dt * 1.5f);
            // Saved falls at 1.5 per second, so a full flare fades in about 0.67 s.
            if (glow != null)
            {
                glow.transform.position = at + Vector3.up * (1f * scale);
                // The light idles between 0.3 and 0.7, and a full flare adds 3.
                glow.intensity = 0.5f + 0.2f * Mathf.Sin(t * 3f) + 3f * saved;
            }

            // At scale 1 the ring has radius 0.5 when saved is 1 and 1.4 when saved is 0. Alpha is
            // saved × 1.2, clamped, so with saved at 0.5 the ring has radius 0.95 and alpha 0.6.
            // The ring is invisible once the flare has gone.
            float radius = (0.5f + 0.9f * (1f - saved)) * scale;
            for (int i = 0; i < ring.positionCount; ++i)
            {
                float angle = (float)i / ring.positionCount * Mathf.PI * 2f;
                ring.SetPosition(i, at + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius
                    + Vector3.up * 0.04f);
            }
            Fx.SetLine(ring, Color.Lerp(Fx.HidanDarkRed, Fx.HidanBlood, saved),
                Mathf.Clamp01(saved * 1.2f), 0.06f * scale);
        }

        private void OnDestroy()
        {
            // The light, smoke and ring are children of this object and go with it.
            if (Active.TryGetValue(pawnId, out var fx) && fx == this)
            {
                Active.Remove(pawnId);
            }
        }
    }

    /// <summary>Stabs as everyone sees them: steel spikes thrust out from the chest and draw
    /// back, each with a burst where it hits. With several stabs each one plays the sound and a
    /// red mist hangs around the chest.</summary>
    internal class HidanStabFx : MonoBehaviour
    {
        private Pawn pawn;
        /// <summary>
        /// Whether the stab hit: red sparks if so, grey sparks if not.
        /// </summary>
        private bool landed;
        private EventReference sound;
        private float t;
        /// <summary>
        /// The lifetime in seconds after which the object destroys itself.
        /// </summary>
        private float end;
        private Material steel;
        private ParticleSystem mist;

        /// <summary>
        /// One spike: its transform, its unit direction, its start time in seconds after Init, and
        /// whether its hit burst has already played.
        /// </summary>
        private class Stab
        {
            public Transform Spike;
            public Vector3 Dir;
            public float At;
            public bool Burst;
        }

        private readonly List<Stab> stabs = new List<Stab>();

        /// <summary>The point a pawn's chest is at: where the spikes leave from.</summary>
        public static Vector3 ChestOf(Pawn pawn)
        {
            // With no pawn there is no chest, so the world origin is returned.
            if (pawn == null)
            {
                return Vector3.zero;
            }
            float scale = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            if (Bones.InFirstPerson(pawn))
            {
                Vector3 fwd = Bones.Facing(pawn);
                // In first person the chest bone is not used. The point is taken 0.42 in front of
                // and 0.34 below the look origin, scaled by the pawn's size.
                return pawn.LookOrigin + (fwd * 0.42f - Vector3.up * 0.34f) * scale;
            }
            return Bones.Position(pawn, HumanBodyBones.Chest);
        }

        public void Init(Pawn pawn, int cuts, float seconds, bool landed, EventReference sound)
        {
            this.pawn = pawn;
            this.landed = landed;
            this.sound = sound;
            steel = Fx.Solid(new Color(0.2f, 0.2f, 0.23f, 1f), 0f, false);
            Fx.SetSmoothness(steel, 0.7f, -1f);
            float scale = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            // The facing is flattened, so the first spike points level.
            Vector3 forward = DomainHelpers.Flat(Bones.Facing(pawn));
            for (int i = 0; i < cuts; ++i)
            {
                // The first spike points straight ahead. The others are turned randomly by up to
                // 35 degrees in pitch and 80 degrees in yaw.
                Vector3 dir = i == 0
                    ? forward
                    : Quaternion.Euler(Random.Range(-35f, 35f), Random.Range(-80f, 80f), 0f) * forward;
                var spike = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero,
                    new Vector3(0.035f, 0.035f, 0.42f) * scale, Vector3.zero, steel).transform;
                spike.gameObject.SetActive(false);
                // Spikes are evenly spaced over the given time. With 4 cuts over 1 s they start at
                // 0, 0.25, 0.5 and 0.75 s. With one cut it starts at once.
                stabs.Add(new Stab { Spike = spike, Dir = dir.normalized, At = cuts <= 1 ? 0f : i * seconds / cuts });
            }
            // 4 cuts over 1 s give a lifetime of 1.5 s, and 1 cut gives 0.5 s. With 0 cuts no
            // spike is made and the object just removes itself after 0.5 s.
            end = (cuts <= 1 ? 0f : seconds) + 0.5f;
            // The mist appears only when there are several stabs.
            if (cuts > 1)
            {
                mist = Fx.NewParticles(transform, "mist", 300, 0.3f);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The object removes itself when its pawn is gone or its time is up.
            if (pawn == null || t > end)
            {
                Destroy(gameObject);
                return;
            }
            Vector3 chest = ChestOf(pawn);
            float scale = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            foreach (Stab s in stabs)
            {
                float k = (t - s.At) / 0.22f; // each spike lives 0.22 s
                // Outside its 0.22 s window, a spike is kept hidden.
                if (k < 0f || k > 1f)
                {
                    if (s.Spike.gameObject.activeSelf)
                    {
                        s.Spike.gameObject.SetActive(false);
                    }
                    continue;
                }
                if (!s.Spike.gameObject.activeSelf)
                {
                    s.Spike.gameObject.SetActive(true);
                }
                // Out quickly, hold, then draw back.
                float reach = k < 0.33f ? Mathf.SmoothStep(0f, 1f, k / 0.33f)
                    : 1f - Mathf.SmoothStep(0f, 1f, (k - 0.6f) / 0.4f) * 0.9f;
                // Reach rises to 1 by k = 0.33, holds until 0.6 and drops to 0.1 at k = 1. The
                // spike's chest-side end sits at point: 0.5 × scale out at reach 0 and 0.02 ×
                // scale at full reach. At k = 0.8, reach is 0.55 and point is about 0.24 out.
                Vector3 point = chest + s.Dir * (0.5f - 0.48f * reach) * scale;
                // The cube is centered half its 0.42 length beyond point, so its body extends
                // outward from there.
                s.Spike.position = point + s.Dir * (0.42f * scale * 0.5f);
                s.Spike.rotation = Quaternion.LookRotation(-s.Dir);
                // Each spike bursts once, at k = 0.3, about 0.066 s in, just before full reach.
                if (!s.Burst && k >= 0.3f)
                {
                    s.Burst = true;
                    if (landed)
                    {
                        Fx.HidanSpark(chest + s.Dir * 0.08f * scale, stabs.Count > 1 ? 0.8f : 1.2f);
                    }
                    else
                    {
                        // Nothing hit: grey sparks instead.
                        new GameObject("MOD_HidanBlocked").AddComponent<HidanSparkFx>()
                            .Init(chest + s.Dir * 0.1f * scale, 0.6f, new Color(0.6f, 0.6f, 0.62f, 1f));
                    }
                    // A single stab plays no sound here. With several stabs, every spike plays
                    // one.
                    if (stabs.Count > 1)
                    {
                        Fx.PlaySound(sound, chest);
                    }
                    // Only the local player's view shakes, and less per spike when there are
                    // several stabs.
                    if (pawn.isLocalPlayer)
                    {
                        Fx.Shake(chest, 3f, stabs.Count > 1 ? 0.12f : 0.2f);
                    }
                }
            }
            // Two mist puffs per frame until half a second before the end, so the mist's density
            // depends on the frame rate.
            if (mist != null && t < end - 0.5f)
            {
                for (int i = 0; i < 2; ++i)
                {
                    Fx.Emit(mist, chest + Random.insideUnitSphere * 0.15f * scale, Random.insideUnitSphere * 0.6f + Vector3.up * 0.2f,
                        Random.Range(0.06f, 0.14f) * scale, Random.Range(0.4f, 0.8f), new Color(0.55f, 0.02f, 0.04f, 0.5f));
                }
            }
        }

        private void OnDestroy()
        {
            if (steel != null)
            {
                // A single steel material is shared by all spikes, so it is destroyed once here.
                Destroy(steel);
            }
        }
    }
}
