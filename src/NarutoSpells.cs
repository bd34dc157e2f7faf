/*
 * Five instant-cast wand spells and two server-side helpers that carry out the longer ones. Each
 * spell's OnSpellActivate does its work only while the server is active and a caster exists, then
 * calls RpcPlayEffect with its own effect code. Because that RPC carries only a position and a
 * Quaternion, the four quaternion components are used as plain number slots: throw point and
 * travel time, duration, departure point, or target netId and hold time. The overridden handler on
 * each client reads those numbers back out. ShadowCloneRunner and ReaperRunner live on fresh
 * GameObjects and drive the clone and seal spells frame by frame until they destroy themselves.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using YAPYAP.Npc.Jester;

namespace JujutsuWand
{
    /// <summary>Rasengan: a spiral ball thrown from the wand tip that bursts where the aim lands,
    /// hurting monsters, players and props around it after a travel delay.</summary>
    public class NarutoRasenganSpell : Spell
    {
        /// <summary>
        /// Fx.RasenganCode cast to a SpellEffectType; the handler below checks for it, and any
        /// other effect type goes on to the base handler.
        /// </summary>
        private const SpellEffectType RasenganEffect = (SpellEffectType)Fx.RasenganCode;

        public override bool IsInstantCast => true;

        // The spell data is taken from the store when the prefab carries none.
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            // spellData is filled before base.Awake runs, so the base already sees it.
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // On a client, or with no caster, only base.OnSpellActivate runs; clients get the
            // visuals through the RPC instead.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
                NetworkIdentity casterId = NetworkcasterIdentity;
                // The search range is floored at 3 units, however low the config value is.
                var hit = Combat.CastForTarget(casterId, netIdentity, origin, dir, Mathf.Max(3f, Cfg.RasenganRange.Value), 0.6f);
                // With no target found, the impact point is pulled 0.3 units back toward the
                // caster along the aim; a miss at 10 units lands at 9.7.
                Vector3 impactPoint = hit.Found ? hit.Point : hit.Point - dir * 0.3f;
                Vector3 throwFrom = PokeAim.WandTip(this, out Vector3 tip) ? tip : origin;
                // Travel time is the throw distance over the speed, with speed floored at 1 and
                // time at 0.1 s. For example, 12 units at speed 20 gives 0.6 s, and 1 unit at
                // speed 20 gives 0.05 s, raised to 0.1 s.
                float travel = Mathf.Max(0.1f, Vector3.Distance(throwFrom, impactPoint) / Mathf.Max(1f, Cfg.RasenganSpeed.Value));
                float radius = Mathf.Max(0.5f, Cfg.RasenganRadius.Value);
                GameObject blast = new GameObject("MOD_Rasengan");
                // The blast lives on its own new object and is handed the caster, the impact
                // point, the travel time, the radius, the three configured damages and the label.
                var delayed = blast.AddComponent<DelayedBlast>();
                delayed.Init(casterId, impactPoint, travel, radius, Cfg.RasenganEnemyDamage.Value, Cfg.RasenganPlayerDamage.Value, Cfg.RasenganPropDamage.Value, 16f, "Rasengan");
                // The quaternion is not a rotation: x, y and z hold the throw point and w holds
                // the travel time, and the handler unpacks them.
                RpcPlayEffect(RasenganEffect, impactPoint, new Quaternion(throwFrom.x, throwFrom.y, throwFrom.z, travel));
            }
            catch (Exception e) { Plugin.Log.LogError("Rasengan failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == RasenganEffect)
            {
                Vector3 from = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                // The radius comes from this client's own config, not from the RPC; only the start
                // point and the travel time are sent.
                Fx.Rasengan(from, position, rotation.w, Cfg.RasenganRadius.Value, spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Shadow Clone: places decoys of the caster around them that wander off and draw
    /// monsters; a hit pops a decoy. If no decoy can be placed the charge is returned.</summary>
    public class NarutoShadowCloneSpell : Spell
    {
        private const SpellEffectType ShadowCloneEffect = (SpellEffectType)Fx.ShadowClonePoofCode;

        public override bool IsInstantCast => true;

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
                // With no decoy prefab the runner is never started and the count is 0, which takes
                // the refund path.
                int made = GameParts.DecoyPrefab == null ? 0 : ShadowCloneRunner.Begin(this, casterPawn, NetworkcasterIdentity);
                if (made == 0)
                {
                    // Refund: at least one charge is added back, since chargePerCast is floored at
                    // 1, and the total is capped at MaxCharges. For example, 2 of 3 charges with
                    // chargePerCast 0 becomes 3.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogWarning(CloneLabel + ": no clones could be made here, charge returned.");
                    return;
                }
                Plugin.Log.LogInfo(string.Format("{0}: {1} clone(s).", CloneLabel, made));
            }
            catch (Exception e) { Plugin.Log.LogError(CloneLabel + " failed: " + e); }
        }

        // What a clone is called, how many there are, for how long, how big and how far the lure
        // reaches; subclasses may override these.
        public virtual string CloneLabel => "Shadow Clone Jutsu";
        public virtual int CloneCount => Cfg.ShadowCloneCount.Value;
        public virtual float CloneDuration => Cfg.ShadowCloneDuration.Value;
        public virtual float CloneScale => Cfg.ShadowCloneScale.Value;
        public virtual float CloneLureRadius => Cfg.ShadowCloneAggroRadius.Value;
        /// <summary>
        /// Appearing and vanishing both play the same poof by default.
        /// </summary>
        public virtual void SvAppear(Vector3 at) => SvPoof(at);
        public virtual void SvVanish(Vector3 at) => SvPoof(at);

        public void SvPoof(Vector3 at)
        {
            // The identity rotation carries nothing; the poof handler reads only the position.
            RpcPlayEffect(ShadowCloneEffect, at, Quaternion.identity);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == ShadowCloneEffect)
            {
                Fx.Poof(position, spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Keeps the placed decoys walking for the duration and sets nearby monsters on them.
    /// A decoy that is hit or dies pops; the runner ends when time is up or none are left.</summary>
    internal class ShadowCloneRunner : MonoBehaviour
    {
        /// <summary>
        /// State for one placed decoy. Goal is a standalone transform the decoy is sent toward, and
        /// Heading is its flat walking direction. OnHit keeps the exact delegate so it can be
        /// unsubscribed, and Gone makes popping happen once.
        /// </summary>
        private class Clone
        {
            public Pawn Pawn;
            public NetworkIdentity Id;
            public Transform Goal;
            public Vector3 Heading;
            public Action OnHit;
            public bool Hit, Gone;
        }

        private readonly List<Clone> clones = new List<Clone>();
        private NarutoShadowCloneSpell spell;
        private Pawn caster;
        /// <summary>
        /// until is the end time. nextLure starts at 0, so the first Update lures at once.
        /// </summary>
        private float until, nextLure;

        // Returns how many were actually placed.
        public static int Begin(NarutoShadowCloneSpell spell, Pawn caster, NetworkIdentity casterId)
        {
            // The runner exists before any clone is placed and is destroyed again if none could be
            // placed.
            var runner = new GameObject("MOD_ShadowCloneRunner").AddComponent<ShadowCloneRunner>();
            runner.spell = spell;
            runner.caster = caster;
            // The lifetime is clamped to 2–120 s.
            runner.until = Time.time + Mathf.Clamp(spell.CloneDuration, 2f, 120f);
            Vector3 origin, dir;
            PokeAim.Get(caster, out origin, out dir);
            // Clones fan out from the flattened aim direction, turned by a random ±20°.
            float baseYaw = Quaternion.LookRotation(DomainHelpers.Flat(dir)).eulerAngles.y + UnityEngine.Random.Range(-20f, 20f);
            int count = Mathf.Clamp(spell.CloneCount, 1, 6);
            float scale = Mathf.Clamp(spell.CloneScale, 0.2f, 3f);
            for (int i = 0; i < count; i++)
            {
                // The clones are spaced evenly around the caster. For example, 4 clones with a
                // base yaw of 30° face 30°, 120°, 210° and 300°, each placed 1.3 units out.
                Vector3 around = Quaternion.Euler(0f, baseYaw + i * 360f / count, 0f) * Vector3.forward;
                Vector3 at;
                Decoys.OnFloor(caster.transform.position + around * 1.3f, 2f, out at);
                Pawn clone = Decoys.Spawn(at, Quaternion.LookRotation(around), casterId, spell, scale);
                // A failed spawn is skipped before any goal object is created for it.
                if (clone == null) continue;
                var c = new Clone { Pawn = clone, Id = clone.netIdentity, Heading = around };
                c.Goal = new GameObject("MOD_CloneGoal").transform;
                runner.PickGoal(c);
                Decoys.Send(clone, c.Goal, true);
                if (clone.Hurtbox != null)
                {
                    // The hit handler only sets a flag; the clone is popped on the next Update.
                    c.OnHit = () => c.Hit = true;
                    clone.Hurtbox.HitEvent += c.OnHit;
                }
                runner.clones.Add(c);
                // The appear effect plays only for clones that were actually placed.
                spell.SvAppear(at);
            }
            if (runner.clones.Count == 0) UnityEngine.Object.Destroy(runner.gameObject);
            // The count returned is what the spell uses to decide whether to refund the charge.
            return runner.clones.Count;
        }

        // A walking spot ahead along the clone's heading, trying shorter reaches in turn, with a
        // random spot nearby as the fallback.
        private void PickGoal(Clone clone)
        {
            Vector3 from = clone.Pawn.transform.position;
            foreach (float reach in new[] { 16f, 11f, 7f })
            {
                // Each reach gets a fresh random turn of up to ±25° off the heading.
                Vector3 dir = Quaternion.Euler(0f, UnityEngine.Random.Range(-25f, 25f), 0f) * clone.Heading;
                Vector3 at;
                if (!Decoys.OnFloor(from + dir * reach, 3f, out at)) continue;
                // Spots within 3 units (squared distance 9) are rejected so the decoy does not
                // stop at once.
                if ((at - from).sqrMagnitude <= 9f) continue;
                clone.Goal.position = at;
                return;
            }
            // Fallback: a random direction 8 units out, with the heading reset toward it so later
            // turns follow it.
            Vector2 sideways = UnityEngine.Random.insideUnitCircle.normalized * 8f;
            Vector3 fallback;
            Decoys.OnFloor(from + new Vector3(sideways.x, 0f, sideways.y), 4f, out fallback);
            clone.Goal.position = fallback;
            clone.Heading = DomainHelpers.Flat(fallback - from);
        }

        private void Update()
        {
            // Losing the server or the spell ends the runner; OnDestroy then pops whatever clones
            // remain.
            if (!NetworkServer.active || spell == null) { Destroy(gameObject); return; }
            try
            {
                bool anyLeft = false;
                foreach (Clone c in clones)
                {
                    if (c.Gone) continue;
                    // A clone that is missing, dead or flagged as hit is popped and does not count
                    // as still standing.
                    if (c.Pawn == null || c.Pawn.IsDead || c.Hit) { Pop(c, "hit"); continue; }
                    anyLeft = true;
                    Vector3 at = c.Pawn.transform.position, to = c.Goal.position;
                    // Arrival is judged on the horizontal distance only, under 2.5 units (squared,
                    // 6.25).
                    if (new Vector2(at.x - to.x, at.z - to.z).sqrMagnitude < 2.5f * 2.5f)
                    {
                        // On arrival the new heading points away from the caster, turned by a
                        // random ±70°, and then a new goal is picked and sent.
                        if (caster != null) c.Heading = DomainHelpers.Flat(at - caster.transform.position);
                        c.Heading = Quaternion.Euler(0f, UnityEngine.Random.Range(-70f, 70f), 0f) * c.Heading;
                        PickGoal(c);
                        Decoys.Send(c.Pawn, c.Goal, true);
                    }
                }
                // The runner ends when no clone is left or time is up.
                if (!anyLeft || Time.time >= until) { Destroy(gameObject); return; }
                // Monsters are re-lured at most once a second.
                if (Time.time >= nextLure) { nextLure = Time.time + 1f; Lure(); }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError((spell != null ? spell.CloneLabel : "Shadow Clone Jutsu") + " failed: " + e);
                Destroy(gameObject);
            }
        }

        // Every monster within reach of the caster or of any standing clone is set on the
        // clone nearest to it.
        private void Lure()
        {
            // The lure reach is floored at 3 units, with the config value used directly if the
            // spell is gone.
            float reach = Mathf.Max(3f, spell != null ? spell.CloneLureRadius : Cfg.ShadowCloneAggroRadius.Value);
            // The set means a monster near several clones, or near the caster too, is aggroed only
            // once per pass.
            var found = new HashSet<NpcBehaviour>();
            if (caster != null)
                foreach (NpcBehaviour n in Combat.FindEnemies(caster.transform.position, reach)) found.Add(n);
            foreach (Clone c in clones)
            {
                if (c.Gone || c.Pawn == null) continue;
                foreach (NpcBehaviour n in Combat.FindEnemies(c.Pawn.transform.position, reach)) found.Add(n);
            }
            foreach (NpcBehaviour npc in found)
            {
                Clone target = null;
                // Each monster goes for the clone at the smallest squared distance; popped clones
                // are skipped.
                float least = float.MaxValue;
                foreach (Clone c in clones)
                {
                    if (c.Gone || c.Pawn == null) continue;
                    float d = (c.Pawn.transform.position - npc.transform.position).sqrMagnitude;
                    if (d < least) { least = d; target = c; }
                }
                if (target != null && target.Id != null) npc.OnAggro(target.Id);
            }
        }

        private void Pop(Clone clone, string why)
        {
            // Pop can be reached from both Update and OnDestroy, so the Gone flag makes a second
            // call do nothing.
            if (clone.Gone) return;
            clone.Gone = true;
            try
            {
                if (clone.Pawn != null)
                {
                    // The same stored delegate is removed, so the hurtbox keeps no reference to
                    // the popped clone.
                    if (clone.OnHit != null && clone.Pawn.Hurtbox != null) clone.Pawn.Hurtbox.HitEvent -= clone.OnHit;
                    if (spell != null) spell.SvVanish(clone.Pawn.transform.position);
                    Decoys.Remove(clone.Pawn);
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Shadow clone cleanup: " + e.Message); }
            // The goal object is destroyed even when the cleanup above threw.
            if (clone.Goal != null) Destroy(clone.Goal.gameObject);
        }

        private void OnDestroy()
        {
            // On a client nothing is popped when the runner goes away.
            if (!NetworkServer.active) return;
            foreach (Clone c in clones) Pop(c, "time");
        }
    }

    /// <summary>Sage Mode: boosts the caster's health for a while, shows an aura and plays a
    /// sound; the caster's own client also gets a stamina boost.</summary>
    public class NarutoSageModeSpell : Spell
    {
        private const SpellEffectType SageModeEffect = (SpellEffectType)Fx.SageCode;

        public override bool IsInstantCast => true;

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
                // Duration is clamped to 1–600 s and the health boost to 1–10000.
                float seconds = Mathf.Clamp(Cfg.SageDuration.Value, 1f, 600f);
                HealthBoost.Begin(casterPawn, Mathf.Clamp(Cfg.SageHealth.Value, 1, 10000), seconds);
                // Only x of the quaternion is used, to carry the duration.
                RpcPlayEffect(SageModeEffect, casterPawn.transform.position, new Quaternion(seconds, 0f, 0f, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Sage Mode failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == SageModeEffect)
            {
                // Each client looks up the caster's pawn from the caster identity.
                var pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // Only the caster's own client applies the stamina boost; the aura and the sound
                // play for everyone.
                if (pawn != null && pawn.isLocalPlayer) StaminaBoost.Apply(pawn, rotation.x);
                Fx.Aura(AuraStyle.Sage, pawn != null ? pawn.transform : null, rotation.x);
                Fx.PlaySound(spellData != null ? spellData.customEvent : default(EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Flying Raijin: the caster is teleported to where the aim lands — next to a monster
    /// under the line, onto a floor, in front of a wall, or to the ground below the end of the
    /// range — with a yellow flash at the leaving and arriving point.</summary>
    public class NarutoRaijinSpell : Spell
    {
        private const SpellEffectType FlyingRaijinEffect = (SpellEffectType)Fx.RaijinCode;

        public override bool IsInstantCast => true;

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
                Vector3 from = casterPawn.transform.position;
                Vector3 to = FindDestination();
                // The teleport is done on the server before the effect is sent.
                casterPawn.SvTeleport(to, true, true);
                // The departure point travels in x, y and z so the flash can link both ends; w is
                // unused.
                RpcPlayEffect(FlyingRaijinEffect, to, new Quaternion(from.x, from.y, from.z, 0f));
                Plugin.Log.LogInfo(string.Format("Flying Raijin: teleported {0:0.#}m.", Vector3.Distance(from, to)));
            }
            catch (Exception e) { Plugin.Log.LogError("Flying Raijin failed: " + e); }
        }

        // The first thing along the aim: a floor is taken as is, a wall is stepped back from
        // and grounded, and with nothing hit the end of the range is grounded.
        private Vector3 FindDestination()
        {
            Vector3 origin, dir;
            PokeAim.Get(casterPawn, out origin, out dir);
            // The range is floored at 3 units.
            float full = Mathf.Max(3f, Cfg.RaijinRange.Value);
            Transform self = casterPawn.transform;
            // A monster under the line: land just in front of it, on the caster's side.
            var hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, dir, full, 0.5f);
            if (hit.Npc != null)
            {
                Vector3 center = hit.Npc.transform.position;
                Vector3 outward = DomainHelpers.Flat(origin - center);
                // The landing spot is 1.4 units from the monster's centre toward the cast origin,
                // raised by 1 and then grounded within 4 units. For example, a monster 10 units
                // straight ahead gives a landing 8.6 units out.
                return Combat.GroundBelow(center + outward * 1.4f + Vector3.up, self, 4f);
            }

            // RaycastAll returns hits in no set order, so they are sorted nearest first; it checks
            // all layers and ignores triggers.
            var hits = Physics.RaycastAll(origin, dir, full, ~0, QueryTriggerInteraction.Ignore);
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (RaycastHit h in hits)
            {
                // The caster's own colliders and the spell's own object are passed over.
                if (h.collider == null || h.collider.transform.IsChildOf(self)) continue;
                var id = h.collider.GetComponentInParent<NetworkIdentity>();
                if (id != null && id == netIdentity) continue;
                // A normal with y above 0.6 counts as floor (a slope under about 53°) and is used
                // as is.
                if (h.normal.y > 0.6f) return h.point;
                // A wall is stepped 0.6 units out along its normal and then grounded within 4
                // units.
                return Combat.GroundBelow(h.point + h.normal * 0.6f, self, 4f);
            }
            // With nothing hit, the ground below the end of the range is searched over 30 units.
            return Combat.GroundBelow(origin + dir * full, self, 30f);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == FlyingRaijinEffect)
            {
                // The flash runs from the packed departure point to the arrival point.
                Fx.YellowFlash(new Vector3(rotation.x, rotation.y, rotation.z), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Reaper Death Seal: the monster under the aim is held for 2.8 s and then killed;
    /// with no monster there, a breakable object is destroyed the same way. The jester is exempt.
    /// The charge is returned when nothing can be sealed.</summary>
    public class NarutoReaperSpell : Spell
    {
        private const SpellEffectType ReaperDeathSealEffect = (SpellEffectType)Fx.ReaperCode;

        public override bool IsInstantCast => true;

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
                PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
                NetworkIdentity casterId = NetworkcasterIdentity;
                // The range is floored at 3 units.
                var hit = Combat.CastForTarget(casterId, netIdentity, origin, dir, Mathf.Max(3f, Cfg.ReaperRange.Value), 1f);
                NpcBehaviour npc = hit.Npc;
                // A killed monster, a monster without a network identity, or the jester falls
                // through to the object path.
                if (npc == null || npc.IsKilled || npc.netIdentity == null || npc.GetComponent<JesterStateMachine>() != null)
                {
                    // No monster: fall back to a breakable object under the aim.
                    NetworkPhysicsPropDestroy obstacle = hit.Obstacle != null ? hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>() : null;
                    if (!Combat.IsBreakable(obstacle, Combat.BreakValuables))
                    {
                        // Same refund as the clone spell: at least one charge back, capped at
                        // MaxCharges.
                        SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                        Plugin.Log.LogInfo("Reaper Death Seal: no monster or breakable object under the crosshair, charge returned.");
                        return;
                    }
                    new GameObject("MOD_ReaperRunner").AddComponent<ReaperRunner>().InitObject(obstacle, casterId);
                    // x carries the target's netId and y the 2.8 s hold, matching
                    // ReaperRunner.KillAt.
                    RpcPlayEffect(ReaperDeathSealEffect, obstacle.transform.position, new Quaternion(obstacle.netId, 2.8f, 0f, 0f));
                    Plugin.Log.LogInfo("Reaper Death Seal on " + obstacle.name + ".");
                    return;
                }
                new GameObject("MOD_ReaperRunner").AddComponent<ReaperRunner>().Init(npc, casterId);
                RpcPlayEffect(ReaperDeathSealEffect, npc.transform.position, new Quaternion(npc.netId, 2.8f, 0f, 0f));
                Plugin.Log.LogInfo("Reaper Death Seal on " + npc.name + ".");
            }
            catch (Exception e) { Plugin.Log.LogError("Reaper Death Seal failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == ReaperDeathSealEffect)
            {
                var caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
                // The netId is rounded back from the float slot to a uint before use.
                Fx.Reaper(caster, (uint)Mathf.RoundToInt(rotation.x), position, rotation.y, spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Runs on the server until the seal is done (or its target is gone). A monster is
    /// kept locked and killed at the end; a prop is kept still by zeroing its Rigidbody and
    /// destroyed at the end.</summary>
    internal class ReaperRunner : MonoBehaviour
    {
        /// <summary>
        /// The hold time in seconds before the kill; the effect RPCs send the same 2.8.
        /// </summary>
        public const float KillAt = 2.8f;
        private NpcBehaviour npc;
        private NetworkPhysicsPropDestroy prop;
        private Rigidbody propBody;
        private NetworkIdentity caster;
        /// <summary>
        /// t adds up frame time since the start, and nextLock is when the monster is locked again.
        /// </summary>
        private float t, nextLock;

        public void Init(NpcBehaviour npc, NetworkIdentity caster)
        {
            this.npc = npc;
            this.caster = caster;
            // A harmless hit from the caster first.
            npc.OnHit(0, Vector3.zero, true, caster);
            // The monster is locked at once, then again every 0.25 s from Update.
            Hold();
        }

        public void InitObject(NetworkPhysicsPropDestroy prop, NetworkIdentity caster)
        {
            this.prop = prop;
            this.caster = caster;
            propBody = prop.GetComponent<Rigidbody>();
        }

        // Keeps a held prop still.
        private void LateUpdate()
        {
            // Each frame, a non-kinematic prop's velocities are zeroed, so it stays put for the
            // whole hold.
            if (propBody != null && !propBody.isKinematic)
            {
                propBody.linearVelocity = Vector3.zero;
                propBody.angularVelocity = Vector3.zero;
            }
        }

        private void Hold()
        {
            if (npc != null && npc.npcToggler != null) npc.npcToggler.RpcLockNpc();
            nextLock = Time.time + 0.25f;
        }

        private void Update()
        {
            // A runner set up with InitObject takes the prop path every frame.
            if (prop != null || propBody != null) { UpdateObject(); return; }
            // If the monster dies or goes away before the hold ends, the runner stops without a
            // kill.
            if (!NetworkServer.active || npc == null || npc.IsKilled) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            try
            {
                if (Time.time >= nextLock) Hold();
                // After 2.8 s of accumulated time the monster is killed with the caster named, and
                // the runner ends.
                if (t >= KillAt)
                {
                    npc.SvKill(true, caster);
                    Plugin.Log.LogInfo("Reaper Death Seal dragged a monster under.");
                    Destroy(gameObject);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Reaper Death Seal failed: " + e);
                Destroy(gameObject);
            }
        }

        // A held object is destroyed once the hold runs out.
        private void UpdateObject()
        {
            // A prop already destroyed, or a lost server, ends the runner with no damage.
            if (!NetworkServer.active || prop == null || prop.isDestroyed) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            if (t < KillAt) return;
            try
            {
                // 100000 damage with a downward vector is dealt through the same prop-damage call,
                // naming the caster.
                Combat.DamageProp(prop, 100000, Vector3.down * 2f, caster);
                Plugin.Log.LogInfo("Reaper Death Seal dragged an object under.");
            }
            catch (Exception e) { Plugin.Log.LogError("Reaper Death Seal failed: " + e); }
            // The runner is destroyed whether or not the damage threw.
            Destroy(gameObject);
        }
    }
}
