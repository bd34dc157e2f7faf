using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;
using TMPro;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    // Darkness Powder (Malfoy): a cloud of black smoke that hides the caster while they stand in it,
    // and darkens the view of anyone else whose camera is inside it.

    internal class MalfoyPowderFx : MonoBehaviour
    {
        private Pawn caster;
        private Vector3 at;
        private float radius;
        private float seconds;
        private float t;
        private bool mine;

        private ParticleSystem smoke;
        private UnityEngine.Rendering.Volume volume;
        private UnityEngine.Rendering.VolumeProfile profile;
        private float blind;
        private string hideKey;
        private bool hiding;

        public void Init(Pawn caster, Vector3 at, float radius, float seconds, int id)
        {
            // The key carries the id, so two clouds from the same caster add and remove their own
            // hides without clearing each other's.
            hideKey = "MalfoyPowder" + id;
            this.caster = caster;
            this.at = at;
            this.radius = radius;
            this.seconds = seconds;
            // Only the caster's own client hides the caster. Every other client gets the darkening
            // volume instead.
            mine = caster != null && caster.isLocalPlayer;
            transform.position = at;

            if (Fx.LineMaterial != null)
            {
                // Smoke that fills the area.
                smoke = Fx.NewParticles(transform, "smoke", 900, -0.02f);
                // Fill the cloud at once, so it appears whole instead of building up from the
                // first few puffs.
                for (int i = 0; i < 160; i++)
                {
                    Puff(Random.Range(1.2f, 2.6f));
                }
            }

            Fx.GamePoof(at + Vector3.up, radius * 0.4f);

            // Only people other than the caster get the darkened view.
            if (!mine)
            {
                MakeVolume();
            }

            // These are static events, so they keep a reference to this component until OnDestroy
            // unsubscribes.
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
        }

        private void Puff(float life)
        {
            // Around waist height, spread through the cloud.
            Vector3 spot = at + Vector3.up * 1f + Random.insideUnitSphere * radius * 0.9f;
            // Fainter for the caster, so they can still see where they're going.
            float alpha = mine ? 0.3f : 0.85f;
            Fx.Emit(smoke, spot, Random.insideUnitSphere * 0.25f, Random.Range(1.2f, 2.4f), life, new Color(0.03f, 0.03f, 0.035f, alpha));
        }

        private void MakeVolume()
        {
            try
            {
                // Put the volume on the game's own post-process layer so the camera picks it up.
                CameraManager cams = CameraManager.Instance;
                // Without a camera manager the object keeps its default layer, and the volume is
                // still created.
                if (cams != null && cams.postProcessVolume != null)
                {
                    gameObject.layer = cams.postProcessVolume.gameObject.layer;
                }

                profile = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();
                // A hidden, unsaved asset is never cleaned up on its own; OnDestroy destroys it by
                // hand.
                profile.hideFlags = HideFlags.HideAndDontSave;

                // Nearly lightless and desaturated, so the world reads as dark rather than smoky.
                UnityEngine.Rendering.Universal.ColorAdjustments grade = profile.Add<UnityEngine.Rendering.Universal.ColorAdjustments>(true);
                // Post exposure is in EV stops, so -6 leaves about 1/64 of the light (2^-6).
                grade.postExposure.Override(-6f);
                grade.saturation.Override(-90f);

                UnityEngine.Rendering.Universal.Vignette vignette = profile.Add<UnityEngine.Rendering.Universal.Vignette>(true);
                vignette.intensity.Override(0.75f);
                // Black rather than grey: its corners close off the view on their own.
                vignette.color.Override(Color.black);

                volume = gameObject.AddComponent<UnityEngine.Rendering.Volume>();
                volume.isGlobal = true;
                volume.priority = 497f;
                volume.sharedProfile = profile;
                // It starts at zero, so nothing darkens until Update finds the camera inside the
                // cloud.
                volume.weight = 0f;
            }
            catch (Exception e)
            {
                // On failure volume stays null, and Update skips the darkening altogether.
                Plugin.Log.LogWarning("Darkness Powder: couldn't darken the view (" + e.Message + ").");
            }
        }

        private void End()
        {
            // The handler can fire after this component is already gone.
            if (this == null) return;
            if (gameObject != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // It lingers 2.5 s past the cast so the last puffs can fade. A top-up puff lives at
            // most 2.5 s.
            if (t > seconds + 2.5f)
            {
                Destroy(gameObject);
                return;
            }

            // Keep the cloud topped up while it lasts.
            if (smoke != null && t < seconds && Random.value < Time.deltaTime * 60f)
            {
                Puff(Random.Range(1.5f, 2.5f));
            }

            if (mine)
            {
                // Squared distances avoid a square root. Both points are raised by the same
                // amount, so only the horizontal and vertical offset matters. The hide drops once
                // the cloud stops being topped up.
                bool inside = caster != null && !caster.IsDead && t < seconds
                    && ((caster.transform.position + Vector3.up) - (at + Vector3.up)).sqrMagnitude < radius * radius;
                if (inside)
                {
                    // Hide the caster while they stand inside the cloud.
                    LocalHide.Add(caster, hideKey, 0.6f);
                }
                else if (hiding)
                {
                    // Only remove a hide that was actually added, rather than calling Remove every
                    // frame outside.
                    LocalHide.Remove(caster, hideKey);
                }
                // This remembers this frame's state for the next one.
                hiding = inside;
            }

            if (volume != null)
            {
                // Only strong if you're standing in it.
                bool wrapped = false;
                Camera cam = Camera.main;
                // Stays dark for 0.5 s after the cast ends, while the last smoke is still thick.
                if (cam != null && t < seconds + 0.5f)
                {
                    wrapped = (cam.transform.position - (at + Vector3.up)).sqrMagnitude < radius * radius;
                }
                // Fades in at 3 per second (about 0.33 s to full) and out at 1.5 per second (about
                // 0.67 s).
                blind = Mathf.MoveTowards(blind, wrapped ? 1f : 0f, Time.deltaTime * (wrapped ? 3f : 1.5f));
                volume.weight = blind;
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
            if (mine && caster != null)
            {
                // Destroyed while the caster stood inside, the hide would otherwise be left on.
                LocalHide.Remove(caster, hideKey);
            }
            if (profile != null)
            {
                // Components added to the profile are separate objects, so they are destroyed
                // along with the profile.
                foreach (UnityEngine.Rendering.VolumeComponent component in profile.components)
                {
                    if (component != null) Destroy(component);
                }
                Destroy(profile);
            }
        }
    }

    // Malfoy's Fiend: a fiery serpent whose head chases a goal and whose body follows the path it took.


    internal class MalfoyFiendFx : MonoBehaviour
    {
        private const int Segments = 22;
        private const float Spacing = 0.55f;

        private readonly List<Vector3> trail = new List<Vector3>();
        private readonly List<Transform> segs = new List<Transform>();
        private readonly List<Material> owned = new List<Material>();
        /// <summary>
        /// Keyed by id so that MoveTo and End can reach a serpent from elsewhere by id alone.
        /// </summary>
        private static readonly Dictionary<int, MalfoyFiendFx> Active = new Dictionary<int, MalfoyFiendFx>();

        private int id;
        private float until;
        private float t;
        private Vector3 goal;
        private Vector3 headPos;
        private Transform head;
        private Transform jaw;
        private ParticleSystem flames;
        private Light lamp;

        public static void Begin(int id, Vector3 at, float seconds)
        {
            // Ending first means a repeated Begin with the same id replaces the serpent rather
            // than leaving two.
            End(id);
            MalfoyFiendFx fx = new GameObject("MOD_MalfoyFiend").AddComponent<MalfoyFiendFx>();
            fx.Init(id, at, seconds);
            Active[id] = fx;
        }

        public static void MoveTo(int id, Vector3 at)
        {
            MalfoyFiendFx fx;
            // The null test covers an entry whose object Unity has already destroyed.
            if (Active.TryGetValue(id, out fx) && fx != null) fx.goal = at;
        }

        public static void End(int id)
        {
            MalfoyFiendFx fx;
            if (Active.TryGetValue(id, out fx) && fx != null) Destroy(fx.gameObject);
            // Removed even when the object is gone, so stale ids don't pile up.
            Active.Remove(id);
        }

        private void Init(int id, Vector3 at, float seconds)
        {
            this.id = id;
            until = Time.time + seconds + 2f;   // a safety net if the event is missed
            goal = at;
            headPos = at;

            Material hot = Fx.Solid(Fx.MalfoyFiendHot, 3f, false);
            Material fire = Fx.Solid(Fx.MalfoyFiendFire, 2.2f, false);
            Material deep = Fx.Solid(Fx.MalfoyFiendDeep, 1.4f, false);
            // Kept so OnDestroy can free these materials, which are made per serpent.
            owned.Add(hot);
            owned.Add(fire);
            owned.Add(deep);

            // The trail starts full, so there is nothing to grow out of.
            for (int i = 0; i < 66; i++) trail.Add(at);

            // The body: big at the shoulders, thinning towards the tail.
            for (int s = 0; s < Segments; s++)
            {
                // Runs from 1.05 at the first segment to exactly 0.25 at the last (s = 21 of 21).
                float scale = Mathf.Lerp(1.05f, 0.25f, s / (float)(Segments - 1));
                // Even and odd segments alternate fire and deep, banding the body.
                Transform seg = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero,
                    new Vector3(scale, scale * 0.85f, scale * 1.25f), Vector3.zero, s % 2 == 0 ? fire : deep).transform;
                segs.Add(seg);
            }

            head = new GameObject("head").transform;
            head.SetParent(transform, false);

            // Brow and snout.
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, 0.15f, 0.2f), new Vector3(1.1f, 0.75f, 1.5f), Vector3.zero, fire);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0.32f, 0.38f, 0.65f), Vector3.one * 0.2f, Vector3.zero, hot);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(-0.32f, 0.38f, 0.65f), Vector3.one * 0.2f, Vector3.zero, hot);
            // Horns that sweep back.
            for (int side = -1; side <= 1; side += 2)
            {
                Fx.Part(head, PrimitiveType.Cube, new Vector3(0.38f * side, 0.6f, -0.1f), new Vector3(0.1f, 0.5f, 0.1f), new Vector3(-35f, 0f, 20f * side), deep);
            }

            // An under-jaw that moves, so the open mouth has something to be.
            jaw = new GameObject("jaw").transform;
            jaw.SetParent(head, false);
            jaw.localPosition = new Vector3(0f, -0.15f, 0.1f);
            Fx.Part(jaw, PrimitiveType.Sphere, new Vector3(0f, -0.1f, 0.45f), new Vector3(0.9f, 0.3f, 1.1f), Vector3.zero, deep);

            // The primitives come with colliders. Removing them stops the effect from blocking or
            // pushing anything.
            foreach (Collider c in GetComponentsInChildren<Collider>(true)) Destroy(c);

            flames = Fx.NewParticles(transform, "flames", 1200, -0.3f);
            GameObject orb = new GameObject("lamp");
            orb.transform.SetParent(head, false);
            lamp = Fx.AddLight(orb, Fx.MalfoyFiendFire, 12f);

            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this == null) return;
            Destroy(gameObject);
        }

        // The trail is recorded as the head moves, and each segment is put at a fixed distance along it --
        // so the body follows the same path instead of drawing a straight line between segments, which only
        // looks right on a wall and not around a corner.
        private void Update()
        {
            t += Time.deltaTime;
            if (Time.time > until)
            {
                Destroy(gameObject);
                return;
            }

            // It chases the goal, and moves faster when it is far behind.
            headPos = Vector3.MoveTowards(headPos, goal, Mathf.Max(6f, (goal - headPos).magnitude * 6f) * Time.deltaTime);

            // A point is added only after the head moves more than 0.1 m (0.01 squared), so a
            // still head doesn't fill the trail with duplicates.
            if ((trail[0] - headPos).sqrMagnitude > 0.01f) trail.Insert(0, headPos);
            // Long enough that the body stays its length even as the head speeds up.
            if (trail.Count > 176) trail.RemoveAt(trail.Count - 1);

            float traveled = 0f;
            int index = 0;
            for (int s = 0; s < Segments; s++)
            {
                // Segment s sits (s+1)*0.55 m back along the path. The last one sits 22*0.55 =
                // 12.1 m behind the head.
                float want = (s + 1) * Spacing;
                // index and traveled carry over between segments, so all segments are placed in
                // one pass along the trail.
                while (index < trail.Count - 1 && traveled + Vector3.Distance(trail[index], trail[index + 1]) < want)
                {
                    traveled += Vector3.Distance(trail[index], trail[index + 1]);
                    index++;
                }
                // If the trail is shorter than the body, the remaining segments gather on its last
                // point.
                Vector3 point = trail[Mathf.Min(index, trail.Count - 1)];
                // ahead points back toward the head. At index 0 it is zero and is replaced just
                // below, so LookRotation never gets a zero vector.
                Vector3 ahead = trail[Mathf.Max(0, index - 1)] - point;
                if (ahead.sqrMagnitude < 0.0001f) ahead = Vector3.forward;

                // A living weave, out of phase along the body, rising and falling.
                Vector3 side = Vector3.Cross(Vector3.up, ahead).normalized;
                segs[s].position = point + side * (Mathf.Sin(t * 5f - s * 0.5f) * 0.35f)
                                          + Vector3.up * (Mathf.Sin(t * 3.7f - s * 0.4f) * 0.25f);
                segs[s].rotation = Quaternion.LookRotation(ahead.normalized);

                // About 14 flames a second per segment, roughly 308 a second over the whole body.
                if (Random.value < Time.deltaTime * 14f)
                {
                    Fx.Emit(flames, segs[s].position + Random.insideUnitSphere * 0.4f,
                        Vector3.up * Random.Range(1f, 2.4f) + Random.insideUnitSphere * 0.6f,
                        Random.Range(0.30f, 0.75f), Random.Range(0.35f, 0.70f),
                        Color.Lerp(Fx.MalfoyFiendHot, Random.value < 0.5f ? Fx.MalfoyFiendFire : Fx.MalfoyFiendDeep, Random.value));
                }
            }

            // Heading is measured across five trail points, which is steadier than the last single
            // step.
            Vector3 dir = trail.Count > 4 ? (trail[0] - trail[4]) : Vector3.forward;
            // When the head isn't moving, it keeps its current facing instead of snapping.
            if (dir.sqrMagnitude < 0.0001f) dir = head.forward;
            head.position = headPos;
            head.rotation = Quaternion.Slerp(head.rotation, Quaternion.LookRotation(dir.normalized), Time.deltaTime * 8f);
            // The jaw swings between 4 and 32 degrees open (18 ± 14).
            if (jaw != null) jaw.localRotation = Quaternion.Euler(18f + Mathf.Sin(t * 7f) * 14f, 0f, 0f);
            // Flicker between about 3.5 and 6 as the Perlin value moves through 0 to 1.
            if (lamp != null) lamp.intensity = 3.5f + Mathf.PerlinNoise(t * 5f, 0.3f) * 2.5f;

            // Three per frame, so the head burns brighter at higher frame rates.
            for (int f = 0; f < 3; f++)
            {
                Fx.Emit(flames, headPos + Random.insideUnitSphere * 0.6f,
                    Vector3.up * Random.Range(1.2f, 2.8f) + Random.insideUnitSphere,
                    Random.Range(0.4f, 0.9f), Random.Range(0.3f, 0.6f),
                    Color.Lerp(Fx.MalfoyFiendHot, Fx.MalfoyFiendFire, Random.value));
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            MalfoyFiendFx current;
            // Begin may already have put a newer serpent under this id. Only an entry that is
            // still this one is removed.
            if (Active.TryGetValue(id, out current) && current == this) Active.Remove(id);
            foreach (Material m in owned)
            {
                if (m != null) Destroy(m);
            }
        }
    }
}
