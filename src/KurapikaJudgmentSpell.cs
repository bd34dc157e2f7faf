/*
 * Five Kurapika spells share one pattern: each OnSpellActivate works only on the server and only
 * with a live caster, resolves its effect, then calls Send with an effect code, a position and a
 * Quaternion whose components carry ids and numbers instead of a rotation. The matching
 * RpcPlayEffect override unpacks those components to play the visuals, and any code it does not
 * own falls through to the base handler. Jail, Holy and Dowsing call FriezaKit.Refund when they
 * find nothing to act on. Emperor Time instead spawns a KurapikaEmperorRunner that heals and
 * strikes over time on the server and calls back into the spell's Strike to show each hit.
 */
using System;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Kurapika's spells: Judgment Chain strikes whatever is under the crosshair, Chain Jail holds a monster
    // in place for a while, Holy Chain heals an ally (or Kurapika), Dowsing Chain points to loot or the way
    // out, and Emperor Time keeps Kurapika healing while it strikes and binds nearby monsters.
    public class KurapikaJudgmentSpell : FriezaKitSpell
    {
        /// <summary>
        /// The same code is used for Send and for the client-side dispatch, so both sides must
        /// agree on it.
        /// </summary>
        const int JudgmentFx = Fx.KurapikaJudgmentCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 o, d; PokeAim.Get(casterPawn, out o, out d);
                NetworkIdentity who = NetworkcasterIdentity;
                // Config range is clamped to 2–80 m, so a bad config value cannot give a zero or
                // huge reach.
                float range = Mathf.Clamp(Cfg.KurapikaJudgmentRange.Value, 2f, 80f);

                // the aimed body, whoever it is
                Combat.TargetHit aim = Combat.CastForTarget(who, netIdentity, o, d, range, 0.6f);

                // The branches are exclusive and checked in order: a monster wins over a player,
                // and a player wins over an obstacle, so each cast damages at most one thing.
                if (aim.Npc != null)
                {
                    // Mathf.Max turns a negative configured damage into 0 before it is applied.
                    FriezaKit.HitFresh(aim.Npc, Mathf.Max(0, Cfg.KurapikaJudgmentEnemyDamage.Value), d, 6f, true, who);
                }
                else if (aim.Player != null)
                {
                    // With friendly fire off, an aimed player takes nothing, but the effect below
                    // is still sent.
                    if (Cfg.FriendlyFire.Value)
                        Combat.HitPlayer(aim.Player, Mathf.Max(0, Cfg.KurapikaJudgmentPlayerDamage.Value), 4f, d, who, true);
                }
                else if (aim.Obstacle != null)
                {
                    // The prop push is the aim direction scaled by 5.
                    Combat.DamageProp(aim.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>(),
                        Mathf.Max(0, Cfg.KurapikaJudgmentPropDamage.Value), d * 5f, who);
                }
                // Sent on a miss too, so a chain always shows. x carries the caster's netId, and y
                // is 1 when a target or obstacle was hit, else 0.
                Send(JudgmentFx, aim.Point, new Quaternion(casterPawn.netId, aim.Found || aim.Obstacle != null ? 1f : 0f, 0f, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Judgment Chain failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // rotation.y is tested against 0.5 rather than equality, turning the float flag back
            // into a bool.
            if ((int)effectType == JudgmentFx)
            {
                Fx.KurapikaJudgment(CasterFrom(rotation.x), position, rotation.y > 0.5f);
                PlayImpact(position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Chain Jail: holds the monster under the crosshair in place for a while. Protected monsters cannot be held.
    public class KurapikaJailSpell : FriezaKitSpell
    {
        const int JailFx = Fx.KurapikaJailCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 o, d; PokeAim.Get(casterPawn, out o, out d);
                NpcBehaviour npc = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, o, d, Mathf.Clamp(Cfg.KurapikaJailRange.Value, 2f, 80f), 0.8f).Npc;
                float seconds = Mathf.Clamp(Cfg.KurapikaJailSeconds.Value, 0.5f, 60f);
                // Short-circuit order matters: protected monsters are rejected before NpcHold.Add
                // is tried, and a false from Add (hold not applied) also refunds the cast.
                if (npc == null || Combat.IsProtectedNpc(npc) || !NpcHold.Add(npc, "KurapikaChainJail", seconds))
                { FriezaKit.Refund(this, "Chain Jail: no monster under the crosshair that can be held"); return; }
                // Packing: x is the monster's netId, y the hold duration, z the caster's netId.
                Send(JailFx, npc.CenterPosition, new Quaternion(npc.netId, seconds, casterPawn.netId, 0f));
                Plugin.Log.LogInfo("Chain Jail on " + npc.name + ".");
            }
            catch (Exception e) { Plugin.Log.LogError("Chain Jail failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == JailFx)
            {
                Fx.KurapikaJail(CasterFrom(rotation.z), FriezaKit.Id(rotation.x), position, rotation.y);   // jailer id in .z, duration in .y
                PlayImpact(position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Holy Chain: heals the teammate under the crosshair, or Kurapika when nobody is aimed at or the one
    // aimed at is already at full health.
    public class KurapikaHolySpell : FriezaKitSpell
    {
        const int HolyFx = Fx.KurapikaHolyCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Pawn target = FriezaKit.AimedTeammate(casterPawn, netIdentity, Mathf.Clamp(Cfg.KurapikaHolyRange.Value, 2f, 80f));
                // Falls back to the caster when nobody is aimed at or the aimed teammate is full.
                // Example: teammate full, caster hurt, so the caster is healed.
                if (target == null || SakuraHeal.Full(target)) target = casterPawn;
                // Checked again on the final target, so when both are full (or nobody was aimed
                // and the caster is full) the cast is refunded.
                if (SakuraHeal.Full(target)) { FriezaKit.Refund(this, "Holy Chain: nobody needs healing"); return; }
                // The heal is at least 1 even if the config says 0 or less.
                target.Hurtbox.SvApplyHeal(Mathf.Max(1, Cfg.KurapikaHolyHeal.Value));
                // x is the caster's netId, y the healed pawn's netId, which the client resolves
                // with SakuraHeal.PawnById.
                Send(HolyFx, target.transform.position, new Quaternion(casterPawn.netId, target.netId, 0f, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Holy Chain failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == HolyFx)
            {
                Fx.KurapikaHoly(CasterFrom(rotation.x), SakuraHeal.PawnById(FriezaKit.Id(rotation.y)), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Dowsing Chain: points at the nearest loot within the loot range; when there is none, it points along
    // the route to the exit.
    public class KurapikaDowsingSpell : FriezaKitSpell
    {
        const int DowsingFx = Fx.KurapikaDowsingCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 from = casterPawn.transform.position;
                float near = Mathf.Clamp(Cfg.KurapikaDowsingLootRange.Value, 2f, 200f);
                Vector3 target = from;
                // Mode 0 means nothing found, 1 means loot and 2 means exit route. It travels in
                // rotation.z and is rounded back on the client.
                int mode = 0;

                // nearest loot that is neither destroyed nor in an inventory
                ValuableObject best = null;
                // Starting at near squared means only loot inside the range can win, and all
                // comparisons stay in squared metres. Example: near 10 gives a limit of 100.
                float bestD = near * near;
                foreach (ValuableObject v in UnityEngine.Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None))
                {
                    if (v == null) continue;
                    NetworkPhysicsPropDestroy pp = v.GetComponentInParent<NetworkPhysicsPropDestroy>();
                    // Loot with no NetworkPhysicsPropDestroy parent is not filtered here and still
                    // counts.
                    if (pp != null && (pp.isDestroyed || pp.IsInInventory())) continue;
                    float dd = (v.transform.position - from).sqrMagnitude;
                    // Loot within 1 m of the caster (squared distance under 1) is skipped.
                    if (dd < 1f || dd >= bestD) continue;
                    bestD = dd;
                    best = v;
                }
                if (best != null) { target = best.transform.position; mode = 1; }
                else if (ExitRoute.Find(casterPawn.transform, out Vector3[] path) != default(ExitRoute.Kind) &&
                         path != null && path.Length > 0)
                {
                    // Defaults to the route's last point, then takes the first point more than 4 m
                    // away (16 is 4 squared). Example: points at 2 m and 5 m pick the 5 m one; if
                    // all are within 4 m, the end is used.
                    target = path[path.Length - 1];
                    for (int i = 0; i < path.Length; i++)
                        if ((path[i] - from).sqrMagnitude > 16f) { target = path[i]; break; }   // skip a point you already stand near
                    mode = 2;
                }
                // nothing near and no way out found
                if (mode == 0)
                { FriezaKit.Refund(this, "Dowsing Chain: no loot near and no way out found"); return; }

                float seconds = Mathf.Clamp(Cfg.KurapikaDowsingSeconds.Value, 1f, 120f);
                // x is the caster's netId, y the display duration in seconds, z the mode.
                Send(DowsingFx, target, new Quaternion(casterPawn.netId, seconds, mode, 0f));
                Plugin.Log.LogInfo("Dowsing Chain points to " + (mode == 1 ? "loot" : "the exit") + ".");
            }
            catch (Exception e) { Plugin.Log.LogError("Dowsing Chain failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == DowsingFx)
            {
                Fx.KurapikaDowsing(CasterFrom(rotation.x), position, rotation.y, Mathf.RoundToInt(rotation.z));
                Fx.PlaySound(spellData != null ? spellData.startEvent : default(EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Emperor Time: for a while Kurapika heals every second, and at a set interval the nearest visible
    // monster in the radius is struck and briefly bound (monsters not yet bound are preferred).
    public class KurapikaEmperorSpell : FriezaKitSpell
    {
        const int EmperorFx = Fx.KurapikaEmperorCode;
        const int EmperorStrikeFx = Fx.KurapikaEmperorStrikeCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float seconds = Mathf.Clamp(Cfg.KurapikaEmperorSeconds.Value, 1f, 120f);
                // The runner lives on its own GameObject and keeps a reference back to this spell
                // so it can call Strike for visuals.
                new GameObject("MOD_KurapikaEmperor").AddComponent<KurapikaEmperorRunner>()
                    .Init(this, casterPawn, NetworkcasterIdentity, seconds);
                // x is the caster's netId, y the duration the client uses for its effect.
                Send(EmperorFx, casterPawn.transform.position,
                     new Quaternion(casterPawn.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Emperor Time for {0:0}s.", seconds));
            }
            catch (Exception e) { Plugin.Log.LogError("Emperor Time failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == EmperorFx)
            {
                Pawn p = CasterFrom(rotation.x);
                if (p != null) Fx.KurapikaEmperor(p, rotation.y);   // the duration rides in rotation.y
                Fx.PlaySound(spellData != null ? spellData.startEvent : default(EventReference), position);
                return;
            }
            if ((int)effectType == EmperorStrikeFx)
            {
                Fx.KurapikaEmperorStrike(CasterFrom(rotation.x), FriezaKit.Id(rotation.y), position);
                PlayImpact(position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }

        // shows a strike from the caster on the monster
        internal void Strike(Pawn caster, NpcBehaviour npc)
        {
            // this == null uses Unity's destroyed-object check, so strikes after the spell object
            // is gone send nothing.
            if (this == null || caster == null || npc == null) return;
            // A failed send is swallowed so the runner's Update keeps going.
            try { Send(EmperorStrikeFx, npc.CenterPosition, new Quaternion(caster.netId, npc.netId, 0f, 0f)); }
            catch (Exception) { }
        }
    }

    // Runs Emperor Time on the server: heals the caster each second and strikes the chosen monster every
    // interval. Ends when the time is up, the caster dies, or the round starts or ends.
    internal class KurapikaEmperorRunner : MonoBehaviour
    {
        KurapikaEmperorSpell spell;
        Pawn pawn;
        NetworkIdentity caster;
        /// <summary>
        /// until is the end time; nextStrike and nextHeal are the times of the next due tick.
        /// </summary>
        float until, nextStrike, nextHeal;

        public void Init(KurapikaEmperorSpell spell, Pawn pawn, NetworkIdentity caster, float seconds)
        {
            this.spell = spell; this.pawn = pawn; this.caster = caster;
            until = Time.time + seconds;
            // The first strike lands 0.3 s after start and the first heal after 1 s.
            nextStrike = Time.time + 0.3f;
            nextHeal = Time.time + 1f;
            // Both subscriptions are removed in OnDestroy; the static events would otherwise keep
            // calling a dead runner.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        /// <summary>
        /// The Unity null check avoids calling Destroy on a runner that has already been destroyed.
        /// </summary>
        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            // Ending here triggers OnDestroy, which unsubscribes from the round events.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time >= nextHeal)
            {
                // Rescheduled from now, so a long frame delays later heals instead of giving
                // several at once.
                nextHeal = Time.time + 1f;
                SakuraHeal.Quiet(pawn, Mathf.Max(0, Cfg.KurapikaEmperorHealPerSecond.Value));
            }
            if (Time.time < nextStrike) return;
            // The interval is read on every strike, so config changes apply mid-spell; it is
            // clamped to 0.2–10 s.
            nextStrike = Time.time + Mathf.Clamp(Cfg.KurapikaEmperorInterval.Value, 0.2f, 10f);

            float radius = Mathf.Clamp(Cfg.KurapikaEmperorRadius.Value, 1f, 40f);
            // A point 1.2 m above the feet is used both for the wall check and for the strike
            // direction.
            Vector3 eye = pawn.transform.position + Vector3.up * 1.2f;
            // nearest visible monster not yet bound by this spell, else the nearest visible one
            NpcBehaviour pick = null, nearest = null;
            float pickD = float.MaxValue, nearestD = float.MaxValue;
            foreach (NpcBehaviour n in Combat.FindEnemies(pawn.transform.position, radius))
            {
                if (n == null || n.IsKilled || Combat.IsPlayerControlled(n) ||
                    Combat.BlockedByWall(eye, n.CenterPosition, pawn.transform, n.transform)) continue;
                // Squared distance keeps the same ordering without a square root.
                float dd = (n.transform.position - pawn.transform.position).sqrMagnitude;
                if (dd < nearestD) { nearestD = dd; nearest = n; }
                // pick tracks the nearest monster not currently held under this spell's tag, and
                // nearest tracks any visible one.
                if (!NpcHold.IsHeld(n, "KurapikaEmperor") && dd < pickD) { pickD = dd; pick = n; }
            }
            // When every visible monster is already bound, the nearest is struck anyway. With none
            // visible, the tick does nothing.
            if (pick == null) pick = nearest;
            if (pick == null) return;

            FriezaKit.HitFresh(pick, Mathf.Max(0, Cfg.KurapikaEmperorEnemyDamage.Value), pick.CenterPosition - eye, 3f, true, caster);
            // A bind of 0 seconds turns binding off while keeping the damage.
            float bind = Mathf.Clamp(Cfg.KurapikaEmperorBindSeconds.Value, 0f, 10f);
            // Protected monsters still take the hit but are never held.
            if (bind > 0f && !Combat.IsProtectedNpc(pick)) NpcHold.Add(pick, "KurapikaEmperor", bind);
            if (spell != null) spell.Strike(pawn, pick);
        }

        void OnDestroy()
        {
            // Removes the handlers whether the runner ended by timeout, death or a round event.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
