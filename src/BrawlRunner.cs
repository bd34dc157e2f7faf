/*
 * Runs a timed, server-side fight between an NPC and spawned copies of it, and finds, places and
 * spawns such copies. Begin creates a runner that holds a list of fighters, overrides their
 * targeting ranges and pairs each fighter with the nearest living other fighter. Every frame,
 * Update checks the time limit. Every half second it re-pairs and re-aggroes the fighters, and it
 * lands blows within a reach that grows with scale. Finish resets the targeting ranges, removes
 * the copies and destroys the runner. Transmute decides what a collider's object is, finds the
 * prefab it was spawned from, and spawns copies in a ring for NPCs or in free spots for objects.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class BrawlRunner : MonoBehaviour
    {
        /// <summary>
        /// Used as a marker value as well as a setting: Update re-applies the override when
        /// _searchRange climbs above 0.1, and Finish resets only ranges still within 0.001 of this
        /// value.
        /// </summary>
        private const float OverrideSearch = 0.05f;

        /// <summary>
        /// Per-participant state: Opponent is rewritten by Pair, and NextBlow is the earliest
        /// Time.time at which this fighter may swing again.
        /// </summary>
        class Fighter
        {
            public NpcBehaviour Npc;
            /// <summary>
            /// Decides whether Finish destroys this NPC; the original is only restored, never
            /// despawned.
            /// </summary>
            public bool IsCopy;
            public NpcBehaviour Opponent;
            public float NextBlow;
        }

        private readonly System.Collections.Generic.List<Fighter> fighters = new System.Collections.Generic.List<Fighter>();
        private TransDuplicateSpell spell;
        /// <summary>
        /// Absolute Time.time at which Update hands over to Finish.
        /// </summary>
        private float until = 0f;
        /// <summary>
        /// Throttles the re-pair and re-aggro step to once every 0.5 s; it starts at zero, so the
        /// first Update runs it.
        /// </summary>
        private float nextAggro = 0f;
        /// <summary>
        /// Counts landed hits for the summary line that Finish logs.
        /// </summary>
        private int blows = 0;
        /// <summary>
        /// False when there is no original or no usable copy; Update then only waits out the timer,
        /// and Finish still removes the copies.
        /// </summary>
        private bool fight = false;

        /// <summary>
        /// Each call makes a separate runner object; a copy is skipped when its identity is null or
        /// has no NpcBehaviour. Example: an original plus three copy identities, one of them null,
        /// gives three fighters, so fight is true.
        /// </summary>
        public static void Begin(TransDuplicateSpell spell, NpcBehaviour original, System.Collections.Generic.List<NetworkIdentity> copies, float duration)
        {
            GameObject go = new GameObject("MOD_BrawlRunner");
            BrawlRunner r = go.AddComponent<BrawlRunner>();
            r.spell = spell;
            r.until = Time.time + duration;
            if (original != null)
            {
                r.fighters.Add(new Fighter { Npc = original, IsCopy = false });
            }
            foreach (NetworkIdentity id in copies)
            {
                NpcBehaviour n = id != null ? id.GetComponent<NpcBehaviour>() : null;
                if (n != null)
                {
                    r.fighters.Add(new Fighter { Npc = n, IsCopy = true });
                }
            }
            // With the original present, a count of at least 2 means at least one copy survived
            // the filtering.
            r.fight = original != null && r.fighters.Count >= 2;
            // Start the first blows a little later so both sides have time to get close
            // before anyone swings (otherwise fighters can swing while still far apart).
            foreach (Fighter f in r.fighters)
            {
                // The first swing waits 0.8 to 1.6 s, and each fighter gets its own random delay,
                // so their blows don't line up.
                f.NextBlow = Time.time + Random.Range(0.8f, 1.6f);
                if (r.fight)
                {
                    // Exceptions are swallowed per fighter, so one NPC failing the range change
                    // doesn't stop the others from being set up.
                    try
                    {
                        // Lift the detection limit so they hunt each other across the map.
                        if (f.Npc.targeting != null)
                        {
                            f.Npc.targeting.SetOverrideRanges(BrawlRunner.OverrideSearch, 60f);
                        }
                    }
                    catch (System.Exception) { }
                }
            }
            if (r.fight)
            {
                // Gives every fighter an opponent right away, so the first aggro pass already has
                // pairs.
                r.Pair();
            }
        }

        private bool Alive(NpcBehaviour npc)
        {
            // An NPC that is inactive in the hierarchy counts as dead, even if it isn't flagged as
            // killed.
            return npc != null && !npc.IsKilled && npc.gameObject.activeInHierarchy;
        }

        /// <summary>Give everyone the nearest other living fighter as their opponent.</summary>
        private void Pair()
        {
            // A snapshot of the living fighters; both loops search only this list, so dead NPCs
            // are never picked.
            System.Collections.Generic.List<Fighter> alive = fighters.FindAll(delegate(Fighter f)
            {
                return Alive(f.Npc);
            });
            foreach (Fighter f in alive)
            {
                // Keeps an existing living opponent so that pairs stay stable; a fighter is
                // re-targeted only when its opponent is dead or missing.
                if (Alive(f.Opponent) && f.Opponent != f.Npc)
                {
                    continue;
                }
                NpcBehaviour best = null;
                float bestD = float.MaxValue;
                foreach (Fighter o in alive)
                {
                    if (o == f)
                    {
                        continue;
                    }
                    // Compares squared distances, which avoids a square root and gives the same
                    // order. Example: others at 3 m and 4 m compare as 9 and 16, so the 3 m one
                    // wins.
                    float d = (o.Npc.transform.position - f.Npc.transform.position).sqrMagnitude;
                    if (d < bestD)
                    {
                        bestD = d;
                        best = o.Npc;
                    }
                }
                // Stays null when this is the only living fighter.
                f.Opponent = best;
            }
        }

        private void Update()
        {
            // On a client, or once the server stops, the runner just removes itself; OnDestroy
            // then skips Finish because the server is inactive.
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }
            // The time limit ends the fight, whether or not anyone is still standing.
            if (Time.time >= until)
            {
                Finish();
                return;
            }
            if (!fight)
            {
                return;
            }
            try
            {
                int living = 0;
                foreach (Fighter f in fighters)
                {
                    if (Alive(f.Npc))
                    {
                        living++;
                    }
                }
                // Ends early only if some fighter was ever given an opponent; otherwise the fight
                // carries on until the timer runs out.
                if (living <= 1)
                {
                    // The other ones are gone — end the fight early if anyone was ever paired up.
                    if (fighters.Exists(delegate(Fighter f)
                    {
                        return f.Opponent != null;
                    }))
                    {
                        Finish();
                        return;
                    }
                }
                if (Time.time >= nextAggro)
                {
                    // Sets the next deadline before Pair runs, so an exception later in this block
                    // still doesn't make the step repeat every frame.
                    nextAggro = Time.time + 0.5f;
                    Pair();
                    foreach (Fighter f in fighters)
                    {
                        if (!Alive(f.Npc) || !Alive(f.Opponent))
                        {
                            continue;
                        }
                        // Keep them focused every time they pick it back apart.
                        try
                        {
                            // Re-applies the override only when something has raised the search
                            // range above 0.1 since it was last set.
                            if (f.Npc.targeting != null && f.Npc.targeting._searchRange > 0.1f)
                            {
                                f.Npc.targeting.SetOverrideRanges(BrawlRunner.OverrideSearch, 60f);
                            }
                        }
                        catch (System.Exception) { }
                        // Hands the NPC its opponent's network identity as the aggro target.
                        f.Npc.OnAggro(f.Opponent.netIdentity);
                    }
                }
                foreach (Fighter f in fighters)
                {
                    if (!Alive(f.Npc) || !Alive(f.Opponent) || Time.time < f.NextBlow)
                    {
                        continue;
                    }
                    Vector3 aPos = f.Npc.CenterPosition;
                    Vector3 bPos = f.Opponent.CenterPosition;
                    // Reach grows with the larger x scale of the pair. Example: scales 1 and 2
                    // give 2.4 + 0.8 = 3.2 m, compared below as 10.24 squared.
                    float range = 2.4f + 0.4f * Mathf.Max(f.Npc.transform.lossyScale.x, f.Opponent.transform.lossyScale.x);
                    // The gap runs between the two center positions, vertical difference included,
                    // so a height gap can keep a pair out of reach.
                    Vector3 flat = bPos - aPos;
                    if (flat.sqrMagnitude > range * range)
                    {
                        continue;
                    }
                    // Wound up and slower between swings, so it reads as armed fighting rather than a melee.
                    f.NextBlow = Time.time + Random.Range(1.0f, 1.6f);
                    // The knockback direction is horizontal plus a quarter up, then normalized.
                    // Example: (1,0,0) becomes (1,0.25,0), which is about (0.97,0.24,0).
                    flat = DomainHelpers.Flat(bPos - aPos);
                    flat = flat.normalized + Vector3.up * 0.25f;
                    Vector3 dir = flat.normalized;
                    // Negative configured damage is clamped to zero; the hitting NPC's identity
                    // goes along as the source.
                    Combat.HitNpc(f.Opponent, Mathf.Max(0, Cfg.DuplicateBrawlDamage.Value), dir, 6f, f.Npc.netIdentity);
                    // Object damage is centred 70% of the way toward the victim, with a 1.3
                    // radius, and is twice the NPC damage.
                    Combat.SmashObjects(f.Npc.netIdentity, Vector3.Lerp(aPos, bPos, 0.7f), 1.3f, Mathf.Max(0, Cfg.DuplicateBrawlDamage.Value) * 2, 6f);
                    blows++;
                    if (spell != null)
                    {
                        // The hit effect is placed 60% of the way between the two fighters.
                        spell.SvBrawlHit(Vector3.Lerp(aPos, bPos, 0.6f));
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any exception ends the whole brawl instead of retrying on the next frame.
                Plugin.Log.LogError("Duplicate brawl failed: " + e);
                Finish();
            }
        }

        private void Finish()
        {
            foreach (Fighter f in fighters)
            {
                if (f.Npc == null)
                {
                    continue;
                }
                try
                {
                    // Put the detection range back the way the NPC had it.
                    if (f.Npc.targeting != null && Mathf.Abs(f.Npc.targeting._searchRange - BrawlRunner.OverrideSearch) < 0.001f)
                    {
                        f.Npc.targeting.SetDefaultRanges();
                    }
                }
                catch (System.Exception) { }
                // Copies are despawned only while the server is active; the original is left in
                // place.
                if (f.IsCopy && NetworkServer.active)
                {
                    // Leave the one that was there in the first place alone.
                    if (spell != null && f.Npc.gameObject.activeInHierarchy)
                    {
                        // Plays the vanish effect only for copies that are still active.
                        spell.SvVanish(f.Npc.CenterPosition);
                    }
                    try
                    {
                        NetworkServer.Destroy(f.Npc.gameObject);
                    }
                    catch (System.Exception) { }
                }
            }
            Plugin.Log.LogInfo(string.Format("Duplicate brawl over ({0} blow(s) landed).", blows));
            // Clearing the list before Destroy makes OnDestroy see zero fighters, so Finish
            // doesn't run a second time.
            fighters.Clear();
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Don't leave copies or changed detection ranges behind if something ends us early.
            if (fighters.Count > 0 && NetworkServer.active)
            {
                Finish();
            }
        }
    }

    /// <summary>
    /// Transmutation: turn an object (or an NPC) into copies of itself by spawning more of it.
    /// For an NPC, it brawls with its copies.
    /// </summary>
    internal static class Transmute
    {
        /// <summary>
        /// What's pointed at, as something that can be copied — or null for a wall, a floor, or a
        /// person. Liftable props count (they tend to be made of actual stuff, not painted on).
        /// </summary>
        public static NetworkIdentity CopyableObject(Collider col)
        {
            // Checks run in order: no network identity or a player Pawn gives null, and an NPC is
            // returned before any prop test. Example: a crate that has only a Rigidbody passes
            // every test and is returned.
            if (col == null)
            {
                return null;
            }
            NetworkIdentity id = col.GetComponentInParent<NetworkIdentity>();
            if (id == null)
            {
                return null;
            }
            if (id.GetComponent<Pawn>() != null)
            {
                return null; // a person — stays themselves
            }
            if (id.GetComponent<NpcBehaviour>() != null)
            {
                return id; // an NPC — it gets to pick a fight with its copies instead
            }
            NetworkPuppetProp puppet = id.GetComponent<NetworkPuppetProp>();
            // A puppet prop that is not in its Idle state is rejected.
            if (puppet != null && puppet.CurrentState.state != PropState.Idle)
            {
                return null;
            }
            // Anything with none of the three prop components counts as scenery.
            if (id.GetComponent<NetworkPhysicsPropDestroy>() == null && id.GetComponent<Rigidbody>() == null && puppet == null)
            {
                return null; // not a prop
            }
            NetworkPhysicsPropDestroy pd = id.GetComponent<NetworkPhysicsPropDestroy>();
            // A prop already marked destroyed is not copied.
            if (pd != null && pd.isDestroyed)
            {
                return null;
            }
            return id;
        }

        /// <summary>Which thing the game spawns to make an object like this one (for a scenery piece, a prop prefab and so on).</summary>
        public static NetworkIdentity PrefabOf(NetworkIdentity id)
        {
            // Tries the asset id through GameManager first, then a name match against the network
            // manager's spawn prefabs. It returns null when both fail, and it logs a warning if an
            // exception occurs.
            if (id == null)
            {
                return null;
            }
            try
            {
                NetworkIdentity byId;
                // The asset-id lookup is skipped for an id of zero and falls through to the name
                // search.
                if (id.assetId != 0u && GameManager.Instance != null && GameManager.Instance.TryGetNetworkPrefabFromAssetId(id.assetId, out byId) && byId != null)
                {
                    return byId;
                }
                // Strips "(Clone)" so that an instance name such as "Barrel(Clone)" matches the
                // prefab "Barrel".
                string name = id.gameObject.name.Replace("(Clone)", "").Trim();
                YapNetworkManager nm;
                if (Service.Get<YapNetworkManager>(out nm))
                {
                    foreach (GameObject prefab in nm.spawnPrefabs)
                    {
                        if (prefab == null)
                        {
                            continue;
                        }
                        // The match is ordinal and case-sensitive, and the first prefab with a
                        // NetworkIdentity wins.
                        if (string.Equals(prefab.name, name, System.StringComparison.Ordinal))
                        {
                            NetworkIdentity nid = prefab.GetComponent<NetworkIdentity>();
                            if (nid != null)
                            {
                                return nid;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Duplicate: couldn't find what " + id.name + " was made from: " + e.Message);
            }
            return null;
        }

        /// <summary>Copies of an NPC, spread in a ring around it. They fight it and each other for a while.</summary>
        public static System.Collections.Generic.List<NetworkIdentity> SpawnNpcCopies(NpcBehaviour npc, NetworkIdentity prefab, int count)
        {
            // Copies are spaced evenly on a ring of radius 1.8 + 0.6 × scale, starting at a random
            // angle. Example: scale 1 and count 3 with start 40 give angles 40, 160 and 280 at 2.4
            // m. A count of zero returns an empty list.
            System.Collections.Generic.List<NetworkIdentity> list = new System.Collections.Generic.List<NetworkIdentity>();
            Vector3 center = npc.transform.position;
            float radius = 1.8f + npc.transform.lossyScale.x * 0.6f;
            float start = Random.value * 360f;
            for (int i = 0; i < count; i++)
            {
                Vector3 offset = Quaternion.Euler(0f, start + i * 360f / count, 0f) * Vector3.forward * radius;
                Vector3 pos = Utilities.Utility.FindPointNavMesh(center + offset, 3f);
                // A snapped point within 0.5 m of the centre (0.25 squared) is retried 1.6 times
                // farther out, with a larger search radius.
                if ((pos - center).sqrMagnitude < 0.25f)
                {
                    // The ground snapped them onto the original (no NavMesh nearby) — push them out further,
                    // so they don't overlap it.
                    pos = Utilities.Utility.FindPointNavMesh(center + offset * 1.6f, 4f);
                }
                // Each copy faces the original; it falls back to the original's forward when the
                // flat direction is near zero.
                Quaternion rot = Quaternion.LookRotation(DomainHelpers.Flat(center - pos).sqrMagnitude > 0.0001f ? DomainHelpers.Flat(center - pos) : npc.transform.forward);
                GameObject obj = GameManager.SpawnNetworkPrefab(prefab, pos, rot, npc.transform.localScale, true);
                NetworkIdentity nid = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
                if (nid == null)
                {
                    // Failed spawns are dropped, so the list can hold fewer than count entries.
                    continue;
                }
                NpcBehaviour nb = obj.GetComponent<NpcBehaviour>();
                if (nb != null)
                {
                    // Spawned objects without an NpcBehaviour are still returned.
                    nb.npcKillScore = 0; // their deaths award no score
                }
                list.Add(nid);
            }
            return list;
        }

        /// <summary>Copies of an object, placed in free spots around it (stacked on top if there's no room).</summary>
        public static System.Collections.Generic.List<NetworkIdentity> SpawnObjectCopies(NetworkIdentity target, NetworkIdentity prefab, int count)
        {
            System.Collections.Generic.List<NetworkIdentity> list = new System.Collections.Generic.List<NetworkIdentity>();
            Bounds b = BoundsOf(target.gameObject);
            Vector3 size = b.size;
            // The spacing is the larger horizontal size plus 0.25. Example: a 1×1 footprint gives
            // a step of 1.25.
            float step = Mathf.Max(size.x, size.z) + 0.25f;
            Vector3 at = b.center;
            System.Collections.Generic.List<Vector3> used = new System.Collections.Generic.List<Vector3>();
            for (int i = 0; i < count; i++)
            {
                Vector3? pos = null;
                for (int tries = 0; tries < 12 && !pos.HasValue; tries++)
                {
                    // Integer division: tries 0 to 5 use one step and tries 6 to 11 use two.
                    // Example: step 1.25 at try 7 gives 2.5.
                    float d = step * (1 + tries / 6);
                    // The angle is tries × 60 plus a 25° shift per copy, so later copies probe a
                    // rotated ring.
                    Vector3 p = at + Quaternion.Euler(0f, tries * 60f + i * 25f, 0f) * Vector3.right * d + Vector3.up * 0.06f;
                    if (used.Exists(delegate(Vector3 u)
                    {
                        // Rejects a spot closer than about 0.89 steps (the square root of 0.8) to
                        // a spot already taken.
                        return (u - p).sqrMagnitude < step * step * 0.8f;
                    }))
                    {
                        continue;
                    }
                    // The box half-extents are 45% of the size, so it tests 90% of the object's
                    // volume against every layer, ignoring triggers.
                    if (Physics.CheckBox(p, size * 0.45f, target.transform.rotation, ~0, QueryTriggerInteraction.Ignore))
                    {
                        continue; // something's in the way — try the next one out
                    }
                    if (Combat.BlockedByWall(at, p, null, target.transform))
                    {
                        continue;
                    }
                    pos = p;
                }
                if (!pos.HasValue)
                {
                    // Stacked copies rise by height plus 0.1 per index, so the stacks of different
                    // copies don't share a height.
                    pos = at + Vector3.up * (size.y + 0.1f) * (i + 1); // nowhere else: stack it on top of its twin
                }
                used.Add(pos.Value);
                // Spots are worked out around the bounds centre and then shifted to the transform
                // position, which keeps the pivot offset.
                Vector3 dest = target.transform.position + (pos.Value - at);
                GameObject obj = GameManager.SpawnNetworkPrefab(prefab, dest, target.transform.rotation, target.transform.lossyScale, true);
                NetworkIdentity nid = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
                if (nid != null)
                {
                    list.Add(nid);
                }
            }
            return list;
        }

        /// <summary>How big an object is: its solid colliders, or its renderers if it has none.</summary>
        public static Bounds BoundsOf(GameObject go)
        {
            bool any = false;
            // If no enabled solid collider and no enabled renderer is found, the result stays a
            // 0.3 cube at the object's position.
            Bounds b = new Bounds(go.transform.position, Vector3.one * 0.3f);
            foreach (Collider col in go.GetComponentsInChildren<Collider>())
            {
                if (col == null || col.isTrigger || !col.enabled)
                {
                    continue;
                }
                if (!any)
                {
                    b = col.bounds;
                    any = true;
                }
                else
                {
                    b.Encapsulate(col.bounds);
                }
            }
            if (!any)
            {
                foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
                {
                    if (r == null || !r.enabled)
                    {
                        continue;
                    }
                    if (!any)
                    {
                        b = r.bounds;
                        any = true;
                    }
                    else
                    {
                        b.Encapsulate(r.bounds);
                    }
                }
            }
            return b;
        }
    }
}
