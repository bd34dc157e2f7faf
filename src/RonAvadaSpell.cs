/*
 * Server-side instant spell that traces a ray from the caster's look origin along the aim
 * direction and kills the first player or unprotected NPC it finds, or heavily damages a breakable
 * prop. It then broadcasts one effect RPC that uses the rotation argument as four floats: the
 * beam's start point in x, y and z, and a hit flag in w. Every client's override unpacks those
 * values to draw the beam and play the impact sound, and it passes any other effect type to the
 * base handler.
 */
using BepInEx.Logging;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class RonAvadaSpell : Spell
    {
        private const int AvadaFx = 7403;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Hit resolution runs only on the server; clients see the cast only through the RPC
            // sent below.
            if (!Mirror.NetworkServer.active || casterPawn == null) return;
            try
            {
                var start = casterPawn.LookOrigin;
                var direction = casterPawn.AimDirection;
                // A near-zero aim vector, with squared length under 0.0001, falls back to the
                // body's forward so Normalize has a usable direction.
                if (direction.sqrMagnitude < 0.0001f) direction = casterPawn.transform.forward;
                direction.Normalize();
                // Range is never below 5, so a configured range of 2 becomes 5.
                var hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, start, direction,
                    Mathf.Max(5f, Cfg.AvadaRange.Value), 0.8f);
                bool lethal = false;
                // Players win over NPCs and NPCs over obstacles; only the first matching branch
                // runs, and a protected NPC or unbreakable prop leaves the cast marked as a miss.
                if (hit.Player != null)
                {
                    Combat.KillPlayer(hit.Player, NetworkcasterIdentity, direction);
                    lethal = true;
                }
                else if (hit.Npc != null && !Combat.IsProtectedNpc(hit.Npc))
                {
                    hit.Npc.SvKill(false, NetworkcasterIdentity);
                    lethal = true;
                }
                else if (hit.Obstacle != null)
                {
                    var prop = hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>();
                    if (Combat.IsBreakable(prop, Combat.BreakValuables))
                    {
                        // Deals 100000 damage and pushes 4 units along the beam direction.
                        Combat.DamageProp(prop, 100000, direction * 4f, NetworkcasterIdentity);
                        lethal = true;
                    }
                }

                var tip = GetComponent<NetworkPuppetWandProp>();
                var from = tip != null && tip.VFXTip != null ? tip.VFXTip.position : start;
                // The beam starts at the wand's VFX tip, or at the look origin when there is no
                // tip, and ends at hit.Point; w is 1 for a lethal hit and 0 otherwise.
                RpcPlayEffect((SpellEffectType)AvadaFx, hit.Point,
                    new Quaternion(from.x, from.y, from.z, lethal ? 1f : 0f));
                Plugin.Log.LogInfo(lethal ? "Avada Kedavra hit its target." : "Avada Kedavra missed.");
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError("Avada Kedavra failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == AvadaFx)
            {
                // w is compared with 0.5 to turn the 1 or 0 back into a bool.
                Fx.AvadaBeam(new Vector3(rotation.x, rotation.y, rotation.z), position, rotation.w > 0.5f);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default, position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
