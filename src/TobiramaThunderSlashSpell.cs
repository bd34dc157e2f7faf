using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Tobirama's Thunder God Technique: his signature slash. The caster blinks
    // behind (or around) the nearest monster that actually has room for him
    // and cuts it down right after he lands. The charge returns if there is
    // nothing to strike, nowhere to land, or the teleport is refused.
    public class TobiramaThunderSlashSpell : Spell
    {
        public const float SlashDelay = 0.12f;

        private const int SlashEffect = 9903;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Transform ct = casterPawn.transform;
                // Range is clamped to 3..100 m whatever the config holds, so a zero or negative
                // setting still searches 3 m.
                float range = Mathf.Clamp(Cfg.TobiramaSlashRange.Value, 3f, 100f);
                List<NpcBehaviour> foes = Candidates(casterPawn, range, Cfg.TobiramaSlashThroughWalls.Value);
                if (foes.Count == 0) { GiveBack("no monster in range"); return; }

                NpcBehaviour target = null;
                Vector3 landing = Vector3.zero;
                // Only the first six candidates are tried for a landing spot; after that the cast
                // gives up and returns the charge.
                for (int i = 0; i < foes.Count && i < 6; i++)
                    if (BehindSpot(foes[i], ct, out landing)) { target = foes[i]; break; }
                // The message names the nearest candidate, even though up to six were tried.
                if (target == null) { GiveBack("no room to land behind " + foes[0].name); return; }

                Vector3 from = ct.position;
                casterPawn.SvTeleport(landing, false, true);
                // SvTeleport may leave the caster where he was; if his horizontal position ended
                // more than 1 m from the landing spot, the teleport is treated as refused.
                Vector3 moved = ct.position - landing;
                moved.y = 0f;
                // Returning before OnHit and the runner means a refused teleport costs nothing and
                // touches no monster.
                if (moved.sqrMagnitude > 1f) { GiveBack("teleporting isn't allowed right now (the round just started)"); return; }

                // The slash comes from the landing point, through the target.
                Vector3 at = DomainHelpers.Flat(target.transform.position - landing);
                // Zero damage: this call only registers the hit direction and attacker; the kill
                // or protected damage comes from the runner after SlashDelay.
                target.OnHit(0, at, true, casterIdentity);
                new GameObject("MOD_TobiramaSlash").AddComponent<TobiramaSlashRunner>()
                    .Init(target, casterIdentity, SlashDelay, Mathf.Max(0, Cfg.TobiramaSlashProtectedDamage.Value));

                // The Quaternion carries data, not a rotation: x,y,z hold the start point and w
                // the target's netId as a float. A float keeps integers exactly only up to 2^24,
                // so larger ids would round.
                RpcPlayEffect((SpellEffectType)SlashEffect, landing,
                    new Quaternion(from.x, from.y, from.z, target.netId));
                Plugin.Log.LogInfo(string.Format("Thunder God Slash: {0:0.#}m to {1}.",
                    Vector3.Distance(from, landing), target.name));
            }
            catch (Exception e) { Plugin.Log.LogError("Thunder God Slash failed: " + e); }
        }

        // The slash never found anything to cut down, so the charge comes back.
        private void GiveBack(string why)
        {
            // Refunds at least one charge even when chargePerCast is 0, and never past MaxCharges.
            SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
            Plugin.Log.LogInfo("Thunder God Slash: " + why + ", charge returned.");
        }

        // Every monster in range, nearest first; protected monsters come after the rest.
        private static List<NpcBehaviour> Candidates(Pawn caster, float range, bool throughWalls)
        {
            Transform ct = caster.transform;
            // Search starts 1 m above the feet; distances are measured from here, while wall
            // checks use LookOrigin.
            Vector3 origin = ct.position + Vector3.up;
            Vector3 eye = caster.LookOrigin;
            var near = new List<KeyValuePair<float, NpcBehaviour>>();
            var byBudget = new List<KeyValuePair<float, NpcBehaviour>>();
            foreach (NpcBehaviour npc in Combat.FindEnemies(origin, range))
            {
                // Skips monsters without a network identity, since the runner and the effect rely
                // on netId and the kill is networked.
                if (npc == null || npc.netIdentity == null || Combat.IsPlayerControlled(npc)) continue;
                if (!throughWalls && Combat.BlockedByWall(eye, npc.CenterPosition, ct, npc.transform)) continue;
                // Squared distance is enough for sorting and avoids a square root.
                float d = (npc.CenterPosition - origin).sqrMagnitude;
                (Combat.IsProtectedNpc(npc) ? byBudget : near).Add(new KeyValuePair<float, NpcBehaviour>(d, npc));
            }
            near.Sort((a, b) => a.Key.CompareTo(b.Key));
            byBudget.Sort((a, b) => a.Key.CompareTo(b.Key));
            var order = new List<NpcBehaviour>();
            foreach (var pair in near) order.Add(pair.Value);
            foreach (var pair in byBudget) order.Add(pair.Value);
            return order;
        }

        // A flat landing spot on the monster's far side, or failing that, further round it.
        private static bool BehindSpot(NpcBehaviour npc, Transform casterRoot, out Vector3 dest)
        {
            Vector3 foot = npc.transform.position;
            Vector3 chest = npc.CenterPosition;
            Bounds b = Transmute.BoundsOf(npc.gameObject);
            // Monster radius from its bounds, kept within 0.3..2.5 m so tiny or huge meshes still
            // give a sane stand-off, e.g. extents 0.2 -> 0.3, so stand-off 1.2 m.
            float npcRadius = Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z), 0.3f, 2.5f);
            float standOff = npcRadius + 0.9f;                            // caster's capsule + a little air
            Vector3 back = -DomainHelpers.Flat(npc.transform.forward);
            // Straight behind first, then fanning out round to the front.
            float[] spreads = { 0f, 35f, -35f, 70f, -70f, 110f, -110f, 150f, -150f, 180f };
            foreach (float spread in spreads)
            {
                // Rotates the "behind" direction by the spread about Y; 180 ends up directly in
                // front.
                Vector3 raw = foot + Quaternion.Euler(0f, spread, 0f) * back * standOff;
                // Projects the candidate onto floor within 1.2 m; points over a gap are dropped.
                if (!Decoys.OnFloor(raw, 1.2f, out Vector3 spot)) continue;
                Vector3 off = spot - foot;
                off.y = 0f;
                // Snapping to the floor can pull the spot back toward the monster; e.g. radius 1
                // needs at least 0.9 m flat distance.
                if (off.magnitude < npcRadius * 0.6f + 0.3f) continue;    // would be in the monster
                if (Mathf.Abs(spot.y - foot.y) > 2.5f) continue;          // a floor the monster (or we) can't reach
                // The monster must see the point it is being cut at, and the
                // caster needs room to stand there.
                if (Combat.BlockedByWall(chest, spot + Vector3.up * 0.9f, casterRoot, npc.transform)) continue;
                // Asks for 1.9 m of headroom and accepts 1.8 m or more.
                if (Combat.HeadroomAbove(spot + Vector3.up * 0.1f, casterRoot, 1.9f) < 1.8f) continue;
                dest = spot;
                return true;
            }
            // dest has to be set on every path as an out parameter; callers ignore it when false
            // is returned.
            dest = foot;
            return false;
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == SlashEffect)
            {
                Pawn caster = casterIdentity != null ? casterIdentity.GetComponent<Pawn>() : null;
                Vector3 from = new Vector3(rotation.x, rotation.y, rotation.z);
                Vector3 landing = position;
                // Rounds the float back to the netId packed in w on the server.
                uint foeId = (uint)Mathf.RoundToInt(rotation.w);
                Fx.TobiramaSlash(caster, from, landing, foeId, SlashDelay, spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Finishes the slash on the server shortly after the caster lands: the
    // target dies to SvKill, credited to the caster. A protected monster
    // instead takes the configured damage.
    internal class TobiramaSlashRunner : MonoBehaviour
    {
        private NpcBehaviour npc;
        private NetworkIdentity caster;
        private float at;
        private int protectedDamage;

        public void Init(NpcBehaviour npc, NetworkIdentity caster, float delay, int protectedDamage)
        {
            this.npc = npc;
            this.caster = caster;
            this.protectedDamage = protectedDamage;
            at = Time.time + delay;
        }

        private void Update()
        {
            // Cancels quietly if the target died or vanished during the delay, or if this is no
            // longer the server.
            if (!NetworkServer.active || npc == null || npc.IsKilled) { Destroy(gameObject); return; }
            if (Time.time < at) return;
            try
            {
                // Knock direction is from the caster's current position, falling back to the
                // monster's facing if the caster left.
                Vector3 at_ = caster != null
                    ? DomainHelpers.Flat(npc.transform.position - caster.transform.position) : npc.transform.forward;
                if (Combat.IsProtectedNpc(npc))
                {
                    Combat.HitNpc(npc, protectedDamage, (at_ + Vector3.up * 0.2f).normalized, 8f, caster);
                    Plugin.Log.LogInfo(string.Format("Thunder God Slash: {0} can't be cut down, so it took {1} damage.",
                        npc.name, protectedDamage));
                }
                else
                {
                    npc.SvKill(false, caster);
                    Plugin.Log.LogInfo("Thunder God Slash cut down " + npc.name + ".");
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Thunder God Slash failed: " + e); }
            // Runs once: destroyed after the first attempt even if it threw.
            Destroy(gameObject);
        }
    }
}
