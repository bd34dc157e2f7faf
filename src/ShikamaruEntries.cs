/*
 * Draws ink-shadow effects: a floor strip from caster to target that ends in a pool, arms that
 * grip a target, tendrils with pins, and a spreading dark disc. Each component is set up by Init
 * and animated in Update from the elapsed time t it keeps. Each one subscribes End to
 * RoundEvents.Started and Ended, so a round boundary destroys it. OnDestroy removes those handlers
 * and destroys any material the component made. The strip and hands effects also keep static
 * Active registries, so EndFor can cut a matching effect short from outside and still let it play
 * its closing fade.
 */
namespace JujutsuWand {
    using Mirror;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Rendering.Universal;
    using UnityEngine.TextCore;
    using UnityEngine.VFX;
    using YAPYAP;
    using static YAPYAP.CauldronPotionManager;
    using static UnityEngine.GraphicsBuffer;

    /// <summary>
    /// A strip stretches along the floor from caster to target over travel seconds, a pool then
    /// grows under the target, and both hold for duration before shrinking back over Retract
    /// seconds.
    /// </summary>
    internal class ShikamaruShadowLineFx : MonoBehaviour {
        const int Points = 18;
        const float Retract = 0.4f;
        /// <summary>
        /// Active is shared by all instances; Init adds each instance and OnDestroy removes it, so
        /// EndFor only reaches live effects.
        /// </summary>
        static readonly List<ShikamaruShadowLineFx> Active = new();
        Transform caster, target;
        uint casterId, npcId;
        int kind;
        float travel, duration, width;
        LineRenderer strip;
        Transform pool;
        Material poolMat;
        float t, endAt = -1f;
        readonly Vector3[] pts = new Vector3[Points];

        /// <summary>
        /// An effect ends only when caster id, npc id and kind all match; EndNow only sets endAt,
        /// so the closing animation still plays.
        /// </summary>
        public static void EndFor(uint casterId, uint npcId, int kind) {
            foreach (var f in Active.ToArray()) {
                if (f != null && f.casterId == casterId && f.npcId == npcId && f.kind == kind) f.EndNow();
            }
        }
        /// <summary>
        /// endAt is set once, to the earlier of now and the natural end. With travel 0.5 and
        /// duration 3, a call at t = 0.3 freezes the strip at 60% reach and then shrinks it over
        /// Retract.
        /// </summary>
        void EndNow() { if (endAt < 0f) endAt = Mathf.Min(t, travel + duration); }

        public void Init(Transform caster, Transform target, uint casterId, uint npcId,
            int kind, float travel, float duration, float width) {
            this.caster = caster; this.target = target;
            this.casterId = casterId; this.npcId = npcId; this.kind = kind;
            this.travel = travel; this.duration = duration; this.width = width;
            strip = Fx.ShikamaruFlatLine(transform, "strip", Points);
            poolMat = Fx.Tinted(new Color(0, 0, 0, 0));
            pool = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero,
                new Vector3(0.01f, 0.004f, 0.01f), Vector3.zero, poolMat).transform;
            Active.Add(this);
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
        }
        void End() { if (this != null) Destroy(gameObject); }

        float LiveReach(float at) { return Mathf.Clamp01(at / travel); }
        /// <summary>
        /// The pool starts growing only once the strip has arrived and reaches full size 0.2 s
        /// later.
        /// </summary>
        float LivePool(float at) { return at < travel ? 0f : Mathf.Clamp01((at - travel) / 0.2f); }

        void Update() {
            t += Time.deltaTime;
            if (endAt < 0f && t >= travel + duration) endAt = travel + duration;
            // The effect is removed if either transform is gone, or once the retraction time after
            // endAt has passed.
            if (caster == null || target == null || (endAt >= 0f && t >= endAt + Retract)) {
                Destroy(gameObject);
                return;
            }
            var a = Fx.ShikamaruFloor(caster.position);
            var b = Fx.ShikamaruFloor(target.position);
            var fade = endAt >= 0f ? 1f - Mathf.Clamp01((t - endAt) / Retract) : 1f;
            // After the end, reach is frozen at its value at endAt and scaled by fade, so the
            // strip pulls back toward the caster; endAt 0.3 with travel 0.5 gives 0.6, and halfway
            // through the retraction 0.3.
            var reach = (endAt >= 0f ? LiveReach(endAt) : LiveReach(t)) * fade;
            var side = Vector3.Cross(Vector3.up, (b - a).normalized);
            for (int i = 0; i < Points; i++) {
                var v = (float)i / (Points - 1) * reach;
                // A travelling sine adds a 5 cm sideways ripple, and each point is then projected
                // back onto the floor.
                var p = Vector3.Lerp(a, b, v) + side * Mathf.Sin(v * 9f + t * 3f) * 0.05f;
                pts[i] = Fx.ShikamaruFloor(p);
            }
            strip.SetPositions(pts);
            Fx.SetLine(strip, Fx.ShikamaruInk, 0.85f, width);
            // The pool radius is target half-width × 1.6 + 0.4, clamped to 0.6–4; a half-width of
            // 0.5 gives 1.2.
            var extents = Mathf.Clamp(Transmute.BoundsOf(target.gameObject).extents.x * 1.6f + Retract, 0.6f, 4f);
            var populate = (endAt >= 0f ? LivePool(endAt) : LivePool(t)) * fade;
            pool.position = b;
            pool.localScale = new Vector3(extents * 2f * populate, 0.004f, extents * 2f * populate);
            Fx.SetColor(poolMat, new Color(0, 0, 0, 0.7f * populate));
        }
        void OnDestroy() {
            Active.Remove(this);
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
            if (poolMat != null) Destroy(poolMat);
        }
    }

    /// <summary>
    /// Four ink arms spiral up around the target from its base, each ending in a hand, pulse their
    /// grip after arriving, and a ring marks the grip height.
    /// </summary>
    internal class ShikamaruHandsFx : MonoBehaviour {
        const int Arms = 4;
        const int Points = 12;
        static readonly List<ShikamaruHandsFx> Active = new();
        Transform target;
        uint casterId, npcId;
        float duration, t;
        FMODUnity.EventReference sound;
        bool played;
        readonly List<LineRenderer> arms = new();
        readonly List<Transform> hands = new();
        readonly Vector3[] pts = new Vector3[Points];
        LineRenderer ring;
        Material handMat;

        public static void EndFor(uint casterId, uint npcId) {
            foreach (var f in Active.ToArray()) {
                // Shortening duration to the current time starts the 0.35 s fade at once; unlike
                // the strip effect, no kind is matched here.
                if (f != null && f.casterId == casterId && f.npcId == npcId) f.duration = Mathf.Min(f.duration, f.t);
            }
        }
        public void Init(Transform target, uint casterId, uint npcId, float duration, FMODUnity.EventReference sound) {
            this.target = target; this.casterId = casterId; this.npcId = npcId;
            this.duration = duration;
            Active.Add(this);
            this.sound = sound;
            handMat = Fx.Tinted(new Color(Fx.ShikamaruInk.r, Fx.ShikamaruInk.g, Fx.ShikamaruInk.b, 0.9f));
            for (int i = 0; i < Arms; i++) {
                var arm = Fx.NewLine(transform, "arm" + i);
                arm.positionCount = Points;
                arm.numCapVertices = 3;
                arms.Add(arm);
                var hand = new GameObject("hand" + i).transform;
                hand.SetParent(transform, false);
                Fx.Part(hand, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.2f, 0.1f, 0.24f), Vector3.zero, handMat);
                for (int f = 0; f < 3; f++) Fx.Part(hand, PrimitiveType.Capsule, new Vector3((f - 1) * 0.06f, 0f, 0.16f),
                    new Vector3(0.04f, 0.07f, 0.04f), new Vector3(90f, 0f, 0f), handMat);
                hands.Add(hand);
            }
            ring = Fx.NewLine(transform, "ring"); ring.loop = true; ring.positionCount = 24;
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
        }
        void End() { if (this != null) Destroy(gameObject); }

        void Update() {
            t += Time.deltaTime;
            if (target == null || t >= duration + 0.35f) { Destroy(gameObject); return; }
            var bounds = Transmute.BoundsOf(target.gameObject);
            var pos = target.position;
            var height = Fx.ShikamaruHeight(target);
            // The grip height is 80% of the target's height above its position; radius comes from
            // the larger horizontal extent × 0.7, clamped to 0.2–2.2.
            var surface = pos.y + height * 0.8f;
            var radius = Mathf.Clamp(Mathf.Max(bounds.extents.x, bounds.extents.z) * 0.7f, 0.2f, 2.2f);
            var center = new Vector3(bounds.center.x, 0f, bounds.center.z);
            var reach = Mathf.Clamp01(t / 0.6f);
            var fade = t > duration ? 1f - Mathf.Clamp01((t - duration) / 0.35f) : 1f;
            // After the 0.6 s reach, |sin| repeats every 0.5 s, and the fourth power turns it into
            // short sharp squeeze pulses.
            var grip = t > 0.6f
                ? Mathf.Pow(Mathf.Abs(Mathf.Sin((t - 0.6f) / 0.5f * Mathf.PI)), 4f) : 0f;
            // The sound plays once, when the arms arrive, and only if the effect hasn't already
            // ended.
            if (!played && t >= 0.6f && t <= duration) {
                played = true;
                try { Fx.PlaySound(sound, new Vector3(center.x, surface, center.z)); } catch (Exception) { }
            }
            // The grip radius is 0.75 × radius, tightening to 0.6 × radius at the peak of each
            // pulse.
            var squeeze = radius * (0.75f - 0.15f * grip);
            for (int i = 0; i < Arms; i++) {
                var angle = (float)i / Arms * Mathf.PI * 2f;
                for (int f = 0; f < Points; f++) {
                    // Along each arm the angle advances 1.3π while the radius goes from 1.1 ×
                    // radius to squeeze and the height rises from the base to surface; scaling by
                    // reach makes the arm grow from its root.
                    var frac = (float)f / (Points - 1) * reach;
                    var a = angle + frac * Mathf.PI * 1.3f;
                    var r = Mathf.Lerp(radius * 1.1f, squeeze, frac);
                    pts[f] = new Vector3(center.x + Mathf.Cos(a) * r,
                        Mathf.Lerp(pos.y + 0.03f, surface, frac), center.z + Mathf.Sin(a) * r);
                }
                arms[i].SetPositions(pts);
                arms[i].widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.45f));
                Fx.SetLine(arms[i], Fx.ShikamaruInk, 0.85f * fade, 0.16f);
                var tip = pts[Points - 1];
                // Each hand points horizontally toward the vertical axis through the bounds
                // center, at its own height, and falls back to identity when it sits on that axis.
                var dir = new Vector3(center.x, tip.y, center.z) - tip;
                hands[i].position = tip;
                hands[i].rotation = dir.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(dir.normalized, Vector3.up) : Quaternion.identity;
                // Hand size is radius × 1.2, clamped to 0.6–2, and grows with reach and shrinks
                // with fade.
                hands[i].localScale = Vector3.one * Mathf.Clamp(radius * 1.2f, 0.6f, 2f) * reach * fade;
            }
            Fx.Circle(ring, new Vector3(center.x, surface, center.z), Vector3.right, Vector3.forward, squeeze);
            Fx.SetLine(ring, Fx.ShikamaruInk, 0.9f * reach * fade, 0.1f + 0.06f * grip);
        }
        void OnDestroy() {
            Active.Remove(this);
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
            if (handMat != null) Destroy(handMat);
        }
    }

    /// <summary>
    /// Three tendrils arc from the caster's floor point to the target's center over reach seconds;
    /// three pins then rise from the floor around the target toward its center, everything holds
    /// for duration and withdraws over 0.3 s.
    /// </summary>
    internal class ShikamaruSewFx : MonoBehaviour {
        const int Points = 14;
        readonly List<LineRenderer> lines = new(), pins = new();
        readonly List<float> phase = new();
        readonly Vector3[] pts = new Vector3[Points];
        Transform caster, target;
        float duration, reach, t;
        FMODUnity.EventReference sound;
        bool played;
        Vector3 start;

        public void Init(Transform caster, Transform target, float duration, float reach, FMODUnity.EventReference sound) {
            this.caster = caster; this.target = target;
            this.duration = duration;
            // reach is kept at 0.05 or above because Update divides by it.
            this.reach = Mathf.Max(0.05f, reach);
            this.sound = sound;
            // Init reads caster.position, so a caster is required here even though Update
            // tolerates losing it later.
            start = Fx.ShikamaruFloor(caster.position);
            for (int i = 0; i < 3; i++) {
                var tendril = Fx.NewLine(transform, "tendril" + i);
                tendril.positionCount = Points;
                tendril.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.15f));
                lines.Add(tendril);
                phase.Add(UnityEngine.Random.Range(0f, 6.28f));
                var pin = Fx.NewLine(transform, "pin" + i);
                pin.positionCount = 2;
                pin.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.1f));
                pins.Add(pin);
            }
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
        }
        void End() { if (this != null) Destroy(gameObject); }

        void Update() {
            t += Time.deltaTime;
            var end = reach + duration;
            if (target == null || t >= end + 0.3f) { Destroy(gameObject); return; }
            // The root eases toward the caster at a rate of 6 per second, so it trails movement;
            // if the caster is gone, the root stays where it was.
            if (caster != null) start = Vector3.Lerp(start, Fx.ShikamaruFloor(caster.position), Time.deltaTime * 6f);
            var aim = Fx.ShikamaruCenter(target);
            var grow = Mathf.Clamp01(t / reach);
            var fade = t > end ? 1f - Mathf.Clamp01((t - end) / 0.3f) : 1f;
            // During the fade, grow follows fade, so the tendrils shrink back toward their root.
            if (t > end) grow = fade;
            if (!played && t >= reach) {
                played = true;
                try { Fx.PlaySound(sound, aim); } catch (Exception) { }
            }
            var span = aim - start;
            var side = Vector3.Cross(Vector3.up, span.sqrMagnitude > 0.0001f ? span.normalized : Vector3.forward);
            for (int a = 0; a < lines.Count; a++) {
                // Side offsets are -0.35, 0 and 0.35, bowed by sin(frac·π), which is 0 at both
                // ends, so all tendrils meet at the root and at the aim point.
                var offset = (a - 1) * 0.35f;
                for (int j = 0; j < Points; j++) {
                    var frac = (float)j / (Points - 1) * grow;
                    var p = Vector3.Lerp(start, aim, frac);
                    // Height follows frac squared, so a tendril stays low and rises mostly near
                    // the target.
                    p.y = Mathf.Lerp(start.y, aim.y, frac * frac);
                    p += side * (offset * Mathf.Sin(frac * Mathf.PI) + Mathf.Sin(frac * 12f + t * 8f + phase[a]) * 0.05f);
                    pts[j] = p;
                }
                lines[a].SetPositions(pts);
                Fx.SetLine(lines[a], Fx.ShikamaruInk, 0.85f * fade, 0.07f);
                // The pins sit 120 degrees apart, and the whole set is rotated by the first
                // tendril's random phase.
                var around = (float)a / 3 * Mathf.PI * 2f + phase[0];
                var near = Mathf.Clamp(Transmute.BoundsOf(target.gameObject).extents.x + 0.3f, 0.4f, 2.5f);
                var pinSpot = Fx.ShikamaruFloor(target.position + new Vector3(Mathf.Cos(around), 0f, Mathf.Sin(around)) * near);
                // Pins extend over 0.15 s after arrival and reach 85% of the way to the aim point.
                var holds = Mathf.Clamp01((t - reach) / 0.15f) * fade;
                pins[a].SetPosition(0, pinSpot);
                pins[a].SetPosition(1, Vector3.Lerp(pinSpot, aim, 0.85f * holds));
                Fx.SetLine(pins[a], Fx.ShikamaruInk, 0.85f * holds, 0.06f);
            }
        }
        void OnDestroy() {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
        }
    }

    /// <summary>
    /// A dark disc with a wobbling rim spreads to radius over spread seconds, holds until life,
    /// then fades over 0.6 s; the sound plays once, in Init.
    /// </summary>
    internal class ShikamaruMassFx : MonoBehaviour {
        const int RimPoints = 64;
        readonly Vector3[] pts = new Vector3[RimPoints];
        readonly float[] wobble = new float[RimPoints];
        Vector3 center;
        float radius, spread, life, t;
        Transform disc;
        Material discMat;
        LineRenderer rim;

        public void Init(Vector3 center, float radius, float spread, float life, FMODUnity.EventReference sound) {
            this.center = center;
            this.radius = radius;
            this.spread = spread;
            this.life = life;
            transform.position = center;
            discMat = Fx.Tinted(new Color(0, 0, 0, 0));
            disc = Fx.Part(transform, PrimitiveType.Cylinder, new Vector3(0f, 0.02f, 0f),
                new Vector3(0.01f, 0.004f, 0.01f), Vector3.zero, discMat).transform;
            rim = Fx.ShikamaruFlatLine(transform, "rim", RimPoints);
            rim.loop = true;
            // Each rim point keeps a fixed radius multiplier of 0.88–1.08, which gives the edge an
            // irregular shape.
            for (int i = 0; i < RimPoints; i++) wobble[i] = UnityEngine.Random.Range(0.88f, 1.08f);
            try { Fx.PlaySound(sound, center); } catch (Exception) { }
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
        }
        void End() { if (this != null) Destroy(gameObject); }

        void Update() {
            t += Time.deltaTime;
            if (t >= life + 0.6f) { Destroy(gameObject); return; }
            var grow = Mathf.Clamp01(t / spread);
            // Ease-out curve: halfway through spread, grow is 1 − 0.5² = 0.75.
            grow = 1f - (1f - grow) * (1f - grow);
            var fade = t > life ? 1f - Mathf.Clamp01((t - life) / 0.6f) : 1f;
            var r = radius * grow;
            disc.localScale = new Vector3(r * 2f, 0.004f, r * 2f);
            Fx.SetColor(discMat, new Color(0, 0, 0, 0.62f * fade));
            for (int i = 0; i < RimPoints; i++) {
                var angle = (float)i / RimPoints * Mathf.PI * 2f;
                // A small 4% ripple, travelling around the rim, is added on top of each point's
                // fixed wobble.
                var rr = r * (wobble[i] + 0.04f * Mathf.Sin(t * 4f + i * 1.7f));
                pts[i] = center + new Vector3(Mathf.Cos(angle) * rr, 0.04f, Mathf.Sin(angle) * rr);
            }
            rim.SetPositions(pts);
            Fx.SetLine(rim, Fx.ShikamaruInk, 0.9f * fade, 0.35f);
        }
        void OnDestroy() {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
            if (discMat != null) Destroy(discMat);
        }
    }
}
