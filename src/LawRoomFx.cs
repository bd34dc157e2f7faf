using BepInEx;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Room fx: a translucent dome growing to the given radius, with a spinning ring at its base and a
// band that rises and falls over its surface. Fades out over the last 0.35s.
internal class LawRoomFx : LawKitAnim
{
	private Transform dome;
	private Material mat;
	private LineRenderer rim;
	private LineRenderer band;
	private Color c;
	private float radius;
	private float grow = 0.25f;

	public void Init(Vector3 at, float radius, float seconds, Color c)
	{
		// Life is the requested time (at least 0.3s) plus the 0.35s fade tail.
		Begin(Mathf.Max(0.3f, seconds) + 0.35f);
		transform.position = at;
		this.c = c;
		this.radius = Mathf.Max(0.5f, radius);
		mat = Mat(new Color(c.r, c.g, c.b, 0.12f));
		dome = Part(PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f, Vector3.zero, mat).transform;
		rim = Line("rim", Fx.SoftLine, 48, true);
		band = Line("band", Fx.SoftLine, 48, true);
	}

	protected override void Tick(float k)
	{
		// ease out from the start so the grow reads immediately
		var grow01 = Mathf.Clamp01(t / grow);
		// Quadratic ease-out: halfway through the 0.25s grow, the dome is already at 75% of its
		// radius.
		var eased = radius * (1f - (1f - grow01) * (1f - grow01));
		// Counted back from the end of life, so the fade starts right after the requested seconds.
		var fade = Mathf.Clamp01((life - t) / 0.35f);
		// The sphere primitive has diameter 1, so the scale is twice the radius.
		dome.localScale = Vector3.one * eased * 2f;
		Fx.SetColor(mat, new Color(c.r, c.g, c.b, 0.12f * fade));
		var n = rim.positionCount;
		var spin = t * 0.6f;
		var bh = Mathf.Sin(t * 2.5f) * 0.5f + 0.5f;
		var bandY = eased * Mathf.Lerp(0.15f, 0.85f, bh);
		// bandR follows the sphere equation so the band lies on the dome. E.g. radius 2 and bandY
		// 1 give √3 ≈ 1.73. Max(0) absorbs rounding.
		var bandR = Mathf.Sqrt(Mathf.Max(0f, eased * eased - bandY * bandY));
		for (var i = 0; i < n; i++)
		{
			var ang = i / (float)n * Mathf.PI * 2f + spin;
			// The rim's height is also scaled by the radius, so it sits at 5% of it above the
			// base.
			rim.SetPosition(i, transform.position + new Vector3(Mathf.Cos(ang), 0.05f, Mathf.Sin(ang)) * eased);
			band.SetPosition(i, transform.position + new Vector3(Mathf.Cos(ang) * bandR, bandY, Mathf.Sin(ang) * bandR));
		}
		Fx.SetLine(rim, c, 0.9f * fade, 0.12f);
		Fx.SetLine(band, c, 0.45f * fade, 0.06f);
	}
}
