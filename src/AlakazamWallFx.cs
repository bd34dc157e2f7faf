/*
 * Spawns a timed barrier that blocks movement and glows. Begin places it, clamps its lifetime, and
 * sets its size before calling Build. It also hooks Kill to round start and round end. Build adds
 * a box collider, plus a carving NavMesh obstacle when a Mirror server is active, then the glass
 * slab, edge outline and shimmer lines if a line material exists. Update advances its own clock
 * and destroys the object once the expiry passes. Until then it animates the rise, the end fade,
 * the pulsing tint and the shimmer sweep. OnDestroy unhooks the round events and destroys the
 * glass material.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>barrier: a vertical slab of light you can't walk through. Collision, the ring, the rise and the faint shimmer stream all run the same for everyone; only NavMesh carving runs on the host, where the NavMesh lives.</summary>
    internal class AlakazamWallFx : MonoBehaviour
    {
        /// <summary>
        /// Absolute Time.time at which Update destroys the wall.
        /// </summary>
        private float until;
        private float width;
        private float height;
        private Material glass;
        private LineRenderer edge;
        private LineRenderer[] shimmer;
        /// <summary>
        /// Seconds accumulated since the first Update; it drives the rise, the pulse and the
        /// shimmer sweep.
        /// </summary>
        private float t;

        public static void Begin(Vector3 at, float yaw, float seconds, float width, float height)
        {
            var go = new GameObject("MOD_AlakazamWall");
            go.transform.position = at;
            go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);

            var wall = go.AddComponent<AlakazamWallFx>();
            // Duration is clamped to 0.5–120 seconds, so seconds = 0 still gives a 0.5 s wall and
            // 500 gives 120 s.
            wall.until = Time.time + Mathf.Clamp(seconds, 0.5f, 120f);
            wall.width = width;
            wall.height = height;
            // Build sizes the collider and visuals from width and height, so those must be set
            // before it runs.
            wall.Build();

            // Either round event destroys the wall; OnDestroy removes both handlers again.
            RoundEvents.Started += wall.Kill;
            RoundEvents.Ended += wall.Kill;
        }

        private void Kill()
        {
            // Unity's overloaded null check is false for an already destroyed component, so a late
            // call does nothing.
            if (this != null) Object.Destroy(gameObject);
        }

        private void Build()
        {
            // A failure here is only logged, and the visual parts below are still built.
            try
            {
                var solid = new GameObject("solid");
                solid.transform.SetParent(transform, false);
                solid.layer = 0;
                var col = solid.AddComponent<BoxCollider>();
                // The box is 0.25 thick, and its centre is raised half the height so it stands on
                // the origin instead of straddling it.
                col.size = new Vector3(width, height, 0.25f);
                col.center = new Vector3(0f, height * 0.5f, 0f);

                // Carving is added only while a Mirror server is active.
                if (Mirror.NetworkServer.active)
                {
                    var carve = solid.AddComponent<UnityEngine.AI.NavMeshObstacle>();
                    carve.shape = UnityEngine.AI.NavMeshObstacleShape.Box;
                    carve.size = new Vector3(width, height, 0.4f);
                    carve.center = new Vector3(0f, height * 0.5f, 0f);
                    carve.carveOnlyStationary = true;
                    carve.carving = true;
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning($"Reflect: the wall couldn't be made solid: {e.Message}");
            }

            // Without the line material no visuals are built, edge stays null and Update only
            // handles expiry.
            if (Fx.LineMaterial == null) return;

            glass = Fx.Tinted(new Color(0.85f, 0.75f, 1f, 0.22f));
            Fx.Part(transform, PrimitiveType.Cube, new Vector3(0f, height * 0.5f, 0f), new Vector3(width, height, 0.06f), Vector3.zero, glass);

            edge = Fx.NewLine(transform, "edge");
            edge.sharedMaterial = Fx.SoftLine;
            edge.useWorldSpace = false;
            edge.loop = true;
            // Four corners with loop on close the rectangle outline.
            edge.positionCount = 4;
            edge.SetPosition(0, new Vector3(-width * 0.5f, 0f, 0f));
            edge.SetPosition(1, new Vector3(-width * 0.5f, height, 0f));
            edge.SetPosition(2, new Vector3(width * 0.5f, height, 0f));
            edge.SetPosition(3, new Vector3(width * 0.5f, 0f, 0f));

            shimmer = new LineRenderer[3];
            for (int i = 0; i < shimmer.Length; i++)
            {
                shimmer[i] = Fx.NewLine(transform, "shimmer" + i);
                shimmer[i].sharedMaterial = Fx.SoftLine;
                shimmer[i].useWorldSpace = false;
            }
        }

        private void Update()
        {
            t += Time.deltaTime;

            float left = until - Time.time;
            if (left <= 0f)
            {
                Object.Destroy(gameObject);
                return;
            }

            // Edge is null when Build skipped the visuals, and shimmer is then null too.
            if (edge == null) return;

            // With t = 0.15, rise is 0.5 and the y scale halves; the parts start at y 0, so the
            // wall grows up from its base. Fade stays at 1 until the last 0.6 s, and with 0.3 s
            // left it is 0.5.
            float rise = Mathf.Clamp01(t / 0.3f);
            float fade = Mathf.Clamp01(left / 0.6f);

            transform.localScale = new Vector3(1f, rise, 1f);

            Fx.SetLine(edge, Fx.AlakazamPink, 0.9f * fade, 0.06f);

            if (glass != null)
                Fx.SetColor(glass, new Color(0.85f, 0.75f, 1f, (0.18f + 0.06f * Mathf.Sin(t * 4f)) * fade));

            for (int i = 0; i < shimmer.Length; i++)
            {
                float sweep = Mathf.Repeat(t * 0.8f + i / (float)shimmer.Length, 1f) * width - width * 0.5f;
                shimmer[i].SetPosition(0, new Vector3(sweep, 0.1f, -0.04f));
                // The top end sits 0.6 further along x, so each shimmer is slanted.
                shimmer[i].SetPosition(1, new Vector3(sweep + 0.6f, height - 0.1f, -0.04f));
                Fx.SetLine(shimmer[i], Color.white, 0.35f * fade, 0.05f);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // The tinted glass material is destroyed along with the wall.
            if (glass != null) Object.Destroy(glass);
        }
    }
}
