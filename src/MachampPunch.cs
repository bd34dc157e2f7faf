/*
 * On the server, casting aims from the caster and looks for a target within reach, and has three
 * outcomes. A monster takes scaled damage, props near it are smashed, and if it survives and isn't
 * protected it goes to MachampConfuseRunner. A player takes damage only when friendly fire is on.
 * Otherwise props at the aim point are smashed, and the cast is refunded if nothing breaks. Each
 * landed outcome broadcasts one effect carrying the wand tip in x, y and z and, for a confused
 * monster, its netId in w. MachampConfuseRunner holds the monster for the stun, then shoves it at
 * random until the confusion ends.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using JujutsuWand;

namespace JujutsuWand
{
    // ---------------------------------------------------------------- Dynamic Punch: a thrown fist that
    // downs the first monster it reaches for a while and leaves it wandering. (The Dynamic Punch.)
    public class MachampPunchSpell : Spell
    {
        private const int FxType = Fx.MachampPunchCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // When Unguarded is true, reach is multiplied by 1.6 and the last cast argument
                // doubles from 0.6 to 1.2. Example: a reach setting of 4 becomes 6.4.
                bool strong = MachampShared.Unguarded(casterPawn);
                float reach = Mathf.Clamp(Cfg.MachampPunchReach.Value, 1f, 10f) * (strong ? 1.6f : 1f);
                PokeAim.Get(casterPawn, out var start, out var dir);
                var caster = NetworkcasterIdentity;
                // The cast runs one unit past reach. The no-target branch below ignores points
                // farther than reach + 0.5.
                var hit = Combat.CastForTarget(caster, netIdentity, start, dir, reach + 1f, strong ? 1.2f : 0.6f);
                // Falls back to the aim start when no wand tip is found.
                Vector3 tip = PokeAim.WandTip(this, out var wandTip) ? wandTip : start;
                float stun = Mathf.Clamp(Cfg.MachampPunchStunSeconds.Value, 0f, 10f);
                float confused = Mathf.Clamp(Cfg.MachampPunchConfusedSeconds.Value, 0f, 20f);
                if (hit.Npc != null)
                {
                    var npc = hit.Npc;
                    ToshiroKit.Hit(npc, MachampShared.Scale(Cfg.MachampPunchEnemyDamage.Value, casterPawn), dir, 8f, caster, true);
                    // Props near the monster take half the configured prop damage, using integer
                    // division (5 becomes 2), and this amount is not scaled by the caster.
                    Combat.SmashObjects(caster, hit.Point, 1f, Cfg.MachampPunchPropDamage.Value / 2, 5f);
                    // Because of short-circuiting, Begin is called only for a living, unprotected
                    // monster. It returns false when stun plus confusion is zero.
                    bool wandering = !npc.IsKilled && !Combat.IsProtectedNpc(npc) && MachampConfuseRunner.Begin(npc, stun, confused);
                    // w is netId + 0.25 so that the client's floor gives back the netId. A w of 0
                    // tells clients the monster isn't wandering.
                    RpcPlayEffect((SpellEffectType)FxType, hit.Point, new Quaternion(tip.x, tip.y, tip.z, wandering ? npc.netId + 0.25f : 0f));
                    Plugin.Log.LogInfo("Dynamic Punch hit " + npc.name + (wandering ? " (confused)" : "") + ".");
                }
                else if (hit.Player != null)
                {
                    // The effect plays even when friendly fire is off and no damage is dealt.
                    if (Cfg.FriendlyFire.Value)
                        Combat.HitPlayer(hit.Player, MachampShared.Scale(Cfg.MachampPunchPlayerDamage.Value, casterPawn),
                            10f, dir, caster, true);
                    RpcPlayEffect((SpellEffectType)FxType, hit.Point, new Quaternion(tip.x, tip.y, tip.z, 0f));
                }
                else
                {
                    // nothing alive in the reach: smack whatever's there; if even that's nothing, refund.
                    int broke = Vector3.Distance(start, hit.Point) <= reach + 0.5f
                        ? Combat.SmashObjects(caster, hit.Point - dir * 0.2f, 1.1f,
                            MachampShared.Scale(Cfg.MachampPunchPropDamage.Value, casterPawn), 9f)
                        : 0;
                    // broke is 0 both when the hit point is beyond reach + 0.5 and when the smash
                    // breaks nothing. The smash centre was pulled back 0.2 along the aim, onto the
                    // caster's side of the surface.
                    if (broke == 0) { ToshiroKit.Refund(this, "Dynamic Punch", "nothing within reach"); return; }
                    RpcPlayEffect((SpellEffectType)FxType, hit.Point, new Quaternion(tip.x, tip.y, tip.z, 0f));
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Dynamic Punch failed: " + e); }
        }

        /// <summary>
        /// Runs on each client and rebuilds the punch from the tip in x, y and z, the hit point,
        /// and the netId in w.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == FxType)
            {
                Vector3 from = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                // Adds this machine's own stun and confusion settings and clamps the total to 0 to
                // 30 seconds.
                float stagger = Mathf.Clamp(Cfg.MachampPunchStunSeconds.Value + Cfg.MachampPunchConfusedSeconds.Value, 0f, 30f);
                // Flooring w gives back the netId. A w of 0 gives 0.
                Fx.MachampPunch(from, position, (uint)Mathf.FloorToInt(rotation.w), stagger);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default, position);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Server: holds the monster for the stun, then shoves it in random directions until the confusion
    // runs out. A second punch only extends the time.
    internal class MachampConfuseRunner : MonoBehaviour
    {
        /// <summary>
        /// Keyed by the monster object, so each monster has at most one runner.
        /// </summary>
        private static readonly Dictionary<NpcBehaviour, MachampConfuseRunner> Active = new Dictionary<NpcBehaviour, MachampConfuseRunner>();

        private NpcBehaviour npc;
        private string key;
        private float stunUntil, until, nextShove;

        public static bool Begin(NpcBehaviour npc, float stun, float confused)
        {
            // A total of zero or less starts nothing, and the punch then sends w = 0.
            if (npc == null || stun + confused <= 0f) return false;
            if (Active.TryGetValue(npc, out var running) && running != null)
            {
                // A second punch extends only the end time. The stun end and the hold stay as they
                // were, so the extra time is spent wandering.
                running.until = Mathf.Max(running.until, Time.time + stun + confused);
                return true;
            }
            var runner = new GameObject("MOD_MachampConfuse").AddComponent<MachampConfuseRunner>();
            runner.npc = npc;
            // The key names this runner's hold in NpcHold so OnDestroy can release it.
            runner.key = "MachampDaze#" + npc.netId;
            runner.stunUntil = Time.time + stun;
            runner.until = Time.time + stun + confused;
            Active[npc] = runner;
            // No hold is added for a zero stun, and shoving starts at once.
            if (stun > 0f) NpcHold.Add(npc, runner.key, stun);
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
            return true;
        }

        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time >= until)
                { Destroy(gameObject); return; }
            // Stays still during the stun, then waits 0.45 to 0.8 seconds between shoves.
            if (Time.time < stunUntil || Time.time < nextShove) return;
            nextShove = Time.time + UnityEngine.Random.Range(0.45f, 0.8f);
            // Normalizing gives a unit direction on the ground plane. A zero sample normalizes to
            // zero and gives no push that time.
            Vector2 dz = UnityEngine.Random.insideUnitCircle.normalized;
            // Push strength is random between 25 and 45. A failing AddForce is ignored so Update
            // keeps running.
            try { npc.AddForce(new Vector3(dz.x, 0f, dz.y) * UnityEngine.Random.Range(25f, 45f)); } catch (Exception) { }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (npc != null)
            {
                if (Active.TryGetValue(npc, out var running) && running == this) Active.Remove(npc);
                // Releases only this runner's hold, by its key.
                NpcHold.Release(npc, key);
            }
        }
    }
}
