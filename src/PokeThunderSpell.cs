/*
 * Resolves a single-target lightning strike on the server. It casts along the caster's aim,
 * damages whichever one thing was found, then sends one effect RPC to the hit point with the wand
 * tip in the quaternion. Each client draws the bolt from its own wand tip when that agrees with
 * the sent one, and plays the impact sound at the hit point.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Pokémon — Thunderbolt: a single-target zap.
/// </summary>
public class PokeThunderSpell : Spell
{
    private const SpellEffectType ThunderEffect = (SpellEffectType)Fx.ThunderCode;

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
        if (!Mirror.NetworkServer.active || casterPawn == null)
        {
            return;
        }

        try
        {
            PokeAim.Get(casterPawn, out Vector3 aimOrigin, out Vector3 aimDir);
            Mirror.NetworkIdentity casterId = NetworkcasterIdentity;

            Combat.TargetHit hit = Combat.CastForTarget(casterId, netIdentity, aimOrigin, aimDir,
                Mathf.Max(5f, Cfg.ThunderRange.Value), 1f);

            string what = "nothing";
            // Only one target takes damage, checked in the order monster, player, breakable prop.
            if (hit.Npc != null)
            {
                Combat.HitNpc(hit.Npc, Cfg.ThunderEnemyDamage.Value, aimDir, 4f, casterId);
                what = "a monster";
            }
            else if (hit.Player != null)
            {
                // Player damage applies only when FriendlyFire is on, but the log still reports a
                // player hit.
                if (Cfg.FriendlyFire.Value)
                {
                    Combat.HitPlayer(hit.Player, Cfg.ThunderPlayerDamage.Value, 4f, aimDir, casterId);
                }
                what = "a player";
            }
            else if (hit.Obstacle != null)
            {
                NetworkPhysicsPropDestroy prop = hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>();
                if (prop != null)
                {
                    // Obstacles without NetworkPhysicsPropDestroy take nothing, and the log keeps
                    // "nothing".
                    Combat.DamageProp(prop, Cfg.ThunderPropDamage.Value, aimDir * 3f, casterId);
                    what = "an object";
                }
            }

            // The flash runs from the wand tip to the hit.
            Vector3 strikeTip = PokeAim.WandTip(this, out Vector3 t) ? t : aimOrigin;
            // The effect is sent whether or not anything was hit, so a miss still draws a bolt to
            // hit.Point.
            RpcPlayEffect(ThunderEffect, hit.Point,
                new Quaternion(strikeTip.x, strikeTip.y, strikeTip.z, 0f));
            Plugin.Log.LogInfo("Thunderbolt hit " + what + ".");
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Thunderbolt failed: " + e);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == ThunderEffect)
        {
            // w is unused for this effect; only x, y and z carry the server's tip.
            Vector3 start = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
            Fx.Thunderbolt(start, position);
            Fx.PlaySound(spellData != null ? spellData.impactEvent : default, position);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
