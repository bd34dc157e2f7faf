/*
 * Draws the summoning ritual around a caster. Init creates the lines, the particle system, the
 * light and a ground pool, so it must run before Update. Each frame, Update re-lays every line
 * from the pawn's current position. The rings, runes and blade all scale with an intro fade over
 * the first 0.3 s and an outro fade over the 0.6 s after `ritual`. An arrival burst fires once at
 * `ritual`, and the object destroys itself 0.6 s later.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The summoning ritual: two violet rings and rotating rune marks open
    // around the caster, a glowing blade grows out of the hand and sheds
    // sparks, then the arrival flashes and shakes the ground.
    internal class MegumiRitualFx : MonoBehaviour
    {
        /// <summary>
        /// Number of rune marks, each drawn as a four-point line.
        /// </summary>
        const int Runes = 16;
        Pawn pawn;
        List<LineRenderer> runes = new List<LineRenderer>();
        LineRenderer ringA, ringB, blade, bladeGlow;
        Light lamp;
        ParticleSystem motes;
        Vector3 at;
        /// <summary>
        /// `ritual` is the number of seconds until arrival, and `t` is the time elapsed.
        /// </summary>
        float ritual, t;
        bool flashed;

        public void Init(Pawn pawn, Vector3 at, float ritual, Vector3 spot)
        {
            this.pawn = pawn;
            this.at = at;
            // Floored at 0.3 so the 0.3 s intro can finish before the outro starts.
            this.ritual = Mathf.Max(0.3f, ritual);
            ringA = Line("ringA", 64, true);
            ringB = Line("ringB", 64, true);
            for (int i = 0; i < Runes; i++) runes.Add(Line("rune", 4, false));
            bladeGlow = Line("bladeGlow", 2, false);
            blade = Fx.NewLine(transform, "blade");
            blade.sharedMaterial = Fx.LineMaterial;
            blade.positionCount = 2;
            motes = Fx.NewParticles(transform, "motes", 200, -0.1f);
            var lampGo = new GameObject("light");
            lampGo.transform.SetParent(transform, false);
            lampGo.transform.position = at + Vector3.up * 2f;
            lamp = Fx.AddLight(lampGo, MegumiShadow.Violet, 10f);
            Fx.MegumiPool(spot, this.ritual + 1.3f + 0.8f, 2.2f);
        }

        /// <summary>
        /// Creates a soft line with a fixed point count. Looping lines close into rings.
        /// </summary>
        LineRenderer Line(string name, int points, bool loop)
        {
            var line = Fx.NewLine(transform, name);
            line.sharedMaterial = Fx.SoftLine;
            line.positionCount = points;
            line.loop = loop;
            return line;
        }

        void Update()
        {
            t += Time.deltaTime;
            float total = ritual + 0.6f;
            if (t >= total) { Destroy(gameObject); return; }
            // Follows the caster each frame. If the pawn is gone, the effect stays where it last
            // was.
            if (pawn != null) at = pawn.transform.position;
            float intro = Mathf.Clamp01(t / 0.3f);
            // Stays at 1 until `ritual`, then falls to 0 over 0.6 s. For example, with ritual = 2
            // and t = 2.3, outro = 0.5.
            float outro = 1f - Mathf.Clamp01((t - ritual) / 0.6f);
            float vis = intro * outro;
            // The radius grows to 1.3 during the intro and shrinks with the outro.
            float r = 1.3f * intro * (t > ritual ? outro : 1f);

            // ---- the calling circle: two rings ----
            Vector3 ringAt = at + Vector3.up * 0.06f;
            // The 0.01 floor keeps the radius positive at t = 0, when intro is 0.
            Fx.Circle(ringA, ringAt, Vector3.right, Vector3.forward, Mathf.Max(0.01f, r));
            Fx.SetLine(ringA, MegumiShadow.Violet, vis, 0.10f);
            Fx.Circle(ringB, ringAt + Vector3.up * 0.01f, Vector3.right, Vector3.forward, Mathf.Max(0.01f, r * 0.78f));
            Fx.SetLine(ringB, new Color(0.35f, 0.2f, 0.7f), vis * 0.8f, 0.06f);

            // ---- sixteen rotating rune marks around the circle ----
            for (int i = 0; i < Runes; i++)
            {
                // Marks are spaced evenly and the whole set rotates at 1.4 rad/s.
                float a = i / (float)Runes * Mathf.PI * 2f + t * 1.4f;
                var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                // `side` is `dir` turned 90° in the horizontal plane, i.e. the ring's tangent.
                var side = new Vector3(-dir.z, 0f, dir.x);
                // Places each mark at 89% of the radius, between ring B (78%) and ring A.
                var c = ringAt + dir * r * 0.89f;
                var lr = runes[i];
                lr.SetPosition(0, c - side * 0.06f - dir * 0.05f);
                lr.SetPosition(1, c + dir * 0.05f);
                lr.SetPosition(2, c + side * 0.06f - dir * 0.05f);
                // The fourth point leans inward or outward depending on whether the index is even
                // or odd, so neighbouring marks differ.
                lr.SetPosition(3, c - side * 0.03f + dir * 0.02f * (i % 2 == 0 ? -1f : 1f));
                Fx.SetLine(lr, Color.Lerp(MegumiShadow.Violet, Color.white, 0.3f), vis * 0.9f, 0.035f);
            }

            // ---- the blade out of the hand ----
            var hand = pawn != null ? Bones.Hand(pawn, false) : at + Vector3.up * 1.2f;
            var player = pawn != null ? pawn.transform.lossyScale.y : 1f;
            bool first = pawn != null && Bones.InFirstPerson(pawn);
            // The blade starts growing at 0.15 s, is full length at 0.6 s, and then shrinks with
            // the outro.
            float grow = Mathf.Clamp01((t - 0.15f) / 0.45f) * outro;
            // Player scale, clamped to 0.3–3, scales both the blade's length and its widths.
            float bladeLen = (first ? 0.45f : 1.7f) * Mathf.Clamp(player, 0.3f, 3f) * grow;
            var dir2 = pawn != null ? DomainHelpers.Flat(Bones.Facing(pawn)) : Vector3.forward;
            // In first person the blade is shorter and angled forward and up. Otherwise it points
            // mostly up with a slight forward lean.
            var bladeEnd = first ? hand + (dir2 * 0.85f + Vector3.up * 0.35f).normalized * bladeLen : hand + Vector3.up * bladeLen + dir2 * 0.15f * bladeLen;
            blade.SetPosition(0, hand);
            blade.SetPosition(1, bladeEnd);
            bladeGlow.SetPosition(0, hand);
            bladeGlow.SetPosition(1, bladeEnd);
            Fx.SetLine(blade, Color.white, outro, (first ? 0.015f : 0.035f) * Mathf.Clamp(player, 0.3f, 3f));
            Fx.SetLine(bladeGlow, MegumiShadow.Violet, 0.85f * outro, (first ? 0.06f : 0.22f) * Mathf.Clamp(player, 0.3f, 3f));
            // Sheds a mote at a random point along the blade on about 60% of frames, once the
            // blade is longer than 0.1.
            if (Random.value < 0.6f && bladeLen > 0.1f)
                Fx.Emit(motes, Vector3.Lerp(hand, bladeEnd, Random.value),
                    Random.insideUnitSphere * 0.4f + Vector3.up * 0.3f, Random.Range(0.03f, 0.07f),
                    Random.Range(0.3f, 0.6f), Random.value < 0.5f ? Color.white : MegumiShadow.Violet);
            if (lamp != null)
            {
                lamp.transform.position = bladeEnd;
                // Flickers between 1.6 and 2.4, scaled by visibility.
                lamp.intensity = (2f + 2f * Mathf.Sin(t * 12f) * 0.2f) * vis;
            }

            // ---- arrival ----
            if (!flashed && t >= ritual)
            {
                flashed = true;
                Fx.Sparkle(bladeEnd, MegumiShadow.Violet, 1.4f);
                Fx.Shake(at, 16f, 0.3f);
                if (lamp != null) lamp.intensity = 9f;
            }
        }
    }
}
