/*
 * The server clamps the duration and speed multiplier and sends one effect carrying both; each
 * client draws the dash visual, and only the caster's own client applies the speed and stamina
 * boosts. A speed setting of 10 is sent as 6.
 */
using System;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Yuta (Cursed Wand No. 8) – Yuta's Dash (雷電).</summary>
    /// <remarks>
    /// The caster moves faster for a while. The boost is applied on the caster's own client
    /// through <c>SpeedBoost</c> and <c>StaminaBoost</c>.
    /// </remarks>
    public class YutaDashSpell : Spell
    {
        /// <summary>Instant: it's applied when the casting animation lands.</summary>
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate(); // plays ActionEvent ("Cast")
            if (!NetworkServer.active || casterPawn == null)
                return;
            try
            {
                float seconds = Mathf.Clamp(Cfg.YutaDashDuration.Value, 1f, 300f);
                // The lower bound of 1 means the boost never slows the caster.
                float mult = Mathf.Clamp(Cfg.YutaDashSpeed.Value, 1f, 6f);
                // Duration in x, multiplier in y.
                RpcPlayEffect((SpellEffectType)Fx.YutaDashCode, casterPawn.transform.position,
                    new Quaternion(seconds, mult, 0f, 0f));
                Plugin.Log.LogInfo("Dash: x" + mult.ToString("0.#") + " speed for " + seconds.ToString("0") + "s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Dash failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.YutaDashCode)
            {
                Pawn caster = casterIdentity != null ? casterIdentity.GetComponent<Pawn>() : null;
                if (caster != null)
                {
                    // Other clients only show the visual; the boosts run on the caster's own
                    // client.
                    if (caster.isLocalPlayer)
                    {
                        // Passes the multiplier (y) before the duration (x).
                        SpeedBoost.Apply(caster, "YutaDash", rotation.y, rotation.x);
                        StaminaBoost.Apply(caster, rotation.x);
                    }
                    Fx.YutaDash(caster, rotation.x);
                }
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
