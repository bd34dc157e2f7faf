/*
 * Builds three short-lived visual effects from line renderers, particles, lights and primitive
 * parts made through the Fx helpers: a heal pulse, a revive ritual circle and a portal with bony
 * hands. Each one is configured once by its Init call, which creates every child object. Update
 * then animates it from an accumulated time t until a fixed lifetime passes, and the GameObject
 * destroys itself along with its children. HealPulseFx also plays the game's heal effect on living
 * players inside its radius. ReviveRitualFx looks up the target pawn among Mirror's client-spawned
 * objects to place itself at the body. Init has to run before the first Update, because Update
 * draws into renderers that only Init creates.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Expanding rings and rising motes around the caster. Every living player in range
    // gets the game's heal effect and a sparkle.
    internal class HealPulseFx : MonoBehaviour
    {
        /// <summary>
        /// Total lifetime in seconds. The outer ring grows over the first 0.8 s, the inner ring
        /// between 0.15 and 0.95 s, and the flash fades within 0.6 s.
        /// </summary>
        const float Life = 1.6f;
        Vector3 center;
        /// <summary>
        /// t counts seconds since creation and is advanced in Update. radius is both the final ring
        /// size and the reach of the heal visuals.
        /// </summary>
        float radius, t;
        LineRenderer outer, inner;
        ParticleSystem motes;
        Light flash;

        /// <summary>
        /// Everything is placed from the center argument, not from this object's transform.
        /// </summary>
        public void Init(Vector3 center, float radius)
        {
            this.center = center;
            this.radius = radius;
            outer = Ring("outer");
            inner = Ring("inner");
            motes = Fx.NewParticles(transform, "motes", 600, -0.12f);
            // Emits 90 motes at random points in a disc of the given radius, 0.1 above the centre,
            // each rising at 0.5 to 1.8 units per second, with an even split between green and
            // purple.
            for (int i = 0; i < 90; i++)
            {
                var d = UnityEngine.Random.insideUnitCircle * radius;
                Fx.Emit(motes, center + new Vector3(d.x, 0.1f, d.y),
                    Vector3.up * UnityEngine.Random.Range(0.5f, 1.8f),
                    UnityEngine.Random.Range(0.04f, 0.12f),
                    UnityEngine.Random.Range(0.8f, 1.5f),
                    UnityEngine.Random.value < 0.5f ? Fx.ShadowGreen : Fx.ShadowPurple);
            }

            var flashGo = new GameObject("flash");
            flashGo.transform.SetParent(transform, false);
            flashGo.transform.position = center + Vector3.up;
            // The light reaches 4 units beyond the pulse radius. Update drives its intensity down
            // to zero.
            flash = Fx.AddLight(flashGo, Fx.ShadowGreen, radius + 4f);

            // Visual-only swell effect on every player in range, including the caller.
            foreach (var p in ShadowHelpers.Players())
            {
                // Null entries and dead players get neither the heal effect nor the sparkle.
                if (p == null || p.IsDead) continue;
                // Compares squared distances to avoid a square root. With radius 5 the limit is
                // 25, so a player 4.9 away (24.01) is included and one 5.1 away (26.01) is not.
                // The distance is 3D, so a height difference counts too.
                if ((p.transform.position - center).sqrMagnitude > radius * radius) continue;
                // Any exception from spawning the game's effect is swallowed, so one failing
                // player cannot stop the loop or skip the sparkle below.
                try
                {
                    if (GameParts.HealVfx != null && VfxManager.Instance != null)
                        VfxManager.Instance.SpawnVfx(GameParts.HealVfx, p.transform.position,
                            Quaternion.identity, p.transform, 2f);
                }
                catch (Exception) { }
                // The sparkle runs even when the game's heal effect is missing.
                Fx.Sparkle(p.transform.position, Fx.ShadowGreen, 0.7f);
            }
        }

        /// <summary>
        /// Shared setup for both rings: a closed 64-point loop using the soft line material.
        /// </summary>
        LineRenderer Ring(string name)
        {
            var line = Fx.NewLine(transform, name);
            line.sharedMaterial = Fx.SoftLine;
            line.loop = true;
            line.positionCount = 64;
            return line;
        }

        void Update()
        {
            t += Time.deltaTime;
            // Returning right after Destroy keeps the rest of this frame's drawing from running on
            // an object that is being removed.
            if (t >= Life) { Destroy(gameObject); return; }

            // This is a quadratic ease-out: u runs from 0 to 1 over 0.8 s, and e = 1-(1-u)^2. At t
            // = 0.4, u = 0.5 and e = 0.75, so the ring has done three quarters of its growth from
            // 0.3 to radius in half the time.
            float u = Mathf.Clamp01(t / 0.8f), e = 1f - (1f - u) * (1f - u);
            Fx.Circle(outer, center + Vector3.up * 0.08f, Vector3.right, Vector3.forward,
                Mathf.Lerp(0.3f, radius, e));
            // Both numeric arguments shrink as u rises. The second keeps a floor of 0.05 after the
            // ring finishes growing.
            Fx.SetLine(outer, Fx.ShadowPurple, 1f - u, 0.5f * (1f - u) + 0.05f);

            // The inner ring lags by 0.15 s. v stays 0 until t = 0.15 and reaches 1 at 0.95, and
            // the ring ends at 92% of radius so it stays inside the outer one.
            float v = Mathf.Clamp01((t - 0.15f) / 0.8f), ev = 1f - (1f - v) * (1f - v);
            Fx.Circle(inner, center + Vector3.up * 0.12f, Vector3.right, Vector3.forward,
                Mathf.Lerp(0.2f, radius * 0.92f, ev));
            // The (v > 0) factor zeroes the first value during the 0.15 s delay. Without it, 1-v
            // would be 1 and the inner ring would show at full strength before it starts growing.
            Fx.SetLine(inner, Fx.ShadowGreen, (1f - v) * (v > 0f ? 1f : 0f), 0.25f * (1f - v) + 0.03f);

            // Intensity falls linearly from 4 to 0 over 0.6 s and then stays at 0 until the object
            // is destroyed.
            if (flash != null) flash.intensity = 4f * (1f - Mathf.Clamp01(t / 0.6f));
        }
    }

    // Ritual circle at the target's body: spinning runes, spiralling tendrils and a
    // growing pillar of light over the length of the ritual.
    internal class ReviveRitualFx : MonoBehaviour
    {
        /// <summary>
        /// TendrilPoints is also the length of the pts buffer that Update refills for each tendril
        /// every frame.
        /// </summary>
        const int Tendrils = 6;
        const int TendrilPoints = 14;
        uint targetId;
        Vector3 at;
        /// <summary>
        /// ritual is the ritual length in seconds. The effect fades out over the 0.8 s after it and
        /// is destroyed at ritual + 0.9.
        /// </summary>
        float ritual, t;
        Pawn pawn;
        LineRenderer circle, runes, pillar;
        readonly List<LineRenderer> tendrils = new List<LineRenderer>();
        readonly Vector3[] pts = new Vector3[TendrilPoints];
        ParticleSystem mist;
        Light glow;
        GameObject chant;

        public void Init(uint targetId, Vector3 at, float ritual)
        {
            this.targetId = targetId;
            // The floor of 0.1 keeps t / ritual in Update finite even if a zero or negative length
            // is passed.
            this.ritual = Mathf.Max(0.1f, ritual);
            // If the id is not among the client-spawned objects, pawn stays null and the passed
            // position is used instead.
            if (Mirror.NetworkClient.spawned.TryGetValue(targetId, out var ni) && ni != null)
                pawn = ni.GetComponent<Pawn>();
            // After this line the field this.at, not the at parameter, holds the placement. The
            // rest of Init uses the field.
            this.at = Combat.GroundBelow(
                pawn != null ? ShadowHelpers.BodyOf(pawn) + Vector3.up * 0.5f : at + Vector3.up * 0.5f,
                pawn != null ? pawn.transform : null, 3f);

            circle = Line("circle", 64, true);
            runes = Line("runes", 48, true);
            pillar = Line("pillar", 2, false);
            // Six open 14-point lines, one per tendril.
            for (int i = 0; i < Tendrils; i++) tendrils.Add(Line("tendril", TendrilPoints, false));

            mist = Fx.NewParticles(transform, "mist", 400, -0.06f);
            var glowGo = new GameObject("glow");
            glowGo.transform.SetParent(transform, false);
            glowGo.transform.position = this.at + Vector3.up * 1.2f;
            glow = Fx.AddLight(glowGo, Fx.ShadowGreen, 7f);

            // The game's chant effect is spawned unparented and given the ritual length plus 0.5
            // s. Failures are swallowed so the drawn effect still runs.
            try
            {
                if (GameParts.ChantVfx != null && VfxManager.Instance != null)
                    chant = VfxManager.Instance.SpawnVfx(GameParts.ChantVfx, this.at,
                        Quaternion.identity, null, this.ritual + 0.5f);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same setup as HealPulseFx.Ring, but the point count and looping are configurable.
        /// </summary>
        LineRenderer Line(string name, int points, bool loop)
        {
            var line = Fx.NewLine(transform, name);
            line.sharedMaterial = Fx.SoftLine;
            line.positionCount = points;
            line.loop = loop;
            return line;
        }

        void Update()
        {
            t += Time.deltaTime;
            // A lifetime of ritual + 0.9 covers the 0.8 s fade after the ritual plus a 0.1 s
            // margin.
            if (t >= ritual + 0.9f) { Destroy(gameObject); return; }

            // build ramps from 0 to 1 over the first 0.4 s, fade drops from 1 to 0 between ritual
            // and ritual + 0.8, and f is their product. With ritual = 3: f = 0.5 at t = 0.2, 1
            // from 0.4 to 3, 0.5 at 3.4, and 0 at 3.8.
            float build = Mathf.Clamp01(t / 0.4f);
            float fade = 1f - Mathf.Clamp01((t - ritual) / 0.8f);
            float f = build * fade;
            // The radius depends only on build, so it stays at full size while everything fades.
            float radius = 1.3f * build;

            Fx.Circle(circle, at + Vector3.up * 0.05f, Vector3.right, Vector3.forward, radius);
            Fx.SetLine(circle, Fx.ShadowPurple, f, 0.12f);

            // 48 rune ticks inside the ring, every 4th pulled further in, spinning slowly.
            for (int i = 0; i < 48; i++)
            {
                // The negative time term spins the runes at 0.8 rad/s, opposite to the tendrils,
                // which add t * 1.6.
                float a = i / 48f * Mathf.PI * 2f - t * 0.8f;
                // At the full radius of 1.3, ticks sit at 0.936 and 1.066.
                float r = radius * (i % 4 == 0 ? 0.72f : 0.82f);
                runes.SetPosition(i, at + new Vector3(Mathf.Cos(a) * r, 0.06f, Mathf.Sin(a) * r));
            }
            Fx.SetLine(runes, Fx.ShadowGreen, 0.8f * f, 0.06f);

            // grow goes from 0 to 1 over the whole ritual. It drives tendril height, pillar length
            // and width, and glow strength.
            float grow = Mathf.Clamp01(t / ritual);
            for (int i = 0; i < Tendrils; i++)
            {
                // Base angles are a sixth of a turn apart.
                float baseA = i / (float)Tendrils * Mathf.PI * 2f;
                for (int p = 0; p < TendrilPoints; p++)
                {
                    float frac = p / (float)(TendrilPoints - 1);
                    float a = baseA + frac * 2.4f + t * 1.6f;
                    // Each tendril spirals 2.4 rad from base to tip while its radius narrows from
                    // 1.1 to 0.25. Its tip height grows from 0.4 to 2.2 as grow rises.
                    float r = Mathf.Lerp(1.1f, 0.25f, frac) * build;
                    pts[p] = at + new Vector3(Mathf.Cos(a) * r, frac * (0.4f + 1.8f * grow), Mathf.Sin(a) * r);
                }
                tendrils[i].SetPositions(pts);
                // Alternates between purple and dark tendrils by index.
                Fx.SetLine(tendrils[i], i % 2 == 0 ? Fx.ShadowPurple : Fx.ShadowDark, 0.85f * f, 0.09f);
            }

            pillar.SetPosition(0, at);
            // The pillar grows from 0.5 to 4 units tall over the ritual.
            pillar.SetPosition(1, at + Vector3.up * (0.5f + 3.5f * grow));
            Fx.SetLine(pillar, Fx.ShadowGreen, 0.55f * f, 0.9f * grow + 0.1f);

            // Glow rises from 1.5 to 4.5 with grow, scaled by f.
            if (glow != null) glow.intensity = (1.5f + 3f * grow) * f;

            // This is an 80% chance per frame, so the mist rate scales with frame rate.
            if (UnityEngine.Random.value < 0.8f)
            {
                var d = UnityEngine.Random.insideUnitCircle * radius;
                Fx.Emit(mist, at + new Vector3(d.x, 0.1f, d.y),
                    Vector3.up * UnityEngine.Random.Range(0.4f, 1.4f),
                    UnityEngine.Random.Range(0.15f, 0.4f),
                    UnityEngine.Random.Range(0.7f, 1.3f),
                    UnityEngine.Random.value < 0.5f ? new Color(0.3f, 0.1f, 0.5f, 0.55f) : new Color(0.05f, 0.02f, 0.08f, 0.6f));
            }
        }
    }

    // A dark ground disc with a spinning rune ring and 3 bony hands clawing up out of it.
    internal class RaisePortalFx : MonoBehaviour
    {
        Vector3 at;
        float riseAt, t, life;
        Transform disc;
        LineRenderer ring, runes;
        ParticleSystem mist;
        Material discMat, boneMat;
        Light glow;
        readonly List<Transform> hands = new List<Transform>();
        readonly List<float> handPhase = new List<float>();

        /// <summary>
        /// riseAt is the time in seconds, relative to this effect, after which the hands sink away.
        /// The whole effect lasts riseAt + 2.4.
        /// </summary>
        public void Init(Vector3 at, float riseAt)
        {
            this.at = at;
            this.riseAt = riseAt;
            life = riseAt + 2.4f;
            // The hands and glow are placed through localPosition, so they sit relative to this
            // point.
            transform.position = at;

            // The disc starts fully transparent at a tiny scale. Update sets both its size and its
            // alpha.
            discMat = Fx.Tinted(new Color(0.05f, 0f, 0.08f, 0f));
            disc = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.up * 0.03f,
                new Vector3(0.01f, 0.01f, 0.01f), Vector3.zero, discMat).transform;

            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine; ring.loop = true; ring.positionCount = 48;
            runes = Fx.NewLine(transform, "runes");
            runes.sharedMaterial = Fx.SoftLine; runes.loop = true; runes.positionCount = 40;
            mist = Fx.NewParticles(transform, "mist", 300, -0.05f);
            var glowGo = new GameObject("glow");
            glowGo.transform.SetParent(transform, false);
            glowGo.transform.localPosition = Vector3.up * 0.4f;
            glow = Fx.AddLight(glowGo, Fx.ShadowPurple, 5f);

            boneMat = Fx.Solid(Fx.BoneWhite, 0.15f, false);
            // Places three hands a third of a turn apart, each with up to 0.1 turn (36°) of random
            // jitter, at 0.45 from the centre. Each hand's yaw comes from its angle.
            for (int i = 0; i < 3; i++)
            {
                float a = (i / 3f + UnityEngine.Random.value * 0.1f) * Mathf.PI * 2f;
                var hand = new GameObject("hand").transform;
                hand.SetParent(transform, false);
                hand.localPosition = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.45f;
                hand.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg + 90f, 0f);

                // Forearm pointing up through the ground, palm, 4 fingers.
                Fx.Bone(hand, new Vector3(0f, -0.6f, 0f), new Vector3(0f, -0.15f, 0f), 0.045f, boneMat);
                Fx.Part(hand, PrimitiveType.Sphere, new Vector3(0f, -0.1f, 0f), new Vector3(0.11f, 0.08f, 0.06f), Vector3.zero, boneMat);
                for (int f = 0; f < 4; f++)
                {
                    // The four fingers sit at x = -0.045, -0.015, 0.015 and 0.045. Each finger is
                    // two bones that splay slightly outward.
                    float fx = (f - 1.5f) * 0.03f;
                    Fx.Bone(hand, new Vector3(fx, -0.07f, 0f), new Vector3(fx * 1.4f, 0.06f, 0.03f), 0.016f, boneMat);
                    Fx.Bone(hand, new Vector3(fx * 1.4f, 0.06f, 0.03f), new Vector3(fx * 1.5f, 0.11f, 0.07f), 0.014f, boneMat);
                }
                // Hands start at zero scale and are scaled in by Update.
                hand.localScale = Vector3.zero;
                hands.Add(hand);
                // A random phase of 0 to 6 rad keeps the three hands from swaying in sync.
                handPhase.Add(UnityEngine.Random.value * 6f);
            }
        }

        void Update()
        {
            t += Time.deltaTime;
            if (t >= life) { Destroy(gameObject); return; }

            // pop rises over 0.35 s and falls over the last 0.5 s. With riseAt = 1, life is 3.4,
            // and pop drops from 1 at t = 2.9 to 0 at 3.4.
            float pop = Mathf.Clamp01(t / 0.35f) * Mathf.Clamp01((life - t) / 0.5f);
            float radius = 0.85f * pop;
            // The disc's diameter is twice the radius, reaching 1.7 at full size.
            disc.localScale = new Vector3(radius * 2f, 0.01f, radius * 2f);
            Fx.SetColor(discMat, new Color(0.05f, 0f, 0.08f, 0.92f * pop));

            Fx.Circle(ring, at + Vector3.up * 0.05f, Vector3.right, Vector3.forward, radius);
            Fx.SetLine(ring, Fx.ShadowPurple, pop, 0.12f);
            // 40 rune ticks spinning just outside the ring; every 3rd sits further out.
            for (int i = 0; i < 40; i++)
            {
                float a = i / 40f * Mathf.PI * 2f + t * 1.2f;
                // At the full radius of 0.85, ticks sit at 0.918 and about 1.003.
                float r = radius * (i % 3 == 0 ? 1.18f : 1.08f);
                runes.SetPosition(i, at + new Vector3(Mathf.Cos(a) * r, 0.06f, Mathf.Sin(a) * r));
            }
            Fx.SetLine(runes, Fx.ShadowGreen, 0.8f * pop, 0.05f);

            if (glow != null) glow.intensity = 3f * pop;

            // A 70% chance per frame, so the mist density depends on frame rate.
            if (UnityEngine.Random.value < 0.7f)
            {
                var d = UnityEngine.Random.insideUnitCircle * radius;
                Fx.Emit(mist, at + new Vector3(d.x, 0.05f, d.y),
                    Vector3.up * UnityEngine.Random.Range(0.3f, 1f),
                    UnityEngine.Random.Range(0.1f, 0.3f),
                    UnityEngine.Random.Range(0.6f, 1.1f),
                    UnityEngine.Random.value < 0.5f ? new Color(0.35f, 0.08f, 0.55f, 0.75f) : new Color(0f, 0f, 0f, 0.75f));
            }

            // Hands claw up from -0.25 to +0.25 over ~0.15..0.5s, sway, and shrink away
            // shortly after riseAt.
            float handIn = Mathf.Clamp01((t - 0.15f) / 0.35f) * (1f - Mathf.Clamp01((t - riseAt - 0.3f) / 0.4f));
            // handIn returns to 0 at riseAt + 0.7. With riseAt = 1.2, the hands are fully up from
            // 0.5 s to 1.5 s and gone by 1.9 s, well before the effect ends at 3.6.
            for (int i = 0; i < hands.Count; i++)
            {
                var h = hands[i];
                h.localScale = Vector3.one * handIn;
                // Keeps the x and z set in Init and moves only the height, from -0.25 to +0.25.
                h.localPosition = new Vector3(h.localPosition.x, -0.25f + 0.5f * handIn, h.localPosition.z);
                float sway = Mathf.Sin(t * 7f + handPhase[i]) * 20f;
                // Reading the yaw back from localEulerAngles keeps each hand's facing from Init.
                // The pitch sways by ±20° and roll is forced to 0.
                h.localRotation = Quaternion.Euler(sway, h.localEulerAngles.y, 0f);
            }
        }

        /// <summary>
        /// Both materials are created at runtime in Init and are destroyed here with the effect.
        /// </summary>
        void OnDestroy()
        {
            if (discMat != null) Destroy(discMat);
            if (boneMat != null) Destroy(boneMat);
        }
    }
}
