/*
 * Adds two server-side spells, Immortality and its self-damage companions. Each runner is a
 * per-pawn component kept in a static dictionary keyed by pawn. Immortality raises the hurtbox's
 * death-invulnerable lock count and listens for its trigger until its Update ends it on timeout,
 * death or leaving. A Harmony prefix on SvDoKill, armed by a flag set around the grab hit, skips
 * the kill while Has reports the pawn covered. Cut Self and Baker both deal damage through
 * HidanCuts.Cut, and Baker's runner checks Has again before every cut. Client effects arrive
 * through RpcPlayEffect with the pawn's netId packed into the quaternion's x.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

/*
 * Immortality: for as long as it runs, the game's own death-save is locked on,
 * so a blow that would kill you leaves you standing instead. Cut Self takes a
 * cut off your own health. Baker queues a run of such cuts over a few seconds;
 * it only casts while Immortality is on, and stops as soon as it runs out.
 */

namespace JujutsuWand
{
    /// <summary>The world side of Immortality: locks the game's own death-save for as
    /// long as the spell runs, so you take hits instead of dying.</summary>
    internal class HidanImmortalRunner : MonoBehaviour
    {
        /// <summary>
        /// One runner per pawn. An entry is removed only in OnDestroy, and only when it still
        /// points at the runner being destroyed, so an ended runner being torn down never removes
        /// the newer runner that replaced it.
        /// </summary>
        private static readonly Dictionary<Pawn, HidanImmortalRunner> Active = new Dictionary<Pawn, HidanImmortalRunner>();
        /// <summary>
        /// Static, so the round handlers are subscribed once for the whole process, on the first
        /// Begin.
        /// </summary>
        private static bool hooked;

        public static bool Has(Pawn p)
        {
            HidanImmortalRunner r;
            // Compares against the deadline directly, so Has turns false the moment time runs out,
            // even on a frame where Update has not yet called Finish.
            return p != null && Active.TryGetValue(p, out r) && r != null && !r.ended &&
                Time.time < r.until;
        }

        /// <summary>Start (or renew) Immortality on a pawn for the given seconds.</summary>
        public static bool Begin(HidanImmortalitySpell spell, Pawn pawn, float seconds)
        {
            Hook();
            HidanImmortalRunner existing;
            // Renewal resets the deadline rather than adding to it: with 3 seconds left, Begin(10)
            // leaves 10 seconds from now. No second lock is taken, and true tells the caller this
            // was a renewal.
            if (Active.TryGetValue(pawn, out existing) && existing != null && !existing.ended)
            {
                existing.until = Time.time + seconds;
                existing.spell = spell;
                return true;
            }
            HidanImmortalRunner r = new GameObject("MOD_HidanImmortality").AddComponent<HidanImmortalRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.pawnId = pawn.netId;
            r.hurtbox = pawn.Hurtbox;
            r.until = Time.time + seconds;
            try
            {
                // The count only goes up while it is below 250. locked records whether this runner
                // added a lock, so Release only takes back a lock it actually added.
                if (r.hurtbox.DeathInvulnerableLocks < 250)
                { r.hurtbox.DeathInvulnerableLocks++; r.locked = true; }
                r.hurtbox.DeathInvulnerableTriggeredEvent += r.OnSaved;
            }
            catch (Exception e) { Plugin.Log.LogWarning("Immortality: couldn't lock your health: " + e.Message); }
            // The runner is registered even if locking threw, so Has still reports it and Update
            // will still end it.
            Active[pawn] = r;
            return false;
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }

        private static void EndAll()
        {
            // Iterates a copy of the values, because Finish and the destruction it triggers lead
            // to OnDestroy removing entries from Active. Ending on a round change passes false, so
            // no end effect is broadcast.
            foreach (HidanImmortalRunner r in new List<HidanImmortalRunner>(Active.Values))
                if (r != null) r.Finish("the round changed", false);
        }

        private HidanImmortalitySpell spell;
        private Pawn pawn;
        private uint pawnId;
        private PawnHurtbox hurtbox;
        private float until;
        private bool locked;
        private bool ended;
        private float nextSaved;
        private int saves;

        private void OnSaved()
        {
            // The 0.6 second window means a trigger at 10.0 counts, one at 10.3 is ignored and not
            // counted, and one at 10.7 counts again.
            if (ended || Time.time < nextSaved) return;       // a hit can fire this twice
            nextSaved = Time.time + 0.6f;
            saves++;
            try { if (spell != null && pawn != null) spell.SvSaved(pawnId, pawn.transform.position); }
            catch (Exception) { }
        }

        /// <summary>
        /// Lets the grab patch count a save for a kill it skipped, since that path never raises the
        /// hurtbox event.
        /// </summary>
        public static void Saved(Pawn p)
        {
            HidanImmortalRunner r;
            if (p != null && Active.TryGetValue(p, out r) && r != null) r.OnSaved();   // a grab-throw isn't an OnHit
        }

        private void Update()
        {
            if (ended) return;
            // Leaving is checked before death and timeout, and it ends without the broadcast those
            // two send.
            if (!NetworkServer.active || pawn == null || hurtbox == null) { Finish("you left", false); return; }
            if (pawn.IsDead) { Finish("you fell", true); return; }
            if (Time.time >= until) Finish("time's up", true);
        }

        /// <summary>
        /// ended is set before anything else, so repeat calls return at once. Release runs before
        /// the end effect is sent, and the GameObject is destroyed last.
        /// </summary>
        private void Finish(string why, bool tellEveryone)
        {
            if (ended) return;
            ended = true;
            Release();
            try { if (tellEveryone && spell != null && NetworkServer.active) spell.SvEnd(pawnId, pawn != null ? pawn.transform.position : Vector3.zero); }
            catch (Exception) { }
            Plugin.Log.LogInfo("Immortality ended (" + why + "); it kept you alive " + saves + " time(s).");
            Destroy(gameObject);
        }

        /// <summary>
        /// Finish and OnDestroy both call this. Clearing locked makes the second call skip the
        /// decrement, and removing the handler a second time does nothing. The lock is only given
        /// back on the server and never below zero.
        /// </summary>
        private void Release()
        {
            if (hurtbox == null) return;
            try
            {
                hurtbox.DeathInvulnerableTriggeredEvent -= OnSaved;
                if (locked && NetworkServer.active && hurtbox.DeathInvulnerableLocks > 0)
                    hurtbox.DeathInvulnerableLocks--;
            }
            catch (Exception) { }
            locked = false;
        }

        /// <summary>
        /// Also covers a runner destroyed without Finish, so its lock is still released and its
        /// dictionary entry dropped.
        /// </summary>
        private void OnDestroy()
        {
            ended = true;
            Release();
            HidanImmortalRunner r;
            if (pawn != null && Active.TryGetValue(pawn, out r) && r == this) Active.Remove(pawn);
        }
    }

    /// <summary>Immortality also turns off a grab's killing blow: the throw still
    /// happens, it just can't kill.</summary>
    [HarmonyPatch(typeof(StateNpcPawnCaughtComponent), "ApplyPawnHit")]
    internal static class HidanGrabFlagPatch
    {
        /// <summary>
        /// The Finalizer clears InGrab even when ApplyPawnHit throws. It returns the exception
        /// unchanged, so the error still propagates.
        /// </summary>
        private static void Prefix() { HidanImmortalKillPatch.InGrab = true; }
        private static Exception Finalizer(Exception __exception)
        { HidanImmortalKillPatch.InGrab = false; return __exception; }
    }

    [HarmonyPatch(typeof(PawnHurtbox), "SvDoKill")]
    internal static class HidanGrabKillPatch
    {
        /// <summary>
        /// Harmony's low priority, so this prefix runs after normal-priority ones. If one of those
        /// already skipped the kill, __runOriginal is false and this prefix steps aside.
        /// </summary>
        [HarmonyPriority(300)]
        private static bool Prefix(PawnHurtbox __instance, bool __runOriginal)
        {
            try
            {
                if (!__runOriginal) return true;
                // Each check falls through to the normal kill: not inside a grab hit, a
                // kill-everyone in progress, not the server, the option off or missing, or no live
                // Immortality on the pawn.
                if (!HidanImmortalKillPatch.InGrab) return true;
                if (PlayerShieldKillPatch.KillingEveryone || !NetworkServer.active) return true;
                if (Cfg.HidanImmortalityStopsGrabs == null || !Cfg.HidanImmortalityStopsGrabs.Value) return true;
                Pawn me = __instance.GetComponentInParent<Pawn>();
                if (!HidanImmortalRunner.Has(me)) return true;
                HidanImmortalRunner.Saved(me);
                Plugin.Log.LogInfo("Immortality: a killing grab only threw you.");
                // Returning false skips SvDoKill for this grab, and any exception above lets the
                // kill go ahead.
                return false;
            }
            catch (Exception) { return true; }
        }
    }

    /// <summary>A "cut": damage to a pawn through the game's own damage path for
    /// normal pawns, by hand for invulnerable ones (still shielded by any spell
    /// that blocks damage).</summary>
    internal static class HidanCuts
    {
        /// <summary>
        /// Checks run in order: missing hurtbox, dead pawn or zero damage; then a damage-blocking
        /// spell; then a vulnerable pawn takes the game's OnHit and its result. Only an
        /// invulnerable pawn goes by hand. note is filled only on the early refusals and by ByHand.
        /// </summary>
        public static bool Cut(Pawn pawn, int damage, out string note)
        {
            note = "";
            PawnHurtbox hb = pawn != null ? pawn.Hurtbox : null;
            if (hb == null || pawn.IsDead || damage <= 0) { note = "nothing to cut"; return false; }
            if (PlayerShield.Protects(pawn)) { note = "a spell is keeping you from being hurt"; return false; }
            if (!hb.IsInvulnerable)
                return hb.OnHit(damage, 0f, Vector3.zero, (StatusSO)null, false, false, false, 0u);
            return ByHand(pawn, hb, damage, ref note);
        }

        /// <summary>
        /// Builds a hit record and runs the shared filters, which may block it or change its
        /// damage. Negative damage becomes 0. The game's protection is checked after the filters,
        /// and health is only set while a round is playing. It returns true whenever nothing
        /// blocked it, even if health did not change.
        /// </summary>
        private static bool ByHand(Pawn pawn, PawnHurtbox hb, int damage, ref string note)
        {
            PlayerHits.Hit h = new PlayerHits.Hit
            {
                Pawn = pawn, Hurtbox = hb, Original = damage, Damage = damage,
                ImpactForce = 0f, Direction = Vector3.zero, AttackerId = 0
            };
            PlayerHits.RunFilters(h);
            if (h.Blocked) { note = "something blocked it"; return false; }
            int dmg = Mathf.Max(0, h.Damage);
            bool stateOk = GameManager.Instance != null && GameManager.Instance.RoundPlaying;
            if (hb.IsProtected) { note = "the game's protection soaked it up"; return false; }
            int before = hb.Health;
            // For example, health 40 and a 15 cut sets health to 25. Outside a playing round
            // health is untouched but the hit effect still plays.
            if (stateOk && dmg > 0) hb.SvSetHealth(before - dmg);
            if (dmg > 0) { try { hb.RpcOnHit(dmg); } catch (Exception) { } }
            h.Applied = stateOk ? dmg : 0;
            // Reports the drop actually read back from the hurtbox, not the damage asked for.
            // Applied is 0 when the round was not playing.
            PlayerHits.RaiseLanded(h, Mathf.Max(0, before - hb.Health));
            return true;
        }
    }

    /// <summary>Cut Self: a cut off your own body, no matter how sturdy you are.</summary>
    public class HidanCutSelfSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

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
                if (casterPawn.IsDead) return;
                // The configured damage is clamped to 1..100000, so a zero or negative setting
                // still cuts for 1.
                int dmg = Mathf.Clamp(Cfg.HidanCutDamage.Value, 1, 100000);
                PawnHurtbox hb = casterPawn.Hurtbox;
                int before = hb != null ? hb.Health : 0;
                string note;
                bool ok = HidanCuts.Cut(casterPawn, dmg, out note);
                // The quaternion carries the caster's netId in x and whether the cut landed in y
                // (1 or 0). The client handler reads y > 0.5 back as that flag.
                RpcPlayEffect((SpellEffectType)Fx.HidanCutCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, ok ? 1f : 0f, 0f, 0f));
                Plugin.Log.LogInfo(ok
                    ? "Cut Self: a " + dmg + " damage cut (health " + before + " -> " +
                      (hb != null ? hb.Health : 0) + ")."
                    : "Cut Self didn't hurt you (" + note + ").");
            }
            catch (Exception e) { Plugin.Log.LogError("Cut Self failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Runs on clients. Any other effect code falls through to the base Spell handler.
            if ((int)effectType == Fx.HidanCutCode)
            {
                Pawn who = HidanUtil.PawnById(HidanUtil.Id(rotation.x));
                if (who != null) Fx.HidanCut(who, rotation.y > 0.5f);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Baker: under Immortality, a run of cuts at your own body.</summary>
    public class HidanBakerSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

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
                if (casterPawn.IsDead) return;
                // Without Immortality the cast is handed back through HidanUtil.GiveBack and a
                // fizzle effect plays, so no cuts are queued.
                if (!HidanImmortalRunner.Has(casterPawn))
                {
                    HidanUtil.GiveBack(this, "Baker", "Immortality isn't on (it would kill you)");
                    RpcPlayEffect((SpellEffectType)Fx.HidanFizzleCode, casterPawn.transform.position, new Quaternion(casterPawn.netId, 0f, 0f, 0f));
                    return;
                }
                // Clamped to 1..60 cuts over 0.3..15 seconds. Both values travel to clients in the
                // quaternion's y and z, and the client rounds y back to a whole count.
                int cuts = Mathf.Clamp(Cfg.HidanBakerCuts.Value, 1, 60);
                float seconds = Mathf.Clamp(Cfg.HidanBakerSeconds.Value, 0.3f, 15f);
                int dmg = Mathf.Clamp(Cfg.HidanCutDamage.Value, 1, 100000);
                HidanBakerRunner.Begin(casterPawn, cuts, seconds, dmg);
                RpcPlayEffect((SpellEffectType)Fx.HidanBakerCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, cuts, seconds, 0f));
                Plugin.Log.LogInfo("Baker: " + cuts + " cuts of " + dmg + " over " + seconds.ToString("0.#") + "s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Baker failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.HidanBakerCode)
            {
                Pawn who = HidanUtil.PawnById(HidanUtil.Id(rotation.x));
                if (who != null) Fx.HidanBaker(who, Mathf.RoundToInt(rotation.y), rotation.z,
                    spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            if ((int)effectType == Fx.HidanFizzleCode)
            {
                Pawn who = HidanUtil.PawnById(HidanUtil.Id(rotation.x));
                if (who != null) Fx.HidanFizzle(who);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Runs for as long as Immortality does, draining Baker's cut queue.</summary>
    internal class HidanBakerRunner : MonoBehaviour
    {
        private static readonly Dictionary<Pawn, HidanBakerRunner> Active = new Dictionary<Pawn, HidanBakerRunner>();

        /// <summary>
        /// A re-cast while a queue is running only adds cuts. The running queue keeps its first
        /// cast's damage and interval.
        /// </summary>
        public static void Begin(Pawn pawn, int cuts, float seconds, int damage)
        {
            HidanBakerRunner r;
            if (Active.TryGetValue(pawn, out r) && r != null) { r.left += cuts; return; }   // re-cast queues more
            r = new GameObject("MOD_HidanBaker").AddComponent<HidanBakerRunner>();
            r.pawn = pawn;
            r.left = cuts;
            r.damage = damage;
            // Spreads the cuts evenly: 10 cuts over 3 seconds gives one every 0.3 seconds, with
            // the first 0.12 seconds after the cast.
            r.interval = seconds / Mathf.Max(1, cuts);
            r.next = Time.time + 0.12f;
            Active[pawn] = r;
        }

        private Pawn pawn;
        private int left;
        private int made;
        private int landed;
        private int damage;
        private float interval;
        private float next;

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            // Advances from the scheduled time rather than from now, so the pace holds. After a
            // long frame, overdue cuts fire one per frame until the queue catches up.
            next += interval;
            // Checked before every cut, so the queue stops the moment Immortality ends and the
            // remaining cuts are dropped.
            if (!HidanImmortalRunner.Has(pawn)) { Plugin.Log.LogInfo("Baker stopped: Immortality ran out."); Destroy(gameObject); return; }
            try { string note; if (HidanCuts.Cut(pawn, damage, out note)) landed++; }
            catch (Exception e) { Plugin.Log.LogWarning("Baker: " + e.Message); }
            // made counts every attempt, including ones refused or thrown, while landed counts
            // only cuts that Cut reported as done.
            made++;
            if (--left <= 0) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            HidanBakerRunner r;
            if (pawn != null && Active.TryGetValue(pawn, out r) && r == this) Active.Remove(pawn);
            // The damage total is landed times the per-cut damage asked for, not the health
            // actually lost.
            if (made > 0) Plugin.Log.LogInfo("Baker: " + landed + " of " + made + " cut(s) landed (" + (landed * damage) + " damage).");
        }
    }
}
