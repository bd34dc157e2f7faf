/*
 * Draws a timed stream of water from a start point to a target, with spray, mist, a glow, a puddle
 * and a looping sound. Init stores the inputs and builds three tapered line renderers and the
 * particle systems. It places a puddle on the nearest non-passable surface below the target,
 * starts the loop sound if the cue has one, and calls Step(0) so the first frame is already
 * shaped. Update advances time, stops the loop at duration and destroys the object 3.2 s later.
 * Step rebuilds the wobbling, sagging path every frame from the current start point. OnDestroy
 * stops the loop and destroys the puddle material.
 */
using System;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

namespace JujutsuWand
{
    // A fast, compact column of water. It leaves the caster as a rush of
    // torrent: a mass of rushing water, a foaming head at the end, spray and
    // mist, and a pool where it lands.
    internal class DagonTorrentFx : MonoBehaviour
    {
        public void Init(YAPYAP.Spell spell, Vector3 from, Vector3 to, float duration,
            EventReference impact, float width = 1f)
        {
            this.width = width;
            this.spell = spell;
            this.from = from;
            this.to = to;
            this.duration = duration;
            this.impact = impact;
            transform.position = to;

            // A churning core inside a widening hose.
            core = Line("core", Fx.LineMaterial);
            body = Line("body", Fx.SoftLine);
            haze = Line("haze", Fx.SoftLine);

            spray = Fx.DagonDroplets(transform, 700);
            mist = Fx.NewParticles(transform, "mist", 200, -0.03f);
            var msl = mist.sizeOverLifetime;
            msl.enabled = true;
            msl.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.5f, 1f, 1.7f));

            GameObject glowHost = new GameObject("glow");
            glowHost.transform.SetParent(transform, false);
            glowHost.transform.position = to;
            glow = Fx.AddLight(glowHost, new Color(0.5f, 0.85f, 1f), 7f);

            // A pool where the water lands.
            RaycastHit[] hits = Physics.RaycastAll(to + Vector3.up * 0.6f, Vector3.down, 3f, ~0,
                QueryTriggerInteraction.Ignore);
            // Sorting by distance makes the loop take the nearest surface that is not passable.
            // The ray starts 0.6 above the target and reaches 2.4 below it. With no such hit there
            // is no puddle, and Step skips all puddle work.
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var h in hits)
            {
                if (Combat.IsPassable(h.collider, null)) continue;
                puddleMat = Fx.Tinted(new Color(0.3f, 0.6f, 0.9f, 0f));
                puddle = Fx.Part(transform, PrimitiveType.Cylinder,
                    Vector3.zero, new Vector3(0.01f, 0.003f, 0.01f), Vector3.zero, puddleMat).transform;
                puddle.position = h.point + Vector3.up * 0.025f;
                // The puddle is tilted to lie flat on the surface it hit.
                puddle.rotation = Quaternion.FromToRotation(Vector3.up, h.normal);
                break;
            }

            YAPYAP.SpellData cue = DagonSounds.Stream;
            if (cue != null)
            {
                try
                {
                    YAPYAP.AudioManager am;
                    if (!cue.loopEvent.IsNull &&
                        YAPYAP.Service.Get<YAPYAP.AudioManager>(out am))
                    {
                        loop = am.PlayLoopingEvent(cue.loopEvent, from, 1f, true, null, true);
                        // looping is set only for a valid instance, and every later use of loop
                        // checks it.
                        looping = loop.isValid();
                        if (looping) loop.setParameterByName("piss str", 1f, false);
                    }
                }
                catch (Exception e)
                {
                    // If the sound fails, the warning is logged and the stream carries on without
                    // it.
                    Plugin.Log.LogWarning("Water Torrent sound failed: " + e.Message);
                }
            }

            Fx.Shake(from, 6f, 0.2f);
            // Shapes and colours the lines once before the first frame is drawn.
            Step(0f);
        }

        private LineRenderer Line(string name, Material mat)
        {
            LineRenderer lr = Fx.NewLine(transform, name);
            lr.sharedMaterial = mat;
            lr.positionCount = Points;
            lr.numCapVertices = 4;
            // Taper shapes the width along each line; the colour and width passes in Step act on
            // top of it.
            lr.widthCurve = Taper;
            return lr;
        }

        private const int Points = 24;
        /// <summary>
        /// One point buffer is filled each Step and shared by all three lines.
        /// </summary>
        private readonly Vector3[] pts = new Vector3[Points];
        private YAPYAP.Spell spell;
        private Vector3 from, to;
        private float duration, t = 0f;
        private float width = 1f;
        private LineRenderer core, body, haze;
        private ParticleSystem spray, mist;
        private Light glow;
        private Transform puddle;
        private Material puddleMat;
        private EventInstance loop;
        private bool looping = false;
        private EventReference impact;
        private bool impacted = false;

        // Narrow at the shooter, widening toward the end.
        private static readonly AnimationCurve Taper =
            new AnimationCurve(new Keyframe(0f, 0.25f), new Keyframe(0.15f, 0.75f), new Keyframe(1f, 1f));

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // The 3.2 s after duration covers the puddle fade, which starts 1.2 s after duration
            // and lasts 2 s.
            if (t >= duration + 3.2f) { Destroy(gameObject); return; }
            // The sound stops when the stream ends, while the puddle lingers.
            if (t >= duration && looping) StopLoop();
            Step(dt);
        }

        private void Step(float dt)
        {
            // vis ramps from 0 to 1 in 0.07 s and falls back over 0.25 s after duration; 0.1 s
            // after duration it is 0.6.
            float vis = t < duration ? Mathf.Clamp01(t / 0.07f) : 1f - Mathf.Clamp01((t - duration) / 0.25f);

            // With a spell, the start is re-read every frame, so it can move while the target
            // stays fixed.
            Vector3 a = spell != null ? PokeAim.StartPoint(spell, from) : from;
            Vector3 axis = to - a;
            // The 0.1 floor keeps the division for fwd from dividing by zero when the start sits
            // on the target.
            float len = Mathf.Max(0.1f, axis.magnitude);
            Vector3 fwd = axis / len;
            Vector3 side = Vector3.Cross(fwd, Vector3.up);
            // When the stream points straight up or down, the cross product vanishes, so world
            // right is used instead.
            if (side.sqrMagnitude < 0.001f) side = Vector3.right;
            side.Normalize();
            Vector3 up = Vector3.Cross(side, fwd);

            for (int i = 0; i < Points; i++)
            {
                float u = i / (float)(Points - 1);
                // The wobble grows along the stream, from 0.03 at the start to 0.15 sideways and
                // 0.13 vertically at the end.
                float w = (0.03f + 0.12f * u) * Mathf.Sin(t * 40f + u * 18f);
                float v = (0.03f + 0.10f * u) * Mathf.Cos(t * 33f + u * 13f);
                // 4u(1-u) peaks at 1 midway, so the sag is largest at the middle and zero at both
                // ends. Length 10 gives min(0.6, 0.2) * 4 = 0.8 of sag at the middle, and no
                // length sags more than 2.4.
                pts[i] = a + axis * u + side * w + up * v
                    + Vector3.down * (Mathf.Min(0.6f, len * 0.02f) * 4f * u * (1f - u));
            }
            // While invisible, the line positions are left as they were.
            if (vis > 0.001f)
            {
                core.SetPositions(pts);
                body.SetPositions(pts);
                haze.SetPositions(pts);
            }

            float wob = 1f + 0.12f * Mathf.Sin(t * 47f);
            Fx.SetLine(core, new Color(0.88f, 0.97f, 1f, 1f), vis, 0.11f * wob * width);
            Fx.SetLine(body, Fx.DagonWater, 0.85f * vis, 0.45f * wob * width);
            Fx.SetLine(haze, new Color(0.7f, 0.9f, 1f, 1f), 0.3f * vis, 0.95f * width);
            // enabled is written only when visibility actually changes.
            if (core.enabled != vis > 0.001f)
            {
                core.enabled = vis > 0.001f; body.enabled = core.enabled; haze.enabled = core.enabled;
            }

            // Spray and mist come only while the stream is on and visible.
            if (vis > 0.05f && t < duration)
            {
                // The impact sound and shake fire once, on the first visible frame.
                if (!impacted)
                {
                    impacted = true;
                    Fx.PlaySound(impact, to);
                    Fx.Shake(to, 10f, 0.25f);
                }

                // Spray scattering off along the path and over the pool.
                for (int i = 0; i < 7; i++)
                {
                    // Int Range excludes its upper bound, so spray starts from points 1 to 22 and
                    // never from either endpoint.
                    Vector3 start = pts[UnityEngine.Random.Range(1, Points - 1)];
                    Vector3 v = (side * UnityEngine.Random.Range(-1f, 1f) + up * UnityEngine.Random.Range(-0.4f, 1f))
                        * UnityEngine.Random.Range(1f, 3f) + fwd * UnityEngine.Random.Range(1f, 4f);
                    Color c = UnityEngine.Random.value < 0.6f ? Fx.DagonWater : Fx.DagonFoam;
                    c.a = 0.85f;
                    Fx.Emit(spray, start, v, UnityEngine.Random.Range(0.03f, 0.08f), UnityEngine.Random.Range(0.3f, 0.6f), c);
                }
                for (int i = 0; i < 9; i++)
                {
                    Vector3 d = UnityEngine.Random.onUnitSphere;
                    // Taking away 1.6 times any forward part of d sends that spray back against
                    // the flow; y is then forced upward by at least 0.4.
                    d -= fwd * Mathf.Max(0f, Vector3.Dot(d, fwd)) * 1.6f;
                    d.y = Mathf.Abs(d.y) + 0.4f;
                    Color c = UnityEngine.Random.value < 0.5f ? Fx.DagonWater : Fx.DagonFoam;
                    c.a = 0.9f;
                    Fx.Emit(spray, to - fwd * 0.1f, d * UnityEngine.Random.Range(2f, 5.5f),
                        UnityEngine.Random.Range(0.04f, 0.1f), UnityEngine.Random.Range(0.35f, 0.7f), c);
                }

                if (UnityEngine.Random.value < 0.6f)
                    Fx.Emit(mist, to - fwd * 0.2f + UnityEngine.Random.insideUnitSphere * 0.3f,
                        UnityEngine.Random.insideUnitSphere * 0.8f + Vector3.up * 0.4f,
                        UnityEngine.Random.Range(0.5f, 1.1f), UnityEngine.Random.Range(0.6f, 1.2f),
                        new Color(0.85f, 0.95f, 1f, 0.3f));
                if (UnityEngine.Random.value < 0.4f)
                    Fx.Emit(mist, a + fwd * 0.2f, fwd * 1.5f + UnityEngine.Random.insideUnitSphere * 0.4f,
                        UnityEngine.Random.Range(0.2f, 0.4f), UnityEngine.Random.Range(0.3f, 0.6f),
                        new Color(0.85f, 0.95f, 1f, 0.3f));
            }

            if (glow != null) glow.intensity = 3.5f * vis;

            if (looping)
            {
                // If the update throws, looping is cleared so no further calls are made on the
                // sound.
                try { loop.set3DAttributes(RuntimeUtils.To3DAttributes(a)); }
                catch (Exception) { looping = false; }
            }

            if (puddle != null)
            {
                float grow = Mathf.Clamp01(t / Mathf.Max(0.2f, duration));
                float fade = 1f - Mathf.Clamp01((t - duration - 1.2f) / 2f);
                // The puddle grows from 0.4 to 2.4 over the duration, scaled by sqrt(width); width
                // 4 gives up to 4.8. Its depth axis is 0.85 of that, making it oval.
                float r = Mathf.Lerp(0.4f, 2.4f, grow) * Mathf.Sqrt(width);
                puddle.localScale = new Vector3(r, 0.003f, r * 0.85f);
                Fx.SetColor(puddleMat, new Color(0.3f, 0.6f, 0.9f, 0.55f * fade));
            }
        }

        private void StopLoop()
        {
            // Returning early lets both Update and OnDestroy call this without stopping the sound
            // twice.
            if (!looping) return;
            // ALLOWFADEOUT lets the event fade rather than cut off, and release frees the instance
            // afterwards.
            try { loop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT); loop.release(); }
            catch (Exception) { }
            looping = false;
        }

        private void OnDestroy()
        {
            StopLoop();
            if (puddleMat != null) Destroy(puddleMat);
        }
    }
}
