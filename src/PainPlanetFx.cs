using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
  // A giant stone head pushes up out of the ground with its mouth glowing, then sinks back into the hole.
  internal class PainSamsaraHeadFx : MonoBehaviour
  {
    private Vector3 spot;
    private float size, rise, life;
    private float t;
    private Transform head, mouth;
    private Material mouthMat;
    private Light mouthLight;
    private ParticleSystem dust, motes;
    private LineRenderer crack;
    private readonly List<Material> mats = new List<Material>();
    private float nextDust;

    private Material Stone(Color c)
    {
      Material m = Fx.Solid(c, 0f, false);
      mats.Add(m);
      return m;
    }

    public void Init(Vector3 spot, float yaw, float size, float rise, float life)
    {
      this.spot = spot;
      this.size = Mathf.Clamp(size, 1f, 5f);
      this.rise = Mathf.Max(0.2f, rise);
      // life is kept at least one second past the rise, so the head always stays fully up for a
      // moment before sinking; with rise 0.5 and life 0.8, life becomes 1.5.
      this.life = Mathf.Max(this.rise + 1f, life);

      head = new GameObject("head").transform;
      head.SetParent(transform, false);
      head.position = spot - Vector3.up * this.size * 1.05f;
      head.rotation = Quaternion.Euler(0f, yaw, 0f);
      head.localScale = Vector3.one * this.size;

      Material rockM = Stone(new Color(0.58f, 0.56f, 0.52f, 1f));
      Material faceM = Stone(new Color(0.66f, 0.64f, 0.6f, 1f));
      Material dark = Stone(new Color(0.3f, 0.29f, 0.28f, 1f));
      Material grassM = Stone(new Color(0.3f, 0.45f, 0.21f, 1f));
      Material grassT = Stone(new Color(0.39f, 0.52f, 0.24f, 1f));
      // Built in local space (+z is the face) so the head's rotation carries all of it.
      Fx.Part(head, PrimitiveType.Cylinder, new Vector3(0f, 0.04f, 0f), new Vector3(0.95f, 0.05f, 0.9f), Vector3.zero, dark); // neck
      for (int i = 0; i < 9; i++)
      {
        float a = i / 9f * Mathf.PI * 2f + 0.3f;
        Fx.Part(head, PrimitiveType.Capsule, new Vector3(Mathf.Cos(a) * 0.48f, 0.06f, Mathf.Sin(a) * 0.45f),
                new Vector3(0.16f, 0.1f + 0.06f * (i % 3), 0.14f), new Vector3(Random.Range(-15f, 15f), a * Mathf.Rad2Deg, Random.Range(-15f, 15f)), i % 2 == 0 ? rockM : dark);
      }
      // Face: a wide slab, cheekbones, a deep mouth.
      Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, 0.58f, -0.02f), new Vector3(0.8f, 0.92f, 0.82f), Vector3.zero, rockM); // skull
      Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, 0.27f, 0.1f), new Vector3(0.6f, 0.42f, 0.6f), Vector3.zero, rockM); // jaw mass
      for (int side = -1; side <= 1; side += 2)
      {
        Fx.Part(head, PrimitiveType.Sphere, new Vector3(side * 0.22f, 0.43f, 0.28f), new Vector3(0.27f, 0.23f, 0.22f), Vector3.zero, faceM); // cheekbone
        Fx.Part(head, PrimitiveType.Sphere, new Vector3(side * 0.41f, 0.52f, 0f), new Vector3(0.09f, 0.24f, 0.16f), new Vector3(0f, side * 12f, 0f), rockM); // ear boulder
        Fx.Part(head, PrimitiveType.Sphere, new Vector3(side * 0.16f, 0.6f, 0.355f), new Vector3(0.21f, 0.085f, 0.1f), new Vector3(0f, 0f, side * -6f), faceM); // brow
        Fx.Part(head, PrimitiveType.Cube, new Vector3(side * 0.16f, 0.585f, 0.4f), new Vector3(0.17f, 0.018f, 0.03f), new Vector3(0f, 0f, side * -9f), dark); // eye crack
      }
      Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, 0.665f, 0.36f), new Vector3(0.6f, 0.07f, 0.12f), new Vector3(-8f, 0f, 0f), rockM); // brow ridge
      Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, 0.5f, 0.415f), new Vector3(0.11f, 0.19f, 0.12f), new Vector3(-14f, 0f, 0f), faceM); // nose
      Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, 0.392f, 0.405f), new Vector3(0.25f, 0.038f, 0.07f), Vector3.zero, rockM); // upper lip
      Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, 0.328f, 0.4f), new Vector3(0.22f, 0.04f, 0.075f), Vector3.zero, rockM); // lower lip
      mouthMat = Fx.Tinted(new Color(Fx.PainSoul.r, Fx.PainSoul.g, Fx.PainSoul.b, 0f));
      mats.Add(mouthMat);
      Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, 0.36f, 0.405f), new Vector3(0.2f, 0.028f, 0.05f), Vector3.zero, dark); // gap
      mouth = Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, 0.36f, 0.42f), new Vector3(0.2f, 0.035f, 0.04f), Vector3.zero, mouthMat).transform;
      Fx.Part(head, PrimitiveType.Cube, new Vector3(0.12f, 0.8f, 0.31f), new Vector3(0.02f, 0.2f, 0.02f), new Vector3(-30f, 0f, 22f), dark); // scar
      Fx.Part(head, PrimitiveType.Cube, new Vector3(0.06f, 0.73f, 0.345f), new Vector3(0.015f, 0.1f, 0.02f), new Vector3(-20f, 0f, -35f), dark);
      Fx.Part(head, PrimitiveType.Cube, new Vector3(-0.29f, 0.36f, 0.27f), new Vector3(0.015f, 0.16f, 0.02f), new Vector3(0f, 25f, 12f), dark); // cheek scar
      Fx.Part(head, PrimitiveType.Sphere, new Vector3(-0.44f, 0.6f, 0.03f), new Vector3(0.07f, 0.08f, 0.09f), Vector3.zero, dark); // dead ear
      // Grass on the crown and around the base.
      Fx.Part(head, PrimitiveType.Sphere, new Vector3(0.05f, 0.98f, -0.06f), new Vector3(0.56f, 0.13f, 0.5f), new Vector3(4f, 10f, -3f), grassM);
      Fx.Part(head, PrimitiveType.Sphere, new Vector3(-0.22f, 0.9f, -0.2f), new Vector3(0.3f, 0.1f, 0.3f), new Vector3(-10f, 0f, 14f), grassT);
      Fx.Part(head, PrimitiveType.Sphere, new Vector3(0.26f, 0.84f, -0.24f), new Vector3(0.24f, 0.09f, 0.22f), new Vector3(12f, 30f, -18f), grassT);
      Fx.Part(head, PrimitiveType.Sphere, new Vector3(0.35f, 0.12f, -0.2f), new Vector3(0.3f, 0.08f, 0.26f), Vector3.zero, grassM);
      Fx.Part(head, PrimitiveType.Sphere, new Vector3(-0.4f, 0.1f, 0.1f), new Vector3(0.22f, 0.07f, 0.2f), Vector3.zero, grassT);
      mouthLight = Fx.AddLight(mouth.gameObject, Fx.PainSoul, 6f);

      dust = Fx.NewParticles(transform, "dust", 500, 0.1f);
      motes = Fx.NewParticles(transform, "motes", 300, -0.05f);
      crack = Fx.NewLine(transform, "crack");
      crack.sharedMaterial = Fx.SoftLine;
      crack.loop = true;
      crack.positionCount = 48;
    }

    private void Update()
    {
      float dt = Time.deltaTime;
      t += dt;
      // The sink takes 1.2 s after life; the extra 0.2 s lets the last dust settle before the
      // object and its materials go.
      if (t >= life + 1.4f) { Destroy(gameObject); return; }

      float y;
      if (t < rise)
      {
        // The ground splits and the head pushes up through it: eased and shuddering while the mouth charges.
        float k = t / rise;
        // Ease-out cubic: at k = 0.5, 1 - 0.5^3 = 0.875, so the head is already seven-eighths up
        // halfway through the rise.
        y = Mathf.Lerp(-1.05f, 0f, 1f - (1f - k) * (1f - k) * (1f - k));
        head.position = spot + Vector3.up * y * size + new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)) * 0.025f * size * (1f - k);
        Fx.PainRumble(spot, 16f, 0.3f * (1f - k));
      }
      else if (t < life)
      {
        head.position = spot;
      }
      else
      {
        // It sinks back into the hole, shuddering, as the mouth dies.
        float k = Mathf.Clamp01((t - life) / 1.2f);
        // Ease-in square, ending at -1.08 sizes, a little below the start depth of -1.05, so the
        // crown ends fully under the ground.
        y = -1.08f * k * k;
        head.position = spot + Vector3.up * y * size + new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)) * 0.015f * size;
        Fx.PainRumble(spot, 14f, 0.15f * (1f - k));
      }
      // Dust kicked off the neck as it climbs out, and again as it drops back in.
      if ((t < rise || t > life) && Time.time >= nextDust)
      {
        nextDust = Time.time + 0.04f;
        for (int i = 0; i < 5; i++)
        {
          float a = Random.value * Mathf.PI * 2f;
          Vector3 at = spot + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * size * Random.Range(0.35f, 0.55f) + Vector3.up * 0.1f;
          Fx.Emit(dust, at, new Vector3(Mathf.Cos(a), 0.6f, Mathf.Sin(a)) * Random.Range(0.6f, 1.8f),
                  Random.Range(0.3f, 0.7f) * size * 0.4f, Random.Range(0.6f, 1.1f), new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.5f));
        }
      }
      float grow = Mathf.Clamp01(t / rise);
      Fx.Circle(crack, spot + Vector3.up * 0.04f, Vector3.right, Vector3.forward, size * Mathf.Lerp(0.35f, 0.62f, grow));
      // After life the crack ring fades out linearly over one second.
      Fx.SetLine(crack, Fx.DirtColor, t < life ? 0.85f : Mathf.Clamp01(1f - (t - life)), 0.12f * size * 0.5f);

      // The mouth glows only while the head is up.
      float show = Mathf.Clamp01((t - rise) / 0.4f) * (1f - Mathf.Clamp01((t - life + 0.6f) / 0.6f));
      float pulse = 0.8f + 0.2f * Mathf.Sin(t * 13f) * Mathf.Sin(t * 7.3f);
      Fx.SetColor(mouthMat, new Color(Fx.PainSoul.r, Fx.PainSoul.g, Fx.PainSoul.b, 0.95f * show));
      if (mouthLight != null) mouthLight.intensity = 3.5f * show * pulse;
      if (show > 0.05f && Random.value < 0.5f)
        Fx.Emit(motes, mouth.position + Random.insideUnitSphere * 0.08f * size, head.forward * Random.Range(0.2f, 0.7f) + Vector3.up * Random.Range(0.1f, 0.5f),
                Random.Range(0.04f, 0.1f) * size * 0.5f, Random.Range(0.6f, 1.2f), Fx.PainSoul);
    }

    private void OnDestroy()
    {
      // Every material made by Stone and the mouth material is destroyed here; the head's own
      // parts are children of this object and go with it.
      foreach (Material m in mats) if (m != null) Destroy(m);
    }
  }

  // One planet per caster: rocks fly in from all directions and knit into a dark planet held above his head, which bursts outward when it crumbles.
  internal class PainPlanetFx : MonoBehaviour
  {
    private static readonly Dictionary<Pawn, PainPlanetFx> Active = new Dictionary<Pawn, PainPlanetFx>();

    public static void Begin(Pawn caster, float height, float ball, float gather, float hold)
    {
      if (caster == null || Fx.LineMaterial == null) return;
      PainPlanetFx old;
      // A caster starting a new cast while one is live crumbles the old planet silently; the new
      // one then replaces it in Active, so only the newest is tracked.
      if (Active.TryGetValue(caster, out old) && old != null) old.StartCrumble(default(EventReference));
      var go = new GameObject("MOD_PainPlanet");
      var f = go.AddComponent<PainPlanetFx>();
      f.Init(caster, height, ball, gather, hold);
      Active[caster] = f;
    }

    // The cast resolved: the planet heads for the hit from here on.
    public static void Anchor(Pawn caster, Vector3 at, float ball, float hold)
    {
      PainPlanetFx f;
      if (caster == null || !Active.TryGetValue(caster, out f) || f == null) return;
      f.anchored = true;
      f.anchorPos = at;
      f.ball = Mathf.Max(0.5f, ball);
      // The caster often fires before the planet is up: skip ahead so it is fully gathered.
      if (f.t < 0.6f + f.gather) f.t = 0.6f + f.gather;
      f.hold = Mathf.Max(0.5f, hold);
    }

    public static void Crumble(Pawn caster, Vector3 at, float ball, EventReference sound)
    {
      PainPlanetFx f;
      if (caster == null || !Active.TryGetValue(caster, out f) || f == null) return;
      // A crumble with no earlier anchor still marks the planet as anchored, so the pebble and
      // crumble code see a hit position.
      if (!f.anchored) { f.anchored = true; f.anchorPos = at; }
      f.center = at;
      f.StartCrumble(sound);
    }

    private class Rock
    {
      public Transform T;
      public Vector3 Slot;     // where it settles on the planet, relative to center
      public Vector3 Start;
      public float At;          // when its flight finishes, relative to cast start
      public Vector3 Velocity;
      public Vector3 Spin;
    }

    private const int RockCount = 46;
    private const float FlyIn = 0.45f;
    private Pawn caster;
    private float height, ball, gather, hold;
    private float t, crumbledAt = -1f;
    private bool anchored;
    private Vector3 anchorPos;
    private Vector3 center, velocity, throwFrom;
    private Transform orb, orbHalo, ballRoot, coreA, coreB;
    private LineRenderer orbRing;
    private Light glow;
    private ParticleSystem dust, pebbles;
    private readonly List<Rock> rocks = new List<Rock>();
    private readonly List<Material> mats = new List<Material>();
    private Material haloMat;
    private float nextDust, nextPebble;
    private bool closed;

    private Material Mat(Color c, float glow)
    {
      Material m = Fx.Solid(c, glow, false);
      mats.Add(m);
      return m;
    }

    private void Init(Pawn caster, float height, float ball, float gather, float hold)
    {
      this.caster = caster;
      this.height = Mathf.Max(1f, height);
      this.ball = Mathf.Clamp(ball, 0.5f, 4f);
      this.gather = Mathf.Max(0.3f, gather);
      this.hold = Mathf.Max(0.3f, hold);
      // Both the throw start and the first center are the caster's hand, so the orb is born at the
      // hand.
      throwFrom = Bones.Hand(caster, false);
      center = throwFrom;

      // The formation orb: a small dark sphere with a halo and a turning ring at the center.
      Material orbM = Mat(Fx.PainDark, 0f);
      Fx.SetSmoothness(orbM, 0.9f, -1f);
      haloMat = Fx.Tinted(new Color(Fx.PainViolet.r * 0.5f, Fx.PainViolet.g * 0.4f, Fx.PainViolet.b * 0.7f, 0.3f));
      mats.Add(haloMat);
      orb = Fx.Part(transform, PrimitiveType.Sphere, center, Vector3.one * 0.32f, Vector3.zero, orbM).transform;
      orbHalo = Fx.Part(transform, PrimitiveType.Sphere, center, Vector3.one * 0.62f, Vector3.zero, haloMat).transform;
      orbRing = Fx.NewLine(transform, "ring");
      orbRing.sharedMaterial = Fx.SoftLine;
      orbRing.loop = true;
      orbRing.positionCount = 40;
      var g = new GameObject("glow");
      g.transform.SetParent(transform, false);
      g.transform.position = center;
      glow = Fx.AddLight(g, Fx.PainViolet, 6f);
      glow.intensity = 1.2f;

      // All the rocks are parented under one ball that turns with the root, so the planet keeps rotating after every rock has landed.
      ballRoot = new GameObject("ball").transform;
      ballRoot.SetParent(transform, false);
      // A dense core under the rocks, so the surface stays full while they're still flying in.
      Material coreM = Mat(new Color(0.24f, 0.22f, 0.21f, 1f), 0f);
      // Core spheres start at zero scale and grow with the gather, below.
      coreA = Fx.Part(ballRoot, PrimitiveType.Sphere, Vector3.zero, Vector3.zero, new Vector3(10f, 30f, 0f), coreM).transform;
      coreB = Fx.Part(ballRoot, PrimitiveType.Sphere, new Vector3(0.1f, 0.05f, -0.08f), Vector3.zero, new Vector3(-20f, 70f, 15f), coreM).transform;
      Material m = Mat(Fx.PainRock, 0f);
      Material m2 = Mat(new Color(0.52f, 0.47f, 0.41f, 1f), 0f);
      Material m3 = Mat(new Color(0.33f, 0.3f, 0.28f, 1f), 0f);
      Material m4 = Mat(new Color(0.36f, 0.27f, 0.19f, 1f), 0f);
      float start = 0.75f; // rocks start arriving before the caster's full reach: it's a throw, then a draw inward
      for (int i = 0; i < RockCount; i++)
      {
        // Random directions, fewer straight underneath: rocks land spread over the whole surface, arriving one after another.
        float fibY = (i + Random.Range(0f, 0.8f)) / RockCount;
        Vector3 dir = Random.onUnitSphere;
        if (dir.y < -0.5f) dir.y *= 0.6f;
        dir.Normalize();
        Material rockMat = i % 7 == 0 ? m4 : i % 3 == 0 ? m3 : i % 2 == 0 ? m2 : m;
        GameObject rock = Fx.PainRockPiece(ballRoot, dir * this.ball * Random.Range(0.62f, 0.95f), this.ball * Random.Range(0.32f, 0.62f), rockMat);
        // Hidden until its flight begins, so unlaunched rocks never sit visible in their slots.
        rock.SetActive(false);
        rocks.Add(new Rock
        {
          T = rock.transform,
          Slot = rock.transform.localPosition,
          At = start + Mathf.Pow(fibY, 0.85f) * this.gather,
          Spin = Random.insideUnitSphere * 240f,
        });
      }

      dust = Fx.NewParticles(transform, "dust", 600, 0f);
      pebbles = Fx.NewParticles(transform, "pebbles", 200, 1.4f);
    }

    /// <summary>
    /// 0.6 is the throw time; gather and hold follow it.
    /// </summary>
    private float End { get { return 0.6f + gather + hold; } }

    private void Update()
    {
      float dt = Time.deltaTime;
      t += dt;

      // Once crumbling, the gather, hover and anchor steps are skipped for good; StartCrumble
      // returns early on a second call, so the burst happens once.
      if (crumbledAt >= 0f) { UpdateCrumble(dt); return; }

      // Safety timeout: three seconds past the planned end, or a second in with the caster gone,
      // the planet bursts on its own with no sound.
      if (t > End + 3f || (caster == null && t > 1f)) { StartCrumble(default(EventReference)); return; }

      float throwEnd = 0.6f;
      // 1) The throw: from his hand up to the planet's height above him.
      if (t < throwEnd)
      {
        float k = t / throwEnd;
        Vector3 head = (caster != null ? caster.transform.position : throwFrom) + Vector3.up * height;
        // Eased out and arced: it leaves his hand quickly at first, like a thrown ball.
        center = Vector3.Lerp(throwFrom, head, 1f - (1f - k) * (1f - k)) + Vector3.up * Mathf.Sin(k * Mathf.PI) * 0.6f;
        velocity = Vector3.zero;
      }
      // 2) Hovers above him until anchored, then heads for the hit position.
      else if (!anchored)
      {
        Vector3 hold = (caster != null ? caster.transform.position : center - Vector3.up * height) + Vector3.up * height;
        center = Vector3.SmoothDamp(center, hold, ref velocity, 0.35f, 12f, dt);
      }
      else
      {
        center = Vector3.SmoothDamp(center, anchorPos, ref velocity, 0.25f, 20f, dt);
      }
      orb.position = center;
      orbHalo.position = center;
      if (glow != null) glow.transform.position = center;
      float breathe = 1f + 0.12f * Mathf.Sin(t * 9f);
      orbHalo.localScale = Vector3.one * 0.62f * breathe;
      Fx.Circle(orbRing, center, Quaternion.Euler(0f, t * 140f, 0f) * Vector3.right, Quaternion.Euler(70f, t * 140f, 0f) * Vector3.forward, 0.5f + 0.06f * Mathf.Sin(t * 5f));
      Fx.SetLine(orbRing, Fx.PainViolet, 0.6f, 0.04f);

      float settleAt = throwEnd + gather;
      // 3) The rocks fly in: each from a random point below the planet, landing on its surface slot.
      ballRoot.position = center;
      ballRoot.rotation = Quaternion.Euler(0f, t * 24f, 0f);

      // The dense core swells first, so the silhouette never reads as a shell of flying rocks.
      float settledFrac = Mathf.Clamp01((t - throwEnd) / Mathf.Max(0.01f, gather));
      // The square root grows the core fast early: a quarter of the way through the gather it is
      // already at half its final size.
      float coreS = ball * 1.5f * Mathf.Sqrt(settledFrac);
      coreA.localScale = new Vector3(1f, 0.92f, 1.05f) * coreS;
      coreB.localScale = new Vector3(0.9f, 1f, 0.95f) * coreS * 0.95f;

      foreach (Rock rock in rocks)
      {
        // A rock starts flying FlyIn seconds before its landing time At.
        if (t < rock.At - FlyIn) continue;
        if (!rock.T.gameObject.activeSelf)
        {
          rock.T.gameObject.SetActive(true);
          // The start point is picked when the rock first shows, so it is relative to where the
          // planet is at that moment, and always below the planet.
          Vector3 from = center + Random.onUnitSphere * ball * 4f;
          from.y = Mathf.Min(from.y, center.y - height * Random.Range(0.4f, 1f));
          rock.Start = from;
        }
        float k = Mathf.Clamp01((t - (rock.At - FlyIn)) / FlyIn);
        // Recomputed each frame because the ball moves and turns, so the rock homes onto its
        // slot's current place.
        Vector3 target = ballRoot.TransformPoint(rock.Slot);
        // Accelerating flight, spinning until it lands.
        rock.T.position = Vector3.Lerp(rock.Start, target, k * k);
        if (k < 1f) rock.T.Rotate(rock.Spin * dt, Space.Self);
      }

      // 4) Sand and dust drawn up from the ground into the planet.
      if (t < settleAt && t > throwEnd && Time.time >= nextDust)
      {
        nextDust = Time.time + 0.05f;
        for (int i = 0; i < 6; i++)
        {
          Vector2 horiz = Random.insideUnitCircle * 7f;
          Vector3 from = new Vector3(center.x + horiz.x, center.y - height + Random.Range(0.05f, 0.5f), center.z + horiz.y);
          float life = Random.Range(0.7f, 1.1f);
          // Velocity is distance over lifetime, so each grain reaches the center about as it
          // expires.
          Fx.Emit(dust, from, (center - from) / life, Random.Range(0.2f, 0.55f), life,
                  Random.value < 0.4f ? new Color(Fx.DirtColor.r, Fx.DirtColor.g, Fx.DirtColor.b, 0.6f) : new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, FlyIn));
        }
      }

      // 5) Loose pebbles dropping off the underside once it's anchored.
      if (anchored && Time.time >= nextPebble)
      {
        nextPebble = Time.time + Random.Range(0.25f, 0.6f);
        Vector3 from = center + new Vector3(Random.Range(-0.6f, 0.6f), -ball * 0.85f, Random.Range(-0.6f, 0.6f));
        Fx.Emit(pebbles, from, Vector3.down * 0.5f, Random.Range(0.05f, 0.12f), 1.2f, Fx.PainRock);
      }

      // 6) It dims down while everything holds, flaring again at the crumble instead.
      if (glow != null) glow.intensity = Mathf.Lerp(1.2f, 0.4f, settledFrac);
      // One shake when the gather finishes; closed keeps it from repeating.
      if (!closed && t >= settleAt) { closed = true; Fx.Shake(center, 14f, 0.3f); }
    }

    private void StartCrumble(EventReference sound)
    {
      if (crumbledAt >= 0f) return;
      crumbledAt = t;
      Fx.PlaySound(sound, center);
      Fx.Shake(center, 18f, 0.55f);
      foreach (Rock rock in rocks)
      {
        if (rock.T == null) continue;
        if (!rock.T.gameObject.activeSelf)
        {
          // Rocks that never launched are dropped so they don't appear during the burst.
          Destroy(rock.T.gameObject); // never flew in
          rock.T = null;
          continue;
        }
        // Unparented from the spinning ball, keeping world position, so the turn no longer carries
        // them.
        rock.T.SetParent(transform, true);
        Vector3 outward = rock.T.position - center;
        // Rocks sitting almost on the center get a random direction, since normalizing a near-zero
        // vector gives no usable direction.
        rock.Velocity = (outward.sqrMagnitude > 0.01f ? outward.normalized : Random.onUnitSphere) * Random.Range(1.5f, 4.5f) + Vector3.up * Random.Range(0.5f, 2.5f);
      }
      if (coreA != null) coreA.gameObject.SetActive(false);
      if (coreB != null) coreB.gameObject.SetActive(false);
      if (orb != null) orb.gameObject.SetActive(false);
      if (orbHalo != null) orbHalo.gameObject.SetActive(false);
      if (orbRing != null) orbRing.enabled = false;
      for (int i = 0; i < 80; i++)
      {
        Vector3 from = center + Random.insideUnitSphere * ball;
        Fx.Emit(dust, from, (from - center).normalized * Random.Range(1f, 4f), Random.Range(0.4f, 1f), Random.Range(0.8f, 1.5f),
                new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.5f));
      }
      if (glow != null)
      {
        glow.transform.position = center;
        glow.color = new Color(1f, 0.85f, 0.7f);
        glow.intensity = 3f;
        glow.gameObject.AddComponent<FadeLight>().Init(glow, 0.5f);
      }
      PainPlanetFx f;
      // Only removes the entry if it still points at this planet; a newer planet for the same
      // caster has already overwritten it and must stay registered.
      if (caster != null && Active.TryGetValue(caster, out f) && f == this) Active.Remove(caster);
    }

    private void UpdateCrumble(float dt)
    {
      float dtCrumble = t - crumbledAt;
      // The ground is taken as one planet height below the burst point.
      float ground = center.y - height;
      foreach (Rock rock in rocks)
      {
        if (rock.T == null) continue;
        rock.Velocity += Physics.gravity * dt;
        Vector3 next = rock.T.position + rock.Velocity * dt;
        if (next.y < ground + 0.05f)
        {
          next.y = ground + 0.05f;
          // A bounce keeps 40% of the horizontal speed and a quarter of the fall speed, turned
          // upward.
          rock.Velocity = new Vector3(rock.Velocity.x * 0.4f, Mathf.Abs(rock.Velocity.y) * 0.25f, rock.Velocity.z * 0.4f);
          rock.Spin *= 0.5f;
        }
        rock.T.position = next;
        rock.T.Rotate(rock.Spin * dt, Space.Self);
        // They shrink away as they go, so the rocks thin out instead of stacking into a pile.
        if (dtCrumble > 1.6f) rock.T.localScale *= Mathf.Max(0f, 1f - dt * 2.5f);
      }
      if (dtCrumble > 2.6f) Destroy(gameObject);
    }

    private void OnDestroy()
    {
      PainPlanetFx f;
      // Same guard as in StartCrumble, for planets destroyed without crumbling; it also covers the
      // case where the caster object is gone.
      if (caster != null && Active.TryGetValue(caster, out f) && f == this) Active.Remove(caster);
      foreach (Material m in mats) if (m != null) Destroy(m);
    }
  }
}
