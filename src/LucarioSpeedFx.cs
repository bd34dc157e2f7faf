/*
 * Builds a dash afterimage once: five translucent capsule-and-sphere figures spaced from start
 * toward dest, facing the flat direction of travel, plus six straight streaks, with dust bursting
 * at the start and an aura burst at the destination. Each frame only fades the ghosts and streaks
 * toward zero over 0.7s, then the object destroys itself. A round starting or ending also removes
 * it.
 */
using System.Collections.Generic;
using BepInEx;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Extreme Speed blitz fx: ghost afterimages along the path plus streaks, spawned once at the dash start.
internal class LucarioSpeedFx : MonoBehaviour
{
	private readonly List<Transform> ghosts = new();
	private readonly List<Material> mats = new();
	private LineRenderer[] streaks;
	private Vector3 start;
	private Vector3 dest;
	private float t;

	public void Init(Vector3 start, Vector3 dest)
	{
		this.start = start;
		this.dest = dest;
		var flat = DomainHelpers.Flat(dest - start);
		// Facing ignores height, and when start and dest share the same ground spot the ghosts
		// keep the identity rotation.
		var rot = flat.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(flat.normalized) : Quaternion.identity;
		for (var i = 0; i < 5; i++)
		{
			var m = Fx.Tinted(new Color(0.4f, 0.65f, 1f, 0.5f));
			mats.Add(m);
			var g = new GameObject("ghost" + i).transform;
			g.SetParent(transform, false);
			// Ghosts sit at 0, 0.2, 0.4, 0.6 and 0.8 of the way, so none is placed exactly at
			// dest.
			g.position = Vector3.Lerp(start, dest, i / 5f);
			g.rotation = rot;
			Fx.Part(g, PrimitiveType.Capsule, new Vector3(0f, 0.9f, 0f), new Vector3(0.55f, 0.85f, 0.4f), Vector3.zero, m);
			Fx.Part(g, PrimitiveType.Sphere, new Vector3(0f, 1.85f, 0f), Vector3.one * 0.4f, Vector3.zero, m);
			ghosts.Add(g);
		}
		streaks = new LineRenderer[6];
		// If the dash has no horizontal length, flat.normalized is zero, so side is zero and the
		// streaks spread only in height.
		var side = Vector3.Cross(Vector3.up, flat.normalized);
		for (var i = 0; i < streaks.Length; i++)
		{
			streaks[i] = Fx.NewLine(transform, "streak" + i);
			streaks[i].sharedMaterial = Fx.SoftLine;
			// Each streak gets one random offset, 0.3 to 1.8 up and up to 0.5 sideways, and the
			// same offset is applied to both ends so it runs parallel to the path.
			var os = Vector3.up * Random.Range(0.3f, 1.8f) + side * Random.Range(-0.5f, 0.5f);
			streaks[i].SetPosition(0, start + os);
			streaks[i].SetPosition(1, dest + os);
		}
		CharizardKitFx.Burst(start + Vector3.up * 0.3f, 0.8f, new Color(0.7f, 0.65f, 0.6f, 0.6f), new Color(0.5f, 0.45f, 0.4f, 0.4f), 20);
		CharizardKitFx.Burst(dest + Vector3.up * 0.9f, 1f, Fx.LucarioCore, Fx.LucarioBlue, 30);
		RoundEvents.Started += Kill;
		RoundEvents.Ended += Kill;
	}

	private void Kill() { if (this != null) { Destroy(gameObject); } }

	private void Update()
	{
		t += Time.deltaTime;
		if (t > 0.7f)
		{
			Destroy(gameObject);
			return;
		}
		// Ghosts fade out together; those nearer the destination are drawn stronger.
		var f = t / 0.7f;
		for (var i = 0; i < mats.Count; i++)
		{
			// At t=0 the ghost nearest dest (i=4) has alpha 0.5*0.88=0.44 and the first has 0.2;
			// all of them reach zero at 0.7s.
			Fx.SetColor(mats[i], new Color(0.4f, 0.65f, 1f, 0.5f * (1f - f) * (0.4f + i * 0.12f)));
		}
		foreach (var s in streaks)
		{
			Fx.SetLine(s, Fx.LucarioCore, 1f - f, 0.05f);
		}
	}

	private void OnDestroy()
	{
		RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill;
		// The materials gathered in mats during Init are destroyed together with the object.
		foreach (var m in mats)
		{
			if (m != null)
			{
				Destroy(m);
			}
		}
	}
}
