/*
 * Kamui is run on the server from one instant spell. A cast either brings back a teammate already
 * held by a KakashiDimensionRunner, sends an aimed teammate there, or hands a monster or breakable
 * prop to a KakashiKamuiRunner. That runner waits out the pull-in time, then kills the monster or
 * breaks the prop. Clients only see the result through RpcPlayEffect, whose Quaternion carries the
 * target's netId, the pull time and a monster/object flag instead of a rotation. A cast that finds
 * no valid target refunds its charge.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    #region KakashiKamui- Kakashi's Tri-Tomoe (Kamui)

    // Instant. Aim and cast: a teammate is sent to the Kamui dimension, and casting
    // again brings them back. A monster or a breakable object is swallowed after a
    // short pull. Server work; a cast that finds nothing returns its charge.
    public class KakashiKamuiSpell : Spell
    {
        /// <summary>
        /// Saved at every activation, kept only after a bring-back, and restored on deactivation.
        /// </summary>
        private readonly FreeRecast free = new FreeRecast();

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            free.Restore(this);
        }

        // On the host, allow the cast when the caster has a captured teammate.
        public override bool CanCast()
        {
            // While the host caster holds a teammate, base.CanCast is skipped and only casting,
            // cooldown and initialization are checked, so the bring-back cast stays available.
            Pawn me = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            if (NetworkServer.active && NetworkcasterIdentity != null
                && KakashiDimensionRunner.For(me) != null) return !isCasting && !IsOnCooldown && isInitialized;
            return base.CanCast();
        }

        public override void OnSpellActivate()
        {
            free.Save(this);
            base.OnSpellActivate();
            // Only the server picks targets; clients get visuals from the RPC alone.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // A teammate already in the Kamui dimension: this cast brings them back.
                KakashiDimensionRunner trapped = KakashiDimensionRunner.For(casterPawn);
                if (trapped != null)
                {
                    trapped.BringBack();
                    free.Keep(this);
                    Plugin.Log.LogInfo("Kamui: teammate brought back from the Kamui dimension.");
                    return;
                }

                Vector3 origin, forward;
                PokeAim.Get(casterPawn, out origin, out forward);
                NetworkIdentity owner = NetworkcasterIdentity;
                // The pull time is clamped to 0.5–6 s (a setting of 10 gives 6), and the range is
                // at least 3 m.
                float suck = Mathf.Clamp(Cfg.KakashiKamuiSeconds.Value, 0.5f, 6f);
                float range = Mathf.Max(3f, Cfg.KakashiKamuiRange.Value);

                if (Cfg.KakashiKamuiTeammates.Value)
                {
                    Combat.TargetHit player = Combat.CastForTarget(owner, netIdentity, origin, forward, range, 0.4f);
                    Pawn pl = player.Player != null ? player.Player.GetComponentInParent<Pawn>() : null;
                    // players only, no bots
                    if (pl != null && pl != casterPawn && !pl.IsDead
                        && pl.GetComponent<PawnAIFollower>() == null
                        && KakashiDimensionRunner.Begin(this, casterPawn, pl, suck))
                    {
                        Plugin.Log.LogInfo("Kamui: " + pl.PlayerName + " sent to the Kamui dimension.");
                        return;
                    }
                }

                Combat.TargetHit hit = Combat.CastForMonster(owner, netIdentity, origin, forward, range, 1f);
                if (hit.Npc != null)
                {
                    NpcBehaviour npc = hit.Npc;
                    // A protected monster or one without a network identity refunds the charge
                    // instead of starting a run.
                    if (npc.netIdentity == null || Combat.IsProtectedNpc(npc)) { Refund("that monster can't be taken"); return; }
                    KakashiKamuiRunner.Begin(npc, null, owner, suck);
                    // Payload: x = monster netId, y = pull seconds, z = 0 for a monster.
                    RpcPlayEffect((SpellEffectType)Fx.Kind.KakashiKamui, npc.CenterPosition, new Quaternion(npc.netId, suck, 0f, 0f));
                    Plugin.Log.LogInfo("Kamui on " + npc.name + ".");
                    return;
                }
                NetworkPhysicsPropDestroy prop = hit.Obstacle != null ? hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>() : null;
                // With no prop on the hit collider, the nearest breakable within 0.8 m of the hit
                // point is tried.
                if (prop == null) prop = Combat.NearestBreakable(hit.Point, 0.8f, Combat.BreakValuables);
                if (prop == null || prop.netIdentity == null || !Combat.IsBreakable(prop, Combat.BreakValuables))
                {
                    Refund("no monster or breakable object under the crosshair");
                    return;
                }
                KakashiKamuiRunner.Begin(null, prop, owner, suck);
                // rotation.z = 1: the target is an object
                RpcPlayEffect((SpellEffectType)Fx.Kind.KakashiKamui, Transmute.BoundsOf(prop.gameObject).center, new Quaternion(prop.netId, suck, 1f, 0f));
                Plugin.Log.LogInfo("Kamui on " + prop.name + ".");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Kamui failed: " + e); }
        }

        private void Refund(string why)
        {
            // Adds at least one charge, capped at MaxCharges; with 2 of 3 charges and
            // chargePerCast 2, the result is min(3, 4) = 3.
            SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
            Plugin.Log.LogInfo("Kamui: " + why + ", charge returned.");
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == (SpellEffectType)Fx.Kind.KakashiKamuiEnd)
            {
                // Unpacks x as a netId and rounds z to an int; w is passed through unchanged.
                KakashiDimensionFx.Play((uint)Mathf.RoundToInt(rotation.x), Mathf.RoundToInt(rotation.z), position, rotation.w);
                return;
            }
            if (effectType == (SpellEffectType)Fx.Kind.KakashiKamui)
            {
                // The caster may be gone on this client, so a null transform is passed on.
                Transform casterTransform = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
                // z above 0.5 marks an object target, matching the 1f sent for props.
                Fx.KakashiKamui(casterTransform, (uint)Mathf.RoundToInt(rotation.x), position, rotation.y,
                    rotation.z > 0.5f, spellData != null ? spellData.impactEvent : new EventReference());
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Server work for Kamui, one run per target (monster or prop) on its own object:
    // after the pull-in time the monster is killed and the prop is broken.
    internal class KakashiKamuiRunner : MonoBehaviour
    {
        private NpcBehaviour npc;
        private NetworkPhysicsPropDestroy prop;
        private Rigidbody body;
        private NetworkIdentity caster;
        private string key;
        private float at;
        private bool done;

        public static void Begin(NpcBehaviour npc, NetworkPhysicsPropDestroy prop, NetworkIdentity caster, float suck)
        {
            // Each target gets its own GameObject, so several Kamui runs can overlap.
            KakashiKamuiRunner r = new GameObject("MOD_KakashiKamui").AddComponent<KakashiKamuiRunner>();
            r.npc = npc;
            r.prop = prop;
            r.caster = caster;
            // Deadline for the kill or break, compared against Time.time in Update.
            r.at = Time.time + suck;
            if (npc != null)
            {
                // The key is unique per monster netId, so the hold can later be released by this
                // run alone.
                r.key = "KakashiKamui:" + npc.netId;
                // keep it standing still for the whole pull-in
                NpcHold.Add(npc, r.key, suck + 1f);
            }
            else if (prop != null) r.body = prop.GetComponent<Rigidbody>();
        }

        private void Update()
        {
            // Runs only on the server; anywhere else the runner removes itself at once.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            // A key with no prop means a monster run even after the monster object has been
            // destroyed, so that case still ends here.
            if (npc != null || (key != null && prop == null))
            {
                // A monster that is gone or already dead ends the run without a kill.
                if (npc == null || npc.IsKilled) { Destroy(gameObject); return; }
                if (Time.time < at) return;
                // Set before the kill so OnDestroy does not release the hold.
                done = true; // from here on the hold is not released
                try { npc.SvKill(true, caster); Plugin.Log.LogInfo("Kamui swallowed a monster."); }
                catch (System.Exception e) { Plugin.Log.LogError("Kamui failed: " + e); }
                Destroy(gameObject);
                return;
            }
            // a prop that is already gone: nothing to do, and not a success to announce
            if (prop == null || prop.isDestroyed) { Destroy(gameObject); return; }
            if (Time.time < at) return;
            done = true;
            try
            {
                // Breakability is checked again at the deadline because the prop may have been
                // picked up in the meantime.
                if (Combat.IsBreakable(prop, Combat.BreakValuables))
                {
                    // The caster is recorded as the recent interactor only when no one is recorded
                    // yet (netId 0).
                    if (caster != null && prop.TryGetComponent(out ValuableObject vo) && vo.RecentInteractorNetId == 0u)
                        vo.SetRecentInteractor(caster.netId);
                    prop.SvDoDestroy(Vector3.zero, false, caster);
                    Plugin.Log.LogInfo("Kamui swallowed an object.");
                }
                else Plugin.Log.LogInfo("Kamui: the object got away (someone picked it up).");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Kamui failed: " + e); }
            Destroy(gameObject);
        }

        // Hold a non-kinematic prop still until it breaks.
        private void LateUpdate()
        {
            // Zeroes a non-kinematic prop's velocity every frame after physics until the break.
            if (body != null && !body.isKinematic && !done)
            {
                body.linearVelocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
            }
        }

        /// <summary>
        /// A run that ends before the kill, through a deadline not reached or a server shutdown,
        /// releases its hold. When the monster object is already gone, nothing is released.
        /// </summary>
        private void OnDestroy() { if (npc != null && key != null && !done) NpcHold.Release(npc, key); }
    }
    #endregion
}
