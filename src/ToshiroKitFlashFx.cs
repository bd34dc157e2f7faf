/*
 * Plays a one-shot flash. Init places the object, gets a material from Fx.Tinted and adds one
 * sphere child. Each frame, Update grows the sphere and fades the color's alpha over life seconds,
 * then destroys the object, and OnDestroy destroys the material as well.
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
    internal class ToshiroKitFlashFx : MonoBehaviour
    {
        private Material mat;
        private Transform ball;
        private float radius, life, t;
        private Color color;

        public void Init(Vector3 at, float radius, Color color, float life)
        {
            transform.position = at;
            this.radius = radius;
            this.color = color;
            // A floor of 0.05 s keeps t / life from dividing by zero or a negative; a life of 0
            // thus lasts 0.05 s.
            this.life = Mathf.Max(0.05f, life);
            mat = Fx.Tinted(color);
            ball = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f, Vector3.zero, mat).transform;
        }

        private void Update()
        {
            t += Time.deltaTime;
            var f = Mathf.Clamp01(t / life);
            // The diameter grows from 30% to 100% of 2·radius, fast at first: at f = 0.25, sqrt
            // gives 0.5, which makes 65%.
            if (ball != null) ball.localScale = Vector3.one * radius * 2f * Mathf.Lerp(0.3f, 1f, Mathf.Sqrt(f));
            Fx.SetColor(mat, new Color(color.r, color.g, color.b, color.a * (1f - f)));
            if (f >= 1f) Destroy(gameObject);
        }
        private void OnDestroy() { if (mat != null) Destroy(mat); }
    }
}
