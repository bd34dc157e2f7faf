/*
 * Runs a Volcano spell and five Mewtwo spells. Each spell splits into a server step that gathers
 * targets and applies damage, holds, shields or heals, and an effect step that replays visuals on
 * clients from numbers packed into a Quaternion. Effects that last over time are handed to
 * throwaway GameObjects whose runner components advance in Update. A runner destroys itself when
 * its work is done, when the server stops, or when a round starts or ends. MewtwoDrain keeps
 * per-pawn expiry times that scale Psystrike and Confusion damage, and MewtwoPath works out how
 * far a Psystrike wave travels, letting it pass one thin wall.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using FMODUnity;
using FMOD.Studio;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Cast reads and clamps the wave settings and starts a server-side runner at the caster's
    /// feet. It then sends one effect code so clients can draw the same waves, and Show turns that
    /// code back into a local effect object and a cast sound.
    /// </summary>
    public class MereoleonaVolcanoSpell : NoelleSpell
    {
        const int MereoleonaVolcanoEffect = Fx.MereoleonaVolcanoCode;

        protected override string Label { get { return "Volcano"; } }

        /// <summary>
        /// Out-of-range settings are clamped rather than rejected; for example, a wave count of 20
        /// runs as 12 and a width of 0.1 runs as 0.5.
        /// </summary>
        protected override void Cast()
        {
            int waves = Mathf.Clamp(Cfg.MereoleonaVolcanoWaves.Value, 1, 12);
            float width = Mathf.Clamp(Cfg.MereoleonaVolcanoWaveWidth.Value, 0.5f, 10f);
            float every = Mathf.Clamp(Cfg.MereoleonaVolcanoWaveEvery.Value, 0.1f, 5f);
            // The center is taken once, so the rings stay where the spell was cast even if the
            // caster moves away.
            Vector3 center = casterPawn.transform.position;
            var go = new GameObject("MOD_MereoleonaVolcano");
            go.AddComponent<MereoleonaVolcanoRunner>().Init(NetworkcasterIdentity, center, waves, width, every);
            // The wave count, width and interval ride in the x, y and z parts of the Quaternion;
            // Show reads them back in the same order and rounds x to an int.
            Send(MereoleonaVolcanoEffect, center, new Quaternion(waves, width, every, 0f));
        }

        /// <summary>
        /// Returns false for any code other than the volcano effect, leaving that code unhandled
        /// here.
        /// </summary>
        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != MereoleonaVolcanoEffect) return false;
            var go = new GameObject("MOD_MereoleonaVolcanoFx");
            go.AddComponent<MereoleonaVolcanoFx>().Init(position, Mathf.RoundToInt(data.x), data.y, data.z, Impact);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }

    // The volcano eruption: a number of waves, each a ring one width further out
    // than the last. Everything caught between the previous ring and the new one
    // is struck and pushed outward and up.
    internal class MereoleonaVolcanoRunner : MonoBehaviour
    {
        NetworkIdentity caster;
        Vector3 center;
        int waves;
        float width;
        float every;
        /// <summary>
        /// Zero-based index of the next wave to fire; the runner ends once it reaches waves.
        /// </summary>
        int wave;
        /// <summary>
        /// Game time at which the next wave may fire.
        /// </summary>
        float next;

        public void Init(NetworkIdentity caster, Vector3 center, int waves, float width, float every)
        {
            this.caster = caster;
            this.center = center;
            this.waves = waves;
            this.width = width;
            this.every = every;
            // The first wave fires 0.2 seconds after Init, and later waves are spaced by every.
            next = Time.time + 0.2f;
            // These subscriptions end the eruption when a round starts or ends; OnDestroy removes
            // them again.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        void Stop()
        {
            // Unity's overloaded null check keeps a late round event from touching a runner that
            // is already destroyed.
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            // On a client, or after the last wave, the object removes itself, so damage is only
            // dealt while the server is active.
            if (!NetworkServer.active || wave >= waves)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            next = Time.time + every;
            // The rings are fixed-width bands; with width 2, wave 0 covers 0 to 2, wave 1 covers 2
            // to 4, and wave 2 covers 4 to 6.
            float outerR = width * (wave + 1);
            float innerR = width * wave;
            // The sphere covers the whole disc out to the outer ring, centered 0.8 above the
            // ground point; targets inside the inner ring are filtered out below by flat distance.
            foreach (var v in Combat.GatherSphere(caster, center + Vector3.up * 0.8f, outerR, Combat.BreakValuables))
            {
                Vector3 outward = v.Point - center;
                outward.y = 0f;
                float dist = outward.magnitude;
                // The 0.3 tolerance lets a target just inside the previous ring be struck again;
                // with innerR 2, a target at 1.8 is still hit.
                if (dist < innerR - 0.3f) continue;
                // Knockback is mostly upward, with 0.4 of horizontal outward push; a target within
                // 0.1 of the center uses world forward to avoid dividing by a near-zero length.
                Vector3 fromPoint = (dist > 0.1f ? outward / dist : Vector3.forward) * 0.4f + Vector3.up;
                // Negative damage settings are floored to zero, and 12 is passed in the slot that
                // Psystrike fills with its push force.
                Combat.Strike(v, caster, fromPoint.normalized,
                    Mathf.Max(0, Cfg.MereoleonaVolcanoEnemyDamage.Value),
                    Mathf.Max(0, Cfg.MereoleonaVolcanoPlayerDamage.Value),
                    Mathf.Max(0, Cfg.MereoleonaVolcanoPropDamage.Value), 12f);
            }
            // The wave count moves on only after a wave has actually fired, so waves are never
            // skipped even when frames are slow.
            wave++;
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    // Psycho Boost: time-bound factor on the monster damage the marked player
    // does with Psystrike and Confusion.
    internal static class MewtwoDrain
    {
        /// <summary>
        /// Ensures the round-start subscription is added once, on the first Add.
        /// </summary>
        static bool hooked;
        /// <summary>
        /// Maps a pawn's netId to the game time at which its drain ends.
        /// </summary>
        static readonly Dictionary<uint, float> Until = new Dictionary<uint, float>();

        /// <summary>
        /// Returns 1 when the pawn has no drain or its drain has run out, removing a stale entry as
        /// it goes; otherwise it returns the configured multiplier clamped to 0–1. With a
        /// multiplier of 0.5, Scale(40, factor) gives 20.
        /// </summary>
        public static float Factor(Pawn pawn)
        {
            float t;
            if (pawn == null || !Until.TryGetValue(pawn.netId, out t)) return 1f;
            if (Time.time >= t) { Until.Remove(pawn.netId); return 1f; }
            return Mathf.Clamp(Cfg.MewtwoBoostDrainMultiplier.Value, 0f, 1f);
        }

        /// <summary>Weakens this pawn's Mewtwo spells for 'seconds'; a new round lifts every drain.</summary>
        public static void Add(Pawn pawn, float seconds)
        {
            // Until.Clear is subscribed as a method group, so every drain is wiped when a round
            // starts.
            if (!hooked) { hooked = true; RoundEvents.Started += Until.Clear; }
            // A second Add for the same pawn replaces the expiry instead of adding time to it.
            if (pawn != null) Until[pawn.netId] = Time.time + seconds;
        }

        /// <summary>
        /// Mathf.RoundToInt rounds halves to even, so 5 × 0.5 gives 2 and 7 × 0.5 gives 4. The
        /// result never drops below zero.
        /// </summary>
        public static int Scale(int damage, float factor)
        {
            return Mathf.Max(0, Mathf.RoundToInt(damage * factor));
        }
    }

    // ---------------------------------------------------------------
    // MEWTWO PSYSTRIKE: one directed wave along the caster's look ray that
    // travels a limited distance then stops, hitting everything it passes.
    // ---------------------------------------------------------------
    public class MewtwoStrikeSpell : Spell
    {
        const SpellEffectType MewtwoStrikeEffect = (SpellEffectType)Fx.MewtwoStrikeCode;

        public override bool IsInstantCast { get { return true; } }
        /// <summary>
        /// Fills spellData from SpellDataStore when none was assigned, before base.Awake runs.
        /// </summary>
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        /// <summary>
        /// The base activation runs on every peer, but the wave itself is started only on the
        /// server and only when there is a caster.
        /// </summary>
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                Transform root = casterPawn.transform;
                // Speed is capped at 79 so the packed value stays below 80000, where float values
                // are spaced about 0.008 apart, which keeps the decoded length accurate to well
                // under a centimetre.
                float maxRange = Mathf.Clamp(Cfg.MewtwoStrikeRange.Value, 3f, 80f);
                float speed = Mathf.Clamp(Cfg.MewtwoStrikeSpeed.Value, 4f, 79f);
                float wallAt;
                // The caster's transform is handed to the path check, and wallAt comes back as the
                // distance to any wall the wave passed through, or 0 when none.
                float length = MewtwoPath.Length(origin, dir, maxRange,
                    Mathf.Clamp(Cfg.MewtwoStrikeWallThickness.Value, 0f, 10f), root, out wallAt);
                // The drain factor is read once here and stored in the runner, so a drain that
                // ends mid-wave does not change this wave's damage.
                float factor = MewtwoDrain.Factor(casterPawn);
                var go = new GameObject("MOD_MewtwoStrike");
                go.AddComponent<MewtwoStrikeRunner>().Init(NetworkcasterIdentity, origin, dir, length, speed, factor);
                // Speed and length ride in one value so every client's beam is cut
                // to the same point the server's wave stops at.
                float packed = Mathf.Round(speed) * 1000f + Mathf.Min(length, 999f);
                RpcPlayEffect(MewtwoStrikeEffect, origin, new Quaternion(dir.x, dir.y, dir.z, packed));
                Plugin.Log.LogInfo(string.Format("Psystrike: a {0:0.#}m wave{1}{2}.",
                    length, wallAt > 0f ? string.Format(" (through a wall at {0:0.#}m)", wallAt) : "",
                    factor < 1f ? ", drained" : ""));
            }
            catch (Exception e) { Plugin.Log.LogError("Psystrike failed: " + e); }
        }

        /// <summary>
        /// Runs on clients: it unpacks the direction from x, y and z and the speed and length from
        /// w, then draws the beam. Any other effect code goes to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == MewtwoStrikeEffect)
            {
                float packed = rotation.w;
                // The small added amount keeps a quotient that lands just below a whole number
                // from flooring one step too low.
                float speed = Mathf.Floor(packed / 1000f + 0.0001f);
                float length = packed - speed * 1000f;
                Vector3 aim = new Vector3(rotation.x, rotation.y, rotation.z);
                // The visual beam starts from PokeAim.StartPoint, which may differ from the
                // server's aim origin.
                Vector3 start = PokeAim.StartPoint(this, position);
                // A speed below 1 is raised to 1 for the visual. A missing caster or spellData
                // falls back to null or a default EventReference.
                Fx.MewtwoStrike(start, position, aim, length, Mathf.Max(1f, speed),
                    NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null,
                    spellData != null ? spellData.impactEvent : new EventReference());
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // How far a Psystrike wave travels: the free room along the aim ray, and when
    // a wall no thicker than the given thickness stops it, it carries on from the
    // far side of that wall up to the same total range.
    internal static class MewtwoPath
    {
        public static float Length(Vector3 origin, Vector3 dir, float range, float thickness,
                                   Transform root, out float wallAt)
        {
            // A wallAt of 0 means the wave went no further than the first free stretch.
            wallAt = 0f;
            // This is the first free stretch along the aim ray, capped at range.
            float first = Combat.FreeDistance(origin, dir, range, 0.25f, root);
            // The first stretch is returned as it stands when it already reaches within 0.05 of
            // the full range, or when the allowed wall thickness is effectively zero.
            if (first >= range - 0.05f || thickness <= 0.05f) return first;

            // Probe back from beyond the wall to find its far face.
            float through = Mathf.Min(range, first + thickness + 0.3f);
            Vector3 far = origin + dir * through;
            float deepest = -1f;
            // The ray is cast backwards from the probe point toward the origin and ignores
            // triggers. A wall thicker than the probe reaches, with the probe point inside it,
            // gives no hit here, because Unity raycasts skip colliders they start inside.
            foreach (var h in Physics.RaycastAll(far, -dir, through - first,
                Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                if (Combat.IsPassable(h.collider, root)) continue;
                // Each hit distance is turned back into a distance from the origin, and the
                // largest one is the solid face nearest the probe point, which is the wall's far
                // side.
                float solidFace = through - h.distance;
                if (solidFace > deepest) deepest = solidFace;
            }
            // The wall is not passed when no solid face was found (deepest stays -1), or when the
            // far face sits at the very end of the range.
            if (deepest < first || deepest >= range - 0.1f) return first;

            wallAt = first;
            // The second stretch starts 0.05 beyond the far face and may use only the range left
            // after that face.
            float second = Combat.FreeDistance(origin + dir * (deepest + 0.05f), dir,
                range - deepest, 0.25f, root);
            // For example, first 10, deepest 11 and second 12 give 23.05, capped at range.
            return Mathf.Min(range, deepest + 0.05f + second);
        }
    }

    // Advancing damage segment that stops once the travel length is reached.
    internal class MewtwoStrikeRunner : MonoBehaviour
    {
        /// <summary>
        /// Holds every object already struck, so each is hit at most once over the whole wave even
        /// as capsule sweeps overlap.
        /// </summary>
        readonly HashSet<UnityEngine.Object> seen = new HashSet<UnityEngine.Object>();
        NetworkIdentity caster;
        Vector3 origin, dir;
        float length, speed, factor;
        /// <summary>
        /// covered is how far along the path has already been swept; t is the time since the wave
        /// started.
        /// </summary>
        float covered, t;
        int hits;

        public void Init(NetworkIdentity caster, Vector3 origin, Vector3 dir, float length, float speed, float factor)
        {
            this.caster = caster;
            this.origin = origin;
            // The direction is normalized so that distances along it are in metres.
            this.dir = dir.normalized;
            this.length = length;
            this.speed = speed;
            this.factor = factor;
        }

        void Update()
        {
            // Damage runs only on the server; on a client the object removes itself at once.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            // The front advances at speed and stops at length; speed 20 at t 0.5 puts it at 10.
            float radius = Mathf.Min(length, t * speed);
            try
            {
                // A sweep runs only when the front has moved on by more than 0.01 since the last
                // one.
                if (radius > covered + 0.01f)
                {
                    // Each step hits the stretch of the path covered since the last one.
                    float beam = Mathf.Clamp(Cfg.MewtwoStrikeWidth.Value * 0.5f, 0.3f, 4f);
                    // The sweep never starts closer than 0.3 to the origin.
                    float from = Mathf.Max(0.3f, covered);
                    Vector3 segFrom = origin + dir * from;
                    Vector3 segTo = origin + dir * radius;
                    var found = Combat.GatherCapsule(caster, segFrom, segTo, beam, Combat.BreakValuables);
                    covered = radius;
                    // Damage settings are re-read each sweep but always scaled by the factor taken
                    // at the cast.
                    int enemy = MewtwoDrain.Scale(Cfg.MewtwoStrikeEnemyDamage.Value, factor);
                    int player = MewtwoDrain.Scale(Cfg.MewtwoStrikePlayerDamage.Value, factor);
                    int prop = MewtwoDrain.Scale(Cfg.MewtwoStrikePropDamage.Value, factor);
                    float force = Mathf.Clamp(Cfg.MewtwoStrikeForce.Value, 0f, 60f);
                    foreach (var v in found)
                    {
                        // Entries with a null key, and any object already in seen, are skipped.
                        if (v.Key == null || !seen.Add(v.Key)) continue;
                        // a Collision knockback tells the monster it was hit by a player,
                        // which makes it chase the caster; the psychic flick must not
                        if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                        // Targets are pushed along the beam and slightly upward, and hits counts
                        // the strikes Combat.Strike reports as landed.
                        if (Combat.Strike(v, caster, (dir + Vector3.up * 0.25f).normalized, enemy, player, prop, force)) hits++;
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Psystrike wave failed: " + e);
                // After an error the wave is marked as fully covered, so it ends in this same
                // frame instead of throwing every frame.
                covered = length;
            }
            // The wave also ends after 10 seconds whichever comes first, so a slow wave over a
            // long path stops short of its length.
            if (covered >= length - 0.01f || t > 10f)
            {
                Plugin.Log.LogInfo(string.Format("Psystrike: {0} hit(s).", hits));
                Destroy(gameObject);
            }
        }
    }

    // ---------------------------------------------------------------
    // MEWTWO CONFUSION: every monster in a cone directed the way the caster is
    // looking is confused for a time. At intervals a confused monster strikes the
    // nearest other monster in reach, or hurts itself when none is near.
    // ---------------------------------------------------------------
    public class MewtwoConfusionSpell : Spell
    {
        const SpellEffectType MewtwoConfusionPulseEffect = (SpellEffectType)Fx.MewtwoConfusionCode;
        const SpellEffectType MewtwoConfusedEffect = (SpellEffectType)Fx.MewtwoConfusedCode;
        const SpellEffectType MewtwoConfusionLashEffect = (SpellEffectType)Fx.MewtwoLashCode;

        public override bool IsInstantCast { get { return true; } }
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        /// <summary>
        /// On the server, it collects the monsters in the cone that have a clear line from the aim
        /// origin, plays the pulse for everyone, and either returns the charge when none were
        /// caught or hands them to a confusion runner.
        /// </summary>
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                // The aim is flattened to the ground plane; when the caster looks straight up or
                // down it falls back to the caster's flat forward.
                Vector3 aim = DomainHelpers.Flat(dir);
                if (aim.sqrMagnitude < 0.0001f) aim = DomainHelpers.Flat(casterPawn.transform.forward);
                aim.Normalize();
                float range = Mathf.Clamp(Cfg.MewtwoConfusionRange.Value, 2f, 40f);
                // The setting is the full cone angle, so 90 allows 45 degrees on each side, and
                // 360 covers every direction.
                float half = Mathf.Clamp(Cfg.MewtwoConfusionAngle.Value, 10f, 360f) * 0.5f;
                float seconds = Mathf.Clamp(Cfg.MewtwoConfusionSeconds.Value, 0.5f, 60f);
                Vector3 us = casterPawn.transform.position;

                var hit = new List<NpcBehaviour>();
                // Monsters come from FindEnemies with a radius one more than the range, and no
                // further distance test is made here.
                foreach (var npc in Combat.FindEnemies(us, range + 1f))
                {
                    if (npc == null || Combat.IsPlayerControlled(npc) || npc.netIdentity == null) continue;
                    Vector3 toNpc = DomainHelpers.Flat(npc.CenterPosition - us);
                    // A monster within 0.5 of the caster, measured flat, skips the angle test,
                    // since the angle to it is unreliable at that distance.
                    if (toNpc.sqrMagnitude > 0.25f && Vector3.Angle(aim, toNpc) > half) continue;
                    if (Combat.BlockedByWall(origin, npc.CenterPosition, casterPawn.transform, npc.transform)) continue;
                    hit.Add(npc);
                }

                // The pulse is played even when nothing was caught; x and y carry the flat aim, z
                // the range and w the half-angle.
                RpcPlayEffect(MewtwoConfusionPulseEffect, origin, new Quaternion(aim.x, aim.z, range, half));
                if (hit.Count == 0)
                {
                    MegumiHelpers.GiveBack(this, "Confusion", "no monster in front of you");
                    return;
                }
                float factor = MewtwoDrain.Factor(casterPawn);
                MewtwoConfusionRunner.Begin(this, NetworkcasterIdentity, hit, seconds, factor);
                // Each monster's netId travels as a float in x, and the client rounds it back to a
                // uint.
                foreach (var npc in hit)
                    RpcPlayEffect(MewtwoConfusedEffect, npc.CenterPosition,
                        new Quaternion(npc.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Confusion: {0} monster(s) confused for {1:0.#}s.", hit.Count, seconds));
            }
            catch (Exception e) { Plugin.Log.LogError("Confusion failed: " + e); }
        }

        // Plays the lash effect from one point to another on every client.
        public void SvLash(Vector3 from, Vector3 to)
        {
            // The start point goes as the position and the end point in x, y and z.
            RpcPlayEffect(MewtwoConfusionLashEffect, from, new Quaternion(to.x, to.y, to.z, 0f));
        }

        /// <summary>
        /// Client side: the pulse handler rebuilds the flat aim from x and y into x and z, and the
        /// lash handler plays the impact sound from spellData when it exists.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == MewtwoConfusionPulseEffect)
            {
                Fx.MewtwoConfusionPulse(position, new Vector3(rotation.x, 0f, rotation.y), rotation.z, rotation.w);
                return;
            }
            if (effectType == MewtwoConfusedEffect)
            {
                Fx.MewtwoConfused((uint)Mathf.RoundToInt(rotation.x), rotation.y);
                return;
            }
            if (effectType == MewtwoConfusionLashEffect)
            {
                Fx.MewtwoLash(position, new Vector3(rotation.x, rotation.y, rotation.z),
                    spellData != null ? spellData.impactEvent : new EventReference());
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Owns the confused duration of a set of monsters; releases the hold when
    // time runs out or the round starts or ends.
    internal class MewtwoConfusionRunner : MonoBehaviour
    {
        readonly List<NpcBehaviour> npcs = new List<NpcBehaviour>();
        /// <summary>
        /// Time of each monster's next lash.
        /// </summary>
        readonly Dictionary<NpcBehaviour, float> next = new Dictionary<NpcBehaviour, float>();
        MewtwoConfusionSpell spell;
        NetworkIdentity caster;
        /// <summary>
        /// Unique to this runner through its instance id, so holds from overlapping casts can be
        /// released separately.
        /// </summary>
        string key;
        float until;
        // Drain factor taken at the cast.
        float factor;

        /// <summary>
        /// Builds the runner on a new object. Only monsters that NpcHold.Add accepts are tracked,
        /// so a monster it refuses is neither held nor lashed by this runner.
        /// </summary>
        public static void Begin(MewtwoConfusionSpell spell, NetworkIdentity caster,
                                 List<NpcBehaviour> npcs, float seconds, float factor)
        {
            var go = new GameObject("MOD_MewtwoConfusion");
            var runner = go.AddComponent<MewtwoConfusionRunner>();
            runner.spell = spell;
            runner.caster = caster;
            runner.key = "MewtwoConfusion" + runner.GetInstanceID();
            runner.until = Time.time + seconds;
            runner.factor = factor;
            float every = Mathf.Clamp(Cfg.MewtwoConfusionInterval.Value, 0.2f, 10f);
            foreach (var npc in npcs)
            {
                if (!NpcHold.Add(npc, runner.key, seconds)) continue;
                runner.npcs.Add(npc);
                // each can start thinking before its first lash
                runner.next[npc] = Time.time + UnityEngine.Random.Range(0.3f, every);
            }
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        // Round start or end: destroying the runner releases the hold.
        void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        /// <summary>
        /// Ends everything when the server stops or the duration runs out. Otherwise each living
        /// monster whose time has come lashes once, and the runner ends early when none are left.
        /// </summary>
        void Update()
        {
            if (!NetworkServer.active || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            // Interval and reach are re-read every frame, so setting changes apply to a running
            // confusion.
            float every = Mathf.Clamp(Cfg.MewtwoConfusionInterval.Value, 0.2f, 10f);
            float reach = Mathf.Clamp(Cfg.MewtwoConfusionReach.Value, 0.5f, 20f);
            // The list is walked backwards so that RemoveAt does not skip the next entry.
            for (int i = npcs.Count - 1; i >= 0; i--)
            {
                var npc = npcs[i];
                if (npc == null || npc.IsKilled) { npcs.RemoveAt(i); continue; }
                if (Time.time < next[npc]) continue;
                // Each following lash is jittered by ±20%; an interval of 2 gives 1.6 to 2.4
                // seconds.
                next[npc] = Time.time + every * UnityEngine.Random.Range(0.8f, 1.2f);
                // A failed lash is logged as a warning and the other monsters carry on.
                try { Lash(npc, reach); }
                catch (Exception e) { Plugin.Log.LogWarning("Confusion lash failed: " + e.Message); }
            }
            if (npcs.Count == 0) Destroy(gameObject);
        }

        // The confused monster hits the nearest other monster in reach, or is hit
        // itself when nothing is around.
        void Lash(NpcBehaviour npc, float reach)
        {
            NpcBehaviour target = null;
            // Starting from reach squared means only monsters inside reach can win; each closer
            // candidate with a clear line replaces the last.
            float best = reach * reach;
            foreach (var other in Combat.FindEnemies(npc.CenterPosition, reach))
            {
                if (other == npc || other == null || Combat.IsPlayerControlled(other)) continue;
                float d = (other.CenterPosition - npc.CenterPosition).sqrMagnitude;
                if (d > best) continue;
                if (Combat.BlockedByWall(npc.CenterPosition, other.CenterPosition, npc.transform, other.transform)) continue;
                best = d;
                target = other;
            }
            if (target != null)
            {
                Vector3 away = target.CenterPosition - npc.CenterPosition;
                // Collision knockback would tell the struck monster a player hit it,
                // and make it chase the caster
                target.CollisionHitThisFrame = false;
                // The struck monster is pushed away from the lasher with strength 6, or straight
                // up when the two share a point, with damage scaled by the drain factor taken at
                // the cast.
                Combat.HitNpc(target, MewtwoDrain.Scale(Cfg.MewtwoConfusionHitDamage.Value, factor),
                    away.sqrMagnitude > 0.0001f ? away.normalized : Vector3.up, 6f, caster);
                if (spell != null) spell.SvLash(npc.CenterPosition, target.CenterPosition);
            }
            else
            {
                npc.CollisionHitThisFrame = false;
                Combat.HitNpc(npc, MewtwoDrain.Scale(Cfg.MewtwoConfusionSelfDamage.Value, factor), Vector3.up, 2f, caster);
                // With no target, the monster takes the self-damage with a weaker upward push, and
                // the lash is drawn falling onto it from 0.6 above.
                if (spell != null) spell.SvLash(npc.CenterPosition + Vector3.up * 0.6f, npc.CenterPosition);
            }
        }

        /// <summary>
        /// Runs on every way the runner ends (time-out, round event, server loss or no monsters
        /// left) and releases this runner's hold on the monsters it still lists.
        /// </summary>
        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            foreach (var npc in npcs)
                if (npc != null) NpcHold.Release(npc, key);
        }
    }

    // ---------------------------------------------------------------
    // MEWTWO BARRIER: shields the caster and every living player within the
    // radius for a time.
    // ---------------------------------------------------------------
    public class MewtwoBarrierSpell : Spell
    {
        const SpellEffectType MewtwoShieldedEffect = (SpellEffectType)Fx.MewtwoBarrierCode;

        public override bool IsInstantCast { get { return true; } }
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        /// <summary>
        /// On the server, the caster and every living player within the radius get a shield for the
        /// configured time, each with its own effect.
        /// </summary>
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // A radius of 0 shields only the caster.
                float radius = Mathf.Clamp(Cfg.MewtwoBarrierRadius.Value, 0f, 50f);
                float seconds = Mathf.Clamp(Cfg.MewtwoBarrierSeconds.Value, 0.5f, 60f);
                Vector3 us = casterPawn.transform.position;
                int shielded = 0;
                foreach (var pawn in ShadowHelpers.Players())
                {
                    if (pawn == null || pawn.IsDead) continue;
                    // The caster is always shielded whatever the radius; other players are
                    // compared by squared distance to avoid a square root.
                    if (pawn != casterPawn && (pawn.transform.position - us).sqrMagnitude > radius * radius) continue;
                    PlayerShield.Add(pawn, "MewtwoBarrier", seconds);
                    // The pawn's netId goes in x and the duration in y.
                    RpcPlayEffect(MewtwoShieldedEffect, pawn.transform.position,
                        new Quaternion(pawn.netId, seconds, 0f, 0f));
                    shielded++;
                }
                Plugin.Log.LogInfo(string.Format("Barrier: {0} player(s) shielded for {1:0.#}s.", shielded, seconds));
            }
            catch (Exception e) { Plugin.Log.LogError("Barrier failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == MewtwoShieldedEffect)
            {
                // Who.Named gets the packed id with a null fallback; the effect plays only when it
                // returns a pawn.
                Pawn target = Who.Named(rotation.x, null);
                if (target != null) Fx.MewtwoBarrier(target.transform, rotation.y);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // ---------------------------------------------------------------
    // MEWTWO RECOVER: a flat, instant self-heal applied once on the server, with
    // a single glow/sound cue. At full health the charge is given back.
    // ---------------------------------------------------------------
    public class MewtwoRecoverSpell : Spell
    {
        const SpellEffectType MewtwoRecoverEffect = (SpellEffectType)Fx.MewtwoRecoverCode;

        public override bool IsInstantCast { get { return true; } }
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        /// <summary>
        /// Heals only on the server. When there is no hurtbox, the caster is dead or already at
        /// full health, the charge is given back instead of being spent.
        /// </summary>
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PawnHurtbox hurtbox = casterPawn.Hurtbox;
                if (hurtbox == null || casterPawn.IsDead || hurtbox.Health >= hurtbox.MaxHealth)
                {
                    MegumiHelpers.GiveBack(this, "Recover", "already at full health");
                    return;
                }
                // The heal is clamped to 1–100000, so a setting of 0 still heals 1 point.
                int heal = Mathf.Clamp(Cfg.MewtwoRecoverHeal.Value, 1, 100000);
                // The old health is kept only for the log line that compares it with the health
                // after SvApplyHeal.
                int before = hurtbox.Health;
                hurtbox.SvApplyHeal(heal);
                RpcPlayEffect(MewtwoRecoverEffect, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, 0f, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Recover: {0} -> {1}.", before, hurtbox.Health));
            }
            catch (Exception e) { Plugin.Log.LogError("Recover failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == MewtwoRecoverEffect)
            {
                // When the id in x cannot be resolved, the caster's own Pawn is used; the position
                // is passed too, so the glow still has a place when no pawn is found.
                Pawn who = Who.Named(rotation.x,
                    NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                Fx.MewtwoRecover(who != null ? who.transform : null, position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // ---------------------------------------------------------------
    // MEWTWO PSYCHO BOOST: a brief draw-in gather at the caster, handed to a
    // runner that fires the burst once the wind-up is over.
    // ---------------------------------------------------------------
    public class MewtwoBoostSpell : Spell
    {
        const SpellEffectType MewtwoGatherEffect = (SpellEffectType)Fx.MewtwoBoostCode;
        const SpellEffectType MewtwoBurstEffect = (SpellEffectType)Fx.MewtwoBurstCode;

        public override bool IsInstantCast { get { return true; } }
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        /// <summary>
        /// On the server, it starts the boost runner with the clamped wind-up and radius, then
        /// plays the gather effect on every client.
        /// </summary>
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float windup = Mathf.Clamp(Cfg.MewtwoBoostWindup.Value, 0f, 5f);
                float radius = Mathf.Clamp(Cfg.MewtwoBoostRadius.Value, 2f, 40f);
                MewtwoBoostRunner.Begin(this, casterPawn, NetworkcasterIdentity, windup, radius);
                // x carries the caster's netId, y the wind-up and z the radius; the gather handler
                // reads only x and y.
                RpcPlayEffect(MewtwoGatherEffect, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, windup, radius, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Psycho Boost failed: " + e); }
        }

        // Plays the burst effect on every client.
        public void SvBurst(Vector3 at, float radius)
        {
            // The radius travels in x, and the burst handler passes it on to Fx.MewtwoBurst.
            RpcPlayEffect(MewtwoBurstEffect, at, new Quaternion(radius, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == MewtwoGatherEffect)
            {
                Pawn who = Who.Named(rotation.x,
                    NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                Transform follow = who != null ? who.transform : null;
                // The gather uses spellData's custom sound and the burst its impact sound; without
                // spellData both use a default EventReference.
                Fx.MewtwoGather(follow, position, rotation.y,
                    spellData != null ? spellData.customEvent : new EventReference());
                return;
            }
            if (effectType == MewtwoBurstEffect)
            {
                Fx.MewtwoBurst(position, rotation.x,
                    spellData != null ? spellData.impactEvent : new EventReference());
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
