/*
 * Sets a black flame on whatever is under the crosshair and burns it over time, all on the server.
 * The spell casts once from the caster's eye and picks a victim in a fixed order: a monster, then
 * a player when friendly fire is on, then a breakable prop. If nothing qualifies, the spent charge
 * goes back. Otherwise an AmaterasuRunner on its own GameObject deals the damage and ends the
 * burn, and through SvExtinguish it sends the end effect to clients. Both effect RPCs carry the
 * target's netId and the burn time in the components of a Quaternion rather than a rotation.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Amaterasu: a black flame under the crosshair that burns whatever it is set on...
    /// monster, player, or breakable object... until it burns out. With nothing that can burn,
    /// the charge is returned.
    /// </summary>
    public class SasukeAmaterasuSpell : Spell
    {
        /// <summary>
        /// Casting the effect codes to SpellEffectType lets them travel through the base
        /// RpcPlayEffect, and the override below picks them out again.
        /// </summary>
        private const SpellEffectType AmaterasuEffect = (SpellEffectType)Fx.AmaterasuCode;
        private const SpellEffectType AmaterasuEndEffect = (SpellEffectType)Fx.AmaterasuEndCode;

        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            // spellData is filled from the store before base.Awake runs, so the base class sees it
            // set.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server picks targets and deals damage; clients return here after the base
            // call.
            if (!NetworkServer.active || casterPawn == null)
                return;

            try
            {
                Vector3 eye, aim;
                PokeAim.Get(casterPawn, out eye, out aim);
                // The range is at least 3 even if the config holds a smaller value.
                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, this.netIdentity,
                    eye, aim, Mathf.Max(3f, Cfg.AmaterasuRange.Value), 0.8f);

                NetworkIdentity victim = null;
                // The else-if chain sets the priority. When a player is hit but friendly fire is
                // off, the chain falls through to the obstacle check.
                if (hit.Npc != null)
                {
                    victim = hit.Npc.netIdentity;
                }
                else if (hit.Player != null && Cfg.FriendlyFire.Value)
                {
                    // The hit collider may sit on a child object, so the Pawn is looked up in the
                    // parents.
                    Pawn targetPawn = hit.Player.GetComponentInParent<Pawn>();
                    if (targetPawn != null) victim = targetPawn.netIdentity;
                }
                else if (hit.Obstacle != null)
                {
                    NetworkPhysicsPropDestroy prop = hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>();
                    if (Combat.IsBreakable(prop, Combat.BreakValuables)) victim = prop.netIdentity;
                }

                if (victim == null)
                {
                    // The refund adds at least one charge and never goes past MaxCharges. For
                    // example, with MaxCharges 3, currentCharges 2 and chargePerCast 1, charges
                    // become 3.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Amaterasu: nothing that can burn under the crosshair, charge returned.");
                    return;
                }

                // The burn time is clamped to between 1 and 600 seconds. The runner also caps it
                // at 8 seconds for players.
                float maxSeconds = Mathf.Clamp(Cfg.AmaterasuMaxSeconds.Value, 1f, 600f);
                AmaterasuRunner.Begin(this, NetworkcasterIdentity, victim, maxSeconds);
                // x carries the victim's netId as a float and y the burn time. The client rounds x
                // back to a uint.
                RpcPlayEffect(AmaterasuEffect, hit.Point,
                    new Quaternion(victim.netId, maxSeconds, 0f, 0f));
                Plugin.Log.LogInfo("Amaterasu set " + victim.name + " alight.");
            }
            catch (Exception ex)
            {
                // A failure is logged, not rethrown, and no charge is refunded on this path.
                Plugin.Log.LogError("Amaterasu failed: " + ex);
            }
        }

        /// <summary>
        /// Called by the runner's Finish on the server. It broadcasts the end effect, which is
        /// keyed by the target's id in x.
        /// </summary>
        public void SvExtinguish(uint id, Vector3 at)
        {
            RpcPlayEffect(AmaterasuEndEffect, at, new Quaternion(id, 0f, 0f, 0f));
        }

        /// <summary>
        /// Runs on every client. The two codes are compared as ints; any other effect type goes on
        /// to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int type = (int)effectType;
            if (type == (int)AmaterasuEffect)
            {
                // The impact sound comes from spellData when it is set; otherwise an empty
                // EventReference is passed.
                Fx.Amaterasu((uint)Mathf.RoundToInt(rotation.x), rotation.y, position,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                return;
            }
            if (type == (int)AmaterasuEndEffect)
            {
                Fx.AmaterasuEnd((uint)Mathf.RoundToInt(rotation.x));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// The live black flame. Poll-based so death, timeout, and destruction of the target all
    /// end the effect the same way.
    /// </summary>
    internal class AmaterasuRunner : MonoBehaviour
    {
        /// <summary>
        /// The spell that started the burn. Finish calls back into it so the end effect is sent.
        /// </summary>
        private SasukeAmaterasuSpell spell;
        private NetworkIdentity caster;
        private NetworkIdentity target;
        /// <summary>
        /// The netId is copied when the burn starts, so Finish can still name the target after the
        /// target object is gone.
        /// </summary>
        private uint id;
        private NpcBehaviour npc;
        private Pawn player;
        private NetworkPhysicsPropDestroy prop;
        /// <summary>
        /// until is the deadline for the whole burn, and next is the time of the next half-second
        /// damage tick.
        /// </summary>
        private float until;
        private float next;
        /// <summary>
        /// carry holds fractional damage between ticks; dealt is the running total, which is only
        /// logged.
        /// </summary>
        private float carry;
        private int dealt;

        /// <summary>
        /// Only one of npc, player and prop gets set, in that priority, and each is read from the
        /// target object itself, not its parents. Player burns are capped at 8 seconds. The first
        /// tick comes half a second after the start.
        /// </summary>
        public static void Begin(SasukeAmaterasuSpell spell, NetworkIdentity caster, NetworkIdentity target, float maxSeconds)
        {
            AmaterasuRunner runner = new GameObject("MOD_AmaterasuRunner").AddComponent<AmaterasuRunner>();
            runner.spell = spell;
            runner.caster = caster;
            runner.target = target;
            runner.id = target.netId;
            runner.npc = target.GetComponent<NpcBehaviour>();
            runner.player = runner.npc == null ? target.GetComponent<Pawn>() : null;
            runner.prop = runner.npc == null && runner.player == null ? target.GetComponent<NetworkPhysicsPropDestroy>() : null;
            runner.until = Time.time + (runner.player != null ? Mathf.Min(maxSeconds, 8f) : maxSeconds);
            runner.next = Time.time + 0.5f;
        }

        private const float PlayerBurnSeconds = 8f;

        private void Update()
        {
            // If the server stops, the runner removes itself without sending the end effect.
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }
            // Any of these ends the burn: the target is gone, time is up, the monster is killed,
            // the player is dead, friendly fire was turned off mid-burn, the prop is destroyed, or
            // the target has none of the three components.
            if (target == null || Time.time >= until || (npc != null && npc.IsKilled)
                || (player != null && (player.IsDead || !Cfg.FriendlyFire.Value)) || (prop != null && prop.isDestroyed)
                || (npc == null && player == null && prop == null))
            {
                Finish();
                return;
            }
            if (Time.time < next) return;
            // Ticks are spaced 0.5 seconds apart, measured from the frame that runs them.
            next = Time.time + 0.5f;

            try
            {
                float dps = npc != null ? Cfg.AmaterasuEnemyDps.Value
                    : player != null ? Cfg.AmaterasuPlayerDps.Value : Cfg.AmaterasuPropDps.Value;
                // The damage per tick is dps times 0.5, added to carry, and only whole points are
                // dealt. For example, with dps 3: the first tick gives carry 1.5, deals 1 and
                // leaves 0.5; the second gives 2.0 and deals 2, so 3 per second. A negative dps
                // counts as 0, and the burn then just runs until an end condition.
                carry += Mathf.Max(0, dps) * 0.5f;
                int dmg = Mathf.FloorToInt(carry);
                if (dmg <= 0) return;
                carry -= dmg;
                dealt += dmg;

                if (npc != null)
                {
                    // The monster gets a small upward push direction with the damage, and the
                    // caster is credited with the hit.
                    npc.OnHit(dmg, Vector3.up * 0.05f, false, caster);
                    npc.CollisionHitThisFrame = true;
                }
                else if (player != null)
                {
                    Combat.HitPlayer(player.Hurtbox, dmg, 0f, Vector3.up, caster, false);
                }
                else if (prop != null)
                {
                    Combat.DamageProp(prop, dmg, Vector3.zero, caster);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Amaterasu failed: " + ex);
                // An exception during a tick ends the burn the normal way, so clients still get
                // the end effect.
                Finish();
            }
        }

        private void Finish()
        {
            // If the target object is gone, the end effect is sent at the origin. Clients find the
            // flame by id, not by position.
            Vector3 at = target != null ? target.transform.position : Vector3.zero;
            if (spell != null) spell.SvExtinguish(id, at);
            Plugin.Log.LogInfo("Amaterasu burned out after " + dealt + " damage.");
            Destroy(gameObject);
        }
    }
}
