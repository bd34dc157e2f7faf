using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using FMODUnity;

namespace JujutsuWand
{
    /// <summary>
    /// Piccolo's effects: the charging ball at the finger, the Special Beam Cannon, the Hellzone
    /// Grenade, the Extendo Arm, the regeneration aura and the stomp. Visual only.
    /// </summary>
    static class PiccoloFx
    {
        public static readonly Color Green = new Color(0.35f, 0.9f, 0.35f, 1f);       // clothing green
        public static readonly Color Leaf = new Color(0.2f, 0.6f, 0.25f, 1f);         // hair green
        public static readonly Color Yellow = new Color(1f, 0.95f, 0.45f, 1f);
        public static readonly Color Magenta = new Color(0.95f, 0.3f, 0.85f, 1f);
        public static readonly Color Energy = new Color(1f, 0.9f, 0.35f, 1f);
        public static readonly Color Pink = new Color(1f, 0.6f, 0.95f, 1f);

        /// <summary>The charging ball of energy at the finger + jagged arcs + spark sprays,
        /// held for <paramref name="seconds"/>.</summary>
        public static void Fingertip(Pawn pawn, float seconds)
        {
            if (Fx.LineMaterial == null || pawn == null)
                return;
            new GameObject("MOD_PiccoloTip").AddComponent<PiccoloTipFx>().Init(pawn, seconds);
        }

        /// <summary>The cannon itself: a yellow/white beam from finger to aim point with a
        /// magenta spiral, and a magenta burst at the aim point.</summary>
        public static void Cannon(Vector3 from, Vector3 to)
        {
            if (Fx.LineMaterial == null)
                return;
            var beam = new GameObject("MOD_PiccoloCannon").AddComponent<GokuKitBeamFx>().Init(
                null, from, to, 0.12f, 0.8f, Yellow, Color.white, true);
            // The tint component sits on the beam's object and finds the spiral child by name.
            beam.gameObject.AddComponent<PiccoloSpiralTint>();
            GokuKitFx.Burst(to, Magenta, 40, 4f, 0.15f, 0.5f);
        }

        /// <summary>The Hellzone Grenade hanging around its target until it lets go, then the
        /// burst. Gone with the round.</summary>
        public static void Hellzone(Vector3 from, Vector3 center, uint npcId, int balls, float hold, EventReference impact)
        {
            if (Fx.LineMaterial == null)
                return;
            var go = new GameObject("MOD_PiccoloHellzone");
            go.AddComponent<PiccoloHellzoneFx>().Init(from, center, npcId, balls, hold, impact);
        }

        /// <summary>The Extendo Arm: Piccolo's fist punching out towards the target, then
        /// retracting.</summary>
        public static void Arm(Pawn pawn, Vector3 target)
        {
            if (Fx.LineMaterial == null || pawn == null)
                return;
            new GameObject("MOD_PiccoloArm").AddComponent<PiccoloArmFx>().Init(pawn, target);
        }

        /// <summary>The regeneration glow: rising aura rings around Piccolo and rising
        /// motes, held <paramref name="seconds"/>.</summary>
        public static void Regen(Pawn pawn, float seconds)
        {
            if (Fx.LineMaterial == null || pawn == null)
                return;
            new GameObject("MOD_PiccoloRegen").AddComponent<PiccoloRegenFx>().Init(pawn, seconds);
        }

        /// <summary>Standing his ground — dust and a shockwave under his feet.</summary>
        public static void Stomp(Vector3 at, float radius)
        {
            if (Fx.LineMaterial == null)
                return;
            new GameObject("MOD_PiccoloStomp").AddComponent<PiccoloStompFx>().Init(at, radius);
            // The shake reaches three times as far as the stomp's dust radius.
            Fx.Shake(at, radius * 3f, 0.3f);
        }
    }

    /// <summary>Tints the beam's spiral line magenta, keeping whatever alpha it has.</summary>
    class PiccoloSpiralTint : MonoBehaviour
    {
        /// <summary>
        /// LateUpdate runs after every Update, so this recolour lands on top of any colour set in
        /// Update that frame. The lookup repeats each frame and does nothing while there is no
        /// "spiral" child.
        /// </summary>
        void LateUpdate()
        {
            var sp = transform.Find("spiral");
            var lr = sp != null ? sp.GetComponent<LineRenderer>() : null;
            if (lr == null)
                return;
            var c = PiccoloFx.Magenta;
            c.a = lr.startColor.a;     // whatever the fade left it
            lr.startColor = c;
            lr.endColor = c;
        }
    }

    /// <summary>The charging ball at the fingertip: an orb that grows over the charge time,
    /// flickering jagged arcs around it and a spray of sparks. Gone when the pawn dies.</summary>
    class PiccoloTipFx : MonoBehaviour
    {
        Pawn pawn;
        ParticleSystem sparks;
        LineRenderer[] arcs;
        GokuKitOrbFx orb;
        float seconds, t;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // The 0.05 s floor keeps t / seconds in Update from dividing by zero.
            this.seconds = Mathf.Max(0.05f, seconds);
            sparks = Fx.NewParticles(transform, "sparks", 200, 0f);
            arcs = new LineRenderer[3];
            for (int i = 0; i < arcs.Length; i++)
                arcs[i] = GokuKitFx.Line(transform, "arc" + i, 5, soft: false);
            var orbGo = new GameObject("orb");
            orbGo.transform.SetParent(transform, false);
            orb = orbGo.AddComponent<GokuKitOrbFx>().Build(Color.white, PiccoloFx.Yellow, 0.05f);
            // The effect ends shortly after the charge time even while the pawn lives. Update
            // removes it sooner if the pawn dies.
            Destroy(gameObject, this.seconds + 0.1f);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead)
            {
                Destroy(gameObject);
                return;
            }
            var origin = Bones.Hand(pawn, false) + Vector3.up * 0.05f;
            PokeAim.Get(pawn, out var cam, out var forward);
            origin += forward * 0.25f;                                  // the fingertip, not the shoulder
            orb.transform.position = origin;
            // The radius grows from 0.05 to 0.17 over the charge, then holds.
            orb.Resize(0.05f + 0.12f * Mathf.Clamp01(t / seconds));     // the ball growing on the finger
            foreach (var lr in arcs)
            {
                // The array matches the 5 points each arc was created with.
                var pts = new Vector3[lr.positionCount];
                Fx.Jagged(pts, origin, origin + Random.onUnitSphere * 0.35f, 0.06f);
                lr.SetPositions(pts);
                // About a quarter of the frames give an arc zero alpha, which makes the flicker.
                Fx.SetLine(lr, Random.value < 0.5f ? PiccoloFx.Yellow : PiccoloFx.Pink,
                           Random.value < 0.75f ? 1f : 0f, 0.02f);
            }
            // On about 80% of frames one spark is emitted, not a steady stream.
            if (sparks != null && Random.value < 0.8f)
                Fx.Emit(sparks, origin, Random.onUnitSphere * 1.2f, 0.04f, 0.25f, PiccoloFx.Yellow);
        }
    }

    /// <summary>The Hellzone Grenade's throw: orbs arcing from the cast point out around the
    /// target and hanging there alive (bobbing), until the hold time is up — then they fly in
    /// and burst with a flash, a poof, the impact sound and a shake. A round starting or ending
    /// removes it.</summary>
    class PiccoloHellzoneFx : MonoBehaviour
    {
        Vector3 from, center;
        NpcBehaviour npc;
        float hold, t;
        bool burst;
        EventReference impact;
        readonly List<GokuKitOrbFx> orbs = new List<GokuKitOrbFx>();
        readonly List<Vector3> offsets = new List<Vector3>();

        public void Init(Vector3 from, Vector3 center, uint npcId, int balls, float hold, EventReference impact)
        {
            this.from = from;
            this.center = center;
            npc = GokuKit.NpcById(npcId);
            // With hold 2, the orbs hang until 1.75 s, fly in over the last 0.25 s and burst at 2
            // s.
            this.hold = Mathf.Max(0.2f, hold);
            this.impact = impact;
            // The ball count is held to 1–24. Offsets share an index with the orbs list.
            for (int i = 0; i < Mathf.Clamp(balls, 1, 24); i++)
            {
                var go = new GameObject("ball" + i);
                go.transform.SetParent(transform, false);
                go.transform.position = from;
                orbs.Add(go.AddComponent<GokuKitOrbFx>().Build(Color.white, PiccoloFx.Energy, 0.32f));
                var d = Random.onUnitSphere;
                // The vertical part is forced to 0.1–0.9, so every offset points upward. After
                // normalising, each orb sits 2.2–3.2 m from the centre.
                d.y = 0.1f + Mathf.Abs(d.y) * 0.8f;                     // a ball above the prop
                offsets.Add(d.normalized * Random.Range(2.2f, 3.2f));
            }
            // These are static events, so OnDestroy must unsubscribe. Otherwise the event keeps
            // calling a destroyed component.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            // Unity's == reports a destroyed component as null, so a late call does nothing.
            if (this != null)
                Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            // The orbs follow the NPC while it lives, then fall back to the fixed centre.
            var c = npc != null && !npc.IsKilled ? npc.CenterPosition : center;
            if (!burst)
            {
                for (int i = 0; i < orbs.Count; i++)
                {
                    if (orbs[i] == null)
                        continue;
                    // Launches are staggered 0.04 s apart and each throw takes 0.35 s. Ball 10
                    // leaves at 0.4 s and arrives at 0.75 s.
                    float e = Mathf.Clamp01((t - i * 0.04f) / 0.35f);          // the throw arc out
                    var pos = c + offsets[i] + Vector3.up * Mathf.Sin(t * 6f + i) * 0.08f;   // hanging alive
                    var p = Vector3.Lerp(from, pos, e);
                    if (t > hold - 0.25f)                                       // fly in at the end
                        p = Vector3.Lerp(pos, c, Mathf.Clamp01((t - (hold - 0.25f)) / 0.25f));
                    orbs[i].transform.position = p;
                }
                if (t < hold)
                    return;
                // The burst flag makes everything below run exactly once.
                burst = true;
                foreach (var o in orbs)
                    if (o != null)
                        Destroy(o.gameObject);
                orbs.Clear();
                // A gold burst with a white band inside it.
                GokuKitFx.Burst(c, PiccoloFx.Energy, 100, 6f, 0.3f, 0.7f);
                GokuKitFx.Burst(c, Color.white, 50, 3f, 0.4f, 0.5f);
                Fx.GamePoof(c, 1.4f);
                Fx.PlaySound(impact, c);
                Fx.Shake(c, 12f, 0.4f);
                Destroy(gameObject, 0.1f);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    /// <summary>The Extendo Arm: Piccolo's sleeved fist punches out to the target, then
    /// pulls back (0.18 s out, 0.3 s back) and is gone.</summary>
    class PiccoloArmFx : MonoBehaviour
    {
        const float Out = 0.18f;
        const float Back = 0.3f;

        Pawn pawn;
        Vector3 target;
        LineRenderer arm, cuff;
        Transform hand;
        float t;

        public void Init(Pawn pawn, Vector3 target)
        {
            this.pawn = pawn;
            this.target = target;
            arm = GokuKitFx.Line(transform, "arm", 12, soft: false);
            arm.widthCurve = new AnimationCurve(                         // tapered
                new Keyframe(0f, 1f), new Keyframe(0.85f, 0.75f), new Keyframe(1f, 1.1f));
            cuff = GokuKitFx.Line(transform, "cuff", 2, soft: false);
            hand = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.28f, 0.22f, 0.32f),
                           Vector3.zero, GokuKitFx.Glow(PiccoloFx.Green)).transform;
            // Lifetime is 0.18 + 0.3 + 0.1 = 0.58 s, a backstop to the out-and-back cycle.
            Destroy(gameObject, Out + Back + 0.1f);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (pawn == null)
            {
                Destroy(gameObject);
                return;
            }
            var fist = Bones.Hand(pawn, false);
            // Extension goes 0→1 over Out, then 1→0 over Back. At t = 0.33 it is 1 − 0.15/0.3 =
            // 0.5.
            float re = t < Out ? t / Out : 1f - Mathf.Clamp01((t - Out) / Back);
            var tip = Vector3.Lerp(fist, target, re);
            var dir = tip - fist;
            GokuKitFx.Axes(dir, out var right, out _);
            for (int i = 0; i < arm.positionCount; i++)     // the shoulder end stays planted
            {
                float f = i / (float)(arm.positionCount - 1);
                // A sideways bow of up to 0.15 m peaks mid-arm and vanishes at full extension.
                arm.SetPosition(i, fist + dir * f + right * Mathf.Sin(f * Mathf.PI) * 0.15f * (1f - re));
            }
            Fx.SetLine(arm, PiccoloFx.Green, 1f, 0.11f);
            cuff.SetPosition(0, fist);                      // the sleeve end, at the shoulder
            // The sleeve is capped at 0.3 m, the Back constant, or the arm's length when that is
            // shorter.
            cuff.SetPosition(1, fist + dir.normalized * Mathf.Min(Back, dir.magnitude));
            Fx.SetLine(cuff, Color.white, 1f, 0.16f);
            hand.position = tip;
            // LookRotation needs a non-zero direction, which is missing at the start and end of
            // the cycle.
            if (dir.sqrMagnitude > 0.0001f)
                hand.rotation = Quaternion.LookRotation(dir.normalized);
        }
    }

    /// <summary>The regeneration aura: rings rising from his feet and green-yellow motes
    /// rising around him, held for its duration.</summary>
    class PiccoloRegenFx : MonoBehaviour
    {
        Pawn pawn;
        LineRenderer[] rings;
        ParticleSystem motes;
        float seconds, t;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // Duration is held to 0.3–30 s. Update keeps the effect 0.4 s beyond it for the
            // fade-out.
            this.seconds = Mathf.Clamp(seconds, 0.3f, 30f);
            rings = new LineRenderer[3];
            for (int i = 0; i < rings.Length; i++)
                rings[i] = GokuKitFx.Line(transform, "ring" + i, 32, soft: true);
            motes = Fx.NewParticles(transform, "motes", 200, -0.2f);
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
            if (pawn == null || pawn.IsDead || t > seconds + 0.4f)
            {
                Destroy(gameObject);
                return;
            }
            // A local player in first person sees the aura at 35% strength so it doesn't cover the
            // view.
            bool fp = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            // The aura fades in over 0.2 s and out over the final 0.4 s. With seconds = 5, t = 5.2
            // gives 0.5.
            float fader = Mathf.Clamp01(t / 0.2f) * Mathf.Clamp01((seconds + 0.4f - t) / 0.4f)
                          * (fp ? 0.35f : 1f);
            var c = pawn.transform.position;
            for (int i = 0; i < rings.Length; i++)
            {
                // The rings are a third of a cycle apart. Each climbs 2 m in about 1.1 s,
                // shrinking from 0.55 to 0.4 m radius and fading as it rises.
                float up = Mathf.Repeat(t * 0.9f + i / 3f, 1f);
                GokuKitFx.Circle(rings[i], c + Vector3.up * up * 2f, Vector3.right, Vector3.forward,
                             0.55f - up * 0.15f, 0f, 0f);
                Fx.SetLine(rings[i], PiccoloFx.Green, fader * (1f - up), 0.07f);
            }
            if (motes != null && Random.value < 0.6f)
                Fx.Emit(motes, c + new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(0.2f, 1.8f), Random.Range(-0.4f, 0.4f)),
                        Vector3.up * 0.8f, 0.07f, 0.6f, PiccoloFx.Yellow);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    /// <summary>Standing his ground — a dust burst and a ring expanding at his feet.</summary>
    class PiccoloStompFx : MonoBehaviour
    {
        const float Life = 0.6f;

        LineRenderer ring;
        Vector3 c;
        float radius, t;

        public void Init(Vector3 at, float radius)
        {
            // The ring is lifted 0.08 m so it sits just above the point it was given.
            c = at + Vector3.up * 0.08f;
            this.radius = radius;
            ring = GokuKitFx.Line(transform, "ring", 48, soft: true);
            GokuKitFx.Burst(c, new Color(0.6f, 0.52f, 0.42f, 1f), 30, radius, 0.25f, Life);
            Destroy(gameObject, Life + 0.05f);
        }

        void Update()
        {
            t += Time.deltaTime;
            float f = Mathf.Clamp01(t / Life);
            // A 0.1 m floor keeps the first frame from drawing a zero-size ring.
            GokuKitFx.Circle(ring, c, Vector3.right, Vector3.forward, Mathf.Max(0.1f, radius * f), 0.05f, t);
            Fx.SetLine(ring, new Color(0.75f, 0.68f, 0.55f, 1f), 1f - f, 0.3f);
        }
    }
}
