/*
 * Toggles a timed shield session for each caster. On the server, the first activation starts an
 * ObitoKamuiRunner, which adds a PlayerShield entry and records itself in a static per-pawn table.
 * That activation also broadcasts a start effect carrying the pawn's netId, the duration and the
 * walk-through flag. A further activation while the session is up ends it instead. The runner ends
 * the session on death, timeout or round change, calls SvEnd to broadcast the end effect, and
 * removes the shield when destroyed. Clients show or clear the Kamui effect and add or remove a
 * LocalHide entry.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ┌──────────────────────────────────────────────────────────────────
    // │  ObitoKamuiSpell   —  "神威"   (C2 · Obito)
    // │  Kamui — the caster is shielded and hidden for a while and,
    // │  if the server setting allows, can pass through walls.
    // └──────────────────────────────────────────────────────────────────
    //
    // ── HOW IT WORKS ──────────────────────────────────────────────────
    //   A shield session (ObitoKamuiRunner) lasting the configured
    //   seconds, ended early by casting again; ending early costs no
    //   charge. The session ends when the caster dies, when time runs
    //   out, or when the round changes. Every client hides the caster's
    //   body through LocalHide while the session is up.

    public class ObitoKamuiSpell : Spell
    {
        /// <summary>
        /// Save is taken before each activation spends anything, Keep marks the early-end case, and
        /// Restore is called when the spell deactivates.
        /// </summary>
        private readonly FreeRecast free = new FreeRecast();

        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            // spellData is fetched when unset, before base.Awake runs, so it is in place for the
            // base setup and for the effect sounds.
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            free.Restore(this);
        }

        public override bool CanCast()
        {
            // Casting while it is up ends it early (the runner toggles).
            if (Mirror.NetworkServer.active && NetworkcasterIdentity != null)
            {
                var pawn = NetworkcasterIdentity.GetComponent<Pawn>();
                // While a session exists, only casting, cooldown and initialization are checked,
                // so any further conditions in base.CanCast cannot block the cast that ends it.
                if (ObitoKamuiRunner.For(pawn) != null)
                {
                    return !isCasting && !IsOnCooldown && isInitialized;
                }
            }
            return base.CanCast();
        }

        public override void OnSpellActivate()
        {
            int charge = currentCharges;
            // The charge state is saved before base.OnSpellActivate, so the pre-activation state
            // is what Keep preserves.
            free.Save(this);
            base.OnSpellActivate();
            // Clients stop here; the session lives only on the server.
            if (!Mirror.NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                ObitoKamuiRunner existing = ObitoKamuiRunner.For(casterPawn);
                if (existing != null)
                {
                    // Ending early returns without starting a new session, so a second cast
                    // toggles rather than restarts.
                    existing.End("ended early");
                    free.Keep(this);
                    return;
                }
                // Duration is clamped to 1–600 seconds.
                float seconds = Mathf.Clamp(Cfg.ObitoKamuiSeconds.Value,
                                            1f, 600f);
                bool through = Cfg.ObitoKamuiWalkThrough.Value;
                // Begin runs before the broadcast, so For(pawn) already finds the session if
                // another cast arrives.
                ObitoKamuiRunner.Begin(this, casterPawn, seconds);
                RpcPlayEffect((SpellEffectType)Fx.ObitoKamuiCode, // ObitoKamuiStart
                              casterPawn.transform.position,
                              new Quaternion(casterPawn.netId, seconds,
                                             through ? 1f : 0f, 0f));
                Plugin.Log.LogInfo($"Kamui for {seconds:0}s.");
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError("Kamui failed: " + ex);
            }
        }

        // Authoritative end, called by the runner.
        public void SvEnd(uint pawnId, Vector3 at)
        {
            // The end message needs only the pawn's netId in x.
            RpcPlayEffect((SpellEffectType)Fx.ObitoKamuiEndCode, at, // ObitoKamuiEnd
                          new Quaternion(pawnId, 0, 0, 0));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position,
            Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == Fx.ObitoKamuiCode) // ObitoKamuiStart
            {
                // The netId is sent as a float and rounded back to a uint here.
                Pawn p = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (p != null)
                {
                    Fx.ObitoKamui(p, rotation.y, // duration
                                  rotation.z > 0.5f, // through walls
                                  spellData != null
                                      ? spellData.startEvent
                                      : new FMODUnity.EventReference());
                }
                // The hide lasts one second past the duration, the same margin as the server's
                // shield, so the end message normally clears it first.
                LocalHide.Add(p, "ObitoKamui", rotation.y + 1f);
                return;
            }
            if (code == Fx.ObitoKamuiEndCode) // ObitoKamuiEnd
            {
                Fx.ObitoKamuiEnd(
                            (uint)Mathf.RoundToInt(rotation.x),
                            spellData != null
                                ? spellData.startEvent
                                : new FMODUnity.EventReference());
                // This removes the same "ObitoKamui" key the start message added.
                LocalHide.Remove(
                    SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x)),
                    "ObitoKamui");
                return;
            }
            // Any other code goes to the base handler.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }
    // ┌──────────────────────────────────────────────────────────────────
    // │  ObitoKamuiRunner   —  the session, as its own GameObject
    // │
    // │  One per caster, server side. It holds the caster's shield entry
    // │  and removes it when it is destroyed.
    // └──────────────────────────────────────────────────────────────────

    internal class ObitoKamuiRunner : MonoBehaviour
    {
        /// <summary>
        /// A static map from pawn to its live runner, shared by all casters; CanCast and
        /// OnSpellActivate use it through For.
        /// </summary>
        private static readonly Dictionary<Pawn, ObitoKamuiRunner> Active =
            new Dictionary<Pawn, ObitoKamuiRunner>();
        /// <summary>
        /// Round events are subscribed once, on the first Begin, and stay subscribed.
        /// </summary>
        private static bool hooked;
        /// <summary>
        /// Gives each session its own shield key, even for the same pawn; for example,
        /// "ObitoKamui#12#3" and then "ObitoKamui#12#4".
        /// </summary>
        private static int serial;

        private ObitoKamuiSpell spell;
        private Pawn pawn;
        private uint pawnId;
        private string key;
        private float until;
        private bool ended;

        public static ObitoKamuiRunner For(Pawn pawn)
        {
            ObitoKamuiRunner runner;
            // A runner that has already ended counts as no session, even before its object is
            // destroyed.
            return pawn != null && Active.TryGetValue(pawn, out runner) &&
                   runner != null && !runner.ended
                   ? runner : null;
        }

        public static void Begin(ObitoKamuiSpell spell, Pawn pawn,
                                 float seconds)
        {
            Hook();
            var go = new GameObject("MOD_ObitoKamuiRunner");
            ObitoKamuiRunner r = go.AddComponent<ObitoKamuiRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.pawnId = pawn.netId;
            r.key = "ObitoKamui#" + pawn.netId + "#" + (++serial);
            r.until = Time.time + seconds;
            // This overwrites any earlier entry for the pawn. OnDestroy removes an entry only if
            // it still points at itself, so an old runner's teardown leaves a newer one
            // registered.
            Active[pawn] = r;
            // The shield outlasts the timer by one second, so OnDestroy removes it rather than it
            // expiring first.
            PlayerShield.Add(pawn, r.key, seconds + 1f);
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
            // The loop works over a copy because ending runners leads to their OnDestroy removing
            // entries from Active.
            foreach (ObitoKamuiRunner r in new List<ObitoKamuiRunner>(
                         Active.Values))
            {
                if (r != null)
                {
                    r.End("the round changed");
                }
            }
        }

        void Update()
        {
            if (ended)
            {
                return;
            }
            // Without a server the runner destroys itself quietly, with no end message.
            if (!Mirror.NetworkServer.active)
            {
                ended = true;
                Destroy(gameObject);
                return;
            }
            if (pawn == null || pawn.IsDead)
            {
                End("you fell");
                return;
            }
            if (Time.time >= until)
            {
                End("time's up");
            }
        }

        public void End(string why)
        {
            // The flag makes End run once, whether it is called from Update, EndAll or a recast.
            if (ended)
            {
                return;
            }
            ended = true;
            try
            {
                if (spell != null)
                {
                    // The origin is sent as the end position when the pawn is gone.
                    spell.SvEnd(pawnId, pawn != null
                                    ? pawn.transform.position : Vector3.zero);
                }
            }
            catch (System.Exception)
            {
            }
            Plugin.Log.LogInfo("Kamui over (" + why + ").");
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            ObitoKamuiRunner registered;
            // The table entry is removed only if it still refers to this runner.
            if (pawn != null && Active.TryGetValue(pawn, out registered) &&
                registered == this)
            {
                Active.Remove(pawn);
            }
            // Removing the shield needs an active server and a live pawn.
            if (!Mirror.NetworkServer.active || pawn == null)
            {
                return;
            }
            try
            {
                PlayerShield.Remove(pawn, key);
            }
            catch (System.Exception)
            {
            }
        }
    }
}
