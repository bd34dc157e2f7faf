/*
 * Lets a caster fire another spell through a hidden, server-spawned duplicate of that spell's wand
 * prop. Locate resolves a spell to its prop prefab and slot. Cast reuses or spawns a duplicate
 * keyed by caster and prefab, initialises it with the caster and fires the matching spell. Each
 * borrow component then keeps its duplicate at the caster, stops channelled casts when their time
 * is up and tears down when the borrow expires. The static Pool and Copies collections are shared
 * by all borrows, and Hush and HushById make duplicates inert on the server and on clients.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Borrowing a copied spell (Ditto).
    //
    // We spawn a hidden, silent copy of the chosen spell prop and make the caster cast through
    // it. Casts that aren't instant are stopped after a configured channel time; the copy
    // follows the caster until the borrow runs out or a round starts or ends.
    internal class DittoBorrow : MonoBehaviour
    {
        /// <summary>
        /// Keyed "casterNetId/assetId", so there is at most one live borrow per caster and prefab
        /// and repeat casts of the same spell reuse one duplicate; OnDestroy removes an entry only
        /// while it still points at that borrow.
        /// </summary>
        private static readonly Dictionary<string, DittoBorrow> Pool = new Dictionary<string, DittoBorrow>();
        /// <summary>
        /// Every spawned duplicate, so IsBorrowed can tell a copied spell from a real one; entries
        /// can turn null when the object is destroyed, so they are pruned before lookups.
        /// </summary>
        private static readonly HashSet<GameObject> Copies = new HashSet<GameObject>();
        /// <summary>
        /// Pending channel stops: each pair is a cast spell and the Time.time at which Update stops
        /// it if it is still casting.
        /// </summary>
        private readonly List<KeyValuePair<Spell, float>> stops = new List<KeyValuePair<Spell, float>>();
        private GameObject copy;
        private Pawn pawn;
        private string key;
        /// <summary>
        /// Time.time at which the whole borrow expires; Cast only moves it later, and Update
        /// destroys the borrow once it is reached.
        /// </summary>
        private float until;

        public static bool IsBorrowed(Spell s)
        {
            // With no duplicates alive, no spell can be borrowed, so the parent lookup is skipped.
            if (s == null || Copies.Count == 0)
            {
                return false;
            }
            // Pruning keeps the set from growing with entries for duplicates that are already
            // gone.
            Copies.RemoveWhere(c => c == null);   // copies are destroyed from every side
            // A spell counts as borrowed when its owning prop is a duplicate, so a Voice host's
            // sub-spells match through their parent prop too.
            NetworkPuppetWandProp host = s.GetComponentInParent<NetworkPuppetWandProp>();
            return host != null && Copies.Contains(host.gameObject);
        }

        // Voice spells and Ditto's own spells (and the Eevee helpers) can't be copied.
        public static bool Copyable(Spell s)
        {
            if (s == null || s is VoiceSpell)
            {
                return false;
            }
            // Matching is on the runtime type name's prefix, so every type whose name starts with
            // one of these prefixes is excluded.
            string type = s.GetType().Name;
            return !type.StartsWith("Ditto", StringComparison.Ordinal)
                   && !type.StartsWith("EeveeHelp", StringComparison.Ordinal)
                   && !type.StartsWith("EeveeBoost", StringComparison.Ordinal);
        }

        // The prefab behind a spell and its slot: -1 the host's own, >= 0 that index on a Voice
        // host, -2 not one of the host's.
        public static bool Locate(Spell s, out GameObject prefab, out int index, out string label)
        {
            // The outs are set first so the early false returns leave prefab null and index -2;
            // label is always filled.
            prefab = null;
            index = -2;
            label = s != null ? Label(s) : "?";
            if (s == null)
            {
                return false;
            }
            NetworkPuppetWandProp host = s.GetComponentInParent<NetworkPuppetWandProp>();
            if (host == null || host.netIdentity == null)
            {
                return false;
            }
            uint asset = host.netIdentity.assetId;
            // Prefer the client's registered prefab for the host's assetId, and fall back to
            // scanning the NetworkManager's spawn prefabs for a matching identity.
            if (!NetworkClient.prefabs.TryGetValue(asset, out prefab) || prefab == null)
            {
                NetworkManager nm = NetworkManager.singleton;
                if (nm != null)
                {
                    foreach (GameObject go in nm.spawnPrefabs)
                    {
                        if (go != null && go.TryGetComponent(out NetworkIdentity id) && id.assetId == asset)
                        {
                            prefab = go;
                            break;
                        }
                    }
                }
            }
            if (prefab == null)
            {
                return false;
            }
            // On a Voice host, s must be one of its sub-spells: s at spells[2] gives index 2 and
            // true, while a spell outside the array gives -1 from IndexOf and false.
            VoiceSpell voice = host.Spell as VoiceSpell;
            if (voice != null && voice.spells != null)
            {
                index = Array.IndexOf(voice.spells, s);
                return index >= 0;
            }
            // Without a Voice host, s is accepted only when it is the host's own spell (index -1).
            index = host.Spell == s ? -1 : -2;
            return index == -1;
        }

        public static string Label(Spell s)
        {
            // Reading spellData is guarded; an exception or an empty name falls back to the
            // runtime type name.
            try
            {
                if (s.spellData != null && !string.IsNullOrEmpty(s.spellData.spellName))
                {
                    return s.spellData.spellName;
                }
            }
            catch (Exception) { }
            return s.GetType().Name;
        }

        // Server side: cast the chosen spell through a borrowed copy of the prefab, initialised
        // with `pawn` as its caster.
        public static bool Cast(Pawn pawn, GameObject prefab, int index, string label)
        {
            // Runs only on the server and refuses a dead or unspawned caster.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || prefab == null
                || pawn.netIdentity == null)
            {
                return false;
            }
            try
            {
                NetworkIdentity cid = prefab.GetComponent<NetworkIdentity>();
                // LastCopyFor rebuilds this same key. For example, caster netId 7 and assetId 1234
                // give "7/1234", and a prefab without a NetworkIdentity contributes 0.
                string key = pawn.netId + "/" + (uint)(cid != null ? (int)cid.assetId : 0);
                // A missing entry, or one whose borrow or duplicate has been destroyed, spawns a
                // fresh duplicate.
                if (!Pool.TryGetValue(key, out DittoBorrow borrow) || borrow == null || borrow.copy == null)
                {
                    borrow = Spawn(pawn, prefab, key);
                    if (borrow == null)
                    {
                        return false;
                    }
                }
                NetworkPuppetWandProp copyHost = borrow.copy.GetComponent<NetworkPuppetWandProp>();
                Spell twin = copyHost != null ? copyHost.Spell : null;
                if (twin == null)
                {
                    return false;
                }
                // index >= 0 tolerates a voice host too small to have that slot
                Spell borrowed = index >= 0
                    ? (twin is VoiceSpell vs && vs.spells != null && index < vs.spells.Length ? vs.spells[index] : null)
                    : (index == -1 ? twin : null);
                // The index follows Locate: >= 0 picks that slot in the duplicate's Voice spells
                // and -1 picks the duplicate's own spell; anything else yields null and fails
                // here.
                if (borrowed == null)
                {
                    return false;
                }
                // Drop any pending stop for this spell so an earlier channel timer can't cut the
                // new cast short.
                borrow.stops.RemoveAll(p => p.Key == borrowed);
                // A still-running earlier cast is stopped before recasting.
                if (borrowed.IsCasting)
                {
                    borrowed.StopSpell();
                }
                // Refill to at least one cast's worth: MaxCharges 0 with chargePerCast 2 sets 2,
                // so the duplicate's own charge count doesn't block the cast.
                if (!borrowed.HasInfiniteCharges)
                {
                    borrowed.SetCurrentCharges(Mathf.Max(borrowed.MaxCharges,
                        borrowed.spellData != null ? borrowed.spellData.chargePerCast : 1));
                }
                borrowed.NetworklastCastTime = 0;   // same-frame repeats: don't let the cooldown eat one
                // CanCast can still refuse for other reasons; the borrow then stays as it is and
                // its expiry is not extended.
                if (!borrowed.CanCast())
                {
                    JujutsuWand.Plugin.Log.LogInfo("Borrowed " + label + ": it can't be cast right now.");
                    return false;
                }
                borrowed.CastSpell();
                // Instant spells stop at once. Channelled ones get a stop time, with the setting
                // clamped to 0.2–20 s: 50 becomes 20 and 0 becomes 0.2.
                if (borrowed.IsInstantCast)
                {
                    borrowed.StopSpell();
                }
                else
                {
                    borrow.stops.Add(new KeyValuePair<Spell, float>(borrowed,
                        Time.time + Mathf.Clamp(Cfg.DittoChannelSeconds.Value, 0.2f, 20f)));
                }
                // The window is clamped to 3–300 s and only ever pushes the expiry later. A borrow
                // ending in 40 s stays at 40 when a new cast would end it in 10.
                borrow.until = Mathf.Max(borrow.until,
                    Time.time + Mathf.Clamp(Cfg.DittoBorrowSeconds.Value, 3f, 300f));
                JujutsuWand.Plugin.Log.LogInfo("Borrowed spell: " + label + " for " + pawn.PlayerName + ".");
                return true;
            }
            catch (Exception e)
            {
                JujutsuWand.Plugin.Log.LogError("Borrowed spell failed: " + e);
                return false;
            }
        }

        private static DittoBorrow Spawn(Pawn pawn, GameObject prefab, string key)
        {
            // Spawns at the caster's head height; Update later keeps it there and 0.3 forward.
            Vector3 at = pawn.transform.position + Vector3.up * 1.3f;
            GameObject copy = UnityEngine.Object.Instantiate(prefab, at, pawn.transform.rotation);
            // Instantiate keeps the prefab's active state, so an inactive prefab's duplicate is
            // switched on before spawning.
            if (!copy.activeSelf)
            {
                copy.SetActive(true);
            }
            // It is shrunk and hushed before NetworkServer.Spawn so the server's object is inert
            // from the start; clients hush their own copy through HushById.
            copy.transform.localScale = Vector3.one * 0.001f;
            Hush(copy);
            NetworkServer.Spawn(copy);
            // Registering in Copies is what makes IsBorrowed treat this duplicate's spells as
            // borrowed.
            Copies.Add(copy);

            NetworkPuppetWandProp prop = copy.GetComponent<NetworkPuppetWandProp>();
            if (prop == null || prop.Spell == null)
            {
                NetworkServer.Destroy(copy);
                return null;
            }
            // Initialising with the caster's identity makes the duplicate's casts the caster's;
            // OnDestroy undoes it with null.
            prop.Spell.Initialize(pawn.netIdentity);

            // The borrow lives on its own GameObject, so destroying it ends the borrow and
            // OnDestroy then removes the duplicate.
            DittoBorrow borrow = new GameObject("MOD_DittoBorrow").AddComponent<DittoBorrow>();
            borrow.copy = copy;
            borrow.pawn = pawn;
            borrow.key = key;
            Pool[key] = borrow;
            // A round starting or ending tears the borrow down; OnDestroy unsubscribes both
            // handlers.
            RoundEvents.Started += borrow.Stop;
            RoundEvents.Ended += borrow.Stop;
            return borrow;
        }

        // Copies are props, not pawns: no colliders, no renderers, no light, no physics.
        public static void Hush(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            // includeInactive is true so disabled children are silenced as well.
            foreach (Collider c in go.GetComponentsInChildren<Collider>(true))
            {
                c.enabled = false;
            }
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
            {
                r.enabled = false;
            }
            foreach (Light l in go.GetComponentsInChildren<Light>(true))
            {
                l.enabled = false;
            }
            foreach (Rigidbody rb in go.GetComponentsInChildren<Rigidbody>(true))
            {
                // Kinematic with collision detection off, so physics doesn't push the duplicate
                // while Update positions it.
                rb.isKinematic = true;
                rb.detectCollisions = false;
            }
        }

        // Client side: the same, once the copy's NetworkIdentity has been spawned here.
        public static void HushById(uint id)
        {
            // Does nothing if that id hasn't been spawned on this client yet.
            if (NetworkClient.spawned.TryGetValue(id, out NetworkIdentity identity) && identity != null)
            {
                Hush(identity.gameObject);
            }
        }

        // The live copy behind this borrow (0 if none).
        public uint CopyId => copy != null && copy.TryGetComponent(out NetworkIdentity identity) ? identity.netId : 0;

        // A caster's current borrow of a prefab (0 if none).
        public static uint LastCopyFor(Pawn pawn, GameObject prefab)
        {
            // Rebuilds Cast's key; a null pawn or prefab becomes 0 in its part of the key.
            NetworkIdentity cid = prefab != null ? prefab.GetComponent<NetworkIdentity>() : null;
            string key = (uint)(pawn != null ? (int)pawn.netId : 0) + "/" + (uint)(cid != null ? (int)cid.assetId : 0);
            return Pool.TryGetValue(key, out DittoBorrow borrow) && borrow != null ? borrow.CopyId : 0u;
        }

        private void Stop()
        {
            // Unity's overloaded null check skips a component that has already been destroyed.
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            // The borrow ends when the server stops, the duplicate or caster is gone, or the
            // expiry has passed.
            if (!NetworkServer.active || copy == null || pawn == null || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            // follow the caster so targeting/projectile spells aim from the right place
            copy.transform.position = pawn.transform.position + Vector3.up * 1.3f
                                      + pawn.transform.forward * 0.3f;
            copy.transform.rotation = pawn.transform.rotation;

            // The loop walks backwards so RemoveAt doesn't shift entries it hasn't visited yet.
            for (int i = stops.Count - 1; i >= 0; i--)
            {
                if (Time.time < stops[i].Value)
                {
                    continue;
                }
                try
                {
                    // Only a spell that is still casting is stopped; errors are swallowed and the
                    // entry is dropped either way.
                    if (stops[i].Key != null && stops[i].Key.IsCasting)
                    {
                        stops[i].Key.StopSpell();
                    }
                }
                catch (Exception) { }
                stops.RemoveAt(i);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // Remove the Pool entry only while it still points at this borrow, so a newer borrow
            // under the same key stays registered.
            if (key != null && Pool.TryGetValue(key, out DittoBorrow b) && b == this)
            {
                Pool.Remove(key);
            }
            if (copy != null)
            {
                Copies.Remove(copy);
                try
                {
                    // the copy's spell was initialised with the caster -- undo that too
                    NetworkPuppetWandProp cp = copy.GetComponent<NetworkPuppetWandProp>();
                    // Clears the caster from the duplicate's spell before the duplicate is
                    // destroyed.
                    if (cp != null && cp.Spell != null && NetworkServer.active)
                    {
                        cp.Spell.Initialize(null);
                    }
                }
                catch (Exception) { }
                // On the server a networked destroy removes the duplicate from clients as well;
                // otherwise it is destroyed locally.
                if (NetworkServer.active)
                {
                    NetworkServer.Destroy(copy);
                }
                else
                {
                    Destroy(copy);
                }
            }
        }
    }
}
