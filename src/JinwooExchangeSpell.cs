/*
 * Works as a two-step teleport. The first cast on the server stores the caster's position in the
 * static Marks table with an expiry time. A later cast while that mark is live removes it and
 * teleports the caster back there. CanCast admits the return cast on readiness checks alone. The
 * FreeRecast helper is saved before activation, told to Keep only on the return cast, and restored
 * on deactivation. Each branch sends an RPC whose Quaternion packs the caster's netId plus extra
 * floats for the client effects.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Shadow Exchange: cast once to leave a shadow behind; cast again while
    // the shadow lasts to swap back to it. The mark is kept on the server
    // only, one per caster, and expires after its time.
    public class JinwooExchangeSpell : Spell
    {
        const int EffectMark = Fx.JinwooMarkCode;
        const int EffectExchange = Fx.JinwooSwapCode;

        /// <summary>
        /// Static, so marks are shared by all instances of the spell; keyed by pawn, so each caster
        /// has at most one mark.
        /// </summary>
        static readonly Dictionary<Pawn, Mark> Marks = new Dictionary<Pawn, Mark>();
        static bool hooked;

        public override bool IsInstantCast
        {
            get { return true; }
        }
        class Mark
        {
            public Vector3 Pos;
            public float Until;
        }
        static Mark MarkOf(Pawn p)
        {
            Mark m;
            if (p == null || !Marks.TryGetValue(p, out m)) return null;
            // Expiry is lazy: a stale mark is dropped only when looked up here. For example, Until
            // 30 at Time.time 30.1 removes the entry and returns null.
            if (Time.time > m.Until) { Marks.Remove(p); return null; }
            return m;
        }

        readonly FreeRecast free = new FreeRecast();

        // With a live mark, the return cast only needs the spell to be ready.
        public override bool CanCast()
        {
            // Marks are only written on the server, so on clients this always falls through to
            // base.CanCast.
            if (NetworkServer.active && NetworkcasterIdentity != null &&
                MarkOf(NetworkcasterIdentity.GetComponent<Pawn>()) != null)
                return !isCasting && !IsOnCooldown && isInitialized;
            return base.CanCast();
        }

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            free.Restore(this);
        }

        public override void OnSpellActivate()
        {
            // Runs on every cast, clients included, because it comes before the server check.
            free.Save(this);
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                Mark m = MarkOf(casterPawn);
                if (m != null)
                {
                    // Removed before teleporting, so the next cast leaves a new shadow instead of
                    // swapping again.
                    Marks.Remove(casterPawn);
                    // The return cast: swap back to the shadow.
                    free.Keep(this);
                    Vector3 from = casterPawn.transform.position;
                    casterPawn.SvTeleport(m.Pos, false, false);
                    // x carries the netId, and y, z, w carry the position before the teleport;
                    // clients rebuild both from these.
                    RpcPlayEffect((SpellEffectType)EffectExchange,
                        m.Pos, new Quaternion(casterPawn.netId,
                            from.x, from.y, from.z));
                    Plugin.Log.LogInfo("Shadow Exchange: swapped to the shadow.");
                    return;
                }
                // Lifetime is clamped to 3–900 s.
                float seconds = Mathf.Clamp(Cfg.JinwooExchangeSeconds.Value, 3f, 900f);
                Vector3 pos = casterPawn.transform.position;
                // Any expired entry for this pawn is simply overwritten.
                Marks[casterPawn] = new Mark { Pos = pos, Until = Time.time + seconds };
                RpcPlayEffect((SpellEffectType)EffectMark, pos,
                    new Quaternion(casterPawn.netId, seconds,
                        casterPawn.transform.eulerAngles.y, 0f));
                Plugin.Log.LogInfo(string.Format("Shadow Exchange: shadow left for {0:0}s.", seconds));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Shadow Exchange failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int k = (int)effectType;
            if (k == EffectMark)
            {
                // x is rounded back to the caster id; y is the lifetime and z the yaw sent when
                // the mark was left.
                JinwooFx.Mark((uint)Mathf.RoundToInt(rotation.x), position, rotation.y, rotation.z);
                Fx.PlaySound(spellData == null ? default(EventReference) : spellData.castEvent, position);
                return;
            }
            if (k == EffectExchange)
            {
                JinwooFx.Swap((uint)Mathf.RoundToInt(rotation.x),
                    new Vector3(rotation.y, rotation.z, rotation.w), position);
                Fx.PlaySound(spellData == null ? default(EventReference) : spellData.impactEvent, position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
