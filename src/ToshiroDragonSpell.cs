/*
 * Each spell here resolves its work in OnSpellActivate only on the server, aiming from the caster.
 * It broadcasts an effect code whose Quaternion slots carry the parameters, and each RPC handler
 * renders its own codes and passes the rest to the base spell. Hyorinmaru schedules Land for when
 * the shot arrives, and Hyoten Hyakkaso schedules Bloom after its pause, both through
 * ToshiroKit.After. ToshiroShared.Freeze holds a monster through NpcHold and broadcasts the freeze
 * effect, which HandleFreeze renders in the handlers that route that code to it.
 */
using System;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary><c>Hyorinmaru</c>: an ice dragon shot that damages and
    /// freezes what it lands on.</summary>
    public class ToshiroDragonSpell : Spell
    {
        private const int DragonShotCode = Fx.ToshiroDragonCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server resolves hits; clients only render the RPC.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                NetworkIdentity caster = NetworkcasterIdentity;
                PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 direction);
                // Range is clamped to 3..80 m.
                Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity, eye, direction,
                    Mathf.Clamp(Cfg.ToshiroDragonRange.Value, 3f, 80f), 0.6f);
                // On a miss, hit.Point is still used, moved 0.3 m back toward the caster.
                Vector3 point = hit.Found ? hit.Point : hit.Point - direction * 0.3f;
                Vector3 muzzle = PokeAim.WandTip(this, out Vector3 tip) ? tip : eye;
                // Flight time is distance over speed (2..80 m/s), clamped to 0.05..4 s. For
                // example, 24 m at 12 m/s gives 2 s, while 80 m at 2 m/s would be 40 s and is cut
                // to 4 s.
                float seconds = Mathf.Clamp(Vector3.Distance(muzzle, point)
                    / Mathf.Clamp(Cfg.ToshiroDragonSpeed.Value, 2f, 80f), 0.05f, 4f);
                // The targets are captured at cast time. Land re-checks the monster because it may
                // die during the flight.
                NpcBehaviour npc = hit.Npc;
                PawnHurtbox player = hit.Player;
                // Land runs after the same delay the clients use to animate the shot, which is
                // sent in w.
                ToshiroKit.After(seconds, () => Land(caster, point, direction, npc, player));
                RpcPlayEffect((SpellEffectType)DragonShotCode, point,
                    new Quaternion(muzzle.x, muzzle.y, muzzle.z, seconds));
            }
            catch (Exception error) { Plugin.Log.LogError("Hyorinmaru failed: " + error); }
        }

        private void Land(NetworkIdentity caster, Vector3 point, Vector3 direction,
                          NpcBehaviour npc, PawnHurtbox player)
        {
            // Freeze lasts 0..30 s. Freeze rejects anything at or below 0.05 s, so 0 turns
            // freezing off.
            float freeze = Mathf.Clamp(Cfg.ToshiroDragonFreezeSeconds.Value, 0f, 30f);
            int frozen = 0;
            if (npc != null && !npc.IsKilled)
            {
                ToshiroKit.Hit(npc, Cfg.ToshiroDragonEnemyDamage.Value, direction, 4f, caster, true);
                if (ToshiroShared.Freeze(this, npc, freeze, "ToshiroDragon")) frozen++;
            }
            else if (player != null && Cfg.FriendlyFire.Value)
            {
                // A player is hit only when the shot found no living monster and friendly fire is
                // on.
                Combat.HitPlayer(player, Cfg.ToshiroDragonPlayerDamage.Value, 4f, direction, caster, true);
            }
            float splash = Mathf.Clamp(Cfg.ToshiroDragonSplashRadius.Value, 0f, 10f);
            // Splash applies only above 0.1 m.
            if (splash > 0.1f)
            {
                foreach (NpcBehaviour extra in Combat.FindEnemies(point, splash))
                {
                    // The direct target was already handled, even if it has since died.
                    if (extra == npc) continue;
                    ToshiroKit.Hit(extra, Cfg.ToshiroDragonSplashDamage.Value, extra.CenterPosition - point, 2f, caster, true);
                    // Splash monsters get 0.66 of the freeze, so 6 s becomes 3.96 s, and a
                    // knockback of 2 pushing away from the point.
                    if (ToshiroShared.Freeze(this, extra, freeze * 0.66f, "ToshiroDragon")) frozen++;
                }
            }
            // The prop smash radius is 0.6 of the splash but at least 1 m: a splash of 5 gives 3
            // m, and a splash of 0 gives 1 m.
            Combat.SmashObjects(caster, point, Mathf.Max(1f, splash * 0.6f), Cfg.ToshiroDragonPropDamage.Value, 3f);
            Plugin.Log.LogInfo("Hyorinmaru froze " + frozen + " monster(s).");
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == DragonShotCode)   // muzzle on the wand nozzle
            {
                // Each client recomputes the start from the sent muzzle through
                // PokeAim.StartPoint; w is the flight time.
                Vector3 muzzle = PokeAim.StartPoint(this,
                    new Vector3(rotation.x, rotation.y, rotation.z));
                Fx.ToshiroDragon(muzzle, position, rotation.w);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default(FMODUnity.EventReference), muzzle);
                return;
            }
            if (ToshiroShared.HandleFreeze(code, position, rotation)) return;
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    static class ToshiroShared
    {
        private const int FreezeCode = Fx.ToshiroFreezeCode;

        /// <summary>
        /// Returns true only when a hold was placed. The effect is best effort, so a failed RPC
        /// still counts as frozen.
        /// </summary>
        public static bool Freeze(Spell spell, NpcBehaviour npc, float seconds, string key)
        {
            // Player-controlled monsters are never held.
            if (npc == null || npc.IsKilled || seconds <= 0.05f || Combat.IsPlayerControlled(npc)) return false;
            // The key combines the caller's tag with the monster's netId. If NpcHold.Add refuses,
            // no effect is sent.
            if (!NpcHold.Add(npc, key + "#" + npc.netId, seconds)) return false;

            try
            {
                if (spell != null)
                    spell.RpcPlayEffect((SpellEffectType)FreezeCode,
                        npc.transform.position,
                        new Quaternion(npc.netId, seconds, 0f, 0f));
            }
            catch (Exception) { }
            return true;
        }

        public static bool HandleFreeze(int code, Vector3 position, Quaternion rotation)
        {
            if (code != FreezeCode) return false;
            // x carries the netId as a float, rounded back to an integer; y is the duration.
            Fx.ToshiroFreeze((uint)Mathf.RoundToInt(rotation.x), position, rotation.y);
            return true;
        }
    }

    /// <summary><c>Rokui Hyoketsu</c>: strikes the monster under the crosshair,
    /// locks it in place and strikes it again when the lock ends.</summary>
    public class ToshiroPillarsSpell : Spell
    {
        private const int PrisonCode = Fx.ToshiroPillarsCode;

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
                NetworkIdentity caster = NetworkcasterIdentity;
                PokeAim.Get(casterPawn, out Vector3 aimFrom, out Vector3 aimDir);
                // Range is clamped to 2..60 m.
                NpcBehaviour target = Combat.CastForMonster(caster, netIdentity, aimFrom, aimDir,
                    Mathf.Clamp(Cfg.ToshiroPillarsRange.Value, 2f, 60f), 0.8f).Npc;
                // With no monster the cast is refunded and nothing is sent.
                if (target == null) { ToshiroKit.Refund(this, "Rokui Hyoketsu", "no monster under the crosshair"); return; }

                float seconds = Mathf.Clamp(Cfg.ToshiroPillarsSeconds.Value, 0.5f, 60f);
                int damage = Cfg.ToshiroPillarsEnemyDamage.Value;
                // The first strike has zero knockback.
                ToshiroKit.Hit(target, damage, Vector3.up, 0f, caster, true);
                // A monster killed by that strike is never held, and the effect then lasts 0.6 s
                // instead of the hold time.
                bool held = !target.IsKilled
                    && NpcHold.Add(target, "ToshiroPillars#" + target.netId, seconds);
                if (held)
                {
                    // bound keeps the reference for the delayed strike, which has knockback 2. The
                    // strike is skipped if the monster is gone or dead by then.
                    NpcBehaviour bound = target;
                    ToshiroKit.After(seconds, () =>
                    {
                        if (bound != null && !bound.IsKilled)
                            ToshiroKit.Hit(bound, damage, Vector3.up, 2f, caster, true);
                    });
                }
                RpcPlayEffect((SpellEffectType)PrisonCode,
                    target.transform.position,
                    new Quaternion(target.netId, held ? seconds : 0.6f, 0f, 0f));
                Plugin.Log.LogInfo("Rokui Hyoketsu " + (held ? "locked" : "struck") + " " + target.name + ".");
            }
            catch (Exception error) { Plugin.Log.LogError("Rokui Hyoketsu failed: " + error); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == PrisonCode)
            {
                // x is the netId and y the shown duration.
                Fx.ToshiroPillars((uint)Mathf.RoundToInt(rotation.x), position, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.castEvent
                    : default(FMODUnity.EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary><c>Ice Path</c>: a strip of ice laid along the floor in the
    /// aim direction.</summary>
    public class ToshiroPathSpell : Spell
    {
        private const int PathCode = Fx.ToshiroPathCode;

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
                // Aim is flattened to the floor plane, and a pawn with no aim uses its facing.
                // Aiming straight up or down leaves a zero vector, which falls back to world
                // forward.
                Vector3 direction = DomainHelpers.Flat(casterPawn.AimDirection.sqrMagnitude > 0.0001f
                    ? casterPawn.AimDirection : casterPawn.transform.forward);
                if (direction.sqrMagnitude < 0.0001f) direction = Vector3.forward;
                direction.Normalize();
                // The path starts on the floor under the caster, 0.8 m behind.
                Vector3 start = Combat.FloorBelow(casterPawn.transform.position + Vector3.up * 0.3f,
                    casterPawn.transform, 2f) - direction * 0.8f;
                float requested = Mathf.Clamp(Cfg.ToshiroPathLength.Value, 2f, 50f);
                // Reach is the free distance along the path plus 0.4 m, at least 2 m, so walls
                // shorten the strip.
                float reach = Mathf.Max(2f, Combat.FreeDistance(
                    start + Vector3.up * 0.5f, direction, requested, 0.3f, casterPawn.transform) + 0.4f);
                float width = Mathf.Clamp(Cfg.ToshiroPathWidth.Value, 0.8f, 8f);
                float seconds = Mathf.Clamp(Cfg.ToshiroPathSeconds.Value, 1f, 120f);
                float speed = Mathf.Clamp(Cfg.ToshiroPathSpeed.Value, 1f, 5f);
                // Path: x=dir.x, y=dir.z, z=seconds + speed*10 in thousands,
                // w=reach*10 in thousands + width*10.
                RpcPlayEffect((SpellEffectType)PathCode, start,
                    new Quaternion(direction.x, direction.z,
                        seconds + Mathf.Round(speed * 10f) * 1000f,
                        Mathf.Round(reach * 10f) * 1000f + Mathf.Round(width * 10f)));
                Plugin.Log.LogInfo("Ice Path: " + reach.ToString("0.#")
                    + "m of ice for " + seconds.ToString("0") + "s.");
            }
            catch (Exception error) { Plugin.Log.LogError("Ice Path failed: " + error); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == PathCode)
            {
                // Decodes the packing. Seconds 30 and speed 2.5 send z = 30 + 25 × 1000 = 25030,
                // which gives speed floor(25.03)/10 = 2.5 and seconds 25030 − 25000 = 30. This
                // holds because seconds stay below 120 and width × 10 stays at most 80, both under
                // 1000.
                float speed = Mathf.Floor(rotation.z / 1000f) / 10f;
                float seconds = rotation.z - Mathf.Floor(rotation.z / 1000f) * 1000f;
                float reach = Mathf.Floor(rotation.w / 1000f) / 10f;
                float width = (rotation.w - Mathf.Floor(rotation.w / 1000f) * 1000f) / 10f;
                GameObject obj = new GameObject("MOD_ToshiroPath");
                ToshiroPathFx fx = obj.AddComponent<ToshiroPathFx>();
                // The direction's x and z were sent in x and y and are rebuilt on the floor plane.
                // Each client builds its own path object.
                fx.Init(position, new Vector3(rotation.x, 0f, rotation.y), reach, width,
                    seconds, Mathf.Max(1f, speed));
                Fx.PlaySound(spellData != null ? spellData.castEvent
                    : default(FMODUnity.EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary><c>Hyoten Hyakkaso</c>: a snow field blooms under the aim
    /// point; after a pause the monsters inside it are struck and frozen.</summary>
    public class ToshiroFlowersSpell : Spell
    {
        private const int SnowCode = Fx.ToshiroSnowCode;
        private const int FlowerCode = Fx.ToshiroFlowerCode;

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
                NetworkIdentity caster = NetworkcasterIdentity;
                PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 direction);
                Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity, eye, direction,
                    Mathf.Clamp(Cfg.ToshiroFlowersRange.Value, 3f, 80f), 0.4f);
                // The field centres on the floor below a point 0.4 m short of the hit, searching
                // up to 6 m down.
                Vector3 center = Combat.FloorBelow(hit.Point - direction * 0.4f, casterPawn.transform, 6f);
                float radius = Mathf.Clamp(Cfg.ToshiroFlowersRadius.Value, 1f, 20f);
                float delay = Mathf.Clamp(Cfg.ToshiroFlowersDelay.Value, 0f, 10f);
                float seconds = Mathf.Clamp(Cfg.ToshiroFlowersSeconds.Value, 0.5f, 60f);
                // x=radius (m), y=pause before the bloom (s).
                RpcPlayEffect((SpellEffectType)SnowCode, center,
                    new Quaternion(radius, delay, 0f, 0f));
                // The snow effect goes out at once, and Bloom runs after the same delay the
                // clients show.
                ToshiroKit.After(delay, () => Bloom(caster, center, radius, seconds));
            }
            catch (Exception error) { Plugin.Log.LogError("Hyoten Hyakkaso failed: " + error); }
        }

        private void Bloom(NetworkIdentity caster, Vector3 center, float radius, float seconds)
        {
            // The search reaches 0.5 m beyond the field and starts from 1 m above its centre.
            System.Collections.Generic.List<NpcBehaviour> monsters =
                Combat.FindEnemies(center + Vector3.up, radius + 0.5f);
            // Sorting nearest first lets the cap (1..50) take the closest monsters.
            monsters.Sort((a, b) =>
                (a.CenterPosition - center).sqrMagnitude
                    .CompareTo((b.CenterPosition - center).sqrMagnitude));
            int cap = Mathf.Clamp(Cfg.ToshiroFlowersMaxMonsters.Value, 1, 50);
            int frozen = 0;
            foreach (NpcBehaviour target in monsters)
            {
                if (frozen >= cap) break;
                // Monsters behind a wall, as seen from 2.5 m above the centre, are skipped without
                // counting toward the cap.
                if (Combat.BlockedByWall(center + Vector3.up * 2.5f,
                        target.CenterPosition, null, target.transform)) continue;
                ToshiroKit.Hit(target, Cfg.ToshiroFlowersEnemyDamage.Value, Vector3.up, 0f, caster, true);
                // Monsters killed by the strike are not counted.
                if (target.IsKilled) continue;
                // Player-controlled monsters are struck but not held. Their effect then lasts 0.6
                // s, and they still count toward the cap.
                bool held = !Combat.IsPlayerControlled(target)
                    && NpcHold.Add(target, "ToshiroFlower#" + target.netId, seconds);
                try
                {
                    RpcPlayEffect((SpellEffectType)FlowerCode,
                        target.transform.position,
                        new Quaternion(target.netId, held ? seconds : 0.6f, 0f, 0f));
                }
                catch (Exception) { }
                frozen++;
            }
            Plugin.Log.LogInfo("Hyoten Hyakkaso froze " + frozen + " monster(s).");
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == SnowCode)
            {
                Fx.ToshiroSnow(position, rotation.x, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.castEvent
                    : default(FMODUnity.EventReference), position);
                return;
            }
            if (code == FlowerCode)
            {
                Fx.ToshiroFlower((uint)Mathf.RoundToInt(rotation.x), position, rotation.y);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
