/*
 * Keeps one bubbling particle effect per target id, tracked in the static Active map; Show either
 * extends that id's entry or creates a new effect object. Update ends the effect when its time is
 * up, the target object is gone or its pawn is dead, then removes the map entry and destroys the
 * object after 1.2 s. While running, it re-reads the target's box every 0.3 s and emits about 14
 * bubbles per second at random points inside it.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Bubbles through a poisoned body for a while. There is one per target;
    // showing it again only extends the time. It ends on its own when the
    // time runs out, the target is gone or the player is dead. Bounds are
    // re-read at a few hertz, not every frame.
    internal class SasoriPoisonFx : MonoBehaviour
    {
        /// <summary>
        /// Keyed by target id. Only the effect an entry points to can remove it, so an older effect
        /// never drops its replacement.
        /// </summary>
        private static readonly Dictionary<uint, SasoriPoisonFx> Active = new Dictionary<uint, SasoriPoisonFx>();

        private uint id;
        private GameObject target;
        private Pawn pawn;
        private float until;
        private float acc;
        private float nextBounds;
        private Bounds bounds;
        private bool ending;
        private ParticleSystem bubbles;

        public static void Show(uint targetId, float seconds)
        {
            seconds = Mathf.Clamp(seconds, 0.2f, 120f);
            // An ending entry is not reused, and a fresh effect replaces it. Extending keeps the
            // later end time: with 5 s left, a 2 s Show still ends in 5 s.
            if (Active.TryGetValue(targetId, out var existing) && existing != null && !existing.ending)
            {
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                return;
            }
            GameObject go = SasoriLook.Find(targetId);
            if (go == null) return;
            var fx = new GameObject("MOD_SasoriPoison").AddComponent<SasoriPoisonFx>();
            fx.id = targetId;
            fx.target = go;
            fx.pawn = go.GetComponent<Pawn>();
            fx.until = Time.time + seconds;
            fx.bubbles = Fx.NewParticles(fx.transform, "bubbles", 160, -0.05f);
            Active[targetId] = fx;
        }

        private void Update()
        {
            if (ending) return;
            if (target == null || Time.time >= until || (pawn != null && pawn.IsDead))
            {
                ending = true;
                if (Active.TryGetValue(id, out var cur) && cur == this) Active.Remove(id);
                Destroy(gameObject, 1.2f);
                return;
            }

            if (Time.time >= nextBounds)
            {
                nextBounds = Time.time + 0.3f;
                if (pawn != null)
                {
                    float s = SasoriHelpers.Scale(pawn);
                    // Pawn box of 0.5 × 1.8 × 0.5 times scale, centred 0.9 × scale above the
                    // pawn's position.
                    bounds = new Bounds(pawn.transform.position + Vector3.up * 0.9f * s,
                        new Vector3(0.5f, 1.8f, 0.5f) * s);
                }
                else
                {
                    bounds = Transmute.BoundsOf(target);
                }
                // Near-empty bounds fall back to a unit cube 0.6 above the target.
                if (bounds.size.sqrMagnitude < 0.01f)
                    bounds = new Bounds(target.transform.position + Vector3.up * 0.6f, Vector3.one);
            }

            // Fractional accumulator at 14 per second; at 60 fps that is one bubble about every
            // four to five frames.
            acc += Time.deltaTime * 14f;
            float ceiling = bounds.max.y;
            // In first person the top is held 0.45 below the view origin.
            if (pawn != null && Bones.InFirstPerson(pawn))
                ceiling = Mathf.Min(ceiling, pawn.LookOrigin.y - 0.45f);
            while (acc >= 1f)
            {
                acc -= 1f;
                var pos = new Vector3(
                    UnityEngine.Random.Range(bounds.min.x, bounds.max.x),
                    UnityEngine.Random.Range(bounds.min.y + bounds.size.y * 0.2f, ceiling),
                    UnityEngine.Random.Range(bounds.min.z, bounds.max.z));
                // About 20 percent sink in a darker green instead of rising.
                bool upward = UnityEngine.Random.value < 0.2f;
                Fx.Emit(bubbles, pos, upward ? Vector3.down * UnityEngine.Random.Range(0.6f, 1.2f)
                    : Vector3.up * UnityEngine.Random.Range(0.3f, 0.9f) + UnityEngine.Random.insideUnitSphere * 0.1f,
                    UnityEngine.Random.Range(0.05f, 0.13f), UnityEngine.Random.Range(0.5f, 0.9f),
                    upward ? new Color(0.25f, 0.6f, 0.15f, 0.8f) : new Color(0.5f, 1f, 0.35f, 0.7f));
            }
        }

        private void OnDestroy()
        {
            if (Active.TryGetValue(id, out var cur) && cur == this) Active.Remove(id);
        }
    }
}
