/*
 * A flame stream: on cast, the server measures how far the aimed line runs before something blocks
 * it. It starts a runner object that strikes along that line in three timed pulses, and sends one
 * RPC so clients draw the stream, from the wand tip when one is found. Victims caught by a pulse
 * are handed to BellatrixFire, which keeps their burns going and reports each burn back through
 * SvBurn on a live instance of this spell. A static list of live instances lets that reporting go
 * on after the spell that started a fire is gone.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Text; using BepInEx; using BepInEx.Logging; using HarmonyLib; using UnityEngine; using Mirror; using YAPYAP;
namespace JujutsuWand {
public class BellatrixIncendioSpell : Spell {
    private const SpellEffectType StreamEffect=(SpellEffectType)Fx.BellatrixIncendioCode;
    private const SpellEffectType BurnEffect=(SpellEffectType)Fx.BellatrixBurnCode;
    /// <summary>
    /// Every instance adds itself in Awake and removes itself in OnDestroy; Any also drops entries
    /// that Unity reports as destroyed before searching.
    /// </summary>
    private static readonly List<BellatrixIncendioSpell> Live=new List<BellatrixIncendioSpell>();
    public override bool IsInstantCast { get { return true; } }
    // The given spell, or else any live one that is already on the wire.
    public static BellatrixIncendioSpell Any(BellatrixIncendioSpell prefer) {
        if(prefer!=null) return prefer;
        Live.RemoveAll(s => s==null);
        // An entry qualifies only once it is active and spawned with a nonzero netId, so the RPC
        // has an object to go out on; when none qualifies, callers skip the effect.
        foreach(BellatrixIncendioSpell s in Live) if(s!=null && s.isActiveAndEnabled && s.netIdentity!=null && s.netIdentity.netId!=0) return s;
        return null;
    }
    protected override void Awake() { if (spellData == null) spellData = SpellDataStore.Get(this); base.Awake(); if(!Live.Contains(this)) Live.Add(this); }
    private void OnDestroy() { Live.Remove(this); }
    public override void OnSpellActivate() {
        base.OnSpellActivate(); if (!NetworkServer.active || casterPawn == null) return;
        try {
            Vector3 origin; Vector3 dir; PokeAim.Get(casterPawn, out origin, out dir);
            float range=Mathf.Clamp(Cfg.BellatrixIncendioRange.Value,2f,40f);
            float width=Mathf.Clamp(Cfg.BellatrixIncendioWidth.Value,0.3f,5f);
            float seconds=Mathf.Clamp(Cfg.BellatrixIncendioSeconds.Value,0.3f,5f);
            float free=Combat.FreeDistance(origin, dir, range, 0.2f, casterPawn.transform);
            // A clear distance under 0.5 m still yields a 0.5 m stream.
            Vector3 end=origin+dir*Mathf.Max(0.5f, free);
            // The runner strikes from the aim origin, while the drawn stream may begin at the wand
            // tip.
            new GameObject("MOD_BellatrixStream").AddComponent<BellatrixStreamRunner>().Init(this, NetworkcasterIdentity, origin, end, width, seconds);
            Vector3 tip; Vector3 start=PokeAim.WandTip(this, out tip) ? tip : origin;
            // The Quaternion packs the stream's start point in x, y and z and its duration in w.
            RpcPlayEffect(StreamEffect, end, new Quaternion(start.x,start.y,start.z, seconds));
            Plugin.Log.LogInfo(string.Format("Incendio: {0:0.#}m stream for {1:0.#}s.", free, seconds));
        } catch(Exception ex){ Plugin.Log.LogError("Incendio failed: "+ex); }
    }
    public void SvBurn(uint netId, float seconds) {
        // The target netId travels as a float in x and the burn length in y, and the handler
        // rounds x back to a uint. The position argument is unused.
        RpcPlayEffect(BurnEffect, Vector3.zero, new Quaternion(netId, seconds, 0f, 0f));
    }
    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation){
        if(effectType==StreamEffect){
            // PokeAim.StartPoint receives this spell and the start point the server sent.
            Fx.BellatrixStream(PokeAim.StartPoint(this, new Vector3(rotation.x,rotation.y,rotation.z)), position, rotation.w);
            return;
        }
        if(effectType==BurnEffect){
            Fx.BellatrixBurn((uint)Mathf.RoundToInt(rotation.x), rotation.y);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
// Runs the stream on the server: a few pulses along the line, each striking what stands in it and setting it alight once.
internal class BellatrixStreamRunner : MonoBehaviour {
    private const int Pulses=3;
    private BellatrixIncendioSpell spell;
    private NetworkIdentity caster;
    private Vector3 from;
    private Vector3 to;
    private float width;
    private float seconds;
    /// <summary>
    /// Seconds since the runner began, and the count of pulses already fired.
    /// </summary>
    private float elapsed;
    private int done;
    /// <summary>
    /// Everything this stream has set alight, so each NPC gets one Burn call and each prop one
    /// Ignite call, however many pulses catch it.
    /// </summary>
    private readonly HashSet<UnityEngine.Object> lit=new HashSet<UnityEngine.Object>();

    public void Init(BellatrixIncendioSpell spell, NetworkIdentity caster, Vector3 from, Vector3 to, float width, float seconds){
        this.spell=spell; this.caster=caster; this.from=from; this.to=to; this.width=width; this.seconds=seconds;
        // Any round start or end destroys the runner, and OnDestroy removes both handlers again.
        RoundEvents.Started += Stop; RoundEvents.Ended += Stop;
    }
    private void Stop(){
        if(this!=null) Destroy(gameObject);
    }
    private void Update() {
        if(!NetworkServer.active) { Destroy(gameObject); return; }
        elapsed+=Time.deltaTime;
        try {
            // Pulse n, counting from 0, fires once elapsed reaches seconds*n/3 + 0.05; for a 1.5 s
            // stream that is 0.05, 0.55 and 1.05 s. The loop lets one long frame fire every pulse
            // that is due.
            while(done<Pulses && elapsed>=seconds*done/Pulses+0.05f) { done++; Pulse(); }
        } catch(Exception ex) {
            Plugin.Log.LogError("Incendio failed: "+ex);
            Destroy(gameObject);
            return;
        }
        // After the third pulse the runner removes itself.
        if(done>=Pulses) Destroy(gameObject);
    }
    private void Pulse() {
        Vector3 dir=(to-from).normalized;
        // Damage is split across pulses with integer division, so 10 becomes 3 per pulse, 9 in
        // total, and any setting below 3 deals nothing per pulse.
        int npcD=Mathf.Max(0,Cfg.BellatrixIncendioEnemyDamage.Value)/Pulses;
        int plD=Mathf.Max(0,Cfg.BellatrixIncendioPlayerDamage.Value)/Pulses;
        foreach(Combat.Victim v in Combat.GatherCapsule(caster, from, to, width*0.5f, Combat.BreakValuables)) {
            if(v.Npc!=null) {
                if(v.Npc.IsKilled) continue;
                v.Npc.CollisionHitThisFrame=false;
                Combat.Strike(v, caster, dir, npcD, 0, 0, 2f);
                // NPCs take the hit on every pulse but are set burning only once. Players below
                // take only the hit, and props only the ignition, with no direct strike.
                if(lit.Add(v.Npc)) BellatrixFire.Burn(spell, caster, v.Npc);
            }
            else if(v.Player!=null) Combat.Strike(v, caster, dir, 0, plD, 0, 1f);
            else if(v.Prop!=null && lit.Add(v.Prop)) BellatrixFire.Ignite(spell, caster, v.Prop, 0);
        }
    }
    private void OnDestroy() {
        RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop;
    }
}
}
