/*
 * Implements Ino's mind control on a base class that supplies charge refunds, caster lookup, sound
 * choice and a real-player filter. On the server a cast aims from the caster, and a monster under
 * the crosshair is handed to a confusion runner and announced to clients. Another living player is
 * only affected with FriendlyFire on and gets just the scramble effect. Every refused or empty
 * cast returns its charge. Clients draw the wave and the blow through one RPC whose quaternion
 * carries the target net id, the duration and a player flag.
 */
using System;
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Shared plumbing for the Ino spells: sounds, returning charges, and finding the caster or a real player.
    /// </summary>
    public abstract class InoSpellBase : Spell
    {
        public override bool IsInstantCast
        {
            get
            {
                return true;
            }
        }

        protected override void Awake()
        {
            if (this.spellData == null)
            {
                this.spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        protected void GiveBack(string spell, string why)
        {
            // Adds back the data's per-cast charge, at least 1, capped at MaxCharges. Example:
            // with 1 of 3 charges and chargePerCast 2 the result is 3; with 2 of 3 it is still 3.
            this.SetCurrentCharges(Mathf.Min(this.MaxCharges, this.currentCharges + Mathf.Max(1, this.spellData != null ? this.spellData.chargePerCast : 1)));
            Plugin.Log.LogInfo(spell + ": " + why + ", charge returned.");
        }

        protected Pawn CasterOnThisMachine
        {
            get
            {
                // Read from the synced caster identity; null whenever that identity is unset.
                if (!(this.NetworkcasterIdentity != null))
                {
                    return null;
                }
                return this.NetworkcasterIdentity.GetComponent<Pawn>();
            }
        }

        protected EventReference Sound(int which)
        {
            if (this.spellData == null)
            {
                return default(EventReference);
            }
            // 0 picks the cast event, 1 start, 2 impact, any other number the custom event;
            // without spell data an empty reference is returned.
            switch (which)
            {
                case 0: return this.spellData.castEvent;
                case 1: return this.spellData.startEvent;
                case 2: return this.spellData.impactEvent;
                default: return this.spellData.customEvent;
            }
        }

        protected static Pawn RealPlayer(PawnHurtbox hurtbox)
        {
            Pawn pawn = hurtbox != null ? hurtbox.GetComponentInParent<Pawn>() : null;
            // Null for no pawn, a dead pawn, or one carrying PawnAIFollower, so followers never
            // count as players.
            if (pawn == null || pawn.IsDead || pawn.GetComponent<PawnAIFollower>() != null)
            {
                return null;
            }
            return pawn;
        }
    }

    public class InoMindControlSpell : InoSpellBase
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || this.casterPawn == null)
            {
                return;
            }
            try
            {
                Vector3 origin;
                Vector3 direction;
                PokeAim.Get(this.casterPawn, out origin, out direction);

                float range = Mathf.Clamp(Cfg.InoMindControlRange.Value, 3f, 100f);
                Combat.TargetHit hit = Combat.CastForTarget(this.NetworkcasterIdentity, this.netIdentity, origin, direction, range, 0.6f);
                if (hit.Npc != null)
                {
                    NpcBehaviour npc = hit.Npc;
                    // Targets without a net identity, already killed or protected are refused,
                    // with the charge given back.
                    if (npc.netIdentity == null || npc.IsKilled || Combat.IsProtectedNpc(npc))
                    {
                        this.GiveBack("Mind Control", npc.name + " can't be confused");
                        return;
                    }
                    float seconds = Mathf.Clamp(Cfg.InoMindControlSeconds.Value, 1f, 60f);
                    // Negative blow damage from config becomes 0.
                    InoConfusionRunner.Begin(this, npc, seconds, Mathf.Max(0, Cfg.InoMindControlBlowDamage.Value));
                    // A z of 0 marks a monster target for the client handler.
                    this.RpcPlayEffect((SpellEffectType)Fx.InoMindWaveCode, npc.CenterPosition, new Quaternion((float)npc.netId, seconds, 0f, 0f));
                    Plugin.Log.LogInfo(string.Format("Mind Control: {0} is confused for {1:0.#}s.", npc.name, seconds));
                    return;
                }
                if (hit.Player != null)
                {
                    Pawn victim = RealPlayer(hit.Player);
                    // Aiming at yourself or at a follower counts as no target and refunds.
                    if (victim == null || victim == this.casterPawn)
                    {
                        this.GiveBack("Mind Control", "nobody to confuse");
                        return;
                    }
                    if (!Cfg.FriendlyFire.Value)
                    {
                        this.GiveBack("Mind Control", "other players can only be confused with FriendlyFire on");
                        return;
                    }
                    // Players get their own duration, held to 1–30 s. No server runner is started
                    // for them, only the effect with z = 1.
                    float seconds = Mathf.Clamp(Cfg.InoMindControlPlayerSeconds.Value, 1f, 30f);
                    this.RpcPlayEffect((SpellEffectType)Fx.InoMindWaveCode, victim.transform.position + Vector3.up * 1.2f, new Quaternion((float)victim.netId, seconds, 1f, 0f));
                    Plugin.Log.LogInfo(string.Format("Mind Control: {0}'s controls are scrambled for {1:0.#}s.", victim.PlayerName, seconds));
                    return;
                }
                this.GiveBack("Mind Control", "no monster under the crosshair");
            }
            catch (Exception e)
            {
                // A thrown error is only logged; no charge is returned in that case.
                Plugin.Log.LogError("Mind Control failed: " + e);
            }
        }

        public void SvBlow(Vector3 at)
        {
            this.RpcPlayEffect((SpellEffectType)Fx.InoBlowCode, at, Quaternion.identity);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            if (kind == Fx.InoMindWaveCode)
            {
                Pawn caster = this.CasterOnThisMachine;
                uint netId = (uint)Mathf.RoundToInt(rotation.x);
                // A z above 0.5 marks a player target.
                bool wonky = rotation.z > 0.5f;
                Fx.InoMindWave(this, caster, netId, position, rotation.y, wonky, this.Sound(2));
                return;
            }
            if (kind == Fx.InoBlowCode)
            {
                Fx.Smack(position, this.Sound(2));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
