using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// A psychic grip on a held thing — swirling pink-and-purple motes around it and a wavering
/// thread to the caster. It ends when its time runs out or when a round starts or ends.
internal class AlakazamGripFx : MonoBehaviour
{
    Pawn caster;
    Transform target;
    Vector3 point;
    float until;
    ParticleSystem aura;
    LineRenderer thread;
    float t;

    public void Init(Pawn caster, Transform target, Vector3 point, float seconds)
    {
        this.caster = caster; this.target = target; this.point = point;
        // The grip lasts between 0.3 and 15 seconds.
        until = Time.time + Mathf.Clamp(seconds, 0.3f, 15f);
        aura = Fx.NewParticles(transform, "aura", 300, -0.05f);
        thread = Fx.NewLine(transform, "thread");
        thread.sharedMaterial = Fx.SoftLine; thread.positionCount = 12;
        // Both round events end the effect; the handlers are removed again in OnDestroy.
        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }
    /// <summary>
    /// Unity's null check is false for a destroyed object, so a second event does not destroy it
    /// twice.
    /// </summary>
    void Kill() { if (this != null) Destroy(gameObject); }
    void Update()
    {
        t += Time.deltaTime;
        if (Time.time >= until) { Destroy(gameObject); return; }
        // The grip hugs the held thing; the radius follows it.
        var center = point; float radius = 0.8f;
        if (target != null)
        {
            var vr = target.GetComponentInChildren<Renderer>();
            // The aura shell is clamped to 0.3–2.5 so tiny or huge objects still read.
            if (vr != null) { center = vr.bounds.center; radius = Mathf.Clamp(vr.bounds.extents.magnitude, 0.3f, 2.5f); }
            else center = target.position + Vector3.up * 0.8f;
        }
        for (int i = 0; i < 5; i++)
        {
            var d = Random.onUnitSphere;
            // Motes start on the shell and drift inward and slightly upward.
            Fx.Emit(aura, center + d * radius, (-d) * 0.3f + Vector3.up * 0.2f, Random.Range(0.08f, 0.2f), 0.5f,
                Random.value < 0.6f ? Fx.AlakazamPurple : Fx.AlakazamPink);
        }
        if (caster != null)
        {
            // A wavering psychic thread between the hand and the gripped thing.
            var mine = caster.transform.position + Vector3.up * 1.3f + caster.transform.forward * 0.4f;
            // If the thread runs straight up or down this cross product is zero and the thread
            // draws straight.
            var side = Vector3.Cross((center - mine).normalized, Vector3.up);
            int n = thread.positionCount;
            for (int i = 0; i < n; i++)
            {
                // positionCount is 12, so the divisor n - 1 is 11 and q runs exactly 0 to 1.
                float q = i / (float)(n - 1);
                // The sin(qπ) envelope pins both ends to zero, so the waver only bends the middle,
                // at most 0.12 to the side.
                thread.SetPosition(i, Vector3.Lerp(mine, center, q) + side * Mathf.Sin(q * Mathf.PI * 3f + t * 12f) * 0.12f * Mathf.Sin(q * Mathf.PI));
            }
            Fx.SetLine(thread, Fx.AlakazamPurple, 0.55f, 0.05f);
        }
        else thread.enabled = false;
    }
    /// <summary>
    /// Static events would otherwise keep calling Kill on a destroyed object.
    /// </summary>
    void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
}

/// A psychic sigil on the ground — a circle with an eye in it and an outer hand that unwinds
/// over the delay, then a sound, a shake, a burst and a fading pillar of light.
internal class AlakazamSigilFx : MonoBehaviour
{
    Vector3 spot;
    float delay, radius;
    FMODUnity.EventReference sound;
    LineRenderer circle, eye, hand, pillar;
    float t;
    bool burst;

    public void Init(Vector3 spot, float delay, float radius, FMODUnity.EventReference sound)
    {
        // The sigil is lifted 0.06 above the ground; the delay is at least 0.2 s so t / delay is
        // safe.
        this.spot = spot + Vector3.up * 0.06f; this.delay = Mathf.Max(0.2f, delay); this.radius = radius; this.sound = sound;
        circle = Line("circle", 48, true); eye = Line("eye", 32, true); hand = Line("hand", 24, false);
        pillar = Line("pillar", 2, false);
        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }
    LineRenderer Line(string name, int n, bool loop)
    {
        var l = Fx.NewLine(transform, name);
        l.sharedMaterial = Fx.SoftLine; l.positionCount = n; l.loop = loop;
        return l;
    }
    void Kill() { if (this != null) Destroy(gameObject); }
    void Update()
    {
        t += Time.deltaTime;
        // The whole sigil lives for the delay plus 0.8 s of pillar.
        if (t > delay + 0.8f) { Destroy(gameObject); return; }
        if (t < delay)
        {
            float appear = t / delay;
            // The circle with a pulsing pink eye drawn inside it.
            CharizardKitFx.Circle(circle, spot, radius, Vector3.right, Vector3.forward, 0f, 0f);
            Fx.SetLine(circle, Fx.AlakazamPurple, 0.9f, 0.07f);
            for (int i = 0; i < eye.positionCount; i++)
            {
                float a = i / (float)eye.positionCount * Mathf.PI * 2f;
                float cx = Mathf.Cos(a) * radius * 0.6f;
                // An ellipse 0.6 × radius wide and 0.25 × radius deep, narrowed toward its corners
                // into an eye shape.
                float cz = Mathf.Sin(a) * radius * 0.25f * (1f - 0.4f * Mathf.Abs(Mathf.Cos(a)));
                eye.SetPosition(i, spot + new Vector3(cx, 0f, cz));
            }
            Fx.SetLine(eye, Fx.AlakazamPink, 0.7f + 0.3f * Mathf.Sin(t * 10f), 0.05f);
            // The outer hand shrinks back as the delay runs out.
            for (int i = 0; i < hand.positionCount; i++)
            {
                // The hand covers (1 - appear) of a full turn from π/2; halfway through the delay
                // it spans 180°.
                float a = i / (float)(hand.positionCount - 1) * (1f - appear) * Mathf.PI * 2f + Mathf.PI / 2f;
                hand.SetPosition(i, spot + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius * 1.08f);
            }
            Fx.SetLine(hand, Fx.AlakazamGold, 0.9f, 0.09f);
        }
        else
        {
            if (!burst)
            {
                burst = true;
                Fx.PlaySound(sound, spot);
                Fx.Shake(spot, radius * 3f, 0.5f);
                CharizardKitFx.Burst(spot + Vector3.up * 0.8f, radius, Fx.AlakazamPink, Fx.AlakazamPurple, 90);
                // The eye and hand are no longer redrawn after the burst, so they are hidden.
                eye.enabled = false; hand.enabled = false;
            }
            // a runs 0 to 1 over the 0.8 s; the 8-unit pillar's width narrows from 0.6 × radius to
            // 0.3 × radius as it fades.
            float a = (t - delay) / 0.8f;
            pillar.SetPosition(0, spot + Vector3.up * 8f);
            pillar.SetPosition(1, spot);
            Fx.SetLine(pillar, Fx.AlakazamPink, 1f - a, radius * 0.6f * (1f - a * 0.5f));
            Fx.SetLine(circle, Fx.AlakazamPurple, 1f - a, 0.07f);
        }
    }
    void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
}
