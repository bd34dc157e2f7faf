/*
 * Runs a delayed, self-centred blast on the server. Casting starts a per-pawn runner object that
 * shields the caster and counts up through the wind-up, then calls the blast damage routine. It
 * then hides the caster for a set time and finally shows them again. The spell sends its three
 * timings to every client packed in a quaternion so clients can play the wind-up effect, and a
 * second effect code plays the cancel effect if the caster dies first. The runner is kept in a
 * static per-pawn table, so a second cast while one is pending is refused and its charge is given
 * back.
 */
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand

{
    public class DeidaraC0Spell : Spell
    {
        /// <summary>
        /// Custom effect codes outside the named ones; the RPC override below catches these two and
        /// passes every other code to the base handler.
        /// </summary>
        private const SpellEffectType C0FX = (SpellEffectType)9105;
        private const SpellEffectType C0CancelFX = (SpellEffectType)9106;

        // One-shot: the bomb goes off on its own after a wind-up. No button to hold and no second key press.
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // Fills spellData from the store before base.Awake runs, so the base setup sees it;
            // data that is already assigned is kept.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server starts the runner and deals damage; on clients the base activation
            // still runs but nothing else happens here.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // Config values are clamped so the wind-up is 0.3–10 s, the hide 0.2–10 s and the
                // radius 3–80 m; a configured radius of 200 becomes 80.
                float charge = Mathf.Clamp(Cfg.C0ChargeSeconds.Value, 0.3f, 10f);
                float hidden = Mathf.Clamp(Cfg.C0HiddenSeconds.Value, 0.2f, 10f);
                float radius = Mathf.Clamp(Cfg.C0BlastRadius.Value, 3f, 80f);

                // The caster is shielded through the wind-up and hidden for a while after the blast.
                if (!DeidaraC0Runner.Begin(this, casterPawn, NetworkcasterIdentity, charge, hidden, radius))
                {
                    // Gives back at least one charge, capped at MaxCharges: with 2 charges,
                    // MaxCharges 3 and chargePerCast 0, Max(1, 0) adds 1 and the result is 3.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogInfo("C0: already going off, charge returned.");
                    return;
                }

                Vector3 p = casterPawn.transform.position;
                // The quaternion is only a carrier: x, y and z hold the charge, hide and radius
                // for the client effect, and w is unused.
                RpcPlayEffect(C0FX, p, new Quaternion(charge, hidden, radius, 0f));
                Plugin.Log.LogInfo($"C0 in {charge:0.#}s.");
            }
            catch (System.Exception ex) { Plugin.Log.LogError("C0 failed: " + ex); }
        }

        // Called if the caster dies before it goes off: plays the cancel effect.
        public void SvCancel() { RpcPlayEffect(C0CancelFX, NetworkcasterIdentity != null ? NetworkcasterIdentity.transform.position : Vector3.zero, Quaternion.identity); }

        /// <summary>
        /// Runs on each client when the RPC arrives; the two C0 codes are handled here and return
        /// early, and everything else goes to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == C0FX)
            {
                var caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // Use the game's explosion sound; fall back to this spell's impact sound if it is missing.
                EventReference detonate = GameParts.ExplosionSfx.IsNull ? (spellData != null ? spellData.impactEvent : new EventReference()) : GameParts.ExplosionSfx;
                // Unpacks the three timings from the quaternion in the same order they were packed
                // on the server.
                if (caster != null) Fx.DeidaraC0(caster, rotation.x, rotation.y, rotation.z, detonate);
                return;
            }
            if (effectType == C0CancelFX)
            {
                var caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                if (caster != null) Fx.DeidaraC0Cancel(caster);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Damage for the C0 blast: enemies, other players (with friendly fire), breakable props, and a push on loose bodies.
    internal static class DeidaraHugeBlast
    {
        /// <summary>
        /// Returns the combined number of enemies, players and props damaged; bodies that are only
        /// pushed in the last step are not counted.
        /// </summary>
        public static int Hit(Mirror.NetworkIdentity caster, YAPYAP.Pawn casterPawn,
                              Vector3 center, float radius, int npcDamage, int playerDamage, int propDamage, float force)
        {
            int n = 0;
            // The squared radius lets the player and prop checks compare sqrMagnitude without a
            // square root.
            float r2 = radius * radius;

            // Enemies in range.
            foreach (var npc in Combat.FindEnemies(center, radius))
            {
                Combat.HitNpc(npc, npcDamage, Away(npc.CenterPosition, center), force, caster);
                n++;
            }
            // Players are hit only when friendly fire is on and damage is positive; the caster,
            // dead pawns and pawns without a hurtbox are skipped.
            if (Cfg.FriendlyFire.Value && playerDamage > 0)
            {
                foreach (var pawn in ShadowHelpers.Players())
                {
                    if (pawn == null || pawn == casterPawn || pawn.IsDead || pawn.Hurtbox == null) continue;
                    if ((pawn.transform.position - center).sqrMagnitude > r2) continue;
                    Combat.HitPlayer(pawn.Hurtbox, playerDamage, force, Away(pawn.transform.position + Vector3.up, center), caster, true);
                    n++;
                }
            }
            if (propDamage > 0)
            {
                // Scans every prop-destroy object in the scene, then filters by distance and
                // breakability; props get half the force as their push.
                var props = UnityEngine.Object.FindObjectsByType<NetworkPhysicsPropDestroy>(FindObjectsSortMode.None);
                foreach (var prop in props)
                {
                    if (prop == null || (prop.transform.position - center).sqrMagnitude > r2) continue;
                    if (!Combat.IsBreakable(prop, Combat.BreakValuables)) continue;
                    Combat.DamageProp(prop, propDamage, Away(prop.transform.position, center) * force * 0.5f, caster);
                    n++;
                }
            }
            // Loose bodies are pushed only within 12 m even when the blast radius is larger.
            // Kinematic bodies are skipped, and the impulse is half the force, clamped by the game
            // for each body's mass.
            var victims = Combat.GatherSphere(caster, center, Mathf.Min(radius, 12f), Combat.BreakValuables);
            foreach (var v in victims)
                if (v.Body != null && !v.Body.isKinematic)
                    v.Body.AddForce(Away(v.Body.worldCenterOfMass, center) * GameManager.GetMassClampedForce(force * 0.5f, v.Body.mass), ForceMode.Impulse);
            return n;
        }

        /// <summary>
        /// Gives a unit direction from center to p: flat outward plus half a unit up, then
        /// renormalised. For example, p 3 m east gives (1,0,0)+(0,0.5,0) ≈ (0.89, 0.45, 0). Within
        /// 0.1 m horizontally, world forward is used so a near-zero vector is never normalised.
        /// </summary>
        private static Vector3 Away(Vector3 p, Vector3 center)
        {
            Vector3 d = p - center; d.y = 0f;
            if (d.sqrMagnitude < 0.01f) d = Vector3.forward;
            return (d.normalized + Vector3.up * 0.5f).normalized;
        }
    }

    // Tells whether a player is already taken over by something else.
    internal static class DeidaraHiding
    {
        /// <summary>
        /// The field is looked up once by reflection and cached; looked stops repeated lookups even
        /// when no field is found.
        /// </summary>
        private static System.Reflection.FieldInfo copyRunners;
        private static bool looked;

        // Polymorphed players, and anyone a copy runner is currently working on, count as taken.
        public static bool OthersHide(YAPYAP.Pawn pawn)
        {
            if (pawn == null) return false;
            try
            {
                if (pawn.IsPolymorphed) return true;
                if (!looked)
                {
                    looked = true;
                    copyRunners = typeof(CopyRunner).GetField("Active",
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                }
                // The field is read as a non-generic dictionary keyed by pawn; a missing field or
                // any other type leaves the pawn counted as not taken.
                var dict = copyRunners != null ? copyRunners.GetValue(null) as System.Collections.IDictionary : null;
                if (dict != null && dict.Contains(pawn))
                {
                    // Unity's object comparison treats a destroyed runner as null, so a stale
                    // entry does not count.
                    var runner = dict[pawn] as UnityEngine.Object;
                    return runner != null && runner != null;
                }
            }
            catch (System.Exception) { }
            // Also reached on any failure, since exceptions are swallowed above.
            return false;
        }
    }

    // The C0 waits its few seconds here, on an object of its own, so nothing on the caster has to run the timer.
    // If the caster dies before the blast, it is cancelled.
    internal class DeidaraC0Runner : MonoBehaviour
    {
        /// <summary>
        /// Key under which both the shield and the hide are registered, so Remove and Show release
        /// the same entries that Begin and Blast added.
        /// </summary>
        private const string ShieldKey = "DeidaraC0";

        private DeidaraC0Spell spell;
        private Pawn pawn;
        private Mirror.NetworkIdentity casterId;
        private float charge, hidden, radius;
        /// <summary>
        /// Seconds since the runner started; compared against charge for the blast and against
        /// charge + hidden for the reveal.
        /// </summary>
        private float t;
        /// <summary>
        /// blasted moves Update from the wind-up phase to the hide phase. hid and ignored record
        /// which hide steps succeeded, so Show undoes only those. shown stops Show from running
        /// twice.
        /// </summary>
        private bool blasted, hid, ignored, shown;

        // One wind-up per pawn: a second cast while it's already going off would just lose the charge for nothing.
        private static readonly System.Collections.Generic.Dictionary<Pawn, DeidaraC0Runner> Active =
            new System.Collections.Generic.Dictionary<Pawn, DeidaraC0Runner>();

        public static bool Begin(DeidaraC0Spell spell, Pawn pawn,
                                 Mirror.NetworkIdentity casterId, float charge, float hidden, float radius)
        {
            // A destroyed runner left in the table compares as null and does not block a new cast;
            // only a live runner does.
            if (Active.TryGetValue(pawn, out var existing) && existing != null) return false;

            // The runner lives on a new standalone GameObject rather than on the pawn, and removes
            // itself from Active in OnDestroy.
            var runner = new GameObject("MOD_C0").AddComponent<DeidaraC0Runner>();
            runner.spell = spell; runner.pawn = pawn; runner.casterId = casterId;
            runner.charge = charge; runner.hidden = hidden; runner.radius = radius;
            Active[pawn] = runner;

            // The whole wind-up plus the hide is shielded.
            PlayerShield.Add(pawn, ShieldKey, charge + hidden + 1.5f);
            return true;
        }

        private void Update()
        {
            // Stops if the server is no longer active or the pawn is gone; OnDestroy then clears
            // the table entry.
            if (!NetworkServer.active || pawn == null) { Destroy(gameObject); return; }
            t += Time.deltaTime;

            try
            {
                if (!blasted)
                {
                    // Death is checked only before the blast: dying during the wind-up plays the
                    // cancel effect, drops the shield and ends the runner with no damage.
                    if (pawn.IsDead)
                    {
                        if (spell != null) spell.SvCancel();
                        PlayerShield.Remove(pawn, ShieldKey);
                        Destroy(gameObject);
                        return;
                    }
                    if (t >= charge) Blast();
                    return;
                }
                // After the blast, waits until charge + hidden seconds have passed in total; a 2 s
                // wind-up and a 3 s hide reveal the caster at t = 5.
                if (!shown && t >= charge + hidden)
                {
                    Show();
                    Destroy(gameObject);
                }
            }
            catch (System.Exception e)
            {
                // Any error ends the runner, and OnDestroy still reveals the caster if they were
                // hidden.
                Plugin.Log.LogError("C0 failed: " + e);
                Destroy(gameObject);
            }
        }

        private void Blast()
        {
            blasted = true;
            // The blast centre is raised above the feet by the pawn's vertical scale, clamped to
            // 0.2–3 m; a scale of 1 puts it 1 m up.
            Vector3 center = pawn.transform.position + Vector3.up * Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            // Negative configured damage becomes 0, and a zero skips the player or prop pass
            // inside Hit; the force is fixed at 40.
            int hits = DeidaraHugeBlast.Hit(casterId, pawn, center, radius,
                        Mathf.Max(0, Cfg.C0EnemyDamage.Value), Mathf.Max(0, Cfg.C0PlayerDamage.Value), Mathf.Max(0, Cfg.C0PropDamage.Value), 40f);
            Plugin.Log.LogInfo($"C0 hit {hits} thing(s).");

            // Now hide the caster; the hide is released again in Show().
            try
            {
                PlayerHide.Hide(pawn, ShieldKey);
                hid = true;
                // Increments the blackboard's hide-lock counter rather than setting a flag, so
                // this runner's hold can later be released by exactly one.
                if (pawn.Blackboard != null) { pawn.Blackboard.IsHidingLocks++; ignored = true; }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("C0: couldn't hide the player: " + e.Message);
            }
        }

        private void Show()
        {
            // Guarded by shown, so the call from Update and the one from OnDestroy undo the hide
            // only once.
            if (shown) return;
            shown = true;
            try
            {
                // Only put the caster back if we hid them.
                if (hid && pawn != null) PlayerHide.Show(pawn, ShieldKey);
                if (ignored && pawn != null && pawn.Blackboard != null)
                    pawn.Blackboard.IsHidingLocks = Mathf.Max(0, pawn.Blackboard.IsHidingLocks - 1);
            }
            catch (System.Exception) { }
            hid = false; ignored = false;
        }

        private void OnDestroy()
        {
            // Removes the table entry only if it still points to this runner, so another runner
            // registered for the same pawn stays registered.
            if (pawn != null && Active.TryGetValue(pawn, out var cur) && cur == this) Active.Remove(pawn);
            // The reveal runs only on the server, which is where the hide was applied.
            if (NetworkServer.active) Show();
        }
    }
}
