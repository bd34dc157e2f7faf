/*
 * Draws the spell visuals for levitation, a delayed burst, a ground pulse and a pawn outline, each
 * as a MonoBehaviour on its own GameObject that animates line renderers every frame in Update and
 * destroys itself when its time runs out or its subject is gone. The levitation effect is kept in
 * a static map keyed by target id, so starting one on a target first sends the old one into its
 * short fade. The levitation and outline effects subscribe to the round start and end events and
 * unsubscribe in OnDestroy.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A slowly turning golden ring follows a levitated target, and a ribbon
    // holds it to the wand, until it is ended, times out or the target is gone.
    internal class HermioneLevitateFx : MonoBehaviour
    {
        /// <summary>
        /// Holds at most one live effect per target id. Begin overwrites the entry, and OnDestroy
        /// removes it only while it still points at the same instance, so an older effect that is
        /// still fading cannot unregister its replacement.
        /// </summary>
        static readonly Dictionary<uint, HermioneLevitateFx> Active = new Dictionary<uint, HermioneLevitateFx>();

        uint id;
        Spell spell;
        Pawn caster;
        Transform target;
        float until, t;
        bool ending;
        float endT;
        LineRenderer ring, thread;
        ParticleSystem sparkles;

        public static void Begin(Spell spell, uint targetId, float seconds, Pawn caster)
        {
            // Any previous effect on this target begins its 0.4 s fade here, even if the new
            // target then fails to resolve below.
            End(targetId);
            Transform target = HermioneShared.TransformById(targetId);
            if (target == null)
                return;
            var go = new GameObject("MOD_HermioneLevitate");
            var self = go.AddComponent<HermioneLevitateFx>();
            self.id = targetId;
            self.spell = spell;
            self.caster = caster;
            self.target = target;
            // This is a hard timeout in case End is never called: the seconds are clamped to
            // 0.5–30 and 2 s is added, so 40 seconds gives 32 s from now.
            self.until = Time.time + Mathf.Clamp(seconds, 0.5f, 30f) + 2f;
            self.ring = Fx.NewLine(self.transform, "ring");
            self.ring.sharedMaterial = Fx.SoftLine;
            self.ring.loop = true;
            self.ring.positionCount = 32;
            self.thread = Fx.NewLine(self.transform, "thread");
            self.thread.sharedMaterial = Fx.SoftLine;
            self.thread.positionCount = 16;
            self.sparkles = Fx.NewParticles(self.transform, "sparkles", 120, -0.15f);
            Active[targetId] = self;
            // These static events keep a reference to this component until OnDestroy removes the
            // handlers.
            RoundEvents.Started += self.Kill;
            RoundEvents.Ended += self.Kill;
        }

        public static void End(uint targetId)
        {
            HermioneLevitateFx old;
            if (Active.TryGetValue(targetId, out old) && old != null && !old.ending)
            {
                // The ending flag stops a second End call from restarting the fade timer.
                old.ending = true;
                old.endT = 0f;
            }
        }

        void Kill()
        {
            // Unity's overloaded null check makes a handler that runs on an already destroyed
            // component do nothing.
            if (this != null)
                Destroy(gameObject);
        }

        /// <summary>
        /// Prefers an NPC's center, then the center of mass of a child rigidbody, then the target's
        /// pivot.
        /// </summary>
        Vector3 Center()
        {
            if (target == null)
                return transform.position;
            var npc = target.GetComponent<NpcBehaviour>();
            if (npc != null)
                return npc.CenterPosition;
            var rb = target.GetComponentInChildren<Rigidbody>();
            return rb != null ? rb.worldCenterOfMass : target.position;
        }

        void Update()
        {
            t += Time.deltaTime;
            // A destroyed target Transform also compares equal to null here.
            if (target == null || Time.time > until)
            {
                Destroy(gameObject);
                return;
            }
            float fade = 1f;
            if (ending)
            {
                endT += Time.deltaTime;
                // The fade is linear over 0.4 s, so endT 0.1 gives 0.75, and at 0.4 the object is
                // destroyed.
                fade = 1f - endT / 0.4f;
                if (fade <= 0f)
                {
                    Destroy(gameObject);
                    return;
                }
            }

            Vector3 c = Center();
            transform.position = c;
            Vector3 ringCenter = c - Vector3.up * 0.5f; // below the middle
            // The radius breathes between 0.54 and 0.66.
            float radius = 0.6f + Mathf.Sin(t * 3f) * 0.06f;
            for (int i = 0; i < 32; i++)
            {
                // The 32 points are spaced evenly and the ring turns at 1.5 rad/s. The vertical
                // wobble of ±0.04 makes three waves around the ring.
                float a = i / 32f * Mathf.PI * 2f + t * 1.5f;
                ring.SetPosition(i, ringCenter + new Vector3(
                    Mathf.Cos(a) * radius, Mathf.Sin(a * 3f + t * 4f) * 0.04f, Mathf.Sin(a) * radius));
            }
            Fx.SetLine(ring, Fx.HermioneGold, 0.7f * fade, 0.08f);
            // This is a chance per frame, so sparkles thin out as the effect fades and their rate
            // depends on the frame rate.
            if (Random.value < 0.6f * fade)
                Fx.Emit(sparkles, ringCenter + Random.insideUnitSphere * 0.5f,
                    Vector3.up * Random.Range(0.3f, 0.8f), Random.Range(0.03f, 0.07f), 1f, Fx.HermioneGold);

            // The ribbon of light from the wand tip, or from the caster's chest
            // when the tip is not found; hidden when neither is there.
            Vector3 castPos = c;
            // When there is no wand tip, castPos is reset to the caster's chest. When there is no
            // caster either, the line is hidden and castPos is not used.
            bool tipOk = spell != null && PokeAim.WandTip(spell, out castPos);
            if (!tipOk && caster != null)
                castPos = caster.transform.position + Vector3.up * 1.3f;
            if (tipOk || caster != null)
            {
                // This gives the sideways direction for the wave. It becomes zero when the ribbon
                // runs straight up or down, and the ribbon then only arches.
                Vector3 mid = Vector3.Cross((c - castPos).normalized, Vector3.up);
                for (int i = 0; i < 16; i++)
                {
                    // Dividing by 15 makes the points run from 0 to 1 inclusive. The sin(f·π)
                    // envelope is zero at both ends, so the ribbon stays pinned to the tip and the
                    // target and arches up to 0.25 in the middle.
                    float f = i / 15f;
                    float wave = Mathf.Sin(f * Mathf.PI) * Mathf.Sin(f * 9f - t * 8f) * 0.12f;
                    thread.SetPosition(i, Vector3.Lerp(castPos, c, f) + mid * wave +
                        Vector3.up * Mathf.Sin(f * Mathf.PI) * 0.25f);
                }
                Fx.SetLine(thread, Fx.HermioneGold, 0.35f * fade, 0.03f);
            }
            else
                Fx.SetLine(thread, Fx.HermioneGold, 0f, 0.03f);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            HermioneLevitateFx current;
            if (Active.TryGetValue(id, out current) && current == this)
                Active.Remove(id);
        }
    }

    // Plays a sound and a burst at a point once the delay has passed.
    internal class HermioneDelayedBurst : MonoBehaviour
    {
        Vector3 at;
        float when;
        EventReference sound;

        public void Init(Vector3 at, float delay, EventReference sound)
        {
            this.at = at;
            // A zero or negative delay fires on the first Update.
            when = Time.time + delay;
            this.sound = sound;
        }

        void Update()
        {
            if (Time.time < when)
                return;
            // Fires once: the sound always plays, the burst only when the line material exists,
            // and then the object is destroyed.
            Fx.PlaySound(sound, at);
            if (Fx.LineMaterial != null)
                JogoBurstFx.Spawn(at, 1.1f);
            Destroy(gameObject);
        }
    }

    // An expanding ring with a raised inner ring, out to the radius, fading.
    internal class HermionePulseFx : MonoBehaviour
    {
        Vector3 at;
        float radius, t;
        LineRenderer ring, arc;

        public void Init(Vector3 at, float radius)
        {
            this.at = at + Vector3.up * 0.1f;
            // The radius is clamped to 2–60.
            this.radius = Mathf.Clamp(radius, 2f, 60f);
            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            ring.positionCount = 64;
            arc = Fx.NewLine(transform, "arc");
            arc.sharedMaterial = Fx.SoftLine;
            arc.loop = true;
            arc.positionCount = 64;
        }

        void Update()
        {
            t += Time.deltaTime;
            // The pulse lasts 1.1 s; when p reaches 1 the object is destroyed before anything is
            // drawn.
            float p = Mathf.Clamp01(t / 1.1f);
            if (p >= 1f)
            {
                Destroy(gameObject);
                return;
            }
            // Eases out: at p = 0.5 the ring is at sin(π/4) ≈ 0.71 of the radius.
            float r = radius * Mathf.Sin(p * Mathf.PI * 0.5f); // fast at first, slowing out
            for (int i = 0; i < 64; i++)
            {
                float a = i / 64f * Mathf.PI * 2f;
                ring.SetPosition(i, at + new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r));
                // The inner ring is 70% as wide and lifted by a quarter of the current radius, so
                // with radius 10 it ends about 7 wide and 2.5 up.
                arc.SetPosition(i, at + new Vector3(Mathf.Cos(a) * r * 0.7f, r * 0.25f, Mathf.Sin(a) * r * 0.7f));
            }
            Fx.SetLine(ring, Fx.HermioneBlue, 0.9f * (1f - p), 0.12f);
            Fx.SetLine(arc, Fx.HermioneBlue, 0.35f * (1f - p), 0.25f);
        }
    }

    // A blue outline drawn on top around a pawn: three rings at feet, waist
    // and head joined by four uprights, easing in and out over the time or
    // until the pawn dies.
    internal class HermioneOutlineFx : MonoBehaviour
    {
        Pawn pawn;
        float until, t;
        Material mat;
        readonly List<LineRenderer> lines = new List<LineRenderer>();

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            until = Time.time + Mathf.Clamp(seconds, 0.5f, 60f);
            // This material is created for this effect alone and is destroyed in OnDestroy.
            mat = HermioneShared.OnTop(Fx.HermioneBlue);
            for (int i = 0; i < 7; i++)
            {
                LineRenderer line = Fx.NewLine(transform, "l" + i);
                line.sharedMaterial = mat;
                if (i < 3)
                {
                    line.loop = true;
                    line.positionCount = 20;
                }
                lines.Add(line);
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            if (this != null)
                Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || Time.time > until)
            {
                Destroy(gameObject);
                return;
            }
            Vector3 c = pawn.transform.position;
            // The uprights reuse these arrays, so each upright passes through one point on each of
            // the three rings.
            float[] heights = { 0.05f, 1f, 1.75f };
            float[] radii = { 0.3f, 0.35f, 0.18f };

            for (int r = 0; r < 3; r++)
            {
                LineRenderer line = lines[r];
                for (int i = 0; i < 20; i++)
                {
                    float a = i / 20f * Mathf.PI * 2f;
                    line.SetPosition(i, c + new Vector3(Mathf.Cos(a) * radii[r], heights[r], Mathf.Sin(a) * radii[r]));
                }
            }
            // Four uprights joining the rings.
            for (int k = 0; k < 4; k++)
            {
                // The uprights stand at 0°, 90°, 180° and 270°.
                float a = k * Mathf.PI * 0.5f;
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                LineRenderer line = lines[3 + k];
                line.positionCount = 3;
                line.SetPosition(0, c + dir * radii[0] + Vector3.up * heights[0]);
                line.SetPosition(1, c + dir * radii[1] + Vector3.up * heights[1]);
                line.SetPosition(2, c + dir * radii[2] + Vector3.up * heights[2]);
            }

            // Eases in over 0.3 s and out over the last 0.5 s; for example t = 0.15 gives 0.5.
            float fade = Mathf.Clamp01((until - Time.time) / 0.5f) * Mathf.Clamp01(t / 0.3f);
            foreach (LineRenderer line in lines)
                Fx.SetLine(line, Fx.HermioneBlue, 0.85f * fade, 0.03f);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Frees the per-instance material created in Init.
            if (mat != null)
                Destroy(mat);
        }
    }
}
