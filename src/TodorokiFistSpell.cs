/*
 * Fires a straight flame jet. On the server it takes the aim line, cuts it at the point ClearTo
 * returns, and strikes every victim within half the width of that segment. It then sends one RPC
 * carrying the end point, the visual start and the width, so clients draw the jet.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Flashfire Fist.
    ///
    /// Todoroki's burst of flame: a jet along the aim line up to the first obstacle,
    /// pushing and damaging anything close to the path.
    /// </summary>
    public class TodorokiFistSpell : Spell
    {
        private const SpellEffectType FistEffect = (SpellEffectType)Fx.TodorokiFistCode;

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

                float range = Mathf.Clamp(Cfg.TodorokiFistRange.Value, 2f, 50f);
                // Width is clamped to 0.2..5 m; half of it becomes the hit radius around the line.
                float through = Mathf.Clamp(Cfg.TodorokiFistWidth.Value, 0.2f, 5f);
                Vector3 origin;
                // The visual start is the wand tip when PokeAim finds one, otherwise the eye.
                Vector3 swing = PokeAim.WandTip(this, out origin) ? origin : eye;

                // The probe radius is half the width, capped at 0.4 m: a width of 0.6 gives 0.3,
                // and a width of 2 gives 0.4.
                Vector3 end = LawKit.ClearTo(eye, eye + fwd * range,
                    Mathf.Min(0.4f, through * 0.5f), 0.1f, this.casterPawn.transform);

                Mirror.NetworkIdentity caster = NetworkcasterIdentity;
                float hitR = through * 0.5f;

                // Each victim is pushed along the unflattened aim direction. Damages floor at 0
                // and force is clamped to 0..60, all read again for each victim.
                foreach (Combat.Victim v in LawKit.Along(caster, eye, end, hitR))
                    LawKit.Strike(v, caster, fwd, Mathf.Max(0, Cfg.TodorokiFistEnemyDamage.Value),
                        Mathf.Max(0, Cfg.TodorokiFistPlayerDamage.Value),
                        Mathf.Max(0, Cfg.TodorokiFistPropDamage.Value),
                        Mathf.Clamp(Cfg.TodorokiFistForce.Value, 0f, 60f));

                // The position is the jet's end. The Quaternion carries the visual start in x, y,
                // z and the width in w.
                RpcPlayEffect(FistEffect,
                    end, new Quaternion(swing.x, swing.y, swing.z, through));
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Flashfire Fist failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == FistEffect)
            {
                // StartPoint works from the sent start point to find where this client's jet
                // begins.
                Vector3 from = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                Fx.TodorokiJet(from, position, rotation.w, Fx.TodorokiFire, Fx.TodorokiFireCore);
                Fx.PlaySound(this.spellData != null ? this.spellData.castEvent : default(FMODUnity.EventReference), from);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }
}
