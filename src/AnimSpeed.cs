using UnityEngine;

namespace JujutsuWand;

// Scales an Animator's playback speed while skills ask for it. Every change is stored as a factor
// per caller key; the animator runs at the speed it had when the first factor arrived, multiplied
// by every live factor. When the last factor is cleared the original speed is restored and the
// component removes itself, so the animator never keeps running on a leftover rate. It lives on the
// animator's own object, so it goes away together with it.
internal class AnimSpeed : MonoBehaviour
{
    private Animator anim;
    private float original = 1f;

    // caller key -> factor.
    private readonly System.Collections.Generic.Dictionary<string, float> factors =
        new System.Collections.Generic.Dictionary<string, float>();

    // Holds one factor under `key`, creating the component on first use. Several calls under
    // different keys multiply together; a call replaces its own key's factor, so a stop only has
    // to end its own key - the rest keep the animator paced.
    public static void Set(Animator a, string key, float factor)
    {
        if (a == null || string.IsNullOrEmpty(key)) return;

        try
        {
            AnimSpeed s = a.GetComponent<AnimSpeed>();
            if (s == null)
            {
                s = a.gameObject.AddComponent<AnimSpeed>();
                s.anim = a;
                // The base rate is captured only when the component is created, so a later Set
                // never re-reads a speed this component already scaled.
                s.original = a.speed;
            }

            // Clamped at zero: a factor is a playback rate, and a negative one would play the
            // clip backwards.
            s.factors[key] = Mathf.Max(0f, factor);
            s.Apply();
        }
        catch (System.Exception)
        {
        }
    }

    // Ends one caller's factor at once; the remaining factors keep the animator paced, and the
    // rate returns to the original speed only once the last is gone.
    public static void Clear(Animator a, string key)
    {
        if (a == null) return;

        try
        {
            AnimSpeed s = a.GetComponent<AnimSpeed>();
            // An unknown key returns without touching the animator, so a repeated or stray Clear
            // does nothing.
            if (s == null || !s.factors.Remove(key)) return;

            if (s.factors.Count == 0)
            {
                // Restoring before Destroy matters: LateUpdate stops with the component, and
                // nothing else would put the speed back.
                s.anim.speed = s.original;
                DestroyImmediate(s);
            }
            else
            {
                s.Apply();
            }
        }
        catch (System.Exception)
        {
        }
    }

    // The same factor on every animator under `root`.
    public static void SetAll(Component root, string key, float factor)
    {
        if (root == null) return;
        // Passing true also reaches animators on inactive children, so they are paced once
        // reactivated.
        foreach (Animator a in root.GetComponentsInChildren<Animator>(true))
        {
            Set(a, key, factor);
        }
    }

    public static void ClearAll(Component root, string key)
    {
        if (root == null) return;
        foreach (Animator a in root.GetComponentsInChildren<Animator>(true))
        {
            Clear(a, key);
        }
    }

    // The animator's original speed with every live factor applied.
    private void Apply()
    {
        if (anim == null) return;
        // Example: original 1.2 with factors 0.5 and 2 gives 1.2 × 0.5 × 2 = 1.2; a single zero
        // factor freezes the animator.
        float paced = original;
        foreach (float f in factors.Values)
        {
            paced *= f;
        }

        anim.speed = paced;
    }

    // Re-applies the factors every frame after the regular updates, so code that writes the
    // speed in Update does not win; removes itself once the animator is gone.
    private void LateUpdate()
    {
        if (anim == null)
        {
            Destroy(this);
            return;
        }

        Apply();
    }
}
