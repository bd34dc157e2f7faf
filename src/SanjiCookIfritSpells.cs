/*
 * Holds two Sanji spells. Cooking records every player near the caster at cast time, later sends a
 * plate effect to each living guest, and later still heals every guest. Ifrit Jambe sends a speed
 * boost and leg flame to clients. On a repeating timer it then kicks the monster nearest the
 * caster, blasting the area and setting the target burning, and logs the kick count when the timer
 * finishes. Both route their visuals through Show, keyed by effect code, with a pawn's net id in
 * the quaternion's x.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class SanjiCookSpell : SanjiKitSpell
    {
        private const int CookCode = Fx.SanjiCookCode;
        private const int PlateCode = Fx.SanjiPlateCode;

        protected override string Label => "Cooking";

        protected override void Cast()
        {
            float radius = Mathf.Clamp(Cfg.SanjiCookRadius.Value, 0f, 60f);
            int health = Mathf.Max(0, Cfg.SanjiCookHealth.Value);
            Pawn caster = casterPawn;
            Vector3 center = caster.transform.position;

            // Everyone near the caster is fixed the moment it is cast; walking
            // away afterwards still gets the meal.
            List<Pawn> guests = SanjiKit.PlayersNear(center, radius);
            // The caster is always a guest, even with a radius of 0.
            if (!guests.Contains(caster))
            {
                guests.Add(caster);
            }

            Send(CookCode, center, new Quaternion(caster.netId, 0f, 0f, 0f));
            SanjiKitRepeat.Run("SanjiCook", 1.2f, 1f, 0f, delegate (int index)
            {
                // Plates rise from the caster's current spot, or from the cast point if the caster
                // is gone.
                Vector3 at = caster != null ? caster.transform.position : center;
                foreach (Pawn guest in guests)
                {
                    // Dead or missing guests get no plate, though the heal pass below still hands
                    // every recorded guest to SanjiKit.Heal.
                    if (guest == null || guest.IsDead)
                    {
                        continue;
                    }

                    Send(PlateCode, at + Vector3.up * 1.1f, new Quaternion(guest.netId, 0f, 0f, 0f));
                }

                return false;
            }, null);

            SanjiKitRepeat.Run("SanjiCookHeal", 1.9f, 1f, 0f, delegate (int index)
            {
                foreach (Pawn guest in guests)
                {
                    SanjiKit.Heal(guest, health);
                }

                // The count covers every guest recorded at cast time.
                Plugin.Log.LogInfo("Cooking fed " + guests.Count + " player(s).");
                return false;
            }, null);
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code == CookCode)
            {
                Pawn pawn = CasterNamed(data.x);
                new GameObject("MOD_SanjiCookFx").AddComponent<SanjiCookFx>().Init(pawn, position);
                Fx.PlaySound(CastSound, position);
                return true;
            }

            if (code == PlateCode)
            {
                // Plate data names the guest, not the caster, so the pawn is looked up by id
                // instead of with CasterNamed. If no guest is found, no plate is shown.
                Pawn pawn = SanjiKit.ById<Pawn>(SanjiKit.Id(data.x));
                if (pawn != null)
                {
                    new GameObject("MOD_SanjiPlateFx").AddComponent<SanjiPlateFx>().Init(position, pawn);
                }

                return true;
            }

            return false;
        }
    }

    public class SanjiIfritSpell : SanjiKitSpell
    {
        private const int IfritCode = Fx.SanjiIfritCode;
        private const int KickCode = Fx.SanjiIfritKickCode;

        protected override string Label => "Ifrit Jambe";

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.SanjiIfritSeconds.Value, 1f, 120f);
            float reach = Mathf.Clamp(Cfg.SanjiIfritReach.Value, 1f, 12f);
            float every = Mathf.Clamp(Cfg.SanjiIfritKickEvery.Value, 0.1f, 5f);
            float radius = Mathf.Clamp(Cfg.SanjiIfritBlastRadius.Value, 0.5f, 8f);
            NetworkIdentity caster = NetworkcasterIdentity;
            Pawn me = casterPawn;
            int kicks = 0;

            // y carries the duration and z the speed setting clamped to 1-4, for the clients'
            // boost.
            Send(IfritCode, me.transform.position,
                new Quaternion(me.netId, seconds, Mathf.Clamp(Cfg.SanjiIfritSpeed.Value, 1f, 4f), 0f));

            SanjiKitRepeat.Run("SanjiIfrit", 0.2f, every, seconds - 0.2f, delegate (int index)
            {
                if (me == null || me.IsDead)
                {
                    return false;
                }

                // Each kick goes to the enemy nearest the caster right now.
                NpcBehaviour target = Combat.NearestEnemy(
                    me.transform.position + Vector3.up * 0.8f, reach, true, me.transform);
                if (target == null || target.IsKilled)
                {
                    return true;
                }

                Vector3 hit = target.CenterPosition;
                // Player damage is passed as 0 here; only enemy and prop damage come from the
                // settings.
                SanjiKit.Burst(caster, hit, radius,
                    Mathf.Max(0, Cfg.SanjiIfritEnemyDamage.Value), 0,
                    Mathf.Max(0, Cfg.SanjiIfritPropDamage.Value), 12f, 0.4f, null);
                SanjiKitBurn.Apply(target, caster, 5, 2f);
                // Only passes that found a living target add to kicks, which the finish callback
                // logs.
                kicks++;
                Send(KickCode, hit, new Quaternion(me.netId, radius, 0f, 0f));
                return true;
            }, delegate
            {
                Plugin.Log.LogInfo("Ifrit Jambe: " + kicks + " kick(s).");
            });
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code == IfritCode)
            {
                Pawn pawn = CasterNamed(data.x);
                if (pawn == null)
                {
                    // Returns true even when the caster isn't found on this client, so the code
                    // still counts as handled.
                    return true;
                }

                // Only the caster's own client gets the speed boost, while every client shows the
                // flame.
                if (pawn.isLocalPlayer)
                {
                    SpeedBoost.Apply(pawn, "SanjiIfrit", data.z, data.y);
                }

                new GameObject("MOD_SanjiIfritFx").AddComponent<SanjiLegFlameFx>().Init(pawn, data.y);
                Fx.PlaySound(CastSound, position);
                return true;
            }

            if (code == KickCode)
            {
                Pawn pawn = CasterNamed(data.x);
                new GameObject("MOD_SanjiIfritKickFx").AddComponent<SanjiBlueBlastFx>().Init(pawn, position, data.y);
                Fx.PlaySound(Impact, position);
                return true;
            }

            return false;
        }
    }
}
