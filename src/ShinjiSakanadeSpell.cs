/*
 * On the server, finds monsters in a cone in front of the caster, holds each unprotected one for a
 * set time and turns it to face away. The haze effect is broadcast once; then each monster that
 * takes the hold is rotated and gets its own dazed-mark broadcast. If no monster is dazed, the
 * cast is refunded. The RPC override unpacks the values packed into the quaternion on each client.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using YAPYAP;
using UnityEngine;
using FMODUnity;

namespace JujutsuWand
{
    // --- Sakanade: a haze in front of you dazes the monsters it reaches ---------
    // Every unprotected monster in the cone is held for the configured time and
    // turned away from the caster. ------------------------------------------------
    public class ShinjiSakanadeSpell : Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;

            try
            {
                Vector3 eye, dir;
                PokeAim.Get(casterPawn, out eye, out dir);
                // Range is bounded to 2–40 and duration to 0.5–30 s, whatever the config holds.
                float range = Mathf.Clamp(Cfg.ShinjiSakanadeRange.Value, 2f, 40f);
                float seconds = Mathf.Clamp(Cfg.ShinjiSakanadeSeconds.Value, 0.5f, 30f);
                Transform self = casterPawn.transform;
                // The cone starts one unit above the caster's feet along the aim direction.
                List<NpcBehaviour> inCone = MayuriKit.InCone(self.position + Vector3.up, dir, range, Cfg.ShinjiSakanadeAngle.Value, self);
                Vector3 flat = MayuriKit.FlatAim(casterPawn);
                // The horizontal aim goes in x and z, with range and cone angle in z and w; the
                // receiver rebuilds the direction with y = 0.
                RpcPlayEffect((SpellEffectType)Fx.ShinjiSakanadeCode, self.position,
                    new Quaternion(flat.x, flat.z, range, Cfg.ShinjiSakanadeAngle.Value));

                int dazed = 0;
                foreach (var npc in inCone)
                {
                    // A monster whose hold fails under this fixed key is skipped and does not
                    // count as dazed.
                    if (Combat.IsProtectedNpc(npc) || !NpcHold.Add(npc, "ShinjiSakanade", seconds))
                        continue;
                    try
                    {
                        // Turn the monster away from the caster.
                        Vector3 away = MayuriKit.Flat(npc.transform.position - self.position);
                        // A monster less than 0.1 units away horizontally is left as it is,
                        // because LookRotation needs a non-zero direction.
                        if (away.sqrMagnitude > 0.01f)
                            npc.transform.rotation = Quaternion.LookRotation(away.normalized);
                    }
                    catch (Exception) { }
                    // The net id and duration are sent as floats; the receiver rounds the id back
                    // to a uint.
                    RpcPlayEffect((SpellEffectType)Fx.ShinjiDazedCode, npc.CenterPosition,
                        new Quaternion(npc.netId, seconds, 0f, 0f));
                    dazed++;
                }

                // The refund depends only on the dazed count, so a cone full of protected monsters
                // also refunds.
                if (dazed == 0)
                    MayuriKit.Refund(this, "Sakanade", "no monster in front of you");
                else
                    Plugin.Log.LogInfo("Sakanade: " + dazed + " monster(s) dazed for " + seconds.ToString("0") + "s.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Sakanade failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int t = (int)effectType;
            if (t == Fx.ShinjiSakanadeCode) { Fx.ShinjiSakanadeHaze(position, new Vector3(rotation.x, 0f, rotation.y), rotation.z, rotation.w); return; }
            if (t == Fx.ShinjiDazedCode) { Fx.ShinjiDazed((uint)Mathf.RoundToInt(rotation.x), rotation.y); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
