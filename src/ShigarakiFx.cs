/*
 * Static builders spawn short-lived visual effects. Every builder except the CrackLine helper
 * first checks for the shared line material, then creates a named GameObject, adds an effect
 * component and passes its parameters through Init. The decay, aura and dread components below
 * then run on their own: each Update advances an elapsed-time counter, redraws line renderers and
 * emits particles, and each component removes itself once its time is up. Decay and dread can
 * follow an NPC and subscribe to round start and end so that either event clears them, and their
 * OnDestroy unsubscribes again.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using static JujutsuWand.DomainHelpers;

namespace JujutsuWand
{
    // ═══════════════════════════════════════════
    // Shigaraki - what the hands make
    // ═══════════════════════════════════════════
    internal static class ShigarakiFx
    {
        /// <summary>
        /// Shared palette for the components below; every entry has alpha 1, so any fading comes
        /// from the alpha argument passed when a line or particle is coloured.
        /// </summary>
        public static readonly Color Crack = new Color(0.12f, 0.10f, 0.12f, 1f);
        public static readonly Color Ash = new Color(0.68f, 0.66f, 0.62f, 1f);
        public static readonly Color Pale = new Color(0.85f, 0.85f, 0.90f, 1f);
        public static readonly Color DreadRed = new Color(0.35f, 0.02f, 0.08f, 1f);
        public static readonly Color Mist = new Color(0.12f, 0.05f, 0.18f, 1f);
        public static readonly Color Glint = new Color(0.75f, 0.55f, 1f, 1f);

        /// <summary>
        /// An npcId of 0 means no NPC, so the decay stays at the given point instead of following a
        /// body. prop picks the larger spread of 1.1 over 0.7, and that value scales crack reach,
        /// line width and ash scatter.
        /// </summary>
        public static void Decay(Vector3 at, uint npcId, float seconds, bool prop)
        {
            if (Fx.LineMaterial == null) return; // see Aura
            var go = new GameObject("MOD_ShigarakiDecay");
            go.AddComponent<ShigarakiDecayFx>().Init(at, npcId != 0 ? GokuKit.NpcById(npcId) : null, seconds,
                prop ? 1.1f : 0.7f);
        }

        public static void Aura(Vector3 at, float radius)
        {
            // every line renderer in this file shares the same material;
            // without it nothing can be drawn, so no effect is built
            if (Fx.LineMaterial == null) return;
            var go = new GameObject("MOD_ShigarakiAura");
            go.AddComponent<ShigarakiAuraFx>().Init(at, radius);
        }

        public static void Dread(uint npcId, float seconds)
        {
            if (Fx.LineMaterial == null) return; // see Aura
            // Without a resolved NPC there is nothing to ring, so no object is created.
            var npc = GokuKit.NpcById(npcId);
            if (npc == null) return;
            new GameObject("MOD_ShigarakiDread").AddComponent<ShigarakiDreadFx>().Init(npc, seconds);
        }

        public static void DoorRot(Vector3 center, Vector3 extents, Pawn caster)
        {
            if (Fx.LineMaterial == null) return; // see Aura
            new GameObject("MOD_ShigarakiDoor").AddComponent<ShigarakiDoorFx>().Init(center, extents, caster);
        }

        public static void Gate(Vector3 at)
        {
            if (Fx.LineMaterial == null) return; // see Aura
            new GameObject("MOD_ShigarakiGate").AddComponent<ShigarakiGateFx>().Init(at);
        }

        public static void Wave(Vector3 center, float radius, float seconds)
        {
            if (Fx.LineMaterial == null) return; // see Aura
            new GameObject("MOD_ShigarakiWave").AddComponent<ShigarakiWaveFx>().Init(center, radius, seconds);
        }

        /// <summary>
        /// Used by the decay effect for its crack paths; points should equal the path length the
        /// caller fills in, which is 9 in ShigarakiDecayFx.
        /// </summary>
        public static LineRenderer CrackLine(Transform parent, int points)
        {
            var l = GokuKitFx.Line(parent, "crack", points, false);
            // a fracture has no rounded ends to cap
            l.numCapVertices = 0;
            return l;
        }
    }

    // decay on a struck target: cracks spreading over it and ash
    // falling off, for a limited time
    internal class ShigarakiDecayFx : MonoBehaviour
    {
        /// <summary>
        /// cracks and paths are parallel lists: index i of one belongs to index i of the other, and
        /// Update walks them together.
        /// </summary>
        private readonly List<LineRenderer> cracks = new List<LineRenderer>();
        private readonly List<Vector3[]> paths = new List<Vector3[]>();
        private ParticleSystem ash;
        private NpcBehaviour npc;
        private Vector3 at;
        /// <summary>
        /// Active time after clamping; the object lives one more second past it while the cracks
        /// fade out.
        /// </summary>
        private float life;
        private float size;
        private float t;

        public void Init(Vector3 at, NpcBehaviour npc, float seconds, float size)
        {
            this.at = at;
            this.npc = npc;
            this.size = size;
            // Clamped to 0.6..30 s, so 0.2 becomes 0.6 and 45 becomes 30; 0.6 s is also how long
            // the cracks take to draw in.
            life = Mathf.Clamp(seconds, 0.6f, 30f);
            // hairline cracks running around the surface, drawn out over
            // the first beat - decay spreads, it does not appear whole
            for (var i = 0; i < 7; i++)
            {
                var l = ShigarakiFx.CrackLine(transform, 9);
                var dir = Random.onUnitSphere;
                var path = new Vector3[9];
                // Each path starts 0.3×size from the centre and takes 8 more steps. Each step
                // bends the direction by up to 0.6 of a random unit vector and then pulls the
                // point back onto a radius of 0.75..0.95×size, so the crack wraps round a shell
                // instead of heading outward. With size 0.7 the start sits at 0.21 and later
                // points lie between 0.525 and 0.665.
                var p = dir * size * 0.3f;
                for (var j = 0; j < path.Length; j++)
                {
                    path[j] = p;
                    dir = (dir + Random.onUnitSphere * 0.6f).normalized;
                    p = (p + dir * size * 0.18f).normalized * size * (0.75f + Random.value * 0.2f);
                }
                paths.Add(path);
                cracks.Add(l);
            }
            ash = Fx.NewParticles(transform, "ash", 400, 0.25f);
            // a round starting or ending clears the effect
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        // a stale delegate may still fire after the object is gone
        private void Kill()
        {
            // Unity's overloaded equality makes this false once the component is destroyed, so a
            // late call does nothing.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Ends one second after life, or once a followed NPC is killed, but never inside the
            // first second, so the hit still shows briefly.
            if (t >= life + 1f || (npc != null && npc.IsKilled && t > 1f)) { Destroy(gameObject); return; }
            // Path points are offsets from this centre, so the cracks move with the NPC while the
            // reference is set and otherwise stay at the impact point.
            var at = npc != null ? npc.CenterPosition : this.at;
            var draw = Mathf.Clamp01(t / 0.6f);
            // draw rises from 0 to 1 over the first 0.6 s; fade holds at 1 until life and then
            // falls to 0 over the extra second, e.g. life 3 and t 3.5 give 0.5.
            var fade = Mathf.Clamp01((life + 1f - t) / 1f);
            for (var i = 0; i < cracks.Count; i++)
            {
                var path = paths[i];
                // Visible points grow with draw but never drop below 2, the least a line needs: at
                // t 0.3, draw is 0.5, 0.5×9 = 4.5, rounded up to 5 points; from 0.6 s on all 9 are
                // shown.
                var n = Mathf.Clamp(Mathf.CeilToInt(draw * path.Length), 2, path.Length);
                cracks[i].positionCount = n;
                for (var j = 0; j < n; j++) cracks[i].SetPosition(j, at + path[j]);
                // Even cracks are dark and odd ones pale; width grows with size, 0.035×1.7 =
                // 0.0595 for 0.7 and 0.0735 for 1.1.
                Fx.SetLine(cracks[i], i % 2 == 0 ? ShigarakiFx.Crack : ShigarakiFx.Pale, fade, 0.035f * (1f + size));
            }
            // Ash stops at life, while the cracks keep fading for the final second.
            if (ash == null || t >= life) return;
            // The integer overload excludes the upper bound, so this emits 1 to 3 flakes per
            // frame.
            var n2 = Random.Range(1, 4);
            for (var i = 0; i < n2; i++)
                Fx.Emit(ash, at + Random.insideUnitSphere * size,
                    new Vector3(Random.Range(-0.3f, 0.3f), -0.4f, Random.Range(-0.3f, 0.3f)),
                    Random.Range(0.03f, 0.09f), Random.Range(0.8f, 1.6f),
                    Random.value < 0.7f ? ShigarakiFx.Ash : ShigarakiFx.Crack);
        }

        /// <summary>
        /// Unhooks the round handlers so the events stop holding this destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    // the radiating breath - concentric rings over the flash
    internal class ShigarakiAuraFx : MonoBehaviour
    {
        /// <summary>
        /// Total run time; the object is destroyed 0.1 s after it, and it also caps how long a mote
        /// can live.
        /// </summary>
        private const float Life = 1.2f;

        private readonly List<LineRenderer> rings = new List<LineRenderer>();
        private ParticleSystem motes;
        private Vector3 c;
        private float radius;
        private float t;

        public void Init(Vector3 at, float radius)
        {
            c = at + Vector3.up * 0.15f;
            this.radius = radius;
            for (var i = 0; i < 3; i++) rings.Add(GokuKitFx.Line(transform, "ring" + i, 64, true));
            motes = Fx.NewParticles(transform, "motes", 200, -0.1f);
            // The motes come out in a single burst of 60 here, thrown outward horizontally at
            // 0.8×radius plus up to 1 unit upward; Update emits none.
            for (var i = 0; i < 60; i++)
                Fx.Emit(motes, c + Random.insideUnitSphere * 0.6f,
                    DomainHelpers.Flat(Random.onUnitSphere).normalized * radius * 0.8f + Vector3.up * Random.Range(0f, 1f),
                    Random.Range(0.08f, 0.2f), Random.Range(0.8f, Life),
                    Random.value < 0.5f ? ShigarakiFx.DreadRed : ShigarakiFx.Mist);
            Destroy(gameObject, Life + 0.1f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            for (var i = 0; i < rings.Count; i++)
            {
                // Rings start 0.15 s apart, each expands over 0.9 s and sits 0.4 higher than the
                // last, so ring 2 finishes at 1.2 s, the full Life. The ease-out curve turns k 0.5
                // into 0.75 of the radius.
                var k = Mathf.Clamp01((t - i * 0.15f) / 0.9f);
                var eased = 1f - (1f - k) * (1f - k);
                GokuKitFx.Circle(rings[i], c + Vector3.up * (0.4f * i), Vector3.right, Vector3.forward,
                    Mathf.Max(0.1f, radius * eased), 0.06f, t * 4f + i);
                // Alpha 1−k fades a ring as it widens, and the k>0 factor keeps rings that have
                // not started at alpha 0 instead of full. Widths step down 0.35, 0.27, 0.19.
                Fx.SetLine(rings[i], i == 1 ? ShigarakiFx.Mist : ShigarakiFx.DreadRed, (1f - k) * (k > 0f ? 1f : 0f),
                    0.35f - i * 0.08f);
            }
        }
    }

    // dread - a tight red ring around a frightened npc, for as long as it lasts
    internal class ShigarakiDreadFx : MonoBehaviour
    {
        private NpcBehaviour npc;
        private float until;
        private LineRenderer ring;
        private ParticleSystem shiver;
        private float t;

        public void Init(NpcBehaviour npc, float seconds)
        {
            this.npc = npc;
            // The end time is absolute, taken from Time.time, with the duration clamped to 0.3..30
            // s.
            until = Time.time + Mathf.Clamp(seconds, 0.3f, 30f);
            ring = GokuKitFx.Line(transform, "ring", 24, true);
            shiver = Fx.NewParticles(transform, "shiver", 100, 0f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Ends when the NPC reference is gone, the NPC is killed or the time runs out,
            // whichever comes first.
            if (npc == null || npc.IsKilled || Time.time >= until) { Destroy(gameObject); return; }
            var at = npc.CenterPosition;
            GokuKitFx.Circle(ring, at + Vector3.up * 1.3f, Vector3.right, Vector3.forward, 0.45f, 0.15f, t * 9f);
            // Alpha is the seconds remaining, capped at 1, so the ring stays solid and fades only
            // in its last second.
            Fx.SetLine(ring, ShigarakiFx.DreadRed, Mathf.Clamp01(until - Time.time), 0.08f);
            // Emits on about half of all frames, so the shiver amount depends on the frame rate.
            if (Random.value < 0.5f)
                Fx.Emit(shiver, at + Random.insideUnitSphere * 0.7f, Random.onUnitSphere * 0.4f,
                    0.07f, 0.5f, ShigarakiFx.Mist);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
