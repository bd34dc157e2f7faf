using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Totsuka Blade's seal. Shortly after the stab lands the monster is sealed away for a while
    /// (<see cref="ItachiTotsukaSpell" />), then put back where it was. All of this runs
    /// server-side, in this object.
    ///
    /// While sealed the monster stays where it was grabbed (kinematic, pinned) and is switched
    /// off again whenever its state machine starts running.
    /// </summary>
    internal class ItachiSealRunner : MonoBehaviour
    {
        /// <summary>NPCs currently sealed by us.</summary>
        private static readonly Dictionary<NpcBehaviour, ItachiSealRunner> Active =
            new Dictionary<NpcBehaviour, ItachiSealRunner>();

        /// <summary>True while a seal is running for this monster.</summary>
        public static bool IsSealed(NpcBehaviour npc)
        {
            ItachiSealRunner runner;
            // A runner stays in Active after done is set until its OnDestroy runs, so done is
            // checked as well as presence.
            return npc != null && Active.TryGetValue(npc, out runner) && runner != null && !runner.done;
        }

        /// <summary>True once the monster has actually been sealed away.</summary>
        public static bool IsSealedAway(NpcBehaviour npc)
        {
            ItachiSealRunner runner;
            return npc != null && Active.TryGetValue(npc, out runner) && runner != null && !runner.done && runner.sealedAway;
        }

        /// <summary>
        /// Static, so the round handlers are added once per process; they are never removed.
        /// </summary>
        private static bool hooked;

        private ItachiTotsukaSpell spell;
        private NpcBehaviour npc;
        private uint npcId;
        private NetworkIdentity caster;
        private float stabAt;
        private float sealAt;
        private float seconds;
        private float releaseAt;
        private float nextCheck;
        private bool stabbed;
        private bool sealedAway;
        private bool done;

        private Vector3 sealPos;
        private Quaternion sealRot;
        private bool wasKinematic;

        /// <summary>Hook the round state once, not per spell.</summary>
        public static void Begin(ItachiTotsukaSpell spell, NpcBehaviour npc, NetworkIdentity caster, float seconds)
        {
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += ReleaseAll;
                RoundEvents.Ended += ReleaseAll;
            }
            ItachiSealRunner runner = new GameObject("MOD_ItachiSeal").AddComponent<ItachiSealRunner>();
            runner.spell = spell;
            runner.npc = npc;
            // The id is kept apart from npc so the return report can still name the monster by its
            // network id.
            runner.npcId = npc.netId;
            runner.caster = caster;
            runner.stabAt = Time.time + 0.95f;            // let the grab read as a grab first
            // The seal comes 0.4s after the stab, so the stab damage lands and can kill before the
            // monster is sealed.
            runner.sealAt = Time.time + 1.35f;
            runner.seconds = seconds;
            // A second cast on the same monster replaces the entry; the older runner then no
            // longer removes it on destroy.
            Active[npc] = runner;
        }

        /// <summary>A sealed monster may not outlast its own round.</summary>
        private static void ReleaseAll()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            // Copied first because Finish destroys runners, and their OnDestroy removes entries
            // from Active while it is being walked.
            foreach (ItachiSealRunner runner in new List<ItachiSealRunner>(Active.Values))
            {
                if (runner != null)
                {
                    runner.Finish();
                }
            }
        }

        private void Update()
        {
            if (done)
            {
                return;
            }
            // Off the server nothing here may touch the monster, so the runner just ends without a
            // release.
            if (!NetworkServer.active)
            {
                done = true;
                Destroy(gameObject);
                return;
            }
            try
            {
                if (npc == null)
                {
                    done = true;
                    Destroy(gameObject);
                    return;
                }

                if (!sealedAway)
                {
                    if (npc.IsKilled)
                    {
                        done = true;
                        Destroy(gameObject);
                        return;
                    }

                    // First the stab, then away.
                    if (!stabbed && Time.time >= stabAt)
                    {
                        stabbed = true;
                        // Negative configured damage is clamped to zero, and zero skips the hit
                        // entirely.
                        int damage = Mathf.Max(0, Cfg.ItachiTotsukaStabDamage.Value);
                        if (damage > 0)
                        {
                            // The flag is cleared around OnHit and set afterwards, so that no
                            // collision hit lands in the same frame on top of the stab.
                            npc.CollisionHitThisFrame = false;
                            npc.OnHit(damage, Vector3.up * 0.05f, false, caster);
                            npc.CollisionHitThisFrame = true;
                        }
                    }
                    // Checked every frame after sealAt, but Seal either seals (sealedAway set) or
                    // ends the runner, so it runs once.
                    if (Time.time >= sealAt && !npc.IsKilled)
                    {
                        Seal();
                    }
                    return;
                }

                // Sealed away: keep it switched off and pinned until release.
                if (npc.IsKilled)
                {
                    done = true;
                    Destroy(gameObject);
                    return;
                }
                if (Time.time >= releaseAt)
                {
                    Finish();
                    return;
                }
                if (Time.time >= nextCheck)
                {
                    // The off-switch and pin are rechecked every 0.5s rather than every frame.
                    nextCheck = Time.time + 0.5f;
                    // A monster whose state machine is running again gets switched off again.
                    if (npc.stateMachine != null && !npc.stateMachine.IsPaused)
                    {
                        npc.npcToggler.Toggle(false);
                    }
                    Pin();
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Totsuka Blade failed: " + e);
                // Any failure releases the monster at once instead of leaving it switched off.
                Finish();
            }
        }

        private void Seal()
        {
            // A monster already polymorphed is refused here, since IsPolymorphed is also the flag
            // this seal sets and clears.
            if (npc.IsKilled || Combat.IsProtectedNpc(npc) || npc.IsPolymorphed)
            {
                // Protected, already something else, or nothing left to seal: give the cast back.
                done = true;
                if (spell != null)
                {
                    ItachiHelpers.Refund(spell, 1, "Totsuka Blade", npc.name + " can't be sealed any more");
                }
                Destroy(gameObject);
                return;
            }

            sealPos = npc.transform.position;
            sealRot = npc.transform.rotation;
            // Saved before Pin forces kinematic, so Finish can restore the monster's own setting.
            wasKinematic = npc.IsKinematic;
            // Pin runs before sealedAway is set, so this first call freezes the body without
            // snapping it back to sealPos.
            Pin();
            sealedAway = true;
            releaseAt = Time.time + seconds;
            nextCheck = Time.time + 0.5f;

            // Flags the monster as changed into something else while it is sealed; Finish clears
            // it.
            npc.IsPolymorphed = true;
            npc.npcToggler.Toggle(false);
            Plugin.Log.LogInfo("Totsuka Blade: " + npc.name + " sealed away.");
        }

        /// <summary>Frozen and kinematic, held at the seal position once sealed away.</summary>
        private void Pin()
        {
            try
            {
                npc.IsKinematic = true;
                Rigidbody rb = npc.Rigidbody;
                if (rb != null)
                {
                    // Velocities are only written to a non-kinematic body and are zeroed before it
                    // is made kinematic.
                    if (!rb.isKinematic)
                    {
                        rb.linearVelocity = Vector3.zero;
                        rb.angularVelocity = Vector3.zero;
                    }
                    rb.isKinematic = true;
                }
                if (sealedAway)
                {
                    npc.transform.SetPositionAndRotation(sealPos, sealRot);
                }
            }
            catch (Exception)
            {
                // Best effort: nothing here is worth taking the round's frame with.
            }
        }

        /// <summary>Put it back where it was sealed and switch it on again for the rest of the round.</summary>
        private void Finish()
        {
            if (done)
            {
                return;
            }
            // Set before any work, so ReleaseAll, the exception path and OnDestroy together
            // release the monster at most once.
            done = true;
            // A monster stabbed but never sealed away has nothing to restore; only the runner is
            // destroyed.
            if (sealedAway && npc != null && !npc.IsKilled && NetworkServer.active)
            {
                try
                {
                    npc.transform.SetPositionAndRotation(sealPos, sealRot);
                    if (npc.Rigidbody != null)
                    {
                        // Rigidbody position is set as well as the transform so the physics body
                        // does not pull it back to an old position.
                        npc.Rigidbody.position = sealPos;
                        npc.Rigidbody.isKinematic = wasKinematic;
                    }
                    npc.IsKinematic = wasKinematic;
                    if (npc.Agent != null && npc.Agent.enabled && npc.Agent.isOnNavMesh)
                    {
                        // Warping keeps the agent's position on the navmesh in line with the moved
                        // transform.
                        npc.Agent.Warp(sealPos);
                    }
                    npc.IsPolymorphed = false;
                    npc.npcToggler.Toggle(true);
                    npc.npcToggler.SvDisableNavigation(true);
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning("Totsuka Blade: bringing the monster back: " + e.Message);
                }
                // Runs even if restoring the monster failed, so the spell still hears the monster
                // is back.
                try
                {
                    if (spell != null)
                    {
                        spell.SvReturned(npcId, npc.CenterPosition);
                    }
                }
                catch (Exception)
                {
                    // Best effort: a closed round is the usual reason.
                }
                Plugin.Log.LogInfo("Totsuka Blade: " + npc.name + " is back.");
            }
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Covers destruction from outside, such as a scene unload, so a sealed monster is
            // still released.
            if (!done)
            {
                Finish();
            }
            ItachiSealRunner runner;
            // Only removes the entry if it is still this runner's, so a newer seal on the same
            // monster keeps its entry.
            if (npc != null && Active.TryGetValue(npc, out runner) && runner == this)
            {
                Active.Remove(npc);
            }
        }
    }
}
