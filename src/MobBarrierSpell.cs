/*
 * On the server, gives the caster and each player found near them a timed shield, then sends a
 * barrier effect to clients for every pawn shielded. The effect packs the shielded pawn's netId
 * and the duration into the x and y of the RPC's rotation quaternion. The client-side override
 * unpacks these for its own code and passes any other effect code to the base handler.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Barrier for whoever cast it and the players around them.
    /// </summary>
    public class MobBarrierSpell : Spell
    {
        private const int BarrierCode = Fx.MobBarrierCode;

        public override bool IsInstantCast => true;

        /// <summary>
        /// spellData is loaded from SpellDataStore only when none is assigned, and this happens
        /// before base.Awake runs.
        /// </summary>
        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }

            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients, and casts with no caster pawn, stop here; shields and the RPC come only
            // from the server.
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                // Config values are clamped, so a duration of 0 becomes 0.5 s and 100 becomes 60
                // s, and the radius stays within 0 to 50.
                float seconds = Mathf.Clamp(Cfg.MobBarrierSeconds.Value, 0.5f, 60f);
                float radius = Mathf.Clamp(Cfg.MobBarrierRadius.Value, 0f, 50f);

                int given = 0;
                // The search uses at least 0.1 even when the radius is 0, and the check below then
                // keeps only the caster.
                foreach (Pawn pawn in JinwooKit.PlayersNear(casterPawn.transform.position, Mathf.Max(0.1f, radius)))
                {
                    // Radius 0 covers only the caster.
                    if (pawn != casterPawn && radius <= 0f)
                    {
                        continue;
                    }

                    PlayerShield.Add(pawn, "MobBarrier", seconds);
                    // The netId goes out as a float in rotation.x and is read back with
                    // RoundToInt; the duration rides in rotation.y.
                    RpcPlayEffect((SpellEffectType)BarrierCode, pawn.transform.position,
                        new Quaternion((float)pawn.netId, seconds, 0f, 0f));
                    given += 1;
                }

                Plugin.Log.LogInfo(string.Format("Barrier on {0} player(s) for {1:0.#}s.", given, seconds));
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Barrier failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Any other code falls through to the base handler, so ordinary spell effects still
            // play.
            if ((int)effectType == BarrierCode)
            {
                Pawn pawn = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (pawn != null)
                {
                    MobFx.Barrier(pawn, rotation.y);
                }

                Fx.PlaySound(spellData != null ? spellData.castEvent : default(FMODUnity.EventReference), position);
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }
}
