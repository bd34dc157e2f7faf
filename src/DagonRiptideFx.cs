/*
 * Runs one riptide effect per caster, keyed by the caster's netId in a static map. Begin either
 * extends a live effect or creates a new host object and calls Init, which builds the rings,
 * droplets and fish when the line material exists. Update fades the art in over 0.3 s and out over
 * the last 0.6 s, moves the fish, and has the local caster call Scout. The object destroys itself
 * when the caster is gone or dead, when time runs out, or when a round starts or ends. OnDestroy
 * then unsubscribes, clears the map entry and removes the Key speed and stamina boosts.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Domain art: a big slow water ring around the caster with cooler bubbles, plus 7 or 9 procedural
    // fish circling it. For the caster, enemies within the scout radius are revealed every second.
    internal class DagonRiptideFx : MonoBehaviour
    {
        public const string Key = "DagonRiptide";
        /// <summary>
        /// Holds at most one effect per caster netId, so repeat casts extend that effect rather
        /// than stacking new ones.
        /// </summary>
        private static readonly Dictionary<uint, DagonRiptideFx> Active = new Dictionary<uint, DagonRiptideFx>();
        private static readonly Color RevealGlow = new Color(0.45f, 0.85f, 1f, 0.45f);
        private YAPYAP.Pawn caster;
        private uint id;
        private bool mine;
        /// <summary>
        /// t counts seconds since creation and drives the fade-in and the wobble.
        /// </summary>
        private float until, radius, nextScout, t;
        private LineRenderer ring, ring2;
        private ParticleSystem spray;
        private readonly List<DagonCreature> fish = new List<DagonCreature>();
        private readonly List<float> fishAngle = new List<float>();
        private readonly List<float> fishSpeed = new List<float>();
        private readonly List<float> fishHeight = new List<float>();
        private readonly List<float> fishDist = new List<float>();

        public static void Begin(YAPYAP.Pawn caster, float duration, float scoutRadius)
        {
            uint netId = caster.netId;
            DagonRiptideFx existing;
            // The != null check uses Unity's destroyed-object test, so a destroyed entry that is
            // still in the map leads to a fresh effect.
            if (Active.TryGetValue(netId, out existing) && existing != null)
            {
                // The later end time wins: with 3 s left, a 2 s recast keeps 3 s, while a 5 s
                // recast gives 5 s. The scout radius is always replaced.
                existing.until = Mathf.Max(existing.until, Time.time + duration);
                existing.radius = scoutRadius;
                return;
            }
            var host = new GameObject("MOD_DagonRiptide");
            var behaviour = host.AddComponent<DagonRiptideFx>();
            behaviour.Init(caster, duration, scoutRadius);
            Active[netId] = behaviour;
        }

        private void Init(YAPYAP.Pawn caster, float duration, float scoutRadius)
        {
            this.caster = caster;
            id = caster.netId;
            mine = caster.isLocalPlayer;
            until = Time.time + duration;
            radius = scoutRadius;
            // Both handlers are removed again in OnDestroy.
            RoundEvents.Started += End;
            RoundEvents.Ended += End;

            // Without the line material no rings, spray or fish are built, and Update's null
            // checks skip them, but scouting still runs.
            if (Fx.LineMaterial != null)
            {
                ring = RingLine("ring", Fx.DagonWater, 0.09f);
                ring2 = RingLine("ring2", Fx.DagonFoam, 0.05f);
                spray = Fx.DagonDroplets(transform, 300);
                int fishCount = mine ? 7 : 9;
                for (int i = 0; i < fishCount; i++)
                {
                    DagonCreature fish = DagonCreature.Build(transform, DagonKind.Fish, Random.Range(0.28f, 0.42f), false, i);
                    this.fish.Add(fish);
                    // Spaces the fish evenly around the circle; with 7 fish they start about 51.4°
                    // apart.
                    fishAngle.Add(i / (float)fishCount * 360f);
                    // Odd-indexed fish are 15% slower, so the school spreads out over time.
                    fishSpeed.Add(Random.Range(150f, 210f) * (i % 2 == 0 ? 1f : 0.85f));
                    fishHeight.Add(Random.Range(0.35f, 1.6f));
                    fishDist.Add(Random.Range(0.9f, 1.35f));
                }
            }
            if (mine) Plugin.Log.LogInfo($"Riptide: scouting {radius:0}m for {duration:0.#}s.");
        }

        private LineRenderer RingLine(string name, Color c, float width)
        {
            LineRenderer lr = Fx.NewLine(transform, name);
            lr.sharedMaterial = Fx.SoftLine;
            lr.loop = true;
            lr.positionCount = 40;
            Fx.SetLine(lr, c, 0.8f, width);
            return lr;
        }

        private void End()
        {
            // Guards against the event firing after Unity has already destroyed this component.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (caster == null || caster.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            Vector3 feet = caster.transform.position;
            // This is the product of the fade-out and fade-in. For example, 0.3 s left gives 0.5,
            // and at t = 0.15 the result is 0.5 × 0.5 = 0.25.
            float fade = Mathf.Clamp01((until - Time.time) / 0.6f) * Mathf.Clamp01(t / 0.3f);

            if (ring != null)
            {
                // This local radius shadows the field and only pulses the ring between 0.84 and
                // 0.96; the scout radius is unchanged.
                float radius = 0.9f + Mathf.Sin(t * 5f) * 0.06f;
                Fx.Circle(ring, feet + Vector3.up * 0.06f, Vector3.right, Vector3.forward, radius * fade);
                Fx.Circle(ring2, feet + Vector3.up * 0.1f, Vector3.right, Vector3.forward,
                    (radius + 0.25f + Mathf.Sin(t * 7f) * 0.05f) * fade);
                Fx.SetLine(ring, Fx.DagonWater, 0.85f * fade, 0.12f);
                Fx.SetLine(ring2, Fx.DagonFoam, 0.7f * fade, 0.06f);
            }
            // Little cool bubbles at random around the caster
            if (spray != null && Random.value < 0.4f)
            {
                Vector3 o = Random.insideUnitSphere;
                // Forces the splash direction upward, with y between 0.5 and 1.5.
                o.y = Mathf.Abs(o.y) + 0.5f;
                Fx.DagonSplash(spray, feet + Random.insideUnitSphere * 0.8f, 0.4f, o);
            }

            // Fish circle on their own paths
            for (int i = 0; i < fish.Count; i++)
            {
                DagonCreature c = fish[i];
                // Skips destroyed fish without removing them, so the parallel lists stay aligned
                // by index.
                if (c == null || c.Root == null) continue;
                fishAngle[i] += fishSpeed[i] * Time.deltaTime;
                float a = fishAngle[i] * Mathf.Deg2Rad;
                // Scaling by fade pulls the orbit in toward the feet as the effect starts and
                // ends.
                float dist = fishDist[i] * fade;
                Vector3 offset = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * dist;
                float depth = fishHeight[i] + Mathf.Sin(t * 2f + i) * 0.15f;
                c.Root.position = feet + offset + Vector3.up * depth;
                // This is the derivative of the circle position, so each fish faces along its
                // path.
                Vector3 tangent = new Vector3(-Mathf.Sin(a), 0f, Mathf.Cos(a));
                c.Root.rotation = Quaternion.LookRotation(tangent, Vector3.up);
                if (c.Tail != null)
                    c.Tail.localRotation = Quaternion.Euler(0f,
                        Mathf.Sin(t * c.Freq * 2f + c.Phase) * 25f, 0f);
            }

            if (mine && radius > 0.5f && Time.time >= nextScout)
            {
                nextScout = Time.time + 1f;
                Scout(feet);
            }
        }

        private void Scout(Vector3 feet)
        {
            try
            {
                // The configured reveal time is kept between 1 and 60 seconds.
                float seconds = Mathf.Clamp(Cfg.RiptideRevealSeconds.Value, 1f, 60f);
                foreach (NpcBehaviour npc in Combat.FindEnemies(feet, radius))
                {
                    // Enemies without a network identity are skipped because reveals are keyed by
                    // netId.
                    if (npc == null || npc.netIdentity == null) continue;
                    SaiRevealFx.Reveal(npc.netId, seconds, RevealGlow);
                }
            }
            catch (System.Exception ex)
            {
                // The error is logged and not rethrown, so scouting is tried again a second later.
                Plugin.Log.LogWarning($"Riptide: scouting failed ({ex.Message}).");
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
            DagonRiptideFx current;
            // Removes the entry only if it still points to this instance, so a newer effect for
            // the same caster stays registered.
            if (Active.TryGetValue(id, out current) && current == this) Active.Remove(id);
            // Only the local caster's boosts are removed here.
            if (mine && caster != null)
            {
                SpeedBoost.Remove(caster, Key);
                StaminaBoost.Remove(caster, Key);
            }
        }
    }
}
