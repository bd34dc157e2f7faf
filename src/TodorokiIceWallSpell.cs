/*
 * Places an ice wall in front of the caster. The server flattens the aim and finds a point up to
 * the configured distance with ClearTo. It refunds the cast when that point is less than 1 m from
 * the chest, otherwise drops the point to the floor and sends yaw, width, height and duration in
 * one RPC. The wall object itself is created only in the RPC handler, once per client that
 * receives it.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Ice Wall.
    ///
    /// Todoroki's other face, the defensive one: a wall of ice across the path in front,
    /// set on the floor and standing for a configured time. It deals no damage.
    /// </summary>
    public class TodorokiIceWallSpell : Spell
    {
        private const SpellEffectType WallEffect = (SpellEffectType)Fx.TodorokiWallCode;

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
                if (fwd2.sqrMagnitude < 0.0001f) fwd2 = this.casterPawn.transform.forward;
                fwd2.Normalize();

                Transform t = this.casterPawn.transform;
                Vector3 chest = t.position + Vector3.up;

                // The distance is clamped to 1..10 m; ClearTo may return a point closer than that.
                Vector3 at = LawKit.ClearTo(chest, chest + fwd2 * Mathf.Clamp(Cfg.TodorokiWallDistance.Value, 1f, 10f), 0.4f, 0.6f, t);
                // A squared length under 1 means less than 1 m of clear space. The cast is then
                // refunded and no RPC is sent.
                if ((at - chest).sqrMagnitude < 1f)
                {
                    LawKit.Refund(this, "Ice Wall", "no room in front of you");
                    return;
                }
                Vector3 floor = Combat.FloorBelow(at, t, 3f);

                // The yaw of the flat aim, in degrees, is what turns the wall to face along the
                // aim.
                float angle = Quaternion.LookRotation(fwd2).eulerAngles.y;
                float width = Mathf.Clamp(Cfg.TodorokiWallWidth.Value, 1f, 15f);
                float height = Mathf.Clamp(Cfg.TodorokiWallHeight.Value, 1f, 8f);
                // Clamped so the wall stands between 1 and 120 s.
                float seconds = Mathf.Clamp(Cfg.TodorokiWallSeconds.Value, 1f, 120f);

                // The Quaternion fields hold angle, width, height and seconds, passed in that
                // order to Init below.
                RpcPlayEffect(WallEffect,
                    floor, new Quaternion(angle, width, height, seconds));
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Ice Wall failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == WallEffect)
            {
                GameObject go = new GameObject("MOD_TodorokiIceWall");
                TodorokiWallFx w = go.AddComponent<TodorokiWallFx>();
                w.Init(position, rotation.x, rotation.y, rotation.z, rotation.w);
                Fx.PlaySound(this.spellData != null ? this.spellData.castEvent : default(FMODUnity.EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                effectType, position, rotation);
        }
    }
}
