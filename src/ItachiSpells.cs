/*
 * Runs the Itachi spell Dratavex on the server and plays its effects on every machine. The spell
 * picks one lead monster and traps it through ItachiDratavexRunner. It sends nearby enemies,
 * nearest first, after illusions through GenjutsuRunner, and refunds the charge when neither
 * happens. The runner keeps the lead held through NpcHold and hits it on a fixed schedule until
 * time runs out or the monster stops being usable. Every effect goes out as one RPC whose numbers
 * ride in the four Quaternion components, and the RPC override unpacks them by effect type. A
 * static table allows only one runner per monster.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Small shared pieces for Itachi's monster-poking spells.
    internal static class ItachiHelpers
    {
        public static Pawn CasterPawn(Spell s)
        {
            // Returns null when the spell or its caster identity is missing, so the cast effect on
            // a client can be handed a null pawn.
            return s != null && s.NetworkcasterIdentity != null
                ? s.NetworkcasterIdentity.GetComponent<Pawn>() : null;
        }

        /// <summary>
        /// A monster Itachi can still touch: alive, has a Mirror identity, not a
        /// friendly NPC, not protected, not already polymorphed or sealed.
        /// </summary>
        public static bool Usable(NpcBehaviour npc)
        {
            // Both PickTarget and ItachiDratavexRunner.Begin check this, so a monster that changes
            // state between picking and trapping is still refused.
            return npc != null && !npc.IsKilled && npc.netIdentity != null
                && npc.gameObject.activeInHierarchy
                && !Combat.IsFriendlyNpc(npc) && !Combat.IsProtectedNpc(npc)
                && !npc.IsPolymorphed && !ItachiSealRunner.IsSealed(npc);
        }

        public static void Refund(Spell spell, int charges, string what, string why)
        {
            try
            {
                // Returns at least one charge and never goes past the maximum: with 2 of 3 charges
                // and charges=2, min(3, 2+2) gives 3; charges=0 still gives one back.
                spell.SetCurrentCharges(Mathf.Min(spell.MaxCharges, spell.CurrentCharges + Mathf.Max(1, charges)));
            }
            catch
            {
            }

            // The log line is written even when setting the charges threw, because that failure is
            // swallowed above.
            Plugin.Log.LogInfo(what + ": " + why + ", charge returned.");
        }
    }

    // Dratavex: the enemies around you are sent after illusions, while one chosen
    // monster is trapped - held still and stabbed by swords every so often - until
    // time runs out, it dies or it gets sealed.
    public class ItachiDratavexSpell : Spell
    {
        /// <summary>
        /// Casting the Fx codes to SpellEffectType lets the RPC override tell these four effects
        /// apart from the base spell's own.
        /// </summary>
        private const SpellEffectType TrapEffect = (SpellEffectType)Fx.ItachiDratavexCode;
        private const SpellEffectType EndEffect = (SpellEffectType)Fx.ItachiDratavexEndCode;
        private const SpellEffectType IllusionEffect = (SpellEffectType)Fx.ItachiIllusionCode;
        private const SpellEffectType CastEffect = (SpellEffectType)Fx.ItachiDratavexCastCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null)
            {
                // Filled from the store when nothing was assigned, since OnSpellActivate reads
                // chargePerCast and the RPC reads impactEvent from it.
                spellData = SpellDataStore.Get(this);
            }

            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients run only the base activation; targeting, refunds and runners exist only on
            // the server.
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                // Config values are clamped: a duration of 500 becomes 120 and a radius of 1
                // becomes 2.
                float duration = Mathf.Clamp(Cfg.ItachiDratavexDuration.Value, 2f, 120f);
                float radius = Mathf.Clamp(Cfg.ItachiDratavexRadius.Value, 2f, 100f);
                Vector3 me = casterPawn.transform.position;

                // The lead is chosen first so the illusion loop below can leave it out.
                NpcBehaviour lead = PickTarget(radius);

                // Every other enemy down to the illusion cap gets an illusion - nearest first.
                List<NpcBehaviour> others = new List<NpcBehaviour>();
                foreach (NpcBehaviour n in Combat.FindEnemies(me, radius))
                {
                    if (n != lead && !n.IsPolymorphed && !ItachiSealRunner.IsSealed(n))
                    {
                        others.Add(n);
                    }
                }

                // Squared distances sort in the same order as real ones without a square root.
                others.Sort((a, b) =>
                {
                    Vector3 ca = a.transform.position - me;
                    Vector3 cb = b.transform.position - me;
                    float da = ca.sqrMagnitude;
                    float db = cb.sqrMagnitude;
                    return da.CompareTo(db);
                });

                // With seven candidates and a cap of 5, RemoveRange(5, 2) keeps the five nearest;
                // a cap of 0 empties the list, so no illusions start.
                int cap = Mathf.Clamp(Cfg.ItachiDratavexMaxIllusions.Value, 0, 20);
                if (others.Count > cap)
                {
                    others.RemoveRange(cap, others.Count - cap);
                }

                // Illusions start only when the game's decoy prefab is available; the result is
                // how many monsters GenjutsuRunner took on.
                int illusions = others.Count > 0 && GameParts.DecoyPrefab != null
                    ? GenjutsuRunner.Begin(this, SvIllusion, casterPawn, NetworkcasterIdentity,
                        others, duration)
                    : 0;

                bool captured = lead != null
                    && ItachiDratavexRunner.Begin(this, lead, NetworkcasterIdentity, duration);

                // The charge comes back only when nothing was trapped and no illusion started; one
                // success alone is enough to spend it.
                if (!captured && illusions == 0)
                {
                    ItachiHelpers.Refund(this, spellData.chargePerCast, "Dratavex", "no monsters nearby");
                    return;
                }

                // Packs the lead's netId, or 0 when nothing was trapped, then the duration and the
                // radius; the cast handler reads only the radius.
                RpcPlayEffect(CastEffect, me,
                    new Quaternion(captured ? lead.netId : 0U, duration, radius, 0f));
                Plugin.Log.LogInfo("Dratavex: " + (captured ? lead.name + " trapped" : "nothing trapped")
                    + ", " + illusions + " monster(s) fighting illusions.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Dratavex failed: " + e);
            }
        }

        // The monster under the aim first; failing that, the nearest usable monster
        // around you that no wall hides.
        private NpcBehaviour PickTarget(float radius)
        {
            Vector3 from, to;
            PokeAim.Get(casterPawn, out from, out to);
            // The aimed ray wins whenever it finds a usable monster, even a farther one than the
            // nearest around the caster.
            NpcBehaviour seen = Combat.CastForMonster(NetworkcasterIdentity, netIdentity,
                from, to, Mathf.Clamp(Cfg.ItachiDratavexRange.Value, 3f, 200f), 1f).Npc;
            if (ItachiHelpers.Usable(seen))
            {
                return seen;
            }

            NpcBehaviour best = null;
            float bestDist = float.MaxValue;
            foreach (NpcBehaviour n in Combat.FindEnemies(casterPawn.transform.position, radius))
            {
                if (!ItachiHelpers.Usable(n))
                {
                    continue;
                }

                // Distance is measured from the aim origin, and because of the && order the wall
                // check only runs for a candidate nearer than the current best.
                float d = (n.CenterPosition - from).sqrMagnitude;
                if (d < bestDist && !Combat.BlockedByWall(from, n.CenterPosition,
                    casterPawn.transform, n.transform))
                {
                    bestDist = d;
                    best = n;
                }
            }

            return best;
        }

        public void SvIllusion(Pawn decoy, NpcBehaviour npc, float duration)
        {
            // Packs decoy netId, monster netId and duration into x, y and z for Fx.Illusion.
            RpcPlayEffect(IllusionEffect, decoy.transform.position,
                new Quaternion(decoy.netId, npc.netId, duration, 0f));
        }

        public void SvTrapped(NpcBehaviour npc, float duration, float firstStab, float interval)
        {
            RpcPlayEffect(TrapEffect, npc.transform.position,
                new Quaternion(npc.netId, duration, firstStab, interval));
        }

        public void SvReleased(uint npcId, Vector3 at)
        {
            RpcPlayEffect(EndEffect, at, new Quaternion(npcId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch (effectType)
            {
                case IllusionEffect:
                    // Ids travel as floats and are rounded back, and a float holds whole numbers
                    // exactly only up to 16,777,216.
                    Fx.Illusion((uint)Mathf.RoundToInt(rotation.x), (uint)Mathf.RoundToInt(rotation.y),
                        rotation.z, position);
                    break;
                case TrapEffect:
                    Fx.ItachiDratavex((uint)Mathf.RoundToInt(rotation.x), position, rotation.y,
                        rotation.z, rotation.w, spellData != null ? spellData.impactEvent : default);
                    break;
                case EndEffect:
                    // Only the id is used here, so the zero position sent when the monster is gone
                    // does no harm.
                    Fx.ItachiDratavexEnd((uint)Mathf.RoundToInt(rotation.x));
                    break;
                case CastEffect:
                    Fx.ItachiDratavexCast(ItachiHelpers.CasterPawn(this), position, rotation.z);
                    break;
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                        effectType, position, rotation);
                    break;
            }
        }
    }

    // The server side of Dratavex: keeps one chosen monster held and stabs a sword into
    // it every so often. It ends when time runs out, or early when the monster dies,
    // disappears or gets sealed.
    internal class ItachiDratavexRunner : MonoBehaviour
    {
        /// <summary>
        /// Lets a new trap on the same monster find and finish the older runner.
        /// </summary>
        private static readonly Dictionary<NpcBehaviour, ItachiDratavexRunner> Active =
            new Dictionary<NpcBehaviour, ItachiDratavexRunner>();

        /// <summary>
        /// Counts up with every Begin, so no two runners share a hold key.
        /// </summary>
        private static int serial;

        // The first stab waits a moment after the trap lands. After that it's the stab interval.
        public const float FirstStab = 1.1f;

        private ItachiDratavexSpell spell;
        private NpcBehaviour npc;
        private uint npcId;
        private NetworkIdentity caster;
        private string key;
        private bool held;
        private float until;
        private float nextStab;
        private float interval;
        private int damage;
        private int stabs;
        private bool finished;

        public static bool Begin(ItachiDratavexSpell spell, NpcBehaviour npc, NetworkIdentity caster,
            float duration)
        {
            if (!ItachiHelpers.Usable(npc))
            {
                return false;
            }

            if (Active.TryGetValue(npc, out ItachiDratavexRunner previous) && previous != null)
            {
                // Finishing as not-early sends no release effect, since a new trap follows at
                // once; the older runner's OnDestroy releases only its own key.
                previous.Finish(false);
            }

            ItachiDratavexRunner r = new GameObject("MOD_ItachiDratavex")
                .AddComponent<ItachiDratavexRunner>();
            r.spell = spell;
            r.npc = npc;
            r.npcId = npc.netId;
            r.caster = caster;

            // Unique per casting: a second trap while an older one is still wearing off must
            // not let the older record's cleanup unhold/unregister the newest one.
            r.key = "ItachiDratavex:" + npc.netId + ":" + (++serial);
            r.until = Time.time + duration;
            r.interval = Mathf.Clamp(Cfg.ItachiDratavexStabInterval.Value, 0.3f, 30f);
            r.nextStab = Time.time + FirstStab;
            r.damage = Mathf.Max(0, Cfg.ItachiDratavexStabDamage.Value);

            // The hold outlasts the trap by 0.3 s; when NpcHold refuses, held stays false and
            // OnDestroy releases nothing, but the trap and its stabs still run.
            r.held = NpcHold.Add(npc, r.key, duration + 0.3f);
            Active[npc] = r;
            spell.SvTrapped(npc, duration, FirstStab, r.interval);
            return true;
        }

        private void Update()
        {
            if (finished)
            {
                return;
            }

            // Off the server the runner is destroyed without Finish, yet OnDestroy still releases
            // the hold and the table entry.
            if (!NetworkServer.active)
            {
                finished = true;
                Destroy(gameObject);
                return;
            }

            try
            {
                // Dying, vanishing or being sealed counts as early and sends the release effect;
                // running out of time does not.
                if (npc == null || npc.IsKilled || !npc.gameObject.activeInHierarchy
                    || ItachiSealRunner.IsSealed(npc))
                {
                    Finish(true);
                    return;
                }

                if (Time.time >= until)
                {
                    Finish(false);
                    return;
                }

                if (Time.time < nextStab)
                {
                    return;
                }

                // Adding the interval to the scheduled time keeps the timing fixed: with interval
                // 2 and duration 6, hits fall at 1.1, 3.1 and 5.1 s, which gives three stabs.
                nextStab += interval;
                if (damage <= 0)
                {
                    // With zero damage the schedule still advances but nothing is hit.
                    return;
                }

                // A tiny random direction, 0.05 long, is passed to OnHit with each stab.
                Vector3 jitter = UnityEngine.Random.onUnitSphere * 0.05f;
                npc.CollisionHitThisFrame = false;
                npc.OnHit(damage, jitter, false, caster);
                npc.CollisionHitThisFrame = true;
                stabs++;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Dratavex failed: " + e);
                // An exception ends the trap as early, so clients still clear its look.
                Finish(true);
            }
        }

        private void Finish(bool early)
        {
            if (finished)
            {
                return;
            }

            finished = true;
            try
            {
                // Ended early: every machine clears the trap's look.
                if (early && spell != null)
                {
                    spell.SvReleased(npcId, npc != null ? npc.transform.position : Vector3.zero);
                }
            }
            catch
            {
            }

            Plugin.Log.LogInfo("Dratavex ended (" + stabs + " sword(s) landed).");
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // OnDestroy runs on every way out, including the off-server path, so the hold is
            // released by key and the table entry is removed only while it still points at this
            // runner.
            if (held && npc != null)
            {
                NpcHold.Release(npc, key);
            }

            ItachiDratavexRunner r;
            if (npc != null && Active.TryGetValue(npc, out r) && r == this)
            {
                Active.Remove(npc);
            }
        }
    }
}
