/*
 * Runs the per-caster visuals of a timed power: a ring of orbs circling behind a pawn, a row of
 * orbs fixed to the local player's camera, and an optional hair tint. Instances live in a static
 * table keyed by the pawn's net id, which is how the static Begin, Fire, Block and End calls find
 * them. Begin replaces any existing entry for that id. Fire sends the last ring orb off as a shot
 * and trims the ring and camera row to the remaining count. Finish restores the hair and starts a
 * 0.45-second shrink, after which LateUpdate destroys the object; round start and round end
 * destroy every instance.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class ObitoTenTailsFx : MonoBehaviour
    {
        /// <summary>
        /// Holds one live instance per net id. OnDestroy removes an entry only if it still points
        /// at the dying instance, so a replaced effect never unregisters its replacement.
        /// </summary>
        private static readonly Dictionary<uint, ObitoTenTailsFx> Active = new Dictionary<uint, ObitoTenTailsFx>();
        /// <summary>
        /// Ensures the round-event handlers are subscribed only once.
        /// </summary>
        private static bool hooked;

        private Pawn pawn;
        private uint id;
        private float until;
        private float endAt = -1f;
        private float t;
        private float pulse;
        private readonly List<Transform> ring = new List<Transform>();
        private readonly List<Transform> hud = new List<Transform>();
        private Transform hudRoot;
        private Material orbMat, haloMat, hudMat, hudHaloMat;
        private ObitoHairTint hair;

        /// <summary>Open a Ten-Tails cast for 'pawn': a ring of dark orbs behind them,
        /// a row of orbs on the local player's camera, optional white hair, and the
        /// cast sound.</summary>
        public static void Begin(Pawn pawn, float seconds, int orbs, bool whiteHair,
            EventReference sound)
        {
            if (pawn == null) return;
            Hook();
            uint ownerId = pawn.netId;
            Fx.PlaySound(sound, pawn.transform.position);
            // A repeat cast for the same pawn finishes the old effect first. This restores its
            // hair before the new tint records the "original" colours.
            if (Active.TryGetValue(ownerId, out var old) && old != null)
            {
                old.Finish();
                Destroy(old.gameObject);
            }
            var go = new GameObject("MOD_ObitoTenTails");
            var f = go.AddComponent<ObitoTenTailsFx>();
            f.pawn = pawn;
            f.id = ownerId;
            // Adds half a second past the power's length before LateUpdate finishes the effect on
            // its own.
            f.until = Time.time + seconds + 0.5f;
            Active[ownerId] = f;
            // The orb count is clamped to the range 1 to 12.
            f.Build(Mathf.Clamp(orbs, 1, 12), whiteHair);
        }

        /// <summary>One orb leaves the ring for 'target'; 'left' is the count remaining.</summary>
        public static void Fire(uint id, Vector3 target, float travel, int left, EventReference sound)
        {
            // With no active ring for this id, only a near-instant blast plays at the target: it
            // starts half a unit above and uses the 0.05 s minimum travel.
            if (!Active.TryGetValue(id, out var f) || f == null)
            {
                ObitoOrbShotFx.Launch(null, target + Vector3.up * 0.5f, target, 0.05f, sound);
                return;
            }
            f.FireOne(target, travel, Mathf.Max(0, left), sound);
        }

        public static void Block(uint id, Vector3 at)
        {
            if (!Active.TryGetValue(id, out var f) || f == null) return;
            // The pulse briefly swells the ring orbs. LateUpdate decays it by 3 per second, so one
            // block lasts about a third of a second.
            f.pulse = 1f;
            var center = f.pawn != null ? Fx.ObitoCenter(f.pawn) : at;
            // Flattening makes the block ring stand upright, facing horizontally away from the
            // caster's centre. If 'at' is straight above or below the centre, the vector is zero
            // and the ring lies flat instead.
            var outward = at - center;
            outward.y = 0f;
            ObitoRingFx.Spawn(at, outward, 0.08f, 0.85f, 0.35f, Fx.ObitoSwirlEdge, false);
        }

        /// <summary>Close the overlay early (the power is over or was cancelled).</summary>
        public static void End(uint id)
        {
            if (Active.TryGetValue(id, out var f) && f != null) f.Finish();
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            // Both round start and round end destroy every instance. OnDestroy then restores hair
            // and frees the materials.
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }

        private static void EndAll()
        {
            var all = new List<ObitoTenTailsFx>(Active.Values);
            foreach (var f in all) if (f != null) Destroy(f.gameObject);
        }

        private void Build(int orbs, bool whiteHair)
        {
            orbMat = Fx.Solid(new Color(0.015f, 0.015f, 0.02f, 1f), 0f, false);
            Fx.SetSmoothness(orbMat, 0.95f, -1f);
            haloMat = Fx.Tinted(new Color(Fx.ObitoSwirlEdge.r, Fx.ObitoSwirlEdge.g,
                Fx.ObitoSwirlEdge.b, 0.16f));
            for (int i = 0; i < orbs; i++)
            {
                // Each orb is a tiny parent sphere whose scale Place sets every frame. Its child
                // halo is 1.35 times the parent's size and uses the translucent halo material.
                var parent = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero,
                    Vector3.one * 0.01f, Vector3.zero, orbMat);
                parent.name = "MOD_orb";
                Fx.Part(parent.transform, PrimitiveType.Sphere, Vector3.zero,
                    Vector3.one * 1.35f, Vector3.zero, haloMat);
                ring.Add(parent.transform);
            }
            if (whiteHair) hair = ObitoHairTint.Apply(pawn, new Color(0.95f, 0.95f, 0.97f, 1f));
            // Only the local player's own cast gets the camera row.
            if (pawn.isLocalPlayer) BuildHud(orbs);
            // With t still 0, appear is 0, so the orbs start at zero size and grow in over half a
            // second.
            Place(0f);
        }

        private void BuildHud(int orbs)
        {
            Transform cam = null;
            // The camera lookup is guarded: any failure falls back to Camera.main, and with no
            // camera at all the row is skipped.
            try
            {
                if (pawn.PawnCamera != null && pawn.PawnCamera.camTransform != null)
                    cam = pawn.PawnCamera.camTransform;
            }
            catch (System.Exception) { cam = null; }
            if (cam == null && Camera.main != null) cam = Camera.main.transform;
            if (cam == null) return;
            hudMat = Fx.Tinted(new Color(0.05f, 0.03f, 0.08f, 0.95f));
            hudHaloMat = Fx.Tinted(new Color(Fx.ObitoSwirlEdge.r, Fx.ObitoSwirlEdge.g,
                Fx.ObitoSwirlEdge.b, 0.4f));
            hudRoot = new GameObject("MOD_ObitoOrbHud").transform;
            hudRoot.SetParent(cam, false);
            // Parented to the camera slightly above and in front of it, so the row stays in view.
            hudRoot.localPosition = new Vector3(0f, 0.26f, 0.75f);
            for (int i = 0; i < orbs; i++)
            {
                // Centres the row on the camera. With 3 orbs, x is −0.045, 0 and 0.045.
                float x = (i - (orbs - 1) * 0.5f) * 0.045f;
                var p = Fx.Part(hudRoot, PrimitiveType.Sphere, new Vector3(x, 0f, 0f),
                    Vector3.one * 0.026f, Vector3.zero, hudMat);
                Fx.Part(p.transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 1.45f,
                    Vector3.zero, hudHaloMat);
                hud.Add(p.transform);
            }
        }

        private void FireOne(Vector3 target, float travel, int left, EventReference sound)
        {
            Transform orb = null;
            if (ring.Count > 0)
            {
                // The last orb added is the first one fired.
                orb = ring[ring.Count - 1];
                ring.RemoveAt(ring.Count - 1);
            }
            // With no ring orb left, the shot starts from the pawn's centre and plays without a
            // visible orb or trail.
            ObitoOrbShotFx.Launch(orb, orb != null ? orb.position : Fx.ObitoCenter(pawn),
                target, travel, sound);
            // 'left' sets the remaining count: extra ring or camera orbs are destroyed so both
            // match it. If 'left' is higher than what is shown, nothing is added.
            while (ring.Count > left)
            {
                var o = ring[ring.Count - 1];
                ring.RemoveAt(ring.Count - 1);
                if (o != null) Destroy(o.gameObject);
            }
            while (hud.Count > left)
            {
                var o = hud[hud.Count - 1];
                hud.RemoveAt(hud.Count - 1);
                if (o != null) Destroy(o.gameObject);
            }
        }

        private void Finish()
        {
            // Only the first Finish sets endAt, so repeated End calls do not restart the shrink.
            if (endAt < 0f) endAt = Time.time;
            if (hair != null)
            {
                hair.Restore();
                hair = null;
            }
            // The camera row disappears at once, while the ring shrinks over the fade.
            if (hudRoot != null) Destroy(hudRoot.gameObject);
        }

        private void LateUpdate()
        {
            t += Time.deltaTime;
            if (pawn == null)
            {
                Destroy(gameObject);
                return;
            }
            // Death or timeout triggers Finish only once, because endAt is then set.
            if (endAt < 0f && (pawn.IsDead || Time.time >= until)) Finish();
            // vanish climbs from 0 to 1 over 0.45 s after Finish. For example, 0.225 s in, the
            // orbs are at half size.
            float vanish = endAt >= 0f ? Mathf.Clamp01((Time.time - endAt) / 0.45f) : 0f;
            if (vanish >= 1f)
            {
                Destroy(gameObject);
                return;
            }
            pulse = Mathf.MoveTowards(pulse, 0f, Time.deltaTime * 3f);
            Place(vanish);
        }

        private void Place(float vanish = 0f)
        {
            if (pawn == null) return;
            float scale = Fx.ObitoScale(pawn);
            float appear = Mathf.Clamp01(t / 0.5f);
            var facing = Fx.ObitoFlatFacing(pawn);
            var side = Vector3.Cross(Vector3.up, facing).normalized;
            // Ring centre is the chest raised 0.18 and pushed 0.42 back along the flat facing,
            // both scaled with the pawn.
            var core = Bones.Position(pawn, HumanBodyBones.Chest) + Vector3.up * 0.18f * scale
                - facing * 0.42f * scale;
            // The radius grows from 30% to full over the first 0.5 s, along with appear.
            float radius = 0.52f * scale * Mathf.Lerp(0.3f, 1f, appear);
            int count = ring.Count;
            for (int i = 0; i < count; i++)
            {
                var orb = ring[i];
                if (orb == null) continue;
                // Orbs are spaced evenly by the current count, so the ring closes up as orbs are
                // fired. The whole ring turns at 0.55 rad/s in the upright plane spanned by the
                // pawn's side and up.
                float ang = t * 0.55f + i * Mathf.PI * 2f / Mathf.Max(1, count);
                var o = (side * Mathf.Cos(ang) + Vector3.up * Mathf.Sin(ang)) * radius;
                // A small vertical bob, phase-shifted per orb index so the orbs don't move in
                // step.
                orb.position = core + o + Vector3.up * 0.02f * scale * Mathf.Sin(t * 2f + i);
                // Example: with scale 1, fully appeared, no vanish and pulse 1, the size is 0.2 ×
                // 1.35 = 0.27.
                orb.localScale = Vector3.one * 0.2f * scale * appear * (1f - vanish) * (1f + 0.35f * pulse);
            }
        }

        private void OnDestroy()
        {
            if (Active.TryGetValue(id, out var f) && f == this) Active.Remove(id);
            // Repeats Finish's hair and camera-row cleanup because destruction can happen without
            // Finish, for example from round events or a missing pawn.
            if (hair != null) hair.Restore();
            if (hudRoot != null) Destroy(hudRoot.gameObject);
            if (orbMat != null) Destroy(orbMat);
            if (haloMat != null) Destroy(haloMat);
            if (hudMat != null) Destroy(hudMat);
            if (hudHaloMat != null) Destroy(hudHaloMat);
        }
    }
}
