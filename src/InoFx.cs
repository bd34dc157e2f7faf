/*
 * Draws three visual effects for the Ino spells, each on its own GameObject that a static Begin
 * call creates, extends or replaces. Each one keeps a local clock t that advances in LateUpdate,
 * fades in over its first fraction of a second, and fades out and destroys itself once an end time
 * has been recorded. InoDazeFx and InoMedicalFx track running instances in static dictionaries,
 * and InoLinkFx in one static instance, so a repeat call reuses or replaces what is running.
 * OnDestroy removes the entry only if it still points at itself, and frees the tinted material
 * that each effect creates. Geometry comes from the Fx helpers, and positions come from Bones and
 * Transmute.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using BepInEx;
using BepInEx.Logging;
using YAPYAP;


namespace JujutsuWand
{
    // Ino's daze marker over a mind-controlled target: three orbiting orbs and a tilted halo.
    internal class InoDazeFx : MonoBehaviour
    {
        /// <summary>
        /// Number of points in the closed halo loop, spaced 360/22 ≈ 16.4 degrees apart.
        /// </summary>
        const int HaloSegments = 22;

        // Keyed by the network id, so a recast on the same target extends the aura that is still running.
        static readonly Dictionary<uint, InoDazeFx> Active = new Dictionary<uint, InoDazeFx>();

        /// <summary>
        /// Does nothing for id 0 or for an id the client hasn't spawned. If an entry exists and has
        /// not started fading (endT still negative), only its end time is pushed out, never
        /// shortened. An entry that is already fading, or already destroyed, is replaced by a new
        /// object.
        /// </summary>
        public static void Begin(uint id, float seconds)
        {
            if (id == 0 || !NetworkClient.spawned.TryGetValue(id, out var identity) || identity == null) return;
            if (Active.TryGetValue(id, out var prev) && prev != null && prev.endT < 0f)
            {
                prev.until = Mathf.Max(prev.until, Time.time + seconds);
                return;
            }
            var g = new GameObject("MOD_InoDaze");
            var fx = g.AddComponent<InoDazeFx>();
            fx.id = id;
            fx.npc = identity.GetComponent<NpcBehaviour>();
            // The NPC is preferred; a Pawn is looked up only when there is no NpcBehaviour, so at
            // most one of the two is set. LateUpdate picks its branch from whichever one that is.
            fx.pawn = fx.npc == null ? identity.GetComponent<Pawn>() : null;
            fx.until = Time.time + seconds;
            fx.Build();
            Active[id] = fx;
        }

        uint id;
        NpcBehaviour npc;
        Pawn pawn;
        float until;
        /// <summary>
        /// Local time at which the fade-out began; -1 means the effect is still running. Begin and
        /// LateUpdate both test its sign.
        /// </summary>
        float endT = -1f;
        float t;

        readonly Transform[] orbs = new Transform[3];
        /// <summary>
        /// Starts at 0, so the first LateUpdate recomputes the NPC bounds.
        /// </summary>
        float nextBounds;
        Bounds bounds;
        Material orbMat;
        LineRenderer halo;

        void Build()
        {
            // Without the shared line material nothing is built. halo stays null, so LateUpdate
            // returns after its fade bookkeeping, and the object still ends and destroys itself on
            // schedule.
            if (Fx.LineMaterial == null) return;
            orbMat = Fx.Tinted(new Color(0.88f, 0.72f, 1f, 0.9f));
            for (int i = 0; i < orbs.Length; i++)
                orbs[i] = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.08f, Vector3.zero, orbMat).transform;
            halo = Fx.NewLine(transform, "halo");
            halo.loop = true;
            halo.positionCount = HaloSegments;
            if (npc != null)
                bounds = Transmute.BoundsOf(npc.gameObject);
        }

        /// <summary>
        /// An NPC counts as gone when it is killed or inactive; a pawn counts as gone when it is
        /// destroyed or dead. If neither reference is set, the target counts as gone.
        /// </summary>
        bool TargetGone()
        {
            if (npc != null)
                return npc.IsKilled || !npc.gameObject.activeInHierarchy;
            return pawn == null || pawn.IsDead;
        }

        void LateUpdate()
        {
            t += Time.deltaTime;
            // The end time is set only once; later frames never move it.
            if (endT < 0f && (TargetGone() || Time.time >= until))
                endT = t;
            // k is the overall visibility. It ramps from 0 to 1 over 0.3 s while running, then
            // from 1 to 0 over 0.35 s after endT. Example: 0.1 s into the fade, k = 1 - 0.1/0.35 ≈
            // 0.71.
            float k = endT < 0f ? Mathf.Clamp01(t / 0.3f) : 1f - Mathf.Clamp01((t - endT) / 0.35f);
            if (endT >= 0f && k <= 0f)
            {
                Destroy(gameObject);
                return;
            }
            if (halo == null) return;

            Vector3 centre;
            float size;
            bool hidden;

            // A killed NPC fails this test and, because pawn is null for NPC targets, reaches the
            // final branch, which stops repositioning.
            if (npc != null && !TargetGone())
            {
                // Bounds are recomputed at most every 0.5 s.
                if (Time.time >= nextBounds)
                {
                    nextBounds = Time.time + 0.5f;
                    bounds = Transmute.BoundsOf(npc.gameObject);
                }
                // The halo size comes from the wider horizontal extent and is clamped to 0.22–1.2.
                // Example: extents x 0.6 and z 0.4 give 0.6 × 0.55 = 0.33.
                size = Mathf.Clamp(Mathf.Max(bounds.extents.x, bounds.extents.z) * 0.55f, 0.22f, 1.2f);
                // The centre sits above the top of the bounds by 0.12 plus a quarter of the size,
                // which is 0.2025 for a size of 0.33.
                centre = new Vector3(bounds.center.x, bounds.max.y + 0.12f + size * 0.25f, bounds.center.z);
                hidden = false;
            }
            else if (pawn != null)
            {
                // Scale is clamped so that very small or very large pawns still get a usable
                // marker; at scale 1 the size is 0.28.
                float scale = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
                size = 0.28f * scale;
                centre = Bones.Position(pawn, HumanBodyBones.Head) + Vector3.up * 0.3f * scale;
                // When Bones.InFirstPerson is true for this pawn, the orbs are deactivated and the
                // halo is drawn with zero alpha.
                hidden = Bones.InFirstPerson(pawn);
            }
            else
            {
                // Reached when no target reference is usable. It starts the fade-out if that
                // hasn't begun, and skips drawing.
                endT = endT < 0f ? t : endT;
                return;
            }

            for (int i = 0; i < orbs.Length; i++)
            {
                // The orbs are a third of a turn apart and circle at 4.2 rad/s. The Sin(a*2) term
                // makes each orb bob twice per lap, by up to 18% of the size.
                float a = t * 4.2f + i * Mathf.PI * 2f / orbs.Length;
                orbs[i].gameObject.SetActive(!hidden);
                orbs[i].position = centre + new Vector3(Mathf.Cos(a) * size, Mathf.Sin(a * 2f) * size * 0.18f, Mathf.Sin(a) * size);
                // The size term has a floor of 0.05 before k is applied, so fading still shrinks
                // the orbs to zero. The sine pulse scales them between 0.7 and 1.0.
                orbs[i].localScale = Vector3.one * Mathf.Max(0.05f, size * 0.32f) * k * (0.85f + 0.15f * Mathf.Sin(t * 9f + i));
            }

            // The halo spins 40 degrees per second about Y and wobbles by up to 14 degrees on X
            // and Z.
            Quaternion tilt = Quaternion.Euler(Mathf.Sin(t * 3.1f) * 14f, t * 40f, Mathf.Cos(t * 2.7f) * 14f);
            for (int i = 0; i < HaloSegments; i++)
            {
                float a = i / (float)HaloSegments * Mathf.PI * 2f;
                // Points lie on a circle of radius 0.8 × size, rotated by tilt and then moved to
                // the centre.
                halo.SetPosition(i, centre + tilt * new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * (size * 0.8f));
            }
            // Width follows size but has a floor of 0.018; a size of 0.33 gives 0.03 × 0.66 ≈
            // 0.02.
            Fx.SetLine(halo, Fx.InoMind, hidden ? 0f : 0.65f * k, 0.03f * Mathf.Max(0.6f, size * 2f));
        }

        void OnDestroy()
        {
            // Begin may already have replaced this entry with a newer object for the same id, so
            // the entry is removed only while it still maps here.
            if (Active.TryGetValue(id, out var cur) && cur == this) Active.Remove(id);
            if (orbMat != null) Destroy(orbMat);
        }
    }

    // Medical Corp's cast: glowing hands, a green ring around the caster with ripples running
    // outwards, and motes rising from hurt players inside it. MedicalHeal still does the healing;
    // this only shows it.
    internal class InoMedicalFx : MonoBehaviour
    {
        /// <summary>
        /// Number of points in each ring; PlaceRing fills exactly this many.
        /// </summary>
        const int RingSegments = 40;

        LineRenderer edge;
        readonly LineRenderer[] ripples = new LineRenderer[2];
        /// <summary>
        /// nextScan is the Time.time of the next scan for hurt players.
        /// </summary>
        float duration, radius, nextScan;
        /// <summary>
        /// stopAt is the local t at which fading began; -1 means the effect is still running.
        /// </summary>
        float t, stopAt = -1f;
        Pawn caster;
        YAPYAP.Spell spell;
        Transform handL, handR;
        Light lightL, lightR;
        Material glowMat;
        ParticleSystem motes;
        /// <summary>
        /// Living, hurt players found within the radius at the last scan. The list is reused
        /// between scans to emit motes every frame.
        /// </summary>
        readonly List<YAPYAP.Pawn> inside = new List<YAPYAP.Pawn>();

        static readonly Dictionary<YAPYAP.Spell, InoMedicalFx> Active = new Dictionary<YAPYAP.Spell, InoMedicalFx>();

        public static void Begin(YAPYAP.Spell spell, Pawn caster, float duration, float radius)
        {
            // A repeat Begin for the same spell destroys the old effect instead of extending it.
            // Destroy is deferred, so by the time the old OnDestroy runs, the dictionary already
            // holds the new effect, and the old one leaves it alone.
            if (Active.TryGetValue(spell, out InoMedicalFx prev) && prev != null) Destroy(prev.gameObject);
            var f = new GameObject("MOD_InoMedical").AddComponent<InoMedicalFx>();
            f.Init(spell, caster, duration, radius);
            Active[spell] = f;
        }

        public static void Stop(YAPYAP.Spell spell)
        {
            // Unknown spells are ignored. A second Stop keeps the first stop time.
            if (spell == null || !Active.TryGetValue(spell, out InoMedicalFx f) || f == null) return;
            if (f.stopAt < 0f) f.stopAt = f.t;
        }

        void Init(YAPYAP.Spell spell, Pawn caster, float duration, float radius)
        {
            this.spell = spell;
            this.caster = caster;
            // Both values are floored at 0.5 so that zero or negative input still gives a visible
            // ring and a usable timing.
            this.duration = Mathf.Max(0.5f, duration);
            this.radius = Mathf.Max(0.5f, radius);

            glowMat = Fx.Tinted(new Color(0.6f, 1f, 0.78f, 0.6f));
            handL = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.13f, Vector3.zero, glowMat).transform;
            handR = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.13f, Vector3.zero, glowMat).transform;
            lightL = Fx.AddLight(handL.gameObject, Fx.InoHeal, 2.2f);
            lightR = Fx.AddLight(handR.gameObject, Fx.InoHeal, 2.2f);
            edge = Ring("edge");
            for (int i = 0; i < ripples.Length; i++) ripples[i] = Ring("ripple");
            motes = Fx.NewParticles(transform, "motes", 600, -0.05f);
        }

        LineRenderer Ring(string name)
        {
            var lr = Fx.NewLine(transform, name);
            lr.sharedMaterial = Fx.SoftLine;
            lr.loop = true;
            lr.positionCount = RingSegments;
            // TransformZ alignment combined with the 90-degree X rotation lays the ring's width
            // flat on the ground instead of turning it towards the camera.
            lr.alignment = LineAlignment.TransformZ;
            lr.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            return lr;
        }

        static void PlaceRing(LineRenderer lr, Vector3 center, float r, float wobble, float phase)
        {
            for (int i = 0; i < RingSegments; i++)
            {
                float a = i / (float)RingSegments * Mathf.PI * 2f;
                // The radius varies in five lobes around the circle. A wobble of 0.012 means
                // ±1.2%, and phase moves the lobes.
                float rr = r * (1f + wobble * Mathf.Sin(a * 5f + phase));
                lr.SetPosition(i, center + new Vector3(Mathf.Cos(a) * rr, 0f, Mathf.Sin(a) * rr));
            }
        }

        void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;

            // Fading starts when the caster is gone, or 1.5 s after the requested duration,
            // whichever happens first.
            if (caster == null || (stopAt < 0f && t > duration + 1.5f))
                stopAt = stopAt < 0f ? t : stopAt;

            // c fades in over 0.3 s, and fades out over 0.5 s after stopAt.
            float c = stopAt < 0f ? Mathf.Clamp01(t / 0.3f) : 1f - Mathf.Clamp01((t - stopAt) / 0.5f);
            if (stopAt >= 0f && c <= 0f)
            {
                Destroy(gameObject);
                return;
            }
            // Without a caster there is nothing to place things on, so the object only waits out
            // its fade.
            if (caster == null) return;

            float scale = Mathf.Clamp(caster.transform.lossyScale.y, 0.2f, 3f);
            Vector3 left = Bones.Hand(caster, true);
            Vector3 right = Bones.Hand(caster, false);
            float pulse = 0.85f + 0.15f * Mathf.Sin(t * 8f);
            handL.position = left;
            handR.position = right;
            handL.localScale = handR.localScale = Vector3.one * 0.13f * scale * pulse * c;
            Fx.SetColor(glowMat, new Color(0.6f, 1f, 0.78f, 0.6f * c));
            if (lightL != null) lightL.intensity = 1.4f * c * pulse;
            if (lightR != null) lightR.intensity = 1.4f * c * pulse;

            Vector3 center = caster.transform.position + Vector3.up * 0.06f;

            PlaceRing(edge, center, radius, 0.012f, t * 2f);
            Fx.SetLine(edge, Fx.InoHeal, 0.45f * c, 0.12f);
            for (int i = 0; i < ripples.Length; i++)
            {
                // k sweeps from 0 to 1 at 0.7 per second, with the two ripples half a cycle apart.
                // Each ripple repeats about every 1.43 s and grows from 0.4 to the full radius.
                float k = Mathf.Repeat(t * 0.7f + i * 0.5f, 1f);
                PlaceRing(ripples[i], center + Vector3.up * 0.02f, Mathf.Lerp(0.4f, radius, k), 0.02f, t * 3f + i);
                // Alpha rises over the first 20% of k and then falls to zero at the edge; for
                // example, k = 0.5 gives 0.4 × c × 0.5 = 0.2c. Width narrows from 0.18 to 0.072.
                Fx.SetLine(ripples[i], Fx.InoHeal, 0.4f * c * (1f - k) * Mathf.Clamp01(k * 5f), 0.18f * (1f - k * 0.6f));
            }

            // Once fading has started, the rings keep drawing, but scans and motes stop.
            if (stopAt >= 0f) return;

            if (Time.time >= nextScan)
            {
                nextScan = Time.time + 0.5f;
                inside.Clear();
                // Comparing squared distances avoids a square root. The test is a 3D sphere, so
                // height difference counts.
                float r2 = radius * radius;
                foreach (Pawn p in ShadowHelpers.Players())
                {
                    if (p == null || p.IsDead || p.Hurtbox == null) continue;
                    Vector3 d = p.transform.position - caster.transform.position;
                    if (d.sqrMagnitude <= r2 && p.Hurtbox.Health < p.Hurtbox.MaxHealth) inside.Add(p);
                }
            }

            // Each frame a hand mote appears with chance dt × 30, about 30 per second regardless
            // of frame rate. Below 30 fps, one mote appears every frame.
            if (UnityEngine.Random.value < dt * 30f)
            {
                Vector3 from = UnityEngine.Random.value < 0.5f ? left : right;
                Fx.Emit(motes, from + UnityEngine.Random.insideUnitSphere * 0.08f * scale,
                    UnityEngine.Random.insideUnitSphere * 0.25f + Vector3.up * 0.2f,
                    UnityEngine.Random.Range(0.03f, 0.06f) * scale, UnityEngine.Random.Range(0.35f, 0.6f),
                    UnityEngine.Random.value < 0.7f ? Fx.InoHeal : Color.white);
            }

            foreach (Pawn p in inside)
            {
                // Each player in range gets about 12 motes per second by the same method. Players
                // destroyed since the scan, or shown in first person, are skipped.
                if (p == null || UnityEngine.Random.value > dt * 12f || Bones.InFirstPerson(p)) continue;
                float ps = Mathf.Clamp(p.transform.lossyScale.y, 0.2f, 3f);
                Vector2 off = UnityEngine.Random.insideUnitCircle * 0.45f * ps;
                Fx.Emit(motes, p.transform.position + new Vector3(off.x, UnityEngine.Random.Range(0.1f, 1.6f) * ps, off.y),
                    Vector3.up * UnityEngine.Random.Range(0.3f, 0.8f), UnityEngine.Random.Range(0.04f, 0.08f) * ps,
                    UnityEngine.Random.Range(0.6f, 1f), Fx.InoHeal);
            }
        }

        void OnDestroy()
        {
            // Same guard as the daze effect: the entry is removed only while it still maps to this
            // instance.
            if (spell != null && Active.TryGetValue(spell, out InoMedicalFx cur) && cur == this) Active.Remove(spell);
            if (glowMat != null) Destroy(glowMat);
        }
    }

    // Mind Control's link: a mote over each player's head and, for the first moments of a cast,
    // a wavy thread from the caster's head to each of them.
    internal class InoLinkFx : MonoBehaviour
    {
        /// <summary>
        /// How long after a Begin, on the local clock t, the threads end.
        /// </summary>
        const float ThreadTime = 1.8f;

        class Linked
        {
            public Pawn Pawn;
            public Transform Mote;
            public LineRenderer Thread;
            public float Phase;
        }

        /// <summary>
        /// Begin reuses this while it exists.
        /// </summary>
        static InoLinkFx instance;

        public static void End()
        {
            // Pulls the end to at most 0.4 s from now, never later than it already is. LateUpdate
            // then destroys the object 0.5 s after that end.
            if (instance != null) instance.until = Mathf.Min(instance.until, Time.time + 0.4f);
        }

        Pawn caster;
        float until;
        float t;
        float threadUntil;
        float nextRefresh;
        Material moteMat;
        private readonly List<Linked> linked = new List<Linked>();

        public static void Begin(Pawn caster, float duration)
        {
            if (instance != null)
            {
                // A recast extends the end time, switches to the new caster and restarts the
                // threads from the current local time.
                instance.until = Mathf.Max(instance.until, Time.time + duration);
                instance.caster = caster;
                instance.threadUntil = instance.t + ThreadTime;
                return;
            }
            var g = new GameObject("MOD_InoLink");
            var fx = g.AddComponent<InoLinkFx>();
            instance = fx;
            fx.caster = caster;
            fx.until = Time.time + duration;
            // t is still 0 on a new object, so this equals t + ThreadTime.
            fx.threadUntil = ThreadTime;
            // One material is shared by every mote, so they all fade together in LateUpdate.
            fx.moteMat = Fx.Tinted(new Color(0.9f, 0.75f, 1f, 0.9f));
        }

        // Adds a mote and a thread for every player not linked yet, and drops those whose player is gone.
        void Refresh()
        {
            foreach (Pawn p in ShadowHelpers.Players())
            {
                // Players who are already linked are skipped, so each refresh adds only new
                // players.
                if (p == null || linked.Exists((l) => l.Pawn == p)) continue;
                // A random phase puts each mote's bob and pulse out of step with the others.
                var l = new Linked { Pawn = p, Phase = UnityEngine.Random.value * 6f };
                l.Mote = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f, Vector3.zero, moteMat).transform;
                l.Thread = Fx.NewLine(transform, "thread");
                l.Thread.sharedMaterial = Fx.SoftLine;
                l.Thread.positionCount = 12;
                linked.Add(l);
            }
            // Walking backwards lets RemoveAt run without skipping entries.
            for (int i = linked.Count - 1; i >= 0; i--)
            {
                if (linked[i].Pawn != null) continue;
                if (linked[i].Mote != null) Destroy(linked[i].Mote.gameObject);
                if (linked[i].Thread != null) Destroy(linked[i].Thread.gameObject);
                linked.RemoveAt(i);
            }
        }

        static Vector3 Head(Pawn p)
        {
            float scale = Mathf.Clamp(p.transform.lossyScale.y, 0.2f, 3f);
            // A point 0.42 above the head bone, scaled with the pawn.
            return Bones.Position(p, HumanBodyBones.Head) + Vector3.up * 0.42f * scale;
        }

        void LateUpdate()
        {
            t += Time.deltaTime;
            float left = until - Time.time;
            // The object is destroyed 0.5 s after until, which is when k reaches zero.
            if (left <= -0.5f)
            {
                Destroy(gameObject);
                return;
            }
            // Players are rescanned once per second; nextRefresh starts at 0, so the first frame
            // scans.
            if (Time.time >= nextRefresh)
            {
                nextRefresh = Time.time + 1f;
                Refresh();
            }

            // k fades in over 0.4 s and fades out over the 0.8 s that end 0.5 s past until. For
            // example, left = -0.1 gives k = 0.4/0.8 = 0.5.
            float k = Mathf.Min(Mathf.Clamp01(t / 0.4f), Mathf.Clamp01((left + 0.5f) / 0.8f));
            // v is the thread strength: it rises over 0.25 s and falls over the 0.8 s before
            // threadUntil. On a new effect the threads are full from 0.25 s to 1.0 s and gone at
            // 1.8 s.
            float v = Mathf.Clamp01((threadUntil - t) / 0.8f) * Mathf.Clamp01(t / 0.25f);
            Vector3 src = caster != null ? Head(caster) : Vector3.zero;

            foreach (Linked l in linked)
            {
                Pawn p = l.Pawn;
                // Dead or extracted players keep their entry but lose their mote and thread.
                bool alive = p != null && !p.IsDead && !p.IsExtracted;

                if (l.Mote != null)
                {
                    bool hide = alive && Bones.InFirstPerson(p);
                    l.Mote.gameObject.SetActive(alive && !hide);
                    if (alive)
                    {
                        float scale = Mathf.Clamp(p.transform.lossyScale.y, 0.2f, 3f);
                        l.Mote.position = Head(p) + Vector3.up * Mathf.Sin(t * 2.5f + l.Phase) * 0.05f * scale;
                        l.Mote.localScale = Vector3.one * 0.1f * scale * k * (0.8f + 0.2f * Mathf.Sin(t * 6f + l.Phase));
                    }
                }

                if (l.Thread == null) continue;
                // Threads that should not show are set to zero alpha and width; this includes the
                // caster's own entry, so no thread runs from the caster to itself.
                if (!alive || caster == null || p == caster || v <= 0f)
                {
                    Fx.SetLine(l.Thread, Fx.InoMind, 0f, 0f);
                    continue;
                }
                Vector3 d = Head(p) - src;
                // side is horizontal and perpendicular to the thread. For a vertical thread the
                // cross product is near zero, so Vector3.right is used instead.
                Vector3 side = Vector3.Cross(d.normalized, Vector3.up);
                if (side.sqrMagnitude < 0.001f) side = Vector3.right;
                side.Normalize();
                for (int i = 0; i < 12; i++)
                {
                    float f  = i / 11f;
                    // The thread arches upward, peaking mid-way at 12% of its length and capped at
                    // 1.2; a 5 m thread rises 0.6 at the middle.
                    float sag = Mathf.Sin(f * Mathf.PI) * Mathf.Min(1.2f, d.magnitude * 0.12f);
                    // A sideways wave of 0.05 travels along the thread over time.
                    l.Thread.SetPosition(i, src + d * f + Vector3.up * sag + side * Mathf.Sin(f * 9f - t * 8f) * 0.05f);
                }
                Fx.SetLine(l.Thread, Fx.InoMind, 0.6f * v, 0.06f);
            }
            // Fading the shared material fades every mote at once.
            if (moteMat != null) Fx.SetColor(moteMat, new Color(0.9f, 0.75f, 1f, 0.9f * k));
        }

        void OnDestroy()
        {
            // The static slot is cleared only while it still points at this instance.
            if (instance == this) instance = null;
            if (moteMat != null) Destroy(moteMat);
        }
    }
}
