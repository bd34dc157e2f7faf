/*
 * Shows a charging orb at a pawn's hand, at most one per pawn. Begin ends any orb the pawn already
 * has, creates a new one and records it in the static Active map; End removes that orb and
 * destroys it. Each frame, LateUpdate moves the orb to the hand, grows it in over 0.25 s, shimmers
 * its shell, spins its rings and emits sparks along its path. From 2.1 s it shrinks the orb to
 * nothing at MaxLife. Whichever way an orb ends, it removes itself from Active only if it is still
 * the registered one, and it destroys the materials it made.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The blue ball, on your hand: a glowing core inside a translucent chakra shell with spinning
    // rings on it, light, and sparks drifting off as it swells. It's held for roughly two seconds of
    // charging.
    internal class MinatoHeldOrbFx : MonoBehaviour
    {
        private const float MaxLife = 2.5f; // a hard stop in case the end of the charge is ever missed
        /// <summary>
        /// One orb per pawn. Entries are removed by End, by LateUpdate's expiry and by OnDestroy.
        /// </summary>
        private static readonly Dictionary<Pawn, MinatoHeldOrbFx> Active = new Dictionary<Pawn, MinatoHeldOrbFx>();
        /// <summary>
        /// rings and axes are parallel lists: ring i spins about axes[i].
        /// </summary>
        private readonly List<Transform> rings = new List<Transform>();
        private readonly List<Vector3> axes = new List<Vector3>();
        private readonly List<Material> materials = new List<Material>();
        private Pawn pawn;
        private float t;
        private Color blue;
        private Transform orb;
        private Transform shell;
        private Light glow;
        private ParticleSystem sparks;
        /// <summary>
        /// Position on the previous frame, used to spread sparks along the path moved.
        /// </summary>
        private Vector3 last;

        public static void Begin(Pawn pawn, float lighten)
        {
            if (pawn == null || Fx.LineMaterial == null) return;
            // Replaces rather than stacks: the old orb is removed before the new one is
            // registered.
            End(pawn);
            GameObject go = new GameObject("MOD_MinatoHeldOrb");
            MinatoHeldOrbFx fx = go.AddComponent<MinatoHeldOrbFx>();
            fx.Init(pawn, lighten);
            Active[pawn] = fx;
        }

        public static void End(Pawn pawn)
        {
            MinatoHeldOrbFx fx;
            if (pawn == null || !Active.TryGetValue(pawn, out fx)) return;
            Active.Remove(pawn);
            if (fx != null) Object.Destroy(fx.gameObject);
        }

        private void Init(Pawn pawn, float lighten)
        {
            this.pawn = pawn;
            // lighten blends the blue toward white, clamped to 0..1.
            blue = Color.Lerp(Fx.ChakraBlue, Color.white, Mathf.Clamp01(lighten));

            orb = new GameObject("orb").transform;
            orb.SetParent(transform, false);
            Material coreMat = Fx.Tinted(Color.Lerp(Fx.ChakraCore, Color.white, 0.5f));
            materials.Add(coreMat);
            Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.26f, Vector3.zero, coreMat);
            Material shellMat = Fx.Tinted(new Color(blue.r, blue.g, blue.b, 0.45f));
            materials.Add(shellMat);
            shell = Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.6f, Vector3.zero, shellMat).transform;

            // Three loops of light around the core, each spinning about an axis of its own.
            for (int i = 0; i < 3; i++)
            {
                GameObject ring = new GameObject("ring");
                ring.transform.SetParent(orb, false);
                LineRenderer ln = ring.AddComponent<LineRenderer>();
                // Local space, so the rings follow the orb's position, rotation and scale.
                ln.useWorldSpace = false;
                ln.loop = true;
                ln.positionCount = 24;
                ln.sharedMaterial = Fx.SoftLine;
                ln.widthMultiplier = 0.06f;
                ln.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                ln.receiveShadows = false;
                ln.startColor = new Color(0.92f, 0.98f, 1f, 0.9f);
                ln.endColor = ln.startColor;
                for (int p = 0; p < 24; p++)
                {
                    float a = p / 24f * Mathf.PI * 2f;
                    // Each ring is a flat circle of radius 0.38 in its own XZ plane, and the
                    // random axis tilts its spin.
                    ln.SetPosition(p, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.38f);
                }
                rings.Add(ring.transform);
                axes.Add(Random.onUnitSphere);
            }
            glow = Fx.AddLight(gameObject, Color.Lerp(new Color(0.4f, 0.7f, 1f), Color.white, 0.4f), 6f);
            sparks = Fx.NewParticles(transform, "sparks", 300, 0.3f);
            transform.position = Hand();
            last = transform.position;
        }

        // A little out past the palm along the direction you're facing, out of the model's own hand.
        private Vector3 Hand()
        {
            if (pawn == null) return transform.position;
            return Bones.Hand(pawn, false) + Bones.Facing(pawn) * 0.15f;
        }

        private void LateUpdate()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || t >= MaxLife)
            {
                MinatoHeldOrbFx cur;
                // Checks identity so that a newer orb for this pawn stays registered.
                if (pawn != null && Active.TryGetValue(pawn, out cur) && cur == this) Active.Remove(pawn);
                Object.Destroy(gameObject);
                return;
            }
            transform.position = Hand();
            // grow reaches 1 at 0.25 s, taking the orb's scale from 0.2 to 1.15.
            float grow = Mathf.Clamp01(t / 0.25f);
            // Shrinks away as the charge ends rather than winking out at once.
            float pop = 1f - Mathf.Clamp01((t - 2.1f) / 0.4f);
            // pop falls from 1 at 2.1 s to 0 at 2.5 s, matching MaxLife. For example, at 2.3 s the
            // orb is half size.
            orb.localScale = Vector3.one * Mathf.Lerp(0.2f, 1.15f, grow) * pop;
            if (shell != null)
                shell.localScale = Vector3.one * (0.6f + 0.07f * Mathf.Sin(t * 40f));
            for (int i = 0; i < rings.Count; i++)
                rings[i].localRotation = Quaternion.AngleAxis(t * (600f + 200f * i), axes[i]);
            if (glow != null) glow.intensity = 5f * grow * pop;

            Vector3 pos = transform.position;
            // Moving more than 0.1 units in a frame (0.01 squared) emits four sparks instead of
            // one. They are spread between the old and new positions, so a fast move leaves a
            // trail.
            int burst = (pos - last).sqrMagnitude > 0.01f ? 4 : 1;
            for (int i = 0; i < burst; i++)
            {
                Vector3 origin = Vector3.Lerp(last, pos, Random.value) + Random.insideUnitSphere * 0.15f;
                Fx.Emit(sparks, origin, Random.insideUnitSphere * 0.5f, Random.Range(0.06f, 0.16f), Random.Range(0.2f, 0.35f),
                    Random.value < 0.5f ? blue : Color.white);
            }
            last = pos;
        }

        private void OnDestroy()
        {
            MinatoHeldOrbFx cur;
            // Same identity check as LateUpdate, so destroying a replaced orb never unregisters
            // its successor.
            if (pawn != null && Active.TryGetValue(pawn, out cur) && cur == this) Active.Remove(pawn);
            foreach (Material m in materials)
                if (m != null) Destroy(m);
        }
    }
}
