/*
 * Defines five instant-cast spells that run their game logic only on the server in OnSpellActivate
 * and then call RpcPlayEffect. Each class overrides the RPC handler to play its own effect types
 * on clients and passes every other type to the base. The RPC carries only a position and a
 * Quaternion, so each spell packs extra values (net ids, durations, radii, directions) into the
 * Quaternion's four floats and unpacks them in its handler; both sides must change together.
 * Config damage is floored at zero and ranges and times are clamped. Brazo Derecha relies on
 * ChadBrazoRunner, one per caster pawn, which registers a hit filter for as long as the block
 * lasts.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // El Directo ("The Direct"): a long straight punch toward where the caster aims. It lands after a
    // flight time that grows with distance, hurting everything around the point it reaches.
    public class ChadDirectoSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // spellData is taken from SpellDataStore only when none is assigned, and this happens
            // before base.Awake runs. The same pattern repeats in every spell below.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();

            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                Vector3 aimOrigin;
                Vector3 aimDir;
                PokeAim.Get(casterPawn, out aimOrigin, out aimDir);

                NetworkIdentity caster = NetworkcasterIdentity;
                float range = Mathf.Clamp(Cfg.ChadDirectoRange.Value, 3f, 80f);

                Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity, aimOrigin, aimDir, range, 0.5f);
                // When nothing is found, the end point is stepped 0.3 back toward the caster along
                // the aim, so the blast centre sits just short of where the cast ended.
                Vector3 point = hit.Found ? hit.Point : (hit.Point - aimDir * 0.3f);

                Vector3 punchFrom = OrihimeKit.Chest(casterPawn) + aimDir * 0.6f;
                // Flight time is the distance divided by a clamped speed, then clamped to 0.05–4
                // s. A 30 m punch at speed 20 lands after 1.5 s.
                float seconds = Mathf.Clamp(Vector3.Distance(punchFrom, point) / Mathf.Clamp(Cfg.ChadDirectoSpeed.Value, 5f, 120f), 0.05f, 4f);
                float radius = Mathf.Clamp(Cfg.ChadDirectoRadius.Value, 0.5f, 8f);

                // Damage is applied after the flight time at the point fixed now, so it hits
                // whatever is there when the punch lands. Negative config damage is raised to
                // zero.
                OrihimeLater.Run(seconds, "El Directo", delegate
                {
                    int hurt = Combat.BlastArea(caster, point, radius,
                        Mathf.Max(0, Cfg.ChadDirectoEnemyDamage.Value),
                        Mathf.Max(0, Cfg.ChadDirectoPlayerDamage.Value),
                        Mathf.Max(0, Cfg.ChadDirectoPropDamage.Value),
                        22f, 0.25f);

                    Plugin.Log.LogInfo(string.Format("El Directo hit {0} thing(s).", hurt));
                });

                // w packs two values: the seconds plus the radius in tenths, times ten. With 1.5 s
                // and radius 2.5, w = 1.5 + 25 × 10 = 251.5. This decodes correctly only while the
                // seconds stay below 10, and they are clamped to at most 4.
                RpcPlayEffect(
                    EffectTypes.ChadDirecto,
                    point,
                    new Quaternion(punchFrom.x, punchFrom.y, punchFrom.z, seconds + Mathf.Round(radius * 10f) * 10f));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("El Directo failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType,
            Vector3 position,
            Quaternion rotation)
        {
            if (effectType == EffectTypes.ChadDirecto)
            {
                Vector3 punchFrom = new Vector3(rotation.x, rotation.y, rotation.z);
                // Decoding 251.5: floor(25.15) = 25 gives radius 2.5, and 251.5 − 250 leaves a
                // flight time of 1.5 s. The radius therefore arrives rounded to 0.1.
                float radius = Mathf.Floor(rotation.w / 10f) / 10f;
                float flight = rotation.w - Mathf.Floor(rotation.w / 10f) * 10f;

                Fx.ChadDirecto(punchFrom, position, flight, Mathf.Max(0.5f, radius),
                    spellData == null ? new EventReference() : spellData.impactEvent);

                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Puno Caido ("Fallen Fist"): a blow into the ground that hurts everything around the caster and
    // holds nearby monsters in place for a while.
    public class ChadPunoSpell : Spell
    {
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
                NetworkIdentity caster = NetworkcasterIdentity;
                float radius = Mathf.Clamp(Cfg.ChadPunoRadius.Value, 1f, 20f);
                // A stun of 0 is allowed and skips the hold loop below.
                float freeze = Mathf.Clamp(Cfg.ChadPunoStunSeconds.Value, 0f, 20f);

                Vector3 ground = casterPawn.transform.position;

                // Victims are gathered once, in a sphere centred 0.6 above the caster's feet. The
                // same list is used for damage and for the stun.
                List<Combat.Victim> victims = Combat.GatherSphere(caster, ground + Vector3.up * 0.6f, radius, false);
                int hurt = OrihimeKit.StrikeAll(victims, null, caster, ground,
                    Mathf.Max(0, Cfg.ChadPunoEnemyDamage.Value),
                    Mathf.Max(0, Cfg.ChadPunoPlayerDamage.Value),
                    Mathf.Max(0, Cfg.ChadPunoPropDamage.Value),
                    10f);

                int frozen = 0;

                if (freeze > 0f)
                {
                    foreach (Combat.Victim victim in victims)
                    {
                        // Damage has already been dealt at this point, so IsKilled drops monsters
                        // that died from it. Protected NPCs are never held.
                        if (victim.Npc == null || victim.Npc.IsKilled || Combat.IsProtectedNpc(victim.Npc)) continue;

                        // The hold key is built from the caster's net id, for example ChadPuno42
                        // for net id 42. frozen counts only the holds that NpcHold.Add accepted.
                        if (NpcHold.Add(victim.Npc, "ChadPuno" + casterPawn.netId, freeze)) frozen++;
                    }
                }

                // The radius travels in x and is read back by the handler as rotation.x.
                RpcPlayEffect(EffectTypes.ChadPuno, ground, new Quaternion(radius, 0, 0, 0));

                Plugin.Log.LogInfo(string.Format(
                    "Puno Caido hit {0} thing(s), stunned {1} monster(s).", hurt, frozen));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Puno Caido failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType,
            Vector3 position,
            Quaternion rotation)
        {
            if (effectType == EffectTypes.ChadPuno)
            {
                Fx.ChadPuno(position, rotation.x,
                    spellData == null ? new EventReference() : spellData.impactEvent);

                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Brazo Derecha: for a while, hits on the caster that come from within a cone in front of them
    // are blocked.
    public class ChadBrazoSpell : Spell
    {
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
                float seconds = Mathf.Clamp(Cfg.ChadBrazoSeconds.Value, 1f, 120f);

                // Begin either starts a runner or extends the caster's running one. The start
                // effect below is sent in both cases.
                ChadBrazoRunner.Begin(this, casterPawn, seconds);

                RpcPlayEffect(
                    EffectTypes.ChadBrazo,
                    casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, 0, 0));

                Plugin.Log.LogInfo(string.Format("Brazo Derecha for {0:0}s.", seconds));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Brazo Derecha failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType,
            Vector3 position,
            Quaternion rotation)
        {
            // Three effect types land here: the start, each blocked hit (sent by
            // ChadBrazoRunner.Filter), and the end (sent from the runner's OnDestroy).
            if (effectType == EffectTypes.ChadBrazo)
            {
                Fx.ChadBrazo(Who.Named(rotation.x, OrihimeKit.CasterOf(this)), rotation.y);
                return;
            }

            if (effectType == EffectTypes.ChadBrazoBlock)
            {
                Fx.ChadBrazoBlock(position,
                    spellData == null ? new EventReference() : spellData.impactEvent);

                return;
            }

            if (effectType == EffectTypes.ChadBrazoEnd)
            {
                // The net id arrives as a float in x, so it is rounded back to a uint.
                Fx.ChadBrazoEnd((uint)Mathf.RoundToInt(rotation.x));
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Holds the Brazo Derecha block for one caster until it runs out.
    internal class ChadBrazoRunner : MonoBehaviour
    {
        /// <summary>
        /// Holds one runner per caster pawn, so recasting does not register a second hit filter.
        /// </summary>
        private static readonly Dictionary<Pawn, ChadBrazoRunner> Active = new Dictionary<Pawn, ChadBrazoRunner>();

        public static void Begin(ChadBrazoSpell spell, Pawn caster, float seconds)
        {
            ChadBrazoRunner existing;

            // existing != null also fails for a runner Unity has destroyed, and that entry is then
            // overwritten below. A live runner only has its deadline moved: with 5 s left, a 10 s
            // recast runs 10 s from now, while a 3 s recast changes nothing.
            if (Active.TryGetValue(caster, out existing) && existing != null)
            {
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                return;
            }

            ChadBrazoRunner runner = new GameObject("MOD_ChadBrazo").AddComponent<ChadBrazoRunner>();
            runner.spell = spell;
            runner.caster = caster;
            runner.casterId = caster.netId;
            // The filter key is built from the caster's net id, and OnDestroy uses the same key to
            // remove the filter.
            runner.key = "ChadBrazo:" + caster.netId;
            runner.until = Time.time + seconds;

            Active[caster] = runner;

            PlayerHits.AddFilter(runner.key, 2, runner.Filter);
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        private string key;
        private float until;
        private float lastFlash;
        private ChadBrazoSpell spell;
        private Pawn caster;
        private uint casterId;

        private void Filter(PlayerHits.Hit hit)
        {
            // Only hits on this runner's caster are considered; every other hit passes through
            // untouched.
            if (hit == null || hit.Pawn != caster || caster == null) return;

            // Both vectors are flattened, so only the horizontal bearing matters. If the source is
            // almost straight above or below the caster, or the facing is vertical, the hit is not
            // blocked.
            Vector3 from = DomainHelpers.Flat(hit.SourcePosition - caster.transform.position);
            Vector3 facing = DomainHelpers.Flat(caster.transform.forward);
            if (from.sqrMagnitude < 0.01f || facing.sqrMagnitude < 0.01f) return;

            // The config angle is the full cone width and is halved for the test, so 120 blocks
            // sources up to 60° either side of facing. Vector3.Angle never exceeds 180, so 360
            // blocks every horizontal direction.
            float cone = Mathf.Clamp(Cfg.ChadBrazoAngle.Value, 10f, 360f) * 0.5f;
            if (Vector3.Angle(from, facing) > cone) return;

            hit.Blocked = true;

            // Every hit in the cone is blocked, but the flash effect is sent at most once per 0.2
            // s.
            if (Time.time - lastFlash < 0.2f) return;
            lastFlash = Time.time;

            try
            {
                if (spell != null)
                {
                    // The flash sits 1.2 up from the caster's feet and 0.6 toward the attacker.
                    spell.RpcPlayEffect(EffectTypes.ChadBrazoBlock,
                        caster.transform.position + Vector3.up * 1.2f + from.normalized * 0.6f,
                        Quaternion.identity);
                }
            }
            catch (Exception)
            {
            }
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || caster == null || caster.IsDead || Time.time >= until) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // The filter and the round-event handlers are released on every end path: timeout,
            // death, round change or server stop.
            PlayerHits.RemoveFilter(key);
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;

            ChadBrazoRunner current;
            // The entry is removed only while it still points at this runner, so a newer runner
            // for the same caster keeps its slot.
            if (caster != null && Active.TryGetValue(caster, out current) && current == this) Active.Remove(caster);

            try
            {
                // casterId was stored as a uint in Begin, so the end effect can name the caster
                // even after the Pawn reference has gone null.
                if (NetworkServer.active && spell != null)
                    spell.RpcPlayEffect(EffectTypes.ChadBrazoEnd, Vector3.zero, new Quaternion(casterId, 0, 0, 0));
            }
            catch (Exception)
            {
            }
        }
    }

    // Toss: the caster grabs a nearby teammate and throws them in an arc to the floor where the caster
    // aims. The thrown teammate is shielded while in the air.
    public class ChadTossSpell : Spell
    {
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
                float reach = Mathf.Clamp(Cfg.ChadTossReach.Value, 1f, 15f);

                // First tries the teammate under the aim, within reach plus 1 m. The loop below
                // runs only when none is found.
                Pawn target = OrihimeKit.AimedTeammate(casterPawn, NetworkcasterIdentity, reach + 1f, 0.7f);

                if (target == null)
                {
                    Vector3 facing = DomainHelpers.Flat(casterPawn.transform.forward).normalized;
                    float nearest = float.MaxValue;

                    foreach (Pawn mate in ShadowHelpers.Players())
                    {
                        if (!OrihimeKit.IsMate(mate, casterPawn)) continue;

                        Vector3 offset = mate.transform.position - casterPawn.transform.position;
                        if (offset.magnitude > reach) continue;
                        // A dot of at least 0.3 keeps mates within about 72.5° of the caster's
                        // flat facing. The reach test uses full 3D distance, and among the mates
                        // that pass, the one with the smallest squared distance wins.
                        if (Vector3.Dot(DomainHelpers.Flat(offset).normalized, facing) < 0.3f) continue;

                        if (offset.sqrMagnitude < nearest)
                        {
                            nearest = offset.sqrMagnitude;
                            target = mate;
                        }
                    }
                }

                // Each failure path refunds and returns before anything is shielded or sent.
                if (target == null)
                {
                    OrihimeKit.Refund(this, "Toss", "no teammate within reach");
                    return;
                }

                Vector3 aimOrigin;
                Vector3 aimDir;
                PokeAim.Get(casterPawn, out aimOrigin, out aimDir);

                Combat.TargetHit aimed = Combat.CastForTarget(
                    NetworkcasterIdentity, netIdentity, aimOrigin, aimDir,
                    Mathf.Clamp(Cfg.ChadTossRange.Value, 3f, 80f), 0f);

                Vector3 landing;

                // The floor search starts 0.8 back from the aimed point toward the caster, so
                // aiming at a wall looks for floor in front of it.
                if (!Decoys.OnFloor(aimed.Point - aimDir * 0.8f, 4f, out landing))
                {
                    OrihimeKit.Refund(this, "Toss", "no floor to land on where you aimed");
                    return;
                }

                float carried = Vector3.Distance(target.transform.position, landing);

                // Duration and peak height both grow with the distance carried. A 20 m throw takes
                // 1.25 s with a 5 m peak, while a 5 m throw gets the minimums of 0.6 s and 1.5 m.
                float seconds = Mathf.Clamp(carried / 16f, 0.6f, 2.4f);
                float height = Mathf.Clamp(carried * 0.25f, 1.5f, 6f);

                // Cap the arc to the headroom along its own path, or it scrapes the ceiling.
                Vector3 midpoint = Vector3.Lerp(target.transform.position, landing, 0.5f) + Vector3.up * 1f;
                // Headroom is probed from 1 m above the path midpoint, up to the height plus 2.
                // With 4 m of headroom the cap is 2.8 m, and the height never drops below 0.5 m.
                height = Mathf.Min(height,
                    Mathf.Max(0.5f, Combat.HeadroomAbove(midpoint, target.transform, height + 2f) - 1.2f));

                // The shield outlasts the flight by 1.5 s.
                PlayerShield.Add(target, "ChadToss", seconds + 1.5f);

                // The position is the landing point. x is the thrown pawn's net id, y the seconds,
                // z the height and w the caster's net id.
                RpcPlayEffect(
                    EffectTypes.ChadToss,
                    landing,
                    new Quaternion(target.netId, seconds, height, casterPawn.netId));

                Plugin.Log.LogInfo(string.Format(
                    "Toss: threw {0} {1:0}m.", target.PlayerName, carried));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Toss failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType,
            Vector3 position,
            Quaternion rotation)
        {
            if (effectType == EffectTypes.ChadToss)
            {
                // Net ids arrive as floats and are rounded back. If the thrown pawn is not found
                // locally, neither the flight nor the effect runs.
                Pawn thrown = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (thrown == null) return;

                // Only the thrown player flies - everyone else just sees the effect.
                if (thrown.isLocalPlayer)
                {
                    ChadArcFlight.Begin(thrown, position, rotation.z, rotation.y);
                }

                Fx.ChadToss(thrown, SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.w)), rotation.y);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // La Muerte ("The Death"): the ground erupts a little ahead of the caster, hurting everything in
    // a wide circle around that point.
    public class ChadMuerteSpell : Spell
    {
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
                NetworkIdentity caster = NetworkcasterIdentity;

                Vector3 direction = DomainHelpers.Flat(casterPawn.transform.forward).normalized;
                // A caster facing straight up or down has no flat forward, so world forward is
                // used instead.
                if (direction.sqrMagnitude < 0.01f) direction = Vector3.forward;

                float reach = Mathf.Clamp(Cfg.ChadMuerteRadius.Value, 1f, 15f);
                Vector3 chest = OrihimeKit.Chest(casterPawn);
                // The centre sits FreeDistance metres ahead of the chest. The probe is asked for
                // at most 0.8 × reach (8 m for reach 10), and the result is raised to at least 1
                // m.
                float max = Combat.FreeDistance(chest, direction, reach * 0.8f, 0.5f, casterPawn.transform);
                if (max < 1f) max = 1f;
                Vector3 center = chest + direction * max;

                // The burst uses the full reach as its radius around the centre, which is more
                // than the distance the centre was pushed ahead.
                List<Combat.Victim> burst = Combat.GatherSphere(caster, center, reach, false);

                int hurt = OrihimeKit.StrikeAll(burst, null, caster, chest,
                    Mathf.Max(0, Cfg.ChadMuerteEnemyDamage.Value),
                    Mathf.Max(0, Cfg.ChadMuertePlayerDamage.Value),
                    Mathf.Max(0, Cfg.ChadMuertePropDamage.Value),
                    40f);

                // The visual is placed at FloorBelow of the centre rather than at the centre
                // itself, which sits at chest height.
                Vector3 ground = Combat.FloorBelow(center, casterPawn.transform, 4f);

                RpcPlayEffect(
                    EffectTypes.ChadMuerte,
                    ground,
                    new Quaternion(direction.x, direction.z, reach, 0));

                Plugin.Log.LogInfo(string.Format("La Muerte hit {0} thing(s).", hurt));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("La Muerte failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType,
            Vector3 position,
            Quaternion rotation)
        {
            if (effectType == EffectTypes.ChadMuerte)
            {
                // y is rebuilt as 0 because the direction was flattened before it was sent.
                Vector3 direction = new Vector3(rotation.x, 0, rotation.y);

                Fx.ChadMuerte(position, direction, rotation.z,
                    spellData == null ? new EventReference() : spellData.impactEvent);

                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
