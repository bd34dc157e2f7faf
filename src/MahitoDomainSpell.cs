/*
 * Runs a server-side timed area at the caster's position that transfigures enemies found inside
 * it. On activation the server clamps radius and duration from config, spawns a MahitoDomainRunner
 * to own the area, and sends an effect RPC that packs radius, seconds, caster netId and a cast id
 * into a Quaternion for clients. The runner scans for enemies every half second and hands each new
 * one to MahitoTransfigRunner, recording a value per enemy. If the runner is destroyed while its
 * early flag is still set, it shortens every recorded transfiguration and sends the closing effect
 * with the cast id. Expiry and round events clear the flag first, so they close quietly.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Idle — Self-Embodiment of Perfection. A bubble laid where the caster stands that
    /// holds for a while. Enemies inside it are transfigured; a bubble that closes before
    /// its time shortens what it changed.
    /// </summary>
    public class MahitoDomainSpell : Spell
    {
        public override bool IsInstantCast => true;

        /// <summary>
        /// Effect codes shared with Fx. The opened code also triggers the custom sound in the RPC
        /// handler, and the runner sends the closed code when it closes early.
        /// </summary>
        internal const int PerfectionOpened = Fx.MahitoDomainCode;
        internal const int PerfectionClosed = Fx.MahitoDomainEndCode;

        /// <summary>
        /// Static counter shared by every instance of the spell, giving each cast an id that
        /// travels with both the opening and the closing effect.
        /// </summary>
        static int casts;

        protected override void Awake()
        {
            // Fills spellData from the store when it is still empty, before base.Awake runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            // Registers with MahitoSenderList.Mahito, which the runner later uses to send the
            // closing effect.
            MahitoSenderList.Mahito.Add(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server builds the area; clients see it only through the effect RPC.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Config values are clamped, so a radius of 100 becomes 40 and a duration of 1
                // becomes 2.
                float radius = Mathf.Clamp(Cfg.MahitoDomainRadius.Value, 3f, 40f);
                float seconds = Mathf.Clamp(Cfg.MahitoDomainSeconds.Value, 2f, 120f);
                Vector3 center = casterPawn.transform.position;
                // Pre-increment, so ids start at 1. Once the counter reaches 8000000 it resets to
                // 0, and the next cast gets 1 again.
                int id = ++casts;
                if (casts >= 8000000) casts = 0;

                new GameObject("MOD_MahitoDomain")
                    .AddComponent<MahitoDomainRunner>()
                    .Init(this, casterPawn, NetworkcasterIdentity, center, radius, seconds, id);

                // The Quaternion is used only as four floats: radius, seconds, caster netId and
                // cast id.
                RpcPlayEffect((SpellEffectType)PerfectionOpened, center,
                    new Quaternion(radius, seconds, casterPawn.netId, id));
                Plugin.Log.LogInfo($"Self-Embodiment of Perfection: {radius:0}m for {seconds:0}s.");
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"Self-Embodiment of Perfection failed: {ex}");
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // The opening sound plays before Fx.MahitoHandle sees the effect. A null spellData
            // falls back to a default event.
            if ((int)effectType == PerfectionOpened)
                Fx.PlaySound(spellData != null ? spellData.customEvent : default, position);
            // A true result means Fx.MahitoHandle consumed the code, so the base handler is
            // skipped.
            if (Fx.MahitoHandle(this, (int)effectType, position, rotation)) return;
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Server owner of the bubble. The aura and the chanting are the client's.</summary>
    class MahitoDomainRunner : MonoBehaviour
    {
        /// <summary>
        /// Every live runner, so the static EndAll can reach them from a round event.
        /// </summary>
        static readonly List<MahitoDomainRunner> Running = new List<MahitoDomainRunner>();
        /// <summary>
        /// Makes sure the round handlers are subscribed only once across all runners.
        /// </summary>
        static bool hooked;

        MahitoDomainSpell spell;
        YAPYAP.Pawn caster;
        NetworkIdentity casterId;
        int castId;
        Vector3 center;
        float radius;
        /// <summary>
        /// Absolute Time.time at which the area expires.
        /// </summary>
        float until;
        float next;
        /// <summary>
        /// Starts true, so any destruction not explicitly cleared (dead caster, missing spell, scan
        /// error) counts as an early close in OnDestroy.
        /// </summary>
        bool early = true;
        /// <summary>
        /// Enemies already handed to MahitoTransfigRunner, each mapped to the value later passed to
        /// ShortenTo: 0 when Begin reported became, otherwise its restore value.
        /// </summary>
        readonly Dictionary<YAPYAP.NpcBehaviour, float> caught = new Dictionary<YAPYAP.NpcBehaviour, float>();

        public void Init(MahitoDomainSpell spell, YAPYAP.Pawn caster, NetworkIdentity casterId, Vector3 center, float radius, float duration, int castId)
        {
            this.spell = spell;
            this.caster = caster;
            this.casterId = casterId;
            this.castId = castId;
            this.center = center;
            this.radius = radius;
            this.until = Time.time + duration;
            // The first scan comes 0.4 s after the cast; later scans come every 0.5 s.
            this.next = Time.time + 0.4f;
            Running.Add(this);
            if (!hooked) { hooked = true; RoundEvents.Started += EndAll; RoundEvents.Ended += EndAll; }
        }

        // Round start and end close every bubble quietly.
        static void EndAll()
        {
            // Iterates a snapshot of Running, because OnDestroy removes runners from that list.
            foreach (MahitoDomainRunner r in Running.ToArray())
            {
                if (r == null) continue;
                // Clearing early first keeps OnDestroy from shortening transfigurations or sending
                // the closing effect.
                r.early = false;
                Destroy(r.gameObject);
            }
        }

        void Update()
        {
            // Losing server status ends the runner quietly.
            if (!NetworkServer.active) { early = false; Destroy(gameObject); return; }
            if (caster == null || caster.IsDead || spell == null) { Destroy(gameObject); return; }
            // Normal expiry is not early, so the transfigurations are left to their own timing.
            if (Time.time >= until) { early = false; Destroy(gameObject); return; }
            if (Time.time < next) return;
            next = Time.time + 0.5f;

            try
            {
                // No new bodies in the last half second — nothing would be left to burst them.
                float remaining = until - Time.time;
                // For example, with until at 20.0 and Time.time at 19.7, remaining is 0.3 and the
                // scan is skipped.
                if (remaining < 0.5f) return;

                int endDamage = Mathf.Max(0, Cfg.MahitoDomainEndDamage.Value);

                foreach (YAPYAP.NpcBehaviour npc in Combat.FindEnemies(center, radius))
                {
                    // Skips protected NPCs and ones already caught, so this area hands each enemy
                    // to Begin at most once.
                    if (npc == null || Combat.IsProtectedNpc(npc) || caught.ContainsKey(npc)) continue;
                    // The time left in the area and the floored end damage are passed to Begin.
                    // Only a true result records the enemy.
                    if (MahitoTransfigRunner.Begin(spell, casterId, npc, remaining, endDamage,
                        out bool became, out float restore))
                        caught[npc] = became ? 0f : restore;
                }
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"Self-Embodiment of Perfection failed: {ex}");
                // An exception ends the area with early still set, so it closes as an early close.
                Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            // Leaves Running first, so a later EndAll no longer sees this runner.
            Running.Remove(this);
            // Only a cast that is still running got ended before its time.
            if (!early) return;
            // Each caught enemy is shortened to its recorded value, which is 0 for the ones that
            // became.
            foreach (KeyValuePair<YAPYAP.NpcBehaviour, float> kv in caught)
                MahitoTransfigRunner.ShortenTo(kv.Key, kv.Value);
            MahitoSenderList.Mahito.Send(spell, MahitoDomainSpell.PerfectionClosed, Vector3.zero,
                new Quaternion(castId, 0, 0, 0));
            Plugin.Log.LogInfo("Self-Embodiment of Perfection closed early.");
        }
    }
}
