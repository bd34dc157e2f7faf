/*
 * Medical Ninjutsu starts on the server in OnSpellActivate. It returns the cast when no one in
 * reach needs healing; otherwise it starts an InoMedicalRunner and tells every client through
 * RpcPlayEffect. The runner checks every frame whether the channel must end, and heals every
 * quarter second. When the channel ends, the runner calls SvStop, whose effect code says whether
 * everyone was whole. The overridden rpc handler maps the start code to Fx.InoMedical and both end
 * codes to Fx.InoMedicalStop, and passes any other code to the base handler.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Medical Ninjutsu: the caster channels on the spot, healing every living player in reach
    /// (the caster included) until time runs out, the caster moves away, or everyone is whole.
    /// </summary>
    public class InoMedicalNinjutsuSpell : InoSpellBase
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || this.casterPawn == null) return;
            try
            {
                // The config is clamped to 1..50 units, so 0 gives 1 and 80 gives 50. The heal
                // rate and the duration are clamped the same way below.
                float radius = Mathf.Clamp(Cfg.InoMedicalRadius.Value, 1f, 50f);
                if (InoMedicalRunner.Hurt(this.casterPawn.transform.position, radius).Count == 0)
                {
                    this.GiveBack("Medical Ninjutsu", "everyone near you is already at full health");
                    return;
                }
                float seconds = Mathf.Clamp(Cfg.InoMedicalMaxSeconds.Value, 1f, 120f);
                InoMedicalRunner.Begin(this, this.casterPawn, radius, Mathf.Clamp(Cfg.InoMedicalHealPerSecond.Value, 0.5f, 500f), seconds);
                // The Quaternion only carries numbers here: x is the duration and y the radius,
                // read back as rotation.x and rotation.y in the handler.
                this.RpcPlayEffect((SpellEffectType)Fx.InoMedicalStartCode, this.casterPawn.transform.position, new Quaternion(seconds, radius, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Medical Ninjutsu: channelling for up to {0:0.#}s.", seconds));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Medical Ninjutsu failed: " + e);
            }
        }

        public void SvStop(bool full)
        {
            this.RpcPlayEffect((SpellEffectType)(full ? Fx.InoMedicalFullCode : Fx.InoMedicalStopCode), this.transform.position, Quaternion.identity);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            if (kind == Fx.InoMedicalStartCode)
            {
                Fx.InoMedical(this, this.CasterOnThisMachine, rotation.x, rotation.y);
                return;
            }
            if (kind == Fx.InoMedicalStopCode || kind == Fx.InoMedicalFullCode)
            {
                Fx.InoMedicalStop(this);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Server side of Medical Ninjutsu: heals players in reach every quarter second.</summary>
    internal class InoMedicalRunner : MonoBehaviour
    {
        private InoMedicalNinjutsuSpell spell;
        private Pawn caster;
        private Vector3 start;
        private float radius;
        private float perSecond;
        private float until;
        private float acc;
        private float next;
        private int healed;

        public static List<Pawn> Hurt(Vector3 at, float radius)
        {
            var list = new List<Pawn>();
            foreach (Pawn p in ShadowHelpers.Players())
            {
                // Squared distances are compared, and only larger ones are skipped, so a player
                // exactly on the radius still counts.
                if (p == null || p.IsDead || (p.transform.position - at).sqrMagnitude > radius * radius) continue;
                if (!SakuraHeal.Full(p)) list.Add(p);
            }
            return list;
        }

        public static void Begin(InoMedicalNinjutsuSpell spell, Pawn caster, float radius, float perSecond, float seconds)
        {
            var r = new GameObject("MOD_InoMedical").AddComponent<InoMedicalRunner>();
            r.spell = spell;
            r.caster = caster;
            r.start = caster.transform.position;
            r.radius = radius;
            r.perSecond = perSecond;
            r.until = Time.time + seconds;
            r.next = Time.time + 0.25f;
        }

        private void Update()
        {
            // Losing the server destroys the runner without calling SvStop, so no end effect is
            // sent.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            if (caster == null || caster.IsDead) { Finish(false, "you fell"); return; }
            if (Time.time >= until) { Finish(false, "time's up"); return; }
            // Distance is measured from where the channel started, not from the last frame, so
            // slow drift ends it too. The 0.1 floor keeps a tolerance of zero from ending the
            // channel on the first tiny shift.
            if ((caster.transform.position - start).magnitude > Mathf.Max(0.1f, Cfg.InoMedicalMoveTolerance.Value)) { Finish(false, "you moved"); return; }
            if (Time.time < next) return;
            next = Time.time + 0.25f;
            List<Pawn> hurt = Hurt(caster.transform.position, radius);
            if (hurt.Count == 0) { Finish(true, "everyone is whole"); return; }
            // Fractional healing accumulates between ticks, and only whole points are applied. At
            // 3 per second each tick adds 0.75, so four ticks heal 0, 1, 1 and 1, three points a
            // second. At the 0.5 floor, one point lands every 8 ticks, or every two seconds.
            acc += perSecond * 0.25f;
            int whole = Mathf.FloorToInt(acc);
            if (whole <= 0) return;
            acc -= whole;
            // Every hurt player receives the same whole amount; healed sums what Quiet returns,
            // for the closing log line.
            foreach (Pawn p in hurt) healed += SakuraHeal.Quiet(p, whole);
        }

        private void Finish(bool full, string why)
        {
            if (spell != null) spell.SvStop(full);
            Plugin.Log.LogInfo("Medical Ninjutsu over (" + why + ", healed " + healed + ").");
            Destroy(gameObject);
        }
    }
}
