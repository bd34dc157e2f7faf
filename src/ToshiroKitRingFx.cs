/*
 * Draws a 48-point ring around a centre in the plane facing a given normal, growing from one
 * radius to another while it fades and thins over its life, then destroys itself.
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
    internal class ToshiroKitRingFx : MonoBehaviour
    {
        private LineRenderer lr;
        private float from, to, width, life, t;
        private Color color;
        private Vector3 a, b;

        public void Init(Vector3 center, float from, float to, Color color, float width, float life, Vector3 normal)
        {
            transform.position = center;
            this.from = from; this.to = to; this.color = color; this.width = width;
            this.life = Mathf.Max(0.05f, life);
            // a and b span the ring's plane. The normal is crossed with up, or with right when the
            // normal is nearly vertical, so the cross product can't vanish.
            a = Vector3.Cross(normal.normalized, Mathf.Abs(Vector3.Dot(normal.normalized, Vector3.up)) > 0.9f ? Vector3.right : Vector3.up).normalized;
            b = Vector3.Cross(normal.normalized, a).normalized;
            lr = Fx.NewLine(transform, "ring");
            lr.sharedMaterial = Fx.SoftLine;
            lr.loop = true;
            lr.positionCount = 48;
            lr.alignment = LineAlignment.View;
            Step();
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= life) { Destroy(gameObject); return; }
            Step();
        }

        private void Step()
        {
            var f = Mathf.Clamp01(t / life);
            // Ease-out: the radius grows fast at first, and at half its life it is 75% of the way
            // from from to to.
            var radius = Mathf.Lerp(from, to, 1f - (1f - f) * (1f - f));
            for (var i = 0; i < 48; i++)
            {
                var angle = i / 48f * Mathf.PI * 2f;
                lr.SetPosition(i, transform.position + (a * Mathf.Cos(angle) + b * Mathf.Sin(angle)) * radius);
            }
            Fx.SetLine(lr, color, 1f - f, width * (1f - f * 0.5f));
        }
    }
}
