/*
 * Runs one timed sight around a caster on a single self-destroying GameObject. Begin creates it or
 * widens the one already running. Update polls two timers: once a second it hands hostile NPCs in
 * range to SaiRevealFx.Reveal, and every 2.5 seconds it copies the meshes of nearby damageable
 * props into tinted overlay meshes. LateUpdate fades and pulses the two shared overlay materials,
 * snaps each copy onto its source renderer, and hides copies whose prop is gone. When the caster
 * dies or the end time passes, OnDestroy removes the copies and materials and clears the static
 * instance so the next Begin builds afresh.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    // Analyze (Inosuke): a short-lived sight. Hostile monsters in range show
    // through walls via Sai's reveal. Every couple of seconds, breakable props
    // and valuables in range get a faint glowing copy that follows the object
    // as it moves.
    internal class InoAnalyzeFx : MonoBehaviour
    {
        /// <summary>
        /// Caps on how many props are marked and on the total mesh copies made during this run;
        /// MarkProps stops adding new ones once either is reached.
        /// </summary>
        const int MaxProps = 80;
        const int MaxParts = 260;
        static InoAnalyzeFx instance;

        // Starts the sight, or extends the one already running. The ochre
        // tint marks furniture; the gold one marks valuables.
        public static void Begin(YAPYAP.Pawn caster, float duration, float radius)
        {
            if (instance != null)
            {
                // Extending keeps the later end time and the larger radius, but the first caster
                // stays. Example: running until 10s at time 8, Begin(…, 5, …) gives until = 13.
                instance.until = Mathf.Max(instance.until, Time.time + duration);
                instance.radius = Mathf.Max(instance.radius, radius);
                // Zeroing both deadlines makes the next Update rescan at once, so reveals pick up
                // the new end time and radius immediately.
                instance.nextMonsters = 0f;
                instance.nextProps = 0f;
                return;
            }
            instance = new GameObject("MOD_InoAnalyze").AddComponent<InoAnalyzeFx>();
            instance.caster = caster;
            instance.until = Time.time + duration;
            instance.radius = radius;
            // Both materials belong to this instance and every copy shares one of them, so
            // LateUpdate recolours all copies by changing just these two.
            instance.furniture = InoOverlay.OnTop(new Color(1f, 0.62f, 0.32f, 0.3f));
            instance.valuable = InoOverlay.OnTop(new Color(1f, 0.86f, 0.25f, 0.45f));
            Plugin.Log.LogInfo("Analyze: showing monsters and breakable objects through walls.");
        }

        YAPYAP.Pawn caster;
        /// <summary>
        /// t counts seconds since creation and drives fade-in and pulse; nextMonsters and nextProps
        /// are Time.time deadlines that start at zero, so the first Update runs both scans.
        /// </summary>
        float until, radius, t, nextMonsters, nextProps;
        /// <summary>
        /// Counts every copy made during this run and is checked against MaxParts.
        /// </summary>
        int parts;
        Material furniture, valuable;


        /// <summary>
        /// Sources[i] is the renderer that Copies[i] mirrors; both lists are only appended
        /// together, so their indices stay paired.
        /// </summary>
        class Marked
        {
            public YAPYAP.NetworkPhysicsPropDestroy Prop;
            public bool Valuable;
            public readonly List<Renderer> Sources = new List<Renderer>();
            public readonly List<GameObject> Copies = new List<GameObject>();
        }
        readonly List<Marked> marked = new List<Marked>();
        /// <summary>
        /// Props already scanned; a prop goes in here before its copies are made, so one that
        /// yields no usable copy is never tried again.
        /// </summary>
        readonly HashSet<YAPYAP.NetworkPhysicsPropDestroy> known = new HashSet<YAPYAP.NetworkPhysicsPropDestroy>();

        void Update()
        {
            t += Time.deltaTime;
            if (caster == null || caster.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            // Reveals are given the remaining sight time so they end close to when the sight does.
            float left = until - Time.time;

            if (Time.time >= nextMonsters)
            {
                nextMonsters = Time.time + 1f;
                ShowMonsters(left);
            }
            if (Time.time >= nextProps && furniture != null)
            {
                nextProps = Time.time + 2.5f;
                MarkProps();
            }
        }

        // Reuses Sai's reveal for every live, hostile NPC in range.
        void ShowMonsters(float left)
        {
            var pos = caster.transform.position;
            float r2 = radius * radius;
            foreach (var npc in Object.FindObjectsByType<YAPYAP.NpcBehaviour>(FindObjectsSortMode.None))
            {
                if (npc == null || npc.netIdentity == null || npc.IsKilled) continue;
                if (!npc.gameObject.activeInHierarchy) continue;
                if (Combat.IsFriendlyNpc(npc)) continue;
                // Compares squared distances against r2, so no square root is needed.
                if ((npc.CenterPosition - pos).sqrMagnitude > r2) continue;
                // Reissued every second for everything still in range, each reveal lasting 0.3 s
                // past the sight's own end.
                SaiRevealFx.Reveal(npc.netId, left + 0.3f, Fx.InoAnalyzeGlow);
            }
        }

        void MarkProps()
        {
            var pos = caster.transform.position;
            float r2 = radius * radius;

            // Every live, damageable physics prop in range counts - furniture
            // and valuables alike. Nearest first so the cap keeps what's close.
            var props = new List<YAPYAP.NetworkPhysicsPropDestroy>();
            foreach (var p in Object.FindObjectsByType<YAPYAP.NetworkPhysicsPropDestroy>(FindObjectsSortMode.None))
            {
                // Skipping known props means each rescan only adds props that are new or have come
                // into range.
                if (p == null || known.Contains(p) || !p.gameObject.activeInHierarchy) continue;
                if (p.invincible || p.isDestroyed) continue;
                if (!p.hasHealth && !p.destroyOnDamageHit) continue;   // set dressing
                if (p.IsInInventory()) continue;
                if ((p.transform.position - pos).sqrMagnitude > r2) continue;
                props.Add(p);
            }
            // Ascending squared distance, so when the caps cut the list short, the nearest props
            // are kept.
            props.Sort((a, b) =>
                (a.transform.position - pos).sqrMagnitude
                    .CompareTo((b.transform.position - pos).sqrMagnitude));

            foreach (var p in props)
            {
                if (marked.Count >= MaxProps) break;
                if (parts >= MaxParts) return;
                // Added before copying so a failing prop isn't retried; if MaxParts is hit partway
                // through, this prop keeps the copies it has.
                known.Add(p);
                var m = new Marked { Prop = p,
                    Valuable = p.GetComponent<YAPYAP.ValuableObject>() != null };
                foreach (var r in Candidates(p))
                {
                    if (parts >= MaxParts) break;
                    var copy = Copy(r, m.Valuable ? valuable : furniture);
                    if (copy == null) continue;
                    m.Sources.Add(r);
                    m.Copies.Add(copy);
                    parts++;
                }
                if (m.Copies.Count > 0) marked.Add(m);
            }
        }

        // A prop's own enabled meshes, at most six. Renderers of distant LOD
        // levels are skipped so each shape gets one outline, not several.
        static List<Renderer> Candidates(YAPYAP.NetworkPhysicsPropDestroy prop)
        {
            var list = new List<Renderer>();
            var far = new HashSet<Renderer>();
            foreach (var group in prop.GetComponentsInChildren<LODGroup>(true))
            {
                var lods = group.GetLODs();
                // LOD level 0 is the nearest detail level, so it is kept; renderers from level 1
                // upward are collected as far.
                for (int i = 1; i < lods.Length; i++)
                    foreach (var r in lods[i].renderers)
                        if (r != null) far.Add(r);
            }
            // Passing false lists only active children; the LOD scan above passes true, so
            // inactive far renderers are excluded too.
            foreach (var r in prop.GetComponentsInChildren<MeshRenderer>(false))
            {
                if (r == null || !r.enabled || far.Contains(r)) continue;
                if (Fx.IsEffectOrCamera(r.transform, prop.transform)) continue;
                var mf = r.GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null) continue;
                list.Add(r);
                if (list.Count >= 6) break;
            }
            return list;
        }

        // A mesh-only follower wearing the given overlay material on every
        // submesh. On any failure the prop is left alone.
        GameObject Copy(Renderer r, Material mat)
        {
            try
            {
                var src = r.GetComponent<MeshFilter>();
                var go = new GameObject("MOD_InoAnalyzePart");
                // Parented to the sight object, so the copy is destroyed along with it even if the
                // loop in OnDestroy misses it.
                go.transform.SetParent(transform, false);
                var mf = go.AddComponent<MeshFilter>();
                mf.sharedMesh = src.sharedMesh;
                var mr = go.AddComponent<MeshRenderer>();
                // Turning off dynamic occlusion keeps Unity's occlusion culling from hiding the
                // copy behind walls.
                mr.allowOcclusionWhenDynamic = false;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                // One slot per submesh, at least one when subMeshCount is zero, so every part of
                // the mesh wears the overlay.
                var mats = new Material[Mathf.Max(1, src.sharedMesh.subMeshCount)];
                for (int i = 0; i < mats.Length; i++) mats[i] = mat;
                mr.sharedMaterials = mats;
                Follow(r, go);
                return go;
            }
            catch (System.Exception)
            {
                return null;   // one prop mid-destruction mustn't take the others with it
            }
        }

        static void Follow(Renderer src, GameObject copy)
        {
            var t = src.transform;
            copy.transform.SetPositionAndRotation(t.position, t.rotation);
            // The root object is neither moved nor scaled here, so setting local scale to the
            // source's world scale reproduces its world size.
            copy.transform.localScale = t.lossyScale;
        }

        void LateUpdate()
        {
            float left = until - Time.time;
            // Ramps in over the first 0.4 s and out over the last second. Example: at t = 0.2 with
            // 5 s left, fade = min(0.5, 1) = 0.5.
            float fade = Mathf.Min(Mathf.Clamp01(t / 0.4f), Mathf.Clamp01(left / 1.0f));
            // Swings between 0.5 and 1.0 with a period of about 1.85 s; furniture alpha thus peaks
            // at 0.30 and dips to 0.15.
            float pulse = 0.75f + 0.25f * Mathf.Sin(t * 3.4f);
            if (furniture != null)
                Fx.SetColor(furniture, new Color(1f, 0.62f, 0.32f, 0.30f * fade * pulse));
            if (valuable != null)
                Fx.SetColor(valuable, new Color(1f, 0.86f, 0.25f, 0.45f * fade * pulse));

            // Walks backwards so RemoveAt doesn't shift entries that are still to be visited.
            for (int j = marked.Count - 1; j >= 0; j--)
            {
                var m = marked[j];
                bool live = m.Prop != null && !m.Prop.isDestroyed
                         && m.Prop.gameObject.activeInHierarchy && !m.Prop.IsInInventory();
                for (int i = 0; i < m.Copies.Count; i++)
                {
                    var copy = m.Copies[i];
                    if (copy == null) continue;
                    var src = m.Sources[i];
                    bool on = live && src != null && src.gameObject.activeInHierarchy;
                    // Toggles only on change, so no activation call is made each frame.
                    if (copy.activeSelf != on) copy.SetActive(on);
                    if (on) Follow(src, copy);
                }
                // Only a prop that no longer exists drops its entry. A destroyed, inactive or
                // carried prop keeps its copies hidden, and they show again if it returns.
                if (!live && m.Prop == null)
                {
                    foreach (var copy in m.Copies) if (copy != null) Destroy(copy);
                    marked.RemoveAt(j);
                }
            }
        }

        void OnDestroy()
        {
            // The check stops a stray second instance from clearing the reference to the live one.
            if (instance == this) instance = null;
            foreach (var m in marked)
                foreach (var copy in m.Copies) if (copy != null) Destroy(copy);
            marked.Clear();
            if (furniture != null) Destroy(furniture);
            if (valuable != null) Destroy(valuable);
        }
    }
}
