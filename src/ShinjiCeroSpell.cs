using System;
using BepInEx.Logging;
using Mirror;
using YAPYAP;
using UnityEngine;
using FMODUnity;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    // --- Cero: a red beam out of the face ----------------------------------------
    // A monster in the line is hit directly, then a blast goes off at the impact
    // point.
    public class ShinjiCeroSpell : Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;

            try
            {
                Vector3 eye, dir;
                PokeAim.Get(casterPawn, out eye, out dir);
                Mirror.NetworkIdentity caster = NetworkcasterIdentity;
                var hit = Combat.CastForTarget(caster, netIdentity, eye, dir, Mathf.Clamp(Cfg.ShinjiCeroRange.Value, 3f, 80f), 0.4f);
                // Negative configured damage becomes 0.
                int npcDamage = Mathf.Max(0, Cfg.ShinjiCeroEnemyDamage.Value);
                // The monster in the line takes half the damage directly; the blast
                // below deals the rest.
                if (hit.Npc != null)
                {
                    // The direct hit and the blast land in the same frame, so this flag is cleared
                    // before each of them.
                    hit.Npc.CollisionHitThisFrame = false;
                    // The direct hit takes the odd point. With 25 damage it deals 13 and the blast
                    // deals 12.
                    Combat.HitNpc(hit.Npc, npcDamage - npcDamage / 2, dir, 12f, caster);
                }
                // Spot on the target, or just short of the end of the reach.
                Vector3 impact = hit.Found ? hit.Point : hit.Point - dir * 0.3f;
                if (hit.Npc != null)
                    hit.Npc.CollisionHitThisFrame = false;
                float radius = Mathf.Clamp(Cfg.ShinjiCeroRadius.Value, 0.5f, 10f);
                // Monsters in the radius, including the one hit directly, take the other half.
                Combat.BlastArea(caster, impact, radius, npcDamage / 2,
                    Mathf.Max(0, Cfg.ShinjiCeroPlayerDamage.Value), Mathf.Max(0, Cfg.ShinjiCeroPropDamage.Value), 10f, 0.3f);

                Vector3 mouth = Bones.Mouth(casterPawn);
                // x, y and z carry the mouth position and w the blast radius.
                RpcPlayEffect((SpellEffectType)Fx.ShinjiCeroCode, impact, new Quaternion(mouth.x, mouth.y, mouth.z, radius));
            }
            catch (Exception ex) { Plugin.Log.LogError("Shinji Cero failed: " + ex); }
        }

        // The beam starts at the caster's mouth.
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.ShinjiCeroCode)
            {
                // Each client looks up the caster itself, to tell whether it is the caster's own
                // view.
                Pawn p = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                Vector3 start = new Vector3(rotation.x, rotation.y, rotation.z);
                // Other players always see the beam leave the mouth position sent by the server.
                if (p != null && p.isLocalPlayer && Bones.InFirstPerson(p))
                    // In first person, start the beam just in front of the eye instead.
                    start = p.LookOrigin + p.AimDirection * 0.4f - Vector3.up * 0.15f;
                Fx.ShinjiCero(start, position, rotation.w, spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
