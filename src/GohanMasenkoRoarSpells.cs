using Mirror;
using UnityEngine;
using YAPYAP;
using YAPYAP.Spells;

namespace JujutsuWand
{
    // Gohan's techniques.
    //
    //   MASENKO     - a ball built up, then a blast at the aim point.
    //   HIDDEN ROAR - a shockwave that knocks back and stuns the monsters around the caster.
    //
    // Each damages server-side and sends its effect out to every client.

    // GOHAN - MASENKO: after a windup, a blast goes off at the aim point. Tweaks: windup seconds, range,
    //   blast radius, enemy damage, player damage, prop damage, knock-back force. Crashes are caught.
    public class GohanMasenkoSpell : FriezaKitSpell
    {
        /// <summary>
        /// Matched by value in the RPC handler, with Roar as 22102.
        /// </summary>
        const int MasenkoEffect = Fx.GohanMasenkoCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                NetworkIdentity caster = NetworkcasterIdentity;
                float reach = Mathf.Clamp(Cfg.GohanMasenkoRange.Value, 3f, 100f);
                Combat.TargetHit target = Combat.CastForTarget(caster, netIdentity, origin, dir, reach, 0.4f);
                // When nothing is found, the point steps 0.3 back toward the caster.
                Vector3 point = target.Found ? target.Point : target.Point - dir * 0.3f;

                float windup = Mathf.Clamp(Cfg.GohanMasenkoWindup.Value, 0f, 3f);
                float radius = Mathf.Clamp(Cfg.GohanMasenkoRadius.Value, 0.5f, 12f);
                int npcDamage = Mathf.Max(0, Cfg.GohanMasenkoEnemyDamage.Value);
                int playerDamage = Mathf.Max(0, Cfg.GohanMasenkoPlayerDamage.Value);
                int propDamage = Mathf.Max(0, Cfg.GohanMasenkoPropDamage.Value);
                float force = Mathf.Max(0f, Cfg.GohanMasenkoForce.Value);

                // The point and every damage value are fixed at cast time. The blast lands where
                // the aim was, even if the monster has moved during the windup.
                FriezaKit.Later(windup, () => FriezaKit.Blast(caster, point, radius, npcDamage, playerDamage, propDamage, force, 0.4f, true));
                // This is sent at cast time, not after the windup, and the payload order is x =
                // windup, y = radius, z = caster netId.
                Send(MasenkoEffect, point, new Quaternion(windup, radius, casterPawn.netId, 0f));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Masenko failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == MasenkoEffect) { Fx.GohanMasenko(CasterFrom(rotation.z), position, rotation.x, rotation.y); PlayImpact(position); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // GOHAN - HIDDEN ROAR: knocks every monster around the caster back and, if set, holds it for a moment
    //   after; objects around the caster are smashed too. Tweaks cover the roar radius, damage, force and
    //   stun. Crashes are caught.
    public class GohanRoarSpell : FriezaKitSpell
    {
        const int RoarEffect = Fx.GohanRoarCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                NetworkIdentity caster = NetworkcasterIdentity;
                Vector3 from = casterPawn.transform.position;
                float radius = Mathf.Clamp(Cfg.GohanRoarRadius.Value, 1f, 30f);
                int npcDamage = Mathf.Max(0, Cfg.GohanRoarEnemyDamage.Value);
                float force = Mathf.Max(0f, Cfg.GohanRoarForce.Value);
                float stun = Mathf.Clamp(Cfg.GohanRoarStunSeconds.Value, 0f, 10f);

                // every monster in the roar is hit first...
                System.Collections.Generic.List<NpcBehaviour> struck = new System.Collections.Generic.List<NpcBehaviour>();
                foreach (NpcBehaviour npc in Combat.FindEnemies(from, radius))
                {
                    // Player-controlled monsters are left out of the roar.
                    if (npc == null || npc.IsKilled || Combat.IsPlayerControlled(npc)) continue;
                    // A wall between the caster's chest and the monster shields it.
                    if (Combat.BlockedByWall(from + Vector3.up, npc.CenterPosition, casterPawn.transform, npc.transform)) continue;
                    Vector3 away = FriezaKit.Flat(npc.transform.position - from);
                    // The push is flat and away from the caster, with a 0.35 upward lift.
                    FriezaKit.HitFresh(npc, npcDamage, away + Vector3.up * 0.35f, force, true, caster);
                    struck.Add(npc);
                    // The hold starts 0.4 s after the hit and is skipped if the monster died or is
                    // gone by then. Each closure captures its own npc, because foreach gives a
                    // fresh variable on each pass.
                    if (stun > 0f) FriezaKit.Later(0.4f, () => { if (npc != null && !npc.IsKilled) NpcHold.Add(npc, "GohanRoar", stun); });
                }
                // ...then anything around it crumbles.
                Combat.SmashObjects(caster, from + Vector3.up, radius * 0.6f, 0, force * 0.5f, false);
                // The payload is x = radius and y = caster netId, which is a different order from
                // Masenko.
                Send(RoarEffect, from, new Quaternion(radius, casterPawn.netId, 0f, 0f));
                Plugin.Log.LogInfo("Hidden Roar knocked back " + struck.Count + " monster(s).");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Hidden Roar failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == RoarEffect) { Fx.GohanRoar(CasterFrom(rotation.y), position, rotation.x); PlayImpact(position); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
