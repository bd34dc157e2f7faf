/*
 * Casts an instant ice bridge along the caster's aim. Only the server does the work: it flattens
 * the aim, limits its pitch to a configured slope, shortens the span to the open distance ahead,
 * and sends one effect RPC. That RPC's quaternion carries direction, width, duration and length.
 * Each client decodes it, builds the bridge with GrayFx.Bridge and plays the cast sound.
 */
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Ice Make: Bridge.</summary>
    public class GrayBridgeSpell : Spell
    {
        private const int BridgeCode = Fx.GrayBridgeCode;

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
                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                Transform t = casterPawn.transform;

                Vector3 forward = JinwooKit.Flat(dir);
                // Aiming straight up or down flattens to almost nothing, so the body's facing is
                // used instead.
                if (forward.sqrMagnitude < 0.0001f) forward = JinwooKit.Flat(t.forward);
                forward.Normalize();

                float lift = Mathf.Clamp(Cfg.GrayBridgeMaxSlope.Value, 0f, 60f);
                // Pitch is the aim's elevation in degrees, limited to ±lift. For example, dir.y
                // 0.7 gives about 44.4°, which a 30° slope limit cuts to 30°.
                float pitch = Mathf.Clamp(Mathf.Asin(Mathf.Clamp(dir.y, -1f, 1f)) * Mathf.Rad2Deg, -lift, lift);
                Vector3 deck = (forward * Mathf.Cos(pitch * Mathf.Deg2Rad) + Vector3.up * Mathf.Sin(pitch * Mathf.Deg2Rad)).normalized;

                Vector3 start = t.position + forward * 0.35f + Vector3.up * 0.02f;
                float length = Mathf.Clamp(Cfg.GrayBridgeLength.Value, 2f, 40f);
                // The span is probed from half a metre above the start and kept between 1.5 m and
                // the configured length, so a nearby wall still leaves a short bridge.
                length = Mathf.Clamp(Combat.FreeDistance(start + Vector3.up * 0.5f, deck, length, 0.3f, t), 1.5f,
                    Mathf.Clamp(Cfg.GrayBridgeLength.Value, 2f, 40f));

                float seconds = Mathf.Clamp(Cfg.GrayBridgeSeconds.Value, 2f, 120f);
                float width = Mathf.Clamp(Cfg.GrayBridgeWidth.Value, 0.6f, 5f);
                // Deck is unit length, so scaling it by width lets its magnitude carry the width.
                // W packs whole seconds times 100 plus length: 30 s and 12.5 m become 3012.5.
                // Length is at most 40, so it stays below 100 and never spills into the seconds
                // part.
                RpcPlayEffect((SpellEffectType)BridgeCode, start,
                    new Quaternion(deck.x * width, deck.y * width, deck.z * width,
                        Mathf.Floor(seconds) * 100f + length));
                Plugin.Log.LogInfo(string.Format("Ice Make: Bridge, {0:0.#} m for {1:0}s.", length, seconds));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Ice Make: Bridge failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == BridgeCode)
            {
                // Reverses the packing: 3012.5 gives 30 seconds and 12.5 m.
                float seconds = Mathf.Floor(rotation.w / 100f);
                float length = rotation.w - seconds * 100f;
                Transform avoid = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
                Vector3 deck = new Vector3(rotation.x, rotation.y, rotation.z);
                float width = Mathf.Clamp(deck.magnitude, 0.6f, 5f);
                // A near-zero vector has no usable direction, so world forward stands in.
                GrayFx.Bridge(position, deck.sqrMagnitude > 0.000001f ? deck.normalized : Vector3.forward,
                    length, width, seconds, avoid);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default(FMODUnity.EventReference), position);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
