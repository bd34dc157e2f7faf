/*
 * Ice spells compute their gameplay on the server and send their visuals through the effect RPC,
 * with values packed into a Quaternion. GrayDevil keeps per-pawn end times for a boost, and while
 * one lasts, Scale returns the configured multiplier. The lance uses that multiplier for enemy and
 * prop damage, and the floor uses it to stretch both its duration and its slip damage. The floor
 * spell spawns a GrayFloorRunner that scans the frozen patch until it expires, a round starts or
 * ends, or the server stops.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class GrayDevil
    {
        /// <summary>
        /// Unlike the Gon state, expired or dead entries are removed once Scale notices them.
        /// </summary>
        private static readonly Dictionary<Pawn, float> Until = new Dictionary<Pawn, float>();

        public static void Begin(Pawn pawn, float seconds)
        {
            if (pawn != null) Until[pawn] = Time.time + seconds;
        }

        public static float Scale(Pawn pawn)
        {
            // Returns 1 when the pawn has no entry, its time has passed or it is dead, so callers
            // can multiply blindly.
            if (pawn == null || !Until.TryGetValue(pawn, out float end)) return 1f;
            if (Time.time > end || pawn.IsDead) { Until.Remove(pawn); return 1f; }
            return Mathf.Clamp(Cfg.GrayDevilMultiplier.Value, 1f, 10f);
        }

        public static void Clear()
        {
            Until.Clear();
        }
    }

    // LANCE: ice lances fly out from the wand and hit what they reach.
    public class GrayLanceSpell : Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // spellData is filled before base.Awake runs, so the base setup already sees it.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 from, out Vector3 aimDir);
                Vector3 start = PokeAim.WandTip(this, out Vector3 tip) ? tip : from;

                int count = Mathf.Clamp(Cfg.GrayLanceCount.Value, 1, 16);
                // 0.017453292 converts degrees to radians; a 10° spread gives a tangent of about
                // 0.176, the sideways offset per unit of aim.
                float spreadTan = Mathf.Tan(Mathf.Clamp(Cfg.GrayLanceSpread.Value, 0f, 30f) * 0.017453292f);
                float range = Mathf.Clamp(Cfg.GrayLanceRange.Value, 3f, 80f);
                float speed = Mathf.Clamp(Cfg.GrayLanceSpeed.Value, 5f, 120f);

                // The boost raises enemy and prop damage only; player damage stays at its
                // configured value.
                float mult = GrayDevil.Scale(casterPawn);
                int npcDamage = Mathf.RoundToInt(Mathf.Max(0, Cfg.GrayLanceEnemyDamage.Value) * mult);
                int playerDamage = Mathf.Max(0, Cfg.GrayLancePlayerDamage.Value);
                int propDamage = Mathf.RoundToInt(Mathf.Max(0, Cfg.GrayLancePropDamage.Value) * mult);

                Vector3 side = Vector3.Cross(Vector3.up, aimDir).normalized;
                // Aiming straight up or down makes the cross product vanish, so Vector3.right is
                // used to keep the ring defined.
                if (side.sqrMagnitude < 0.0001f) side = Vector3.right;
                Vector3 up = Vector3.Cross(aimDir, side).normalized;

                var caster = NetworkcasterIdentity;
                for (int i = 0; i < count; i++)
                {
                    Vector3 dir = aimDir;
                    if (i > 0)
                    {
                        // Lance 0 flies straight, and the rest sit evenly on a ring around the
                        // aim: with count 5, lances 1–4 get 0, 90, 180 and 270 degrees.
                        float angle = (i - 1) / (float)Mathf.Max(1, count - 1) * Mathf.PI * 2f;
                        dir = (aimDir + (side * Mathf.Cos(angle) + up * Mathf.Sin(angle)) * spreadTan).normalized;
                    }

                    // Targets are found now; the delayed hit uses these results and does not trace
                    // again.
                    var hit = Combat.CastForTarget(caster, netIdentity, from, dir, range, 0.25f);
                    Vector3 end = hit.Point;
                    NpcBehaviour npc = hit.Npc;
                    PawnHurtbox player = hit.Player;
                    NetworkPhysicsPropDestroy prop = hit.Obstacle != null ? hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>() : null;
                    // Each lance lands 0.04 s later per index for a staggered volley, with the
                    // time held to 0.05–3 s.
                    float arrive = Mathf.Clamp(Vector3.Distance(start, end) / speed + i * 0.04f, 0.05f, 3f);
                    Vector3 push = dir;
                    JinwooKit.After(arrive, () =>
                    {
                        // Priority is enemy, then player (only with friendly fire on), then a prop
                        // that is not yet destroyed.
                        if (npc != null) JinwooKit.Hit(npc, npcDamage, push, 6f, caster);
                        else if (player != null && Cfg.FriendlyFire.Value) Combat.HitPlayer(player, playerDamage, 4f, push, caster, true);
                        else if (prop != null && !prop.isDestroyed) Combat.DamageProp(prop, propDamage, push * 4f, caster);
                    });
                    // w gets 10 added when boosted; because arrive never exceeds 3, 11.2 reads
                    // back as boosted with 1.2 s.
                    RpcPlayEffect((SpellEffectType)Fx.GrayLanceCode, end,
                        new Quaternion(start.x, start.y, start.z, arrive + (mult > 1.01f ? 10f : 0f)));
                }
            }
            catch (Exception ex) { Plugin.Log.LogError("Ice Make: Lance failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion
            (SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.GrayLanceCode)
            {
                // A w of 10 or more marks the boosted look, and subtracting 10 restores the
                // arrival time.
                bool mega = rotation.w >= 10f;
                float arrive = mega ? rotation.w - 10f : rotation.w;
                Vector3 from = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                GrayFx.Lance(from, position, arrive, mega, spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // ------------------------------------------------
    // ICE MAKE: FLOOR
    // Freezes a patch of ground where you aim; enemies
    // standing on it keep slipping until it melts.
    // ------------------------------------------------
    public class GrayFloorSpell : Spell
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
                PokeAim.Get(casterPawn, out Vector3 from, out Vector3 aimDir);
                float range = Mathf.Clamp(Cfg.GrayFloorRange.Value, 2f, 60f);
                Vector3 hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, from, aimDir, range, 0.3f).Point;
                // The patch is centred on the floor found from just above the aimed point, not on
                // the aimed point itself.
                Vector3 center = Combat.FloorBelow(hit + Vector3.up * 0.3f, casterPawn.transform, 6f);

                float mult = GrayDevil.Scale(casterPawn);
                float radius = Mathf.Clamp(Cfg.GrayFloorRadius.Value, 1f, 15f);
                // The boost lengthens the patch: 10 s with a multiplier of 2 gives 20 s.
                float seconds = Mathf.Clamp(Cfg.GrayFloorSeconds.Value, 1f, 60f) * mult;
                // The runner lives on its own GameObject, separate from the spell, and keeps a
                // reference to the spell only to send slip effects.
                new GameObject("MOD_GrayFloor").AddComponent<GrayFloorRunner>().Init(this, NetworkcasterIdentity, center, radius, seconds, mult);

                // z is a boosted flag of 1 or 0, read back with > 0.5.
                RpcPlayEffect((SpellEffectType)Fx.GrayFloorCode, center,
                    new Quaternion(radius, seconds, mult > 1.01f ? 1f : 0f, 0f));
                Plugin.Log.LogInfo($"Ice Make: Floor, {radius:0.#} m for {seconds:0}s.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Ice Make: Floor failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion
            (SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int t = (int)effectType;
            if (t == Fx.GrayFloorCode)
            {
                GrayFx.Floor(position, rotation.x, rotation.y, rotation.z > 0.5f);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default, position);
                return;
            }
            // Slip bursts are sent by GrayFloorRunner through this spell, not by the cast.
            if (t == Fx.GraySlipCode)
            {
                JinwooKitBurstFx.Play(position + Vector3.up * 0.1f, 1.1f, GrayFx.Ice, GrayFx.Frost, 14, true);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Every `GrayFloorFallEvery` seconds each enemy standing ON the patch
    // slips: a `GrayFloorFallSeconds` hold, plus `GrayFloorFallDamage` as a
    // light hit so the slip is readable.
    internal class GrayFloorRunner : MonoBehaviour
    {
        private const string HoldKey = "GrayFloor";
        private YAPYAP.Spell spell;
        private Mirror.NetworkIdentity caster;
        private Vector3 center;
        private float radius, until, mult, nextScan;
        /// <summary>
        /// Per-enemy time of the next allowed slip.
        /// </summary>
        private readonly Dictionary<NpcBehaviour, float> nextSlip = new Dictionary<NpcBehaviour, float>();

        public void Init(YAPYAP.Spell spell, Mirror.NetworkIdentity caster, Vector3 center,
            float radius, float seconds, float mult)
        {
            this.spell = spell; this.caster = caster;
            this.center = center; this.radius = radius; this.mult = mult;
            until = Time.time + seconds;
            // Any round start or end destroys the runner; OnDestroy removes these handlers so the
            // static events stop pointing at it.
            RoundEvents.Started += Stop; RoundEvents.Ended += Stop;
        }

        void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            // The patch ends when its time runs out or when this instance is no longer the server.
            if (!NetworkServer.active || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < nextScan) return;
            // Scans at most every 0.2 s rather than every frame.
            nextScan = Time.time + 0.2f;

            float hold = Mathf.Clamp(Cfg.GrayFloorFallSeconds.Value, 0.1f, 10f);
            // The interval is kept at least 0.2 s longer than the hold so one slip ends before the
            // next: hold 1.5 with a setting of 1 gives 1.7.
            float every = Mathf.Clamp(Cfg.GrayFloorFallEvery.Value, hold + 0.2f, 30f);
            int damage = Mathf.RoundToInt(Mathf.Max(0, Cfg.GrayFloorFallDamage.Value) * mult);

            // The search uses a radius 0.5 m wider than the patch; height and flat distance below
            // decide who is on it.
            foreach (var npc in Combat.FindEnemies(center, radius + 0.5f))
            {
                if (npc == null || Combat.IsProtectedNpc(npc)) continue;
                Vector3 at = npc.transform.position;
                if (Mathf.Abs(at.y - center.y) > 1.6f) continue;
                if (JinwooKit.Flat(at - center).magnitude > radius) continue;
                if (nextSlip.TryGetValue(npc, out float ready) && Time.time < ready) continue;
                // The cooldown is stamped before the hold, so an enemy whose hold is refused still
                // waits a full interval.
                nextSlip[npc] = Time.time + every;

                if (!NpcHold.Add(npc, HoldKey, hold)) continue;
                Vector3 push = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0.2f, UnityEngine.Random.Range(-1f, 1f));
                JinwooKit.Hit(npc, damage, push, 2f, caster);
                // If the RPC throws, spell is cleared, so later slips skip the effect but still
                // apply holds and damage.
                try { if (spell != null) spell.RpcPlayEffect((SpellEffectType)Fx.GraySlipCode, at, Quaternion.identity); }
                catch (Exception) { spell = null; }
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
