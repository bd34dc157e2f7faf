/*
 * Draws a timed lightning aura around a caster on the local machine: eight jagged line arcs, a
 * flickering light, spark particles and an optional looping sound, all following the hand
 * position. Begin keeps one instance per spell in a static map, and calling it again for a spell
 * that already has a live aura only resets that aura's end time. LateUpdate destroys the object
 * once the caster is gone or the time is up. Stop can also end it early. OnDestroy stops the sound
 * and removes the map entry only if the entry still points to this instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    internal class ChidoriAuraFx : MonoBehaviour
    {
        /// <summary>
        /// The first HandArcs arcs are drawn at the hand and the rest around the body, so 5 + 3
        /// gives eight arcs.
        /// </summary>
        const int HandArcs = 5, BodyArcs = 3;
        /// <summary>
        /// A destroyed component compares equal to null under Unity's equality, so Begin treats a
        /// stale entry as absent and replaces it.
        /// </summary>
        static readonly Dictionary<YAPYAP.Spell, ChidoriAuraFx> Active = new Dictionary<YAPYAP.Spell, ChidoriAuraFx>();

        readonly List<LineRenderer> arcs = new List<LineRenderer>();
        /// <summary>
        /// One scratch buffer is reused for every arc, and each arc's positionCount is set from its
        /// length, so the two must stay the same size.
        /// </summary>
        readonly Vector3[] pts = new Vector3[6];

        YAPYAP.Spell spell;
        Transform caster;
        /// <summary>
        /// endsAt is absolute game time, and nextJitter starts at zero so the first LateUpdate
        /// redraws the arcs at once.
        /// </summary>
        float endsAt, nextJitter;
        Light glow;
        ParticleSystem sparks;
        FMOD.Studio.EventInstance hum;
        /// <summary>
        /// This is set only when the event instance came back valid, and it gates every later FMOD
        /// call on hum.
        /// </summary>
        bool humPlaying;

        public static void Begin(YAPYAP.Spell spell, Transform caster, float duration)
        {
            // The timer is reset, not added to: an aura with 2 s left that gets Begin with
            // duration 5 now ends 5 s from now, not 7.
            if (Active.TryGetValue(spell, out var existing) && existing != null)
            {
                existing.endsAt = Time.time + duration;
                return;
            }
            var fx = new GameObject("MOD_Chidori").AddComponent<ChidoriAuraFx>();
            fx.Init(spell, caster, duration);
            Active[spell] = fx;
        }

        public static void Stop(YAPYAP.Spell spell)
        {
            // Destroying the object runs OnDestroy, which does the map cleanup.
            if (spell != null && Active.TryGetValue(spell, out var fx) && fx != null) Object.Destroy(fx.gameObject);
        }

        void Init(YAPYAP.Spell spell, Transform caster, float duration)
        {
            this.spell = spell;
            this.caster = caster;
            endsAt = Time.time + duration;

            for (int i = 0; i < HandArcs + BodyArcs; i++)
            {
                var arc = Fx.NewLine(transform, "arc");
                arc.positionCount = pts.Length;
                arc.numCapVertices = 0;
                arcs.Add(arc);
            }

            var lightGo = new GameObject("glow");
            lightGo.transform.SetParent(transform, false);
            glow = Fx.AddLight(lightGo, new Color(0.5f, 0.75f, 1f), 5f);

            sparks = Fx.NewParticles(transform, "sparks", 300, 0.6f);

            // Optional, and has to fail quietly: a missing bank would turn an effect into a cast error.
            try
            {
                if (!GameParts.BeamLoopSfx.IsNull && YAPYAP.Service.Get<YAPYAP.AudioManager>(out var audio))
                {
                    hum = audio.PlayLoopingEvent(GameParts.BeamLoopSfx, Hand(), 0.7f, true, null, true);
                    humPlaying = hum.isValid();
                }
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Chidori sound failed: " + e.Message); }
        }

        Vector3 Hand()
        {
            // The wand tip is used when it can be found. Otherwise the point is 1.2 above and 0.4
            // in front of the caster, or the aura's own position when there is no caster.
            if (PokeAim.WandTip(spell, out var tip)) return tip;
            return caster != null ? caster.position + Vector3.up * 1.2f + caster.forward * 0.4f : transform.position;
        }

        void LateUpdate()
        {
            if (caster == null || Time.time >= endsAt) { Object.Destroy(gameObject); return; }

            var hand = Hand();
            var body = caster.position + Vector3.up;

            // Jitter on a timer rather than every frame, so it reads as electricity and not as noise.
            if (Time.time >= nextJitter)
            {
                nextJitter = Time.time + 0.05f;
                for (int i = 0; i < arcs.Count; i++)
                {
                    bool onHand = i < HandArcs;
                    // Hand arcs start within 0.12 of the hand, and body arcs start on a 0.35 shell
                    // around a point one unit above the caster's feet.
                    var from = onHand ? hand + Random.insideUnitSphere * 0.12f : body + Random.onUnitSphere * 0.35f;
                    var to = from + Random.onUnitSphere * (onHand ? Random.Range(0.25f, 0.6f) : Random.Range(0.4f, 0.8f));
                    Fx.Jagged(pts, from, to, onHand ? 0.07f : 0.1f);
                    arcs[i].SetPositions(pts);
                    // About 15 percent of the arcs get 0 instead of 1 on each redraw, so arcs
                    // blink in and out.
                    bool on = Random.value > 0.15f;
                    Fx.SetLine(arcs[i], Random.value < 0.5f ? Fx.ChidoriBlue : Color.white, on ? 1f : 0f,
                        Random.Range(0.025f, 0.05f));
                }

                for (int s = 0; s < 3; s++)
                    Fx.Emit(sparks, hand, Random.onUnitSphere * Random.Range(1f, 3f),
                        Random.Range(0.03f, 0.07f), Random.Range(0.15f, 0.3f), Fx.ChidoriBlue);
            }

            // The light moves and flickers every frame, not just on the 0.05 s jitter timer.
            if (glow != null) { glow.transform.position = hand; glow.intensity = Random.Range(2.5f, 4.5f); }
            if (humPlaying) hum.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(hand));
        }

        void OnDestroy()
        {
            if (humPlaying) { try { hum.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT); hum.release(); } catch (System.Exception) { } humPlaying = false; }
            // Removing the entry only when it is this instance keeps a newer aura for the same
            // spell registered.
            if (spell != null && Active.TryGetValue(spell, out var fx) && fx == this) Active.Remove(spell);
        }
    }
}
