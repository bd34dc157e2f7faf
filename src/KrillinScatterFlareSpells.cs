using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using YAPYAP;
using NetworkIdentity = Mirror.NetworkIdentity;

namespace JujutsuWand
{
///<summary>
/// Scattering Bullet (Krillin) — an orb gathers over the spot his look lands on, and from it
/// a cluster of bullets fires: spread over the monsters it can see near that spot, or across
/// the area when there are none. Bullets are blasts; a bullet aimed at a monster still alive
/// when it lands goes off where that monster is by then.
///</summary>
public class KrillinScatterSpell : FriezaKitSpell
{
    private const int OrbCode = Fx.KrillinScatterCode;
    private const int BulletCode = Fx.KrillinScatterBulletCode;

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!Mirror.NetworkServer.active || casterPawn == null) return;
        try
        {
            Vector3 eye, dir;
            PokeAim.Get(casterPawn, out eye, out dir);
            NetworkIdentity caster = NetworkcasterIdentity;
            float range = Mathf.Clamp(Cfg.KrillinScatterRange.Value, 3f, 100f);
            // Where the shot lands, dropped to the ground below.
            var path = Combat.CastForTarget(caster, netIdentity, eye, dir, range, 0.3f);
            // Backs 0.3 m off the hit along the aim before dropping, so the downward probe starts
            // clear of the surface that was hit. It looks up to 8 m down.
            Vector3 land = Combat.GroundBelow(path.Point - dir * 0.3f + Vector3.up * 0.5f,
                casterPawn.transform, 8f);
            // The orb hovers under any ceiling, between 1.5 and 6 up.
            float roof = Combat.HeadroomAbove(land + Vector3.up * 0.5f, casterPawn.transform, 6f);
            Vector3 orbCenter = land + Vector3.up * Mathf.Clamp(roof, 1.5f, 6f);
            // The orb travels from the wand tip to its hover point.
            Vector3 tipF;
            Vector3 aimStart = PokeAim.WandTip(this, out tipF) ? tipF : eye;
            Send(OrbCode, orbCenter,
                new Quaternion(aimStart.x, aimStart.y, aimStart.z, 0.55f));
            float area = Mathf.Clamp(Cfg.KrillinScatterArea.Value, 1f, 30f);
            int bullets = Mathf.Clamp(Cfg.KrillinScatterBullets.Value, 1, 30);
            float blast = Mathf.Clamp(Cfg.KrillinScatterBlastRadius.Value, 0.3f, 6f);
            int npcDmg = Mathf.Max(0, Cfg.KrillinScatterEnemyDamage.Value);
            int playerDmg = Mathf.Max(0, Cfg.KrillinScatterPlayerDamage.Value);
            int propDmg = Mathf.Max(0, Cfg.KrillinScatterPropDamage.Value);

            // Monsters near the landing point that the orb can see.
            List<NpcBehaviour> sighted = new List<NpcBehaviour>();
            foreach (NpcBehaviour n in Combat.FindEnemies(land, area))
            {
                // Dead and player-controlled monsters are never targeted, and each target needs a
                // clear line from the orb.
                if (n == null || n.IsKilled || Combat.IsPlayerControlled(n)) continue;
                if (Combat.BlockedByWall(orbCenter, n.CenterPosition, null, n.transform)) continue;
                sighted.Add(n);
            }
            for (int i = 0; i < bullets; i++)
            {
                // Bullet i leaves at 0.70 + 0.07·i s and blasts 0.30 s later. With 10 bullets, the
                // blasts run from 1.00 s to 1.63 s.
                float at = 0.70f + i * 0.07f;
                // Bullets go round the sighted monsters in turn: 8 bullets over 3 monsters give 3,
                // 3 and 2.
                NpcBehaviour target = sighted.Count > 0 ? sighted[i % sighted.Count] : null;
                Vector3 fixedLand;
                if (target != null)
                {
                    fixedLand = target.CenterPosition;
                }
                else
                {
                    // Untargeted bullets land within 70% of the area radius.
                    Vector2 jit = UnityEngine.Random.insideUnitCircle * area * 0.7f;
                    fixedLand = Combat.GroundBelow(land + new Vector3(jit.x, 1f, jit.y), null, 4f);
                }
                NpcBehaviour finalTarget = target;
                Vector3 finalLand = fixedLand;
                FriezaKit.Later(at + 0.30f, () =>
                {
                    // A living target is hit where it stands at blast time, while the bullet shown
                    // still flies to the point fixed here.
                    Vector3 where = finalTarget != null && !finalTarget.IsKilled
                        ? finalTarget.CenterPosition : finalLand;
                    FriezaKit.Blast(caster, where, blast, npcDmg, playerDmg, propDmg, 6f, 0.4f, true);
                });
                Send(BulletCode, fixedLand,
                    new Quaternion(orbCenter.x, orbCenter.y, orbCenter.z,
                                   at + (target != null ? (float)target.netId * 10f : 0f)));
            }
        }
        catch (Exception ex) { Plugin.Log.LogError($"Scattering Bullet failed: {ex}"); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        int code = (int)effectType;
        if (code == OrbCode)
        {
            Fx.KrillinScatterOrb(PokeAim.StartPoint(this,
                new Vector3(rotation.x, rotation.y, rotation.z)), position, rotation.w);
            Fx.PlaySound(spellData != null ? spellData.startEvent : default(FMODUnity.EventReference), position);
        }
        else if (code == BulletCode)
        {
            // Undoes the sender's packing: the tens give the netId and the remainder gives the
            // timing.
            float nid = Mathf.Floor(rotation.w / 10f);
            float at = rotation.w - nid * 10f;
            Fx.KrillinScatterBullet(new Vector3(rotation.x, rotation.y, rotation.z), position,
                FriezaKit.Id(nid), at);
        }
        else
        {
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}

///<summary>
/// Solar Flare (Krillin) — a flash at Krillin: every monster in range with a clear line to
/// it is held for a while, server-side. Players are unaffected; clients only see the flash.
///</summary>
public class KrillinFlareSpell : FriezaKitSpell
{
    private const int FlareCode = Fx.KrillinFlareCode;

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!Mirror.NetworkServer.active || casterPawn == null) return;
        try
        {
            // The flash sits 1.6 m above his feet. The line-of-sight test runs from there, while
            // the search centres on his feet.
            Vector3 center = casterPawn.transform.position + Vector3.up * 1.6f;
            float radius = Mathf.Clamp(Cfg.KrillinFlareRadius.Value, 1f, 40f);
            float seconds = Mathf.Clamp(Cfg.KrillinFlareSeconds.Value, 0.5f, 30f);
            int caught = 0;
            foreach (NpcBehaviour n in Combat.FindEnemies(casterPawn.transform.position, radius))
            {
                if (n == null || n.IsKilled || Combat.IsPlayerControlled(n)) continue;
                if (Combat.BlockedByWall(center, n.CenterPosition, casterPawn.transform, n.transform)) continue;
                // Counts only the holds that NpcHold accepted.
                if (NpcHold.Add(n, "KrillinSolarFlare", seconds)) caught++;
            }
            Send(FlareCode, center,
                new Quaternion(radius, seconds, casterPawn.netId, 0f));
            Plugin.Log.LogInfo($"Solar Flare blinded {caught} monster(s).");
        }
        catch (Exception ex) { Plugin.Log.LogError($"Solar Flare failed: {ex}"); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == FlareCode)
        {
            Fx.KrillinFlare(CasterFrom(rotation.z), position, rotation.x, rotation.y);
            Fx.PlaySound(spellData != null ? spellData.startEvent : default(FMODUnity.EventReference), position);
        }
        else
        {
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
}
