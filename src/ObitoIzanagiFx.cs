/*
 * records where a pawn has been while izanagi is up and, when the save fires, plays the path back
 * as afterimages with rings, a flash and a sound. Begin makes one recorder per pawn netId in a
 * static table, or stretches the end time of the one already there. Update takes a sample every
 * 0.1 s and destroys the recorder once its time is up or the pawn is gone. Saved turns the samples
 * between the death spot and the saved spot into a path, hands it to ObitoAfterimageFx and then
 * destroys the recorder. Round start and round end destroy every recorder through handlers that
 * the first Begin adds. ObitoAfterimageFx bakes the pawn's skinned meshes once, puts seven tinted
 * copies evenly along the path, fades them one after another and frees its meshes and materials
 * when it goes.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // while izanagi is up, records where the user has been. when it saves them, plays
    // a trail of afterimages from where they went down back to the saved spot, a ring
    // at each end and a flash where they come back.
    internal class ObitoIzanagiFx : MonoBehaviour
    {
        /// <summary>
        /// one recorded position, with the Time.time it was taken at.
        /// </summary>
        private struct Sample { public float T; public Vector3 P; }

        /// <summary>
        /// one live recorder per pawn netId. OnDestroy removes an entry only while it still points
        /// at the instance being destroyed, so a newer recorder for the same id is kept.
        /// </summary>
        private static readonly Dictionary<uint, ObitoIzanagiFx> Active = new Dictionary<uint, ObitoIzanagiFx>();
        /// <summary>
        /// set on the first Begin, so the round handlers are added only once however many casts
        /// there are.
        /// </summary>
        private static bool hooked;

        private YAPYAP.Pawn pawn;
        private uint id;
        /// <summary>
        /// the Time.time at which Update destroys the recorder.
        /// </summary>
        private float until;

        private readonly List<Sample> samples = new List<Sample>();
        private float nextSample;

        public static void Begin(YAPYAP.Pawn pawn, float seconds, EventReference sound)
        {
            if (pawn == null) return;
            Hook();

            Fx.PlaySound(sound, pawn.transform.position);
            ObitoRingFx.Spawn(pawn.transform.position + Vector3.up * 0.05f, Vector3.up, 0.2f,
                1.3f * Fx.ObitoScale(pawn), 0.7f, Fx.ObitoCrimson, true);

            uint pid = pawn.netId;
            ObitoIzanagiFx cur;
            // a recast while a recorder is alive keeps its samples and can only push its end
            // later, never pull it earlier. e.g. until 50, now 45, seconds 10 gives max(50, 57) =
            // 57. The sound and the ring above still play.
            if (Active.TryGetValue(pid, out cur) && cur != null)
            {
                cur.until = Mathf.Max(cur.until, Time.time + seconds + 2f);
                return;
            }
            var go = new GameObject("MOD_ObitoIzanagi");
            var fx = go.AddComponent<ObitoIzanagiFx>();
            fx.pawn = pawn;
            fx.id = pid;
            // keep recording a couple of seconds past the end
            fx.until = Time.time + seconds + 2f;
            Active[pid] = fx;
            // takes the first sample straight away, so PathBetween has a point even if Saved
            // arrives before the first Update.
            fx.Record();
        }

        public static void Saved(uint id, Vector3 deathAt, Vector3 backTo, EventReference sound)
        {
            ObitoIzanagiFx fx;
            Active.TryGetValue(id, out fx);
            // with no recorder, the pawn is looked up by id, and the afterimages run along a
            // straight two-point path.
            YAPYAP.Pawn p = fx != null ? fx.pawn : SakuraHeal.PawnById(id);

            List<Vector3> path;
            if (fx != null) path = fx.PathBetween(deathAt, backTo);
            else path = new List<Vector3> { deathAt, backTo };

            // a failure in the afterimages is only logged, so the rings, the flash and the sound
            // below still play.
            try { if (p != null) ObitoAfterimageFx.Trail(p, path); }
            catch (Exception e) { Plugin.Log.LogWarning($"Izanagi: afterimages failed: {e.Message}"); }

            // a ring where they gave out, another at the saved spot, and a flash when
            // they're back
            float s = Fx.ObitoScale(p);
            ObitoRingFx.Spawn(deathAt + Vector3.up * 1.0f * s, Vector3.up, 0.1f, 1.6f * s, 0.55f, Fx.ObitoCrimson, false);
            ObitoRingFx.Spawn(backTo + Vector3.up * 0.05f, Vector3.up, 0.2f, 1.8f * s, 0.8f, Fx.ObitoCrimson, true);
            ObitoFlashFx.Spawn(backTo + Vector3.up * s, Fx.ObitoCrimson, 0.6f);
            Fx.PlaySound(sound, backTo);

            // the recorder is done once the save has played. Its OnDestroy takes it out of Active.
            if (fx != null) Destroy(fx.gameObject);
        }

        public static void End(uint id)
        {
            ObitoIzanagiFx fx;
            if (!Active.TryGetValue(id, out fx) || fx == null) return;
            Destroy(fx.gameObject);
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }

        private static void EndAll()
        {
            // walks a copy of the values, so Active can change without breaking the loop.
            foreach (var kv in new List<ObitoIzanagiFx>(Active.Values))
                if (kv != null) Destroy(kv.gameObject);
        }

        private void Record()
        {
            // with no pawn, nothing is sampled and nextSample is not moved. Update then destroys
            // the object anyway.
            if (pawn == null) return;
            nextSample = Time.time + 0.1f;
            samples.Add(new Sample { T = Time.time, P = pawn.transform.position });
            while (samples.Count > 2 && Time.time - samples[0].T > 40f) samples.RemoveAt(0);
        }

        // the recorded path walking back from the latest sample near the death spot to
        // the sample closest to the saved spot, looking back at most 30 seconds
        private List<Vector3> PathBetween(Vector3 deathAt, Vector3 backTo)
        {
            // the path always starts at deathAt and ends at backTo. If no sample lies within 2.5
            // units of deathAt, it is just those two points.
            var path = new List<Vector3> { deathAt };
            int atD = -1;
            for (int i = samples.Count - 1; i >= 0; i--)
            {
                // searches newest first and compares squared distances, so the match is the latest
                // time the pawn stood near the death spot.
                if ((samples[i].P - deathAt).sqrMagnitude < 2.5f * 2.5f) { atD = i; break; }
            }
            if (atD >= 0)
            {
                int atB = atD;
                float best = float.MaxValue;
                // from that sample back in time, keeps the one nearest backTo. Strict < keeps the
                // newest of equal ones. The first sample more than 30 s older than atD is still
                // checked before the loop stops.
                for (int i = atD; i >= 0; i--)
                {
                    float d = (samples[i].P - backTo).sqrMagnitude;
                    if (d < best) { best = d; atB = i; }
                    if (samples[atD].T - samples[i].T > 30f) break;
                }
                // adds the samples from newest to oldest, so the path runs from death back to the
                // save. e.g. atD 50 and atB 20 give 31 samples, 33 points with both ends.
                for (int i = atD; i >= atB; i--) path.Add(samples[i].P);
            }
            path.Add(backTo);
            return path;
        }

        private void Update()
        {
            if (pawn == null || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time >= nextSample) Record();
        }

        private void OnDestroy()
        {
            ObitoIzanagiFx cur;
            // only removes the entry if Active still maps this id to this instance.
            if (Active.TryGetValue(id, out cur) && cur == this) Active.Remove(id);
        }
    }

    // a trail of semi-transparent crimson copies of the user, spaced evenly along the
    // path, each fading in a beat after the one before it and then fading away.
    internal class ObitoAfterimageFx : MonoBehaviour
    {
        /// <summary>
        /// one afterimage copy, with its own material and the time at which it shows up.
        /// </summary>
        private class Ghost
        {
            public GameObject Go;
            public Material Mat;
            public float Appear;
        }
        /// <summary>
        /// a baked mesh with its position and rotation relative to the pawn's root. No scale is
        /// stored.
        /// </summary>
        private class Part
        {
            public Mesh Mesh;
            public Vector3 Pos;
            public Quaternion Rot;
        }

        private const int Count = 7;
        /// <summary>
        /// seconds from a ghost appearing to it being destroyed.
        /// </summary>
        private const float Fade = 0.8f;

        private readonly List<Ghost> ghosts = new List<Ghost>();
        private readonly List<Mesh> meshes = new List<Mesh>();
        /// <summary>
        /// seconds since the trail started, summed in LateUpdate.
        /// </summary>
        private float t;

        public static void Trail(YAPYAP.Pawn pawn, List<Vector3> path)
        {
            if (pawn == null || path == null || path.Count < 2) return;
            var go = new GameObject("MOD_ObitoAfterimages");
            go.AddComponent<ObitoAfterimageFx>().Build(pawn, path);
        }

        private void Build(YAPYAP.Pawn pawn, List<Vector3> path)
        {
            // bake the user's skinned meshes once, each with its offset from the body's
            // root, so every copy can reuse them
            var parts = new List<Part>();
            // the root pose is taken with unit scale, so multiplying by a renderer's world pose
            // gives that renderer's offset in the root's space without scale.
            Matrix4x4 worldToOffRoot = Matrix4x4.TRS(pawn.transform.position, pawn.transform.rotation, Vector3.one).inverse;
            foreach (var r in pawn.GetComponentsInChildren<SkinnedMeshRenderer>(false))
            {
                if (r == null || r.sharedMesh == null || !r.enabled) continue;
                if (Fx.IsEffectOrCamera(r.transform, pawn.transform)) continue;
                try
                {
                    var baked = new Mesh();
                    baked.name = "MOD_ObitoAfterimage";
                    baked.hideFlags = HideFlags.HideAndDontSave;
                    // useScale true bakes the renderer's scale into the mesh, which is why the
                    // parts carry only position and rotation.
                    r.BakeMesh(baked, true);
                    meshes.Add(baked);
                    Matrix4x4 m = worldToOffRoot * Matrix4x4.TRS(r.transform.position, r.transform.rotation, Vector3.one);
                    parts.Add(new Part { Mesh = baked, Pos = m.GetColumn(3), Rot = m.rotation });
                }
                catch (Exception) {}
                // keeps at most eight parts, counting only successful bakes.
                if (parts.Count >= 8) break;
            }

            var spots = Spread(path, Count);
            // every copy stands upright and faces the way the pawn faced when Trail was called.
            Quaternion upright = Quaternion.Euler(0f, pawn.transform.eulerAngles.y, 0f);
            float s = Fx.ObitoScale(pawn);
            for (int i = 0; i < spots.Count; i++)
            {
                var holder = new GameObject("ghost");
                holder.transform.SetParent(transform, false);
                holder.transform.SetPositionAndRotation(spots[i], upright);
                // one material per ghost, starting at zero alpha and shared by all of that ghost's
                // parts. LateUpdate sets its colour each frame.
                var mat = Fx.Tinted(
            new Color(
                Fx.ObitoCrimson.r,
                Fx.ObitoCrimson.g*1.6f,
                Fx.ObitoCrimson.b*1.6f, 0));
                if (parts.Count > 0)
                {
                    foreach (var part in parts)
                    {
                        var p = new GameObject("part");
                        p.transform.SetParent(holder.transform, false);
                        p.transform.localPosition = part.Pos;
                        p.transform.localRotation = part.Rot;
                        p.AddComponent<MeshFilter>().sharedMesh = part.Mesh;
                        var r = p.AddComponent<MeshRenderer>();
                        // the same material goes in every submesh slot, with at least one slot.
                        var mats = new Material[Mathf.Max(1, part.Mesh.subMeshCount)];
                        for (int m = 0; m < mats.Length; m++) mats[m] = mat;
                        r.sharedMaterials = mats;
                        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        r.receiveShadows = false;
                    }
                }
                else
                {
                    // when nothing could be baked, a capsule body and a sphere head, sized by
                    // ObitoScale, stand in for the mesh.
                    Fx.Part(holder.transform, PrimitiveType.Capsule,
                            new Vector3(0f, 0.85f * s, 0f), new Vector3(0.45f, 0.62f, 0.32f) * s, Vector3.zero, mat);
                    Fx.Part(holder.transform, PrimitiveType.Sphere,
                            new Vector3(0f, 1.62f * s, 0f), Vector3.one * 0.30f * s, Vector3.zero, mat);
                }
                // stays hidden until LateUpdate reaches its appear time.
                holder.SetActive(false);
                // ghost i shows up at i × 0.07 s. With seven, the last shows up at 0.42 s and is
                // gone at 1.22 s. The spots run from the death spot to the saved spot.
                ghosts.Add(new Ghost { Go = holder, Mat = mat, Appear = i * 0.07f });
            }
        }

        // n points evenly along the polyline the user actually walked, so the trail
        // follows the corner and the slope of where they went rather than being a
        // straight line cut across between its two ends
        private static List<Vector3> Spread(List<Vector3> path, int n)
        {
            var outp = new List<Vector3>();
            float total = 0f;
            for (int i = 1; i < path.Count; i++) total += Vector3.Distance(path[i - 1], path[i]);
            // a path shorter than 0.05 gives a single point at its last point, which means only
            // one ghost.
            if (total < 0.05f) { outp.Add(path[path.Count - 1]); return outp; }
            for (int k = 0; k < n; k++)
            {
                // the distance along the path for point k. e.g. n 7 and total 12 give 0, 2, 4 …
                // 12.
                float target = total * k / (n - 1f);
                float acc = 0f;
                // falls back to the last point for when rounding leaves target just past the
                // summed length.
                Vector3 p = path[path.Count - 1];
                for (int i = 1; i < path.Count; i++)
                {
                    float seg = Vector3.Distance(path[i - 1], path[i]);
                    // zero-length segments are passed over, so the lerp below never divides by
                    // zero.
                    if (acc + seg >= target && seg > 0.0001f)
                    {
                        // e.g. segments of 3 and 5 with target 4: the first ends at 3 < 4, and the
                        // second gives (4 − 3) / 5 = 0.2 of the way along it.
                        p = Vector3.Lerp(path[i - 1], path[i], (target - acc) / seg);
                        break;
                    }
                    acc += seg;
                }
                outp.Add(p);
            }
            return outp;
        }

        private void LateUpdate()
        {
            t += Time.deltaTime;
            bool any = false;
            foreach (var g in ghosts)
            {
                if (g.Go == null) continue;
                // f is the fraction of the ghost's life used: below 0 it hasn't appeared yet, at 1
                // or more it is done.
                float f = (t - g.Appear) / Fade;
                // a ghost still waiting counts as live, so the trail object isn't destroyed early.
                if (f < 0f) { any = true; continue; }
                if (f >= 1f) { Destroy(g.Go); g.Go = null; continue; }
                any = true;
                if (!g.Go.activeSelf) g.Go.SetActive(true);
                Color c = Fx.ObitoCrimson;
                // alpha starts at 0.42 when the ghost appears and falls in a straight line to 0.
                // The brightened channels are clamped to 1.
                Fx.SetColor(g.Mat, new Color(
                        Mathf.Min(1f, c.r + 0.1f), Mathf.Min(1f, c.g * 1.6f), Mathf.Min(1f, c.b * 1.6f),
                        0.42f * (1f - f)));
            }
            // once every ghost has been destroyed, the trail removes itself, and OnDestroy frees
            // what it made.
            if (!any) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // the materials and baked meshes were made here, so they are destroyed here. The ghost
            // objects are children and go with the trail.
            foreach (var g in ghosts)
                if (g.Mat != null) Destroy(g.Mat);
            foreach (var m in meshes)
                if (m != null) Destroy(m);
        }
    }
}
