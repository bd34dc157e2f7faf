/*
 * Init draws an expanding ground ring and a light at the centre. It then picks every living player
 * within the radius at that moment, giving each one two rings and spawning the game's heal effect
 * on them. Update advances t and calls Step, which grows the wave over 0.7 s with an ease-out,
 * dims the light, and keeps each recorded player's rings climbing and motes rising until the
 * object destroys itself at Life. The set of players is fixed at Init: players who walk out keep
 * their effects, and players whose pawn becomes null get their rings disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Reverse Cursed Technique: a wave expanding out to the heal radius, with rising rings and motes on each player inside it.</summary>
internal class YutaReverseFx : MonoBehaviour
{
    private const float Life = 1.8f;
    private Vector3 center;
    private float radius;
    private float t;
    private readonly List<Glow> glows = new List<Glow>();
    private LineRenderer wave;
    private ParticleSystem motes;
    private Light flash;

    public void Init(Vector3 center, float radius)
    {
        this.center = center;
        this.radius = radius;
        wave = Ring("wave");
        motes = Fx.NewParticles(transform, "motes", 500, -0.15f);

        // One light at the centre of the circle.
        var lightGo = new GameObject("flash");
        lightGo.transform.SetParent(transform, false);
        lightGo.transform.position = center + Vector3.up * 1.2f;
        flash = Fx.AddLight(lightGo, Fx.YutaPositive, radius + 4f);

        foreach (Pawn pawn in ShadowHelpers.Players())
        {
            if (pawn == null || pawn.IsDead)
            {
                continue;
            }

            // The distance is full 3D, so height difference counts toward the radius. A player
            // exactly on the edge is included.
            if ((pawn.transform.position - center).sqrMagnitude > radius * radius)
            {
                continue;
            }

            var g = new Glow
            {
                Pawn = pawn,
                A = Ring("ringA"),
                B = Ring("ringB"),
                FirstPerson = Bones.InFirstPerson(pawn),
            };
            glows.Add(g);
            // The game's own heal effect, once per recipient.
            try
            {
                if (GameParts.HealVfx != null && VfxManager.Instance != null)
                {
                    VfxManager.Instance.SpawnVfx(GameParts.HealVfx, pawn.transform.position,
                        Quaternion.identity, pawn.transform, 2f);
                }
            }
            catch (System.Exception)
            {
            }
        }

        // Step(0) lays out the wave and rings on the creation frame. A dt of zero emits no motes.
        Step(0f);
    }

    private LineRenderer Ring(string name)
    {
        LineRenderer lr = Fx.NewLine(transform, name);
        lr.sharedMaterial = Fx.SoftLine;
        lr.loop = true;
        lr.positionCount = 40;
        return lr;
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        t += dt;
        if (t >= Life)
        {
            Destroy(gameObject);
            return;
        }
        Step(dt);
    }

    private void Step(float dt)
    {
        // Expanding wave out to the radius, fading as it grows.
        float wa = Mathf.Clamp01(t / 0.7f);
        // Ease-out: at t = 0.35, wa is 0.5 and grow is 0.75, so the wave is three quarters of the
        // way from 0.3 to the radius.
        float grow = 1f - (1f - wa) * (1f - wa);
        Fx.Circle(wave, center + Vector3.up * 0.08f, Vector3.right, Vector3.forward,
            Mathf.Lerp(0.3f, radius, grow));
        // Opacity fades to zero as the wave reaches full size, while the width keeps a 0.04 floor.
        Fx.SetLine(wave, Fx.YutaPositive, 1f - wa, 0.45f * (1f - wa) + 0.04f);
        if (flash != null)
        {
            flash.intensity = 3f * (1f - Mathf.Clamp01(t / 0.7f));
        }

        foreach (Glow g in glows)
        {
            if (g.Pawn == null)
            {
                if (g.A != null)
                {
                    g.A.enabled = false;
                }
                if (g.B != null)
                {
                    g.B.enabled = false;
                }
                continue;
            }

            float ps = Mathf.Clamp(g.Pawn.transform.localScale.y, 0.2f, 3f);
            // Rings climb 1.1 times the pawn's scale in first person and 2 times in third person.
            float span = (g.FirstPerson ? 1.1f : 2f) * ps;
            Vector3 at = g.Pawn.transform.position;
            for (int i = 0; i < 2; i++)
            {
                LineRenderer lr = i == 0 ? g.A : g.B;
                // The two rings run half a cycle apart, and each loops every 1/0.9, about 1.11 s.
                float u = Mathf.Repeat(t * 0.9f + i * 0.5f, 1f);
                // Each ring fades in and out as it climbs; all fade out at the end.
                float life = Mathf.Sin(u * Mathf.PI) * (1f - Mathf.Clamp01((t - 1.3f) / 0.5f));
                Fx.Circle(lr, at + Vector3.up * (u * span), Vector3.right, Vector3.forward,
                    (0.6f - 0.15f * u) * ps);
                Fx.SetLine(lr, Fx.YutaPositive, 0.8f * life, 0.06f * ps);
            }
            // Roughly 25 motes per second per player while frames are shorter than 1/25 s. Slower
            // frames cap at one mote per frame.
            if (dt > 0f && Random.value < dt * 25f)
            {
                Vector2 o = Random.insideUnitCircle * 0.5f * ps;
                Fx.Emit(motes, at + new Vector3(o.x, Random.Range(0.1f, span), o.y),
                    Vector3.up * Random.Range(0.4f, 1.2f), Random.Range(0.04f, 0.1f) * ps,
                    Random.Range(0.6f, 1.1f), Random.value < 0.6f ? Fx.YutaPositive : Color.white);
            }
        }
    }

    private class Glow
    {
        public Pawn Pawn;
        public LineRenderer A;
        public LineRenderer B;
        public bool FirstPerson;
    }
}
