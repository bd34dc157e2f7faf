using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Prominence Burn.
    ///
    /// Todoroki spreading a wide burst of flame of his own: a cone of fire that rolls
    /// forward, reaching the near edge first and the far edge last. Against a group this
    /// is the move - one cast scatters them before they reach you.
    /// </summary>
    public class TodorokiBurnSpell : Spell
    {
        private const SpellEffectType BurnEffect = (SpellEffectType)Fx.TodorokiBurnCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (this.spellData == null)
                this.spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();

            if (!NetworkServer.active || this.casterPawn == null)
                return;

            try
            {
                Vector3 eye, fwd;
                PokeAim.Get(this.casterPawn, out eye, out fwd);
                Vector3 fwd2 = DomainHelpers.Flat(fwd);
                if (fwd2.sqrMagnitude < 0.0001f)
                    fwd2 = this.casterPawn.transform.forward;
                fwd2.Normalize();

                float radius = Mathf.Clamp(Cfg.TodorokiBurnRadius.Value, 1f, 30f);
                // The config gives the full angle and the test uses half of it. 360 becomes 180,
                // which lets every direction through.
                float halfAngle = Mathf.Clamp(Cfg.TodorokiBurnAngle.Value, 10f, 360f) * 0.5f;
                float spread = Mathf.Clamp(Cfg.TodorokiBurnSpreadSeconds.Value, 0.05f, 3f);
                Vector3 origin = this.casterPawn.transform.position + Vector3.up;
                Mirror.NetworkIdentity caster = NetworkcasterIdentity;

                // The flame reaches the near ring first. Farther edges are struck when the
                // fire gets there, through a one-shot later, so there is no thread per hit.
                int npcD = Mathf.Max(0, Cfg.TodorokiBurnEnemyDamage.Value);
                int plD = Mathf.Max(0, Cfg.TodorokiBurnPlayerDamage.Value);
                int prD = Mathf.Max(0, Cfg.TodorokiBurnPropDamage.Value);
                float force = Mathf.Clamp(Cfg.TodorokiBurnForce.Value, 0f, 80f);
                foreach (Combat.Victim v in LawKit.Around(caster, origin, radius))
                {
                    Vector3 d = DomainHelpers.Flat(v.Point - origin);
                    // Victims within 0.2 m (squared 0.04) skip the cone test, since their
                    // direction is unreliable.
                    if (d.sqrMagnitude > 0.04f && Vector3.Angle(fwd2, d) > halfAngle) continue;

                    // Delay grows linearly with distance. With a spread of 1 s, a radius of 10 and
                    // a victim at 5 m, the delay is 0.5 s.
                    float delay = spread * Mathf.Clamp01(d.magnitude / radius);
                    // Each delayed strike captures its own copy of the victim.
                    Combat.Victim heldV = v;
                    Vector3 push = (d.sqrMagnitude > 0.01f ? d.normalized : fwd2) + Vector3.up * 0.35f;
                    // The strike lands later, on the victim chosen now, with the direction worked
                    // out now.
                    LawKitLater.Run(delay, delegate
                    {
                        LawKit.Strike(heldV, caster, push.normalized,
                            npcD, plD, prD, force);
                    });
                }

                RpcPlayEffect(BurnEffect,
                    origin, new Quaternion(fwd2.x, fwd2.z, radius, halfAngle + 1000f * Mathf.Round(spread * 100f)));
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Prominence Burn failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == BurnEffect)
            {
                // This undoes the packing: the thousands give the spread in hundredths, and the
                // remainder is the half angle.
                float spread = Mathf.Floor(rotation.w / 1000f);            // hundredths
                float halfAngle = rotation.w - spread * 1000f;
                Fx.TodorokiWave(position,
                    new Vector3(rotation.x, 0f, rotation.y),
                    rotation.z, halfAngle, spread / 100f);
                Fx.PlaySound(this.spellData != null ? this.spellData.castEvent : default(FMODUnity.EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
