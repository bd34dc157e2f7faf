/*
 * Plays a timed trap effect around a networked NPC found by id: a blood-red disc grows under it,
 * crosses rise on a ring around it, and blades fly in and stick in it on a fixed schedule, then
 * everything sinks and the object destroys itself. Begin creates an effect and registers it in a
 * static map by id, replacing any running one, and End only starts the sinking phase. Particle
 * systems and materials are static, shared by every trap and created lazily in Shared. Update
 * drives everything from the clock t: the rise, cross building, sword spawning and the sink that
 * Finish starts by setting endAt.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Infinite Dratavex: a blood pool opens under the target and crosses of black
// wood rise around it, each bearing a baked copy of the target's pose (or a dark
// figure when none can be made). Blades fly in and stick in the target at every
// stab time. Crosses and blades are only built when the camera is near.
internal class MadaraTrapFx : MonoBehaviour
{
    /// <summary>
    /// Seconds of the opening ease (t / Rise); the same value is also reused as a plain factor for
    /// the spark system and the rope width.
    /// </summary>
    private const float Rise = 0.6f;
    /// <summary>
    /// Seconds of the closing sink after Finish; also reused as the edge strip's length factor.
    /// </summary>
    private const float Sink = 0.9f;
    /// <summary>
    /// Height gap under the copied pose, and also how many seconds before its landing time a sword
    /// appears.
    /// </summary>
    private const float Approach = 0.35f;
    private const float FarDistance = 30f;
    private const int MaxSwords = 4;

    /// <summary>
    /// One live effect per id; OnDestroy removes an entry only if it still points at that instance.
    /// </summary>
    private static readonly Dictionary<uint, MadaraTrapFx> Active = new();
    private static GameObject holder;
    private static ParticleSystem mist;
    private static ParticleSystem sparks;
    private static Material wood, rope, blade, edge, hilt, pool, shade;
    /// <summary>
    /// Starts at -1 so that the very first frame is allowed to build.
    /// </summary>
    private static int lastBuildFrame = -1;

    private uint id;
    private NpcBehaviour npc;
    private float duration;
    private float firstStab;
    private float interval;
    /// <summary>
    /// Seconds since this trap started; stab times, endAt and the ease inputs are all measured on
    /// this clock.
    /// </summary>
    private float t;
    /// <summary>
    /// Stays negative while running; Finish sets it to the current t, which starts the sink.
    /// </summary>
    private float endAt = -1f;
    private EventReference stabSound;
    private Vector3 copyScale = Vector3.one;
    private Vector3 center;
    private Vector3 mid;
    private float ringRadius;
    private float reach;
    private readonly List<Cross> crosses = new();
    private int nextSword;
    private readonly List<Sword> swords = new();
    private bool near;
    /// <summary>
    /// Zero when the camera is far, otherwise the config value clamped to 0..2; lowered to the
    /// built count if a build throws.
    /// </summary>
    private int crossesWanted;
    private float startYaw;
    private Transform disc;
    private GameObject template;
    private readonly List<Mesh> baked = new();

    private class Cross { public Transform Root; public float BaseY; public float Drop; }

    private class Sword
    {
        public Transform T;
        public Vector3 Dir;
        public float Born, Land;
        public bool Landed;
        public Vector3 LocalPos;
        public Quaternion LocalRot;
    }

    public static void Begin(uint id, Vector3 at, float duration, float firstStab, float interval, EventReference stab)
    {
        // Destroy is deferred, so the old instance's OnDestroy runs after Active already holds the
        // new one and leaves that entry in place.
        if (Active.TryGetValue(id, out var prior) && prior != null) Destroy(prior.gameObject);
        var fx = new GameObject("MOD_MadaraTrap").AddComponent<MadaraTrapFx>();
        Active[id] = fx;
        fx.Init(id, at, duration, firstStab, interval, stab);
    }

    public static void End(uint id)
    {
        // Only starts the sink; Update destroys the object Sink seconds later.
        if (Active.TryGetValue(id, out var fx) && fx != null) fx.Finish();
    }

    /// <summary>
    /// Fills the cached slot only while it is null; HideAndDontSave keeps the material out of the
    /// hierarchy and alive across scene loads.
    /// </summary>
    private static Material Keep(ref Material m, Material made) { if (m == null) { m = made; if (m != null) m.hideFlags = HideFlags.HideAndDontSave; } return m; }

    private static void Shared()
    {
        // The holder survives scene loads; each material is checked on its own so a destroyed one
        // is rebuilt.
        if (holder == null)
        {
            holder = new GameObject("MOD_MadaraTrapShared");
            DontDestroyOnLoad(holder);
            mist = Fx.NewParticles(holder.transform, "mist", 700, -0.03f);
            sparks = Fx.NewParticles(holder.transform, "sparks", 400, Rise);
        }
        if (wood == null) Keep(ref wood, Fx.Solid(new Color(0.30f, 0.17f, 0.09f, 1f), 0.08f, false));
        if (rope == null) Keep(ref rope, Fx.Solid(new Color(0.55f, 0.44f, 0.28f, 1f), 0.05f, false));
        if (blade == null) Keep(ref blade, Fx.Tinted(new Color(0.12f, 0.03f, 0.05f, 0.92f)));
        if (edge == null) Keep(ref edge, Fx.Tinted(new Color(1f, 0.22f, 0.15f, 0.7f)));
        if (hilt == null) Keep(ref hilt, Fx.Tinted(new Color(0.08f, 0.05f, 0.05f, 0.95f)));
        if (pool == null) Keep(ref pool, Fx.Tinted(new Color(0.30f, 0.01f, 0.03f, 0.5f)));
        if (shade == null) Keep(ref shade, Fx.Tinted(new Color(0.18f, 0.02f, 0.04f, 0.85f)));
    }

    private void Init(uint id, Vector3 at, float duration, float firstStab, float interval, EventReference stab)
    {
        Shared();
        this.id = id;
        // Inputs are clamped, e.g. a firstStab of 0 becomes 0.2 and a duration of 1000 becomes
        // 300.
        this.duration = Mathf.Clamp(duration, 1f, 300f);
        this.firstStab = Mathf.Max(0.2f, firstStab);
        this.interval = Mathf.Max(0.2f, interval);
        stabSound = stab;

        // The NPC may not be spawned on this client; then a 1 x 2 x 1 box centred 1 above at
        // stands in for its bounds.
        if (NetworkClient.spawned.TryGetValue(id, out var spawned) && spawned != null)
            npc = spawned.GetComponent<NpcBehaviour>();
        var b = npc != null ? Transmute.BoundsOf(npc.gameObject) : new Bounds(at + Vector3.up, new Vector3(1f, 2f, 1f));
        // Bounds flatter than 0.2 are treated the same as a missing NPC.
        if (b.size.y < 0.2f) b = new Bounds(at + Vector3.up, new Vector3(1f, 2f, 1f));
        mid = npc != null ? npc.CenterPosition : b.center;
        var owner = npc != null ? npc.transform : null;
        // The pool centre is the floor point found under at, starting from the bounds' middle
        // height with a range of half the height plus 4.
        center = Combat.FloorBelow(new Vector3(at.x, b.center.y, at.z), owner, b.extents.y + 4f);
        // Example: horizontal extents of 0.5 give ringRadius 2.1 and reach 1.8.
        ringRadius = Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z) + 1.6f, 2f, 5f);
        reach = Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z) + 1.3f, 1.5f, 4f);
        startYaw = Random.Range(0f, 360f);

        var cam = Camera.main;
        // With neither a camera nor a local pawn, the eye is mid itself, so the trap counts as
        // near.
        var eye = cam != null ? cam.transform.position : Pawn.LocalInstance != null ? Pawn.LocalInstance.transform.position : mid;
        near = (eye - mid).sqrMagnitude <= 30f * 30f;
        crossesWanted = near ? Mathf.Clamp(Cfg.MadaraDratavexCrosses.Value, 0, 2) : 0;

        // The copied pose is staged at a readable adult size: tall bodies are
        // scaled down, tiny ones scaled up.
        float height = b.size.y;
        // Example: height 2 gives scale 1; height 4 gives 0.525; height 0.5 gives 1 first, but 0.5
        // is under 0.9, so it becomes 1.8 (capped at 2.5).
        float scale = Mathf.Clamp(2.1f / Mathf.Max(0.3f, height), 0.15f, 1f);
        if (height * scale < 0.9f) scale = Mathf.Min(2.5f, 0.9f / Mathf.Max(0.1f, height));
        copyScale = (npc != null ? npc.transform.lossyScale : Vector3.one) * scale;

        // The disc starts almost flat and tiny; Update scales it with the rise.
        disc = Fx.Part(transform, PrimitiveType.Cylinder, center + Vector3.up * 0.03f, new Vector3(0.01f, 0.004f, 0.01f), Vector3.zero, pool).transform;
        disc.position = center + Vector3.up * 0.03f;

        if (near) Fx.Shake(center, 10f, 0.15f);
    }

    private void BuildOne()
    {
        var crosses = this.crosses;
        // The pose is baked once, before the first cross, and only while the NPC is active.
        if (crosses.Count == 0 && npc != null && npc.gameObject.activeInHierarchy)
        {
            // The pose is baked from the finest detail level: coarser LOD renderers
            // are hidden while baking and switched back on afterwards.
            var hidden = new List<Renderer>();
            try
            {
                foreach (var group in npc.GetComponentsInChildren<LODGroup>(true))
                {
                    var lods = group.GetLODs();
                    for (int i = 1; i < lods.Length; i++)
                        foreach (var r in lods[i].renderers)
                            if (r != null && r.enabled) { r.enabled = false; hidden.Add(r); }
                }
                // Meshes baked into this list are destroyed in OnDestroy.
                template = MiniMe.BuildBaked(npc.transform, baked);
            }
            catch (System.Exception) { template = null; }
            finally
            {
                foreach (var r in hidden)
                    if (r != null) r.enabled = true;
            }
        }

        // Each cross is set 140 degrees further round the ring from a random start.
        float yaw = startYaw + crosses.Count * 140f;
        var dir = Quaternion.Euler(0, yaw, 0) * Vector3.forward;
        var cm = Combat.FloorBelow(center + dir * ringRadius + Vector3.up * 1.5f, npc != null ? npc.transform : null, 4f);
        // A floor hit more than 1.5 above or below the pool is ignored in favour of the pool's
        // height.
        if (Mathf.Abs(cm.y - center.y) > 1.5f) cm.y = center.y;

        var root = new GameObject("cross").transform;
        root.SetParent(transform, false);
        root.position = cm;
        // The cross faces inward toward the pool centre.
        root.rotation = Quaternion.LookRotation(-dir);

        float bodyH = 1.6f, bodyW = 0.7f;
        if (template != null)
        {
            var frame = new GameObject("copy").transform;
            frame.SetParent(root, false);
            frame.localScale = copyScale;
            var copy = Instantiate(template, frame, false);
            copy.SetActive(true);
            var lb = Transmute.BoundsOf(copy);
            bodyH = Mathf.Max(0.3f, lb.size.y);
            bodyW = Mathf.Clamp(Mathf.Max(lb.size.x, lb.size.z), 0.3f, 3f);
            // Moves the copy so its bounds centre sits Approach plus half its height above the
            // cross base and 0.12 in front of the post.
            frame.position += root.TransformPoint(new Vector3(0f, Approach + bodyH * 0.5f, 0.12f)) - lb.center;
        }
        else
        {
            // Caught without a pose of his own to copy: a dark figure strapped up.
            Fx.Part(root, PrimitiveType.Capsule, new Vector3(0f, 1.0f, 0.12f), new Vector3(0.55f, 0.65f, 0.4f), Vector3.zero, shade);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.77f, 0.12f), Vector3.one * 0.38f, Vector3.zero, shade);
        }

        // Example: bodyH 1.6 gives a post 2.5 tall; Drop is 2.9, so at up 0 the whole cross is
        // below BaseY.
        var up = Approach + bodyH + 0.55f;
        Fx.Part(root, PrimitiveType.Cube, new Vector3(0f, up * 0.5f, -0.2f), new Vector3(0.22f, up, 0.2f), Vector3.zero, wood);
        Fx.Part(root, PrimitiveType.Cube, new Vector3(0f, Approach + bodyH * 0.78f, -0.18f), new Vector3(Mathf.Max(1.3f, bodyW * 1.35f), 0.17f, 0.17f), Vector3.zero, wood);
        Fx.Part(root, PrimitiveType.Cylinder, new Vector3(0f, Approach + bodyH * 0.45f, 0f), new Vector3(bodyW * 0.85f + 0.14f, 0.035f, bodyW * Rise + 0.14f), Vector3.zero, rope);
        crosses.Add(new Cross { Root = root, BaseY = cm.y, Drop = up + 0.4f });
        Place(crosses[crosses.Count - 1], 0f);
        // The template is only needed while crosses remain to build; the baked meshes stay because
        // the copies use them.
        if (crosses.Count >= crossesWanted && template != null) { Destroy(template); template = null; }
    }

    /// <summary>
    /// up 0 puts the cross fully sunk at BaseY minus Drop; up 1 puts it at BaseY.
    /// </summary>
    private static void Place(Cross c, float up)
    {
        if (c.Root == null) return;
        var p = c.Root.position;
        p.y = c.BaseY - c.Drop * (1f - up);
        c.Root.position = p;
    }

    /// <summary>
    /// The blade runs along local +z from the origin, with the hilt behind it.
    /// </summary>
    private Transform MakeSword(float length)
    {
        var s = new GameObject("sword").transform;
        s.SetParent(transform, false);
        Fx.Part(s, PrimitiveType.Cube, new Vector3(0f, 0f, -0.12f), new Vector3(0.06f, 0.06f, 0.24f), Vector3.zero, hilt);
        Fx.Part(s, PrimitiveType.Cube, new Vector3(0f, 0f, length * 0.47f), new Vector3(0.07f, 0.014f, length * 0.94f), Vector3.zero, blade);
        Fx.Part(s, PrimitiveType.Cube, new Vector3(0f, 0f, length * 0.47f), new Vector3(0.1f, 0.006f, length * Sink), Vector3.zero, edge);
        return s;
    }

    private void Update()
    {
        var dt = Time.deltaTime;
        t += dt;
        var alive = npc != null && !npc.IsKilled && npc.gameObject.activeInHierarchy;
        if (alive) mid = npc.CenterPosition;

        // The NPC dying or going inactive ends the trap, but only after a half-second grace.
        if (endAt < 0f && (t >= duration || (npc != null && !alive && t > 0.5f))) Finish();

        float up = Fx.ItachiEase(t / Rise);
        float sink = endAt >= 0f ? Mathf.Clamp01((t - endAt) / Sink) : 0f;
        // Destroyed once the sink has fully played.
        if (endAt >= 0f && t >= endAt + Sink) { Destroy(gameObject); return; }

        // At most one cross is built per frame, across all traps.
        if (endAt < 0f && crosses.Count < crossesWanted && Time.frameCount != lastBuildFrame)
        {
            lastBuildFrame = Time.frameCount;
            try { BuildOne(); }
            catch (System.Exception e)
            {
                // No more builds are tried for this trap after a failure.
                crossesWanted = crosses.Count;
                Plugin.Log.LogWarning("Infinite Dratavex: a cross failed: " + e.Message);
            }
        }

        // Rise and sink combined: 0 when sunk, 1 when fully up.
        float k = up * (1f - Fx.ItachiEase(sink));
        foreach (var c in crosses) Place(c, k);
        // Example: ringRadius 2.1 gives a disc 5.7 across at full height.
        if (disc != null) { var sc = (ringRadius * 2f + 1.5f) * Mathf.Max(0.01f, k); disc.localScale = new Vector3(sc, 0.004f, sc); }

        // New swords need the camera near and the trap running; ones already landed still shrink
        // during the sink.
        if (near && endAt < 0f) SpawnSwords();
        UpdateSwords(sink);

        if (endAt < 0f && mist != null && Random.value < (near ? 0.8f : 0.25f))
        {
            var o = Random.insideUnitCircle * ringRadius;
            Fx.Emit(mist, center + new Vector3(o.x, Random.Range(0.05f, 0.5f), o.y),
                new Vector3(0f, Random.Range(0.1f, 0.4f), 0f), Random.Range(0.4f, 0.9f),
                Random.Range(1f, 2f), Random.value < 0.6f ? new Color(0.45f, 0.03f, 0.06f, 0.45f) : new Color(0.08f, 0.02f, 0.03f, 0.5f));
        }
    }

    private void SpawnSwords()
    {
        // Landings fall at firstStab + n * interval while before duration; e.g. 1, 0.5 and 3 give
        // 1, 1.5, 2, 2.5, with the first sword appearing at 0.65.
        while (nextSword * interval + firstStab < duration && t >= nextSword * interval + firstStab - Approach)
        {
            var land = nextSword * interval + firstStab;
            nextSword++;
            // A sword whose landing passed more than 0.2 seconds ago is skipped but still counted.
            if (t > land + 0.2f) continue;
            // The angle steps 97 degrees per sword with jitter and tilts upward, so the blades
            // come in from above.
            var d = (Quaternion.Euler(0, startYaw + nextSword * 97f + Random.Range(-25f, 25f), 0) * Vector3.forward + Vector3.up * Random.Range(0.15f, 0.7f)).normalized;
            var s = MakeSword(1.3f);
            swords.Add(new Sword { T = s, Dir = d, Born = t, Land = land });
            // Only the four newest swords are kept; the oldest is destroyed.
            if (swords.Count > 4) { if (swords[0].T != null) Destroy(swords[0].T.gameObject); swords.RemoveAt(0); }
        }
    }

    private void UpdateSwords(float sink)
    {
        foreach (var sw in swords)
        {
            if (sw.T == null) continue;
            var rot = Quaternion.LookRotation(-sw.Dir);
            if (!sw.Landed)
            {
                var pointOut = mid + sw.Dir * reach;
                var onHim = mid + sw.Dir * 0.12f;
                // Grows from 0.2 to full size over 0.2 seconds after spawning.
                float t01 = Mathf.Clamp01((t - sw.Born) / 0.2f);
                // Waits at pointOut until 0.15 seconds before landing, then closes in on a
                // quadratic ease.
                float fall = Mathf.Clamp01((t - (sw.Land - 0.15f)) / 0.15f);
                var pos = Vector3.Lerp(pointOut, onHim, fall * fall);
                sw.T.rotation = rot;
                // Facing is -Dir, so shifting back 1.3 along it puts the blade tip, not the hilt,
                // at pos.
                sw.T.position = pos - rot * Vector3.forward * 1.3f;
                sw.T.localScale = Vector3.one * Mathf.Lerp(0.2f, 1f, t01);
                if (t >= sw.Land)
                {
                    sw.Landed = true;
                    // The pose relative to the NPC is stored so it can be carried along later.
                    if (npc != null) { sw.LocalPos = npc.transform.InverseTransformPoint(sw.T.position); sw.LocalRot = Quaternion.Inverse(npc.transform.rotation) * sw.T.rotation; }
                    Strike(onHim, sw.Dir);
                }
            }
            else
            {
                if (npc != null && npc.gameObject.activeInHierarchy)
                {
                    // It stays stuck in him, carried along while he moves.
                    sw.T.position = npc.transform.TransformPoint(sw.LocalPos);
                    sw.T.rotation = npc.transform.rotation * sw.LocalRot;
                }
                // Landed swords shrink away as the sink progresses.
                sw.T.localScale = Vector3.one * Mathf.Max(0.01f, 1f - sink);
            }
        }
    }

    private void Strike(Vector3 at, Vector3 dir)
    {
        if (sparks != null)
            for (int i = 0; i < 8; i++)
                Fx.Emit(sparks, at, (dir + Random.insideUnitSphere * 0.8f).normalized * Random.Range(1.5f, 4.5f),
                    Random.Range(0.04f, 0.1f), Random.Range(0.25f, 0.5f), Random.value < 0.6f ? Fx.ItachiRed : new Color(1f, 0.75f, 0.6f, 1f));
        Fx.PlaySound(stabSound, at);
    }

    /// <summary>
    /// Repeated calls keep the first end time.
    /// </summary>
    private void Finish() { if (endAt < 0f) endAt = t; }

    private void OnDestroy()
    {
        // An effect that was replaced leaves its successor's entry alone.
        if (Active.TryGetValue(id, out var cur) && cur == this) Active.Remove(id);
        if (template != null) Destroy(template);
        foreach (var m in baked)
            if (m != null) Destroy(m);
    }
}
