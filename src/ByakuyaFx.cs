/*
 * Builds petal, lightning, sword-ring and energy-shot effects as self-driving MonoBehaviours. Init
 * stores the inputs and builds lines, particles or parts; Update then advances a timer each frame
 * and ends the object itself. Every class except the bolt subscribes Kill to both RoundEvents and
 * unsubscribes in OnDestroy, so a round starting or ending clears them. The two petal effects stop
 * emitting and linger briefly before destroying themselves, so live particles can finish.
 */
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Senbonzakura Kageyoshi: a petal stream that drifts toward the caster's aim point.
internal class ByakuyaPetalStreamFx : MonoBehaviour
{
    private Pawn caster;
    private Spell spell;
    private Vector3 center, aim;
    private float until, range, speed, radius, t, nextAim;
    private ParticleSystem petals;

    public void Init(Spell spell, Pawn caster, Vector3 start, float seconds, float range, float speed, float radius)
    {
        this.spell = spell;
        this.caster = caster;
        center = start;
        aim = start;
        this.range = range;
        this.speed = speed;
        this.radius = radius;
        // The stream lasts between 0.3 and 30 seconds, however long is asked.
        until = Time.time + Mathf.Clamp(seconds, 0.3f, 30f);
        petals = Fx.NewParticles(transform, "petals", 900, 0.02f);
        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }

    private void Kill() { if (this != null) Destroy(gameObject); }

    private void Update()
    {
        t += Time.deltaTime;
        if (caster == null || Time.time >= until)
        {
            if (petals != null) petals.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            Destroy(gameObject, 1.2f); // let the last petals finish their little fall
            // Disabling stops Update, so the stop and the delayed Destroy are issued only once.
            enabled = false;
            return;
        }
        // The aim point is refreshed every 0.08 seconds rather than every frame. Each frame the
        // centre moves toward the latest aim point by speed times the frame time.
        if (Time.time >= nextAim)
        {
            nextAim = Time.time + 0.08f;
            aim = ByakuyaShared.AimPoint(caster, range);
        }
        center = ByakuyaShared.Step(center, aim, speed * Time.deltaTime, caster.transform);
        // About 220 petals per second plus one per frame: at 60 fps, round(3.67) + 1 = 5.
        int n = Mathf.RoundToInt(220f * Time.deltaTime) + 1;
        for (int i = 0; i < n; i++)
        {
            Vector3 off = Random.insideUnitSphere * radius;
            Vector3 vel = Vector3.Cross(Vector3.up, off).normalized * Random.Range(2f, 5f)
                        + Random.insideUnitSphere; // swirl around the centre with a little scatter
            Fx.Emit(petals, center + off, vel, Random.Range(0.05f, 0.11f), Random.Range(0.5f, 1.1f), Fx.PetalColor());
        }
    }

    private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
}

// A white lightning stroke between two points.
internal class ByakuyaBoltFx : MonoBehaviour
{
    private LineRenderer bolt, glow;
    private Vector3[] pts = new Vector3[14];
    private Vector3 from, to;
    private float t;
    private const float Life = 0.3f;

    public void Init(Vector3 from, Vector3 to)
    {
        this.from = from;
        this.to = to;
        bolt = Fx.NewLine(transform, "bolt");
        bolt.positionCount = pts.Length;
        glow = Fx.NewLine(transform, "glow");
        glow.sharedMaterial = Fx.SoftLine;
        glow.positionCount = 2;
        glow.SetPosition(0, from);
        glow.SetPosition(1, to);
        // The flash and burst mark the struck point, and the shake centres on the origin.
        ToshiroKit.Flash(to, 0.5f, new Color(1f, 1f, 1f, 0.7f), 0.2f);
        ToshiroKit.Burst(to, 18, 5f, 0.06f, Life, Color.white, new Color(0.8f, 0.85f, 1f), 0f, 0f);
        Shake(from, 6f, 0.15f);
    }

    private static void Shake(Vector3 at, float reach, float s) { Fx.Shake(at, reach, s); }

    private void Update()
    {
        t += Time.deltaTime;
        float k = 1f - Mathf.Clamp01(t / Life);
        // Rebuilt every frame, so the zigzag changes each frame while the glow stays a straight
        // two-point line.
        Fx.Jagged(pts, from, to, 0.12f);
        bolt.SetPositions(pts);
        // Flicker between frames so it reads as lightning and not a laser.
        Fx.SetLine(bolt, Color.white, k * (0.7f + Random.value * Life), 0.05f);
        Fx.SetLine(glow, new Color(0.85f, 0.9f, 1f), 0.35f * k, 0.35f);
        // Destroyed once t reaches 0.3 seconds, the point where k hits 0.
        if (t >= Life) Destroy(gameObject);
    }
}

// A ring of swords that rises around a target, turns slowly and sinks away again.
internal class ByakuyaSwordRingFx : MonoBehaviour
{
    private NpcBehaviour npc;
    private Vector3 center;
    private float seconds, t, radius;
    private Transform ring;
    private LineRenderer floorRing;
    private readonly List<Material> mats = new List<Material>();

    public void Init(NpcBehaviour npc, Vector3 at, float seconds, int count)
    {
        this.npc = npc;
        this.seconds = Mathf.Clamp(seconds, 0.5f, 60f);
        center = ToshiroKit.FloorAt(at);
        Collider body = npc != null ? npc.GetComponentInChildren<Collider>() : null;
        // Radius is the wider horizontal half-extent of a collider found on the NPC plus 0.5, kept
        // within 0.9..3. For example, extents of 0.4 and 0.6 give 1.1. With no NPC or collider the
        // radius is 1.4.
        radius = body != null ? Mathf.Clamp(Mathf.Max(body.bounds.extents.x, body.bounds.extents.z) + 0.5f, 0.9f, 3f) : 1.4f;
        transform.position = center;
        ring = new GameObject("ring").transform;
        ring.SetParent(transform, false);
        count = Mathf.Clamp(count, 6, 32);
        for (int i = 0; i < count; i++)
        {
            // Swords are spaced 360 / count degrees apart; each is placed radius along its own
            // forward and its blade is tilted 8 degrees.
            float ang = (float)i / count * 360f;
            var sword = new GameObject("sword").transform;
            sword.SetParent(ring, false);
            sword.localRotation = Quaternion.Euler(0f, ang, 0f);
            sword.localPosition = sword.localRotation * Vector3.forward * radius;
            var blade = new GameObject("blade").transform;
            blade.SetParent(sword, false);
            blade.localRotation = Quaternion.Euler(-8f, 0f, 0f);
            // Pieces stack upward: a pale blade from 0.05 to 1.65, a pink crosspiece at 1.7 and a
            // dark piece from about 1.74 to 2.16, so the sword stands point down. Each Glow call
            // adds its material to mats, which OnDestroy frees.
            ToshiroKit.Glow(blade, PrimitiveType.Cube, new Vector3(0f, 0.85f, 0f), new Vector3(0.09f, 1.6f, 0.02f), Vector3.zero, new Color(0.92f, 0.94f, 1f, 0.85f), mats);
            ToshiroKit.Glow(blade, PrimitiveType.Cube, new Vector3(0f, 1.7f, 0f), new Vector3(0.32f, 0.05f, 0.06f), Vector3.zero, new Color(1f, 0.75f, 0.85f, 0.9f), mats);
            ToshiroKit.Glow(blade, PrimitiveType.Cube, new Vector3(0f, 1.95f, 0f), new Vector3(0.05f, 0.42f, 0.05f), Vector3.zero, new Color(0.35f, 0.3f, 0.4f, 0.9f), mats);
        }
        floorRing = Fx.NewLine(transform, "floor");
        floorRing.sharedMaterial = Fx.SoftLine;
        floorRing.loop = true;
        floorRing.positionCount = 48;
        for (int i = 0; i < 48; i++)
        {
            float a = i / 48f * Mathf.PI * 2f;
            // The floor circle has 48 points, sits 0.05 above the floor at the swords' radius, and
            // is looped closed.
            floorRing.SetPosition(i, center + new Vector3(Mathf.Cos(a), 0.05f, Mathf.Sin(a)) * radius);
        }
        Fx.PetalPuff(center + Vector3.up * 0.3f, 30);
        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }

    private void Kill() { if (this != null) Destroy(gameObject); }

    private void Update()
    {
        t += Time.deltaTime;
        // Ends 0.6 seconds after seconds, once the sink finishes, or earlier if the NPC is killed
        // while the ring is still up.
        if (t >= seconds + 0.6f || (npc != null && npc.IsKilled && t < seconds))
        {
            Destroy(gameObject);
            return;
        }
        float rise = Mathf.Clamp01(t / 0.3f);
        float sink = Mathf.Clamp01((t - seconds) / 0.6f);
        // The rise eases out over 0.3 seconds from 2.2 below: at t = 0.15, rise = 0.5 gives a Lerp
        // factor of 0.75 and a height of -0.55. After seconds, sink lowers the ring 2.2 again over
        // 0.6 seconds.
        ring.localPosition = Vector3.up * (Mathf.Lerp(-2.2f, 0f, 1f - (1f - rise) * (1f - rise)) - sink * 2.2f);
        ring.localRotation = Quaternion.Euler(0f, t * 12f, 0f);
        Fx.SetLine(floorRing, Fx.PetalPink, 0.7f * (1f - sink) * rise, 0.08f);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
        ToshiroKit.FreeMats(mats);
    }
}

// A storm of petals and glints whirling around the caster.
internal class ByakuyaPetalStormFx : MonoBehaviour
{
    private Pawn caster;
    private float until, radius, t;
    private ParticleSystem petals;
    private readonly List<LineRenderer> glints = new List<LineRenderer>();

    public void Init(Pawn caster, float seconds, float radius)
    {
        this.caster = caster;
        this.radius = Mathf.Clamp(radius, 2f, 40f);
        until = Time.time + Mathf.Clamp(seconds, 0.5f, 60f);
        petals = Fx.NewParticles(transform, "storm", 1600, 0f);
        for (int i = 0; i < 10; i++)
        {
            LineRenderer glint = Fx.NewLine(transform, "glint");
            glint.positionCount = 2;
            glints.Add(glint);
        }
        ToshiroKit.Flash(caster.transform.position + Vector3.up, 2f, new Color(1f, 0.7f, 0.85f, 0.45f), 0.6f);
        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }

    private void Kill() { if (this != null) Destroy(gameObject); }

    private void Update()
    {
        t += Time.deltaTime;
        if (caster == null || Time.time >= until)
        {
            if (petals != null) petals.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            // Glints are switched off at once, while the petals get 1.5 seconds to fade.
            foreach (LineRenderer glint in glints)
                if (glint != null) glint.enabled = false;
            Destroy(gameObject, 1.5f);
            enabled = false;
            return;
        }
        Vector3 core = caster.transform.position + Vector3.up * 1.2f;
        // Keep petals out of the local player's own face in first person.
        bool firstPerson = caster.isLocalPlayer && Bones.InFirstPerson(caster);
        // About 700 petals per second plus one per frame, drawn inside a cylinder from 1.1 below
        // to 2.2 above the core.
        int n = Mathf.RoundToInt(700f * Time.deltaTime) + 1;
        for (int i = 0; i < n; i++)
        {
            Vector2 disc = Random.insideUnitCircle * radius;
            // In first person, points within about 1.1 units of the axis (squared distance under
            // 1.2) are skipped, not redrawn, so that frame emits fewer petals.
            if (firstPerson && disc.sqrMagnitude < 1.2f) continue;
            Vector3 p = core + new Vector3(disc.x, Random.Range(-1.1f, 2.2f), disc.y);
            Vector3 swirl = Vector3.Cross(Vector3.up, p - core).normalized;
            Fx.Emit(petals, p, swirl * Random.Range(5f, 10f) + Vector3.up * Random.Range(-0.5f, 0.5f),
                Random.Range(0.05f, 0.12f), Random.Range(0.6f, 1.3f), Fx.PetalColor());
        }
        foreach (LineRenderer glint in glints)
        {
            // Each glint moves to a new spot on about 30% of frames, as a 0.8-long dash along the
            // swirl. It gets a random alpha every frame so it twinkles.
            if (Random.value < 0.3f)
            {
                Vector2 disc = Random.insideUnitCircle * radius;
                Vector3 p = core + new Vector3(disc.x, Random.Range(-0.8f, 2f), disc.y);
                Vector3 swirl = Vector3.Cross(Vector3.up, p - core).normalized;
                glint.SetPosition(0, p);
                glint.SetPosition(1, p + swirl * 0.8f);
            }
            Fx.SetLine(glint, Fx.PetalGlint, Random.value * 0.8f, 0.03f);
        }
    }

    private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
}

// An energy shot that flies from one point to another and bursts on arrival.
internal class ChadDirectoFx : MonoBehaviour
{
    private Vector3 from, to;
    private float travel, radius, t;
    private FMODUnity.EventReference impact;
    private Transform orb;
    private Material mat;
    private LineRenderer streak, ring;

    public void Init(Vector3 from, Vector3 to, float travel, float radius, FMODUnity.EventReference impact)
    {
        this.from = from;
        this.to = to;
        this.travel = travel;
        this.radius = radius;
        this.impact = impact;
        mat = Fx.Tinted(new Color(0.85f, 0.95f, 1f, 0.95f));
        orb = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.45f, 0.45f, 0.6f), Vector3.zero, mat).transform;
        streak = OrihimeKit.Line(transform, "streak", 2, false);
        ring = OrihimeKit.Line(transform, "ring", 24, true);
        transform.position = from;
        Vector3 dir = to - from;
        // A zero-length path keeps the identity rotation. Otherwise forward points at the target,
        // which Update uses to place the ring behind the orb.
        transform.rotation = dir.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(dir.normalized) : Quaternion.identity;
        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }

    private void Kill() { if (this != null) Destroy(gameObject); }

    private void Update()
    {
        t += Time.deltaTime;
        float f = Mathf.Clamp01(t / travel);
        Vector3 p = Vector3.Lerp(from, to, f);
        transform.position = p;
        orb.localScale = new Vector3(0.45f, 0.45f, 0.6f) * (1f + Mathf.Sin(t * 40f) * 0.08f);
        // The streak runs from 30% of the path behind the orb up to the orb: at f = 0.5 it covers
        // 0.2 to 0.5. Early in the flight its tail is held at from.
        streak.SetPosition(0, Vector3.Lerp(from, to, Mathf.Max(0f, f - 0.3f)));
        streak.SetPosition(1, p);
        Fx.SetLine(streak, Fx.ChadEnergy, 0.7f, 0.25f);
        OrihimeKit.Across(to - from, out Vector3 side, out Vector3 up);
        // The ring sits 0.3 behind the orb, across the path, with its radius swinging between 0.35
        // and 0.55.
        OrihimeKit.Ring(ring, p - transform.forward * 0.3f, side, up, 0.35f + Mathf.PingPong(t * 3f, 0.2f));
        Fx.SetLine(ring, Color.white, 0.5f, 0.03f);
        // On arrival the sound, the burst and Destroy all happen in the same frame, so the impact
        // plays once.
        if (f >= 1f)
        {
            Fx.PlaySound(impact, to);
            OrihimeBurstFx.Spawn(to, radius, Color.white, Fx.ChadEnergy, 0.45f);
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
        // Frees the material that Fx.Tinted made in Init.
        if (mat != null) Destroy(mat);
    }
}
