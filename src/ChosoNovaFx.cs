/*
 * Holds three self-contained blood effects. ChosoNovaFx grows a ring of orbs out from a centre,
 * bursts them into shard particles and outward line streaks when its delay runs out, and then
 * destroys itself. ChosoDiscFx moves a spinning, rim-lit disc in a straight line and splashes
 * where it stops. ChosoStackFx is a per-pawn aura kept in a static registry, so a repeat cast
 * extends one instance instead of adding another. The nova and stack effects subscribe to the
 * round start and end events in Init and unsubscribe in OnDestroy, so a round change tears them
 * down.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Blood orbs gather around a point, then burst into shards and streaks.
    class ChosoNovaFx : MonoBehaviour
    {
        /// <summary>
        /// One orb per entry of spots, index-matched with it until Pop clears the list.
        /// </summary>
        readonly List<Transform> orbs = new List<Transform>();
        /// <summary>
        /// streaks, streakFrom and streakDir are parallel lists filled together in Pop, three
        /// entries per orb.
        /// </summary>
        readonly List<LineRenderer> streaks = new List<LineRenderer>();
        readonly List<Vector3> streakFrom = new List<Vector3>();
        readonly List<Vector3> streakDir = new List<Vector3>();
        List<Vector3> spots;
        Vector3 center;
        float delay;
        float burst;
        float t;
        /// <summary>
        /// Switches Update from the gather phase to the burst phase; only Pop sets it.
        /// </summary>
        bool popped;
        EventReference sound;
        ParticleSystem shards;
        Light lamp;

        public void Init(Vector3 center, int count, float delay, float dist, float yaw, float burst, EventReference sound)
        {
            this.center = center; this.delay = delay; this.burst = burst; this.sound = sound;
            // Orb target positions come from ChosoNova.Orbs; each orb starts at the centre and is
            // pulled out to its spot during Update.
            spots = ChosoNova.Orbs(center, yaw, count, dist);
            foreach (Vector3 spot in spots)
            {
                Transform o = Fx.Part(transform, PrimitiveType.Sphere, center, Vector3.one * 0.05f, Vector3.zero, ChosoBloodMat.Glossy).transform;
                o.position = center;
                orbs.Add(o);
            }
            shards = Fx.NewParticles(transform, "shards", 900, 0.8f);
            lamp = Fx.AddLight(gameObject, Fx.ChosoBright, dist * 4f);
            transform.position = center;

            // A round starting or ending clears any orbs still in flight.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>
        /// Unity's null check on this skips the Destroy when the component is already gone.
        /// </summary>
        void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (!popped)
            {
                // Ease out on the way in, then wobble until the burst.
                float ease = Mathf.Clamp01(t / (delay * 0.6f));
                // Quadratic ease-out over the first 60% of the delay. Example with delay 1: at t =
                // 0.3, ease is 0.5 and gather is 1 - 0.25 = 0.75; from t = 0.6 on, gather stays 1.
                float gather = 1f - (1f - ease) * (1f - ease);
                // Ramps from 0 to 1 over the last 40% of the delay and scales both the position
                // jitter and the size pulse.
                float wobble = Mathf.Clamp01((t - delay * 0.6f) / (delay * 0.4f));
                for (int i = 0; i < orbs.Count; i++)
                {
                    // Orbs destroyed from outside are skipped; the index still matches spots
                    // because the list is never compacted.
                    if (orbs[i] == null) continue;
                    orbs[i].position = Vector3.Lerp(center, spots[i], gather) + UnityEngine.Random.insideUnitSphere * 0.04f * wobble;
                    orbs[i].localScale = Vector3.one * (0.4f * gather + 0.08f * wobble * Mathf.Sin(t * 40f + i));
                }
                if (lamp != null) lamp.intensity = 2f + 3f * ease;
                // Pop runs once because it sets popped, and the return keeps the burst logic off
                // this frame.
                if (t >= delay) Pop();
                return;
            }

            // k counts burst progress in units of 0.35 s. Streaks reach full length and fully fade
            // at k = 1, and the lamp falls from 9 to 0 over the same span. The object is destroyed
            // at k = 4, which is 1.4 s after the burst.
            float k = (t - delay) / 0.35f;
            for (int i = 0; i < streaks.Count; i++)
            {
                float len = burst * Mathf.Clamp01(k);
                // Each streak covers only the outer 40% of its travelled length, from 0.6 to 1.0
                // of len along its direction, so it reads as a moving dash rather than a line from
                // the orb.
                streaks[i].SetPosition(0, streakFrom[i] + streakDir[i] * len * 0.6f);
                streaks[i].SetPosition(1, streakFrom[i] + streakDir[i] * len);
                Fx.SetLine(streaks[i], Fx.ChosoBright, 1f - Mathf.Clamp01(k), 0.06f);
            }
            if (lamp != null) lamp.intensity = 9f * Mathf.Max(0f, 1f - k);
            if (k >= 4f) Destroy(gameObject);
        }

        void Pop()
        {
            // Plays the sound and camera shake once at the centre. It then replaces each surviving
            // orb with 40 shard particles flung mostly outward, plus three streaks.
            popped = true;
            Fx.PlaySound(sound, center);
            Fx.Shake(center, 14f, 0.3f);
            for (int i = 0; i < orbs.Count; i++)
            {
                if (orbs[i] == null) continue;
                Vector3 from = orbs[i].position;
                Destroy(orbs[i].gameObject);
                Vector3 outward = (from - center).normalized;
                for (int j = 0; j < 40; j++)
                {
                    // Adding a random vector up to 0.9 long to the unit outward direction spreads
                    // shards into a wide cone before renormalising; their speed is 1.5 to 4 times
                    // burst.
                    Vector3 d = (outward + UnityEngine.Random.insideUnitSphere * 0.9f).normalized;
                    Fx.Emit(shards, from, d * UnityEngine.Random.Range(burst * 1.5f, burst * 4f),
                        UnityEngine.Random.Range(0.05f, 0.13f), UnityEngine.Random.Range(0.25f, 0.55f),
                        Color.Lerp(Fx.ChosoBlood, Fx.ChosoBright, UnityEngine.Random.value * 0.6f));
                }
                for (int j = 0; j < 3; j++)
                {
                    LineRenderer line = Fx.NewLine(transform, "streak");
                    line.sharedMaterial = Fx.SoftLine;
                    streaks.Add(line);
                    streakFrom.Add(from);
                    streakDir.Add((outward + UnityEngine.Random.insideUnitSphere * 0.6f).normalized);
                }
            }
            // The orbs were destroyed above, so clearing the list leaves the burst phase of Update
            // working only on the streak lists.
            orbs.Clear();
        }

        /// <summary>
        /// Unsubscribing here stops the static round events from holding on to, and calling, a
        /// destroyed effect.
        /// </summary>
        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    // A spinning disc of blood that travels a set distance and splashes where it stops.
    class ChosoDiscFx : MonoBehaviour
    {
        Vector3 start;
        Vector3 dir;
        float dist;
        float speed;
        float t;
        bool ended;
        float endAt;
        EventReference sound;
        Transform disc;
        LineRenderer rim;
        ParticleSystem drops;
        Vector3 axisA, axisB, normal;

        public void Init(Vector3 start, Vector3 dir, float dist, float speed, EventReference sound)
        {
            this.start = start; this.dir = dir; this.dist = dist; this.speed = speed; this.sound = sound;
            transform.position = start;
            // flat is the horizontal perpendicular to the direction of travel. Tipping the up axis
            // a quarter of the way toward it tilts the disc sideways, and axisA and axisB span the
            // disc plane for the rim and drop positions.
            Vector3 flat = Vector3.Cross(Vector3.up, DomainHelpers.Flat(dir)).normalized;
            normal = (Vector3.up + flat * 0.25f).normalized;
            axisA = Vector3.Cross(normal, flat).normalized;
            axisB = Vector3.Cross(normal, axisA).normalized;

            // The pivot carries the tilt, so the disc's own local rotation in Update can be a
            // plain spin about its axis.
            Transform pivot = new GameObject("disc").transform;
            pivot.SetParent(transform, false);
            pivot.rotation = Quaternion.FromToRotation(Vector3.up, normal);
            // A Unity cylinder scaled to 0.9 across has a radius of 0.45, which the rim (0.46) and
            // the edge drops (0.45) follow closely.
            disc = Fx.Part(pivot, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.9f, 0.025f, 0.9f), Vector3.zero, ChosoBloodMat.Glossy).transform;

            rim = Fx.NewLine(transform, "rim");
            rim.sharedMaterial = Fx.SoftLine;
            rim.loop = true;
            rim.positionCount = 24;
            // Drops are created without a parent so they do not move with the disc; OnDestroy
            // removes them one second after the disc is gone.
            drops = Fx.NewParticles(null, "MOD_ChosoDiscDrops", 300, 1f);
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            if (ended)
            {
                if (t > endAt + 0.3f) Destroy(gameObject);
                return;
            }

            // Position comes from total time rather than a per-frame sum, clamped at dist; if dist
            // is zero or less, the disc ends on its first frame.
            float travelled = Mathf.Min(dist, t * speed);
            Vector3 at = start + dir * travelled;
            transform.position = at;
            // 1400 degrees per second is just under four turns a second.
            if (disc != null) disc.localRotation = Quaternion.Euler(0f, t * 1400f, 0f);
            for (int i = 0; i < rim.positionCount; i++)
            {
                // 24 evenly spaced angles around the tilted plane; loop joins the last point back
                // to the first.
                float a = (float)i / rim.positionCount * Mathf.PI * 2f;
                rim.SetPosition(i, at + (axisA * Mathf.Cos(a) + axisB * Mathf.Sin(a)) * 0.46f);
            }
            Fx.SetLine(rim, Fx.ChosoBright, 0.9f, 0.05f);

            // The blade draws blood off as it goes.
            if (UnityEngine.Random.value < dt * 40f)
            {
                // The chance check gives about 40 drops per second while frames are shorter than
                // 1/40 s, but never more than one per frame.
                float a = UnityEngine.Random.value * Mathf.PI * 2f;
                Vector3 edge = axisA * Mathf.Cos(a) + axisB * Mathf.Sin(a);
                Fx.Emit(drops, at + edge * 0.45f, edge * 2f + Vector3.up * 0.5f,
                    UnityEngine.Random.Range(0.04f, 0.08f), UnityEngine.Random.Range(0.3f, 0.6f), Fx.ChosoBlood);
            }

            // Reaching the end happens once: ended stops movement, and endAt times the 0.3 s wait
            // before Destroy.
            if (travelled >= dist)
            {
                ended = true;
                endAt = t;
                Fx.PlaySound(sound, at);
                // The 30-drop splash is thrown back against the travel direction, with random
                // scatter.
                for (int i = 0; i < 30; i++)
                    Fx.Emit(drops, at, (-dir + UnityEngine.Random.insideUnitSphere) * UnityEngine.Random.Range(1f, 4f),
                        UnityEngine.Random.Range(0.05f, 0.12f), UnityEngine.Random.Range(0.4f, 0.7f),
                        Color.Lerp(Fx.ChosoBlood, Fx.ChosoBright, UnityEngine.Random.value * 0.4f));
                if (disc != null) disc.gameObject.SetActive(false);
                rim.enabled = false;
            }
        }

        void OnDestroy()
        {
            if (drops != null) Destroy(drops.gameObject, 1f);
        }
    }

    // The wearer: red glow and recoloured body. One per wearer so an extra stack extends
    // the duration instead of stacking visuals. Placed at the chest bone.
    class ChosoStackFx : MonoBehaviour
    {
        public const string Key = "ChosoStack";
        /// <summary>
        /// Live effect per pawn. Begin reads it to extend rather than duplicate, and OnDestroy
        /// removes an entry only while it still points at that instance.
        /// </summary>
        static readonly Dictionary<Pawn, ChosoStackFx> Active = new Dictionary<Pawn, ChosoStackFx>();

        Pawn pawn;
        /// <summary>
        /// True for the local player's own pawn: that pawn is not recoloured, and only that pawn
        /// has the speed and stamina boosts removed.
        /// </summary>
        bool mine;
        /// <summary>
        /// Time.time at which Update finishes the effect.
        /// </summary>
        float until;
        Material material;
        bool applied;
        ParticleSystem haze;
        Light lamp;
        bool ending;   // fading out about to vanish - ignore new stacks
        float endAt;
        float t;

        public static void Begin(Pawn pawn, float duration)
        {
            ChosoStackFx existing;
            if (Active.TryGetValue(pawn, out existing) && existing != null && !existing.ending)
            {
                // Example: with until at 10 and Time.time at 5, a 3 s stack computes max(10, 8)
                // and keeps 10, so a shorter cast never cuts an existing one short.
                existing.until = Mathf.Max(existing.until, Time.time + duration);
                return;
            }
            // Reached when there is no entry or the old effect is already fading; a fading one is
            // destroyed and a fresh instance takes its registry slot.
            if (existing != null) Destroy(existing.gameObject);
            ChosoStackFx fx = new GameObject("MOD_ChosoStack").AddComponent<ChosoStackFx>();
            fx.Init(pawn, duration);
            Active[pawn] = fx;
        }

        public static void End(Pawn pawn)
        {
            ChosoStackFx fx;
            // Does nothing for a pawn without a live effect.
            if (pawn != null && Active.TryGetValue(pawn, out fx) && fx != null) fx.Finish();
        }

        void Init(Pawn pawn, float duration)
        {
            this.pawn = pawn;
            mine = pawn.isLocalPlayer;
            until = Time.time + duration;
            RoundEvents.Started += Finish;
            RoundEvents.Ended += Finish;

            // Haze particles and the lamp exist only when Fx.LineMaterial is set; Update and
            // Finish check them for null before use.
            if (Fx.LineMaterial != null)
            {
                haze = Fx.NewParticles(transform, "haze", 300, -0.15f);
                lamp = Fx.AddLight(gameObject, Fx.ChosoBright, 4f);
            }
            // Only other players' bodies are recoloured.
            if (!mine && pawn.PawnMaterial != null)
            {
                try
                {
                    material = Fx.Solid(new Color(0.75f, 0.03f, 0.06f, 1f), 0.45f, false);
                    // A null material becomes an exception, so the catch below logs it and applied
                    // stays false.
                    if (material == null) throw new InvalidOperationException("no material");
                    Fx.SetSmoothness(material, 0.92f, 0.35f);
                    // Reverted by handing the same material back to PawnMaterial.
                    pawn.PawnMaterial.SetOverrideMaterial(material);
                    // applied gates Revert, so the override is handed back at most once.
                    applied = true;
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning("Flowing Red Scale: couldn't colour the player: " + ex.Message);
                }
            }

            Vector3 at = Bones.Position(pawn, HumanBodyBones.Chest);
            for (int i = 0; i < 40; i++)
            {
                Vector3 d = UnityEngine.Random.onUnitSphere;
                Fx.Emit(haze, at + d * 0.3f, d * UnityEngine.Random.Range(1f, 3f),
                    UnityEngine.Random.Range(0.06f, 0.14f), UnityEngine.Random.Range(0.4f, 0.8f), Fx.ChosoBright);
            }
            Fx.Shake(at, 6f, 0.1f);
        }

        void Finish()
        {
            // Finish can be reached from the timer, End or either round event; the ending flag
            // lets only the first call count, and the null check skips a destroyed component.
            if (ending || this == null) return;
            ending = true;
            endAt = Time.time;
            Revert();
            // Drop the speed and stamina bonus registered under this key.
            if (mine && pawn != null) { SpeedBoost.Remove(pawn, Key); StaminaBoost.Remove(pawn, Key); }
            if (pawn != null && haze != null)
            {
                Vector3 at = Bones.Position(pawn, HumanBodyBones.Chest);
                for (int i = 0; i < 50; i++)
                {
                    Vector3 d = UnityEngine.Random.onUnitSphere;
                    Fx.Emit(haze, at + d * 0.4f, d * UnityEngine.Random.Range(0.5f, 2f) + Vector3.down,
                        UnityEngine.Random.Range(0.05f, 0.12f), UnityEngine.Random.Range(0.4f, 0.8f), Fx.ChosoBlood);
                }
            }
        }

        void Revert()
        {
            if (!applied) return;
            applied = false;
            try
            {
                // Errors while reverting are swallowed so the teardown carries on.
                if (pawn != null && pawn.PawnMaterial != null) pawn.PawnMaterial.RevertOverrideMaterial(material);
            }
            catch (Exception) { }
        }

        void Update()
        {
            t += Time.deltaTime;

            if (ending)
            {
                // Let the remaining haze drift off on its own, then gone. Don't clear the registry -
                // a fresh stack during the fade means a new ChosoStackFx has already taken over.
                if (lamp != null) lamp.intensity = 0f;
                // The object is destroyed 1.2 s after Finish; removing the registry entry is left
                // to OnDestroy.
                if (Time.time > endAt + 1.2f) Destroy(gameObject);
                return;
            }

            // Follow the chest bone, and end the moment the wearer is dead or the time is up.
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                Finish();
                return;
            }
            Vector3 at = Bones.Position(pawn, HumanBodyBones.Chest);
            transform.position = at;
            if (lamp != null) lamp.intensity = 1.5f + Mathf.Sin(t * 6f) * 0.8f;

            // About 30 wisps per second, and at most one per frame.
            if (haze != null && UnityEngine.Random.value < Time.deltaTime * 30f)
            {
                Vector3 off = UnityEngine.Random.insideUnitSphere * 0.35f;
                // The height is replaced so the haze spans from 0.9 below the chest to 0.6 above
                // it.
                off.y = UnityEngine.Random.Range(-0.9f, 0.6f);
                Fx.Emit(haze, at + off, Vector3.up * UnityEngine.Random.Range(0.3f, 0.8f),
                    UnityEngine.Random.Range(0.08f, 0.18f), UnityEngine.Random.Range(0.5f, 1f),
                    new Color(Fx.ChosoBright.r, Fx.ChosoBright.g, Fx.ChosoBright.b, 0.6f));
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Finish;
            RoundEvents.Ended -= Finish;
            // Destroyed without finishing: revert the colour and drop the boosts here.
            if (!ending)
            {
                Revert();
                if (mine && pawn != null) { SpeedBoost.Remove(pawn, Key); StaminaBoost.Remove(pawn, Key); }
            }
            // Init creates the material for each instance, so it is destroyed here whether or not
            // the override was applied.
            if (material != null) Destroy(material);
            ChosoStackFx current;
            // Checking current == this keeps a replacement created during the fade from being
            // dropped from the registry.
            if (pawn != null && Active.TryGetValue(pawn, out current) && current == this) Active.Remove(pawn);
        }
    }
}
