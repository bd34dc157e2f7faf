/*
 * Sets off explosions around the caster for a limited time. Cast starts a server-side runner and
 * sends a spin visual. Every 0.15 s the runner picks a spot and calls Blast, which damages the
 * area and sends a pop effect.
 */
using UnityEngine;
using YAPYAP;
namespace JujutsuWand; public class TengenStringSpell:DemonSlayerSpell{
protected override string Label=>"String Performance";
/// <summary>
/// Duration is clamped to 0.3–15 s. The payload carries the caster netId and the duration for the
/// spin visual.
/// </summary>
protected override void Cast(){float seconds=Mathf.Clamp(Cfg.TengenStringSeconds.Value,.3f,15);new GameObject("MOD_TengenString").AddComponent<TengenStringRunner>().Init(this,casterPawn,seconds);Send(Fx.TengenStringCode,casterPawn.transform.position,new Quaternion(casterPawn.netId,seconds,0,0));}
internal void Blast(Vector3 at){float radius=Mathf.Clamp(Cfg.TengenStringRadius.Value,.3f,6);TengenBlast.At(NetworkcasterIdentity,at,radius,Mathf.Max(0,Cfg.TengenStringEnemyDamage.Value),Mathf.Max(0,Cfg.TengenStringPlayerDamage.Value),Mathf.Max(0,Cfg.TengenStringPropDamage.Value));Send(Fx.TengenBlastCode,at,new Quaternion(radius,0,0,0));}
/// <summary>
/// Handles two codes: the blast pop, which needs only the radius, and the string start, which
/// builds the spin visual only if the caster resolves.
/// </summary>
protected override bool Show(int code,Vector3 position,Quaternion data){if(code==Fx.TengenBlastCode){TengenFx.Pop(position,data.x,Impact);return true;}if(code!=Fx.TengenStringCode)return false;var caster=CasterNamed(data.x);if(caster!=null)new GameObject("MOD_TengenStringFx").AddComponent<TengenSpinFx>().Init(caster,data.y);Fx.PlaySound(CastSound,position);return true;}}
internal class TengenStringRunner:MonoBehaviour{TengenStringSpell spell;Pawn pawn;float until,next;int n;
public void Init(TengenStringSpell spell,Pawn pawn,float seconds){this.spell=spell;this.pawn=pawn;until=Time.time+seconds;RoundEvents.Started+=Stop;RoundEvents.Ended+=Stop;}
void Stop(){if(this!=null)Destroy(gameObject);}
/// <summary>
/// Stops when the server is inactive, the spell or pawn is gone, the pawn is dead, or time runs
/// out. Reach is clamped to 1–20.
/// </summary>
void Update(){if(!Mirror.NetworkServer.active||spell==null||pawn==null||pawn.IsDead||Time.time>=until){Destroy(gameObject);return;}if(Time.time<next)return;next=Time.time+.15f;float near=Mathf.Clamp(Cfg.TengenStringReach.Value,1,20);var at=pawn.transform.position+Vector3.up;Vector3 spot;var monsters=DemonSlayerShared.MonstersInSight(at,near,pawn.transform);
 // Two of every three ticks target a visible monster, cycling by n, with 0.5 of random jitter.
 // Every third tick, or any tick with no monsters, uses a random spot instead. The random spot
 // lies 1.5 to reach away, pulled 0.2 short of walls, at least 0.8 out.
 if(monsters.Count>0&&n%3!=2)spot=monsters[n%monsters.Count].CenterPosition+Random.insideUnitSphere*.5f;
 else{var horiz=Random.insideUnitCircle.normalized*Random.Range(1.5f,near);var dirW=new Vector3(horiz.x,0,horiz.y);float len=Combat.FreeDistance(at,dirW.normalized,dirW.magnitude,.2f,pawn.transform);spot=at+dirW.normalized*Mathf.Max(.8f,len-.2f)+Vector3.up*Random.Range(-.6f,.4f);}n++;
 // n has already advanced, so a failed explosion still moves the cycle on, and the runner keeps
 // ticking.
 try{spell.Blast(spot);}catch(System.Exception e){Plugin.Log.LogWarning("String Performance: an explosion failed ("+e.Message+").");}}
/// <summary>
/// Unhooks the round events however the runner ends.
/// </summary>
void OnDestroy(){RoundEvents.Started-=Stop;RoundEvents.Ended-=Stop;}}
