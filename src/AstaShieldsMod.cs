/*
 * A timed directional shield: casting on the server starts one AstaGuardRunner per pawn and
 * broadcasts its visual. The runner registers a PlayerHits filter that marks a hit as blocked when
 * its source lies inside a horizontal cone around the pawn's flat aim. For each block the runner
 * asks the spell to broadcast a block effect, throttled to one per 0.2 seconds. The runner
 * destroys itself when its time runs out, the pawn dies or disappears, the server stops, or a
 * round starts or ends. OnDestroy removes the filter, the round handlers and the Active entry.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class AstaGuardSpell : YAPYAP.Spell
    {
        public override bool IsInstantCast => true;
        protected override void Awake() { if (spellData == null) spellData = SpellDataStore.Get(this); base.Awake(); }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate(); if (!NetworkServer.active || casterPawn==null) return;
            try{
                // Duration is clamped to 0.5..60 seconds, and the same value goes to both the
                // runner and the visual.
                float sec=Mathf.Clamp(Cfg.AstaGuardSeconds.Value,.5f,60);
                AstaGuardRunner.Begin(this,casterPawn,sec);
                RpcPlayEffect((SpellEffectType)Fx.AstaGuardCode,casterPawn.transform.position,new Quaternion((float)casterPawn.netId,sec,0,0));
            }catch(Exception e){ Plugin.Log.LogError("Anti-Magic Guard failed: "+e); }
        }
        /// <summary>
        /// Called from AstaGuardRunner on the server, with x carrying the blocked pawn's netId and
        /// position the spot where the spark shows.
        /// </summary>
        public void SvBlocked(Pawn pawn, Vector3 from)
        { RpcPlayEffect((SpellEffectType)Fx.AstaGuardBlockCode, from, new Quaternion((float)pawn.netId, 0, 0, 0)); }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType==Fx.AstaGuardCode){ Fx.AstaGuard(Who.Named(rotation.x,null),rotation.y); return; }
            if ((int)effectType==Fx.AstaGuardBlockCode) { Fx.AstaGuardBlock(Who.Named(rotation.x, null), position, spellData!=null?spellData.impactEvent:default(FMODUnity.EventReference)); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    internal class AstaGuardRunner : MonoBehaviour
    {
        /// <summary>
        /// Holds one runner per pawn, so a recast extends the existing guard instead of stacking a
        /// second filter.
        /// </summary>
        static readonly Dictionary<Pawn,AstaGuardRunner> Active=new Dictionary<Pawn,AstaGuardRunner>();
        AstaGuardSpell spell;Pawn pawn;float until;string key;float nextFx;
        public static void Begin(AstaGuardSpell spell,Pawn pawn,float seconds)
        {
            // The new end time is max(old end, now + seconds), so a shorter recast never cuts a
            // guard short: with 10 s left, a 5 s recast leaves 10 s.
            AstaGuardRunner old;if(Active.TryGetValue(pawn,out old)&&old!=null){old.until=Mathf.Max(old.until,Time.time+seconds);return;}
            AstaGuardRunner r=new GameObject("MOD_AstaGuard").AddComponent<AstaGuardRunner>();
            r.spell=spell;r.pawn=pawn;r.until=Time.time+seconds;r.key="AstaGuard"+pawn.netId;
            // The key is unique per netId, which lets OnDestroy remove exactly this filter.
            Active[pawn]=r;PlayerHits.AddFilter(r.key,0,r.Guard);
            RoundEvents.Started+=r.Stop;RoundEvents.Ended+=r.Stop;
        }
        void Guard(PlayerHits.Hit hit)
        {
            // Skips hits that are already blocked, hits on other pawns and hits whose AttackerId
            // is 0.
            if(hit==null||hit.Pawn!=pawn||hit.Blocked||hit.AttackerId==0)return;
            Vector3 from=MayuriKit.Flat(hit.SourcePosition-pawn.transform.position);
            // A source straight above or at the pawn has no horizontal direction, so it is not
            // blocked.
            if(from.sqrMagnitude<0.0001f)return;
            // Converts degrees to radians and takes the cosine as the threshold. At 90 the
            // threshold is 0, which blocks the whole front half, and at 180 it is -1, which blocks
            // every direction.
            float dot=Mathf.Cos(Mathf.Clamp(Cfg.AstaGuardDegrees.Value,5,180)*0.0174532925f);
            if(Vector3.Dot(from.normalized,MayuriKit.FlatAim(pawn))<dot)return;
            hit.Blocked=true;
            // The block itself always stands, and only the effect is throttled.
            if(Time.time<nextFx||spell==null)return;nextFx=Time.time+.2f;
            try{
                // Places the spark 1.1 up and 0.7 toward the source, and a failure here is
                // swallowed so the hit stays blocked.
                spell.SvBlocked(pawn,pawn.transform.position+Vector3.up*1.1f+from.normalized*.7f);
            }catch(Exception){}
        }
        void Stop(){if(this!=null)Destroy(gameObject);}
        void Update(){if(!NetworkServer.active||pawn==null||pawn.IsDead||Time.time>=until)Destroy(gameObject);}
        /// <summary>
        /// Removes the Active entry only if it still points at this runner.
        /// </summary>
        void OnDestroy(){RoundEvents.Started-=Stop;RoundEvents.Ended-=Stop;PlayerHits.RemoveFilter(key);AstaGuardRunner r;if(pawn!=null&&Active.TryGetValue(pawn,out r)&&r==this)Active.Remove(pawn);}
    }
}
