/*
 * Shows a static aura on one npc, found each frame by id through MegumiHelpers.NpcById. Init
 * records the start point and expiry time, builds a jagged ring, three crackle lines and sparks,
 * and sizes the aura from the npc's collider. It also subscribes to round start and end so a new
 * or finished round removes it. Update first flies the ring to the npc over Travel. It then
 * re-jags the ring and crackles every 0.07 s and adds a spark every 0.1 s. It destroys the object
 * when the npc is gone or killed, or time runs out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Jolteon's aura on one npc.
    internal class JolteonStaticFx : MonoBehaviour
    {
        const float Travel = 0.3f;                 // time the ring takes to reach the npc

        Vector3 from;
        uint npcId;
        float until;
        float t;
        LineRenderer ring;
        readonly List<LineRenderer> crackles = new List<LineRenderer>();
        ParticleSystem sparks;
        float nextRoll, nextSpark;
        /// <summary>
        /// Used when the npc or its collider cannot be found.
        /// </summary>
        float height = 1.5f;

        public void Init(Vector3 from, uint npcId, float seconds)
        {
            this.from = from;
            this.npcId = npcId;
            // Absolute expiry time, so the flight time does not eat into the aura's seconds.
            until = Time.time + Travel + seconds;

            ring = Fx.NewLine(transform, "ring");
            ring.loop = true;
            ring.positionCount = 20;
            ring.sharedMaterial = Fx.SoftLine;
            for (int i = 0; i < 3; i++)
            {
                LineRenderer l = Fx.NewLine(transform, "crackle" + i);
                l.positionCount = 8;
                crackles.Add(l);
            }
            sparks = Fx.NewParticles(transform, "sparks", 60, 0.5f);

            NpcBehaviour npc = MegumiHelpers.NpcById(npcId);
            if (npc != null)
            {
                try
                {
                    Collider col = npc.GetComponentInChildren<Collider>();
                    // Height is the collider top above the npc's pivot, clamped to 0.5–4. Any
                    // exception keeps the default.
                    if (col != null) height = Mathf.Clamp(col.bounds.max.y - npc.transform.position.y, 0.5f, 4f);
                }
                catch (Exception) { }
            }
            // These are static events, so OnDestroy must unsubscribe.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            // Skips the destroy if the component has already been destroyed.
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            NpcBehaviour npc = MegumiHelpers.NpcById(npcId);
            if (npc == null || npc.IsKilled || Time.time >= until) { Destroy(gameObject); return; }
            // Centres the aura at 55% of the body height.
            Vector3 target = npc.transform.position + Vector3.up * height * 0.55f;
            // A 1.5 m npc gives a ring radius of 0.675.
            float r = Mathf.Clamp(height * 0.45f, 0.4f, 1.6f);
            if (t < Travel)
            {
                // During the flight the ring slides from the start point and widens from 0.25 to
                // r.
                float f = t / Travel;
                Vector3 tip = Vector3.Lerp(from, target, f);
                Ring(tip, Mathf.Lerp(0.25f, r, f), 0.08f);
                Fx.SetLine(ring, Fx.JolteonYellow, 1f, 0.06f);
                return;
            }
            if (Time.time >= nextRoll)
            {
                nextRoll = Time.time + 0.07f;
                Ring(target + Vector3.up * UnityEngine.Random.Range(-0.3f, Travel) * height, r, 0.15f);
                foreach (LineRenderer l in crackles)
                {
                    // The two ends sit at slightly different radii, so each crackle arcs across
                    // the body.
                    Vector3 fromPos = target + UnityEngine.Random.onUnitSphere * r;
                    Vector3 toPos = target + UnityEngine.Random.onUnitSphere * r * 1.1f;
                    Fx.JolteonJag(l, fromPos, toPos, 0.15f);
                    Fx.SetLine(l, UnityEngine.Random.value < 0.5f ? Fx.JolteonWhite : Fx.JolteonYellow,
                        UnityEngine.Random.Range(0.3f, 1f), 0.035f);
                }
            }
            Fx.SetLine(ring, Fx.JolteonYellow, 0.5f + UnityEngine.Random.value * 0.5f, 0.05f);
            if (Time.time >= nextSpark)
            {
                nextSpark = Time.time + 0.1f;
                Fx.Emit(sparks, target + UnityEngine.Random.onUnitSphere * r, UnityEngine.Random.onUnitSphere * 2f,
                    UnityEngine.Random.Range(0.03f, 0.06f), 0.25f, Fx.JolteonYellow);
            }
        }

        /// <summary>
        /// Places 20 points around c. Each point's radius is jittered by ±jag as a fraction, and
        /// its height by ±jag metres.
        /// </summary>
        void Ring(Vector3 c, float r, float jag)
        {
            for (int i = 0; i < 20; i++)
            {
                float a = i / 20f * Mathf.PI * 2f;
                float jr = r * (1f + UnityEngine.Random.Range(-jag, jag));
                ring.SetPosition(i, c + new Vector3(Mathf.Cos(a) * jr, UnityEngine.Random.Range(-jag, jag), Mathf.Sin(a) * jr));
            }
        }

        void OnDestroy()
        {
            // Unhooks from the static events so they stop calling into this object.
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
