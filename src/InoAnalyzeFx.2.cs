/*
 * Runs a timed, single-instance analyze effect on the local client. Begin either creates the
 * component or extends the running one. Update checks hostile NPCs within the caster's radius
 * every second and breakable props every 2.5 seconds. LateUpdate fades the two shared tint
 * materials and moves each overlay copy onto its source renderer. The effect ends when the caster
 * is gone or dead or the deadline passes, and OnDestroy then removes every copy and both materials
 * and clears the static slot so the next Begin builds a fresh effect.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class InoAnalyzeFx : MonoBehaviour
    {
        // The caster's client finds interesting things near it and marks them itself. Each marked
        // object gets overlay copies of its meshes that follow it. A prop we found is followed
        // until it is gone, and then its copies disappear. Copies are used rather than retinted
        // materials, because tinting a shared material would light up every object that uses it.
        const int MaxProps = 80, MaxParts = 260;
        /// <summary>
        /// The one live effect; a repeat Begin updates it instead of stacking a second.
        /// </summary>
        static InoAnalyzeFx instance;

        YAPYAP.Pawn caster;
        /// <summary>
        /// until is an absolute Time.time deadline, while t counts seconds since creation and
        /// drives the fade-in and pulse.
        /// </summary>
        float until, radius, t;
        /// <summary>
        /// Scan times; zero makes the next Update run that scan at once.
        /// </summary>
        float nextMonsters, nextProps;
        /// <summary>
        /// Counts copies ever created; it is not lowered when a prop's copies are dropped, so
        /// MaxParts limits creation over the whole effect.
        /// </summary>
        int parts;
        Material furniture, valuable;
        readonly List<Marked> marked = new List<Marked>();
        /// <summary>
        /// Every prop already handled, including ones that produced no copies; these are never
        /// scanned again while this effect lives.
        /// </summary>
        readonly HashSet<NetworkPhysicsPropDestroy> known = new HashSet<NetworkPhysicsPropDestroy>();

        class Marked
        {
            public NetworkPhysicsPropDestroy Prop;
            public bool Valuable;
            /// <summary>
            /// Sources[j] and Copies[j] are parallel: copy j mirrors renderer j.
            /// </summary>
            public readonly List<Renderer> Sources = new List<Renderer>();
            public readonly List<GameObject> Copies = new List<GameObject>();
        }

        public static void Begin(YAPYAP.Pawn caster, float duration, float radius)
        {
            // Recast while running: the deadline becomes the later of the two and the radius the
            // larger, e.g. 3 s left and a 5 s recast gives until = now + 5.
            if (instance != null)
            {
                instance.until = Mathf.Max(instance.until, Time.time + duration);
                instance.radius = Mathf.Max(instance.radius, radius);
                instance.nextMonsters = 0f;
                instance.nextProps = 0f;
                return;
            }
            instance = new GameObject("MOD_InoAnalyze").AddComponent<InoAnalyzeFx>();
            instance.caster = caster;
            instance.until = Time.time + duration;
            instance.radius = radius;
            // These alphas are replaced every frame in LateUpdate.
            instance.furniture = InoOverlay.OnTop(new Color(1f, 0.62f, 0.32f, 0.30f));   // furniture: orange
            instance.valuable = InoOverlay.OnTop(new Color(1f, 0.86f, 0.25f, 0.45f));    // valuables: gold
            Plugin.Log.LogInfo("Analyze: showing monsters and breakable objects through walls.");
        }

        void Update()
        {
            t += Time.deltaTime;
            // Checked before any scan so no scan reads a missing caster; Destroy leads to
            // OnDestroy cleanup.
            if (caster == null || caster.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            float left = until - Time.time;
            if (Time.time >= nextMonsters)
            {
                nextMonsters = Time.time + 1f;
                ShowMonsters(left);
            }
            // Prop marking needs the furniture material; if it is null, props are never scanned.
            if (Time.time >= nextProps && furniture != null)
            {
                nextProps = Time.time + 2.5f;
                MarkProps();
            }
        }

        // Hostile monsters in range glow through SaiRevealFx. Friendly NPCs are skipped.
        void ShowMonsters(float left)
        {
            Vector3 me = caster.transform.position;
            float r2 = radius * radius;
            NpcBehaviour[] all = UnityEngine.Object.FindObjectsByType<NpcBehaviour>(FindObjectsSortMode.None);
            foreach (NpcBehaviour npc in all)
            {
                if (npc == null) continue;
                if (npc.netIdentity == null) continue;      // unspawned template
                if (npc.IsKilled || !npc.gameObject.activeInHierarchy) continue;
                if (Combat.IsFriendlyNpc(npc)) continue;
                // Squared distances skip the square root, e.g. radius 10 compares against 100.
                if ((npc.CenterPosition - me).sqrMagnitude > r2) continue;
                // Each reveal lasts the remaining time plus 0.3 s and is reissued every second, so
                // reveals overlap; a monster that leaves range simply stops being refreshed.
                SaiRevealFx.Reveal(npc.netId, left + 0.3f, Fx.InoAnalyzeGlow);
            }
        }

        // Meshes aren't networked, so each client marks the breakable props near it, nearest
        // first. Valuables go gold.
        void MarkProps()
        {
            Vector3 me = caster.transform.position;
            float r2 = radius * radius;
            List<NetworkPhysicsPropDestroy> fresh = new List<NetworkPhysicsPropDestroy>();
            NetworkPhysicsPropDestroy[] all = UnityEngine.Object.FindObjectsByType<NetworkPhysicsPropDestroy>(FindObjectsSortMode.None);
            foreach (NetworkPhysicsPropDestroy p in all)
            {
                if (p == null) continue;
                if (known.Contains(p)) continue;
                if (!p.gameObject.activeInHierarchy) continue;
                if (p.invincible || p.isDestroyed) continue;
                // Only props that can take damage or break on a hit qualify.
                if (!p.hasHealth && !p.destroyOnDamageHit) continue;
                if (p.IsInInventory()) continue;
                if ((p.transform.position - me).sqrMagnitude > r2) continue;
                fresh.Add(p);
            }
            // Nearest first, so when a cap is hit the farthest props are the ones left out.
            fresh.Sort((a, b) => (a.transform.position - me).sqrMagnitude.CompareTo((b.transform.position - me).sqrMagnitude));
            foreach (NetworkPhysicsPropDestroy p in fresh)
            {
                // Props left unprocessed here are not added to known, so a later scan can still
                // pick them up if marked entries are removed.
                if (marked.Count >= MaxProps) break;
                if (parts >= MaxParts) return;
                // Added before copying, so a prop whose copies all fail is not retried.
                known.Add(p);
                Marked m = new Marked { Prop = p, Valuable = p.GetComponent<ValuableObject>() != null };
                foreach (Renderer r in Candidates(p))
                {
                    // The part cap can stop a prop partway; the copies already made for it are
                    // kept.
                    if (parts >= MaxParts) break;
                    GameObject go = Copy(r, m.Valuable ? valuable : furniture);
                    if (go == null) continue;
                    m.Sources.Add(r);
                    m.Copies.Add(go);
                    parts++;
                }
                if (m.Copies.Count > 0) marked.Add(m);
            }
        }

        static List<Renderer> Candidates(YAPYAP.NetworkPhysicsPropDestroy prop)
        {
            List<Renderer> outList = new List<Renderer>();
            HashSet<Renderer> lod = new HashSet<Renderer>();
            // Renderers of the lower LOD levels are skipped, so each piece is only copied at LOD0.
            foreach (LODGroup g in prop.GetComponentsInChildren<LODGroup>(true))
            {
                LOD[] levels = g.GetLODs();
                // Starting at 1 leaves LOD0 renderers eligible.
                for (int i = 1; i < levels.Length; i++)
                    foreach (Renderer r in levels[i].renderers)
                        if (r != null) lod.Add(r);
            }
            // Passing false skips inactive children.
            foreach (MeshRenderer mr in prop.GetComponentsInChildren<MeshRenderer>(false))
            {
                if (mr == null || !mr.enabled) continue;
                if (lod.Contains(mr)) continue;
                if (Fx.IsEffectOrCamera(mr.transform, prop.transform)) continue;
                MeshFilter mf = mr.GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null) continue;
                outList.Add(mr);
                // At most six pieces per prop.
                if (outList.Count >= 6) break;
            }
            return outList;
        }

        /// <summary>
        /// Any exception yields null and the caller skips that renderer; copies are parented under
        /// this object, so destroying it removes them all.
        /// </summary>
        GameObject Copy(Renderer r, Material mat)
        {
            try
            {
                MeshFilter mf = r.GetComponent<MeshFilter>();
                GameObject go = new GameObject("MOD_InoAnalyzePart");
                go.transform.SetParent(transform, false);
                // The mesh is shared, not duplicated.
                go.AddComponent<MeshFilter>().sharedMesh = mf.sharedMesh;
                MeshRenderer mr = go.AddComponent<MeshRenderer>();
                // Turns off dynamic occlusion culling, so occluders do not cull the copy.
                mr.allowOcclusionWhenDynamic = false;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                // One material slot per submesh, at least one; a mesh with three submeshes gets
                // the tint three times.
                Material[] mats = new Material[Mathf.Max(1, mf.sharedMesh.subMeshCount)];
                for (int i = 0; i < mats.Length; i++) mats[i] = mat;
                mr.sharedMaterials = mats;
                Follow(r, go);
                return go;
            }
            catch (Exception) { return null; }
        }

        static void Follow(Renderer src, GameObject copy)
        {
            Transform tr = src.transform;
            copy.transform.SetPositionAndRotation(tr.position, tr.rotation);
            // The parent is the effect object, created at the origin and never moved or scaled, so
            // local scale equals world scale.
            copy.transform.localScale = tr.lossyScale;
        }

        void LateUpdate()
        {
            float left = until - Time.time;
            // Fades in over 0.4 s: t = 0.2 gives 0.5.
            float inAlpha  = Mathf.Clamp01(t / 0.4f);
            // Fades out over the last second: 0.25 s left gives 0.25.
            float outAlpha = Mathf.Clamp01(left / 1f);
            // Pulse swings from 0.5 to 1.0, a period of about 1.85 s; at full fade furniture alpha
            // runs 0.15 to 0.30.
            float pulse = 0.75f + 0.25f * Mathf.Sin(t * 3.4f);
            if (furniture != null) Fx.SetColor(furniture, new Color(1f, 0.62f, 0.32f, 0.30f * Mathf.Min(inAlpha, outAlpha) * pulse));
            if (valuable != null) Fx.SetColor(valuable, new Color(1f, 0.86f, 0.25f, 0.45f * Mathf.Min(inAlpha, outAlpha) * pulse));
            // Walks backwards so RemoveAt does not skip entries.
            for (int i = marked.Count - 1; i >= 0; i--)
            {
                Marked m = marked[i];
                bool alive = m.Prop != null && !m.Prop.isDestroyed && m.Prop.gameObject.activeInHierarchy
                             && !m.Prop.IsInInventory();
                for (int j = 0; j < m.Copies.Count; j++)
                {
                    GameObject go = m.Copies[j];
                    if (go == null) continue;
                    Renderer src = m.Sources[j];
                    bool show = alive && src != null && src.gameObject.activeInHierarchy;
                    if (go.activeSelf != show) go.SetActive(show);   // piece hidden: hide its copy
                    if (show) Follow(src, go);
                }
                // Copies are removed only once the prop object itself is gone; a prop flagged
                // destroyed, disabled or in an inventory keeps hidden copies that can show again.
                if (!alive && m.Prop == null)   // prop destroyed: drop its copies
                {
                    foreach (GameObject go in m.Copies) if (go != null) Destroy(go);
                    marked.RemoveAt(i);
                }
            }
        }

        void OnDestroy()
        {
            // The guard keeps a newer instance's slot from being cleared.
            if (instance == this) instance = null;
            foreach (Marked m in marked)
                foreach (GameObject go in m.Copies) if (go != null) Destroy(go);
            marked.Clear();
            if (furniture != null) Destroy(furniture);
            if (valuable != null) Destroy(valuable);
        }
    }
}
