/*
 * Runs client-side visuals for two spells, each a self-destroying MonoBehaviour that resolves its
 * targets by Mirror net id from NetworkClient.spawned during Update. IllusionFx waits up to three
 * seconds for a decoy to spawn. Once it does, the effect hides the decoy's visuals every 0.2 s,
 * builds the monster copy once the monster is also found, and keeps the copy on the decoy turned
 * toward the monster. AmaterasuFx keeps a static net-id map so a repeat Begin extends the running
 * effect instead of adding another. Each frame it emits flames within the target's renderer
 * bounds, and it fades out through Stop when the target dies, is destroyed or the deadline passes.
 */
namespace JujutsuWand;

using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using YAPYAP;

// Genjutsu: a puff of mist, then a mesh copy of the monster stands where the decoy is, playing an
// idle clip through a playable graph. The decoy's own visuals are kept hidden the whole time.
internal class IllusionFx : MonoBehaviour
{
    /// <summary>
    /// Net ids are looked up every frame until they resolve; decoyId is set to 0 once the decoy
    /// vanishes, so the lookup cannot pick it up again.
    /// </summary>
    uint decoyId, npcId;
    /// <summary>
    /// t counts seconds since creation; nextHide is the Time.time of the next Hide pass.
    /// </summary>
    float duration, t, nextHide;
    NetworkIdentity decoy;
    NpcBehaviour npc;
    /// <summary>
    /// sawDecoy separates a decoy that has not spawned yet from one that has despawned; built stops
    /// Build from running more than once.
    /// </summary>
    bool built, sawDecoy;
    Transform anchor;
    // meshes baked for the fallback copy, destroyed with the effect
    readonly List<Mesh> baked = new();
    /// <summary>
    /// graph and clip stay default and invalid until Build creates them, which is why OnDestroy and
    /// the looping step check IsValid.
    /// </summary>
    PlayableGraph graph;
    AnimationClipPlayable clip;
    AnimationClip idle;

    /// <summary>
    /// The duration is clamped, so 0.2 becomes 1 and 600 becomes 300. The anchor created here later
    /// carries the monster copy.
    /// </summary>
    public void Init(uint decoyId, uint npcId, float duration, Vector3 at)
    {
        this.decoyId = decoyId; this.npcId = npcId; this.duration = Mathf.Clamp(duration, 1f, 300f);
        anchor = new GameObject("illusion").transform;
        anchor.SetParent(transform, false);
        anchor.position = at;
        mist = Fx.NewParticles(transform, "mist", 120, -0.05f);
        Puff(at);
    }

    void Puff(Vector3 at)
    {
        // Sends 26 particles spread 0.1 to 1.8 above the point, each given one of two colours at
        // random.
        for (var i = 0; i < 26; i++)
            Fx.Emit(mist, at + Vector3.up * Random.Range(0.1f, 1.8f) + Random.insideUnitSphere * 0.4f,
                Random.insideUnitSphere * 1.2f, Random.Range(0.25f, 0.6f), Random.Range(0.5f, 1f),
                Random.value < 0.5f ? new Color(0.5f, 0.05f, 0.1f, 0.6f) : new Color(0.12f, 0.05f, 0.15f, 0.7f));
    }

    ParticleSystem mist;

    void Update()
    {
        t += Time.deltaTime;
        // Hard cap on lifetime: with a duration of 10, the effect is destroyed at 13 s even if the
        // decoy still exists.
        if (t > duration + 3f) { Destroy(gameObject); return; }

        if (decoy == null && decoyId != 0 && NetworkClient.spawned.TryGetValue(decoyId, out var d)) decoy = d;
        if (npc == null && npcId != 0 && NetworkClient.spawned.TryGetValue(npcId, out var n) && n != null)
            npc = n.GetComponent<NpcBehaviour>();

        if (decoy != null) sawDecoy = true;
        // The decoy was seen earlier and is now Unity-null, so a last puff marks where it was. The
        // copy is hidden, and the destroy is delayed 1.2 s so the mist particles can finish.
        if (sawDecoy && decoy == null)
        {
            Puff(anchor.position);
            anchor.gameObject.SetActive(false);
            Destroy(gameObject, 1.2f);
            decoyId = 0;
            return;
        }
        // A decoy that never appears within 3 s makes the effect give up.
        if (decoy == null) { if (t > 3f) Destroy(gameObject); return; }

        // The decoy's own visuals stay hidden; re-hidden a few times a second in case something
        // re-enables them.
        if (Time.time >= nextHide)
        {
            nextHide = Time.time + 0.2f;
            Hide(decoy.gameObject);
        }

        // The copy waits until the monster has resolved, because it is built from the monster's
        // own transform and animator.
        if (!built && npc != null) Build();

        anchor.position = decoy.transform.position;
        // face the real monster
        if (npc != null)
        {
            var dir = DomainHelpers.Flat(npc.transform.position - anchor.position);
            anchor.rotation = Quaternion.Slerp(anchor.rotation, Quaternion.LookRotation(dir),
                Mathf.Clamp01(Time.deltaTime * 8f));
        }
        // loop the idle clip
        if (clip.IsValid() && idle != null && idle.length > 0.01f && clip.GetTime() > idle.length)
        {
            // Wraps the playable time back into the clip; with a 2 s clip, 2.05 becomes 0.05.
            clip.SetTime(clip.GetTime() % idle.length);
        }
    }

    // Turns off the decoy's own visuals: renderers, canvases and the follow light.
    static void Hide(GameObject go)
    {
        // Passing true includes inactive children, so renderers are already off if something
        // activates their objects later.
        foreach (var r in go.GetComponentsInChildren<Renderer>(true)) if (r.enabled) r.enabled = false;
        foreach (var c in go.GetComponentsInChildren<Canvas>(true)) if (c.enabled) c.enabled = false;
        var a = go.GetComponent<PawnAIFollower>();
        if (a != null && a.followLight != null && a.followLight.gameObject.activeSelf)
            a.followLight.gameObject.SetActive(false);
    }

    void Build()
    {
        // Set before the try, so a throw inside Build is not retried every frame.
        built = true;
        try
        {
            // a skinned, animated copy of the monster, or a baked one if that is not possible
            var an = npc.Animator;
            string rendererPath = null;
            Transform srcBindsOut = null;
            var copy = an != null ? MiniMe.BuildAnimatedCopy(npc.transform, an, out rendererPath, out srcBindsOut) : null;
            // placed relative to the anchor
            var localPos = Vector3.zero;
            var localRot = Quaternion.identity;
            var localScale = npc.transform.lossyScale;
            if (copy != null)
            {
                // Stores the skinned root's offset and rotation in the monster's local frame. The
                // copy under the anchor then keeps the same placement, with the anchor's rotation
                // standing in for the monster's.
                localPos = Quaternion.Inverse(npc.transform.rotation) * (srcBindsOut.position - npc.transform.position);
                localRot = Quaternion.Inverse(npc.transform.rotation) * srcBindsOut.rotation;
                localScale = srcBindsOut.lossyScale;
                idle = MiniMe.PickIdleClip(an);
            }
            else copy = MiniMe.BuildBaked(npc.transform, baked);
            // Neither copy could be made; the decoy stays hidden and built remains true.
            if (copy == null) return;
            var shown = Instantiate(copy, anchor);
            // copy is only a template; the instance under the anchor is what gets shown.
            Destroy(copy);
            shown.name = "copy";
            shown.transform.localPosition = localPos;
            shown.transform.localRotation = localRot;
            shown.transform.localScale = localScale;

            // idle is only set on the animated path, so a baked copy stays still.
            if (idle != null)
            {
                var animator = MiniMe.Find(shown.transform, rendererPath)?.GetComponent<Animator>();
                if (animator != null)
                {
                    graph = PlayableGraph.Create("MOD_Illusion");
                    // GameTime makes the idle clip follow Time.timeScale.
                    graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
                    clip = AnimationClipPlayable.Create(graph, idle);
                    var output = AnimationPlayableOutput.Create(graph, "idle", animator);
                    output.SetSourcePlayable(clip);
                    graph.Play();
                }
            }
        }
        catch (System.Exception e) { Plugin.Log.LogWarning("Genjutsu: couldn't copy the monster: " + e.Message); }
    }

    void OnDestroy()
    {
        // A PlayableGraph is not freed with the GameObject, so it must be destroyed here.
        if (graph.IsValid()) graph.Destroy();
        foreach (var m in baked) if (m != null) Destroy(m);
    }
}

// Amaterasu: black-and-red flames and smoke on a networked target until it dies, is destroyed
// or the time runs out, then a last puff of smoke while the glow fades.
internal class AmaterasuFx : MonoBehaviour
{
    /// <summary>
    /// Maps net id to its live effect. Begin uses it to extend, End to stop, and OnDestroy removes
    /// only its own entry.
    /// </summary>
    static readonly Dictionary<uint, AmaterasuFx> Active = new();

    public static void Begin(uint id, float maxSeconds, Vector3 at, EventReference ignite)
    {
        // For a running effect, the deadline becomes the later of the two. With 5 s left, a new
        // call with 3 s changes nothing. The ignite sound plays only for a new effect.
        if (Active.TryGetValue(id, out var cur) && cur != null)
        {
            cur.until = Mathf.Max(cur.until, Time.time + maxSeconds);
            return;
        }
        var fx = new GameObject("MOD_Amaterasu").AddComponent<AmaterasuFx>();
        fx.Init(id, maxSeconds, at);
        Active[id] = fx;
        Fx.PlaySound(ignite, at);
    }

    public static void End(uint id)
    {
        if (Active.TryGetValue(id, out var cur) && cur != null) cur.Stop();
    }

    uint id;
    Transform target;
    NpcBehaviour npc;
    Pawn player;
    NetworkPhysicsPropDestroy prop;
    /// <summary>
    /// until is a Time.time deadline; endAt is the local t at Stop, and -1 while burning.
    /// </summary>
    float until, endAt = -1f, t;
    /// <summary>
    /// budget carries fractional particle counts between frames; nextBounds throttles the renderer
    /// scan.
    /// </summary>
    float budget, nextBounds;
    Bounds bounds;
    bool haveBounds;
    Vector3 fallback;
    ParticleSystem flames, smoke;
    Light glow;

    void Init(uint id, float maxSeconds, Vector3 at)
    {
        this.id = id;
        // One second is added beyond maxSeconds on the first Begin only; extensions through Begin
        // do not add it.
        until = Time.time + maxSeconds + 1f;
        fallback = at;
        // If the id is not spawned, target stays null and the first Update calls Stop, leaving
        // only the ignition burst.
        if (NetworkClient.spawned.TryGetValue(id, out var ni) && ni != null)
        {
            target = ni.transform;
            npc = ni.GetComponent<NpcBehaviour>();
            player = ni.GetComponent<Pawn>();
            prop = ni.GetComponent<NetworkPhysicsPropDestroy>();
        }

        flames = Fx.NewParticles(transform, "flames", 900, -0.25f);
        var flameSize = flames.sizeOverLifetime;
        flameSize.enabled = true;
        // The size multiplier shrinks linearly from 1 to 0.3 over each flame's life.
        flameSize.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0, 1, 1, 0.3f));

        smoke = Fx.NewParticles(transform, "smoke", 200, -0.08f);

        var g = new GameObject("glow");
        g.transform.SetParent(transform, false);
        glow = Fx.AddLight(g, new Color(0.7f, 0.08f, 0.1f), 4f);

        // ignition burst
        for (var i = 0; i < 30; i++)
            Fx.Emit(flames, at + Random.insideUnitSphere * 0.4f,
                Random.onUnitSphere * Random.Range(1f, 3f) + Vector3.up,
                Random.Range(0.2f, 0.5f), Random.Range(0.4f, 0.8f),
                Random.value < 0.75f ? Fx.AmaterasuBlack : Fx.AmaterasuRed);
    }

    public void Stop()
    {
        // endAt doubles as the stopped flag, so repeat calls do nothing.
        if (endAt >= 0f) return;
        endAt = t;
        var at = haveBounds ? bounds.center : fallback;
        for (var i = 0; i < 20; i++)
            Fx.Emit(smoke, at + Random.insideUnitSphere * 0.5f,
                Vector3.up * Random.Range(0.5f, 1.5f) + Random.insideUnitSphere * 0.5f,
                Random.Range(0.5f, 1f), Random.Range(1f, 1.8f), new Color(0.08f, 0.06f, 0.08f, 0.6f));
    }

    void Update()
    {
        t += Time.deltaTime;
        // Stops on a lost target, timeout, dead monster, dead player or destroyed prop; components
        // missing on the target are simply skipped.
        if (endAt < 0 && (target == null || Time.time > until || (npc != null && npc.IsKilled)
            || (player != null && player.IsDead) || (prop != null && prop.isDestroyed))) { Stop(); }
        if (endAt >= 0)
        {
            // The glow drops by 4 units per second, and the object is removed 2.2 s after Stop so
            // the smoke can finish.
            if (glow != null) glow.intensity = Mathf.MoveTowards(glow.intensity, 0, Time.deltaTime * 4);
            if (t > endAt + 2.2f) Destroy(gameObject);
            return;
        }

        if (Time.time >= nextBounds)
        {
            nextBounds = Time.time + 0.3f;
            haveBounds = TargetBounds(out bounds);
        }
        // The centre uses the bounds if available, then one unit above the target's pivot, then
        // the ignition point.
        var center = haveBounds ? bounds.center
            : target != null ? target.position + Vector3.up
            : fallback;
        var halfExtents = haveBounds ? bounds.extents : new Vector3(0.4f, 0.8f, 0.4f);

        // Emits 70 flames per second, at most 12 per frame. At dt 0.1 the budget reaches 7 and all
        // 7 are emitted; at dt 0.5 it reaches 35, so 12 are emitted and the rest carry over.
        budget += 70f * Time.deltaTime;
        var emitted = 0;
        while (budget >= 1f && emitted++ < 12)
        {
            budget -= 1f;
            // x and z stay within 80% of the box; y runs from the bottom to 60% above the centre,
            // so flames gather low on the body.
            var pos = center + new Vector3(
                Random.Range(-halfExtents.x, halfExtents.x) * 0.8f,
                Random.Range(-halfExtents.y, halfExtents.y * 0.6f),
                Random.Range(-halfExtents.z, halfExtents.z) * 0.8f);
            Fx.Emit(flames, pos, Vector3.up * Random.Range(0.6f, 1.6f) + Random.insideUnitSphere * 0.25f,
                Random.Range(0.12f, 0.4f), Random.Range(0.45f, 0.9f),
                Random.value < 0.75f ? Fx.AmaterasuBlack : Fx.AmaterasuRed);
        }

        // Adds a smoke puff at the top of the box on about a quarter of frames.
        if (Random.value < 0.25f)
        {
            Fx.Emit(smoke, center + Vector3.up * halfExtents.y,
                Vector3.up * Random.Range(0.4f, 1f) + Random.insideUnitSphere * 0.2f,
                Random.Range(0.4f, 0.8f), Random.Range(1f, 1.6f), new Color(0.06f, 0.04f, 0.06f, 0.5f));
        }

        if (glow != null)
        {
            glow.transform.position = center;
            // The intensity flickers between 1.2 and 2.0 every frame.
            glow.intensity = 1.2f + Random.Range(0f, 0.8f);
        }
    }

    bool TargetBounds(out Bounds b)
    {
        b = default;
        if (target == null) return false;
        var any = false;
        // Passing false skips inactive renderers. Particle, line and trail renderers are left out,
        // along with any that Fx.IsEffectOrCamera flags.
        foreach (var r in target.GetComponentsInChildren<Renderer>(false))
        {
            if (r == null || !r.enabled || r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer) continue;
            if (Fx.IsEffectOrCamera(r.transform, target)) continue;
            if (!any) { b = r.bounds; any = true; }
            else b.Encapsulate(r.bounds);
        }
        // A box with a diagonal over 12 units is replaced by a 1×2×1 box centred one unit above
        // the pivot.
        if (any && b.size.magnitude > 12f)
            b = new Bounds(target.position + Vector3.up, new Vector3(1f, 2f, 1f));
        return any;
    }

    void OnDestroy()
    {
        // Removes the entry only if it still points to this instance.
        if (Active.TryGetValue(id, out var cur) && cur == this)
            Active.Remove(id);
    }
}
