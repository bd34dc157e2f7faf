/*
 * TengenBlast hits everything in a sphere, pushing each target outward from the centre with a
 * small upward lift. Roaring measures a clear line ahead, then a runner sets off blasts along it,
 * one every 0.15 s, evenly spaced out to the full range.
 */
using UnityEngine;
using YAPYAP;
namespace JujutsuWand; internal static class TengenBlast{public static void At(Mirror.NetworkIdentity caster,Vector3 at,float radius,int npc,int player,int prop){foreach(var v in Combat.GatherSphere(caster,at,radius,Combat.BreakValuables))Combat.Strike(v,caster,(v.Point-at+Vector3.up*.4f).normalized,npc,player,prop,8);}}
public class TengenRoaringSpell:DemonSlayerSpell{
protected override string Label=>"Roaring";
/// <summary>
/// Range is the free distance ahead minus 0.3, at least 1.5, within a maximum clamped to 2–40. The
/// line starts 1 unit above the caster.
/// </summary>
protected override void Cast(){PokeAim.Get(casterPawn,out _,out var raw);var fwd=DemonSlayerKit.Flat(raw);float max=Mathf.Clamp(Cfg.TengenRoaringRange.Value,2,40);float range=Mathf.Max(1.5f,Combat.FreeDistance(casterPawn.transform.position+Vector3.up,fwd,max,.4f,casterPawn.transform)-.3f);int n=Mathf.Clamp(Cfg.TengenRoaringSlashes.Value,1,10);new GameObject("MOD_TengenRoaring").AddComponent<TengenRoaringRunner>().Init(this,casterPawn.transform.position+Vector3.up,fwd,range,n);}
/// <summary>
/// Called by the runner once per step. The payload carries fwd.x, fwd.z and the radius.
/// </summary>
internal void Blast(Vector3 at,Vector3 fwd){float radius=Mathf.Clamp(Cfg.TengenRoaringRadius.Value,.5f,8);TengenBlast.At(NetworkcasterIdentity,at,radius,Mathf.Max(0,Cfg.TengenRoaringEnemyDamage.Value),Mathf.Max(0,Cfg.TengenRoaringPlayerDamage.Value),Mathf.Max(0,Cfg.TengenRoaringPropDamage.Value));Send(Fx.TengenRoaringCode,at,new Quaternion(fwd.x,fwd.z,radius,0));}
protected override bool Show(int code,Vector3 position,Quaternion data){if(code!=Fx.TengenRoaringCode)return false;TengenFx.CrossBlast(position,new Vector3(data.x,0,data.y),data.z,Impact);return true;}}
internal class TengenRoaringRunner:MonoBehaviour{TengenRoaringSpell spell;Vector3 start,fwd;float range,next;int count,done;
public void Init(TengenRoaringSpell spell,Vector3 start,Vector3 fwd,float range,int count){this.spell=spell;this.start=start;this.fwd=fwd;this.range=range;this.count=count;RoundEvents.Started+=Stop;RoundEvents.Ended+=Stop;}
void Stop(){if(this!=null)Destroy(gameObject);}
/// <summary>
/// next starts at 0, so the first blast fires on the first Update. Position is
/// range*(done+1)/count: range 6 with count 3 gives 2, 4 and 6, so the last blast lands at the full
/// range.
/// </summary>
void Update(){if(!Mirror.NetworkServer.active||spell==null||done>=count){Destroy(gameObject);return;}if(Time.time<next)return;next=Time.time+.15f;float at=range*(done+1)/count;
 // done still increases when Blast throws, so a failing slash is not retried without end.
 try{spell.Blast(start+fwd*at,fwd);}catch(System.Exception e){Plugin.Log.LogWarning("Roaring: a slash failed ("+e.Message+").");}done++;}
/// <summary>
/// Unhooks the round events however the runner ends.
/// </summary>
void OnDestroy(){RoundEvents.Started-=Stop;RoundEvents.Ended-=Stop;}}
