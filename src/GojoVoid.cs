/*
 * Freezes an area around the caster on the server. Monsters within the radius are held by a
 * GojoVoidRunner for the set duration. Other living players are held as well, but only when both
 * friendly fire and the player-freeze option are on. The runner takes its holds under a unique key
 * and releases them in OnDestroy, whether the time runs out, the server stops, or a round starts
 * or ends. An RPC carrying the radius and seconds in the quaternion's x and y drives the dome and
 * sound on clients.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class GojoVoidSpell : Spell
    {
        const SpellEffectType GojoVoidFx = (SpellEffectType)Fx.GojoVoidCode;

        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                Vector3 center = casterPawn.transform.position;
                float radius = Mathf.Clamp(Cfg.GojoVoidRadius.Value, 2, 60);
                float seconds = Mathf.Clamp(Cfg.GojoVoidSeconds.Value, 1, 60);
                GameObject host = new GameObject("MOD_GojoVoid");
                // Init returns how many monsters were actually held, which is used for the log.
                int monsters = host.AddComponent<GojoVoidRunner>().Init(casterPawn, center, radius, seconds);
                int players = 0;
                if (Cfg.FriendlyFire.Value && Cfg.GojoVoidFreezePlayers.Value)
                {
                    foreach (Pawn other in UnityEngine.Object.FindObjectsByType<Pawn>(FindObjectsSortMode.None))
                    {
                        // Skips the caster, dead and destroyed pawns, and anyone outside the
                        // radius, comparing squared distances. Radius 10 gives a limit of 100.
                        if (other == null || other == casterPawn || other.IsDead
                            || (other.transform.position - center).sqrMagnitude > radius * radius)
                        {
                            continue;
                        }
                        // These player holds are not stored in the runner, so its early end does
                        // not touch them; they last for seconds.
                        GameParts.HoldInPlace(other, seconds);
                        players++;
                    }
                }
                RpcPlayEffect(GojoVoidFx, center,
                    new Quaternion(radius, seconds, 0f, 0f));
                Plugin.Log.LogInfo(string.Format(
                    "Infinite Void froze {0} monster(s) and {1} player(s) within {2:0}m for {3:0}s.",
                    monsters, players, radius, seconds));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Infinite Void failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == GojoVoidFx)
            {
                Fx.DomainDome(DomainStyle.InfiniteVoid, position, null, rotation.x, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.customEvent : default(FMODUnity.EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }

    class GojoVoidRunner : MonoBehaviour
    {
        /// <summary>
        /// A static counter gives each runner a distinct key, so overlapping voids on the same NPC
        /// add and release their holds separately.
        /// </summary>
        static int nextId = 1;
        string key;
        float until;
        readonly List<NpcBehaviour> held = new List<NpcBehaviour>();

        public int Init(Pawn caster, Vector3 center, float radius, float seconds)
        {
            key = "GojoVoid#" + (nextId++);
            until = Time.time + seconds;
            RoundEvents.Started += Cancel;
            RoundEvents.Ended += Cancel;
            foreach (NpcBehaviour npc in Combat.FindEnemies(center, radius))
            {
                // Only NPCs whose hold was accepted are tracked, and only those are released
                // later.
                if (NpcHold.Add(npc, key, seconds))
                {
                    held.Add(npc);
                }
            }
            return held.Count;
        }

        void Cancel()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        void Update()
        {
            // Ends on time or when the server stops; the release happens in OnDestroy.
            if (!NetworkServer.active || Time.time >= until)
            {
                Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Cancel;
            RoundEvents.Ended -= Cancel;
            foreach (NpcBehaviour npc in held)
            {
                // Destroyed NPCs are skipped; the rest have only this runner's key released.
                if (npc != null)
                {
                    NpcHold.Release(npc, key);
                }
            }
        }
    }
}
