using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Pendulum fx: a short chain hanging from the caster's hand with a glowing weight at its end, tilted
// relative to the direction of the target and swaying, with a pulsing glow and occasional sparks.
// The glow fades out over the last tenth of the effect; removed if the caster dies.
internal class KurapikaPendulumFx : FriezaKitFx
{
	private readonly List<Transform> links = new();
	private Pawn caster;
	private Vector3 target;
	private Color glow;
	private Transform weight;
	private Material weightMat;
	private float lean; // degrees of tilt

	public void Init(Pawn caster, Vector3 target, float seconds, Color glow)
	{
		this.caster = caster;
		this.target = target;
		this.glow = glow;
		Begin(seconds);
		var mat = FriezaKit.Solid(Fx.KurapikaSteel, 0.1f);
		for (var i = 0; i < 5; i++)
		{
			links.Add(Fx.KurapikaLink(transform, mat, 0.12f));
		}
		weightMat = Glow(new Color(glow.r, glow.g, glow.b, 0.9f));
		weight = new GameObject("weight").transform;
		weight.SetParent(transform, false);
		FriezaKit.Part(weight, PrimitiveType.Cube, new Vector3(0f, -0.09f, 0f), new Vector3(0.07f, 0.18f, 0.07f), new Vector3(0f, 45f, 0f), weightMat);
		FriezaKit.Part(weight, PrimitiveType.Cube, new Vector3(0f, -0.2f, 0f), new Vector3(0.045f, 0.1f, 0.045f), new Vector3(0f, 45f, 0f), weightMat);
	}

	protected override void Tick(float k)
	{
		// Checked before the hand bone is read.
		if (caster == null || caster.IsDead)
		{
			Destroy(gameObject);
			return;
		}
		var from = Bones.Hand(caster);
		var dir = target - from;
		dir.y = 0f;
		// Flattened so the lean is only horizontal. If the target is within 0.1 horizontally, it
		// falls back to world forward.
		dir = (dir.sqrMagnitude > 0.01f) ? dir.normalized : Vector3.forward;
		// Eases per frame from 0 (hanging straight) toward 35 degrees.
		lean = Mathf.Lerp(lean, 35f, Time.deltaTime * 2f); // tip toward the caster as it comes to rest
		// Sway about the point.
		var sway = Mathf.Sin(t * 4f) * 12f;
		var swayDir = Vector3.Cross(Vector3.up, dir);
		var fall = Quaternion.AngleAxis(lean + sway, swayDir) * Vector3.down;
		// Links spaced along the hang; last link ends at the weight.
		for (var i = 0; i < links.Count; i++)
		{
			links[i].position = from + fall * (0.08f + i * 0.1f);
			links[i].rotation = Quaternion.LookRotation(fall) * Quaternion.Euler(0f, 0f, (i % 2 == 0) ? 0f : 90f);
		}
		// Links sit 0.1 apart starting 0.08 from the hand. With 5 links the weight hangs at 0.58.
		weight.position = from + fall * (0.08f + links.Count * 0.1f);
		weight.rotation = Quaternion.FromToRotation(Vector3.down, fall) * Quaternion.Euler(0f, t * 60f, 0f);
		var pulse = 0.65f + 0.35f * Mathf.Sin(t * 6f);
		// k 0.95 gives half brightness.
		var fade = k > 0.9f ? (1f - k) * 10f : 1f;
		FriezaKitFx.Fade(weightMat, new Color(glow.r, glow.g, glow.b, 0.9f), pulse * fade);
		var sp = Sparks(40, -0.1f);
		// A 15% chance per frame, so the spark rate rises with frame rate.
		if (Random.value < 0.15f)
		{
			Fx.Emit(sp, weight.position, dir * 1.5f + Vector3.up * 0.2f, 0.05f, 0.6f, glow);
		}
	}
}
