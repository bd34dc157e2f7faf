using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Ditto's transformation: server-authoritative. The server runner hides the caster for the
    // configured seconds; one RPC tells every client to start the disguise, and another to end it.
    public class DittoTransformSpell : Spell
    {
        private const int DittoTransform = Fx.DittoTransformCode;
        private const int DittoTransformEnd = Fx.DittoTransformEndCode;

        /// <summary>
        /// Save runs before base activation and Restore after base deactivation; Keep is called
        /// only when a cast ends a live transformation.
        /// </summary>
        private readonly FreeRecast free = new FreeRecast();

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // Filled from the store before base.Awake runs when the prefab has no spellData.
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            free.Restore(this);
        }

        public override bool CanCast()
        {
            // re-castable while a transformation is live: the second cast ENDS it instead of
            // waiting out its own cooldown behind the first
            if (NetworkServer.active && NetworkcasterIdentity != null
                && DittoTransformRunner.For(NetworkcasterIdentity.GetComponent<Pawn>()) != null)
            {
                // Only the server knows about runners; clients always fall through to
                // base.CanCast.
                return !isCasting && !IsOnCooldown && isInitialized;
            }
            return base.CanCast();
        }

        public override void OnSpellActivate()
        {
            free.Save(this);
            base.OnSpellActivate();

            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                // a second cast while the seconds roll ENDS it early
                DittoTransformRunner live = DittoTransformRunner.For(casterPawn);
                if (live != null)
                {
                    live.End();
                    free.Keep(this);
                    return;
                }
                // Clamped to 1 to 120 seconds; a setting of 0 gives 1.
                float seconds = Mathf.Clamp(Cfg.DittoTransformSeconds.Value, 1f, 120f);
                DittoTransformRunner.Begin(this, casterPawn, seconds);
                // one RPC carries the event and the randomness, so effects are identical on every
                // client
                RpcPlayEffect((SpellEffectType)DittoTransform, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, Random.Range(0, 1000), 0f));
                JujutsuWand.Plugin.Log.LogInfo(string.Format("Transform for {0:0}s.", seconds));
            }
            catch (System.Exception e)
            {
                JujutsuWand.Plugin.Log.LogError("Transform failed: " + e);
            }
        }

        // The runner's timer is server-side; everyone reverts from here.
        internal void SvEnd(uint pawnId)
        {
            // x = the pawn's netId; the other fields are unused.
            RpcPlayEffect((SpellEffectType)DittoTransformEnd, Vector3.zero, new Quaternion(pawnId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == DittoTransform)
            {
                // The id comes back from a float, rounded.
                int pawnId = Mathf.RoundToInt(rotation.x);
                DittoTransformFx.Begin((uint)pawnId, rotation.y, Mathf.RoundToInt(rotation.z));
                Pawn pawn = SakuraHeal.PawnById((uint)pawnId);
                // the local player is hidden for the duration plus half a second
                if (pawn != null && pawn.isLocalPlayer)
                {
                    LocalHide.Add(pawn, "DittoTransform", rotation.y + 0.5f);
                }
                // Without spellData the default EventReference is passed.
                Fx.PlaySound(spellData != null ? spellData.castEvent : default(EventReference), position);
                return;
            }
            if (code == DittoTransformEnd)
            {
                int pawnId = Mathf.RoundToInt(rotation.x);
                DittoTransformFx.End((uint)pawnId, true);
                Pawn pawn = SakuraHeal.PawnById((uint)pawnId);
                if (pawn != null && pawn.isLocalPlayer)
                {
                    LocalHide.Remove(pawn, "DittoTransform");
                }
                return;
            }
            // Codes other than these two go to the game's handler.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
