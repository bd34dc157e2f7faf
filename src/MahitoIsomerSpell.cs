/*
 * Crushes everything in a flat lane ahead of the caster once, shortly after an instant cast. On
 * the server, OnSpellActivate flattens the aim and clamps length and width from config. It
 * shortens the lane to the free distance Combat reports, spawns a MahitoIsomerRunner with the
 * lane, and sends the effect RPC at the floor below the caster. The runner waits HitDelay seconds,
 * gathers victims in a capsule along the lane and skips those a wall hides from the origin. It
 * strikes the rest with config damage and force, logs the count and destroys itself.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Idle — Polymorphic Soul Isomer. A clean horizontal lane of pressure set
    /// down where you point: every enemy and breakable thing in it is crushed.
    /// No projectile, no per-frame cast bar — one squeeze, shortly after the cast.
    /// </summary>
    public class MahitoIsomerSpell : Spell
    {
        public override bool IsInstantCast => true;
        /// <summary>
        /// Seconds between the cast and the squeeze; MahitoIsomerRunner reads it.
        /// </summary>
        public const float HitDelay = 0.3f;

        const int IsomerPress = Fx.MahitoIsomerCode;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            MahitoSenderList.Mahito.Add(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out _, out Vector3 aimDir);
                // When the flattened aim is almost zero (sqrMagnitude under 0.0001), the caster's
                // flattened forward is used, so Normalize gets a usable direction.
                Vector3 fwd = DomainHelpers.Flat(aimDir);
                if (fwd.sqrMagnitude < 0.0001f) fwd = DomainHelpers.Flat(casterPawn.transform.forward);
                fwd.Normalize();
                // The lane starts 0.9 units above the caster's position.
                Vector3 origin = casterPawn.transform.position + Vector3.up * 0.9f;
                float len = Mathf.Clamp(Cfg.MahitoIsomerLength.Value, 2f, 40f);
                float wid = Mathf.Clamp(Cfg.MahitoIsomerWidth.Value, 1f, 12f);

                // cut short where the caster is shut in
                float reach = Mathf.Clamp(Combat.FreeDistance(origin, fwd, len, 0.5f, casterPawn.transform), 2f, len);

                new GameObject("MOD_MahitoIsomer")
                    .AddComponent<MahitoIsomerRunner>()
                    .Init(NetworkcasterIdentity, casterPawn.transform, origin, fwd, reach, wid);

                Vector3 floor = Combat.FloorBelow(origin, casterPawn.transform, 3f);
                // Effect data: the flat direction's x and z, then reach and width, in the
                // Quaternion's four slots.
                RpcPlayEffect((SpellEffectType)IsomerPress, floor, new Quaternion(fwd.x, fwd.z, reach, wid));
                Plugin.Log.LogInfo($"Polymorphic Soul Isomer: {reach:0.#}m long.");
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"Polymorphic Soul Isomer failed: {ex}");
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (Fx.MahitoHandle(this, (int)effectType, position, rotation)) return;
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Server only. One squeeze down the lane, then gone.</summary>
    class MahitoIsomerRunner : MonoBehaviour
    {
        NetworkIdentity caster;
        Transform casterRoot;
        Vector3 origin, fwd;
        float length, width, t;

        public void Init(NetworkIdentity caster, Transform casterRoot, Vector3 origin, Vector3 fwd, float length, float width)
        {
            this.caster = caster;
            this.casterRoot = casterRoot;
            this.origin = origin;
            this.fwd = fwd;
            this.length = length;
            this.width = width;
        }

        void Update()
        {
            t += Time.deltaTime;
            // On a non-server the runner removes itself without striking.
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            // Waits until HitDelay has passed; the squeeze then runs once, in that frame.
            if (t < MahitoIsomerSpell.HitDelay) return;

            int hit = 0;
            try
            {
                Vector3 from = origin + fwd * 0.6f;                 // clear the caster's own collider
                Vector3 to = origin + fwd * length;
                // The capsule radius is half the width, so a width of 4 gives a radius of 2 around
                // the segment.
                foreach (Combat.Victim v in Combat.GatherCapsule(caster, from, to, width * 0.5f, Combat.BreakValuables))
                {
                    // Victims the wall check reports blocked from the origin are skipped, even
                    // inside the capsule.
                    if (Combat.BlockedByWall(origin, v.Point, casterRoot, v.Root)) continue;

                    // Clears the NPC's per-frame hit flag before striking, the same step Everte
                    // takes before its throw.
                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    // The push is forward tilted up by 0.45, then normalised.
                    Vector3 kick = (fwd + Vector3.up * 0.45f).normalized;
                    // Counts only strikes that Combat.Strike reports as landed.
                    if (Combat.Strike(v, caster, kick,
                        Mathf.Max(0, Cfg.MahitoIsomerEnemyDamage.Value),
                        Mathf.Max(0, Cfg.MahitoIsomerPlayerDamage.Value),
                        Mathf.Max(0, Cfg.MahitoIsomerPropDamage.Value),
                        Mathf.Clamp(Cfg.MahitoIsomerForce.Value, 0f, 100f))) hit++;
                }
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"Polymorphic Soul Isomer hit failed: {ex}");
            }

            // Logging and Destroy come after the catch, so an error still ends the runner after a
            // single attempt.
            Plugin.Log.LogInfo($"Polymorphic Soul Isomer: {hit} thing(s) crushed.");
            Destroy(gameObject);
        }
    }
}
