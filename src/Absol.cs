/*
 * Two instant-cast spells whose gameplay runs only on the server. Night Slash strikes everything
 * inside a box ahead of the caster, shortened by walls, with one shared critical roll. Sucker
 * Punch hits the single target under the crosshair and hits harder when that monster's current
 * target is within 8 m. If nothing valid is hit it refunds the charge. Each spell then calls
 * RpcPlayEffect, packing its parameters into the Quaternion argument, and its UserCode override
 * unpacks them on every client. Effect types it does not own pass on to the base.
 */
using System;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // === Night Slash ===================================================
    // A box-shaped slash straight ahead of the caster, cut short by walls.
    // One roll decides whether the whole slash is a critical.
    public class AbsolSlashSpell : Spell
    {
        private const SpellEffectType FxSlash = (SpellEffectType)Fx.AbsolSlashCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // Filled in before base.Awake runs, so the base setup already has the spell data.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // base.OnSpellActivate runs everywhere, but only the server resolves hits. Clients
            // learn of the slash only through the effect RPC.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                NetworkIdentity caster = NetworkcasterIdentity;
                Vector3 start; Vector3 aim; PokeAim.Get(casterPawn, out start, out aim);
                Vector3 dir = DomainHelpers.Flat(aim);
                // A near-vertical aim flattens to almost nothing (length under 0.01), so the
                // caster's facing is used instead and LookRotation later gets a usable direction.
                if (dir.sqrMagnitude < 0.0001f) dir = DomainHelpers.Flat(casterPawn.transform.forward);
                dir.Normalize();
                float reach = Mathf.Clamp(Cfg.AbsolSlashReach.Value, 1f, 12f);
                float width = Mathf.Clamp(Cfg.AbsolSlashWidth.Value, 1f, 12f);
                Vector3 eye = casterPawn.transform.position + Vector3.up * 1.0f;
                // Reach is cut to the free distance plus 0.3. For example, a reach of 8 with
                // Combat.FreeDistance returning 3 gives 3.3, so the box stops at the wall.
                reach = Mathf.Min(reach, Combat.FreeDistance(eye, dir, reach, 0.3f, casterPawn.transform) + 0.3f);
                // A slash is a cut: roll once for all of them.
                bool crit = UnityEngine.Random.value < Mathf.Clamp01(Cfg.AbsolSlashCritChance.Value);
                // For example, an enemy damage of 20 with a multiplier of 1.5 rounds to 30 on a
                // critical. Without a critical the multiplier stays 1.
                float mult = crit ? Mathf.Clamp(Cfg.AbsolSlashCritMultiplier.Value, 1f, 10f) : 1f;
                int eDmg = Mathf.RoundToInt(Mathf.Max(0, Cfg.AbsolSlashEnemyDamage.Value) * mult);
                int pDmg = Mathf.RoundToInt(Mathf.Max(0, Cfg.AbsolSlashPlayerDamage.Value) * mult);
                // The box is centred halfway along the reach with half-extents (width/2, 1.2,
                // reach/2) turned to dir. It spans from eye level out to the full reach.
                Vector3 mid = eye + dir * (reach * 0.5f);
                int hits = 0;
                foreach (var v in Combat.GatherBox(caster, mid, new Vector3(width * 0.5f, 1.2f, reach * 0.5f),
                                                   Quaternion.LookRotation(dir), Combat.BreakValuables))
                {
                    // A target inside the box is skipped when a wall stands between the eye and
                    // its hit point.
                    if (Combat.BlockedByWall(eye, v.Point, casterPawn.transform, v.Root)) continue;
                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    // The push direction is dir tilted up by 0.2. hits counts only strikes for
                    // which Combat.Strike returns true.
                    if (Combat.Strike(v, caster, (dir + Vector3.up * 0.2f).normalized, eDmg, pDmg,
                                      Cfg.AbsolSlashPropDamage.Value, 6f)) hits++;
                }
                // x, y = line direction; z = reach; w = width (+1000 on a critical).
                RpcPlayEffect(FxSlash, eye,
                              new Quaternion(dir.x, dir.z, reach, width + (crit ? 1000f : 0f)));
                Plugin.Log.LogInfo("Night Slash" + (crit ? " (critical)" : "") + " hit " + hits + " thing(s).");
            }
            catch (Exception e) { Plugin.Log.LogError("Night Slash failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == FxSlash) // 饱和流
            {
                // The server clamps width to 1-12, so a plain w is at most 12 and a critical w is
                // at least 1001. For example, w = 1004 reads as a critical of width 4.
                bool crit = rotation.w >= 999f;
                float width = crit ? rotation.w - 1000f : rotation.w;
                // The line direction is rebuilt on the XZ plane from the x and y that were packed.
                Fx.AbsolSlash(position, new Vector3(rotation.x, 0f, rotation.y), rotation.z, width, crit);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // === Sucker Punch ==================================================
    // Punches the monster under the crosshair, harder when it is chasing
    // someone close by. With friendly fire on, a player can be hit too.
    public class AbsolSuckerSpell : Spell
    {
        private const SpellEffectType FxSucker = (SpellEffectType)Fx.AbsolSuckerCode;

        public override bool IsInstantCast { get { return true; } }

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
                NetworkIdentity caster = NetworkcasterIdentity;
                Vector3 start; Vector3 aim; PokeAim.Get(casterPawn, out start, out aim);
                // Range is clamped to 2-40.
                Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity, start, aim,
                    Mathf.Clamp(Cfg.AbsolSuckerRange.Value, 2f, 40f), 0.6f);
                Vector3 tip; bool handy = PokeAim.WandTip(this, out tip);
                // dir holds a position, not a direction. It is the wand tip when PokeAim.WandTip
                // succeeds, otherwise the aim start, and clients draw the punch from it.
                Vector3 dir = handy ? tip : start;

                if (hit.Npc != null)
                {
                    NpcBehaviour npc = hit.Npc;
                    bool attacking = false;
                    try
                    {
                        Pawn t = npc.CurrentTargetPawn;
                        // The monster counts as attacking when its current target is alive and
                        // within 8 m (squared 64). Any exception while reading this leaves it
                        // false.
                        attacking = t != null && !t.IsDead
                                    && (t.transform.position - npc.transform.position).sqrMagnitude < 64f;
                    }
                    catch (Exception) { }
                    float mult = attacking ? Mathf.Clamp(Cfg.AbsolSuckerAttackMultiplier.Value, 1f, 10f) : 1f;
                    int dmg = Mathf.RoundToInt(Mathf.Max(0, Cfg.AbsolSuckerEnemyDamage.Value) * mult);
                    // For example, a damage of 15 with a multiplier of 2 deals 30. The 12 or 5
                    // passed to ToshiroKit.Hit depends on the attacking flag.
                    ToshiroKit.Hit(npc, dmg, aim, attacking ? 12f : 5f, caster, true);
                    RpcPlayEffect(FxSucker, hit.Point,
                                  new Quaternion(dir.x, dir.y, dir.z, attacking ? 1f : 0f));
                    Plugin.Log.LogInfo("Sucker Punch: " + dmg + " to " + npc.name + (attacking ? " (caught it attacking)" : "") + ".");
                }
                else if (hit.Player != null && Cfg.FriendlyFire.Value)
                {
                    Combat.HitPlayer(hit.Player, Cfg.AbsolSuckerPlayerDamage.Value, 6f, aim, caster, true);
                    RpcPlayEffect(FxSucker, hit.Point,
                                  new Quaternion(dir.x, dir.y, dir.z, 0f));
                }
                else
                {
                    // Nothing under the crosshair: keep the charge.
                    ToshiroKit.Refund(this, "Sucker Punch", "no monster under the crosshair");
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Sucker Punch failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == FxSucker) // 不意打ち
            {
                Vector3 start = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                // w above 0.5 reads back the attacking flag, which was sent as 1 or 0.
                Fx.AbsolSucker(start, position, rotation.w > 0.5f);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
