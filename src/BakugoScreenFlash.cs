/*
 * Whitens the whole screen and fades it back to clear. The first Show builds a single overlay
 * canvas that survives scene loads; later calls only restart its timer. The veil destroys itself
 * when its time runs out or when a round starts or ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JujutsuWand;

/// <summary>The picture blows out white and fades back. Built at runtime: a full-screen Image
/// on a high-order overlay canvas, fading from bright to clear over the window.</summary>
internal class BakugoScreenFlash : MonoBehaviour
{
    /// <summary>
    /// The one live flash, or null; it is cleared in OnDestroy.
    /// </summary>
    private static BakugoScreenFlash current;

    private Image veil;
    private float until;
    private float seconds;

    /// <summary>Whitens the screen for <paramref name="seconds"/>.</summary>
    public static void Show(float seconds)
    {
        // Requests of 0.01 s or less are ignored.
        if (seconds <= 0.01f) return;

        if (current == null)
        {
            var go = new GameObject("MOD_BakugoFlashVeil");
            DontDestroyOnLoad(go);

            var canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order puts the veil above overlay canvases with lower orders.
            canvas.sortingOrder = 30001;

            var img = new GameObject("veil").AddComponent<Image>();
            img.transform.SetParent(go.transform, false);
            // The veil takes no raycasts, so clicks pass through to the UI beneath.
            img.raycastTarget = false;
            var rt = img.rectTransform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;

            current = go.AddComponent<BakugoScreenFlash>();
            current.veil = img;
            RoundEvents.Started += Hide;
            RoundEvents.Ended += Hide;
        }

        // A new call replaces the window rather than adding to it, so a short flash can cut a
        // longer one short.
        current.seconds = seconds;
        current.until = Time.time + seconds;
    }

    private static void Hide()
    {
        if (current != null) Destroy(current.gameObject);
    }

    private void Update()
    {
        float dt = until - Time.time;
        if (dt <= 0)
        {
            Destroy(gameObject);
            return;
        }
        if (veil != null)
            veil.color = new Color(1f, 1f, 1f, Mathf.Clamp01(dt / Mathf.Max(0.1f, seconds)) * 0.95f);
    }

    private void OnDestroy()
    {
        // Clearing current lets the next Show build a fresh veil.
        if (current == this) current = null;
        RoundEvents.Started -= Hide;
        RoundEvents.Ended -= Hide;
    }
}
