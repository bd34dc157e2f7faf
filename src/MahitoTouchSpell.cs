/*
 * Touch-range transfiguration, resolved on the server: it picks a target in a fixed order and
 * hands it to a runner, returning the charge when nothing is taken. An aimed teammate comes first
 * when teammates are allowed, then a monster given to MahitoTransfigRunner, then any nearby
 * teammate; teammates go to MahitoPlayerReshapeRunner. Every success is broadcast with the same
 * effect code carrying the caster and target netIds. Client-side handling goes to Fx.MahitoHandle
 * before the base Spell.
 */
using System;
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    // Idle Transfiguration: touch a monster and it becomes a small creature for
    // a while. A teammate can be touched too. With nothing in reach the charge
    // is given back.
    public class MahitoTouchSpell : Spell
    {
        private const int MahitoReshape = Fx.MahitoTouchCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            // Registering here lets a runner started by another Mahito spell send its messages
            // through this one when that spell can no longer send.
            MahitoSenderList.Mahito.Add(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Reach is kept between 1 and 10 whatever the config says.
                float reach = Mathf.Clamp(Cfg.MahitoTouchRange.Value, 1f, 10f);
                // A teammate under the aim comes before any monster.
                Pawn aimed = Cfg.MahitoTouchTeammates.Value ? AimedTeammate(reach) : null;
                // Begin can refuse the teammate, in which case the cast falls through to the
                // monster search.
                if (aimed != null
                    && MahitoPlayerReshapeRunner.Begin(this, aimed, Cfg.MahitoTouchPlayerSeconds.Value))
                {
                    RpcPlayEffect((SpellEffectType)MahitoReshape, aimed.transform.position + Vector3.up,
                        new Quaternion(casterPawn.netId, aimed.netId, 0f, 0f));
                    Plugin.Log.LogInfo("Idle Transfiguration: " + aimed.PlayerName + " reshaped into a little creature.");
                    return;
                }
                NpcBehaviour npc = PickTarget(reach);
                // A monster is also passed over when the runner refuses it, e.g. a protected one
                // or one whose hold can't be placed; a teammate is then tried instead.
                if (npc == null || !MahitoTransfigRunner.Begin(this, NetworkcasterIdentity, npc,
                    Cfg.MahitoTouchSeconds.Value, Mathf.Max(0, Cfg.MahitoTouchEndDamage.Value)))
                {
                    Pawn teammate = Cfg.MahitoTouchTeammates.Value ? PickTeammate(reach) : null;
                    if (teammate != null && MahitoPlayerReshapeRunner.Begin(this, teammate,
                        Cfg.MahitoTouchPlayerSeconds.Value))
                    {
                        RpcPlayEffect((SpellEffectType)MahitoReshape, teammate.transform.position + Vector3.up,
                            new Quaternion(casterPawn.netId, teammate.netId, 0f, 0f));
                        Plugin.Log.LogInfo("Idle Transfiguration: " + teammate.PlayerName + " reshaped into a little creature.");
                        return;
                    }
                    // The refund gives back at least one charge, capped at MaxCharges; with
                    // MaxCharges 3, 1 charge left and chargePerCast 1, the wand goes back to 2.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("Idle Transfiguration: no monster or teammate within reach, charge returned.");
                    return;
                }
                // The monster effect is placed at its center, while a teammate's effect is placed
                // at its position plus one unit up.
                RpcPlayEffect((SpellEffectType)MahitoReshape, npc.CenterPosition,
                    new Quaternion(casterPawn.netId, npc.netId, 0f, 0f));
                Plugin.Log.LogInfo("Idle Transfiguration: " + npc.name + " reshaped.");
            }
            catch (Exception e) { Plugin.Log.LogError("Idle Transfiguration failed: " + e); }
        }

        // The monster hit by the aim ray wins. Otherwise the nearest one ahead,
        // within reach and not behind a wall, is taken.
        private NpcBehaviour PickTarget(float reach)
        {
            PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 aim);
            Vector3 from = casterPawn.transform.position;
            // The aim cast reaches 1.5 beyond reach with a 0.8 radius, but its hit is kept only
            // within reach + 1 horizontally; with reach 3 that is 4 units.
            Combat.TargetHit aimed = Combat.CastForMonster(base.NetworkcasterIdentity, null, origin, aim, reach + 1.5f, 0.8f);
            if (aimed.Npc != null && Usable(aimed.Npc)
                && Flat(aimed.Npc.transform.position - from) <= reach + 1f)
                return aimed.Npc;
            Vector3 fwd = DomainHelpers.Flat(aim).normalized;
            NpcBehaviour best = null;
            float bestD = float.MaxValue;
            // The search sphere is centered one unit above the caster's feet.
            foreach (NpcBehaviour n in Combat.FindEnemies(from + Vector3.up, reach + 1.5f))
            {
                if (!Usable(n)) continue;
                Vector3 toNpc = n.transform.position - from;
                float d = Flat(toNpc);
                // The fallback limit is tighter, reach + 0.8 (3.8 for reach 3), and only a
                // strictly nearer monster replaces the current best.
                if (d > reach + 0.8f || d >= bestD) continue;
                // Beyond one unit, a monster must lie within about 78 degrees of the flattened aim
                // (dot 0.2); closer ones count from any side.
                if (d > 1f && Vector3.Dot(DomainHelpers.Flat(toNpc).normalized, fwd) < 0.2f) continue;
                if (Combat.BlockedByWall(from + Vector3.up, n.CenterPosition,
                    casterPawn.transform, n.transform)) continue;
                best = n;
                bestD = d;
            }
            return best;
        }

        /// <summary>
        /// Protected monsters are excluded here and again in MahitoTransfigRunner.Begin.
        /// </summary>
        private static bool Usable(NpcBehaviour npc) =>
            npc != null && !npc.IsKilled && npc.netIdentity != null
            && !Combat.IsProtectedNpc(npc);

        // Only the teammate the aim ray actually hits, within reach. No fallback
        // to the nearest one.
        private Pawn AimedTeammate(float reach)
        {
            PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 aim);
            // A thinner 0.3 radius than the 0.8 used elsewhere, so only a teammate actually under
            // the aim is taken first.
            Combat.TargetHit aimed = Combat.CastForTarget(base.NetworkcasterIdentity, null, origin, aim, reach + 1.5f, 0.3f);
            Pawn best = aimed.Player != null ? aimed.Player.GetComponentInParent<Pawn>() : null;
            return Mate(best) && Flat(best.transform.position - casterPawn.transform.position) <= reach + 1f
                ? best
                : null;
        }

        private Pawn PickTeammate(float reach)
        {
            PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 aim);
            Vector3 from = casterPawn.transform.position;
            Combat.TargetHit aimed = Combat.CastForTarget(base.NetworkcasterIdentity, null, origin, aim, reach + 1.5f, 0.8f);
            Pawn hit = aimed.Player != null ? aimed.Player.GetComponentInParent<Pawn>() : null;
            // This uses the same acceptance as PickTarget's aim hit. The fallback below uses the
            // same angle, range and wall tests, but draws the wall line to each player's position
            // plus one unit up.
            if (Mate(hit) && Flat(hit.transform.position - from) <= reach + 1f) return hit;
            Vector3 fwd = DomainHelpers.Flat(aim).normalized;
            Pawn best = null;
            float bestD = float.MaxValue;
            foreach (Pawn p in ShadowHelpers.Players())
            {
                if (!Mate(p)) continue;
                Vector3 toP = p.transform.position - from;
                float d = Flat(toP);
                if (d > reach + 0.8f || d >= bestD) continue;
                if (d > 1f && Vector3.Dot(DomainHelpers.Flat(toP).normalized, fwd) < 0.2f) continue;
                if (Combat.BlockedByWall(from + Vector3.up, p.transform.position + Vector3.up,
                    casterPawn.transform, p.transform)) continue;
                best = p;
                bestD = d;
            }
            return best;
        }

        private bool Mate(Pawn p)
        {
            // A teammate is any living pawn other than the caster that has no PawnAIFollower
            // component.
            return p != null && p != casterPawn && !p.IsDead
                && p.GetComponent<PawnAIFollower>() == null;
        }

        private static float Flat(Vector3 v)
        {
            // Distances are horizontal only; height differences are ignored.
            v.y = 0f;
            return v.magnitude;
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Fx.MahitoHandle returns true when it handled the code; otherwise the base Spell
            // handles it.
            if (Fx.MahitoHandle(this, (int)effectType, position, rotation)) return;
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
