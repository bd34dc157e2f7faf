/*
 * Puts a translucent brown veil over the whole screen, fades it out over 0.9 s, then removes it.
 * Show builds its own overlay canvas with one stretched Image and attaches this component, whose
 * Update drives the alpha, so a caller only needs to call Show.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JujutsuWand
{
    // The old-book colour wash of a Hermione vanish: a brief sepia/yellow veil over the screen.
    internal class HermioneSepiaFlash : MonoBehaviour
    {
        private Image veil;
        private float t;

        public static void Show()
        {
            GameObject cgo = new GameObject("MOD_HermioneSepia");
            Canvas cv = cgo.AddComponent<Canvas>();
            cv.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order draws the veil above overlay canvases that have lower orders.
            cv.sortingOrder = 30000;
            Image image = new GameObject("veil").AddComponent<Image>();
            image.transform.SetParent(cgo.transform, false);
            // Turning off the raycast target keeps the veil from catching clicks meant for other
            // UI.
            image.raycastTarget = false;
            RectTransform rt = image.rectTransform;
            // Full anchors with zero offsets stretch the image to fill the canvas.
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
            HermioneSepiaFlash flash = cgo.AddComponent<HermioneSepiaFlash>();
            flash.veil = image;
        }

        private void Update()
        {
            t += Time.deltaTime;
            const float total = 0.9f;
            // Alpha drops linearly from 0.55 to 0; at t = 0.45 it is 0.275.
            float a = Mathf.Clamp01(1f - t / total) * 0.55f;
            if (veil != null) veil.color = new Color(0.65f, 0.48f, 0.22f, a);
            // Destroying the canvas object also takes the child veil with it.
            if (t > total) Object.Destroy(gameObject);
        }
    }
}
