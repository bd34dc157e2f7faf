using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Helping Hand: watches the announcements of every spell cast until the first
    /// one a teammate makes, then has the caster do exactly that, once, through the
    /// same aim and existing-status rules Ditto uses. Spells that cannot be borrowed
    /// are left alone, so they can be cast as much as the teammate likes while the
    /// help lasts.
    /// </summary>
    public class EeveeHelpSpell : Spell
    {
        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
            // The spell log is made ready before any runner subscribes to its Cast event.
            DittoSpellLog.Ensure();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Pawn target = EeveeAim.Teammate(this, casterPawn, Mathf.Clamp(Cfg.EeveeHelpRange.Value, 2f, 60f));
                if (target == null)
                {
                    VenusaurKit.Refund(this, "Helping Hand: no teammate under the crosshair");
                    return;
                }
                float duration = Mathf.Clamp(Cfg.EeveeHelpWaitSeconds.Value, 1f, 300f);
                EeveeHelpRunner.Begin(this, target, duration);
                // Fields are x teammate netId and y duration, for the mark shown on clients.
                RpcPlayEffect((SpellEffectType)Fx.EeveeHelpCode, target.transform.position,
                    new Quaternion(target.netId, duration, 0f, 0f));
                Plugin.Log.LogInfo("Helping Hand on " + target.PlayerName + ".");
            }
            catch (Exception e) { Plugin.Log.LogError("Helping Hand failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == Fx.EeveeHelpCode)
            {
                Fx.EeveeHelp(SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x)), rotation.y);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default(EventReference), position);
                return;
            }
            if (code == Fx.EeveeHelpUsedCode)
            {
                Fx.EeveeHelpUsed(SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x)));
                return;
            }
            // Other codes may come from borrowed casts announced through this spell, so DittoCasts
            // is offered them before the base handler.
            if (DittoCasts.Handle(this, code, rotation)) return;
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Waits for the teammate's first cast on the server, borrows it once, and
    /// gives up when it is used, when the round ends, or when the time runs out.</summary>
    internal class EeveeHelpRunner : MonoBehaviour
    {
        /// <summary>
        /// There is at most one runner per teammate. A newer Helping Hand on the same teammate
        /// replaces the older one.
        /// </summary>
        private static readonly Dictionary<Pawn, EeveeHelpRunner> Active = new Dictionary<Pawn, EeveeHelpRunner>();

        private EeveeHelpSpell spell;
        private Pawn pawn;
        private float until;
        private bool used;

        public static void Begin(EeveeHelpSpell spell, Pawn pawn, float seconds)
        {
            EeveeHelpRunner prior;
            if (Active.TryGetValue(pawn, out prior) && prior != null) Destroy(prior.gameObject);
            EeveeHelpRunner runner = new GameObject("MOD_EeveeHelpRunner").AddComponent<EeveeHelpRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.until = Time.time + seconds;
            // The entry is replaced before the prior runner's deferred OnDestroy runs. That is why
            // OnDestroy removes the entry only while it still points at itself.
            Active[pawn] = runner;
            DittoSpellLog.Cast += runner.OnCast;
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        private void OnCast(Spell s, Pawn who)
        {
            // This ignores other casters, Helping Hand itself, and spells that cannot be copied.
            // The last stay freely castable while the help lasts.
            if (used || who != pawn || s == null || s is EeveeHelpSpell || !DittoBorrow.Copyable(s)) return;
            // Setting `used` first keeps OnDestroy from sending the lapse effect for help that was
            // spent.
            used = true;
            EeveeAim.Double(spell, pawn, s);
            Destroy(gameObject);
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // Help ends at timeout, on the teammate's death, or once this is no longer the server.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
                Destroy(gameObject);
        }

        private void OnDestroy()
        {
            DittoSpellLog.Cast -= OnCast;
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            EeveeHelpRunner held;
            if (pawn != null && Active.TryGetValue(pawn, out held) && held == this) Active.Remove(pawn);
            // Help that lapses unused still clears its mark on every client.
            if (!used && pawn != null && spell != null && NetworkServer.active)
            {
                // Errors are swallowed so that a failure while sending the lapse effect cannot
                // interrupt teardown.
                try { spell.RpcPlayEffect((SpellEffectType)Fx.EeveeHelpUsedCode, pawn.transform.position,
                        new Quaternion(pawn.netId, 1f, 0f, 0f)); }
                catch (Exception) { }
            }
        }
    }
}
