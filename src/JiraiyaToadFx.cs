using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
  // Jiraiya's Giant Toad - a stone toad dropped from the sky in a huge burst of
  // chakra. It sits, turns toward nearby enemies, and leaps on an arc when asked.
  internal class JiraiyaToadFx : MonoBehaviour
  {
    // Registry of live toads. Start a second one while one is still up and the old
    // one is told to leave.
    static readonly Dictionary<Spell, JiraiyaToadFx> Active =
      new Dictionary<Spell, JiraiyaToadFx>();

    /// <summary>
    /// Entry point for a new toad. Any toad already registered for the same spell is sent off
    /// first, so each spell has at most one entry.
    /// </summary>
    public static void Arrive(Spell spell, Transform caster, Vector3 spot, float yaw,
                              float drop, float duration, float size,
                              FMODUnity.EventReference impact, FMODUnity.EventReference hop)
    {
      // The null check also catches a toad whose GameObject Unity has already destroyed but which
      // is still in the dictionary.
      if (Active.TryGetValue(spell, out var old) && old != null)
        old.Leave(old.pos);

      var fx = new GameObject("MOD_GiantToadFx").AddComponent<JiraiyaToadFx>();
      fx.Init(spell, caster, spot, yaw, drop, duration, size, impact, hop);
      // Registered after Init, so the old toad's Leave has already dropped its entry before this
      // one replaces it.
      Active[spell] = fx;
    }

    /// <summary>
    /// A null spell or an unknown or destroyed toad is ignored rather than raising an error.
    /// </summary>
    public static void Leap(Spell spell, Vector3 from, Vector3 to, float time, bool attack)
    {
      if (spell == null || !Active.TryGetValue(spell, out var fx) || fx == null) return;
      fx.StartLeap(from, to, time, attack);
    }

    public static void Leave(Spell spell, Vector3 at)
    {
      if (spell == null || !Active.TryGetValue(spell, out var fx) || fx == null) return;
      fx.Leave(at);
    }

    // ---------------------------------------------------------------------
    // Look: squat grey stone toad, huge throat sack
    // ---------------------------------------------------------------------

    float Height = 3.1f;                  // model height
    /// <summary>
    /// Also the wind-up time in seconds before a leap lifts off, and the shake strength on a quiet
    /// landing.
    /// </summary>
    const float Crouch = 0.15f;           // feet sink this far into the ground

    Spell spell;
    Transform caster;
    Transform root, body, throat;
    readonly List<Transform> irises = new List<Transform>();
    readonly List<Vector3> irisScales = new List<Vector3>();
    readonly List<Material> mats = new List<Material>();
    Vector3 bodyScale, throatScale;
    float size = 1f, fit = 1f;
    ParticleSystem dust;
    FMODUnity.EventReference impact, hop;

    Mode mode;
    float modeT, t;
    float until, nextFit;
    float yaw, targetYaw;
    Vector3 pos;                          // where it sits
    Vector3 from, to;                     // current leap
    float leapTime, arc;
    bool attack;
    float dropTime, dropHeight;
    float squash = 1f, squashV;
    float blinkT = -1f, nextBlink, nextLook;

    GameCreatureRig rig;
    AnimationClip idleClip, jumpClip;

    enum Mode { Dropping, Sitting, Leaping, Leaving }

    Material Mat(Color c, float glow)
    {
      var m = Fx.Solid(c, glow, false);
      mats.Add(m);
      return m;
    }

    void Init(Spell spell, Transform caster, Vector3 spot, float yaw, float drop,
              float duration, float size, FMODUnity.EventReference impact, FMODUnity.EventReference hop)
    {
      this.spell = spell; this.caster = caster;
      // Size is held to 0.3..3 so that the drop, arc and headroom maths stay in a workable range.
      this.size = Mathf.Clamp(size, 0.3f, 3.0f);
      this.yaw = yaw; targetYaw = yaw;
      this.impact = impact; this.hop = hop;
      pos = spot;
      // Floors the drop at 0.1 s, so the k = modeT / dropTime step never divides by zero.
      dropTime = Mathf.Max(0.1f, drop);
      // Lifetime covers the drop and the duration plus 8 s of slack. It uses the raw drop, not the
      // floored dropTime.
      until = Time.time + drop + duration + 8f;
      mode = Mode.Dropping;

      Build();
      // Fit has to be measured before the drop height, because both scale the model by size * fit.
      UpdateFit(true);

      float f = this.size * fit;
      float headroom = Combat.HeadroomAbove(spot + Vector3.up * 0.3f, caster, 12f);
      // The drop starts below the ceiling. For example, with 12 m of headroom, Height 3.1 and f =
      // 1, the result is 12 - 3.1 - 0.2 = 8.7, which is clamped to 4.5.
      dropHeight = Mathf.Clamp(headroom - Height * f - 0.2f, 0.4f, 4.5f);
      root.position = pos + Vector3.up * dropHeight;
      root.rotation = Quaternion.Euler(0, yaw, 0);
      root.localScale = Vector3.one * f;

      // The poof is centred on the toad's middle at its starting height.
      Fx.JiraiyaBigPoof(pos + Vector3.up * (dropHeight + Height * f * 0.5f), f);
      nextBlink = Time.time + UnityEngine.Random.Range(2f, 4f);
    }

    bool BuildGameFrog()
    {
      // Real game frog. Idle pose is its resting clip so it squats legs under it;
      // leaping uses the jump clip if the rig has one.
      var kind = GameCreatures.Get("frog");
      if (kind == null) return false;
      root = new GameObject("toad").transform;
      root.SetParent(transform, false);
      body = new GameObject("body").transform;
      body.SetParent(root, false);
      // When the spawned rig is null, the half-built root is destroyed so that the fallback stone
      // model does not sit beside an empty hierarchy.
      rig = kind.Spawn(body, 3.4f, false);
      if (rig == null)
      {
        Destroy(root.gameObject);
        return false;
      }
      // The rig height replaces the default, and fit and arc are worked out from it.
      Height = Mathf.Clamp(rig.Height, 1.2f, 4.5f);
      idleClip = kind.Resting();
      // The strings passed here are names the jump clip lookup is told to avoid.
      jumpClip = kind.Find(GameCreatures.Jump, new[] { "death", "die", "hit" });
      rig.Play(idleClip, 0f, 1f, true);
      bodyScale = body.localScale;
      // Dust is built only when a line material exists, so dust may be null later on.
      if (Fx.LineMaterial != null)
      {
        dust = Fx.NewParticles(transform, "dust", 400, -0.02f);
        var sol = dust.sizeOverLifetime;
        sol.enabled = true;
        sol.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0, 0.6f, 1, 1.5f));
      }
      return true;
    }

    void Build()
    {
      // The hand-built stone toad below is used only when the game frog is not available.
      if (BuildGameFrog()) return;
      var stone = Mat(new Color(0.42f, 0.4f, 0.2f, 1f), 0.06f);
      var stoneShade = Mat(new Color(0.25f, 0.23f, 0.11f, 1f), 0.03f);
      var belly = Mat(new Color(0.86f, 0.8f, 0.6f, 1f), 0.08f);
      var warts = Mat(new Color(0.33f, 0.3f, 0.14f, 1f), 0.04f);
      var pupil = Mat(new Color(0.96f, 0.76f, 0.2f, 1f), 0.35f);
      var blackMat = Mat(new Color(0.02f, 0.02f, 0.02f, 1f), 0f);
      var mouthMat = Mat(new Color(0.12f, 0.07f, 0.05f, 1f), 0f);
      var throatMat = Mat(new Color(0.8f, 0.74f, 0.55f, 1f), 0.08f);

      root = new GameObject("toad").transform;
      root.SetParent(transform, false);
      body = new GameObject("body").transform;
      body.SetParent(root, false);
      var b = body;

      // ---- body: a big flattened stone mass pressed onto the ground
      Fx.Part(b, PrimitiveType.Sphere, new Vector3(0, 1.25f, -0.1f), new Vector3(2.9f, 2.1f, 3.0f), Vector3.zero, stone);
      // belly plate - a paler disc smoothed onto the underside
      Fx.Part(b, PrimitiveType.Sphere, new Vector3(0, 0.95f, 0.35f), new Vector3(2.4f, 1.5f, 2.3f), Vector3.zero, belly);
      // head - a smaller stone ball set forward on the mass
      Fx.Part(b, PrimitiveType.Sphere, new Vector3(0, 1.95f, 0.95f), new Vector3(2.5f, 1.35f, 1.9f), Vector3.zero, stone);

      // thick bony ridges swept back from the eyes and over the rump
      for (int s = -1; s <= 1; s += 2)
        Fx.Part(b, PrimitiveType.Sphere, new Vector3(s * 1.0f, 2.3f, 0.4f), new Vector3(0.7f, 0.42f, 0.95f), new Vector3(0, s * 15f, 0), stoneShade);
      // Each spine gets a random angle a around the back. Sin(a) places it sideways and tilts it
      // outward by -50° per unit.
      for (int i = 0; i < 9; i++)
      {
        float a = UnityEngine.Random.Range(-1.2f, 1.2f), z = UnityEngine.Random.Range(-1.3f, 0.4f);
        // sticking up and bunched up behind the head, so the giant chakra toad has a spiny crown
        var pos = new Vector3(Mathf.Sin(a) * 1.25f, 1.25f + Mathf.Cos(a) * 0.95f, z);
        Fx.Part(b, PrimitiveType.Sphere, pos, new Vector3(UnityEngine.Random.Range(0.4f, 0.8f), 0.1f, UnityEngine.Random.Range(0.35f, 0.7f)),
                new Vector3(Mathf.Sin(a) * -50f, UnityEngine.Random.Range(0f, 180f), 0), stoneShade);
      }

      // warts: small rounded bumps everywhere, so it reads as stone, not a stone sphere
      for (int i = 0; i < 34; i++)
      {
        float a = UnityEngine.Random.Range(-1.35f, 1.35f), z = UnityEngine.Random.Range(-1.4f, 1.1f);
        // Warts forward of z = 0.5 sit on the head sphere. Those behind sit on the body sphere, so
        // their height and radius differ.
        float ry = z > 0.5f ? 0.68f : 1.03f;           // flatter up over the head
        var pos = new Vector3(Mathf.Sin(a) * 1.4f, (z > 0.5f ? 1.95f : 1.25f) + Mathf.Cos(a) * ry, z);
        Fx.Part(b, PrimitiveType.Sphere, pos, Vector3.one * UnityEngine.Random.Range(0.1f, 0.22f), Vector3.zero, warts);
      }

      // ---- eyes: big, standing proud of the head, sunk a little into their own sockets
      const float EyeL = 0.44f, EyeW = 0.42f, EyeT = 0.16f;
      for (int s = -1; s <= 1; s += 2)
      {
        Fx.Part(b, PrimitiveType.Sphere, new Vector3(s * 0.72f, 2.5f, 1.2f), Vector3.one * 0.66f, Vector3.zero, stone);
        var e = new GameObject("eye").transform; e.SetParent(b, false);
        e.localPosition = new Vector3(s * 0.82f, 2.56f, 1.42f);
        e.localRotation = Quaternion.Euler(-8f, s * 28f, 0f);
        Fx.Part(e, PrimitiveType.Sphere, Vector3.zero, new Vector3(EyeL, EyeW, EyeT), Vector3.zero, pupil);
        // one horizontal pupil slit across the eye, like a frog's
        Fx.Part(e, PrimitiveType.Cube, new Vector3(0, 0, 0.06f), new Vector3(0.32f, 0.09f, 0.05f), Vector3.zero, blackMat);
        // The eye transform itself gets scaled on Y when the toad blinks.
        irises.Add(e); irisScales.Add(Vector3.one);
      }

      // ---- mouth: a wide line on the snout and a much darker throat opening within it
      Fx.Part(b, PrimitiveType.Cube, new Vector3(0, 1.62f, 1.86f), new Vector3(1.2f, 0.05f, 0.08f), Vector3.zero, mouthMat);
      for (int s = -1; s <= 1; s += 2)
      {
        Fx.Part(b, PrimitiveType.Cube, new Vector3(s * 0.88f, 1.7f, 1.6f), new Vector3(0.72f, 0.05f, 0.08f), new Vector3(0, s * -38f, 0), mouthMat);
        // nostrils just above and back from the snout
        Fx.Part(b, PrimitiveType.Sphere, new Vector3(s * 0.22f, 2.06f, 1.86f), Vector3.one * 0.08f, Vector3.zero, blackMat);
      }

      // ---- throat: the colossal sack under the head. It swells and deflates
      // in LateUpdate.
      throat = Fx.Part(b, PrimitiveType.Sphere, new Vector3(0, 1.22f, 1.55f), new Vector3(1.1f, 0.75f, 0.6f), Vector3.zero, throatMat).transform;
      // The rest scale is stored so the croak can scale from it every frame without drift.
      throatScale = throat.localScale;

      // ---- forelegs: short and tucked under the front, swept back and down
      for (int s = -1; s <= 1; s += 2)
      {
        var shoulder = new Vector3(s * 1.05f, 1.2f, 0.9f);
        var elbow = new Vector3(s * 1.38f, 0.7f, 1.12f);
        var palm = new Vector3(s * 1.25f, 0.16f, 1.45f);
        Fx.Bone(b, shoulder, elbow, 0.42f, stone);
        Fx.Bone(b, elbow, palm, 0.33f, stone);
        Fx.Part(b, PrimitiveType.Sphere, palm + new Vector3(0, -0.08f, Crouch), new Vector3(0.62f, 0.12f, 0.55f), Vector3.zero, stone);
        // three toes pointing forward, like a frog's
        for (int t = -1; t <= 1; t++)
          Fx.Part(b, PrimitiveType.Cube, palm + new Vector3(t * 0.2f + s * 0.05f, -0.1f, 0.42f), new Vector3(0.09f, 0.06f, 0.32f), new Vector3(0, t * 22f, 0), stone);
      }

      // ---- hind legs: the whole point. Thigh goes out and back so the shin can fold
      // flat to the ground beside the rump, and the foot runs along it.
      for (int s = -1; s <= 1; s += 2)
      {
        Fx.Part(b, PrimitiveType.Sphere, new Vector3(s * 1.2f, 0.85f, -0.85f), new Vector3(1.1f, 1.0f, 1.5f), new Vector3(0, s * 10f, 0), stone);
        var knee = new Vector3(s * 1.58f, 0.62f, -0.2f);
        var heel = new Vector3(s * 1.42f, Crouch, -1.2f);
        Fx.Bone(b, knee, heel, 0.36f, stone);
        // the long flat foot doing the actual work on landing
        Fx.Part(b, PrimitiveType.Sphere, new Vector3(s * 1.48f, 0.08f, -0.6f), new Vector3(0.78f, 0.12f, 1.05f), Vector3.zero, stone);
        for (int t = -1; t <= 1; t++)
          Fx.Part(b, PrimitiveType.Cube, new Vector3(s * 1.48f + t * 0.25f, 0.07f, -0.05f), new Vector3(0.1f, 0.07f, 0.42f), new Vector3(0, t * 18f, 0), stone);
      }

      // The rest scale is stored so breathing multiplies from it rather than compounding.
      bodyScale = body.localScale;

      // Smoke on landing. CPU particles so it does not need a particle shader.
      if (Fx.LineMaterial == null) return;
      dust = Fx.NewParticles(transform, "dust", 400, -0.02f);
      var sol = dust.sizeOverLifetime;
      sol.enabled = true;
      sol.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0, 0.6f, 1, 1.5f));
    }

    // ---------------------------------------------------------------------
    // Placement
    // ---------------------------------------------------------------------

    void UpdateFit(bool now)
    {
      // Outside a forced update, headroom is sampled at most every 0.2 s.
      if (!now && Time.time < nextFit) return;
      nextFit = Time.time + 0.2f;
      float height = Combat.HeadroomAbove(pos + Vector3.up * 0.3f, caster, Height * size + 1.5f) + 0.3f;
      // Fit is the share of full height that fits under the ceiling. For example, with 2.0 m of
      // headroom, Crouch 0.15 and Height * size = 3.1, fit is (2.0 - 0.15) / 3.1 ≈ 0.6. Later
      // samples ease halfway toward the new value so the toad does not pop in size.
      fit = now ? Mathf.Clamp((height - Crouch) / (Height * size), 0.3f, 1f)
                : Mathf.Lerp(fit, Mathf.Clamp((height - Crouch) / (Height * size), 0.3f, 1f), 0.5f);
    }

    // A leap starts from where the toad sits unless the sent start is far off,
    // or from where it is in the air if it is already leaping.
    void StartLeap(Vector3 sentFrom, Vector3 sentTo, float time, bool attack)
    {
      if (mode == Mode.Leaving) return;
      var from = mode == Mode.Sitting ? pos : sentFrom;
      // A sent start more than 3 m away (9 is 3 squared) from the seated spot wins over the seat.
      if ((from - sentFrom).sqrMagnitude > 9f) from = sentFrom;
      if (mode == Mode.Leaping) from = root.position;   // close a gap quickly and smoothly
      this.from = from; to = sentTo;
      // Leaps are held to at least 0.3 s, which stays longer than the 0.15 s crouch.
      leapTime = Mathf.Max(0.3f, time);
      this.attack = attack;

      var d = to - from; d.y = 0;
      // Yaw stays unchanged for a jump that is almost straight up, where Atan2 of a near-zero
      // vector would not give a usable heading.
      if (d.sqrMagnitude > 0.01f) targetYaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
      float f = size * fit;
      float high = Combat.HeadroomAbove(Vector3.Lerp(from, to, 0.5f) + Vector3.up * 0.5f, caster, 12f) + 0.5f;
      arc = Mathf.Clamp(1.2f + d.magnitude * 0.18f, 1.0f, 4.5f);
      // The arc grows by 0.18 m per metre of distance within 1..4.5. It is then cut so the top of
      // the toad stays under the ceiling at the midpoint, but never below 0.25.
      arc = Mathf.Min(arc, Mathf.Max(0.25f, high - Height * f - 0.2f));

      mode = Mode.Leaping; modeT = 0f;
      if (rig != null && jumpClip != null)
        rig.Play(jumpClip, 0.08f, jumpClip.length / Mathf.Max(0.3f, leapTime), true);
    }

    void Leave(Vector3 at)
    {
      // Repeat calls are ignored, so only one poof appears and the fade does not restart.
      if (mode == Mode.Leaving) return;
      // The entry is removed only if it still points at this toad, so a newer toad's entry is left
      // alone.
      if (spell != null && Active.TryGetValue(spell, out var cur) && cur == this) Active.Remove(spell);
      mode = Mode.Leaving; modeT = 0f;
      float f = size * fit;
      Fx.JiraiyaBigPoof((root != null ? root.position : at) + Vector3.up * Height * f * 0.45f, f * 1.3f);
    }

    void Landed(bool big)
    {
      if (rig != null) rig.Play(idleClip, 0.2f, 1f, false);
      float f = size * fit;
      // The squash value is kicked down here and the spring in LateUpdate rebounds it.
      squash = 0.72f; squashV = 0f;
      for (int i = 0; i < 70; i++)
      {
        float a = UnityEngine.Random.value * Mathf.PI * 2f;
        var dir = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
        Fx.Emit(dust, pos + dir * 1.4f * f + Vector3.up * Crouch, dir * UnityEngine.Random.Range(3f, 7f) * f + Vector3.up * UnityEngine.Random.Range(0.2f, 1.2f),
                UnityEngine.Random.Range(0.6f, 1.4f) * f, UnityEngine.Random.Range(0.6f, 1.2f), new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.5f));
      }
      if (big || attack)
      {
        Fx.PlaySound(impact, pos);
        Fx.Shake(pos, 16f, big ? 0.6f : 0.4f);
        // A Smack happens only on an attack landing that is not the first drop.
        if (attack && !big) Fx.Smack(pos + Vector3.up * 0.5f, default);
      }
      else
      {
        Fx.PlayQuiet(hop, pos, 0.55f);
        Fx.Shake(pos, 10f, Crouch);
      }
    }

    // ---------------------------------------------------------------------
    // Movement. Everything below is smoothed against the frame time.
    // ---------------------------------------------------------------------

    void LateUpdate()
    {
      float dt = Time.deltaTime;
      t += dt; modeT += dt;
      // The lifetime timeout sends the toad away even if no Leave ever arrives.
      if (mode != Mode.Leaving && Time.time > until) Leave(pos);
      UpdateFit(false);
      float f = size * fit;

      switch (mode)
      {
        case Mode.Dropping:
          // Fell from the top of the chakra burst: ease-in down onto the ground.
          float k = Mathf.Clamp01(modeT / dropTime);
          // The drop uses ease-in (1 - k²), so the toad speeds up until it hits the ground.
          root.position = pos + Vector3.up * dropHeight * (1f - k * k);
          if (k >= 1f) { mode = Mode.Sitting; modeT = 0f; root.position = pos; Landed(true); }
          break;
        case Mode.Sitting:
          root.position = pos;
          if (Time.time >= nextLook)
          {
            nextLook = Time.time + 0.6f;
            var e = Combat.NearestEnemy(pos + Vector3.up, 12f, false, null);
            if (e != null)
            {
              var d = DomainHelpers.Flat(e.transform.position - pos);
              targetYaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            }
          }
          break;
        case Mode.Leaping:
          if (modeT < Crouch)
          {
            // wind up: crouch and gather before it lifts off
            squash = Mathf.Lerp(squash, 0.82f, 1f - Mathf.Exp(-dt * 30f)); squashV = 0f;
            root.position = from;
          }
          else
          {
            float k2 = Mathf.Clamp01((modeT - Crouch) / Mathf.Max(0.05f, leapTime - Crouch));
            // The parabola 4k(1-k) peaks at 1 when k = 0.5, so the peak height equals arc.
            root.position = Vector3.Lerp(from, to, k2) + Vector3.up * arc * 4f * k2 * (1f - k2);
            // Stretch in the air, squash as it comes down, driven by the flight progress.
            squash = Mathf.Lerp(1.12f, 0.95f, k2); squashV = 0f;
            // The seat only moves to the target once the toad lands.
            if (k2 >= 1f) { pos = to; mode = Mode.Sitting; modeT = 0f; root.position = pos; Landed(false); }
          }
          break;
        case Mode.Leaving:
          float q = Mathf.Clamp01(modeT / 0.3f);
          root.localScale = Vector3.one * f * Mathf.Max(0.01f, 1f - q);
          if (modeT > 0.6f) Destroy(gameObject);
          // Returns early, so the spring, yaw and blink code cannot overwrite the shrinking scale.
          return;
      }

      // Turn toward the target and spring back to round - never a twitch
      yaw = Mathf.MoveTowardsAngle(yaw, targetYaw, 240f * dt);
      root.rotation = Quaternion.Euler(0, yaw, 0);

      // Stiff spring carried through sub-steps so it stays on steady animation timing
      float left = Mathf.Min(dt, 0.25f);
      while (left > 0.00001f)
      {
        float dtStep = Mathf.Min(left, 1f / 60f);
        float a = (1f - squash) * 160f - squashV * 18f;
        squashV += a * dtStep; squash += squashV * dtStep;
        left -= dtStep;
      }
      // If the spring ever blows up, it is reset to rest so the scale never becomes NaN.
      if (float.IsNaN(squash) || float.IsNaN(squashV) || float.IsInfinity(squash))
      {
        squash = 1f; squashV = 0f;
      }
      squash = Mathf.Clamp(squash, 0.5f, 1.5f);
      // Volume is kept roughly constant: a squash of 0.8 widens the toad by 1.1.
      float wide = 1f + (1f - squash) * 0.5f;
      root.localScale = new Vector3(f * wide, f * squash, f * wide);

      // Breathing - lift and settle
      body.localScale = new Vector3(
        bodyScale.x,
        bodyScale.y * (1f + 0.015f * Mathf.Sin(t * 2f)),
        bodyScale.z);

      // The croak: the vocal sac swells and deflates on a steady rhythm.
      float sac = Mathf.Max(0f, Mathf.Sin(t * 3.2f));
      if (throat != null) throat.localScale = throatScale * (1f + 0.32f * sac * sac);

      // Eyes blink
      if (blinkT < 0f && Time.time >= nextBlink)
      {
        blinkT = 0f;
        nextBlink = Time.time + UnityEngine.Random.Range(2.5f, 5f);
      }
      float open = 1f;
      if (blinkT >= 0f)
      {
        blinkT += dt;
        // The blink is a V shape: open goes from 1 to 0 at 0.08 s and back to 1 at 0.16 s. It is
        // clamped to 0.08 so the eye never flattens fully.
        open = Mathf.Abs(blinkT - 0.08f) / 0.08f;
        if (blinkT > 0.16f) blinkT = -1f;
      }
      foreach (var iris in irises)
        if (iris != null) iris.localScale = new Vector3(1f, Mathf.Clamp(open, 0.08f, 1f), 1f);
    }

    void OnDestroy()
    {
      if (spell != null && Active.TryGetValue(spell, out var cur) && cur == this) Active.Remove(spell);
      // The materials were created by this instance through Mat, so they are destroyed here with
      // it.
      foreach (var m in mats) if (m != null) Destroy(m);
    }
  }
}
