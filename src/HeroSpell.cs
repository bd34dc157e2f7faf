/*
 * Base class for instant-cast hero spells. Activation calls BeforeCast every time, then the game's
 * own activation, and runs Cast only on the server with a caster present, logging any exception.
 * Effects go out through RpcPlayEffect with an integer code. On receipt, OnFx handles the code
 * first, and the game's default handler runs only when OnFx returns false.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public abstract class HeroSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        protected abstract string Label { get; }
        protected abstract void Cast();
        protected abstract bool OnFx(int code, Vector3 pos, Quaternion q);

        // Something common to do before every cast.
        protected virtual void BeforeCast() { }

        public override void OnSpellActivate()
        {
            BeforeCast();
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try { Cast(); }
            catch (Exception e) { Plugin.Log.LogError(Label + " failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (OnFx((int)effectType, position, rotation)) return;
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }

        protected void Refund(string why)
        {
            // Gives back chargePerCast, at least 1, capped at MaxCharges: with 3 max, 2 current
            // and 1 per cast, the spell returns to 3.
            SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData != null ? spellData.chargePerCast : 1)));
            Plugin.Log.LogInfo(Label + ": " + why + ", charge returned.");
        }

        protected void Aim(out Vector3 origin, out Vector3 dir)
        {
            PokeAim.Get(casterPawn, out origin, out dir);
        }

        protected void Send(int code, Vector3 pos, Quaternion data)
        {
            // Codes are cast to SpellEffectType to travel through the game's RPC, and OnFx reads
            // them back as ints.
            RpcPlayEffect((SpellEffectType)code, pos, data);
        }

        protected Pawn Named(float id)
        {
            return Who.Named(id, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
        }

        protected FMODUnity.EventReference Impact { get { return spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference); } }
        protected FMODUnity.EventReference CastSound { get { return spellData != null ? spellData.startEvent : default(FMODUnity.EventReference); } }

        protected Vector3 Tip(Vector3 sent)
        {
            return PokeAim.StartPoint(this, sent);
        }
    }
}
