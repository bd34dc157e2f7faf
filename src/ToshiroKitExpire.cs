/*
 * Destroys its GameObject a set number of seconds after Init, or earlier when a round starts or
 * ends; OnDestroy removes the round handlers that Init added.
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
    internal class ToshiroKitExpire : MonoBehaviour
    {
        /// <summary>
        /// Until Init runs this is 0, so the first Update destroys the object.
        /// </summary>
        private float until;
        public void Init(float seconds) { until = Time.time + seconds; RoundEvents.Started += Kill; RoundEvents.Ended += Kill; }
        private void Kill() { if (this != null) Destroy(gameObject); }
        private void Update() { if (Time.time >= until) Destroy(gameObject); }
        private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
    }
}
