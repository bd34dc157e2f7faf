using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Wrap fx: links spiralling around an NPC, tightening over the first third of a second and shrinking
// away at the end. Removed as soon as the NPC is killed.
internal class KurapikaWrapFx : FriezaKitFx
{
	private readonly List<Transform> links = new();
	private uint npcId;
	private Vector3 last;

	public void Init(uint npcId, Vector3 at, float seconds)
	{
		this.npcId = npcId;
		last = at;
		Begin(seconds);
		// The link count is fixed at 48, 24 per ring, whatever the NPC's size.
		var mat = FriezaKit.Solid(Fx.KurapikaSteel, 0.1f);
		for (var i = 0; i < 48; i++)
		{
			links.Add(Fx.KurapikaLink(transform, mat, 0.2f));
		}
	}

	protected override void Tick(float k)
	{
		var npc = FriezaKit.Npc(npcId);
		// An NPC that can't be found keeps the wrap at its last known centre. Only a kill removes
		// it early.
		if (npc != null)
		{
			if (npc.IsKilled)
			{
				Destroy(gameObject);
				return;
			}
			last = npc.CenterPosition;
		}
		// The radius shrinks from 1.2 to 0.55 over the first 1/3s (t * 3 reaches 1).
		var radius = Mathf.Lerp(1.2f, 0.55f, Mathf.Clamp01(t * 3f));
		// In the last 8% of life the scale drops linearly (k 0.96 gives 0.5). The 0.01 floor keeps
		// it from reaching zero.
		var fade = (k > 0.92f) ? Mathf.Max(0.01f, (1f - k) / 0.08f) : 1f;
		for (var i = 0; i < links.Count; i++)
		{
			// Two interlocking rings: alternate by parity, phase by position within each ring.
			var ring = i % 2;
			// Integer division gives each link's index within its ring (0..23), so f runs 0 to
			// 23/24. That spans six turns and 1.4 units of height.
			var f = (i / 2) / (float)(links.Count / 2);
			var angle = f * Mathf.PI * 2f * 6f + ((ring == 0) ? t : -t) * 0.8f;
			var height = Mathf.Lerp(-0.7f, 0.7f, f);
			var pos = last + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius + Vector3.up * height;
			// Face along the next link's positional change so they read as a rolling chain.
			var nextAngle = angle + 0.2f;
			// A point 0.2 rad further on and 0.03 higher gives the local tangent to face along.
			var next = last + new Vector3(Mathf.Cos(nextAngle), 0f, Mathf.Sin(nextAngle)) * radius + Vector3.up * (height + 0.03f);
			links[i].position = pos;
			// i % 4 < 2 alternates the twist between consecutive links of the same ring, since the
			// rings interleave by parity.
			links[i].rotation = Quaternion.LookRotation((next - pos).normalized) * Quaternion.Euler(0f, 0f, (i % 4 < 2) ? 0f : 90f);
			links[i].localScale = Vector3.one * fade;
		}
	}
}
