/*
 * Shark Sneak is a toggle. A cast with no sneak running starts a KisameSneakRunner for the caster;
 * a cast while one is running ends it. The runner calls SvMode and SvDive on the server, and these
 * broadcast effect RPCs with a flag, a speed, the pawn's netId and the remaining time packed into
 * a Quaternion. Clients decode them to play the mode and dive effects and to hide a diving pawn
 * locally under the "KisameSneak" key. The FreeRecast field is saved before every activation, told
 * to Keep when the cast only ends a running sneak, and asked to Restore on deactivation.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class KisameSharkSneakSpell : Spell
    {
        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            free.Restore(this);
        }

        /// <summary>
        /// While the caster's sneak runs, base.CanCast is skipped. Only casting state, cooldown and
        /// initialization are checked, so conditions inside the base check cannot block the cast
        /// that ends the sneak.
        /// </summary>
        public override bool CanCast()
        {
            if (NetworkServer.active && NetworkcasterIdentity != null)
            {
                Pawn self = NetworkcasterIdentity.GetComponent<Pawn>();
                if (KisameSneakRunner.For(self) != null)
                {
                    return !isCasting && !IsOnCooldown && isInitialized;
                }
            }

            return base.CanCast();
        }

        public override void OnSpellActivate()
        {
            // Save is called before base.OnSpellActivate, so it runs ahead of anything the base
            // activation does.
            free.Save(this);

            base.OnSpellActivate();

            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                KisameSneakRunner running = KisameSneakRunner.For(casterPawn);
                if (running != null)
                {
                    // A cast during an active sneak only ends it; no new sneak starts.
                    running.End("ended early");
                    free.Keep(this);
                    return;
                }

                float seconds = Mathf.Clamp(Cfg.KisameSneakDuration.Value, 2f, 300f);
                KisameSneakRunner.Begin(this, casterPawn, seconds);
                Plugin.Log.LogInfo(string.Format("Shark Sneak for {0:0}s.", seconds));
            }
            catch (Exception error)
            {
                Plugin.Log.LogError("Shark Sneak failed: " + error);
            }
        }

        public void SvMode(Pawn who, bool on, float remaining)
        {
            RpcPlayEffect(
                (SpellEffectType)Fx.KisameSneakCode,
                who.transform.position,
                new Quaternion(on ? 1f : 0f, Mathf.Clamp(Cfg.KisameSneakSpeed.Value, 1f, 6f), who.netId, Mathf.Max(0f, remaining)));
        }

        public void SvDive(Pawn who, bool sunk, float remaining)
        {
            RpcPlayEffect(
                (SpellEffectType)Fx.KisameSneakDiveCode,
                who.transform.position,
                new Quaternion(sunk ? 1f : 0f, 0f, who.netId, Mathf.Max(0.5f, remaining)));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int type = (int)effectType;

            if (type == Fx.KisameSneakCode || type == Fx.KisameSneakDiveCode)
            {
                // The netId travels as a float, so it is rounded back to an integer before the
                // pawn lookup.
                uint whoId = (uint)Mathf.RoundToInt(rotation.z);
                Pawn who = KisameWater.PawnById(whoId);
                FMODUnity.EventReference sound = spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference);

                if (type == Fx.KisameSneakCode)
                {
                    Fx.KisameSneakMode(who, position, rotation.x > 0.5f, rotation.y, rotation.w);
                }
                else
                {
                    Fx.KisameSneakDive(who, position, rotation.x > 0.5f, rotation.w, sound);

                    if (rotation.x > 0.5f)
                    {
                        // The pawn is hidden locally for the remaining time plus one second.
                        // Surfacing, or switching the mode off, removes the hide earlier.
                        LocalHide.Add(who, "KisameSneak", rotation.w + 1f);
                    }
                    else
                    {
                        LocalHide.Remove(who, "KisameSneak");
                    }
                }

                // Turning the mode off also clears the local hide, so a pawn cannot stay hidden
                // after its sneak ends.
                if (type == Fx.KisameSneakCode && !(rotation.x > 0.5f))
                {
                    LocalHide.Remove(who, "KisameSneak");
                }

                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }

        readonly FreeRecast free = new FreeRecast();
    }
}
