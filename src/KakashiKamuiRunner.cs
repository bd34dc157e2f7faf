using System;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // WHAT: Kakashi's Kamui - both of its faces. For a MONSTER: hold it for the suck delay, then
    // kill it. For LOOT: keep its rigidbody still for the same delay, then destroy it.
    // WHY: the caster is named as the valuable's recent interactor before it is destroyed, so
    // the credit goes to them.
    internal class KakashiKamuiRunner : MonoBehaviour
    {
        NpcBehaviour npc;
        NetworkPhysicsPropDestroy prop;
        Rigidbody body;
        NetworkIdentity caster;
        string key;
        float at;
        bool done;

        public static void Begin(NpcBehaviour npc, NetworkPhysicsPropDestroy prop,
            NetworkIdentity caster, float suck)
        {
            KakashiKamuiRunner k = new GameObject("MOD_KakashiKamui").AddComponent<KakashiKamuiRunner>();
            k.npc = npc;
            k.prop = prop;
            k.caster = caster;
            k.at = Time.time + suck;
            if (npc != null)
            {
                k.key = "KakashiKamui:" + npc.netId;
                // The hold runs 1 s past the delay so the monster stays still until the kill
                // lands.
                NpcHold.Add(npc, k.key, suck + 1f);
            }
            else if (prop != null)
            {
                k.body = prop.GetComponent<Rigidbody>();
            }
        }

        void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }

            // Monster path; the key is only set for monsters, so this still routes here once the
            // monster reference is lost.
            if (npc != null || (key != null && prop == null))
            {
                if (npc == null || npc.IsKilled) { Destroy(gameObject); return; }  // something else finished it
                if (Time.time < at) return;
                // Set before the kill so OnDestroy does not release a hold on a monster that is
                // already dead.
                done = true;
                try
                {
                    npc.SvKill(true, caster);
                    Plugin.Log.LogInfo("Kamui swallowed a monster.");
                }
                catch (Exception ex) { Plugin.Log.LogError("Kamui failed: " + ex); }
                Destroy(gameObject);
                return;
            }

            if (prop == null || prop.isDestroyed) { Destroy(gameObject); return; }
            if (Time.time < at) return;
            done = true;
            try
            {
                // Re-checked at fire time - someone may have picked it up meanwhile.
                if (Combat.IsBreakable(prop, Combat.BreakValuables))
                {
                    // Credit the caster if nobody else has touched it.
                    ValuableObject vo;
                    // An existing interactor keeps the credit; only an untouched valuable is given
                    // to the caster.
                    if (caster != null && prop.TryGetComponent(out vo) && vo.RecentInteractorNetId == 0)
                        vo.SetRecentInteractor(caster.netId);
                    prop.SvDoDestroy(Vector3.zero, false, caster);
                    Plugin.Log.LogInfo("Kamui swallowed an object.");
                }
                else Plugin.Log.LogInfo("Kamui: the object got away (someone picked it up).");
            }
            catch (Exception ex) { Plugin.Log.LogError("Kamui failed: " + ex); }
            Destroy(gameObject);
        }

        void LateUpdate()
        {
            // LOOT face: keep the object still while the suck delay runs.
            if (body != null && !body.isKinematic && !done)
            {
                // Cleared every frame after physics; a kinematic body, such as one held in a hand,
                // is left alone.
                body.linearVelocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
            }
        }

        void OnDestroy()
        {
            // After the kill the hold is not released; it lapses by its own timeout.
            if (npc != null && key != null && !done) NpcHold.Release(npc, key);
        }
    }
}
