using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Limbo clone over the target's own pawn. On the caster's side, purple wisps and
// a pulsing glow follow the pawn. For everyone else the pawn is hidden, its name
// label and follow light are switched off, and other pawns pass through its body.
internal class MadaraLimboCloneFx : MonoBehaviour
{
    private GameObject target;
    private Pawn decoy;
    private float until;
    // The caster sees the shadow on the pawn; everyone else hides the pawn.
    private bool mine;
    private ParticleSystem wisps;
    private Light glow;
    // The name label and follow light can switch back on, so they are switched
    // off again now and then instead of only once.
    private readonly List<Renderer> renderers = new();
    private readonly List<Collider> body = new();
    private readonly HashSet<Collider> passed = new();
    private float nextScan;

    public void Init(GameObject target, float life, bool mine)
    {
        this.target = target;
        this.mine = mine;
        decoy = target.GetComponent<Pawn>();
        // The life is held between 1 and 600 seconds, so a zero or negative life still shows the
        // effect for one second.
        until = Time.time + Mathf.Clamp(life, 1f, 600f);

        // The wisps and glow are only made on the caster's side and only when Fx.LineMaterial
        // exists. Without it the caster sees nothing, and LateUpdate skips both.
        if (mine && Fx.LineMaterial != null)
        {
            wisps = Fx.NewParticles(transform, "wisps", 200, -0.25f);

            var lg = new GameObject("glow");
            lg.transform.SetParent(transform, false);
            glow = Fx.AddLight(lg, new Color(0.55f, 0.25f, 0.9f), 3.5f);
        }
        if (!mine)
        {
            // The pawn's own solid colliders, so other pawns can be let through it.
            foreach (var c in target.GetComponentsInChildren<Collider>(true))
                if (c != null && !c.isTrigger) body.Add(c);
            Scan();
        }
    }

    private void Scan()
    {
        renderers.Clear();
        if (target == null) return;
        foreach (var r in target.GetComponentsInChildren<Renderer>(true))
            if (r != null) renderers.Add(r);
        try
        {
            var label = decoy != null && decoy.View != null ? decoy.View.PlayerNameText : null;
            if (label != null && label.gameObject.activeSelf) label.gameObject.SetActive(false);
            var follow = target.GetComponent<PawnAIFollower>();
            if (follow != null && follow.followLight != null && follow.followLight.gameObject.activeSelf)
                follow.followLight.gameObject.SetActive(false);
        }
        catch (System.Exception) { }

        // Other pawns, bar followers, stop colliding with the hidden body.
        // Re-scanned every second, so a pawn that spawns later passes through too.
        try
        {
            foreach (var p in Object.FindObjectsByType<Pawn>(FindObjectsSortMode.None))
            {
                if (p == null || p == decoy || p.GetComponent<PawnAIFollower>() != null) continue;
                foreach (var c in p.GetComponentsInChildren<Collider>(true))
                {
                    // passed.Add is false for a collider already handled, so each collider is set
                    // to ignore the body once and re-scans only touch new ones.
                    if (c == null || c.isTrigger || !passed.Add(c)) continue;
                    foreach (var mine in body)
                        if (mine != null) Physics.IgnoreCollision(mine, c, true);
                }
            }
        }
        catch (System.Exception) { }
    }

    private void LateUpdate()
    {
        if (target == null || Time.time >= until)
        {
            Destroy(gameObject);
            return;
        }
        if (!mine)
        {
            if (Time.time >= nextScan)
            {
                // nextScan starts at zero, so the first LateUpdate scans again straight after the
                // one in Init.
                nextScan = Time.time + 1.0f;
                Scan();
            }
            // Renderers are forced off every frame rather than once, so any switched back on
            // between scans stay hidden.
            foreach (var r in renderers)
                if (r != null && r.enabled) r.enabled = false;
            return;
        }
        var p = target.transform.position;
        transform.position = p + Vector3.up;

        // Emission happens on about 60% of frames, so the wisp rate grows with frame rate.
        if (wisps != null && Random.value < 0.6f)
            Fx.Emit(wisps, p + new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(0.1f, 1.8f), Random.Range(-0.4f, 0.4f)),
                Vector3.up * Random.Range(0.2f, 0.8f), Random.Range(0.08f, 0.2f), Random.Range(0.5f, 1.0f), new Color(0.3f, 0.12f, 0.45f, 0.7f));
        // The glow swings between 0.9 and 1.5, one cycle about every 1.57 seconds.
        if (glow != null) glow.intensity = 1.2f + Mathf.Sin(Time.time * 4f) * 0.3f;
    }
}
