/*
 * A toggled disguise: the first cast on the server creates a ZoraDisguiseRunner that hides the
 * caster for a clamped time. A second cast while that runner exists destroys it instead of
 * starting a new one. The runner keeps a static pawn-to-runner map, and the spell reads it through
 * Has to choose between starting and ending and to loosen CanCast. Both start and end reach
 * clients through SvDisguise, which packs the pawn's netId, the duration and an on flag into the
 * Quaternion of RpcPlayEffect. The overridden handler unpacks them and starts or stops the local
 * hiding and the effect.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Disguise. A duration spell: [R] puts Zora in disguise and hides her
    /// while it lasts. [R] again ends it early.</summary>
    public class ZoraDisguiseSpell : Spell
    {
        private const SpellEffectType ZoraDisguiseEffect = (SpellEffectType)Fx.ZoraDisguiseCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        /// <summary>Turning it off goes through the whole spell (it has to be selectable
        /// while a disguise is running), but it must not start the cooldown.</summary>
        public override bool CanCast()
        {
            // While the caster's pawn has a running disguise on the server, only casting, cooldown
            // and initialization are checked, so the recast that ends it can get through;
            // otherwise the normal checks apply.
            if (NetworkServer.active && NetworkcasterIdentity != null &&
                ZoraDisguiseRunner.Has(NetworkcasterIdentity.GetComponent<Pawn>()))
                return !isCasting && !IsOnCooldown && isInitialized;

            return base.CanCast();
        }

        private readonly FreeRecast free = new FreeRecast();

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            free.Restore(this);
        }

        public override void OnSpellActivate()
        {
            // The recast state is saved before the base activation runs. On the ending path Keep
            // is called, and Restore runs later in OnSpellDeactivate, which is how the early end
            // stays clear of the cooldown described above.
            free.Save(this);
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                if (ZoraDisguiseRunner.Has(casterPawn))
                {
                    ZoraDisguiseRunner.End(casterPawn);
                    free.Keep(this);
                    return;
                }

                // The configured length is held to 1-120 s, so a setting of 0 gives a 1 s disguise
                // and 300 gives 120 s.
                float seconds = Mathf.Clamp(Cfg.ZoraDisguiseSeconds.Value, 1f, 120f);
                ZoraDisguiseRunner.Begin(this, casterPawn, seconds);
            }
            catch (System.Exception e) { Plugin.Log.LogError("Disguise failed: " + e); }
        }

        /// <summary>Every client shows the disguise while it lasts.</summary>
        public void SvDisguise(Pawn pawn, float seconds, bool on)
        {
            // The Quaternion is only a carrier: x holds the pawn's netId, y the seconds, and z is
            // 1 for on and 0 for off.
            RpcPlayEffect(ZoraDisguiseEffect, pawn.transform.position,
                new Quaternion(pawn.netId, seconds, on ? 1f : 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == ZoraDisguiseEffect)
            {
                var pawn = HermioneShared.ById(rotation.x);
                if (pawn == null) return;

                // A z above 0.5 reads as the on flag; the off message sent from the runner carries
                // 0 seconds.
                if (rotation.z > 0.5f)
                {
                    // Only the disguised player's own client hides them locally, for the duration
                    // carried in y, while every client runs the visual effect.
                    if (pawn.isLocalPlayer) LocalHide.Add(pawn, "ZoraDisguise", rotation.y);
                    ZoraDisguiseFx.Begin(pawn, rotation.y);
                    Fx.PlaySound(spellData != null ? spellData.startEvent : new FMODUnity.EventReference(), position);
                }
                else
                {
                    if (pawn.isLocalPlayer) LocalHide.Remove(pawn, "ZoraDisguise");
                    ZoraDisguiseFx.End(pawn);
                }
                return;
            }
            // Any other effect type goes to the base handler.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Server-side timer object for one disguise, with one GameObject per cast; destroying it, by
    /// any route, is what ends the disguise.
    /// </summary>
    internal class ZoraDisguiseRunner : MonoBehaviour
    {
        private static readonly Dictionary<Pawn, ZoraDisguiseRunner> Active =
            new Dictionary<Pawn, ZoraDisguiseRunner>();

        private const string Key = "ZoraDisguise";

        private ZoraDisguiseSpell spell;
        private Pawn pawn;
        private float until;

        public static bool Has(Pawn p)
        {
            ZoraDisguiseRunner r;
            return p != null && Active.TryGetValue(p, out r) && r != null;
        }

        public static void Begin(ZoraDisguiseSpell spell, Pawn pawn, float seconds)
        {
            var r = new GameObject("MOD_ZoraDisguise").AddComponent<ZoraDisguiseRunner>();
            r.spell = spell; r.pawn = pawn;
            r.until = Time.time + seconds;
            // Registering replaces any earlier runner for the same pawn, and OnDestroy removes the
            // entry only if it still points at this runner.
            Active[pawn] = r;

            PlayerHide.Hide(pawn, Key);
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;

            spell.SvDisguise(pawn, seconds, true);
            Plugin.Log.LogInfo($"Disguise for {seconds:0}s.");
        }

        public static void End(Pawn p)
        {
            ZoraDisguiseRunner r;
            if (p != null && Active.TryGetValue(p, out r) && r != null)
                Destroy(r.gameObject);
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // The disguise ends when the server stops, when the pawn is gone or dead, or when time
            // runs out; Destroy then leads to OnDestroy.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time > until)
                Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Unsubscribed here so round events no longer reach this runner.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;

            ZoraDisguiseRunner r;
            if (pawn != null && Active.TryGetValue(pawn, out r) && r == this) Active.Remove(pawn);

            if (pawn == null) return;
            // Showing the pawn and sending the off message happen on every way this runner is
            // destroyed: timeout, death, recast or a round change.
            PlayerHide.Show(pawn, Key);
            try { if (NetworkServer.active && spell != null) spell.SvDisguise(pawn, 0f, false); }
            catch (System.Exception) { }
        }
    }
}
