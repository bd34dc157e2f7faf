using BepInEx;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Gamma fx: a green blade extends from the start point toward the target over 0.12s, the anchor
// pulses until the hold ends, then it bursts and the blade flicks off.
internal class LawGammaFx : LawKitAnim
{
	private LineRenderer blade;
	private LineRenderer glow;
	private Transform pulse;
	private Material pulseMat;
	private Vector3 from;
	private Vector3 to;
	private static readonly Color Green = new(0.55f, 1f, 0.7f, 1f);
	private float hold;
	private EventReference impact;
	private bool burst;

	public void Init(Vector3 from, Vector3 to, float hold, EventReference impact)
	{
		this.from = from;
		this.to = to;
		this.hold = Mathf.Max(0.2f, hold);
		this.impact = impact;
		// Life is the hold (at least 0.2s) plus the 0.6s burst tail, which the 0.6 in the
		// expansion below matches.
		Begin(this.hold + 0.6f);
		// Placed at the target, so the pulse sphere sits at the far end.
		transform.position = to;
		glow = Line("glow", Fx.SoftLine, 2, false);
		blade = Line("blade", Fx.LineMaterial, 2, false);
		pulseMat = Mat(new Color(Green.r, Green.g, Green.b, 0.4f));
		pulse = Part(PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.3f, Vector3.zero, pulseMat).transform;
	}

	protected override void Tick(float k)
	{
		// extend the blade over the travel window, flick it off after the hold
		var travel = Mathf.Clamp01(t / 0.12f);
		var end = Vector3.Lerp(from, to, travel);
		// After the hold, the blade fades over 0.2s.
		var brightBlade = t < hold ? 1f : Mathf.Clamp01(1f - (t - hold) / 0.2f);
		blade.SetPosition(0, from);
		blade.SetPosition(1, end);
		glow.SetPosition(0, from);
		glow.SetPosition(1, end);
		Fx.SetLine(blade, Color.Lerp(Green, Color.white, 0.6f), brightBlade, 0.05f);
		Fx.SetLine(glow, Green, 0.7f * brightBlade, 0.3f);
		if (t < hold)
		{
			// |sin(10t)| peaks about 3.2 times per second.
			var beat = Mathf.Abs(Mathf.Sin(t * 10f));
			pulse.localScale = Vector3.one * (0.35f + beat * 0.25f);
			Fx.SetColor(pulseMat, new Color(Green.r, Green.g, Green.b, 0.25f + beat * 0.35f));
			return;
		}
		if (!burst)
		{
			burst = true;
			LawKitFx.Flash(to, new Color(0.7f, 1f, 0.8f, 0.9f), 1.8f, 0.35f);
			LawKitFx.Sparks(to, Green, 30, 6f, 0.12f, 0.6f, 0.5f);
			Fx.PlaySound(impact, to);
		}
		var e = Mathf.Clamp01((t - hold) / 0.6f);
		// The sphere grows from 0.6 to 2.0 while it fades out.
		pulse.localScale = Vector3.one * (0.6f + e * 1.4f);
		Fx.SetColor(pulseMat, new Color(Green.r, Green.g, Green.b, 0.5f * (1f - e)));
	}
}
