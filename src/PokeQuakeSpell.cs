/*
 * Resolves an earthquake entirely at cast time on the server. It finds the ground under the caster
 * and applies area damage once around a point half a metre above it. It then sends one effect RPC
 * with the ground point and radius, which each client turns into Fx.Earthquake plus an explosion
 * sound.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Pokémon — Earthquake: a ground shake that damages everything — including players —
/// in a wide radius around the caster.
/// </summary>
public class PokeQuakeSpell : Spell
{
    private const SpellEffectType QuakeEffect = (SpellEffectType)Fx.QuakeCode;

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
            // Radius has a 1 m floor; the same value drives the damage and is sent to clients in
            // the quaternion's x.
            float radius = Mathf.Max(1f, Cfg.QuakeRadius.Value);
            Vector3 center = Combat.GroundBelow(casterPawn.transform.position, casterPawn.transform, 3f);
            // The blast centre sits 0.5 m above the ground point, while the effect RPC uses the
            // ground point itself.
            int hits = Combat.BlastArea(NetworkcasterIdentity, center + Vector3.up * 0.5f, radius,
                Cfg.QuakeEnemyDamage.Value,
                Cfg.QuakePlayerDamage.Value,
                Cfg.QuakePropDamage.Value,
                force: 10f, lift: 0.8f);

            RpcPlayEffect(QuakeEffect, center, new Quaternion(radius, 0f, 0f, 0f));
            Plugin.Log.LogInfo($"Earthquake hit {hits} thing(s) within {radius:0.#}m.");
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Earthquake failed: " + e);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == QuakeEffect)
        {
            Fx.Earthquake(position, rotation.x);
            Fx.PlaySound(GameParts.ExplosionSfx, position);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
