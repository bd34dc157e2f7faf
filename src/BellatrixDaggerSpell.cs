using System.Collections.Generic;
using BepInEx.Configuration;
using Unity.Cinemachine;
using FMODUnity;
using JujutsuWand;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.Universal;
using YAPYAP;

namespace JujutsuWand
{
    // Strikes one foe with a silver dagger, then flies on to the next within reach until its uses run out. On its
    // last stop it lands and waits to be picked back up, and doing so returns the charge spent to use it.
    public class BellatrixDaggerSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // Filled in before base.Awake runs, so the base class already finds the spell data
            // set.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server runs the flight and the damage. Clients see it only through the
            // RpcPlayEffect calls below.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                Vector3 a, d;
                PokeAim.Get(casterPawn, out a, out d);
                // Aim range is kept between 3 and 80, whatever the config says.
                float aim = Mathf.Clamp(Cfg.BellatrixDaggerRange.Value, 3f, 80f);
                Combat.TargetHit aimed = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, a, d, aim, 0.6f);

                // Strike whatever it first finds - a mimic, a creature, a player or a breakable valuable - and then
                // fly on from there to the nearest within reach. Anything else it simply stops against.
                Combat.Victim first = null;
                // A player-controlled NPC is not struck as a monster. It falls through to the
                // player and obstacle checks.
                if (aimed.Npc != null && !Combat.IsPlayerControlled(aimed.Npc))
                    first = new Combat.Victim { Npc = aimed.Npc, Point = aimed.Npc.CenterPosition, Root = aimed.Npc.transform };
                else if (aimed.Player != null)
                    first = new Combat.Victim { Player = aimed.Player, Point = aimed.Point, Root = aimed.Player.transform };
                else if (aimed.Obstacle != null)
                {
                    NetworkPhysicsPropDestroy prop = aimed.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>();
                    // Only valuables count as a first target. Any other obstacle leaves first
                    // null, so the dagger just flies to the aim point and lands.
                    if (Combat.IsBreakable(prop, Combat.BreakValuables))
                        first = new Combat.Victim { Prop = prop, Point = aimed.Point, Root = prop.transform };
                }

                // It leaves the wand and arrives where it hit, so the trail begins at its tip
                Vector3 tip, where = PokeAim.WandTip(this, out tip) ? tip : a;
                // The runner gets its own GameObject and destroys it itself once the dagger lands,
                // is picked up or the round changes.
                GameObject o = new GameObject("MOD_BellatrixDagger");
                o.AddComponent<BellatrixDaggerRunner>().Init(this, casterPawn, NetworkcasterIdentity, where, first, aimed.Point);
            }
            catch (System.Exception e) { Plugin.Log.LogError("Silver Dagger failed: " + e); }
        }

        // The run lives in a runner, so it has to ask its spell to pass these on
        public void SvHop(Vector3 from, Vector3 to, float travel)
        { RpcPlayEffect((SpellEffectType)SpellEffectKind.BellatrixDaggerHop, to, new Quaternion(from.x, from.y, from.z, travel)); }

        /// <summary>
        /// Effect data rides in the Quaternion. Here x is yaw, y is linger seconds and z is the id.
        /// A float holds an int id exactly only up to 16,777,216.
        /// </summary>
        public void SvLand(Vector3 at, float yaw, float linger, int id)
        { RpcPlayEffect((SpellEffectType)SpellEffectKind.BellatrixDaggerLand, at, new Quaternion(yaw, linger, id, 0f)); }

        public void SvPicked(int id, Vector3 at)
        { RpcPlayEffect((SpellEffectType)SpellEffectKind.BellatrixDaggerPicked, at, new Quaternion(id, 0f, 0f, 0f)); }

        // Picking it up gives back the charge it spent
        public void GiveChargeBack() { SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + 1)); }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // The mod's own effect kinds share the game's SpellEffectType values through an int
            // cast.
            SpellEffectKind kind = (SpellEffectKind)(int)effectType;
            if (kind == SpellEffectKind.BellatrixDaggerHop)
            {
                // Unpacks what SvHop packed: xyz is the start point and w is the travel time.
                Vector3 from = new Vector3(rotation.x, rotation.y, rotation.z);
                Fx.BellatrixDaggerHop(from, position, rotation.w, spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            if (kind == SpellEffectKind.BellatrixDaggerLand)
            { Fx.BellatrixDaggerLand(position, rotation.x, rotation.y, Mathf.RoundToInt(rotation.z)); return; }
            if (kind == SpellEffectKind.BellatrixDaggerPicked)
            { Fx.BellatrixDaggerPicked(Mathf.RoundToInt(rotation.x), position); return; }
            // Any other kind goes to the base spell's own effects.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Knows which are taken, and refuses to strike one twice.
    internal class BellatrixDaggerRunner : MonoBehaviour
    {
        private BellatrixDaggerSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        /// <summary>
        /// Everything ever aimed at, by Victim.Key. Next() skips these, so nothing is struck twice.
        /// </summary>
        private readonly HashSet<Object> hit = new HashSet<Object>();

        private Vector3 at;
        private Combat.Victim target;
        private Vector3 aimPoint;
        private float arriveAt;
        private int hops;
        private bool landed;
        private Vector3 landSpot;
        private float lingerUntil;
        private int id;

        public void Init(BellatrixDaggerSpell spell, Pawn caster, NetworkIdentity casterId,
            Vector3 from, Combat.Victim first, Vector3 aimPoint)
        {
            this.spell = spell; this.caster = caster; this.casterId = casterId;
            at = from; this.aimPoint = aimPoint; id = BellatrixShared.NewId();
            // Both handlers are removed again in OnDestroy.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
            if (first != null) FlyTo(first);
            else
            {
                // Nothing struck: push on anyway, so it still lands somewhere instead of just going out
                Vector3 on = aimPoint;
                // No target is set, so when the dagger arrives, Update goes straight to Land at
                // the aim point.
                Send(at, on);
                arriveAt = Time.time + Travel(at, on);
                at = on;
            }
        }

        // Put the dagger away when the round ends
        private void Stop()
        {
            // Unity's null check: the handler may run on a runner whose object is already
            // destroyed.
            if (this != null) Object.Destroy(gameObject);
        }

        private float Travel(Vector3 a, Vector3 b)
        {
            // Seconds in flight is distance over speed, held between 0.05 and 3. For example, 20 m
            // at 40 m/s takes 0.5 s, and 100 m at 5 m/s would take 20 s but is cut to 3.
            return Mathf.Clamp(Vector3.Distance(a, b) / Mathf.Clamp(Cfg.BellatrixDaggerSpeed.Value, 5f, 120f), 0.05f, 3f);
        }

        private void Send(Vector3 a, Vector3 b)
        {
            if (spell != null) spell.SvHop(a, b, Travel(a, b));
        }

        private void FlyTo(Combat.Victim v)
        {
            target = v;
            // Marked on launch, not on arrival, so a later Next() cannot pick the same one while
            // it is in flight.
            hit.Add(v.Key);
            Vector3 to = v.Npc != null ? v.Npc.CenterPosition : v.Point;
            Send(at, to);
            arriveAt = Time.time + Travel(at, to);
            // Counts every target flown to, the first one included.
            at = to; hops++;
        }

        private void Update()
        {
            // If the server stops or the spell object is gone, the dagger just disappears.
            if (!NetworkServer.active || spell == null) { Object.Destroy(gameObject); return; }
            try
            {
                if (landed)
                {
                    if (Time.time > lingerUntil) { Object.Destroy(gameObject); return; }
                    if (caster != null && !caster.IsDead)
                    {
                        Vector3 d = caster.transform.position - landSpot;
                        float r = Mathf.Clamp(Cfg.BellatrixDaggerPickupRadius.Value, 0.3f, 5f);
                        // The radius is checked flat (x and z only), and the height gap must be
                        // under 2 m. With r = 1, a caster 0.8 m away counts, but not one a floor
                        // above.
                        if (new Vector2(d.x, d.z).sqrMagnitude <= r * r && Mathf.Abs(d.y) < 2f)
                        {
                            // The charge is given before the destroy, and the destroy ends the
                            // run, so one dagger returns at most one charge.
                            spell.GiveChargeBack();
                            spell.SvPicked(id, landSpot);
                            Plugin.Log.LogInfo("Silver Dagger picked back up: a charge came back.");
                            Object.Destroy(gameObject);
                        }
                    }
                    return;
                }

                if (Time.time < arriveAt) return;          // still in the air
                if (target != null)
                {
                    // Cleared here, so an empty Next() falls through to Land in this same frame.
                    Strike(target); target = null;

                    // Fly on to the next one within reach, if there is one and it still has uses
                    Combat.Victim next = hops < Mathf.Clamp(Cfg.BellatrixDaggerTargets.Value, 1, 6) ? Next() : null;
                    // With Targets at 3, that is the first strike plus two bounces. A killed NPC
                    // still used up its hop.
                    if (next != null) { FlyTo(next); return; }
                }
                Land();
            }
            catch (System.Exception e) { Plugin.Log.LogError("Silver Dagger failed: " + e); Object.Destroy(gameObject); }
        }

        private void Strike(Combat.Victim v)
        {
            // The push points away from the caster. If the caster is gone, it points away from the
            // dagger's current spot.
            Vector3 d = (v.Point - (caster != null ? caster.transform.position : at)).normalized;
            if (v.Npc != null)
            {
                // Already dead: no strike, but the hop still counts.
                if (v.Npc.IsKilled) return;
                v.Npc.CollisionHitThisFrame = false;   // or the net drops a hit it thinks came from the prop
            }
            // Strike() hurts all three - mimics, creatures and players - and breaks valuables, not furniture
            Combat.Strike(v, casterId, d,
                Mathf.Max(0, Cfg.BellatrixDaggerEnemyDamage.Value),
                Mathf.Max(0, Cfg.BellatrixDaggerPlayerDamage.Value),
                Mathf.Max(0, Cfg.BellatrixDaggerPropDamage.Value),
                4f);
        }

        // The nearest thing within reach that it has not struck and has line of sight to
        private Combat.Victim Next()
        {
            float reach = Mathf.Clamp(Cfg.BellatrixDaggerBounceRange.Value, 1f, 30f);
            Transform me = caster != null ? caster.transform : null;

            // Living things first - the point is to pick them off - then valuables within the same reach
            NpcBehaviour bestNpc = null; float best = float.MaxValue;
            foreach (NpcBehaviour npc in Combat.FindEnemies(at, reach))
            {
                if (npc == null || hit.Contains(npc) || Combat.IsPlayerControlled(npc)) continue;
                if (Combat.BlockedByWall(at, npc.CenterPosition, me, npc.transform)) continue;
                // Squared distances are enough to compare and need no square root.
                float dd = (npc.CenterPosition - at).sqrMagnitude;
                if (dd < best) { best = dd; bestNpc = npc; }
            }
            // Any monster in reach wins over a valuable, even a closer one.
            if (bestNpc != null) return new Combat.Victim { Npc = bestNpc, Point = bestNpc.CenterPosition, Root = bestNpc.transform };

            Combat.Victim bestProp = null; best = float.MaxValue;
            foreach (Combat.Victim v in Combat.GatherSphere(casterId, at, reach, Combat.BreakValuables))
            {
                if (v.Prop == null || v.Prop.isDestroyed || hit.Contains(v.Prop)) continue;
                if (!Combat.IsBreakable(v.Prop, Combat.BreakValuables)) continue;
                if (Combat.BlockedByWall(at, v.Point, me, v.Prop.transform)) continue;
                float dd = (v.Point - at).sqrMagnitude;
                if (dd < best) { best = dd; bestProp = v; }
            }
            return bestProp;
        }

        private void Land()
        {
            landed = true;
            // Raised 0.2 m so the floor search does not start inside the surface it hit.
            Vector3 top = at + Vector3.up * 0.2f;
            Vector3 spot = Combat.FloorBelow(top, null, 8f);
            Vector3 stand;
            // A chest's top counts as floor. Otherwise, a spot within 0.1 m of the start is taken
            // as no floor below. The dagger then vanishes unlanded and no charge can come back.
            if (Decoys.OnFloor(spot, 1.5f, out stand)) spot = stand;   // a chest is a flat floor
            else if ((spot - top).sqrMagnitude < 0.01f) { Object.Destroy(gameObject); return; }

            landSpot = spot;
            float seconds = Mathf.Clamp(Cfg.BellatrixDaggerLingerSeconds.Value, 0f, 120f);
            lingerUntil = Time.time + seconds;
            if (spell != null) spell.SvLand(landSpot, Random.Range(0f, 360f), seconds, id);
            // With linger at 0, the land effect still plays, but the dagger cannot be picked up.
            if (seconds <= 0f) Object.Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
