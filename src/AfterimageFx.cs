/*
 * Builds a static, single-colour copy of a pawn's visible meshes at a chosen position and fades it
 * out. Init walks the pawn's active renderers, bakes skinned meshes or reuses plain mesh filters,
 * and parents one ghost child per renderer under this object. All ghosts share one tinted
 * material. Update fades that material's alpha and moves this object along the drift vector until
 * the lifetime runs out. OnDestroy frees the baked meshes and the material that Init created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // A lingering copy of a pawn's silhouette in a given hue, drifting away
    // and fading over its lifetime.
    internal class AfterimageFx : MonoBehaviour
    {
        /// <summary>
        /// Meshes created by BakeMesh, owned here and destroyed in OnDestroy. Shared meshes from
        /// MeshFilters are never added, since they belong to the pawn.
        /// </summary>
        private List<Mesh> baked = new List<Mesh>();

        private Material material;

        private Color color;

        private float alpha;

        private float life;

        private float t;

        private Vector3 drift;

        public void Init(
            Transform pawnRoot,
            Vector3 rootPos,
            Color color,
            float alpha,
            float life,
            Vector3 drift)
        {
            this.color = color;
            this.alpha = alpha;
            // The floor of .05s keeps t / life in Update from dividing by zero or by a tiny
            // lifetime.
            this.life = Mathf.Max(.05f, life);
            this.drift = drift;

            material =
                Fx.Tinted(new Color(color.r, color.g, color.b, alpha));

            // Offset that moves each ghost from where its renderer is now to the requested root
            // position.
            var delta = rootPos - pawnRoot.position;
            var made = 0;

            foreach (var renderer in
                     pawnRoot.GetComponentsInChildren<Renderer>(false))
            {
                // Caps each afterimage at 32 ghosts.
                if (made >= 32)
                    break;

                if (renderer == null ||
                    !renderer.enabled ||
                    !renderer.gameObject.activeInHierarchy ||
                    IsEffectOrCamera(renderer.transform, pawnRoot))
                    continue;

                Mesh mesh;
                var scale = Vector3.one;

                if (renderer is SkinnedMeshRenderer smr)
                {
                    if (smr.sharedMesh == null)
                        continue;

                    mesh = new Mesh { hideFlags = HideFlags.HideAndDontSave };

                    try
                    {
                        smr.BakeMesh(mesh, true);
                    }
                    catch (System.Exception)
                    {
                        Destroy(mesh);
                        continue;
                    }

                    // Tracked before the empty check so that a zero-vertex bake is still destroyed
                    // later.
                    baked.Add(mesh);

                    if (mesh.vertexCount == 0)
                        continue;
                }
                else if (renderer is MeshRenderer)
                {
                    var filter = renderer.GetComponent<MeshFilter>();

                    if (filter == null || filter.sharedMesh == null)
                        continue;

                    mesh = filter.sharedMesh;
                    // A shared mesh carries no scale, so the ghost takes the renderer's world
                    // scale. Baked meshes keep scale one because BakeMesh was asked to apply
                    // scale.
                    scale = renderer.transform.lossyScale;
                }
                else
                {
                    continue;
                }

                var ghost = new GameObject("ghost");
                ghost.transform.SetParent(transform, false);

                ghost.transform.position =
                    renderer.transform.position + delta;

                ghost.transform.rotation = renderer.transform.rotation;
                ghost.transform.localScale = scale;

                ghost.AddComponent<MeshFilter>().sharedMesh = mesh;
                var mr = ghost.AddComponent<MeshRenderer>();

                // One slot per submesh, all pointing at the same material, so a single colour
                // change in Update fades every ghost.
                var mats = new Material[Mathf.Max(1, mesh.subMeshCount)];

                for (var i = 0; i < mats.Length; i++)
                    mats[i] = material;

                mr.sharedMaterials = mats;
                mr.shadowCastingMode =
                    UnityEngine.Rendering.ShadowCastingMode.Off;

                mr.receiveShadows = false;
                made++;
            }

            // No drawable renderer was found, so the empty effect removes itself at once.
            if (made == 0)
                Destroy(gameObject);
        }

        /// <summary>
        /// Walks from the renderer up to the pawn root but not including it. Any object on the way
        /// with either name prefix or a Camera excludes the renderer.
        /// </summary>
        static bool IsEffectOrCamera(Transform t, Transform root)
        {
            for (var cur = t;
                 cur != null && cur != root;
                 cur = cur.parent)
            {
                if (cur.name.StartsWith("MOD_", StringComparison.Ordinal) ||
                    cur.name.StartsWith("JJK_", StringComparison.Ordinal))
                    return true;

                if (cur.GetComponent<Camera>() != null)
                    return true;
            }

            return false;
        }

        void Update()
        {
            t += Time.deltaTime;

            var k = Mathf.Clamp01(t / life);
            // Quadratic fade: at halfway (k = .5) alpha is a quarter of its starting value, and it
            // reaches zero at k = 1.
            var a = alpha * (1f - k) * (1f - k);

            Fx.SetColor(material, new Color(color.r, color.g, color.b, a));

            // Sets this object's world position, and every ghost child moves with it. At k = 1 the
            // object sits at drift.
            transform.position = drift * k;

            if (t >= life)
                Destroy(gameObject);
        }

        void OnDestroy()
        {
            foreach (var m in baked)
                if (m != null)
                    Destroy(m);

            if (material != null)
                Destroy(material);
        }

        public AfterimageFx()
        {
        }
    }
}
