using System;
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // Translucent afterimage of a pawn's current pose, tinted with one colour, that drifts and
    // fades out while the real figure keeps moving.
    internal class AfterimageFx : MonoBehaviour
    {
        Material material;
        Color color;
        float alpha, life, t;
        Vector3 drift;
        readonly List<Mesh> baked = new List<Mesh>();

        // Builds a ghost copy of each visible mesh under the pawn (skinned meshes are baked in their
        // current pose), moved by the offset to rootPos and drawn with the tinted material only.
        // The mod's own objects and camera rigs are skipped; at most 32 renderers are copied.
        public void Init(Transform pawnRoot, Vector3 rootPos, Color color, float alpha, float life, Vector3 drift)
        {
            this.color = color; this.alpha = alpha; this.life = Mathf.Max(0.05f, life); this.drift = drift;
            material = Fx.Tinted(new Color(color.r, color.g, color.b, alpha));
            // Every ghost is shifted by the same offset, so the pose is copied to rootPos
            // unchanged.
            Vector3 delta = rootPos - pawnRoot.position;
            int take = 0;

            foreach (Renderer r in pawnRoot.GetComponentsInChildren<Renderer>(false))
            {
                if (take >= 32) break;   // a whole body, not its every particle
                if (r == null || !r.enabled || !r.gameObject.activeInHierarchy) continue;
                if (IsEffectOrCamera(r.transform, pawnRoot)) continue;

                Mesh mesh; Vector3 scale = Vector3.one;
                if (r is SkinnedMeshRenderer skinned)
                {
                    if (skinned.sharedMesh == null) continue;
                    // Baked meshes are owned here and released in OnDestroy.
                    mesh = new Mesh { hideFlags = HideFlags.HideAndDontSave };
                    // A failing bake skips that renderer and frees the empty mesh.
                    try { skinned.BakeMesh(mesh, true); }
                    catch (Exception) { Destroy(mesh); continue; }
                    // Recorded before the vertex check so an empty baked mesh is still destroyed.
                    baked.Add(mesh);
                    if (mesh.vertexCount == 0) continue;   // nothing to draw
                }
                else if (r is MeshRenderer && r.GetComponent<MeshFilter>() is MeshFilter filter && filter.sharedMesh != null)
                {
                    // Shared meshes are not copied and so are not destroyed later; lossy scale
                    // stands in for the parent chain since ghosts sit under this object.
                    mesh = filter.sharedMesh; scale = r.transform.lossyScale;
                }
                else continue;

                GameObject ghost = new GameObject("ghost"); ghost.transform.SetParent(transform, false);
                ghost.transform.position = r.transform.position + delta;
                ghost.transform.rotation = r.transform.rotation;
                ghost.transform.localScale = scale;
                ghost.AddComponent<MeshFilter>().sharedMesh = mesh;
                MeshRenderer mr = ghost.AddComponent<MeshRenderer>();
                // One slot per submesh so every part uses the tint, at least one slot.
                Material[] mats = new Material[Mathf.Max(1, mesh.subMeshCount)];
                for (int i = 0; i < mats.Length; i++) mats[i] = material;
                mr.sharedMaterials = mats;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                take++;
            }
            // Nothing to show, so the effect removes itself at once.
            if (take == 0) Destroy(gameObject);
        }

        // The mod's own objects (named MOD_ or JJK_) and anything carrying a camera, up to the root.
        static bool IsEffectOrCamera(Transform t, Transform root)
        {
            // The walk stops at the pawn root, so names and cameras above it do not count.
            for (Transform a = t; a != null && a != root; a = a.parent)
            {
                if (a.name.StartsWith("MOD_", StringComparison.Ordinal) || a.name.StartsWith("JJK_", StringComparison.Ordinal)) return true;
                if (a.GetComponent<Camera>() != null) return true;
            }
            return false;
        }

        void Update()
        {
            t += Time.deltaTime; float k = Mathf.Clamp01(t / life);
            // Alpha falls with the square of the remaining time: at half life it is a quarter of
            // the start.
            Fx.SetColor(material, new Color(color.r, color.g, color.b, alpha * (1f - k) * (1f - k)));
            // Sets the absolute position, so this object must start at the origin for the ghosts
            // to sit where Init placed them.
            transform.position = drift * k;
            if (t >= life) Destroy(gameObject);
        }

        void OnDestroy()
        {
            foreach (Mesh m in baked) if (m != null) Destroy(m);
            if (material != null) Destroy(material);
        }
    }
}
