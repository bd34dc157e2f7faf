/*
 * On the server, a cast looks along the caster's aim for the nearest networked prop or valuable
 * that may be copied. It spawns a fresh instance of that object's registered network prefab next
 * to it, or on top of it when no side has room, and gives the copy the original's value. Find
 * filters the hits, Copyable decides eligibility and resolves the prefab, and Beside picks the
 * spot. Any failure refunds the cast through BellatrixShared.Refund. An effect RPC then runs on
 * every client, and the override at the bottom unpacks it.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // GEMINIO: copies the prop or valuable under the crosshair and sets the copy down beside it.
    public class BellatrixGeminioSpell : Spell
    {
        /// <summary>
        /// The same code tags the outgoing RPC and is matched in the RPC override, so both ends
        /// agree on it.
        /// </summary>
        private const int GeminioFx = Fx.BellatrixGeminioCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // spellData is filled from the store before base.Awake runs, so the base class already
            // sees it.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server finds and spawns the copy; clients stop after the base call.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 aim);
                // Config is clamped to 2–40 metres, so a setting of 100 searches 40 metres.
                float range = Mathf.Clamp(Cfg.BellatrixGeminioRange.Value, 2f, 40f);
                // Find returns the scene instance, and its out parameter returns the prefab that
                // will actually be spawned.
                NetworkIdentity original = Find(eye, aim, range, out NetworkIdentity prefab);
                if (original == null)
                {
                    BellatrixShared.Refund(this, "Geminio", "nothing copyable under the crosshair");
                    return;
                }

                Bounds bounds = Transmute.BoundsOf(original.gameObject);
                // above reports whether Beside fell back to stacking, which decides the floor snap
                // below.
                Vector3 spot = Beside(bounds, eye, original.transform, out bool above);
                GameObject copy = GameManager.SpawnNetworkPrefab(prefab, spot, original.transform.rotation, true);
                if (copy == null)
                {
                    BellatrixShared.Refund(this, "Geminio", "the copy couldn't be made");
                    return;
                }

                if (!above)
                {
                    // Set the copy on the same floor line as the original.
                    Bounds copyBounds = Transmute.BoundsOf(copy);
                    // The copy's bottom is moved to the original's bottom plus 0.05, e.g. original
                    // min.y 1.0 and copy min.y 1.3 gives a shift of −0.25, leaving the copy's
                    // bottom at 1.05.
                    copy.transform.position += Vector3.up * (bounds.min.y - copyBounds.min.y + 0.05f);
                }

                var worth = original.GetComponent<ValuableObject>();
                var copyWorth = copy.GetComponent<ValuableObject>();
                // Value is copied only when both objects carry a ValuableObject.
                if (worth != null && copyWorth != null) copyWorth.SetValue(worth.Value);

                // The quaternion has no rotation meaning here: its xyz carry the original's bounds
                // centre and w is 0, and the RPC override reads xyz back.
                RpcPlayEffect((SpellEffectType)GeminioFx, Transmute.BoundsOf(copy).center,
                    new Quaternion(bounds.center.x, bounds.center.y, bounds.center.z, 0f));
                Plugin.Log.LogInfo("Geminio copied " + original.name + (worth != null ? $" (worth {worth.Value})." : "."));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Geminio failed: " + e); }
        }

        // A thin ray first, then a fatter sweep; nearest hit wins, solid geometry stops the search.
        private NetworkIdentity Find(Vector3 origin, Vector3 dir, float range, out NetworkIdentity prefab)
        {
            prefab = null;
            GameManager gm = GameManager.Instance;
            if (gm == null) return null;

            // Radius 0 is a thin raycast. The 0.35 sphere sweep runs only if the raycast pass
            // returned nothing copyable.
            foreach (float radius in new[] { 0f, 0.35f })
            {
                RaycastHit[] hits = radius <= 0f
                    ? Physics.RaycastAll(origin, dir, range, -1, QueryTriggerInteraction.Collide)
                    : Physics.SphereCastAll(origin, radius, dir, range, -1, QueryTriggerInteraction.Collide);
                // RaycastAll and SphereCastAll results are not ordered, so they are sorted by
                // distance to test the nearest hit first.
                System.Array.Sort(hits, (x, y) => x.distance.CompareTo(y.distance));

                foreach (RaycastHit hit in hits)
                {
                    // The caster, triggers, pawns and NPCs are skipped with continue, so they do
                    // not block the search.
                    if (hit.collider == null || hit.collider.transform.IsChildOf(casterPawn.transform) || hit.collider.isTrigger
                        || hit.collider.GetComponentInParent<Pawn>() != null
                        || hit.collider.GetComponentInParent<NpcBehaviour>() != null)
                        continue;
                    NetworkIdentity ni = hit.collider.GetComponentInParent<NetworkIdentity>();
                    if (ni != null && Copyable(ni, gm, out prefab)) return ni;
                    // The first collider that Combat.IsPassable rejects ends this pass, and
                    // anything behind it is never considered.
                    if (!Combat.IsPassable(hit.collider, casterPawn.transform)) break;
                }
            }
            return null;
        }

        private static bool Copyable(NetworkIdentity ni, GameManager gm, out NetworkIdentity prefab)
        {
            prefab = null;
            // An assetId of 0 has no prefab to look up. Pawns and NPCs are never copied.
            if (ni.assetId == 0u || ni.GetComponent<Pawn>() != null || ni.GetComponent<NpcBehaviour>() != null) return false;

            // Nothing with game logic of its own: gold, spell spawns, hitboxes, projectiles, mimics,
            // launchers, chests, persistent objects, doors, circles and treasure-room puzzles.
            GameObject go = ni.gameObject;
            // The true flag also searches inactive children. The puzzle types are checked on
            // parents as well, so pieces inside a puzzle are excluded too.
            if (go.GetComponentInChildren<InteractablePropGold>(true) != null
                || go.GetComponentInChildren<ISpellSpawnable>(true) != null
                || go.GetComponentInChildren<HitboxBase>(true) != null
                || go.GetComponentInChildren<BaseProjectile>(true) != null
                || go.GetComponentInChildren<MimicProp>(true) != null
                || go.GetComponentInChildren<LaunchProp>(true) != null
                || go.GetComponentInChildren<XilanhuaChest>(true) != null
                || go.GetComponentInChildren<PersistNetworkObject>(true) != null
                || go.GetComponentInChildren<LockableDoor>(true) != null
                || go.GetComponentInChildren<TeleportExtractionCircle>(true) != null
                || go.GetComponentInChildren<TeleportDeadEndCircle>(true) != null
                || go.GetComponentInChildren<TreasureRoomPuzzleBalance>(true) != null
                || go.GetComponentInChildren<TreasureRoomPuzzleOrbs>(true) != null
                || go.GetComponentInChildren<TreasureRoomPuzzlePitch>(true) != null
                || go.GetComponentInParent<TreasureRoomPuzzleBalance>() != null
                || go.GetComponentInParent<TreasureRoomPuzzleOrbs>() != null
                || go.GetComponentInParent<TreasureRoomPuzzlePitch>() != null)
                return false;

            var puppet = ni.GetComponent<NetworkPuppetProp>();
            if (puppet != null)
            {
                // A puppet prop is refused if it is a shop item, is in any non-default PropState,
                // or is a pocket potion.
                if (puppet.IsShopItem || puppet.CurrentState.state != default(PropState) || PocketPotion.Is(puppet))
                    return false;
            }

            var breakable = ni.GetComponent<NetworkPhysicsPropDestroy>();
            // A breakable that has already been destroyed cannot be copied.
            if (breakable != null && breakable.isDestroyed) return false;

            bool loosePhysics = false;
            if (breakable != null)
            {
                Rigidbody rb = ni.GetComponentInChildren<Rigidbody>();
                // A breakable counts as loose only when its first child Rigidbody exists and is
                // not kinematic.
                loosePhysics = rb != null && !rb.isKinematic;
            }

            // An object passes only if it is a puppet prop, a valuable, or a loose breakable.
            if (puppet == null && ni.GetComponent<ValuableObject>() == null && !loosePhysics) return false;

            // It is copyable only if its asset id also resolves to a non-null network prefab.
            return gm.TryGetNetworkPrefabFromAssetId(ni.assetId, out prefab) && prefab != null;
        }

        // Tries the sides, the caster's side and the diagonals; falls back to stacking on top.
        private Vector3 Beside(Bounds b, Vector3 eye, Transform original, out bool above)
        {
            above = false;
            // toEye is the flat direction from the object to the caster. When the eye is straight
            // above, it has no length and Vector3.forward is used instead.
            Vector3 toEye = DomainHelpers.Flat(eye - b.center).normalized;
            if (toEye.sqrMagnitude < 1e-4f) toEye = Vector3.forward;
            // side is horizontal and perpendicular to toEye.
            Vector3 side = Vector3.Cross(Vector3.up, toEye).normalized;
            // Each candidate spot is offset by the wider horizontal size plus 0.35; e.g. extents
            // 0.4 and 0.25 give 0.8 + 0.35 = 1.15.
            float gap = Mathf.Max(b.extents.x, b.extents.z) * 2f + 0.35f;

            // The candidates are tried in this order: left, right, toward the caster, then the two
            // diagonals on the caster's side. The first free one wins.
            foreach (Vector3 d in new[] { side, -side, toEye, (side + toEye).normalized, (toEye - side).normalized })
            {
                // A 0.15-radius probe from the centre, ignoring the original, must find at least
                // gap of free space; it checks 0.3 beyond that.
                if (Combat.FreeDistance(b.center, d, gap + 0.3f, 0.15f, original) >= gap)
                    return b.center + d * gap + Vector3.up * 0.05f;
            }

            above = true;
            // In the fallback, the copy goes a full object height plus 0.2 above the centre, e.g.
            // extents.y 0.5 puts it 1.2 up.
            return b.center + Vector3.up * (b.extents.y * 2f + 0.2f);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == GeminioFx)
            {
                // The bounds centre packed into xyz is rebuilt here and passed to the effect
                // together with the copy's position.
                Fx.BellatrixGeminio(new Vector3(rotation.x, rotation.y, rotation.z), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
