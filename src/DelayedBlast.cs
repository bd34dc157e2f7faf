/*
 * Waits on the server until a set delay has passed, then fires one area blast. Init stores the
 * caster, point, radius, damages and force, and sets the due time. Update checks each frame until
 * that time arrives, calls Combat.BlastArea once, logs how many things were hit and destroys its
 * own object. If the server stops being active first, it destroys itself without blasting.
 */
using System;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Lands after its own telegraphed delay — telegraphed so it can be dodged.
    internal class DelayedBlast : MonoBehaviour
    {
        private NetworkIdentity caster;
        private Vector3 point;
        private float at, radius;
        private int npcDamage, playerDamage, propDamage;
        private float force;
        private string label;

        public void Init(NetworkIdentity caster, Vector3 point, float delay, float radius, int npcDamage,
            int playerDamage, int propDamage, float force, string label)
        {
            this.caster = caster;
            this.point = point;
            this.radius = radius;
            this.npcDamage = npcDamage;
            this.playerDamage = playerDamage;
            this.propDamage = propDamage;
            this.force = force;
            this.label = label;
            at = Time.time + delay;
        }

        private void Update()
        {
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < at) return;
            // Destroy runs whether or not the blast throws, so the blast fires at most once.
            try
            {
                int n = Combat.BlastArea(caster, point, radius, npcDamage, playerDamage, propDamage, force, 0.3f);
                Plugin.Log.LogInfo($"{label} hit {n} thing(s).");
            }
            catch (Exception e) { Plugin.Log.LogError(label + " failed: " + e); }
            Destroy(gameObject);
        }
    }
}
