using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Little copies of the caster that file along the road he walked and make
/// for him, puffing as they go, with a lamp at the one furthest along. Each
/// copy is his own body, animated where possible, else a baked snapshot, and
/// where nothing of him can be copied, a little spirit.
/// </summary>
internal class MessengersFx : MonoBehaviour
{
    private const float Scale = 0.34f;

    private readonly List<Vector3> route = new();
    private readonly List<float> dist = new();
    private readonly List<Mini> minis = new();
    private readonly List<Mesh> baked = new();
    private Pawn caster;
    private GameObject template;
    private AnimationClip run;
    private float total;
    private float duration;
    private float speed;
    private float lead;
    private float t;
    private int nearest;
    private ParticleSystem puffs;
    private Light lamp;
    private string animatorPath;
    private bool ending;

    /// <summary>the Behavior's messenger pass: the caster, the walk's own points, and the seconds the messengers last.</summary>
    public void Init(Pawn caster, Vector3[] points, float duration)
    {
        this.caster = caster;
        this.duration = Mathf.Clamp(duration, 5f, 600f);
        speed = Mathf.Clamp(Cfg.SpiritualSpeed.Value, 1f, 20f);
        lead = Mathf.Max(0f, Cfg.SpiritualLead.Value);
        BuildRoute(points);
        puffs = Fx.NewParticles(transform, "puffs", 400, -0.1f);
        var lighting = new GameObject("lamp");
        lighting.transform.SetParent(transform, false);
        lamp = Fx.AddLight(lighting, Fx.NenWhite, 5f);

        // every copy is the caster's own body: animated if it can be, else a
        // baked snapshot, and if nothing of him is left, a little spirit
        var copiedFlesh = false;
        try
        {
            if (caster != null)
            {
                template = MiniMe.BuildAnimated(caster, out var path, out run);
                copiedFlesh = template != null;
                if (copiedFlesh)
                {
                    animatorPath = path;
                }
                else
                {
                    template = MiniMe.BuildBaked(caster, baked);
                }
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"Spiritual Message: couldn't copy your body ({e.Message}); using a snapshot.");
            // A half-built animated copy is dropped before the snapshot is tried, so it is not
            // left in the scene.
            if (template != null) Destroy(template);
            template = null;
            copiedFlesh = false;
            try
            {
                if (caster != null) template = MiniMe.BuildBaked(caster, baked);
            }
            catch (Exception) { template = null; }
        }
        // Either build may hand back null without throwing, and the spirit covers that case too.
        if (template == null)
        {
            Plugin.Log.LogWarning("Spiritual Message: no body to copy; the messengers are little spirits instead.");
            template = Spirit();
        }

        var copies = Mathf.Clamp(Cfg.SpiritualCopies.Value, 1, 12);
        for (var i = 0; i < copies; i++)
        {
            var mini = new Mini
            {
                Delay = 0.15f + i * 0.16f,
                Lateral = (i % 3 - 1) * 0.32f + UnityEngine.Random.Range(-0.05f, 0.05f),
                Behind = (i / 3) * 0.7f,
                SpeedMul = UnityEngine.Random.Range(0.93f, 1.07f),
                Phase = UnityEngine.Random.Range(0f, 3f),
                Animated = copiedFlesh,
            };
            // Every copy is cloned from the one template and stays hidden until Launch. The
            // template itself is destroyed only in OnDestroy.
            mini.Go = Instantiate(template, transform);
            mini.Go.name = "messenger" + i;
            mini.Go.transform.localScale = Vector3.one * Scale;
            mini.Go.SetActive(false);
            minis.Add(mini);
        }
        Plugin.Log.LogInfo($"Spiritual Message: route is {total:0}m long, copies are " + (copiedFlesh ? "animated" : "snapshots") + ".");
    }

    /// <summary>a plain little spirit for when the caster cannot be copied.</summary>
    private GameObject Spirit()
    {
        var go = new GameObject("MOD_Spirit");
        go.transform.SetParent(Registry.Holder, false);
        var mat = Fx.Tinted(new Color(Fx.NenWhite.r, Fx.NenWhite.g, Fx.NenWhite.b, 0.85f));
        Fx.Part(go.transform, PrimitiveType.Capsule, new Vector3(0, 0.9f, 0), new Vector3(0.6f, 0.9f, 0.6f), Vector3.zero, mat);
        Fx.Part(go.transform, PrimitiveType.Sphere, new Vector3(0, 2f, 0), Vector3.one * 0.55f, Vector3.zero, mat);
        return go;
    }

    /// <summary>the walk's own points on the ground, split fine enough that the copies turn with it where the road bends.</summary>
    private void BuildRoute(Vector3[] points)
    {
        var port = new List<Vector3>();
        foreach (var p in points) port.Add(Ground(p, 1.5f));
        // An empty points array throws here, so the walk must give at least one point.
        route.Add(port[0]);
        dist.Add(0f);
        // The route stops growing at 4000 points; a leg already begun still finishes, so the count
        // can go past that by up to 600.
        for (var i = 1; i < port.Count && route.Count < 4000; i++)
        {
            var a = port[i - 1];
            var b = port[i];
            // Each leg is cut into half-metre steps, from 1 to 600 of them; a 3.2m leg becomes 7
            // steps of about 0.46m.
            var n = Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(a, b) / 0.5f), 1, 600);
            for (var s = 1; s <= n; s++)
            {
                var next = Vector3.Lerp(a, b, s / (float)n);
                // Each step is lifted a metre and grounded again, so the road follows steps and
                // slopes between the recorded points.
                next = Ground(next + Vector3.up, 1f);
                // Distance is measured between grounded points, so total is the length walked over
                // the floor, not the length of the straight legs.
                dist.Add(dist[^1] + Vector3.Distance(route[^1], next));
                route.Add(next);
            }
        }
        total = dist[^1];
    }

    /// <summary>the floor under a point, or the point itself lowered to it.</summary>
    private static Vector3 Ground(Vector3 p, float lift)
    {
        // The ray starts 0.3m above the point and reaches lift + 2.5m down. The nearest solid hit
        // wins; where nothing is hit, the point just drops by lift.
        var hits = Physics.RaycastAll(p + Vector3.up * 0.3f, Vector3.down, lift + 2.5f, ~0, QueryTriggerInteraction.Ignore);
        var best = float.MaxValue;
        var at = p - Vector3.up * lift;
        foreach (var hit in hits)
        {
            if (Combat.IsPassable(hit.collider)) continue;
            if (hit.distance < best) { best = hit.distance; at = hit.point; }
        }
        return at;
    }

    /// <summary>the point a given distance along the route, and the way it is walked there.</summary>
    private Vector3 PointAt(float s, out Vector3 dir)
    {
        // Outside the route, s is clamped to its ends. The search keeps dist[lo] <= s < dist[hi],
        // so a few thousand points take about a dozen steps.
        s = Mathf.Clamp(s, 0f, total);
        int lo = 0, hi = dist.Count - 1;
        while (hi - lo > 1)
        {
            var mid = (lo + hi) / 2;
            if (dist[mid] <= s) lo = mid; else hi = mid;
        }
        var span = dist[hi] - dist[lo];
        var u = span > 0.0001f ? (s - dist[lo]) / span : 0f;
        var d = route[hi] - route[lo];
        d.y = 0f;
        dir = d.sqrMagnitude > 1e-6f ? d.normalized : Vector3.forward;
        return Vector3.Lerp(route[lo], route[hi], u);
    }

    /// <summary>how far along the route the caster is, looking only near where he was last seen so a loop of the route is not taken for him.</summary>
    private float CasterProgress()
    {
        if (caster == null) return total;
        var at = caster.transform.position;
        // Only 80 points either way of the last match are searched, about 40m at the half-metre
        // split, so where the road crosses itself the copies are not pulled to the other crossing.
        var from = Mathf.Max(0, nearest - 80);
        var to = Mathf.Min(route.Count - 1, nearest + 80);
        // In the first tenth of a second the whole route is searched, because nearest still starts
        // at zero and may be far from where he stands.
        if (t < 0.1f) { from = 0; to = route.Count - 1; }
        var best = float.MaxValue;
        for (var i = from; i <= to; i++)
        {
            var d = route[i] - at;
            // Height counts four times over, so a stretch of road on another floor directly above
            // or below him loses to one on his own level.
            var score = d.x * d.x + d.z * d.z + d.y * d.y * 4f;
            if (score < best) { best = score; nearest = i; }
        }
        return dist[nearest];
    }

    private void Update()
    {
        t += Time.deltaTime;
        var dt = Time.deltaTime;
        // When the time is up, every copy still out vanishes with a puff, and the effect goes at
        // once.
        if (t > duration)
        {
            foreach (var gone in minis)
            {
                if (!gone.Done) Vanish(gone);
            }
            Destroy(gameObject);
            return;
        }

        var cps = CasterProgress();
        var at = caster != null ? caster.transform.position : Vector3.zero;
        Mini lantern = null;
        var alive = 0;
        foreach (var mini in minis)
        {
            if (mini.Done || mini.Go == null) continue;
            // A copy waiting on its delay still counts as alive, so the effect does not end before
            // it starts.
            alive++;
            if (t < mini.Delay) continue;
            if (!mini.Started) Launch(mini);

            // no copy runs more than the lead ahead of him, the back rows a little less
            var limit = lead > 0f && caster != null ? Mathf.Min(total, cps + lead - mini.Behind) : total;
            // The 0.05m margin stops a copy right at its limit from switching between walking and
            // standing every frame.
            var walking = mini.S < limit - 0.05f;
            if (walking)
            {
                mini.S = Mathf.Min(limit, mini.S + speed * mini.SpeedMul * dt);
            }
            // The last quarter metre counts as arrival, so a copy whose limit is total still
            // vanishes.
            if (mini.S >= total - 0.25f)
            {
                Vanish(mini); // the end of the road: one last puff, then gone
                continue;
            }

            var spot = PointAt(mini.S, out var seen);
            spot += Vector3.Cross(Vector3.up, seen) * mini.Lateral;
            // An animated copy walks on its clip with no bob. Any other copy bobs 0.07m at a quick
            // beat while walking and 0.14m at half the beat while standing.
            var bob = walking && mini.Animated ? 0f
                        : Mathf.Abs(Mathf.Sin((t + mini.Phase) * (walking ? 14f : 7f))) * (walking ? 0.07f : 0.14f);
            mini.Go.transform.position = spot + Vector3.up * bob;
            var turn = walking ? seen : DomainHelpers.Flat(at - spot); // running where he is; looking at him once he is there
            mini.Facing = Quaternion.Slerp(mini.Facing, Quaternion.LookRotation(turn), Mathf.Clamp01(dt * 10f));
            mini.Go.transform.rotation = mini.Facing;

            if (mini.Animated && mini.Clip.IsValid())
            {
                mini.Clip.SetSpeed(walking ? 1.6 : 0);
                var len = run != null ? run.length : 1.0;
                // Clip time is wrapped by hand so the run loops whether or not the clip itself is
                // set to loop.
                if (len > 0.01 && mini.Clip.GetTime() > len) mini.Clip.SetTime(mini.Clip.GetTime() % len);
            }
            if (walking && puffs != null && UnityEngine.Random.value < 0.35f)
            {
                Fx.Emit(puffs, spot + Vector3.up * 0.25f, UnityEngine.Random.insideUnitSphere * 0.2f + Vector3.up * 0.3f, UnityEngine.Random.Range(0.05f, 0.1f), UnityEngine.Random.Range(0.4f, 0.7f), new Color(1f, 0.85f, 0.95f, 0.7f));
            }
            // the lamp is at whichever copy is walked furthest, so it leads
            if (lantern == null || mini.S > lantern.S) lantern = mini;
        }
        if (lamp != null)
        {
            lamp.enabled = lantern != null;
            if (lantern != null)
            {
                lamp.transform.position = lantern.Go.transform.position + Vector3.up * 0.8f;
                lamp.intensity = 2.2f;
            }
        }
        // The alive count is taken before any vanish this frame, so the fade-out starts on the
        // frame after the last copy goes.
        if (alive == 0 && !ending)
        {
            // every copy is gone: let the last puffs fade before the effect goes
            ending = true;
            Destroy(gameObject, 1.5f);
        }
    }

    /// <summary>
    /// Set a copy on the start of the road with a puff and, if it is animated,
    /// run the caster's running clip on its animator, each copy at its own
    /// point of the stride.
    /// </summary>
    private void Launch(Mini mini)
    {
        mini.Started = true;
        mini.Go.SetActive(true);
        var first = PointAt(0f, out var seen);
        mini.Facing = Quaternion.LookRotation(seen);
        mini.Go.transform.SetPositionAndRotation(first, mini.Facing);
        Puff(first + Vector3.up * 0.3f, 10);
        if (!mini.Animated || run == null) return;
        try
        {
            var body = MiniMe.Find(mini.Go.transform, animatorPath);
            var animator = body == null ? null : body.GetComponent<Animator>();
            if (animator == null) { mini.Animated = false; return; }
            mini.Graph = PlayableGraph.Create("MOD_Messenger");
            mini.Graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
            mini.Clip = AnimationClipPlayable.Create(mini.Graph, run);
            AnimationPlayableOutput.Create(mini.Graph, "run", animator).SetSourcePlayable(mini.Clip);
            // each copy already at his own stride of it, so they do not all step together
            mini.Clip.SetTime(mini.Phase % Mathf.Max(0.1f, run.length));
            mini.Clip.SetSpeed(1.6);
            mini.Graph.Play();
        }
        catch (Exception e)
        {
            mini.Animated = false;
            Plugin.Log.LogWarning($"Spiritual Message: couldn't animate a copy: {e.Message}");
        }
    }

    /// <summary>a copy reaches the end of the road, or the time is up: one little puff, and the body goes.</summary>
    private void Vanish(Mini mini)
    {
        mini.Done = true;
        if (mini.Go != null)
        {
            if (mini.Started) Puff(mini.Go.transform.position + Vector3.up * 0.3f, 14);
            Destroy(mini.Go);
        }
        // A graph never created is not valid, so a snapshot copy skips this.
        if (mini.Graph.IsValid()) mini.Graph.Destroy();
    }

    /// <summary>a little cloud at a point on the road.</summary>
    private void Puff(Vector3 at, int count)
    {
        if (puffs == null) return;
        for (var i = 0; i < count; i++)
        {
            Fx.Emit(puffs, at + UnityEngine.Random.insideUnitSphere * 0.15f, UnityEngine.Random.insideUnitSphere * 1.2f + Vector3.up * 0.5f, UnityEngine.Random.Range(0.12f, 0.28f), UnityEngine.Random.Range(0.4f, 0.8f), UnityEngine.Random.value < 0.5f ? Fx.NenWhite : new Color(1f, 0.7f, 0.9f, 0.9f));
        }
    }

    private void OnDestroy()
    {
        foreach (var mini in minis)
        {
            // Graphs are destroyed again here because the effect can go while some copies are
            // still running.
            if (mini.Graph.IsValid()) mini.Graph.Destroy();
        }
        if (template != null) Destroy(template);
        foreach (var mesh in baked)
        {
            if (mesh != null) Destroy(mesh);
        }
    }

    private class Mini
    {
        public GameObject Go;
        public PlayableGraph Graph;
        public AnimationClipPlayable Clip;
        public bool Animated;
        public float S, Delay, Lateral, Behind, SpeedMul, Phase;
        public bool Started, Done;
        public Quaternion Facing;
    }
}
