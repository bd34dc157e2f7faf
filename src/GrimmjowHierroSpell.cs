/*
 * Gives a pawn timed damage reduction on the server, with a throttled spark effect when hits land.
 * GrimmjowToughRunner keeps one instance per name and pawn, filters that pawn's incoming
 * PlayerHits, and removes itself when time runs out, the pawn dies or a round starts or ends.
 * GrimmjowHierroSpell starts a runner under its own name and broadcasts a start effect. The spark
 * code it passes comes back through the same spell's RPC handler.
 */
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    internal class GrimmjowToughRunner : MonoBehaviour
    {
        /// <summary>
        /// Keys combine an effect name and the pawn's netId, so different named effects can run on
        /// the same pawn at once.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, GrimmjowToughRunner> Active =
            new System.Collections.Generic.Dictionary<string, GrimmjowToughRunner>();

        private Pawn pawn;
        private string key;
        private float until;
        private float reduction;
        private Spell spell;
        private int sparkCode;
        private float lastSpark;

        public static void Begin(Spell spell, Pawn pawn, string name, float seconds, float reduction, int sparkCode)
        {
            string key = name + ":" + pawn.netId;
            GrimmjowToughRunner old;
            if (Active.TryGetValue(key, out old) && old != null)
            {
                // A recast extends the end time if later and replaces the reduction with the new
                // value.
                old.until = Mathf.Max(old.until, Time.time + seconds);
                old.reduction = reduction;
                return;
            }
            var go = new GameObject("MOD_GrimmjowTough");
            var r = go.AddComponent<GrimmjowToughRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.key = key;
            r.until = Time.time + seconds;
            r.reduction = Mathf.Clamp01(reduction);
            r.sparkCode = sparkCode;
            Active[key] = r;
            // Registered under the same key it is stored by, so End and OnDestroy can find it.
            PlayerHits.AddFilter(key, 100, r.Filter);
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        /// <summary>
        /// Stops a named effect early; nothing happens if the pawn is null or has no runner under
        /// that name.
        /// </summary>
        public static void End(Pawn pawn, string name)
        {
            if (pawn == null) return;
            GrimmjowToughRunner r;
            if (Active.TryGetValue(name + ":" + pawn.netId, out r) && r != null) Destroy(r.gameObject);
        }

        private void Filter(PlayerHits.Hit hit)
        {
            if (hit == null || hit.Pawn != pawn) return;
            if (hit.Damage <= 0) return;
            // Damage is scaled and rounded: 40 damage at 0.6 reduction becomes 16. Knockback is
            // cut by half the reduction, here multiplied by 0.7.
            hit.Damage = Mathf.Max(0, Mathf.RoundToInt(hit.Damage * (1f - reduction)));
            hit.ImpactForce *= 1f - reduction * 0.5f;
            // Sparks need a nonzero code and a spell, and are limited to one per 0.25 s however
            // many hits arrive.
            if (sparkCode == 0 || spell == null || Time.time - lastSpark < 0.25f) return;
            lastSpark = Time.time;
            try
            {
                Vector3 from = hit.SourcePosition - pawn.transform.position;
                spell.RpcPlayEffect((SpellEffectType)sparkCode,
                    pawn.transform.position + Vector3.up * 1.2f + DomainHelpers.Flat(from).normalized * 0.4f,
                    Quaternion.identity);
            }
            catch (System.Exception) { }
        }

        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            PlayerHits.RemoveFilter(key);
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            GrimmjowToughRunner cur;
            // Removes the entry only if it still points to this runner.
            if (Active.TryGetValue(key, out cur) && cur == this) Active.Remove(key);
        }
    }

    /// <summary>Grimmjow: Hierro, harder skin.</summary>
    public class GrimmjowHierroSpell : Spell
    {
        private const int HierroCode = Fx.GrimmjowHierroCode;
        /// <summary>
        /// The spark code the runner receives; the handler below plays it as a spark with the
        /// impact sound.
        /// </summary>
        private const int GuardCode = Fx.GrimmjowSparkCode;

        public override bool IsInstantCast { get { return true; } }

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
                float seconds = Mathf.Clamp(Cfg.GrimmjowHierroSeconds.Value, 1f, 120f);
                // Reduction is clamped here and again in Begin for a new runner.
                GrimmjowToughRunner.Begin(this, casterPawn, "GrimmjowHierro", seconds,
                    Mathf.Clamp01(Cfg.GrimmjowHierroReduction.Value), GuardCode);
                RpcPlayEffect((SpellEffectType)HierroCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Hierro for {0:0}s.", seconds));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Hierro failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            // X carries the caster's netId and y the duration.
            if (code == HierroCode) Fx.GrimmjowHierro(Who.Named(rotation.x, OrihimeKit.CasterOf(this)), rotation.y);
            else if (code == GuardCode)
                Fx.GrimmjowSpark(position,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
