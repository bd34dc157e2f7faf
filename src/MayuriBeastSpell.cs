/*
 * Places a poison-breathing beast on the floor ahead of the caster and shows it on every client.
 * On the server, OnSpellActivate finds a floor point about three metres along the caster's flat
 * aim, starts a MayuriBeastRunner with the clamped duration, and sends one RpcPlayEffect. That RPC
 * packs four plain numbers into a Quaternion. The client-side handler unpacks them for
 * Fx.MayuriBeast and passes any other effect code to the base handler.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// GOLDEN JIZO. A beast set down a few metres ahead of the caster
    /// breathes poison in a cone for a while.
    /// </summary>
    public class MayuriBeastSpell : Spell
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
            // Clients run this method too, but only the server starts the runner and sends the
            // effect.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 at = casterPawn.transform.position;
                Vector3 aim = MayuriKit.FlatAim(casterPawn);
                Vector3 floor;
                // If no floor is found within 2 m below the reached point, the beast sits at the
                // caster's own position.
                if (!Decoys.OnFloor(MayuriKit.ReachAlong(
                    at, aim, 3f, casterPawn.transform), 2f, out floor))
                    floor = at;
                float secs = Mathf.Clamp(Cfg.MayuriBeastSeconds.Value, 1f, 60f);
                float yaw = Quaternion.LookRotation(aim).eulerAngles.y;
                GameObject keeper = new GameObject("MOD_MayuriBeast");
                keeper.AddComponent<MayuriBeastRunner>().Init(
                    NetworkcasterIdentity, floor, aim, secs);
                // The Quaternion is a carrier, not a rotation. x is the yaw in degrees, y the
                // seconds, z the range clamped to 2–40 and w the angle clamped to 5–90. For
                // example, a configured range of 50 arrives as 40. The handler below reads them in
                // the same order.
                RpcPlayEffect((SpellEffectType)Fx.MayuriBeastCode, floor,
                    new Quaternion(yaw, secs,
                        Mathf.Clamp(Cfg.MayuriBeastRange.Value, 2f, 40f),
                        Mathf.Clamp(Cfg.MayuriBeastAngle.Value, 5f, 90f)));
                Plugin.Log.LogInfo("Golden Jizo: the beast breathes poison for "
                    + secs.ToString("0") + "s.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Golden Jizo failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.MayuriBeastCode)
            {
                // The four fields are unpacked in the order they were packed above. The impact
                // sound falls back to an empty EventReference when spellData is missing.
                Fx.MayuriBeast(position, rotation.x, rotation.y, rotation.z,
                    rotation.w,
                    spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }
}
