/*
 * Server-side fire bookkeeping for the Incendio: BellatrixFire keeps one burn object per burning
 * prop and per burning NPC in two static dictionaries. It creates that object on first contact and
 * asks a live Incendio spell to show the burn on clients. Each burn object counts down its own
 * lifetime in Update, deals a hit once a second, and removes its dictionary entry from OnDestroy;
 * a prop burn also tries to pass the flame to the nearest unlit prop, one step deeper each time.
 * Round start and end destroy every burn object. BellatrixShared holds a charge refund and a
 * random id helper.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Text; using BepInEx; using BepInEx.Logging; using HarmonyLib; using UnityEngine; using Mirror; using YAPYAP; namespace JujutsuWand {
#region Shared
internal static class BellatrixShared {
    public static void Refund(Spell spell, string what, string why){
        if (spell==null) return;
        // The refund is at least one charge, or chargePerCast when spell data exists, capped at
        // MaxCharges: 1 of 3 charges with chargePerCast 2 gives 3, and 2 of 3 also gives 3.
        spell.SetCurrentCharges(Mathf.Min(spell.MaxCharges, spell.currentCharges + Mathf.Max(1, spell.spellData!=null ? spell.spellData.chargePerCast : 1)));
        Plugin.Log.LogInfo(what+": "+why+", charge returned.");
    }
    /// <summary>
    /// Unity's integer Range excludes the upper bound, so ids run from 1 to 7999999 and are never
    /// 0.
    /// </summary>
    public static int NewId(){ return UnityEngine.Random.Range(1, 8000000); }
}
#endregion
    internal static class BellatrixFire {
        public static bool IsBurning(NetworkPhysicsPropDestroy prop) {
            // Pruning first means a prop that was destroyed, or whose burn object was destroyed,
            // counts as not burning.
            Prune();
            return prop!=null && Props.ContainsKey(prop);
        }
        // Drops dead references: a prop can be destroyed long before its own burn runs out.
        private static readonly Dictionary<NetworkPhysicsPropDestroy, BellatrixPropBurn> Props=new Dictionary<NetworkPhysicsPropDestroy, BellatrixPropBurn>();
        private static readonly Dictionary<NpcBehaviour, BellatrixNpcBurn> Npcs=new Dictionary<NpcBehaviour, BellatrixNpcBurn>();
        /// <summary>
        /// Dead keys are gathered into lists before removal, because a Dictionary cannot be changed
        /// while it is enumerated. A key or burn object counts as dead under Unity's null check
        /// once it is destroyed.
        /// </summary>
        private static void Prune() {
            var deadP=new List<NetworkPhysicsPropDestroy>();
            foreach(KeyValuePair<NetworkPhysicsPropDestroy, BellatrixPropBurn> e in Props) if(e.Key==null || e.Value==null) deadP.Add(e.Key);
            foreach(NetworkPhysicsPropDestroy k in deadP) Props.Remove(k);
            var deadN=new List<NpcBehaviour>();
            foreach(KeyValuePair<NpcBehaviour, BellatrixNpcBurn> e in Npcs) if(e.Key==null || e.Value==null) deadN.Add(e.Key);
            foreach(NpcBehaviour k in deadN) Npcs.Remove(k);
        }
        // Burn a prop: it takes damage every second while its flame spreads to nearby props.
        public static void Ignite(BellatrixIncendioSpell spell, NetworkIdentity caster, NetworkPhysicsPropDestroy prop, int step) {
            if(!NetworkServer.active || prop==null || prop.netIdentity==null) return;
            if(!Combat.IsBreakable(prop, Combat.BreakValuables)) return;
            Prune();
            // A prop that is already burning is left alone; unlike an NPC burn, its time is not
            // extended.
            if(Props.ContainsKey(prop)) return;
            // The number of burning props is capped by config, held to 1–60, and a new prop past
            // the cap simply does not catch.
            if(Props.Count >= Mathf.Clamp(Cfg.BellatrixMaxBurning.Value,1,60)) return;
            float seconds=Mathf.Clamp(Cfg.BellatrixBurnSeconds.Value,0.5f,60f);
            BellatrixPropBurn r=new GameObject("MOD_BellatrixPropBurn").AddComponent<BellatrixPropBurn>();
            r.Init(spell, caster, prop, step, seconds);
            // The entry is added here and removed through Forget when the burn object is
            // destroyed.
            Props[prop]=r;
            BellatrixIncendioSpell any=BellatrixIncendioSpell.Any(spell);
            // With no live Incendio spell on the network, the burn still runs but no client effect
            // is sent.
            if(any!=null) any.SvBurn(prop.netId, seconds);
        }
        // Burn a thing, not just a prop: the stream also catches creatures, who take damage over time rather than in one go.
        public static void Burn(BellatrixIncendioSpell spell, NetworkIdentity caster, NpcBehaviour npc) {
            if(!NetworkServer.active || npc==null || npc.IsKilled || npc.netIdentity==null) return;
            Prune();
            float seconds=Mathf.Clamp(Cfg.BellatrixBurnSeconds.Value,0.5f,60f);
            BellatrixNpcBurn existing;
            // A creature that is already burning has its end time pushed to at least now plus the
            // burn length, instead of getting a second burn object.
            if(Npcs.TryGetValue(npc, out existing) && existing!=null) existing.Extend(seconds);
            else {
                BellatrixNpcBurn r=new GameObject("MOD_BellatrixNpcBurn").AddComponent<BellatrixNpcBurn>();
                r.Init(caster, npc, seconds);
                Npcs[npc]=r;
            }
            BellatrixIncendioSpell any=BellatrixIncendioSpell.Any(spell);
            if(any!=null) any.SvBurn(npc.netId, seconds);
        }
        public static void Forget(NetworkPhysicsPropDestroy prop, BellatrixPropBurn r) {
            BellatrixPropBurn cur;
            // The entry is removed only while it still points to this burn object, so a newer burn
            // recorded for the same key is kept.
            if(prop!=null && Props.TryGetValue(prop, out cur) && cur==r) Props.Remove(prop);
        }
        public static void Forget(NpcBehaviour npc, BellatrixNpcBurn r) {
            BellatrixNpcBurn cur;
            if(npc!=null && Npcs.TryGetValue(npc, out cur) && cur==r) Npcs.Remove(npc);
        }
    }
    // One prop caught by the Incendio: it carries the flame on, and breaks when it runs out.
    internal class BellatrixPropBurn : MonoBehaviour {
        private BellatrixIncendioSpell spell;
        private NetworkIdentity caster;
        private NetworkPhysicsPropDestroy prop;
        /// <summary>
        /// Spread depth of this burn: 0 for a prop lit by the stream, and one more for each hop of
        /// spreading.
        /// </summary>
        private int step;
        private float until;
        private float nextTick;
        private float nextSpread;

        public void Init(BellatrixIncendioSpell spell, NetworkIdentity caster, NetworkPhysicsPropDestroy prop, int step, float seconds){
            this.spell=spell; this.caster=caster; this.prop=prop; this.step=step;
            // until is the end of the burn, nextTick is the first damage hit one second from now,
            // and nextSpread is the next spread attempt, spaced no closer than 0.3 s.
            until=Time.time+seconds;
            nextTick=Time.time+1f;
            nextSpread=Time.time+Mathf.Max(0.3f, Cfg.BellatrixSpreadEvery.Value);
            RoundEvents.Started += Stop; RoundEvents.Ended += Stop;
        }
        private void Stop(){
            if(this!=null) Destroy(gameObject);
        }
        private void Update() {
            // The burn ends when the server stops, the prop is gone or broken, or its time runs
            // out; destroying this object also clears its dictionary entry.
            if(!NetworkServer.active || prop==null || prop.isDestroyed || Time.time>=until) {
                Destroy(gameObject);
                return;
            }
            // A tick that throws would stop the countdown below from ever running, and the prop
            // would burn forever.
            try {
                if(Time.time>=nextSpread) { nextSpread=Time.time+Mathf.Max(0.3f, Cfg.BellatrixSpreadEvery.Value); Spread(); }
                // nextTick advances by whole seconds from its last value rather than from now, so
                // hits stay one second apart even when frames run late. A 3.5 s burn hits at 1, 2
                // and 3 s.
                if(Time.time>=nextTick) { nextTick+=1f; Combat.DamageProp(prop, Mathf.Max(0,Cfg.BellatrixBurnPropDamage.Value), Vector3.up*0.3f, caster); }
            } catch(Exception e) {
                Plugin.Log.LogWarning("Incendio fire: "+e.Message);
                Destroy(gameObject);
            }
        }
        // Spreads to the nearest not-yet-lit prop, from where this one is.
        private void Spread() {
            float radius=Cfg.BellatrixSpreadRadius.Value;
            // Spreading is off for a radius of 0.05 or less, and it stops once step reaches the
            // configured depth, held to 0–10. With depth 2, the stream's prop lights a second
            // prop, that one lights a third, and the third spreads no further.
            if(radius<=0.05f || step >= Mathf.Clamp(Cfg.BellatrixSpreadDepth.Value,0,10)) return;
            Vector3 from=Transmute.BoundsOf(prop.gameObject).center;
            NetworkPhysicsPropDestroy best=null; float bestD=float.MaxValue;
            // The search radius is capped at 8 m, and candidates are skipped if they are this
            // prop, broken, already burning or not breakable.
            foreach(Combat.Victim v in Combat.GatherSphere(caster, from, Mathf.Min(radius, 8f), Combat.BreakValuables)) {
                if(v.Prop==null || v.Prop==prop || v.Prop.isDestroyed || BellatrixFire.IsBurning(v.Prop)) continue;
                if(!Combat.IsBreakable(v.Prop, Combat.BreakValuables)) continue;
                float d=(v.Point-from).sqrMagnitude;
                // Squared distances pick the same nearest prop without a square root. If Ignite
                // refuses that prop, for example at the burning cap, this attempt lights nothing.
                if(d<bestD){ bestD=d; best=v.Prop; }
            }
            if(best!=null) BellatrixFire.Ignite(spell, caster, best, step+1);
        }

        private void OnDestroy() {
            RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop;
            // Round handlers are removed and the dictionary entry is cleared however the burn
            // ended.
            BellatrixFire.Forget(prop, this);
        }
    }
    // One creature caught by the Incendio: it takes burn damage once a second until the flame runs out.
    internal class BellatrixNpcBurn : MonoBehaviour {
        private NetworkIdentity caster;
        private NpcBehaviour npc;
        private float until;
        private float nextTick;

        public void Init(NetworkIdentity caster, NpcBehaviour npc, float seconds){
            this.caster=caster; this.npc=npc;
            until=Time.time+seconds;
            nextTick=Time.time+1f;
            RoundEvents.Started += Stop; RoundEvents.Ended += Stop;
        }
        /// <summary>
        /// Extend never shortens a burn; it keeps the later of the current end and now plus
        /// seconds.
        /// </summary>
        public void Extend(float seconds){ until=Mathf.Max(until, Time.time+seconds); }
        private void Stop(){
            if(this!=null) Destroy(gameObject);
        }
        private void Update() {
            if(!NetworkServer.active || npc==null || npc.IsKilled || Time.time>=until) {
                Destroy(gameObject);
                return;
            }
            if(Time.time<nextTick) return;
            // The tick advances before the try block, so a damage setting of 0 just skips this
            // second and the countdown goes on.
            nextTick+=1f;
            try {
                int dmg=Mathf.Max(0,Cfg.BellatrixBurnEnemyDamage.Value);
                if(dmg<=0) return;
                npc.CollisionHitThisFrame=false;
                npc.OnHit(dmg, Vector3.up, false, caster);
                npc.CollisionHitThisFrame=true;
            } catch(Exception e) {
                Plugin.Log.LogWarning("Incendio burn: "+e.Message);
                Destroy(gameObject);
            }
        }
        private void OnDestroy() {
            RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop;
            BellatrixFire.Forget(npc, this);
        }
    }
}
