/*
 * Casts an instant spear line on the server, damages what it cuts, and leaves a poison in each
 * monster it cuts that is still alive. Two effect codes go out through the one effect RPC: one for
 * the spear, and one per poisoned monster. GinPoisonRunner keeps at most one runner per monster in
 * a static map, so a repeat cut lengthens and strengthens the running poison instead of stacking a
 * second one. Each runner ticks on the server and destroys itself when its monster dies, time runs
 * out, the server stops, or a round starts or ends.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;
using YAPYAP.Spells;

namespace JujutsuWand
{
    // KAMISHINI NO YARI ("God of Execution's Spear") - Gin Yari's spell.
    // Fires a spear-line, cutting through every monster it hits with a slash - and a POISON is left
    // running in each monster it cuts, which drains HP for a while after.
    public class GinYariSpell : Spell
    {
        const int SpearEffect = Fx.GinYariCode;
        const int PoisonEffect = Fx.GinPoisonCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // spellData is looked up only when it is still unset, and before base.Awake runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Damage and poison are applied only on the server; clients see the spell only through
            // the effect RPC below.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);

                List<NpcBehaviour> cut = new List<NpcBehaviour>();
                // GinBlade.Cut fills cut with the monsters it struck and returns where the line
                // ended. Out-of-range settings are clamped, so a range of 200 becomes 120 and a
                // negative damage becomes 0.
                Vector3 end = GinBlade.Cut(NetworkcasterIdentity, origin, dir,
                    Mathf.Clamp(Cfg.GinYariRange.Value, 3f, 120f),
                    Mathf.Clamp(Cfg.GinYariWidth.Value, 0.1f, 4f),
                    Mathf.Max(0, Cfg.GinYariEnemyDamage.Value), Mathf.Max(0, Cfg.GinYariPlayerDamage.Value),
                    Mathf.Max(0, Cfg.GinYariPropDamage.Value), cut);

                // aim the spear from the wand tip out to where it actually hit
                Vector3 tip; Vector3 toolFx = PokeAim.WandTip(this, out tip) ? tip : origin;
                // The RPC carries only a position and a rotation, so the spear's start point rides
                // in the quaternion's x, y and z, with w set to 0.
                RpcPlayEffect((SpellEffectType)SpearEffect, end, new Quaternion(toolFx.x, toolFx.y, toolFx.z, 0f));

                float seconds = Mathf.Clamp(Cfg.GinYariPoisonSeconds.Value, 0.5f, 60f);
                foreach (NpcBehaviour n in cut)
                {
                    if (n == null || n.IsKilled) continue;
                    GinPoisonRunner.Begin(n, NetworkcasterIdentity, Mathf.Max(0, Cfg.GinYariPoisonPerSecond.Value), seconds);
                    // The monster's netId travels as a float in x, and the receiver rounds it back
                    // to a uint.
                    RpcPlayEffect((SpellEffectType)PoisonEffect, n.CenterPosition, new Quaternion(n.netId, seconds, 0f, 0f));
                }
                Plugin.Log.LogInfo("Kamishini no Yari: " + cut.Count + " monster(s) cut and poisoned.");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Kamishini no Yari failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int type = (int)effectType;
            if (type == SpearEffect)
            {
                // The start point packed by the server is turned back into a Vector3 and passed
                // through PokeAim.StartPoint before the strike is drawn.
                Fx.GinBladeStrike(PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z)), position, 0.1f, 0.45f, true,
                    spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            if (type == PoisonEffect) { Fx.GinPoison((uint)Mathf.RoundToInt(rotation.x), rotation.y); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // GIN YARI's poison - a drain left running in a monster Gin Yari cut. It ticks HP off the monster
    // once a second for a while, through the monster's own OnHit.
    internal class GinPoisonRunner : MonoBehaviour
    {
        /// <summary>
        /// Maps each poisoned monster to its single live runner.
        /// </summary>
        static readonly Dictionary<NpcBehaviour, GinPoisonRunner> Active = new Dictionary<NpcBehaviour, GinPoisonRunner>();

        NpcBehaviour npc;
        NetworkIdentity caster;
        int perSecond;
        float until;
        float next;

        public static void Begin(NpcBehaviour npc, NetworkIdentity caster, int perSecond, float seconds)
        {
            GinPoisonRunner runner;
            // The null check skips entries whose runner object has already been destroyed. For
            // example, a running poison with 3 s left and 4 per second, hit again with 5 s and 2
            // per second, ends up with 5 s left at 4 per second.
            if (Active.TryGetValue(npc, out runner) && runner != null)
            {
                runner.until = Mathf.Max(runner.until, Time.time + seconds);
                runner.perSecond = Mathf.Max(runner.perSecond, perSecond);
                return;
            }
            GinPoisonRunner made = new GameObject("MOD_GinPoison").AddComponent<GinPoisonRunner>();
            // The first tick lands one second after the poison starts.
            made.npc = npc; made.caster = caster; made.perSecond = perSecond; made.until = Time.time + seconds; made.next = Time.time + 1f;
            Active[npc] = made;
            RoundEvents.Started += made.Stop;
            RoundEvents.Ended += made.Stop;
        }

        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            // Adding to next, rather than resetting it from the current time, keeps ticks on a
            // fixed one-second grid; after a stall, the missed ticks land on the following frames.
            next += 1f;

            // Clear the monster's hit-this-frame flag so the tick lands, then set it back.
            npc.CollisionHitThisFrame = false;
            npc.OnHit(perSecond, Vector3.up, false, caster);
            npc.CollisionHitThisFrame = true;
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop;
            // The entry is removed only while it still points to this runner.
            GinPoisonRunner runner; if (npc != null && Active.TryGetValue(npc, out runner) && runner == this) Active.Remove(npc);
        }
    }
}
