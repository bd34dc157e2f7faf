using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ==================== SHADOW BALL =======================================
    // The cast sends a globe travelling from the wand tip along the
    // crosshair at a set speed, as far as the space ahead is open. Anything
    // the globe passes through on its way is hit once; walls stop it.
    public class GengarShadowBallSpell : Spell
    {
        const int BallEffect = Fx.GengarBallCode;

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
                Vector3 eye, dir;
                PokeAim.Get(casterPawn, out eye, out dir);

                // Measured from the start point and only as far as the
                // space is open: the globe never goes through walls.
                float range = Mathf.Clamp(Cfg.GengarBallRange.Value, 3f, 80f);
                float speed = Mathf.Clamp(Cfg.GengarBallSpeed.Value, 2f, 60f);
                Vector3 from, tip;
                // Starts at the wand tip when there is one, otherwise half a unit ahead of the
                // eye. The free distance is measured from that same point.
                from = PokeAim.WandTip(this, out tip) ? tip : eye + dir * 0.5f;
                float dist = Combat.FreeDistance(from, dir, range, 0.25f, casterPawn.transform);
                // Flight time for the clients, at least 0.1 s so a point-blank cast still
                // animates. For example, 30 units at speed 15 takes 2 s.
                float time = Mathf.Max(0.1f, dist / speed);

                // The server runner and the client effect get the same start, length and speed, so
                // the hits follow the drawn globe.
                GengarBallRunner.Begin(NetworkcasterIdentity, casterPawn, from, dir, dist, speed);
                // The position is the end point, xyz carries the start, and w carries the flight
                // time.
                RpcPlayEffect((SpellEffectType)BallEffect, from + dir * dist,
                    new Quaternion(from.x, from.y, from.z, time));
            }
            catch (Exception ex) { Plugin.Log.LogError("Shadow Ball failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == BallEffect)
            {
                // Each client passes the sent start through StartPoint before drawing.
                Vector3 from = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Vector3 to = position;
                float time = rotation.w;
                EventReference impact =
                    spellData != null ? spellData.impactEvent : default(EventReference);
                Fx.GengarShadowBall(from, to, time, impact);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }

    // Server-side flight of the globe: moves it each frame and strikes
    // everything inside its sphere once.
    internal class GengarBallRunner : MonoBehaviour
    {
        NetworkIdentity casterId;
        Pawn caster;
        Vector3 from;
        Vector3 dir;
        float dist;
        float speed;
        float t;
        /// <summary>
        /// Everything struck so far, one entry per victim, so something that stays inside the
        /// sphere over many frames is hit only once.
        /// </summary>
        readonly HashSet<UnityEngine.Object> hit = new HashSet<UnityEngine.Object>();

        public static void Begin(NetworkIdentity casterId, Pawn caster, Vector3 from,
                                 Vector3 dir, float dist, float speed)
        {
            GengarBallRunner r = new GameObject("MOD_GengarBall").AddComponent<GengarBallRunner>();
            r.casterId = casterId; r.caster = caster;
            r.from = from; r.dir = dir; r.dist = dist; r.speed = speed;
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            // Distance grows with elapsed time and stops at dist. After 0.5 s at speed 12 the
            // globe is 6 units out.
            float traveled = Mathf.Min(dist, t * speed);
            Vector3 p = from + dir * traveled;
            try
            {
                // Size is read every frame and held to 0.2–3.
                float radius = Mathf.Clamp(Cfg.GengarBallSize.Value, 0.2f, 3f);
                foreach (Combat.Victim v in Combat.GatherSphere(casterId, p, radius,
                             Combat.BreakValuables))
                {
                    if (v.Key == null || !hit.Add(v.Key)) continue;
                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    Combat.Strike(v, casterId, dir,
                        Mathf.Max(0, Cfg.GengarBallEnemyDamage.Value),
                        Mathf.Max(0, Cfg.GengarBallPlayerDamage.Value),
                        Mathf.Max(0, Cfg.GengarBallPropDamage.Value), 3f);
                }
            }
            catch (Exception ex)
            {
                // Any error ends the flight, so it doesn't repeat on every frame.
                Plugin.Log.LogError("Shadow Ball failed: " + ex);
                Destroy(gameObject);
                return;
            }
            // The frame that reaches full distance still gathers its hits before the globe is
            // removed.
            if (traveled >= dist)
            {
                Plugin.Log.LogInfo("Shadow Ball hit " + hit.Count + " thing(s).");
                Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    // ======================== HYPNOSIS ======================================
    // Cast it at a monster under the crosshair: it falls asleep where it
    // stands and is held in place. Being hit wakes it, and it wakes when the
    // time runs out. Refunded when no monster that can be put to sleep is
    // under the crosshair.
    public class GengarHypnosisSpell : Spell
    {
        const int HypnosisEffect = Fx.GengarHypnosisCode;
        const int WakeEffect = Fx.GengarWakeCode;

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
                Vector3 eye, dir;
                PokeAim.Get(casterPawn, out eye, out dir);
                NpcBehaviour npc = Combat.CastForMonster(NetworkcasterIdentity, netIdentity,
                    eye, dir, Mathf.Clamp(Cfg.GengarHypnosisRange.Value, 2f, 60f), 1f).Npc;
                float seconds = Mathf.Clamp(Cfg.GengarHypnosisSeconds.Value, 1f, 120f);
                // When Begin refuses (the monster can't be held), the cast is refunded just as for
                // an empty crosshair.
                if (npc == null || npc.IsKilled || !GengarSleepRunner.Begin(this, npc, seconds))
                {
                    CharizardKit.Refund(this, "Hypnosis", "no monster that can sleep under the crosshair");
                    return;
                }
                Vector3 pos, tip;
                pos = PokeAim.WandTip(this, out tip) ? tip : eye;
                // The monster's netId goes in x and the duration in y. The client rounds x back to
                // the id.
                RpcPlayEffect((SpellEffectType)HypnosisEffect, pos,
                    new Quaternion(npc.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo("Hypnosis: " + npc.name + " falls asleep.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Hypnosis failed: " + ex); }
        }

        // Server → clients: the sleeping mark should end on every screen.
        public void SvWake(uint npcId)
        {
            try
            {
                // Position is ignored for the wake; only the id in x is used.
                RpcPlayEffect((SpellEffectType)WakeEffect, Vector3.zero,
                    new Quaternion(npcId, 0f, 0f, 0f));
            }
            catch (Exception) { }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case HypnosisEffect:
                    Fx.GengarHypnosis(PokeAim.StartPoint(this, position),
                        (uint)Mathf.RoundToInt(rotation.x), rotation.y);
                    return;
                case WakeEffect:
                    GengarSleepFx.End((uint)Mathf.RoundToInt(rotation.x));
                    return;
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                        effectType, position, rotation);
                    return;
            }
        }
    }

    // Server-side life of a sleeping monster: holds it in place and wakes
    // it on any hit or when the time runs out.
    internal class GengarSleepRunner : MonoBehaviour
    {
        /// <summary>
        /// Live sleeps keyed by monster, on the server. A second cast on a sleeping monster finds
        /// its runner here.
        /// </summary>
        static readonly Dictionary<NpcBehaviour, GengarSleepRunner> Active =
            new Dictionary<NpcBehaviour, GengarSleepRunner>();

        GengarHypnosisSpell spell;
        NpcBehaviour npc;
        uint npcId;
        string key;
        float until;
        float startedAt;
        bool woke;

        // false when the monster can't be put to sleep
        public static bool Begin(GengarHypnosisSpell spell, NpcBehaviour npc, float seconds)
        {
            GengarSleepRunner existing;
            if (Active.TryGetValue(npc, out existing) && existing != null)
            {
                // A recast only lengthens the sleep, never shortens it. No second hold or runner
                // is made.
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                return true;
            }
            // One hold per monster.
            string k = "GengarSleep" + npc.netId;
            // The key is unique per monster, and the same key releases the hold in OnDestroy. When
            // the game refuses the hold, no runner is created.
            if (!NpcHold.Add(npc, k, 0f)) return false;
            GengarSleepRunner r = new GameObject("MOD_GengarSleep").AddComponent<GengarSleepRunner>();
            r.spell = spell; r.npc = npc; r.npcId = npc.netId; r.key = k;
            r.until = Time.time + seconds;
            r.startedAt = Time.time;
            Active[npc] = r;
            // The game's own hit path: any hit wakes it.
            npc.OnHitAction += r.OnHit;
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
            return true;
        }

        void OnHit(int damage, Vector3 dir, NetworkIdentity source)
        {
            // Hits in the first moment after falling asleep don't wake it.
            if (Time.time - startedAt < 0.2f) return;
            woke = true;
        }

        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            // The sleep ends with the monster too, rather than holding the
            // pin and the timer on a corpse until the time runs out.
            if (!NetworkServer.active || npc == null || npc.IsKilled || woke ||
                Time.time >= until)
                Destroy(gameObject);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (npc != null)
            {
                npc.OnHitAction -= OnHit;
                GengarSleepRunner cur;
                // Removes the entry only if it still points at this runner.
                if (Active.TryGetValue(npc, out cur) && cur == this) Active.Remove(npc);
                NpcHold.Release(npc, key);
            }
            // Every way the sleep ends (a hit, the timeout, death or a round change) tells the
            // clients to drop the mark.
            if (NetworkServer.active && spell != null) spell.SvWake(npcId);
        }
    }
}
