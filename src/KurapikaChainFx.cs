using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Chain fx: a row of link quads from the caster's hand to a point in the world (or to an NPC or pawn,
// when followId is set). The chain extends, holds, then retracts; when burst is set, sparks fire at the
// far end the moment the chain is fully out. The far end can carry a spike or a ball.
internal class KurapikaChainFx : FriezaKitFx
{
	public enum End { None, Spike, Ball }

	private const float LinkSize = 0.2f;
	private readonly List<Transform> links = new();
	private Pawn caster;
	private Vector3 to;
	private uint followId;
	private float extend, hold, retract;
	private Transform tip;
	private Color sparkColor;
	private bool burst, burstDone;
	private Vector3 lastFrom;

	public void Init(Pawn caster, Vector3 to, uint followId, End end, float extend, float hold, float retract, Material mat, Color sparkColor, bool burst)
	{
		this.caster = caster;
		this.to = to;
		this.followId = followId;
		// The 0.02s floor keeps the reach division below from dividing by zero; hold is not
		// clamped.
		this.extend = Mathf.Max(0.02f, extend);
		this.hold = hold;
		this.retract = Mathf.Max(0.02f, retract);
		this.sparkColor = sparkColor;
		this.burst = burst;
		// With no caster, the chain starts at the target itself.
		lastFrom = caster != null ? Bones.Hand(caster) : to;
		Begin(this.extend + hold + this.retract);
		// link count follows the line's length, so retraction isn't a row of links stacked at the hand.
		var linkCount = Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(lastFrom, to) / (LinkSize * 0.8f)), 2, 60);
		// Links are spaced at 0.8 of their size so neighbours overlap: a 4-unit line gives 4 /
		// 0.16 = 25 links. The count is clamped to 2..60, so past 9.6 units it stops growing.
		for (var i = 0; i < linkCount; i++)
		{
			links.Add(Fx.KurapikaLink(transform, mat, LinkSize));
		}
		tip = new GameObject("tip").transform;
		tip.SetParent(transform, false);
		if (end == End.Spike)
		{
			FriezaKit.Part(tip, PrimitiveType.Cube, new Vector3(0f, 0f, 0.12f), new Vector3(0.05f, 0.05f, 0.3f), new Vector3(0f, 0f, 45f), mat);
			FriezaKit.Part(tip, PrimitiveType.Cube, new Vector3(0f, 0f, 0.12f), new Vector3(0.12f, 0.02f, 0.18f), Vector3.zero, mat);
		}
		else if (end == End.Ball)
		{
			FriezaKit.Part(tip, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.16f, Vector3.zero, mat);
		}
	}

	private Vector3 Target()
	{
		// Zero means a fixed point. An NPC id is tried before a pawn id. If neither is found, the
		// chain goes back to the original point.
		if (followId != 0)
		{
			var npc = FriezaKit.Npc(followId);
			if (npc != null)
			{
				return npc.CenterPosition;
			}
			var pawn = SakuraHeal.PawnById(followId);
			if (pawn != null)
			{
				return pawn.transform.position + Vector3.up;
			}
		}
		return to;
	}

	protected override void Tick(float k)
	{
		// If the caster disappears mid-effect, the chain stays anchored at the last hand position
		// seen.
		var from = (caster != null ? Bones.Hand(caster) : lastFrom);
		lastFrom = from;
		var target = Target();
		// extend, hold, then retract.
		float reach;
		if (t < extend)
		{
			// E.g. extend 0.3s at t 0.15s gives reach 0.5.
			reach = t / extend;
		}
		else if (t < extend + hold)
		{
			reach = 1f;
		}
		else
		{
			reach = 1f - (t - extend - hold) / retract;
		}
		reach = Mathf.Clamp01(reach);
		// The moment the chain is fully out is the catch moment.
		if (reach >= 1f && !burstDone)
		{
			// Set even when burst is off, so this runs only once however long the chain stays
			// fully out.
			burstDone = true;
			if (burst)
			{
				FriezaKitBurst.At(target, 0.5f, sparkColor);
			}
		}
		var tipPos = Vector3.Lerp(from, target, reach);
		// Each bead: place and orient along the run.
		var dir = target - from;
		// LookRotation needs a non-zero direction; this covers a target sitting on the hand.
		if (dir.sqrMagnitude < 0.0001f)
		{
			dir = Vector3.forward;
		}
		var rot = Quaternion.LookRotation(dir.normalized);
		var inAir = Vector3.Distance(from, tipPos);
		// Shown links match the tip's distance, capped at the count built in Init, because a
		// followed target can move farther away than at start.
		var visible = Mathf.Min(links.Count, Mathf.CeilToInt(inAir / (LinkSize * 0.8f)));
		for (var i = 0; i < links.Count; i++)
		{
			var on = i < visible;
			if (links[i].gameObject.activeSelf != on)
			{
				links[i].gameObject.SetActive(on);
			}
			if (!on)
			{
				continue;
			}
			// With one visible link, f is 0 instead of a division by zero.
			var f = (visible <= 1) ? 0f : i / (float)(visible - 1);
			// A slight downward sag that straightens as the chain reaches full length.
			var sag = Vector3.down * Mathf.Sin(f * Mathf.PI) * 0.15f * (1f - reach);
			links[i].position = Vector3.Lerp(from, tipPos, f) + sag;
			// Alternate 90-degree twist so the row reads as links, not a rigid bar.
			links[i].rotation = rot * Quaternion.Euler(0f, 0f, (i % 2 == 0) ? 0f : 90f);
		}
		tip.position = tipPos;
		tip.rotation = rot;
	}
}
