/*
 * Blood-themed spell visuals built from primitives, line renderers and particle systems. Each
 * class is set up by Init, which calls Hook, stores its inputs, sets life and builds its pieces;
 * Tick then animates them against the running time t. Most classes fire a one-shot moment once t
 * crosses a threshold, such as a splash, a sound or a shake, and a bool stops it from repeating.
 * Shared colours and the Splash and Drop helpers come from PowerFx.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand {
    // a blood hammer rises over the caster and crashes down on the spot
    internal class PowerHammerFx : EdwardKitFx {
        private Transform caster;
        private Vector3 at;
        private float yaw, radius, swing;
        private Transform hammer;
        private LineRenderer ring;
        private bool slammed;
        private FMODUnity.EventReference impact;

        /// <summary>
        /// Swing has a floor of 0.15, so the slam can never land instantly. Life runs 1.1 past the
        /// swing, which leaves room for the 0.35 pause, the 0.3 collapse and the ring's 0.4 growth.
        /// </summary>
        public void Init(Transform caster, Vector3 at, float yaw, float radius, float swing, FMODUnity.EventReference impact) {
            Hook();
            this.caster = caster;
            this.at = at;
            this.yaw = yaw;
            this.radius = radius;
            this.swing = Mathf.Max(0.15f, swing);
            this.impact = impact;
            life = this.swing + 1.1f;

            Material mat = EdwardKitMat.Solid(PowerFx.Blood, 0.25f);
            Material dark = EdwardKitMat.Solid(PowerFx.BloodDark, 0.1f);
            // built along +Z; grip at the pivot origin.
            hammer = new GameObject("hammer").transform;
            hammer.SetParent(transform, false);
            // Hammer size follows the impact radius: radius 6 gives 2, and radius 1.5 gives 0.5,
            // which is clamped up to 0.6.
            float scale = Mathf.Clamp(radius / 3f, 0.6f, 2f);
            Shape(hammer, PrimitiveType.Cylinder, new Vector3(0f, 0f, 1.1f * scale), new Vector3(0.12f * scale, 1.1f * scale, 0.12f * scale), new Vector3(90f, 0f, 0f), dark);
            Shape(hammer, PrimitiveType.Cube, new Vector3(0f, 0f, 2.3f * scale), new Vector3(1.4f * scale, 0.8f * scale, 0.8f * scale), Vector3.zero, mat);
            Shape(hammer, PrimitiveType.Cube, new Vector3(0.75f * scale, 0f, 2.3f * scale), new Vector3(0.12f * scale, 0.95f * scale, 0.95f * scale), Vector3.zero, dark);
            Shape(hammer, PrimitiveType.Cube, new Vector3(-0.75f * scale, 0f, 2.3f * scale), new Vector3(0.12f * scale, 0.95f * scale, 0.95f * scale), Vector3.zero, dark);
            // The hammer starts almost invisible, and Tick's rise factor scales it up.
            hammer.localScale = Vector3.one * 0.01f;

            // crack ring on the ground: grows from the impact point at the slam
            ring = Line("ring", 48, true, null);
        }

        protected override void Tick(float k) {
            // The hammer is held 1.4 above the caster. If the caster is gone, it is held above the
            // impact point instead.
            Vector3 hand = (caster != null ? caster.position : at) + Vector3.up * 1.4f;
            Vector3 flat = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;

            if (hammer != null) {
                float rise = Mathf.Clamp01(t / 0.18f);                         // pop up
                float fall = Mathf.Clamp01(t / swing);                         // slow, heavy descent (eased in)
                // The start direction points mostly up and tilted back, away from the yaw heading.
                Vector3 up = Vector3.up * 0.9f - flat * 0.4f;
                Vector3 down = (at - hand).normalized;
                // Squaring fall eases the motion in, so the head moves slowly at first and speeds
                // up into the strike. At half the swing, only a quarter of the arc is covered.
                Vector3 dir = Vector3.Slerp(up, down, fall * fall);
                hammer.position = hand;
                hammer.rotation = Quaternion.LookRotation(dir.normalized, flat);
                // After the slam the hammer waits 0.35 and then shrinks to nothing over 0.3.
                float collapse = t > swing + 0.35f ? Mathf.Clamp01(1f - (t - swing - 0.35f) / 0.3f) : 1f;
                hammer.localScale = Vector3.one * Mathf.Max(0.01f, rise * collapse);
                if (t < swing && UnityEngine.Random.value < 0.5f) {
                    PowerFx.Splash(hammer.TransformPoint(new Vector3(0f, 0f, 2.3f)), 1, 0.5f, 0.06f);
                }
            }
            // This block runs exactly once, on the first frame where t reaches swing.
            if (!slammed && t >= swing) {
                slammed = true;
                PowerFx.Splash(at + Vector3.up * 0.2f, 40, radius * 1.2f, 0.12f);
                Fx.PlaySound(impact, at);
                EdwardKit.Shake(at, radius * 4f, 0.5f);
            }
            if (slammed && ring != null) {
                // The ring grows to full radius over 0.4 after the slam. As g climbs, its alpha
                // fades from 0.8 to zero and its width halves from 0.15 to 0.075.
                float g = Mathf.Clamp01((t - swing) / 0.4f);
                int count = ring.positionCount;
                for (int i = 0; i < count; i++) {
                    // Dividing by count rather than count - 1 stops the last point from repeating
                    // the first, because the line was created as a closed loop.
                    float a = i / (float)count * Mathf.PI * 2f;
                    ring.SetPosition(i, at + Vector3.up * 0.08f + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius * g);
                }
                Fx.SetLine(ring, PowerFx.BloodBright, 0.8f * (1f - g), 0.15f * (1f - g * 0.5f));
            }
        }
    }

    // spear: a needle from caster to target, then either impales (flesh) or stands proud and shrinks away
    internal class PowerSpearFx : EdwardKitFx {
        private Vector3 from, to;
        private float travel;
        private bool flesh;
        private Transform spear;
        private bool landed;
        private FMODUnity.EventReference impact;

        /// <summary>
        /// Travel has a floor of 0.03. Flesh hits end 0.15 after landing; other hits stay 1.2 so
        /// the spear has time to shrink away.
        /// </summary>
        public void Init(Vector3 from, Vector3 to, float travel, bool flesh, FMODUnity.EventReference impact) {
            Hook();
            this.from = from;
            this.to = to;
            this.travel = Mathf.Max(0.03f, travel);
            this.flesh = flesh;
            this.impact = impact;
            life = this.travel + (flesh ? 0.15f : 1.2f);

            spear = new GameObject("spear").transform;
            spear.SetParent(transform, false);
            Shape(spear, PrimitiveType.Cylinder, new Vector3(0f, 0f, -0.45f), new Vector3(0.06f, 0.45f, 0.06f), new Vector3(90f, 0f, 0f), EdwardKitMat.Solid(PowerFx.Blood, 0.2f));
            Shape(spear, PrimitiveType.Cube, new Vector3(0f, 0f, 0.05f), new Vector3(0.1f, 0.1f, 0.3f), new Vector3(0f, 0f, 45f), EdwardKitMat.Solid(PowerFx.BloodBright, 0.4f));
            Vector3 d = to - from;
            // If the two points almost coincide, there is no direction to face, so the spear keeps
            // the identity rotation.
            spear.rotation = d.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(d.normalized) : Quaternion.identity;
            spear.position = from;
        }

        protected override void Tick(float k) {
            // The spear moves in a straight line at constant speed and reaches the target when t
            // equals travel.
            float p = Mathf.Clamp01(t / travel);
            if (spear != null) spear.position = Vector3.Lerp(from, to, p);
            if (!landed && p >= 1f) {
                landed = true;
                // A flesh hit throws a larger splash (14 drops against 8), and the spear is hidden
                // so it reads as buried in the target.
                PowerFx.Splash(to, flesh ? 14 : 8, 2f, 0.07f);
                Fx.PlaySound(impact, to);
                if (flesh && spear != null) spear.gameObject.SetActive(false);
            }
            if (landed && !flesh && spear != null) {
                // The spear shrinks quadratically over 1.1, so it starts slowly and finishes fast.
                // Halfway through it is still at 0.75 scale.
                float kill = Mathf.Clamp01((t - travel) / 1.1f);
                spear.localScale = Vector3.one * Mathf.Max(0.01f, 1f - kill * kill);
            }
        }
    }

    // dome of blood around the owner, blood dripping off it; pops with a splash at the end
    internal class PowerShieldFx : EdwardKitFx {
        private Transform target;
        private Vector3 at;
        private Transform dome;
        private Material domeMat;
        private ParticleSystem drips;
        private readonly LineRenderer[] ripples = new LineRenderer[3];

        public void Init(Transform target, Vector3 at, float seconds) {
            Hook();
            this.target = target;
            this.at = at;
            // The shield lasts at least 0.5 seconds, so its 0.25 grow and 0.3 fade can always both
            // happen.
            life = Mathf.Max(0.5f, seconds);
            domeMat = Tinted(PowerFx.Blood);
            // A scale of 2.6 gives the dome a radius of 1.3. The ripple rings in Tick use that
            // same radius so they sit on its surface.
            GameObject dObj = Shape(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 2.6f, Vector3.zero, domeMat);
            dome = dObj != null ? dObj.transform : null;
            for (int i = 0; i < 3; i++) ripples[i] = Line("ripple" + i, 40, true, null);
            drips = Fx.NewParticles(transform, "drips", 200, 1.5f);
        }

        protected override void Tick(float k) {
            Vector3 center = (target != null ? target.position : at) + Vector3.up;
            // The dome grows in over 0.25 and fades out over the last 0.3 of life.
            float grow = Mathf.Clamp01(t / 0.25f);
            float fade = 1f - Mathf.Clamp01((t - (life - 0.3f)) / 0.3f);
            if (dome != null) {
                dome.position = center;
                dome.localScale = Vector3.one * 2.6f * grow * (1f + Mathf.Sin(t * 5f) * 0.02f);
                EdwardKitFx.Fade(domeMat, PowerFx.Blood, 0.28f * fade);
            }
            for (int s = 0; s < 3; s++) {
                LineRenderer lr = ripples[s];
                if (lr == null) continue;
                // The three ripples are spaced a third of a cycle apart. Each one sweeps down from
                // height 1.2 to -0.9 about every 1.67 seconds.
                float phase = Mathf.Repeat(t * 0.6f + s / 3f, 1f);
                float height = Mathf.Lerp(1.2f, -0.9f, phase) * grow;
                // The ring radius comes from the sphere equation, so each ripple hugs the dome. At
                // height 1.2, the radius is sqrt(1.69 - 1.44) = 0.5.
                float radius = Mathf.Sqrt(Mathf.Max(0f, 1.3f * 1.3f - height * height)) * grow;
                int count = lr.positionCount;
                for (int i = 0; i < count; i++) {
                    float a = i / (float)count * Mathf.PI * 2f;
                    lr.SetPosition(i, center + new Vector3(Mathf.Cos(a) * radius, height, Mathf.Sin(a) * radius));
                }
                Fx.SetLine(lr, PowerFx.BloodBright, 0.5f * fade, 0.035f);
            }
            // Drips stop once the fade drops to 0.2, so none spawn while the dome is vanishing.
            if (drips != null && fade > 0.2f && UnityEngine.Random.value < 0.6f) {
                float a = UnityEngine.Random.value * Mathf.PI * 2f;
                Vector3 start = center + new Vector3(Mathf.Cos(a), UnityEngine.Random.Range(-0.2f, 0.6f), Mathf.Sin(a)) * 1.25f;
                Fx.Emit(drips, start, Vector3.zero, UnityEngine.Random.Range(0.04f, 0.08f), 0.8f, PowerFx.Drop());
            }
            // This only holds on the last frame before t passes life, so the popping splash fires
            // once.
            if (t + Time.deltaTime >= life && t < life) PowerFx.Splash(center, 30, 3f, 0.08f);
        }
    }

    // blood threads from the ground around the target bind it: drawn taut, then fading
    internal class PowerBondFx : EdwardKitFx {
        private uint id;
        private Vector3 at;
        private readonly List<LineRenderer> threads = new List<LineRenderer>();
        private readonly List<Vector3> anchors = new List<Vector3>();
        private float delay, hold, size = 1f;
        private bool snapped;
        private FMODUnity.EventReference impact;

        // delay holds the threads off for a while; the sound only plays when there is no delay
        public void Init(uint id, Vector3 at, float seconds, FMODUnity.EventReference impact, float delay = 0f) {
            Hook();
            this.id = id;
            this.at = at;
            this.delay = Mathf.Max(0f, delay);
            this.impact = impact;
            // Hold is at least 0.3 seconds. Life adds the delay in front and a 0.3 fade-out after
            // the hold.
            hold = Mathf.Max(0.3f, seconds);
            life = this.delay + hold + 0.3f;
            NpcBehaviour bNpc = EdwardKit.ById<NpcBehaviour>(id);
            if (bNpc != null) {
                Bounds b = Transmute.BoundsOf(bNpc.gameObject);
                // The binding scales with the target's bounds. The extents' magnitude is clamped
                // between 0.6 and 2.5 and then sets how far out the anchors sit.
                size = Mathf.Clamp(b.extents.magnitude, 0.6f, 2.5f);
            }
            Vector3 fromP = Combat.GroundBelow(at + Vector3.up * 0.4f, bNpc != null ? bNpc.transform : null, 4f);
            const int wraps = 8;
            for (int i = 0; i < wraps; i++) {    // loose at first, then drawn in
                float a = i / (float)wraps * Mathf.PI * 2f + UnityEngine.Random.Range(-0.2f, 0.2f);
                // Each of the 8 anchors gets a little angular jitter and sits between 1.1 and 1.6
                // times size from the ground point below the target.
                anchors.Add(fromP + new Vector3(Mathf.Cos(a), 0.02f, Mathf.Sin(a)) * size * UnityEngine.Random.Range(1.1f, 1.6f));
                threads.Add(Line("thread" + i, 10, false, null));
            }
        }

        protected override void Tick(float k) {
            NpcBehaviour npc = EdwardKit.ById<NpcBehaviour>(id);
            // If the NPC is missing or killed, the threads converge on a fixed point, size above
            // the spot.
            Vector3 toP = npc != null && !npc.IsKilled ? npc.CenterPosition : at + Vector3.up * size;
            // Since is negative during the delay. That keeps pull at zero and, below, the line
            // alpha at zero until the delay ends.
            float since = t - delay;
            float pull = Mathf.Clamp01(since / 0.2f);
            float fade = 1f - Mathf.Clamp01((since - hold) / 0.3f);
            for (int w = 0; w < threads.Count; w++) {
                LineRenderer l = threads[w];
                if (l == null) continue;
                Vector3 anchor = anchors[w];
                // loose on arrival, taut by the end
                Vector3 target = Vector3.Lerp(anchor, toP + UnityEngine.Random.insideUnitSphere * 0.05f, pull);
                int count = l.positionCount;
                for (int i = 0; i < count; i++) {
                    float f = i / (float)(count - 1);
                    // Threads wobble with an amplitude of 0.3 while being drawn in and 0.05 once
                    // taut. Each thread is phase-shifted by its index, and the wobble is zero at
                    // both ends.
                    float bow = Mathf.Sin(f * Mathf.PI) * (pull < 1f ? 0.3f : 0.05f) * Mathf.Sin(t * 14f + w);
                    l.SetPosition(i, Vector3.Lerp(anchor, target, f) + Vector3.up * bow);
                }
                Fx.SetLine(l, Color.Lerp(PowerFx.Blood, PowerFx.BloodBright, 0.3f), since < 0f ? 0f : 0.9f * fade, 0.045f);
            }
            // When the threads finish pulling taut, 0.2 after the delay, a splash fires once at
            // the target.
            if (!snapped && since >= 0.2f) {
                snapped = true;
                PowerFx.Splash(toP, 12, 1.6f, 0.07f);
                if (delay <= 0f) Fx.PlaySound(impact, toP);
            }
        }
    }

    // a blood cloud gathers overhead and rains down over a wide circle
    internal class PowerRainFx : EdwardKitFx {
        private Vector3 center;
        private float radius, rain;
        private ParticleSystem cloud, drops;
        private float top;

        public void Init(Vector3 at, float radius, float rain) {
            Hook();
            this.center = at;
            this.radius = radius;
            // The full sequence is 0.8 of gathering, then at least 0.5 of rain, then a 1.2 tail
            // with no new emission.
            this.rain = Mathf.Max(0.5f, rain);
            life = 0.8f + this.rain + 1.2f;
            // The cloud sits 1.4 above whatever headroom is found over the spot, and never higher
            // than 6.
            top = Mathf.Min(6f, Combat.HeadroomAbove(at + Vector3.up * 1.6f, null, 6f) + 1.4f);
            cloud = Fx.NewParticles(transform, "cloud", 400, 0f);
            drops = Fx.NewParticles(transform, "drops", 900, 2.5f);
        }

        protected override void Tick(float k) {
            float grow = Mathf.Clamp01(t / 0.8f);
            // Fall is only 1 during the rain window, from 0.8 to 0.8 + rain. It is 0 both before
            // and after.
            float fall = t < 0.8f ? 0f : (t < 0.8f + rain ? 1f : 0f);
            if (cloud != null && t < 0.8f + rain) {
                for (int i = 0; i < 4; i++) {
                    // The cloud's spread starts at 15% of the radius and widens with grow.
                    Vector2 flat = UnityEngine.Random.insideUnitCircle * (radius * Mathf.Max(0.15f, grow));
                    Fx.Emit(cloud, center + new Vector3(flat.x, top + UnityEngine.Random.Range(-0.3f, 0.3f), flat.y), UnityEngine.Random.insideUnitSphere * 0.3f,
                        UnityEngine.Random.Range(0.6f, 1.4f), UnityEngine.Random.Range(0.8f, 1.4f), Color.Lerp(PowerFx.BloodDark, new Color(0.35f, 0.05f, 0.07f, 1f), UnityEngine.Random.value));
                }
            }
            if (drops != null && fall > 0f) {
                // Drops per frame scale with the radius, clamped between 10 and 40. For example,
                // radius 10 gives 16.
                int rate = Mathf.Clamp(Mathf.RoundToInt(radius * 1.6f), 10, 40);
                for (int i = 0; i < rate; i++) {
                    Vector2 flat = UnityEngine.Random.insideUnitCircle * radius;
                    Fx.Emit(drops, center + new Vector3(flat.x, top, flat.y), Vector3.down * UnityEngine.Random.Range(6f, 9f), UnityEngine.Random.Range(0.03f, 0.06f), 0.6f, PowerFx.Drop());
                }
            }
        }
    }
}
