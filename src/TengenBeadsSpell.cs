/*
 * Throws 1–12 bombs in a flat fan in front of the caster, each landing on the floor. Every bead
 * sends its own effect message from the tip to its landing spot. A runner object is then handed
 * all the landing spots.
 */
using UnityEngine;
using YAPYAP;
namespace JujutsuWand; public class TengenBeadsSpell:DemonSlayerSpell{
protected override string Label=>"Bomb Beads";
protected override void Cast(){PokeAim.Get(casterPawn,out _,out var raw);var fwd=DemonSlayerKit.Flat(raw);int n=Mathf.Clamp(Cfg.TengenBeadsCount.Value,1,12);float reach=Mathf.Clamp(Cfg.TengenBeadsRange.Value,2,30);
 // Yaw spreads evenly from −25° to 25°; 5 beads give −25, −12.5, 0, 12.5 and 25, and a single bead
 // goes straight. Distance is 85–105% of reach, stopped 0.3 before any obstacle, with a minimum of
 // 1.
 var origin=casterPawn.transform.position+Vector3.up*1.2f;var apex=Tip(origin);var spots=new System.Collections.Generic.List<Vector3>();for(int i=0;i<n;i++){float yaw=n==1?0:Mathf.Lerp(-25,25,i/(float)(n-1));var dir=Quaternion.Euler(0,yaw,0)*fwd;float at=Mathf.Max(1,Combat.FreeDistance(origin,dir,reach*Random.Range(.85f,1.05f),.15f,casterPawn.transform)-.3f);var spot=Combat.FloorBelow(origin+dir*at,casterPawn.transform,6);spots.Add(spot);Send(Fx.TengenBeadCode,spot,new Quaternion(apex.x,apex.y,apex.z,0));}
 new GameObject("MOD_TengenBeads").AddComponent<TengenBeadsRunner>().Init(NetworkcasterIdentity,spots);}
/// <summary>
/// The blast radius is read from the local config on the side that shows the effect, not from the
/// payload.
/// </summary>
protected override bool Show(int code,Vector3 position,Quaternion data){if(code!=Fx.TengenBeadCode)return false;new GameObject("MOD_TengenBeadFx").AddComponent<TengenBeadFx>().Init(new Vector3(data.x,data.y,data.z),position,Mathf.Clamp(Cfg.TengenBeadsRadius.Value,.3f,6),Impact);Fx.PlaySound(CastSound,position);return true;}}
