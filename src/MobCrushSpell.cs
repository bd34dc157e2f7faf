/*
 * On the server, casts along the caster's aim and picks one target. A living NPC comes first, then
 * a player, then a breakable prop that is not already destroyed. Damage on that target is
 * scheduled after a clamped delay, and a living NPC is held for that delay plus 0.1 s. If nothing
 * qualifies, the cast is refunded. Otherwise clients receive the target's netId and the delay in
 * the rotation quaternion and draw the crush at the given centre.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Psychic Crush for the mobs.  Marks whatever is under the crosshair and
    /// squeezes it after a short delay.
    /// </summary>
    public class MobCrushSpell : Spell
    {
        private const int CrushCode = Fx.MobCrushCode;

        public override bool IsInstantCast => true;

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
                Vector3 aimOrigin;
                Vector3 aimDir;
                PokeAim.Get(casterPawn, out aimOrigin, out aimDir);

                NetworkIdentity caster = NetworkcasterIdentity;
                // The configured range is clamped to 2 to 60 before the target cast.
                Combat.TargetHit hit = Combat.CastForTarget(
                    caster, netIdentity,
                    aimOrigin, aimDir, Mathf.Clamp(Cfg.MobCrushRange.Value, 2f, 60f), 0.6f);

                float delay = Mathf.Clamp(Cfg.MobCrushDelay.Value, 0.1f, 5f);
                NpcBehaviour npc = hit.Npc;
                PawnHurtbox player = hit.Player;
                NetworkPhysicsPropDestroy prop = hit.Obstacle != null ? hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>() : null;
                // A prop that is already destroyed, or is not breakable under the valuables
                // setting, is dropped so it can't be chosen.
                if (prop != null && (prop.isDestroyed || !Combat.IsBreakable(prop, Combat.BreakValuables)))
                {
                    prop = null;
                }

                uint what;
                Vector3 centre;
                // A killed NPC fails this test, so selection moves on to a player and then a prop.
                if (npc != null && !npc.IsKilled)
                {
                    // The hold lasts 0.1 s longer than the delay, so a 1 s delay gives a 1.1 s
                    // hold that covers the moment the damage lands.
                    NpcHold.Add(npc, "MobCrush", delay + 0.1f);
                    what = npc.netId;
                    centre = npc.CenterPosition;
                }
                else if (player != null)
                {
                    what = player.netId;
                    centre = player.transform.position + Vector3.up;
                }
                else if (prop != null)
                {
                    what = prop.netId;
                    centre = Transmute.BoundsOf(prop.gameObject).center;
                }
                else
                {
                    // With nothing to crush, the cast is refunded and no effect is sent.
                    JinwooKit.Refund(this, "Psychic Crush", "nothing under the crosshair");
                    return;
                }

                // Negative damages are floored to 0 and copied into locals now, so the pending hit
                // uses the values from cast time.
                int npcDamage = Mathf.Max(0, Cfg.MobCrushEnemyDamage.Value);
                int playerDamage = Mathf.Max(0, Cfg.MobCrushPlayerDamage.Value);
                int propDamage = Mathf.Max(0, Cfg.MobCrushPropDamage.Value);

                // The branches run in the same npc, player, prop order that the selection used.
                JinwooKit.After(delay, () =>
                {
                    if (npc != null)
                    {
                        JinwooKit.Hit(npc, npcDamage, Vector3.down, 4f, caster);
                    }
                    else if (player != null && Cfg.FriendlyFire.Value)
                    {
                        // A marked player takes damage only when FriendlyFire is on; otherwise the
                        // effect still plays but no hit lands.
                        Combat.HitPlayer(player, playerDamage, 2f, Vector3.down, caster, true);
                    }
                    else if (prop != null && !prop.isDestroyed)
                    {
                        Combat.DamageProp(prop, propDamage, Vector3.zero, caster);
                    }
                });

                // The netId goes in rotation.x and the delay in rotation.y; the client rounds x
                // back to an integer id.
                RpcPlayEffect((SpellEffectType)CrushCode, centre, new Quaternion((float)what, delay, 0f, 0f));
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Psychic Crush failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == CrushCode)
            {
                MobFx.Crush((uint)Mathf.RoundToInt(rotation.x), position, rotation.y,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }
}
