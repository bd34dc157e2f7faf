/*
 * Holds three water-style sword spells. Each Cast takes the caster's aim flattened to the
 * horizontal, applies damage along a line, an area or a timed series, then sends an effect
 * message. The matching Show rebuilds the visual from the packed Quaternion payload.
 */
using UnityEngine;
using YAPYAP;
namespace JujutsuWand; public class TanjiroWaterWheelSpell:NoelleSpell{const float Seconds=.35f;
protected override string Label=>"Water Wheel";
/// <summary>
/// The dash end comes from DashEnd, with distance clamped to 1–30. The hit line runs 1 unit above
/// the ground from the start to 1.2 past the end, with width clamped to 0.3–5. Knockback is
/// forward, tilted down by 0.4 before normalising. The payload packs the end point into xyz and the
/// caster netId into w.
/// </summary>
protected override void Cast(){PokeAim.Get(casterPawn,out _,out var rawFwd);var fwd=NoelleKit.Flat(rawFwd);var from=casterPawn.transform.position;var d=TanjiroShared.DashEnd(casterPawn,fwd,Mathf.Clamp(Cfg.TanjiroWaterWheelDistance.Value,1,30));float w=Mathf.Clamp(Cfg.TanjiroWaterWheelWidth.Value,.3f,5);var hits=TanjiroShared.Line(NetworkcasterIdentity,from+Vector3.up,d+fwd*1.2f+Vector3.up,w);int n=TanjiroShared.StrikeAll(hits,NetworkcasterIdentity,(fwd+Vector3.down*.4f).normalized,Mathf.Max(0,Cfg.TanjiroWaterWheelEnemyDamage.Value),Mathf.Max(0,Cfg.TanjiroWaterWheelPlayerDamage.Value),Mathf.Max(0,Cfg.TanjiroWaterWheelPropDamage.Value),10);Send(Fx.TanjiroWheelCode,from,new Quaternion(d.x,d.y,d.z,casterPawn.netId));Plugin.Log.LogInfo($"Water Wheel hit {n} thing(s).");}
/// <summary>
/// Moves the caster with Carry and plays the visual over the same fixed 0.35 s, so the body and the
/// effect stay together. The sound plays at the end point.
/// </summary>
protected override bool Show(int code,Vector3 position,Quaternion data){if(code!=Fx.TanjiroWheelCode)return false;Vector3 end=new Vector3(data.x,data.y,data.z);TanjiroShared.Carry(CasterNamed(data.w),end,Seconds);new GameObject("MOD_TanjiroWheel").AddComponent<TanjiroWheelFx>().Init(position,end,Seconds);Fx.PlaySound(Impact,end);return true;}}
public class TanjiroStrikingTideSpell:NoelleSpell{
protected override string Label=>"Striking Tide";
/// <summary>
/// Slash count is clamped to 1–12 and spacing to 0.05–2 s. For example, 3 slashes with a 0.2 s gap
/// fire at 0, 0.2 and 0.4 s.
/// </summary>
protected override void Cast(){int n=Mathf.Clamp(Cfg.TanjiroStrikingTideSlashes.Value,1,12);float gap=Mathf.Clamp(Cfg.TanjiroStrikingTideInterval.Value,.05f,2);var caster=casterPawn;var id=NetworkcasterIdentity;
 // Aim is read again when each slash fires, so the caster can turn between slashes. A slash is
 // skipped if the caster has died or this spell component is destroyed. Only fwd.x and fwd.z are
 // sent, because the direction is flat.
 for(int i=0;i<n;i++){int index=i;TanjiroLater.Run(i*gap,()=>{if(caster==null||caster.IsDead||this==null)return;PokeAim.Get(caster,out _,out var raw);var fwd=NoelleKit.Flat(raw);var at=caster.transform.position+Vector3.up*1.1f+fwd*Mathf.Clamp(Cfg.TanjiroStrikingTideReach.Value,.5f,8);Combat.SlashArea(id,at,fwd,1.6f,Mathf.Max(0,Cfg.TanjiroStrikingTideEnemyDamage.Value),Mathf.Max(0,Cfg.TanjiroStrikingTidePlayerDamage.Value),Mathf.Max(0,Cfg.TanjiroStrikingTidePropDamage.Value),8,Combat.BreakValuables);Send(Fx.TanjiroTideCode,at,new Quaternion(fwd.x,fwd.z,index,0));});}}
/// <summary>
/// Rebuilds the direction with y set to 0, since only its horizontal parts were packed.
/// </summary>
protected override bool Show(int code,Vector3 position,Quaternion data){if(code!=Fx.TanjiroTideCode)return false;new GameObject("MOD_TanjiroTide").AddComponent<TanjiroTideFx>().Init(position,new Vector3(data.x,0,data.y),Mathf.RoundToInt(data.z));Fx.PlaySound(Impact,position);return true;}}
public class TanjiroConstantFluxSpell:NoelleSpell{
protected override string Label=>"Constant Flux";
/// <summary>
/// The beam starts 0.8 ahead of the caster, 1 unit up. Its length is cut short by FreeDistance with
/// a 0.5 probe inside a range clamped to 2–60.
/// </summary>
protected override void Cast(){PokeAim.Get(casterPawn,out _,out var raw);var fwd=NoelleKit.Flat(raw);var from=casterPawn.transform.position+Vector3.up+fwd*.8f;float len=Combat.FreeDistance(from,fwd,Mathf.Clamp(Cfg.TanjiroConstantFluxRange.Value,2,60),.5f,casterPawn.transform);var end=from+fwd*len;float width=Mathf.Clamp(Cfg.TanjiroConstantFluxWidth.Value,.5f,8);float stunSec=Mathf.Clamp(Cfg.TanjiroConstantFluxStunSeconds.Value,0,10);float f=Mathf.Clamp(Cfg.TanjiroConstantFluxForce.Value,0,80);
 // sideways is the right-hand horizontal of fwd. Each NPC is pushed to whichever side of the line
 // it lies on, and a point exactly on the line counts as right. Non-NPC hits are ignored. Holds
 // are applied only when stunSec is above 0 and the NPC is not player-controlled.
 var sideways=Vector3.Cross(Vector3.up,fwd);int n=0;foreach(var h in TanjiroShared.Line(NetworkcasterIdentity,from,end,width)){if(h.Npc==null)continue;float side=Vector3.Dot(h.Point-from,sideways)>=0?1:-1;var d=(sideways*side+fwd*.6f+Vector3.up*.2f).normalized;Combat.HitNpc(h.Npc,Mathf.Max(0,Cfg.TanjiroConstantFluxEnemyDamage.Value),d,f,NetworkcasterIdentity);if(stunSec>0&&!Combat.IsPlayerControlled(h.Npc))NpcHold.Add(h.Npc,"TanjiroFlux",stunSec);n++;}
 Send(Fx.TanjiroFluxCode,from,new Quaternion(end.x,end.y,end.z,width));Plugin.Log.LogInfo($"Constant Flux swept {n} monster(s).");}
protected override bool Show(int code,Vector3 position,Quaternion data){if(code!=Fx.TanjiroFluxCode)return false;new GameObject("MOD_TanjiroFlux").AddComponent<TanjiroFluxFx>().Init(position,new Vector3(data.x,data.y,data.z),data.w);Fx.PlaySound(CastSound,position);return true;}}
