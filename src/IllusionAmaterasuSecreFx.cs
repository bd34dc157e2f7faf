/*
 * Client-side visuals for several spells: an illusory copy of an NPC that rides on a hidden
 * networked decoy, a black-flame burn spread over a target's renderer bounds, spinning seal rings
 * around a captured target, stitch lines wrapped around a player, and an arc of mana between two
 * players. Each component is added to a GameObject and set up through Init, or through
 * AmaterasuFx.Begin for the burn, then drives itself from Update with its own elapsed-time counter
 * t and destroys its own GameObject when done. Networked objects are looked up by net id in
 * NetworkClient.spawned, so an effect can start before its object exists locally and resolve it on
 * a later frame. AmaterasuFx keeps a static map from net id to live instance, so casting again on
 * the same target extends the running burn instead of stacking a second one.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using YAPYAP;

namespace JujutsuWand
{
  // ---------------------------------------------------------------------------
  // Genjutsu - an illusionary copy of a monster that follows its stand-in.
  // ---------------------------------------------------------------------------
  internal class IllusionFx : MonoBehaviour
  {
    /// <summary>
    /// Meshes handed to MiniMe.BuildBaked on the frozen-pose path; OnDestroy destroys every
    /// non-null entry, so this component owns whatever ends up here.
    /// </summary>
    private readonly List<Mesh> baked = new List<Mesh>();
    /// <summary>
    /// Net ids are resolved each frame through NetworkClient.spawned until found; zero means no
    /// lookup, and decoyId is zeroed once the decoy has vanished.
    /// </summary>
    private uint decoyId;
    private uint npcId;
    private float duration;
    private float t;
    private float nextHide;

    private NetworkIdentity decoy;
    private NpcBehaviour npc;
    private bool built;
    /// <summary>
    /// Separates a decoy that has not spawned locally yet from one that was seen and has since been
    /// destroyed.
    /// </summary>
    private bool sawDecoy;
    private Transform anchor;
    /// <summary>
    /// Both are default structs until Build creates them, which is why Update and OnDestroy check
    /// IsValid before using them.
    /// </summary>
    private PlayableGraph graph;
    private AnimationClipPlayable clip;
    private AnimationClip idle;
    private ParticleSystem mist;

    public void Init(uint decoyId, uint npcId, float duration, Vector3 at)
    {
      this.decoyId = decoyId;
      this.npcId = npcId;
      // Clamped to 1–300 s; together with the 3 s grace in Update, a requested 0.2 s lasts until t
      // passes 4 s.
      this.duration = Mathf.Clamp(duration, 1f, 300f);

      // The copy is parented under this anchor, so moving or hiding the anchor moves or hides the
      // whole illusion.
      anchor = new GameObject("illusion").transform;
      anchor.SetParent(transform, false);
      anchor.position = at;

      mist = Fx.NewParticles(transform, "mist", 120, -0.05f);
      Puff(at);
    }

    private void Puff(Vector3 at)
    {
      // 26 puffs spread from 0.1 to 1.8 units above the point, each with an even chance of a dark
      // red or a dark violet colour.
      for (var i = 0; i < 26; i++)
        Fx.Emit(mist, at + Vector3.up * UnityEngine.Random.Range(0.1f, 1.8f)
                           + UnityEngine.Random.insideUnitSphere * 0.4f, UnityEngine.Random.insideUnitSphere * 1.2f,
          UnityEngine.Random.Range(0.25f, 0.6f), UnityEngine.Random.Range(0.5f, 1f),
          UnityEngine.Random.value < 0.5f ? new Color(0.5f, 0.05f, 0.1f, 0.6f) : new Color(0.12f, 0.05f, 0.15f, 0.7f));
    }

    private void Update()
    {
      t += Time.deltaTime;
      // Hard lifetime cap, whatever happens to the decoy or the NPC.
      if (t > duration + 3f)
      {
        Destroy(gameObject);
        return;
      }

      if (decoy == null && decoyId != 0 && NetworkClient.spawned.TryGetValue(decoyId, out var id)) decoy = id;
      if (npc == null && npcId != 0 && NetworkClient.spawned.TryGetValue(npcId, out var nid) && nid != null)
        npc = nid.GetComponent<NpcBehaviour>();

      if (decoy != null) sawDecoy = true;
      // The decoy was seen and is now gone: the copy is hidden at once and the object is destroyed
      // 1.2 s later; zeroing decoyId stops the lookup above from resolving it again.
      if (sawDecoy && decoy == null)
      {
        Puff(anchor.position);
        anchor.gameObject.SetActive(false); // the illusion just ends
        Destroy(gameObject, 1.2f);
        decoyId = 0;
        return;
      }

      // A decoy that never shows up is given 3 s before the effect gives up.
      if (decoy == null)
      {
        if (t > 3f) Destroy(gameObject);
        return;
      }

      // Hiding is repeated every 0.2 s rather than done once, so any renderer, canvas or follow
      // light switched on again on the decoy goes dark within that interval.
      if (Time.time >= nextHide)
      {
        nextHide = Time.time + 0.2f;
        Hide(decoy.gameObject); // keep the stand-in invisible
      }

      // Build needs the real NPC to copy, so it waits until npcId resolves and then runs only
      // once.
      if (!built && npc != null) Build();

      anchor.position = decoy.transform.position; // track the stand-in
      if (npc != null)
      {
        // The copy turns toward the real NPC; at 60 fps the Slerp factor is 8/60 ≈ 0.13, so each
        // frame covers about 13% of the remaining angle.
        var want = DomainHelpers.Flat(npc.transform.position - anchor.position);
        anchor.rotation = Quaternion.Slerp(anchor.rotation, Quaternion.LookRotation(want), Mathf.Clamp01(Time.deltaTime * 8f));
      }

      // The idle clip loops by hand: with a 2 s clip, a time of 2.05 s wraps to 0.05 s.
      if (clip.IsValid() && idle != null && idle.length > 0.01f && clip.GetTime() > idle.length) clip.SetTime(clip.GetTime() % idle.length);
    }

    /// <summary>
    /// Includes inactive children, so renderers under objects that become active later are already
    /// off, and it writes enabled only when it is still true.
    /// </summary>
    private static void Hide(GameObject go)
    {
      foreach (var r in go.GetComponentsInChildren<Renderer>(true))
        if (r.enabled) r.enabled = false;
      foreach (var c in go.GetComponentsInChildren<Canvas>(true))
        if (c.enabled) c.enabled = false;

      var f = go.GetComponent<PawnAIFollower>();
      if (f != null && f.followLight != null && f.followLight.gameObject.activeSelf) f.followLight.gameObject.SetActive(false);
    }

    /// <summary>
    /// built is set first so that a copy that throws or returns null is not retried every frame.
    /// The animated copy's socket pose is stored relative to the NPC root, in its rotation frame,
    /// so it can be reapplied under the anchor, which tracks the decoy and faces the NPC.
    /// </summary>
    private void Build()
    {
      built = true;
      try
      {
        var animator = npc.Animator;
        Transform copiedSocket = null;
        string copiedSocketName = null;
        var copy = animator != null ? MiniMe.BuildAnimatedCopy(npc.transform, animator, out copiedSocketName, out copiedSocket) : null;
        var lp = Vector3.zero;
        var lr = Quaternion.identity;
        // Default scale for the baked copy; the animated path overwrites it with the socket's own
        // world scale.
        var ls = npc.transform.lossyScale;

        if (copy != null)
        {
          var inv = Quaternion.Inverse(npc.transform.rotation);
          lp = inv * (copiedSocket.position - npc.transform.position);
          lr = inv * copiedSocket.rotation;
          ls = copiedSocket.lossyScale;
          idle = MiniMe.PickIdleClip(animator);
        }
        else
        {
          copy = MiniMe.BuildBaked(npc.transform, baked); // fall back to a single frozen pose
        }

        // If both kinds of copy fail, the illusion is only the hidden decoy plus mist.
        if (copy == null) return;

        // The clone under the anchor is what is shown; the template returned by MiniMe is
        // destroyed at once.
        var go = Instantiate(copy, anchor);
        Destroy(copy);
        go.name = "copy";
        go.transform.localPosition = lp;
        go.transform.localRotation = lr;
        go.transform.localScale = ls;

        // Play the idle clip on the copy through a playable graph.
        if (idle != null)
        {
          // The animator is looked up on the clone by the socket name recorded when the copy was
          // built, since the clone is a new hierarchy.
          var ghost = MiniMe.Find(go.transform, copiedSocketName);
          var ga = ghost?.GetComponent<Animator>();
          if (ga != null)
          {
            graph = PlayableGraph.Create("MOD_Illusion");
            // GameTime makes the idle follow Time.timeScale, like the rest of Update.
            graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
            clip = AnimationClipPlayable.Create(graph, idle);
            AnimationPlayableOutput.Create(graph, "idle", ga).SetSourcePlayable(clip);
            graph.Play();
          }
        }
      }
      catch (Exception e)
      {
        // Any failure while copying is logged, and the decoy stays hidden with no copy.
        Plugin.Log.LogWarning("Genjutsu: couldn't copy the monster: " + e.Message);
      }
    }

    private void OnDestroy()
    {
      // The graph and the baked meshes are not freed with the GameObject, so they are released
      // here.
      if (graph.IsValid()) graph.Destroy();
      foreach (var m in baked) if (m != null) Destroy(m);
    }
  }

  // ---------------------------------------------------------------------------
  // Amaterasu - black flame burning a thing for as long as it lasts.
  // ---------------------------------------------------------------------------
  internal class AmaterasuFx : MonoBehaviour
  {
    /// <summary>
    /// One live burn per net id; an entry is removed only by the instance it points to.
    /// </summary>
    private static readonly Dictionary<uint, AmaterasuFx> Active = new Dictionary<uint, AmaterasuFx>();

    /// <summary>
    /// A refresh only ever extends: with until at 10, Time.time at 8 and maxSeconds 5, until
    /// becomes 13. Unlike Init it adds no 1 s grace, and a burn that is already fading keeps
    /// fading, because Update returns once endAt is set.
    /// </summary>
    public static void Begin(uint id, float maxSeconds, Vector3 at, FMODUnity.EventReference ignite)
    {
      if (Active.TryGetValue(id, out var existing) && existing != null)
      {
        existing.until = Mathf.Max(existing.until, Time.time + maxSeconds); // re-cast refreshes
        return;
      }
      var go = new GameObject("MOD_Amaterasu");
      var fx = go.AddComponent<AmaterasuFx>();
      fx.Init(id, maxSeconds, at);
      Active[id] = fx;
      Fx.PlaySound(ignite, at);
    }

    /// <summary>
    /// Starts the fade-out; the instance removes itself from Active when it is destroyed.
    /// </summary>
    public static void End(uint id)
    {
      if (Active.TryGetValue(id, out var fx) && fx != null) fx.Stop();
    }

    private uint id;
    private Transform target;
    private NpcBehaviour npc;
    private Pawn player;
    private NetworkPhysicsPropDestroy prop;
    private float until;
    private float t;
    /// <summary>
    /// Fractional particle allowance carried over between frames.
    /// </summary>
    private float budget;
    private float nextBounds;
    /// <summary>
    /// Negative while burning; otherwise the value of t at the moment Stop ran.
    /// </summary>
    private float endAt = -1f;
    private Bounds bounds;
    private bool haveBounds;
    private Vector3 fallback;
    private ParticleSystem flames;
    private ParticleSystem smoke;
    private Light glow;

    private void Init(uint id, float maxSeconds, Vector3 at)
    {
      this.id = id;
      // The extra second is a grace period beyond the requested length.
      until = Time.time + maxSeconds + 1f;
      fallback = at;

      // If the id is not spawned locally, target stays null and the first Update stops the burn.
      if (NetworkClient.spawned.TryGetValue(id, out var ni) && ni != null)
      {
        target = ni.transform;
        npc = ni.GetComponent<NpcBehaviour>();
        player = ni.GetComponent<Pawn>();
        prop = ni.GetComponent<NetworkPhysicsPropDestroy>();
      }

      flames = Fx.NewParticles(transform, "flames", 900, -0.25f);
      var sz = flames.sizeOverLifetime;
      sz.enabled = true;
      // Particle size shrinks from full to 30% over each particle's lifetime.
      sz.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.3f));
      smoke = Fx.NewParticles(transform, "smoke", 200, -0.08f);

      var lightGo = new GameObject("glow");
      lightGo.transform.SetParent(transform, false);
      glow = Fx.AddLight(lightGo, new Color(0.7f, 0.08f, 0.1f), 4f);

      // Opening burst of 30 flames, about three quarters black and the rest red.
      for (var i = 0; i < 30; i++)
        Fx.Emit(flames, at + UnityEngine.Random.insideUnitSphere * 0.4f,
          UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(1f, 3f) + Vector3.up,
          UnityEngine.Random.Range(0.2f, 0.5f), UnityEngine.Random.Range(0.4f, 0.8f),
          UnityEngine.Random.value < 0.75f ? Fx.AmaterasuBlack : Fx.AmaterasuRed);
    }

    /// <summary>
    /// Runs at most once per instance; later calls return at the guard. Smoke rises from the last
    /// known bounds centre, or from the cast point if bounds were never found.
    /// </summary>
    public void Stop()
    {
      if (endAt >= 0f) return;
      endAt = t; // hand off to the gentle fade-out in Update
      var c = haveBounds ? bounds.center : fallback;
      for (var i = 0; i < 20; i++)
        Fx.Emit(smoke, c + UnityEngine.Random.insideUnitSphere * 0.5f,
          Vector3.up * UnityEngine.Random.Range(0.5f, 1.5f) + UnityEngine.Random.insideUnitSphere * 0.5f,
          UnityEngine.Random.Range(0.5f, 1f), UnityEngine.Random.Range(1f, 1.8f), new Color(0.08f, 0.06f, 0.08f, 0.6f));
    }

    private void Update()
    {
      t += Time.deltaTime;

      // The burn stops when the target is gone, time runs out, or an NPC, player or prop on it is
      // killed, dead or destroyed.
      if (endAt < 0f)
      {
        var dead = target == null
                   || Time.time > until
                   || (npc != null && npc.IsKilled)
                   || (player != null && player.IsDead)
                   || (prop != null && prop.isDestroyed);
        if (dead) Stop();
      }

      // The light falls by 4 per second, so its top value of 2.0 reaches zero within 0.5 s; the
      // object lasts 2.2 s past the stop.
      if (endAt >= 0f)
      {
        // Burn out: the flames stop spawning and the light goes down.
        if (glow != null) glow.intensity = Mathf.MoveTowards(glow.intensity, 0f, Time.deltaTime * 4f);
        if (t > endAt + 2.2f) Destroy(gameObject);
        return;
      }

      // Renderer bounds are rebuilt every 0.3 s instead of every frame.
      if (Time.time >= nextBounds)
      {
        nextBounds = Time.time + 0.3f;
        haveBounds = TargetBounds(out bounds);
      }

      // Centre falls back from the bounds to the target 1 unit up, then to the cast point.
      var center = haveBounds ? bounds.center : (target != null ? target.position + Vector3.up : fallback);
      var ext = haveBounds ? bounds.extents : new Vector3(0.4f, 0.8f, 0.4f);

      // 70 flames per second, at most 12 per frame: at 60 fps about 1.17 accrues, one flame is
      // emitted and 0.17 carries over; after a 0.5 s hitch the 35 owed give 12 now and the
      // remaining 23 carry to later frames.
      budget += 70f * Time.deltaTime;
      for (var i = 0; budget >= 1f && i++ < 12; budget -= 1f)
      {
        // Horizontal spread is 80% of the extents, and vertically the range runs from the bottom
        // to 60% of the way up, keeping flames low on the body.
        var p = center + new Vector3(
          UnityEngine.Random.Range(-ext.x, ext.x) * 0.8f,
          UnityEngine.Random.Range(-ext.y, ext.y * 0.6f),
          UnityEngine.Random.Range(-ext.z, ext.z) * 0.8f);
        Fx.Emit(flames, p,
          Vector3.up * UnityEngine.Random.Range(0.6f, 1.6f) + UnityEngine.Random.insideUnitSphere * 0.25f,
          UnityEngine.Random.Range(0.12f, 0.4f), UnityEngine.Random.Range(0.45f, 0.9f),
          UnityEngine.Random.value < 0.75f ? Fx.AmaterasuBlack : Fx.AmaterasuRed);
      }

      // About one frame in four adds smoke at the top of the bounds.
      if (UnityEngine.Random.value < 0.25f)
        Fx.Emit(smoke, center + Vector3.up * ext.y,
          Vector3.up * UnityEngine.Random.Range(0.4f, 1f) + UnityEngine.Random.insideUnitSphere * 0.2f,
          UnityEngine.Random.Range(0.4f, 0.8f), UnityEngine.Random.Range(1f, 1.6f), new Color(0.06f, 0.04f, 0.06f, 0.5f));

      if (glow != null)
      {
        glow.transform.position = center;
        // Flicker between 1.2 and 2.0 each frame.
        glow.intensity = 1.2f + UnityEngine.Random.Range(0f, 0.8f);
      }
    }

    /// <summary>
    /// Unions the bounds of enabled renderers on active objects under the target, leaving out
    /// particle, line and trail renderers and anything Fx.IsEffectOrCamera flags; returns false
    /// when none qualify.
    /// </summary>
    private bool TargetBounds(out Bounds b)
    {
      b = new Bounds();
      if (target == null) return false;
      var any = false;
      foreach (var r in target.GetComponentsInChildren<Renderer>(false))
      {
        if (r == null || !r.enabled || r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer) continue;
        if (Fx.IsEffectOrCamera(r.transform, target)) continue;
        if (!any)
        {
          b = r.bounds;
          any = true;
        }
        else
        {
          b.Encapsulate(r.bounds);
        }
      }
      // A union whose diagonal is over 12 units is replaced by a 1×2×1 box one unit above the
      // target.
      if (any && b.size.magnitude > 12f) b = new Bounds(target.position + Vector3.up, new Vector3(1f, 2f, 1f)); // don't sear the whole map
      return any;
    }

    private void OnDestroy()
    {
      // A newer instance may already hold this id, so only a matching entry is removed.
      if (Active.TryGetValue(id, out var cur) && cur == this) Active.Remove(id);
    }
  }

  // ---------------------------------------------------------------------------
  // Secre - rings of seals spinning around a captured target.
  // ---------------------------------------------------------------------------
  internal class SecreSealFx : MonoBehaviour
  {
    private readonly List<Transform> rings = new List<Transform>();
    private Transform target;
    private float until;
    private float t;
    private Material white;
    private Material ink;
    private ParticleSystem flakes;
    private bool broke;

    public void Init(Transform target, float seconds)
    {
      this.target = target;
      until = Time.time + seconds;
      white = Fx.Solid(Fx.SecreWhite, 1.5f, false);
      ink = Fx.Solid(Fx.SecreInk, 0.05f, false);

      // Three rings in different planes.
      float[] tilts = { 0f, 60f, -60f };
      // Three rings tilted by 0°, 60° and −60° about X, and turned by 0°, 40° and 80° about Y.
      for (var ri = 0; ri < 3; ri++)
      {
        var tilt = new GameObject("tilt").transform;
        tilt.SetParent(transform, false);
        tilt.localRotation = Quaternion.Euler(tilts[ri], ri * 40f, 0f);
        var ring = new GameObject("ring").transform;
        ring.SetParent(tilt, false);

        // Twelve marks every 30° at unit radius, alternating white-on-ink and ink-on-white, each
        // facing outward along its yaw.
        for (var i = 0; i < 12; i++)
        {
          var yaw = i / 12f * 360f;
          var pivot = new GameObject("mark").transform;
          pivot.SetParent(ring, false);
          pivot.localPosition = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
          pivot.localRotation = Quaternion.Euler(0f, yaw, 0f);

          Fx.Part(pivot, PrimitiveType.Cube, Vector3.zero, new Vector3(0.2f, 0.2f, 0.02f), Vector3.zero, i % 2 == 0 ? white : ink);
          Fx.Part(pivot, PrimitiveType.Cube, new Vector3(0f, 0f, -0.012f), new Vector3(0.12f, 0.03f, 0.01f), new Vector3(0f, 0f, 45f), i % 2 == 0 ? ink : white);
        }

        rings.Add(ring);
      }

      flakes = Fx.NewParticles(transform, "flakes", 120, 0.5f);
      // Round start or end tears the seal down; OnDestroy unsubscribes both handlers.
      RoundEvents.Started += Kill;
      RoundEvents.Ended += Kill;
    }

    private void Kill()
    {
      // Guards a handler still called on a component that Unity has already destroyed.
      if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
      t += Time.deltaTime;

      if (!broke)
      {
        // On breaking, 40 flakes burst out and the rings are hidden; until is reused as a 1 s
        // linger before the object is destroyed.
        if (target == null || Time.time > until)
        {
          broke = true;
          for (var i = 0; i < 40; i++)
            Fx.Emit(flakes, transform.position + UnityEngine.Random.insideUnitSphere * 0.8f,
              UnityEngine.Random.insideUnitSphere * 3f, UnityEngine.Random.Range(0.04f, 0.1f), 0.8f,
              UnityEngine.Random.value < 0.5f ? Fx.SecreWhite : Fx.SecreViolet);
          foreach (var r in rings) r.gameObject.SetActive(false);
          until = Time.time + 1f;
          return;
        }
      }

      if (broke)
      {
        if (Time.time > until) Destroy(gameObject);
        return;
      }

      var npc = target.GetComponent<NpcBehaviour>();
      // Follows the NPC's CenterPosition when the target has one, otherwise the target 1 unit up.
      transform.position = npc != null
        ? npc.CenterPosition
        : target.position + Vector3.up;

      // Rings shrink from 2.2× to 0.85× over the first 0.5 s; at t = 0.25 the scale is 1.525.
      var pulse = Mathf.Lerp(2.2f, 0.85f, Mathf.Clamp01(t / 0.5f));
      // Ring i spins at 60 + 25i degrees per second, alternating direction: 60, −85 and 110.
      for (var i = 0; i < rings.Count; i++)
      {
        rings[i].localScale = Vector3.one * pulse;
        rings[i].localRotation = Quaternion.Euler(
          0f,
          t * (60f + i * 25f) * (i % 2 == 0 ? 1f : -1f),
          0f);
      }

      // Flakes appear on a sphere matching the current ring scale.
      if (UnityEngine.Random.value < 0.2f) Fx.Emit(flakes, transform.position + UnityEngine.Random.onUnitSphere * pulse, Vector3.zero, 0.05f, 0.6f, Fx.SecreViolet);
    }

    private void OnDestroy()
    {
      RoundEvents.Started -= Kill;
      RoundEvents.Ended -= Kill;
      if (white != null) Destroy(white);
      if (ink != null) Destroy(ink);
    }
  }

  // ---------------------------------------------------------------------------
  // Secre - stitches wrapped around a player for a moment.
  // ---------------------------------------------------------------------------
  internal class SecreStitchFx : MonoBehaviour
  {
    private readonly List<LineRenderer> stitches = new List<LineRenderer>();
    private readonly List<Vector3> offsets = new List<Vector3>();
    private readonly List<float> yaws = new List<float>();
    private Pawn pawn;
    private float t;
    private ParticleSystem glow;

    public void Init(Pawn pawn)
    {
      this.pawn = pawn;
      for (var i = 0; i < 4; i++)
      {
        var st = Fx.NewLine(transform, "stitch");
        st.sharedMaterial = Fx.SoftLine;
        st.positionCount = 12;
        stitches.Add(st);
        // Each of the four stitches gets a random height on the body and a random facing.
        offsets.Add(new Vector3(0f, UnityEngine.Random.Range(0.6f, 1.6f), 0f)); // a point on the torso
        yaws.Add(UnityEngine.Random.Range(0f, 360f));
      }
      glow = Fx.NewParticles(transform, "glow", 80, -0.1f);
    }

    private void Update()
    {
      t += Time.deltaTime;
      // Fixed 1.6 s lifetime, cut short if the pawn goes away.
      if (pawn == null || t > 1.6f) { Destroy(gameObject); return; }

      var at = pawn.transform.position;
      var stitch = Mathf.Clamp01(t / 0.5f);
      // Stitches draw in over 0.5 s; fade stays at 1 until 1 s, then drops to 0 at 1.6 s.
      var fade = t < 1f ? 1f : 1f - (t - 1f) / 0.6f;

      for (var i = 0; i < stitches.Count; i++)
      {
        var st = stitches[i];
        var center = at + offsets[i];
        // At t = 0.1, stitch is 0.2 and 12 × 0.2 = 2.4 rounds up to 3 points; never fewer than 2.
        var points = Mathf.Max(2, Mathf.CeilToInt(12f * stitch));
        st.positionCount = points;
        for (var p = 0; p < points; p++)
        {
          // A little zigzag arc around the body, because that's how a stitch reads.
          var a = p / 11f;
          var ang = (yaws[i] + (a - 0.5f) * 100f) * Mathf.Deg2Rad;
          var drop = (p % 2 == 0 ? 1f : -1f) * 0.06f;
          st.SetPosition(p, center + new Vector3(Mathf.Sin(ang) * 0.36f, drop, Mathf.Cos(ang) * 0.36f));
        }
        Fx.SetLine(st, Fx.SecreWhite, fade, 0.03f);
      }

      // Sparkle chance falls with fade, from 60% per frame to none.
      if (UnityEngine.Random.value < 0.6f * fade)
        Fx.Emit(glow, at + Vector3.up * UnityEngine.Random.Range(0.3f, 1.7f) + UnityEngine.Random.insideUnitSphere * 0.3f, Vector3.up * 0.4f, 0.06f, 0.8f, Fx.SecreViolet);
    }
  }

  // ---------------------------------------------------------------------------
  // Secre - mana flowing from one player to another along an arc.
  // ---------------------------------------------------------------------------
  internal class SecreManaStreamFx : MonoBehaviour
  {
    private Pawn from;
    private Pawn to;
    private Vector3 fromAt;
    private float t;
    private LineRenderer arc;
    private ParticleSystem motes;

    public void Init(Pawn from, Pawn to)
    {
      this.from = from;
      this.to = to;
      // The start position is saved so the arc can keep its origin if the source pawn is destroyed
      // later.
      fromAt = from != null ? from.transform.position : to.transform.position;

      arc = Fx.NewLine(transform, "arc");
      arc.sharedMaterial = Fx.SoftLine;
      arc.positionCount = 24;
      motes = Fx.NewParticles(transform, "motes", 160, 0f);
    }

    private Vector3 P(float k, Vector3 a, Vector3 b)
    {
      // A straight line raised by a sine hump that peaks at k = 0.5: pawns 8 units apart give a 2
      // unit peak, and from 16 units apart on the peak is capped at 4.
      return Vector3.Lerp(a, b, k) + Vector3.up * Mathf.Sin(k * Mathf.PI) * Mathf.Min(4f, Vector3.Distance(a, b) * 0.25f);
    }

    private void Update()
    {
      t += Time.deltaTime;
      // Fixed 1.8 s lifetime, cut short if the receiving pawn goes away.
      if (to == null || t > 1.8f) { Destroy(gameObject); return; }

      var a = (from != null ? from.transform.position : fromAt) + Vector3.up * 1.2f;
      var b = to.transform.position + Vector3.up * 1.1f;
      // Drawing takes 0.6 s; the fade runs from 1.2 s to 1.8 s.
      var p = Mathf.Clamp01(t / 0.6f);
      var fade = t < 1.2f ? 1f : 1f - (t - 1.2f) / 0.6f;

      // Samples run from 0 to p, so the drawn part grows out from the source with its final shape
      // rather than being squashed along the whole span.
      for (var i = 0; i < 24; i++) arc.SetPosition(i, P(i / 23f * p, a, b));
      Fx.SetLine(arc, Fx.SecreViolet, 0.6f * fade, 0.12f);

      // Motes scattered along the part of the arc drawn so far.
      if (UnityEngine.Random.value < 0.9f)
      {
        // Motes land only on the part drawn so far, at a random fraction of it.
        var along = UnityEngine.Random.value * p;
        Fx.Emit(motes, P(along, a, b) + UnityEngine.Random.insideUnitSphere * 0.1f,
          UnityEngine.Random.insideUnitSphere * 0.3f, UnityEngine.Random.Range(0.04f, 0.08f), 0.5f,
          UnityEngine.Random.value < 0.5f ? Fx.SecreViolet : Fx.SecreWhite);
      }
      // Once the arc reaches the target, motes also appear around the arrival point.
      if (p >= 1f && UnityEngine.Random.value < 0.5f) // the ones that get there break up on arrival
        Fx.Emit(motes, b + UnityEngine.Random.onUnitSphere * 0.5f, -UnityEngine.Random.onUnitSphere * 0.8f, 0.06f, 0.4f, Fx.SecreWhite);
    }
  }
}
