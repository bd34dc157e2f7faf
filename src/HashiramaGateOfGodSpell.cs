/*
 * Drops a row of wooden gate panels along a strip ahead of the caster on the server. Activation
 * flattens the aim, measures the free distance ahead, and returns the charge when a wall is closer
 * than 4.5 m. Otherwise it spaces count panels evenly along the reach and gathers everything in a
 * box over the strip. Monsters, nearest first, each pull the closest unclaimed panel onto
 * themselves, and each panel's fall time then sets when the victims nearest to it are held and
 * hit. Players are only affected under friendly fire; other victims are struck with prop damage.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Stands wooden gates up along a line ahead of the caster and drops them, so that anything
/// in the way is struck and pinned. Gates are moved onto the monsters in the line, which is
/// what makes them land on them.
/// </summary>
public class HashiramaGateOfGodSpell : Spell
{
    private const int GateEffect = Fx.HashiramaGateCode;
    private const int PinEffect = Fx.HashiramaPinCode;

    // Half the width of the strip the gates cover.
    public const float HalfWidth = 2.5f;

    // Counts casts so holds from two gates near the same spot never share a key.
    private static int nextCast;

    public override bool IsInstantCast => true;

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
            PokeAim.Get(casterPawn, out _, out Vector3 aim);
            Transform root = casterPawn.transform;
            NetworkIdentity caster = NetworkcasterIdentity;

            Vector3 forward = DomainHelpers.Flat(aim);
            if (forward.sqrMagnitude < 0.01f) forward = DomainHelpers.Flat(root.forward);
            forward.Normalize();
            Vector3 side = Vector3.Cross(Vector3.up, forward);

            int count = Mathf.Clamp(Cfg.HashiramaGateCount.Value, 1, 12);
            float length = Mathf.Clamp(Cfg.HashiramaGateLength.Value, 4f, 40f);
            float seconds = Mathf.Clamp(Cfg.HashiramaGatePinSeconds.Value, 0.5f, 60f);

            Vector3 eye = root.position + Vector3.up * 1f;
            float open = Combat.FreeDistance(eye, forward, length + 1f, 0.3f, root);
            // The usable reach is the free distance minus 0.6 m; under 3.9 m the cast is undone,
            // so an open distance of 4 m gives 3.4 m and returns the charge.
            if (open - 0.6f < 3.9f)
            {
                // A wall right in front: give the charge back.
                SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                Plugin.Log.LogInfo("Sage Art: Gate of God: a wall right in front of you, charge returned.");
                return;
            }

            float reach = Mathf.Clamp(open - 0.6f, 3.9f, length);
            // Panels spread over the ground from 2.4 m to the reach. Example: reach 12.4 with 5
            // gates gives step 2 and stakes at 3.4, 5.4, 7.4, 9.4 and 11.4 m.
            float step = (reach - 2.4f) / count;
            // The box centre sits midway between 2.4 m and the reach, 1.5 m up; its half-depth
            // adds 1 m so it runs 1 m past each end of the strip.
            Vector3 near = root.position + forward * (2.4f + reach) * 0.5f + Vector3.up * 1.5f;

            var caught = Combat.GatherBox(caster, near,
                new Vector3(HalfWidth, 3f, (reach - 2.4f) * 0.5f + 1f),
                Quaternion.LookRotation(forward), Combat.BreakValuables);

            // Monsters, nearest first, each claim the closest free panel, which is moved onto them.
            var stakes = new float[count];
            var side_ = new float[count];
            var widths = new float[count];
            var taken = new bool[count];
            for (int i = 0; i < count; i++) stakes[i] = 2.4f + (i + 0.5f) * step;

            var monsters = caught.FindAll(v => v.Npc != null);
            // Sorted by distance along forward, so nearer monsters claim panels first.
            monsters.Sort((a, b) => Vector3.Dot(a.Npc.transform.position - root.position, forward)
                .CompareTo(Vector3.Dot(b.Npc.transform.position - root.position, forward)));
            foreach (Combat.Victim v in monsters)
            {
                Vector3 rel = v.Npc.transform.position - root.position;
                float d = Vector3.Dot(rel, forward);
                int n = -1;
                float best = float.MaxValue;
                for (int i = 0; i < count; i++)
                    if (!taken[i] && Mathf.Abs(stakes[i] - d) < best) { best = Mathf.Abs(stakes[i] - d); n = i; }
                // Skipped when no panel is free or the closest free one is more than 1.5 steps
                // plus 1 m away; that limit is 4 m when step is 2.
                if (n < 0 || best > step * 1.5f + 1f) continue;

                taken[n] = true;
                // The claimed panel moves to the monster's distance and sideways offset, within
                // 1.5 m of the centre line. Its width comes from the monster's height; panels
                // nobody claims keep width 0.
                stakes[n] = Mathf.Clamp(d, 1.44f, reach + 0.8f);
                side_[n] = Mathf.Clamp(Vector3.Dot(rel, side), -1.5f, 1.5f);
                widths[n] = Mathf.Clamp(YamatoHelpers.Size(v.Npc.gameObject).y * 0.8f, 0.6f, 3.2f);
            }

            var falls = new float[count];
            for (int i = 0; i < count; i++)
            {
                Vector3 at = root.position + forward * stakes[i] + side * side_[i];
                Vector3 probe = at + Vector3.up * 1.5f;
                Vector3 foot = Combat.FloorBelow(probe, root, 6f);
                if (foot == probe) foot = new Vector3(at.x, root.position.y, at.z);

                // Headroom is turned into a scale in 0.5 to 1.2: 4 m of headroom gives (4 + 0.15)
                // / 4.95, about 0.84.
                float height = (Combat.HeadroomAbove(foot + Vector3.up * 0.3f, root, 14f) + 0.3f - 0.15f) / 4.95f;
                height = Mathf.Clamp(height, 0.5f, 1.2f);
                // Only claimed panels get a push: with height 1 and width 1.6, the push is 1.8.
                float push = widths[i] > 0f ? Mathf.Clamp(3.4f * height - widths[i], 0f, 4f) : 0f;
                // Panels fall one after another, 0.13 s apart, starting at 0.4 s.
                falls[i] = 0.4f + i * 0.13f;
                float yaw = Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
                RpcPlayEffect((SpellEffectType)GateEffect, foot,
                    new Quaternion(yaw, HashiramaGateFx.Pack(height, push), falls[i], seconds));
            }

            // Everything caught is hit by the panel nearest to it when that panel lands.
            int castId = nextCast = nextCast + 1;
            int pinned = 0;
            foreach (Combat.Victim v in caught)
            {
                float d = Vector3.Dot(v.Point - root.position, forward);
                int n = 0;
                // Each victim goes to the panel whose stake, after monsters moved the panels, is
                // nearest along forward; ties keep the lower index.
                for (int i = 1; i < count; i++) if (Mathf.Abs(stakes[i] - d) < Mathf.Abs(stakes[n] - d)) n = i;
                float fall = falls[n];
                Combat.Victim hit = v;

                if (v.Npc != null)
                {
                    NpcBehaviour n2 = v.Npc;
                    if (!Combat.IsProtectedNpc(n2) && n2.netIdentity != null)
                    {
                        // The hold covers the wait for the fall plus the pin time; the pin effect
                        // and the count follow only if the hold is added.
                        if (NpcHold.Add(n2, $"HashiramaGate#{castId}:{n2.netId}", fall + seconds))
                        {
                            RpcPlayEffect((SpellEffectType)PinEffect, YamatoHelpers.Feet(n2),
                                new Quaternion(n2.netId, seconds, fall, 0f));
                            pinned++;
                        }
                    }
                    // Damage is scheduled even for protected monsters or a failed hold, and the
                    // damage value is read from config when the hit fires.
                    HashiramaLater.Run(fall, "Gate of God", () =>
                    {
                        if (n2 != null && !n2.IsKilled) Combat.HitNpc(n2, Mathf.Max(0, Cfg.HashiramaGateEnemyDamage.Value), Vector3.down, 0f, caster);
                    });
                }
                else if (v.Player != null)
                {
                    Pawn p = v.Player.GetComponentInParent<Pawn>();
                    // The caster is never held; the hit is skipped at landing if friendly fire was
                    // turned off or the player died in the meantime.
                    if (Cfg.FriendlyFire.Value && p != null && p != casterPawn && !p.IsDead)
                    {
                        GameParts.HoldInPlace(p, fall + seconds);
                        pinned++;
                        PawnHurtbox hb = v.Player;
                        HashiramaLater.Run(fall, "Gate of God", () =>
                        {
                            if (hb != null && p != null && !p.IsDead && Cfg.FriendlyFire.Value)
                                Combat.HitPlayer(hb, Mathf.Max(0, Cfg.HashiramaGatePlayerDamage.Value), 0f, Vector3.down, caster, false);
                        });
                    }
                }
                else
                {
                    // Anything neither monster nor player is struck with zero enemy and player
                    // damage and the configured prop damage.
                    HashiramaLater.Run(fall, "Gate of God", () =>
                        Combat.Strike(hit, caster, Vector3.down + Vector3.up * 0.2f, 0, 0, Mathf.Max(0, Cfg.HashiramaGatePropDamage.Value), 6f));
                }
            }

            Plugin.Log.LogInfo($"Sage Art: Gate of God: {count} gate(s) over {reach:0.#}m, {pinned} pinned for {seconds:0.#}s.");
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError($"Sage Art: Gate of God failed: {ex}");
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        switch ((int)effectType)
        {
            case GateEffect:
            {
                // Reverses the Pack done on the server to recover height and push.
                HashiramaGateFx.Unpack(rotation.y, out float height, out float push);
                Fx.HashiramaGate(position, rotation.x, height, push, rotation.z, rotation.w,
                    spellData != null ? spellData.impactEvent : default);
                return;
            }
            case PinEffect:
                Fx.HashiramaPin((uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z);
                return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
