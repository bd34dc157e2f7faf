/*
 * Strikes the first monster under the crosshair and, if it survives, holds it for the configured
 * seconds. The server does the cast, damage and hold, then sends one effect RPC. That RPC carries
 * the target's netId, the effect duration and the sword count, which each client draws around the
 * target.
 */
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Strikes the monster under the crosshair and holds it inside a ring
    /// of 6 to 32 swords for a while.
    /// </summary>
    public class ByakuyaSenkeiSpell : YAPYAP.Spell
    {
        private const int SenkeiFx = Fx.ByakuyaSenkeiCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!Mirror.NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 eye, aim;
                PokeAim.Get(casterPawn, out eye, out aim);
                YAPYAP.NpcBehaviour target = Combat.CastForMonster(NetworkcasterIdentity, netIdentity,
                    eye, aim, Mathf.Clamp(Cfg.ByakuyaSenkeiRange.Value, 2f, 60f), 0.8f).Npc;
                // With no monster hit, the cast is refunded and nothing else happens.
                if (target == null) { ToshiroKit.Refund(this, "Senkei", "no monster under the crosshair"); return; }
                float seconds = Mathf.Clamp(Cfg.ByakuyaSenkeiSeconds.Value, 0.5f, 60f);
                ToshiroKit.Hit(target, Cfg.ByakuyaSenkeiEnemyDamage.Value, Vector3.up, 0f, NetworkcasterIdentity, true);
                // The hold is tried only if the monster survived the hit. The key includes its
                // netId, so each monster gets its own entry.
                bool trapped = !target.IsKilled &&
                    NpcHold.Add(target, "ByakuyaSenkei#" + target.netId, seconds);
                // A failed or skipped hold still plays a short 0.8 second effect, and the sword
                // count is clamped to 6–32.
                RpcPlayEffect((YAPYAP.SpellEffectType)SenkeiFx, target.transform.position,
                    new Quaternion(target.netId, trapped ? seconds : 0.8f,
                        Mathf.Clamp(Cfg.ByakuyaSenkeiSwords.Value, 6, 32), 0f));
                Plugin.Log.LogInfo("Senkei " + (trapped ? "trapped" : "struck") + " " + target.name + ".");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Senkei failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == SenkeiFx)
            {
                // netId and sword count arrive as floats and are rounded back to integers.
                Fx.ByakuyaSenkei((uint)Mathf.RoundToInt(rotation.x), position, rotation.y,
                    Mathf.RoundToInt(rotation.z));
                Fx.PlaySound(spellData == null
                    ? default(FMODUnity.EventReference) : spellData.castEvent, position);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
