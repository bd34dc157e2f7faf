/*
 * Shows a camera-facing sigil at a fixed spot: an outer ring, a slowly turning star, a pulsing
 * inner circle, a light and rising wisps. A text label under it gives the monster and gold counts
 * passed to Init. Init builds every part and logs the counts; Update then scales them in over 0.8
 * s, fades them out over the final second and destroys the object when its time is up. A round
 * starting or ending destroys it early, and OnDestroy unsubscribes from those events.
 */
using System;
using TMPro;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Bellatrix's Morsmordre: a sigil hangs at the surveyed spot, facing the camera — a ring, a
    // turning star, a pulsing inner circle, a glow and rising wisps — with a label beneath it
    // telling how many monsters and how much gold are in that room.
    internal class BellatrixMarkFx : MonoBehaviour
    {
        private float seconds;
        private float t;
        private LineRenderer ring, star, inner;
        private ParticleSystem wisps;
        private Light lamp;
        private TextMeshPro label;
        private Vector3 at;

        public void Init(Vector3 at, int monsters, int gold, float seconds)
        {
            this.at = at;
            this.seconds = seconds;
            transform.position = at;
            // The point counts fixed here must match what Update writes; the star loop writes
            // exactly 14 positions.
            ring = Line("ring", 48);
            star = Line("star", 14);
            inner = Line("inner", 24);
            wisps = Fx.NewParticles(transform, "wisps", 200, -0.12f);
            lamp = Fx.AddLight(gameObject, Fx.BellaSigilGlow, 7f);
            label = MakeLabel(monsters, gold);
            RoundEvents.Started += End;
            RoundEvents.Ended += End;
            Plugin.Log.LogInfo($"Morsmordre: {monsters} monster(s) and {gold} gold in that room.");
        }

        private LineRenderer Line(string name, int points)
        {
            LineRenderer r = Fx.NewLine(transform, name);
            r.sharedMaterial = Fx.SoftLine;
            r.loop = true;
            r.positionCount = points;
            return r;
        }

        private TextMeshPro MakeLabel(int monsters, int gold)
        {
            try
            {
                // Borrow the world's own text font, else TMP's default one.
                TMP_FontAsset font = null;
                // Looks at inactive objects too, so a hidden text object can still supply the
                // font.
                TMP_Text inWorld = UnityEngine.Object.FindFirstObjectByType<TMP_Text>(FindObjectsInactive.Include);
                if (inWorld != null) font = inWorld.font;
                if (font == null) font = TMP_Settings.defaultFontAsset;
                // With no font there is no label; Update checks label for null, so the sigil still
                // shows without text.
                if (font == null) return null;

                GameObject go = new GameObject("label");
                go.transform.SetParent(transform, false);
                go.transform.localPosition = Vector3.down * 1.05f;
                TextMeshPro tmp = go.AddComponent<TextMeshPro>();
                tmp.font = font;
                tmp.fontSize = 3.2f;
                tmp.alignment = TextAlignmentOptions.Center;
                tmp.textWrappingMode = TextWrappingModes.NoWrap;
                tmp.color = new Color(0.95f, 0.85f, 1f, 1f);
                tmp.outlineWidth = 0.25f;
                tmp.outlineColor = new Color32(20, 0, 30, 255);
                // Picks the singular only for exactly one: 1 gives "1 monster", while 0 or 3 give
                // "monsters".
                tmp.text = $"{monsters} {(monsters == 1 ? "monster" : "monsters")}\n{gold} gold";
                return tmp;
            }
            catch (Exception e)
            {
                // Any failure while building the label is logged and leaves the sigil unlabelled,
                // not broken.
                Plugin.Log.LogWarning($"Morsmordre: couldn't write the count ({e.Message}).");
                return null;
            }
        }

        private void End() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            float grow = Mathf.Clamp01(t / 0.8f);
            float fade = Mathf.Clamp01((seconds - t) / 1f);
            // k is the product of the grow-in and fade-out. With seconds = 5, t = 0.4 gives grow
            // 0.5, fade 1, k 0.5; t = 4.5 gives grow 1, fade 0.5, k 0.5.
            float k = grow * fade;
            if (t > seconds) { Destroy(gameObject); return; }

            Camera cam = Camera.main;
            Vector3 toCam = cam != null ? cam.transform.position - at : Vector3.forward;
            toCam.y = 0f;
            // Falls back to forward when there is no camera or the camera sits straight above the
            // spot, since a zero vector cannot be normalised.
            if (toCam.sqrMagnitude < 0.0001f) toCam = Vector3.forward;
            toCam.Normalize();
            // right is horizontal and at a right angle to the view, so right and up span an
            // upright plane that faces the camera.
            Vector3 right = Vector3.Cross(Vector3.up, toCam).normalized;

            float r = 0.95f * grow;
            // The centre bobs up and down by at most 0.06 units.
            Vector3 center = at + Vector3.up * Mathf.Sin(t * 1.3f) * 0.06f;

            Fx.Circle(ring, center, right, Vector3.up, r);
            Fx.SetLine(ring, Fx.BellaSigil, 0.75f * k, 0.09f);

            const int n = 14;
            for (int i = 0; i < n; i++)
            {
                float ang = t * 0.4f + i / (float)n * Mathf.PI * 2f;
                // Even points sit at 0.82 r and odd points at 0.36 r, giving a seven-pointed star.
                // Each point breathes by ±4%, and the whole star turns at 0.4 rad/s.
                float rad = (i % 2 == 0 ? 0.82f : 0.36f) * r * (1f + Mathf.Sin(t * 3f + i) * 0.04f);
                star.SetPosition(i, center + (right * Mathf.Cos(ang) + Vector3.up * Mathf.Sin(ang)) * rad);
            }
            Fx.SetLine(star, Fx.BellaSigilGlow, 0.85f * k, 0.06f);

            // The inner circle is 18% of r and pulses by ±15%.
            Fx.Circle(inner, center, right, Vector3.up, 0.18f * r * (1f + Mathf.Sin(t * 5f) * 0.15f));
            Fx.SetLine(inner, new Color(1f, 0.55f, 0.85f, 1f), 0.9f * k, 0.05f);

            if (lamp != null) lamp.intensity = 2.2f * k;

            // The chance per frame is deltaTime × 25 × k, which gives about 25 wisps a second at
            // full strength at any frame rate.
            if (UnityEngine.Random.value < Time.deltaTime * 25f * k)
            {
                float a = UnityEngine.Random.value * Mathf.PI * 2f;
                Vector3 pos = center + (right * Mathf.Cos(a) + Vector3.up * Mathf.Sin(a)) * r;
                // Wisps start on the ring's edge and drift upward with a little random scatter.
                Fx.Emit(wisps, pos, Vector3.up * UnityEngine.Random.Range(0.2f, 0.6f) + UnityEngine.Random.insideUnitSphere * 0.15f,
                    UnityEngine.Random.Range(0.12f, 0.30f), UnityEngine.Random.Range(0.8f, 1.6f), new Color(0.25f, 0.05f, 0.30f, 0.6f));
            }

            if (label != null)
            {
                // Turns the label to look along -toCam, keeping it upright and readable from the
                // camera.
                label.transform.rotation = Quaternion.LookRotation(-toCam, Vector3.up);
                Color c = label.color;
                // The label's alpha follows the same grow-and-fade factor as the lines.
                c.a = k;
                label.color = c;
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
        }
    }
}
