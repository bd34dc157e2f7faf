/*
 * Three instant grenade-style spells. Each resolves its aim, damage and holds on the server, then
 * calls RpcPlayEffect with values packed into the quaternion so clients can draw beams, blasts,
 * bomblets and flashes. AP Shot casts for a target and damages everything in a radius around the
 * impact. Cluster Blast scatters several bomblets in a cone and delays each one's damage and
 * visual by a growing stagger. Stun Grenade holds nearby monsters and, when friendly fire is on,
 * flashes the screens of other players who can see the blast.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
    public class BakugoApShotSpell : YAPYAP.Spell
    {
        public override bool IsInstantCast => true;
        protected override void Awake() { if (spellData == null) spellData = SpellDataStore.Get(this); base.Awake(); }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate(); if (!NetworkServer.active || casterPawn==null) return;
            try {
                Vector3 o,d; PokeAim.Get(casterPawn,out o,out d);
                // Range is clamped to 3..80 and the blast radius to 0.3..6.
                float range=Mathf.Clamp(Cfg.BakugoApRange.Value,3,80), rad=Mathf.Clamp(Cfg.BakugoApRadius.Value,.3f,6);
                var cid=NetworkcasterIdentity;
                var tr=Combat.CastForTarget(cid,netIdentity,o,d,range,.3f);
                // An NPC hit uses its centre. Otherwise the point is pulled back 0.15 along the
                // aim so the blast sits in front of the surface.
                Vector3 p=tr.Npc!=null?tr.Npc.CenterPosition:tr.Point-d*.15f;
                // Each target is pushed away from the blast centre with an upward tilt of 0.3. A
                // target within 0.1 of the centre is pushed along the aim instead, because its
                // offset has no usable direction.
                foreach(var t in LawKit.Around(cid,p,rad)){ var away=t.Point-p; if(away.sqrMagnitude<.01f) away=d; LawKit.Strike(t,cid,(away.normalized+Vector3.up*.3f).normalized,Mathf.Max(0,Cfg.BakugoApEnemyDamage.Value),Mathf.Max(0,Cfg.BakugoApPlayerDamage.Value),Mathf.Max(0,Cfg.BakugoApPropDamage.Value),Mathf.Clamp(Cfg.BakugoApForce.Value,0,80)); }
                // The beam starts at the wand tip when PokeAim.WandTip finds one, and at the aim
                // origin otherwise.
                Vector3 end, tip=PokeAim.WandTip(this,out end)?end:o;
                // x, y and z carry the beam start and w carries the blast radius.
                RpcPlayEffect((SpellEffectType)Fx.BakugoApCode,p,new Quaternion(tip.x,tip.y,tip.z,rad));
            } catch(Exception e){ Plugin.Log.LogError("AP Shot failed: "+e); }
        }
        /// <summary>
        /// On clients this draws a beam from the start point to the impact, a blast of the packed
        /// radius, and plays the impact sound.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType,Vector3 position,Quaternion rotation){ if((int)effectType==Fx.BakugoApCode){ Fx.BakugoBeam(PokeAim.StartPoint(this,new Vector3(rotation.x,rotation.y,rotation.z)),position); Fx.BakugoBlast(position,rotation.w,false); Fx.PlaySound(spellData!=null?spellData.impactEvent:default(FMODUnity.EventReference),position); }else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType,position,rotation); }
    }

    public class BakugoClusterSpell : YAPYAP.Spell
    {
        public override bool IsInstantCast => true;
        protected override void Awake() { if (spellData == null) spellData = SpellDataStore.Get(this); base.Awake(); }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate(); if (!NetworkServer.active || casterPawn==null) return;
            try {
                Vector3 origin,dir; PokeAim.Get(casterPawn,out origin,out dir);
                // Spread is halved into a half-angle, so 60 gives a random yaw of ±30 degrees.
                int count=Mathf.Clamp(Cfg.BakugoClusterCount.Value,1,20); float spread=Mathf.Clamp(Cfg.BakugoClusterSpread.Value,0,120)*.5f;
                // far is clamped to at least near, so Random.Range(near, far) always gets an
                // ordered range.
                float near=Mathf.Clamp(Cfg.BakugoClusterMinRange.Value,.5f,30),far=Mathf.Clamp(Cfg.BakugoClusterMaxRange.Value,near,40),rad=Mathf.Clamp(Cfg.BakugoClusterRadius.Value,.3f,5);
                int npcD=Mathf.Max(0,Cfg.BakugoClusterEnemyDamage.Value),plD=Mathf.Max(0,Cfg.BakugoClusterPlayerDamage.Value),prD=Mathf.Max(0,Cfg.BakugoClusterPropDamage.Value); float force=Mathf.Clamp(Cfg.BakugoClusterForce.Value,0,60);
                var caster=NetworkcasterIdentity; var owner=casterPawn.transform; Vector3 origin2,tip=PokeAim.WandTip(this,out origin2)?origin2:origin;
                for(int i=0;i<count;i++)
                {
                    // Each bomblet scatters within the shared cone around the aim.
                    Vector3 target=Quaternion.AngleAxis(UnityEngine.Random.Range(-spread,spread),Vector3.up)*dir;
                    // Adds a random tilt of -8..4 degrees around the horizontal axis at right
                    // angles to the bomblet's heading.
                    target=Quaternion.AngleAxis(UnityEngine.Random.Range(-8f,4f),Vector3.Cross(target,Vector3.up))*target;
                    // Each bomblet goes a random distance between near and far along its heading,
                    // and the result passes through LawKit.ClearTo from the aim origin.
                    Vector3 to=LawKit.ClearTo(origin,origin+target.normalized*UnityEngine.Random.Range(near,far),.2f,.3f,owner);
                    // Grounded impact: a bomblet that lands in a cliff or a gap still has to read as a floor impact.
                    to=Combat.FloorBelow(to,owner,3)+Vector3.up*.4f;
                    // The stagger grows 0.07 s per bomblet: the first lands at 0.15 s and the
                    // fourth at 0.36 s.
                    float delay=.15f+i*.07f;
                    // to is declared inside the loop, so each deferred lambda captures its own
                    // landing point. Damage lands after the stagger, not at cast time.
                    LawKitLater.Run(delay,()=>{ foreach(var t in LawKit.Around(caster,to,rad)){ Vector3 a=t.Point-to; if(a.sqrMagnitude<.01f)a=Vector3.up; LawKit.Strike(t,caster,(a.normalized+Vector3.up*.4f).normalized,npcD,plD,prD,force); } });
                    // w packs two values: rad plus 1000 times the delay in hundredths. With rad
                    // 2.5 and delay 0.36 this gives 36002.5. It decodes cleanly because rad never
                    // reaches 1000.
                    RpcPlayEffect((SpellEffectType)Fx.BakugoClusterCode,to,new Quaternion(tip.x,tip.y,tip.z,rad+1000*Mathf.Round(delay*100)));
                }
            } catch(Exception e){ Plugin.Log.LogError("Cluster Blast failed: "+e); }
        }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType,Vector3 position,Quaternion rotation)
        {
            if ((int)effectType==Fx.BakugoClusterCode)
            {
                // Reverses the packing: floor(36002.5 / 1000) = 36, so the delay is 0.36 and the
                // remainder 2.5 is the value passed as flight.
                float burst=Mathf.Floor(rotation.w/1000f), flight=rotation.w-burst*1000f, delay=burst/100f;
                Fx.BakugoBomblet(PokeAim.StartPoint(this,new Vector3(rotation.x,rotation.y,rotation.z)),position,delay,flight,spellData!=null?spellData.impactEvent:default(FMODUnity.EventReference));
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType,position,rotation);
        }
    }

    public class BakugoStunGrenadeSpell : YAPYAP.Spell
    {
        public override bool IsInstantCast => true;
        protected override void Awake() { if (spellData == null) spellData = SpellDataStore.Get(this); base.Awake(); }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate(); if (!NetworkServer.active || casterPawn==null) return;
            try{
                Vector3 o,d;PokeAim.Get(casterPawn,out o,out d); var owner=casterPawn.transform;
                // The grenade lands up to 0.5..15 units along the aim, passed through
                // LawKit.ClearTo.
                Vector3 p=LawKit.ClearTo(o,o+d*Mathf.Clamp(Cfg.BakugoStunThrow.Value,.5f,15),.2f,.4f,owner);
                float r=Mathf.Clamp(Cfg.BakugoStunRadius.Value,1,30),sec=Mathf.Clamp(Cfg.BakugoStunSeconds.Value,.2f,20);
                int count=0;
                // Protected NPCs are skipped. The daze effect and the count only apply when
                // NpcHold.Add returns true under the key "BakugoStun".
                foreach(var m in LawKit.Monsters(p,r,owner)){if(Combat.IsProtectedNpc(m))continue;if(NpcHold.Add(m,"BakugoStun",sec)){RpcPlayEffect((SpellEffectType)Fx.BakugoDazeCode,m.transform.position,new Quaternion((float)m.netId,sec,0,0));count++;}}
                // With friendly fire off the flash time is 0, which clients treat as no flash.
                float fr=Cfg.FriendlyFire.Value?Mathf.Clamp(Cfg.BakugoStunPlayerFlashSeconds.Value,0,5):0;
                // x is the radius, y is the flash seconds and z is the caster's netId.
                RpcPlayEffect((SpellEffectType)Fx.BakugoStunCode,p,new Quaternion(r,fr,(float)NetworkcasterIdentity.netId,0));
                // The logged count covers only the monsters NpcHold accepted.
                Plugin.Log.LogInfo("Stun Grenade dazed "+count+" monster(s).");
            }catch(Exception e){Plugin.Log.LogError("Stun Grenade failed: "+e);}
        }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType,Vector3 position,Quaternion rotation)
        {
            // Each client plays the flash. Then only its local player, if within the radius, not
            // the caster (netId compared after rounding) and not behind a wall between the blast
            // and head height 1.5, gets the screen flash.
            if((int)effectType==Fx.BakugoStunCode){Fx.BakugoFlash(position,rotation.x);float fr=rotation.y;if(fr>.01f)foreach(var pl in LawKit.PlayersNear(position,rotation.x)){if(pl.isLocalPlayer&&(int)pl.netId!=Mathf.RoundToInt(rotation.z)&&!Combat.BlockedByWall(position,pl.transform.position+Vector3.up*1.5f,null,pl.transform))BakugoScreenFlash.Show(fr);}Fx.PlaySound(spellData!=null?spellData.impactEvent:default(FMODUnity.EventReference),position);}
            else if((int)effectType==Fx.BakugoDazeCode)Fx.BakugoDaze((uint)Mathf.RoundToInt(rotation.x),position,rotation.y);
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType,position,rotation);
        }
    }
}
