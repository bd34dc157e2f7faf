/*
 * Holds two spells built on one pattern. Cast applies gameplay effects and calls Send with an
 * effect code, a position and a Quaternion used as four packed floats. Show unpacks that message
 * and returns false for codes it does not own.
 */
using UnityEngine;
using YAPYAP;
namespace JujutsuWand; public class TanjiroScentTrackSpell:NoelleSpell{
protected override string Label=>"Scent Track";
/// <summary>
/// Range is clamped to 5–300 and duration to 2–120 s. If there is neither a monster nor loot in
/// range, the cast is refunded and nothing is sent.
/// </summary>
protected override void Cast(){float range=Mathf.Clamp(Cfg.TanjiroScentTrackRange.Value,5,300);float seconds=Mathf.Clamp(Cfg.TanjiroScentTrackSeconds.Value,2,120);var at=casterPawn.transform.position;var npc=Combat.NearestEnemy(at,range);var loot=TanjiroShared.NearestLoot(at,range);if(npc==null&&loot==null){Refund("nothing to smell nearby");return;}
 // Payload layout: x is the caster netId, y is 0 for a monster or 1 for loot, z is the duration,
 // and w is the monster's netId (0 for loot).
 if(npc!=null)Send(Fx.TanjiroScentCode,npc.transform.position,new Quaternion(casterPawn.netId,0,seconds,npc.netId));
 if(loot!=null)Send(Fx.TanjiroScentCode,loot.transform.position,new Quaternion(casterPawn.netId,1,seconds,0));
 Plugin.Log.LogInfo("Scent Track: "+(npc!=null?"a monster":"no monster")+", "+(loot!=null?"loot":"no loot")+" in range.");}
/// <summary>
/// Treats y above 0.5 as loot. Every client draws the trail, but only the caster's local player
/// gets the marker. The marker follows the monster's transform when it resolves, and otherwise
/// stays at the sent position.
/// </summary>
protected override bool Show(int code,Vector3 position,Quaternion data){if(code!=Fx.TanjiroScentCode)return false;var caster=CasterNamed(data.x);if(caster==null)return true;bool isLoot=data.y>.5f;var col=isLoot?new Color(1f,.82f,.3f,1):new Color(1f,.3f,.3f,1);TanjiroTrail.Show(caster.transform.position,position,col,data.z);if(caster.isLocalPlayer){var npc=isLoot?null:TanjiroShared.Npc((uint)Mathf.RoundToInt(data.w));TanjiroMarker.Add(npc!=null?npc.transform:null,position,col,2,data.z);if(!isLoot)Fx.PlaySound(CastSound,caster.transform.position);}return true;}}
public class TanjiroHinokamiKaguraSpell:NoelleSpell{
protected override string Label=>"Hinokami Kagura";
protected override void Cast(){int n=Mathf.Clamp(Cfg.TanjiroHinokamiKaguraSlashes.Value,1,20);float secs=Mathf.Clamp(Cfg.TanjiroHinokamiKaguraSeconds.Value,.3f,10);float r=Mathf.Clamp(Cfg.TanjiroHinokamiKaguraRadius.Value,1,12);var caster=casterPawn;var id=NetworkcasterIdentity;
 // index is copied so each delayed closure keeps its own value. Delays are spread evenly: n=4 and
 // secs=1 fire at 0, 0.25, 0.5 and 0.75 s. Each slash hits a sphere of radius r*0.55, centred
 // r*0.55 out from the caster, and is skipped if the caster has died. Burn is added only to NPC
 // targets.
 for(int i=0;i<n;i++){int index=i;TanjiroLater.Run(secs*i/n,()=>{if(caster==null||caster.IsDead)return;float a=TanjiroKaguraFx.SlashAngle(index,n);var d=new Vector3(Mathf.Cos(a),0,Mathf.Sin(a));var at=caster.transform.position+Vector3.up+d*r*.55f;foreach(var t in Combat.GatherSphere(id,at,r*.55f,Combat.BreakValuables)){Combat.Strike(t,id,d,Mathf.Max(0,Cfg.TanjiroHinokamiKaguraEnemyDamage.Value),Mathf.Max(0,Cfg.TanjiroHinokamiKaguraPlayerDamage.Value),Mathf.Max(0,Cfg.TanjiroHinokamiKaguraPropDamage.Value),8);if(t.Npc!=null)TanjiroDot.Add(t.Npc,id,"TanjiroBurn",Mathf.Max(0,Cfg.TanjiroHinokamiKaguraBurnPerSecond.Value),Mathf.Clamp(Cfg.TanjiroHinokamiKaguraBurnSeconds.Value,0,30));}});}
 // Sent once at cast time with the duration, radius and count, so clients can replay the slash
 // timing themselves.
 Send(Fx.TanjiroKaguraCode,caster.transform.position,new Quaternion(caster.netId,secs,r,n));Plugin.Log.LogInfo($"Hinokami Kagura: {n} slashes over {secs:0.#}s.");}
protected override bool Show(int code,Vector3 position,Quaternion data){if(code!=Fx.TanjiroKaguraCode)return false;var caster=CasterNamed(data.x);if(caster!=null)new GameObject("MOD_TanjiroKagura").AddComponent<TanjiroKaguraFx>().Init(caster.transform,data.y,data.z,Mathf.RoundToInt(data.w));Fx.PlaySound(CastSound,position);return true;}}
