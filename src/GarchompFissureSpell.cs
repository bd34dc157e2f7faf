using System;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using FMODUnity;
using YAPYAP;

namespace JujutsuWand
{
    // Garchomp's Fissure: the poke aimed at a monster tears the ground open under it and holds
    // it for a moment, then it is released and slammed straight down.
    public class GarchompFissureSpell : Spell
    {
        const SpellEffectType FissureEffect = (SpellEffectType)Fx.GarchompFissureCode;

        public const float Delay = 0.8f; // how long the pit stays open before the drop (shared with the fx)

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
                PokeAim.Get(casterPawn, out Vector3 start, out Vector3 dir);
                NpcBehaviour npc = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, start, dir,
                    Mathf.Clamp(Cfg.GarchompFissureRange.Value, 2f, 60f), Delay).Npc;
                // A protected monster counts as a miss, and the cast is refunded.
                if (npc == null || Combat.IsProtectedNpc(npc))
                {
                    VenusaurKit.Refund(this, "Fissure: no monster under the crosshair");
                    return;
                }
                string key = HoldKeys.New("GarchompFissure");
                // The hold runs 1.1 s against the runner's release at 0.8 s, so it expires by
                // itself if the runner never gets there.
                NpcHold.Add(npc, key, Delay + 0.3f); // hand the monster back if the whole plan falls apart
                new GameObject("MOD_GarchompFissureRunner").AddComponent<GarchompFissureRunner>()
                    .Init(npc, NetworkcasterIdentity, Delay, key);
                // Played at the monster's position at cast time. Delay travels in x so the fx
                // opens and drops on the same beat.
                RpcPlayEffect(FissureEffect, npc.transform.position, new Quaternion(Delay, 0f, 0f, 0f));
                Plugin.Log.LogInfo("Fissure under " + npc.name + ".");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Fissure failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == FissureEffect)
            {
                Vector3 surface = position; // where the ground was
                float delay = rotation.x;
                Fx.GarchompFissure(surface, delay,
                    spellData != null ? spellData.impactEvent : default(EventReference));
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Server half of the sequence: a beat after casting, release the monster from its hold and
    // slam it downward. If it is already gone or the round ends, the runner just goes away.
    internal class GarchompFissureRunner : MonoBehaviour
    {
        NpcBehaviour npc;
        NetworkIdentity caster;
        float at;
        string holdKey;

        public void Init(NpcBehaviour npc, NetworkIdentity caster, float delay, string holdKey)
        {
            this.holdKey = holdKey;
            this.npc = npc;
            this.caster = caster;
            // The blow lands in the first frame at or after Delay seconds past the cast.
            at = Time.time + delay;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this != null) UnityEngine.Object.Destroy(gameObject);
        }

        private void Update()
        {
            // A dead or removed monster, or a stopped host, ends the sequence without the blow.
            // OnDestroy still releases the hold.
            if (!NetworkServer.active || npc == null || npc.IsKilled)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            if (Time.time < at) return;
            try
            {
                NpcHold.Release(npc, holdKey); // the held flag goes first, so the slam can take it
                VenusaurKit.Hit(npc, Mathf.Max(0, Cfg.GarchompFissureDamage.Value), Vector3.down,
                    0f, true, caster);
            }
            catch (Exception e) { Plugin.Log.LogError("Fissure blow failed: " + e); }
            // Destroyed even if the blow throws, and OnDestroy then releases the hold again.
            UnityEngine.Object.Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // Releases the hold on every way out, including a round change before the blow.
            if (npc != null) NpcHold.Release(npc, holdKey);
        }
    }
}
