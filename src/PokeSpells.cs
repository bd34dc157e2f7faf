/*
 * Defines two instant spells whose work is done on the server and shown on clients through packed
 * RpcPlayEffect calls. Gunk Shot aims from the caster, finds where the glob should burst, and
 * hands the blast to a DelayedBlast timed by its flight. It then sends the muzzle, radius and
 * flight so clients draw the glob from the wand tip. Trick Room reads its settings and fits a zone
 * from the caster's floor up to the ceiling, registering it with TrickRoom and TrickRoomServer. It
 * then sends the settings in two Rpcs, which each client pairs by id before building its own copy.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ------------------------------------------------------------------ Gunk Shot

    // A glob of gunk thrown from the wand. It flies a short way, then bursts,
    // hurting and throwing about enemies, players and props nearby.
    public class Poke2GunkShotSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server aims and spawns the blast; on clients the activation ends after the
            // base call.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 from, target;
                PokeAim.Get(casterPawn, out from, out target);
                NetworkIdentity caster = NetworkcasterIdentity;
                // The cast reaches at least 3 m even when GunkRange is set lower.
                Combat.TargetHit aim = Combat.CastForTarget(caster, netIdentity, from, target,
                    Mathf.Max(3f, Cfg.GunkRange.Value), 0.8f);
                // On a hit the glob bursts at the hit point; on a miss it bursts at the end point,
                // pulled back 0.3 along target.
                Vector3 burst = aim.Found ? aim.Point : aim.Point - target * 0.3f;

                Vector3 muzzle; Vector3 muzzleAim;
                // When PokeAim.WandTip succeeds, its point is the muzzle; otherwise the aim origin
                // is used.
                muzzle = PokeAim.WandTip(this, out muzzleAim) ? muzzleAim : from;
                // Flight time is distance over speed, with speed at least 1 and time at least 0.15
                // s; 12 m at speed 20 takes 0.6 s.
                float flight = Mathf.Max(0.15f, Vector3.Distance(muzzle, burst) / Mathf.Max(1f, Cfg.GunkSpeed.Value));
                float radius = Mathf.Clamp(Cfg.GunkRadius.Value, 0.5f, 10f);
                GameObject go = new GameObject("MOD_GunkShot");
                // DelayedBlast is given the same burst point, flight and radius that the Rpc
                // sends, tying the damage to the drawn glob.
                go.AddComponent<DelayedBlast>().Init(caster, burst, flight, radius,
                    Cfg.GunkEnemyDamage.Value, Cfg.GunkPlayerDamage.Value, Cfg.GunkPropDamage.Value, 12f, "Gunk Shot");
                // One Rpc; the muzzle rides in the rotation so every client starts from the wand tip.
                RpcPlayEffect((SpellEffectType)FxType.GunkShot, burst, new Quaternion(
                    muzzle.x, muzzle.y, muzzle.z,
                    // radius in 0.1m steps and flight, both packed beside the muzzle
                    Mathf.Round(radius * 10f) * 100f + Mathf.Min(flight, 60f)));
            }
            catch (Exception e) { Plugin.Log.LogError("Gunk Shot failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((FxType)effectType == FxType.GunkShot)
            {
                // StartPoint turns the sent muzzle into the point this client draws the glob from.
                Vector3 muzzle = PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z));
                // A radius of 2.5 and a flight of 0.8 arrive as 2500.8, so packed is 25, flight is
                // 2500.8 minus 2500 = 0.8, and radius is 25 / 10 = 2.5. The 60 s cap on flight
                // keeps it below the hundreds digit that holds the radius.
                float packed = Mathf.Floor(rotation.w / 100f);
                Fx.GunkShot(this, muzzle, position,
                    rotation.w - packed * 100f, packed / 10f, Poke2Sounds.Piss);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // ------------------------------------------------------------------ Trick Room

    // Slows monsters and speeds players up in a zone for a while.
    public class Poke2TrickRoomSpell : Spell
    {
        /// <summary>
        /// The pending fields hold the TrickRoomOpen half of the zone until the TrickRoomSpeed Rpc
        /// with the same id arrives; a rotation has only four floats, too few for id, duration,
        /// radius, height and both speeds.
        /// </summary>
        private int pendingId;
        private Vector3 pendingCenter;
        private float pendingDuration;
        private float pendingRadius;
        private float pendingHeight;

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
                // Duration is clamped to 1–300 s, enemy speed to 0.02–1 so monsters are never sped
                // up, and player speed to 1–5 so players are never slowed. A radius of 0 is logged
                // as covering everywhere.
                float duration = Mathf.Clamp(Cfg.TrickRoomDuration.Value, 1f, 300f);
                float radius = Mathf.Max(0f, Cfg.TrickRoomRadius.Value);
                float enemySpeed = Mathf.Clamp(Cfg.TrickRoomEnemySpeed.Value, 0.02f, 1f);
                float playerSpeed = Mathf.Clamp(Cfg.TrickRoomFriendlySpeed.Value, 1f, 5f);

                // The zone starts on the floor at the caster's feet and reaches up to the ceiling above them.
                Vector3 center = Combat.FloorBelow(casterPawn.transform.position + Vector3.up * 0.3f,
                    casterPawn.transform, 3f);
                // Height is the headroom above the floor plus 0.3 m, clamped to 2.5–12 m, so a 1.8
                // m ceiling still gives a 2.5 m zone.
                float height = Mathf.Clamp(Combat.HeadroomAbove(center + Vector3.up * 0.3f,
                    casterPawn.transform, 12f) + 0.3f, 2.5f, 12f);

                // The server registers the zone under a fresh id and makes sure TrickRoomServer is
                // running, then sends the same id in both Rpcs.
                int id = TrickRoom.NewId();
                TrickRoom.Add(id, center, radius, height, duration, enemySpeed, playerSpeed);
                TrickRoomServer.Ensure();
                // Open sends id, duration, radius and height; Speed follows with the id and the
                // two speeds.
                RpcPlayEffect((SpellEffectType)FxType.TrickRoomOpen, center,
                    new Quaternion(id, duration, radius, height));
                RpcPlayEffect((SpellEffectType)FxType.TrickRoomSpeed, center,
                    new Quaternion(id, enemySpeed, playerSpeed, 0f));
                Plugin.Log.LogInfo(string.Format(
                    "Trick Room for {0:0}s: monsters x{1:0.##} speed, players x{2:0.##}",
                    duration, enemySpeed, playerSpeed) + (radius > 0f ? string.Format(" within {0:0}m.", radius) : " everywhere."));
            }
            catch (Exception e) { Plugin.Log.LogError("Trick Room failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((FxType)effectType)
            {
                case FxType.TrickRoomOpen:
                    // The id is sent as a float and rounded back so it can be matched against the
                    // one in the Speed Rpc.
                    pendingId = Mathf.RoundToInt(rotation.x);
                    pendingCenter = position;
                    pendingDuration = rotation.y;
                    pendingRadius = rotation.z;
                    pendingHeight = rotation.w;
                    break;
                case FxType.TrickRoomSpeed:
                {
                    int id = Mathf.RoundToInt(rotation.x);
                    // A Speed Rpc whose id differs from the last Open received is ignored, so the
                    // zone is only built from matching halves.
                    if (id != pendingId) break;
                    // The client builds its own TrickRoom entry from both halves and passes it to
                    // Fx.TrickRoomOpen with no sound event.
                    Fx.TrickRoomOpen(TrickRoom.Add(id, pendingCenter, pendingRadius, pendingHeight, pendingDuration, rotation.y, rotation.z),
                        default(FMODUnity.EventReference));
                    break;
                }
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    break;
            }
        }
    }
}
