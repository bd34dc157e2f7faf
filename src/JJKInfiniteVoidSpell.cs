using System;
using System.Reflection;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Infinite Void: a dome that freezes every monster inside it. Server-side each monster in
    /// range goes through the same lock path the game's own lock spell uses, for a configured
    /// length. Client-side the dome is shown.
    /// </summary>
    public class JJKInfiniteVoidSpell : LockSpell
    {
        /// <summary>
        /// The cast event is read by reflection and raised by hand, and the charge spent by hand,
        /// because this override does not call base.OnSpellActivate.
        /// </summary>
        private static readonly FieldInfo OnSpellCastField = AccessTools.Field(typeof(Spell), "OnSpellCast");

        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
                if (GameParts.LockDonor != null)
                {
                    // Copies the lock spell's serialized settings from a donor instance, only on
                    // the first Awake when spellData was unset.
                    Registry.CopyDeclaredSerializedFields(typeof(LockSpell), GameParts.LockDonor, this);
                }
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            Vector3 position = default(Vector3);
            Quaternion rotation = default(Quaternion);
            try
            {
                SetCastData();
                // Raise the game's cast event, as a normal cast would.
                Action<Spell> onSpellCast = OnSpellCastField != null ? OnSpellCastField.GetValue(null) as Action<Spell> : null;
                if (onSpellCast != null)
                {
                    onSpellCast(this);
                }
                // Spend the cast's charge, as a normal cast would.
                SetCurrentCharges(currentCharges - Mathf.Max(1, spellData != null ? spellData.chargePerCast : 1));

                GetSpawnPositionRotation(ref position, ref rotation);
                RpcPlayEffect(default(SpellEffectType), position, rotation);

                // The cast event and effect still go out with no caster; only the freeze needs the
                // caster's position.
                if (casterPawn == null)
                {
                    return;
                }
                Vector3 center = casterPawn.transform.position;
                float radius = Mathf.Max(1f, Cfg.VoidRadius.Value);
                float seconds = Mathf.Max(1f, Cfg.VoidFreezeSeconds.Value);
                // Set before the loop so every ProcessNpcLock in this cast uses the configured
                // length.
                this.lockDuration = seconds;

                // Same lock path the lock spell uses on nearby NPCs.
                int frozen = 0;
                foreach (NpcBehaviour npc in Combat.FindEnemies(center, radius))
                {
                    // Monsters without a network identity cannot go through the lock path and are
                    // not counted.
                    if (npc.netIdentity == null)
                    {
                        continue;
                    }
                    ProcessNpcLock(npc.netIdentity, npc);
                    frozen++;
                }

                // The quaternion is only a carrier for the rpc: x is radius, y is seconds, and it
                // is not a rotation.
                RpcPlayEffect(Fx.VoidDome, center, new Quaternion(radius, seconds, 0f, 0f));
                Plugin.Log.LogInfo("Infinite Void froze " + frozen + " monster(s) within " + radius + "m for " + seconds + "s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Infinite Void failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == Fx.VoidDome)
            {
                // The radius rides in x and the freeze length in y.
                Fx.DomainDome(DomainStyle.InfiniteVoid, position, null, rotation.x, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.customEvent : default, position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
