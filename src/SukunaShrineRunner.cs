/*
 * Runs a timed area attack on the server around a fixed centre. Begin first ends any runner
 * already active for the same caster, then creates a new runner object, schedules the first slash
 * 0.84 s ahead and the first sweep, and hooks round start/end. Each Update fires slashes at random
 * points inside the radius, at a configured rate, and every so often runs a sweep that hits every
 * enemy in range. OnDestroy unhooks the runner and reports the end to the spell, but only once.
 */
using System;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;
namespace JujutsuWand; internal class SukunaShrineRunner:MonoBehaviour{public static void Begin(SukunaShrineSpell spell,Pawn caster,NetworkIdentity casterId,Vector3 center,float radius,float duration){Running.RemoveAll(x=>x==null);foreach(var old in Running.ToArray()){if(old.casterNetId==caster.netId){old.ended=true;Running.Remove(old);Destroy(old.gameObject);}}var r=new GameObject("MOD_SukunaShrineRunner").AddComponent<SukunaShrineRunner>();r.spell=spell;r.caster=caster;r.casterNetId=caster.netId;r.casterId=casterId;r.center=center;r.radius=radius;r.endsAt=Time.time+duration;r.nextSlash=Time.time+.84f;var every=Cfg.SukunaShrineCleaveEvery.Value;r.nextSweep=every>.05f?Time.time+1.4f+every*.5f:float.PositiveInfinity;RoundEvents.Started+=r.Stop;RoundEvents.Ended+=r.Stop;Running.Add(r);}
/// <summary>
/// Subscribed to both round start and round end. The Unity null check skips a runner that is
/// already destroyed.
/// </summary>
void Stop(){if(this!=null)Destroy(gameObject);}
/// <summary>
/// Holds the live runners so Begin can find and end an older runner owned by the same caster.
/// OnDestroy removes entries from it.
/// </summary>
static readonly System.Collections.Generic.List<SukunaShrineRunner> Running=new System.Collections.Generic.List<SukunaShrineRunner>();
/// <summary>
/// ended is set when Begin replaces this runner, so OnDestroy skips SvEnd and the summary log.
/// </summary>
SukunaShrineSpell spell;Pawn caster;uint casterNetId;NetworkIdentity casterId;Vector3 center;float radius,endsAt,nextSlash,nextSweep;int slashes,hits;bool ended;
void Update(){if(!NetworkServer.active||spell==null||caster==null||caster.IsDead||Time.time>endsAt){Destroy(gameObject);return;}
 // The rate is clamped to 0.5–40 per second, so the interval runs from 2 s down to 0.025 s. For
 // example, 10 per second gives 0.1 s.
 try{float interval=1/Mathf.Clamp(Cfg.SukunaShrineSlashesPerSecond.Value,.5f,40);int guard=0;
  // nextSlash advances by the interval instead of resetting to now, so a late frame catches up.
  // The guard allows at most 8 slashes per frame. At 40 per second, a 0.5 s stall owes 20 slashes:
  // 8 fire now and the rest fire in later frames.
  while(Time.time>=nextSlash&&guard++<8){nextSlash+=interval;var p=DomainHelpers.PickPoint(center,radius,Mathf.Clamp01(Cfg.SukunaShrineAimAtMonsters.Value));var dir=DomainHelpers.Flat(p-center);float R=Mathf.Clamp(Cfg.SukunaShrineSlashRadius.Value,.3f,6);SukunaCuts.Fresh(p,R+1.5f);hits+=Combat.SlashArea(casterId,p,dir,R,Mathf.Max(0,Cfg.SukunaShrineSlashEnemyDamage.Value),Mathf.Max(0,Cfg.SukunaShrineSlashPlayerDamage.Value),Mathf.Max(0,Cfg.SukunaShrineSlashPropDamage.Value),4,Cfg.SukunaShrineBreakValuables.Value&&Combat.BreakValuables);spell.SvSlash(p,dir);slashes++;}
  // Sweeps are rescheduled from the current time with at least 0.2 s between them. If Begin set
  // nextSweep to infinity (CleaveEvery at or below 0.05), this never fires.
  if(Time.time>=nextSweep){nextSweep=Time.time+Mathf.Max(.2f,Cfg.SukunaShrineCleaveEvery.Value);Sweep();}
 }catch(Exception e){Plugin.Log.LogError("Malevolent Shrine failed: "+e);Destroy(gameObject);}}
/// <summary>
/// Skips null or killed enemies. Each knockback points outward from the centre with a slight upward
/// tilt, and the collision flag is cleared before every hit.
/// </summary>
void Sweep(){int en=Mathf.Max(0,Cfg.SukunaShrineCleaveEnemyDamage.Value);foreach(var n in Combat.FindEnemies(center,radius)){if(n==null||n.IsKilled)continue;var d=(Vector3.up*.2f+DomainHelpers.Flat(n.CenterPosition-center)).normalized;n.CollisionHitThisFrame=false;Combat.HitNpc(n,en,d,4,casterId);hits++;}
 // Props are smashed only when the configured prop damage is above zero.
 int pz=Mathf.Max(0,Cfg.SukunaShrineCleavePropDamage.Value);if(pz>0)hits+=Combat.SmashObjects(casterId,center+Vector3.up,radius,pz,4);spell.SvSweep(center,radius);}
/// <summary>
/// A failure in SvEnd is swallowed so the summary log is still written.
/// </summary>
void OnDestroy(){RoundEvents.Started-=Stop;RoundEvents.Ended-=Stop;Running.Remove(this);if(ended)return;ended=true;try{if(NetworkServer.active&&spell!=null)spell.SvEnd(casterNetId);}catch(Exception){}Plugin.Log.LogInfo($"Malevolent Shrine ended: {slashes} slashes, {hits} hit(s).");}
}
