using System;
using System.Collections.Generic;
using BepInEx;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.Universal;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// A slug bolt fired after a delay: it flies from one point to another and
    /// plays the impact sound once it has arrived.
    /// </summary>
    internal class RonBrokenDelayedShot : MonoBehaviour
    {
        private Vector3 from, to;
        private float travel, at;
        private EventReference impact;
        private bool fired;

        public void Init(Vector3 from, Vector3 to, float travel, float delay, EventReference impact)
        {
            this.from = from; this.to = to; this.travel = travel; this.impact = impact;
            // Until it fires, at is the launch time; after firing, it becomes the arrival time.
            at = Time.time + delay;
        }

        private void Update()
        {
            if (!fired && Time.time >= at)
            {
                fired = true;
                HermioneBoltFx.Fly(HermioneBoltFx.Kind.Slugs, from, to, travel, Fx.RonBrokenSlug, Fx.RonBrokenSlime, 0.14f);
                // The same timestamp is reused as the arrival time, so the impact sound plays once
                // the bolt's travel time has passed, and never in the frame it was fired.
                at = Time.time + travel;
            }
            else if (fired && Time.time >= at)
            {
                Fx.PlaySound(impact, to);
                Destroy(gameObject);
            }
        }
    }
}
