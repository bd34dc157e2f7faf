/*
 * ObitoWarpSpell keeps NarutoRaijinSpell's behaviour and replaces only the client-side handling of
 * effect 7705, drawing a warp from the message position to the point packed in rotation.
 * ObitoIzanagiSpell starts or renews a server-side ObitoIzanagiRunner on each cast and broadcasts
 * a start effect. Its SvSaved and SvEnd broadcast the undone-death and end messages. On every
 * client each of the three codes maps to its own Fx call, and unknown codes go to the base
 * handler.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ┌──────────────────────────────────────────────────────────────────
    // │  ObitoWarpSpell   —  "空間転移"   (C3 · Obito)
    // │  A short blink in the direction the wand points.
    // └──────────────────────────────────────────────────────────────────
    //
    // ── HOW IT WORKS ──────────────────────────────────────────────────
    //   The movement is inherited from NarutoRaijinSpell; only the
    //   warp effect is replaced with Obito's own, drawn from the
    //   start position to the destination.

    public class ObitoWarpSpell : NarutoRaijinSpell
    {
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position,
            Quaternion rotation)
        {
            // The destination travels in rotation x, y and z because the message has only a
            // position and a rotation; w is not read.
            if ((int)effectType == 7705)
            {
                Vector3 to = new Vector3(rotation.x, rotation.y, rotation.z);
                Vector3 from = position;
                // Fx.ObitoWarp takes the destination first and the start second, with the cast
                // sound when spellData is set.
                Fx.ObitoWarp(to, from, spellData != null
                                ? spellData.castEvent
                                : new FMODUnity.EventReference());
                return;
            }
            // Every other effect code, including the inherited ones, is handled by
            // NarutoRaijinSpell.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }

    // ┌──────────────────────────────────────────────────────────────────
    // │  ObitoIzanagiSpell   —  "イザナギ"   (C4 · Obito)
    // │  Izanagi — for a while, the caster's next death is undone.
    // └──────────────────────────────────────────────────────────────────
    //
    // ── HOW IT WORKS ──────────────────────────────────────────────────
    //   A caster-owned install (ObitoIzanagiRunner). Casting again while
    //   it is up renews it. When a death is undone, every client is told
    //   where it happened and where the caster is brought back to.

    public class ObitoIzanagiSpell : Spell
    {
        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            if (spellData == null)
            {
                // spellData is filled before base.Awake so the effect handlers below can use its
                // sound events.
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            // The base activation runs on every peer; only the server goes on to start or renew
            // the runner.
            base.OnSpellActivate();
            if (!Mirror.NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                // The install lasts between 5 and 3600 seconds.
                float seconds = Mathf.Clamp(Cfg.ObitoIzanagiSeconds.Value,
                                            5f, 3600f);
                // Begin returns true for a new install and false for a renewal; both cases
                // broadcast the start effect and differ only in the log line.
                bool fresh = ObitoIzanagiRunner.Begin(this, casterPawn,
                                                      seconds);
                // The start message packs the netId in x and the seconds in y.
                RpcPlayEffect((SpellEffectType)10903, // ObitoIzanagiStart
                              casterPawn.transform.position,
                              new Quaternion(casterPawn.netId, seconds, 0, 0));
                Plugin.Log.LogInfo(fresh
                    ? $"Izanagi: a death will be undone for the next {seconds:0}s."
                    : $"Izanagi: renewed for {seconds:0}s.");
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError("Izanagi failed: " + ex);
            }
        }

        public void SvSaved(uint pawnId, Vector3 deathAt, Vector3 backTo)
        {
            // The position carries where the death happened, and rotation packs the netId in x and
            // the return point in y, z and w, using all four floats.
            RpcPlayEffect((SpellEffectType)10904, deathAt, // ObitoIzanagiSaved
                          new Quaternion(pawnId, backTo.x, backTo.y,
                                         backTo.z));
        }

        public void SvEnd(uint pawnId)
        {
            // The end message carries only the netId, with a zero position.
            RpcPlayEffect((SpellEffectType)10905, Vector3.zero, // end
                          new Quaternion(pawnId, 0, 0, 0));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position,
            Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == 10903) // ObitoIzanagiStart
            {
                // The netId is rounded back from its float form; an unknown pawn shows nothing.
                Pawn p = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (p != null)
                {
                    Fx.ObitoIzanagi(p, rotation.y,
                                    spellData != null
                                        ? spellData.castEvent
                                        : new FMODUnity.EventReference());
                }
                return;
            }
            if (code == 10904) // ObitoIzanagiSaved
            {
                // The return point is rebuilt from y, z and w, and this effect uses the
                // customEvent sound rather than castEvent.
                Fx.ObitoIzanagiSaved(
                            (uint)Mathf.RoundToInt(rotation.x), position,
                            new Vector3(rotation.y, rotation.z, rotation.w),
                            spellData != null
                                ? spellData.customEvent
                                : new FMODUnity.EventReference());
                return;
            }
            if (code == 10905) // ObitoIzanagiEnd
            {
                Fx.ObitoIzanagiEnd((uint)Mathf.RoundToInt(rotation.x));
                return;
            }
            // Codes other than the three Izanagi ones go to the base handler.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }
}
