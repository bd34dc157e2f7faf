/*
 * Draws four looped rings that push out from the palm along the cast direction after a one-off
 * burst at the palm, each ring starting 0.05s after the one before and widening as it travels. The
 * object removes itself after 0.6s, or as soon as a round starts or ends.
 */
using BepInEx;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Force Palm fx: expanding concentric rings from the palm toward the cast (disposable script object).
internal class LucarioPalmFx : MonoBehaviour
{
	private Vector3 at;
	private Vector3 dir;
	private float reach;
	private LineRenderer[] rings;
	private float t;

	public void Init(Vector3 at, Vector3 dir, float reach)
	{
		this.at = at;
		this.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
		this.reach = reach;
		rings = new LineRenderer[4];
		for (var i = 0; i < rings.Length; i++)
		{
			rings[i] = Fx.NewLine(transform, "ring" + i);
			rings[i].sharedMaterial = Fx.SoftLine;
			rings[i].loop = true;
			rings[i].positionCount = 28;
		}
		CharizardKitFx.Burst(at, 0.7f, Fx.LucarioCore, Fx.LucarioBlue, 35);
		RoundEvents.Started += Kill;
		RoundEvents.Ended += Kill;
	}

	private void Kill() { if (this != null) { Destroy(gameObject); } }

	private void Update()
	{
		t += Time.deltaTime;
		if (t > 0.6f)
		{
			Destroy(gameObject);
			return;
		}
		// When dir is straight up or down this cross product is zero, so right falls back to world
		// right before up is built from it.
		var right = Vector3.Cross(dir, Vector3.up).normalized;
		if (right.sqrMagnitude < 0.0001f)
		{
			right = Vector3.right;
		}
		var up = Vector3.Cross(dir, right).normalized;
		for (var i = 0; i < rings.Length; i++)
		{
			// Ring i waits i*0.05s, then takes 0.35s to travel; for example, ring 3 at t=0.3 has
			// f=(0.3-0.15)/0.35≈0.43, so it sits 43% of reach out with radius about 0.59.
			var f = Mathf.Clamp01((t - i * 0.05f) / 0.35f);
			var center = at + dir * (reach * f);
			CharizardKitFx.Circle(rings[i], center, 0.2f + f * 0.9f, right, up);
			// A ring that has not started yet has f=0 and is drawn at zero strength, and each ring
			// fades to nothing as it reaches full reach.
			Fx.SetLine(rings[i], (i % 2 == 0) ? Fx.LucarioCore : Fx.LucarioBlue, f > 0f ? 1f - f : 0f, 0.08f);
		}
	}

	private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
}
