/*
 * Dazes the monsters nearest the caster by placing timed NpcHold holds on them, up to a configured
 * cap. Candidates inside the radius are sorted by distance and taken in order, skipping protected
 * ones and any that NpcHold refuses; each daze sends a per-monster effect RPC. If none are dazed,
 * the charge is refunded and no cast effect plays; otherwise one cast effect plays at the caster.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand;

/// <summary>Flower Field – dazes the nearest monsters around the caster for a few seconds.</summary>
public class HanamiFieldSpell : Spell
{
    public override bool IsInstantCast => true;
    /// <summary>
    /// Every cast of this spell shares this one key, so holds from different casts use the same
    /// key.
    /// </summary>
    private const string HoldKey = "HanamiField";

    protected override void Awake()
    {
        if (spellData == null)
        {
            spellData = SpellDataStore.Get(this);
        }

        MahitoSenderList.Hanami.Add(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();

        if (!NetworkServer.active || casterPawn == null)
            return;

        try
        {
            var radius = Mathf.Clamp(Cfg.HanamiFieldRadius.Value, 2f, 60f);
            var seconds = Mathf.Clamp(Cfg.HanamiFieldSeconds.Value, 0.5f, 30f);
            // The config values are clamped: radius 2–60, duration 0.5–30 s, cap 1–32.
            var cap = Mathf.Clamp(Cfg.HanamiFieldMaxMonsters.Value, 1, 32);
            var me = casterPawn.transform.position;

            var found = Combat.FindEnemies(me, radius);
            found.Sort((a, b) =>
                (a.transform.position - me).sqrMagnitude.CompareTo((b.transform.position - me).sqrMagnitude));

            var dazed = 0;
            foreach (var monster in found)
            {
                if (dazed >= cap)
                    break;
                if (monster == null || monster.netIdentity == null || Combat.IsProtectedNpc(monster))
                    continue;
                // A monster that NpcHold refuses is skipped and does not count toward the cap.
                if (!NpcHold.Add(monster, HoldKey, seconds))
                    continue;

                // The monster's netId and the duration travel in the Quaternion's x and y.
                RpcPlayEffect((SpellEffectType)Fx.HanamiFieldCode, monster.transform.position,
                    new Quaternion(monster.netId, seconds, 0, 0));
                dazed++;
            }

            if (dazed == 0)
            {
                // Restores at least one charge, capped at MaxCharges.
                SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                Plugin.Log.LogInfo("Flower Field: no monster nearby, charge returned.");
                return;
            }

            RpcPlayEffect((SpellEffectType)Fx.HanamiFieldCastCode, me, new Quaternion(casterPawn.netId, 0, 0, 0));
            Plugin.Log.LogInfo($"Flower Field: {dazed} monster(s) dazed for {seconds:0.#}s.");
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError("Flower Field failed: " + ex);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (Fx.HanamiHandle(this, (int)effectType, position, rotation))
            return;

        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
