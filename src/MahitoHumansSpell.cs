/*
 * Summons a group of helpers in a fan ahead of the caster on the server, and returns the charge
 * when none could be placed. OnSpellActivate builds HelperArmySettings from clamped config values
 * plus fixed timing and layout values. It then passes them to HelperArmyRunner.Begin, with this
 * spell as the IHelperArmySpell. The Sv methods broadcast a helper's spot, dressing, hit and
 * removal as effect RPCs, each packing its data into a Quaternion that Fx.MahitoHandle reads on
 * clients.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Idle — Transfigured Humans. A small army of helpers rises in a fan in front of
    /// the caster and fights for a while. No room for them returns the charge.
    /// </summary>
    public class MahitoHumansSpell : Spell, IHelperArmySpell
    {
        public override bool IsInstantCast => true;

        const int HelperSpot = Fx.MahitoTossCode;
        const int HelperDress = Fx.MahitoBruteCode;
        const int HelperHit = Fx.MahitoBruteHitCode;
        const int HelperGone = Fx.MahitoBruteGoneCode;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            // Registers with MahitoSenderList.Mahito, as the other Mahito spells do.
            MahitoSenderList.Mahito.Add(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Count is clamped to 1..8, duration to 3..300 and scale to 0.5..2. Damage values
                // are floored at 0 and HitsToBreak at 1.
                HelperArmySettings settings = new HelperArmySettings
                {
                    Label = "Transfigured Humans",
                    Count = Mathf.Clamp(Cfg.MahitoHumansCount.Value, 1, 8),
                    Duration = Mathf.Clamp(Cfg.MahitoHumansDuration.Value, 3f, 300f),
                    Damage = Mathf.Max(0, Cfg.MahitoHumansDamage.Value),
                    PropDamage = Mathf.Max(0, Cfg.MahitoHumansPropDamage.Value),
                    HitsToBreak = Mathf.Max(1, Cfg.MahitoHumansHitsToBreak.Value),
                    OpenTime = 0.75f,
                    RiseTime = 1.1f,
                    FanDegrees = 60f,
                    Distances = new float[] { 4f, 3f, 2f },
                    Scale = Mathf.Clamp(Cfg.MahitoHumansSize.Value, 0.5f, 2f)
                };

                // A missing decoy prefab and a Begin result of 0 both count as nothing summoned.
                if (GameParts.DecoyPrefab == null
                    || HelperArmyRunner.Begin(this, settings, casterPawn, NetworkcasterIdentity) == 0)
                {
                    // Adds back at least one charge, or chargePerCast when larger, capped at
                    // MaxCharges. For example, 2 current, 1 per cast and a maximum of 3 gives 3.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogWarning("Transfigured Humans: no room for them here, charge returned.");
                }
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"Transfigured Humans failed: {ex}");
            }
        }

        /// <summary>
        /// The rise time and the caster's netId go in the Quaternion's x and y; without a caster
        /// the netId slot is 0.
        /// </summary>
        public void SvHelperSpot(Vector3 at, float riseAt)
            => RpcPlayEffect((SpellEffectType)HelperSpot, at,
                new Quaternion(riseAt, casterPawn != null ? casterPawn.netId : 0f, 0, 0));

        /// <summary>
        /// w carries a random value from 1 to 9998, since the upper bound of Random.Range for ints
        /// is exclusive.
        /// </summary>
        public void SvHelperDress(Pawn decoy, float duration, float rise)
            => RpcPlayEffect((SpellEffectType)HelperDress, decoy.transform.position,
                new Quaternion(decoy.netId, duration, rise, Random.Range(1, 9999)));

        /// <summary>
        /// The hit direction fills xyz, and w is unused.
        /// </summary>
        public void SvHelperHit(Vector3 at, Vector3 dir)
            => RpcPlayEffect((SpellEffectType)HelperHit, at, new Quaternion(dir.x, dir.y, dir.z, 0));

        public void SvHelperGone(uint decoyId, Vector3 at)
            => RpcPlayEffect((SpellEffectType)HelperGone, at, new Quaternion(decoyId, 0, 0, 0));

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Effects that Fx.MahitoHandle does not consume fall through to the base handler.
            if (Fx.MahitoHandle(this, (int)effectType, position, rotation)) return;
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
