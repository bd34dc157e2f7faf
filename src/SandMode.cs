/*
 * Three instant-cast sand spells do their game effects on the server and send visuals to clients
 * through RpcPlayEffect, using custom effect codes 9003 to 9006 and packing their numbers into the
 * Quaternion argument. Shield of Sand starts one GaaraShieldRunner per caster pawn. Five times a
 * second it scans for enemies touching the shield radius, hits and pushes each one, then waits one
 * second before that enemy can be hit again, and it can also register a PlayerShield entry for the
 * caster. Sand Cloud only broadcasts the numbers for a client-side mount. Sand Tsunami starts a
 * GaaraTsunamiRunner that moves a wall forward over time, sweeping box slices and striking each
 * victim at most once, then holding caught NPCs in place.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ═════════════════════════════════════════════════════════════════════
    //  GAARA — Shield of Sand
    // ═════════════════════════════════════════════════════════════════════
    public class GaaraSandShieldSpell : Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // An existing spellData is kept; otherwise it is taken from SpellDataStore before
            // base.Awake runs.
            if (spellData == null) { spellData = SpellDataStore.Get(this); }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // After base activation, clients and casts without a caster pawn stop here, so only
            // the server starts the runner and sends the RPC.
            if (!NetworkServer.active || casterPawn == null) { return; }
            try
            {
                // Config values are clamped, so a duration of 1000 becomes 600 and a radius of 0.5
                // becomes 1.
                float seconds = Mathf.Clamp(Cfg.SandShieldDuration.Value, 2f, 600f);
                float radius = Mathf.Clamp(Cfg.SandShieldRadius.Value, 1f, 10f);
                GaaraShieldRunner.Begin(this, casterPawn, NetworkcasterIdentity, seconds, radius);
                // The Quaternion only carries numbers: x is seconds and y is radius, which case
                // 9003 reads back for Fx.GaaraShield.
                RpcPlayEffect((SpellEffectType)9003, casterPawn.transform.position, new Quaternion(seconds, radius, 0f, 0f));
                Plugin.Log.LogInfo($"Shield of Sand for {seconds:0}s.");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Shield of Sand failed: " + e); }
        }

        /// <summary>Shows a sand wall where the shield stopped an enemy.</summary>
        public void SvWall(Vector3 at, Vector3 dir)
        {
            // The runner calls this on the server for each blocked enemy. The flat direction's x
            // and z go into quaternion x and y, and case 9004 rebuilds them as (x, 0, y).
            RpcPlayEffect((SpellEffectType)9004, at, new Quaternion(dir.x, dir.z, 0f, 0f));
        }

        /// <summary>
        /// Runs where the RPC is received. Codes 9003 and 9004 are handled here and any other code
        /// goes to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case 9003:
                    // The caster pawn is found on the receiving side from the network identity. If
                    // the identity or its Pawn is missing, no shield effect plays.
                    Pawn p = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                    if (p != null) { Fx.GaaraShield(p, rotation.x, rotation.y); }
                    break;
                case 9004:
                    Fx.GaaraSandWall(position, new Vector3(rotation.x, 0f, rotation.y),
                        spellData != null ? spellData.impactEvent : default(EventReference));
                    break;
                default: base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation); break;
            }
        }
    }

    // ═════════════════════════════════════════════════════════════════════
    //  The shield itself: enemies that reach it are hurt and pushed back,
    //  and, if configured, the caster is protected from damage while it
    //  lasts.
    // ═════════════════════════════════════════════════════════════════════
    internal class GaaraShieldRunner : MonoBehaviour
    {
        /// <summary>
        /// Key for this shield's PlayerShield entry; OnDestroy removes the entry with the same key.
        /// </summary>
        private const string ShieldKey = "GaaraSandShield";
        /// <summary>
        /// Maps each pawn to its running shield, so a recast extends that runner instead of
        /// starting a second one.
        /// </summary>
        private static readonly Dictionary<Pawn, GaaraShieldRunner> Active =
            new Dictionary<Pawn, GaaraShieldRunner>();

        private GaaraSandShieldSpell spell;
        private Pawn pawn;
        private NetworkIdentity casterId;
        /// <summary>
        /// Time.time at which the shield ends.
        /// </summary>
        private float until;
        private float radius;
        /// <summary>
        /// Earliest Time.time for the next scan, which limits scans to one every 0.2 s.
        /// </summary>
        private float nextScan;
        /// <summary>
        /// True only if this runner added a PlayerShield entry, so OnDestroy removes the entry only
        /// in that case.
        /// </summary>
        private bool shielded;
        private int blocks;
        /// <summary>
        /// For each enemy, the Time.time before which it cannot be hit again.
        /// </summary>
        private readonly Dictionary<NpcBehaviour, float> cooldown = new Dictionary<NpcBehaviour, float>();

        public static void Begin(GaaraSandShieldSpell spell, Pawn pawn, NetworkIdentity casterId,
            float duration, float radius)
        {
            bool blocksDamage = Cfg.SandShieldBlocksDamage.Value;
            // The existing != null check also rejects a runner Unity has already destroyed but not
            // yet removed from the map.
            if (Active.TryGetValue(pawn, out GaaraShieldRunner existing) && existing != null)
            {
                // Keeps the later end time. With 10 s left, recasting for 5 s changes nothing;
                // recasting for 20 s ends 20 s from now.
                existing.until = Mathf.Max(existing.until, Time.time + duration);
                existing.radius = radius;
                existing.spell = spell;
                if (blocksDamage)
                {
                    // Re-adds the protection for the remaining time of the extended shield.
                    PlayerShield.Add(pawn, ShieldKey, existing.until - Time.time);
                    existing.shielded = true;
                }
                return;
            }
            // A fresh GameObject hosts the runner, and the runner destroys it in Update when the
            // shield ends.
            GaaraShieldRunner r = new GameObject("MOD_SandShield").AddComponent<GaaraShieldRunner>();
            r.spell = spell; r.pawn = pawn; r.casterId = casterId; r.until = Time.time + duration; r.radius = radius;
            if (blocksDamage)
            {
                PlayerShield.Add(pawn, ShieldKey, duration);
                r.shielded = true;
            }
            // Assigning by indexer also replaces a stale entry whose runner was destroyed.
            Active[pawn] = r;
        }

        private void Update()
        {
            // Ends on clients, when the pawn is missing or dead, or when time is up. Destroy leads
            // to OnDestroy, which cleans up.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            { Destroy(gameObject); return; }
            if (Time.time < nextScan) { return; }
            nextScan = Time.time + 0.2f;
            try
            {
                Vector3 feet = pawn.transform.position;
                // The shield centre sits 0.9 m times the pawn's height scale above its feet, with
                // scale clamped to 0.2 to 3. A scale of 2 gives 1.8 m.
                Vector3 center = feet + Vector3.up * 0.9f
                    * Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
                // The search reaches 4 m past the radius so that large enemies, whose centre is
                // far but whose bounds are near, are still found; the bounds test below decides.
                foreach (NpcBehaviour npc in Combat.FindEnemies(center, radius + 4f))
                {
                    if (npc == null || npc.IsKilled) { continue; }
                    if (cooldown.TryGetValue(npc, out float cd) && Time.time < cd) { continue; }

                    Bounds b = Transmute.BoundsOf(npc.gameObject);
                    // Distance from the centre to the nearest point of the enemy's bounds, or 0
                    // when the centre is inside them.
                    float gap = Mathf.Sqrt(b.SqrDistance(center));
                    // With radius 3, an enemy whose bounds come within 3.3 m counts as reaching
                    // the shield.
                    if (gap > radius + 0.3f)              { continue; }   // not at the shield
                    if (Combat.BlockedByWall(center, npc.CenterPosition,
                            pawn.transform, npc.transform)) { continue; } // behind a wall

                    // The same enemy cannot be hit again for one second.
                    cooldown[npc] = Time.time + 1f;
                    // Horizontal direction from the caster's feet to the enemy, used for the push
                    // and for where the sand wall appears.
                    Vector3 dir = DomainHelpers.Flat(npc.CenterPosition - feet);
                    Combat.HitNpc(npc, Mathf.Max(0, Cfg.SandShieldDamage.Value),
                        (dir + Vector3.up * 0.35f).normalized,
                        Mathf.Clamp(Cfg.SandShieldPushForce.Value, 0f, 500f), casterId);
                    // Scatter sand where the shield meets the enemy.
                    Vector3 at = feet + dir * Mathf.Clamp(gap * 0.5f + 0.5f, 0.8f, 1.6f);
                    Combat.SmashObjects(casterId, at + Vector3.up * 0.8f,
                        1f, 20, 6f, false);
                    if (spell != null) { spell.SvWall(at, dir); }
                    blocks++;
                }
                // Pruning starts only after more than 32 entries and drops destroyed enemies and
                // cooldowns that ended over 5 s ago.
                if (cooldown.Count > 32)
                {
                    var stale = new List<NpcBehaviour>();
                    // Keys are collected first and removed afterwards, because removing from a
                    // Dictionary while enumerating it throws.
                    foreach (var kv in cooldown) { if (kv.Key == null || Time.time > kv.Value + 5f) stale.Add(kv.Key); }
                    foreach (var k in stale) { cooldown.Remove(k); }
                }
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Shield of Sand: " + e.Message); }
        }

        private void OnDestroy()
        {
            // Removes the map entry only if it still points at this runner.
            if (pawn != null && Active.TryGetValue(pawn, out var cur) && cur == this) { Active.Remove(pawn); }
            if (shielded && pawn != null && NetworkServer.active) { PlayerShield.Remove(pawn, ShieldKey); }
            if (NetworkServer.active) { Plugin.Log.LogInfo($"Shield of Sand over ({blocks} block(s))."); }
        }
    }

    // ═════════════════════════════════════════════════════════════════════
    //  Sand Cloud — the caster rides a cloud of sand.
    // ═════════════════════════════════════════════════════════════════════
    public class GaaraSandCloudSpell : Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) { spellData = SpellDataStore.Get(this); }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) { return; }
            try
            {
                float seconds = Mathf.Clamp(Cfg.SandCloudDuration.Value, 3f, 600f);
                casterPawn.NotifyTeleported();
                // x is seconds, y is speed (1 to 40), z is climb (0.5 to 30), and w is 1 or 0 for
                // third person, which the handler reads as w > 0.5.
                RpcPlayEffect((SpellEffectType)9005, casterPawn.transform.position,
                    new Quaternion(seconds, Mathf.Clamp(Cfg.SandCloudSpeed.Value, 1f, 40f),
                        Mathf.Clamp(Cfg.SandCloudClimb.Value, 0.5f, 30f), Cfg.SandCloudThirdPerson.Value ? 1f : 0f));
                Plugin.Log.LogInfo($"Sand Cloud for {seconds:0}s.");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Sand Cloud failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == 9005)
            {
                Pawn p = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // Every receiver that resolves the caster's Pawn starts its own mount.
                if (p != null)
                    MountFx.Begin<GaaraSandCloudMount>(p, rotation.x, rotation.y, rotation.z, rotation.w > 0.5f);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // ═════════════════════════════════════════════════════════════════════
    //  GAARA — Sand Tsunami
    // ═════════════════════════════════════════════════════════════════════
    public class GaaraSandTsunamiSpell : Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) { spellData = SpellDataStore.Get(this); }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) { return; }
            try
            {
                // The look direction is flattened to the horizontal, so the wave rolls along the
                // ground.
                PokeAim.Get(casterPawn, out _, out Vector3 look);
                Vector3 dir = DomainHelpers.Flat(look);
                Vector3 start = casterPawn.transform.position;
                float length = Mathf.Clamp(Cfg.SandTsunamiLength.Value, 5f, 80f);
                // Travel is the free distance ahead, measured from 1.2 m above the feet, plus 0.3
                // m, clamped to 1.5 m and the length. For length 30 with a wall at 10 m, travel is
                // 10.3.
                float travel = Mathf.Clamp(Combat.FreeDistance(start + Vector3.up * 1.2f, dir, length, 0.5f, casterPawn.transform) + 0.3f, 1.5f, length);
                // Duration shrinks with the share of length actually travelled: 4 s × 10.3/30 ≈
                // 1.37 s, and never below 0.6 s.
                float seconds = Mathf.Clamp(Cfg.SandTsunamiSeconds.Value, 0.5f, 10f) * (travel / length);
                seconds = Mathf.Max(0.6f, seconds);
                float width = Mathf.Clamp(Cfg.SandTsunamiWidth.Value, 2f, 40f);
                GaaraTsunamiRunner.Begin(NetworkcasterIdentity, casterPawn, start, dir, travel, seconds, width);
                // Encode travel AND width into one float (round(width*10)*1000 + travel)
                // so the VFX can reproduce the footprint the server uses.
                float packed = Mathf.Round(width * 10f) * 1000f + travel;
                RpcPlayEffect((SpellEffectType)9006, start, new Quaternion(dir.x, dir.z, packed, seconds));
                Plugin.Log.LogInfo($"Sand Tsunami: {travel:0.#}m in {seconds:0.#}s.");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Sand Tsunami failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == 9006)
            {
                // Undoes the packing. For width 12.5 and travel 10.3, packed is 125010.3,
                // floor(125.0103)/10 gives width 12.5, and the remainder gives travel 10.3. This
                // needs travel under 1000, which the 80 m length clamp keeps.
                float width = Mathf.Floor(rotation.z / 1000f) / 10f;
                float travel = rotation.z - Mathf.Floor(rotation.z / 1000f) * 1000f;
                Fx.GaaraTsunami(position, new Vector3(rotation.x, 0f, rotation.y), travel, width, rotation.w,
                    spellData != null ? spellData.impactEvent : default(EventReference),
                    NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // ═════════════════════════════════════════════════════════════════════
    //  The Tsunami rolls outwards. Anything its wall passes gets hit, and
    //  enemies it catches are held in place afterwards.
    // ═════════════════════════════════════════════════════════════════════
    internal class GaaraTsunamiRunner : MonoBehaviour
    {
        /// <summary>How long the wall rises in place before it starts to roll.</summary>
        public const float RiseTime = 0.45f;
        /// <summary>How far behind the start point the wall begins.</summary>
        public const float StartBehind = 2f;

        private NetworkIdentity caster;
        private Transform casterRoot;
        private Vector3 start, dir;
        private float travel, seconds, halfWidth;
        /// <summary>
        /// Seconds since the wave started, added up from Time.deltaTime.
        /// </summary>
        private float t;
        /// <summary>
        /// How far along the roll has already been swept; it starts at -StartBehind so the first
        /// sweep begins at the wall's origin.
        /// </summary>
        private float lastFront;
        /// <summary>
        /// Ground height under the front, resampled every 0.15 s.
        /// </summary>
        private float floorY;
        private float nextFloor;
        /// <summary>
        /// A separate key for each wave, so NpcHold entries from overlapping waves stay apart.
        /// </summary>
        private string buryKey;
        private static int nextId = 1;
        /// <summary>
        /// Everything already struck, so each victim is hit at most once per wave.
        /// </summary>
        private readonly HashSet<Object> hit = new HashSet<Object>();
        /// <summary>
        /// Caught NPCs, each with the Time.time at which its hold begins.
        /// </summary>
        private readonly List<KeyValuePair<NpcBehaviour, float>> toBury = new List<KeyValuePair<NpcBehaviour, float>>();
        private int hits;

        public static void Begin(NetworkIdentity caster, Pawn casterPawn, Vector3 start, Vector3 dir,
            float travel, float seconds, float width)
        {
            GaaraTsunamiRunner r = new GameObject("MOD_SandTsunami").AddComponent<GaaraTsunamiRunner>();
            r.caster = caster; r.casterRoot = casterPawn != null ? casterPawn.transform : null;
            r.start = start; r.dir = dir; r.travel = travel; r.seconds = seconds;
            r.halfWidth = width * 0.5f; r.lastFront = -StartBehind;
            r.floorY = start.y;
            // nextId is static, so each runner gets the next number.
            r.buryKey = "GaaraBuried:" + nextId++;
        }

        /// <summary>Ground height under the front of the roll, so the wall
        /// follows the terrain. Keeps the last height when no ground is
        /// found.</summary>
        public static float FloorAt(Vector3 start, Vector3 dir, float front, float lastFloor)
        {
            Vector3 probe = start + dir * Mathf.Max(0f, front);
            // The probe starts 2 m above the last floor height, with 6 as the search distance, so
            // the floor can follow slopes up and down.
            probe.y = lastFloor + 2f;
            Vector3 g = Combat.FloorBelow(probe, null, 6f);
            // If FloorBelow returns the probe point itself (within 0.001 m), this counts as no
            // ground and the last height is kept.
            return (g - probe).sqrMagnitude < 0.000001f ? lastFloor : g.y;
        }

        /// <summary>Distance of the front along the roll at time <c>t</c>.
        /// Negative while the wall is still rising where it stands.</summary>
        public static float Front(float t, float travel, float seconds)
        {
            if (t <= RiseTime) { return -StartBehind; }
            // For travel 10 and seconds 2, at t = 1.45 across is 0.5, giving -2 + 12 × 0.5 = 4.
            // The 0.1 floor avoids division by zero.
            float across = Mathf.Clamp01((t - RiseTime) / Mathf.Max(0.1f, seconds));
            return -StartBehind + (travel + StartBehind) * across;
        }

        private void Update()
        {
            // The runner acts only on the server.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            try
            {
                float front = Front(t, travel, seconds);
                if (Time.time >= nextFloor)
                {
                    nextFloor = Time.time + 0.15f;
                    floorY = FloorAt(start, dir, front, floorY);
                }

                // Only the slice behind the advancing front this frame.
                if (front > lastFront + 0.01f) { Sweep(lastFront, front); lastFront = front; }

                // Hold the enemies the wave caught.
                for (int j = toBury.Count - 1; j >= 0; j--)
                {
                    if (Time.time < toBury[j].Value) { continue; }
                    NpcBehaviour npc = toBury[j].Key; toBury.RemoveAt(j);
                    if (npc != null && !npc.IsKilled)
                        NpcHold.Add(npc, buryKey, Mathf.Clamp(Cfg.SandTsunamiBurySeconds.Value, 0f, 30f));
                }

                // Finishes 0.2 s after the roll completes, but only when no hold is still waiting.
                if (t > RiseTime + seconds + 0.2f && toBury.Count == 0)
                {
                    Plugin.Log.LogInfo($"Sand Tsunami hit {hits} thing(s).");
                    Destroy(gameObject);
                }
            }
            catch (System.Exception e) { Plugin.Log.LogError("Sand Tsunami failed: " + e); Destroy(gameObject); }
        }

        private void Sweep(float from, float to)
        {
            // From 2 to 3 with travel 10, the slice runs from a = 1.5 to b = 3.6, overlapping the
            // previous slice and reaching a little ahead of the front.
            float a = Mathf.Max(from - 0.5f, -StartBehind);   // overlap so nothing slips between ticks
            float b = Mathf.Min(to + 0.6f, travel + 0.1f);
            if (b <= a) { return; }
            float mid = (a + b) * 0.5f;
            Vector3 center = start + dir * mid;
            // The box centre is 1.6 m above the floor with a half height of 2.2, so it spans from
            // 0.6 m below the floor to 3.8 m above it.
            center.y = floorY + 1.6f;
            // Turns the box so its z axis runs along the roll: half.z is depth along the travel
            // and half.x is half the width.
            Quaternion rot = Quaternion.LookRotation(dir);
            // Full wall height: a tsunami breaks into whatever is up there too.
            Vector3 half = new Vector3(halfWidth, 2.2f, Mathf.Max(0.3f, (b - a) * 0.5f));

            // Config is read on every sweep, and negative damage becomes 0.
            int onEnemy = Mathf.Max(0, Cfg.SandTsunamiEnemyDamage.Value);
            int onPlayer = Mathf.Max(0, Cfg.SandTsunamiPlayerDamage.Value);
            int onProp = Mathf.Max(0, Cfg.SandTsunamiPropDamage.Value);
            float force = Mathf.Clamp(Cfg.SandTsunamiForce.Value, 0f, 200f);
            float buryFor = Mathf.Clamp(Cfg.SandTsunamiBurySeconds.Value, 0f, 30f);

            foreach (Combat.Victim v in Combat.GatherBox(caster, center, half, rot, Combat.BreakValuables))
            {
                Object key = v.Key;
                // HashSet.Add returns false for a victim already struck, so it is skipped.
                if (key == null || !hit.Add(key)) { continue; }
                // Nothing behind a wall gets caught by it.
                Vector3 intake = start + dir * Vector3.Dot(v.Point - start, dir);
                intake.y = v.Point.y;
                if (Combat.BlockedByWall(intake, v.Point, casterRoot, v.Root)) { continue; }
                Vector3 push = (dir + Vector3.up * 0.35f).normalized;
                // A victim Strike reports as not hit is neither counted nor held.
                if (!Combat.Strike(v, caster, push, onEnemy, onPlayer, onProp, force)) { continue; }
                hits++;
                // Caught NPCs are queued and Update applies the hold 0.4 s later.
                if (v.Npc != null && buryFor > 0f)
                    toBury.Add(new KeyValuePair<NpcBehaviour, float>(v.Npc, Time.time + 0.4f));
            }
        }

        private void OnDestroy() { }
    }

}
