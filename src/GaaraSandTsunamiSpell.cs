/*
 * Casts a wave of sand on the host that rolls forward along the caster's flattened aim and strikes
 * whatever it passes. OnSpellActivate sizes the wave from config and from the free distance ahead,
 * starts a GaaraTsunamiRunner, and broadcasts an effect whose quaternion carries direction, width,
 * travel and duration. The client override unpacks that quaternion again. The runner moves a front
 * forward each frame, sweeps a box over the newly covered ground, strikes each victim once, and
 * queues struck monsters to be held shortly after. It removes itself when the wave ends or the
 * host stops.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using BepInEx.Logging;
using Mirror;

namespace JujutsuWand
{
    public class GaaraSandTsunamiSpell : Spell
    {
        private const int SandTsunamiFx = Fx.GaaraTsunamiCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // spellData is filled before base.Awake so it is already set when the base setup runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the host runs the wave; clients just play the broadcast effect.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 eye, look;
                PokeAim.Get(casterPawn, out eye, out look);

                Vector3 dir = DomainHelpers.Flat(look);
                Vector3 start = casterPawn.transform.position;

                const float AheadPad = 1.0f;
                // The configured length is capped to 5 to 80 m.
                float cap = Mathf.Clamp(Cfg.SandTsunamiLength.Value, 5f, 80f);
                // The free distance is probed from 1.2 m above the caster's feet.
                float free = Combat.FreeDistance(start + Vector3.up * 1.2f, dir, cap, 0.5f, casterPawn.transform);
                // Travel is that free distance plus 0.3 m, kept between 1.5 m and the cap.
                float travel = Mathf.Clamp(free + 0.3f, AheadPad + 0.5f, cap);

                float full = Mathf.Clamp(Cfg.SandTsunamiSeconds.Value, 0.5f, 10f);
                // Duration scales with the share of the cap actually travelled: full 4 s, cap 40 m
                // and travel 20 m give 2 s, never under 0.6 s.
                float seconds = Mathf.Max(0.6f, full * (travel / cap));
                float width = Mathf.Clamp(Cfg.SandTsunamiWidth.Value, 2f, 40f);

                GaaraTsunamiRunner.Begin(NetworkcasterIdentity, casterPawn, start, dir, travel, seconds, width);

                // Packs width to one decimal and travel into one float: width 12.3 and travel 25.7
                // give 123 * 1000 + 25.7 = 123025.7. Travel stays at most 80, so it never reaches
                // the thousands that hold the width.
                float extra = Mathf.Round(width * 10f) * 1000f + travel;
                // The quaternion is not a rotation here: the direction's x and z go in x and y,
                // the packed value in z, and the duration in w.
                RpcPlayEffect((SpellEffectType)SandTsunamiFx, start,
                    new Quaternion(dir.x, dir.z, extra, seconds));
                Plugin.Log.LogInfo(string.Format("Sand Tsunami: {0:0.#}m in {1:0.#}s.", travel, seconds));
            }
            catch (Exception ex) { Plugin.Log.LogError("Sand Tsunami failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == SandTsunamiFx)
            {
                // Reverses the packing: floor(123025.7 / 1000) = 123 gives width 12.3, and the
                // remainder 25.7 is the travel.
                float width = Mathf.Floor(rotation.z / 1000f) / 10f;
                float travel = rotation.z - Mathf.Floor(rotation.z / 1000f) * 1000f;
                Fx.GaaraTsunami(position, new Vector3(rotation.x, 0f, rotation.y), travel, width, rotation.w,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference),
                    NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null);
                return;
            }
            // Other effect types fall through to the base handler.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Host-only driver for one wave; Begin sets all of its state right after creating it.
    /// </summary>
    internal class GaaraTsunamiRunner : MonoBehaviour
    {
        /// <summary>
        /// The front waits 2 m behind the start for the first 0.45 s, then advances.
        /// </summary>
        public const float RiseTime = 0.45f;
        public const float StartBehind = 2f;

        private NetworkIdentity caster;
        private Transform casterRoot;
        private Vector3 start, dir;
        private float travel, seconds, halfWidth;
        private float t, lastFront;
        private float floorY, nextFloor;
        private string buryKey;
        private int hits;
        private static int nextId = 1;
        /// <summary>
        /// Everything already struck by this wave, so a victim caught in several sweeps is hit only
        /// once.
        /// </summary>
        private readonly HashSet<UnityEngine.Object> hit = new HashSet<UnityEngine.Object>();
        /// <summary>
        /// Struck monsters paired with the time their hold should begin.
        /// </summary>
        private readonly List<KeyValuePair<NpcBehaviour, float>> toBury = new List<KeyValuePair<NpcBehaviour, float>>();

        public static void Begin(NetworkIdentity caster, Pawn casterPawn,
            Vector3 start, Vector3 dir, float travel, float seconds, float width)
        {
            var r = new GameObject("MOD_SandTsunami").AddComponent<GaaraTsunamiRunner>();
            r.caster = caster;
            r.casterRoot = casterPawn != null ? casterPawn.transform : null;
            r.start = start;
            r.dir = dir;
            r.travel = travel;
            r.seconds = seconds;
            r.halfWidth = width * 0.5f;
            r.lastFront = -StartBehind;
            r.floorY = start.y;
            // A key unique to each wave, so its holds stay separate in NpcHold.
            r.buryKey = "GaaraBuried:" + (nextId++);
        }

        /// <summary>
        /// Probes for ground under the front, starting 2 m above the last floor and searching 6 m
        /// down. A result equal to the probe point is taken as no ground, and the last height is
        /// kept.
        /// </summary>
        public static float FloorAt(Vector3 start, Vector3 dir, float front, float lastFloor)
        {
            Vector3 spot = start + dir * Mathf.Max(0f, front);
            spot.y = lastFloor + 2f;
            Vector3 found = Combat.FloorBelow(spot, null, 6f);
            return (found - spot).sqrMagnitude < 1e-6f ? lastFloor : found.y;
        }

        /// <summary>
        /// Example: travel 20, seconds 2 and t 1.45 give grow 0.5 and a front of -2 + 22 * 0.5 = 9
        /// m. From t 2.45 onward it stays at 20.
        /// </summary>
        public static float Front(float t, float travel, float seconds)
        {
            if (t <= RiseTime) return -StartBehind;
            float grow = Mathf.Clamp01((t - RiseTime) / Mathf.Max(0.1f, seconds));
            return -StartBehind + (travel + StartBehind) * grow;
        }

        private void Update()
        {
            // A wave left behind when the host stops is removed.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            try
            {
                float front = Front(t, travel, seconds);
                // Floor height is resampled at most every 0.15 s, not every frame.
                if (Time.time >= nextFloor)
                {
                    nextFloor = Time.time + 0.15f;
                    floorY = FloorAt(start, dir, front, floorY);
                }

                // Sweeps only when the front moved more than 1 cm, covering just the strip since
                // the last sweep.
                if (front > lastFront + 0.01f)
                {
                    Sweep(lastFront, front);
                    lastFront = front;
                }

                // Walks backwards so RemoveAt keeps unvisited indices valid; a monster killed
                // during its 0.4 s wait is skipped.
                for (int i = toBury.Count - 1; i >= 0; i--)
                {
                    if (Time.time < toBury[i].Value) continue;
                    NpcBehaviour npc = toBury[i].Key;
                    toBury.RemoveAt(i);
                    if (npc != null && !npc.IsKilled)
                        NpcHold.Add(npc, buryKey, Mathf.Clamp(Cfg.SandTsunamiBurySeconds.Value, 0f, 30f));
                }

                // Ends 0.2 s after the front stops, but not while holds are still pending.
                if (t > RiseTime + seconds + 0.2f && toBury.Count == 0)
                {
                    Plugin.Log.LogInfo(string.Format("Sand Tsunami hit {0} thing(s).", hits));
                    Destroy(gameObject);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Sand Tsunami failed: " + ex);
                Destroy(gameObject);
            }
        }

        private void Sweep(float from, float to)
        {
            // The strip is widened 0.5 m back and 0.6 m ahead so consecutive boxes overlap, then
            // clamped to the wave's range.
            float f = Mathf.Max(from - 0.5f, -StartBehind);
            float e = Mathf.Min(to + 0.6f, travel + 0.1f);
            if (e <= f) return;

            float mid = (f + e) * 0.5f;
            const float Height = 2.2f;
            Vector3 ridge = start + dir * mid;
            ridge.y = floorY + 1.6f;

            Quaternion rot = Quaternion.LookRotation(dir);
            // Half extents: half the wave width across, 2.2 m up and down from a centre 1.6 m over
            // the floor, and at least 0.3 m along the path.
            Vector3 half = new Vector3(halfWidth, Height, Mathf.Max(0.3f, (e - f) * 0.5f));

            int enemyDamage = Mathf.Max(0, Cfg.SandTsunamiEnemyDamage.Value);
            int playerDamage = Mathf.Max(0, Cfg.SandTsunamiPlayerDamage.Value);
            int propDamage = Mathf.Max(0, Cfg.SandTsunamiPropDamage.Value);
            float force = Mathf.Clamp(Cfg.SandTsunamiForce.Value, 0f, 200f);
            float bury = Mathf.Clamp(Cfg.SandTsunamiBurySeconds.Value, 0f, 30f);

            foreach (Combat.Victim v in Combat.GatherBox(caster, ridge, half, rot, Combat.BreakValuables))
            {
                UnityEngine.Object key = v.Key;
                if (key == null || !hit.Add(key)) continue;

                // Walls are checked from the wave's centre line at the victim's own height, so
                // something behind cover beside the path is spared.
                Vector3 ground = start + dir * Vector3.Dot(v.Point - start, dir);
                ground.y = v.Point.y;
                if (Combat.BlockedByWall(ground, v.Point, casterRoot, v.Root)) continue;

                // The push follows the wave with a slight lift, normalized.
                Vector3 push = (dir + Vector3.up * 0.35f).normalized;
                if (!Combat.Strike(v, caster, push, enemyDamage, playerDamage, propDamage, force)) continue;
                hits++;
                // Only victims actually struck are counted; of those, monsters are also held when
                // burial is enabled.
                if (v.Npc != null && bury > 0f)
                    toBury.Add(new KeyValuePair<NpcBehaviour, float>(v.Npc, Time.time + 0.4f));
            }
        }

        private void OnDestroy() { }
    }
}
