/*
 * Holds two Zetsu effects that share one counter. ZetsuSporeRunner is a singleton created on first
 * use; on the server it damages covered monsters at a fixed interval until each cover expires or
 * the monster is gone. ZetsuMimicrySpell picks a monster on the server, starts a
 * ZetsuMimicryRunner and tells clients to hide the caster and show the copy; SvEnd broadcasts the
 * end. The runner hides the pawn, records fire presses and other spell casts as acting, and ends
 * on death, attack, timeout or round change. A Harmony prefix on NpcBehaviour.OnHit reports hits
 * to the runner, and the spore runner raises Passive around its own hits so they are ignored.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ZETSU SPORE — cover a monster in spores: until the cover runs out it
    // takes a little damage every tick. The cover is drained when the time is
    // spent or the monster is gone, and the runner clears between rounds.
    internal class ZetsuSporeRunner : MonoBehaviour
    {
        /// <summary>
        /// Per-monster cover; Next and Until are Time.time values in seconds.
        /// </summary>
        private class Entry
        {
            public NetworkIdentity Caster;
            public float Next;    // the next mote
            public float Until;   // when the cover thins out
        }

        /// <summary>
        /// Created by the first Add, which also subscribes Clear to both round events exactly once.
        /// </summary>
        private static ZetsuSporeRunner instance;
        private readonly Dictionary<NpcBehaviour, Entry> covered = new Dictionary<NpcBehaviour, Entry>();
        /// <summary>
        /// Monsters to drop are gathered here and removed after the loop, because a Dictionary
        /// can't be changed while it is being enumerated.
        /// </summary>
        private readonly List<NpcBehaviour> scratch = new List<NpcBehaviour>();
        private int ticks;

        /// <summary>
        /// The first tick comes at now + delay + interval: with delay 1 and interval 2, three
        /// seconds after Add.
        /// </summary>
        public static void Add(NpcBehaviour npc, NetworkIdentity caster, float seconds, float delay)
        {
            if (instance == null)
            {
                instance = new GameObject("MOD_ZetsuSpores").AddComponent<ZetsuSporeRunner>();
                RoundEvents.Started += Clear;
                RoundEvents.Ended += Clear;
            }
            // Interval is clamped to 0.5–60 s, the same clamp Update uses.
            float interval = Mathf.Clamp(Cfg.ZetsuSporeTickSeconds.Value, 0.5f, 60f);
            Entry entry;
            // Re-covering keeps the existing Next, so the tick rhythm isn't reset, and Until never
            // shrinks: cover ending at t=10 poked again at t=5 for 3 s still ends at 10.
            if (instance.covered.TryGetValue(npc, out entry))
            {
                // A second poke extends it (and switches whose the kill is).
                entry.Until = Mathf.Max(entry.Until, Time.time + seconds);
                entry.Caster = caster;
                return;
            }
            instance.covered[npc] = new Entry
            {
                Caster = caster,
                Next = Time.time + delay + interval,
                Until = Time.time + seconds
            };
        }

        /// <summary>
        /// Hooked to both round start and end, so no cover carries over into another round.
        /// </summary>
        private static void Clear()
        {
            if (instance != null) instance.covered.Clear();
        }

        private void Update()
        {
            // Off the server the table is emptied every frame, so damage is only ever dealt by the
            // server.
            if (!NetworkServer.active) { covered.Clear(); return; }
            if (covered.Count == 0) return;

            float now = Time.time;
            // Negative config counts as 0; with 0 damage entries still expire but Next is never
            // advanced and no hit is made.
            int damage = Mathf.Max(0, Cfg.ZetsuSporeDamage.Value);
            float interval = Mathf.Clamp(Cfg.ZetsuSporeTickSeconds.Value, 0.5f, 60f);
            scratch.Clear();
            foreach (KeyValuePair<NpcBehaviour, Entry> pair in covered)
            {
                NpcBehaviour npc = pair.Key;
                Entry entry = pair.Value;
                // A destroyed monster compares equal to null through Unity's overloaded ==; it is
                // still removable from the dictionary after the loop.
                if (npc == null || npc.IsKilled || now >= entry.Until)
                {
                    scratch.Add(npc);   // monster gone — drain the cover
                    continue;
                }
                if (now < entry.Next) continue;

                if (damage <= 0) continue;
                // Next moves before the checks below, so an inactive or sealed monster is tried
                // again only after a full interval, not every frame.
                entry.Next = now + interval;
                try
                {
                    // Raised before the checks; because continue inside try still runs finally,
                    // the decrement always balances it.
                    ZetsuMimicryRunner.Passive++;   // our hit must not fire the Mimicry curse
                    if (!npc.gameObject.activeInHierarchy || ItachiSealRunner.IsSealed(npc)) continue;
                    // The flag is false while OnHit runs, so the attack patch passes this hit on
                    // to ZetsuMimicryRunner.Hit, where Passive makes it return early.
                    npc.CollisionHitThisFrame = false;
                    npc.OnHit(damage, Vector3.up * 0.01f, false, entry.Caster);
                    npc.CollisionHitThisFrame = true;
                    ticks++;
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning("Spore Technique: a tick failed: " + e.Message);
                    // A monster whose tick throws is dropped from the cover instead of failing
                    // again on the next tick.
                    scratch.Add(npc);
                }
                finally
                {
                    ZetsuMimicryRunner.Passive--;
                }
            }
            foreach (NpcBehaviour npc in scratch) covered.Remove(npc);
        }
    }

    // MIMICRY — poke at a monster and you copy it for the duration: your own
    // body is hidden and the others see the monster in your place. The first
    // attack or cast you make drops the copy.
    public class ZetsuMimicrySpell : Spell
    {
        private const int MimicryFx = Fx.ZetsuMimicryCode;
        private const int MimicryEndFx = Fx.ZetsuMimicryEndCode;

        public override bool IsInstantCast { get { return true; } }

        /// <summary>
        /// spellData is filled from SpellDataStore before base.Awake when none is assigned.
        /// </summary>
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        /// <summary>
        /// The base activation runs on every peer; target search and the runner are server-only.
        /// </summary>
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active) return;
            if (casterPawn == null) return;
            try
            {
                float range = Mathf.Clamp(Cfg.ZetsuMimicryRange.Value, 2f, 150f);
                Vector3 eye, fwd;
                PokeAim.Get(casterPawn, out eye, out fwd);
                // A monster hit along the aim ray wins; if the ray misses or finds a killed
                // monster, the nearest living enemy within the same range is used.
                Combat.TargetHit direct = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, eye, fwd, range, 0.8f);
                NpcBehaviour target = direct.Npc != null && !direct.Npc.IsKilled
                    ? direct.Npc
                    : Combat.NearestEnemy(casterPawn.transform.position, range, false, null);
                // The target needs a network identity because clients find the copied monster by
                // its netId.
                if (target == null || target.netIdentity == null)
                {
                    MadaraHelpers.Refund(this, "Mimicry", "no monster to copy");
                    return;
                }
                // Duration is clamped to 1–600 s.
                float duration = Mathf.Clamp(Cfg.ZetsuMimicryDuration.Value, 1f, 600f);
                ZetsuMimicryRunner.Begin(this, casterPawn, target.netId, duration);
                // Payload: x is the caster netId, y the target netId, z the duration.
                RpcPlayEffect((SpellEffectType)MimicryFx, casterPawn.transform.position,
                    new Quaternion((float)casterPawn.netId, (float)target.netId, duration, 0f));
                Plugin.Log.LogInfo(string.Format(
                    "Mimicry: you look like {0} for {1:0}s.", target.name, duration));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Mimicry failed: " + e);
            }
        }

        // ------------------------------------------------------------- FX ---
        public void SvEnd(uint pawnId, uint npcId, Vector3 at)
        {
            // Broadcasts the end of a copy: x is the pawn netId, y the monster netId, and the
            // position is where the pawn stood.
            RpcPlayEffect((SpellEffectType)MimicryEndFx, at,
                new Quaternion((float)pawnId, (float)npcId, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            {
                int effectFlag = (int)effectType;
                if (effectFlag == MimicryFx)
                {
                    // Resolves the pawn from x, falling back to the caster identity's Pawn;
                    // nothing happens if neither is found.
                    Pawn pawn = Who.Named(rotation.x, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                    if (pawn == null) return;
                    float dur = rotation.z;
                    // The local hide is asked for half a second longer than the copy's duration;
                    // the end effect removes it by the same tag.
                    LocalHide.Add(pawn, "ZetsuMimicry", dur + 0.5f);
                    // netIds travel as floats and are rounded back to uint here.
                    Fx.ZetsuMimicry(pawn, (uint)Mathf.RoundToInt(rotation.y), dur,
                        spellData != null ? spellData.startEvent : default(FMODUnity.EventReference));
                    return;
                }
                if (effectFlag == MimicryEndFx)
                {
                    // No fallback pawn here, unlike the start effect; with no pawn found nothing
                    // is undone.
                    Pawn pawn = Who.Named(rotation.x, null);
                    if (pawn == null) return;
                    LocalHide.Remove(pawn, "ZetsuMimicry");
                    Fx.ZetsuMimicryEnd(pawn, (uint)Mathf.RoundToInt(rotation.y),
                        spellData != null ? spellData.startEvent : default(FMODUnity.EventReference));
                    return;
                }
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // The copy itself: the player hide is the shared one; the copy ends when
    // time runs out, the pawn falls, the round changes, or the pawn attacks.
    internal class ZetsuMimicryRunner : MonoBehaviour
    {
        /// <summary>
        /// At most one runner per pawn; Begin finishes any earlier runner for that pawn before
        /// registering a new one.
        /// </summary>
        private static readonly Dictionary<Pawn, ZetsuMimicryRunner> Active = new Dictionary<Pawn, ZetsuMimicryRunner>();
        /// <summary>
        /// Guards the static event subscriptions so they are added once and never removed.
        /// </summary>
        private static bool hooked;
        /// <summary>
        /// Makes each runner's hide key unique, e.g. "ZetsuMimicry#12#3" for pawn 12's third copy,
        /// so each runner hides and shows under its own key.
        /// </summary>
        private static int serial;
        // The mote's own strike (OnHit) must not count as the caster's attack.
        internal static int Passive;

        private YAPYAP.PawnBlackboard board;
        private ZetsuMimicrySpell spell;
        private Pawn pawn;
        private uint pawnId, npcId;
        private string key;
        private float until;
        private bool hidden, ended, attacked;
        // When the caster last pressed fire or cast a spell.
        private float actedAt = -100f;

        public static void Begin(ZetsuMimicrySpell spell, Pawn pawn, uint npcId, float duration)
        {
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
                YAPYAP.Spell.OnSpellCast += OnCast;
            }
            ZetsuMimicryRunner old;
            // Finish(null) gives no reason, which skips the end RPC and the log, so clients only
            // see the new copy start.
            if (Active.TryGetValue(pawn, out old) && old != null) old.Finish(null);
            ZetsuMimicryRunner r = new GameObject("MOD_ZetsuMimicry").AddComponent<ZetsuMimicryRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.pawnId = pawn.netId;
            r.npcId = npcId;
            r.key = "ZetsuMimicry#" + pawn.netId + "#" + (++serial);
            r.until = Time.time + duration;
            Active[pawn] = r;
            try
            {
                // hidden is set only after Hide succeeds, so Restore never shows a pawn whose hide
                // failed.
                PlayerHide.Hide(pawn, r.key);
                r.hidden = true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Mimicry: couldn't hide your body: " + e.Message);
            }
            // Pressing fire counts as acting.
            try
            {
                r.board = pawn.Blackboard;
                // If reading the blackboard throws, board is cleared so Restore doesn't try to
                // unsubscribe.
                if (r.board != null) r.board.OnFireInputPressedEvent += r.OnFire;
            }
            catch (Exception) { r.board = null; }
        }

        private void OnFire() { actedAt = Time.time; }

        // Spell casts are caught wherever they're made, not only from the
        // fire key.
        private static void OnCast(YAPYAP.Spell spell)
        {
            // Any other spell cast by a pawn with a live runner stamps actedAt; all exceptions
            // here are swallowed.
            try
            {
                if (Active.Count == 0 || spell == null || spell is ZetsuMimicrySpell) return;   // his own cast doesn't count
                if (spell.NetworkcasterIdentity == null) return;
                Pawn owner = spell.NetworkcasterIdentity.GetComponent<Pawn>();
                ZetsuMimicryRunner r;
                if (owner != null && Active.TryGetValue(owner, out r) && r != null && !r.ended)
                    r.actedAt = Time.time;
            }
            catch (Exception) { }
        }

        // The pawn behind a hit source — the pawn itself, or the owner of a
        // hitbox, projectile, channel, hammer or spell.
        private static Pawn OwnerOf(NetworkIdentity source, out bool weapon)
        {
            // First the source's own Pawn (weapon stays false); otherwise the first non-null owner
            // among hitbox, projectile, channel, hammer and spell, in that order, with weapon set
            // true. Returns null when none of these gives an owner.
            weapon = false;
            Pawn p = source.GetComponent<Pawn>();
            if (p != null) return p;
            NetworkIdentity owner = null;
            HitboxBase hb = source.GetComponent<HitboxBase>();
            if (hb != null) owner = hb.owner;
            if (owner == null)
            {
                BaseProjectile bp = source.GetComponent<BaseProjectile>();
                if (bp != null) owner = bp.Caster;
            }
            if (owner == null)
            {
                BaseChanneledController ch = source.GetComponent<BaseChanneledController>();
                if (ch != null) owner = ch.Networkcaster;
            }
            if (owner == null)
            {
                SpawnableHammer sh = source.GetComponent<SpawnableHammer>();
                if (sh != null) owner = sh.Caster;
            }
            if (owner == null)
            {
                Spell spell = source.GetComponent<Spell>();
                if (spell != null) owner = spell.NetworkcasterIdentity;
            }
            if (owner == null) return null;
            weapon = true;
            return owner.GetComponent<Pawn>();
        }

        // A hit by a weapon of the pawn always ends the copy; a direct hit by
        // the pawn ends it only within the window after the pawn acted.
        public static void Hit(NetworkIdentity source)
        {
            if (source == null || Active.Count == 0) return;
            // Any hit made while the spore runner is ticking is ignored here.
            if (Passive > 0) return;   // the wanderer's own poison/acid mote
            bool weapon;
            Pawn owner = OwnerOf(source, out weapon);
            ZetsuMimicryRunner r;
            if (owner == null || !Active.TryGetValue(owner, out r) || r == null || r.ended) return;
            // Window is clamped to 0–120 s. With a 2 s window and actedAt = 10, a direct hit at
            // 11.5 ends the copy and one at 12.5 does not; weapon hits ignore the window.
            float window = Mathf.Clamp(Cfg.ZetsuMimicryAttackWindow.Value, 0f, 120f);
            // Only a flag is set; Update ends the copy on its next frame.
            if (weapon || Time.time - r.actedAt <= window) r.attacked = true;
        }

        private static void EndAll()
        {
            // Iterates a copy because Finish removes runners from Active.
            foreach (ZetsuMimicryRunner r in new List<ZetsuMimicryRunner>(Active.Values))
                if (r != null) r.Finish("the round changed");
        }

        private void Update()
        {
            if (ended) return;
            // Off the server the runner destroys itself without calling Restore, and OnDestroy
            // skips Restore as well.
            if (!NetworkServer.active) { ended = true; Destroy(gameObject); return; }
            // Checked in order: death, then an attack, then the timeout, so the logged reason
            // follows that priority.
            if (pawn == null || pawn.IsDead) { Finish("you fell"); return; }
            if (attacked) { Finish("you attacked"); return; }
            if (Time.time >= until) Finish("time's up");
        }

        private void Finish(string why)
        {
            // Makes Finish safe to call twice, as EndAll and Update may both reach it.
            if (ended) return;
            ended = true;
            Restore();
            // The end RPC is sent only when a reason is given; if the pawn is gone the position is
            // Vector3.zero.
            try { if (why != null && spell != null) spell.SvEnd(pawnId, npcId, pawn != null ? pawn.transform.position : Vector3.zero); }
            catch (Exception) { }
            if (why != null) Plugin.Log.LogInfo("Mimicry over (" + why + ").");
            ZetsuMimicryRunner own;
            // Removes the entry only if it still points to this runner, so a newer runner for the
            // same pawn stays registered.
            if (pawn != null && Active.TryGetValue(pawn, out own) && own == this) Active.Remove(pawn);
            Destroy(gameObject);
        }

        private void Restore()
        {
            try { if (board != null) board.OnFireInputPressedEvent -= OnFire; }
            catch (Exception) { }
            board = null;
            if (!hidden || pawn == null) return;
            hidden = false;
            try { PlayerHide.Show(pawn, key); }
            catch (Exception) { }
        }

        /// <summary>
        /// Covers destruction by any other path. Restore is harmless to repeat, since it clears
        /// board and hidden on its first run.
        /// </summary>
        private void OnDestroy()
        {
            ended = true;
            if (NetworkServer.active) Restore();
            try { if (board != null) board.OnFireInputPressedEvent -= OnFire; }
            catch (Exception) { }
            board = null;
            ZetsuMimicryRunner own;
            if (pawn != null && Active.TryGetValue(pawn, out own) && own == this) Active.Remove(pawn);
        }
    }

    // Any hit on a monster is checked against the running copies before it
    // lands.
    [HarmonyPatch(typeof(NpcBehaviour), "OnHit")]
    internal static class ZetsuMimicryAttackPatch
    {
        /// <summary>
        /// Skips when another prefix blocked the original, on zero or negative damage, on killed
        /// monsters, on clients, and when CollisionHitThisFrame is already set; all exceptions are
        /// swallowed so the hit itself always goes on.
        /// </summary>
        private static void Prefix(NpcBehaviour __instance, int damage, NetworkIdentity source, bool __runOriginal)
        {
            try
            {
                if (!__runOriginal || source == null || damage <= 0 || __instance == null || !NetworkServer.active) return;
                if (__instance.CollisionHitThisFrame) return;
                if (__instance.IsKilled) return;
                ZetsuMimicryRunner.Hit(source);
            }
            catch (Exception) { }
        }
    }
}
