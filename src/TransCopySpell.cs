/*
 * Disguises a player as whatever is under their crosshair. On the server the spell aims from the
 * caster and takes the NPC, the pawn of the player, or the copyable object that was hit. It
 * refunds the charge if nothing other than the caster was found. Otherwise it starts a CopyRunner
 * that hides the caster for the clamped duration, then sends one effect RPC on which every client
 * disguises the caster and changes their voice. CopyRunner keeps one instance per pawn and extends
 * it on recast. In OnDestroy it shows the player again and releases the hiding lock it took.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Server. Copy: take on the look of the NPC, player or object under the crosshair for a while, hiding the player.</summary>
    public class TransCopySpell : Spell
    {
        private const int EfCopy = Fx.CopyCode;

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
                PokeAim.Get(casterPawn, out var origin, out var forward);
                // The reach is at least 3 whatever the setting, with a 0.6 wide cast.
                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, forward, Mathf.Max(3f, Cfg.CopyRange.Value), 0.6f);

                NetworkIdentity copy = null;
                if (hit.Npc != null) copy = hit.Npc.netIdentity;
                else if (hit.Player != null) copy = hit.Player.GetComponentInParent<Pawn>()?.netIdentity;
                else if (hit.Obstacle != null) copy = Transmute.CopyableObject(hit.Obstacle);
                // Aiming at yourself counts as having no target. The refund adds at least one
                // charge and never goes above MaxCharges.
                if (copy == null || copy == NetworkcasterIdentity)
                {
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Copy: nothing to copy under the crosshair, charge returned.");
                    return;
                }
                float seconds = Mathf.Clamp(Cfg.CopyDuration.Value, 1f, 600f);
                CopyRunner.Begin(casterPawn, seconds);
                RpcPlayEffect((SpellEffectType)EfCopy, casterPawn.transform.position,
                    new Quaternion(copy.netId, seconds, Cfg.CopyThirdPerson.Value ? 1f : 0f, 0f));
                Plugin.Log.LogInfo($"Copy: turned into {copy.name} for {seconds:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Copy failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == EfCopy)
            {
                Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                if (pawn == null) return;
                float dur = rotation.y;
                VoiceFx.Apply(pawn, -0.35f, 1f, dur);
                // The net id arrives as a float and is rounded back to an integer. A z above 0.5
                // reads as the third-person flag.
                Fx.Disguise(pawn, (uint)Mathf.RoundToInt(rotation.x), dur, rotation.z > 0.5f, default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Server.</summary>
    internal class CopyRunner : MonoBehaviour
    {
        private static readonly Dictionary<Pawn, CopyRunner> Active = new Dictionary<Pawn, CopyRunner>();
        private Pawn pawn;
        private float until;
        /// <summary>
        /// Records whether hiding succeeded, so OnDestroy only shows a player it actually hid.
        /// </summary>
        private bool hidden;
        /// <summary>
        /// Records whether this runner added to the pawn's hiding-lock counter, so it takes back
        /// only its own lock.
        /// </summary>
        private bool ignored;

        public static void Begin(Pawn pawn, float duration)
        {
            if (Active.TryGetValue(pawn, out CopyRunner current) && current != null)
            {
                // A recast only pushes the end time out. It does not hide the player again or take
                // a second lock.
                current.until = Mathf.Max(current.until, Time.time + duration);
                return;
            }
            var runner = new GameObject("MOD_CopyRunner").AddComponent<CopyRunner>();
            runner.pawn = pawn;
            runner.until = Time.time + duration;
            Active[pawn] = runner;

            try
            {
                PlayerHide.Hide(pawn, "TransmuteCopy");
                runner.hidden = true;
                if (pawn.Blackboard != null)
                {
                    // A counter rather than a flag, so several holders can keep the pawn hidden at
                    // the same time.
                    pawn.Blackboard.IsHidingLocks++;
                    runner.ignored = true;
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Copy: couldn't hide the player: " + e.Message); }
        }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            if (pawn != null && Active.TryGetValue(pawn, out CopyRunner cur) && cur == this) Active.Remove(pawn);
            // Off the server, or once the pawn is gone, nothing is undone.
            if (pawn == null || !NetworkServer.active) return;
            try
            {
                if (hidden) PlayerHide.Show(pawn, "TransmuteCopy");
                if (ignored && pawn.Blackboard != null)
                    pawn.Blackboard.IsHidingLocks = Mathf.Max(0, pawn.Blackboard.IsHidingLocks - 1);
            }
            catch (Exception) { }
        }
    }
}
