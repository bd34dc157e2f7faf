using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    // One copied spell, on the server: the phantom wand and its real spell, on a
    // timer. The phantom is destroyed when the timer ends or the caster goes.
    internal class KakashiPhantomRunner : MonoBehaviour
    {
        private KakashiSharinganSpell owner;
        private GameObject phantom;
        private Spell copied;
        private string spellName;

        private float castAt;
        private float until;
        private bool cast;

        /// <summary>
        /// The copy casts on the first Update at or after 0.3 s past spawning.
        /// </summary>
        private const float CastDelay = 0.3f;

        private static readonly List<KakashiPhantomRunner> All = new List<KakashiPhantomRunner>();

        public static bool Begin(KakashiSharinganSpell owner, KakashiCastLog.Record rec, out string why)
        {
            why = null;

            GameManager gm = GameManager.Instance;
            NetworkIdentity prefab;
            if (gm == (UnityEngine.Object)null || !gm.TryGetNetworkPrefabFromAssetId(rec.AssetId, out prefab) || (UnityEngine.Object)prefab == (UnityEngine.Object)null)
            { why = "the wand that cast it isn't known"; return false; }

            // The phantom appears at the Sharingan wand's position and rotation.
            Vector3 at = owner.transform.position;
            Quaternion parent = owner.transform.rotation;

            GameObject go = UnityEngine.Object.Instantiate(prefab.gameObject, at, parent);
            go.name = "MOD_SharinganCopy_" + prefab.name;

            NetworkPuppetWandProp puppet = go.GetComponent<NetworkPuppetWandProp>();
            VoiceSpell voice = (UnityEngine.Object)puppet != (UnityEngine.Object)null ? puppet.Spell as VoiceSpell : null;
            Spell copied = (UnityEngine.Object)voice != (UnityEngine.Object)null && voice.spells != null && rec.Index >= 0 && rec.Index < voice.spells.Length
                ? voice.spells[rec.Index] : null;

            // The recorded type name must match the spell now at that index. Otherwise the
            // instance is dropped before it is ever spawned.
            if ((UnityEngine.Object)copied == (UnityEngine.Object)null || copied.GetType().FullName != rec.TypeName)
            { UnityEngine.Object.Destroy(go); why = "that spell couldn't be copied"; return false; }

            // A wand that saves to the world on its own has no business being a
            // temporary copy. Everything about what the spell does is the same.
            if ((UnityEngine.Object)puppet != (UnityEngine.Object)null)
                puppet.persistable = false;

            KakashiPhantom.Prepare(go, owner, owner.NetworkcasterIdentity != (UnityEngine.Object)null ? owner.NetworkcasterIdentity.GetComponent<Pawn>() : null);

            // Bind before spawning, so it's already right when it appears.
            copied.Initialize(owner.NetworkcasterIdentity);

            NetworkServer.Spawn(go);

            try
            {
                // One fresh charge covers one cast. If the spell still won't go, the
                // real Sharingan gets its charge back in Fizzle.
                if (!copied.HasInfiniteCharges) copied.SetCurrentCharges(Mathf.Max(1, copied.MaxCharges));
                copied.SetWandHeld(true);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Sharingan Copy: setting up the copy: " + e.Message); }

            KakashiPhantomRunner runner = new GameObject("MOD_SharinganCopy").AddComponent<KakashiPhantomRunner>();
            runner.owner = owner;
            runner.phantom = go;
            runner.copied = copied;
            runner.spellName = rec.Name;
            runner.castAt = Time.time + CastDelay;
            // The phantom lives 10 to 1800 s unless it ends sooner.
            runner.until = Time.time + Mathf.Clamp(Cfg.KakashiSharinganCopyLifetime.Value, 10f, 1800f);
            All.Add(runner);

            // The netId only exists after NetworkServer.Spawn, so this must come after it.
            owner.SvCopied(go.GetComponent<NetworkIdentity>().netId);
            Plugin.Log.LogInfo("Sharingan Copy: copying " + rec.Name + ".");
            return true;
        }

        // Removes every running copy.
        public static void ClearAll()
        {
            if (!NetworkServer.active) return;
            // Destroy is deferred, so each OnDestroy later removes from a list that is already
            // cleared.
            foreach (KakashiPhantomRunner r in All.ToArray())
                if ((UnityEngine.Object)r != (UnityEngine.Object)null) UnityEngine.Object.Destroy(r.gameObject);
            All.Clear();
        }

        private void Update()
        {
            // If the phantom is gone or the server stopped, the runner ends too.
            if (!NetworkServer.active || (UnityEngine.Object)phantom == (UnityEngine.Object)null)
                { UnityEngine.Object.Destroy(gameObject); return; }

            // The cast flag makes DoCast run at most once.
            if (!cast && Time.time >= castAt) { cast = true; DoCast(); }

            // Destroying the runner despawns the phantom in OnDestroy.
            if (Time.time >= until) UnityEngine.Object.Destroy(gameObject);
        }

        private void DoCast()
        {
            try
            {
                if ((UnityEngine.Object)copied == (UnityEngine.Object)null || (UnityEngine.Object)owner == (UnityEngine.Object)null
                    || (UnityEngine.Object)owner.NetworkcasterIdentity == (UnityEngine.Object)null || (UnityEngine.Object)copied.NetworkcasterIdentity == (UnityEngine.Object)null)
                { if ((UnityEngine.Object)owner != (UnityEngine.Object)null) owner.Fizzle("you're gone"); until = Time.time; return; }

                // If lastCastTime hasn't changed and the spell isn't casting, the cast didn't
                // happen.
                double before = copied.lastCastTime;

                // The same way a player's own spell is fired when it's cast.
                copied.CastSpell();

                if (!copied.IsCasting && System.Math.Abs(copied.lastCastTime - before) <= 1e-6)
                {
                    // Couldn't go: the spell didn't cast.
                    owner.Fizzle(spellName + " can't be cast right now");
                    // Teardown comes half a second later.
                    until = Time.time + 0.5f;
                    return;
                }

                // Instant spells cast and clear on the spot; holding spells are
                // left to run on their own until their timer ends.
                if (copied.IsInstantCast && copied.IsCasting) copied.StopSpell();

                Plugin.Log.LogInfo("Sharingan Copy: cast " + spellName + ".");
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

            // If the phantom is already gone, there is nothing to release.
            if (!NetworkServer.active || (UnityEngine.Object)phantom == (UnityEngine.Object)null) return;

            // Take the hold away so a held, unfinished copy doesn't sit in a hand
            // that no longer exists, then the phantom goes.
            try { if ((UnityEngine.Object)copied != (UnityEngine.Object)null) { if (copied.IsCasting) copied.StopSpell(); copied.Initialize(null); copied.SetWandHeld(false); } }
            catch (Exception) { }

            // Despawns the phantom on the server and on every client.
            NetworkServer.Destroy(phantom);
        }
    }
}
