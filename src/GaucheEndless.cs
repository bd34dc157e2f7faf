using System;
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ======================== MIRROR ("Endless Reflection") ================
    // Cast it and technique mirrors stand in a ring around you for a while.
    // At a set interval one of them fires a beam at a random living monster
    // within range of the caster. A mirror with a wall between it and the
    // monster can't fire; the next one round the ring is tried instead.
    public class GaucheEndlessSpell : CharmySpellBase
    {
        const int RingEffect = Fx.GaucheEndlessCode;
        internal const int BeamEffect = Fx.GaucheEndlessBeamCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float seconds = Mathf.Clamp(Cfg.GaucheEndlessSeconds.Value, 1f, 30f);
                int count = Mathf.Clamp(Cfg.GaucheEndlessMirrors.Value, 2, 16);
                float yaw = UnityEngine.Random.Range(0f, 360f);
                Vector3 center = casterPawn.transform.position;
                RpcPlayEffect((SpellEffectType)RingEffect, center,
                    new Quaternion(seconds, count, yaw, 0f));
                // The runner gets the same center, count and yaw that the clients get, so the
                // server's beam origins line up with the drawn ring.
                new GameObject("MOD_GaucheEndless").AddComponent<GaucheEndlessRunner>()
                    .Init(this, casterPawn, center, seconds, count, yaw);
                Plugin.Log.LogInfo("Endless Reflection for " + seconds.ToString("0") + "s.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Endless Reflection failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case RingEffect:
                    Fx.GaucheMirrorRing(position, rotation.x,
                        Mathf.RoundToInt(rotation.y), rotation.z);
                    Sound(position, false);
                    return;
                case BeamEffect:
                    Fx.GaucheBeam(new Vector3(rotation.x, rotation.y, rotation.z), position);
                    return;
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                        effectType, position, rotation);
                    return;
            }
        }
    }

    // Runs the spell's lifetime on the server: picks targets and fires
    // the beams until the time is up.
    internal class GaucheEndlessRunner : MonoBehaviour
    {
        GaucheEndlessSpell spell;
        Pawn pawn;
        Vector3[] mirrors;
        float until;
        float next;

        public void Init(GaucheEndlessSpell spell, Pawn pawn, Vector3 center,
                         float seconds, int count, float yaw)
        {
            this.spell = spell;
            this.pawn = pawn;
            until = Time.time + seconds;
            // The first beam comes half a second after the cast, not at once.
            next = Time.time + 0.5f;
            mirrors = new Vector3[count];
            for (int i = 0; i < count; i++)
                mirrors[i] = GaucheMirrorRingFx.MirrorAt(center, i, count, yaw);
            // Any round start or end ends the ring. OnDestroy unsubscribes both handlers.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        /// <summary>
        /// Uses Unity's null test, which is also false once the object has been destroyed.
        /// </summary>
        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            // One guard for every reason to stop, so the mirrors never
            // outlive the spell, the caster, or the round.
            if (!NetworkServer.active || pawn == null || pawn.IsDead ||
                Time.time >= until || spell == null)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            // The interval is read again before each beam, so a config change applies while the
            // spell is running. It is held to 0.05–3 s.
            next = Time.time + Mathf.Clamp(Cfg.GaucheEndlessBeamEvery.Value, 0.05f, 3f);
            try
            {
                // Targets are searched around the caster's current position, not the ring's
                // center, while the beams still leave from the fixed mirrors.
                List<NpcBehaviour> enemies =
                    Combat.FindEnemies(pawn.transform.position,
                        Mathf.Clamp(Cfg.GaucheEndlessRadius.Value, 2f, 60f));
                enemies.RemoveAll(n => n == null || n.IsKilled);
                // With no living monster in range, this interval passes without a beam.
                if (enemies.Count == 0) return;
                NpcBehaviour target = enemies[UnityEngine.Random.Range(0, enemies.Count)];
                // Start at a random mirror and go around, so the beams
                // don't always come from the same place; one with a wall
                // between it and the monster cannot answer.
                int start = UnityEngine.Random.Range(0, mirrors.Length);
                for (int i = 0; i < mirrors.Length; i++)
                {
                    // Wraps round the ring: with 6 mirrors and a start of 4, the order is 4, 5, 0,
                    // 1, 2, 3.
                    Vector3 m = mirrors[(start + i) % mirrors.Length];
                    if (Combat.BlockedByWall(m, target.CenterPosition,
                            pawn.transform, target.transform)) continue;
                    target.CollisionHitThisFrame = false;
                    Combat.HitNpc(target,
                        Mathf.Max(0, Cfg.GaucheEndlessEnemyDamage.Value),
                        (target.CenterPosition - m).normalized,
                        Combat.IsProtectedNpc(target) ? 0f : 3f, pawn.netIdentity);
                    spell.RpcPlayEffect((SpellEffectType)GaucheEndlessSpell.BeamEffect,
                        target.CenterPosition, new Quaternion(m.x, m.y, m.z, 0f));
                    // At most one beam per interval. When every mirror is blocked, none fires and
                    // the target is not hit.
                    break;
                }
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Endless Reflection beam: " + ex.Message); }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
