/*
 * Five server-cast spells, plus a runner that drives repeated strikes. Each spell does its
 * gameplay only on the server in OnSpellActivate, then sends one RPC whose effect code picks the
 * client visuals. The Quaternion argument of that RPC carries packed numbers, such as netIds,
 * durations, reach or a point, rather than a rotation. Each client-side override checks the code,
 * unpacks those fields and passes unknown codes to the base. Barrage hands its strikes to a
 * MonoBehaviour ticking in Update, Serious Punch defers its strike through JinwooKit.After, and
 * Punch and Bargain refund the charge when nothing is found.
 */
using System;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Normal Punch. Throws a heavy shove at whatever sits under the crosshair
    /// within reach: an enemy, a player (only with friendly fire on), or nearby
    /// props. Gives the charge back if nothing was in reach.
    /// </summary>
    public class SaitamaPunchSpell : Spell
    {
        /// <summary>
        /// The effect override compares incoming codes with this constant to choose between this
        /// spell's visuals and the base handler.
        /// </summary>
        private const int PunchEffect = Fx.SaitamaPunchCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // Looks up spellData only when none is assigned, and does so before base.Awake so the
            // base setup runs with it already set.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Hits happen only on the server. Clients return here after the base call and get the
            // visuals through the RPC below.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 aim);
                NetworkIdentity caster = NetworkcasterIdentity;

                // Config values are clamped before use: a reach of 25 becomes 10, and a force of
                // -5 becomes 0.
                float reach = Mathf.Clamp(Cfg.SaitamaPunchReach.Value, 1f, 10f);
                float force = Mathf.Clamp(Cfg.SaitamaPunchForce.Value, 0f, 120f);

                // Shove straight ahead and a touch up.
                Vector3 shove = (aim + Vector3.up * 0.3f).normalized;

                // Looks for one target along the aim up to reach. The shove above is the aim
                // raised by 0.3: a level aim (1,0,0) becomes (1,0.3,0), normalized to about
                // (0.958,0.287,0).
                Combat.TargetHit target = Combat.CastForTarget(caster, netIdentity, origin, aim, reach, 0.8f);
                Vector3 point;

                // An enemy wins over the other branches. A killed npc falls through to the player
                // and prop checks.
                if (target.Npc != null && !target.Npc.IsKilled)
                {
                    // Negative configured damage is floored at zero here and in every other damage
                    // argument.
                    JinwooKit.Hit(target.Npc, Mathf.Max(0,
                        Cfg.SaitamaPunchEnemyDamage.Value), shove, force, caster);
                    point = target.Npc.CenterPosition;
                }
                else if (target.Player != null)
                {
                    // With friendly fire off the player takes no damage, but the punch still
                    // counts as landed, so there is no refund and the effect plays at the hit
                    // point.
                    if (Cfg.FriendlyFire.Value)
                        Combat.HitPlayer(target.Player,
                            Mathf.Max(0, Cfg.SaitamaPunchPlayerDamage.Value), force,
                            shove, caster, true);
                    point = target.Point;
                }
                else
                {
                    // Counts props or bodies actually struck, so that an empty swing can be
                    // refunded.
                    int hit = 0;
                    // The sphere centre lies on the aim line at the nearer of reach and the
                    // distance to the cast point. With reach 3 and the point 5 m away, it sits 3 m
                    // out.
                    Vector3 where = origin + aim * Mathf.Min(reach,
                        Vector3.Distance(origin, target.Point));

                    // Victims with neither Prop nor Body are skipped. Strike gets zero enemy and
                    // player damage, so only prop damage applies in this branch.
                    foreach (Combat.Victim v in Combat.GatherSphere(caster, where,
                        1.2f, Combat.BreakValuables))
                        if (v.Prop != null || v.Body != null)
                            if (Combat.Strike(v, caster, shove, 0, 0,
                                Mathf.Max(0, Cfg.SaitamaPunchPropDamage.Value), force))
                                hit++;

                    // Returning before the RPC means a refunded punch shows no effect on clients.
                    if (hit == 0)
                    {
                        JinwooKit.Refund(this, "Normal Punch",
                            "nothing in reach");
                        return;
                    }
                    point = where;
                }

                // Chest-height point 0.4 m ahead along the flattened aim. It travels in the
                // quaternion's x, y, z with w 0, and the client reads it back as a Vector3.
                Vector3 muzzle = casterPawn.transform.position + Vector3.up * 1.2f
                               + JinwooKit.Flat(aim).normalized * 0.4f;
                RpcPlayEffect((SpellEffectType)PunchEffect, point,
                    new Quaternion(muzzle.x, muzzle.y, muzzle.z, 0f));
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed so a failed punch does not escape
                // activation.
                Plugin.Log.LogError("Normal Punch failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == PunchEffect)
            {
                // Rebuilds the muzzle point from x, y, z and draws the punch from there to the
                // impact position.
                SaitamaFx.Punch(new Vector3(rotation.x, rotation.y, rotation.z), position, 1f);
                Fx.Shake(position, 8f, 0.4f);
                // Without spellData, a default event reference is passed to the sound call.
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference),
                    position);
                return;
            }

            // Codes other than this spell's own go to the base handler.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Consecutive Normal Punches. For a few seconds, repeatedly strikes whatever
    /// is in front of the caster along his aim. Stops when the caster dies, the
    /// time runs out, or a round starts or ends.
    /// </summary>
    public class SaitamaBarrageSpell : Spell
    {
        private const int BarrageEffect = Fx.SaitamaBarrageCode;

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
                // Duration is clamped to 0.3–10 s. Reach is read and clamped again by the runner
                // on every strike.
                float seconds = Mathf.Clamp(Cfg.SaitamaBarrageSeconds.Value, 0.3f, 10f);

                // The runner lives on its own GameObject, so the barrage goes on after this method
                // returns and does not depend on the spell object.
                GameObject o = new GameObject("MOD_SaitamaBarrage");
                o.AddComponent<SaitamaBarrageRunner>().Init(casterPawn, seconds);

                // x, y and z carry the caster netId, the duration and the clamped reach for the
                // client visuals.
                RpcPlayEffect((SpellEffectType)BarrageEffect, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds,
                        Mathf.Clamp(Cfg.SaitamaBarrageReach.Value, 1f, 8f), 0f));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Consecutive Normal Punches failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == BarrageEffect)
            {
                // Finds the caster pawn from the netId in x. If it is not found, only the sound
                // plays.
                Pawn p = JinwooKit.CasterOf(this, rotation.x);
                if (p != null) SaitamaFx.Barrage(p, rotation.y, rotation.z);

                Fx.PlaySound(spellData != null ? spellData.castEvent : default(FMODUnity.EventReference),
                    position);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Created once per barrage cast. It holds the pawn and two timestamps and strikes from Update
    /// until it destroys itself.
    /// </summary>
    internal class SaitamaBarrageRunner : MonoBehaviour
    {
        private Pawn pawn;
        /// <summary>
        /// until is the absolute end time. next is the earliest time for the next strike and starts
        /// at 0, so the first Update strikes at once.
        /// </summary>
        private float until, next;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // A cast at time 100 lasting 2 s ends at 102.
            until = Time.time + seconds;

            // Round start or end stops a barrage that would otherwise run across the change.
            // OnDestroy removes both handlers.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            // Unity's null check keeps Destroy from being called on an object that is already
            // destroyed.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // Any of these conditions ends the barrage by destroying the object, which also runs
            // OnDestroy to unsubscribe.
            if (!NetworkServer.active || pawn == null || pawn.IsDead
                || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }

            if (Time.time < next) return;
            // The interval is read from config on each strike and clamped to 0.03–2 s. With 0.1, a
            // 2 s barrage strikes about 20 times, capped by the frame rate.
            next = Time.time + Mathf.Clamp(Cfg.SaitamaBarrageEvery.Value, 0.03f, 2f);

            float reach = Mathf.Clamp(Cfg.SaitamaBarrageReach.Value, 1f, 8f);
            // Falls back to the facing when the aim is near zero, and flattens the result so
            // strikes stay horizontal.
            Vector3 aim = JinwooKit.Flat(pawn.AimDirection.sqrMagnitude > 0.0001f
                ? pawn.AimDirection
                : pawn.transform.forward).normalized;

            Vector3 from = pawn.transform.position + Vector3.up * 1.1f;
            // The sphere is centred halfway out with radius 0.55 × reach. Reach 4 gives a 2 m
            // centre and a 2.2 m radius, covering from 0.2 m behind to 4.2 m ahead.
            Vector3 point = from + aim * reach * 0.5f;

            foreach (Combat.Victim v in Combat.GatherSphere(pawn.netIdentity, point,
                reach * 0.55f, Combat.BreakValuables))
            {
                // Skips any victim with scenery between the chest point and it.
                if (Combat.BlockedByWall(from, v.Point, pawn.transform, v.Root)) continue;

                // A slight 0.1 upward lift and a fixed force of 1.5 apply to every victim.
                // Per-kind damage comes from config.
                Combat.Strike(v, pawn.netIdentity, (aim + Vector3.up * 0.1f).normalized,
                    Mathf.Max(0, Cfg.SaitamaBarrageEnemyDamage.Value),
                    Mathf.Max(0, Cfg.SaitamaBarragePlayerDamage.Value),
                    Mathf.Max(0, Cfg.SaitamaBarragePropDamage.Value),
                    1.5f);

                // Resets the npc's CollisionHitThisFrame flag after each strike.
                if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
            }
        }

        private void OnDestroy()
        {
            // Unsubscribing here covers every way the runner ends: timeout, death, server loss or
            // a round event.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    /// <summary>
    /// Serious Side Hops. Shields the caster for a configured number of seconds
    /// and plays the hop effect on every client.
    /// </summary>
    public class SaitamaHopsSpell : Spell
    {
        private const int HopsEffect = Fx.SaitamaHopsCode;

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
                // The shield lasts 1–60 s. The same value goes to clients for the hop visuals.
                float seconds = Mathf.Clamp(Cfg.SaitamaHopsSeconds.Value, 1f, 60f);

                // The shield is added under the key "SaitamaHops" for the clamped duration.
                PlayerShield.Add(casterPawn, "SaitamaHops", seconds);
                // x carries the caster netId and y the duration.
                RpcPlayEffect((SpellEffectType)HopsEffect, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, 0f, 0f));

                Plugin.Log.LogInfo($"Serious Side Hops for {seconds:0}s.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Serious Side Hops failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == HopsEffect)
            {
                Pawn p = JinwooKit.CasterOf(this, rotation.x);
                // With no caster pawn found on this client, only the sound plays.
                if (p != null) SaitamaFx.Hops(p, rotation.y);

                Fx.PlaySound(spellData != null ? spellData.castEvent : default(FMODUnity.EventReference),
                    position);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Bargain Sense. Finds the most valuable loot still on the floor (active,
    /// not picked up, not destroyed), marks it for a while and shows its value.
    /// Gives the charge back if there is no loot left.
    /// </summary>
    public class SaitamaBargainSpell : Spell
    {
        private const int BargainEffect = Fx.SaitamaBargainCode;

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
                // Most valuable loose valuable on the floor right now.
                ValuableObject best = null;
                // Scans every ValuableObject in the scene on each cast, so the cost grows with the
                // number of valuables.
                foreach (ValuableObject v in UnityEngine.Object.FindObjectsByType<ValuableObject>(
                    FindObjectsSortMode.None))
                {
                    // Inactive objects count as gone.
                    if (v == null || !v.gameObject.activeInHierarchy) continue;

                    NetworkPuppetProp pup = v.GetComponentInParent<NetworkPuppetProp>();
                    // A valuable under a puppet prop that is not in the Unpickup state is skipped.
                    if (pup != null && pup.CurrentState.state != PropState.Unpickup) continue;

                    NetworkPhysicsPropDestroy destroy = v.GetComponentInParent<NetworkPhysicsPropDestroy>();
                    // Valuables whose destroyable parent is marked destroyed are skipped.
                    if (destroy != null && destroy.isDestroyed) continue;

                    // Strictly greater, so on a tie the first one found stays. The search order is
                    // unsorted.
                    if (best == null || v.Value > best.Value) best = v;
                }

                // The winner needs a NetworkIdentity in its parents, because clients locate the
                // marked item by that netId.
                NetworkIdentity bestIdentity = best != null
                    ? best.GetComponentInParent<NetworkIdentity>() : null;
                // Refunds both when no loot is left and when the best item has no identity. No
                // effect plays in either case.
                if (best == null || bestIdentity == null)
                {
                    JinwooKit.Refund(this, "Bargain Sense", "no loot left on the floor");
                    return;
                }

                // The marker lasts 3–300 s.
                float seconds = Mathf.Clamp(Cfg.SaitamaBargainSeconds.Value, 3f, 300f);

                // rotation: caster netid, target netid, seconds, prize value.
                RpcPlayEffect((SpellEffectType)BargainEffect, best.transform.position,
                    new Quaternion(casterPawn.netId, bestIdentity.netId,
                        seconds, best.Value));

                // Logged on the server only.
                Plugin.Log.LogInfo($"Bargain Sense: best loot is {best.name} ({best.Value}).");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Bargain Sense failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == BargainEffect)
            {
                // The beam follows the item, not the spot it was found at.
                Transform target = MobFx.TargetOf((uint)Mathf.RoundToInt(rotation.y));

                // y holds the target netId as a float, rounded back to a uint above. z is the
                // marker duration.
                SaitamaFx.Bargain(position, target, rotation.z);

                // The value rides in w. A worth of zero or less shows just "Bargain!".
                int worth = Mathf.RoundToInt(rotation.w);
                JinwooKitScreenMarker.Show(position + Vector3.up, target,
                    worth > 0 ? "Bargain! " + worth : "Bargain!", SaitamaFx.Gold, rotation.z);

                Fx.PlaySound(spellData != null ? spellData.castEvent : default(FMODUnity.EventReference),
                    position);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Serious Punch. Shields the caster during a short wind-up, then strikes
    /// everything in a line ahead of him, as far as the way is free.
    /// </summary>
    public class SaitamaSeriousSpell : Spell
    {
        /// <summary>
        /// Two codes: the wind-up plays at cast time, and the blast plays when the delayed strike
        /// lands.
        /// </summary>
        private const int WindUpEffect = Fx.SaitamaSeriousCode;
        private const int SeriousEffect = Fx.SaitamaSeriousBlastCode;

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
                // The wind-up is clamped to 0–3 s. At 0 the strike is still scheduled through
                // After.
                float windup = Mathf.Clamp(Cfg.SaitamaSeriousWindup.Value, 0f, 3f);

                // Caster, identity and this are copied to locals for the delayed delegate, which
                // runs after this method has returned.
                Pawn caster = casterPawn;
                NetworkIdentity casterIdentity = NetworkcasterIdentity;
                SaitamaSeriousSpell self = this;

                // The shield outlasts the wind-up by 0.5 s: a 1.2 s wind-up gives 1.7 s.
                PlayerShield.Add(caster, "SaitamaSerious", windup + 0.5f);
                RpcPlayEffect((SpellEffectType)WindUpEffect, caster.transform.position,
                    new Quaternion(caster.netId, windup, 0f, 0f));

                JinwooKit.After(windup, delegate
                {
                    // If the caster is gone or dead by then, nothing happens: no strike, no blast
                    // effect and no refund.
                    if (caster == null || caster.IsDead) return;

                    // Aim is read again at strike time, so turning during the wind-up changes the
                    // direction.
                    PokeAim.Get(caster, out _, out Vector3 aim);
                    Vector3 forward = JinwooKit.Flat(aim);
                    // A near-zero flattened aim, such as looking straight up or down, falls back
                    // to the body's facing.
                    if (forward.sqrMagnitude < 0.0001f)
                        forward = JinwooKit.Flat(caster.transform.forward);
                    forward.Normalize();

                    // The line starts at chest height.
                    Vector3 point = caster.transform.position + Vector3.up * 1.1f;
                    float width = Mathf.Clamp(Cfg.SaitamaSeriousWidth.Value, 0.5f, 8f);

                    // How far the punch can travel before scenery stops it.
                    float distance = Mathf.Clamp(Combat.FreeDistance(point, forward,
                        Mathf.Clamp(Cfg.SaitamaSeriousLength.Value, 3f, 80f), 0.5f,
                        caster.transform), 2f, 80f);

                    // The free distance is clamped to at least 2 m, so a wall 1 m ahead still
                    // gives a 2 m line. The configured length is capped at 80.
                    Vector3 end = point + forward * distance;

                    int hit = 0;
                    // The capsule starts 0.5 m ahead of the chest point, so the caster's own
                    // position is not at its start.
                    foreach (Combat.Victim v in Combat.GatherCapsule(casterIdentity,
                        point + forward * 0.5f, end, width, Combat.BreakValuables))
                    {
                        // Each victim is pushed along forward with a 0.3 lift and a fixed force of
                        // 60. Strike's result counts the hits for the log.
                        if (Combat.Strike(v, casterIdentity,
                            (forward + Vector3.up * 0.3f).normalized,
                            Mathf.Max(0, Cfg.SaitamaSeriousEnemyDamage.Value),
                            Mathf.Max(0, Cfg.SaitamaSeriousPlayerDamage.Value),
                            Mathf.Max(0, Cfg.SaitamaSeriousPropDamage.Value),
                            60f))
                            hit++;
                    }

                    // If the spell object was destroyed during the wind-up, the strike still lands
                    // but no blast effect is sent.
                    if (self != null)
                        self.RpcPlayEffect((SpellEffectType)SeriousEffect, point,
                            new Quaternion(forward.x, forward.z, distance, width));

                    // Logged on the server with the hit count and the line length.
                    Plugin.Log.LogInfo($"Serious Punch hit {hit} thing(s) over {distance:0} m.");
                });
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Serious Punch failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // One override serves both codes of this spell.
            int kind = (int)effectType;

            if (kind == WindUpEffect)
            {
                // x carries the caster netId and y the wind-up duration.
                Pawn p = JinwooKit.CasterOf(this, rotation.x);
                if (p != null) SaitamaFx.Windup(p, rotation.y);

                Fx.PlaySound(spellData != null ? spellData.castEvent : default(FMODUnity.EventReference),
                    position);
                return;
            }

            if (kind == SeriousEffect)
            {
                // The direction is rebuilt from the x and z stored in x and y. z and w carry the
                // distance and the width.
                SaitamaFx.Serious(position, new Vector3(rotation.x, 0f, rotation.y),
                    rotation.z, rotation.w);
                // Shake strength grows with the line length: a 30 m blast shakes at 50.
                Fx.Shake(position, rotation.z + 20f, 1f);

                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference),
                    position);
                return;
            }

            // Codes other than the wind-up and blast go to the base handler.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
