// Fx members first written only in the older whole copy (Fx.14.cs, left out of the build), moved here unchanged.
using System;
using Mirror;
using UnityEngine;
using YAPYAP;
using Debug = UnityEngine.Debug;

namespace JujutsuWand
{
    internal static partial class Fx
    {

        /// <summary>
        /// Each spawner here returns at once when LineMaterial is null, then creates a fresh
        /// GameObject whose component's Init starts and runs the effect.
        /// </summary>
        public static void Zabimaru(Spell spell, Transform caster, Vector3 castPos,
            float yaw, float reach, float arc)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_Zabimaru").AddComponent<ZabimaruFx>().Init(spell, caster, castPos, yaw, reach, arc);
        }

        // A cut landing: a slash flash and the impact sound.
        public static void ZabimaruHit(Vector3 at, Vector3 dir, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            Fx.Slash(at, dir, Color.white, ReiatsuRed, 1.1f, 1, 2);
            Fx.PlaySound(impact, at);
        }

        public static void FlashStep(Transform caster, Vector3 from, Vector3 to)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_FlashStep").AddComponent<FlashStepFx>().Init(caster, from, to);
        }

        // A fading copy of a body's figure, left where it stood.
        public static void Afterimage(Transform pawnRoot, Vector3 rootPos, Color color, float alpha, float life, Vector3 drift = default)
        {
            if (LineMaterial == null || pawnRoot == null)
                return;
            new GameObject("MOD_Afterimage").AddComponent<AfterimageFx>().Init(pawnRoot, rootPos, color, alpha, life, drift);
        }

        // A crescent flying from a point along a direction, with its impact sound.
        public static void Getsuga(Vector3 from, Vector3 dir, float travel,
            float speed, float width, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_Getsuga").AddComponent<GetsugaFx>()
                .Init(from, dir, travel, speed, width, impact);
        }

        public static void Kurohitsugi(Vector3 floor, float size, float height, float yaw, float crushAt,
            FMODUnity.EventReference formSound, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_Kurohitsugi").AddComponent<KurohitsugiFx>()
                .Init(floor, size, height, yaw, crushAt, formSound, impact);
        }

        // Smoothstep over 0..1.
        public static float Smooth(float x)
        {
            // Example: Smooth(0.25) = 0.0625·2.5 ≈ 0.156 and Smooth(0.5) = 0.5; inputs outside
            // 0..1 are clamped first, so the result stays in 0..1.
            float t = Mathf.Clamp01(x);
            return t * t * (3f - 2f * t);
        }

        // A crescent-shaped mesh: three rows of vertices along an arc (outer rim, a raised
        // ridge, inner rim), tapering at both ends, centred on its own bounds and pushed
        // back so its front sits at z = 0. The outer rim is handed back for trails.
        public static Mesh CrescentMesh(float radius, float thickness, float spanDeg, float backBend, int segments,
            float outerAlpha, float innerAlpha, out Vector3[] outerEdge)
        {
            // At least four segments; each segment joins two rows of three vertices with four
            // triangles, hence steps·12 indices.
            int steps = Mathf.Max(4, segments);
            var verts = new Vector3[(steps + 1) * 3];
            var colors = new Color[verts.Length];
            var tris = new int[steps * 12];
            outerEdge = new Vector3[steps + 1];
            float half = spanDeg * 0.5f * Mathf.Deg2Rad;

            for (int i = 0; i <= steps; i++)
            {
                float t = (float)i / steps;
                float angle = Mathf.Lerp(-half, half, t);
                // Angle 0 points along +y, so the arc is centred on +y and spreads half the span
                // to either side.
                var dir = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
                // taper is 0 at both tips (cos of ±π/2) and 1 at the middle; Max(0, ...) keeps
                // tiny negative float results out of Pow, where a fractional power of a negative
                // number gives NaN.
                float taper = Mathf.Pow(Mathf.Max(0f, Mathf.Cos((t - 0.5f) * Mathf.PI)), 0.65f);
                float thick = thickness * taper;
                // bend is zero at the middle and pulls the tips back along -z; with radius 2,
                // backBend 0.5 and a 120° span, each tip sits 2·0.5·(1 - cos 60°) = 0.5 behind.
                float bend = -backBend * radius * (1f - Mathf.Cos(angle));
                Vector2 outer = dir * radius;
                Vector2 ridge = dir * (radius - thick * 0.45f);
                Vector2 inner = dir * (radius - thick);
                verts[i * 3] = new Vector3(outer.x, outer.y, bend);
                verts[i * 3 + 1] = new Vector3(ridge.x, ridge.y, bend + thick * 0.15f);
                verts[i * 3 + 2] = new Vector3(inner.x, inner.y, bend);
                // Alpha is at full strength wherever taper is at least 0.625 and fades to 0 toward
                // the tips.
                float fade = Mathf.Clamp01(taper * 1.6f);
                colors[i * 3] = new Color(1f, 1f, 1f, outerAlpha * fade);
                colors[i * 3 + 1] = new Color(1f, 1f, 1f, fade);
                colors[i * 3 + 2] = new Color(1f, 1f, 1f, innerAlpha * fade);
            }

            int k = 0;
            for (int i = 0; i < steps; i++)
            {
                int row = i * 3;
                int next = (i + 1) * 3;
                // Within a row, +0 is the outer rim, +1 the ridge and +2 the inner rim; the first
                // two triangles fill between outer rim and ridge, the last two between ridge and
                // inner rim.
                tris[k++] = row;
                tris[k++] = next;
                tris[k++] = row + 1;
                tris[k++] = row + 1;
                tris[k++] = next;
                tris[k++] = next + 1;
                tris[k++] = row + 1;
                tris[k++] = next + 1;
                tris[k++] = row + 2;
                tris[k++] = row + 2;
                tris[k++] = next + 1;
                tris[k++] = next + 2;
            }

            float minX = float.MaxValue, maxX = float.MinValue;
            float minY = float.MaxValue, maxY = float.MinValue;
            float maxZ = float.MinValue;
            foreach (Vector3 v in verts)
            {
                minX = Mathf.Min(minX, v.x);
                maxX = Mathf.Max(maxX, v.x);
                minY = Mathf.Min(minY, v.y);
                maxY = Mathf.Max(maxY, v.y);
                maxZ = Mathf.Max(maxZ, v.z);
            }
            // The shift centres x and y on the vertex bounds and moves the furthest-forward z to
            // 0; outerEdge is copied after it so trails line up with the final mesh.
            var shift = new Vector3(-(minX + maxX) * 0.5f, -(minY + maxY) * 0.5f, -maxZ);
            for (int i = 0; i < verts.Length; i++)
                verts[i] += shift;
            for (int i = 0; i <= steps; i++)
                outerEdge[i] = verts[i * 3];

            // Unity does not unload a HideAndDontSave mesh on its own, so whoever keeps it has to
            // destroy it.
            var mesh = new Mesh
            {
                name = "MOD_Crescent",
                hideFlags = HideFlags.HideAndDontSave,
                vertices = verts,
                colors = colors,
                triangles = tris,
            };
            mesh.RecalculateBounds();
            return mesh;
        }

        public static void Aura(AuraStyle style, Transform target, float duration)
        {
            if (LineMaterial == null || target == null)
                return;
            // Duration is clamped to 0.5-120 s before Init, so 0 becomes half a second.
            new GameObject("MOD_Aura_" + style.ToString()).AddComponent<AuraFx>()
                .Init(style, target, Mathf.Clamp(duration, 0.5f, 120f));
        }

        public static void SmokeBlast(Vector3 at, float radius)
        {
            // The game's explosion runs inside try so that a failure there still lets the sound,
            // shake and smoke play.
            try
            {
                if (GameParts.ExplosionVfx != null && VfxManager.Instance != null)
                    VfxManager.Instance.SpawnVfx(GameParts.ExplosionVfx, at, Quaternion.identity, null, 4f);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Crackpipe: the game's explosion effect failed: " + e.Message);
            }
            PlaySound(GameParts.ExplosionSfx, at);
            // Shake reach grows with the blast: radius 3.5 gives Max(8, 14) = 14, while any radius
            // up to 2 keeps the floor of 8.
            Shake(at, Mathf.Max(8f, radius * 4f), 0.4f);
            // Sound and shake play even without LineMaterial; only the particle smoke needs it.
            if (LineMaterial == null)
                return;

            var go = new GameObject("MOD_SmokeBlast");
            go.transform.position = at;
            ParticleSystem ps = NewParticles(go.transform, "smoke", 200, -0.04f);
            var grow = ps.sizeOverLifetime;
            grow.enabled = true;
            grow.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.6f));
            for (int i = 0; i < 70; i++)
            {
                Vector3 d = UnityEngine.Random.onUnitSphere;
                // Taking the absolute value of y and scaling it by 0.6 sends every puff level or
                // upward, with less rise than spread.
                d.y = Mathf.Abs(d.y) * 0.6f;
                Color c = Color.Lerp(SmokeColor, new Color(0.7f, 0.7f, 0.68f, 0.5f), UnityEngine.Random.value);
                // Speed scales with radius/3.5, floored at 0.5: radius 7 doubles 1.5-5 m/s to 3-10
                // m/s, and any radius under 1.75 halves it.
                Emit(ps, at + d * 0.3f,
                    d * UnityEngine.Random.Range(1.5f, 5f) * Mathf.Max(0.5f, radius / 3.5f),
                    UnityEngine.Random.Range(0.8f, 1.8f), UnityEngine.Random.Range(1.2f, 2.2f), c);
            }
            // The whole object, particles included, is removed after 3 s.
            UnityEngine.Object.Destroy(go, 3f);
        }

        public static void DagonTorrent(Spell spell, Vector3 from, Vector3 to, float duration,
            FMODUnity.EventReference impact, float width = 1f)
        {
            if (LineMaterial == null)
                return;
            // The clamps hold the jet to 0.2-5 s and 0.3-5 m wide, so a 1.2 m width passes
            // unchanged and 8 becomes 5.
            new GameObject("MOD_DagonTorrent").AddComponent<DagonTorrentFx>()
                .Init(spell, from, to, Mathf.Clamp(duration, 0.2f, 5f), impact, Mathf.Clamp(width, 0.3f, 5f));
        }

        public static void DagonSwarm(Vector3 start, Vector3 end, float width, float travel, FMODUnity.EventReference impact)
        {
            if (LineMaterial == null)
                return;
            // Width is held to 1-14 m and travel time to 0.1-10 s before Init.
            new GameObject("MOD_DagonSwarm").AddComponent<DagonSwarmFx>()
                .Init(start, end, Mathf.Clamp(width, 1f, 14f), Mathf.Clamp(travel, 0.1f, 10f), impact);
        }

        public static void DagonShark(Transform caster, Vector3 pool, uint targetId, int mode, FMODUnity.EventReference bite)
        {
            if (LineMaterial == null)
                return;
            new GameObject("MOD_DagonShark").AddComponent<DagonSharkFx>().Init(caster, pool, targetId, mode, bite);
        }

        public static void DagonBeach(Spell spell, Vector3 center, float radius, float duration)
        {
            if (LineMaterial == null)
                return;
            // A 14 m radius and 20 s duration pass these clamps unchanged; a 60 m radius would
            // become 40.
            DagonBeachFx.Begin(spell, center, Mathf.Clamp(radius, 4f, 40f), Mathf.Clamp(duration, 1f, 90f));
        }

        public static void DagonBeachEnd(Spell spell)
        {
            // There is no LineMaterial check here, so the end request reaches DagonBeachFx.EndFor
            // even when no beach was begun.
            DagonBeachFx.EndFor(spell);
        }
    }
}
