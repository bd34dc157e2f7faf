/*
 * Runs at most one timed beast effect per pawn, tracked in the static Active map. Begin destroys
 * any earlier effect for the pawn and flags it replaced, so its OnDestroy only clears its own map
 * entry and leaves scale, voice, camera and name tag alone. Slam sends each impact point to the
 * live beast, which swings its best-aligned free tentacle down onto it, or to a standalone
 * KillerBSlamImpactFx when no beast is active or it is ending. Update tracks lifetime, and
 * LateUpdate re-poses body and tentacles each frame. Finish and OnDestroy undo the scale, voice,
 * view hold and name hiding.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Beast form attached to a pawn for a limited time: builds the grounded
    // beast body, animates eight tentacles around it, changes size and voice,
    // and swings a tentacle down onto each requested slam point.
    internal class KillerBBeastFx : MonoBehaviour
    {
        /// <summary>
        /// One tentacle strike. AddSwing keeps at most one per arm, and Landed makes the impact
        /// burst fire only once.
        /// </summary>
        private sealed class Swing
        {
            public int Arm;
            public Vector3 Point;
            public float Start;
            public float Delay;
            public float Radius;
            public bool Landed;
            public EventReference Sound;
        }

        private const string ViewKey = "killerb_beast";
        private const int Arms = 8;
        /// <summary>
        /// Maps each pawn to its live effect. OnDestroy removes an entry only while it still points
        /// at the instance being destroyed, so a replacement's entry is never erased by the old
        /// one.
        /// </summary>
        private static readonly Dictionary<Pawn, KillerBBeastFx> Active =
            new Dictionary<Pawn, KillerBBeastFx>();
        private readonly KillerBTentacle[] arms = new KillerBTentacle[Arms];
        /// <summary>
        /// Yaw offsets relative to the body's facing: with eight arms they are 22.5, 67.5, ...
        /// 337.5 degrees, so no arm points straight ahead.
        /// </summary>
        private readonly float[] armAngle = new float[Arms];
        /// <summary>
        /// Random per-arm phase in radians, so the arms sway out of step.
        /// </summary>
        private readonly float[] armPhase = new float[Arms];
        private readonly List<Swing> swings = new List<Swing>();
        private Pawn pawn;
        /// <summary>
        /// Time.time at which the effect expires; Update allows 1.5 s beyond it before finishing.
        /// </summary>
        private float until;
        /// <summary>
        /// Seconds since creation; drives grow-in, bob, sway and the bulb pulse.
        /// </summary>
        private float t;
        private bool ending;
        /// <summary>
        /// Seconds since Finish; drives the 0.3 s shrink before the object is destroyed.
        /// </summary>
        private float endT;
        private Transform rig, limbs, bulb;
        /// <summary>
        /// Smoothed body yaw that trails the pawn's yaw at up to 220 degrees per second.
        /// </summary>
        private float yaw;
        private float nextName;
        /// <summary>
        /// True only while this instance has deactivated the name tag, so ShowName re-enables only
        /// a tag it hid.
        /// </summary>
        private bool nameHidden;
        /// <summary>
        /// Set by Begin on a superseded instance, whose scale, voice and view have already been
        /// re-applied by the new one.
        /// </summary>
        private bool replaced;

        public static void Begin(Pawn pawn, float duration, float size, EventReference sound)
        {
            KillerBBeastFx old;
            if (Active.TryGetValue(pawn, out old) && old != null)
            {
                old.replaced = true;
                Destroy(old.gameObject);
            }
            // For example, 0.2 becomes 1 s and 900 becomes 600 s.
            duration = Mathf.Clamp(duration, 1f, 600f);
            var fx = new GameObject("MOD_KillerBBeast").AddComponent<KillerBBeastFx>();
            fx.Init(pawn, duration);
            // The old tag is already inactive, so the new instance's HideName would not set the
            // flag itself; the old OnDestroy skips ShowName because it is replaced, so the flag is
            // inherited here to restore the tag later.
            if (old != null && old.nameHidden) fx.nameHidden = true;
            Active[pawn] = fx;
            PawnScaleFx.Apply(pawn, size, duration);
            VoiceFx.Apply(pawn, -0.9f, 0.25f, duration);
            if (pawn.isLocalPlayer) ThirdPersonHold.Hold(pawn, ViewKey, duration);
            // Effect centre is scaled by size: size 2 puts it 3 units above the feet. The built-in
            // poof is used only when GamePoof returns false.
            Vector3 c = pawn.transform.position + Vector3.up * 1.5f * size;
            if (!Fx.GamePoof(c, 1.4f * size)) Fx.Poof(c);
            Fx.PlaySound(sound, c);
            Fx.Shake(pawn.transform.position, 16f, 0.35f);
        }

        /// <summary>
        /// Starts the shrink-out; does nothing if the pawn has no live effect or Finish already
        /// ran.
        /// </summary>
        public static void End(Pawn pawn)
        {
            KillerBBeastFx fx;
            if (pawn != null && Active.TryGetValue(pawn, out fx) && fx != null) fx.Finish();
        }

        /// <summary>
        /// A live, non-ending beast turns the request into a tentacle swing. Otherwise a standalone
        /// object bursts at the point after the same delay.
        /// </summary>
        public static void Slam(Pawn pawn, Vector3 point, float delay, float radius,
            EventReference sound)
        {
            KillerBBeastFx fx;
            if (pawn != null && Active.TryGetValue(pawn, out fx) && fx != null && !fx.ending)
                fx.AddSwing(point, delay, radius, sound);
            else
            {
                GameObject go = new GameObject("MOD_KillerBSlam");
                go.AddComponent<KillerBSlamImpactFx>().Init(point, delay, radius, sound);
            }
        }

        /// <summary>
        /// Body and tentacles are children of this effect object, not the pawn, and are placed in
        /// world space each LateUpdate. The LateUpdate call at the end poses them immediately.
        /// </summary>
        private void Init(Pawn pawn, float duration)
        {
            this.pawn = pawn;
            until = Time.time + duration;
            yaw = pawn.transform.eulerAngles.y;
            rig = new GameObject("beast").transform;
            rig.SetParent(transform, false);
            limbs = new GameObject("tentacles").transform;
            limbs.SetParent(transform, false);
            Build();
            for (int i = 0; i < Arms; i++)
            {
                // Evenly spread, offset half a step from straight ahead.
                armAngle[i] = (i + 0.5f) * (360f / Arms);
                // 6.3 is about a full sine period.
                armPhase[i] = UnityEngine.Random.Range(0f, 6.3f);
                arms[i] = new KillerBTentacle(limbs, 12, 0.30f, 0.20f, true);
            }
            HideName();
            LateUpdate();
        }

        /// Body, belly, spotted head bulb, eyes and brows.
        private void Build()
        {
            // Parts are placed in rig space, so they scale and turn with the rig.
            Material skin = KillerBLook.Skin, dark = KillerBLook.DarkSkin;
            Fx.Part(rig, PrimitiveType.Sphere, new Vector3(0f, 0.62f, 0f),
                new Vector3(1.25f, 0.9f, 1.2f), Vector3.zero, skin);
            Fx.Part(rig, PrimitiveType.Sphere, new Vector3(0f, 0.45f, 0.06f),
                new Vector3(1.02f, 0.5f, 0.98f), Vector3.zero, KillerBLook.Belly);
            bulb = new GameObject("head").transform;
            bulb.SetParent(rig, false);
            bulb.localPosition = new Vector3(0f, 1.32f, -0.14f);
            bulb.localRotation = Quaternion.Euler(-12f, 0f, 0f);
            Fx.Part(bulb, PrimitiveType.Sphere, Vector3.zero, new Vector3(1.45f, 1.75f, 1.40f),
                Vector3.zero, skin);
            // Fixed seed: every beast gets the same spot layout.
            var rng = new System.Random(808);
            for (int i = 0; i < 7; i++)
            {
                // Spot angles span 0.8π to 2.2π, a 252-degree arc of the bulb; each spot is turned
                // to that angle and sits between 0.32 units below and 0.56 above the bulb centre.
                float a = (float)rng.NextDouble() * Mathf.PI * 1.4f + Mathf.PI * 0.8f;
                float h = (float)rng.NextDouble() * 1.1f - 0.4f;
                Vector3 p = new Vector3(Mathf.Sin(a) * 0.66f, h * 0.8f, Mathf.Cos(a) * 0.64f);
                float s = 0.2f + (float)rng.NextDouble() * 0.2f;
                Fx.Part(bulb, PrimitiveType.Sphere, p, new Vector3(s, s * 0.8f, s * 0.5f),
                    new Vector3(0f, a * Mathf.Rad2Deg, 0f), dark);
            }
            // side takes -1 then 1, mirroring eye, pupil and brow across the face.
            for (int side = -1; side <= 1; side += 2)
            {
                Fx.Part(rig, PrimitiveType.Sphere, new Vector3(side * 0.34f, 1.06f, 0.5f),
                    new Vector3(0.36f, 0.32f, 0.28f), Vector3.zero, KillerBLook.EyeWhite);
                Fx.Part(rig, PrimitiveType.Sphere, new Vector3(side * 0.35f, 1.06f, 0.63f),
                    new Vector3(0.22f, 0.07f, 0.06f), Vector3.zero, KillerBLook.Pupil);
                Fx.Part(rig, PrimitiveType.Sphere, new Vector3(side * 0.33f, 1.23f, 0.46f),
                    new Vector3(0.44f, 0.13f, 0.26f), new Vector3(0f, 0f, side * -12f), dark);
            }
        }

        /// <summary>
        /// Picks the tentacle whose resting direction is closest to the target and starts its swing
        /// now.
        /// </summary>
        private void AddSwing(Vector3 point, float delay, float radius, EventReference sound)
        {
            var feet = pawn != null ? pawn.transform.position : transform.position;
            var d = DomainHelpers.Flat(point - feet);
            // Target bearing relative to the body, in degrees. Targets within 0.1 units
            // horizontally count as straight ahead. For example, with yaw 0 a point due east gives
            // 90, which is 22.5 from both arm 1 and arm 2; the strict < keeps arm 1.
            float got = d.sqrMagnitude > 0.01f
                ? Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg - yaw : 0f;
            int best = 0;
            float score = float.MaxValue;
            for (int i = 0; i < Arms; i++)
            {
                // Arms still mid-strike are skipped; if all eight are busy, best stays 0.
                if (swings.Exists(x => x.Arm == i && !x.Landed)) continue;
                float gap = Mathf.Abs(Mathf.DeltaAngle(armAngle[i], got));
                if (gap < score) { score = gap; best = i; }
            }
            // Drops the chosen arm's previous swing, whether it is retracting or still unlanded
            // when every arm was busy.
            swings.RemoveAll(x => x.Arm == best);
            // Delay is at least 0.1 s so the wind-up and strike fractions in SwingTip never divide
            // by zero.
            swings.Add(new Swing { Arm = best, Point = point, Start = Time.time,
                Delay = Mathf.Max(0.1f, delay), Radius = radius, Sound = sound });
        }

        private void Finish()
        {
            // Idempotent: later calls from End, Update or OnDestroy return here.
            if (ending) return;
            ending = true;
            endT = 0f;
            // Exceptions while restoring are swallowed, so ShowName still runs. The object itself
            // is destroyed later by Update, after the shrink.
            try
            {
                PawnScaleFx.End(pawn);
                VoiceFx.End(pawn);
                if (pawn != null && pawn.isLocalPlayer)
                    ThirdPersonHold.Release(pawn, ViewKey);
                if (pawn != null)
                {
                    Vector3 c = pawn.transform.position + Vector3.up * 1.5f;
                    if (!Fx.GamePoof(c, 1.6f)) Fx.Poof(c);
                }
            }
            catch (Exception) { }
            ShowName();
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The pawn's death or loss ends the effect early; otherwise it runs 1.5 s past the
            // requested duration.
            if (!ending && (pawn == null || pawn.IsDead || Time.time >= until + 1.5f)) Finish();
            if (ending)
            {
                endT += Time.deltaTime;
                if (endT >= 0.3f) Destroy(gameObject);
                return;
            }
            // Reapplies the hide every 0.5 s, so a tag activated again elsewhere goes back off.
            if (Time.time >= nextName) { nextName = Time.time + 0.5f; HideName(); }
        }

        /// <summary>
        /// Runs after the pawn has moved this frame, so the beast tracks its latest position, yaw
        /// and scale.
        /// </summary>
        private void LateUpdate()
        {
            if (pawn == null) return;
            // Follows the pawn's world scale, which PawnScaleFx sets, clamped to 0.3–4.
            float s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 4f);
            var feet = pawn.transform.position;
            float want = pawn.transform.eulerAngles.y;
            yaw = Mathf.MoveTowardsAngle(yaw, want, 220f * Time.deltaTime);
            // grow rises 0→1 over 0.35 s, then falls 1→0 over the 0.3 s ending. The body only
            // shrinks to 30% of s, while tentacle offsets scale fully with grow.
            float grow = ending ? Mathf.Clamp01(1f - endT / 0.3f) : Mathf.Clamp01(t / 0.35f);
            float bob = Mathf.Sin(t * 2.2f) * 0.05f;
            rig.position = feet + Vector3.up * bob * s;
            rig.rotation = Quaternion.Euler(0f, yaw, 0f);
            rig.localScale = Vector3.one * s * Mathf.Lerp(0.3f, 1f, grow);
            if (bulb != null) bulb.localScale = Vector3.one * (1f + Mathf.Sin(t * 1.7f) * 0.03f);
            var facing = Quaternion.Euler(0f, yaw, 0f);
            for (int arm = 0; arm < Arms; arm++)
            {
                var line = arms[arm];
                if (line == null) continue;
                // World direction of this arm: the body facing composed with the arm's fixed
                // angle.
                Vector3 aim = facing * Quaternion.Euler(0f, armAngle[arm], 0f) * Vector3.forward;
                Vector3 side = Vector3.Cross(Vector3.up, aim);
                // Base sits 0.45 out and about 0.45 up from the feet, bobbing with the body.
                Vector3 root = feet + (aim * 0.45f + Vector3.up * (0.45f + bob)) * s * grow;
                float sway = Mathf.Sin(t * 1.6f + armPhase[arm]);
                // Resting tip sways 1.8–2.1 units out and ±0.25 sideways when s and grow are 1.
                Vector3 rest = feet + (aim * (1.95f + 0.15f * sway)
                    + side * 0.25f * Mathf.Sin(t * 1.1f + armPhase[arm])) * s * grow;
                Vector3 tip = rest;
                // Default arc height; SwingTip overrides it through ref during a strike.
                float lift = 0.85f;
                var swing = swings.Find(x => x.Arm == arm);
                if (swing != null) tip = SwingTip(swing, root, rest, s, ref lift, feet);
                // Curve control point sits 45% of the way to the tip. It is raised by lift plus
                // 0.4 times how far the tip is above the root in body-scale units, so raised tips
                // get a higher arc.
                Vector3 arc = Vector3.Lerp(root, tip, 0.45f)
                    + Vector3.up * (lift + 0.4f * Mathf.Max(0f, tip.y - root.y) / Mathf.Max(0.3f, s))
                    * s * grow;
                KillerBCurves.Bezier(line.Points, root, arc, tip, side,
                    0.30f * s * grow, t * 3f + armPhase[arm]);
                line.Lay(Vector3.down, s * Mathf.Max(0.05f, grow));
            }
            // Swings are dropped 0.9 s after their delay, just after SwingTip's 0.35 s hold and
            // 0.45 s retract finish.
            swings.RemoveAll(x => Time.time - x.Start > x.Delay + 0.9f);
        }

        /// <summary>
        /// Returns the tip position for a swing at its current age and sets the arc lift. The
        /// wind-up takes 62% of the delay and eases from rest to the raised pose. The strike takes
        /// the remaining 38%, accelerating quadratically onto the target. Then the tip holds and
        /// retracts. With a 1 s delay, the strike runs 0.62–1.0 s and is only a quarter of the way
        /// down at 0.81 s.
        /// </summary>
        private Vector3 SwingTip(Swing sw, Vector3 rootP, Vector3 rest, float s, ref float lift,
            Vector3 feet)
        {
            float age = Time.time - sw.Start;
            var side = DomainHelpers.Flat(sw.Point - feet);
            // The raised pose is 2.6 body units above the root, nudged toward the target by 35% of
            // its flat offset, so farther targets lean further.
            Vector3 raised = rootP + side * 0.35f + Vector3.up * 2.6f * s;
            if (age < sw.Delay * 0.62f)
            {
                float k = Mathf.SmoothStep(0f, 1f, age / (sw.Delay * 0.62f));
                lift = Mathf.Lerp(0.85f, 1.6f, k);
                return Vector3.Lerp(rest, raised, k);
            }
            if (age < sw.Delay)
            {
                float k = (age - sw.Delay * 0.62f) / (sw.Delay * 0.38f);
                k *= k;
                lift = Mathf.Lerp(1.6f, 0.5f, k);
                return Vector3.Lerp(raised, sw.Point, k);
            }
            // Land once, then rest at the ground point for a beat before retracting.
            if (!sw.Landed) { sw.Landed = true; Land(sw); }
            // The tip holds on the ground for 0.35 s, then eases back to rest over 0.45 s.
            if (age < sw.Delay + 0.35f) { lift = 0.5f; return sw.Point; }
            float back = Mathf.SmoothStep(0f, 1f, (age - sw.Delay - 0.35f) / 0.45f);
            lift = Mathf.Lerp(0.5f, 0.85f, back);
            return Vector3.Lerp(sw.Point, rest, back);
        }

        private void Land(Swing sw)
        {
            // Same burst the standalone fallback uses, fired on the first frame the swing's age
            // reaches its delay.
            KillerBSlamImpactFx.Burst(sw.Point, sw.Radius, sw.Sound);
        }

        /// <summary>
        /// Marks nameHidden only when it actually turns off an active tag. Errors reaching the view
        /// are swallowed.
        /// </summary>
        private void HideName()
        {
            try
            {
                TMPro.TMP_Text text = pawn != null && pawn.View != null
                    ? pawn.View.PlayerNameText : null;
                if (text != null && text.gameObject.activeSelf)
                {
                    text.gameObject.SetActive(false);
                    nameHidden = true;
                }
            }
            catch (Exception) { }
        }

        private void ShowName()
        {
            // The flag is cleared before the attempt, so a failed restore is not retried.
            if (!nameHidden) return;
            nameHidden = false;
            try
            {
                TMPro.TMP_Text text = pawn != null && pawn.View != null
                    ? pawn.View.PlayerNameText : null;
                if (text != null) text.gameObject.SetActive(true);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A replaced instance only removes its own entry; Begin has normally overwritten it
        /// already. A normal teardown restores state if Finish never ran, re-shows the name and
        /// removes the entry if it still points here.
        /// </summary>
        private void OnDestroy()
        {
            KillerBBeastFx current;
            if (replaced)
            {
                if (pawn != null && Active.TryGetValue(pawn, out current) && current == this)
                    Active.Remove(pawn);
                return;
            }
            if (!ending)
                try
                {
                    PawnScaleFx.End(pawn);
                    VoiceFx.End(pawn);
                    if (pawn != null && pawn.isLocalPlayer) ThirdPersonHold.Release(pawn, ViewKey);
                }
                catch (Exception) { }
            ShowName();
            if (pawn != null && Active.TryGetValue(pawn, out current) && current == this)
                Active.Remove(pawn);
        }
    }

    /// A slam impact at a given point after a delay: sound, shake, a ring of
    /// dust, flying debris and a short flash of light.
    internal class KillerBSlamImpactFx : MonoBehaviour
    {
        private Vector3 point;
        private float radius;
        private float delay;
        private EventReference sound;
        private float t;
        private bool done;

        public void Init(Vector3 point, float delay, float radius, EventReference sound)
        {
            this.point = point;
            // Negative delays burst on the first Update.
            this.delay = Mathf.Max(0f, delay);
            this.radius = radius;
            this.sound = sound;
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Bursts exactly once, then the object is destroyed 0.1 s after the delay.
            if (!done && t >= delay)
            {
                done = true;
                Burst(point, radius, sound);
            }
            if (t > delay + 0.1f) Destroy(gameObject);
        }

        /// <summary>
        /// Sound and shake always play. Dust, debris and light are only built when Fx.LineMaterial
        /// exists, and their object destroys itself after 1.6 s.
        /// </summary>
        public static void Burst(Vector3 point, float radius, EventReference sound)
        {
            Fx.PlaySound(sound, point);
            Fx.Shake(point, 14f, 0.3f);
            if (Fx.LineMaterial == null) return;
            var go = new GameObject("MOD_KillerBSlamDust");
            go.transform.position = point;
            var dust = Fx.NewParticles(go.transform, "dust", 140, 0.6f);
            for (int i = 0; i < 40; i++)
            {
                // Forty dust puffs 9 degrees apart, each jittered by up to 0.08 rad, are thrown
                // outward at 1.6–2.4 times the radius.
                float a = (float)i / 40f * Mathf.PI * 2f + UnityEngine.Random.Range(-0.08f, 0.08f);
                Vector3 d = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));
                Fx.Emit(dust, point + d * 0.4f + Vector3.up * 0.15f,
                    d * radius * UnityEngine.Random.Range(1.6f, 2.4f)
                    + Vector3.up * UnityEngine.Random.Range(0.3f, 1.2f),
                    UnityEngine.Random.Range(0.35f, 0.75f),
                    UnityEngine.Random.Range(0.45f, 0.75f),
                    new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.55f));
            }
            for (int i = 0; i < 18; i++)
            {
                Vector3 d = UnityEngine.Random.onUnitSphere;
                // Folding y to its absolute value and adding 0.6 keeps every debris chunk flying
                // upward.
                d.y = Mathf.Abs(d.y) + 0.6f;
                Fx.Emit(dust, point + Vector3.up * 0.2f, d * UnityEngine.Random.Range(3f, 7f),
                    UnityEngine.Random.Range(0.06f, 0.16f), UnityEngine.Random.Range(0.5f, 0.9f),
                    new Color(0.35f, 0.30f, 0.26f, 1f));
            }
            // Light range grows with the slam radius and fades over 0.25 s.
            var light = Fx.AddLight(go, new Color(0.95f, 0.75f, 0.85f), radius * 1.5f);
            light.intensity = 2.5f;
            go.AddComponent<FadeLight>().Init(light, 0.25f);
            Destroy(go, 1.6f);
        }
    }
}
