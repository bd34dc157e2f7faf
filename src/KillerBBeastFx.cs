/*
 * Draws a large creature around a pawn for a set time and moves its eight tentacles to strike
 * points on request. Begin is the entry point: it replaces any beast the pawn already has and
 * registers the new one in the static Active map. Slam and End look the beast up in that map; Slam
 * falls back to a standalone impact when there is no live beast. Each frame Update handles the
 * lifetime and the shrink-out, while LateUpdate follows the pawn and bends each arm, either at
 * rest or along its queued Swing. OnDestroy undoes the pawn effects and clears the map entry
 * unless a newer beast has taken over.
 */
using System;
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // K — a kakuja bloomed into a many-tentacled horror. a squid-like mantle rests on the
    // ground under a blotched head with a pair of eyes; eight tentacles sway around it and
    // swing up and down onto targets when it slams.
    internal class KillerBBeastFx : MonoBehaviour
    {
        private const string ViewKey = "killerb_beast";
        private const int Arms = 8;

        /// <summary>
        /// one beast per pawn. Begin overwrites the entry, and OnDestroy removes it only while the
        /// entry still points at that instance.
        /// </summary>
        private static readonly Dictionary<Pawn, KillerBBeastFx> Active = new Dictionary<Pawn, KillerBBeastFx>();

        /// <summary>
        /// one queued strike for one arm. Start and Delay drive the SwingTip timeline, and Landed
        /// makes sure the impact fires once.
        /// </summary>
        private class Swing
        {
            public int Arm;
            public Vector3 Point;
            public float Start;
            public float Delay;
            public float Radius;
            public bool Landed;
            public FMODUnity.EventReference Sound;
        }

        private readonly KillerBTentacle[] arms = new KillerBTentacle[Arms];
        private readonly float[] armAngle = new float[Arms];
        private readonly float[] armPhase = new float[Arms];
        private readonly List<Swing> swings = new List<Swing>();

        private Pawn pawn;
        private float until;
        private float t;
        private bool ending;
        private float endT;
        private Transform rig;
        private Transform limbs;
        private Transform bulb;
        private float yaw;
        private float nextName;
        private bool nameHidden;
        private bool replaced;

        public static void Begin(Pawn pawn, float duration, float size, FMODUnity.EventReference sound)
        {
            KillerBBeastFx prev;
            if (Active.TryGetValue(pawn, out prev) && prev != null)
            {
                // marking prev as replaced makes its OnDestroy skip undoing the scale, voice and
                // view. The new beast applies them again just below.
                prev.replaced = true;
                Destroy(prev.gameObject);
            }
            // a duration of 0 becomes 1 s and 1000 becomes 600 s.
            duration = Mathf.Clamp(duration, 1f, 600f);
            GameObject go = new GameObject("MOD_KillerBBeast");
            KillerBBeastFx fx = go.AddComponent<KillerBBeastFx>();
            fx.Init(pawn, duration);
            // the old beast may already have hidden the name. In that case the new one's HideName
            // finds it inactive and would not record it, so the flag is carried over and ShowName
            // can still bring the name back.
            if (prev != null && prev.replaced)
                fx.nameHidden |= prev.nameHidden;
            Active[pawn] = fx;
            PawnScaleFx.Apply(pawn, size, duration);
            VoiceFx.Apply(pawn, -0.9f, 0.25f, duration);
            if (pawn.isLocalPlayer)
                ThirdPersonHold.Hold(pawn, ViewKey, duration);
            Vector3 at = pawn.transform.position + Vector3.up * 1.5f * size;
            // if GamePoof returns false, the other poof call is used instead.
            if (!Fx.GamePoof(at, 1.4f * size))
                Fx.Poof(at, default(FMODUnity.EventReference));
            Fx.PlaySound(sound, at);
            Fx.Shake(pawn.transform.position, 16f, 0.35f);
        }

        public static void End(Pawn pawn)
        {
            KillerBBeastFx fx;
            if (pawn != null && Active.TryGetValue(pawn, out fx) && fx != null)
                fx.Finish();
        }

        public static void Slam(Pawn pawn, Vector3 point, float delay, float radius, FMODUnity.EventReference sound)
        {
            KillerBBeastFx fx;
            // a beast that is ending can't take new swings, so strikes that arrive during the 0.3
            // s shrink go to the standalone impact.
            if (pawn != null && Active.TryGetValue(pawn, out fx) && fx != null && !fx.ending)
            {
                fx.AddSwing(point, delay, radius, sound);
                return;
            }
            GameObject go = new GameObject("MOD_KillerBSlam");
            KillerBSlamImpactFx imp = go.AddComponent<KillerBSlamImpactFx>();
            imp.Init(point, delay, radius, sound);
        }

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
                // arm angles are offset by half a step so none points straight ahead. Arm 0 sits
                // at 22.5°, arm 1 at 67.5°, and arm 7 at 337.5°.
                armAngle[i] = (i + 0.5f) * 360f / Arms;
                armPhase[i] = UnityEngine.Random.Range(0f, 6.3f);
                // arms go under limbs, not under rig, because LateUpdate places them in world
                // space rather than scaling them with the body.
                arms[i] = new KillerBTentacle(limbs, 12, 0.3f, 0.2f, true);
            }
            HideName();
            // called directly so the beast is posed on the frame it is made. With t at 0, grow is
            // 0 and the rig starts at 0.3 of its size.
            LateUpdate();
        }

        private void Build()
        {
            Material skin = KillerBLook.Skin;
            Material dark = KillerBLook.DarkSkin;

            Fx.Part(rig, PrimitiveType.Sphere, new Vector3(0f, 0.62f, 0f), new Vector3(1.25f, 0.9f, 1.2f), Vector3.zero, skin);
            Fx.Part(rig, PrimitiveType.Sphere, new Vector3(0f, 0.45f, 0.06f), new Vector3(1.02f, 0.5f, 0.98f), Vector3.zero, KillerBLook.Belly);

            // the head-bag and its dark blotches
            bulb = new GameObject("head").transform;
            bulb.SetParent(rig, false);
            bulb.localPosition = new Vector3(0f, 1.32f, -0.14f);
            bulb.localRotation = Quaternion.Euler(-12f, 0f, 0f);
            Fx.Part(bulb, PrimitiveType.Sphere, Vector3.zero, new Vector3(1.45f, 1.75f, 1.4f), Vector3.zero, skin);
            // the fixed seed puts the seven blotches in the same places on every beast.
            System.Random rnd = new System.Random(808);
            for (int i = 0; i < 7; i++)
            {
                // angles cover 1.4π of the circle starting at 0.8π. Heights range from -0.4 to 0.7
                // before the 0.8 scale.
                float a = (float)rnd.NextDouble() * Mathf.PI * 1.4f + Mathf.PI * 0.8f;
                float up = (float)rnd.NextDouble() * 1.1f - 0.4f;
                Vector3 p = new Vector3(Mathf.Sin(a) * 0.66f, up * 0.8f, Mathf.Cos(a) * 0.64f);
                float sz = 0.2f + (float)rnd.NextDouble() * 0.2f;
                Fx.Part(bulb, PrimitiveType.Sphere, p, new Vector3(sz, sz * 0.8f, sz * 0.5f), new Vector3(0f, a * Mathf.Rad2Deg, 0f), dark);
            }

            // eyes, pupils and brows sit on the body rather than the pulsing head
            for (int i = -1; i <= 1; i += 2)
            {
                Fx.Part(rig, PrimitiveType.Sphere, new Vector3(i * 0.34f, 1.06f, 0.5f), new Vector3(0.36f, 0.32f, 0.28f), Vector3.zero, KillerBLook.EyeWhite);
                Fx.Part(rig, PrimitiveType.Sphere, new Vector3(i * 0.35f, 1.06f, 0.63f), new Vector3(0.22f, 0.07f, 0.06f), Vector3.zero, KillerBLook.Pupil);
                Fx.Part(rig, PrimitiveType.Sphere, new Vector3(i * 0.33f, 1.23f, 0.46f), new Vector3(0.44f, 0.13f, 0.26f), new Vector3(0f, 0f, i * -12f), dark);
            }
        }

        private void AddSwing(Vector3 point, float delay, float radius, FMODUnity.EventReference sound)
        {
            Vector3 feet = pawn != null ? pawn.transform.position : transform.position;
            Vector3 flat = DomainHelpers.Flat(point - feet);
            // the target bearing is measured against the beast's own yaw, so it can be compared
            // with the local arm angles. A target closer than 0.1 m horizontally counts as
            // straight ahead.
            float want = flat.sqrMagnitude > 0.01f ? Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg - yaw : 0f;
            int best = 0;
            float bestGap = float.MaxValue;
            for (int i = 0; i < Arms; i++)
            {
                // a hand already committed to a strike can't go again$a second target takes
                // the next one round rather than the thing already falling being re-aimed
                if (swings.Exists(delegate (Swing sw) { return sw.Arm == i && !sw.Landed; }))
                    continue;
                // DeltaAngle wraps the difference, so a bearing of 350° is 12.5° from arm 7.
                // Straight ahead ties arms 0 and 7 at 22.5°, and the strict < keeps arm 0.
                float gap = Mathf.Abs(Mathf.DeltaAngle(armAngle[i], want));
                if (gap < bestGap) { bestGap = gap; best = i; }
            }
            // a new strike on the same hand supersedes the one it's doing
            swings.RemoveAll(delegate (Swing sw) { return sw.Arm == best; });
            swings.Add(new Swing
            {
                Arm = best,
                Point = point,
                Start = Time.time,
                Delay = Mathf.Max(0.1f, delay),
                Radius = radius,
                Sound = sound
            });
        }

        private void Finish()
        {
            // guards against running twice, since Update and End can both call it.
            if (ending)
                return;
            ending = true;
            endT = 0f;
            try
            {
                PawnScaleFx.End(pawn);
                VoiceFx.End(pawn);
                if (pawn != null && pawn.isLocalPlayer)
                    ThirdPersonHold.Release(pawn, ViewKey);
                if (pawn != null)
                {
                    Vector3 at = pawn.transform.position + Vector3.up * 1.5f;
                    if (!Fx.GamePoof(at, 1.6f))
                        Fx.Poof(at, default(FMODUnity.EventReference));
                }
            }
            catch (Exception) { }
            ShowName();
        }

        private void Update()
        {
            t += Time.deltaTime;
            // the beast ends once the pawn is gone, dies, or is 1.5 s past its duration.
            if (!ending && (pawn == null || pawn.IsDead || Time.time >= until + 1.5f))
                Finish();
            if (ending)
            {
                endT += Time.deltaTime;
                // 0.3 s matches the shrink in LateUpdate, so the beast is at zero grow when it is
                // destroyed.
                if (endT >= 0.3f)
                    Destroy(gameObject);
                return;
            }
            // the name is checked again every 0.5 s, so a name that has been shown again is hidden
            // again.
            if (Time.time >= nextName)
            {
                nextName = Time.time + 0.5f;
                HideName();
            }
        }

        private void LateUpdate()
        {
            if (pawn == null)
                return;
            // the pawn's scale drives everything, held between 0.3 and 4.
            float s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 4f);
            Vector3 feet = pawn.transform.position;
            float pawnYaw = pawn.transform.eulerAngles.y;
            // turn with the body rather than snapping$a shrink or a dash otherwise spins
            // this thing instantly, and it's the one thing you watch
            yaw = Mathf.MoveTowardsAngle(yaw, pawnYaw, 220f * Time.deltaTime);

            // grows in and out rather than popping$the size change is the whole trick here
            float grow = ending ? Mathf.Clamp01(1f - endT / 0.3f) : Mathf.Clamp01(t / 0.35f);
            // a bob of ±5 cm, also added to the arm roots so they stay attached to the body.
            float bob = Mathf.Sin(t * 2.2f) * 0.05f;

            rig.position = feet + Vector3.up * bob * s;
            rig.rotation = Quaternion.Euler(0f, yaw, 0f);
            // at t = 0.175 s grow is 0.5, so the rig is at 0.65·s.
            rig.localScale = Vector3.one * s * Mathf.Lerp(0.3f, 1f, grow);
            if (bulb != null)
                bulb.localScale = Vector3.one * (1f + Mathf.Sin(t * 1.7f) * 0.03f);

            Quaternion yawQ = Quaternion.Euler(0f, yaw, 0f);
            for (int i = 0; i < Arms; i++)
            {
                KillerBTentacle arm = arms[i];
                if (arm == null)
                    continue;
                Vector3 dir = yawQ * Quaternion.Euler(0f, armAngle[i], 0f) * Vector3.forward;
                Vector3 side = Vector3.Cross(Vector3.up, dir);
                // roots sit 0.45 out from the centre and 0.45 up. They collapse to the feet as
                // grow goes to 0.
                Vector3 root = feet + (dir * 0.45f + Vector3.up * (0.45f + bob)) * s * grow;
                float move = Mathf.Sin(t * 1.6f + armPhase[i]);
                // the resting tip lies 1.8 to 2.1 out and sways up to 0.25 sideways. Each arm's
                // phase keeps the eight arms out of step.
                Vector3 rest = feet + (dir * (1.95f + 0.15f * move)
                    + side * 0.25f * Mathf.Sin(t * 1.1f + armPhase[i])) * s * grow;

                Vector3 tip = rest;
                float lift = 0.85f;
                // there is at most one swing per arm, because AddSwing removes any earlier swing
                // on the chosen arm.
                Swing sw = swings.Find(delegate (Swing x) { return x.Arm == i; });
                if (sw != null)
                    tip = SwingTip(sw, root, rest, s, ref lift, feet);

                // the control point sits 45% of the way to the tip and rises further when the tip
                // is above the root. This is how a raised arm arches over rather than folding.
                Vector3 apex = Vector3.Lerp(root, tip, 0.45f)
                    + Vector3.up * (lift + 0.4f * Mathf.Max(0f, tip.y - root.y) / Mathf.Max(0.3f, s)) * s * grow;
                KillerBCurves.Bezier(arm.Points, root, apex, tip, side, 0.3f * s * grow, t * 3f + armPhase[i]);
                // the scale argument never drops below 0.05·s, even once grow reaches 0.
                arm.Lay(Vector3.down, s * Mathf.Max(0.05f, grow));
            }
            // a swing lasts Delay + 0.8 s in SwingTip. Removing it after Delay + 0.9 s leaves a
            // frame or so of margin, so the arm finishes its return first.
            swings.RemoveAll(delegate (Swing x) { return Time.time - x.Start > x.Delay + 0.9f; });
        }

        // up high and back, down onto the point, held a beat, then back to wherever
        // the arm was
        private Vector3 SwingTip(Swing sw, Vector3 rootP, Vector3 rest, float s, ref float lift, Vector3 feet)
        {
            // with Delay = 1 s, the tip rises until 0.62 s and falls until 1.0 s. It lands at 1.0
            // s, holds until 1.35 s, and is back at rest by 1.8 s.
            float el = Time.time - sw.Start;
            Vector3 sideways = DomainHelpers.Flat(sw.Point - feet);
            // the wind-up point is 2.6·s above the root, leaning 35% toward the target.
            Vector3 reach = rootP + sideways * 0.35f + Vector3.up * 2.6f * s;
            if (el < sw.Delay * 0.62f)
            {
                float k = Mathf.SmoothStep(0f, 1f, el / (sw.Delay * 0.62f));
                lift = Mathf.Lerp(0.85f, 1.6f, k);
                return Vector3.Lerp(rest, reach, k);
            }
            if (el < sw.Delay)
            {
                float k = (el - sw.Delay * 0.62f) / (sw.Delay * 0.38f);
                // squaring k makes the fall speed up, like a drop, instead of easing in.
                k = k * k;
                lift = Mathf.Lerp(1.6f, 0.5f, k);
                return Vector3.Lerp(reach, sw.Point, k);
            }
            // the landing fires on the first frame after Delay. It is driven from LateUpdate, so
            // the burst waits for that frame.
            if (!sw.Landed)
            {
                sw.Landed = true;
                Land(sw);
            }
            if (el < sw.Delay + 0.35f)
            {
                lift = 0.5f;
                return sw.Point;
            }
            float back = Mathf.SmoothStep(0f, 1f, (el - sw.Delay - 0.35f) / 0.45f);
            lift = Mathf.Lerp(0.5f, 0.85f, back);
            return Vector3.Lerp(sw.Point, rest, back);
        }

        private void Land(Swing sw)
        {
            KillerBSlamImpactFx.Burst(sw.Point, sw.Radius, sw.Sound);
        }

        private void HideName()
        {
            try
            {
                TMP_Text txt = pawn != null && pawn.View != null ? pawn.View.PlayerNameText : null;
                // the flag is set only when this call actually turned the name off, so ShowName
                // restores only what this beast hid.
                if (txt != null && txt.gameObject.activeSelf)
                {
                    txt.gameObject.SetActive(false);
                    nameHidden = true;
                }
            }
            catch (Exception) { }
        }

        private void ShowName()
        {
            if (!nameHidden)
                return;
            nameHidden = false;
            try
            {
                TMP_Text txt = pawn != null && pawn.View != null ? pawn.View.PlayerNameText : null;
                if (txt != null)
                    txt.gameObject.SetActive(true);
            }
            catch (Exception) { }
        }

        private void OnDestroy()
        {
            // a replaced beast leaves the pawn's effects and name alone because the new beast now
            // owns them. The map entry already points at the new one.
            if (replaced)
            {
                KillerBBeastFx cur;
                if (pawn != null && Active.TryGetValue(pawn, out cur) && cur == this)
                    Active.Remove(pawn);
                return;
            }
            // destroyed without Finish (for example along with its scene), so the pawn effects are
            // undone here instead.
            if (!ending)
            {
                try
                {
                    PawnScaleFx.End(pawn);
                    VoiceFx.End(pawn);
                    if (pawn != null && pawn.isLocalPlayer)
                        ThirdPersonHold.Release(pawn, ViewKey);
                }
                catch (Exception) { }
            }
            ShowName();
            KillerBBeastFx active;
            if (pawn != null && Active.TryGetValue(pawn, out active) && active == this)
                Active.Remove(pawn);
        }
    }

    /// <summary>
    /// a strike point with no beast attached: it waits for the delay, bursts once, then removes
    /// itself 0.1 s later.
    /// </summary>
    internal class KillerBSlamImpactFx : MonoBehaviour
    {
        private Vector3 point;
        private float radius;
        private float delay;
        private FMODUnity.EventReference sound;
        private float t;
        private bool done;

        public void Init(Vector3 point, float delay, float radius, FMODUnity.EventReference sound)
        {
            this.point = point;
            // a negative delay counts as 0, which bursts on the first Update.
            this.delay = Mathf.Max(0f, delay);
            this.radius = radius;
            this.sound = sound;
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (!done && t >= delay)
            {
                done = true;
                Burst(point, radius, sound);
            }
            if (t > delay + 0.1f)
                Destroy(gameObject);
        }

        public static void Burst(Vector3 point, float radius, FMODUnity.EventReference sound)
        {
            Fx.PlaySound(sound, point);
            Fx.Shake(point, 14f, 0.3f);
            // the sound and shake always play. The dust and light are skipped when LineMaterial is
            // null.
            if (Fx.LineMaterial == null)
                return;
            GameObject go = new GameObject("MOD_KillerBSlamDust");
            go.transform.position = point;
            ParticleSystem ps = Fx.NewParticles(go.transform, "dust", 140, 0.6f);
            for (int i = 0; i < 40; i++)
            {
                // 40 dust puffs spaced evenly around a ring, each jittered by ±0.08 rad. Their
                // outward speed is 1.6 to 2.4 times the radius, so a wider slam throws dust
                // farther.
                float a = i / 40f * Mathf.PI * 2f + UnityEngine.Random.Range(-0.08f, 0.08f);
                Vector3 d = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));
                Fx.Emit(ps, point + d * 0.4f + Vector3.up * 0.15f,
                    d * radius * UnityEngine.Random.Range(1.6f, 2.4f) + Vector3.up * UnityEngine.Random.Range(0.3f, 1.2f),
                    UnityEngine.Random.Range(0.35f, 0.75f), UnityEngine.Random.Range(0.45f, 0.75f),
                    new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.55f));
            }
            for (int i = 0; i < 18; i++)
            {
                Vector3 d = UnityEngine.Random.onUnitSphere;
                // taking the absolute value and adding 0.6 makes every chunk fly upward, with a
                // vertical component of at least 0.6 before the speed is applied.
                d.y = Mathf.Abs(d.y) + 0.6f;
                Fx.Emit(ps, point + Vector3.up * 0.2f,
                    d * UnityEngine.Random.Range(3f, 7f), UnityEngine.Random.Range(0.06f, 0.16f),
                    UnityEngine.Random.Range(0.5f, 0.9f), new Color(0.35f, 0.3f, 0.26f, 1f));
            }
            Light glow = Fx.AddLight(go, new Color(0.95f, 0.75f, 0.85f), radius * 1.5f);
            glow.intensity = 2.5f;
            go.AddComponent<FadeLight>().Init(glow, 0.25f);
            // 1.6 s leaves the particles, which live up to 0.9 s, and the 0.25 s light fade time
            // to finish.
            Destroy(go, 1.6f);
        }
    }
}
