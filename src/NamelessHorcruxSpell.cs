using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand {
    // Name Horcrux: leave a locket on the floor under you; casting again moves it (one locket at a time).
    public class NamelessHorcruxSpell : Spell {
        /// <summary>
        /// These ids go through the shared effect RPC and are handled here before the base handler,
        /// so they must not clash with other effect ids.
        /// </summary>
        private const int EffectNamelessHorcruxPlaced = Fx.NamelessHorcruxCode;
        private const int EffectNamelessHorcruxSaved = Fx.NamelessHorcruxSavedCode;
        private const int EffectNamelessHorcruxEnded = Fx.NamelessHorcruxEndCode;

        public override bool IsInstantCast {
            get { return true; }
        }

        protected override void Awake() {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate() {
            base.OnSpellActivate();
            // Only the server places the locket. Clients only play the effects.
            if (!NetworkServer.active || casterPawn == null) return;
            try {
                // no walkable floor under your feet to set the locket on -> give the mana back; nothing's been placed yet
                if (!Decoys.OnFloor(casterPawn.transform.position, 3f, out var stand)) {
                    NamelessShared.Refund(this, "Horcrux", "no walkable floor here to leave the locket on");
                    return;
                }

                // The log reads true as an existing locket having moved.
                bool moved = NamelessHorcruxRunner.Place(this, casterPawn, stand);
                Plugin.Log.LogInfo(moved ? "Horcrux: the locket moved here." : "Horcrux: a locket was left here.");
            } catch (System.Exception e) { Plugin.Log.LogError("Horcrux failed: " + e); }
        }

        // server side: these send the effects to every client
        public void SvPlace(int castId, uint pawnId, Vector3 at) {
            // Slots: x = castId, y = pawnId.
            RpcPlayEffect((SpellEffectType)EffectNamelessHorcruxPlaced, at, new Quaternion(castId, pawnId, 0f, 0f));
        }

        public void SvSaved(int castId, uint pawnId, Vector3 deathAt, Vector3 locket) {
            // The position carries the death point, and y, z, w carry the locket's position.
            RpcPlayEffect((SpellEffectType)EffectNamelessHorcruxSaved, deathAt, new Quaternion(castId, locket.x, locket.y, locket.z));
        }

        public void SvEnd(int castId) {
            RpcPlayEffect((SpellEffectType)EffectNamelessHorcruxEnded, Vector3.zero, new Quaternion(castId, 0f, 0f, 0f));
        }

        /// <summary>
        /// Client side: unpacks the slots the Sv methods filled and rounds ids back to integers.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation) {
            int t = (int)effectType;
            if (t == EffectNamelessHorcruxPlaced) {
                int castId = Mathf.RoundToInt(rotation.x);
                uint pawnId = (uint)Mathf.RoundToInt(rotation.y);
                var at = position;
                Fx.NamelessHorcrux(castId, pawnId, at, spellData != null ? spellData.castEvent : default);
                return;
            }
            if (t == EffectNamelessHorcruxSaved) {
                int castId = Mathf.RoundToInt(rotation.x);
                var pos = position;
                var locket = new Vector3(rotation.y, rotation.z, rotation.w);
                Fx.NamelessHorcruxSaved(castId, pos, locket, spellData != null ? spellData.castEvent : default);
                return;
            }
            if (t == EffectNamelessHorcruxEnded) { Fx.NamelessHorcruxEnd(Mathf.RoundToInt(rotation.x)); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
