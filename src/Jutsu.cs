/*
 * Two short-lived visual effects built from Fx helpers. One is a dark pool on the ground that
 * grows, wobbles, ripples and sheds wisps, then shrinks away. The other is a glowing hand-sign
 * outline in front of a pawn that ends in a burst of motes. Each is started by one Init call after
 * the component is added, advances its own timer t in Update, and destroys its GameObject when
 * that timer runs out.
 */
using System;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using YAPYAP;
using BepInEx;
using FMODUnity;
using HarmonyLib;
using Unity.Cinemachine;
using UnityEngine.Rendering.Universal;
using StudioEventEmitter = FMODUnity.StudioEventEmitter;

namespace JujutsuWand;

internal class MegumiPoolFx : MonoBehaviour
{
    float life, size, t;
    Transform disc;
    Material discMat;
    LineRenderer rim, ripple;
    ParticleSystem wisps;

    /// <summary>
    /// Clamps life to 0.3–60 s and size to 0.2–6 m and builds the disc, two 40-point looping lines
    /// and the wisp particles. It then calls Step so the geometry is set before the first Update;
    /// at t = 0 the radius is still zero.
    /// </summary>
    public void Init(Vector3 at, float life, float size)
    {
        transform.position = at;
        this.life = Mathf.Clamp(life, 0.3f, 60f);
        this.size = Mathf.Clamp(size, 0.2f, 6f);

        discMat = Fx.Tinted(new Color(0.02f, 0.01f, 0.04f, 0f));
        disc = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.up * 0.03f, new Vector3(0.01f, 0.004f, 0.01f), default, discMat).transform;

        rim = Fx.NewLine(transform, "rim");
        rim.sharedMaterial = Fx.SoftLine;
        rim.loop = true;
        rim.positionCount = 40;
        ripple = Fx.NewLine(transform, "ripple");
        ripple.sharedMaterial = Fx.SoftLine;
        ripple.loop = true;
        ripple.positionCount = 40;
        wisps = Fx.NewParticles(transform, "wisps", 120, -0.05f);
        Step();
    }

    void Update()
    {
        t += Time.deltaTime;
        if (t >= life) { Destroy(gameObject); return; }
        Step();
    }

    /// <summary>
    /// Everything scales by one envelope, k = grow * vanish. grow eases out over the first 0.3 s (t
    /// = 0.15 gives 0.5, then 1 − 0.25² ... that is 1 − 0.25 = 0.75), and vanish falls linearly to
    /// 0 over the last 0.4 s of life.
    /// </summary>
    void Step()
    {
        float grow = Mathf.Clamp01(t / 0.3f); grow = 1f - (1f - grow) * (1f - grow);
        float vanish = Mathf.Clamp01((life - t) / 0.4f);
        float k = grow * vanish;
        float r = size * k;
        Vector3 c = transform.position;

        disc.localScale = new Vector3(r * 2f, 0.004f, r * 2f);
        Fx.SetColor(discMat, new Color(0.02f, 0.01f, 0.04f, 0.93f * k));

        for (int i = 0; i < 40; i++)
        {
            float a = i / 40f * Mathf.PI * 2f;
            float wobble = 1f + 0.05f * Mathf.Sin(a * 5f + t * 6f);
            rim.SetPosition(i, c + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * r * wobble + Vector3.up * 0.05f);
        }
        Fx.SetLine(rim, MegumiShadow.Violet, 0.8f * k, 0.07f);

        // The ripple restarts about every 0.83 s, expanding from the center to r while its alpha
        // drops to zero; the 0.01 floor keeps the circle from collapsing to a point.
        float pulse = Mathf.Repeat(t * 1.2f, 1f);
        Fx.Circle(ripple, c + Vector3.up * 0.045f, Vector3.right, Vector3.forward, Mathf.Max(0.01f, r * pulse));
        Fx.SetLine(ripple, MegumiShadow.DeepViolet, 0.7f * k * (1f - pulse), 0.05f);

        // This roll happens once per frame, so the wisp count depends on frame rate; the chance
        // peaks at 50 % when k is 1.
        if (UnityEngine.Random.value < 0.5f * k)
        {
            var off = UnityEngine.Random.insideUnitCircle * r;
            Fx.Emit(wisps, c + new Vector3(off.x, 0.05f, off.y), Vector3.up * UnityEngine.Random.Range(0.4f, 1.2f),
                UnityEngine.Random.Range(0.08f, 0.2f), UnityEngine.Random.Range(0.5f, 1f),
                UnityEngine.Random.value < 0.6f ? new Color(0.05f, 0.02f, 0.1f, 0.8f) : new Color(0.45f, 0.25f, 0.85f, 0.7f));
        }
    }

    /// <summary>
    /// Releases the disc material that Init obtained; the lines use the shared SoftLine material
    /// and are left alone.
    /// </summary>
    void OnDestroy()
    {
        if (discMat != null) Destroy(discMat);
    }
}

internal class MegumiHandSignFx : MonoBehaviour
{
    /// <summary>
    /// A closed outline in meters before scaling: x runs along the pawn's side axis and y points
    /// upward.
    /// </summary>
    static readonly Vector2[] Outline = {
        new(-0.08f,-0.13f), new(-0.13f,0.01f), new(-0.11f,0.15f), new(-0.05f,0.25f),
        new(-0.01f,0.11f), new(0.06f,0.09f), new(0.2f,0.03f), new(0.23f,-0.01f),
        new(0.19f,-0.05f), new(0.06f,-0.08f), new(0f,-0.13f)
    };
    YAPYAP.Pawn pawn;
    float t;
    LineRenderer glow, core;
    ParticleSystem motes;
    bool burst;

    public void Init(YAPYAP.Pawn pawn)
    {
        this.pawn = pawn;
        glow = Line("glow", Fx.SoftLine);
        core = Line("core", Fx.LineMaterial);
        motes = Fx.NewParticles(transform, "motes", 80, -0.05f);
        Place(0f);
    }

    LineRenderer Line(string name, Material mat)
    {
        var l = Fx.NewLine(transform, name);
        l.sharedMaterial = mat;
        l.loop = true;
        l.positionCount = Outline.Length;
        return l;
    }

    /// <summary>
    /// k runs from 0 to 1 and grows the outline from 60 % to full size. It is anchored at the
    /// midpoint of the two Bones.Hand positions, pushed forward along the flattened facing. In
    /// first person it is closer and smaller (0.8×, 0.35 m ahead); for onlookers it is 1.4×, 0.25 m
    /// ahead and 0.1 m higher. Both are further scaled by the pawn's vertical scale, clamped to
    /// 0.3–3.
    /// </summary>
    void Place(float k)
    {
        if (pawn == null) return;
        Vector3 wrist = Bones.Hand(pawn, true);
        Vector3 elbow = Bones.Hand(pawn, false);
        Vector3 fwd = DomainHelpers.Flat(Bones.Facing(pawn));
        Vector3 side = Vector3.Cross(Vector3.up, fwd).normalized;
        bool self = Bones.InFirstPerson(pawn);
        float scale = Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 3f) * (self ? 0.8f : 1.4f);
        Vector3 point = (wrist + elbow) * 0.5f + fwd * (self ? 0.35f : 0.25f) * scale + Vector3.up * (self ? 0f : 0.1f) * scale;

        for (int i = 0; i < Outline.Length; i++)
        {
            Vector3 v = point + (side * Outline[i].x + Vector3.up * Outline[i].y) * scale * Mathf.Lerp(0.6f, 1f, k);
            glow.SetPosition(i, v);
            core.SetPosition(i, v);
        }
    }

    /// <summary>
    /// The outline draws in over 0.25 s and fades between 0.75 and 1.0 s. The object is removed at
    /// 1.3 s, or at once if the pawn is gone. Place runs every frame so the sign follows the pawn.
    /// </summary>
    void Update()
    {
        t += Time.deltaTime;
        if (t >= 1.3f || pawn == null) { Destroy(gameObject); return; }

        float draw = Mathf.Clamp01(t / 0.25f);
        float vanish = 1f - Mathf.Clamp01((t - 0.75f) / 0.25f);

        Place(draw);
        Fx.SetLine(glow, MegumiShadow.Violet, 0.9f * vanish, 0.09f);
        Fx.SetLine(core, Color.white, vanish, 0.02f);

        // A one-shot burst of 30 motes from random outline vertices; the burst flag keeps it from
        // repeating on later frames.
        if (!burst && t >= 0.8f)
        {
            burst = true;
            for (int i = 0; i < 30; i++)
            {
                Vector3 v = glow.GetPosition(UnityEngine.Random.Range(0, Outline.Length));
                Fx.Emit(motes, v, UnityEngine.Random.insideUnitSphere * 1.2f, UnityEngine.Random.Range(0.03f, 0.07f),
                    UnityEngine.Random.Range(0.3f, 0.6f), UnityEngine.Random.value < 0.5f ? Color.white : MegumiShadow.Violet);
            }
        }
    }
}
