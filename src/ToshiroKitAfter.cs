/*
 * Runs one action once after a delay, then destroys its own object; a round starting or ending
 * drops the action unrun. Errors from the action are logged, and the object is still removed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using UnityEngine;
using Mirror;
using YAPYAP;
using TMPro;
using BepInEx.Logging;

namespace JujutsuWand
{
    internal class ToshiroKitAfter : MonoBehaviour
    {
        private float at;
        private Action action;

        public void Init(float seconds, Action action)
        {
            at = Time.time + Mathf.Max(0f, seconds);
            this.action = action;
            RoundEvents.Started += Drop;
            RoundEvents.Ended += Drop;
        }

        private void Drop() { action = null; if (this != null) Destroy(gameObject); }
        private void Update()
        {
            if (Time.time < at) return;
            // The action is cleared before it runs, so it fires at most once.
            var a = action; action = null;
            try { a?.Invoke(); }
            catch (Exception e) { Plugin.Log.LogError("A delayed spell step failed: " + e); }
            Destroy(gameObject);
        }
        private void OnDestroy() { RoundEvents.Started -= Drop; RoundEvents.Ended -= Drop; }
    }
}
