/*
 * Gives each pawn, keyed by its netId, a water sword effect that gathers water, forms at the hand,
 * follows it, sweeps on demand and bursts apart. Begin creates the effect object and registers it,
 * replacing any earlier one for the same pawn. Swing only stores swing state, which Update and
 * Pose read each frame. Until formTime passes, Update runs Gather and then Form. After that it
 * runs Pose, which picks an idle or swing target, eases the grip and rotation toward it and calls
 * Place. End, a dead or missing pawn, or the lifetime cap calls Finish, and Update destroys the
 * object 1.3 s later. The start or end of a round destroys every effect at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // A water sword summoned beside its wielder. Water gathers first, then the sword forms at the hand
    // and follows it. A swing sweeps once along the given yaw, splashing where it hit and drawing the
    // healed amount back as particles. At the end it breaks apart into water.
    internal class KisameSwordFx : MonoBehaviour
    {
        /// <summary>
        /// Below is the hilt's drop below the grip origin and also the longest life of a gathering
        /// particle. Blade is the blade's top in local units. SwingTime is the sweep length in
        /// seconds and also scales the swoosh width.
        /// </summary>
        const float Below = 0.32f, Blade = 1.25f, SwingTime = 0.3f;

        /// <summary>
        /// Holds at most one effect per netId. OnDestroy removes an entry only while it still
        /// points at the dying instance.
        /// </summary>
        static readonly Dictionary<uint, KisameSwordFx> Active = new Dictionary<uint, KisameSwordFx>();
        /// <summary>
        /// The round event handlers are hooked once, on the first Begin, and are shared by all
        /// instances.
        /// </summary>
        static bool listening;
        Quaternion rot = Quaternion.identity;
        /// <summary>
        /// Reused every swing frame as the swoosh line's 16 points, which matches positionCount set
        /// in Build.
        /// </summary>
        readonly Vector3[] arc = new Vector3[16];

        YAPYAP.Pawn pawn;
        uint id;
        /// <summary>
        /// t counts seconds since creation and is compared against formTime and the lifetime cap.
        /// </summary>
        float duration, formTime, t;
        bool formed, ending;
        /// <summary>
        /// formedAt is the value of t at Form; Place scales the sword in from it.
        /// </summary>
        float endT, formedAt;
        Transform sword;
        Vector3 grip;
        /// <summary>
        /// When false, Pose snaps to its target instead of easing.
        /// </summary>
        bool posed;
        bool swinging;
        float swingT, swingYaw, swingReach;
        /// <summary>
        /// swingImpact makes the halfway impact and drain fire only once per swing.
        /// </summary>
        bool swingHit, swingImpact;
        int swingHealed;
        Vector3 drainFrom;
        FMODUnity.EventReference impact;
        LineRenderer swoosh;
        float swooshFade;
        ParticleSystem drops, drain;

        /// <summary>
        /// Clamps duration to at least 0.5 s and formTime to at least 0.1 s, so a formTime of 0
        /// becomes 0.1. Build must run after the fields are set.
        /// </summary>
        public static void Begin(YAPYAP.Pawn pawn, float duration, float formTime, FMODUnity.EventReference sound)
        {
            if (!listening)
            {
                listening = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            uint id = pawn.netId;
            KisameSwordFx old;
            // Destroy is deferred, so the old instance's OnDestroy runs after Active[id] already
            // holds the new effect and leaves it in place.
            if (Active.TryGetValue(id, out old) && old != null) Object.Destroy(old.gameObject);
            var fx = new GameObject("MOD_KisameSword").AddComponent<KisameSwordFx>();
            fx.pawn = pawn;
            fx.id = id;
            fx.duration = Mathf.Max(0.5f, duration);
            fx.formTime = Mathf.Max(0.1f, formTime);
            Active[id] = fx;
            fx.Build();
            Fx.PlaySound(sound, pawn.transform.position);
        }

        /// <summary>
        /// Does nothing if the pawn has no live effect or its effect is ending. Swinging before
        /// formTime forms the sword at once and skips the rest of gathering. A new swing restarts
        /// any swing in progress, and reach is raised to at least 1.
        /// </summary>
        public static void Swing(YAPYAP.Pawn pawn, Vector3 drainFrom, float yaw, float reach, bool hit, int healed, FMODUnity.EventReference impact)
        {
            KisameSwordFx fx = For(pawn);
            if (fx == null) return;
            fx.EnsureFormed();
            fx.swinging = true;
            fx.swingT = 0f;
            fx.swingYaw = yaw;
            fx.swingReach = Mathf.Max(1f, reach);
            fx.swingHit = hit;
            fx.swingImpact = false;
            fx.swingHealed = healed;
            fx.drainFrom = drainFrom;
            fx.impact = impact;
        }

        /// <summary>
        /// Calling this again on an ending effect has no further result, because Finish returns
        /// early.
        /// </summary>
        public static void End(uint id, Vector3 at)
        {
            KisameSwordFx fx;
            if (Active.TryGetValue(id, out fx) && fx != null) fx.Finish();
        }

        static KisameSwordFx For(YAPYAP.Pawn pawn)
        {
            KisameSwordFx fx;
            // Returns null for a null pawn, an unknown id, a destroyed entry or an effect that is
            // already ending.
            if (pawn == null || !Active.TryGetValue(pawn.netId, out fx) || fx == null || fx.ending) return null;
            return fx;
        }

        static void EndAll()
        {
            // Walks a copy of the values. The registry is cleared right away, so the later
            // OnDestroy calls find nothing to remove.
            foreach (var fx in new List<KisameSwordFx>(Active.Values))
            {
                if (fx != null) Object.Destroy(fx.gameObject);
            }
            Active.Clear();
        }

        float Size
        {
            // World Y scale clamped to 0.3–3, so a scale of 5 gives 3, and 1 once the pawn is
            // gone. All offsets and sizes multiply by it.
            get { return pawn != null ? Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 3f) : 1f; }
        }

        /// <summary>
        /// The sword stays hidden until Form. The swoosh widens from 0.15 to 1 along its length and
        /// starts invisible with alpha 0 and width 0. The particle systems are children, so they
        /// die with the object.
        /// </summary>
        void Build()
        {
            transform.position = Vector3.zero;
            sword = new GameObject("sword").transform;
            sword.SetParent(transform, false);
            BuildSword(sword);
            sword.gameObject.SetActive(false);

            swoosh = Fx.NewLine(transform, "swoosh");
            swoosh.sharedMaterial = Fx.SoftLine;
            swoosh.positionCount = arc.Length;
            swoosh.widthCurve = AnimationCurve.Linear(0f, 0.15f, 1f, 1f);
            Fx.SetLine(swoosh, Fx.DagonWater, 0f, 0f);

            drops = Fx.DagonDroplets(transform, 500);
            drain = Fx.NewParticles(transform, "drain", 200, 0f);
        }

        // Three wrappings at the hilt, then the blade with scales, a tilted tip plate and a row of teeth.
        static void BuildSword(Transform root)
        {
            var grip = KisameLook.Solid(KisameLook.Grip, 0f);
            var wrap = KisameLook.Solid(KisameLook.GripWrap, 0.02f);
            var core = KisameLook.Solid(KisameLook.BladeCore, 0.04f);
            var scaleA = KisameLook.Solid(KisameLook.Scale, 0.05f);
            var scaleB = KisameLook.Solid(KisameLook.ScaleLight, 0.06f);
            var tooth = KisameLook.Solid(KisameLook.Tooth, 0.12f);

            Fx.Bone(root, new Vector3(0f, -Below, 0f), new Vector3(0f, 0.02f, 0f), 0.06f, grip);
            for (int i = 0; i < 3; i++)
            {
                float y = -0.26f + i * 0.1f;
                Fx.Bone(root, new Vector3(0f, y, 0f), new Vector3(0f, y + 0.035f, 0f), 0.072f, wrap);
            }
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, -Below - 0.03f, 0f), new Vector3(0.09f, 0.08f, 0.09f), Vector3.zero, core);

            Fx.Part(root, PrimitiveType.Cube, new Vector3(0f, 0.04f, 0f), new Vector3(0.36f, 0.06f, 0.1f), Vector3.zero, scaleA);

            // 0.07 + 1.07 + 0.03 = 1.17, centred at 0.08 + 0.585, so the blade spans 0.08 to 1.25,
            // ending exactly at Blade.
            float bladeLen = 0.07f + (Blade - 0.18f) + 0.03f;
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0f, 0.08f + bladeLen * 0.5f, 0f), new Vector3(0.28f, bladeLen, 0.05f), Vector3.zero, core);
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0f, Blade - 0.02f, 0f), new Vector3(0.2f, 0.2f, 0.048f), new Vector3(0f, 0f, 45f), core);

            const int plates = 8;
            for (int i = 0; i < plates; i++)
            {
                // Rows of scales run from y 0.16 to 0.16 + 0.99 = 1.15.
                float y = 0.16f + i * (bladeLen - 0.18f) / (plates - 1f);
                float offs = i % 2 == 0 ? 0f : 0.04f;
                for (int c = -1; c <= 1; c++)
                {
                    float x = c * 0.08f + offs;
                    // On odd rows the 0.04 offset puts c = 1 at x 0.12, so it is skipped. Even
                    // rows get three scales at -0.08, 0 and 0.08, odd rows two at -0.04 and 0.04.
                    if (Mathf.Abs(x) > 0.11f) continue;
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // C# remainder keeps the sign, so i 0 with c -1 gives -1 and picks scaleB;
                        // the colours still alternate.
                        Material mat = (i + c) % 2 == 0 ? scaleA : scaleB;
                        Fx.Part(root, PrimitiveType.Sphere, new Vector3(x, y, side * 0.03f), new Vector3(0.1f, 0.08f, 0.03f - 0.002f), new Vector3(side * -18f, 0f, 0f), mat);
                    }
                }
            }

            int teeth = 10;
            for (int i = 0; i < teeth; i++)
            {
                // Ten teeth run from y 0.14 to 1.11 along the x = 0.14 edge, which is the blade's
                // half width.
                float y = 0.14f + i * (bladeLen - 0.2f) / (teeth - 1f);
                float x = 0.14f;
                Fx.Part(root, PrimitiveType.Cube, new Vector3(x, y, 0f), new Vector3(0.045f, 0.045f, 0.03f), new Vector3(0f, 0f, 45f), tooth);
            }
        }

        // The sword's place when idle, in world space: at the wielder's hand, or beside the body when
        // the hand is unknown, tilted differently in the first and the third person.
        void IdlePose(out Vector3 g, out Quaternion r)
        {
            float s = Size;
            Vector3 fwd = Bones.Facing(pawn);
            Vector3 f = DomainHelpers.Flat(fwd);
            // Falls back from the facing to the body's forward and then to world forward, so the
            // normalize and cross product never see a zero vector.
            if (f.sqrMagnitude < 0.0001f) f = DomainHelpers.Flat(pawn.transform.forward);
            if (f.sqrMagnitude < 0.0001f) f = Vector3.forward;
            f.Normalize();
            Vector3 side = Vector3.Cross(Vector3.up, f).normalized;

            g = Bones.Hand(pawn, true);
            // A zero hand position counts as unknown, and the grip goes 1 up, 0.3 to the side and
            // 0.2 forward, scaled by size.
            if (g == Vector3.zero) g = pawn.transform.position + (Vector3.up * 1f - side * 0.3f + f * 0.2f) * s;

            Vector3 axis = Bones.InFirstPerson(pawn)
                ? (fwd * 0.7f + Vector3.up * 0.65f - side * 0.3f).normalized
                : (Vector3.up * 0.85f - f * 0.35f - side * 0.15f).normalized;
            // The blade is built along local up, so it points along axis while local forward faces
            // sideways.
            r = Quaternion.LookRotation(side, axis);
        }

        Vector3 Chest()
        {
            float s = Size;
            Vector3 f = DomainHelpers.Flat(Bones.Facing(pawn));
            if (f.sqrMagnitude < 0.0001f) f = Vector3.forward;
            // Sits 1.1 above the pawn's origin and 0.25 ahead, both scaled by size.
            return pawn.transform.position + Vector3.up * 1.1f * s + f.normalized * 0.25f * s;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            if (ending)
            {
                endT += dt;
                // The splash particles live at most 0.8 s, so they finish before the object and
                // its systems are destroyed.
                if (endT > 1.3f) Object.Destroy(gameObject);
                return;
            }
            // Lifetime cap: formTime 1 and duration 5 end the effect at t = 8 even if End never
            // arrives.
            if (pawn == null || pawn.IsDead || t > formTime + duration + 2f) { Finish(); return; }

            if (!formed)
            {
                Gather(dt);
                if (t >= formTime) Form();
                return;
            }
            if (swinging) swingT += dt;
            Pose(dt);
        }

        // Water gathering in midair and running in to the grip before the sword appears.
        void Gather(float dt)
        {
            IdlePose(out Vector3 g, out _);
            float s = Size;
            // About 90 particles per second plus a random extra one. At 60 fps, round(1.5) = 2,
            // plus 0 or 1.
            int count = Mathf.RoundToInt(dt * 90f) + (Random.value < 0.5f ? 1 : 0);
            for (int i = 0; i < count; i++)
            {
                Vector3 from = g + Random.onUnitSphere * Random.Range(0.5f, 1f) * s;
                float life = Random.Range(0.18f, Below);
                Color c = Random.value < 0.6f ? Fx.DagonWater : Fx.DagonFoam;
                c.a = 0.85f;
                // Velocity is distance over life, so each particle reaches the grip as it expires.
                Fx.Emit(drain, from, (g - from) / life, Random.Range(0.04f, 0.08f) * s, life, c);
            }
        }

        void EnsureFormed()
        {
            if (!formed && pawn != null) Form();
        }

        /// <summary>
        /// Snaps the pose instead of easing from the origin, and starts the 0.15 s scale-in through
        /// formedAt.
        /// </summary>
        void Form()
        {
            formed = true;
            formedAt = t;
            IdlePose(out Vector3 g, out Quaternion r);
            grip = g;
            rot = r;
            posed = true;
            sword.gameObject.SetActive(true);
            Fx.DagonSplash(drops, g, 0.5f * Size, Vector3.up);
            Place();
        }

        void Pose(float dt)
        {
            float s = Size;
            IdlePose(out Vector3 target, out Quaternion orient);
            bool chop = false;
            if (swinging)
            {
                if (swingT <= SwingTime)
                {
                    // One sweep at chest height around the given yaw. The arc is traced only while
                    // the swing plays, so the line fades a moment after.
                    float p = Mathf.SmoothStep(0f, 1f, swingT / SwingTime);
                    // The angle eases from swingYaw + 80° to swingYaw − 80° over SwingTime.
                    float a = swingYaw + Mathf.Lerp(80f, -80f, p);
                    target = Chest();
                    Vector3 dir = Quaternion.Euler(4f, a, 0f) * Vector3.forward;
                    // Points the blade along dir, tilted 4° downward.
                    orient = Quaternion.LookRotation(Vector3.up, dir);
                    chop = true;

                    for (int i = 0; i < arc.Length; i++)
                    {
                        // Spans from the start angle to the current one, so the line covers only
                        // the part already swept and its last point is the current tip.
                        float x = swingYaw + Mathf.Lerp(80f, -80f, p * i / (arc.Length - 1f));
                        arc[i] = target + Quaternion.Euler(4f, x, 0f) * Vector3.forward * swingReach;
                    }
                    swoosh.SetPositions(arc);
                    swooshFade = 1f;

                    // Water flung off where the blade cuts through.
                    if (Random.value < 0.9f)
                    {
                        Vector3 tip = arc[arc.Length - 1];
                        Color c = Random.value < 0.5f ? Fx.DagonWater : Fx.DagonFoam;
                        c.a = 0.85f;
                        Vector3 d = (tip - target).normalized;
                        Fx.Emit(drops, tip, d * Random.Range(1f, 2.5f) + Vector3.up * 0.8f, Random.Range(0.04f, 0.09f), Random.Range(0.3f, 0.6f), c);
                    }

                    if (!swingImpact && p >= 0.5f)
                    {
                        swingImpact = true;
                        if (swingHit)
                        {
                            Fx.PlayQuiet(impact, drainFrom, 0.8f);
                            Fx.Shake(drainFrom, 6f, 0.15f);
                            Fx.DagonSplash(drops, drainFrom, 0.6f, (drainFrom - target).normalized);
                        }
                        // The drain plays whenever healed is above zero, whether or not the swing
                        // hit.
                        if (swingHealed > 0) Drain(target);
                    }
                }
                else swinging = false;
            }

            if (chop || !posed)
            {
                grip = target;
                rot = orient;
                posed = true;
            }
            else
            {
                // Frame-rate-independent easing. At 60 fps k ≈ 0.21, and after 0.25 s about 97% of
                // the gap is closed.
                float k = 1f - Mathf.Exp(-dt * 14f);
                grip = Vector3.Lerp(grip, target, k);
                rot = Quaternion.Slerp(rot, orient, k);
            }

            // Stays at 1 during the swing, then fades over 0.25 s. Full width is 0.3 at size 1.
            if (swooshFade > 0f && !swinging) swooshFade = Mathf.Max(0f, swooshFade - dt / 0.25f);
            Fx.SetLine(swoosh, Fx.DagonWater, 0.55f * swooshFade, SwingTime * s * swooshFade);
            Place();
        }

        // Drained life pulled from the struck spot to the blade and the wielder's chest.
        void Drain(Vector3 hand)
        {
            Vector3 chest = pawn != null ? pawn.transform.position + Vector3.up * 1f * Size : hand;
            const int count = 26;
            for (int i = 0; i < count; i++)
            {
                Vector3 from = drainFrom + Random.insideUnitSphere * 0.35f;
                // Even indices go to the hand and odd ones to the chest, 13 each, each reaching
                // its target as it expires.
                Vector3 to = (i % 2 == 0 ? hand : chest) + Random.insideUnitSphere * 0.12f;
                float life = Random.Range(0.35f, 0.6f);
                Color c = KisameLook.Drain;
                c.a = 0.9f;
                Fx.Emit(drain, from, (to - from) / life, Random.Range(0.05f, 0.1f), life, c);
            }
            Fx.Sparkle(chest, Fx.SakuraHealGreen, 0.7f);
        }

        void Place()
        {
            if (sword == null) return;
            float s = Size;
            sword.position = grip;
            sword.rotation = rot;
            // Scale grows from 0.3 to 1 of size over the 0.15 s after forming.
            float show = Mathf.Clamp01((t - formedAt) / 0.15f);
            sword.localScale = Vector3.one * s * Mathf.Lerp(0.3f, 1f, show);
        }

        // Hidden and burst back into water.
        void Finish()
        {
            if (ending) return;
            ending = true;
            // The burst centres halfway up the blade if the sword formed. Otherwise it centres 1
            // above the pawn, or on the object if the pawn is gone.
            Vector3 tip = formed ? grip + rot * Vector3.up * Blade * 0.5f * Size : pawn != null ? pawn.transform.position + Vector3.up : transform.position;
            if (sword != null) sword.gameObject.SetActive(false);
            Fx.SetLine(swoosh, Fx.DagonWater, 0f, 0f);
            if (drops != null)
            {
                Fx.DagonSplash(drops, tip, 0.7f * Size, Vector3.down);
                for (int i = 0; i < 20; i++)
                {
                    Color c = Random.value < 0.6f ? Fx.DagonWater : Fx.DagonFoam;
                    c.a = 0.85f;
                    // Droplets are scattered ±0.6 × size along the blade's axis.
                    Fx.Emit(drops, tip + rot * Vector3.up * Random.Range(-0.6f, 0.6f) * Size, Random.insideUnitSphere * 0.8f, Random.Range(0.04f, 0.1f), Random.Range(0.4f, 0.8f), c);
                }
            }
        }

        void OnDestroy()
        {
            KisameSwordFx tracked;
            // The identity check stops a replaced effect from unregistering the one that succeeded
            // it.
            if (Active.TryGetValue(id, out tracked) && tracked == this) Active.Remove(id);
        }
    }
}
