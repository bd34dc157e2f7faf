using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand;

// The lock, on your screen: a flickering diamond hangs over the locked-on
// monster, and while it is off screen an arrow at the edge of your view
// points toward it. It lets go when the monster dies or disappears, or when
// the round changes.
internal class KarinLockOnFx : MonoBehaviour
{
    static KarinLockOnFx current;
    // The warm glow of the reveal kept on the target.
    static readonly Color Glow = new Color(1f, 0.5f, 0.3f, 0.45f);

    uint id;
    NpcBehaviour npc;
    float t, nextBounds, nextReveal;
    Bounds bounds;
    Material lineMat;
    LineRenderer diamond, arrow, arrowInner;
    readonly Vector3[] dpts = new Vector3[5];
    readonly Vector3[] apts = new Vector3[4];

    public static void Set(YAPYAP.Pawn caster, uint npcId)
    {
        // Locking onto the monster already locked keeps the current mark;
        // any other living monster replaces it.
        if (current != null && current.id == npcId) return;
        // Only objects spawned on this client can be locked.
        if (!NetworkClient.spawned.TryGetValue(npcId, out var ni) || ni == null)
            return;
        var n = ni.GetComponent<NpcBehaviour>();
        if (n == null || n.IsKilled) return;
        // The old mark is dropped only after the new target passes the checks, so a failed lock
        // keeps the current one.
        if (current != null) Destroy(current.gameObject);
        current = new GameObject("MOD_KarinLockOn").AddComponent<KarinLockOnFx>();
        current.Init(npcId, n);
        Plugin.Log.LogInfo("Chakra Lock-On: tracking "
                           + n.name + " on your screen.");
    }

    void Init(uint id, NpcBehaviour npc)
    {
        this.id = id;
        this.npc = npc;
        RoundEvents.Started += End;
        RoundEvents.Ended += End;
        bounds = Transmute.BoundsOf(npc.gameObject);
        lineMat = Fx.KarinOverlay(Color.white);  // per-vertex colors carry the hue
        diamond = Line("diamond", dpts.Length);
        arrow = Line("arrow", apts.Length);
        arrowInner = Line("arrowInner", apts.Length);
    }

    LineRenderer Line(string name, int n)
    {
        var lr = Fx.NewLine(transform, name);
        lr.sharedMaterial = lineMat;
        lr.positionCount = n;
        lr.numCapVertices = 2;
        lr.numCornerVertices = 2;
        return lr;
    }

    void End() { if (this != null) Destroy(gameObject); }

    void LateUpdate()
    {
        t += Time.deltaTime;
        if (npc == null || npc.IsKilled || !npc.gameObject.activeInHierarchy)
        {
            // The message is logged only for a kill, not when the monster is deactivated or
            // destroyed.
            if (npc != null && npc.IsKilled)
                Plugin.Log.LogInfo("Chakra Lock-On: your target is gone.");
            Destroy(gameObject);
            return;
        }
        if (Time.time >= nextBounds)
        {
            nextBounds = Time.time + 0.5f;
            bounds = Transmute.BoundsOf(npc.gameObject);
        }
        // While the lock holds, the reveal is renewed every second.
        if (Time.time >= nextReveal)
        {
            nextReveal = Time.time + 1f;
            SaiRevealFx.Reveal(id, 2.5f, Glow);
        }

        var cam = Camera.main;
        if (cam == null) return;
        Vector3 c = npc.CenterPosition;
        // The mark sits 0.45 above the higher of the bounds' top and 0.5 above the center.
        Vector3 head = new Vector3(c.x,
            Mathf.Max(bounds.max.y, c.y + 0.5f) + 0.45f, c.z);
        // Constant on screen, growing with depth so it reads at any range.
        float d = Mathf.Clamp(Vector3.Distance(cam.transform.position, head)
                              * 0.025f, 0.12f, 3f);
        Vector3 camR = cam.transform.right, camU = cam.transform.up;
        // The side points swing through ±d, so the diamond seems to turn about the vertical axis
        // about every 2.1 s.
        float flicker = Mathf.Sin(t * 3f);
        Vector3 stretch = camR * d * flicker;
        dpts[0] = head + camU * d;
        dpts[1] = head + stretch;
        dpts[2] = head - camU * d;
        dpts[3] = head - stretch;
        // The first point is repeated to close the outline, rather than setting loop.
        dpts[4] = dpts[0];
        // Near zero the side points are held at 0.08 d, so the diamond never collapses into a
        // single line.
        if (Mathf.Abs(flicker) < 0.08f)   // the thin instant, flat as paper
        {
            dpts[1] = head + camR * d * 0.08f;
            dpts[3] = head - camR * d * 0.08f;
        }
        diamond.SetPositions(dpts);
        Fx.SetLine(diamond, Fx.KarinChakra, 0.95f, d * 0.22f);

        Vector3 vp = cam.WorldToViewportPoint(c);
        // A 4% margin counts a target hugging the border as off screen. z > 0 means the target is
        // in front of the camera.
        bool onScreen = vp.z > 0f && vp.x > 0.04f && vp.x < 0.96f
                        && vp.y > 0.04f && vp.y < 0.96f;
        if (onScreen)
        {
            // The arrow is hidden with zero alpha and width; its renderers stay enabled.
            Fx.SetLine(arrow, Fx.KarinChakra, 0f, 0f);
            Fx.SetLine(arrowInner, Fx.KarinChakraCore, 0f, 0f);
            return;
        }

        // Off screen: point from the middle of the view toward the target;
        // behind the camera the direction is mirrored.
        var dir = new Vector2(vp.x - 0.5f, vp.y - 0.5f);
        // Viewport x and y come out mirrored for points behind the camera, so the direction is
        // flipped back.
        if (vp.z < 0f) dir = -dir;
        // A target straight behind, with no offset, points the arrow down.
        if (dir.sqrMagnitude < 1e-6f) dir = Vector2.down;
        dir.Normalize();
        // Out near the rim of the view, inside the padding.
        var at = new Vector2(0.5f + dir.x * 0.42f, 0.5f + dir.y * 0.40f);
        Vector3 tip = cam.ViewportToWorldPoint(
            new Vector3(at.x, at.y, Mathf.Max(1f, cam.nearClipPlane + 0.1f)));
        Vector3 fwd = (camR * dir.x + camU * dir.y).normalized;
        Vector3 side = Vector3.Cross(cam.transform.forward, fwd).normalized;
        // Arrow size pulses by ±12% around 0.05.
        float s = 0.05f * (1f + 0.12f * Mathf.Sin(t * 6f));
        apts[0] = tip + fwd * s * 1.4f;
        apts[1] = tip - fwd * s * 0.6f + side * s;
        apts[2] = tip - fwd * s * 0.6f - side * s;
        apts[3] = apts[0];
        arrow.SetPositions(apts);
        Fx.SetLine(arrow, Fx.KarinChakra, 1f, 0.011f);
        // The inner arrow is the outer one shrunk to 45% toward the tip.
        for (int i = 0; i < 4; i++) apts[i] = tip + (apts[i] - tip) * 0.45f;
        arrowInner.SetPositions(apts);
        Fx.SetLine(arrowInner, Fx.KarinChakraCore, 1f, 0.01f);
    }

    void OnDestroy()
    {
        RoundEvents.Started -= End;
        RoundEvents.Ended -= End;
        if (current == this) current = null;
        if (lineMat != null) Destroy(lineMat);
    }
}
