/*
 * Sends a line of root spears along the floor in the caster's horizontal aim direction. The server
 * works out the line's length from the aim hit distance, clamped between 4 and the configured
 * range, and shortens it at any obstacle, but never below 1.7. It starts a HanamiRootsRunner at
 * the floor under the caster and sends an RPC with direction, length and speed, so clients can
 * draw the same line.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand;

/// <summary>Root Spears – a line of spears along the floor in the aim direction.</summary>
public class HanamiRootsSpell : Spell
{
    public const float Spacing = 1.3f;
    public const float FirstAt = 1.2f;

    public override bool IsInstantCast => true;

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
            PokeAim.Get(casterPawn, out var eye, out var aim);
            var flat = DomainHelpers.Flat(aim);
            // Looking nearly straight up or down leaves no horizontal aim, so the caster's facing
            // is used instead.
            if (flat.sqrMagnitude < 0.0001f)
                flat = DomainHelpers.Flat(casterPawn.transform.forward);
            flat.Normalize();

            var range = Mathf.Clamp(Cfg.HanamiRootsRange.Value, 3f, 60f);
            var want = Combat.CastForTarget(NetworkcasterIdentity, null, eye, aim, range + 2f, 0f).Point
                       - casterPawn.transform.position;
            want.y = 0f;
            // Reach is the flat distance to the aim hit, clamped to 4–range: a hit 2 away gives 4,
            // and one 50 away with range 20 gives 20.
            var reach = Mathf.Clamp(want.magnitude, 4f, range);

            var origin = casterPawn.transform.position;
            // The line stops at the first obstacle found by a probe 0.35 wide and 0.6 above the
            // feet, but it stays at least 1.7 long.
            var length = Mathf.Clamp(Combat.FreeDistance(origin + Vector3.up * 0.6f, flat, reach, 0.35f, casterPawn.transform), 1.7f, reach);
            var speed = Mathf.Clamp(Cfg.HanamiRootsSpeed.Value, 4f, 100f);

            var floor = Combat.FloorBelow(origin + Vector3.up * 0.5f, casterPawn.transform, 3f);
            new GameObject("MOD_HanamiRoots").AddComponent<HanamiRootsRunner>()
                .Init(NetworkcasterIdentity, casterPawn.transform, floor, flat, length, speed);

            // Packs the direction's x and z, the length and the speed; the direction was
            // flattened, so its y is zero and is not sent.
            RpcPlayEffect((SpellEffectType)Fx.HanamiRootsCode, floor, new Quaternion(flat.x, flat.z, length, speed));
            Plugin.Log.LogInfo($"Root Spears: {length:0.#}m.");
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError("Root Spears failed: " + ex);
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
