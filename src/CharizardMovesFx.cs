/*
 * Drives three Charizard move visuals. CharizardFlameJetFx streams fire along the caster's aim
 * each frame for a clamped duration, starting from the wand tip when it is near the eye.
 * CharizardClawFx plays three staggered, curved claw slashes in front of the caster and finishes
 * within 0.9 s. CharizardSmokeFx fills a radius with grey puffs and marks the local pawn as hidden
 * while it stands inside. All three hook Kill to RoundEvents and unhook it in OnDestroy. The jet
 * and the smoke stop emitting and linger briefly so live particles can finish.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Lingering smoke screen - drifting puffs fill the radius and conceal.

internal class CharizardFlameJetFx : MonoBehaviour
{
    private Spell spell;
    private Pawn caster;
    private float until;
    private float range;
    private float width;
    private ParticleSystem fire;
    private ParticleSystem smoke;
    private Light glow;
    private float acc;

    public void Init(Spell spell, Pawn caster, float seconds, float range, float width)
    {
        this.spell = spell; this.caster = caster; this.range = range; this.width = width;
        // The jet lasts between 0.2 and 10 s whatever duration is passed in.
        until = Time.time + Mathf.Clamp(seconds, 0.2f, 10f);
        fire = Fx.NewParticles(transform, "fire", 600, -0.15f);
        var size = fire.sizeOverLifetime; size.enabled = true;
        // Each flame particle grows from 0.4 to 1.8 of its start size over its life.
        size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0, 0.4f, 1, 1.8f));
        smoke = Fx.NewParticles(transform, "smoke", 200, -0.2f);
        glow = CharizardKitFx.AddLight(gameObject, Fx.CharizardFireMid, range, 3f);
        RoundEvents.Started += Kill; RoundEvents.Ended += Kill;
    }

    private void Kill() { if (this != null) Destroy(gameObject); }

    private void Update()
    {
        // On stopping, emission halts, the light goes out and the object is destroyed after 1 s so
        // existing flames finish. Setting enabled to false keeps this branch from running again.
        if (caster == null || caster.IsDead || Time.time >= until)
        {
            if (fire != null) fire.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            if (smoke != null) smoke.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            if (glow != null) glow.enabled = false;
            Destroy(gameObject, 1f);
            enabled = false;
            return;
        }
        CharizardKit.Aim(caster, out Vector3 eye, out Vector3 dir);
        // Muzzle is the instrument's tip while held; gaze line afterwards.
        Vector3 origin;
        // The wand tip is used only when it is found and lies within 2 units of the eye (squared
        // distance under 4); otherwise the jet starts 0.4 ahead of and 0.2 below the eye.
        if (!PokeAim.WandTip(spell, out Vector3 wandTip) || (wandTip - eye).sqrMagnitude >= 4f)
            origin = eye + dir * 0.4f + Vector3.down * 0.2f;
        else
            origin = wandTip;
        float dist = Combat.FreeDistance(origin, dir, range, 0.25f, caster.transform);
        float dur = 0.45f;
        // Particles live about 0.45 s, so a speed of dist / 0.45 carries them to the jet's end. A
        // 9-unit jet gives 20 units per second.
        float speed = dist / dur;
        // The object sits at the jet's midpoint, which places the attached glow light halfway
        // along the flame.
        transform.position = origin + dir * (dist * 0.5f);
        // Emits 260 flame particles per second; the fractional remainder carries over between
        // frames.
        acc += Time.deltaTime * 260f;
        while (acc >= 1f)
        {
            acc--;
            // Sideways speed scales with width / dist × speed, so over a 0.45 s life a particle
            // drifts up to width units sideways, for any jet length.
            Vector3 spread = Random.insideUnitSphere * (width / Mathf.Max(0.5f, dist)) * speed;
            Vector3 vel = dir * speed * Random.Range(0.85f, 1.1f) + spread;
            float pick = Random.value;
            // Color split: 30% core, 45% mid, 25% deep.
            Color color = pick < 0.3f ? Fx.CharizardFireCore :
                pick < 0.75f ? Fx.CharizardFireMid : Fx.CharizardFireDeep;
            Fx.Emit(fire, origin + Random.insideUnitSphere * 0.05f, vel, Random.Range(0.12f, 0.3f),
                dur * Random.Range(0.8f, 1.1f), color);
            // About 8% of flame particles also release a slowly rising smoke puff 60–100% of the
            // way along the jet.
            if (Random.value < 0.08f)
                Fx.Emit(smoke, origin + dir * dist * Random.Range(0.6f, 1f),
                    Vector3.up * 0.8f + Random.insideUnitSphere * 0.4f, Random.Range(0.4f, 0.8f), 1f,
                    new Color(0.2f, 0.18f, 0.16f, 0.45f));
        }
        // Perlin noise flickers the light between 2.5 and 4 intensity.
        if (glow != null) glow.intensity = 2.5f + Mathf.PerlinNoise(Time.time * 12f, 0) * 1.5f;
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill;
    }
}

internal class CharizardClawFx : MonoBehaviour
{
    private class Rake
    {
        public LineRenderer[] Lines;
        public float Start;
        public float Side;
        public bool Played;
    }

    private readonly List<Rake> rakes = new();
    private Pawn caster;
    private Vector3 at;
    private Vector3 flat;
    private float reach;
    private FMODUnity.EventReference sound;
    private float t;

    public void Init(Pawn caster, Vector3 at, float reach, Vector3 flat, FMODUnity.EventReference sound)
    {
        this.caster = caster; this.at = at; this.reach = reach; this.sound = sound;
        this.flat = flat.sqrMagnitude > 0.0001f ? flat.normalized : Vector3.forward;
        for (int k = 0; k < 3; k++)
        {
            // Three rakes start at 0, 0.16 and 0.32 s and alternate direction across the body: 1,
            // -1, 1.
            var rake = new Rake { Start = k * 0.16f, Side = k % 2 == 0 ? 1f : -1f, Lines = new LineRenderer[3] };
            for (int l = 0; l < 3; l++)
            {
                var line = Fx.NewLine(transform, "claw" + k + l);
                line.sharedMaterial = Fx.SoftLine;
                line.positionCount = 14; line.numCapVertices = 4;
                rake.Lines[l] = line;
                // Alpha and width start at zero so each rake stays hidden until its start time.
                Fx.SetLine(line, Fx.CharizardFireMid, 0, 0);
            }
            rakes.Add(rake);
        }
        RoundEvents.Started += Kill; RoundEvents.Ended += Kill;
    }

    private void Kill() { if (this != null) Destroy(gameObject); }

    private void Update()
    {
        t += Time.deltaTime;
        if (t > 0.9f) { Destroy(gameObject); return; }
        // The sweep follows the caster's current position and facing; it falls back to the stored
        // point and direction once the caster is gone.
        Vector3 origin = caster != null ? caster.transform.position : at;
        Vector3 rakeFlat = flat;
        if (caster != null)
        {
            Vector3 f = DomainHelpers.Flat(caster.transform.forward);
            if (f.sqrMagnitude > 0.0001f) rakeFlat = f.normalized; // the radar sweep turns with his gaze
        }
        Vector3 side = Vector3.Cross(Vector3.up, rakeFlat).normalized;
        // Slashes are centred 1.1 up and 0.55 of reach in front of the origin.
        Vector3 centre = origin + Vector3.up * 1.1f + rakeFlat * (reach * 0.55f);
        foreach (var rake in rakes)
        {
            // p runs from 0 to 1 over 0.28 s after a rake's start; rakes that have not yet started
            // are skipped.
            float p = (t - rake.Start) / 0.28f;
            if (p < 0) continue;
            if (!rake.Played)
            {
                rake.Played = true;
                // Played ensures each rake's sound fires once, at the moment it first appears.
                Fx.PlaySound(sound, centre);
            }
            // Full alpha while drawing, then a fade over a further 0.4 of p, about 0.11 s. The
            // last rake is gone by 0.712 s, before the 0.9 s cutoff.
            float a = p < 1f ? 1f : Mathf.Clamp01(1 - (p - 1) * 2.5f);
            float grow = Mathf.Clamp01(p);
            // Each slash runs from high on one side (+0.7) to low on the other (-0.6), bowed
            // forward by a quarter of reach at its middle through the sine term.
            Vector3 start = centre + side * (rake.Side * reach * 0.5f) + Vector3.up * 0.7f;
            Vector3 end = centre - side * (rake.Side * reach * 0.5f) - Vector3.up * 0.6f;
            Vector3 curve = rakeFlat * (reach * 0.25f);
            for (int k = 0; k < 3; k++)
            {
                var line = rake.Lines[k];
                if (line == null) continue;
                // Lines k = 0, 1 and 2 are offset by k - 1 steps. The middle line is the unshifted
                // core line and the widest at 0.11; the outer two are 0.07.
                Vector3 off = (Vector3.up * 0.18f + side * 0.06f * rake.Side) * (k - 1);
                int n = line.positionCount;
                for (int i = 0; i < n; i++)
                {
                    // grow squeezes all points into the part of the stroke drawn so far, so the
                    // slash extends from its start instead of appearing whole.
                    float u = i / (float)(n - 1) * grow;
                    Vector3 pt = Vector3.Lerp(start, end, u) + curve * Mathf.Sin(u * Mathf.PI) + off;
                    line.SetPosition(i, pt);
                }
                Color color = k == 1 ? Fx.CharizardFireCore : Fx.CharizardFireMid;
                Fx.SetLine(line, color, a, 0.07f + 0.04f * (1 - Mathf.Abs(k - 1)));
            }
        }
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill;
    }
}

internal class CharizardSmokeFx : MonoBehaviour
{
    private Vector3 center;
    private float radius;
    private float until;
    private string key;
    private ParticleSystem ps;
    private float acc;
    private float nextHide;

    public static void Begin(Vector3 center, float radius, float seconds, int id)
    {
        var obj = new GameObject("MOD_CharizardSmoke").AddComponent<CharizardSmokeFx>();
        obj.center = center;
        // Radius is at least 1 and duration is clamped to 0.5–120 s. The per-id key lets
        // overlapping smoke areas hide and unhide the player independently.
        obj.radius = Mathf.Max(1f, radius);
        obj.until = Time.time + Mathf.Clamp(seconds, 0.5f, 120f);
        obj.key = "CharizardSmoke" + id;
        obj.transform.position = center;
        // Particles are created only when Fx.LineMaterial is present; otherwise ps stays null and
        // the area still hides the player without any puffs.
        if (Fx.LineMaterial != null)
        {
            obj.ps = Fx.NewParticles(obj.transform, "smoke", 500, -0.02f);
            var size = obj.ps.sizeOverLifetime; size.enabled = true;
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0, 0.5f, 1, 1.4f));
            // An opening burst of 90 puffs lasting 1.5 to 3 s each.
            for (int i = 0; i < 90; i++) obj.Puff(Random.Range(1.5f, 3f), true);
        }
        RoundEvents.Started += obj.Kill; RoundEvents.Ended += obj.Kill;
    }

    private void Kill() { if (this != null) Destroy(gameObject); }

    private void Puff(float life, bool burst)
    {
        Vector3 dir = Random.insideUnitSphere;
        // Vertical direction is forced upward and halved, so puffs never start below centre height
        // and spread mostly sideways.
        dir.y = Mathf.Abs(dir.y) * 0.5f;
        Vector3 pos = center + dir * radius * (burst ? 0.3f : 1f) + Vector3.up * Random.Range(0.2f, 2f);
        // Burst puffs start within 0.3 radius and rush outward at 0.9 radius per second. Later
        // puffs appear anywhere in the radius and drift at most 0.25 per second.
        Vector3 vel = burst ? DomainHelpers.Flat(dir).normalized * radius * 0.9f + Vector3.up * 0.3f :
            Random.insideUnitSphere * 0.25f;
        float g = Random.Range(0.06f, 0.16f);
        Fx.Emit(ps, pos, vel, radius * Random.Range(0.35f, 0.6f), life,
            new Color(g, g, g * 0.95f, Random.Range(0.55f, 0.8f)));
    }

    private void Update()
    {
        if (Time.time >= until)
        {
            if (ps != null) ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            Destroy(gameObject, 3f); // let live puffs finish
            enabled = false;
            return;
        }
        if (ps != null)
        {
            // Keeps the cloud topped up at 30 puffs per second using a carried fraction.
            acc += Time.deltaTime * 30f;
            while (acc >= 1f)
            {
                acc -= 1f;
                Puff(Random.Range(2f, 3.2f), false);
            }
        }
        // The hide check runs every 0.25 s rather than every frame.
        if (Time.time < nextHide) return;
        nextHide = Time.time + 0.25f;
        Pawn local = Pawn.LocalInstance;
        if (local == null || local.IsDead) return;
        Vector3 d = local.transform.position - center;
        // Hidden when the flat offset is within the radius and the height difference is under 3
        // units.
        if (MayuriKit.Flat(d).sqrMagnitude <= radius * radius && Mathf.Abs(d.y) < 3f)
            LocalHide.Add(local, key, 0.6f);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill;
        var local = Pawn.LocalInstance;
        // Removes this area's hide key from the local pawn when the effect ends, including early
        // ends through Kill.
        if (local != null) LocalHide.Remove(local, key);
    }
}
