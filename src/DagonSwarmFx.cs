/*
 * Sends a column of water and creatures along the ground from a start point to an end point, then
 * destroys itself. Init flattens the path and works out direction, side axis and speed from the
 * travel time. It opens a pool at the start, plays the opening splash, sound and shake, and builds
 * 12 to 32 hidden creatures. Each Update moves the column head forward and places each creature at
 * the head minus its lag, spraying water at the tip. When the head arrives it splashes once more,
 * and every 0.3 s it splashes enemies in the filled stretch. OnDestroy closes the pool.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace JujutsuWand
{
    // A column of water with creatures in it, travelling along the ground from
    // the start to the end.
    //
    // The creatures are carried inside the column, swimming at its speed and in
    // its direction, each a different distance behind its head. When one reaches
    // the end it bursts into foam and fades out.
    internal class DagonSwarmFx : MonoBehaviour
    {
        public void Init(Vector3 start, Vector3 end, float width, float travel, EventReference impact)
        {
            this.start = start;
            this.width = width;
            this.impact = impact;
            // Height is dropped so the column travels level, whatever the height difference
            // between start and end.
            var flat = end - start; flat.y = 0f;
            length = Mathf.Max(0.5f, flat.magnitude);
            // If start and end coincide horizontally, the column falls back to world forward.
            dir = flat.sqrMagnitude > 0.0001f ? flat.normalized : Vector3.forward;
            // side is the horizontal direction across the column, used for each creature's lateral
            // offset and the enemy width test.
            side = Vector3.Cross(Vector3.up, dir).normalized;
            // For example, length 10 and travel 2 give a speed of 5 units/s. The largest lag of 5
            // then takes another 1 s, so life = 2 + 1 + 1.2 = 4.2 s.
            speed = length / Mathf.Max(0.05f, travel);

            // Life has to outlast the longest any of them takes to arrive.
            life = travel + 5f / speed + 1.2f;
            transform.position = start;

            water = Fx.DagonDroplets(transform, 900);
            foam = Fx.NewParticles(transform, "foam", 300, -0.02f);
            var sl = foam.sizeOverLifetime;
            sl.enabled = true;
            sl.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.6f));

            var glowHost = new GameObject("glow");
            glowHost.transform.SetParent(transform, false);
            glow = Fx.AddLight(glowHost, new Color(0.4f, 0.8f, 1f), 9f);

            // The pool's radius is 35% of the width, kept between 1 and 3, and it lives at most
            // 2.5 s; OnDestroy closes it if the swarm ends first.
            spring = DagonPool.Open(Combat.GroundBelow(start, null, 3f), Mathf.Clamp(width * 0.35f, 1f, 3f),
                Mathf.Min(2.5f, travel + 0.8f));

            Fx.DagonSplash(water, start, Mathf.Clamp(width / 3f, 1f, 3f), dir * 2f);
            Fx.PlaySound(impact, start);
            Fx.Shake(start, 12f, 0.3f);

            // Longer and wider columns get more creatures: length 10 and width 4 give round(11 +
            // 8) = 19, always kept between 12 and 32.
            int n = Mathf.Clamp(Mathf.RoundToInt(length * 1.1f + width * 2f), 12, 32);
            for (int i = 0; i < n; i++)
            {
                DagonKind kind = DagonCreature.RandomKind(UnityEngine.Random.value);
                // Size range depends on kind; any kind not listed gets the smallest range.
                float size = kind == DagonKind.Shark ? UnityEngine.Random.Range(1.1f, 1.7f)
                    : kind == DagonKind.Ray ? UnityEngine.Random.Range(0.8f, 1.2f)
                    : kind == DagonKind.Eel ? UnityEngine.Random.Range(0.9f, 1.4f)
                    : kind == DagonKind.Squid ? UnityEngine.Random.Range(0.6f, 0.9f)
                    : UnityEngine.Random.Range(0.35f, 0.6f);

                var s = new Swimmer
                {
                    C = DagonCreature.Build(transform, kind, size, false, UnityEngine.Random.Range(0, 100)),
                    // Each one joins the column at a different distance behind
                    // its head, and sits at its own place across and through it.
                    Lag = UnityEngine.Random.Range(0f, 5f),
                    Lateral = UnityEngine.Random.Range(-0.45f, 0.45f) * width,
                    Height = UnityEngine.Random.Range(-0.75f, 1.1f),
                    Phase = UnityEngine.Random.value * 6.28f,
                    Size = size,
                };
                // Each creature stays hidden until the head has moved past its lag.
                s.C.Root.gameObject.SetActive(false);
                swimmers.Add(s);
            }
        }

        /// <summary>
        /// GoneAt stays -1 until the creature reaches the end, then holds the t of arrival, which
        /// drives its fade.
        /// </summary>
        private class Swimmer
        {
            public DagonCreature C;
            public float Lag, Lateral, Height, Phase, Size;
            public float GoneAt = -1f;
        }

        private readonly List<Swimmer> swimmers = new List<Swimmer>();
        private Vector3 start, dir, side;
        /// <summary>
        /// nextBite starts at 0, so the first enemy check happens on the first Update.
        /// </summary>
        private float length, width, speed, t = 0f, life, nextBite;
        private bool crashed = false;
        private EventReference impact;
        private ParticleSystem water, foam;
        private Light glow;
        private DagonPool spring;

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Once life is over, destroying the object also triggers OnDestroy and closes the
            // pool.
            if (t >= life) { Destroy(gameObject); return; }

            // How far the head of the column has come.
            float head = speed * t;

            int visible = 0;
            foreach (var s in swimmers)
            {
                if (s.C == null || s.C.Root == null) continue;
                // along is how far this creature has come; with head 3 and Lag 4.2 it is -1.2, so
                // the creature is skipped and stays hidden.
                float along = head - s.Lag;
                if (along < 0f) continue;

                // On reaching the end it bursts into foam.
                if (s.GoneAt < 0f && along >= length)
                {
                    s.GoneAt = t;
                    Fx.Emit(foam, s.C.Root.position, Vector3.up * 0.5f + dir * 0.6f,
                        UnityEngine.Random.Range(0.5f, 1f) * Mathf.Max(0.6f, s.Size),
                        UnityEngine.Random.Range(0.6f, 1.1f), new Color(0.95f, 0.98f, 1f, 0.55f));
                    for (int i = 0; i < 6; i++)
                        Fx.Emit(water, s.C.Root.position, UnityEngine.Random.onUnitSphere * 2.5f + Vector3.up * 1.5f,
                            UnityEngine.Random.Range(0.04f, 0.09f), UnityEngine.Random.Range(0.3f, 0.6f), Fx.DagonFoam);
                }

                // A creature appears only if it is inactive and has not yet faded; one that
                // arrives in the frame it would first appear still shows for its fade. One already
                // faded and hidden (GoneAt < t) is not revived.
                bool fresh = !s.C.Root.gameObject.activeSelf && (s.GoneAt < 0f || s.GoneAt == t);
                if (fresh)
                {
                    s.C.Root.gameObject.SetActive(true);
                    // A little water as it appears at the start.
                    Fx.Emit(water, start + side * s.Lateral * 0.3f, dir * 3f + Vector3.up * 2f + UnityEngine.Random.insideUnitSphere,
                        0.08f, 0.5f, Fx.DagonWater);
                }

                // Once it has reached the end it fades out.
                float fade = 1f;
                if (s.GoneAt >= 0f)
                {
                    // Fades over 0.35 s from arrival, then is hidden and no longer counted as
                    // visible.
                    fade = 1f - Mathf.Clamp01((t - s.GoneAt) / 0.35f);
                    if (fade <= 0f) { s.C.Root.gameObject.SetActive(false); continue; }
                }

                visible++;
                // It cannot be further along than the end.
                float u = Mathf.Min(along, length);
                float swimX = Mathf.Sin(t * 1.7f + s.Phase) * 0.35f;
                float swimY = Mathf.Sin(t * 2.3f + s.Phase * 1.3f) * 0.15f;
                // Near the start it rises out of the pool and spreads to its own place.
                float settle = Mathf.Clamp01(u / 1.5f);
                Vector3 at = start + dir * u + side * (s.Lateral * settle + swimX)
                    + Vector3.up * (s.Height * settle + swimY - (1f - settle) * 0.6f);
                s.C.Root.position = at;
                // The heading sways with the same phase as swimX and tilts upward while the
                // creature is still rising.
                Vector3 ahead = (dir + side * Mathf.Cos(t * 1.7f + s.Phase) * 0.25f
                    + Vector3.up * (1f - settle) * 0.6f).normalized;
                s.C.Root.rotation = Quaternion.LookRotation(ahead);
                // Shrinking with fade makes the creature shrink away as it fades.
                s.C.Root.localScale = Vector3.one * s.Size * fade;
                s.C.Swim(t, 1f);
            }

            // tip is the head clamped to the end; the spray, foam and glow sit there.
            float tip = Mathf.Min(head, length);
            // Tip spray keeps going until the head is 5 past the end, the largest lag, so the last
            // creature is still covered.
            if (head - 5f < length)
            {
                for (int i = 0; i < 4; i++)
                {
                    Vector3 at = start + dir * tip + side * UnityEngine.Random.Range(-0.5f, 0.5f) * width
                        + Vector3.up * UnityEngine.Random.Range(-0.6f, 1.2f);
                    Fx.Emit(water, at, dir * UnityEngine.Random.Range(1f, 4f) + UnityEngine.Random.insideUnitSphere * 1.5f + Vector3.up,
                        UnityEngine.Random.Range(0.04f, 0.09f), UnityEngine.Random.Range(0.3f, 0.6f),
                        UnityEngine.Random.value < 0.5f ? Fx.DagonWater : Fx.DagonFoam);
                }
                if (UnityEngine.Random.value < 0.5f)
                    Fx.Emit(foam, start + dir * Mathf.Max(0f, tip - 1f) + side * UnityEngine.Random.Range(-0.5f, 0.5f) * width + Vector3.up * -0.7f,
                        Vector3.up * 0.3f, UnityEngine.Random.Range(0.4f, 0.9f),
                        UnityEngine.Random.Range(0.6f, 1f), new Color(0.9f, 0.97f, 1f, 0.4f));
            }

            // crashed makes the arrival splash, sound and shake happen only once.
            if (!crashed && head >= length)
            {
                crashed = true;
                Fx.DagonSplash(water, start + dir * length, Mathf.Clamp(width / 3f, 1f, 3f), -dir * 1.5f);
                Fx.PlaySound(impact, start + dir * length);
                Fx.Shake(start + dir * length, 12f, 0.3f);
            }

            // The glow follows the head of the column and fades once no
            // creature is left to see.
            if (glow != null)
            {
                glow.transform.position = start + dir * tip + Vector3.up * 0.5f;
                // The glow holds at 2.5 while any creature shows, then eases down at 5 per second,
                // reaching 0 from 2.5 in 0.5 s.
                glow.intensity = visible > 0 ? 2.5f : Mathf.MoveTowards(glow.intensity, 0f, dt * 5f);
            }

            // Enemies inside the stretch of column the creatures fill get splashed.
            if (t >= nextBite)
            {
                nextBite = t + 0.3f;
                // behind is the head minus the largest lag, the rear of the stretch creatures can
                // occupy.
                float behind = Mathf.Max(0f, head - 5f);
                if (tip > behind)
                {
                    // Any exception from the enemy search or splash is swallowed so the rest of
                    // the effect keeps running.
                    try
                    {
                        // The search sphere is centred on the filled stretch and reaches half its
                        // length plus a width margin; the tests below then trim it to a box.
                        foreach (YAPYAP.NpcBehaviour npc in Combat.FindEnemies(start + dir * ((tip + behind) * 0.5f),
                            (tip - behind) * 0.5f + width * 0.6f + 1f))
                        {
                            Vector3 rel = npc.CenterPosition - start;
                            float along = Vector3.Dot(rel, dir);
                            // Along the column, enemies within 0.5 of the stretch's ends still
                            // count.
                            if (along < behind - 0.5f || along > tip + 0.5f) continue;
                            // Across the column, enemies within half the width plus 0.5 count.
                            if (Mathf.Abs(Vector3.Dot(rel, side)) > width * 0.5f + 0.5f) continue;
                            Fx.DagonSplash(water, npc.CenterPosition, 0.6f, dir * 0.5f);
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Close starts the pool's own 0.35 s fade instead of cutting it off.
        /// </summary>
        private void OnDestroy() { if (spring != null) spring.Close(); }
    }
}
