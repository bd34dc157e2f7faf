/*
 * Holds four Gyarados spells; each is cast on the server and echoed to clients through
 * RpcPlayEffect, with values packed into a Quaternion. Hydro Pump starts a GyaradosPumpRunner that
 * strikes everything in a capsule along the caster's aim every 0.3 s for its duration. Dragon
 * Dance records a boost under GyaradosShared.DanceKey, which Bonus reads to scale Hydro Pump
 * damage, and speeds up the caster on their own client. Intimidate holds nearby monsters and walks
 * them away from the caster through GyaradosFleeRunner. Waterfall grants brief invulnerability on
 * the server and launches the caster on their own client.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Shared pieces for the Gyarados kit.</summary>
    internal static class GyaradosShared
    {
        /// <summary>
        /// Dragon Dance's boost and Bonus must use this same string for the damage bonus to take
        /// effect.
        /// </summary>
        public const string DanceKey = "GyaradosDance";

        /// <summary>Damage multiplier while Dragon Dance is up.</summary>
        public static float Bonus(Pawn caster)
        {
            // While the boost is active, returns the configured multiplier clamped to 1..5 (1.5
            // stays 1.5, 8 becomes 5); otherwise returns 1, which leaves damage unchanged.
            return CharizardKit.Boosted(DanceKey, caster)
                ? Mathf.Clamp(Cfg.GyaradosDanceDamage.Value, 1f, 5f) : 1f;
        }
    }

    /// <summary>Hydro Pump — a blast of water that hits and pushes whatever is in front.</summary>
    public class GyaradosHydroPumpSpell : Spell
    {
        private const int PumpEffect = Fx.GyaradosPumpCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // Filled before base.Awake runs, so the base setup sees spellData already assigned.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server runs the pump; clients just draw it from the effect.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Duration is kept to 0.3..8 s and range to 2..40 units.
                float seconds = Mathf.Clamp(Cfg.GyaradosPumpSeconds.Value, 0.3f, 8f);
                float range = Mathf.Clamp(Cfg.GyaradosPumpRange.Value, 2f, 40f);
                GyaradosPumpRunner.Begin(casterPawn, NetworkcasterIdentity, seconds, range);
                // Payload: x is the caster net id, y the seconds, z the range; w is unused.
                RpcPlayEffect((SpellEffectType)PumpEffect, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, range, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Hydro Pump failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == PumpEffect)
            {
                // Who.Named gets the net id from x and the pawn behind NetworkcasterIdentity, or
                // null when that identity is unset.
                Pawn caster = Who.Named(rotation.x, NetworkcasterIdentity != null
                    ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                // Each client draws the stream with the same duration and range the server uses.
                Fx.GyaradosHydroPump(this, caster, rotation.y, rotation.z);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Runs a water blast along the caster's aim — pushing every enemy,
    /// breakable and player in a line ahead (stopping at solid walls).</summary>
    internal class GyaradosPumpRunner : MonoBehaviour
    {
        private Pawn caster;
        private NetworkIdentity casterId;
        private float until;
        private float range;
        /// <summary>
        /// Time of the next tick; it starts at 0, so the first Update strikes at once.
        /// </summary>
        private float next;

        public static void Begin(Pawn caster, NetworkIdentity casterId, float seconds, float range)
        {
            // Each cast gets its own runner and there is no per-caster registry, so overlapping
            // casts strike side by side.
            GyaradosPumpRunner runner = new GameObject("MOD_GyaradosPump").AddComponent<GyaradosPumpRunner>();
            runner.caster = caster;
            runner.casterId = casterId;
            runner.until = Time.time + seconds;
            runner.range = range;
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || caster == null || caster.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            // One tick every 0.3 s, so an 8 s pump strikes 27 times (at 0, 0.3, … 7.8 s).
            next = Time.time + 0.3f;

            try
            {
                Vector3 origin, aim;
                CharizardKit.Aim(caster, out origin, out aim);
                // Reach is cut to the free distance along the aim within range, probed with radius
                // 0.35 and ignoring the caster, so the capsule ends at the first wall.
                float reach = Combat.FreeDistance(origin, aim, range, 0.35f, caster.transform);
                // Bonus is read on every tick, so a Dragon Dance started mid-pump strengthens the
                // later hits.
                float bonus = GyaradosShared.Bonus(caster);
                float force = Mathf.Clamp(Cfg.GyaradosPumpForce.Value, 0f, 60f);
                // Knockback tilts slightly upward: a level aim of (1, 0, 0) becomes about (0.99,
                // 0.15, 0).
                Vector3 knockDir = (aim + Vector3.up * 0.15f).normalized;

                // The capsule runs from half a unit ahead of the origin to the reach point with
                // radius 0.75; BreakValuables is passed on to GatherCapsule.
                foreach (Combat.Victim v in Combat.GatherCapsule(casterId, origin + aim * 0.5f,
                    origin + aim * reach, 0.75f, Combat.BreakValuables))
                {
                    // A victim with a root is skipped when a wall lies between the origin and its
                    // hit point, ignoring the caster and the victim itself.
                    if (v.Root != null && Combat.BlockedByWall(origin, v.Point, caster.transform, v.Root)) continue;
                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    // Each of the three damage values is scaled by the bonus; protected monsters
                    // get zero push force, but their damage value is unchanged.
                    Combat.Strike(v, casterId, knockDir,
                        CharizardKit.Scale(Cfg.GyaradosPumpEnemyDamage.Value, bonus),
                        CharizardKit.Scale(Cfg.GyaradosPumpPlayerDamage.Value, bonus),
                        CharizardKit.Scale(Cfg.GyaradosPumpPropDamage.Value, bonus),
                        v.Npc != null && Combat.IsProtectedNpc(v.Npc) ? 0f : force);
                }
            }
            catch (Exception e)
            {
                // After a failure the pump is destroyed rather than retried on every tick.
                Plugin.Log.LogError("Hydro Pump tick failed: " + e);
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // Undoes the round-event subscriptions made in Begin.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    /// <summary>Dragon Dance — a burst of speed and stronger attacks.</summary>
    public class GyaradosDragonDanceSpell : Spell
    {
        private const int DanceEffect = Fx.GyaradosDanceCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Duration is kept to 1..120 s.
                float seconds = Mathf.Clamp(Cfg.GyaradosDanceSeconds.Value, 1f, 120f);
                // The server-side boost that Bonus reads lasts the same number of seconds that is
                // sent to clients.
                CharizardKit.Boost(GyaradosShared.DanceKey, casterPawn, seconds);
                // Payload: x is the caster net id, y the seconds, z the speed multiplier clamped
                // to 1..4.
                RpcPlayEffect((SpellEffectType)DanceEffect, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds,
                        Mathf.Clamp(Cfg.GyaradosDanceSpeed.Value, 1f, 4f), 0f));
                Plugin.Log.LogInfo(string.Format("Dragon Dance for {0:0}s.", seconds));
            }
            catch (Exception e) { Plugin.Log.LogError("Dragon Dance failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == DanceEffect)
            {
                Pawn pawn = Who.Named(rotation.x, NetworkcasterIdentity != null
                    ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                if (pawn == null) return;
                // Only the caster's own client changes movement speed; every client plays the
                // visual and the sound.
                if (pawn.isLocalPlayer)
                    SpeedBoost.Apply(pawn, GyaradosShared.DanceKey, rotation.z, rotation.y);
                Fx.GyaradosDragonDance(pawn.transform, rotation.y);
                // With no spell data, a default EventReference is passed instead.
                Fx.PlaySound(spellData != null ? spellData.startEvent : default(EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Intimidate — every monster in a radius backs away for a while.</summary>
    public class GyaradosIntimidateSpell : Spell
    {
        private const int IntimidateEffect = Fx.GyaradosIntimidateCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Radius is kept to 2..30 units, the flee time to 0.5..20 s and the flee distance
                // to 1..25 units.
                float radius = Mathf.Clamp(Cfg.GyaradosIntimidateRadius.Value, 2f, 30f);
                float seconds = Mathf.Clamp(Cfg.GyaradosIntimidateSeconds.Value, 0.5f, 20f);
                // The returned count is the number of monsters set fleeing and is used only for
                // the log.
                int count = GyaradosFleeRunner.Begin(casterPawn, radius, seconds,
                    Mathf.Clamp(Cfg.GyaradosIntimidateDistance.Value, 1f, 25f));
                // Payload: x is the radius, y the seconds; clients take the centre from position.
                RpcPlayEffect((SpellEffectType)IntimidateEffect, casterPawn.transform.position,
                    new Quaternion(radius, seconds, 0f, 0f));
                Plugin.Log.LogInfo("Intimidate: " + count + " monster(s) back away.");
            }
            catch (Exception e) { Plugin.Log.LogError("Intimidate failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == IntimidateEffect)
            {
                Fx.GyaradosIntimidate(position, rotation.x, rotation.y,
                    spellData != null ? spellData.startEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Makes the nearby monsters flee the caster for a while.</summary>
    internal class GyaradosFleeRunner : MonoBehaviour
    {
        /// <summary>
        /// Per-monster state: its path, the index of the next point and the hold key needed to
        /// release it.
        /// </summary>
        private class Fleer
        {
            public NpcBehaviour Npc;
            public Vector3[] Path;
            public int Index;
            public string Key;
        }

        private readonly List<Fleer> fleers = new List<Fleer>();
        private float until;

        public static int Begin(Pawn caster, float radius, float seconds, float distance)
        {
            GyaradosFleeRunner runner = new GameObject("MOD_GyaradosFlee").AddComponent<GyaradosFleeRunner>();
            runner.until = Time.time + seconds;
            Vector3 at = caster.transform.position;
            // A monster is skipped when a wall lies between it and a point one unit above the
            // caster.
            foreach (NpcBehaviour npc in CharizardKit.Monsters(at, radius, false))
            {
                if (Combat.BlockedByWall(at + Vector3.up, npc.CenterPosition, caster.transform, npc.transform)) continue;
                // The key includes the monster's net id so that each hold is released on its own.
                string key = "GyaradosFlee" + npc.netId;
                // The hold lasts half a second past the flee time; a monster that NpcHold.Add
                // refuses is left alone and not counted.
                if (!NpcHold.Add(npc, key, seconds + 0.5f)) continue;

                Vector3 flat = DomainHelpers.Flat(npc.transform.position - at);
                // A monster standing almost on the caster's spot gets a random horizontal
                // direction instead of a zero vector.
                if (flat.sqrMagnitude < 0.01f) flat = UnityEngine.Random.insideUnitSphere;
                flat = DomainHelpers.Flat(flat).normalized;

                Vector3[] path = null;
                // Tries the full distance first, then 1.5 less each time down to 1.5, stopping at
                // the first floor spot that gives a path; with distance 6 it tries 6, 4.5, 3 and
                // 1.5, and below 1.5 it makes no attempt.
                for (float d = distance; d >= 1.5f && path == null; d -= 1.5f)
                {
                    Vector3 spot;
                    if (Decoys.OnFloor(npc.transform.position + flat * d, 2f, out spot))
                        path = MalfoyShared.Path(npc.transform.position, spot);
                }
                // A monster without a path is still held and counted but stays in place; Index 1
                // starts after the path's first point.
                runner.fleers.Add(new Fleer { Npc = npc, Path = path, Index = 1, Key = key });
            }
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
            return runner.fleers.Count;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            // Each monster may move 2.6 units per second along its path.
            float budget = 2.6f * Time.deltaTime;
            for (int i = 0; i < fleers.Count; i++)
            {
                Fleer f = fleers[i];
                // Killed, missing, pathless or finished monsters are skipped but stay in the list,
                // so their holds are still released at the end.
                if (f.Npc == null || f.Npc.IsKilled || f.Path == null || f.Index >= f.Path.Length) continue;
                Vector3 from = f.Npc.transform.position;
                // StepAlong advances Index past reached points and returns the position to move to
                // this frame.
                Vector3 next = MalfoyShared.StepAlong(f.Path, ref f.Index, from, budget);
                // dir points from the new position back to the old one, so the monster turns to
                // face against its travel and backs away.
                Vector3 dir = DomainHelpers.Flat(from - next);
                CharizardKit.MoveNpc(f.Npc, next);
                // Tiny steps skip the turn, because LookRotation needs a non-zero vector.
                if (dir.sqrMagnitude > 0.000001f)
                    f.Npc.transform.rotation = Quaternion.Slerp(f.Npc.transform.rotation,
                        Quaternion.LookRotation(dir.normalized), Time.deltaTime * 6f);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // Each hold is released with its own key, whatever ended the runner.
            for (int i = 0; i < fleers.Count; i++)
                if (fleers[i].Npc != null) NpcHold.Release(fleers[i].Npc, fleers[i].Key);
        }
    }

    /// <summary>Waterfall — launches the caster upward and forward.</summary>
    public class GyaradosWaterfallSpell : Spell
    {
        private const int WaterfallEffect = Fx.GyaradosWaterfallCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 start, aim;
                PokeAim.Get(casterPawn, out start, out aim);
                // Only the horizontal part of the aim sets the launch direction.
                Vector3 forward = DomainHelpers.Flat(aim);
                // When aiming almost straight up or down, the body's facing is used instead.
                if (forward.sqrMagnitude < 0.0001f) forward = DomainHelpers.Flat(casterPawn.transform.forward);
                forward.Normalize();

                float height = Mathf.Clamp(Cfg.GyaradosWaterfallHeight.Value, 0.5f, 15f);
                float fwd = Mathf.Clamp(Cfg.GyaradosWaterfallForward.Value, 0f, 20f);

                casterPawn.NotifyTeleported();
                // Invulnerable until at least 4 s from now, without shortening a longer window
                // that is already set.
                if (casterPawn.Hurtbox != null)
                    casterPawn.Hurtbox.InvulnerableTime = Mathf.Max(casterPawn.Hurtbox.InvulnerableTime, Time.time + 4f);
                // w packs two numbers: fwd, which is clamped to 0..20 and so stays below 100, plus
                // the net id times 100; x and y carry the flat direction's x and z, and z carries
                // the height.
                RpcPlayEffect((SpellEffectType)WaterfallEffect, casterPawn.transform.position,
                    new Quaternion(forward.x, forward.z, height, fwd + casterPawn.netId * 100f));
            }
            catch (Exception e) { Plugin.Log.LogError("Waterfall failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == WaterfallEffect)
            {
                // Decoding example: with net id 7 and fwd 5, w is 705, so idNumber = floor(7.05) =
                // 7 and fwd = 705 − 700 = 5.
                float idNumber = Mathf.Floor(rotation.w / 100f);
                float fwd = rotation.w - idNumber * 100f;
                Pawn pawn = Who.Named(idNumber, NetworkcasterIdentity != null
                    ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                // Only the caster's own client moves its pawn; the visual plays on every client,
                // attached to the pawn when it is found.
                if (pawn != null && pawn.isLocalPlayer)
                    GyaradosLaunch.Begin(pawn, new Vector3(rotation.x, 0f, rotation.y), rotation.z, fwd);
                Fx.GyaradosWaterfall(position, pawn != null ? pawn.transform : null, rotation.z,
                    spellData != null ? spellData.startEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
