// Water Blastoise's "Hydro Cannon" spell.
// The server aims from the caster, clips both beams against the world,
// starts a BlastoiseCannonRunner for the damage and sends the effect
// (14906) that draws it.
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

public class BlastoiseCannonSpell : YAPYAP.Spell
{
    private const int EffectCannon = Fx.BlastoiseCannonCode;

    public override bool IsInstantCast => true;

    /// <summary>
    /// Runs before base.Awake so that spellData is already filled when the base Awake runs; a
    /// spellData that is already assigned is kept.
    /// </summary>
    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // Aim, clipping and damage are worked out only on the server; on clients, or with no
        // caster pawn, activation ends after the base call.
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            PokeAim.Get(casterPawn, out _, out var dir);
            float range = Mathf.Clamp(Cfg.BlastoiseCannonRange.Value, 3f, 80f);
            float seconds = Mathf.Clamp(Cfg.BlastoiseCannonSeconds.Value, 0.3f, 6f);
            BlastoiseCannon.Muzzles(casterPawn.transform, dir, out var left0, out var right0);
            // Each beam end is its muzzle moved along dir by what Combat.FreeDistance returns,
            // with range passed as the limit; the two beams are clipped separately, so they can
            // end at different lengths.
            var left1 = left0 + dir * Combat.FreeDistance(left0, dir, range, 0.25f, casterPawn.transform);
            var right1 = right0 + dir * Combat.FreeDistance(right0, dir, range, 0.25f, casterPawn.transform);
            var host = new GameObject("MOD_BlastoiseCannon");
            var runner = host.AddComponent<BlastoiseCannonRunner>();
            // The runner keeps both segments and the duration, and its Update fires the timed
            // pulses; this method does no damage itself.
            runner.Init(NetworkcasterIdentity, left0, left1, right0, right1, seconds);
            // The RPC carries one position and one rotation, so the left end goes as the position
            // and the right end and the duration are packed into the quaternion's x, y, z and w.
            RpcPlayEffect((SpellEffectType)EffectCannon, left1, new Quaternion(right1.x, right1.y, right1.z, seconds));
            Plugin.Log.LogInfo($"Hydro Cannon for {seconds:0.#}s.");
        }
        catch (Exception e) { Plugin.Log.LogError("Hydro Cannon failed: " + e); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == EffectCannon)
        {
            var cp = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            var camera = cp != null ? cp.transform : null;
            // Unpacks the right beam end from x, y, z; w still holds the duration in seconds.
            var right1 = new Vector3(rotation.x, rotation.y, rotation.z);
            Fx.BlastoiseCannon(camera, position, right1, rotation.w,
                               spellData != null ? spellData.impactEvent : default);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
