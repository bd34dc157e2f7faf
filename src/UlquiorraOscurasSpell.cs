using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Cero Oscuras: an instant, enormous dark beam along a line — everything that isn't a wall is destroyed.</summary>
    public class UlquiorraOscurasSpell : Spell
    {
        /// <summary>
        /// The cast and the RPC handler both match on this value to pick the beam effect.
        /// </summary>
        private const SpellEffectType OscurasEffect = (SpellEffectType)Fx.UlquiorraOscurasCode;

        public override bool IsInstantCast
        {
            get
            {
                return true;
            }
        }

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
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                Vector3 origin;
                Vector3 dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                NetworkIdentity caster = NetworkcasterIdentity;

                Vector3 wandTip;
                // Starts at the wand tip when there is one, else half a metre ahead of the chest.
                Vector3 start = PokeAim.WandTip(this, out wandTip) ? wandTip : OrihimeKit.Chest(casterPawn) + dir * 0.5f;
                float width = Mathf.Clamp(Cfg.UlquiorraOscurasWidth.Value, 0.3f, 5f);
                float range = Mathf.Clamp(Cfg.UlquiorraOscurasRange.Value, 3f, 80f);
                float endDist = Combat.FreeDistance(origin, dir, range, 0.3f, casterPawn.transform);
                // The end is measured from the aim origin, never less than 1 m out, while the beam
                // is drawn from start.
                Vector3 end = origin + dir * Mathf.Max(1f, endDist);

                // A moment's charge before the beam strikes.
                float charge = Mathf.Clamp(Cfg.UlquiorraOscurasChargeSeconds.Value, 0f, 3f);
                OrihimeLater.Run(charge, "Cero Oscuras", delegate()
                {
                    // The capsule is gathered when the beam strikes, so whatever is on the line
                    // then is hit; start and end were fixed at cast.
                    System.Collections.Generic.List<Combat.Victim> cols = Combat.GatherCapsule(caster, start, end, width, false);
                    int hit = OrihimeKit.StrikeAll(cols, null, caster, start,
                        Mathf.Max(0, Cfg.UlquiorraOscurasEnemyDamage.Value),
                        Mathf.Max(0, Cfg.UlquiorraOscurasPlayerDamage.Value),
                        Mathf.Max(0, Cfg.UlquiorraOscurasPropDamage.Value),
                        30f);
                    Plugin.Log.LogInfo(string.Format("Cero Oscuras hit {0} thing(s).", hit));
                });

                // rotation.w carries the width in tenths, times ten, plus the charge time (under ten
                // seconds) as the remainder — one RPC, no string parsing.
                RpcPlayEffect(OscurasEffect, start, new Quaternion(end.x, end.y, end.z, charge + Mathf.Round(width * 10f) * 10f));
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Cero Oscuras failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == OscurasEffect)
            {
                // The tens and up hold the width in tenths; the remainder is the charge time.
                // The rest of the rotation is the end of the beam.
                float width = Mathf.Floor(rotation.w / 10f) / 10f;
                // Example: 150.8 gives width 15 / 10 = 1.5 and charge about 0.8.
                float charge = rotation.w - Mathf.Floor(rotation.w / 10f) * 10f;
                Vector3 s = PokeAim.StartPoint(this, position);
                Vector3 e = new Vector3(rotation.x, rotation.y, rotation.z);
                // The 0.3 floor matches the lower clamp used when casting.
                Fx.UlquiorraOscuras(s, e, charge, Mathf.Max(0.3f, width), (spellData != null ? spellData.impactEvent : default(EventReference)));
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }
}
