using UnityEngine;

namespace JujutsuWand
{
    // Two giant hands rise from below the floor on either side of the ward, then slam down flat onto it and sink away.
    internal class RobinHandsFx : OnePieceAnim
    {
        private OnePieceSpell spell;
        private Vector3 floor;
        private float radius;
        private float delay;
        private Vector3 side;       // across the ward, on the floor plane (the cast direction, turned)
        private Transform left;
        private Transform right;
        private bool slammed;
        private ParticleSystem debris;

        public void Init(OnePieceSpell spell, Vector3 floor, float radius, float delay, Vector3 flat)
        {
            Hook();
            this.spell = spell;
            this.floor = floor;
            this.radius = radius;
            this.delay = delay;
            // A zero cast direction has no usable side, so forward is used instead.
            if (flat.sqrMagnitude < 0.0001f) flat = Vector3.forward;
            // Up crossed with the cast direction gives the floor line at right angles to it, and
            // the hands face each other along that line.
            side = Vector3.Cross(Vector3.up, flat.normalized);
            transform.position = floor;
            left = Hand(-1);
            right = Hand(1);
            debris = Fx.NewParticles(transform, "debris", 200, 1f);
            // Even and odd bursts alternate between the two hands' spots, 0.7 of the radius out.
            for (int i = 0; i < 40; i++)
                Fx.Emit(debris, floor + side * radius * (i % 2 == 0 ? 0.7f : -0.7f) + Random.insideUnitSphere * 0.6f, Vector3.up * Random.Range(2f, 5f) + Random.insideUnitSphere, Random.Range(0.1f, 0.25f), 0.8f, Fx.RobinPetal);
        }

        // a forearm, palm, four fingers and a thumb, facing in toward the middle of the ward and starting below the floor
        private Transform Hand(int s)
        {
            Material skin = OnePieceFx.Solid(Fx.RobinSkin, 0.05f);
            // Hand size follows the ward: radius 6 gives scale 2, and radius 1 gives the minimum
            // of 0.6.
            float scale = Mathf.Clamp(radius / 3f, 0.6f, 4f);
            Transform root = new GameObject(s < 0 ? "left" : "right").transform;
            root.SetParent(transform, false);
            Fx.Part(root, PrimitiveType.Cylinder, new Vector3(0f, -0.9f * scale, 0f), new Vector3(0.55f * scale, 0.9f * scale, 0.55f * scale), Vector3.zero, skin);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 0.2f * scale, 0f), new Vector3(1.3f * scale, 1.4f * scale, 0.45f * scale), Vector3.zero, skin);
            for (int i = 0; i < 4; i++)
                Fx.Part(root, PrimitiveType.Capsule, new Vector3((-0.45f + i * 0.3f) * scale, 1.25f * scale, 0.05f * scale), new Vector3(0.24f * scale, 0.55f * scale, 0.24f * scale), Vector3.zero, skin);
            // The thumb goes on the side away from s, angled 50 degrees toward that side.
            Fx.Part(root, PrimitiveType.Capsule, new Vector3(0.75f * scale * -s, 0.3f * scale, 0.15f * scale), new Vector3(0.24f * scale, 0.45f * scale, 0.24f * scale), new Vector3(0f, 0f, 50f * s), skin);
            root.rotation = Quaternion.LookRotation(-side * s, Vector3.up);
            // Each hand starts 3 * scale below the floor, so it is hidden until it rises.
            root.position = floor + side * s * radius * 0.75f + Vector3.down * 3f * scale;
            return root;
        }

        private void Update()
        {
            t += Time.deltaTime;
            // This must stay the same formula as in Hand, or the hands would jump when the rise
            // starts.
            float scale = Mathf.Clamp(radius / 3f, 0.6f, 4f);
            // With a delay of 0 or less the rise is skipped and the slam starts at once, so t /
            // delay is never worked out.
            if (t < delay)
            {
                float lift = Mathf.SmoothStep(0f, 1f, t / delay);
                for (int i = -1; i <= 1; i += 2)
                {
                    Transform h = i < 0 ? left : right;
                    h.position = floor + side * i * radius * 0.75f + Vector3.up * Mathf.Lerp(-3f * scale, radius * 0.7f, lift);
                    h.rotation = Quaternion.LookRotation(-side * i, Vector3.up) * Quaternion.Euler(0f, 0f, -i * 20f * lift);
                }
                return;
            }
            // slam: from the raised position in toward the middle, tipping flat onto the floor
            float fall = Mathf.Clamp01((t - delay) / 0.15f);
            for (int i = -1; i <= 1; i += 2)
            {
                Transform h = i < 0 ? left : right;
                h.position = floor + side * i * Mathf.Lerp(radius * 0.75f, radius * 0.25f, fall) + Vector3.up * Mathf.Lerp(radius * 0.7f, 0.5f * scale, fall);
                h.rotation = Quaternion.LookRotation(-side * i, Vector3.up) * Quaternion.Euler(Mathf.Lerp(0f, 80f, fall), 0f, -i * 20f);
            }
            // The flag keeps the impact effects and sound to one frame.
            if (!slammed && fall >= 1f)
            {
                slammed = true;
                OnePieceFx.Ring(floor, radius * 1.1f, 0.6f, Fx.RobinPetal, 0.35f);
                OnePieceFx.Burst(floor + Vector3.up * 0.5f, radius * 0.7f, new Color(0.75f, 0.68f, 0.6f, 0.9f), Fx.RobinPetalDeep, 60);
                Fx.RobinPetals(floor + Vector3.up, radius * 0.6f, 40);
                Fx.GamePoof(floor + Vector3.up * 0.5f, radius * 0.4f);
                Fx.Shake(floor, radius * 4f, 0.6f);
                if (spell != null && spell.spellData != null) Fx.PlaySound(spell.spellData.impactEvent, floor);
            }
            // then they sink through the floor and the effect is removed
            float settle = Mathf.Clamp01((t - delay - 0.5f) / 0.6f);
            if (settle > 0f)
            {
                left.position += Vector3.down * Time.deltaTime * 6f * scale;
                right.position += Vector3.down * Time.deltaTime * 6f * scale;
            }
            if (settle >= 1f) Destroy(gameObject);
        }
    }

    // The path of the summoned guardian: it charges out from the caster, then eases over into a circle around the caster.
    internal static class PatronusPath
    {
        public const float ChargeTime = 1.1f;
        public const float ChargeDistance = 11f;
        public const float ReturnTime = 0.9f;
        public const float OrbitRadius = 2.6f;
        public const float OrbitSpeed = 1.7f;

        // Where the guardian is, t since it appeared, along dir from start: charges out (slowing as it goes), then blends from
        // the end of the charge into its orbit around the caster over ReturnTime, and keeps orbiting.
        public static Vector3 Position(Vector3 start, Vector3 dir, Vector3 casterPos, float t)
        {
            if (t <= ChargeTime)
            {
                float u = t / ChargeTime;
                // This is an ease-out: at half the charge time the guardian has covered three
                // quarters of the distance.
                u = 1f - (1f - u) * (1f - u);
                return start + dir * (ChargeDistance * u);
            }
            // This equals the charge position at t = ChargeTime, so the blend starts with no jump.
            Vector3 far = start + dir * ChargeDistance;
            float dt = t - ChargeTime;
            // The orbit angle starts at dir's heading and grows by 1.7 radians each second, so the
            // guardian begins circling on the side it charged toward.
            float a = Mathf.Atan2(dir.z, dir.x) + dt * OrbitSpeed;
            Vector3 orbit = casterPos + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * OrbitRadius;
            // From t = 2.0 on, the guardian is purely orbiting.
            if (dt < ReturnTime) return Vector3.Lerp(far, orbit, Mathf.SmoothStep(0f, 1f, dt / ReturnTime));
            return orbit;
        }
    }
}
