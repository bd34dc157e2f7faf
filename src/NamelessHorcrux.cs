using System;
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Horcrux: a locket placed for a hero. A death while it stands is undone,
    // and the hero wakes up at the locket.
    internal class NamelessHorcruxRunner : MonoBehaviour
    {
        /// <summary>
        /// One runner per hero. An entry is removed only by the runner it points at, so a replaced
        /// runner's late OnDestroy leaves its successor in place.
        /// </summary>
        private static readonly Dictionary<Pawn, NamelessHorcruxRunner> Active = new Dictionary<Pawn, NamelessHorcruxRunner>();
        /// <summary>
        /// Round events are subscribed once for all runners and never unsubscribed.
        /// </summary>
        private static bool hooked;

        private NamelessHorcruxSpell spell;
        private Pawn pawn;
        private uint pawnId;
        private PawnHurtbox hurtbox;
        private Vector3 locket;
        /// <summary>
        /// Below zero means no held kill is waiting to be checked.
        /// </summary>
        private float heldAt = -1f;
        private int castId;
        private bool locked;
        private bool saved;
        private bool ended;

        /// <summary>
        /// Returns true when an earlier live locket for this hero was ended to make room for this
        /// one.
        /// </summary>
        public static bool Place(NamelessHorcruxSpell spell, Pawn pawn, Vector3 at)
        {
            Hook();
            bool replaced = false;
            if (Active.TryGetValue(pawn, out NamelessHorcruxRunner old) && old != null && !old.ended)
            {
                old.End("moved");
                replaced = true;
            }
            NamelessHorcruxRunner runner = new GameObject("MOD_NamelessHorcrux").AddComponent<NamelessHorcruxRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.pawnId = pawn.netId;
            runner.hurtbox = pawn.Hurtbox;
            runner.locket = at;
            runner.castId = NamelessShared.NextId();
            // The old runner's Destroy is deferred, so its OnDestroy runs after this entry is set
            // and leaves it alone.
            Active[pawn] = runner;
            try
            {
                if (runner.hurtbox != null)
                {
                    runner.hurtbox.DeathInvulnerableTriggeredEvent += runner.OnLockHeld;
                }
                // The lock is taken only while Izanagi isn't watching. Update checks this again
                // every frame.
                runner.Lock(!ObitoIzanagiRunner.Watching(pawn));
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Horcrux: couldn't watch over you: " + e.Message);
            }
            // Sent even if hooking the hurtbox threw, so the locket is still placed for clients.
            spell.SvPlace(runner.castId, runner.pawnId, at);
            return replaced;
        }

        /// Holds or lets go of one count on the hurtbox's death lock. The count
        /// goes up by one (never past 250) and back down by one.
        private void Lock(bool want)
        {
            if (hurtbox == null || want == locked)
            {
                return;
            }
            if (want)
            {
                // At the cap nothing is held and locked stays false, so the next call tries again.
                if (hurtbox.DeathInvulnerableLocks < 250)
                {
                    hurtbox.DeathInvulnerableLocks++;
                    locked = true;
                }
            }
            else
            {
                if (hurtbox.DeathInvulnerableLocks > 0)
                {
                    hurtbox.DeathInvulnerableLocks--;
                }
                // Cleared even when the count was already zero, so this runner never takes off a
                // second count.
                locked = false;
            }
        }

        private static void Hook()
        {
            if (hooked)
            {
                return;
            }
            hooked = true;
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }

        private static void EndAll()
        {
            // Loops over a copy so that ending runners can't disturb the enumeration.
            foreach (NamelessHorcruxRunner runner in new List<NamelessHorcruxRunner>(Active.Values))
            {
                if (runner != null)
                {
                    runner.End("the round changed");
                }
            }
        }

        // ===== the veil, called from the hurtbox's kill patch =====

        /// Asked before a hurtbox may be killed: is this hero under a locket? If
        /// so, the kill is taken and the hero is saved on the next Update.
        public static bool CatchKill(PawnHurtbox hurtbox)
        {
            // True means the kill is skipped. An ongoing save swallows every kill, even one
            // Izanagi has claimed. Otherwise the kill goes through when Izanagi has claimed it,
            // when no round is playing, or when a shield protects the hero.
            if (hurtbox == null)
            {
                return false;
            }
            Pawn pawn = hurtbox.GetComponentInParent<Pawn>();
            if (pawn == null || pawn.IsDead || !Active.TryGetValue(pawn, out NamelessHorcruxRunner runner)
                || runner == null || runner.ended)
            {
                return false;
            }
            // Already saving: swallow this kill too.
            if (runner.saved)
            {
                return true;
            }
            // Izanagi gets the first claim on this kill.
            if (ObitoIzanagiRunner.Pending(pawn))
            {
                return false;
            }
            if (GameManager.Instance == null || !GameManager.Instance.RoundPlaying)
            {
                return false;
            }
            if (PlayerShield.Protects(pawn))
            {
                return false;
            }
            // Update picks this up on its next run and revives.
            runner.saved = true;
            return true;
        }

        // ===== the shared death lock reports back =====

        /// Called when the death lock caught a kill. If the lock is ours alone
        /// and the hero is down to 1 health, the save is checked on the next
        /// Update.
        private void OnLockHeld()
        {
            try
            {
                // If any of these checks throws, the time is still recorded below.
                if (!locked || ObitoIzanagiRunner.Pending(pawn))
                {
                    return;
                }
                if (hurtbox != null && hurtbox.DeathInvulnerableLocks > 1)
                {
                    return;
                }
                if (hurtbox != null && hurtbox.Health > 1)
                {
                    return;
                }
            }
            catch (Exception) { }
            // Only the first catch is timed. Later catches during the same wait don't push the
            // check back.
            if (heldAt < 0f)
            {
                heldAt = Time.time;
            }
        }

        // ===== watching =====

        private void Update()
        {
            if (ended)
            {
                return;
            }
            // Off the server the runner just goes away. No SvEnd is sent, and OnDestroy leaves the
            // lock count alone.
            if (!NetworkServer.active)
            {
                ended = true;
                Destroy(gameObject);
                return;
            }
            if (pawn == null || hurtbox == null)
            {
                End("you left");
                return;
            }
            // While Izanagi watches this hero, the lock is left to it.
            try
            {
                Lock(!ObitoIzanagiRunner.Watching(pawn));
            }
            catch (Exception) { }
            // The check runs only when the time is strictly later than heldAt, so it waits at
            // least one frame after the lock caught the kill.
            if (heldAt >= 0f && Time.time > heldAt)
            {
                heldAt = -1f;
                // Unless Izanagi has taken over, or the hero is up and above 1
                // health, the held kill counts as a death the locket undoes.
                bool deferred = false;
                try
                {
                    // Reads as Pending || (alive && Health > 1).
                    deferred = ObitoIzanagiRunner.Pending(pawn) || !pawn.IsDead && hurtbox.Health > 1;
                }
                catch (Exception) { }
                if (!deferred)
                {
                    saved = true;
                }
            }
            if (saved)
            {
                Revive();
                return;
            }
            // Dead without the locket catching it: it cannot help any more.
            if (pawn.IsDead)
            {
                End("you fell anyway");
            }
        }

        /// Saves you: awake, full health, moved to the locket. The lock ends
        /// with the runner.
        private void Revive()
        {
            // Set first so that End and Update do nothing more. This path sends SvSaved and never
            // SvEnd.
            ended = true;
            try
            {
                // Taken before the teleport so that SvSaved gets the place where the hero fell.
                Vector3 deathAt = pawn.transform.position;
                if (pawn.IsDead)
                {
                    hurtbox.SvDoRevive();
                }
                hurtbox.SvSetHealth(hurtbox.MaxHealth);
                SakuraHeal.Flash(pawn);      // the respawn reads as alive, not a glitch
                pawn.SvTeleport(locket + Vector3.up * 0.1f, false, false);
                if (spell != null)
                {
                    spell.SvSaved(castId, pawnId, deathAt, locket);
                }
                Plugin.Log.LogInfo("Horcrux: a death was undone; you woke up at the locket.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Horcrux failed: " + e);
            }
            // Destroyed even if the save threw, so a save is tried only once.
            Destroy(gameObject);
        }

        public void End(string why)
        {
            if (ended)
            {
                return;
            }
            ended = true;
            try
            {
                if (spell != null && NetworkServer.active)
                {
                    spell.SvEnd(castId);
                }
            }
            catch (Exception) { }
            Plugin.Log.LogInfo("Horcrux: locket gone (" + why + ").");
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            if (pawn != null && Active.TryGetValue(pawn, out NamelessHorcruxRunner runner) && runner == this)
            {
                Active.Remove(pawn);
            }
            // Drop the hold we put on, and only ours.
            try
            {
                if (hurtbox != null)
                {
                    hurtbox.DeathInvulnerableTriggeredEvent -= OnLockHeld;
                    // Off the server the count is left untouched.
                    if (locked && NetworkServer.active)
                    {
                        Lock(false);
                    }
                }
            }
            catch (Exception) { }
            locked = false;
        }
    }

    // ===== the veil, hooked at the hurtbox =====

    [HarmonyPatch(typeof(PawnHurtbox), "SvDoKill")]
    internal static class NamelessHorcruxKillPatch
    {
        /// <summary>
        /// Runs after other prefixes. The veil stays out if one of them already skipped the kill
        /// (__runOriginal false), or while KillingEveryone is set. Returning false skips SvDoKill,
        /// and an exception lets the kill happen.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        private static bool Prefix(PawnHurtbox __instance, bool __runOriginal)
        {
            try
            {
                if (!__runOriginal || !NetworkServer.active || PlayerShieldKillPatch.KillingEveryone)
                {
                    return true;
                }
                return !NamelessHorcruxRunner.CatchKill(__instance);
            }
            catch (Exception)
            {
                return true;
            }
        }
    }

}
