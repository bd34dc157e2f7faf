/*
 * Server-side companion for a thrust: for a set time it keeps the caster invulnerable and each
 * frame strikes targets in a 1.5-radius sphere just ahead of the caster along a fixed direction.
 * Each target is struck at most once per runner. The runner destroys itself when time runs out,
 * the caster dies or the server stops, and on any round start or end.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
    internal class AstaThrustRunner : MonoBehaviour
    {
        Pawn caster; NetworkIdentity casterId; Vector3 dir; float until;
        /// <summary>
        /// Records every target already struck, so that one thrust deals damage only once per
        /// target.
        /// </summary>
        readonly HashSet<UnityEngine.Object> hit = new HashSet<UnityEngine.Object>();
        public void Init(Pawn caster, NetworkIdentity casterId, Vector3 dir, float time)
        {
            this.caster=caster;this.casterId=casterId;this.dir=dir;until=Time.time+time;
            // InvulnerableTime is an absolute time, which is raised to at least the thrust's end
            // and never lowered.
            if(caster.Hurtbox!=null) caster.Hurtbox.InvulnerableTime=Mathf.Max(caster.Hurtbox.InvulnerableTime,Time.time+time);
            RoundEvents.Started+=Stop; RoundEvents.Ended+=Stop;
        }
        void Stop(){if(this!=null) Destroy(gameObject);}

        void Update()
        {
            if(!NetworkServer.active || caster==null || caster.IsDead || Time.time>=until){Destroy(gameObject);return;}
            // While Black Asta form is active this multiplier scales enemy and prop damage. Player
            // damage is not scaled: 30 enemy damage with a 1.5 bonus becomes 45.
            float mult=AstaFormRunner.Bonus(caster);
            // The strike point is 0.9 up and 0.6 forward along dir from the caster's feet.
            Vector3 point=caster.transform.position+Vector3.up*.9f+dir*.6f;
            foreach(var victim in Combat.GatherSphere(casterId,point,1.5f,false))
            {
                if(victim.Key==null || !hit.Add(victim.Key)) continue;
                if(victim.Npc!=null) victim.Npc.CollisionHitThisFrame=false;
                // Knockback follows the thrust direction tilted slightly upward, with a force of
                // 12.
                Combat.Strike(victim,casterId,dir+Vector3.up*.2f,Mathf.RoundToInt(Mathf.Max(0,Cfg.AstaThrustEnemyDamage.Value)*mult),
                    Mathf.Max(0,Cfg.AstaThrustPlayerDamage.Value),Mathf.RoundToInt(Mathf.Max(0,Cfg.AstaThrustPropDamage.Value)*mult),12f);
            }
        }

        void OnDestroy(){RoundEvents.Started-=Stop;RoundEvents.Ended-=Stop;}
    }
}
