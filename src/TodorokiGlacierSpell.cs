/*
 * Raises an ice column forward from the caster. On the server it finds a flat forward direction
 * and cuts the run at the point ClearTo returns. It strikes non-player victims along the run and
 * holds the monsters that can be held for the freeze time, sending an ice-block RPC for each. One
 * column RPC follows at the end, and clients unpack its end point, width and whole-second freeze
 * time from the Quaternion.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Glacier.
    ///
    /// Todoroki raising terrain: the ground erupts into a column of ice that runs forward
    /// from him, damaging and freezing the monsters in its path. The ice stands for a
    /// while and then melts.
    /// </summary>
    public class TodorokiGlacierSpell : Spell
    {
        private const SpellEffectType GlacierEffect = (SpellEffectType)Fx.TodorokiGlacierCode;
        private const SpellEffectType IcePieceEffect = (SpellEffectType)Fx.TodorokiIceBlockCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (this.spellData == null)
                this.spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();

            if (!NetworkServer.active || this.casterPawn == null)
                return;

            try
            {
                Vector3 eye, fwd;
                PokeAim.Get(this.casterPawn, out eye, out fwd);
                Vector3 fwd2 = DomainHelpers.Flat(fwd);
                // Aiming straight up or down flattens to almost nothing, so the body's forward is
                // used instead.
                if (fwd2.sqrMagnitude < 0.0001f) fwd2 = this.casterPawn.transform.forward;
                fwd2.Normalize();

                Transform t = this.casterPawn.transform;
                float length = Mathf.Clamp(Cfg.TodorokiGlacierLength.Value, 2f, 40f);
                float width = Mathf.Clamp(Cfg.TodorokiGlacierWidth.Value, 0.5f, 12f);
                // A freeze of 0 turns holds off, but the column still deals damage.
                float freeze = Mathf.Clamp(Cfg.TodorokiGlacierFreezeSeconds.Value, 0f, 30f);

                // The column starts 0.7 m up and 0.6 m ahead of the caster's feet.
                Vector3 origin = t.position + Vector3.up * 0.7f + fwd2 * 0.6f;
                Vector3 end = LawKit.ClearTo(origin, origin + fwd2 * length, 0.4f, 0.2f, t);

                Mirror.NetworkIdentity caster = NetworkcasterIdentity;
                int npcD = Mathf.Max(0, Cfg.TodorokiGlacierEnemyDamage.Value);
                int prD = Mathf.Max(0, Cfg.TodorokiGlacierPropDamage.Value);
                int trapped = 0;

                // Freeze the monsters the column passes through. They stay snared for the
                // freeze time, and then carry on - the hold ends on its own.
                foreach (Combat.Victim v in LawKit.Along(caster, origin, end, width * 0.5f))
                {
                    // Players are never struck or held by this spell.
                    if (v.Player != null) continue;
                    // Strikes with no player damage, an upward push and force 1. A victim whose
                    // Strike returns false gets no hold.
                    if (!LawKit.Strike(v, caster, Vector3.up, npcD, 0, prD, 1f)) continue;

                    if (v.Npc != null && freeze > 0f && !v.Npc.IsKilled && !Combat.IsProtectedNpc(v.Npc)
                        && NpcHold.Add(v.Npc, "TodorokiGlacier", freeze))
                    {
                        // x carries the freeze time and y the monster's netId; the handler below
                        // reads only x.
                        RpcPlayEffect(IcePieceEffect, v.Npc.transform.position,
                            new Quaternion(freeze, (float)v.Npc.netId, 0f, 0f));
                        trapped++;
                    }
                }

                Vector3 base0 = t.position;
                Vector3 top = Combat.FloorBelow(end, t, 3f);
                RpcPlayEffect(GlacierEffect, base0,
                    new Quaternion(top.x, top.y, top.z, width + 1000f * Mathf.Round(freeze)));
                Plugin.Log.LogInfo("Glacier trapped " + trapped + " monster(s).");
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Glacier failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == GlacierEffect)
            {
                float freeze = Mathf.Floor(rotation.w / 1000f);
                Fx.TodorokiSpikes(position, new Vector3(rotation.x, rotation.y, rotation.z),
                    rotation.w - freeze * 1000f, Mathf.Max(1.5f, freeze));
                Fx.PlaySound(this.spellData != null ? this.spellData.castEvent : default(FMODUnity.EventReference), position);
                return;
            }
            if (effectType == IcePieceEffect)
            {
                Fx.TodorokiIceBlock(position, rotation.x);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }
}
