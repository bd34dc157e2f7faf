/*
 * On the server, Water Prison casts along the caster's aim and traps what it hits. A live NPC
 * takes priority; otherwise another living player is trapped, but only with friendly fire on. Each
 * trap gets a KisamePrisonRunner. A target that is already trapped, or a cast that hits nothing
 * usable, gives the charge back through GiveBack. SvStart and SvEnd broadcast the start and end
 * effects with values packed into a Quaternion, and every client decodes them in the override. The
 * trap id travels with both effects so the end effect can be matched to its start.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class KisameWaterPrisonSpell : Spell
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

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();

            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                Vector3 aimAt;
                Vector3 fwd;
                PokeAim.Get(casterPawn, out aimAt, out fwd);

                NetworkIdentity caster = NetworkcasterIdentity;
                // The reach is the configured range clamped to 3–100 units.
                Combat.TargetHit target = Combat.CastForTarget(
                    caster,
                    netIdentity,
                    aimAt,
                    fwd,
                    Mathf.Clamp(Cfg.KisamePrisonRange.Value, 3f, 100f),
                    1f);

                // The trap lasts between 1 and 60 seconds.
                float seconds = Mathf.Clamp(Cfg.KisamePrisonSeconds.Value, 1f, 60f);

                if (target.Npc != null && !target.Npc.IsKilled && target.Npc.netIdentity != null)
                {
                    // One trap per target: a second cast on the same target is refused and the
                    // charge is returned.
                    if (KisamePrisonRunner.Traps(target.Npc.netId))
                    {
                        GiveBack(target.Npc.name + " is already trapped");
                        return;
                    }

                    KisamePrisonRunner trap = KisamePrisonRunner.ForNpc(this, target.Npc, caster, seconds);
                    SvStart(trap, target.Npc.transform.position);
                    Plugin.Log.LogInfo(string.Format(
                        "Water Prison trapped {0} for {1:0.#}s{2}.",
                        target.Npc.name,
                        seconds,
                        trap.Holding ? "" : " (it can't be held, it just drowns)"));
                    return;
                }

                if (target.Player != null && Cfg.FriendlyFire.Value)
                {
                    // The hit component may sit on a child object, so the Pawn is looked up
                    // through its parents.
                    Pawn victim = target.Player.GetComponentInParent<Pawn>();
                    // Casters cannot trap themselves, and dead players are skipped.
                    if (victim != null && !victim.IsDead && victim != casterPawn)
                    {
                        if (KisamePrisonRunner.Traps(victim.netId))
                        {
                            GiveBack(victim.PlayerName + " is already trapped");
                            return;
                        }

                        KisamePrisonRunner trap = KisamePrisonRunner.ForPlayer(this, victim, caster, seconds);
                        SvStart(trap, victim.transform.position);
                        Plugin.Log.LogInfo(string.Format(
                            "Water Prison trapped {0} for {1:0.#}s.",
                            victim.PlayerName,
                            seconds));
                        return;
                    }
                }

                GiveBack("no monster under the crosshair");
            }
            catch (Exception error)
            {
                Plugin.Log.LogError("Water Prison failed: " + error);
            }
        }

        void GiveBack(string why)
        {
            // Adds back chargePerCast, but never less than 1 charge, and caps the result at
            // MaxCharges. For example, with MaxCharges 3, 2 current charges and chargePerCast 1,
            // the result is 3; with 3 current charges it stays 3.
            int back = Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast));
            SetCurrentCharges(back);
            Plugin.Log.LogInfo("Water Prison: " + why + ", charge returned.");
        }

        void SvStart(KisamePrisonRunner r, Vector3 at)
        {
            // x is the target netId, y the remaining seconds, z the kind (0 for NPC, 2 for player)
            // and w the trap id. They are all floats and get rounded back when decoded.
            RpcPlayEffect(
                (SpellEffectType)Fx.KisamePrisonCode,
                at,
                new Quaternion(r.TargetId, r.Remaining, r.Kind, r.Id));
        }

        public void SvEnd(int prisonId, Vector3 at)
        {
            // The end effect needs only the trap id, which goes in x.
            RpcPlayEffect((SpellEffectType)Fx.KisamePrisonEndCode, at, new Quaternion(prisonId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int type = (int)effectType;

            if (type == Fx.KisamePrisonCode)
            {
                int trapId = Mathf.RoundToInt(rotation.w);
                int trapTargetId = Mathf.RoundToInt(rotation.x);
                Vector3 pos = position;
                float seconds = rotation.y;
                int kind = Mathf.RoundToInt(rotation.z);

                // The start effect uses the spell's start sound; the end effect below uses its
                // impact sound.
                Fx.KisamePrison(trapId, (uint)trapTargetId, pos, seconds, kind, spellData != null ? spellData.startEvent : default(FMODUnity.EventReference));
                return;
            }

            if (type == Fx.KisamePrisonEndCode)
            {
                int trapId = Mathf.RoundToInt(rotation.x);
                Vector3 pos = position;

                Fx.KisamePrisonEnd(trapId, pos, spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
