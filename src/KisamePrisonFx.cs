/*
 * Keeps one visual water prison per id in a static map: Begin replaces any prison already under
 * that id, Init sizes the shell to the target's bounds and builds the sphere, rim, particles and
 * light, and LateUpdate reshapes and fills it with bubbles every frame. Burst, reached from End or
 * from the timeout in LateUpdate, hides the shell, throws splashes, opens a pool on the floor
 * below and flashes the light, which then fades until the object destroys itself 1.4 s later. The
 * map is shared by Begin, Burst, OnDestroy and EndAll, and the round handlers that call EndAll are
 * added on the first Begin.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace JujutsuWand;

/*
    The water prison: a sphere of water around the held player that bubbles
    while it holds and bursts into a splash and a pool when it ends.
    All prisons are cleared when a round starts or ends.
*/
internal class KisamePrisonFx : MonoBehaviour
{
    // Live prisons by id.
    static readonly Dictionary<int, KisamePrisonFx> Active = new Dictionary<int, KisamePrisonFx>();
    /// <summary>
    /// Set on the first Begin and never cleared, so the round handlers are subscribed only once.
    /// </summary>
    static bool listening;

    int id;
    Transform target;
    /// <summary>
    /// offset is the target's bounds centre relative to its pivot, so center can follow a moving
    /// target.
    /// </summary>
    Vector3 offset, center;
    /// <summary>
    /// seconds is the expected hold; it is used only to burst the prison on its own at seconds + 3.
    /// </summary>
    float radius, seconds;
    float t;
    bool ending;
    float endT;

    Transform dome, core;
    LineRenderer rim;
    Material domeMat, coreMat;
    ParticleSystem bubbles, drops;
    Light glow;
    /// <summary>
    /// Starts at zero, so the first gulp of large bubbles comes on the first live frame.
    /// </summary>
    float nextGulp;

    public static void Begin(int id, uint targetId, Vector3 at, float seconds,
                             FMODUnity.EventReference sound)
    {
        if (!listening)
        {
            listening = true;
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }
        // A second Begin under the same id replaces the old prison outright, with no burst.
        if (Active.TryGetValue(id, out KisamePrisonFx old) && old != null)
            Destroy(old.gameObject);
        KisamePrisonFx fx = new GameObject("MOD_KisamePrison").AddComponent<KisamePrisonFx>();
        fx.Init(id, targetId, at, seconds, sound);
        Active[id] = fx;
    }

    public static void End(int id, Vector3 at, FMODUnity.EventReference sound)
    {
        // The null test also catches a prison whose object Unity has already destroyed but which
        // is still in the map.
        if (Active.TryGetValue(id, out KisamePrisonFx fx) && fx != null)
        {
            fx.Burst(sound);
            return;
        }
        // No live prison here: just splash at the spot.
        if (Fx.LineMaterial != null) KisameLook.SplashAt(at, 1.6f);
    }

    static void EndAll()
    {
        // Iterates over a copy of the values and then clears the map, so the deferred destroys
        // find no entry left for OnDestroy to remove.
        foreach (KisamePrisonFx fx in new List<KisamePrisonFx>(Active.Values))
            if (fx != null) Destroy(fx.gameObject);
        Active.Clear();
    }

    void Init(int id, uint targetId, Vector3 at, float seconds, FMODUnity.EventReference sound)
    {
        this.id = id;
        this.seconds = seconds;
        // The root stays at the origin; Place sets every part's world position itself.
        transform.position = Vector3.zero;
        radius = 1.2f;
        // Without a known target the shell has a 1.2 radius and is centred a metre above the given
        // point.
        center = at + Vector3.up * 1f;
        // Fit the shell around the target's bounds when the target is known.
        if (targetId != 0 && NetworkClient.spawned.TryGetValue(targetId, out NetworkIdentity ni)
            && ni != null)
        {
            target = ni.transform;
            Bounds b = Transmute.BoundsOf(ni.gameObject);
            float ext = Mathf.Max(b.extents.x, Mathf.Max(b.extents.y, b.extents.z));
            // Example: a largest half-extent of 0.9 gives 0.9 × 1.3 + 0.35 = 1.52; 0.2 gives 0.61,
            // raised to 0.9; 3 gives 4.25, cut to 3.2.
            radius = Mathf.Clamp(ext * 1.3f + 0.35f, 0.9f, 3.2f);
            offset = b.center - target.position;
            center = b.center;
        }

        // Both materials belong to this instance and are destroyed in OnDestroy.
        domeMat = Fx.Tinted(new Color(0.30f, 0.62f, 1f, 0.40f));
        coreMat = Fx.Tinted(new Color(0.08f, 0.32f, 0.78f, 0.22f));
        dome = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one,
                       Vector3.zero, domeMat).transform;
        core = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one,
                       Vector3.zero, coreMat).transform;

        rim = Fx.NewLine(transform, "rim");
        rim.GetComponent<Renderer>().sharedMaterial = Fx.SoftLine;
        rim.loop = true;
        // Must match the 32 points Place writes.
        rim.positionCount = 32;

        bubbles = Fx.NewParticles(transform, "bubbles", 300, -0.25f);
        drops = Fx.DagonDroplets(transform, 600);

        GameObject go = new GameObject("glow");
        go.transform.SetParent(transform, false);
        glow = Fx.AddLight(go, new Color(0.35f, 0.7f, 1f), radius * 3f);

        Fx.DagonSplash(drops, center - Vector3.up * radius * 0.5f,
                       Mathf.Clamp(radius, 0.8f, 2.5f), Vector3.up * 2f);
        Fx.PlaySound(sound, center);
        // At t = 0 the rise factor is zero, so the shell starts at zero size and grows in.
        Place();
    }

    void Place()
    {
        if (target != null) center = target.position + offset;
        // Rises over its wind-up; past that it is standing.
        float u = Mathf.Clamp01(t / 0.4f);
        // Example: at t = 0.2, u = 0.5 gives 0.707 × 1.12 ≈ 0.79; near u = 0.8 it overshoots to
        // about 1.02, and at u = 1 both branches give exactly 1, so the switch has no jump.
        float rise = u < 1f ? Mathf.Sin(u * Mathf.PI * 0.5f) * (1f + 0.12f * Mathf.Sin(u * Mathf.PI)) : 1f;
        float r = radius * rise;

        if (dome != null)
        {
            dome.position = center;
            // Each axis breathes at its own rate; the factor 2r turns a unit-diameter sphere
            // primitive into radius r.
            dome.localScale = new Vector3(1f + 0.04f * Mathf.Sin(t * 5f),
                                          1f + 0.05f * Mathf.Sin(t * 4.3f + 1f),
                                          1f + 0.04f * Mathf.Sin(t * 5.6f + 2f)) * r * 2f;
        }
        if (core != null)
        {
            core.position = center;
            // The inner sphere has radius 0.85 r and sits inside the dome.
            core.localScale = Vector3.one * r * 1.7f;
        }

        // The rim lies flat near the bottom of the sphere, never below the target's feet.
        if (rim != null)
        {
            // Uses the full radius, not r, so the rim's height stays fixed during the rise while
            // only its spread grows.
            float fy = center.y - radius * 0.85f;
            if (target != null) fy = Mathf.Max(fy, target.position.y + 0.04f);
            Vector3 ring = new Vector3(center.x, fy, center.z);
            for (int i = 0; i < 32; i++)
            {
                float a = i / 32f * Mathf.PI * 2f;
                // Five bumps that travel round the ring over time.
                float wob = 1f + 0.06f * Mathf.Sin(a * 5f + t * 6f);
                rim.SetPosition(i, ring + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * r * 0.75f * wob);
            }
            Fx.SetLine(rim, Fx.DagonFoam, 0.8f * u, 0.10f * Mathf.Max(0.6f, radius));
        }
        if (glow != null)
        {
            glow.transform.position = center;
            glow.intensity = 1.6f * u;
        }
    }

    void LateUpdate()
    {
        float dt = Time.deltaTime;
        t += dt;

        if (ending)
        {
            endT += dt;
            // From the 3 set by Burst the light reaches zero in 0.5 s.
            if (glow != null) glow.intensity = Mathf.Max(0f, glow.intensity - dt * 6f);
            // The object and all its parts are removed 1.4 s after the burst.
            if (endT > 1.4f) Destroy(gameObject);
            return;
        }
        // If End never arrives, the prison bursts by itself three seconds after its expected hold.
        if (t > seconds + 3f) { Burst(default); return; }   // backstop

        Place();

        if (bubbles != null)
        {
            // Example: at 60 fps dt × 40 ≈ 0.67 rounds to 1, plus one more half the time, so one
            // or two bubbles a frame.
            int n = Mathf.RoundToInt(dt * 40f) + (Random.value < 0.5f ? 1 : 0);
            for (int i = 0; i < n; i++)
            {
                Vector3 pos = center + Random.insideUnitSphere * radius * 0.8f;
                // Bubbles start only in the lower half of the sphere and rise through it.
                pos.y = Mathf.Min(pos.y, center.y);
                Fx.Emit(bubbles, pos, Vector3.up * Random.Range(0.4f, 1.2f),
                        Random.Range(0.04f, 0.12f), Random.Range(0.5f, 1.1f),
                        new Color(0.85f, 0.95f, 1f, 0.75f));
            }
            // Now and then a gulp of larger bubbles from the held player.
            if (t >= nextGulp)
            {
                nextGulp = t + Random.Range(0.6f, 1.2f);
                Vector3 from = center + Vector3.up * radius * 0.3f;
                for (int i = 0; i < 6; i++)
                    Fx.Emit(bubbles, from + Random.insideUnitSphere * 0.1f,
                            Vector3.up * Random.Range(1f, 1.8f) + Random.insideUnitSphere * 0.2f,
                            Random.Range(0.12f, 0.24f), Random.Range(0.5f, 0.8f),
                            new Color(0.90f, 0.97f, 1f, 0.85f));
            }
        }
    }

    void Burst(FMODUnity.EventReference sound)
    {
        // End and the timeout can both reach here; only the first call has any effect.
        if (ending) return;
        ending = true;
        // Removes the entry only if it still points at this prison, so a newer one under the same
        // id stays.
        if (Active.TryGetValue(id, out KisamePrisonFx cur) && cur == this) Active.Remove(id);

        if (dome != null) dome.gameObject.SetActive(false);
        if (core != null) core.gameObject.SetActive(false);
        // Zero opacity and width hide the rim.
        if (rim != null) Fx.SetLine(rim, Fx.DagonFoam, 0f, 0f);
        if (drops != null)
        {
            // A wide upward splash at the centre, then a flatter one lower down.
            Fx.DagonSplash(drops, center, Mathf.Clamp(radius * 1.3f, 1f, 4f), Vector3.up);
            Fx.DagonSplash(drops, center - Vector3.up * radius * 0.6f,
                           Mathf.Clamp(radius, 0.8f, 3f), Vector3.zero);
        }

        // The burst settles onto the floor below as a pool.
        Vector3 from = center;
        // Looks at most radius + 2 below the centre.
        Vector3 floor = Combat.FloorBelow(from, null, radius + 2f);
        // A pool opens only when the floor point found lies more than 5 cm below the centre.
        if (floor.y < from.y - 0.05f)
            DagonPool.Open(floor, Mathf.Clamp(radius * 0.9f, 0.8f, 3f), 1.4f);

        // A flash that LateUpdate then fades out.
        if (glow != null) glow.intensity = 3f;
        Fx.PlaySound(sound, center);
    }

    void OnDestroy()
    {
        if (Active.TryGetValue(id, out KisamePrisonFx cur) && cur == this) Active.Remove(id);
        // Frees the per-instance materials made in Init.
        if (domeMat != null) Destroy(domeMat);
        if (coreMat != null) Destroy(coreMat);
    }
}
