/*
 * Host-side wood spells: a timed cage on one target and its neighbours, a delayed strike on
 * everything nearby, temporary clones, and a lock on one monster that lasts until the round ends.
 * Each OnSpellActivate does nothing beyond the base call unless NetworkServer is active. It picks
 * targets, then broadcasts visuals through RpcPlayEffect with custom effect numbers, packing its
 * parameters into the four floats of a Quaternion that the UserCode override unpacks on each
 * receiver. Timed work goes to MonoBehaviour runners that tick in Update on the host. When nothing
 * could be done, YamatoHelpers.GiveBack refunds a charge.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class YamatoHelpers
    {
        /// <summary>
        /// Checks the client's spawned table first, then the server's when a server is running, so
        /// the lookup works on a host and on a server-only instance. Returns null when neither
        /// table has a live identity for the id.
        /// </summary>
        public static NpcBehaviour NpcById(uint netId)
        {
            NetworkIdentity id;
            if (NetworkClient.spawned.TryGetValue(netId, out id) && id != null)
                return id.GetComponent<NpcBehaviour>();
            NetworkIdentity srv;
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(netId, out srv) && srv != null)
                return srv.GetComponent<NpcBehaviour>();
            return null;
        }

        public static Vector3 Feet(NpcBehaviour npc)
        {
            // Probes downward from 0.6 above the transform for up to 3 units. The ground point is
            // used only when it is within 1.5 of the transform's height: at y=10, ground at 9 is
            // accepted, but ground at 7 keeps the transform position.
            Vector3 feet = npc.transform.position;
            Vector3 ground = Combat.GroundBelow(feet + Vector3.up * 0.6f, npc.transform, 3f);
            return Mathf.Abs(ground.y - feet.y) < 1.5f ? ground : feet;
        }

        // A monster's footprint from the real bounds of its model, clamped to sane limits.
        public static Vector3 Size(GameObject go)
        {
            Bounds b = Transmute.BoundsOf(go);
            // Clamping keeps odd models usable: a 0.2 x 9 x 10 bounds becomes 0.4 x 7 x 6.
            return new Vector3(Mathf.Clamp(b.size.x, 0.4f, 6f), Mathf.Clamp(b.size.y, 0.5f, 7f),
                Mathf.Clamp(b.size.z, 0.4f, 6f));
        }

        // Nothing happened, so the charge comes back.
        public static void GiveBack(Spell spell, string name, string why)
        {
            if (spell == null) return;
            // Refunds chargePerCast, at least 1, capped at MaxCharges: with max 3, current 2 and
            // chargePerCast 2 the result is min(3, 4) = 3.
            spell.SetCurrentCharges(Mathf.Min(spell.MaxCharges, spell.CurrentCharges + Mathf.Max(1,
                spell.SpellData != null ? spell.SpellData.chargePerCast : 1)));
            Plugin.Log.LogInfo(name + ": " + why + ", charge returned.");
        }
    }

    // ============================================================================
    // "WOOD STYLE: PRISON"
    //
    // A coffin of wood rises around the monster under the crosshair and holds it for a number of
    // seconds; every other monster standing within the coffin's reach is caged with it. Monsters that
    // are already held are left alone. HOST-GATED - the casting ray and the caging both.
    public class YamatoWoodPrisonSpell : Spell
    {
        /// <summary>
        /// Custom effect ids that the RpcPlayEffect override intercepts; every other id falls
        /// through to the base handler.
        /// </summary>
        private const SpellEffectType FxCage = (SpellEffectType)8701;
        private const SpellEffectType FxFree = (SpellEffectType)8702;

        /// <summary>
        /// Incremented on each cast and baked into every hold key, so two casts on the same monster
        /// never share a key.
        /// </summary>
        private static int nextId;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // Assigned before base.Awake runs, so the base initialisation already sees a filled
            // spellData.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        // The coffin's footprint, from the monster's OWN model: wide and tall enough that it encloses
        // the whole body.
        private static void CageFor(NpcBehaviour npc, out float radius, out float height)
        {
            Vector3 size = YamatoHelpers.Size(npc.gameObject);
            // The configured radius is clamped to 1–4.5 and acts as the minimum. Example: model 3
            // wide, 2 deep, 4 tall with config 1.2 gives radius clamp(1.5+0.45, 1.2, 4.5) = 1.95
            // and height clamp(4.6, 1.8, 7.5) = 4.6.
            float floor = Mathf.Clamp(Cfg.WoodPrisonRadius.Value, 1f, 4.5f);
            radius = Mathf.Clamp(Mathf.Max(size.x, size.z) * 0.5f + 0.45f, floor, 4.5f);
            height = Mathf.Clamp(size.y + 0.6f, 1.8f, 7.5f);
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients run only the base activation; all targeting and holding happens on the
            // server.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                NpcBehaviour target = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, origin, dir,
                    Mathf.Clamp(Cfg.WoodPrisonRange.Value, 3f, 100f), 1f).Npc;
                // A miss or an already-dead target refunds the charge instead of spending it.
                if (target == null || target.IsKilled)
                {
                    YamatoHelpers.GiveBack(this, "Wood Style Prison", "no monster under the crosshair");
                    return;
                }

                // Neighbours are measured from the target's ground point and gathered with the
                // target's own coffin radius.
                Vector3 at = YamatoHelpers.Feet(target);
                float radius;
                float height;
                CageFor(target, out radius, out height);
                float seconds = Mathf.Clamp(Cfg.WoodPrisonSeconds.Value, 1f, 120f);
                int key = ++nextId;

                // The monster under the crosshair is always in the pack; the rest are whatever is
                // standing on that patch of ground.
                List<NpcBehaviour> pack = new List<NpcBehaviour> { target };
                // The sphere is one unit wider and raised by one unit; the loop then keeps only
                // monsters whose horizontal distance is within radius, so height differences don't
                // exclude them. With radius 1.95, a monster 1.8 m away sideways is caged.
                foreach (NpcBehaviour npc in Combat.FindEnemies(at + Vector3.up, radius + 1f))
                {
                    if (npc == target) continue;
                    Vector3 off = npc.transform.position - at;
                    off.y = 0f;
                    if (off.magnitude <= radius) pack.Add(npc);
                }
                int caged = 0;
                foreach (NpcBehaviour npc in pack)
                {
                    string holdKey = "YamatoPrison#" + key + ":" + npc.netId;
                    // The same key is passed to the runner, which releases exactly this hold
                    // later.
                    if (!NpcHold.Add(npc, holdKey, seconds)) continue; // held already - left alone, not caged
                    float nr;
                    float nh;
                    // Each caged monster's coffin is sized from its own model, not from the
                    // target's.
                    CageFor(npc, out nr, out nh);
                    YamatoPrisonRunner.Track(this, npc, holdKey, seconds);
                    // Packing: x carries the monster's netId, y the lifetime, z and w the radius
                    // and height.
                    RpcPlayEffect(FxCage, YamatoHelpers.Feet(npc),
                        new Quaternion(npc.netId, seconds, nr, nh));
                    caged++;
                }
                // Reached, for example, when the target is already held and no free neighbour
                // stood nearby.
                if (caged == 0)
                {
                    YamatoHelpers.GiveBack(this, "Wood Style Prison", "that monster can't be caged right now");
                    return;
                }
                Plugin.Log.LogInfo(string.Format("Wood Style Prison: caged {0} monster(s) for {1:0}s.", caged, seconds));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Wood Style Prison failed: " + e); }
        }

        // server-side, by the runner, when the time is up or the fight is over
        public void SvEnd(uint npcId, Vector3 at)
        {
            // Only the netId in x matters to the receiver; the rest of the quaternion is zero.
            RpcPlayEffect(FxFree, at, new Quaternion(npcId, 0f, 0f, 0f));
        }

        /// <summary>
        /// Runs on each receiver of the RPC. RoundToInt turns the float-packed netId back into an
        /// id.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // x = monster netId, y = lifetime, z/w = the coffin's radius and height
            if (effectType == FxCage)
                Fx.YamatoPrison(position, (uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z, rotation.w,
                    spellData != null ? spellData.impactEvent : new FMODUnity.EventReference());
            else if (effectType == FxFree)
                Fx.YamatoPrisonEnd((uint)Mathf.RoundToInt(rotation.x));
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Ends each coffin when its time is up, or when it no longer holds anything (round over, the
    // monster gone, or player-controlled). The hold must always be released.
    internal class YamatoPrisonRunner : MonoBehaviour
    {
        /// <summary>
        /// Created lazily by Track, and cleared again in OnDestroy.
        /// </summary>
        private static YamatoPrisonRunner instance;
        /// <summary>
        /// Guards the round-event subscription so EndAll is added only once per process.
        /// </summary>
        private static bool listening;
        private readonly List<Cage> cages = new List<Cage>();

        /// <summary>
        /// Id is copied at tracking time so the free effect can still name the monster after its
        /// object is destroyed.
        /// </summary>
        private class Cage
        {
            public YamatoWoodPrisonSpell Spell;
            public NpcBehaviour Npc;
            public uint Id;
            public string Key;
            public float Until;
        }

        public static void Track(YamatoWoodPrisonSpell spell, NpcBehaviour npc, string key, float seconds)
        {
            if (instance == null)
            {
                instance = new GameObject("MOD_YamatoPrisonRunner").AddComponent<YamatoPrisonRunner>();
                // Kept across scene loads so cages tracked in one scene can still be released
                // after a load.
                DontDestroyOnLoad(instance.gameObject);
            }
            if (!listening)
            {
                listening = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            // Until is an absolute Time.time deadline that Update compares against.
            instance.cages.Add(new Cage { Spell = spell, Npc = npc, Id = npc.netId, Key = key, Until = Time.time + seconds });
        }

        private static void EndAll()
        {
            if (instance == null || !NetworkServer.active) return;
            // The list is copied and cleared before finishing, so Finish's check for another cage
            // on the same monster finds nothing and every cage sends its free effect.
            List<Cage> left = new List<Cage>(instance.cages);
            instance.cages.Clear();
            foreach (Cage c in left) instance.Finish(c);
        }

        private void Update()
        {
            // When the server stops, the entries are dropped without calling Finish.
            if (!NetworkServer.active) { cages.Clear(); return; }
            // Iterates backwards so RemoveAt doesn't shift entries that haven't been visited yet.
            for (int i = cages.Count - 1; i >= 0; i--)
            {
                Cage c = cages[i];
                bool over;
                try
                {
                    // A cage ends on death, timeout, its hold gone, or the monster becoming
                    // player-controlled. Any exception also counts as over, so a broken entry
                    // can't linger.
                    over = c.Npc == null || c.Npc.IsKilled || Time.time >= c.Until
                        || !NpcHold.IsHeld(c.Npc, c.Key) || Combat.IsPlayerControlled(c.Npc);
                }
                catch (System.Exception) { over = true; }
                if (!over) continue;
                // The entry is removed before Finish, so Finish's Exists check doesn't find the
                // cage itself.
                cages.RemoveAt(i);
                Finish(c);
            }
        }

        private void Finish(Cage c)
        {
            try
            {
                // The hold is released first. The free visual is skipped while another cage still
                // holds the same monster, so its coffin stays up until the last cage ends.
                if (c.Npc != null) NpcHold.Release(c.Npc, c.Key);
                if (cages.Exists(o => o.Id == c.Id)) return; // the same monster is still caged
                if (c.Spell != null)
                    c.Spell.SvEnd(c.Id, c.Npc != null ? c.Npc.transform.position : Vector3.zero);
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Wood Style Prison: " + e.Message); }
        }

        /// <summary>
        /// Clears the static reference so the next Track builds a fresh runner.
        /// </summary>
        private void OnDestroy() { if (instance == this) instance = null; }
    }

    // ============================================================================
    // "WOOD STYLE: MYRIAD JUTS"
    //
    // Every monster, breakable prop and (with friendly fire on) player around the caster gets a column
    // of wood growing under it, which strikes a moment later; farther targets are hit later.
    // HOST-GATED - who is standing there, and what the wood costs them.
    public class YamatoWoodBarrageSpell : Spell
    {
        /// <summary>
        /// Custom effect id intercepted by this class's RPC override.
        /// </summary>
        private const SpellEffectType FxTree = (SpellEffectType)8703;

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
                // The barrage is centred on the caster, not on where they aim.
                Vector3 center = casterPawn.transform.position;
                float radius = Mathf.Clamp(Cfg.WoodBarrageRadius.Value, 1f, 60f);
                // The target cap is clamped to 1–32.
                int cap = Mathf.Clamp(Cfg.WoodBarrageMaxTargets.Value, 1, 32);

                // everything in reach: monsters first, then props, then players - nearest first,
                // capped so a busy round can't stall the host
                List<YamatoBarrageRunner.Target> targets = new List<YamatoBarrageRunner.Target>();
                // Monsters get rank 0. Distance is horizontal only, measured to the ground point.
                foreach (NpcBehaviour npc in Combat.FindEnemies(center, radius))
                {
                    Vector3 f = YamatoHelpers.Feet(npc);
                    Combat.Victim v = new Combat.Victim { Npc = npc, Point = npc.CenterPosition, Root = npc.transform };
                    float dist = new Vector2(f.x - center.x, f.z - center.z).magnitude;
                    targets.Add(new YamatoBarrageRunner.Target { Victim = v, Feet = f,
                        Size = YamatoHelpers.Size(npc.gameObject).y, Rank = 0, Distance = dist });
                }
                foreach (Combat.Victim victim in Combat.GatherSphere(NetworkcasterIdentity,
                    center + Vector3.up, radius, Combat.BreakValuables))
                {
                    // Monsters already came from FindEnemies, so monster victims are skipped here
                    // to avoid striking them twice.
                    if (victim.Npc != null) continue;
                    int rank;
                    Vector3 feet;
                    float size;
                    if (victim.Prop != null)
                    {
                        // Props get rank 1. Their ground point is probed from 0.3 above the
                        // bottom-centre of their bounds, and their height is clamped to 0.3–3.
                        if (!Combat.IsBreakable(victim.Prop, Combat.BreakValuables)) continue;
                        rank = 1;
                        Bounds b = Transmute.BoundsOf(victim.Prop.gameObject);
                        feet = Combat.GroundBelow(new Vector3(b.center.x, b.min.y + 0.3f, b.center.z),
                            victim.Prop.transform, 3f);
                        size = Mathf.Clamp(b.size.y, 0.3f, 3f);
                    }
                    else if (victim.Player != null && Cfg.FriendlyFire.Value && Cfg.WoodBarragePlayerDamage.Value > 0)
                    {
                        rank = 2;
                        Pawn owner = victim.Player.GetComponentInParent<Pawn>();
                        feet = owner != null ? owner.transform.position : victim.Point;
                        size = 1.8f * (owner != null ? Mathf.Clamp(owner.transform.lossyScale.y, 0.2f, 3f) : 1f);
                    }
                    else continue;
                    float dist = new Vector2(feet.x - center.x, feet.z - center.z).magnitude;
                    targets.Add(new YamatoBarrageRunner.Target { Victim = victim, Feet = feet, Size = size,
                        Rank = rank, Distance = dist });
                }
                if (targets.Count == 0)
                {
                    YamatoHelpers.GiveBack(this, "Wood Barrage", "nothing around you");
                    return;
                }
                // Sorts by rank, then by distance, so a prop 2 m away still comes after a monster
                // 10 m away. The cap then trims the tail, so players are dropped first.
                targets.Sort((a, b) => a.Rank != b.Rank ? a.Rank.CompareTo(b.Rank) : a.Distance.CompareTo(b.Distance));
                if (targets.Count > cap) targets.RemoveRange(cap, targets.Count - cap);

                foreach (YamatoBarrageRunner.Target t in targets)
                {
                    // Farther targets wait longer: a target at 10 m gets 0.05 + 0.35 = 0.4 s.
                    t.Delay = 0.05f + t.Distance * 0.035f;
                    // A monster of height 2 gets a 2.2 tree; a prop of height 1 gets 1.8. The
                    // clamp ranges differ for monsters and for others.
                    float height = t.Rank == 0 ? Mathf.Clamp(t.Size * 0.9f + 0.4f, 1.3f, 4f)
                                               : Mathf.Clamp(t.Size + 0.8f, 1.1f, 3f);
                    // Packing: x is the height and y the delay. The same Target objects go to the
                    // runner, which reads the Delay set here.
                    RpcPlayEffect(FxTree, t.Feet, new Quaternion(height, t.Delay, 0f, 0f));
                }
                // The runner applies the actual damage; this method only schedules it and sends
                // the visuals.
                YamatoBarrageRunner.Begin(NetworkcasterIdentity, center, targets);
                Plugin.Log.LogInfo(string.Format("Wood Barrage: {0} tree(s).", targets.Count));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Wood Barrage failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // x = height, y = delay
            if (effectType == FxTree)
                Fx.YamatoTree(position, rotation.x, rotation.y, spellData != null ? spellData.impactEvent : new FMODUnity.EventReference());
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Runs a barrage's strikes from the host's tick (RPCs can't wait): each tree lands a little after the
    // one closer to the caster, so they read in sequence instead of all at once.
    internal class YamatoBarrageRunner : MonoBehaviour
    {
        /// <summary>
        /// Shared between the spell, which fills it, and the runner, which marks Done after
        /// striking.
        /// </summary>
        public class Target
        {
            public Combat.Victim Victim;
            public Vector3 Feet;
            public float Size;
            public int Rank;
            public float Distance;
            public float Delay;
            public bool Done;
        }

        private NetworkIdentity caster;
        private Vector3 center;
        private List<Target> targets;
        private float start;
        private int hits;

        public static void Begin(NetworkIdentity caster, Vector3 center, List<Target> targets)
        {
            // A new runner is created per cast. It isn't kept across loads and destroys itself
            // once every target is done.
            YamatoBarrageRunner runner = new GameObject("MOD_YamatoBarrage").AddComponent<YamatoBarrageRunner>();
            runner.caster = caster;
            runner.center = center;
            runner.targets = targets;
            runner.start = Time.time;
        }

        private void Update()
        {
            // Without a server the runner removes itself, and any strikes not yet applied are
            // dropped.
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }
            bool waiting = false;
            float t = Time.time - start;
            foreach (Target tg in targets)
            {
                if (tg.Done) continue;
                // Each strike lands 0.08 s after its tree's delay: a delay of 0.4 means the hit
                // comes at or after 0.48 s.
                if (t < tg.Delay + 0.08f) { waiting = true; continue; }
                // Done is set before striking, so a throwing strike is not retried every frame.
                tg.Done = true;
                try
                {
                    Vector3 from = tg.Feet - center;
                    from.y = 0f;
                    // The push is mostly upward with a quarter of the outward direction: from =
                    // (4,0,0) gives about (0.24, 0.97, 0). Targets within 0.1 m of the centre are
                    // pushed straight up.
                    Vector3 dir = (Vector3.up + (from.sqrMagnitude > 0.01f ? from.normalized * 0.25f : Vector3.zero)).normalized;
                    // Damages are floored at 0. Only strikes that report success are counted in
                    // hits.
                    if (Combat.Strike(tg.Victim, caster, dir,
                        Mathf.Max(0, Cfg.WoodBarrageEnemyDamage.Value),
                        Mathf.Max(0, Cfg.WoodBarragePlayerDamage.Value),
                        Mathf.Max(0, Cfg.WoodBarragePropDamage.Value), 9f)) hits++;
                }
                catch (System.Exception e) { Plugin.Log.LogWarning("Wood Barrage: " + e.Message); }
            }
            // Nothing left waiting means every target has been struck, so the tally is logged and
            // the runner removes itself.
            if (!waiting)
            {
                Plugin.Log.LogInfo(string.Format("Wood Barrage hit {0} thing(s).", hits));
                Destroy(gameObject);
            }
        }
    }

    // ============================================================================
    // "WOOD STYLE: CLONE JUTSU"
    //
    // Wooden copies of the caster sprout from the ground around him, fight for a while and break
    // after a number of hits. Runs on the shared helper-army runner. HOST-GATED.
    public class YamatoWoodCloneSpell : Spell, IHelperArmySpell
    {
        private const SpellEffectType FxSprout = (SpellEffectType)8704;
        private const SpellEffectType FxDress = (SpellEffectType)8705;
        private const SpellEffectType FxHit = (SpellEffectType)8706;
        private const SpellEffectType FxGone = (SpellEffectType)8707;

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
                // The count is capped at 4, matching the four entries in Distances.
                int count = Mathf.Clamp(Cfg.WoodCloneCount.Value, 1, 4);
                HelperArmySettings settings = new HelperArmySettings {
                    Label = "Wood Clone Jutsu", Count = count,
                    Duration = Mathf.Clamp(Cfg.WoodCloneDuration.Value, 3f, 300f),
                    Damage = Mathf.Max(0, Cfg.WoodCloneDamage.Value),
                    PropDamage = Mathf.Max(0, Cfg.WoodClonePropDamage.Value),
                    HitsToBreak = Mathf.Max(1, Cfg.WoodCloneHitsToBreak.Value),
                    OpenTime = 0.6f, RiseTime = 1.1f,
                    FanDegrees = Mathf.Max(35f, 18.5f * (count - 1)),
                    Distances = new[] { 2.6f, 2.2f, 1.6f, 1.2f },
                };
                // Without a decoy prefab, Begin isn't called at all. Either case, or Begin
                // reporting zero clones placed, refunds the charge.
                if (GameParts.DecoyPrefab == null || HelperArmyRunner.Begin(this, settings, casterPawn, NetworkcasterIdentity) == 0)
                    YamatoHelpers.GiveBack(this, "Wood Clone Jutsu", "no room for the clones here");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Wood Clone Jutsu failed: " + e); }
        }

        public void SvHelperSpot(Vector3 at, float riseAt)
        {
            // Host-side hooks that turn clone events into RPCs. x carries the rise time.
            RpcPlayEffect(FxSprout, at, new Quaternion(riseAt, 0f, 0f, 0f));
        }

        public void SvHelperDress(Pawn decoy, float duration, float rise)
        {
            // Packing: x is the decoy's netId, y the duration, z the rise time.
            RpcPlayEffect(FxDress, decoy.transform.position, new Quaternion(decoy.netId, duration, rise, 0f));
        }

        public void SvHelperHit(Vector3 at, Vector3 dir)
        {
            // The hit direction travels in x/y/z so receivers can throw splinters the same way.
            RpcPlayEffect(FxHit, at, new Quaternion(dir.x, dir.y, dir.z, 0f));
        }

        public void SvHelperGone(uint decoyId, Vector3 at)
        {
            // x carries the netId of the decoy that broke or expired.
            RpcPlayEffect(FxGone, at, new Quaternion(decoyId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Unpacks the same fields the Sv methods packed. The ids are rounded back from float.
            if (effectType == FxSprout) Fx.YamatoSprout(position, rotation.x);
            else if (effectType == FxDress) Fx.YamatoWoodClone((uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z);
            else if (effectType == FxHit)
            {
                Vector3 dir = new Vector3(rotation.x, rotation.y, rotation.z);
                Fx.Smack(position, spellData != null ? spellData.impactEvent : new FMODUnity.EventReference());
                Fx.YamatoSplinters(position, dir, 8, 0.6f); // the wood flies, in the same direction
            }
            else if (effectType == FxGone) Fx.YamatoCloneGone((uint)Mathf.RoundToInt(rotation.x), position);
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // ============================================================================
    // "TAILED BEAST SUPPRESSION"
    //
    // Locks the monster under the crosshair in wood for the rest of the round: a hold with no time
    // limit (KeyPrefix "YamatoSuppress:"), released whenever a round starts or ends so no monster
    // starts a round held. Protected monsters and ones already held are refused. HOST-GATED.
    public class YamatoSuppressionSpell : Spell
    {
        /// <summary>
        /// Every hold key is this prefix plus the monster's netId, so ReleasePrefix ends all
        /// suppressions at once.
        /// </summary>
        public const string KeyPrefix = "YamatoSuppress:";
        private const SpellEffectType FxLock = (SpellEffectType)8708;
        /// <summary>
        /// Makes sure the round handlers are subscribed only once, however many times Listen runs.
        /// </summary>
        private static bool listening;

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
                // Subscription happens on the first server cast, so rounds before any cast never
                // trigger ReleaseAll.
                Listen();
                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                NpcBehaviour target = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, origin, dir,
                    Mathf.Clamp(Cfg.SuppressionRange.Value, 3f, 100f), 1f).Npc;
                if (target == null || target.IsKilled)
                {
                    YamatoHelpers.GiveBack(this, "Tailed Beast Suppression", "no monster under the crosshair");
                    return;
                }
                if (Combat.IsProtectedNpc(target))
                {
                    YamatoHelpers.GiveBack(this, "Tailed Beast Suppression", "that one can't be locked away");
                    return;
                }
                string key = KeyPrefix + target.netId;
                // A repeat suppression of the same monster is refused here. Holds from other
                // spells make Add return false below.
                if (NpcHold.IsHeld(target, key))
                {
                    YamatoHelpers.GiveBack(this, "Tailed Beast Suppression", "it's already locked in wood");
                    return;
                }
                // Passes 0 seconds. The lock is ended by ReleaseAll when a round starts or ends.
                if (!NpcHold.Add(target, key, 0f))
                {
                    YamatoHelpers.GiveBack(this, "Tailed Beast Suppression", "that monster can't be held right now");
                    return;
                }
                // Only the netId in x is used by the receiver; the position is passed but ignored.
                RpcPlayEffect(FxLock, target.transform.position, new Quaternion(target.netId, 0f, 0f, 0f));
                Plugin.Log.LogInfo("Tailed Beast Suppression: " + target.name
                    + " is locked in wood for the rest of the trial.");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Tailed Beast Suppression failed: " + e); }
        }

        private static void Listen()
        {
            if (listening) return;
            listening = true;
            RoundEvents.Started += ReleaseAll;
            RoundEvents.Ended += ReleaseAll;
        }

        private static void ReleaseAll()
        {
            // Only the server owns the holds, so clients receiving the round events do nothing.
            if (NetworkServer.active) NpcHold.ReleasePrefix(KeyPrefix);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // The monster's netId is rounded back from the float it was packed into.
            if (effectType == FxLock)
                Fx.YamatoSuppress((uint)Mathf.RoundToInt(rotation.x),
                    spellData != null ? spellData.impactEvent : new FMODUnity.EventReference());
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
