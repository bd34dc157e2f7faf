/*
 * A blast jump: the server turns the aim into a launch velocity tilted upward, strikes everything
 * within a radius of the caster outward, gives the caster three seconds of invulnerability, and
 * sends one effect RPC. Each client then plays the blast and trail, and only the client where the
 * caster's pawn isLocalPlayer applies the launch itself.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Text; using BepInEx; using HarmonyLib; using UnityEngine; using Mirror; using YAPYAP;
namespace JujutsuWand {
public class BakugoBlastJumpSpell : Spell {
    private const SpellEffectType BlastJumpEffect=(SpellEffectType)Fx.BakugoJumpCode;
    public override bool IsInstantCast { get { return true; } }
    protected override void Awake() { if (spellData == null) spellData = SpellDataStore.Get(this); base.Awake(); }
    public override void OnSpellActivate() {
        base.OnSpellActivate(); if (!NetworkServer.active || casterPawn == null) return;
        try {
            Vector3 view; Vector3 dir; PokeAim.Get(casterPawn, out view, out dir);
            float lift=Mathf.Clamp01(Cfg.BakugoJumpLift.Value);
            // Lift sets how much of the aim and how much of straight up go into the direction
            // before it is renormalised. With lift 0.5 and a level aim of (1,0,0), the sum is
            // (0.5,0.5,0), which gives (0.707,0.707,0). Lift 0 keeps the aim and lift 1 goes
            // straight up.
            Vector3 shove=(dir.normalized*(1f-lift)+Vector3.up*lift).normalized;
            Vector3 velocity=shove*Mathf.Clamp(Cfg.BakugoJumpSpeed.Value, 2f,40f);
            Vector3 center=casterPawn.transform.position+Vector3.up*0.4f;
            float r=Mathf.Clamp(Cfg.BakugoJumpRadius.Value,0.3f,8f);
            NetworkIdentity caster=NetworkcasterIdentity;
            foreach(Combat.Victim v in LawKit.Around(caster, center, r)){
                // A victim at the blast centre has no outward direction, so it is pushed opposite
                // the aim instead; every push then gets a 0.3 upward tilt. Player damage is passed
                // as 0.
                Vector3 away=(v.Point-center); if(away.sqrMagnitude<0.01f) away=-dir; NetworkIdentity id=caster;
                LawKit.Strike(v, id, (away.normalized+Vector3.up*0.3f).normalized, Mathf.Max(0,Cfg.BakugoJumpEnemyDamage.Value), 0, Mathf.Max(0,Cfg.BakugoJumpPropDamage.Value), 10f);
            }
            if (casterPawn.Hurtbox!=null) casterPawn.Hurtbox.InvulnerableTime=Mathf.Max(casterPawn.Hurtbox.InvulnerableTime, Time.time+3f);
            // The Quaternion carries no rotation here: x, y and z hold the launch velocity and w
            // holds the caster's netId, which the handler below unpacks.
            RpcPlayEffect(BlastJumpEffect, center, new Quaternion(velocity.x,velocity.y,velocity.z, casterPawn.netId));
        } catch(Exception ex){ Plugin.Log.LogError("Blast Jump failed: "+ex); }
    }
    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation){
        if(effectType==BlastJumpEffect){
            // Who.Named gets the packed netId and the caster's Pawn; a null result skips both the
            // launch and the trail.
            Pawn target=Who.Named(rotation.w, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
            Vector3 velocity=new Vector3(rotation.x,rotation.y,rotation.z);
            if(target!=null && target.isLocalPlayer) LawKitMover.Launch(target, velocity, 3f);
            Fx.BakugoBlast(position, 1.6f, true);
            if(target!=null) Fx.BakugoTrail(target.transform, 0.9f);
            Fx.PlaySound(spellData==null ? default(FMODUnity.EventReference) : spellData.impactEvent, position);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
}
