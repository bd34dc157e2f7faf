/*
 * Animates a sand wave that rises, rolls forward along dir, curls over and crashes, then clears up
 * after itself. Init measures the free space at the start, builds a fixed triangle grid of 22
 * columns across the width by 11 profile points, and creates the particle systems. Each LateUpdate
 * advances the clock t, re-measures the space every 0.2 s, and rewrites every vertex by blending
 * the Mound profile toward the Curl profile. At t = 0.45 + seconds the wave crashes once and
 * collapses over CrashTime. Sand mounds left behind the front grow, rest and sink until the object
 * destroys itself.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering;

namespace JujutsuWand
{
    // A wall of sand rolls forward, curls over and crashes, leaving mounds that sink away.
    internal class GaaraTsunamiFx : MonoBehaviour
    {
        /// <summary>
        /// Columns are vertex columns across the width and Rows are points along the cross-section;
        /// Mound and Curl must each hold exactly Rows entries because Build indexes them by row.
        /// </summary>
        private const int Columns = 22;
        private const int Rows = 11;
        /// <summary>
        /// Depth turns profile x into distance along dir; CrashTime is how long the collapse lasts
        /// before the wave object is destroyed.
        /// </summary>
        private const float Depth = 1.5f;
        private const float CrashTime = 0.75f;

        /// <summary>
        /// Profile before curling: x is distance along dir in Depth units, y is a fraction of the
        /// current height, rising from the back to a peak and down to the ground at the front.
        /// </summary>
        private static readonly Vector2[] Mound =
        {
            new Vector2(-2.2f, 0f), new Vector2(-1.7f, 0.2f), new Vector2(-1.2f, 0.45f), new Vector2(-0.75f, 0.7f),
            new Vector2(-0.35f, 0.88f), new Vector2(0.05f, 0.97f), new Vector2(0.45f, 0.9f), new Vector2(0.8f, 0.7f),
            new Vector2(1.1f, 0.45f), new Vector2(1.35f, 0.2f), new Vector2(1.5f, 0f)
        };

        /// <summary>
        /// Profile after curling: from index 7 on, x stops growing and turns back (1 to 0.85) while
        /// y falls, so the last rows hang over as a lip. Build keeps index 8 on the front line.
        /// </summary>
        private static readonly Vector2[] Curl =
        {
            new Vector2(-2.2f, 0f), new Vector2(-1.7f, 0.18f), new Vector2(-1.2f, 0.42f), new Vector2(-0.75f, 0.68f),
            new Vector2(-0.35f, 0.88f), new Vector2(0.05f, 0.99f), new Vector2(0.45f, 1f), new Vector2(0.78f, 0.92f),
            new Vector2(0.98f, 0.76f), new Vector2(1f, 0.58f), new Vector2(0.85f, 0.46f)
        };

        /// <summary>
        /// Born is the effect clock t when the mound was made; Size is the full scale it grows to.
        /// </summary>
        private class SandMound
        {
            public Transform T;
            public float Born;
            public Vector3 Size;
        }

        private Vector3 start;
        private Vector3 dir;
        private Vector3 side;
        private float travel;
        private float seconds;
        private float halfWidth;
        /// <summary>
        /// left and right are the wave's extents on each side of the centre line, from the
        /// clearance Probe measures; Init starts them at halfWidth.
        /// </summary>
        private float left;
        private float right;
        private float maxHeight;
        /// <summary>
        /// heightCap is the smoothed clearance above the floor, and maxHeight is derived from it.
        /// </summary>
        private float heightCap;
        private float floorY;
        /// <summary>
        /// t sums deltaTime since Init; nextProbe and nextShake are compared against Time.time, but
        /// nextMound is a distance along dir.
        /// </summary>
        private float t;
        private float nextProbe;
        private float nextShake;
        private float nextMound;
        private bool crashed;
        private float crashAt;
        private EventReference sound;
        private Mesh mesh;
        private Transform wave;
        private Vector3[] verts;
        private Vector2[] uvs;
        private ParticleSystem spray;
        private ParticleSystem dust;
        private Material waveMat;
        private Material moundMat;
        private Material moundMat2;
        private Transform caster;
        /// <summary>
        /// One fixed random value per column, giving each column a steady small height offset.
        /// </summary>
        private readonly float[] columnNoise = new float[Columns];
        private readonly List<SandMound> mounds = new List<SandMound>();
        /// <summary>
        /// Every material made here, so OnDestroy can destroy them.
        /// </summary>
        private readonly List<Material> mats = new List<Material>();

        public void Init(Vector3 start, Vector3 dir, float travel, float width, float seconds, EventReference sound, Transform caster)
        {
            this.caster = caster;
            this.start = start;
            this.dir = dir;
            this.travel = Mathf.Max(1f, travel);
            this.seconds = Mathf.Max(0.3f, seconds);
            this.sound = sound;
            // side is the horizontal perpendicular of dir, used for clearance checks and for
            // spreading dust and mounds across the width.
            side = Vector3.Cross(Vector3.up, dir).normalized;
            halfWidth = Mathf.Max(1f, width * 0.5f);
            floorY = start.y;
            left = right = halfWidth;
            // Snapping at the start fits the first frame to the space instead of easing in from
            // the full halfWidth.
            Probe(GaaraTsunamiRunner.Front(0f, this.travel, this.seconds), true);
            for (int i = 0; i < Columns; i++) columnNoise[i] = UnityEngine.Random.Range(-1f, 1f);

            waveMat = GaaraLook.Sand(Fx.GaaraSandMid, 0.05f, 1f, GameLook.Active && !GameLook.HasProperty("_Cull"));
            // A _Cull value of 0 is CullMode.Off, so both faces of the sheet draw, including the
            // underside seen where the lip curls over.
            if (waveMat.HasProperty("_Cull")) waveMat.SetFloat("_Cull", 0f);
            mats.Add(waveMat);
            moundMat = GaaraLook.Sand(Fx.GaaraSandLight, 0.04f, 2f, false);
            moundMat2 = GaaraLook.Sand(Fx.GaaraSandMid, 0.04f, 2f, false);
            mats.Add(moundMat);
            mats.Add(moundMat2);

            wave = new GameObject("wave").transform;
            wave.SetParent(transform, false);
            // HideAndDontSave objects are not unloaded with the scene, so OnDestroy destroys the
            // mesh itself. MarkDynamic hints that the vertices change every frame.
            mesh = new Mesh { name = "MOD_SandWave", hideFlags = HideFlags.HideAndDontSave };
            mesh.MarkDynamic();
            verts = new Vector3[Columns * Rows];
            uvs = new Vector2[Columns * Rows];
            // Vertex (c, r) sits at c*Rows + r; each cell between two columns and two rows gets
            // two triangles, 21 × 10 cells × 6 = 1260 indices.
            int[] tris = new int[(Columns - 1) * (Rows - 1) * 6];
            int n = 0;
            for (int c = 0; c < Columns - 1; c++)
            {
                for (int r = 0; r < Rows - 1; r++)
                {
                    int here = c * Rows + r;
                    int next = (c + 1) * Rows + r;
                    tris[n++] = here;
                    tris[n++] = here + 1;
                    tris[n++] = next;
                    tris[n++] = next;
                    tris[n++] = here + 1;
                    tris[n++] = next + 1;
                }
            }
            // The vertices are all zero here; Build(0) at the end of Init gives them real
            // positions.
            mesh.vertices = verts;
            mesh.uv = uvs;
            mesh.triangles = tris;
            wave.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer renderer = wave.gameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = waveMat;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;

            spray = Fx.NewParticles(transform, "spray", 900, 0.9f);
            dust = Fx.NewParticles(transform, "dust", 400, -0.02f);
            ParticleSystem.SizeOverLifetimeModule grow = dust.sizeOverLifetime;
            grow.enabled = true;
            // Dust particles grow from 0.6 to 1.6 times their start size over their life.
            grow.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.6f));
            Fx.Shake(start, 22f, 0.45f);
            Build(0f);
        }

        private float Front()
        {
            return GaaraTsunamiRunner.Front(t, travel, seconds);
        }

        /// <summary>
        /// Fits the wave to the space at distance front along dir. It measures clearance to each
        /// side, never less than 1.2, and headroom from a point 1.2 above the floor, adding that
        /// 1.2 back. With snap the results replace the current values. Otherwise they move halfway
        /// toward them, and the floor three quarters of the way, which smooths jumps between
        /// probes.
        /// </summary>
        private void Probe(float front, bool snap)
        {
            float floor = GaaraTsunamiRunner.FloorAt(start, dir, front, floorY);
            Vector3 at = start + dir * Mathf.Max(0f, front);
            at.y = floor + 1.2f;
            float freeLeft = Mathf.Max(1.2f, Combat.FreeDistance(at, -side, halfWidth, 0.35f, null));
            float freeRight = Mathf.Max(1.2f, Combat.FreeDistance(at, side, halfWidth, 0.35f, null));
            float cap = Combat.HeadroomAbove(at, null, 8f) + 1.2f;
            if (snap)
            {
                left = freeLeft;
                right = freeRight;
                heightCap = cap;
                floorY = floor;
            }
            else
            {
                left = Mathf.Lerp(left, freeLeft, 0.5f);
                right = Mathf.Lerp(right, freeRight, 0.5f);
                heightCap = Mathf.Lerp(heightCap, cap, 0.5f);
                floorY = Mathf.Lerp(floorY, floor, 0.75f);
            }
            // maxHeight stays 0.25 below the cap, within 1.2 to 4.8: a cap of 3.2 gives 2.95, and
            // a cap of 1 still gives 1.2.
            maxHeight = Mathf.Clamp(heightCap - 0.25f, 1.2f, 4.8f);
        }

        private void Build(float dt)
        {
            float front = Front();
            // Height eases out from a quarter of maxHeight to all of it over the first 0.45 s: at
            // t = 0.225, rise is 0.5 and height is 0.8125 × maxHeight.
            float rise = Mathf.Clamp01(t / 0.45f);
            float height = maxHeight * (0.25f + 0.75f * (1f - (1f - rise) * (1f - rise)));
            // Curling runs from t = 0.45 to 0.95; curl goes above 1 only after the crash.
            float curl = Mathf.Clamp01((t - 0.45f) / 0.5f);
            if (crashed)
            {
                // After the crash, height shrinks by (1 - fall)^1.5, so it is ×0.354 halfway
                // through, while curl goes from 1 to 1.4, pushing the lip further forward and
                // down.
                float fall = Mathf.Clamp01((t - crashAt) / CrashTime);
                height *= Mathf.Pow(1f - fall, 1.5f);
                curl = 1f + 0.4f * fall;
            }
            // The origin sits lip × Depth (1.47) behind the front, so the lip point Curl[8] lands
            // on the front line.
            float lip = Curl[8].x;
            Vector3 origin = start + dir * (front - lip * Depth);
            origin.y = floorY;
            wave.position = origin;
            wave.rotation = Quaternion.LookRotation(dir);
            // The caster's position in the wave's local frame, or start when there is no caster;
            // it is used to open a gap around them.
            Vector3 casterLocal = Quaternion.Inverse(wave.rotation) * ((caster != null ? caster.position : start) - origin);
            float scroll = t * 0.9f;
            for (int c = 0; c < Columns; c++)
            {
                float u = c / (float)(Columns - 1);
                float x = Mathf.Lerp(-left, right, u);
                // edge is the distance to the nearer end. shape tapers from 0.25 at an end to full
                // strength 1.4 inside it, then wobbles by a sine that moves with t and by the
                // column noise, giving about 0.7 to 1.02.
                float edge = Mathf.Min(x + left, right - x);
                float shape = Mathf.SmoothStep(0.25f, 1f, Mathf.Clamp01(edge / 1.4f)) * (0.86f + 0.1f * Mathf.Sin(u * 9f + t * 1.6f) + 0.06f * columnNoise[c]);
                // When the caster lies within the wave's depth band (local z from -3.8 to about
                // 2.08), columns within 1.4 of them sideways are lowered, down to 0.22 right at
                // their position.
                if (Mathf.Abs(x - casterLocal.x) < 1.4f)
                {
                    float z = casterLocal.z;
                    if (z > Curl[0].x * Depth - 0.5f && z < Curl[10].x * Depth + 0.8f)
                        shape *= Mathf.Lerp(0.22f, 1f, Mathf.Abs(x - casterLocal.x) / 1.4f);
                }
                for (int r = 0; r < Rows; r++)
                {
                    Vector2 p = Vector2.Lerp(Mound[r], Curl[r], Mathf.Min(curl, 1f));
                    // Past curl 1, each row slides forward in proportion to its index and sinks by
                    // 30% of its height per unit of extra curl.
                    if (curl > 1f)
                        p += new Vector2(0.25f * (curl - 1f) * (r / (float)Rows), -0.3f * (curl - 1f) * p.y);
                    // Height is clamped at the ground. Depth shrinks to 90% where shape is low, so
                    // the tapered ends are also shallower.
                    verts[c * Rows + r] = new Vector3(x, Mathf.Max(0f, p.y * height * shape), p.x * Depth * (0.9f + 0.1f * shape));
                    // u follows the width in metres, so the texture does not stretch as the wave
                    // narrows; v subtracts scroll, so the texture moves across the profile over
                    // time.
                    uvs[c * Rows + r] = new Vector2(x * 0.35f, r / (float)(Rows - 1) * 1.6f - scroll);
                }
            }
            mesh.vertices = verts;
            mesh.uv = uvs;
            // Normals and bounds are stale after the vertices move; without these calls, lighting
            // and culling would use the old shape.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }

        private void LateUpdate()
        {
            float dt = UnityEngine.Time.deltaTime;
            t += dt;
            float front = Front();
            // The crash comes once, at the rise time plus seconds: with seconds = 1.2 it happens
            // at t = 1.65.
            float crashTime = 0.45f + seconds;
            if (!crashed && t >= crashTime)
            {
                crashed = true;
                crashAt = t;
                Crash();
            }
            // Probing stops after the crash, so the collapsing wave keeps its last width and
            // height.
            if (UnityEngine.Time.time >= nextProbe && !crashed)
            {
                nextProbe = UnityEngine.Time.time + 0.2f;
                Probe(front, false);
            }
            if (wave != null)
            {
                // Clearing wave stops both Build and Spray for the rest of the effect's life.
                if (crashed && t - crashAt >= CrashTime)
                {
                    Destroy(wave.gameObject);
                    wave = null;
                }
                else
                {
                    Build(dt);
                }
            }
            // While rolling after the rise, the front shakes every 0.25 s and drops a row of
            // mounds every 2.2 units of travel, 1 unit behind the front. nextMound starts at 0, so
            // the first row comes on the first frame past 0.45.
            if (!crashed && t > 0.45f)
            {
                if (UnityEngine.Time.time >= nextShake)
                {
                    nextShake = UnityEngine.Time.time + 0.25f;
                    Fx.Shake(start + dir * Mathf.Max(0f, front), 16f, 0.1f);
                }
                if (front >= nextMound)
                {
                    nextMound = front + 2.2f;
                    LeaveMounds(front - 1f);
                }
            }
            Spray(front, dt);
            UpdateMounds();
            // Mounds live 7.5 s, so they usually decide when this object is destroyed.
            if (wave == null && mounds.Count == 0 && t > crashTime + 2f) Destroy(gameObject);
        }

        private void Spray(float front, float dt)
        {
            if (wave == null || spray == null) return;
            // No spray while the sampled middle height is under 0.3, for example late in the
            // collapse.
            if ((verts.Length != 0 ? MaxY() : 0f) < 0.3f) return;
            int count = crashed ? 3 : 7;
            for (int i = 0; i < count; i++)
            {
                int column = UnityEngine.Random.Range(0, Columns);
                // Row Rows - 4 (row 7) lies near the lip of the curl profile.
                Vector3 crest = wave.TransformPoint(verts[column * Rows + Rows - 4]);
                Fx.Emit(spray, crest + UnityEngine.Random.insideUnitSphere * 0.3f, dir * UnityEngine.Random.Range(2f, 6f) + Vector3.up * UnityEngine.Random.Range(0.5f, 2.5f) + UnityEngine.Random.insideUnitSphere, UnityEngine.Random.Range(0.04f, 0.11f), UnityEngine.Random.Range(0.5f, 1.1f), GaaraLook.Dust(1f));
            }
            if (dust != null && UnityEngine.Random.value < 0.6f)
            {
                // Ground dust comes from a random point across the full width at the front, 0.2
                // above the floor.
                float across = UnityEngine.Random.Range(-left, right);
                Vector3 at = start + dir * front + side * across;
                at.y = floorY + 0.2f;
                Fx.Emit(dust, at, dir * UnityEngine.Random.Range(2f, 5f) + Vector3.up * UnityEngine.Random.Range(0.2f, 1f), UnityEngine.Random.Range(0.8f, 2f), UnityEngine.Random.Range(0.7f, 1.4f), GaaraLook.Dust(0.5f));
            }
        }

        /// <summary>
        /// Samples columns 0, 4, …, 20 at middle row 5 in the wave's local space; starting from 0
        /// means the result is never negative.
        /// </summary>
        private float MaxY()
        {
            float max = 0f;
            for (int c = 0; c < Columns; c += 4) max = Mathf.Max(max, verts[c * Rows + 5].y);
            return max;
        }

        private void Crash()
        {
            Vector3 end = start + dir * travel;
            end.y = floorY;
            Fx.PlaySound(sound, end);
            Fx.Shake(end, 24f, 0.6f);
            // Returning early when dust is missing also skips the two crash rows of mounds.
            if (dust == null) return;
            for (int i = 0; i < 70; i++)
            {
                float across = UnityEngine.Random.Range(-left, right);
                Vector3 at = end + side * across + Vector3.up * UnityEngine.Random.Range(0.2f, maxHeight * 0.6f);
                Fx.Emit(dust, at, dir * UnityEngine.Random.Range(1f, 4f) + Vector3.up * UnityEngine.Random.Range(0.5f, 2.5f) + UnityEngine.Random.insideUnitSphere * 1.5f, UnityEngine.Random.Range(1f, 2.4f), UnityEngine.Random.Range(1f, 1.8f), GaaraLook.Dust(0.55f));
            }
            // Two rows of mounds straddle the end of the travel.
            LeaveMounds(travel - 0.5f);
            LeaveMounds(travel + 0.6f);
        }

        private void LeaveMounds(float along)
        {
            // No new row starts once there are more than 48 mounds; a row adds up to 5, so the
            // list can reach 53.
            if (mounds.Count > 48) return;
            // The count grows with width: left + right = 6 gives 2 mounds, clamped to 1 to 5.
            int count = Mathf.Clamp(Mathf.RoundToInt((left + right) / 3f), 1, 5);
            for (int i = 0; i < count; i++)
            {
                // Each mound gets its own slot across the width, inset 0.6 from both sides and
                // placed at a random point within the middle 60% of its slot.
                float across = Mathf.Lerp(-left + 0.6f, right - 0.6f, (i + UnityEngine.Random.Range(0.2f, 0.8f)) / count);
                // The along position is jittered by ±0.6 and kept at least 0.5 from start, then
                // dropped onto the ground found below a point 1.5 higher.
                Vector3 at = start + dir * Mathf.Max(0.5f, along + UnityEngine.Random.Range(-0.6f, 0.6f)) + side * across;
                at = Combat.GroundBelow(at + Vector3.up * 1.5f, null, 4f);
                Vector3 size = new Vector3(UnityEngine.Random.Range(1.2f, 2.4f), UnityEngine.Random.Range(0.35f, 0.75f), UnityEngine.Random.Range(1.2f, 2.4f));
                // The sphere starts at zero scale with a random yaw; UpdateMounds grows it.
                GameObject part = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.zero, new Vector3(0f, UnityEngine.Random.Range(0f, 360f), 0f), UnityEngine.Random.value < 0.5f ? moundMat : moundMat2);
                part.transform.position = at;
                mounds.Add(new SandMound { T = part.transform, Born = t, Size = size });
            }
        }

        /// <summary>
        /// Each mound's height grows over 0.3 s, holds until age 6, then sinks over 1.5 s before
        /// the mound is destroyed (at age 6.75 it is at half height). Iterating backward keeps
        /// RemoveAt from skipping entries, and entries whose transform is already gone are dropped.
        /// </summary>
        private void UpdateMounds()
        {
            for (int i = mounds.Count - 1; i >= 0; i--)
            {
                SandMound m = mounds[i];
                if (m.T == null)
                {
                    mounds.RemoveAt(i);
                    continue;
                }
                float age = t - m.Born;
                float grow = Mathf.Clamp01(age / 0.3f);
                float sink = Mathf.Clamp01((age - 6f) / 1.5f);
                if (sink >= 1f)
                {
                    Destroy(m.T.gameObject);
                    mounds.RemoveAt(i);
                }
                else
                {
                    m.T.localScale = new Vector3(m.Size.x, m.Size.y * grow * (1f - sink), m.Size.z);
                }
            }
        }

        private void OnDestroy()
        {
            // The runtime mesh and materials are not destroyed along with the GameObject, so they
            // are freed here.
            if (mesh != null) Destroy(mesh);
            foreach (Material m in mats)
                if (m != null) Destroy(m);
        }
    }
}
