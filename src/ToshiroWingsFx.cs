/*
 * Shows ice wings on a fused pawn for a while, keeping at most one set per pawn netId in Active.
 * Start either extends a running set's end time or creates and initialises a new one, and Stop,
 * round start or round end destroy the wings early. Each frame Update places them behind the chest
 * bone, flaps them, hides them for the local player in first person and drifts frost motes.
 * OnDestroy unsubscribes, clears its own map entry and frees the feather materials.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Toshiro's ice wings while fused — a pair of feather-shaped wings that trail from
    /// the back and flap gently. Hidden for the local player in first person.
    /// </summary>
    class ToshiroWingsFx : MonoBehaviour
    {
        static readonly Dictionary<uint, ToshiroWingsFx> Active = new Dictionary<uint, ToshiroWingsFx>();
        readonly List<Material> mats = new List<Material>();
        Pawn pawn;
        /// <summary>
        /// The netId is cached in Init so OnDestroy can clear the Active entry even after the pawn
        /// is gone.
        /// </summary>
        uint id;
        float until;
        float t;
        Transform wings;
        Transform left, right;
        ParticleSystem frost;

        public static void Start(Pawn pawn, float seconds)
        {
            if (Active.TryGetValue(pawn.netId, out ToshiroWingsFx existing) && existing != null)
            {
                // Recasting never shortens the wings: with 3 s left, a 2 s cast still leaves 3 s.
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                return;
            }
            var fx = new GameObject("MOD_ToshiroWings").AddComponent<ToshiroWingsFx>();
            fx.Init(pawn, seconds);
            Active[pawn.netId] = fx;
        }

        public static void Stop(Pawn pawn)
        {
            if (pawn != null && Active.TryGetValue(pawn.netId, out ToshiroWingsFx fx) && fx != null)
                Object.Destroy(fx.gameObject);
        }

        void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            id = pawn.netId;
            // The lifetime is clamped to between 0.5 and 300 s.
            until = Time.time + Mathf.Clamp(seconds, 0.5f, 300f);
            wings = new GameObject("wings").transform;
            wings.SetParent(transform, false);
            left = Wing(-1f);
            right = Wing(1f);
            frost = Fx.NewParticles(transform, "frost", 400, 0.05f);
            ToshiroKit.Flash(pawn.transform.position + Vector3.up, 1.8f, new Color(0.8f, 0.95f, 1f, 0.5f), 0.5f);
            Fx.IceShatter(pawn.transform.position + Vector3.up, 2f);
            // Both round start and round end destroy the wings; OnDestroy unsubscribes these
            // handlers.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        Transform Wing(float side)
        {
            var root = new GameObject("wing").transform;
            root.SetParent(wings, false);
            // Each wing root sits 0.15 to its side and 0.15 behind the centre of the wings.
            root.localPosition = new Vector3(side * 0.15f, 0f, -0.15f);
            // A fan of feathers sweeping up and out, alternating ice glass and pale blue.
            for (int i = 0; i < 5; i++)
            {
                // The feathers fan from 20 to 92 degrees above horizontal and shorten from 1.6 to
                // 0.88; the roll tips the upright quill toward its side, so the first left feather
                // rolls 70 degrees.
                float angle = 20f + i * 18f;                       // above the horizon
                float length = 1.6f - i * 0.18f;
                var feather = new GameObject("feather").transform;
                feather.SetParent(root, false);
                feather.localRotation = Quaternion.Euler(0f, side * 25f, -side * (90f - angle));
                // The box is offset along the feather so it grows out from the wing root.
                ToshiroKit.Glow(feather, PrimitiveType.Cube,
                    new Vector3(0f, length * 0.5f, 0f),            // grow along the quill
                    new Vector3(0.12f, length, 0.04f),
                    Vector3.zero,
                    i % 2 == 0 ? Fx.IceGlass : new Color(0.8f, 0.95f, 1f, 0.6f), mats);
            }
            return root;
        }

        /// <summary>
        /// The null check skips a handler call that reaches a component Unity has already
        /// destroyed.
        /// </summary>
        void Kill() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                if (pawn != null)
                    Fx.IceShatter(pawn.transform.position + Vector3.up * 1.3f, 1.5f);
                Destroy(gameObject);
                return;
            }

            // Falls back from UpperChest to Chest, and then to 1.3 units above the root.
            Transform chest = Bones.Get(pawn, HumanBodyBones.UpperChest)
                              ?? Bones.Get(pawn, HumanBodyBones.Chest);
            Vector3 base0 = chest != null ? chest.position
                                          : pawn.transform.position + Vector3.up * 1.3f;
            Vector3 fwd = DomainHelpers.Flat(pawn.transform.forward);
            // A near-zero flattened forward falls back to world forward, so LookRotation always
            // gets a usable direction.
            if (fwd.sqrMagnitude < 0.0001f) fwd = Vector3.forward;
            // Just behind the shoulders.
            wings.position = base0 - fwd.normalized * 0.2f;
            wings.rotation = Quaternion.LookRotation(fwd.normalized);

            // A slow flap (±8°) on each wing.
            float flap = Mathf.Sin(t * 2.2f) * 8f;
            // Opposite yaw on each side makes the pair flap symmetrically, at about one beat every
            // 2.9 s.
            left.localRotation = Quaternion.Euler(0f, flap, 0f);
            right.localRotation = Quaternion.Euler(0f, -flap, 0f);

            // The wings are hidden rather than destroyed, so leaving first person shows them
            // again.
            bool hidden = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            wings.gameObject.SetActive(!hidden);

            // A few frost motes drifting off.
            if (Random.value < 0.7f)
                Fx.Emit(frost, pawn.transform.position + Vector3.up * Random.Range(0.1f, 2f)
                        + Random.insideUnitSphere * 0.9f, Random.insideUnitSphere * 0.4f + Vector3.down * 0.3f,
                        Random.Range(0.04f, 0.1f), 1.2f,
                        Color.Lerp(Color.white, Fx.IceBlue, Random.value));
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Removes the entry only if it still points at this effect.
            if (Active.TryGetValue(id, out ToshiroWingsFx me) && me == this) Active.Remove(id);
            // FreeMats receives the materials that ToshiroKit.Glow collected for every feather.
            ToshiroKit.FreeMats(mats);
        }
    }
}
