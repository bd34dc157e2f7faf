/*
 * Defines four instant-cast spells for one kit, each resolved only on the server and shown on
 * clients through RpcPlayEffect. The spells pack their payload into the Quaternion argument as
 * plain numbers (net ids, durations, points, flags), and each spell's RPC override unpacks it for
 * its own effect codes. Any other code is passed to the base handler. Thunder Wave hands its
 * lasting effect to a runner component, which renews a hold on the monster every tick until its
 * time runs out. Volt Switch and Discharge resolve every hit within the single activation call.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// 光 — thunder_wave: paralysis. The caster picks the monster under the crosshair and seizes it for a while.
    /// The hold is renewed on a tick and may deal damage each time. The cast is refunded when no monster is hit.
    /// </summary>
    public class JolteonWaveSpell : Spell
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
            // Clients run only the base activation; aiming, damage and refunds happen on the
            // server alone.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 start; Vector3 dir;
                PokeAim.Get(casterPawn, out start, out dir);
                float range = Mathf.Clamp(Cfg.JolteonWaveRange.Value, 3f, 60f);
                // A 0.9 radius makes it easier to catch a monster than a thin ray would.
                Combat.TargetHit hit = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, start, dir, range, 0.9f);
                NpcBehaviour npc = hit.Npc;
                // Anything but a live, networked monster that is not controlled by a player
                // refunds the cast instead of spending it.
                if (npc == null || npc.netIdentity == null || Combat.IsPlayerControlled(npc))
                {
                    MegumiHelpers.GiveBack(this, "Thunder Wave", "no monster under the crosshair");
                    return;
                }
                float seconds = Mathf.Clamp(Cfg.JolteonWaveSeconds.Value, 0.5f, 60f);
                JolteonParalysisRunner.Begin(npc, NetworkcasterIdentity, seconds);
                // Here the quaternion is a carrier: x holds the monster's net id and y the
                // duration.
                RpcPlayEffect((SpellEffectType)Fx.JolteonWaveCode, start, new Quaternion(npc.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Thunder Wave: {0} paralysed for {1:0.#}s.", npc.name, seconds));
            }
            catch (Exception e) { Plugin.Log.LogError("Thunder Wave failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.JolteonWaveCode)
            {
                // The id is rounded back from its float before use.
                Fx.JolteonWave(PokeAim.StartPoint(this, position), (uint)Mathf.RoundToInt(rotation.x), rotation.y);
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }

    /// <summary>The paralysis itself: one per monster, topped up while Thunder Wave is being recast on it.</summary>
    internal class JolteonParalysisRunner : MonoBehaviour
    {
        /// <summary>
        /// Maps each monster to its one live paralysis, so a recast extends that paralysis rather
        /// than stacking a second one.
        /// </summary>
        private static readonly Dictionary<NpcBehaviour, JolteonParalysisRunner> Active
            = new Dictionary<NpcBehaviour, JolteonParalysisRunner>();

        private NpcBehaviour npc;
        private NetworkIdentity caster;
        private string key;
        private float until;
        private float next;

        public static void Begin(NpcBehaviour npc, NetworkIdentity caster, float seconds)
        {
            JolteonParalysisRunner existing;
            // A destroyed runner left in the map compares equal to null, so a fresh runner
            // replaces it.
            if (Active.TryGetValue(npc, out existing) && existing != null)
            {
                // Max means a recast can only lengthen the hold. With 3 s left, a 2 s recast
                // leaves it at 3 s, while a 5 s recast raises it to 5 s.
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                return;
            }
            JolteonParalysisRunner runner = new GameObject("MOD_JolteonParalysis").AddComponent<JolteonParalysisRunner>();
            runner.npc = npc;
            runner.caster = caster;
            // A key unique to this runner lets OnDestroy release only its own hold and leave
            // others on the monster alone.
            runner.key = "JolteonParalysis" + runner.GetInstanceID();
            runner.until = Time.time + seconds;
            // The first seize comes 0.2 s after the cast.
            runner.next = Time.time + 0.2f;
            Active[npc] = runner;
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // Ends when the server stops, the monster dies or the time runs out; OnDestroy then
            // lifts the hold.
            if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            float gap = Mathf.Clamp(Cfg.JolteonWaveGap.Value, 0.2f, 10f);
            // The freeze per tick is clamped to lie between 0.1 and gap. With gap 1 and freeze 3,
            // each tick holds the monster for 1 s.
            float freeze = Mathf.Clamp(Cfg.JolteonWaveFreeze.Value, 0.1f, gap);
            next = Time.time + gap;
            try
            {
                // The hold is cut short so it never outlasts the paralysis. With 0.4 s left and a
                // freeze of 1, it holds for 0.4 s.
                NpcHold.Add(npc, key, Mathf.Min(freeze, until - Time.time));
                int damage = Mathf.Max(0, Cfg.JolteonWaveDamage.Value);
                // A damage setting of 0 turns the tick into a pure hold.
                if (damage > 0)
                {
                    npc.CollisionHitThisFrame = false;
                    Combat.HitNpc(npc, damage, Vector3.up, 0f, caster);
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Thunder Wave seize failed: " + e.Message); }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // A monster that is already destroyed has no hold or map entry left to clear.
            if (npc != null)
            {
                NpcHold.Release(npc, key);
                JolteonParalysisRunner current;
                // The entry is removed only if it still points at this runner, so a newer runner
                // for the same monster stays registered.
                if (Active.TryGetValue(npc, out current) && current == this) Active.Remove(npc);
            }
        }
    }

    /// <summary>
    /// 速 — agility: a speed boost for the caster. It is applied on the caster's own machine, and every machine
    /// shows the effect.
    /// </summary>
    public class JolteonAgilitySpell : Spell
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
            // Only the server sends the RPC; the boost itself is applied when the RPC arrives.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float seconds = Mathf.Clamp(Cfg.JolteonAgilitySeconds.Value, 1f, 300f);
                float mult = Mathf.Clamp(Cfg.JolteonAgilityMultiplier.Value, 1.05f, 4f);
                // Packs the caster's net id, the duration and the speed multiplier into x, y and
                // z.
                RpcPlayEffect((SpellEffectType)Fx.JolteonAgilityCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, mult, 0f));
                Plugin.Log.LogInfo(string.Format("Agility: x{0:0.##} speed for {1:0}s.", mult, seconds));
            }
            catch (Exception e) { Plugin.Log.LogError("Agility failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.JolteonAgilityCode)
            {
                // Resolves the pawn from the packed id, with the caster's pawn as the fallback.
                Pawn who = Who.Named(rotation.x, base.NetworkcasterIdentity != null ? base.NetworkcasterIdentity.GetComponent<Pawn>() : null);
                if (who == null) return;
                // Only the machine that owns the pawn changes its speed; every other machine only
                // plays the visual.
                if (who.isLocalPlayer) SpeedBoost.Apply(who, "JolteonAgility", rotation.z, rotation.y);
                Fx.JolteonAgility(who.transform, rotation.y);
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }

    /// <summary>
    /// 飛 — thunderbolt: a bolt at whatever is under the crosshair. Volt Switch then trades places with the
    /// nearest teammate in range. The cast is refunded only when nothing was zapped and no teammate was found.
    /// </summary>
    public class JolteonSwitchSpell : Spell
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
                Vector3 start; Vector3 dir;
                PokeAim.Get(casterPawn, out start, out dir);
                NetworkIdentity caster = NetworkcasterIdentity;
                float zapRange = Mathf.Clamp(Cfg.JolteonSwitchZapRange.Value, 3f, 60f);
                // The 0.6 radius is used for the bolt's target search.
                Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity, start, dir, zapRange, 0.6f);

                bool zapped = false;
                if (hit.Npc != null)
                {
                    hit.Npc.CollisionHitThisFrame = false;
                    Combat.HitNpc(hit.Npc, Mathf.Max(0, Cfg.JolteonSwitchEnemyDamage.Value), dir, 8f, caster);
                    zapped = true;
                }
                else if (hit.Player != null)
                {
                    if (Cfg.FriendlyFire.Value)
                        Combat.HitPlayer(hit.Player, Mathf.Max(0, Cfg.JolteonSwitchPlayerDamage.Value), 4f, dir, caster, true);
                    zapped = true;
                }
                else if (hit.Obstacle != null)
                {
                    NetworkPhysicsPropDestroy prop = hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>();
                    if (prop != null && !prop.isDestroyed && Combat.IsBreakable(prop, Combat.BreakValuables))
                    {
                        Combat.DamageProp(prop, Mathf.Max(0, Cfg.JolteonSwitchPropDamage.Value), dir * 6f, caster);
                        zapped = true;
                    }
                }

                // Sent for the miss too, starting at the wand tip, with w > 0.5 only when something was actually struck.
                Vector3 from; Vector3 tip = PokeAim.WandTip(this, out from) ? from : start;
                // The bolt packs its start point in x, y and z, and the hit flag in w as 1 or 0.
                RpcPlayEffect((SpellEffectType)Fx.JolteonZapCode, hit.Point, new Quaternion(tip.x, tip.y, tip.z, zapped ? 1f : 0f));

                // The swap is tried whether or not the bolt struck anything.
                Pawn mate = NearestMate(Mathf.Clamp(Cfg.JolteonSwitchMateRange.Value, 1f, 200f));
                if (mate == null)
                {
                    // A bolt that struck something still counts as a use, so only a total miss
                    // with no teammate refunds the cast.
                    if (!zapped) MegumiHelpers.GiveBack(this, "Volt Switch", "nothing to zap and no teammate to swap with");
                    else Plugin.Log.LogInfo("Volt Switch: zapped, but no teammate to swap with.");
                    return;
                }
                // Both positions are read before either teleport, so the second pawn goes to the
                // first one's old spot.
                Vector3 from2 = casterPawn.transform.position;
                Vector3 to = mate.transform.position;
                casterPawn.NotifyTeleported();
                mate.NotifyTeleported();
                casterPawn.SvTeleport(to, false, false);
                mate.SvTeleport(from2, false, false);
                // The swap effect gets the old position, with the new one packed into the
                // quaternion.
                RpcPlayEffect((SpellEffectType)Fx.JolteonSwapCode, from2, new Quaternion(to.x, to.y, to.z, 0f));
                Plugin.Log.LogInfo("Volt Switch: swapped places with " + mate.PlayerName + ".");
            }
            catch (Exception e) { Plugin.Log.LogError("Volt Switch failed: " + e); }
        }

        private Pawn NearestMate(float range)
        {
            Pawn best = null;
            // The search starts at the range squared, so only pawns strictly inside the range
            // qualify. Comparing squared distances avoids taking square roots.
            float bestSq = range * range;
            Vector3 at = casterPawn.transform.position;
            foreach (Pawn p in ShadowHelpers.Players())
            {
                if (p == null || p == casterPawn || p.IsDead) continue;
                // Pawns that carry a PawnAIFollower are never chosen as a swap partner.
                if (p.GetComponent<PawnAIFollower>() != null) continue;
                float d = (p.transform.position - at).sqrMagnitude;
                // Because the comparison is strict, the first pawn found wins a tie.
                if (d >= bestSq) continue;
                best = p; bestSq = d;
            }
            return best;
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            if (kind == Fx.JolteonZapCode)
            {
                Vector3 fromPos = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Vector3 to = position;
                // The threshold of 0.5 turns the packed 1 or 0 back into a bool.
                bool didHit = rotation.w > 0.5f;
                EventReference impactSound = spellData != null ? spellData.impactEvent : default(EventReference);
                Fx.JolteonBolt(fromPos, to, didHit, impactSound);
            }
            else if (kind == Fx.JolteonSwapCode)
            {
                Fx.JolteonSwap(position, new Vector3(rotation.x, rotation.y, rotation.z));
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }

    /// <summary>
    /// 雷 — discharge: every breakable or monster within a radius around you that is not behind a wall is struck.
    /// Targets are taken nearest first, up to a cap.
    /// </summary>
    public class JolteonDischargeSpell : Spell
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
                NetworkIdentity caster = NetworkcasterIdentity;
                // The radius is clamped to 2–40 and the target cap to 1–100.
                float radius = Mathf.Clamp(Cfg.JolteonDischargeRadius.Value, 2f, 40f);
                int cap = Mathf.Clamp(Cfg.JolteonDischargeMaxTargets.Value, 1, 100);
                // Lifting the centre 1.1 up puts the sphere and the wall checks near body height
                // rather than at the feet.
                Vector3 center = casterPawn.transform.position + Vector3.up * 1.1f;
                List<Combat.Victim> found = new List<Combat.Victim>();
                foreach (Combat.Victim v in Combat.GatherSphere(caster, center, radius, Combat.BreakValuables))
                {
                    // Victims that are neither a monster nor a prop, such as players, are skipped.
                    if (v.Npc == null && v.Prop == null) continue;
                    if (Combat.BlockedByWall(center, v.Point, casterPawn.transform, v.Root)) continue;
                    found.Add(v);
                }
                // Sorting by squared distance keeps the nearest targets when the cap trims the
                // list.
                found.Sort((a, b) =>
                {
                    Vector3 da = a.Point - center; Vector3 db = b.Point - center;
                    float sa = da.sqrMagnitude; float sb = db.sqrMagnitude;
                    return sa.CompareTo(sb);
                });
                // With 12 found and a cap of 5, the nearest 5 are struck and the other 7 dropped.
                if (found.Count > cap) found.RemoveRange(cap, found.Count - cap);

                RpcPlayEffect((SpellEffectType)Fx.JolteonDischargeCode, center, new Quaternion(casterPawn.netId, radius, 0f, 0f));
                int hit = 0;
                foreach (Combat.Victim v in found)
                {
                    Vector3 away = v.Point - center;
                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    // The push points away from the centre and is tilted upward by 0.3 before
                    // being normalised again.
                    Vector3 d = (away.normalized + Vector3.up * 0.3f).normalized;
                    int enemy = Mathf.Max(0, Cfg.JolteonDischargeEnemyDamage.Value);
                    int prop = Mathf.Max(0, Cfg.JolteonDischargePropDamage.Value);
                    // Player damage is 0, and only strikes that Strike reports as landed are
                    // counted.
                    if (Combat.Strike(v, caster, d, enemy, 0, prop, 8f)) hit++;
                    // An arc is sent for every kept target, even when Strike returns false.
                    RpcPlayEffect((SpellEffectType)Fx.JolteonArcCode, center, new Quaternion(v.Point.x, v.Point.y, v.Point.z, 0f));
                }
                Plugin.Log.LogInfo(string.Format("Discharge: struck {0} thing(s).", hit));
            }
            catch (Exception e) { Plugin.Log.LogError("Discharge failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            if (kind == Fx.JolteonDischargeCode)
            {
                Pawn who = Who.Named(rotation.x, base.NetworkcasterIdentity != null ? base.NetworkcasterIdentity.GetComponent<Pawn>() : null);
                Transform body = who != null ? who.transform : null;
                Vector3 at = position;
                float radius = rotation.y;
                EventReference discharge = spellData != null ? spellData.impactEvent : default(EventReference);
                Fx.JolteonDischarge(body, at, radius, discharge);
            }
            else if (kind == Fx.JolteonArcCode)
            {
                Fx.JolteonArc(position, new Vector3(rotation.x, rotation.y, rotation.z));
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }
}
