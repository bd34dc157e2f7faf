/*
 * Puts enemies around the caster to sleep, all decided on the server. Each enemy within the
 * configured radius that is alive, not protected and accepted by NpcHold is held for the
 * configured seconds. The server sends one sleep effect per held enemy, then one concert effect at
 * the caster. Each client's RPC handler plays notes, rings and sound from numbers packed into the
 * Quaternion argument, which carries four plain values rather than a rotation.
 */
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Everybody sing. Hold enemies without harming anyone.
    /// </summary>
    public class BrookConcertSpell : YAPYAP.Spell
    {
        private const int ConcertFx = Fx.BrookConcertCode;
        private const int SleepFallFx = Fx.BrookSleepCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server picks who falls asleep, and clients see the result only through the
            // RPCs below. Any exception is logged rather than thrown.
            if (!Mirror.NetworkServer.active || casterPawn == null) return;
            try
            {
                float radius = Mathf.Clamp(Cfg.BrookConcertRadius.Value, 3f, 80f);
                float hold = Mathf.Clamp(Cfg.BrookConcertSleepSeconds.Value, 1f, 60f);
                Vector3 center = casterPawn.transform.position;
                int n = 0;
                foreach (YAPYAP.NpcBehaviour npc in Combat.FindEnemies(center, radius))
                {
                    if (npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc)) continue;
                    // An enemy that NpcHold refuses gets no sleep effect and is not counted in n.
                    if (!NpcHold.Add(npc, "BrookConcert", hold)) continue;
                    // Packs the enemy's netId as x and the hold time as y for the client sleep
                    // effect.
                    RpcPlayEffect((YAPYAP.SpellEffectType)SleepFallFx, npc.transform.position,
                        new Quaternion(npc.netId, hold, 0f, 0f));
                    n++;
                }
                // Sent once after the loop even when no enemy was held, so the concert still
                // plays. x is the radius, y the hold time and z the caster's netId.
                RpcPlayEffect((YAPYAP.SpellEffectType)ConcertFx, center,
                    new Quaternion(radius, hold, casterPawn.netId, 0f));
                Plugin.Log.LogInfo($"Soul King Concert put {n} monster(s) to sleep.");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Soul King Concert failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case ConcertFx:
                {
                    // y = seconds, z = caster netId (mirror float id).
                    var caster = Who.Named(rotation.z, NetworkcasterIdentity != null
                        ? NetworkcasterIdentity.GetComponent<YAPYAP.Pawn>() : null);
                    // Notes last at most 8 seconds, so a 30 second hold still shows only 8 seconds
                    // of music.
                    Fx.BrookNotes(caster != null ? caster.transform : null, position,
                        Mathf.Min(rotation.y, 8f), 2f);
                    // Two rings at different heights spread out with the music.
                    LawKitFx.Ring(position + Vector3.up * 0.2f, Vector3.up,
                        new Color(1f, 0.85f, 0.45f, 1f), rotation.x, 1.6f, 0.25f);
                    // The second ring scales the radius value by 0.7, so a radius of 20 becomes
                    // 14.
                    LawKitFx.Ring(position + Vector3.up * 0.6f, Vector3.up,
                        new Color(0.75f, 0.6f, 1f, 1f), rotation.x * 0.7f, 2.2f, 0.18f);
                    Fx.PlaySound(spellData == null
                        ? default(FMODUnity.EventReference) : spellData.castEvent, position);
                    break;
                }
                case SleepFallFx:
                    // The float netId is rounded back to a uint before the hold time is passed
                    // along.
                    Fx.BrookSleep((uint)Mathf.RoundToInt(rotation.x), position, rotation.y);
                    break;
                default: base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation); break;
            }
        }
    }
}
