using System;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ------------------------------------------------------------------
    // Robin's spells:
    //   "Cien Fleur"   -> petals: grabs a monster and holds it in place
    //   "Ojos Fleur"   -> eyes:   shows the area, revealing monsters
    //   "Alas Fleur"   -> wings:  carries you
    //   "Gigante Mano" -> hands:  fall on the aimed point and blast it
    // ------------------------------------------------------------------

    // Cien Fleur. Arms bloom on the monster under the crosshair and hold it in place for
    // the flower's life; when the life runs out the monster is free again. No monster, or
    // one that can't be held, refunds the cast.
    public class RobinCienSpell : OnePieceSpell
    {
        private const int CienCode = Fx.RobinCienCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server acts, and a client stops after the base call.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                NpcBehaviour monster = RobinAim.Monster(this, casterPawn, NetworkcasterIdentity,
                    Mathf.Clamp(Cfg.RobinCienRange.Value, 2f, 80f));

                // No monster: refund the blooming, no handful of vines under an empty crosshair.
                if (monster == null) { Refund("Cien Fleur", "no monster under the crosshair"); return; }

                // The hold lasts 0.5 to 30 s whatever the setting, and clients get the same value
                // as data.y.
                float hold = Mathf.Clamp(Cfg.RobinCienSeconds.Value, 0.5f, 30f);
                // The protection check runs first, so a protected monster is never handed to
                // NpcHold. A fresh id per cast keeps each hold's key distinct.
                if (Combat.IsProtectedNpc(monster) ||
                    !NpcHold.Add(monster, "RobinCien" + OnePieceKit.NewId(), hold))
                { Refund("Cien Fleur", "that monster can't be held"); return; }

                // The monster's netId travels in a float slot and Play reads it back from data.x,
                // so an id stays exact only up to 16,777,216.
                Send(CienCode, monster.transform.position,
                    new Quaternion(monster.netId, hold, 0f, 0f));
            }
            catch (Exception ex) { Plugin.Log.LogError("Cien Fleur failed: " + ex); }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            if (code != CienCode) return false;
            Fx.RobinArms(OnePieceKit.NpcById(data.x), position, data.y, true);
            Sound(position, false);
            return true;
        }
    }

    // Ojos Fleur. An eye opens a short way ahead along the aim, stopping short of a wall;
    // every monster inside its radius (at most 16) is marked for the eye's seconds.
    public class RobinOjosSpell : OnePieceSpell
    {
        private const int ZoneCode = Fx.RobinOjosCode;
        private const int RevealCode = Fx.RobinOjosRevealCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
                float range = Mathf.Clamp(Cfg.RobinOjosRange.Value, 2f, 80f);

                // The eye rests just short of the first wall along the aim, at least a metre out.
                float offered = Combat.FreeDistance(origin, dir, range, 0.2f, casterPawn.transform);
                // Example: a wall 5 m out leaves the eye at 4.6 m. A wall closer than 1.4 m still
                // puts the eye 1 m out.
                Vector3 center = origin + dir * Mathf.Max(1f, offered - 0.4f);

                float visible = Mathf.Clamp(Cfg.RobinOjosSeconds.Value, 1f, 60f);
                // The yaw is in degrees and comes back as data.z for both the eye and its picture.
                float yaw = Quaternion.LookRotation(dir).eulerAngles.y;
                Send(ZoneCode, center,
                    new Quaternion(casterPawn.netId, visible, yaw, 0f));

                float radius = Mathf.Clamp(Cfg.RobinOjosRevealRadius.Value, 0f, 60f);
                int max = 16;
                int revealed = 0;
                foreach (NpcBehaviour npc in OnePieceKit.Monsters(center, radius))
                {
                    // At most 16 reveal messages go out per cast. Any further monsters are skipped
                    // in the order Monsters yields them.
                    if (revealed >= max) break;
                    Send(RevealCode, npc.CenterPosition,
                        new Quaternion(npc.netId, visible, 0f, 0f));
                    revealed++;
                }
                Plugin.Log.LogInfo($"Ojos Fleur: an eye for {visible:0}s, {revealed} monster(s) shown.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Ojos Fleur failed: " + ex); }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            if (code == ZoneCode)
            {
                Pawn caster = Named(data.x);
                Fx.RobinEye(position, data.y, data.z);
                // The sight is for the caster alone; the zone on the ground is for everyone.
                if (caster != null && caster.isLocalPlayer && Cfg.RobinOjosPicture.Value)
                    RobinEyeView.Show(position, data.z, data.y);
                Sound(position, false);
                return true;
            }
            if (code == RevealCode)
            {
                // The id was sent as a float, so it is rounded back before the cast to uint.
                SaiRevealFx.Reveal((uint)Mathf.RoundToInt(data.x), data.y, Fx.RobinPetal);
                return true;
            }
            return false;
        }
    }

    // Alas Fleur. Wings carry the caster: the flight lasts the configured seconds at the
    // configured speed and climb.
    public class RobinAlasSpell : OnePieceSpell
    {
        private const int AlasCode = Fx.RobinAlasCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                float flight = Mathf.Clamp(Cfg.RobinAlasSeconds.Value, 2f, 120f);
                float speed = Mathf.Clamp(Cfg.RobinAlasSpeed.Value, 1f, 30f);
                float climb = Mathf.Clamp(Cfg.RobinAlasClimb.Value, 0.5f, 20f);

                casterPawn.NotifyTeleported();
                Send(AlasCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, flight, speed, climb));
            }
            catch (Exception ex) { Plugin.Log.LogError("Alas failed: " + ex); }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            if (code != AlasCode) return false;
            Pawn bearer = Named(data.x);
            if (bearer == null) return true;
            // Only the bearer's own client starts the flight, while every client draws the wings.
            // A bearer that can't be found still claims the code, so nothing else plays it.
            if (bearer.isLocalPlayer) CrackFlight.Begin(bearer, data.y, data.z, data.w);
            Fx.RobinWings(bearer, data.y);
            Sound(position, false);
            return true;
        }
    }

    // Gigante Mano. Two hands rise over where the caster aims and fall after a short
    // delay, blasting everything within the radius of that point.
    public class RobinManoSpell : OnePieceSpell
    {
        private const int ManoCode = Fx.RobinManoCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                OnePieceKit.AimPoint(casterPawn, NetworkcasterIdentity, netIdentity,
                    Mathf.Clamp(Cfg.RobinManoRange.Value, 3f, 80f), out Vector3 zeroGround);

                float delay = Mathf.Clamp(Cfg.RobinManoDelay.Value, 0.2f, 4f);
                float radius = Mathf.Clamp(Cfg.RobinManoRadius.Value, 1f, 15f);

                GameObject host = new GameObject("MOD_RobinMano");
                // The blast runs on the server on its own object, centred 0.6 m above the aimed
                // ground. Negative damage settings count as zero.
                host.AddComponent<DelayedBlast>().Init(NetworkcasterIdentity,
                    zeroGround + Vector3.up * 0.6f, delay, radius,
                    Mathf.Max(0, Cfg.RobinManoEnemyDamage.Value),
                    Mathf.Max(0, Cfg.RobinManoPlayerDamage.Value),
                    Mathf.Max(0, Cfg.RobinManoPropDamage.Value),
                    16f, "Gigante Mano");

                Vector3 flat = OnePieceKit.FlatAim(casterPawn);
                // The flat aim has no height, so only its x and z travel, next to the radius and
                // the delay.
                Send(ManoCode, zeroGround, new Quaternion(radius, delay, flat.x, flat.z));
            }
            catch (Exception ex) { Plugin.Log.LogError("Gigante Mano failed: " + ex); }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            if (code != ManoCode) return false;
            Fx.RobinHands(this, position, data.x, data.y, new Vector3(data.z, 0f, data.w));
            Sound(position, false);
            return true;
        }
    }
}
