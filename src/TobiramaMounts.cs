using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // TOBIRAMA'S WATER WALL: a vortex of water on which he stands, reaching from his feet down
    // to the floor below (probed, smoothed). Spiral ribbons spin up its sides, droplets and mist
    // fly from his feet and where it meets the floor. It takes shape over the first 0.7s and
    // collapses over 1s when the mount ends.
    internal class TobiramaWaterWallMount : MountFx
    {
        /// <summary>
        /// Guards the one-time subscription, so rounds starting or ending never call EndAll more
        /// than once per event however many columns are built.
        /// </summary>
        private static bool hooked;
        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }
        private static void EndAll()
        {
            // Iterates a copy because End may lead to OnDestroy, which removes the column from
            // Live during the loop.
            foreach (var m in Live.ToArray()) if (m != null) m.End();
        }

        // all active columns
        private static readonly List<TobiramaWaterWallMount> Live = new List<TobiramaWaterWallMount>();

        private Transform top;        // platform he stands on
        private Transform column;     // vertical axis, sized each frame to the floor distance
        private readonly List<Transform> rings = new List<Transform>();
        private const int SpiralPoints = 36;
        private const int Pieces = 6;
        private LineRenderer spiral, spiral2;
        private ParticleSystem drops, mist;
        private float phase;          // spin, wobble, spiral roll
        private float groundDist = 0.3f;   // floor distance under his feet (probed, clamped; fixed fallback when none is found)
        private float shown = 0.05f;       // smoothed column height, so the 5/s probes don't read as steps
        private readonly Vector3[] spiralPts = new Vector3[36];
        private float nextProbe;
        private bool groundFound;

        protected override float FormTime => 0.7f;
        protected override float VanishTime => 1.0f;
        protected override Vector3 Seat => new Vector3(0f, -0.04f, 0f);
        protected override float MaxBank => 12f;
        protected override float MaxPitch => 8f;

        protected override void Build(Transform root)
        {
            // Every built column is registered here and removed only in OnDestroy, so a round
            // start or end can end all of them.
            Hook(); Live.Add(this);
            var clear = Clear(new Color(0.45f, 0.78f, 1f, 0.62f));   // the top's glaze/translucency pass
            var water = Clear(new Color(0.78f, 0.94f, 1f, 0.4f));    // pale water shell
            var foam  = Clear(new Color(0.95f, 0.99f, 1f, 0.85f));
            // wide glassy-water platform with a ring of foam beads around the rim
            top = new GameObject("top").transform;
            top.SetParent(root, false);
            // glazed plate + water shell
            Fx.Part(top, PrimitiveType.Sphere, new Vector3(0, -0.1f, 0), new Vector3(1.45f, 0.2f, 1.45f), Vector3.zero, clear);
            Fx.Part(top, PrimitiveType.Sphere, new Vector3(0, -0.06f, 0), new Vector3(0.95f, 0.13f, 0.95f), Vector3.zero, water);
            for (int i = 0; i < 9; i++)   // 9 foam beads around the rim
            {
                float a = i / 9f * Mathf.PI * 2f;
                Fx.Part(top, PrimitiveType.Sphere, new Vector3(Mathf.Cos(a) * 0.66f, -0.06f, Mathf.Sin(a) * 0.66f),
                    new Vector3(0.3f, 0.15f, 0.3f), Vector3.zero, foam);
            }
            // the column: rings down from the platform to the floor
            column = new GameObject("column").transform;
            column.SetParent(root, false);
            column.localPosition = new Vector3(0, -0.15f, 0);
            for (int i = 0; i < 6; i++)
            {
                float f = i / 5f;
                float d = Mathf.Lerp(0.95f, 0.55f, f);                       // widest at top, tapering
                // Ring i sits at -(i+0.5)/6 in a unit-tall column, so the six rings span 0 to -1
                // and stretch with column.localScale.y; ring 0 at -0.083, ring 5 at -0.917.
                rings.Add(Fx.Part(column, PrimitiveType.Cylinder, new Vector3(0, -(i + 0.5f) / 6f, 0),
                    new Vector3(d, 0.31f / 3f, d), Vector3.zero, i % 2 == 0 ? clear : water).transform);
            }
            // solid core filament so it never reads hollow
            Fx.Part(column, PrimitiveType.Cylinder, new Vector3(0, -0.5f, 0), new Vector3(0.32f, 0.5f, 0.32f), Vector3.zero, water);
            spiral = SpiralLine("spiral");
            spiral2 = SpiralLine("spiral2");
            drops = Fx.DagonDroplets(transform, 700);
            mist = Fx.NewParticles(transform, "mist", 150, -0.02f);
        }

        private LineRenderer SpiralLine(string name)
        {
            var l = Fx.NewLine(column, name);
            l.useWorldSpace = false;
            l.positionCount = SpiralPoints;
            l.sharedMaterial = Fx.SoftLine;
            return l;
        }

        // Probe the terrain under his feet; when nothing is in reach the column falls back to
        // a fixed height.
        private void Probe()
        {
            // Probes at most every 0.2s (5 per second); Shape smooths between readings.
            if (Model == null || Time.time < nextProbe) return;
            nextProbe = Time.time + 0.2f;
            float d = Fx.TobiramaFloorDistance(Model.position, 12f);
            // A negative distance from the floor probe means no floor within 12 units.
            groundFound = d >= 0f;
            // A found floor is clamped to 0.2..12; with none the column holds a fixed 4 units, and
            // Animate's floor splash stays off.
            groundDist = groundFound ? Mathf.Clamp(d, 0.2f, 12f) : 4f;
        }

        private void Shape(float dt, float widthK)
        {
            if (column == null) return;
            // floor distance in local units, smoothed so the 5/s probes never show as
            // rising/falling steps
            float target = Mathf.Max(0.05f, groundDist / Mathf.Max(0.2f, Scale));
            // Frame-rate independent easing: at 60fps each frame closes about 15% of the gap. A
            // zero dt snaps straight to the target.
            shown = dt <= 0f ? target : Mathf.Lerp(shown, target, 1f - Mathf.Exp(-dt * 10f));
            column.localScale = new Vector3(widthK, shown, widthK);
            // rings wobble sideways so it never reads stuck
            for (int i = 0; i < rings.Count; i++)
            {
                var r = rings[i];
                if (r == null) continue;
                var p = r.localPosition;
                p.x = Mathf.Sin(phase * 3.1f + i * 1.3f) * 0.05f;
                p.z = Mathf.Cos(phase * 2.7f + i * 1.1f) * 0.05f;
                r.localPosition = p;
            }
            Spiral(spiral, 0f, widthK);
            Spiral(spiral2, Mathf.PI, widthK);
            if (top != null) top.localRotation = Quaternion.Euler(0f, phase * 40f, 0f);
        }

        private void Spiral(LineRenderer lr, float offset, float widthK)
        {
            if (lr == null) return;
            for (int i = 0; i < SpiralPoints; i++)
            {
                float f = i / (float)(SpiralPoints - 1);
                // f*9.4 is about 1.5 turns (3pi) from top to bottom; phase*6 spins it over time.
                float a = phase * 6f + f * 9.4f + offset;          // ~1.5 turns, rising and spinning
                float r = Mathf.Lerp(0.52f, 0.32f, f) * widthK;
                // The y runs 0 to -1 like the rings, so the spiral also follows the column height.
                spiralPts[i] = new Vector3(Mathf.Cos(a) * r, -f, Mathf.Sin(a) * r);
            }
            lr.SetPositions(spiralPts);
            Fx.SetLine(lr, Fx.DagonFoam, 0.7f * widthK, 0.07f * Scale);
        }

        protected override void OnForm(float k)
        {
            // Rescales the model every form frame so it doesn't grow with the water.
            if (Model != null) Model.localScale = Vector3.one * Scale;   // the model stays at its scale; only the water forms
            // Smoothstep of k, which eases the platform and column width in and out.
            float e = k * k * (3f - 2f * k);
            phase += Time.deltaTime;
            if (top != null) top.localScale = Vector3.one * Mathf.Max(0.01f, e);
            Probe();
            Shape(Time.deltaTime, Mathf.Max(0.05f, e));
            // burst of spray from the floor below him as the column takes him
            if (drops == null || Rider == null) return;
            var src = Rider.transform;
            // Probes from 0.3 up so a rider standing on the floor still gets a hit; with none the
            // spray starts at his feet.
            float g = Fx.TobiramaFloorDistance(src.position + Vector3.up * 0.3f, 6f);
            Vector3 at = g >= 0f ? src.position + Vector3.up * 0.3f + Vector3.down * g : src.position;
            for (int i = 0; i < 8; i++)
            {
                float a = Random.value * Mathf.PI * 2f;
                Vector3 side = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * Random.Range(0.2f, 0.8f) * Scale;
                Color c = Random.value < 0.6f ? Fx.DagonWater : Fx.DagonFoam;
                c.a = 0.9f;
                Fx.Emit(drops, at + side + Vector3.up * 0.05f, Vector3.up * Random.Range(5f, 9f) + side * 2.0f,
                    Random.Range(0.05f, 0.12f) * Scale, Random.Range(0.4f, 0.8f), c);
            }
        }

        protected override void OnMount()
        {
            if (drops != null && Model != null) Fx.DagonSplash(drops, Model.position, 1.2f * Scale, Vector3.up * 2f);
        }

        protected override void Animate(float dt)
        {
            phase += dt;
            Probe();
            Shape(dt, 1f);
            // steady drips at the feet while riding, splash and mist where the column meets the floor
            if (drops == null || Model == null) return;
            float r = Scale;
            for (int i = 0; i < 2; i++)
            {
                float a = Random.value * Mathf.PI * 2f;
                Vector3 at = Model.position + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.7f * r + Vector3.down * 0.05f * r;
                // Subtracting part of Velocity makes drips trail behind the moving rider.
                Vector3 vel = Vector3.down * Random.Range(0.3f, 1f) + (at - Model.position) * 0.6f - Velocity * 0.2f;
                Color c = Random.value < 0.6f ? Fx.DagonWater : Fx.DagonFoam;
                c.a = 0.85f;
                Fx.Emit(drops, at, vel, Random.Range(0.03f, 0.07f) * r, Random.Range(0.5f, 1.0f), c);
            }
            // Skips the floor splash when the floor is at or past 10 units, which is too far away
            // to read.
            if (groundFound && groundDist < 10f)
            {
                Vector3 ground = Model.position + Vector3.down * groundDist;
                for (int i = 0; i < 3; i++)
                {
                    float a = Random.value * Mathf.PI * 2f;
                    Vector3 lat = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                    Color c = Random.value < 0.5f ? Fx.DagonWater : Fx.DagonFoam;
                    c.a = 0.85f;
                    Fx.Emit(drops, ground + lat * 0.35f * r + Vector3.up * 0.05f,
                        lat * Random.Range(1f, 2.5f) + Vector3.up * Random.Range(1.5f, 3f), Random.Range(0.04f, 0.09f) * r, Random.Range(0.4f, 0.7f), c);
                }
                // Averages about 8 mist puffs per second whatever the frame rate.
                if (mist != null && Random.value < dt * 8f)
                    Fx.Emit(mist, ground + Random.insideUnitSphere * 0.4f * r, Vector3.up * 0.4f + Random.insideUnitSphere * 0.4f,
                        Random.Range(0.4f, 0.8f) * r, Random.Range(0.7f, 1.2f), new Color(0.85f, 0.95f, 1f, 0.3f));
            }
        }

        protected override void OnEnd()
        {
            if (drops != null && Model != null)
                Fx.DagonSplash(drops, Model.position + Vector3.down * 0.2f * Scale, 1.5f * Scale, Vector3.down);
        }

        protected override void OnVanish(float k, float dt)
        {
            phase += dt;
            // Floored at 0.01 so scales never reach zero.
            float e = Mathf.Max(0.01f, 1f - k);
            if (top != null) top.localScale = Vector3.one * e;
            // column collapses downward: height shrinks while shrinking in width
            if (column != null)
            {
                // Collapse starts from the last smoothed height, so it shrinks from where the
                // column was, not from a fresh probe.
                column.localScale = new Vector3(e, Mathf.Max(0.02f, shown * e), e);
                Spiral(spiral, 0f, e);
                Spiral(spiral2, Mathf.PI, e);
            }
            if (drops != null && Model != null && k < 1f)
            {
                for (int i = 0; i < 4; i++)
                    Fx.Emit(drops, Model.position + Random.insideUnitSphere * 0.6f * Scale, Vector3.down * Random.Range(0.5f, 2f) + Random.insideUnitSphere * 0.4f,
                        Random.Range(0.04f, 0.08f) * Scale, Random.Range(0.5f, 0.9f), new Color(Fx.DagonWater.r, Fx.DagonWater.g, Fx.DagonWater.b, 0.85f));
            }
        }

        protected override void OnDestroy()
        {
            Live.Remove(this);
            base.OnDestroy();
        }
    }

    // GEYSER: lifts the local player straight up at a constant rate for a set time, stopping
    // short of the first ceiling; gravity is cancelled while it lasts.
    internal class TobiramaGeyserLift : MonoBehaviour
    {
        private Pawn pawn;
        private Rigidbody body;
        private float until;
        private float speed;    // world units per second, constant

        public static void Begin(Pawn pawn, float height, float seconds)
        {
            // Only the local player's own pawn is driven; lifts under 0.2 are ignored.
            if (pawn == null || !pawn.isLocalPlayer || height < 0.2f) return;
            var rb = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
            if (rb == null) return;
            // The clamped scale sets where the head is taken to be (1.8 units up at scale 1).
            float s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 3f);
            // stop the ride short of the first ceiling
            float room = Combat.HeadroomAbove(pawn.transform.position + Vector3.up * 1.8f * s, pawn.transform, height + 1f);
            float usable = Mathf.Min(height, room - 0.4f);
            // Gives up if less than 0.3 can be climbed, such as under a low ceiling.
            if (usable < 0.3f) return;
            var lift = pawn.GetComponent<TobiramaGeyserLift>();
            // Reuses an existing lift, so a new Begin restarts the timer and speed instead of
            // stacking two.
            if (lift == null) lift = pawn.gameObject.AddComponent<TobiramaGeyserLift>();
            lift.pawn = pawn;
            lift.body = rb;
            seconds = Mathf.Max(0.1f, seconds);
            lift.until = Time.time + seconds;
            // e.g. 6 units over 2s gives 3 units per second.
            lift.speed = usable / seconds;        // *constant rate*: the height spread over the duration
            // The upward kick starts the rise on this step rather than the next FixedUpdate.
            if (!rb.isKinematic) rb.AddForce(Vector3.up * lift.speed, ForceMode.VelocityChange);
        }

        private void FixedUpdate()
        {
            if (pawn == null || body == null || pawn.IsDead || Time.time > until)
            {
                Destroy(this);
                return;
            }
            if (body.isKinematic) return;
            var v = body.linearVelocity;
            // Raises vertical velocity only as a floor, so a faster upward push is kept.
            if (v.y < speed) { v.y = speed; body.linearVelocity = v; }
            // Cancels gravity each physics step so the set rate holds.
            if (body.useGravity) body.AddForce(-Physics.gravity, ForceMode.Acceleration);
        }
    }
}
