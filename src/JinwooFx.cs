/*
 * Builds the client-side visuals for one character's kit. Static helpers spawn self-running effect
 * objects: a dash with afterimages and a cross slash, a falling giant hand, a stealth effect, a
 * mark and a swap flash. They also build a knight figure from primitives and give an ordinal index
 * over creature keys. Most spawning helpers first check Fx.LineMaterial and do nothing when it is
 * null; Stealth checks its pawn instead, and StealthEnd checks nothing. The spawned JinwooRushFx
 * and JinwooHandFx objects copy their inputs in Init, build child primitives and line renderers,
 * call Hook, and are then driven through Tick, which reads the inherited t against their own life.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ---- Jin-Woo VFX library: Sung Jin-Woo's own techniques, colors and a projected creature pool
    internal static class JinwooFx
    {
        /// <summary>
        /// Shared palette. Shadow tints the afterimages and the dent ring, Glow the streaks,
        /// outlines and bursts, and Pale the slash and the hand skin. All three are opaque here,
        /// and the effects rebuild them with their own alpha.
        /// </summary>
        public static readonly Color Shadow = new Color(0.1f, 0.05f, 0.18f, 1f);
        public static readonly Color Glow = new Color(0.55f, 0.42f, 1f, 1f);
        public static readonly Color Pale = new Color(0.7f, 0.82f, 1f, 1f);

        /// <summary>
        /// Sorts the creature keys with an ordinal comparer before searching, so the index depends
        /// only on the set of keys, not on the order AllKeys returns them in or on the current
        /// culture. It returns -1 when kind is absent.
        /// </summary>
        public static int KindIndex(string kind)
        {
            var keys = GameCreatures.AllKeys();
            keys.Sort(System.StringComparer.Ordinal);
            return keys.IndexOf(kind);
        }

        /// <summary>
        /// Inverse of KindIndex over the same ordinal sort, so KindAt(KindIndex(k)) gives k back
        /// while the key set is unchanged. A negative or too-large index yields null rather than
        /// throwing.
        /// </summary>
        public static string KindAt(int index)
        {
            var keys = GameCreatures.AllKeys();
            keys.Sort(System.StringComparer.Ordinal);
            return index < 0 || index >= keys.Count ? null : keys[index];
        }

        public static void Rush(Pawn pawn, Vector3 from, Vector3 to, float travel)
        {
            // The rush is only spawned when Fx.LineMaterial exists; the value itself is not used
            // further here.
            var line = Fx.LineMaterial;
            if (line == null)
            {
                return;
            }
            // JinwooRushFx sets its own life from travel in Init.
            new GameObject("MOD_JinwooRush").AddComponent<JinwooRushFx>().Init(from, to, travel);
        }

        public static void Hand(Vector3 center, float radius, float hold, float drop, float yaw,
            EventReference impact)
        {
            var line = Fx.LineMaterial;
            if (line == null)
            {
                return;
            }
            new GameObject("MOD_JinwooHand").AddComponent<JinwooHandFx>().Init(center, radius, hold, drop, yaw, impact);
        }

        public static void Stealth(Pawn pawn, float seconds)
        {
            if (pawn == null)
            {
                return;
            }
            // Null pawns are dropped here, so JinwooStealthFx.Begin is only reached with a pawn;
            // StealthEnd passes its pawn on unchecked.
            JinwooStealthFx.Begin(pawn, seconds);
        }

        public static void StealthEnd(Pawn pawn)
        {
            JinwooStealthFx.End(pawn);
        }

        public static void Mark(uint owner, Vector3 at, float seconds, float yaw)
        {
            var line = Fx.LineMaterial;
            if (line == null)
            {
                return;
            }
            JinwooMarkFx.Begin(owner, at, seconds, yaw);
        }

        public static void Swap(uint owner, Vector3 from, Vector3 to)
        {
            // The mark is ended before the material check, so a swap clears the owner's mark even
            // when no flash is spawned.
            JinwooMarkFx.End(owner);
            if (Fx.LineMaterial == null)
            {
                return;
            }
            // Both bursts and the beam sit 1 unit above the given points. The departure burst
            // pairs Glow with Shadow and the arrival burst pairs Glow with Pale.
            JinwooKitBurstFx.Play(from + Vector3.up * 1f, 1.2f, Glow, Shadow, 20, false);
            JinwooKitBurstFx.Play(to + Vector3.up * 1f, 1.2f, Glow, Pale, 20, false);
            Fx.Beam(from + Vector3.up * 1f, to + Vector3.up * 1f, Glow, 0.08f, 0.35f);
        }

        // An at-scale knight silhouette: a robed body with a blade down its side
        public static Transform Knight(Transform parent, float height, Material body,
            Material eye, Material blade)
        {
            var root = new GameObject("knight").transform;
            root.SetParent(parent, false);
            // Parts are laid out for a 1.8-unit figure and scaled by s. For height 3.6, s is 2, so
            // the head sphere sits at 3.2 and the body capsule centre at 1.5.
            var s = height / 1.8f;
            Fx.Part(root, PrimitiveType.Capsule, new Vector3(0f, 0.75f * s, 0f),
                new Vector3(0.55f, 0.75f, 0.45f) * s, Vector3.zero, body);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.6f * s, 0f), new Vector3(0.34f, 0.38f, 0.34f) * s,
                Vector3.zero, body);
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0f, 1.72f * s, -0.04f * s),
                new Vector3(0.4f, 0.2f, 0.4f) * s, new Vector3(-10f, 0f, 0f), body); // helmet plate
            // The two eyes sit 0.08·s either side of centre and 0.16·s toward +z, so the figure
            // faces the root's local forward.
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0.08f * s, 1.62f * s, 0.16f * s),
                Vector3.one * 0.06f * s, Vector3.zero, eye);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(-0.08f * s, 1.62f * s, 0.16f * s),
                Vector3.one * 0.06f * s, Vector3.zero, eye);
            // blade down the front-right
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0.36f * s, 0.9f * s, 0.35f * s),
                new Vector3(0.05f, 0.05f, 0.9f) * s, new Vector3(-20f, 0f, 0f), blade);
            return root;
        }
    }

    // ---- Shadow Step: shadow afterimages left along the path behind a glowing streak, then a
    // cross slash at the landing point a beat later
    internal class JinwooRushFx : JinwooKitFx
    {
        /// <summary>
        /// Endpoints and the clamped travel time of the dash; Tick replays the whole motion from
        /// these and the inherited clock t.
        /// </summary>
        private Vector3 from, to;
        private float travel;
        /// <summary>
        /// ghosts and ghostMats are parallel lists: afterimage i is coloured only through
        /// ghostMats[i].
        /// </summary>
        private readonly List<Transform> ghosts = new List<Transform>();
        private readonly List<Material> ghostMats = new List<Material>();
        private LineRenderer streak, slashA, slashB;

        public void Init(Vector3 from, Vector3 to, float travel)
        {
            this.from = from;
            this.to = to;
            // Travel is floored at 0.05 s because Tick divides by it. Life adds 0.6 s so the slash
            // can open (0.12 s) and fade (0.35 s) after arrival.
            this.travel = Mathf.Max(0.05f, travel);
            life = this.travel + 0.6f;
            var dir = JinwooKit.Flat(to - from);
            // Ghosts face the flat dash direction. A dash with almost no horizontal length falls
            // back to the identity rotation instead of a zero-vector LookRotation.
            var rot = dir.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(dir.normalized) : Quaternion.identity;
            for (var i = 0; i < 6; i++) // 6 afterimages spread along the path, fading one by one
            {
                // Each ghost gets its own material, starting fully transparent, so it stays hidden
                // until Tick reaches its moment.
                var ghostMat = Mat(new Color(JinwooFx.Shadow.r, JinwooFx.Shadow.g, JinwooFx.Shadow.b, 0f));
                ghostMats.Add(ghostMat);
                var g = new GameObject("ghost" + i).transform;
                g.SetParent(transform, false);
                // Spacing of (i + 0.5) / 6 centres each ghost in one sixth of the path: fractions
                // 1/12, 3/12 … 11/12, never on the endpoints.
                g.position = Vector3.Lerp(from, to, (i + 0.5f) / 6f);
                g.rotation = rot;
                Part(g, PrimitiveType.Capsule, new Vector3(0f, 0.9f, 0f), new Vector3(0.5f, 0.85f, 0.4f),
                    new Vector3(15f, 0f, 0f), ghostMat);
                ghosts.Add(g);
            }
            streak = Line("streak", 2);
            slashA = Line("slashA", 2);
            slashB = Line("slashB", 2);
            Hook();
        }

        protected override void Tick(float k)
        {
            for (var i = 0; i < ghosts.Count; i++)
            {
                // A ghost appears when the streak head passes it, at the same fraction of travel
                // it was placed at. With travel 0.6 s, ghost 0 appears at 0.05 s at alpha 0.55 and
                // is gone by 0.5 s.
                var gt = travel * (i + 0.5f) / ghosts.Count;
                var age = t - gt;
                var ga = age < 0f ? 0f : Mathf.Clamp01(1f - age / 0.45f) * 0.55f;
                Fx.SetColor(ghostMats[i], new Color(JinwooFx.Shadow.r, JinwooFx.Shadow.g, JinwooFx.Shadow.b, ga));
            }
            // The streak runs from the start to the current head, 0.9 units up. The value passed
            // to SetLine stays at 0.5 until arrival, then drops to zero over 0.4 s.
            var p = Mathf.Clamp01(t / travel);
            streak.SetPosition(0, from + Vector3.up * 0.9f);
            streak.SetPosition(1, Vector3.Lerp(from, to, p) + Vector3.up * 0.9f);
            Fx.SetLine(streak, JinwooFx.Glow, 0.5f * Mathf.Clamp01(1f - (t - travel) / 0.4f), 0.05f);
            // the slash opens at the landing point, then fades
            var hold = Mathf.Clamp01((t - travel) / 0.12f);
            var sa = Mathf.Clamp01(1f - (t - travel - 0.12f) / 0.35f);
            var c = to + Vector3.up * 1f;
            // side is horizontal and perpendicular to the dash, so the two lines form an X
            // standing across the path, 1 unit above the landing point.
            var side = Vector3.Cross(Vector3.up, JinwooKit.Flat(to - from).normalized);
            slashA.SetPosition(0, c - side * 0.8f * hold + Vector3.up * 0.8f * hold);
            slashA.SetPosition(1, c + side * 0.8f * hold - Vector3.up * 0.8f * hold);
            slashB.SetPosition(0, c + side * 0.8f * hold + Vector3.up * 0.8f * hold);
            slashB.SetPosition(1, c - side * 0.8f * hold - Vector3.up * 0.8f * hold);
            // Before arrival both slash lines are forced to 0, since sa alone is already 1 then.
            Fx.SetLine(slashA, JinwooFx.Pale, t > travel ? sa : 0f, 0.06f);
            Fx.SetLine(slashB, JinwooFx.Glow, t > travel ? sa : 0f, 0.06f);
        }
    }

    // ---- Shadow Monarch's Hand: a huge translucent hand drops onto the centre, bursts on landing
    // and leaves a dent ring
    internal class JinwooHandFx : JinwooKitFx
    {
        /// <summary>
        /// Inputs kept for Tick. drop is the fall time, and landed makes the impact burst, shake
        /// and sound happen once.
        /// </summary>
        private Vector3 center;
        private float radius, drop;
        private EventReference impact;
        private Transform hand;
        private Material skin;
        private LineRenderer outline, dent;
        private bool landed;

        public void Init(Vector3 center, float radius, float hold, float drop, float yaw,
            EventReference impact)
        {
            this.center = center;
            this.radius = radius;
            // drop is floored at 0.1 s since Tick divides by it. Life is the fall time plus at
            // least 0.4 s of hold plus a 0.4 s fade-out.
            this.drop = Mathf.Max(0.1f, drop);
            this.impact = impact;
            life = this.drop + Mathf.Max(0.4f, hold) + 0.4f;
            transform.position = center;
            // the hand: a flat palm, four fingers and a thumb
            hand = new GameObject("hand").transform;
            hand.SetParent(transform, false);
            hand.rotation = Quaternion.Euler(0f, yaw, 0f);
            skin = Mat(new Color(JinwooFx.Pale.r, JinwooFx.Pale.g, JinwooFx.Pale.b, 0.16f));
            // All hand parts scale with radius except the palm's 0.3-unit thickness, so a bigger
            // area gives a wider but equally flat hand.
            var s = radius;
            Part(hand, PrimitiveType.Cube, new Vector3(0f, 0f, -0.1f * s), new Vector3(1.3f * s, 0.3f, 1.1f * s),
                Vector3.zero, skin); // palm, fingers forward
            for (var i = 0; i < 4; i++)
            {
                // Fingers sit at -0.45, -0.15, 0.15 and 0.45 times s. The middle two (i 1 and 2)
                // are 0.75·s long and the outer two 0.6·s.
                var fx = (-0.45f + i * 0.3f) * s;
                var fl = (i == 1 || i == 2 ? 0.75f : 0.6f) * s;
                // Lying along z after the 90° turn, each capsule is centred half its length past z
                // 0.45·s, which is the palm's front edge, so the fingers start where the palm
                // ends.
                Part(hand, PrimitiveType.Capsule, new Vector3(fx, 0f, 0.45f * s + fl * 0.5f),
                    new Vector3(0.24f * s, fl * 0.5f, 0.24f * s), new Vector3(90f, 0f, 0f), skin);
            }
            Part(hand, PrimitiveType.Capsule, new Vector3(0.75f * s, 0f, 0.05f * s),
                new Vector3(0.26f, 0.4f, 0.26f) * s, new Vector3(90f, 50f, 0f), skin); // thumb
            outline = Line("outline", 48, true);
            dent = Line("dent", 48, true);
            Hook();
        }

        protected override void Tick(float k)
        {
            // The hand falls from 6 to 0.25 units above centre along p squared, so it speeds up.
            // With drop 0.5 s, at t 0.25 s p is 0.5 and y is 6 - 5.75·0.25 ≈ 4.56.
            var p = Mathf.Clamp01(t / drop);
            var y = Mathf.Lerp(6f, 0.25f, p * p);
            hand.position = center + Vector3.up * y;
            // fade stays 1 until the last 0.4 s of life, then reaches zero, dimming the skin,
            // outline and dent together.
            var fade = Mathf.Clamp01((life - t) / 0.4f);
            Fx.SetColor(skin, new Color(JinwooFx.Pale.r, JinwooFx.Pale.g, JinwooFx.Pale.b,
                (0.12f + Mathf.Sin(t * 20f) * 0.03f) * fade));
            JinwooKitFx.Ring(outline, center + Vector3.up * (y + 0.02f), Vector3.right, Vector3.forward,
                radius * 0.95f, t);
            Fx.SetLine(outline, JinwooFx.Glow, 0.35f * fade, 0.04f);
            // The landing effects fire on the first frame p reaches 1, that is once t ≥ drop;
            // landed prevents repeats during the hold.
            if (!landed && p >= 1f)
            {
                landed = true;
                JinwooKitBurstFx.Play(center + Vector3.up * 0.1f, radius * 1.2f, JinwooFx.Glow, JinwooFx.Pale, 30, true);
                Fx.Shake(center, radius * 4f, 0.5f);
                Fx.PlaySound(impact, center);
            }
            // The dent is laid out every frame but stays at 0 until landing.
            JinwooKitFx.Ring(dent, center + Vector3.up * 0.03f, Vector3.right, Vector3.forward, radius, 0f);
            Fx.SetLine(dent, JinwooFx.Shadow, landed ? 0.6f * fade : 0f, 0.1f);
        }
    }
}
