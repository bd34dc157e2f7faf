using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using BepInEx.Logging;
using YAPYAP;

namespace JujutsuWand
{
    // Remembers what was cast, where and by whom, as it happened.
    // Each cast is checked later, when Kakashi casts, against where it was cast from.
    internal static class KakashiCastLog
    {
        /// <summary>
        /// In cast order, newest last. There are never more than 64 entries.
        /// </summary>
        private static readonly List<Record> Records = new List<Record>();
        private static bool hooked;

        internal class Record
        {
            public float Time;
            public Vector3 Position;
            public uint CasterId;
            public uint AssetId;     // wand prefab
            public int Index;        // spell within the wand's VoiceSpell.spells
            public string TypeName;  // full type name of that spell, sanity check
            public string Name;      // spellName for log lines
            public bool Instant;     // instant cast; only these are copied
        }

        public static void Hook()
        {
            // A second subscription would record every cast twice.
            if (hooked) return;
            hooked = true;
            Spell.OnSpellCast += OnCast;
            // Cleared at round start and end, together with any running copies.
            RoundEvents.Started += Clear;
            RoundEvents.Ended += Clear;
        }

        private static void Clear()
        {
            Records.Clear();
            KakashiPhantomRunner.ClearAll();
        }

        private static void OnCast(Spell spell)
        {
            try
            {
                if (!NetworkServer.active || (UnityEngine.Object)spell == (UnityEngine.Object)null) return;
                // VoiceSpell casts are not recorded. Only spells found inside a VoiceSpell's list
                // can be rebuilt later.
                if (spell is VoiceSpell) return;
                if (spell is KakashiSharinganSpell) return;    // so it doesn't record itself

                NetworkIdentity caster = spell.NetworkcasterIdentity;
                Pawn pawn = (UnityEngine.Object)caster != (UnityEngine.Object)null ? caster.GetComponent<Pawn>() : null;
                if ((UnityEngine.Object)pawn == (UnityEngine.Object)null) return;
                // Casts by pawns carrying a PawnAIFollower are not recorded.
                if ((UnityEngine.Object)pawn.GetComponent<PawnAIFollower>() != (UnityEngine.Object)null) return;

                NetworkIdentity wand = spell.netIdentity;
                // A copy is respawned from the prefab with this asset id, so a wand without one
                // can't be copied.
                if ((UnityEngine.Object)wand == (UnityEngine.Object)null || wand.assetId == 0) return;

                // Which spell on which wand, so the same spell comes back from a
                // fresh copy of that wand.
                NetworkPuppetWandProp puppet = wand.GetComponent<NetworkPuppetWandProp>();
                VoiceSpell voice = (UnityEngine.Object)puppet != (UnityEngine.Object)null ? puppet.Spell as VoiceSpell : null;
                if ((UnityEngine.Object)voice == (UnityEngine.Object)null || voice.spells == null) return;

                // The index finds the same spell again on a fresh instance of the wand.
                int index = Array.IndexOf(voice.spells, spell);
                if (index < 0) return;

                Records.Add(new Record
                {
                    Time = Time.time,
                    Position = pawn.transform.position,
                    CasterId = caster.netId,
                    AssetId = wand.assetId,
                    Index = index,
                    TypeName = spell.GetType().FullName,
                    Name = spell.SpellData != (UnityEngine.Object)null ? spell.SpellData.spellName : spell.GetType().Name,
                    Instant = spell.IsInstantCast,
                });
                // Past 64 records, the oldest goes.
                if (Records.Count > 64) Records.RemoveAt(0);
            }
            catch (Exception)
            {
                // Recording is best effort; never disturb the spell being fired.
            }
        }

        public static Record Find(Pawn kakashi, float radius, float memory)
        {
            float now = Time.time;
            // Drops records older than max(memory, 5) + 60 s. For memory 30, that cutoff is 90 s.
            Records.RemoveAll(r => now - r.Time > Mathf.Max(memory, 5f) + 60f);

            // Newest first, so the most recent match wins. Records are added in time order, so the
            // first one past memory ends the search.
            for (int i = Records.Count - 1; i >= 0; i--)
            {
                Record r = Records[i];
                if (now - r.Time > memory) break;
                // The caster's own casts are never copied.
                if (r.CasterId == kakashi.netId) continue;
                if (!r.Instant) continue;
                // Measured from where the other player stood when casting, not where they are now.
                if ((r.Position - kakashi.transform.position).sqrMagnitude > radius * radius) continue;
                return r;
            }
            return null;
        }
    }

    // W_KAKASHI_SHARINGAN: Sharingan Copy.
    //
    // Copies the last instant spell another player cast near the caster, same
    // spell, from a fresh copy of the wand it was cast from. It is the real spell
    // component attached to a real spawned wand prop, so everything about it
    // (its cooldown, its charges, its effect) is the same code that ran for the
    // player who cast it.
    //
    // The copy gets a fresh charge of its own; if nothing can be copied, or the
    // copy won't cast, this spell's charge is returned.
    public class KakashiSharinganSpell : Spell
    {
        private const SpellEffectType EyeEffect = (SpellEffectType)8504;
        private const SpellEffectType HideEffect = (SpellEffectType)8505;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // The data is filled in before base.Awake runs.
            if ((UnityEngine.Object)spellData == (UnityEngine.Object)null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || (UnityEngine.Object)casterPawn == (UnityEngine.Object)null) return;

            try
            {
                KakashiCastLog.Record rec = KakashiCastLog.Find(casterPawn,
                    Mathf.Clamp(Cfg.KakashiSharinganRadius.Value, 1f, 500f),
                    Mathf.Clamp(Cfg.KakashiSharinganMemory.Value, 1f, 3600f));

                if (rec == null) { Fizzle("nobody cast a spell near you recently"); return; }

                string why;
                // Begin explains any failure in why, and Fizzle refunds the charge.
                if (!KakashiPhantomRunner.Begin(this, rec, out why)) Fizzle(why);
            }
            catch (Exception e)
            { Plugin.Log.LogError("Sharingan Copy failed: " + e); Fizzle("something went wrong"); }
        }

        private Vector3 EyePos()
        {
            return (UnityEngine.Object)casterPawn != (UnityEngine.Object)null ? KakashiEye.Position(casterPawn) : transform.position;
        }

        public void Fizzle(string why)
        {
            // The cast didn't go through, so the charge goes back.
            SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
            Plugin.Log.LogInfo("Sharingan Copy fizzled: " + why + ". Charge returned.");
            // y = 0 plays the eye as a failed copy. SvCopied sends 1.
            RpcPlayEffect(EyeEffect, EyePos(), new Quaternion(0f, 0f, 0f, 0f));
        }

        // Server only.
        public void SvCopied(uint phantomId)
        {
            // The phantom's netId travels as a float in x and is rounded back on the client.
            RpcPlayEffect(HideEffect, transform.position, new Quaternion(phantomId, 0f, 0f, 0f));
            RpcPlayEffect(EyeEffect, EyePos(), new Quaternion(phantomId, 1f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == HideEffect)
            {
                KakashiPhantom.HideOnClient((uint)Mathf.RoundToInt(rotation.x), this);
                return;
            }
            if (effectType == EyeEffect)
            {
                // y above 0.5 marks a successful copy.
                Fx.KakashiEye(base.NetworkcasterIdentity != (UnityEngine.Object)null ? base.NetworkcasterIdentity.GetComponent<Pawn>() : null, position, rotation.y > 0.5f);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
