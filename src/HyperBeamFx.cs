/*
 * Draws one continuous beam for a spell, from the wand tip (or a fallback point) to where the
 * caster's aim hits, and redraws it every frame. Begin is the entry point: it replaces any beam
 * already registered for that spell in the static Active map, then Init builds the lines, lights,
 * particle systems and looping hum. LateUpdate advances elapsed time, recasts the aim, smooths the
 * end point and drives all visuals and sound from shared fade and flicker factors. OnDestroy stops
 * the hum and unregisters the beam.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// One live beam per spell. It follows the caster's aim and ends when its time runs out, the caster dies
    /// or the wand is gone.
    /// </summary>
    internal class HyperBeamFx : MonoBehaviour
    {
        private const int HelixPoints = 64;
        /// <summary>
        /// Keyed by spell, so each spell has at most one registered beam; entries are added in
        /// Begin and removed in OnDestroy.
        /// </summary>
        private static readonly Dictionary<Spell, HyperBeamFx> Active = new Dictionary<Spell, HyperBeamFx>();

        private Spell spell;
        private Pawn caster;
        private NetworkIdentity casterId, wandId;
        private bool isLocal;
        private float duration, range, t;

        private LineRenderer outer, mid, core, helix;
        private Light muzzleLight, impactLight;
        private ParticleSystem glowParticles, sparks;
        /// <summary>
        /// Filled in place each frame and passed whole to SetPositions, so its length must match
        /// helix.positionCount.
        /// </summary>
        private readonly Vector3[] helixPts = new Vector3[HelixPoints];
        private Vector3 end;
        private bool hasEnd;
        private FMOD.Studio.EventInstance hum;
        /// <summary>
        /// True only when the loop event started valid; it gates the per-frame position update and
        /// the stop and release in OnDestroy.
        /// </summary>
        private bool humPlaying;
        /// <summary>
        /// Time before which impact sounds are skipped, spacing them at least 0.45 s apart.
        /// </summary>
        private float nextSound;

        public static void Begin(Spell spell, Pawn caster, float duration, float range)
        {
            HyperBeamFx current;
            // Destroy is deferred, so the old beam's OnDestroy runs after Active already points at
            // the new one; the identity check there keeps it from removing the replacement.
            if (Active.TryGetValue(spell, out current) && current != null)
                Destroy(current.gameObject);

            HyperBeamFx fx = new GameObject("MOD_HyperBeam").AddComponent<HyperBeamFx>();
            fx.Init(spell, caster, duration, range);
            Active[spell] = fx;
        }

        private void Init(Spell spell, Pawn caster, float duration, float range)
        {
            this.spell = spell;
            this.caster = caster;
            this.duration = duration;
            this.range = range;
            casterId = caster.netIdentity;
            wandId = spell.netIdentity;
            // Selects faster end smoothing, the 0.75 width factor and camera shake for the
            // caster's own client.
            isLocal = caster == Pawn.LocalInstance;

            // The beam is narrower at the muzzle and reaches full width shortly after.
            AnimationCurve swell = new AnimationCurve(
                new Keyframe(0f, 0.3f), new Keyframe(0.06f, 1f), new Keyframe(1f, 1f));

            outer = Fx.NewLine(transform, "outer");
            outer.sharedMaterial = Fx.SoftLine;
            outer.widthCurve = swell;

            mid = Fx.NewLine(transform, "mid");
            mid.sharedMaterial = Fx.SoftLine;
            mid.widthCurve = swell;

            core = Fx.NewLine(transform, "core");
            core.widthCurve = swell;

            helix = Fx.NewLine(transform, "helix");
            helix.positionCount = HelixPoints;
            helix.numCapVertices = 0;

            GameObject muzzle = new GameObject("muzzle");
            muzzle.transform.SetParent(transform, false);
            muzzleLight = Fx.AddLight(muzzle, new Color(1f, 0.7f, 0.3f), 6f);

            GameObject impact = new GameObject("impact");
            impact.transform.SetParent(transform, false);
            impactLight = Fx.AddLight(impact, new Color(1f, 0.6f, 0.2f), 9f);

            glowParticles = Fx.NewParticles(transform, "glow", 200, 0f);
            sparks = Fx.NewParticles(transform, "sparks", 300, 1.5f);

            Vector3 from = From();
            // A sound failure is logged as a warning and the beam is still built without a hum.
            try
            {
                AudioManager am;
                if (!GameParts.BeamLoopSfx.IsNull && Service.Get(out am))
                {
                    hum = am.PlayLoopingEvent(GameParts.BeamLoopSfx, from, 1f, true, null, true);
                    humPlaying = hum.isValid();
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Hyper Beam sound failed: " + e.Message); }
            // With no SpellData a default EventReference is passed.
            Fx.PlaySound(spell.SpellData != null ? spell.SpellData.impactEvent : default(FMODUnity.EventReference), from);

            if (isLocal)
                Fx.HoldShake(0.35f);
        }

        // The wand tip, or a point ahead of and below the aim when there is none.
        private Vector3 From()
        {
            Vector3 tip;
            if (PokeAim.WandTip(spell, out tip)) return tip;
            Vector3 origin, dir;
            PokeAim.Get(caster, out origin, out dir);
            return origin + dir * 0.6f + Vector3.down * 0.25f;
        }

        private void LateUpdate()
        {
            t += Time.deltaTime;
            // Any of these ends the beam; the destroy triggers OnDestroy, which stops the hum.
            if (t >= duration || caster == null || caster.IsDead || spell == null)
            {
                Destroy(gameObject);
                return;
            }

            Vector3 from = From();
            Vector3 origin, dir;
            PokeAim.Get(caster, out origin, out dir);

            // The beam ends where the aim meets a target or an obstacle.
            Combat.TargetHit hit = Combat.CastForTarget(casterId, wandId, origin, dir, range, 0.3f);
            bool impacted = hit.Found || hit.Obstacle != null;
            // Frame-rate-independent smoothing: each frame closes 1 - exp(-dt*k) of the gap. At 60
            // fps, k = 40 closes about 49% and k = 14 about 21%. The first frame snaps straight to
            // the hit point.
            Vector3 target = hasEnd
                ? Vector3.Lerp(end, hit.Point, 1f - Mathf.Exp(-Time.deltaTime * (isLocal ? 40f : 14f)))
                : hit.Point;
            end = target;
            hasEnd = true;

            // Ramps from 0 to 1 over the first 0.2 s and back to 0 over the last 0.25 s. With
            // duration 2, t = 0.1 gives 0.5 and t = 1.9 gives 0.4.
            float fade = Mathf.Min(Mathf.Clamp01(t / 0.2f), Mathf.Clamp01((duration - t) / 0.25f));
            // Flicker from two sines, staying between 0.82 and 1.18.
            float vol = 1f + 0.12f * Mathf.Sin(t * 40f) + 0.06f * Mathf.Sin(t * 23f);
            float first = isLocal ? 0.75f : 1f;

            outer.SetPosition(0, from);
            outer.SetPosition(1, end);
            mid.SetPosition(0, from);
            mid.SetPosition(1, end);
            core.SetPosition(0, from);
            core.SetPosition(1, end);
            Fx.SetLine(outer, Fx.BeamGlow, 0.6f * fade, 1f * fade * vol * first);
            Fx.SetLine(mid, Fx.BeamMid, 0.9f * fade, 0.5f * fade * vol * first);
            Fx.SetLine(core, Color.white, fade, 0.13f * fade * first);

            // The energy wrapping around the line.
            Vector3 delta = end - from;
            float length = delta.magnitude;
            // A near-zero length falls back to the aim direction, so the basis below stays
            // defined.
            Vector3 along = length > 0.001f ? delta / length : dir;
            Vector3 across = Vector3.Cross(along, Vector3.up);
            // Crossing with up nearly vanishes when the beam points straight up or down, so right
            // is used instead.
            if (across.sqrMagnitude < 0.001f)
                across = Vector3.Cross(along, Vector3.right);
            across.Normalize();
            // along, across and third are mutually perpendicular, so cos and sin of an angle trace
            // a circle around the beam.
            Vector3 third = Vector3.Cross(across, along);
            for (int i = 0; i < HelixPoints; i++)
            {
                float p = i / (float)(HelixPoints - 1);
                float d = length * p;
                // The angle rises 2.2 rad per metre and falls 28 rad per second, so the coil
                // pattern travels outward at about 12.7 m/s.
                float a = d * 2.2f - t * 28f;
                // Grows from 0 at the muzzle to full size at 1.5 m; at d = 0.75 it is half of 0.36
                // times fade and first.
                float radius = 0.36f * fade * first * Mathf.Clamp01(d / 1.5f);
                helixPts[i] = from + along * d + (across * Mathf.Cos(a) + third * Mathf.Sin(a)) * radius;
            }
            helix.SetPositions(helixPts);
            Fx.SetLine(helix, new Color(1f, 0.95f, 0.7f, 1f), 0.8f * fade, 0.05f * fade * first);

            if (muzzleLight != null)
            {
                muzzleLight.transform.position = from;
                muzzleLight.intensity = 4f * fade * vol;
            }
            if (impactLight != null)
            {
                // Pulled 0.3 m back along the beam, so it sits on the caster's side of the hit
                // point.
                impactLight.transform.position = end - along * 0.3f;
                impactLight.intensity = (impacted ? 9f : 3f) * fade * vol;
            }

            Fx.Emit(glowParticles, from, Vector3.zero, 0.7f * fade * vol * first, 0.06f,
                new Color(1f, 0.75f, 0.35f, 0.7f));

            if (impacted)
            {
                Fx.Emit(glowParticles, end - along * 0.2f, Vector3.zero, 1.6f * fade * vol, 0.07f,
                    new Color(1f, 0.65f, 0.25f, 0.75f));
                for (int i = 0; i < 4; i++)
                {
                    // Subtracting 1.2 times along outweighs the unit sphere's component, so every
                    // spark's direction points back toward the caster's side.
                    Vector3 vel = (UnityEngine.Random.onUnitSphere - along * 1.2f).normalized * UnityEngine.Random.Range(3f, 9f);
                    Fx.Emit(sparks, end, vel, UnityEngine.Random.Range(0.05f, 0.12f), UnityEngine.Random.Range(0.2f, 0.45f),
                        UnityEngine.Random.value < 0.5f ? Fx.BeamMid : Color.white);
                }
                // Impact sounds repeat at most every 0.45 s while the beam keeps hitting.
                if (Time.time >= nextSound && spell.SpellData != null)
                {
                    nextSound = Time.time + 0.45f;
                    Fx.PlaySound(spell.SpellData.impactEvent, end);
                }
            }

            if (humPlaying)
                hum.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(from));

            if (isLocal)
                Fx.HoldShake(0.3f * fade);
        }

        private void OnDestroy()
        {
            if (humPlaying)
            {
                // Any error from FMOD here is ignored, so destruction always continues.
                try { hum.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT); hum.release(); } catch (Exception) { }
                humPlaying = false;
            }
            HyperBeamFx current;
            // Removes the entry only if it still refers to this beam; see Begin.
            if (spell != null && Active.TryGetValue(spell, out current) && current == this)
                Active.Remove(spell);
        }
    }
}
