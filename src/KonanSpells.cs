/*
 * Builds four host-driven paper spells: a shuriken line that cuts at the aimed point, toggleable
 * wings, a dispersal that hides and shields the caster until reform, and an ocean of delayed
 * blasts around the caster. Each spell does its work only when NetworkServer is active, and hands
 * the timed work to a runner component on a new GameObject. The spell then sends one RpcPlayEffect
 * with the effect's numbers packed into the Quaternion. Each client unpacks those numbers in its
 * UserCode override to play visuals and sound. KonanHost is the state the spells share: wing
 * expiry times and the live dispersal runner per pawn, both cleared whenever a round starts or
 * ends.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ==============================================================
    // Shared host-side state for the Paper kit.
    // ==============================================================

    internal static class KonanHost
    {
        // Pawn -> expiry time of their paper wings.
        private static readonly Dictionary<Pawn, float> Wings = new Dictionary<Pawn, float>();
        // Pawn -> the dispersal runner keeping them scattered.
        public static readonly Dictionary<Pawn, KonanDispersalRunner> Dispersed =
            new Dictionary<Pawn, KonanDispersalRunner>();

        /// <summary>
        /// Guards Hook so the round events get Reset subscribed once, however many casts call Hook.
        /// </summary>
        private static bool hooked;
        public static void Hook()
        {
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += Reset;
            RoundEvents.Ended += Reset;
        }

        /// <summary>
        /// Reset runs on both round start and end, so no wings or dispersals carry across rounds.
        /// </summary>
        private static void Reset()
        {
            Wings.Clear();
            // Reform is called on a snapshot of the values, so the live dictionary is not being
            // enumerated while runners end themselves; the Clear afterwards drops every entry,
            // including null ones.
            foreach (KonanDispersalRunner r in new List<KonanDispersalRunner>(Dispersed.Values))
                if (r != null) r.Reform("the round changed");
            Dispersed.Clear();
        }

        /// <summary>
        /// Wings[p] overwrites, so a recast simply replaces the expiry time; a null pawn is
        /// ignored.
        /// </summary>
        public static void SetWings(Pawn p, float until) { if (p != null) Wings[p] = until; }
        public static void ClearWings(Pawn p) { if (p != null) Wings.Remove(p); }
        /// <summary>
        /// Expired entries are pruned lazily: a pawn that is dead or past its time is removed here
        /// on the first query, and the call returns false.
        /// </summary>
        public static bool HasWings(Pawn p)
        {
            if (p == null || !Wings.TryGetValue(p, out float until)) return false;
            if (p.IsDead || Time.time >= until)
            {
                Wings.Remove(p);
                return false;
            }
            return true;
        }

        public static bool IsDispersed(Pawn p)
        {
            // The r != null test uses Unity's null check, so a runner whose GameObject has been
            // destroyed counts as not dispersed even if its entry is still present.
            return p != null && Dispersed.TryGetValue(p, out KonanDispersalRunner r) && r != null;
        }
    }

    // ==============================================================
    // 1. Paper Shuriken: a line of tags at the aimed point.
    // ==============================================================

    public class KonanPaperShurikenSpell : Spell
    {
        /// <summary>
        /// Flight speed used only to derive travel time: at 16 m the shuriken takes 16 / 32 = 0.5 s
        /// to arrive.
        /// </summary>
        public const float Speed = 32f;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // All gameplay runs on the server only; clients get their visuals from the RPC below.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 dir);
                // A configured range is clamped into 2..120 m before use.
                float range = Mathf.Clamp(Cfg.KonanShurikenRange.Value, 2f, 120f);

                // The aimed point: first solid thing in line, skipping yourself.
                Vector3 end = eye + dir * range;
                // RaycastAll returns hits in no set order, so they are sorted by distance before
                // picking the nearest one that is neither part of the caster nor this spell's own
                // object. If none qualifies, end stays at full range.
                RaycastHit[] hits = Physics.RaycastAll(eye, dir, range, ~0,
                    QueryTriggerInteraction.Ignore);
                Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
                foreach (RaycastHit h in hits)
                {
                    if (h.collider == null) continue;
                    if (h.collider.transform.IsChildOf(casterPawn.transform)) continue;
                    NetworkIdentity ni = h.collider.GetComponentInParent<NetworkIdentity>();
                    if (ni != null && ni == netIdentity) continue;
                    end = h.point;
                    break;
                }

                // Flight: from the wand tip if spawned, else from the eye.
                Vector3 from = PokeAim.WandTip(this, out Vector3 tip) ? tip : eye;
                // Travel time is clamped into 0.05..1.6 s; for example 100 m gives 100 / 32 =
                // 3.125 s, which is cut to 1.6 s.
                float travel = Mathf.Clamp(Vector3.Distance(from, end) / Speed, 0.05f, 1.6f);

                int cuts = Mathf.Clamp(Cfg.KonanShurikenHits.Value, 1, 9);
                GameObject go = new GameObject("MOD_KonanShuriken");
                // The runner is given the aim direction as well as the point, and it starts
                // cutting only once the travel time has elapsed.
                go.AddComponent<KonanShurikenRunner>().Init(NetworkcasterIdentity, end, dir, travel, cuts);

                // The Quaternion packs the start point into x, y, z and cuts * 10 + travel into w;
                // travel stays below 10, so both can be recovered. For example, 3 cuts with 0.8 s
                // travel send w = 30.8.
                RpcPlayEffect((SpellEffectType)Fx.KonanShurikenCode, end,
                    new Quaternion(from.x, from.y, from.z, cuts * 10f + travel));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Paper Shuriken failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == (SpellEffectType)Fx.KonanShurikenCode)
            {
                // Unpacking w = 30.8 gives floor(3.08 + 0.001) = 3 cuts and 30.8 - 30 = 0.8 s
                // travel; the small epsilon keeps float rounding from dropping a whole cut.
                int cuts = Mathf.Clamp(Mathf.FloorToInt(rotation.w / 10f + 0.001f), 1, 9);
                float travel = Mathf.Clamp(rotation.w - cuts * 10f, 0.05f, 2f);
                Vector3 from = new Vector3(rotation.x, rotation.y, rotation.z);
                Fx.KonanShuriken(PokeAim.StartPoint(this, from), position, travel, cuts, KonanShurikenRunner.CutGap,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // ==============================================================
    // The shuriken line over time, on the server. The aimed point and
    // the aim direction ride along for the cuts.
    // ==============================================================

    internal class KonanShurikenRunner : MonoBehaviour
    {
        /// <summary>
        /// The first cut lands when the travel time has elapsed, and each later cut follows CutGap
        /// later, so 3 cuts land at +0, +0.11 and +0.22 s after arrival.
        /// </summary>
        public const float CutGap = 0.11f;          // seconds between successive tags

        private NetworkIdentity caster;
        private Vector3 point;
        private Vector3 dir;
        private float start;
        private int cuts;
        private int done;
        private int hits;

        public void Init(NetworkIdentity caster, Vector3 point, Vector3 dir, float travel, int cuts)
        {
            this.caster = caster;
            this.point = point;
            this.dir = dir;
            this.cuts = cuts;
            // start is the arrival time; cut number n is due at start + n * CutGap.
            start = Time.time + travel;
        }

        private void Update()
        {
            // If the server has stopped, the runner is discarded without dealing any further cuts.
            if (!NetworkServer.active) { Destroy(gameObject); return; }

            try
            {
                // The while loop catches up: after a long frame, every cut that is already due is
                // dealt in that same frame. Config values are read again for each cut.
                while (done < cuts && Time.time >= start + done * CutGap)
                {
                    // hits adds up whatever SlashArea returns for each cut; it is used only for
                    // the closing log line.
                    hits += Combat.SlashArea(caster, point, dir,
                        Mathf.Clamp(Cfg.KonanShurikenRadius.Value, 0.3f, 6f),
                        Mathf.Max(0, Cfg.KonanShurikenEnemyDamage.Value),
                        Mathf.Max(0, Cfg.KonanShurikenPlayerDamage.Value),
                        Mathf.Max(0, Cfg.KonanShurikenPropDamage.Value),
                        Mathf.Max(0f, Cfg.KonanShurikenForce.Value));
                    done++;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Paper Shuriken failed: " + ex);
                // After an error, remaining cuts are skipped so the runner ends this frame rather
                // than failing on every frame.
                done = cuts;
            }

            if (done < cuts) return;
            if (hits > 0) Plugin.Log.LogInfo($"Paper Shuriken: {cuts} cut(s), {hits} hit(s).");
            Destroy(gameObject);
        }
    }

    // ==============================================================
    // 2. Paper Wings: a few seconds of flight while airborne.
    // ==============================================================

    public class KonanPaperWingsSpell : Spell
    {
        /// <summary>
        /// The FreeRecast helper is used in fixed places: Save before each activation, Keep on the
        /// paths that start no new flight, and Restore when the spell deactivates.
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

        // Toggling off just folds the wings back up where they are.
        public override bool CanCast()
        {
            // On the server, a caster with active wings skips base.CanCast and needs only to be
            // idle, off cooldown and initialized, so the fold-away recast is let through. Clients
            // always fall through to the base check.
            if (NetworkServer.active && NetworkcasterIdentity != null)
            {
                Pawn pawn = NetworkcasterIdentity.GetComponent<Pawn>();
                if (KonanHost.HasWings(pawn))
                    return !isCasting && !IsOnCooldown && isInitialized;
            }
            return base.CanCast();
        }

        public override void OnSpellActivate()
        {
            // Save has to run before base.OnSpellActivate so there is a prior state to restore
            // later.
            free.Save(this);
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                // Hook is idempotent; calling it on each cast makes sure round resets are
                // subscribed before any wings are stored.
                KonanHost.Hook();

                // A second cast while the wings are up folds them instead. The pawn's netId goes
                // in rotation.x so clients fold the right pawn.
                if (KonanHost.HasWings(casterPawn))
                {
                    KonanHost.ClearWings(casterPawn);
                    free.Keep(this);
                    RpcPlayEffect((SpellEffectType)Fx.KonanWingsFoldCode, casterPawn.transform.position,
                        new Quaternion(casterPawn.netId, 0f, 0f, 0f));
                    Plugin.Log.LogInfo("Paper Wings folded away.");
                    return;
                }

                // Wings cannot open while the caster is scattered by Paper Dispersal; this path
                // returns after calling Keep, as the toggle-off path does.
                if (KonanHost.IsDispersed(casterPawn))
                {
                    free.Keep(this);
                    Plugin.Log.LogInfo("Paper Wings: you're scattered into paper (reform first), charge returned.");
                    return;
                }

                float duration = Mathf.Clamp(Cfg.KonanWingsDuration.Value, 3f, 600f);
                casterPawn.NotifyTeleported();
                // The host expiry is 0.8 s + duration + 0.5 s from now, so 10 s of wings expire
                // 11.3 s after the cast; the same 0.8 s lead also pads the client's third-person
                // hold.
                KonanHost.SetWings(casterPawn, Time.time + 0.8f + duration + 0.5f);

                // Packs duration, speed, climb and the third-person flag (1 or 0) into x, y, z, w
                // for the clients.
                RpcPlayEffect((SpellEffectType)Fx.KonanWingsCode, casterPawn.transform.position,
                    new Quaternion(duration,
                        Mathf.Clamp(Cfg.KonanWingsSpeed.Value, 1f, 40f),
                        Mathf.Clamp(Cfg.KonanWingsClimb.Value, 0.5f, 30f),
                        Cfg.KonanWingsThirdPerson.Value ? 1f : 0f));

                Plugin.Log.LogInfo($"Paper Wings for {duration:0}s.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Paper Wings failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch (effectType)
            {
                case SpellEffectType kw when kw == (SpellEffectType)Fx.KonanWingsCode:
                {
                    Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                    if (pawn == null) return;
                    // The w flag travels as 1 or 0, so 0.5 splits the two cleanly.
                    bool paper = rotation.w > 0.5f;   // third-person view while flying
                    // Only the flying player's own client changes its camera; every client still
                    // starts the wing visuals and sound.
                    if (pawn.isLocalPlayer && paper)
                        ThirdPersonHold.Hold(pawn, "mount", 0.8f + rotation.x);
                    MountFx.Begin<KonanWingsFx>(pawn, rotation.x, rotation.y, rotation.z, paper);
                    Fx.PlaySound(spellData != null ? spellData.startEvent : default(EventReference), position);
                    break;
                }
                case SpellEffectType kw when kw == (SpellEffectType)Fx.KonanWingsFoldCode:
                {
                    // A netId above 0.5 picks the folding pawn; otherwise the fold falls back to
                    // this spell's caster.
                    Pawn target = rotation.x > 0.5f ? SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x)) : null;
                    KonanWingsFx.Fold(target != null ? target
                        : (NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null));
                    break;
                }
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    break;
            }
        }
    }

    // ==============================================================
    // 3. Paper Dispersal: scatter into cloud paper, fly, reform.
    // ==============================================================

    public class KonanPaperDispersalSpell : Spell
    {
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

        // Reform is allowed whenever you're scattered.
        public override bool CanCast()
        {
            // On the server, a scattered caster skips base.CanCast and needs only to be idle, off
            // cooldown and initialized, so a reform can always be cast. Clients fall through to
            // the base check.
            if (NetworkServer.active && NetworkcasterIdentity != null)
            {
                Pawn pawn = NetworkcasterIdentity.GetComponent<Pawn>();
                if (KonanHost.IsDispersed(pawn))
                    return !isCasting && !IsOnCooldown && isInitialized;
            }
            return base.CanCast();
        }

        public override void OnSpellActivate()
        {
            free.Save(this);
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                KonanHost.Hook();

                // Casting while a live runner exists for this caster is the reform action; Reform
                // itself ignores repeat calls.
                if (KonanHost.Dispersed.TryGetValue(casterPawn, out KonanDispersalRunner runner) && runner != null)
                {
                    free.Keep(this);
                    runner.Reform("you reformed");
                    return;
                }

                // Dispersing with wings folds the wings.
                if (KonanHost.HasWings(casterPawn))
                {
                    KonanHost.ClearWings(casterPawn);
                    RpcPlayEffect((SpellEffectType)Fx.KonanWingsFoldCode, casterPawn.transform.position,
                        new Quaternion(casterPawn.netId, 0f, 0f, 0f));
                }

                // Dispersal length is clamped into 1..120 s; the runner reforms the caster
                // automatically when it runs out.
                float seconds = Mathf.Clamp(Cfg.KonanDispersalSeconds.Value, 1f, 120f);
                casterPawn.NotifyTeleported();
                // Begin registers the runner in KonanHost.Dispersed, which both CanCast and the
                // next activation rely on.
                KonanDispersalRunner.Begin(this, casterPawn, seconds);

                RpcPlayEffect((SpellEffectType)Fx.KonanDispersalCode, casterPawn.transform.position,
                    new Quaternion(seconds,
                        Mathf.Clamp(Cfg.KonanDispersalSpeed.Value, 1f, 40f),
                        Mathf.Clamp(Cfg.KonanDispersalClimb.Value, 0.5f, 30f),
                        0f));

                Plugin.Log.LogInfo($"Paper Dispersal for up to {seconds:0}s.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Paper Dispersal failed: " + ex);
            }
        }

        // Fired by the runner when the cloud reassembles.
        public void SvReform(Pawn pawn)
        {
            if (pawn != null)
                RpcPlayEffect((SpellEffectType)Fx.KonanReformCode, pawn.transform.position,
                    new Quaternion(pawn.netId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            // rotation.x means a netId only for the reform and fold codes; for the dispersal code
            // it holds the duration, so it must not be read as a pawn id there.
            if (rotation.x > 0.5f && (kind == Fx.KonanReformCode || kind == Fx.KonanWingsFoldCode))
            {
                Pawn target = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (target != null) pawn = target;
            }

            switch (effectType)
            {
                case SpellEffectType kd when kd == (SpellEffectType)Fx.KonanDispersalCode:
                    if (pawn == null) return;
                    KonanCloudFx.Begin(pawn, rotation.x);
                    // Clients keep the hide 2 s longer than the dispersal and the third-person
                    // hold 1 s longer, so a reform arriving at the deadline still finds both in
                    // place.
                    LocalHide.Add(pawn, "KonanDispersal", rotation.x + 2f);
                    if (pawn.isLocalPlayer)
                    {
                        ThirdPersonHold.Hold(pawn, "konan-paper", rotation.x + 1f);
                        CrackFlight.Begin(pawn, rotation.x, rotation.y, rotation.z);
                    }
                    Fx.PlaySound(spellData != null ? spellData.startEvent : default(EventReference), position);
                    break;

                case SpellEffectType kd when kd == (SpellEffectType)Fx.KonanReformCode:
                    KonanCloudFx.Reform(pawn, position);
                    LocalHide.Remove(pawn, "KonanDispersal");
                    if (pawn != null && pawn.isLocalPlayer)
                    {
                        ThirdPersonHold.Release(pawn, "konan-paper");
                        CrackFlight fly = pawn.GetComponent<CrackFlight>();
                        // The local player's flight is ended only when MountFx.For has nothing for
                        // the pawn.
                        if (fly != null && MountFx.For(pawn) == null) fly.EndFlightSoon();
                    }
                    Fx.PlaySound(spellData != null ? spellData.startEvent : default(EventReference), position);
                    break;

                case SpellEffectType kw when kw == (SpellEffectType)Fx.KonanWingsFoldCode:
                    KonanWingsFx.Fold(pawn);
                    break;

                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    break;
            }
        }
    }

    // ==============================================================
    // The dispersal itself, on the server: scattered player, hit
    // suppression, and the timed reform.
    // ==============================================================

    internal class KonanDispersalRunner : MonoBehaviour
    {
        /// <summary>
        /// Shared counter that gives each dispersal a unique shield key, so a new dispersal's
        /// entries never clash with those of an earlier one.
        /// </summary>
        private static int nextId;

        private KonanPaperDispersalSpell spell;
        private Pawn pawn;
        private string key;
        private float until;
        private bool hid;
        private bool done;

        /// <summary>
        /// Sets up the runner and registers it as the pawn's current dispersal, replacing any
        /// earlier entry.
        /// </summary>
        public static KonanDispersalRunner Begin(KonanPaperDispersalSpell spell, Pawn pawn, float seconds)
        {
            KonanDispersalRunner r = new GameObject("MOD_KonanDispersal").AddComponent<KonanDispersalRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.key = "KonanDispersal#" + (++nextId);
            r.until = Time.time + seconds;
            KonanHost.Dispersed[pawn] = r;

            // Shield the scattered player from hits.
            PlayerShield.Add(pawn, r.key, seconds + 2f);
            try
            {
                PlayerHide.Hide(pawn, "KonanDispersal");
                // hid is set only if Hide did not throw, so Restore shows only a player that was
                // actually hidden.
                r.hid = true;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Paper Dispersal: couldn't hide the player: " + ex.Message);
            }

            return r;
        }

        private void Update()
        {
            // done stops Update as soon as Reform has run, since Destroy takes effect only later.
            if (done) return;
            if (!NetworkServer.active) { done = true; Destroy(gameObject); return; }

            // A pawn that is gone or dead ends the dispersal at once through the normal Reform
            // path.
            if (pawn == null || pawn.IsDead)
            {
                Reform("they fell");
                return;
            }

            if (Time.time >= until)
                Reform("time's up");
        }

        /// <summary>
        /// Idempotent: the round reset, the recast, the timeout and a death can all call it, and
        /// only the first call acts.
        /// </summary>
        public void Reform(string why)
        {
            if (done) return;
            done = true;

            Restore();
            try
            {
                if (pawn != null)
                {
                    // The main shield is swapped for a 0.75 s landing shield under its own key, so
                    // the two entries stay separate.
                    PlayerShield.Remove(pawn, key);
                    // A short grace right after reforming.
                    PlayerShield.Add(pawn, key + "/landing", 0.75f);
                    if (spell != null) spell.SvReform(pawn);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Paper Dispersal: " + ex.Message);
            }

            Plugin.Log.LogInfo("Paper Dispersal over (" + why + ").");
            Destroy(gameObject);
        }

        private void Restore()
        {
            // Exceptions from Show are swallowed so cleanup always reaches resetting hid.
            try { if (pawn != null && hid) PlayerHide.Show(pawn, "KonanDispersal"); }
            catch (Exception) { }
            hid = false;
        }

        /// <summary>
        /// Cleanup for a runner destroyed without Reform: it shows the player again and drops the
        /// shield.
        /// </summary>
        private void OnDestroy()
        {
            if (!done && NetworkServer.active)
            {
                Restore();
                try { if (pawn != null) PlayerShield.Remove(pawn, key); }
                catch (Exception) { }
            }
            // The pawn's entry is removed only if it still points to this runner, so a newer
            // dispersal for the same pawn is left registered.
            if (pawn != null && KonanHost.Dispersed.TryGetValue(pawn, out KonanDispersalRunner cur) && cur == this)
                KonanHost.Dispersed.Remove(pawn);
        }
    }

    // ==============================================================
    // 4. Paper Ocean: a sea of paper bombs rains over an area.
    // ==============================================================

    public class KonanPaperOceanSpell : Spell
    {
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
                // Duration is clamped into 1..60 s and radius into 3..40 m.
                float duration = Mathf.Clamp(Cfg.KonanOceanDuration.Value, 1f, 60f);
                float radius = Mathf.Clamp(Cfg.KonanOceanRadius.Value, 3f, 40f);

                // The ocean covers the area around you, at your feet.
                Vector3 center = Combat.FloorBelow(casterPawn.transform.position + Vector3.up * 0.5f,
                    casterPawn.transform, 3f);

                GameObject go = new GameObject("MOD_KonanOcean");
                KonanOceanRunner run = go.AddComponent<KonanOceanRunner>();
                run.Init(this, casterPawn, NetworkcasterIdentity, center, radius, duration);

                // Packs radius into x and duration into y; the client visuals run 0.8 s longer
                // than the duration.
                RpcPlayEffect((SpellEffectType)Fx.KonanOceanCode, center,
                    new Quaternion(radius, duration, 0f, 0f));

                Plugin.Log.LogInfo($"Paper Ocean: a {radius:0}m sea of tags for {duration:0}s.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Paper Ocean failed: " + ex);
            }
        }

        /// <summary>
        /// Sends one tag's fuse and blast radius; the runner deals the damage itself once that fuse
        /// runs out.
        /// </summary>
        public void SvTag(Vector3 at, float fuse, float blastRadius)
        {
            RpcPlayEffect((SpellEffectType)Fx.KonanOceanTagCode, at,
                new Quaternion(fuse, blastRadius, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == (SpellEffectType)Fx.KonanOceanCode)
            {
                Fx.DomainDome(DomainStyle.PaperOcean, position, null, rotation.x, rotation.y + 0.8f);
                Fx.KonanOceanSea(position, rotation.x, rotation.y + 0.8f);
                Fx.PlaySound(spellData != null ? spellData.customEvent : default(EventReference), position);
                return;
            }
            if (effectType == (SpellEffectType)Fx.KonanOceanTagCode)
            {
                // Uses the explosion sound when one is set, and falls back to the spell's impact
                // event otherwise.
                EventReference bang = GameParts.ExplosionSfx.IsNull
                    ? (spellData != null ? spellData.impactEvent : default(EventReference))
                    : GameParts.ExplosionSfx;
                Fx.KonanOceanTag(position, rotation.x, rotation.y, bang);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // ==============================================================
    // The ocean rain, on the server. Points are picked on the ground
    // inside the circle, weighted toward the monsters by config; the
    // blast fires on a short delay so the tags can be seen at all.
    // ==============================================================

    internal class KonanOceanRunner : MonoBehaviour
    {
        /// <summary>
        /// The first tag falls 0.55 s after the cast; each tag then blows after a random fuse of
        /// 0.3 to 0.55 s.
        /// </summary>
        private const float FirstTagDelay = 0.55f;
        private const float FuseMin = 0.3f;
        private const float FuseMax = 0.55f;

        /// <summary>
        /// A tag that is already shown to clients, with the time at which its blast is due.
        /// </summary>
        private struct Pending { public Vector3 Point; public float At; }

        private KonanPaperOceanSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private Vector3 center;
        private float radius;
        private float endsAt;
        private float nextTag;
        private readonly List<Pending> pending = new List<Pending>();
        private int tags;
        private int hits;

        public void Init(KonanPaperOceanSpell spell, Pawn caster, NetworkIdentity casterId,
            Vector3 center, float radius, float duration)
        {
            this.spell = spell;
            this.caster = caster;
            this.casterId = casterId;
            this.center = center;
            this.radius = radius;
            endsAt = Time.time + duration;
            nextTag = Time.time + FirstTagDelay;
        }

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }

            // Tags drop only while the spell and caster exist, the caster lives and duration
            // remains. Tags already pending still blow after that.
            bool open = spell != null && caster != null && !caster.IsDead && Time.time <= endsAt;
            float blast = Mathf.Clamp(Cfg.KonanOceanBlastRadius.Value, 0.5f, 8f);

            try
            {
                if (open)
                {
                    // The rate is clamped into 0.5..25 per second, so 4 per second gives a gap of
                    // 0.25 s.
                    float gap = 1f / Mathf.Clamp(Cfg.KonanOceanBlastsPerSecond.Value, 0.5f, 25f);
                    int guard = 0;
                    // At most 6 tags are made per frame. After a long frame, nextTag still lags
                    // behind, so the rest of the backlog is made over the following frames.
                    while (Time.time >= nextTag && guard++ < 6)
                    {
                        nextTag += gap;
                        Vector3 at = PickPoint();
                        float fuse = UnityEngine.Random.Range(FuseMin, FuseMax);
                        // The fuse is measured from the frame the tag was made, not from its
                        // scheduled slot.
                        pending.Add(new Pending { Point = at, At = Time.time + fuse });
                        spell.SvTag(at, fuse, blast);
                        tags++;
                    }
                }

                // The loop walks backward so RemoveAt does not shift entries still to be checked.
                for (int i = pending.Count - 1; i >= 0; i--)
                {
                    if (Time.time < pending[i].At) continue;
                    // The blast is centred 0.4 m above the tag's ground point.
                    hits += Combat.BlastArea(casterId, pending[i].Point + Vector3.up * 0.4f, blast,
                        Mathf.Max(0, Cfg.KonanOceanEnemyDamage.Value),
                        Mathf.Max(0, Cfg.KonanOceanPlayerDamage.Value),
                        Mathf.Max(0, Cfg.KonanOceanPropDamage.Value),
                        9f, 0.7f);
                    pending.RemoveAt(i);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Paper Ocean tag failed: " + ex);
                pending.Clear();
                open = false;
                // After an error, pending is cleared and open is false, so the runner is destroyed
                // this same frame.
                endsAt = 0f;   // stop raining rather than logging every frame
            }

            // The runner stays alive until raining has stopped and every pending tag has blown.
            if (open || pending.Count > 0) return;
            Plugin.Log.LogInfo($"Paper Ocean ended: {tags} tag(s) went off, {hits} hit(s).");
            Destroy(gameObject);
        }

        // A point on the ground inside the circle: usually on/near a
        // monster, sometimes anywhere.
        private Vector3 PickPoint()
        {
            // The config value, clamped into 0..1, is the chance of aiming at a monster; with 0.7,
            // about seven tags in ten try to target one.
            if (UnityEngine.Random.value < Mathf.Clamp01(Cfg.KonanOceanAimAtMonsters.Value))
            {
                List<NpcBehaviour> foes = Combat.FindEnemies(center, radius);
                // Enemies are kept only if their horizontal distance from the centre is within the
                // radius; height is ignored.
                foes.RemoveAll(n => n == null
                    || new Vector2(n.transform.position.x - center.x,
                        n.transform.position.z - center.z).sqrMagnitude > radius * radius);
                if (foes.Count > 0)
                {
                    NpcBehaviour foe = foes[UnityEngine.Random.Range(0, foes.Count)];
                    // Aimed tags land within 0.6 m of the chosen monster.
                    Vector2 jitter = UnityEngine.Random.insideUnitCircle * 0.6f;
                    Vector3 p = foe.transform.position + new Vector3(jitter.x, 0f, jitter.y);
                    return Floor(p);
                }
            }

            // Fallback: a uniform point inside the circle, used also when no monster qualifies.
            Vector2 c = UnityEngine.Random.insideUnitCircle * radius;
            return Floor(center + new Vector3(c.x, 0f, c.y));
        }

        private Vector3 Floor(Vector3 p)
        {
            // The probe starts 1.6 m above the ocean's centre height, whatever the height of the
            // picked point.
            Vector3 floor = Combat.FloorBelow(new Vector3(p.x, center.y + 1.6f, p.z), null, 4f);
            // No floor to be had below a cliff edge: keep the rain on the ocean's own plane.
            if (Mathf.Abs(floor.y - center.y) > 2.5f) floor.y = center.y;
            return floor;
        }
    }
}
