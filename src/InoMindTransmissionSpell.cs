/*
 * On the server, OnSpellActivate starts an InoTransmissionRunner for the clamped duration and
 * sends the start code with the caster's net id and the duration. The runner scans once a second
 * and calls SvReveal for each monster that a living, unextracted player can see with no wall in
 * between. When time runs out it calls SvEnd. On each client, the handler turns the three codes
 * into the link effect, a timed reveal of one monster by net id, and the end of the link.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Mind Transmission: links every player's sight for a while, so each monster a living player
    /// can see shows through walls for everyone (the link itself is drawn by InoLinkFx).
    /// </summary>
    public class InoMindTransmissionSpell : InoSpellBase
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || this.casterPawn == null) return;
            try
            {
                float seconds = Mathf.Clamp(Cfg.InoTransmissionDuration.Value, 1f, 120f);
                new GameObject("MOD_InoTransmission").AddComponent<InoTransmissionRunner>().Init(this, seconds);
                // The caster's net id goes in x and the seconds in y; the handler rounds the id
                // back and looks the pawn up with it.
                this.RpcPlayEffect((SpellEffectType)Fx.InoTransmissionCode, this.casterPawn.transform.position, new Quaternion((float)this.casterPawn.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Mind Transmission: linked for {0:0.#}s.", seconds));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Mind Transmission failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.InoTransmissionCode)
            {
                Fx.InoMindLink(SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x)), rotation.y, this.Sound(0));
                return;
            }
            if ((int)effectType == Fx.InoRevealCode)
            {
                SaiRevealFx.Reveal((uint)Mathf.RoundToInt(rotation.x), rotation.y, Fx.InoRevealGlow);
                return;
            }
            if ((int)effectType == Fx.InoTransmissionEndCode)
            {
                InoLinkFx.End();
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }

        /// <summary>Server: shows a monster a player sees to everyone, or ends the link (the effects are the rpc).</summary>
        public void SvReveal(NpcBehaviour npc, float seconds) =>
            this.RpcPlayEffect((SpellEffectType)Fx.InoRevealCode, npc.CenterPosition, new Quaternion((float)npc.netId, seconds, 0f, 0f));

        /// <summary>
        /// The end message needs no position or payload, so zero and identity are sent.
        /// </summary>
        public void SvEnd() => this.RpcPlayEffect((SpellEffectType)Fx.InoTransmissionEndCode, Vector3.zero, Quaternion.identity);
    }

    /// <summary>Server: while the link lasts, once a second every monster a living player can see shows through walls for everyone.</summary>
    internal class InoTransmissionRunner : MonoBehaviour
    {
        private InoMindTransmissionSpell spell;
        /// <summary>
        /// next starts at 0, so the first scan runs on the first Update.
        /// </summary>
        private float until, next;

        public void Init(InoMindTransmissionSpell spell, float seconds)
        {
            this.spell = spell;
            until = Time.time + seconds;
        }

        private void Update()
        {
            if (!NetworkServer.active || spell == null || Time.time >= until)
            {
                // The end message is sent only while both the spell and the server remain, which
                // covers the normal timeout. Otherwise the runner is simply destroyed.
                if (spell != null && NetworkServer.active) spell.SvEnd();
                Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            next = Time.time + 1f;
            float range = Mathf.Clamp(Cfg.InoTransmissionSightRange.Value, 3f, 200f);
            // A fresh set is made for each scan, so a monster seen by several players is revealed
            // once per second, not once per viewer.
            var seen = new System.Collections.Generic.HashSet<NpcBehaviour>();
            foreach (Pawn p in ShadowHelpers.Players())
            {
                if (p == null || p.IsDead || p.IsExtracted) continue;
                Vector3 eye = p.LookOrigin;
                // Each reveal lasts 1.3 s against a 1 s scan, so a monster still in sight is
                // revealed again before the previous reveal runs out.
                foreach (NpcBehaviour npc in Combat.FindEnemies(eye, range))
                    if (npc.netIdentity != null && !Combat.BlockedByWall(eye, npc.CenterPosition, p.transform, npc.transform) && seen.Add(npc))
                        spell.SvReveal(npc, 1.3f);
            }
        }
    }
}
