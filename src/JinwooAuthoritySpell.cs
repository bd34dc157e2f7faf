/*
 * On the server, the caster's aim is resolved to a point, dropped to the floor below it, and after
 * a 0.45 s delay every victim in a sphere there is struck downward. Unprotected NPCs in the sphere
 * are also held. The RPC is sent at once, so clients start the hand effect during that delay. The
 * Quaternion argument carries four packed floats rather than a rotation: radius, hold, delay and
 * caster yaw. The client override unpacks them in that same order.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Ruler's Authority - a palm across the whole area. Everyone in it is
    // struck, and any monster that isn't protected is held until the hold
    // runs out.
    public class JinwooAuthoritySpell : Spell
    {
        const int EffectAuthority = Fx.JinwooAuthorityCode;

        public override bool IsInstantCast
        {
            get { return true; }
        }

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
                // Wherever the caster is aiming, the ground under there, palm
                // down.
                Vector3 o, d;
                PokeAim.Get(casterPawn, out o, out d);
                NetworkIdentity caster = NetworkcasterIdentity;
                // Search range is clamped to 3–60, so a configured 100 still only reaches 60
                // units.
                Combat.TargetHit aim = Combat.CastForTarget(
                    caster, netIdentity, o, d,
                    Mathf.Clamp(Cfg.JinwooAuthorityRange.Value, 3f, 60f), 0.3f);
                // The aim point is lifted 0.3 before the downward floor search, with at most 6
                // units searched below.
                Vector3 center = Combat.FloorBelow(aim.Point + Vector3.up * 0.3f, casterPawn.transform, 6f);
                float radius = Mathf.Clamp(Cfg.JinwooAuthorityRadius.Value, 1f, 12f);
                // Hold is clamped to 0–15; a value of 0 turns off the hold at the check further
                // down.
                float hold = Mathf.Clamp(Cfg.JinwooAuthorityHoldSeconds.Value, 0f, 15f);

                // The palm lands a beat after the cast - the effect'll be on screen by then.
                JinwooKit.After(0.45f, delegate()
                {
                    // Damage settings are read when the palm lands, not at cast time, and
                    // negatives become 0.
                    int pMax = Mathf.Max(0, Cfg.JinwooAuthorityPlayerDamage.Value);
                    int hit = 0;
                    foreach (Combat.Victim v in Combat.GatherSphere(
                        caster, center + Vector3.up * 1.2f, radius, Combat.BreakValuables))
                    {
                        if (Combat.Strike(v, caster, Vector3.down,
                                          Mathf.Max(0, Cfg.JinwooAuthorityEnemyDamage.Value),
                                          pMax,
                                          Mathf.Max(0, Cfg.JinwooAuthorityPropDamage.Value), 10f))
                            hit++;
                        // Protected NPCs still take the strike; they are just never held.
                        if (v.Npc != null && hold > 0f && !Combat.IsProtectedNpc(v.Npc))
                        {
                            NpcHold.Add(v.Npc, "JinwooAuthority", hold);
                        }
                    }
                    Plugin.Log.LogInfo("Ruler's Authority hit " + hit + " thing(s).");
                });

                // The 0.45 here must match the delay passed to JinwooKit.After, so the visual and
                // the damage line up.
                RpcPlayEffect((SpellEffectType)EffectAuthority,
                              center,
                              new Quaternion(radius, hold, 0.45f, casterPawn.transform.eulerAngles.y));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Ruler's Authority failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == EffectAuthority)
            {
                Vector3 c = position;
                // Unpacks the four floats in the same order the server packed them.
                float radius = rotation.x, hold = rotation.y, after = rotation.z, heading = rotation.w;
                JinwooFx.Hand(c, radius, hold, after, heading,
                              spellData == null ? default(EventReference) : spellData.impactEvent);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
