/*
 * On the server, a level dash is planned along the caster's flattened aim and stopped 0.5 units
 * short of the first obstacle. The caster is shielded for the dash, and two delayed strokes hit
 * everything in a capsule along the whole path. One RPC packs the caster id, arrival time, speed
 * and width. On receipt, only the owning client moves its pawn, while every client plays the rush
 * visual and sound.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A straight, level lunge along where the caster is aiming. Anything in
    // the path is struck by the server-side check, and the dash stops short
    // of the first wall.
    public class JinwooRushSpell : Spell
    {
        const int EffectRush = Fx.JinwooRushCode;

        public override bool IsInstantCast
        {
            get { return true; }
        }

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
                Transform t = casterPawn.transform;
                Vector3 o, d;
                PokeAim.Get(casterPawn, out o, out d);
                // Flattening keeps the dash level, so aiming up or down doesn't lift or sink it.
                Vector3 dir = JinwooKit.Flat(d);
                if (dir.sqrMagnitude < 0.0001f) dir = JinwooKit.Flat(t.forward);
                dir.Normalize();
                // The obstacle check starts 0.9 above the feet, roughly body height.
                Vector3 origin = t.position + Vector3.up * 0.9f;
                float max = Mathf.Clamp(Cfg.JinwooRushRange.Value, 2f, 30f);
                float stops = Combat.FreeDistance(origin, dir, max, 0.35f, t);
                // Travel is 0.5 less than the free distance but never under 0.5. Free 10 gives
                // 9.5; free 0.3 still gives 0.5.
                float travel = Mathf.Max(0.5f, stops - 0.5f);

                Vector3 feetFrom = t.position;
                Vector3 feetTo = feetFrom + dir * travel;
                float dashSec = Mathf.Clamp(Cfg.JinwooRushSpeed.Value, 5f, 60f);
                // dashSec is used as a speed. Travel 9.5 at 19 arrives in 0.5 s, and the result is
                // clamped to 0.05–2 s.
                float arrives = Mathf.Clamp(travel / dashSec, 0.05f, 2f);
                float width = Mathf.Clamp(Cfg.JinwooRushWidth.Value, 0.3f, 5f);
                NetworkIdentity caster = NetworkcasterIdentity;

                // Shield the caster for the length of the dash.
                PlayerShield.Add(casterPawn, "JinwooRush", arrives + 0.4f);

                // Two strokes along the path: one halfway through the dash,
                // one just after it ends.
                for (int k = 0; k < 2; k++)
                {
                    // For k 0 the stroke lands at arrives × 0.5; for k 1 at arrives + 0.05. With
                    // 0.5 s that is 0.25 s and 0.55 s.
                    float when = arrives * (0.5f + k * 0.5f) + k * 0.05f;
                    JinwooKit.After(when, delegate()
                    {
                        // Both strokes cover the full path from start to end, not just the part
                        // travelled so far.
                        foreach (Combat.Victim v in Combat.GatherCapsule(
                            caster, feetFrom + Vector3.up * 0.9f, feetTo + Vector3.up * 0.9f,
                            width, Combat.BreakValuables))
                        {
                            Combat.Strike(v, caster,
                                          (dir + Vector3.up * 0.2f).normalized,
                                          Mathf.Max(0, Cfg.JinwooRushEnemyDamage.Value),
                                          Mathf.Max(0, Cfg.JinwooRushPlayerDamage.Value),
                                          Mathf.Max(0, Cfg.JinwooRushPropDamage.Value), 6f);
                            if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                        }
                    });
                }

                // Everyone watches.
                RpcPlayEffect((SpellEffectType)EffectRush,
                              feetTo,
                              new Quaternion(casterPawn.netId, arrives, dashSec, width));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Dagger Rush failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == EffectRush)
            {
                // rotation = (caster id, seconds to arrive, speed, width)
                Pawn caster = JinwooKit.CasterOf(this, rotation.x);
                if (caster == null) return;
                // Only the caster moves itself.
                if (caster.isLocalPlayer)
                    MayuriMover.Begin(caster, position, rotation.z, rotation.y + 0.5f);
                // Starts from wherever the caster is on this client when the RPC arrives.
                JinwooFx.Rush(caster, caster.transform.position, position, rotation.y);
                Fx.PlaySound(spellData == null ? default(EventReference) : spellData.castEvent, caster.transform.position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
