using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The runner the mind-body-switch owns. It owns nothing but a body, a monster and a timer:
    //   - the monster is handed to the caster through the game's own player-control call
    //   - the caster's body is input-locked for as long as the switch lasts
    // It ends when: the body is hit, the body dies, the body is grabbed or ragdolled, the
    //   monster dies or disappears, time runs out, somebody else takes the monster over,
    //   the round ends, or the player crouches or sprints to let go.
    internal class InoSwitchRunner : MonoBehaviour
    {
        // One switch per body.
        private static readonly Dictionary<Pawn, InoSwitchRunner> Active =
            new Dictionary<Pawn, InoSwitchRunner>();

        private InoMindBodySwitchSpell spell;
        private Pawn caster;
        private NpcBehaviour npc;
        private IPlayerControllableNpc control;
        private uint npcId;
        private Vector3 lastNpcPos;
        private float start;
        private float until;
        private bool locked;
        private bool hooked;
        private bool bodyHit;
        private bool waitCrouchUp;
        private bool waitSprintUp;
        private bool ended;
        private float nextStateCheck;
        private int offTicks;
        private int retaken;

        /// <summary>True while this pawn is controlling a monster through a switch.</summary>
        public static bool IsSwitched(Pawn p)
        {
            InoSwitchRunner r;
            return p != null && Active.TryGetValue(p, out r) && r != null && !r.ended;
        }

        /// <summary>
        /// Starts the switch: takes the monster over, locks the body and watches for
        /// anything that should end it.
        /// </summary>
        public static bool Begin(InoMindBodySwitchSpell spell, Pawn caster, NpcBehaviour npc,
            IPlayerControllableNpc control, float seconds)
        {
            // The game's own remote-control call.
            try
            {
                control.SetPlayerControlled(caster);
            }
            catch (Exception e)
            {
                // Don't leave it half-held.
                Plugin.Log.LogWarning("Mind Body Switch: the game wouldn't hand over " + npc.name + ": " + e.Message);
                try
                {
                    control.SetPlayerControlled(null);
                }
                catch
                {
                }

                return false;
            }

            InoSwitchRunner r = new GameObject("MOD_InoSwitch").AddComponent<InoSwitchRunner>();
            r.spell = spell;
            r.caster = caster;
            r.npc = npc;
            r.control = control;
            // The net id and last position are kept so the end effect can still be sent after the
            // monster object is gone.
            r.npcId = npc.netId;
            r.lastNpcPos = npc.CenterPosition;
            r.start = Time.time;
            r.until = Time.time + seconds;

            try
            {
                // Each switch adds exactly one to the input lock and records it, so Finish takes
                // back only its own share and never drops below zero.
                caster.InputLock++;
                r.locked = true;
                if (caster.Hurtbox != null)
                {
                    // The hit event only raises a flag; Update turns the flag into an end on its
                    // next frame, so the hand-back never runs inside the game's hit handling.
                    caster.Hurtbox.HitEvent += r.OnBodyHit;
                    r.hooked = true;
                }

                // Already crouching or sprinting at the start: that has to come back up
                // first, so it doesn't end the switch right away.
                var bb = caster.Blackboard;
                r.waitCrouchUp = bb != null && bb.IsCrouching;
                r.waitSprintUp = bb != null && bb.IsSprinting;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Mind Body Switch: " + e.Message);
            }

            // A second Begin for the same body replaces the entry here; the older runner still
            // ends on its own checks, and its OnDestroy only removes the entry when it is still
            // the one stored.
            Active[caster] = r;
            RoundEvents.Ended += r.OnRoundEnd;
            return true;
        }

        private void OnBodyHit()
        {
            bodyHit = true;
        }

        private void OnRoundEnd()
        {
            if (this != null)
            {
                Finish("the round ended");
            }
        }

        private void Update()
        {
            if (ended)
            {
                return;
            }

            // Only the server runs the switch. Once hosting stops, the runner just goes away
            // without handing anything back or sending RPCs.
            if (!NetworkServer.active)
            {
                ended = true;
                Destroy(gameObject);
                return;
            }

            try
            {
                // Kept up to date every frame so the end effect has a position to use even when
                // the monster dies or is removed.
                if (npc != null && !npc.IsKilled)
                {
                    lastNpcPos = npc.CenterPosition;
                }

                if (caster == null || caster.IsDead)
                {
                    Finish("your body fell");
                    return;
                }

                if (bodyHit)
                {
                    Finish("your body was hit");
                    return;
                }

                // The caster's body checks come before the monster checks, so a hit body is
                // reported as the reason even when the monster fell in the same frame.
                if (npc == null || npc.IsKilled || !npc.gameObject.activeInHierarchy)
                {
                    Finish("the monster is gone");
                    return;
                }

                if (Time.time >= until)
                {
                    Finish("time's up");
                    return;
                }

                // Something else already took it over: it's theirs now, not ours to keep.
                if (npc.ControllingPawn != null && npc.ControllingPawn != caster)
                {
                    Finish("someone else took the monster over");
                    return;
                }

                // Grabbed or ragdolled: the body is knocked down.
                if (caster.GrabbedByNpcLocks > 0 || (caster.Blackboard != null
                        && caster.Blackboard.IsRagdollMode))
                {
                    Finish("your body was knocked down");
                    return;
                }

                KeepControl();

                // Crouching or sprinting lets go, once a crouch or sprint held at the
                // start has come back up.
                var bb = caster.Blackboard;
                // The 0.4 s grace period stops the key press that cast the spell from ending it at
                // once.
                if (bb != null && Time.time - start > 0.4f)
                {
                    bool crouch = bb.IsCrouching;
                    bool sprint = bb.IsSprinting;
                    if (waitCrouchUp && !crouch)
                    {
                        waitCrouchUp = false;
                    }

                    if (waitSprintUp && !sprint)
                    {
                        waitSprintUp = false;
                    }

                    // A crouch held at the start only counts once it has been released and pressed
                    // again; the same goes for sprint.
                    if ((crouch && !waitCrouchUp) || (sprint && !waitSprintUp))
                    {
                        Finish("you let go");
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Mind Body Switch failed: " + e);
                Finish("error");
            }
        }

        // If the monster slips out of our control while the switch is still on, take it back.
        private void KeepControl()
        {
            // Checked at most every 0.25 s, and not during the first 0.6 s while the game is still
            // settling the hand-over.
            if (Time.time < nextStateCheck || Time.time - start < 0.6f)
            {
                return;
            }

            nextStateCheck = Time.time + 0.25f;
            object state = npc.stateMachine != null ? npc.stateMachine.CurrentState : null;
            // A monster counts as out of control when another pawn holds it, or when its state is
            // neither stunned nor a type whose name contains "PlayerControlled". A null state does
            // not count.
            bool off = npc.ControllingPawn != caster
                || (state != null
                    && !(state is NpcStateStunned)
                    && state.GetType().FullName.IndexOf("PlayerControlled",
                        StringComparison.Ordinal) < 0);

            // Still ours, or only stunned for now.
            if (!off)
            {
                offTicks = 0;
                return;
            }

            // The retake happens only on the second off check in a row, which is about 0.25 s
            // apart.
            if (++offTicks < 2)
            {
                return; // two checks running before it counts - one can be mid-hand-off
            }

            offTicks = 0;
            try
            {
                control.SetPlayerControlled(caster);
                retaken++;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Mind Body Switch: couldn't take the monster back: " + e.Message);
            }
        }

        /// <summary>
        /// Runs once no matter how many paths reach it: round end, Update, the catch block or
        /// OnDestroy.
        /// </summary>
        private void Finish(string why)
        {
            if (ended)
            {
                return;
            }

            ended = true;
            try
            {
                // Hand it back, unless somebody else has taken it.
                if (npc != null && control != null
                    && (npc.ControllingPawn == caster || npc.ControllingPawn == null))
                {
                    control.SetPlayerControlled(null);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Mind Body Switch: couldn't hand the monster back: " + e.Message);
            }

            try
            {
                if (locked && caster != null)
                {
                    caster.InputLock = Mathf.Max(0, caster.InputLock - 1);
                }

                if (hooked && caster != null && caster.Hurtbox != null)
                {
                    caster.Hurtbox.HitEvent -= OnBodyHit;
                }
            }
            catch
            {
            }

            locked = false;
            hooked = false;

            try
            {
                if (spell != null)
                {
                    // SvEnd is passed the live position while the monster is alive, and otherwise
                    // the last position seen in Update.
                    spell.SvEnd(npcId, npc != null && !npc.IsKilled ? npc.CenterPosition : lastNpcPos);
                }
            }
            catch
            {
            }

            Plugin.Log.LogInfo("Mind Body Switch over (" + why + ") after "
                + (Time.time - start).ToString("0.#") + "s"
                + (retaken > 0 ? " (took the monster back " + retaken + " time(s) after it was knocked out of control)." : "."));
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Unsubscribe first, so a static round event never calls into a destroyed runner.
            RoundEvents.Ended -= OnRoundEnd;
            // Cleanup only runs when the object is destroyed before Finish; without a server it
            // skips the hand-back RPCs.
            if (!ended && NetworkServer.active)
            {
                Finish("cleanup");
            }

            InoSwitchRunner r;
            if (caster != null && Active.TryGetValue(caster, out r) && r == this)
            {
                Active.Remove(caster);
            }
        }
    }

    // Clean Dishes: whoever is under the crosshair - a monster, or a player with
    // FriendlyFire on - is held in place doing the dishes for a while.
    public class InoCleanDishesSpell : InoSpellBase
    {
        /// <summary>
        /// A custom effect id sent through the game's effect RPC. The quaternion fields carry the
        /// arguments: x is the net id, y the seconds, z is 1 for a player and 0 for a monster, w
        /// the facing.
        /// </summary>
        private const SpellEffectType InoDishesEffect = (SpellEffectType)Fx.InoDishesCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                Vector3 from, to;
                PokeAim.Get(casterPawn, out from, out to);
                float range = Mathf.Clamp(Cfg.InoDishesRange.Value, 3f, 100f);
                float seconds = Mathf.Clamp(Cfg.InoDishesSeconds.Value, 1f, 60f);

                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity,
                    from, to, range, 0.6f);

                if (hit.Npc != null)
                {
                    NpcBehaviour npc = hit.Npc;
                    if (npc.netIdentity == null || npc.IsKilled || Combat.IsProtectedNpc(npc)
                        || !NpcHold.Add(npc, "InoDishes", seconds))
                    {
                        GiveBack("Clean Dishes", npc.name + " can't be made to do the dishes");
                        return;
                    }

                    float facingY = npc.transform.eulerAngles.y;
                    RpcPlayEffect(InoDishesEffect, npc.transform.position,
                        new Quaternion(npc.netId, seconds, 0f, facingY));
                    Plugin.Log.LogInfo("Clean Dishes: " + npc.name + " is doing the dishes for "
                        + seconds.ToString("0") + "s.");
                    return;
                }

                if (hit.Player != null)
                {
                    Pawn target = RealPlayer(hit.Player);
                    // A hit on yourself counts as no target.
                    if (target == null || target == casterPawn)
                    {
                        GiveBack("Clean Dishes", "nobody to wash up");
                        return;
                    }

                    if (!Cfg.FriendlyFire.Value)
                    {
                        GiveBack("Clean Dishes", "players can only be made to wash up with FriendlyFire on");
                        return;
                    }

                    GameParts.HoldInPlace(target, seconds);
                    float facingY = target.transform.eulerAngles.y;
                    RpcPlayEffect(InoDishesEffect, target.transform.position,
                        new Quaternion(target.netId, seconds, 1f, facingY));
                    Plugin.Log.LogInfo("Clean Dishes: " + target.PlayerName + " is doing the dishes for "
                        + seconds.ToString("0") + "s.");
                    return;
                }

                GiveBack("Clean Dishes", "nobody under the crosshair");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Clean Dishes failed: " + e);
            }
        }

        // The scrubbing plays on whoever the order landed on - the player,
        // or the monster.
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == InoDishesEffect)
            {
                // The net id travels as a float in x and is rounded back. A float only holds
                // integers exactly up to 2^24, so larger ids can come back wrong.
                Fx.InoDishes((uint)Mathf.RoundToInt(rotation.x), position, rotation.w, rotation.y,
                    rotation.z > 0.5f, Sound(0));
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }

    // Analyze: no target, no world change. The caster's own machine shows the
    // analysis for a while (rotation.x is the duration, rotation.y the radius).
    public class InoAnalyzeSpell : InoSpellBase
    {
        /// <summary>
        /// The effect carries only the duration in x and the radius in y; the position is unused.
        /// </summary>
        private const SpellEffectType InoAnalyzeEffect = (SpellEffectType)Fx.InoAnalyzeCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                float seconds = Mathf.Clamp(Cfg.InoAnalyzeDuration.Value, 1f, 120f);
                float radius = Mathf.Clamp(Cfg.InoAnalyzeRadius.Value, 5f, 300f);
                RpcPlayEffect(InoAnalyzeEffect, casterPawn.transform.position,
                    new Quaternion(seconds, radius, 0f, 0f));
                Plugin.Log.LogInfo("Analyze for " + seconds.ToString("0") + "s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Analyze failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == InoAnalyzeEffect)
            {
                // It plays only on the caster's machine, though the RPC reaches everyone.
                Pawn local = CasterOnThisMachine;
                if (local != null)
                {
                    Fx.InoAnalyze(local, rotation.x, rotation.y, Sound(0));
                }

                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }
}
