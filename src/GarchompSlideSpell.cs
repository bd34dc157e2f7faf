/*
 * A rock slide spell that picks a landing spot in front of the caster, hands a random rock layout
 * to a server-side runner and has clients draw the same slide. The landing spot is the monster the
 * aim ray hits if there is one. Otherwise it is a point along the flattened aim that stops short
 * of the first obstacle. The point is then dropped to the ground. Width, seed, rock count and rock
 * radius travel to clients packed into the effect quaternion, so every client receives the seed
 * the server used.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ═════════════════════════════════════════════════════════════════════
    //  GARCHOMP — Rock Slide
    // ═════════════════════════════════════════════════════════════════════
    public class GarchompSlideSpell : Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) { spellData = SpellDataStore.Get(this); }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) { return; }
            try
            {
                Transform caster = casterPawn.transform;
                PokeAim.Get(casterPawn, out Vector3 from, out Vector3 look);
                Vector3 dir = DomainHelpers.Flat(look);
                // Aiming almost straight up or down leaves no horizontal direction, so the
                // caster's flattened forward is used instead.
                if (dir.sqrMagnitude < 0.0001f) { dir = DomainHelpers.Flat(caster.forward); }
                dir.Normalize();

                float width = Mathf.Clamp(Cfg.GarchompSlideArea.Value, 0.5f, 12f);
                float range = Mathf.Clamp(Cfg.GarchompSlideRange.Value, 2f, 40f);
                Combat.TargetHit target = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, from, look, range, 0.6f);
                Vector3 centre;
                if (target.Npc != null) { centre = target.Npc.transform.position; }
                else
                {
                    float free = Combat.FreeDistance(caster.position + Vector3.up * 0.9f, dir, range, 0.4f, caster);
                    // The centre stops half a width short of the obstacle so the strip stays in
                    // open ground. Example: free 10 and width 4 gives a centre 8 ahead. Free 2
                    // gives 0, which is raised to the 1.5 minimum.
                    centre = caster.position + dir * Mathf.Max(1.5f, free - width * 0.5f);
                }
                // Snaps the centre to the ground, probing from 0.5 above it with a reach of 4.
                centre = Combat.GroundBelow(centre + Vector3.up * 0.5f, caster, 4f);

                int rocks = Mathf.Clamp(Cfg.GarchompSlideRocks.Value, 1, 30);
                // The integer Random.Range excludes its upper bound, so the seed lies in 1–99998
                // and is never 0.
                int seed = Random.Range(1, 99999);
                float fieldR = Mathf.Clamp(Cfg.GarchompSlideRockRadius.Value, 0.4f, 5f);

                // The runner gets the plan built from centre, width, rock count and seed, plus the
                // rock radius. It lives on its own GameObject, separate from this spell.
                new GameObject("MOD_GarchompSlideRunner").AddComponent<GarchompSlideRunner>().Init(
                    NetworkcasterIdentity, caster, GarchompSlidePlan.Make(centre, width, rocks, seed), fieldR);
                // Packing seed*100+rocks works because rocks is at most 30, below 100. The largest
                // value, 9999830, is under 2^24, so a float holds it exactly.
                RpcPlayEffect((SpellEffectType)Fx.GarchompSlideCode, centre, new Quaternion(width, seed * 100f + rocks, fieldR, 0f));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Rock Slide failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.GarchompSlideCode)
            {
                int packed = Mathf.RoundToInt(rotation.y);     // seed * 100 + rocks
                // Example: seed 4321 with 12 rocks arrives as 432112. packed % 100 gives 12 rocks
                // and packed / 100 gives seed 4321.
                Fx.GarchompSlide(position, rotation.x, packed % 100, packed / 100, rotation.z,
                    spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
