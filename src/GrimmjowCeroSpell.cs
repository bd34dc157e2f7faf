/*
 * Fires a straight beam from the wand tip toward the aim after a short charge. The server measures
 * the open range, schedules the damage through OrihimeLater for after the charge, and broadcasts
 * one effect RPC with the end point and packed charge and width. Clients rebuild the start point
 * themselves and draw the beam with its impact sound.
 */
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Grimmjow: Cero.</summary>
    public class GrimmjowCeroSpell : Spell
    {
        private const int CeroCode = Fx.GrimmjowCeroCode;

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

                NetworkIdentity caster = NetworkcasterIdentity;
                Vector3 tip;
                Vector3 start = PokeAim.WandTip(this, out tip)
                    ? tip
                    : OrihimeKit.Chest(casterPawn) + dir * 0.5f;
                float width = Mathf.Clamp(Cfg.GrimmjowCeroWidth.Value, 0.2f, 4f);
                // The range is probed from the aim origin rather than the beam start, and the end
                // point is at least 1 m out.
                float length = Combat.FreeDistance(origin, dir,
                    Mathf.Clamp(Cfg.GrimmjowCeroRange.Value, 3f, 80f), 0.3f, casterPawn.transform);
                Vector3 end = origin + dir * Mathf.Max(1f, length);
                float charge = Mathf.Clamp(Cfg.GrimmjowCeroChargeSeconds.Value, 0f, 3f);
                // The delegate captures the identity, start and end taken now. Damage lands after
                // the charge along the cast-time line, even if the caster moves.
                OrihimeLater.Run(charge, "Cero", delegate
                {
                    // The capsule runs from start to end with the configured width; each damage
                    // value is floored at 0.
                    var gathered = Combat.GatherCapsule(caster, start, end, width, false);
                    int todos = OrihimeKit.StrikeAll(gathered, null, caster, start,
                        Mathf.Max(0, Cfg.GrimmjowCeroEnemyDamage.Value),
                        Mathf.Max(0, Cfg.GrimmjowCeroPlayerDamage.Value),
                        Mathf.Max(0, Cfg.GrimmjowCeroPropDamage.Value), 18f);
                    Plugin.Log.LogInfo(string.Format("Cero hit {0} thing(s).", todos));
                });
                RpcPlayEffect((SpellEffectType)CeroCode, start,
                    new Quaternion(end.x, end.y, end.z, charge + Mathf.Round(width * 10f) * 10f));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Cero failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == CeroCode)
            {
                // From 150.8, ceroCarga becomes floor(15.08)/10 = 1.5, the width, and ceroAncho
                // becomes 150.8 − 150 = 0.8, the charge.
                float ceroCarga = Mathf.Floor(rotation.w / 10f) / 10f;
                float ceroAncho = rotation.w - Mathf.Floor(rotation.w / 10f) * 10f;
                // Clients recompute the start from the sent position rather than using it
                // directly.
                Vector3 inicio = PokeAim.StartPoint(this, position);
                Vector3 fin = new Vector3(rotation.x, rotation.y, rotation.z);
                Fx.GrimmjowCero(inicio, fin, ceroAncho, Mathf.Max(0.2f, ceroCarga),
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference),
                    Fx.GrimmjowRed, new Color(1f, 0.85f, 0.85f, 1f));
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
