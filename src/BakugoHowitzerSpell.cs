/*
 * A delayed area strike: the server picks a landing point ahead of the caster along the level aim
 * and times a flight there from distance and speed. It schedules the area damage for when that
 * flight ends. One RPC packs travel time, radius, caster netId and speed, so every client plays
 * the arc and impact, while only the caster's local client moves its own pawn toward the impact
 * point. The caster stays invulnerable from the cast until two seconds after the planned landing.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Text; using BepInEx; using BepInEx.Logging; using HarmonyLib; using UnityEngine; using Mirror; using YAPYAP;
namespace JujutsuWand {
public class BakugoHowitzerSpell : Spell {
    private const SpellEffectType HowitzerEffect=(SpellEffectType)Fx.BakugoHowitzerCode;
    public override bool IsInstantCast { get { return true; } }
    protected override void Awake() { if (spellData == null) spellData = SpellDataStore.Get(this); base.Awake(); }
    public override void OnSpellActivate() {
        base.OnSpellActivate(); if (!NetworkServer.active || casterPawn == null) return;
        try {
            Vector3 view; Vector3 dir; PokeAim.Get(casterPawn, out view, out dir);
            Transform tr = casterPawn.transform;
            float dist = Mathf.Clamp(Cfg.BakugoHowitzerDistance.Value, 2f, 40f);
            float speed = Mathf.Clamp(Cfg.BakugoHowitzerSpeed.Value, 4f, 40f);
            // The aim is flattened onto the ground plane; looking straight up or down leaves
            // almost nothing, so the pawn's own forward is used instead.
            Vector3 flat = DomainHelpers.Flat(dir); if (flat.sqrMagnitude<0.0001f) flat=tr.forward; flat.Normalize();
            Vector3 eye = tr.position + Vector3.up*1.2f;
            // The fall-out bursts overhead: never start inside the roof.
            float head=Combat.HeadroomAbove(eye, tr, 4f);
            // The start height is headroom minus 0.8, kept within 0 to 2.5. With 4 m free it rises
            // 2.5 m, with 1 m free only 0.2 m, and with under 0.8 m it stays at eye level.
            Vector3 from=eye + Vector3.up*Mathf.Clamp(head-0.8f, 0f, 2.5f);
            Vector3 wall=LawKit.ClearTo(from, from+flat*dist, 0.4f, 0.6f, tr);
            // The landing spot is the clear end point dropped to the floor, first through
            // Decoys.OnFloor and, if that fails, through Combat.FloorBelow, both searching 6 m
            // down.
            Vector3 land; if(!Decoys.OnFloor(wall, 6f, out land)) land=Combat.FloorBelow(wall, tr, 6f);
            Vector3 impact=land + Vector3.up*1.2f;
            // Flight time is distance over speed, held to 0.2–3 s: 20 m at speed 10 gives 2 s, and
            // 100 m at speed 10 is capped at 3 s.
            float travel=Mathf.Clamp(Vector3.Distance(tr.position+Vector3.up, impact)/speed, 0.2f, 3f);
            float radius=Mathf.Clamp(Cfg.BakugoHowitzerRadius.Value,1f,15f);
            NetworkIdentity caster=NetworkcasterIdentity;
            int npcD=Mathf.Max(0,Cfg.BakugoHowitzerEnemyDamage.Value), plD=Mathf.Max(0,Cfg.BakugoHowitzerPlayerDamage.Value), prD=Mathf.Max(0,Cfg.BakugoHowitzerPropDamage.Value);
            float force=Mathf.Clamp(Cfg.BakugoHowitzerForce.Value,0f,120f);
            if (casterPawn.Hurtbox!=null) casterPawn.Hurtbox.InvulnerableTime=Mathf.Max(casterPawn.Hurtbox.InvulnerableTime, Time.time+travel+2f);
            // Damage waits until the flight should have ended, plus 0.1 s. The delegate uses only
            // values captured here, not config or casterPawn, so later changes to either do not
            // alter the strike.
            LawKitLater.Run(travel+0.1f, delegate {
                Vector3 center=land+Vector3.up*0.6f;
                foreach(Combat.Victim v in LawKit.Around(caster, center, radius)){
                    // The push is horizontal and away from the centre, using the flat aim for a
                    // victim right at the centre, then tilted up by 0.5.
                    Vector3 away=v.Point-center; away.y=0f; if(away.sqrMagnitude<0.01f) away=flat;
                    LawKit.Strike(v, caster, (away.normalized+Vector3.up*0.5f).normalized, npcD, plD, prD, force);
                }
            });
            RpcPlayEffect(HowitzerEffect, impact, new Quaternion(travel, radius, casterPawn.netId, speed));
        } catch(Exception ex){ Plugin.Log.LogError("Howitzer Impact failed: "+ex); }
    }
    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation){
        if(effectType==HowitzerEffect){
            Pawn target=Who.Named(rotation.z, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
            float travel=rotation.x, radius=rotation.y, speed=rotation.w;
            // The mover is given travel+0.5 s, a little longer than the flight itself.
            if(target!=null && target.isLocalPlayer) LawKitMover.Begin(target, position, speed, travel+0.5f);
            Transform tr= target!=null ? target.transform : null;
            // Subtracting 1.2 recovers the floor point the server raised to make the impact
            // position.
            Vector3 land=position - Vector3.up*1.2f;
            Fx.BakugoHowitzer(tr, land, travel, radius, spellData==null ? default(FMODUnity.EventReference) : spellData.impactEvent);
            Fx.PlaySound(spellData==null ? default(FMODUnity.EventReference) : spellData.castEvent, position);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
}
