/*
 * Server-side area hold. When cast, it gathers the nearest usable monsters around the caster and
 * hands them to MadaraDratavexRunner. Effect codes go out through the spell's RpcPlayEffect, with
 * numbers packed into the Quaternion argument. The runner places an NpcHold on each monster,
 * damages all of them on a fixed timer, and drops each one that dies, deactivates, is sealed or
 * becomes player controlled. The run ends when none remain, when the duration passes, or when a
 * round starts or ends, and its GameObject is then destroyed.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    // Infinite Dratavex: the monsters it catches around the caster are held on
    // the spot, and swords are driven through them for as long as it lasts.
    public class MadaraDratavexSpell : Spell
    {
        private const int ItachiDratavex = Fx.MadaraDratavexCastCode;
        private const int MadaraTrapPulled = Fx.MadaraDratavexTrapCode;
        private const int MadaraTrapReleased = Fx.MadaraDratavexEndCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // spellData is filled from SpellDataStore before base.Awake, so it is already set when
            // the base class runs; a value assigned earlier is kept.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients stop after base.OnSpellActivate; targeting and the hold exist only on the
            // server, and clients see them through the effect RPCs.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float radius = Mathf.Clamp(Cfg.MadaraDratavexRadius.Value, 3f, 200f);
                float duration = Mathf.Clamp(Cfg.MadaraDratavexDuration.Value, 2f, 120f);
                Vector3 me = casterPawn.transform.position;

                List<NpcBehaviour> npcs = new List<NpcBehaviour>();
                foreach (NpcBehaviour n in Combat.FindEnemies(me, radius))
                    if (ItachiHelpers.Usable(n)) npcs.Add(n);
                // Sorting by squared distance lets the cap below keep the nearest ones; e.g. 15
                // found with a cap of 12 makes RemoveRange(12, 3) drop the three farthest.
                npcs.Sort((a, b) =>
                    (a.transform.position - me).sqrMagnitude.CompareTo(
                        (b.transform.position - me).sqrMagnitude));
                int cap = Mathf.Clamp(Cfg.MadaraDratavexMaxTrapped.Value, 1, 12);
                if (npcs.Count > cap) npcs.RemoveRange(cap, npcs.Count - cap);

                // With nothing caught, the cast is refunded and neither an effect nor a runner is
                // started.
                if (npcs.Count == 0)
                {
                    MadaraHelpers.Refund(this, "Infinite Dratavex", "no monsters in range");
                    return;
                }

                PokeAim.Get(casterPawn, out Vector3 unusedOrigin, out Vector3 aim);
                Vector3 flat = DomainHelpers.Flat(aim);
                // The aim is flattened to get a horizontal facing; when it points almost straight
                // up or down the flattened vector is near zero, so Vector3.forward is used to give
                // LookRotation a valid direction.
                float yaw = Quaternion.LookRotation(
                    flat.sqrMagnitude > 0.0001f ? DomainHelpers.Flat(aim) : Vector3.forward).eulerAngles.y;
                // The Quaternion only carries four numbers: caster netId, duration, radius and
                // yaw, read back as x, y, z and w in the RPC handler.
                RpcPlayEffect((SpellEffectType)ItachiDratavex, me,
                    new Quaternion(casterPawn.netId, duration, radius, yaw));

                // Begin returns how many monsters it listed, which is every monster passed in,
                // whether or not its hold was placed.
                int trapped = MadaraDratavexRunner.Begin(this, npcs, NetworkcasterIdentity, duration);
                Plugin.Log.LogInfo($"Infinite Dratavex: {trapped} monster(s) trapped for {duration:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Infinite Dratavex failed: " + e); }
        }

        // ---- server helpers ------------------------------------------------

        public void SvTrapped(NpcBehaviour npc, float duration, float firstStab, float interval)
        {
            // Carries the monster's netId, the duration, the delay before the first stab and the
            // stab interval, so the client effect gets the stab timing.
            RpcPlayEffect((SpellEffectType)MadaraTrapPulled, npc.transform.position,
                new Quaternion(npc.netId, duration, firstStab, interval));
        }

        public void SvReleased(uint npcId, Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)MadaraTrapReleased, at, new Quaternion(npcId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case ItachiDratavex:
                    // x holds the caster netId; the cast effect's size is capped at 40, while
                    // MadaraMoon gets the unclamped radius together with duration and yaw.
                    Fx.ItachiDratavexCast(Who.Named(rotation.x, NetworkcasterIdentity != null
                        ? NetworkcasterIdentity.GetComponent<Pawn>() : null), position,
                        Mathf.Min(rotation.z, 40f));
                    Fx.MadaraMoon(position, rotation.y, rotation.z, rotation.w);
                    return;
                case MadaraTrapPulled:
                    // The float netId is rounded back to a uint, and the impact sound falls back
                    // to a default EventReference when spellData is missing.
                    Fx.MadaraTrap((uint)Mathf.RoundToInt(rotation.x),
                        position, rotation.y, rotation.z, rotation.w,
                        spellData != null
                            ? spellData.impactEvent
                            : default(FMODUnity.EventReference));
                    return;
                case MadaraTrapReleased:
                    Fx.MadaraTrapEnd((uint)Mathf.RoundToInt(rotation.x));
                    return;
                default:
                    // Codes this spell does not own go to the base Spell handling.
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    return;
            }
        }
    }

    // Server only. Keeps a group of monsters held for the whole duration and
    // strikes them on a timer for as long as it lasts.
    internal class MadaraDratavexRunner : MonoBehaviour
    {
        /// <summary>
        /// Every live runner, so EndAll can finish them; each one removes itself in OnDestroy.
        /// </summary>
        private static readonly List<MadaraDratavexRunner> Running = new List<MadaraDratavexRunner>();
        /// <summary>
        /// Round events are subscribed once, on the first Begin, and are not unsubscribed anywhere
        /// here.
        /// </summary>
        private static bool hooked;
        /// <summary>
        /// Bumped per cast and put into each hold key, so two overlapping casts on the same monster
        /// hold and release under different keys.
        /// </summary>
        private static int serial;

        /// <summary>
        /// Seconds from Begin to the first damage tick; later ticks follow every interval.
        /// </summary>
        public const float FirstStab = 1.1f;

        private MadaraDratavexSpell spell;
        private NetworkIdentity caster;
        private readonly List<Caught> caught = new List<Caught>();
        private float until;
        private float nextStab;
        private float interval;
        private int damage;
        private int stabs;
        private bool finished;

        /// <summary>
        /// Per-monster state: Held records whether NpcHold accepted the hold, and Done records that
        /// the monster has been let go. Id is kept so a release message can still name a monster
        /// whose object is gone.
        /// </summary>
        private class Caught { public NpcBehaviour Npc; public uint Id; public string Key; public bool Held; public bool Done; }

        public static int Begin(MadaraDratavexSpell spell, List<NpcBehaviour> npcs, NetworkIdentity caster, float duration)
        {
            if (!hooked) { hooked = true; RoundEvents.Started += EndAll; RoundEvents.Ended += EndAll; }

            GameObject go = new GameObject("MOD_MadaraDratavex");
            MadaraDratavexRunner r = go.AddComponent<MadaraDratavexRunner>();
            Running.Add(r);
            r.spell = spell;
            r.caster = caster;
            r.until = Time.time + duration;
            r.interval = Mathf.Clamp(Cfg.MadaraDratavexStabInterval.Value, 0.3f, 30f);
            r.nextStab = Time.time + FirstStab;
            r.damage = Mathf.Max(0, Cfg.MadaraDratavexStabDamage.Value);

            int key0 = unchecked(++serial);
            foreach (NpcBehaviour n in npcs)
            {
                Caught c = new Caught { Npc = n, Id = n.netId, Key = "MadaraDratavex:" + n.netId + ":" + key0 };
                // The hold lasts 0.3 s past the run. A monster whose hold is refused is still
                // listed and struck, but Held stays false, so no hold is released for it.
                c.Held = NpcHold.Add(n, c.Key, duration + 0.3f);
                r.caught.Add(c);
                spell.SvTrapped(n, duration, FirstStab, r.interval);
            }
            return r.caught.Count;
        }

        private static void EndAll()
        {
            // Iterates a copy because OnDestroy removes runners from Running; Finish(true) sends a
            // release message for every monster still caught.
            foreach (MadaraDratavexRunner r in Running.ToArray()) if (r != null) r.Finish(true);
        }

        private void Update()
        {
            if (finished) return;
            // If the server stops, the object is destroyed without Finish; OnDestroy still
            // releases the holds.
            if (!NetworkServer.active) { finished = true; Destroy(gameObject); return; }
            try
            {
                bool anyAlive = false;
                foreach (Caught c in caught)
                {
                    if (c.Done) continue;
                    // A monster that dies, is deactivated, gets sealed or comes under player
                    // control is let go early, with its own release message.
                    if (c.Npc == null || c.Npc.IsKilled || !c.Npc.gameObject.activeInHierarchy
                        || ItachiSealRunner.IsSealed(c.Npc) || Combat.IsPlayerControlled(c.Npc))
                    {
                        Let(c, true);
                        continue;
                    }
                    anyAlive = true;
                }
                // Ending normally passes early = false, so monsters still caught get their holds
                // released but no release message.
                if (!anyAlive || Time.time >= until) { Finish(false); return; }

                if (Time.time < nextStab) return;
                // Advancing from the last scheduled time rather than from now keeps a fixed
                // rhythm: with the first stab at 1.1 s and an interval of 2 s, ticks fall at 1.1,
                // 3.1 and 5.1 s. After a long frame, the missed ticks land one per frame.
                nextStab += interval;
                // With zero damage the schedule still advances, but nothing is hit.
                if (damage <= 0) return;
                foreach (Caught c in caught)
                {
                    if (c.Done || c.Npc == null) continue;
                    c.Npc.CollisionHitThisFrame = false;
                    c.Npc.OnHit(damage, UnityEngine.Random.onUnitSphere * 0.05f, false, caster);
                    c.Npc.CollisionHitThisFrame = true;
                    // stabs counts hits per monster, not ticks, and is only used in the log.
                    stabs++;
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Infinite Dratavex failed: " + e); Finish(true); }
        }

        // Let one monster go on its own. `early` only for one that was lost to
        // something else - the others should run out their term.
        private void Let(Caught c, bool early)
        {
            // Done makes Let idempotent, so Finish can walk the whole list after some monsters
            // were already let go in Update.
            if (c.Done) return;
            c.Done = true;
            if (c.Held && c.Npc != null) NpcHold.Release(c.Npc, c.Key);
            c.Held = false;
            // Only early releases are announced. A monster already destroyed is reported by its
            // stored netId at Vector3.zero, and a failure to send is ignored.
            try { if (early && spell) spell.SvReleased(c.Id, c.Npc != null ? c.Npc.transform.position : Vector3.zero); }
            catch (Exception) { }
        }

        private void Finish(bool early)
        {
            // finished stops a second Finish from running, e.g. EndAll arriving after an error
            // already ended the run.
            if (finished) return;
            finished = true;
            foreach (Caught c in caught) Let(c, early);
            Plugin.Log.LogInfo($"Infinite Dratavex ended ({stabs} sword(s) landed).");
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Covers the paths that skip Let, such as the server stopping; after Let, Held is
            // false, so a hold is not released again here.
            Running.Remove(this);
            foreach (Caught c in caught)
                if (c.Held && c.Npc != null) NpcHold.Release(c.Npc, c.Key);
        }
    }
}
