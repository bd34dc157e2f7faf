/*
 * Shared helpers for spell effects. They hand out cycling effect ids, refund charges, resolve
 * Mirror netIds to objects, deal hits and pushes to NPCs, move NPCs and teleport players, pick
 * teammates by aim or distance, find free floor beside a player, list monsters in a radius, and
 * track timed boosts. Boosts is static state keyed by kind and then by player; it lives until
 * ClearBoosts empties it. CharizardBurn is a server-only component that deals damage in ticks to
 * one NPC. Its Active table keeps one burner per effect code and NPC, and each burner removes
 * itself from that table when destroyed and also dies at round start or end.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class CharizardKit
    {
        private static int nextId = 1;

        // Временные усиления игроков: вид -> игрок -> момент окончания.
        private static readonly Dictionary<string, Dictionary<Pawn, float>> Boosts =
            new Dictionary<string, Dictionary<Pawn, float>>();

        // Номер для эффектов, по кругу от 1 до 100000.
        public static int NewId()
        {
            // Returns the current value and then advances. Once 100000 has been handed out, nextId
            // wraps to 1, so the next call returns 1 again.
            int id = nextId;
            nextId = id + 1;
            if (nextId > 100000)
            {
                nextId = 1;
            }
            return id;
        }

        public static void Refund(Spell spell, string what, string why)
        {
            if (spell == null)
            {
                return;
            }
            // A missing spellData counts as one charge, and Max(1, …) gives back at least one
            // charge even when perCast is zero or negative. The total is capped at MaxCharges. For
            // example, with MaxCharges 2, currentCharges 1 and perCast 1, the result is min(2, 2)
            // = 2; with currentCharges already 2 it stays 2.
            int perCast = spell.spellData != null ? spell.spellData.chargePerCast : 1;
            spell.SetCurrentCharges(Mathf.Min(spell.MaxCharges, spell.currentCharges + Mathf.Max(1, perCast)));
            Plugin.Log.LogInfo(what + ": " + why + ", charge returned.");
        }

        public static NetworkIdentity Identity(uint id)
        {
            // In Mirror, netId 0 is an object that hasn't been spawned, so no lookup is attempted.
            if (id == 0u)
            {
                return null;
            }
            NetworkIdentity found;
            // While a server is running, the server's spawned table is checked first. The client's
            // table is the fallback, and the only source on a pure client.
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(id, out found))
            {
                return found;
            }
            if (NetworkClient.spawned.TryGetValue(id, out found))
            {
                return found;
            }
            return null;
        }

        public static NpcBehaviour NpcById(uint id)
        {
            NetworkIdentity identity = Identity(id);
            if (identity == null)
            {
                return null;
            }
            return identity.GetComponent<NpcBehaviour>();
        }

        /// <summary>
        /// Negative damage is clamped to 0, and a zero direction becomes straight up before it is
        /// normalised. When stun is set, the whole hit is handed to Combat.HitNpc and this method
        /// returns early, so no push is applied and CollisionHitThisFrame is left false. Otherwise
        /// protected NPCs take the damage but are not pushed.
        /// </summary>
        public static void Hit(NpcBehaviour npc, int damage, Vector3 dir, float force, NetworkIdentity caster, bool stun = false)
        {
            if (npc == null || npc.IsKilled)
            {
                return;
            }
            npc.CollisionHitThisFrame = false;
            if (dir.sqrMagnitude < 0.0001f)
            {
                dir = Vector3.up;
            }
            dir.Normalize();
            if (stun)
            {
                Combat.HitNpc(npc, Mathf.Max(0, damage), dir, force, caster);
                return;
            }
            if (force > 0f && !Combat.IsProtectedNpc(npc))
            {
                npc.AddForce(dir * force);
            }
            npc.OnHit(Mathf.Max(0, damage), dir, false, caster);
            npc.CollisionHitThisFrame = true;
        }

        public static void MoveNpc(NpcBehaviour npc, Vector3 p)
        {
            if (npc == null)
            {
                return;
            }
            // Both the transform and the Rigidbody position are set, which keeps the physics body
            // in step with the transform. Velocities are cleared only on non-kinematic bodies,
            // because a kinematic body has no simulated velocity.
            npc.transform.position = p;
            Rigidbody body = npc.Rigidbody;
            if (body == null)
            {
                return;
            }
            body.position = p;
            if (!body.isKinematic)
            {
                body.linearVelocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
            }
        }

        // true, если игрок действительно оказался рядом с точкой (по горизонтали).
        public static bool Teleport(Pawn pawn, Vector3 dest)
        {
            if (pawn == null)
            {
                return false;
            }
            pawn.SvTeleport(dest, false, true);
            // Only the horizontal distance is checked, so ending up at a different height still
            // counts as success. The limit is 1 m, compared as a squared length: landing 0.8 m
            // away gives 0.64 ≤ 1 and returns true.
            Vector3 off = pawn.transform.position - dest;
            off.y = 0f;
            return off.sqrMagnitude <= 1f;
        }

        public static bool IsMate(Pawn caster, Pawn p)
        {
            // A teammate here is any living player other than the caster that has no
            // PawnAIFollower component.
            return p != null && p != caster && !p.IsDead && p.GetComponent<PawnAIFollower>() == null;
        }

        /// <summary>
        /// Returns the teammate with the smallest angle from the aim ray, measured to a chest point
        /// 1 m above their position and limited to range. bestAngle starts at maxAngle, so a player
        /// at exactly maxAngle still qualifies. A later player at an equal angle replaces an
        /// earlier one. The optional wall check is done only for a player who has already won on
        /// angle, and it returns null when nobody qualifies.
        /// </summary>
        public static Pawn TeammateInAim(Pawn caster, float maxAngle, float range, bool needSight = false)
        {
            Vector3 origin, dir;
            PokeAim.Get(caster, out origin, out dir);
            Pawn best = null;
            float bestAngle = maxAngle;
            foreach (Pawn p in ShadowHelpers.Players())
            {
                if (!IsMate(caster, p))
                {
                    continue;
                }
                Vector3 chest = p.transform.position + Vector3.up;
                Vector3 to = chest - origin;
                if (to.magnitude > range)
                {
                    continue;
                }
                float angle = Vector3.Angle(dir, to);
                if (angle > bestAngle)
                {
                    continue;
                }
                if (needSight && Combat.BlockedByWall(origin, chest, caster.transform, p.transform))
                {
                    continue;
                }
                bestAngle = angle;
                best = p;
            }
            return best;
        }

        /// <summary>
        /// Uses full 3D squared distance. Because the comparison is strict, the first player found
        /// wins a tie. Returns null when no teammate exists.
        /// </summary>
        public static Pawn NearestMate(Pawn caster)
        {
            Pawn best = null;
            float bestSqr = float.MaxValue;
            foreach (Pawn p in ShadowHelpers.Players())
            {
                if (!IsMate(caster, p))
                {
                    continue;
                }
                float sqr = (p.transform.position - caster.transform.position).sqrMagnitude;
                if (sqr < bestSqr)
                {
                    bestSqr = sqr;
                    best = p;
                }
            }
            return best;
        }

        // Свободное место на полу рядом с игроком: сзади, справа, слева, спереди.
        public static bool SpotBeside(Pawn p, out Vector3 spot)
        {
            Vector3 forward = DomainHelpers.Flat(p.transform.forward);
            if (forward.sqrMagnitude < 0.0001f)
            {
                forward = Vector3.forward;
            }
            forward.Normalize();
            // Cross(up, forward) gives the player's right, so the probes are behind, right, left
            // and then front, each 1.4 m out.
            Vector3 right = Vector3.Cross(Vector3.up, forward);
            Vector3 pos = p.transform.position;
            foreach (Vector3 side in new[] { -forward, right, -right, forward })
            {
                Vector3 probe = pos + side * 1.4f;
                if (!Combat.BlockedByWall(pos + Vector3.up, probe + Vector3.up, p.transform, null)
                    && Decoys.OnFloor(probe, 1.2f, out spot)
                    && Mathf.Abs(spot.y - pos.y) < 1.5f)
                {
                    return true;
                }
            }
            // If no side works, the floor under the player is tried instead. This can still return
            // false.
            return Decoys.OnFloor(pos, 1.5f, out spot);
        }

        public static List<NpcBehaviour> Monsters(Vector3 center, float radius, bool allowProtected = false)
        {
            List<NpcBehaviour> result = new List<NpcBehaviour>();
            // Null and killed entries are skipped. Protected NPCs are kept only when
            // allowProtected is true.
            foreach (NpcBehaviour npc in Combat.FindEnemies(center, radius))
            {
                if (npc == null || npc.IsKilled)
                {
                    continue;
                }
                if (allowProtected || !Combat.IsProtectedNpc(npc))
                {
                    result.Add(npc);
                }
            }
            return result;
        }

        public static void Boost(string kind, Pawn p, float seconds)
        {
            if (p == null)
            {
                return;
            }
            Dictionary<Pawn, float> byPawn;
            if (!Boosts.TryGetValue(kind, out byPawn))
            {
                byPawn = new Dictionary<Pawn, float>();
                Boosts[kind] = byPawn;
            }
            float until;
            // An existing end time is never shortened. If a boost ends at t=30 and a 5 s boost of
            // the same kind is applied at t=10, the end time stays at max(30, 15) = 30.
            byPawn[p] = Mathf.Max(byPawn.TryGetValue(p, out until) ? until : 0f, Time.time + seconds);
        }

        public static bool Boosted(string kind, Pawn p)
        {
            Dictionary<Pawn, float> byPawn;
            float until;
            // Expired entries are not removed here; they just read as false until ClearBoosts
            // empties the table.
            return p != null && Boosts.TryGetValue(kind, out byPawn) && byPawn.TryGetValue(p, out until) && Time.time < until;
        }

        public static void ClearBoosts()
        {
            Boosts.Clear();
        }

        public static int Scale(int damage, float mult)
        {
            // A negative multiplier counts as 0. For example, 75 × 1.5 = 112.5 becomes 112,
            // because Mathf.RoundToInt rounds halves to the even number.
            return Mathf.Max(0, Mathf.RoundToInt(damage * Mathf.Max(0f, mult)));
        }

        public static Vector3 Start(Spell spell, Vector3 sent)
        {
            return PokeAim.StartPoint(spell, sent);
        }

        public static void Aim(Pawn pawn, out Vector3 origin, out Vector3 dir)
        {
            origin = pawn.LookOrigin;
            dir = pawn.AimDirection;
            // If the aim direction is zero, the body's forward direction is used instead, so the
            // returned direction is always unit length.
            if (dir.sqrMagnitude < 0.0001f)
            {
                dir = pawn.transform.forward;
            }
            dir.Normalize();
        }
    }

    // Горение монстра (сервер): пока не истекло, каждые полсекунды наносит perTick урона.
    internal class CharizardBurn : MonoBehaviour
    {
        private const float TickSeconds = 0.5f;

        /// <summary>
        /// Keyed by "fxCode:netId", so each effect code can have one burner per NPC. A second code
        /// on the same NPC gets a separate burner.
        /// </summary>
        private static readonly Dictionary<string, CharizardBurn> Active = new Dictionary<string, CharizardBurn>();

        private NpcBehaviour npc;
        private NetworkIdentity caster;
        private int perTick;
        private float until;
        private float next;
        private string key;

        public static void Apply(Spell spell, int fxCode, NpcBehaviour npc, NetworkIdentity caster,
            int perTick, float seconds, Color color)
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled || perTick <= 0 || seconds <= 0f)
            {
                return;
            }
            string key = fxCode + ":" + npc.netId;
            CharizardBurn o;
            // The o == null test also catches a destroyed Unity object that is still sitting in
            // the table, and a new burner replaces it.
            if (!Active.TryGetValue(key, out o) || o == null)
            {
                o = new GameObject("MOD_CharizardBurn").AddComponent<CharizardBurn>();
                o.npc = npc;
                o.key = key;
                // The first tick comes half a second after the burner is created. Re-applying a
                // burn doesn't move this time.
                o.next = Time.time + TickSeconds;
                Active[key] = o;
                RoundEvents.Started += o.Stop;
                RoundEvents.Ended += o.Stop;
            }
            o.caster = caster;
            // Tick damage and end time only ever grow, and the caster is always the latest one.
            // For example, a burn doing 4 per tick until t=12, re-applied at t=10 with 6 for 5 s,
            // then does 6 per tick until t=15.
            o.perTick = Mathf.Max(o.perTick, perTick);
            o.until = Mathf.Max(o.until, Time.time + seconds); // новый вплеск удлиняет горение
            try
            {
                if (spell != null)
                {
                    // Packs the NPC id into x, the duration into y, red plus hundredths of green
                    // times ten into z, and blue into w. Unpack reverses the z value. Any
                    // exception from the effect call is swallowed, and the burn state above is
                    // already set by then.
                    spell.RpcPlayEffect((SpellEffectType)fxCode, npc.CenterPosition,
                        new Quaternion((float)npc.netId, seconds, color.r + Mathf.Floor(color.g * 100f) * 10f, color.b));
                }
            }
            catch (Exception) { }
        }

        private void Stop()
        {
            // Unity's overloaded != makes this false for an already destroyed component, so
            // Destroy is not called twice.
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            // The burn also ends when the server stops or the NPC dies or disappears. Because the
            // expiry check runs before the tick, a 3 s burn ticks at about 0.5, 1.0 … 2.5 s: five
            // times.
            if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next)
            {
                return;
            }
            // The next tick is scheduled from the current time, so a late frame delays the
            // following ticks instead of catching up on missed ones.
            next = Time.time + TickSeconds;
            // Burn ticks carry no force and no stun. Each one goes through Hit's normal OnHit
            // path.
            CharizardKit.Hit(npc, perTick, Vector3.up, 0f, caster, false);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            CharizardBurn cur;
            // The entry is removed only if it still points to this instance, so a newer burner
            // under the same key is not evicted.
            if (key != null && Active.TryGetValue(key, out cur) && cur == this)
            {
                Active.Remove(key);
            }
        }

        // Распаковка палитры: rg = r + floor(g*100)*10, g в [0,1).
        public static Color Unpack(float rg, float b)
        {
            // For example, rg 500.8 gives floor(50.08) = 50, so green is 0.5 and red is 500.8 −
            // 500 = 0.8. Blue passes through, and all three channels are clamped to 0–1.
            float g = Mathf.Floor(rg / 10f) / 100f;
            return new Color(Mathf.Clamp01(rg - Mathf.Floor(rg / 10f) * 10f), Mathf.Clamp01(g), Mathf.Clamp01(b), 1f);
        }
    }
}
