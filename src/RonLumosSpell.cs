/*
 * Instant spell whose server side only broadcasts one effect carrying a highlight radius and a
 * duration of at least 1 s. Every client lights the wand for that duration. Only the caster's own
 * client also shows highlights within the radius around the cast position.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class RonLumosSpell : Spell
    {
        private const int LumosFx = 7402;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!Mirror.NetworkServer.active) return;
            float duration = Mathf.Max(1f, Cfg.LumosDuration.Value);
            // Falls back to the spell object's own position when there is no caster pawn.
            var position = casterPawn != null ? casterPawn.transform.position : transform.position;
            RpcPlayEffect((SpellEffectType)LumosFx, position,
                new Quaternion(Cfg.LumosHighlightRadius.Value, duration, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == LumosFx)
            {
                var prop = GetComponent<NetworkPuppetWandProp>();
                // The light is anchored to the VFX tip if present, then the wand tip, or this
                // transform when there is no wand prop.
                Fx.LumosLight(prop != null ? (prop.VFXTip != null ? prop.VFXTip : prop.WandTip) : transform, rotation.y);
                // Highlights show only on the client that owns the casting identity.
                if (NetworkcasterIdentity != null && NetworkcasterIdentity.isLocalPlayer)
                    Fx.LumosHighlights(position, rotation.x, rotation.y);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
