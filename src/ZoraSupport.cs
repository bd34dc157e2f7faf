/*
 * Three of Zora's support spells, each doing its work on the server through short-lived runner
 * objects. ZoraFieldSpell scatters trap spots around an aimed floor point and hands each one to
 * SetTrap. ZoraTrapRunner is the per-trap object: it waits to arm, polls for a nearby NPC, fires
 * once and reports back through the spell's SvTrapFired or SvTrapGone, while a static per-owner
 * list caps how many counted traps stand at once. ZoraBlinderSpell places a ZoraBlinderRunner that
 * stuns NPCs inside its radius and tells clients to draw the cloud. Every runner destroys itself
 * on round start or end, on timeout, or when the server is not active.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Trap Field. Zora drops traps around where she's aiming - a mix of
    /// Burning and Ash ones.</summary>
    public class ZoraFieldSpell : ZoraTrapSpellBase
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                Vector3 aim, land;
                // When no floor point is found, the field is centred on Zora herself.
                if (!HermioneShared.AimFloor(this, casterPawn, Mathf.Clamp(Cfg.ZoraTrapRange.Value, 2f, 60f), out aim, out land))
                    aim = casterPawn.transform.position;

                int count = Mathf.Clamp(Cfg.ZoraFieldCount.Value, 1, 30);
                float radius = Mathf.Clamp(Cfg.ZoraFieldRadius.Value, 1f, 30f);
                var spots = new System.Collections.Generic.List<Vector3>();

                // Each try samples one random point in the disc, with at most six tries per wanted
                // trap; with 5 wanted that is at most 30 samples, so fewer than 5 traps may
                // result.
                for (int tries = 0; tries < count * 6 && spots.Count < count; tries++)
                {
                    Vector2 ring = Random.insideUnitCircle * radius;
                    if (!UnityEngine.AI.NavMesh.SamplePosition(aim + new Vector3(ring.x, 0f, ring.y),
                        out UnityEngine.AI.NavMeshHit hit, 1.5f, UnityEngine.AI.NavMesh.AllAreas)) continue;
                    if (Mathf.Abs(hit.position.y - aim.y) > 2.5f) continue;
                    if (Combat.BlockedByWall(aim + Vector3.up * 0.5f, hit.position + Vector3.up * 0.5f,
                        casterPawn.transform, null)) continue;

                    bool close = false;
                    foreach (var s in spots)
                        if ((s - hit.position).sqrMagnitude < 1.4f) close = true;
                    if (close) continue;

                    spots.Add(hit.position);
                    // The kind comes from the count after adding: the first trap gets 1 (Ash), the
                    // second 0 (Burning), and so on, so 5 traps give three Ash and two Burning.
                    SetTrap(casterPawn, hit.position, spots.Count % 2, false);
                }
                // If no spot was placed, the cast is refunded instead of spent.
                if (spots.Count == 0) { HermioneShared.Refund(this, "Trap Field", "no floor around there"); return; }
                Plugin.Log.LogInfo($"Trap Field: {spots.Count} trap(s) set.");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Trap Field failed: " + e); }
        }
    }

    /// <summary>Zora's trap - stands until an enemy gets close, then goes off: the
    /// Burning one explodes and sets them alight, the Ash one holds them in place.</summary>
    internal class ZoraTrapRunner : MonoBehaviour
    {
        /// <summary>
        /// Per-owner list of counted traps, oldest first, used to enforce the trap limit.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<Pawn,
            System.Collections.Generic.List<ZoraTrapRunner>> ByOwner =
            new System.Collections.Generic.Dictionary<Pawn,
            System.Collections.Generic.List<ZoraTrapRunner>>();

        private ZoraTrapSpellBase spell;
        private Pawn owner;
        private NetworkIdentity caster;
        private int id, kind;
        private Vector3 spot;
        /// <summary>
        /// until is when the trap expires, armAt is the end of its 0.5 s arming delay, and next is
        /// the time of the following enemy check.
        /// </summary>
        private float until, armAt, next;
        private bool fired;

        public static void Begin(ZoraTrapSpellBase spell, Pawn owner, NetworkIdentity caster, int id,
            Vector3 spot, int kind, float life, bool counted)
        {
            var r = new GameObject("MOD_ZoraTrap").AddComponent<ZoraTrapRunner>();
            r.spell = spell; r.owner = owner; r.caster = caster;
            r.id = id; r.spot = spot; r.kind = kind;
            r.until = Time.time + life;
            r.armAt = Time.time + 0.5f;
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;

            // Uncounted traps and traps without an owner never enter the limit list.
            if (!counted || owner == null) return;

            System.Collections.Generic.List<ZoraTrapRunner> list;
            if (!ByOwner.TryGetValue(owner, out list))
                ByOwner[owner] = list = new System.Collections.Generic.List<ZoraTrapRunner>();
            // Entries for traps already destroyed are dropped before counting.
            list.RemoveAll(x => x == null);
            list.Add(r);
            int max = Mathf.Clamp(Cfg.ZoraTrapMax.Value, 1, 50);
            // The oldest traps go first: with a limit of 3 and a fourth trap added, the one at
            // index 0 is destroyed.
            while (list.Count > max)
            {
                var dead = list[0];
                list.RemoveAt(0);
                if (dead != null) Destroy(dead.gameObject);
            }
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || Time.time > until) { Destroy(gameObject); return; }
            // Once armed, the trap checks for enemies every 0.15 s rather than every frame.
            if (Time.time < armAt || Time.time < next) return;
            next = Time.time + 0.15f;

            try
            {
                float trigger = Mathf.Clamp(Cfg.ZoraTrapTriggerRadius.Value, 0.3f, 6f);
                // The search radius is one unit wider than the trigger. Each NPC found is then
                // checked by flat distance and by a 2 m height gap, and player-controlled NPCs are
                // skipped.
                foreach (var npc in Combat.FindEnemies(spot + Vector3.up * 0.8f, trigger + 1f))
                {
                    if (npc == null || npc.IsKilled || Combat.IsPlayerControlled(npc)) continue;
                    float d = MayuriKit.Flat(npc.transform.position - spot).magnitude;
                    if (d > trigger) continue;
                    if (Mathf.Abs(npc.transform.position.y - spot.y) > 2f) continue;
                    Fire(npc);
                    // Only the first NPC that qualifies sets the trap off.
                    break;
                }
            }
            catch (System.Exception e) { Plugin.Log.LogError("Zora trap failed: " + e); Destroy(gameObject); }
        }

        private void Fire(NpcBehaviour npc)
        {
            // Set first, so that OnDestroy, reached through the Destroy at the end, skips the gone
            // report.
            fired = true;
            float burn = 0f;

            if (kind == 0)
            {
                // Burning Trap.
                float r = Mathf.Clamp(Cfg.ZoraBurningRadius.Value, 0.5f, 10f);
                var hit = Combat.FindEnemies(spot + Vector3.up, r + 0.5f);
                // The collision-hit flag is cleared on every enemy within half a unit beyond the
                // blast radius before the blast is applied.
                foreach (var e in hit) e.CollisionHitThisFrame = false;
                Combat.BlastArea(caster, spot + Vector3.up * 0.5f, r,
                    Mathf.Max(0, Cfg.ZoraBurningEnemyDamage.Value), Mathf.Max(0, Cfg.ZoraBurningPlayerDamage.Value),
                    Mathf.Max(0, Cfg.ZoraBurningPropDamage.Value), 6f, 2f);

                burn = Mathf.Clamp(Cfg.ZoraBurningBurnSeconds.Value, 0f, 20f);
                // Every enemy found around the blast is ignited, not just the one that stepped in;
                // a burn time of 0 skips igniting altogether.
                foreach (var e in hit)
                {
                    if (e == null || e.IsKilled || burn <= 0f) continue;
                    HermioneBurn.Ignite(e, caster, burn, Mathf.Max(0, Cfg.ZoraBurningBurnDamage.Value), 0.5f);
                    // Extra victims are reported with id -1 and kind 2, separately from the trap's
                    // own report below.
                    if (spell != null && e != npc) spell.SvTrapFired(-1, 2, e.CenterPosition, e.netId, burn);
                }
            }
            else
            {
                // Ash Trap.
                burn = Mathf.Clamp(Cfg.ZoraAshTrapHoldSeconds.Value, 0.5f, 30f);
                // The Ash trap hits only the triggering NPC and holds it unless it was killed or
                // is protected; the hold key includes the trap id.
                HermioneShared.Hit(npc, Mathf.Max(0, Cfg.ZoraAshTrapDamage.Value), Vector3.up, 0f, caster);
                if (!npc.IsKilled && !Combat.IsProtectedNpc(npc))
                    NpcHold.Add(npc, "ZoraAsh" + id, burn);
            }

            // burn carries the burn seconds for the Burning kind and the hold seconds for the Ash
            // kind.
            if (spell != null) spell.SvTrapFired(id, kind, spot, npc.netId, burn);
            Plugin.Log.LogInfo($"Zora's {(kind == 0 ? "burning" : "ash")} trap caught {npc.name}.");
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;

            if (owner != null && ByOwner.TryGetValue(owner, out var list))
                list.Remove(this);

            // Only report it gone when it went away without firing.
            if (fired) return;
            // A trap that expired, was pushed out by the limit or was stopped by the round is
            // reported as gone instead.
            try { if (NetworkServer.active && spell != null) spell.SvTrapGone(id); }
            catch (System.Exception) { }
        }
    }

    /// <summary>Zora's Ash Blinder - an ashy cloud that stuns everything under it.</summary>
    public class ZoraBlinderSpell : Spell
    {
        private const SpellEffectType ZoraAshEffect = (SpellEffectType)Fx.ZoraBlinderCode;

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
                Vector3 p;
                // Falls back to Zora's own position when aiming finds no floor.
                if (!HermioneShared.AimFloor(this, casterPawn, Mathf.Clamp(Cfg.ZoraBlinderRange.Value, 2f, 60f),
                    out p, out Vector3 land)) p = casterPawn.transform.position;

                float r = Mathf.Clamp(Cfg.ZoraBlinderRadius.Value, 1f, 20f);
                float s = Mathf.Clamp(Cfg.ZoraBlinderSeconds.Value, 1f, 120f);

                var go = new GameObject("MOD_ZoraAsh");
                var run = go.AddComponent<ZoraBlinderRunner>();
                run.Init(p, r, s);
                // Clients get the radius in x and the duration in y so they can draw the cloud.
                RpcPlayEffect(ZoraAshEffect, p, new Quaternion(r, s, 0f, 0f));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Ash Blinder failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == ZoraAshEffect)
            {
                // Unpacks the radius and seconds packed in OnSpellActivate.
                Fx.ZoraAshCloud(position, rotation.x, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.startEvent : new FMODUnity.EventReference(), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Stuns each NPC once when it first comes under the ash cloud.</summary>
    internal class ZoraBlinderRunner : MonoBehaviour
    {
        private Vector3 at;
        private float radius, until, next;
        /// <summary>
        /// NPCs already stunned by this cloud; being in the set blocks a second stun even if they
        /// leave and come back.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<NpcBehaviour> blinded =
            new System.Collections.Generic.HashSet<NpcBehaviour>();
        private string key;

        public void Init(Vector3 at, float radius, float seconds)
        {
            this.at = at; this.radius = radius; until = Time.time + seconds;
            // Each cloud builds its own hold key from a fresh id.
            key = "ZoraAshBlind" + HermioneShared.NewId();
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || Time.time > until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            // The cloud checks for NPCs every 0.3 s.
            next = Time.time + 0.3f;

            float hold = Mathf.Clamp(Cfg.ZoraBlinderStunSeconds.Value, 0f, 15f);
            // A stun length of 0 makes the cloud harmless, but it still lasts its full time.
            if (hold <= 0f) return;

            foreach (var npc in Combat.FindEnemies(at + Vector3.up, radius))
            {
                if (npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc)) continue;
                if (!blinded.Add(npc)) continue;   // each one is stunned only once per cloud
                NpcHold.Add(npc, key, hold);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
