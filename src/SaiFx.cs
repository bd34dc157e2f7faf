/*
 * Two client-side visual effects. The first shows a networked monster through walls: the static
 * Reveal looks the monster up by network id and either extends a running reveal or creates a
 * follower object whose Init copies the monster's renderers with an always-on-top material.
 * LateUpdate then re-syncs those copies, fades them and removes the effect when time runs out or
 * the monster dies, and OnDestroy clears the shared registry and materials. The second effect
 * snaps a path to the floor, draws it progressively as two flat lines, and runs a file of small
 * mouse figures along it until its duration ends.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;
using YAPYAP.Utilities;

namespace JujutsuWand;

/// <summary>
/// Shows a monster through walls for a few seconds. Its visible meshes are copied and drawn on top
/// of everything with a glowing overlay material, and a small marker bobs above its head. Without
/// the overlay shader, only a dark ink marker is shown.
/// </summary>
internal class SaiRevealFx : MonoBehaviour
{
    /// <summary>The glow colour used when the caller gives none.</summary>
    private static readonly Color DefaultGlow = new(0.78f, 0.9f, 1f, 0.42f);

    /// <summary>
    /// One live effect per network id, so a second Reveal on the same monster extends the existing
    /// one instead of stacking copies; OnDestroy removes the entry.
    /// </summary>
    private static readonly Dictionary<uint, SaiRevealFx> Active = new();

    /// <summary>
    /// The shader lookup runs once per session; shaderChecked stops repeated Shader.Find calls and
    /// repeated warnings even when the shader is missing.
    /// </summary>
    private static Shader overlayShader;
    private static bool shaderChecked;
    /// <summary>
    /// Static, so at most one copy-failure warning is logged across all reveal instances.
    /// </summary>
    private static bool warned;

    private uint id;
    private Color Glow = DefaultGlow;
    private NpcBehaviour npc;
    private GenericCullable cull;
    /// <summary>
    /// Time.time at which the reveal ends; Reveal only ever raises it.
    /// </summary>
    private float until;
    /// <summary>
    /// Local elapsed time that drives the fade-in, pulse and marker bob.
    /// </summary>
    private float t;
    private float nextCheck;
    /// <summary>
    /// Culling state seen at the last Rebuild; LateUpdate rebuilds when Visible() no longer matches
    /// it.
    /// </summary>
    private bool lastVisible;
    private Bounds bounds;
    private Material mat;
    private Material markerMat;
    private Transform marker;
    private readonly List<Part> parts = new();

    /// <summary>
    /// Pairs a source renderer with its copy; Skinned false means the copy has no bones and must be
    /// moved by Follow each frame.
    /// </summary>
    private class Part
    {
        public Renderer Source;
        public GameObject Copy;
        public bool Skinned;
    }

    /// <summary>Show the monster through walls for at least <paramref name="seconds"/>.</summary>
    public static void Reveal(uint npcId, float seconds) => Reveal(npcId, seconds, DefaultGlow);
    public static void Reveal(uint npcId, float seconds, Color glow)
    {
        // Ids missing from the client's spawned table, or whose identity is destroyed, do nothing.
        if (!NetworkClient.spawned.TryGetValue(npcId, out NetworkIdentity identity) || identity == null)
            return;
        NpcBehaviour npc = identity.GetComponent<NpcBehaviour>();
        if (npc == null || npc.IsKilled) return;
        if (Active.TryGetValue(npcId, out SaiRevealFx existing) && existing != null)
        {
            // Extending never shortens: with until 10, Time.time 8 and seconds 1, Max(10, 9) keeps
            // 10.
            existing.until = Mathf.Max(existing.until, Time.time + seconds);
            return;
        }
        // The root is not parented to the monster and is never moved here, so copies and marker
        // are placed in world coordinates.
        GameObject follower = new("MOD_SaiReveal");
        SaiRevealFx fx = follower.AddComponent<SaiRevealFx>();
        // Glow must be set before Init, which builds both materials from it.
        fx.Glow = glow;
        fx.Init(npcId, npc, seconds);
        Active[npcId] = fx;
    }

    public static void End(uint npcId)
    {
        // Destroying the object runs OnDestroy, which removes the registry entry; unknown ids are
        // a no-op.
        if (Active.TryGetValue(npcId, out SaiRevealFx fx) && fx != null) Destroy(fx.gameObject);
    }

    /// <summary>The plain UI shader — with its depth test switched off it draws over everything.</summary>
    private static Shader Overlay
    {
        get
        {
            if (!shaderChecked)
            {
                shaderChecked = true;
                overlayShader = Shader.Find("UI/Default");
                if (overlayShader == null)
                    Plugin.Log.LogWarning(
                        "Ink Mice: the UI shader wasn't found, so monsters can't be shown through walls " +
                        "(they get an ink mark instead).");
            }
            return overlayShader;
        }
    }

    private static Material OnTop(Color c)
    {
        // Queue 4000 draws after ordinary and transparent geometry; HideAndDontSave keeps it out
        // of the scene, so OnDestroy destroys it explicitly.
        Material m = new(Overlay) { name = "MOD_InkReveal", hideFlags = HideFlags.HideAndDontSave, renderQueue = 4000 };
        // Sets the UI shader's depth-test mode to Always so the copy ignores walls; a failure is
        // swallowed and the material is still returned.
        try { m.SetInt("unity_GUIZTestMode", (int)UnityEngine.Rendering.CompareFunction.Always); }
        catch (Exception) { }
        Fx.SetColor(m, c);
        return m;
    }

    private void Init(uint npcId, NpcBehaviour npc, float seconds)
    {
        id = npcId;
        this.npc = npc;
        until = Time.time + seconds;
        // Includes inactive children; if lookup fails, cull stays null and Visible() treats the
        // monster as always visible.
        try { cull = npc.GetComponentInChildren<GenericCullable>(true); }
        catch (Exception) { cull = null; }
        bounds = Transmute.BoundsOf(npc.gameObject);
        // Only with the overlay shader are copies built; without it mat stays null, so Rebuild and
        // the LateUpdate rebuild check do nothing and only the dark marker appears.
        if (Overlay != null)
        {
            mat = OnTop(Glow);
            // The marker colour is the glow pushed 60% toward white at alpha 0.9; with the default
            // red 0.78 that gives 0.78 + 0.6 × 0.22 = 0.912.
            markerMat = OnTop(new Color(Mathf.Lerp(Glow.r, 1f, 0.6f), Mathf.Lerp(Glow.g, 1f, 0.6f), Mathf.Lerp(Glow.b, 1f, 0.6f), 0.9f));
            Rebuild();
        }
        else
        {
            markerMat = Fx.Tinted(new Color(0.02f, 0.02f, 0.03f, 0.95f));
        }
        // A sphere 0.14 across, placed 0.25 above the top of the monster's bounds.
        marker = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.14f, Vector3.zero, markerMat).transform;
        marker.position = new Vector3(bounds.center.x, bounds.max.y + 0.25f, bounds.center.z);
        Plugin.Log.LogInfo(string.Format("Ink Mice: {0} revealed ({1} part(s) shown through walls).", npc.name, parts.Count));
    }

    private bool Visible()
    {
        // No culling component, or an error reading it, counts as visible.
        try { return cull == null || cull.Enabled; }
        catch (Exception) { return true; }
    }

    /// <summary>
    /// Prefers the culling component's renderer lists and falls back to active child mesh renderers
    /// when those lists are missing, empty or throw.
    /// </summary>
    private List<Renderer> Candidates()
    {
        List<Renderer> renderers = new();
        try
        {
            if (cull != null)
            {
                if (cull.skinnedMeshRenderersToCull != null)
                    foreach (SkinnedMeshRenderer r in cull.skinnedMeshRenderersToCull) if (r != null) renderers.Add(r);
                if (cull.meshRenderersToCull != null)
                    foreach (MeshRenderer r in cull.meshRenderersToCull) if (r != null) renderers.Add(r);
            }
        }
        catch (Exception) { renderers.Clear(); }
        if (renderers.Count == 0)
            foreach (Renderer r in npc.GetComponentsInChildren<Renderer>(false))
                if (r is SkinnedMeshRenderer || r is MeshRenderer) renderers.Add(r);

        // Skip non-current LOD levels and anything that's inactive or belongs to an effect or camera.
        HashSet<Renderer> hidden = new();
        // LOD level 0 is kept; every renderer listed at level 1 or higher is excluded, even if
        // level 0 also lists it.
        foreach (LODGroup group in npc.GetComponentsInChildren<LODGroup>(true))
        {
            LOD[] levels = group.GetLODs();
            for (int level = 1; level < levels.Length; level++)
                foreach (Renderer r in levels[level].renderers)
                    if (r != null) hidden.Add(r);
        }
        renderers.RemoveAll(r => r == null || !r.gameObject.activeInHierarchy || hidden.Contains(r)
            || Fx.IsEffectOrCamera(r.transform, npc.transform));
        return renderers;
    }

    private void Rebuild()
    {
        // Does nothing before Init has made the material or after the monster is gone.
        if (mat == null || npc == null) return;
        bool visible = Visible();
        lastVisible = visible;
        List<Renderer> sources = Candidates();
        List<Renderer> wanted = new();
        // When visible, only currently enabled renderers are copied; when culled, or when none are
        // enabled, all candidates are used.
        if (visible)
            foreach (Renderer r in sources)
                if (r.enabled) wanted.Add(r);
        if (wanted.Count == 0) wanted = sources;
        // At most 24 renderers are copied, keeping the earliest ones.
        if (wanted.Count > 24) wanted.RemoveRange(24, wanted.Count - 24);
        // Order-sensitive comparison with the existing copies; an identical list leaves them
        // untouched instead of destroying and recreating them.
        bool same = wanted.Count == parts.Count;
        if (same) for (int h = 0; h < parts.Count; h++) if (parts[h].Source != wanted[h]) { same = false; break; }
        if (same) return;
        Clear();
        foreach (Renderer r in wanted) Copy(r);
    }

    private void Copy(Renderer r)
    {
        try
        {
            if (r is SkinnedMeshRenderer source)
            {
                if (source.sharedMesh == null) return;
                GameObject copy = new("MOD_InkRevealPart");
                copy.transform.SetParent(transform, false);
                SkinnedMeshRenderer skinned = copy.AddComponent<SkinnedMeshRenderer>();
                skinned.sharedMesh = source.sharedMesh;
                // Sharing the source's bone array makes the copy deform with the monster's
                // animation without any animation of its own.
                skinned.bones = source.bones;
                // Meshes without a root bone use the source's own transform as root.
                skinned.rootBone = source.rootBone != null ? source.rootBone : source.transform;
                skinned.localBounds = source.localBounds;
                // Keeps the copy's skinning updated even when judged off screen, and with
                // occlusion off it is drawn behind walls.
                skinned.updateWhenOffscreen = true;
                skinned.allowOcclusionWhenDynamic = false;
                skinned.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                skinned.receiveShadows = false;
                // One slot per submesh, all using the same overlay material.
                skinned.sharedMaterials = Mats(source.sharedMesh.subMeshCount);
                parts.Add(new Part { Source = r, Copy = copy, Skinned = true });
            }
            else if (r is MeshRenderer)
            {
                MeshFilter filter = r.GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) return;
                GameObject copy = new("MOD_InkRevealPart");
                copy.transform.SetParent(transform, false);
                copy.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
                MeshRenderer mr = copy.AddComponent<MeshRenderer>();
                mr.allowOcclusionWhenDynamic = false;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                mr.sharedMaterials = Mats(filter.sharedMesh.subMeshCount);
                parts.Add(new Part { Source = r, Copy = copy });
                // The rigid copy is placed once now; LateUpdate keeps moving it afterwards.
                Follow(parts[parts.Count - 1]);                             // there's no bone structure to follow
            }
        }
        catch (Exception e)
        {
            // The failing renderer is skipped and the others are still copied.
            if (!warned) { warned = true; Plugin.Log.LogWarning("Ink Mice: couldn't copy part of a monster: " + e.Message); }
        }
    }

    /// <summary>A rigid copy takes no bone updates, so it's put where its source is.</summary>
    private static void Follow(Part p)
    {
        if (p.Source == null || p.Copy == null) return;
        Transform t = p.Source.transform;
        p.Copy.transform.SetPositionAndRotation(t.position, t.rotation);
        // The follower root has an identity transform, so the source's world scale can be set as
        // the copy's local scale.
        p.Copy.transform.localScale = t.lossyScale;
    }

    private void Clear()
    {
        foreach (Part p in parts) if (p.Copy != null) Destroy(p.Copy);
        parts.Clear();
    }

    private Material[] Mats(int n)
    {
        // At least one slot, even for a mesh reporting zero submeshes.
        Material[] mats = new Material[Mathf.Max(1, n)];
        for (int i = 0; i < mats.Length; i++) mats[i] = mat;
        return mats;
    }

    private void LateUpdate()
    {
        // LateUpdate runs after Update, so rigid copies read the monster's pose for this frame.
        t += Time.deltaTime;
        if (npc == null || npc.IsKilled || Time.time >= until)
        {
            Destroy(gameObject);
            return;
        }

        // now and then the bounds are refreshed, and the copy is rebuilt when the monster's
        // visibility has changed (or nothing was copied yet)
        if (Time.time >= nextCheck)
        {
            // Bounds and culling state are checked at most every 0.25 seconds, not every frame.
            nextCheck = Time.time + 0.25f;
            bounds = Transmute.BoundsOf(npc.gameObject);
            if (mat != null && (parts.Count == 0 || Visible() != lastVisible))
                Rebuild();
        }
        // a rigid part follows its own source every frame (skinned parts follow their bones for free)
        for (int i = 0; i < parts.Count; i++)
            if (!parts[i].Skinned) Follow(parts[i]);

        // Fade-in takes 0.4 s and fade-out the last second; with 0.5 s left, fadeOutT is 0.5.
        float fadeInT = Mathf.Clamp01(t / 0.4f);
        float fadeOutT = Mathf.Clamp01((until - Time.time) / 1f);
        // A pulse between 0.5 and 1.0; the default alpha 0.42 peaks at 0.42 once fully faded in.
        float gentleGlow = 0.75f + 0.25f * Mathf.Sin(t * 3f);
        if (mat != null) Fx.SetColor(mat, new Color(Glow.r, Glow.g, Glow.b, Glow.a * gentleGlow * fadeInT * fadeOutT));

        // the marker above the monster bobs, pops in and fades out with the same timing as the glow
        if (marker != null)
        {
            marker.position = new Vector3(bounds.center.x, bounds.max.y + 0.25f + 0.05f * Mathf.Sin(t * 4f), bounds.center.z);
            // The 0.05 floor keeps the marker from reaching zero size during fade-out, but fadeInT
            // is still 0 on the first frame.
            marker.localScale = Vector3.one * 0.14f * fadeInT * Mathf.Max(0.05f, fadeOutT);
        }
    }

    private void OnDestroy()
    {
        // Removes the entry only if it still points at this instance.
        if (Active.TryGetValue(id, out SaiRevealFx current) && current == this) Active.Remove(id);
        Clear();
        // Materials made with new are not freed with the object, so both are destroyed here.
        if (mat != null) Destroy(mat);
        if (markerMat != null) Destroy(markerMat);
    }
}

/// <summary>
/// A wide, soft streak of the same mark, with a few racing head-to-tail
/// around it — the clear "the mouse is going that way" signal in a war of invisible trails.
/// </summary>
internal class SaiTrailFx : MonoBehaviour
{
    /// <summary>
    /// Number of mouse figures that run along the trail.
    /// </summary>
    private const int Runners = 5;

    private LineRenderer ink;
    private LineRenderer halo;
    private Transform flat;
    private float total;
    private float duration;
    private float speed;
    private float t;
    /// <summary>
    /// Number of route points already pushed into both lines.
    /// </summary>
    private int drawn;
    /// <summary>
    /// Floor-snapped, resampled path; dist holds the cumulative length up to each route point.
    /// </summary>
    private readonly List<Vector3> route = new();
    private readonly List<float> dist = new();
    private readonly List<Transform> runners = new();

    public void Init(Vector3[] points, float duration)
    {
        this.duration = duration;
        foreach (Vector3 raw in points)
        {
            Vector3 p = Ground(raw);
            if (route.Count > 0)
            {
                Vector3 prev = route[route.Count - 1];
                // Resamples about every 0.6 m, at most 400 steps per segment; a 2 m segment gives
                // ceil(3.33) = 4 steps, so points at 1/4, 2/4 and 3/4. Past 3000 points only
                // endpoints are still added.
                int steps = Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(prev, p) / 0.6f), 1, 400);
                for (int s = 1; s < steps && route.Count < 3000; s++)
                    Add(Ground(Vector3.Lerp(prev, p, s / (float)steps) + Vector3.up * 0.8f));
            }
            Add(p);
        }
        total = dist.Count > 0 ? dist[dist.Count - 1] : 0f;
        // The head covers the path in 40% of the duration, but no slower than 9 m/s; 30 m over 5 s
        // gives 30 / 2 = 15.
        speed = Mathf.Max(9f, total / Mathf.Max(1f, duration * 0.4f));

        flat = new GameObject("flat").transform;
        flat.SetParent(transform, false);
        // told to draw "facing upward", a line lies flat and rotates with its endpoints (see Fx)
        flat.rotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);
        // soft pale halo underneath, then the dark core on top of it
        halo = Line("halo", new Color(0.82f, 0.86f, 0.95f, 0.22f), 0.32f, Fx.SoftLine);
        // The halo is made first, then the ink core, which lies on top of it.
        ink = Line("ink", Fx.SaiInkColor, 0.11f, Fx.LineMaterial);

        for (int i = 0; i < Runners; i++)
        {
            Transform runner = SaiMouse.Build(transform, 1.1f);
            // Runners start hidden; Update shows each once the head has run far enough.
            runner.gameObject.SetActive(false);
            runners.Add(runner);
        }
    }

    private void Add(Vector3 p)
    {
        dist.Add(route.Count == 0 ? 0f : dist[dist.Count - 1] + Vector3.Distance(route[route.Count - 1], p));
        route.Add(p);
    }

    private LineRenderer Line(string name, Color c, float width, Material mat)
    {
        LineRenderer lr = Fx.NewLine(flat, name);
        lr.sharedMaterial = mat;
        lr.alignment = LineAlignment.TransformZ;
        lr.positionCount = 0;
        lr.numCornerVertices = 2;
        Fx.SetLine(lr, c, 1f, width);
        return lr;
    }

    /// <summary>The floor point under a path point — the mark sits on the ground, not in the
    /// air. Passable colliders are skipped.</summary>
    private static Vector3 Ground(Vector3 p)
    {
        // Casts 4 m down from 0.3 above the point and takes the nearest hit that isn't passable;
        // with no such hit the point drops 1.5 m.
        RaycastHit[] hits = Physics.RaycastAll(p + Vector3.up * 0.3f, Vector3.down, 4f, ~0, QueryTriggerInteraction.Ignore);
        float best = float.MaxValue;
        Vector3 at = p - Vector3.up * 1.5f;
        foreach (RaycastHit h in hits)
        {
            if (Combat.IsPassable(h.collider, null) || h.distance >= best) continue;
            best = h.distance;
            at = h.point;
        }
        // Lifted 3 cm so the line does not sit exactly on the floor surface.
        return at + Vector3.up * 0.03f;
    }

    /// <summary>Where along the path that distance is, and which way that is.</summary>
    private Vector3 PointAt(float s, out Vector3 dir)
    {
        // Needs at least two route points, which Update guarantees. It scans for the first j with
        // dist[j] >= s; with dist 0, 0.6, 1.2 and s 0.9, j is 2 and the result is halfway along
        // that segment.
        s = Mathf.Clamp(s, 0f, total);
        int j = 1;
        while (j < dist.Count - 1 && dist[j] < s) j++;
        float seg = Mathf.Max(0.0001f, dist[j] - dist[j - 1]);
        dir = route[j] - route[j - 1];
        dir.y = 0f;
        // Direction ignores height; vertical or zero-length segments face world forward.
        dir = dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.forward;
        return Vector3.Lerp(route[j - 1], route[j], (s - dist[j - 1]) / seg);
    }

    private void Update()
    {
        t += Time.deltaTime;
        // Also ends at once when the route has fewer than two points, which PointAt could not
        // walk.
        if (t >= duration || route.Count < 2) { Destroy(gameObject); return; }
        // The head waits 0.5 s before moving.
        float head = Mathf.Max(0f, t - 0.5f) * speed;            // distance the head has run
        int firstNew = route.Count;
        // firstNew is the index of the first point still ahead of the head; once the head passes
        // the end, every point is drawn.
        if (head < total)
        {
            firstNew = 1;
            while (firstNew < route.Count && dist[firstNew] <= head) firstNew++;
        }
        if (firstNew != drawn)
        {
            // Only newly reached points are appended, growing positionCount each time; the halo
            // sits 5 mm lower so the ink draws above it.
            for (int i = drawn; i < firstNew; i++)
            {
                ink.positionCount = i + 1;
                halo.positionCount = i + 1;
                ink.SetPosition(i, route[i]);
                halo.SetPosition(i, route[i] - Vector3.up * 0.005f);
            }
            drawn = firstNew;
        }
        // Both lines fade out over the last 1.5 seconds.
        float fade = Mathf.Clamp01((duration - t) / 1.5f);
        Fx.SetLine(ink, Fx.SaiInkColor, fade, 0.11f);
        Fx.SetLine(halo, new Color(0.82f, 0.86f, 0.95f, 0.22f), fade, 0.32f);

        for (int i = 0; i < runners.Count; i++)
        {
            Transform runner = runners[i];
            float d = head - i * 0.8f;                           // racing head-to-tail, each a little behind the one before
            // A runner is shown only once it is on the path, and until it is 0.5 m past the end.
            bool on = d > 0f && d < total + 0.5f;
            if (runner.gameObject.activeSelf != on) runner.gameObject.SetActive(on);
            if (!on) continue;
            Vector3 at = PointAt(d, out Vector3 dir);
            // A quick hop of up to 2.5 cm, offset by index so the runners don't hop together.
            runner.position = at + Vector3.up * Mathf.Abs(Mathf.Sin((t + i) * 28f)) * 0.025f;
            runner.rotation = Quaternion.LookRotation(dir);
        }
    }
}
