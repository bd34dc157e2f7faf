using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Black Whip: the whip flies out to the surface the caster is looking at and yanks them straight to it.
    public class DekuBlackwhipSpell : Spell
    {
        private const SpellEffectType DekuWhipFX = (SpellEffectType)Fx.DekuWhipCode;

        public override bool IsInstantCast => true;

        protected override void Awake() { if (spellData == null) spellData = SpellDataStore.Get(this); base.Awake(); }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 from, out Vector3 dir);
                float reach = Mathf.Clamp(Cfg.DekuWhipRange.Value, 3f, 60f);
                float speed = Mathf.Clamp(Cfg.DekuWhipSpeed.Value, 4f, 60f);

                Transform casterT = casterPawn.transform;
                float free = Combat.FreeDistance(from, dir, reach, 0.1f, casterT);
                // Refunds when the cast hit nothing within reach, the surface is under 1.5 m away,
                // or a locked door is in between.
                if (free >= reach - 0.05f || free < 1.5f || Combat.LockedDoorBetween(from, from + dir * free))
                {
                    LawKit.Refund(this, "Black Whip", "nothing to grab within reach");
                    return;
                }

                // Pull to a point back along the aim from the surface, dropped a metre.
                Vector3 hit = from + dir * free;
                // Example: a wall 10 m out puts the target 9.3 m along the aim and 1 m lower.
                Vector3 target = hit - dir * 0.7f - Vector3.up * 1f;
                float flight = Vector3.Distance(casterPawn.transform.position, target) / speed;
                RpcPlayEffect(DekuWhipFX, hit,
                    new Quaternion(target.x, target.y, target.z, speed + (float)casterPawn.netId * 100f));
                Plugin.Log.LogInfo($"Black Whip: pulling {Vector3.Distance(casterPawn.transform.position, target):0.0} m ({flight:0.00}s).");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Black Whip failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == DekuWhipFX)
            {
                // The caster's id is folded into the speed value (no free fields left), both small exact numbers.
                float id = Mathf.Floor(rotation.w / 100f);
                float speed = rotation.w - id * 100f;
                var caster = Who.Named(id, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                if (caster == null) return;

                Vector3 target = new Vector3(rotation.x, rotation.y, rotation.z);
                // Pull time is distance over speed, kept between 0.1 and 4 s; 12 m at 6 m/s gives
                // 2 s. Max(1, …) avoids dividing by zero.
                float rate = Mathf.Clamp(Vector3.Distance(caster.transform.position, target) / Mathf.Max(1f, speed), 0.1f, 4f);

                // The 0.6s add covers the whip's own travel out to the surface, so the pull and the whip arrive together.
                if (caster.isLocalPlayer) LawKitMover.Begin(caster, target, speed, rate + 0.6f, default);
                Fx.DekuWhip(caster.transform, position, rate + 0.3f);
                Fx.PlaySound(spellData != null ? spellData.castEvent : new FMODUnity.EventReference(), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
