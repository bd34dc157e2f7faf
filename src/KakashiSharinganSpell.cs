/*
 * Copies a recently cast spell on the server. It looks up the latest cast recorded near the caster
 * within a clamped radius and memory window. KakashiPhantomRunner then rebuilds that wand from its
 * network asset id, picks the recorded spell by index and type name, hides it through
 * KakashiPhantom, spawns it, and casts it 0.3 s later under the caster's identity. Any failure
 * refunds the charge through Fizzle, which also plays the eye effect. Clients get the copy's netId
 * in an effect and hide it, waiting up to 5 s if the spawn comes later, while a spawn hook binds
 * such copies as they appear. Harmony patches block pickup and interaction for every prepared
 * copy.
 */
using System;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// Sharingan Copy: finds the wand that most recently cast a spell near
    /// you and puts a copy of that wand next to yours to throw the same
    /// spell. The copy is a network-spawned wand prop that follows your wand,
    /// hidden and out of reach. If there's nothing to copy, the charge comes
    /// back.
    public class KakashiSharinganSpell : Spell
    {
        private const SpellEffectType EyeEffect = (SpellEffectType)Fx.KakashiSharinganCode;
        private const SpellEffectType CopyEffect = (SpellEffectType)Fx.KakashiPhantomCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server looks up casts and spawns copies.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                var rec = KakashiCastLog.Find(casterPawn,
                    Mathf.Clamp(Cfg.KakashiSharinganRadius.Value, 1f, 500f),
                    Mathf.Clamp(Cfg.KakashiSharinganMemory.Value, 1f, 3600f));
                if (rec == null)
                {
                    Fizzle("nobody cast a spell near you recently");
                    return;
                }

                string why;
                // Begin reports its reason through why, and Fizzle refunds and logs with it.
                if (!KakashiPhantomRunner.Begin(this, rec, out why)) Fizzle(why);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Sharingan Copy failed: " + e);
                // Even an exception refunds the charge.
                Fizzle("something went wrong");
            }
        }

        /// <summary>
        /// Falls back to the wand's own position when there is no caster pawn.
        /// </summary>
        private Vector3 EyePos() =>
            casterPawn != null ? KakashiEye.Position(casterPawn) : transform.position;

        //charge back, and say why through the eye
        public void Fizzle(string why)
        {
            SetCurrentCharges(Mathf.Min(MaxCharges,
                currentCharges + Mathf.Max(1, spellData.chargePerCast)));
            Plugin.Log.LogInfo("Sharingan Copy fizzled: " + why + ". Charge returned.");
            // y = 0 tells clients the eye shows that nothing was copied.
            RpcPlayEffect(EyeEffect, EyePos(), new Quaternion(0, 0, 0, 0));
        }

        public void SvCopied(uint phantomId)
        {
            // Sends the copy's netId so every client can hide it, then the eye effect with y = 1.
            RpcPlayEffect(CopyEffect, transform.position, new Quaternion(phantomId, 0, 0, 0));
            RpcPlayEffect(EyeEffect, EyePos(),
                new Quaternion(phantomId, 1, 0, 0)); //y==1 = copied
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch (effectType)
            {
                case CopyEffect:
                    // x holds the netId the server sent in SvCopied.
                    KakashiPhantom.HideOnClient((uint)Mathf.RoundToInt(rotation.x), this);
                    return;
                case EyeEffect:
                    // The eye is drawn on the caster's pawn when its identity resolves, otherwise
                    // with no pawn.
                    Fx.KakashiEye(NetworkcasterIdentity != null
                        ? NetworkcasterIdentity.GetComponent<Pawn>() : null, position, rotation.y > 0.5f);
                    return;
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    return;
            }
        }
    }

    /// Spawns the copy and casts it a moment later, then removes the copy
    /// once its lifetime is over.
    internal class KakashiPhantomRunner : MonoBehaviour
    {
        /// <summary>
        /// Every live runner, so ClearAll can find them; each one leaves the list in its OnDestroy.
        /// </summary>
        private static readonly System.Collections.Generic.List<KakashiPhantomRunner> All =
            new System.Collections.Generic.List<KakashiPhantomRunner>();
        private const float CastDelay = 0.3f;

        private KakashiSharinganSpell owner;
        private GameObject phantom;
        private Spell copied;
        private string spellName;
        private float castAt;
        private float until;
        /// <summary>
        /// Set once the copy has been cast, so DoCast runs only once per runner.
        /// </summary>
        private bool cast;

        public static bool Begin(KakashiSharinganSpell owner, KakashiCastLog.Record rec, out string why)
        {
            why = null;
            var gm = GameManager.Instance;
            // Fails before anything is instantiated when there is no game manager or the asset id
            // maps to no network prefab.
            if (gm == null || !gm.TryGetNetworkPrefabFromAssetId(rec.AssetId, out var ident) || ident == null)
            {
                why = "the wand that cast it isn't known";
                return false;
            }

            var pos = owner.transform.position;
            var rot = owner.transform.rotation;
            var go = UnityEngine.Object.Instantiate(ident.gameObject, pos, rot);
            go.name = "MOD_SharinganCopy_" + ident.name;

            var prop = go.GetComponent<NetworkPuppetWandProp>();
            var vs = prop != null ? prop.Spell as VoiceSpell : null;
            // rec.Index picks the spell out of the voice wand's spell list; an out-of-range index
            // or a wand that isn't a VoiceSpell yields no spell.
            var copied = vs != null && vs.spells != null
                && rec.Index >= 0 && rec.Index < vs.spells.Length
                ? vs.spells[rec.Index] : null;
            // The type name must also match, so an index that now points at a different spell is
            // rejected and the unspawned instance is destroyed.
            if (copied == null || copied.GetType().FullName != rec.TypeName)
            {
                UnityEngine.Object.Destroy(go);
                why = "that spell couldn't be copied";
                return false;
            }

            //the copy is never kept as a prop of its own
            if (prop != null) prop.persistable = false;

            //hidden, out of reach, and following the caster's wand
            KakashiPhantom.Prepare(go, owner,
                owner.NetworkcasterIdentity != null ? owner.NetworkcasterIdentity.GetComponent<Pawn>() : null);
            // Binds the copied spell to the caster's identity before spawning; DoCast later
            // refuses to cast if this identity is missing.
            copied.Initialize(owner.NetworkcasterIdentity);
            NetworkServer.Spawn(go);
            try
            {
                //a copy draws and throws straight off a full wand
                if (!copied.HasInfiniteCharges)
                    copied.SetCurrentCharges(Mathf.Max(1, copied.MaxCharges));
                // Marks the wand as held; OnDestroy undoes this along with the caster binding.
                copied.SetWandHeld(true);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Sharingan Copy: setting up the copy: " + e.Message); }

            // The runner lives on its own GameObject, so destroying that object triggers
            // OnDestroy, which removes the copy.
            var run = new GameObject("MOD_SharinganCopy").AddComponent<KakashiPhantomRunner>();
            run.owner = owner;
            run.phantom = go;
            run.copied = copied;
            run.spellName = rec.Name;
            // Both times are absolute: castAt is 0.3 s from now and the lifetime is clamped to
            // 10-1800 s, so the cast always comes before the end.
            run.castAt = Time.time + CastDelay;
            run.until = Time.time + Mathf.Clamp(Cfg.KakashiSharinganCopyLifetime.Value, 10f, 1800f);
            All.Add(run);

            // The copy's netId is read only after NetworkServer.Spawn has assigned it.
            owner.SvCopied(go.GetComponent<NetworkIdentity>().netId);
            Plugin.Log.LogInfo("Sharingan Copy: copying " + rec.Name + ".");
            return true;
        }

        /// Removes every running copy (server only).
        public static void ClearAll()
        {
            // Clients have no runners to clear.
            if (!NetworkServer.active) return;
            // Iterates a snapshot, since each runner's OnDestroy also removes itself from All.
            foreach (var r in All.ToArray())
                if (r != null) UnityEngine.Object.Destroy(r.gameObject);
            All.Clear();
        }

        private void Update()
        {
            // A runner ends itself on a client, or once its copy object is gone.
            if (!NetworkServer.active || phantom == null) { Destroy(gameObject); return; }
            if (!cast && Time.time >= castAt)
            {
                cast = true;
                DoCast();
            }
            // Checked after the cast step; once until passes, the copy is torn down through
            // OnDestroy.
            if (Time.time >= until) Destroy(gameObject);
        }

        /// Same wand -> same spell, cast once.
        private void DoCast()
        {
            try
            {
                // The copy's own caster identity, set by Initialize in Begin, is checked too.
                if (copied == null || owner == null || owner.NetworkcasterIdentity == null
                    || copied.NetworkcasterIdentity == null)
                {
                    //the caster left before the copy cast
                    if (owner != null) owner.Fizzle("you're gone");
                    // Setting until to now lets the next Update destroy the runner and with it the
                    // copy.
                    until = Time.time;
                    return;
                }
                var before = copied.lastCastTime;
                copied.CastSpell();
                // A cast counts as fired when the spell is casting or its lastCastTime moved; a
                // spell that refuses leaves both unchanged.
                if (copied.IsCasting || Math.Abs(copied.lastCastTime - before) > 1e-6)
                {
                    // An instant spell still marked as casting is stopped straight away.
                    if (copied.IsInstantCast && copied.IsCasting) copied.StopSpell();
                    Plugin.Log.LogInfo("Sharingan Copy: cast " + spellName + ".");
                    return;
                }

                //didn't fire (recharging, its own requirement, ...): give one
                //charge back, and end
                owner.Fizzle(spellName + " can't be cast right now");
                // Keeps the copy half a second longer before removal.
                until = Time.time + 0.5f;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Sharingan Copy: casting " + spellName + " failed: " + e);
                until = Time.time + 0.5f;
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // All.Remove comes first, so the list stays right even on a client or when the copy is
            // already gone.
            if (!NetworkServer.active || phantom == null) return;
            try
            {
                if (copied != null)
                {
                    if (copied.IsCasting) copied.StopSpell();
                    // Unbinds the caster and marks the wand unheld before the network object is
                    // destroyed; errors here are swallowed so the destroy still runs.
                    copied.Initialize(null);
                    copied.SetWandHeld(false);
                }
            }
            catch (Exception) { }
            NetworkServer.Destroy(phantom);
        }
    }

    /// Keeps a copied wand hidden and out of reach: not grabbable, no
    /// pickup, no interaction, and following the caster's wand.
    [DefaultExecutionOrder(9000)]
    internal class KakashiPhantom : MonoBehaviour
    {
        /// <summary>
        /// A single watcher, created only while clients are waiting on spawns.
        /// </summary>
        private static KakashiPhantomWatcher watcher;
        private Spell owner;
        private Pawn caster;
        private NetworkPuppetProp prop;
        /// <summary>
        /// Time of the next Apply pass, every half second.
        /// </summary>
        private float nextApply;

        /// <summary>
        /// Membership in Props marks a prop as a copy; the Count check skips the lookup when there
        /// are none.
        /// </summary>
        public static bool Is(NetworkPuppetProp p) => p != null && Props.Count > 0 && Props.Contains(p);

        public static void Prepare(GameObject go, Spell owner, Pawn caster)
        {
            if (go == null) return;
            // Reuses an existing component so repeated calls don't stack; owner and caster are
            // only overwritten with non-null values, so a later call without an owner keeps the
            // earlier one.
            var comp = go.GetComponent<KakashiPhantom>() ?? go.AddComponent<KakashiPhantom>();
            if (owner != null) comp.owner = owner;
            if (caster != null) comp.caster = caster;
            comp.prop = go.GetComponent<NetworkPuppetProp>();
            if (comp.prop != null)
            {
                Props.Add(comp.prop);
                // Adding to Props is what the pickup and interaction patches check.
                comp.prop.IsGrabable = false;
            }
            // Hides once with particles cleared, then snaps to the followed wand right away
            // instead of waiting for LateUpdate.
            comp.Apply(first: true);
            comp.Follow();
        }

        //--- spawns arriving on clients ---

        private class Pending
        {
            public uint Id;
            public Spell Owner;
            /// <summary>
            /// Time after which the entry is dropped unbound.
            /// </summary>
            public float Until;
        }

        private static readonly System.Collections.Generic.List<Pending> Waiting =
            new System.Collections.Generic.List<Pending>();

        //every spawn going through here: bind a copied voice wand
        public static void CheckSpawned(NetworkIdentity identity)
        {
            if (identity == null) return;
            var prop = identity.GetComponent<NetworkPuppetWandProp>();
            // Non-wand spawns and copies already prepared are skipped.
            if (prop == null || prop.GetComponent<KakashiPhantom>() != null) return;
            if (prop.CurrentState.state != PropState.Idle) return;
            var vs = prop.Spell as VoiceSpell;
            // A voice wand with no caster of its own, whose inner spell has one, is bound to that
            // spell's caster, with no owner.
            if (vs == null || vs.NetworkcasterIdentity != null || vs.spells == null) return;
            foreach (var s in vs.spells)
            {
                if (s == null || s.NetworkcasterIdentity == null) continue;
                Prepare(identity.gameObject, null,
                    s.NetworkcasterIdentity.GetComponent<Pawn>());
                return;
            }
        }

        public static void HideOnClient(uint netId, Spell owner)
        {
            // A netId of 0 names no object, so there is nothing to hide.
            if (netId == 0) return;
            var caster = owner != null && owner.NetworkcasterIdentity != null
                ? owner.NetworkcasterIdentity.GetComponent<Pawn>() : null;
            if (NetworkClient.spawned.TryGetValue(netId, out var ident) && ident != null)
            {
                Prepare(ident.gameObject, owner, caster);
                return;
            }
            //the spawn message and the effect aren't ordered — wait it out
            Waiting.Add(new Pending { Id = netId, Owner = owner, Until = Time.time + 5f });
            // Unity's null check is also true for a destroyed watcher, so a new one is made
            // whenever the previous one has gone.
            if (watcher == null)
            {
                watcher = new GameObject("MOD_KakashiPhantomWatcher").AddComponent<KakashiPhantomWatcher>();
                UnityEngine.Object.DontDestroyOnLoad(watcher.gameObject);
            }
        }

        internal static void CheckWaiting()
        {
            // Walks backwards so RemoveAt doesn't skip the next entry.
            for (int i = Waiting.Count - 1; i >= 0; i--)
            {
                var w = Waiting[i];
                if (NetworkClient.spawned.TryGetValue(w.Id, out var ident) && ident != null)
                {
                    var caster = w.Owner != null && w.Owner.NetworkcasterIdentity != null
                        ? w.Owner.NetworkcasterIdentity.GetComponent<Pawn>() : null;
                    Prepare(ident.gameObject, w.Owner, caster);
                    Waiting.RemoveAt(i);
                }
                else if (Time.time > w.Until)
                {
                    Waiting.RemoveAt(i);
                }
            }
        }

        internal static bool AnyWaiting => Waiting.Count > 0;

        //--- hide / disarm ---

        // Every prepared copy, for the pickup and interaction patches.
        private static readonly System.Collections.Generic.HashSet<NetworkPuppetProp> Props =
            new System.Collections.Generic.HashSet<NetworkPuppetProp>();

        private void Apply(bool first)
        {
            try
            {
                //no model, no collision, no physics
                foreach (var r in GetComponentsInChildren<Renderer>(true))
                    if ((r is MeshRenderer || r is SkinnedMeshRenderer) && r.enabled) r.enabled = false;
                foreach (var c in GetComponentsInChildren<Collider>(true))
                    if (c.enabled) c.enabled = false;
                // Kinematic with collision detection off, so physics neither moves it nor hits it.
                foreach (var rb in GetComponentsInChildren<Rigidbody>(true))
                {
                    rb.isKinematic = true;
                    rb.detectCollisions = false;
                }
                //and no lights, sounds or particles
                foreach (var l in GetComponentsInChildren<Light>(true))
                    if (l.enabled) l.enabled = false;
                foreach (var vs in GetComponentsInChildren<VelocitySfxFmodEvent>(true))
                    if (vs.enabled) vs.enabled = false;
                foreach (var se in GetComponentsInChildren<FMODUnity.StudioEventEmitter>(true))
                    if (se.enabled) { se.Stop(); se.enabled = false; }
                // Particles are stopped and cleared only on the first pass.
                if (first)
                    foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
                        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
            catch (Exception) { }
        }

        //the owner's wand while it's held, else whatever the caster holds
        private void Follow()
        {
            Transform t = null;
            var ownWand = owner != null ? owner.GetComponent<NetworkPuppetWandProp>() : null;
            // Priority: the owner's wand while held, then the caster's right-hand prop, then the
            // left-hand one, and last the owner's wand in any state.
            if (ownWand != null && ownWand.CurrentState.state == PropState.Held)
                t = ownWand.transform;
            if (t == null && caster != null)
            {
                try
                {
                    var itm = caster.PropInteractions;
                    var prop = itm != null
                        ? (itm.NetworkCurrentRightHandNetworkProp ?? itm.NetworkCurrentLeftHandNetworkProp) : null;
                    if (prop != null) t = prop.transform;
                }
                catch (Exception) { t = null; }
            }
            if (t == null && ownWand != null) t = ownWand.transform;
            if (t != null) transform.SetPositionAndRotation(t.position, t.rotation);
        }

        private void LateUpdate()
        {
            Follow();
            // Follow runs every frame; Apply runs only every 0.5 s and turns off again anything
            // enabled since.
            if (Time.time < nextApply) return;
            nextApply = Time.time + 0.5f;
            Apply(first: false);
        }

        private void OnDestroy()
        {
            // Removing the prop makes Is stop treating it as a copy.
            if (prop != null) Props.Remove(prop);
        }
    }

    [HarmonyPatch(typeof(NetworkIdentity), "OnStartClient")]
    internal static class KakashiPhantomSpawnPatch
    {
        /// <summary>
        /// Runs after each NetworkIdentity starts on a client, so copies are caught as they spawn;
        /// any exception is swallowed.
        /// </summary>
        private static void Postfix(NetworkIdentity __instance)
        {
            try { KakashiPhantom.CheckSpawned(__instance); }
            catch (Exception) { }
        }
    }

    [HarmonyPatch(typeof(PawnInventory), "ServerTryPickup")]
    internal static class KakashiPhantomPickupPatch
    {
        private static bool Prefix(NetworkPuppetProp prop, ref bool __result)
        {
            // Non-copies go on to the game's own pickup; for a copy the original is skipped and
            // the pickup reports failure.
            if (!KakashiPhantom.Is(prop)) return true;
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(NetworkPuppetProp), "CanInteract")]
    internal static class KakashiPhantomInteractPatch
    {
        private static void Postfix(NetworkPuppetProp __instance, ref bool __result)
        {
            // Only turns an allowed interaction off; it never makes one possible.
            if (__result && KakashiPhantom.Is(__instance)) __result = false;
        }
    }

    internal class KakashiPhantomWatcher : MonoBehaviour
    {
        private void Update()
        {
            KakashiPhantom.CheckWaiting();
            // Once nothing is waiting, the watcher destroys itself.
            if (!KakashiPhantom.AnyWaiting) Destroy(gameObject);
        }
    }
}
