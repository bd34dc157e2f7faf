using System;
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    // ============================================================
    //  PAIN CHAKRA GRAVITATIONAL - two spells (push / pull), each a normal spell you wind up,
    //  fire and cancel. Both are instant shockwaves from around the caster, and the sphere is
    //  drawn there.
    // ============================================================

    internal static class PainHelpers
    {
        // The furthest point on the way to `want` that a victim can actually stand on, short of
        // any wall in between; failing that, where it already is.
        public static Vector3 Reachable(Vector3 from, Vector3 want, Transform casterRoot, Transform victim)
        {
            Vector3 flat = want - from;
            flat.y = 0f;
            float wanted = flat.magnitude;
            // Under 0.3m on the flat is treated as no move at all.
            if (wanted < 0.3f) return from;

            Vector3 dir = flat / wanted;
            float free = Combat.FreeDistance(from + Vector3.up * 0.8f, dir, wanted, 0.35f, casterRoot);
            // Stops 0.5m short of the first obstacle in the 0.35-radius sweep.
            float reach = Mathf.Min(wanted, Mathf.Max(0f, free - 0.5f));
            for (int i = 0; i < 4; i++)
            {
                // Tries 100%, 75%, 50% and 25% of the free distance; e.g. a 8m reach tests 8, 6, 4
                // and 2m, and stops at the first step under 0.3m.
                float step = reach * (1f - 0.25f * i);
                if (step < 0.3f) break;
                Vector3 spot = from + dir * step;
                Vector3 floor;
                // The floor has to lie within 2.5m in height and be in clear line from the start,
                // or a victim could land on a ledge above or below or behind a wall.
                if (Decoys.OnFloor(spot, 2f, out floor) && Mathf.Abs(floor.y - spot.y) < 2.5f
                    && !Combat.BlockedByWall(from + Vector3.up * 0.8f, floor + Vector3.up * 0.8f, casterRoot, victim))
                    return floor;
            }
            return from;
        }

        public static float MassOf(NpcBehaviour npc)
        {
            Rigidbody rb = npc != null ? npc.Rigidbody : null;
            // With no rigidbody, a mass of 10 is assumed; a real mass is raised to at least 1 so
            // the force scaling never reaches zero.
            if (rb == null) return 10f;
            return Mathf.Max(1f, rb.mass);
        }

        // A loose body the pulse may move: not held, not a puppet in use, not too heavy, and not
        // part of a player or a monster.
        public static Rigidbody MovableBody(Combat.Victim v)
        {
            Rigidbody rb = v.Body;
            if (v.Prop != null)
            {
                if (v.Prop.isDestroyed || v.Prop.IsInInventory()) return null;
                var puppet = v.Prop.GetComponent<NetworkPuppetProp>();
                // A puppet prop in any state other than the default is taken to be in use and left
                // alone.
                if (puppet != null && puppet.CurrentState.state != default(PropState)) return null;
                rb = v.Prop.GetComponent<Rigidbody>();
                if (rb == null) rb = v.Prop.GetComponentInChildren<Rigidbody>();
            }
            // Kinematic bodies and anything over 300 mass are never moved.
            if (rb == null || rb.isKinematic || rb.mass > 300f) return null;
            // Bodies belonging to a player or a monster are moved by their own code, not here.
            if (rb.GetComponentInParent<Pawn>() != null || rb.GetComponentInParent<NpcBehaviour>() != null)
                return null;
            return rb;
        }
    }

    // Shockwave around the caster: players, monsters and loose objects are thrown along the
    // outward direction with an upward kick, and breakable props within the shatter radius
    // shatter instead.
    public class PainAlmightyPushSpell : Spell
    {
        // It fires (or cancels) the moment the wind-up ends: holding it once is enough.
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // The spell data is filled in before base.Awake, which may read it.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || !casterPawn) return;

            try
            {
                NetworkIdentity casterId = NetworkcasterIdentity;
                Transform caster = casterPawn.transform;
                Vector3 origin = caster.position;
                float size = Mathf.Clamp(caster.lossyScale.y, 0.2f, 3f);
                float radius = Mathf.Clamp(Cfg.PainPushRadius.Value, 1f, 40f);
                float breakR = Mathf.Clamp(Cfg.PainPushShatterRadius.Value, 0f, radius);
                float reachSp = Mathf.Clamp(Cfg.PainPushDistance.Value, 0f, 30f);
                int enemyDmg = Mathf.Max(0, Cfg.PainPushEnemyDamage.Value);
                int playerDmg = Mathf.Max(0, Cfg.PainPushPlayerDamage.Value);
                int propDmg = Mathf.Max(0, Cfg.PainPushPropDamage.Value);
                float force = Mathf.Clamp(Cfg.PainPushForce.Value, 0f, 200f);

                Vector3 forward = DomainHelpers.Flat(caster.forward);
                int pushed = 0, thrown = 0, smashed = 0, toppled = 0;
                Vector3 from = origin + Vector3.up * 1.0f * size;

                // Outward from the pulse, not from this exact impact point. Throwing something
                // sideways because it happened to be struck near its edge looks random.
                foreach (var v in Combat.GatherSphere(casterId, origin + Vector3.up * 0.9f * size, radius, true))
                {
                    // Walls shelter what is behind them from both the hit and the throw.
                    if (Combat.BlockedByWall(from, v.Point, caster, v.Root)) continue;

                    Vector3 flat = v.Point - origin;
                    flat.y = 0f;
                    float dist = flat.magnitude;
                    // Something right at the centre is thrown the way the caster faces.
                    Vector3 outward = dist > 0.05f ? flat / dist : forward;
                    Vector3 kick = (outward + Vector3.up * 0.35f).normalized;

                    if (v.Npc != null)
                    {
                        NpcBehaviour n = v.Npc;
                        if (n.IsKilled || PainPlanetaryRunner.IsCaught(n)) continue;
                        // Throw distance fades from full at the centre to half at the edge.
                        float throwDist = reachSp * Mathf.Lerp(1.0f, 0.5f, Mathf.Clamp01(dist / radius));
                        Combat.HitNpc(n, enemyDmg, kick, 0f, casterId);
                        thrown++;
                        if (n.IsKilled || throwDist < 0.3f) continue;

                        // "Throw" rather than just applying force in a straight line: that
                        // looked like the thing had been shoved, not flung.
                        Vector3 at = n.transform.position;
                        Vector3 to = PainHelpers.Reachable(at, at + outward * throwDist, caster, n.transform);
                        // Protected monsters, or a drag that cannot start, fall back to a plain
                        // impulse scaled by mass.
                        if (Combat.IsProtectedNpc(n) || !PainDragRunner.Begin(n, to, 0.42f, 0.9f, 0.8f))
                            n.AddForce(kick * throwDist * 5f
                                       * PainHelpers.MassOf(n));
                        continue;
                    }

                    if (v.Player != null)
                    {
                        // Players are affected only with friendly fire on.
                        if (!Cfg.FriendlyFire.Value) continue;
                        if (playerDmg > 0) Combat.HitPlayer(v.Player, playerDmg, force, kick, casterId, true);
                        else
                        {
                            var p = v.Player.GetComponentInParent<Pawn>();
                            if (p) p.SvAddExternalImpulse(kick * force);
                        }
                        pushed++;
                        continue;
                    }

                    // Props and map geometry: smash what's breakable within the shatter
                    // radius, relocate anything that can actually be picked up.
                    if (v.Prop != null && !v.Prop.isDestroyed)
                    {
                        // The shatter radius is kept at or below the push radius. 100000 damage is
                        // enough to break anything breakable.
                        if (dist <= breakR && Combat.IsBreakable(v.Prop, Combat.BreakValuables))
                        {
                            Combat.DamageProp(v.Prop, 100000, kick * force * 0.5f, casterId);
                            smashed++;
                            continue;
                        }
                        // Anything that isn't a valuable also takes the lesser prop damage.
                        if (propDmg > 0 && v.Prop.GetComponent<ValuableObject>() == null)
                            Combat.DamageProp(v.Prop, propDmg, kick * force * 0.5f, casterId);
                    }
                    Rigidbody rb = PainHelpers.MovableBody(v);
                    if (rb != null)
                    {
                        // Less force with range of the blast, on top of the mass clamp.
                        float teleFactor = Mathf.Lerp(1.0f, 0.45f, Mathf.Clamp01(dist / radius));
                        rb.AddForce(kick * GameManager.GetMassClampedForce(force * teleFactor, rb.mass), ForceMode.Impulse);
                        toppled++;
                    }
                }

                // The Quaternion carries no rotation here; it just carries radius, shatter radius
                // and size to the clients.
                RpcPlayEffect((SpellEffectType)Fx.PainPushCode, origin, new Quaternion(radius, breakR, size, 0f));
                Plugin.Log.LogInfo($"Almighty Push: threw {thrown} monster(s), {pushed} player(s) and {toppled} object(s), smashed {smashed}.");
            }
            catch (Exception e) { Plugin.Log.LogError("Almighty Push failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Only this effect ID is handled here; every other one goes to the base spell.
            if ((int)effectType == Fx.PainPushCode)
            {
                Transform caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
                Vector3 pos = position;
                // Unpacks the fields the server packed into the Quaternion.
                float r = rotation.x, breakR = rotation.y, size = rotation.z; Transform c = caster;
                var impact = spellData != null ? spellData.impactEvent : default(EventReference);
                Fx.PainPush(pos, r, breakR, size, c, impact);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Pull toward the caster: monsters are dragged in to a short standoff, players are yanked
    // inward, and loose objects are gathered and lobbed toward the caster together.
    public class PainUniversalPullSpell : Spell
    {
        // It fires (or cancels) the moment the wind-up ends: holding it once is enough.
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || !casterPawn) return;

            try
            {
                NetworkIdentity casterId = NetworkcasterIdentity;
                Transform caster = casterPawn.transform;
                Vector3 origin = caster.position;
                float size = Mathf.Clamp(caster.lossyScale.y, 0.2f, 3f);
                float radius = Mathf.Clamp(Cfg.PainPullRadius.Value, 1f, 50f);
                int enemyDmg = Mathf.Max(0, Cfg.PainPullEnemyDamage.Value);
                int playerDmg = Mathf.Max(0, Cfg.PainPullPlayerDamage.Value);
                float playerForce = Mathf.Clamp(Cfg.PainPullPlayerForce.Value, 0f, 100f);
                bool objects = Cfg.PainPullObjects.Value;

                // Monsters and players are pulled at once. Props and loose bodies are gathered
                // below and handed over together.
                int pushed = 0, thrown = 0, lobbed = 0;
                var lobValuables = new List<Rigidbody>();
                Vector3 from = origin + Vector3.up * 1.0f * size;

                // Toward the pulse, rather than toward the exact point it happened to graze.
                foreach (var v in Combat.GatherSphere(casterId, origin + Vector3.up * 0.9f * size, radius,
                                                      true))
                {
                    if (Combat.BlockedByWall(from, v.Point, caster, v.Root)) continue;

                    Vector3 flat = origin - v.Point;
                    flat.y = 0f;
                    float dist = flat.magnitude;
                    // A point right at the origin is pulled back along the caster's facing.
                    Vector3 inward = dist > 0.05f ? flat / dist : -DomainHelpers.Flat(caster.forward);

                    if (v.Npc != null)
                    {
                        NpcBehaviour n = v.Npc;
                        if (n.IsKilled || PainPlanetaryRunner.IsCaught(n)) continue;
                        Combat.HitNpc(n, enemyDmg, (inward + Vector3.up * 0.15f).normalized, 0f, casterId);
                        pushed++;
                        // Pulled toward the caster, but carried to a point the AI can actually
                        // reach rather than across a gap it can't path around.
                        if (!n.IsKilled && dist >= 2.6f * size)
                        {
                            Vector3 at = n.transform.position;
                            float ang = UnityEngine.Random.Range(-28f, 28f);
                            Vector3 side = Quaternion.Euler(0f, ang, 0f) * -inward;
                            // Each one lands within 28 degrees of its own line, 1.8 to 2.7 x size
                            // from the caster, so they don't stack up on one spot.
                            Vector3 want = origin + side
                                * UnityEngine.Random.Range(1.8f, 2.7f) * size;
                            Vector3 to = PainHelpers.Reachable(at, want, caster, n.transform);
                            // Drag time is distance / 22, kept within 0.28..0.65s; e.g. 11m takes
                            // 0.5s.
                            float t = Mathf.Clamp(Vector3.Distance(at, to) / 22f,
                                                  0.28f, 0.65f);
                            if (Combat.IsProtectedNpc(n) || !PainDragRunner.Begin(n, to, t, 0.5f, 0.6f))
                                n.AddForce((inward + Vector3.up * 0.2f).normalized
                                           * Mathf.Max(0f, dist - 2.5f) * 5f * PainHelpers.MassOf(n));
                        }
                    }
                    else if (v.Player != null)
                    {
                        if (!Cfg.FriendlyFire.Value) continue;
                        Vector3 dir = (inward + Vector3.up * 0.35f).normalized;
                        if (playerDmg > 0) Combat.HitPlayer(v.Player, playerDmg, playerForce, dir, casterId, true);
                        else
                        {
                            var p = v.Player.GetComponentInParent<Pawn>();
                            if (p) p.SvAddExternalImpulse(dir * playerForce);
                        }
                        thrown++;
                    }
                    else if (objects)
                    {
                        // Loose objects not already right next to the caster are collected once
                        // each and lobbed together below.
                        Rigidbody rb = PainHelpers.MovableBody(v);
                        // Things already within 1.5 x size of the caster are not lobbed; Contains
                        // keeps a body reached through more than one collider from being queued
                        // twice.
                        if (rb != null && !lobValuables.Contains(rb) && dist > 1.5f * size)
                            lobValuables.Add(rb);
                    }
                }

                if (lobValuables.Count > 0) lobbed = PainLobRunner.Begin(lobValuables, caster, size);

                // Radius and size travel in the Quaternion's x and y.
                RpcPlayEffect((SpellEffectType)Fx.PainPullCode, origin, new Quaternion(radius, size, 0f, 0f));
                Plugin.Log.LogInfo($"Universal Pull: yanked {pushed} monster(s), {thrown} player(s) and {lobbed} object(s).");
            }
            catch (Exception e) { Plugin.Log.LogError("Universal Pull failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.PainPullCode)
            {
                Transform caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
                Vector3 pos = position;
                float r = rotation.x, size = rotation.y; Transform c = caster;
                var impact = spellData != null ? spellData.impactEvent : default(EventReference);
                Fx.PainPull(pos, r, size, c, impact);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
