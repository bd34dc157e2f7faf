using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Deep Forest: a red torii gate drops from above, lands at the aim point, stands for a while,
    // then sinks into the ground.
    internal class HashiramaGateFx : MonoBehaviour
    {
        // The gate's built height: timings and sizes below are written from it.
        public const float DesignTop = 4.95f;
        public const float PinBeam = 3.4f;

        Vector3 floor;
        float scale, delay, stay, t;
        bool landed;
        FMODUnity.EventReference sound;
        Transform gate;
        Vector3 rest, start;
        LineRenderer streak, ring;
        ParticleSystem dust;
        Light flash;
        bool partsHidden;

        // Scale and sink packed into one float.
        public static float Pack(float scale, float sink)
        {
            // Scale is kept to two decimals in the tens and above; sink in the units; e.g. scale
            // 1.25, sink 2.5 packs to 1252.5.
            return Mathf.Round(Mathf.Clamp(scale, 0.1f, 9.9f) * 100f) * 10f + Mathf.Clamp(sink, 0f, 9.9f);
        }

        public static void Unpack(float packed, out float scale, out float sink)
        {
            // The small bias keeps float error from flooring 1250 / 10 down to 124; sink is what
            // is left after removing the tens.
            float whole = Mathf.Floor(packed / 10f + 0.0001f);
            scale = Mathf.Clamp(whole / 100f, 0.1f, 9.9f);
            sink = Mathf.Clamp(packed - whole * 10f, 0f, 9.9f);
        }

        public void Init(Vector3 floor, float yaw, float scale, float sink, float delay, float stay, FMODUnity.EventReference sound)
        {
            this.floor = floor;
            this.scale = Mathf.Clamp(scale, 0.3f, 2f);
            this.delay = Mathf.Clamp(delay, 0f, 5f);
            this.stay = Mathf.Clamp(stay, 0.5f, 120f);
            this.sound = sound;
            transform.SetPositionAndRotation(floor, Quaternion.Euler(0f, yaw, 0f));

            gate = new GameObject("gate").transform;
            gate.SetParent(transform, false);
            gate.localScale = Vector3.one * this.scale;
            Build(gate);

            // The gate rests sunk into the ground and starts its drop from as high as the headroom allows.
            rest = Vector3.down * Mathf.Clamp(sink, 0f, 6f);
            // Probes from just above the floor up to 14; a near-full result is treated as open
            // sky.
            float headroom = Combat.HeadroomAbove(floor + Vector3.up * 0.3f, null, 14f) + 0.3f;
            // Open sky drops from 10 up; under a roof the start is kept just below it, but never
            // less than 3 above the rest point.
            float drop = headroom >= 13.9f ? 10f : headroom + 0.5f;
            start = rest + Vector3.up * Mathf.Max(3f, drop + Mathf.Clamp(sink, 0f, 6f));
            gate.localPosition = start;

            parts.AddRange(gate.GetComponentsInChildren<Renderer>(true));

            streak = Fx.NewLine(transform, "streak"); streak.sharedMaterial = Fx.SoftLine;
            ring = Fx.NewLine(transform, "ring"); ring.sharedMaterial = Fx.SoftLine; ring.loop = true; ring.positionCount = 40; ring.enabled = false;
            dust = Fx.NewParticles(transform, "dust", 200, 0.3f);
            var flashGo = new GameObject("flash"); flashGo.transform.SetParent(transform, false); flashGo.transform.localPosition = Vector3.up;
            flash = Fx.AddLight(flashGo, HashiramaWood.Red, 8f * this.scale);
        }

        // The archway: per post a tall upright, a lacquer foot and a flared lacquer cap; across the
        // top the nuki (inset lintel), a stepped block, the kasagi beam and its lacquered cap.
        static void Build(Transform g)
        {
            Material vermilion = HashiramaWood.Vermilion, lacquer = HashiramaWood.Lacquer;
            for (int s = -1; s <= 1; s += 2)
            {
                Fx.Part(g, PrimitiveType.Cylinder, new Vector3(s * 1.9f, 2.2f, 0f), new Vector3(0.42f, 2.2f, 0.42f), Vector3.zero, vermilion);   // the upright post
                Fx.Part(g, PrimitiveType.Cylinder, new Vector3(s * 1.9f, 0.22f, 0f), new Vector3(0.56f, 0.22f, 0.56f), Vector3.zero, lacquer);   // lacquer foot
                Fx.Part(g, PrimitiveType.Cube, new Vector3(s * 2.6f, 4.74f, 0f), new Vector3(0.75f, 0.26f, 0.52f), new Vector3(0f, 0f, s * 9f), lacquer);   // flared lacquer cap at the beam's end
            }

            Fx.Part(g, PrimitiveType.Cube, new Vector3(0f, 3.54f, 0f), new Vector3(4.6f, 0.28f, 0.24f), Vector3.zero, vermilion);   // the nuki (inset lintel)
            Fx.Part(g, PrimitiveType.Cube, new Vector3(0f, 4.02f, 0f), new Vector3(0.3f, 0.66f, 0.2f), Vector3.zero, vermilion);   // the stepped block between nuki and kasagi
            Fx.Part(g, PrimitiveType.Cube, new Vector3(0f, 4.42f, 0f), new Vector3(4.9f, 0.26f, 0.42f), Vector3.zero, vermilion);   // the kasagi (the beam itself)
            Fx.Part(g, PrimitiveType.Cube, new Vector3(0f, 4.68f, 0f), new Vector3(4.7f, 0.26f, 0.52f), Vector3.zero, lacquer);     // kasagi's lacquered top cap
        }

        void Update()
        {
            t += Time.deltaTime;
            if (!landed)
            {
                // Eased in over the delay: slow at first, accelerating toward the landing.
                float k = delay > 0.01f ? Mathf.Clamp01(t / delay) : 1f;
                // k squared makes the fall accelerate, landing at exactly the delay.
                gate.localPosition = Vector3.Lerp(start, rest, k * k);
                // The streak runs ALONG the drop, from where it started to where the gate is now.
                Vector3 top = transform.TransformPoint(start + Vector3.up * DesignTop * scale * 0.5f);
                Vector3 tail = transform.TransformPoint(gate.localPosition + Vector3.up * DesignTop * scale * 0.5f);
                streak.SetPosition(0, top); streak.SetPosition(1, tail);
                Fx.SetLine(streak, HashiramaWood.Red, 0.35f * k, 2.2f * scale);
                // Land runs once, as landed switches Update to the standing branch.
                if (k >= 1f) Land();
                // Cull to where the gate sits right now.
                YamatoView.Cull(parts, transform.TransformPoint(gate.localPosition) + Vector3.up * 2.5f * scale, 3.5f * scale, ref partsHidden);
                return;
            }
            float age = t - delay;
            // A short 0.08-scale bounce in the first 0.18 s after landing; leaveAt is set once
            // stay has elapsed.
            if (leaveAt < 0) { gate.localPosition = rest + Vector3.up * (age < 0.18f ? Mathf.Sin(age / 0.18f * Mathf.PI) * 0.08f * scale : 0f); if (age >= stay) leaveAt = t; }
            else
            {
                // Sinks the whole gate height plus half a unit over 0.8 s, accelerating, so the
                // top ends below the floor.
                float u = Mathf.Clamp01((t - leaveAt) / 0.8f); gate.localPosition = rest + Vector3.down * (DesignTop * scale + 0.5f) * u * u;
                if (dust != null && UnityEngine.Random.value < 0.5f) Fx.Emit(dust, floor + transform.right * UnityEngine.Random.Range(-2.3f, 2.3f) * scale + Vector3.up * 0.1f, UnityEngine.Random.insideUnitSphere + Vector3.up * 1.5f, UnityEngine.Random.Range(0.1f, 0.25f), UnityEngine.Random.Range(0.5f, 0.9f), Fx.YamatoDirt);
                if (u >= 1f) { Destroy(gameObject); return; }
            }
            // age counts from the landing, so the streak fades out over about 0.12 s.
            Fx.SetLine(streak, HashiramaWood.Red, Mathf.Max(0f, 0.35f - age * 3f), 2.2f * scale);
            float pulse = Mathf.Clamp01(age / 0.4f);
            if (ring.enabled) { Fx.Circle(ring, floor + Vector3.up * 0.08f, Vector3.right, Vector3.forward, 4f * scale * pulse); Fx.SetLine(ring, HashiramaWood.Red, 1f - pulse, 0.3f * (1f - pulse) + 0.02f); if (pulse >= 1f) ring.enabled = false; }
            if (flash != null) flash.intensity = 6f * Mathf.Clamp01(1f - age / 0.4f);
            YamatoView.Cull(parts, transform.TransformPoint(gate.localPosition) + Vector3.up * 2.5f * scale, 3.5f * scale, ref partsHidden);
        }

        void Land()
        {
            landed = true;
            gate.localPosition = rest;
            ring.enabled = true;
            if (dust != null) for (int s = -1; s <= 1; s += 2)
            {
                Vector3 at = transform.TransformPoint(new Vector3(s * 1.9f * scale, 0.1f, 0f));
                for (int i = 0; i < 14; i++) Fx.Emit(dust, at + UnityEngine.Random.insideUnitSphere * 0.3f, UnityEngine.Random.insideUnitSphere * 2f + Vector3.up * UnityEngine.Random.Range(1f, 3f), UnityEngine.Random.Range(0.15f, 0.35f), UnityEngine.Random.Range(0.5f, 1f), UnityEngine.Random.value < 0.6f ? Fx.YamatoDirt : new Color(0.62f, 0.55f, 0.48f, 0.8f));
            }
            if (dust != null) for (int i = 0; i < 16; i++) { Vector2 d = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(0.5f, 3f * scale); Fx.Emit(dust, floor + new Vector3(d.x, 0.1f, d.y), new Vector3(d.x, 0f, d.y).normalized * UnityEngine.Random.Range(2f, 4f) + Vector3.up * 0.6f, UnityEngine.Random.Range(0.15f, 0.35f), UnityEngine.Random.Range(0.4f, 0.8f), Fx.YamatoDirt); }

            Fx.PlaySound(sound, floor); Fx.Shake(floor, 14f, 0.25f);
        }

        float leaveAt = -1f;
        readonly System.Collections.Generic.List<Renderer> parts = new System.Collections.Generic.List<Renderer>();
    }

    // Holds a creature frozen for a set time after a delay.
    internal class HashiramaPinFx : MonoBehaviour
    {
        NpcBehaviour npc;
        float seconds, delay, t;
        int key;

        public void Init(uint npcId, float seconds, float delay)
        {
            npc = YamatoHelpers.NpcById(npcId); this.seconds = Mathf.Clamp(seconds, 0.2f, 120f); this.delay = Mathf.Clamp(delay, 0f, 5f);
            if (npc == null) { Destroy(gameObject); return; }   // already gone before the pin landed
        }

        void Update()
        {
            t += Time.deltaTime;
            if (npc == null || npc.IsKilled) { Destroy(gameObject); return; }
            // The freeze is added once after the delay; key 0 means no hold placed yet.
            if (key == 0 && t >= delay) key = YamatoFreeze.Add(npc, seconds);
            // The extra 0.1 s keeps the object alive slightly past the freeze it placed.
            if (t >= delay + seconds + 0.1f) { Destroy(gameObject); return; }
        }

        // Release the hold this pin placed, if any.
        void OnDestroy() { if (npc != null && key != 0) YamatoFreeze.Remove(npc, key); key = 0; }
    }
}
