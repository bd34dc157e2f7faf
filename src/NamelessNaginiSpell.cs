/*
 * Server-side entry for a snake summon. On activation it does one of three things: it recalls a
 * snake this caster already has out; it refuses with a charge refund when the caster controls
 * another body, stands over no floor or has no route; or it builds a path and hands it to
 * NamelessNaginiRunner.Begin. The path goes to a monster, or along the aim when no monster is in
 * range. The Sv methods are the server's broadcast points, each packing its arguments into the
 * Quaternion of RpcPlayEffect. The RPC override unpacks them on every client into the matching Fx
 * calls.
 */
using System;
using BepInEx;
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    // Nagini — a snake uncoils from the caster's feet and follows a path to a
    // nearby monster, or out in the facing direction when none is in range.
    // Casting again while it is out calls it back.
    public class NamelessNaginiSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }
        readonly FreeRecast free = new FreeRecast();

        protected override void Awake()
        {
            // Filled before base.Awake runs, so the base setup already sees spell data. A value
            // that is already assigned is kept.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            // FreeRecast state saved on activation is put back only after the base deactivation
            // has run.
            free.Restore(this);
        }

        public override void OnSpellActivate()
        {
            // Saved on every peer before the base activation and before the server check below.
            free.Save(this);
            base.OnSpellActivate();
            // All snake logic below runs only on the server and only with a caster.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                NamelessNaginiRunner runner = NamelessNaginiRunner.For(casterPawn);
                if (runner != null)
                {
                    // Second press: call the snake back.
                    runner.End("you came back");
                    // Keep is called after the old snake is ended, and the method returns so no
                    // new snake starts on the same press.
                    free.Keep(this);
                    return;
                }
                if (InoSwitchRunner.IsSwitched(casterPawn) || NamelessImperioRunner.IsControlling(casterPawn))
                {
                    // The caster is controlling another body: refund and say why.
                    NamelessShared.Refund(this, "Nagini", "your mind is already elsewhere");
                    return;
                }
                Vector3 origin;
                // The start point is snapped to floor found within 2 units of the caster's feet;
                // without one the cast is refunded.
                if (!Decoys.OnFloor(casterPawn.transform.position, 2f, out origin))
                {
                    NamelessShared.Refund(this, "Nagini", "no floor for the snake here");
                    return;
                }

                // Config is held to 5 to 120 units, so a setting of 200 gives 120.
                float range = Mathf.Clamp(Cfg.NamelessNaginiRange.Value, 5f, 120f);
                NpcBehaviour target;
                // A null path means no reachable monster in range; target then stays unset and is
                // later passed to Begin as is.
                Vector3[] path = NamelessNaginiRunner.PathToMonster(origin, range, out target);
                if (path == null)
                {
                    // No monster in range: out the facing way.
                    Vector3 ao;
                    Vector3 dir;
                    PokeAim.Get(casterPawn, out ao, out dir);
                    // The end point is pulled back half a unit from the first obstacle along the
                    // aim, but never closer than 1 unit. A free distance of 10 gives 9.5, and 0.8
                    // gives 1. Floor is then searched up to 6 units below and snapped within 3. If
                    // no floor is found, path stays null.
                    float d = Combat.FreeDistance(ao, dir, range, 0.3f, casterPawn.transform);
                    Vector3 end;
                    if (Decoys.OnFloor(Combat.FloorBelow(ao + dir * Mathf.Max(1f, d - 0.5f), casterPawn.transform, 6f), 3f, out end))
                        path = NamelessNaginiRunner.Path(origin, end, false);
                }
                // Paths shorter than 2 units are refused the same way as no path at all.
                if (path == null || NamelessNaginiRunner.Length(path) < 2f)
                {
                    NamelessShared.Refund(this, "Nagini", "nowhere for the snake to go");
                    return;
                }

                NamelessNaginiRunner.Begin(this, casterPawn, path, target);
            }
            catch (Exception e)
            {
                // Exceptions are only logged; no charge is refunded here.
                Plugin.Log.LogError("Nagini failed: " + e);
            }
        }

        // ---- the snake's visible beats + its end ------------------------------

        public void SvStart(uint casterId, int castId, float speed, float seconds, Vector3 head)
        {
            // Packing: x is the caster id, y the cast id, z the speed and w the seconds. Ids
            // travel as floats and are rounded back on clients.
            RpcPlayEffect((SpellEffectType)Fx.NamelessNaginiStartCode, head,
                new Quaternion(casterId, castId, speed, seconds));
        }

        public void SvPoint(int castId, int index, int count, int version, Vector3 p)
        {
            RpcPlayEffect((SpellEffectType)Fx.NamelessNaginiPointCode, p,
                new Quaternion(castId, index, count, version));
        }

        public void SvBite(int castId, Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)Fx.NamelessNaginiBiteCode, at,
                new Quaternion(castId, 0f, 0f, 0f));
        }

        public void SvEnd(int castId, uint casterId, Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)Fx.NamelessNaginiEndCode, at,
                new Quaternion(castId, casterId, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case Fx.NamelessNaginiStartCode:
                    Fx.NamelessNaginiStart(Who.Named(rotation.x, null), Mathf.RoundToInt(rotation.y),
                        rotation.z, rotation.w, position);
                    break;
                case Fx.NamelessNaginiPointCode:
                    Fx.NamelessNaginiPoint(Mathf.RoundToInt(rotation.x), Mathf.RoundToInt(rotation.y),
                        Mathf.RoundToInt(rotation.z), Mathf.RoundToInt(rotation.w), position);
                    break;
                case Fx.NamelessNaginiBiteCode:
                    {
                        int cid = Mathf.RoundToInt(rotation.x);
                        Vector3 p = position;
                        Fx.NamelessNaginiBite(cid, p,
                            spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                        break;
                    }
                case Fx.NamelessNaginiEndCode:
                    Fx.NamelessNaginiEnd(Mathf.RoundToInt(rotation.x), position);
                    break;
                default:
                    // Codes this spell does not own go to the base handler.
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    break;
            }
        }
    }
}
