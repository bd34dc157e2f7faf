using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand;

// Kakuzu's Heart: five sinew threads reach out from the caster and wrap the
// target. At killAt the heart tears free and is carried back along the
// threads to the caster's chest; at healAt it arrives with a healing flash,
// and the threads let go and coil back.
internal class KakuzuHeartFx : MonoBehaviour
{
    /// <summary>
    /// Reach also serves as the seconds a thread takes to extend, the smallest caster scale used
    /// for sizing, and the tail wait before the effect is destroyed.
    /// </summary>
    const float Reach = 0.3f;
    const float Retract = 0.35f;  // seconds for a thread to let go and coil back

    YAPYAP.Pawn caster;
    Transform target;
    uint targetId;
    Vector3 lastAim;
    Vector3 offset;
    bool haveOffset;
    float killAt, healAt;  // when the heart tears / when it's back
    float t;
    float radius;
    bool torn, arrived;
    EventReference impact, healSound;
    readonly List<KakuzuThread> threads = new();
    readonly List<Material> materials = new();
    Transform heart;       // the heart, shown once it tears free
    Vector3 heartFrom;     // where the wrap was when the heart let go
    ParticleSystem drops;  // blood drops

    public void Init(YAPYAP.Pawn caster, uint npcId, Vector3 at,
                     float killAt, float healAt,
                     EventReference impact, EventReference healSound)
    {
        this.caster = caster;
        targetId = npcId;
        lastAim = at;
        // The tear waits at least 0.4 s, and the heal lands at least 0.15 s after it, so the carry
        // span (healAt - killAt) used below is never zero. For example, killAt 0.2 and healAt 0.3
        // become 0.4 and 0.55.
        this.killAt = Mathf.Max(0.4f, killAt);
        this.healAt = Mathf.Max(this.killAt + 0.15f, healAt);
        this.impact = impact;
        this.healSound = healSound;
        target = KakuzuTarget.Find(npcId);
        // If the monster can't be found yet, the wrap uses a 0.4 radius.
        radius = target != null ? KakuzuTarget.WrapRadius(target) : 0.4f;
        float s = caster != null ? Mathf.Clamp(caster.transform.lossyScale.y, Reach, 3f) : 1f;

        // Five threads, spread across the width of the wrap.
        for (int i = 0; i < 5; i++)
        {
            // The sideways offsets run from -0.4 to +0.4 of the radius. With radius 0.5 they are
            // -0.2, -0.1, 0, 0.1 and 0.2.
            threads.Add(new KakuzuThread(transform,
                UnityEngine.Random.Range(0.024f, 0.034f) * s,
                (i / 4f - 0.5f) * radius * 0.8f));
        }

        // The heart these threads will carry: glowing red, with a dark vessel on top.
        var glow = Fx.Solid(Fx.KakuzuHeartRed, 0.9f);
        var deep = Fx.Solid(new Color(0.4f, 0.03f, 0.05f, 1f), 0.4f);
        materials.Add(glow);
        materials.Add(deep);
        heart = new GameObject("heart").transform;
        heart.SetParent(transform, false);
        Fx.Part(heart, PrimitiveType.Sphere, new Vector3(-0.055f, 0.03f, 0f),
                new Vector3(0.13f, 0.13f, 0.11f), Vector3.zero, glow);
        Fx.Part(heart, PrimitiveType.Sphere, new Vector3(0.055f, 0.03f, 0f),
                new Vector3(0.13f, 0.13f, 0.11f), Vector3.zero, glow);
        Fx.Part(heart, PrimitiveType.Cube, new Vector3(0f, -0.045f, 0f),
                new Vector3(0.12f, 0.12f, 0.1f), new Vector3(0, 0, 45f), glow);
        Fx.Part(heart, PrimitiveType.Cylinder, new Vector3(0.02f, 0.11f, 0f),
                new Vector3(0.035f, 0.04f, 0.035f), new Vector3(0, 0, -15f), deep);
        heart.gameObject.SetActive(false);

        // Blood: a spurt when the heart tears, and a trickle while it is carried.
        drops = Fx.NewParticles(transform, "drops", 120, 0.6f);
    }

    Vector3 Chest()
    {
        // Without a caster the heart returns to the last wrap point.
        if (caster == null) return lastAim;
        // In first person the end point is half a unit ahead along the facing and 0.35 below the
        // look origin, not at the chest bone.
        if (Bones.InFirstPerson(caster))
            return caster.LookOrigin + Bones.Facing(caster) * 0.5f
                   - Vector3.up * Retract;
        return Bones.Position(caster, HumanBodyBones.Chest);
    }

    void LateUpdate()
    {
        float dt = Time.deltaTime;
        t += dt;

        // The target is looked up again only until the tear. After that the wrap point is frozen
        // at lastAim.
        if (target == null && targetId != 0 && !torn)
            target = KakuzuTarget.Find(targetId);
        Vector3 center = target != null && !torn
            ? KakuzuTarget.Center(target, lastAim, ref offset, ref haveOffset)
            : lastAim;
        lastAim = center;
        Vector3 chest = Chest();

        // This runs once, because torn is set before anything else.
        if (!torn && t >= killAt)
        {
            torn = true;
            heartFrom = center;
            heart.gameObject.SetActive(true);
            Fx.PlayQuiet(impact, center, 0.9f);
            Fx.Shake(center, 8f, 0.14f);
            for (int i = 0; i < 30; i++)
                Fx.Emit(drops, center + UnityEngine.Random.insideUnitSphere * 0.2f,
                    UnityEngine.Random.insideUnitSphere * 2.2f + Vector3.up,
                    UnityEngine.Random.Range(0.04f, 0.1f),
                    UnityEngine.Random.Range(0.4f, 0.8f),
                    UnityEngine.Random.value < 0.5f
                        ? Fx.KakuzuHeartRed : new Color(0.25f, 0.02f, 0.04f, 1f));
        }

        // Where the threads end: the wrapped target, or the heart while it
        // is carried home.
        Vector3 threadEnd = center;
        float threadReach = radius;
        if (torn && !arrived)
        {
            float k = Mathf.Clamp01((t - killAt) / (healAt - killAt));
            float u = k * k * (3f - 2f * k);  // ease in/out across the carry
            // The arc peaks 0.4 above the straight path at the middle of the carry (u = 0.5).
            Vector3 pos = Vector3.Lerp(heartFrom, chest, u)
                        + Vector3.up * (0.4f * Mathf.Sin(u * Mathf.PI));
            heart.position = pos;
            heart.rotation = Quaternion.LookRotation(
                DomainHelpers.Flat(chest - heartFrom).sqrMagnitude > 1e-4f
                    ? DomainHelpers.Flat(chest - heartFrom) : Vector3.forward);
            // A living heart beats: quick and small.
            float beat = 1f + 0.18f * Mathf.Max(0f, Mathf.Sin(t * 18f));
            float scale = caster != null ? Mathf.Clamp(caster.transform.lossyScale.y, Reach, 3f) : 1f;
            heart.localScale = Vector3.one * beat * scale
                             * Mathf.Lerp(1.4f, 0.9f, u);  // shrinks as it nears home
            threadEnd = pos;
            threadReach = 0.12f * scale;
            // A frame's chance is dt * 20, which gives about 20 drops a second. At 20 fps or less
            // it emits every frame.
            if (UnityEngine.Random.value < dt * 20f)
                Fx.Emit(drops, pos, UnityEngine.Random.insideUnitSphere * 0.4f,
                        UnityEngine.Random.Range(0.03f, 0.06f), 0.4f,
                        Fx.KakuzuHeartRed);
        }

        // This comes after the carry block, so the heart is hidden at its final position.
        if (torn && !arrived && t >= healAt)
        {
            arrived = true;
            heart.gameObject.SetActive(false);
            // Home: a green flash and the heal sound at the chest.
            Fx.Sparkle(chest, new Color(0.45f, 1f, 0.5f, 1f), 0.8f);
            Fx.PlayQuiet(healSound, chest, 0.8f);
        }

        // The wrap: out, then held (or carried, once torn), then coiling back.
        for (int i = 0; i < threads.Count; i++)
        {
            // Each thread lags 0.03 s behind the one before it, so the fifth starts 0.12 s late.
            float t0 = t - i * 0.03f;
            float extend, hold, offset;
            if (t0 < Reach)
            {
                float k = Mathf.Clamp01(t0 / Reach);
                // Ease-out: fast at first, slowing as the thread reaches full length.
                extend = 1f - (1f - k) * (1f - k);
                hold = 0f;  offset = 0.25f * (1f - k) + 0.05f;
            }
            else if (t0 < healAt)
            {
                extend = 1f;
                // Hold ramps from 0 to 1 over 0.2 s once the thread is fully out.
                hold = Mathf.Clamp01((t0 - Reach) / 0.2f);
                offset = 0.03f;
            }
            else
            {
                float k = Mathf.Clamp01((t0 - healAt) / Retract);
                extend = 1f - k;  hold = 0f;  offset = 0.05f + 0.2f * k;
            }
            // The first thread starts at the chest; the others start at body points.
            Vector3 handAt = i == 0 ? chest
                : KakuzuTarget.BodyPoint(caster, i, chest);
            threads[i].Set(handAt, threadEnd, extend, hold, threadReach, offset,
                           t + i * 0.41f, 1f);
        }

        // The last thread finishes coiling back at healAt + 0.12 + 0.35 = healAt + 0.47. This wait
        // of healAt + 0.65 covers that.
        if (t > healAt + Retract + Reach)
            Destroy(gameObject);
    }

    void OnDestroy()
    {
        foreach (var m in materials)
            if (m != null) Destroy(m);
    }
}
