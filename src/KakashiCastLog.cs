using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Remembers recent player spell casts on the server: who, which spell of
    // which wand prop, and where the caster stood. Read newest first.
    internal static class KakashiCastLog
    {
        internal class Record
        {
            public float Time;
            public Vector3 Position;
            public uint CasterId;
            public uint AssetId;
            /// <summary>
            /// Position of the spell in the wand's VoiceSpell list, so a copy can address the same
            /// spell.
            /// </summary>
            public int Index;           // index into the VoiceSpell's list
            public string TypeName;
            public string Name;
            public bool Instant;        // the spell's IsInstantCast
        }

        private static readonly List<Record> Records = new List<Record>();
        private static bool hooked;

        public static void Hook()
        {
            if (hooked) return;
            hooked = true;
            // Hooked once; a second call does nothing.
            Spell.OnSpellCast += OnCast;
            // Round began: drop any cast still recorded from before, so a
            // copy can't reach into the previous match.
            RoundEvents.Started += Clear;
            // Round ended: drop everything recorded, so no copy reaches into
            // the next round.
            RoundEvents.Ended += Clear;
        }

        // Also closes any lingering copies; their sub-spells were recorded
        // in the previous round.
        private static void Clear()
        {
            Records.Clear();
            // Copies in flight are closed too, since their sub-spells came from the previous
            // round.
            KakashiPhantomRunner.ClearAll();
        }

        private static void OnCast(Spell spell)
        {
            try
            {
                if (!NetworkServer.active || spell == null) return;
                // Wand and copy spells themselves are not logged, so a copy can't copy a copy.
                if (spell is VoiceSpell || spell is KakashiSharinganSpell) return;
                NetworkIdentity caster = spell.NetworkcasterIdentity;
                Pawn pawn = caster != null ? caster.GetComponent<Pawn>() : null;
                // NPCs: Sharingan is a player trick
                if (pawn == null || pawn.GetComponent<PawnAIFollower>() != null) return;
                NetworkIdentity self = spell.netIdentity;
                // An asset id of 0 has nothing to spawn from, so the cast isn't recorded.
                if (self == null || self.assetId == 0) return;

                NetworkPuppetWandProp prop = self.GetComponent<NetworkPuppetWandProp>();
                VoiceSpell vs = prop != null ? prop.Spell as VoiceSpell : null;
                if (vs == null || vs.spells == null) return;
                // Only spells that sit in a wand's VoiceSpell list can be addressed later.
                int index = Array.IndexOf(vs.spells, spell);
                if (index < 0) return;

                Records.Add(new Record
                {
                    Time = Time.time,
                    Position = pawn.transform.position,
                    CasterId = caster.netId,
                    AssetId = self.assetId,
                    Index = index,
                    TypeName = spell.GetType().FullName,
                    Name = spell.SpellData != null ? spell.SpellData.spellName : spell.GetType().Name,
                    Instant = spell.IsInstantCast
                });
                // Keeps at most 64 records, dropping the oldest.
                if (Records.Count > 64) Records.RemoveAt(0);
            }
            catch (Exception) { }
        }

        // Newest record of an instant-cast spell by another player, cast
        // within radius of the Kakashi player and no older than memory.
        public static Record Find(Pawn kakashi, float radius, float memory)
        {
            float now = Time.time;
            // Entries older than max(memory, 5) + 60 seconds are pruned whenever a lookup runs.
            Records.RemoveAll(r => now - r.Time > Mathf.Max(memory, 5f) + 60f);
            for (int i = Records.Count - 1; i >= 0; i--)
            {
                Record r = Records[i];
                // Records are in time order, so the first one too old ends the search.
                if (now - r.Time > memory) break;
                if (r.CasterId == kakashi.netId) continue;
                if (!r.Instant) continue;
                // Squared distances avoid a square root.
                if ((r.Position - kakashi.transform.position).sqrMagnitude > radius * radius) continue;
                return r;
            }
            return null;
        }
    }
}
