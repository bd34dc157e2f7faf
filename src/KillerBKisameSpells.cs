using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;
using FMODUnity;
using BepInEx;
using BepInEx.Logging;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace JujutsuWand
{
    // =========================================================================
    // Killer B — Eight-Tails Transformation (Bijuu Mode).
    //
    // He hides his body for the length of the form. Every few seconds a slam
    // is aimed near him, shown to everyone, and lands a moment later, hurting
    // enemies, players and props caught in it. While the form lasts he takes
    // only a share of the damage that hits him.
    // =========================================================================
    internal class KillerBBeastRunner : MonoBehaviour
    {
        // ---------------------------------------------------------------
        // Cross-patch entry points.
        // ---------------------------------------------------------------

        /// <summary>Is this pawn mid-Eight-Tails right now?</summary>
        public static bool IsActive(Pawn pawn)
        {
            return pawn != null && Active.TryGetValue(pawn, out KillerBBeastRunner r) && r != null;
        }

        /// <summary>End the Eight-Tails form before its timer runs out.</summary>
        public static void End(Pawn pawn, string why)
        {
            if (pawn == null || !Active.TryGetValue(pawn, out KillerBBeastRunner r) || r == null) return;
            r.reason = why;
            Destroy(r.gameObject);
        }

        public static void EndAll()
        {
            // Iterating over a copy guards against changes to Active while the loop runs; entries
            // are removed later, in each OnDestroy.
            foreach (KillerBBeastRunner r in new List<KillerBBeastRunner>(Active.Values))
            {
                if (r == null) continue;
                r.reason = "the round changed";
                Destroy(r.gameObject);
            }
        }

        // ---------------------------------------------------------------
        // Instance state.
        // ---------------------------------------------------------------

        private static readonly Dictionary<Pawn, KillerBBeastRunner> Active = new Dictionary<Pawn, KillerBBeastRunner>();

        private KillerBEightTailsSpell spell;
        private Pawn pawn;
        private NetworkIdentity casterId;
        private float until;
        private float size;
        private float nextSlam;
        private bool hidden;
        private string filterKey;
        /// <summary>
        /// This is the log reason for a normal time-out. The other exits overwrite it before they
        /// destroy the runner.
        /// </summary>
        private string reason = "time's up";
        private int slams;
        private int hits;

        // Slams that are telegraphing, waiting to land (point + when).
        private readonly List<PendingSlam> pending = new List<PendingSlam>();
        private const float SlamWindup = 0.45f;

        private struct PendingSlam
        {
            public Vector3 Point;
            public float At;
        }

        public static void Begin(KillerBEightTailsSpell spell, Pawn pawn, NetworkIdentity casterId, float duration, float size)
        {
            KillerBRounds.Hook();

            KillerBBeastRunner r = new GameObject("MOD_KillerBBeastRunner").AddComponent<KillerBBeastRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.casterId = casterId;
            r.until = Time.time + duration;
            r.size = size;
            // The first slam comes 0.9 s after casting.
            r.nextSlam = Time.time + 0.9f;
            // The key is unique per pawn so that removing this filter never removes another
            // caster's filter.
            r.filterKey = "KillerBEightTails#" + pawn.netId;
            // A new Begin for the same pawn overwrites the entry. OnDestroy then removes it only
            // when it still points at this runner.
            Active[pawn] = r;

            // Hide the body while the form lasts.
            try { PlayerHide.Hide(pawn, "KillerBEightTails"); r.hidden = true; }
            catch (Exception e) { Plugin.Log.LogWarning("Eight-Tails Transformation: couldn't hide the player's body: " + e.Message); }

            // He takes only a share of the damage (and a quarter of the push)
            // while this is out.
            float taken = Mathf.Clamp01(Cfg.KillerBBeastDamageTaken.Value);
            PlayerHits.AddFilter(r.filterKey, 100, delegate (PlayerHits.Hit hit)
            {
                // This filter sees every player hit, so only hits on this caster are scaled.
                if (hit.Pawn != pawn) return;
                // Rounded scaling: with share 0.3 a 10-damage hit becomes 3. A share of 0 zeroes
                // all damage and 1 leaves it unchanged.
                hit.Damage = Mathf.RoundToInt(hit.Damage * taken);
                hit.ImpactForce *= 0.25f;
            });
        }

        void Update()
        {
            if (!NetworkServer.active || spell == null) { Destroy(gameObject); return; }
            if (pawn == null || pawn.IsDead) { reason = "you fell"; Destroy(gameObject); return; }

            try
            {
                // Slams that are due: land them now, where they were aimed, so
                // the crater is where everyone had time to see it coming.
                for (int i = pending.Count - 1; i >= 0; i--)
                {
                    if (Time.time < pending[i].At) continue;
                    Land(pending[i].Point);
                    pending.RemoveAt(i);
                }

                // Hold off the time-out until the last slam has landed.
                if (Time.time >= until)
                {
                    // The form outlives its timer by up to one windup (0.45 s) so that telegraphed
                    // slams still land. No new slams are aimed in that time.
                    if (pending.Count == 0) Destroy(gameObject);
                    return;
                }

                if (Time.time >= nextSlam)
                {
                    float interval = Mathf.Clamp(Cfg.KillerBBeastSlamInterval.Value, 0.3f, 10f);
                    nextSlam = Time.time + interval;
                    Swing();
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Eight-Tails Transformation failed: " + e); Destroy(gameObject); }
        }

        /// <summary>One more slam: where it will land, sent to everyone so they
        /// can watch it come. Nothing is hit here — Land() does that.</summary>
        private void Swing()
        {
            Transform me = pawn.transform;
            Vector3 at = me.position;
            float myH = Mathf.Clamp(me.lossyScale.y, 0.5f, 3.5f);
            // The slam's reach grows a little with him.
            float reach = Mathf.Clamp(Cfg.KillerBBeastSlamReach.Value, 2f, 20f) * Mathf.Max(1f, myH / 2.2f);
            Vector3 chest = at + Vector3.up * 1.2f * myH;

            Vector3 point = Vector3.zero;
            bool aimed = false;
            NpcBehaviour nearest = null;
            float best = float.MaxValue;

            // 1) The nearest enemy in reach that he can see.
            foreach (NpcBehaviour npc in Combat.FindEnemies(at, reach))
            {
                if (Combat.IsPlayerControlled(npc)) continue;
                Vector3 to = DomainHelpers.Flat(npc.transform.position - at);
                float d = to.sqrMagnitude;
                // Distance is compared before the wall check, so the costly line-of-sight test
                // runs only on candidates that are closer.
                if (d >= best) continue;
                if (Combat.BlockedByWall(chest, npc.CenterPosition, me, npc.transform)) continue;
                best = d;
                nearest = npc;
            }
            if (nearest != null)
            {
                point = Combat.FloorBelow(nearest.transform.position + Vector3.up * 0.5f, me, 3f);
                aimed = true;
            }

            // 2) Nobody in sight: a random open spot around him.
            for (int i = 0; !aimed && i < 6; i++)
            {
                float yaw = UnityEngine.Random.Range(0f, 360f);
                Vector3 dir = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
                // Open-spot slams aim between 0.45 and 0.8 of the reach. The lower bound reuses
                // the windup constant as a fraction.
                float want = UnityEngine.Random.Range(SlamWindup, 0.8f) * reach;
                float d = Combat.FreeDistance(at + Vector3.up * 1.0f, dir, want, 0.3f, me);
                // Directions that are blocked within 2 m are dropped. After 6 tries the slam falls
                // back to a spot in front of him.
                if (d < 2f) continue;
                // Pulling back 0.3 m from the blocking point keeps the slam off the wall face
                // before it is dropped to the floor.
                point = Combat.FloorBelow(at + dir * (d - 0.3f) + Vector3.up * 1.0f, me, 4f);
                aimed = true;
            }

            // 3) Still nothing: just in front of him.
            if (!aimed) point = at + DomainHelpers.Flat(me.forward).normalized * 2.5f;

            float pRadius = Mathf.Clamp(Cfg.KillerBBeastSlamRadius.Value, 1f, 12f);
            pending.Add(new PendingSlam { Point = point, At = Time.time + SlamWindup });

            // Everyone — the caster included — sees it come down.
            if (spell != null) spell.SvSlam(pawn, point, SlamWindup, pRadius);

            slams++;
        }

        private void Land(Vector3 point)
        {
            float radius = Mathf.Clamp(Cfg.KillerBBeastSlamRadius.Value, 1f, 12f);

            // Clear this frame's collision-hit flag on enemies near the slam
            // so the slam can hit them.
            foreach (NpcBehaviour npc in Combat.FindEnemies(point, radius + 2f))
                npc.CollisionHitThisFrame = false;

            hits += Combat.SmashArea(
                casterId, point, radius,
                Mathf.Max(0, Cfg.KillerBBeastEnemyDamage.Value),
                Mathf.Max(0, Cfg.KillerBBeastPlayerDamage.Value),
                Mathf.Max(0, Cfg.KillerBBeastPropDamage.Value),
                Mathf.Max(0f, Cfg.KillerBBeastForce.Value),
                SlamWindup);
        }

        void OnDestroy()
        {
            if (pawn != null && Active.TryGetValue(pawn, out KillerBBeastRunner r) && r == this) Active.Remove(pawn);
            // The filter is removed even if Begin's Active entry was replaced, since the key is
            // unique to this pawn.
            PlayerHits.RemoveFilter(filterKey);

            // Always give the body back — even when this is being torn down by
            // the round or by their death.
            if (NetworkServer.active && pawn != null)
            {
                try { if (hidden) PlayerHide.Show(pawn, "KillerBEightTails"); } catch (Exception) { }
                try { if (spell != null) spell.SvEnd(pawn); } catch (Exception) { }
            }

            Plugin.Log.LogInfo("Eight-Tails Transformation over (" + reason + "): " + slams + " slam(s), " + hits + " hit(s).");
        }
    }

    // =========================================================================
    // Kisame Hoshigaki — Samehada + Suiton: Suikodan.
    //
    //   KisameSamehadaSpell    – Samehada: summon the shark sword, then swing it with
    //                            the fire button. Each swing heals the owner for a
    //                            share of the damage it does.
    //   KisameSharkBombSpell   – Suiton: Suikodan — instant-cast: an exploding water
    //                            shark is thrown at the aimed spot and blasts on impact.
    // =========================================================================

    /// <summary>Shared netId -> Pawn lookup and the water-ball geometry.</summary>
    internal static class KisameWater
    {
        /// <summary>How long the ball takes to grow big enough to be thrown.</summary>
        public const float SpitTime = 0.30f;

        /// <summary>How far the ball has travelled at <paramref name="t"/> (0..seconds).</summary>
        public static float WaveFront(float t, float range, float seconds)
        {
            // Flight starts after SpitTime. With range 10, seconds 1 and t 0.8, u is 0.5, so the
            // ball is at 10*(1-0.25) = 7.5. The 0.05 floor avoids division by zero.
            float u = Mathf.Clamp01((t - SpitTime) / Mathf.Max(0.05f, seconds));
            return range * (1f - (1f - u) * (1f - u));        // ease-out
        }

        public static Pawn PawnById(uint netId) { return SakuraHeal.PawnById(netId); }
    }

    // =========================================================================
    // Suiton: Suikodan — one exploding shark.
    //
    // Aim it and cast once: the shark flies from the wand to the aimed spot
    // and explodes when it arrives.
    // =========================================================================
    public class KisameSharkBombSpell : Spell
    {
        private const SpellEffectType SharkBombEffect = (SpellEffectType)Fx.KisameSharkBombCode;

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
                Vector3 eye, dir;
                PokeAim.Get(casterPawn, out eye, out dir);

                NetworkIdentity caster = NetworkcasterIdentity;
                float maxRange = Mathf.Clamp(Cfg.KisameSharkBombRange.Value, 4f, 80f);
                Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity, eye, dir, maxRange, 0.6f);

                // From the wand tip (or just in front of the eye) to the
                // impact point on the server's ray.
                Vector3 impact = hit.Found ? hit.Point : hit.Point - dir * 0.4f;
                Vector3 from, wand;
                from = PokeAim.WandTip(this, out wand) ? wand : eye + dir * 0.6f;
                float range = Vector3.Distance(from, impact);
                float speed = Mathf.Clamp(Cfg.KisameSharkBombSpeed.Value, 4f, 60f);
                // Flight time is distance over speed, held to 0.2..6 s: 12 m at 20 m/s takes 0.6
                // s.
                float flight = Mathf.Clamp(range / speed, 0.2f, 6f);
                float radius = Mathf.Clamp(Cfg.KisameSharkBombRadius.Value, 0.5f, 12f);

                // The shark is just a delayed, animated blast.
                GameObject go = new GameObject("MOD_KisameSharkBomb");
                DelayedBlast bomb = go.AddComponent<DelayedBlast>();
                bomb.Init(caster, impact, flight, radius,
                    Mathf.Max(0, Cfg.KisameSharkBombEnemyDamage.Value),
                    Mathf.Max(0, Cfg.KisameSharkBombPlayerDamage.Value),
                    Mathf.Max(0, Cfg.KisameSharkBombPropDamage.Value),
                    Mathf.Clamp(Cfg.KisameSharkBombForce.Value, 0f, 60f),
                    "Shark Bomb");

                // The start point and flight time ride in the rotation.
                RpcPlayEffect(SharkBombEffect, impact, new Quaternion(from.x, from.y, from.z, flight));

                string target = hit.Npc != null ? hit.Npc.name : (hit.Player != null ? "a player" : "the wall");
                Plugin.Log.LogInfo("Shark Bomb: " + range.ToString("0.#") + "m at " + target + ".");
            }
            catch (Exception e) { Plugin.Log.LogError("Shark Bomb failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // The shark's flight is drawn here instead of by the base handler.
            if (effectType == SharkBombEffect)
            {
                // Clients redraw the start from their own view of the wand, with the server's
                // start point passed in as the value to use when there is none.
                Vector3 from = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Vector3 impact = position;
                float seconds = rotation.w;
                float boomRadius = Cfg.KisameSharkBombRadius.Value;
                EventReference boom = spellData != null ? spellData.impactEvent : default(EventReference);
                Fx.KisameSharkBomb(from, impact, seconds, boomRadius, boom);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // =========================================================================
    // Samehada — summon the sword, and swing it with the fire button.
    //
    // The sword stays out for a configured time. After a short draw, each
    // press of the fire button swings it (no faster than the swing interval).
    // Casting again puts it away.
    // =========================================================================
    public class KisameSamehadaSpell : Spell
    {
        private const SpellEffectType SummonEffect = (SpellEffectType)Fx.KisameSwordSummonCode;
        private const SpellEffectType SwingEffect = (SpellEffectType)Fx.KisameSwordSwingCode;
        private const SpellEffectType EndEffect = (SpellEffectType)Fx.KisameSwordEndCode;

        public override bool IsInstantCast { get { return true; } }

        // Snapshot of the charges around a cast, so the cast that puts the
        // sword away can be given back.
        private readonly FreeRecast free = new FreeRecast();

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

        public override bool CanCast()
        {
            // While the sword is out, putting it away is only held back by
            // casting, cooldown and initialisation — not by charges.
            if (NetworkServer.active && NetworkcasterIdentity != null && KisameSwordRunner.For(NetworkcasterIdentity.GetComponent<Pawn>()) != null)
                return !isCasting && !IsOnCooldown && isInitialized;
            return base.CanCast();
        }

        public override void OnSpellActivate()
        {
            // The snapshot is taken before the base activation spends charges, so Keep/Restore can
            // return them when the cast only puts the sword away.
            free.Save(this);
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                KisameSwordRunner existing = KisameSwordRunner.For(casterPawn);
                if (existing != null)
                {
                    // Casting again puts the sword away.
                    existing.End("put away");
                    // The put-away cast's charges are then given back.
                    free.Keep(this);
                    return;
                }

                KisameSwordRunner.Begin(this, casterPawn);
            }
            catch (Exception e) { Plugin.Log.LogError("Samehada failed: " + e); }
        }

        // ------------------------------------------------------------------
        // Wire — the caster's netId rides in the rotation's x.
        // ------------------------------------------------------------------

        public void SvSummon(Pawn caster, float duration)
        {
            RpcPlayEffect(SummonEffect, caster.transform.position,
                new Quaternion(caster.netId, duration, 0.6f, 0f));
        }

        /// <summary>One swing: <paramref name="drainFrom"/> is where the heal
        /// comes from (the hit victims' centre, or a point ahead on a whiff).</summary>
        public void SvSwing(Pawn caster, Vector3 drainFrom, float yaw, float reach, bool hit, int healed)
        {
            // Low bit carries the hit flag and the rest is healed*2, so healed 7 with a hit packs
            // as 15; the receiver splits it back with &1 and /2. Kept small, the sum stays exact
            // in a float.
            float weird = Mathf.Max(0, healed) * 2f + (hit ? 1f : 0f);    // integers ride floats fine in range
            RpcPlayEffect(SwingEffect, drainFrom,
                new Quaternion(caster.netId, yaw, reach, weird));
        }

        public void SvEnd(uint casterNetId, Vector3 at)
        {
            RpcPlayEffect(EndEffect, at, new Quaternion(casterNetId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType != SummonEffect &&
                effectType != SwingEffect &&
                effectType != EndEffect) { base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation); return; }

            // The netId was written into the float x by the Sv* senders; rounding recovers it only
            // while the id stays small enough for a float to hold exactly.
            uint casterNetId = (uint)Mathf.RoundToInt(rotation.x);
            Pawn pawn = KisameWater.PawnById(casterNetId);

            if (effectType == SummonEffect)
            {
                if (pawn != null) Fx.KisameSwordSummon(pawn, rotation.y, rotation.z, spellData != null ? spellData.startEvent : default(EventReference));
                return;
            }
            if (effectType == SwingEffect)
            {
                // Decodes SvSwing's packing: 15 gives hit=true (15&1) and healed=7 (15/2).
                // Clamping at zero keeps a bad value from setting the hit bit through a negative
                // int.
                int weird = Mathf.Max(0, Mathf.RoundToInt(rotation.w));
                if (pawn != null) Fx.KisameSwordSwing(pawn, position, rotation.y, rotation.z, (weird & 1) == 1, weird / 2,
                    spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            Fx.KisameSwordEnd(casterNetId, position);
        }
    }

    // =========================================================================
    // The sword while it's out: swing on each fire press, hold until the form
    // time is up (or they fall). One per caster.
    // =========================================================================
    internal class KisameSwordRunner : MonoBehaviour
    {
        public const float FormTime = 0.6f;

        private static readonly Dictionary<Pawn, KisameSwordRunner> Active = new Dictionary<Pawn, KisameSwordRunner>();
        private static bool listening;

        private KisameSamehadaSpell spell;
        private Pawn caster;
        private uint casterNetId;
        private NetworkIdentity casterId;
        private PawnBlackboard board;
        private float start;
        private float until;
        private float nextSwing;
        // Set by the fire button; each press asks for one swing.
        private bool pressed;
        private bool ended;
        private int swings;
        private int hits;
        private int stolen;

        public static KisameSwordRunner For(Pawn pawn)
        {
            KisameSwordRunner r;
            return pawn != null && Active.TryGetValue(pawn, out r) && r != null && !r.ended ? r : null;
        }

        public static void Begin(KisameSamehadaSpell spell, Pawn caster)
        {
            // Subscribed once for the process. EndAll is static, so it is never removed.
            if (!listening) { listening = true; RoundEvents.Started += EndAll; RoundEvents.Ended += EndAll; }

            float time = Mathf.Clamp(Cfg.KisameSamehadaDuration.Value, 2f, 600f);
            KisameSwordRunner r = new GameObject("MOD_KisameSword").AddComponent<KisameSwordRunner>();
            r.spell = spell;
            r.caster = caster;
            r.casterNetId = caster.netId;
            r.casterId = caster.netIdentity;
            r.start = Time.time;
            // The form time is added on top of the configured duration, so the drawing of the
            // sword does not eat into usable time.
            r.until = Time.time + FormTime + time;
            r.board = caster.Blackboard;
            if (r.board != null) r.board.OnFireInputPressedEvent += r.OnFire;
            else Plugin.Log.LogWarning("Samehada: this player has no input blackboard, so the sword can't be swung.");
            Active[caster] = r;

            spell.SvSummon(caster, time);
            Plugin.Log.LogInfo("Samehada: the sword is out for " + time.ToString("0") + "s.");
        }

        private void OnFire() { pressed = true; }

        void Update()
        {
            if (ended) return;
            if (!NetworkServer.active) { Cleanup(); Destroy(gameObject); return; }
            if (caster == null || caster.IsDead) { End("you fell"); return; }
            if (Time.time >= until) { End("time's up"); return; }

            // One swing per press of the fire button.
            if (!pressed) return;
            pressed = false;
            // A press during the draw is used up and dropped, not kept for later. The same goes
            // for a press during the swing cooldown below, so the player has to press again.
            if (Time.time < start + FormTime) return;     // the sword is still being drawn
            if (Time.time < nextSwing) return;

            float interval = Mathf.Clamp(Cfg.KisameSamehadaSwingSeconds.Value, 0.15f, 5f);
            nextSwing = Time.time + interval;

            try { Swing(); } catch (Exception e) { Plugin.Log.LogError("Samehada swing failed: " + e); }
        }

        private void Swing()
        {
            if (spell == null) return;
            swings++;

            Vector3 eye, forward;
            PokeAim.Get(caster, out eye, out forward);

            float myH = Mathf.Clamp(caster.transform.lossyScale.y, 0.2f, 3f);
            Vector3 dir = DomainHelpers.Flat(forward);
            // When looking straight up or down the flattened aim is near zero, so the body's
            // facing is used for the swing direction instead.
            if (dir.sqrMagnitude < 0.0001f) dir = DomainHelpers.Flat(caster.transform.forward);
            dir = dir.normalized;

            Vector3 origin = caster.transform.position + Vector3.up * 1.1f * myH;
            float reach = Mathf.Clamp(Cfg.KisameSamehadaReach.Value, 1f, 10f) * myH;
            float maxAngle = Mathf.Clamp(Cfg.KisameSamehadaArc.Value, 10f, 360f) * 0.5f;

            int eDmg = Mathf.Max(0, Cfg.KisameSamehadaEnemyDamage.Value);
            int pDmg = Mathf.Max(0, Cfg.KisameSamehadaPlayerDamage.Value);
            int bDmg = Mathf.Max(0, Cfg.KisameSamehadaPropDamage.Value);
            float force = Mathf.Clamp(Cfg.KisameSamehadaForce.Value, 0f, 80f);
            float steal = Mathf.Clamp(Cfg.KisameSamehadaStealShare.Value, 0f, 5f);

            int swingHits = 0;
            float drained = 0f;
            Vector3 drainedAt = Vector3.zero;
            int victims = 0;

            foreach (Combat.Victim v in Combat.GatherSphere(casterId, origin, reach, Combat.BreakValuables))
            {
                Vector3 to = DomainHelpers.Flat(v.Point - origin);
                // Victims inside 0.5 m (0.25 squared) skip the arc test, since the flat direction
                // to them gives no usable angle.
                if (to.sqrMagnitude > 0.25f && Vector3.Angle(to, dir) > maxAngle) continue;
                if (Combat.BlockedByWall(origin, v.Point, caster.transform, v.Root)) continue;

                Vector3 away = (to.sqrMagnitude > 0.001f ? to.normalized : dir) + Vector3.up * 0.25f;
                // Only NPCs, and players when friendly fire is on with nonzero player damage,
                // count toward the heal. Props and protected players can be struck but never feed
                // it.
                bool live = v.Npc != null || (v.Player != null && Cfg.FriendlyFire.Value && pDmg > 0);

                if (Combat.Strike(v, casterId, away, eDmg, pDmg, bDmg, force))
                {
                    swingHits++;
                    if (live)
                    {
                        drained += v.Npc != null ? eDmg : pDmg;
                        drainedAt += v.Point;
                        victims++;
                    }
                }
            }

            hits += swingHits;

            // Health stolen — a share of what the swing did, capped per swing.
            int healed = 0;
            if (drained > 0f && steal > 0f)
            {
                // The heal is the drained total times the share, capped per swing: 2 enemies at 20
                // damage with share 0.5 gives 20, which a cap of 15 cuts to 15. A negative cap
                // becomes 0.
                int give = Mathf.Min(Mathf.Max(0, Cfg.KisameSamehadaMaxHealPerSwing.Value), Mathf.RoundToInt(drained * steal));
                healed = SakuraHeal.Quiet(caster, give);
                if (healed > 0) SakuraHeal.Flash(caster);
                stolen += healed;
            }

            float yaw = Mathf.Atan2(dir.x, dir.z) * 57.29578f;
            // With no victims the heal effect is drawn from a point ahead, at FormTime (0.6) of
            // the reach: with reach 3 that is 1.8 m in front of the chest.
            Vector3 drainFrom = victims > 0 ? drainedAt / victims : origin + dir * reach * FormTime;
            // A whiff sends 0 healed. Any connecting swing on a live victim sends at least 1, so
            // the receiver can tell "drained but fully healed" apart from "nothing drained".
            spell.SvSwing(caster, drainFrom, yaw, reach, swingHits > 0, victims > 0 ? Mathf.Max(1, healed) : 0);
        }

        /// <summary>Put the sword away. Safe from the round, from death, from OnDestroy.</summary>
        public void End(string why)
        {
            if (ended) return;
            Cleanup();

            try
            {
                if (spell != null && NetworkServer.active)
                    spell.SvEnd(casterNetId, caster != null ? caster.transform.position : transform.position);
            }
            catch (Exception) { }

            Plugin.Log.LogInfo("Samehada: the sword is gone (" + why + ") after " + swings + " swing(s), " + hits + " hit(s) and " + stolen + " health stolen.");
            Destroy(gameObject);
        }

        private void Cleanup()
        {
            // Setting ended first makes For() return null right away and makes End() a no-op if it
            // is called again in the same frame.
            ended = true;
            // Unhooking from the blackboard event stops OnFire from running on a destroyed runner
            // after the pawn outlives it.
            try { if (board != null) board.OnFireInputPressedEvent -= OnFire; }
            catch (Exception) { }
            board = null;

            KisameSwordRunner r;
            if (caster != null && Active.TryGetValue(caster, out r) && r == this) Active.Remove(caster);
        }

        private static void EndAll()
        {
            foreach (KisameSwordRunner r in new List<KisameSwordRunner>(Active.Values))
            {
                if (r != null) r.End("the round changed");
            }
            // Clearing after End() also drops entries whose runner was already destroyed and so
            // was skipped above.
            Active.Clear();
        }

        void OnDestroy()
        {
            // Covers destroy paths that skip End() (scene unload) — the board
            // subscription must never outlive its pawn.
            if (!ended) Cleanup();
            // Pawns that Unity has destroyed compare equal to null, so stale keys are collected
            // first and removed after the loop, not during it.
            List<Pawn> stale = new List<Pawn>();
            foreach (KeyValuePair<Pawn, KisameSwordRunner> kv in Active)
            {
                if (kv.Key == null || kv.Value == null) stale.Add(kv.Key);
            }
            foreach (Pawn p in stale) Active.Remove(p);
        }
    }
}
