/*
 * Flies an aura orb from its start point toward an end point at a fixed speed. While it still has
 * a live NPC to follow, the end point is refreshed to that NPC's center every frame. In flight,
 * each frame moves the orb, pulses its size, redraws three random arcs and emits trail sparks. On
 * arrival, or after 8s, the orb, arcs and light are removed, the trail stops emitting, and the
 * impact sound and a burst play. The object then lingers 1.2s before destroying itself, and round
 * start or end removes it earlier.
 */
using BepInEx;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Aura Sphere fx: a blue-white orb that travels toward its target (tracking a live NPC's center when
// still following), leaving trailing sparks and a few flickering electric arcs; burst on impact.
internal class LucarioSphereFx : MonoBehaviour
{
	private Vector3 pos;
	private Vector3 end;
	private Transform target;
	private NpcBehaviour npc;
	private float speed;
	private EventReference impact;
	private Transform orb;
	private ParticleSystem trail;
	private LineRenderer[] arcs;
	private float t;
	private bool done;

	public void Init(Vector3 from, Vector3 end, Transform target, NpcBehaviour npc, float speed, EventReference impact)
	{
		pos = from;
		this.end = end;
		this.target = target;
		this.npc = npc;
		// Speed is held at no less than 1 unit per second.
		this.speed = Mathf.Max(1f, speed);
		this.impact = impact;
		transform.position = from;
		orb = new GameObject("orb").transform;
		orb.SetParent(transform, false);
		Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.35f, Vector3.zero, OwnedMaterials.Own(this, Fx.Tinted(Fx.LucarioCore)));
		// The blue aura: a larger translucent shell around the bright core.
		Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.6f, Vector3.zero, OwnedMaterials.Own(this, Fx.Tinted(new Color(0.3f, 0.6f, 1f, 0.4f))));
		arcs = new LineRenderer[3];
		for (var i = 0; i < arcs.Length; i++)
		{
			arcs[i] = Fx.NewLine(transform, "arc" + i);
			arcs[i].sharedMaterial = Fx.SoftLine;
			arcs[i].positionCount = 6;
		}
		trail = Fx.NewParticles(transform, "trail", 300);
		CharizardKitFx.AddLight(gameObject, Fx.LucarioBlue);
		RoundEvents.Started += Kill;
		RoundEvents.Ended += Kill;
	}

	private void Kill() { if (this != null) { Destroy(gameObject); } }

	private void Update()
	{
		t += Time.deltaTime;
		// After impact: linger for a beat, then remove.
		if (done)
		{
			if (t > 1.2f)
			{
				Destroy(gameObject);
			}
			return;
		}
		// Once the NPC is killed or missing, end keeps the last center it was given, and the orb
		// finishes the flight there.
		if (target != null && npc != null && !npc.IsKilled)
		{
			end = npc.CenterPosition;
		}
		var remaining = end - pos;
		var step = speed * Time.deltaTime;
		// Arrival counts when the orb is within 0.6 or within one step of the end, so it never
		// steps past the point; for example, at speed 10 and 60fps the step is about 0.17, so 0.6
		// decides.
		if (remaining.magnitude <= Mathf.Max(0.6f, step) || t > 8f)
		{
			done = true;
			// The clock is reset so the 1.2s linger counts from impact.
			t = 0f;
			if (orb != null)
			{
				Destroy(orb.gameObject);
			}
			foreach (var arc in arcs)
			{
				if (arc != null)
				{
					Destroy(arc.gameObject);
				}
			}
			var light = GetComponent<Light>();
			if (light != null)
			{
				light.enabled = false;
			}
			// Emission stops, but sparks already emitted keep playing out during the linger.
			trail.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			Fx.PlaySound(impact, end);
			CharizardKitFx.Burst(end, 1.5f, Fx.LucarioCore, Fx.LucarioBlue, 60);
			return;
		}
		// The orb moves a full step along the straight line to the current end, so it turns at
		// once when a followed NPC moves.
		pos += remaining.normalized * step;
		transform.position = pos;
		if (orb != null)
		{
			orb.localScale = Vector3.one * (1f + 0.1f * Mathf.Sin(t * 30f));
		}
		// Flickering electric arcs around the orb.
		for (var a = 0; a < arcs.Length; a++)
		{
			var line = arcs[a];
			var dir = Random.onUnitSphere;
			for (var i = 0; i < line.positionCount; i++)
			{
				// Arc points run from 0.15 to 0.4 out from the orb along one random direction,
				// with up to 0.08 jitter each, and are re-randomised every frame.
				var f = i / (float)(line.positionCount - 1);
				line.SetPosition(i, pos + dir * (0.15f + f * 0.25f) + Random.insideUnitSphere * 0.08f);
			}
			Fx.SetLine(line, Fx.LucarioCore, 0.9f, 0.03f);
		}
		for (var i = 0; i < 3; i++)
		{
			// Sparks are thrown backward against the direction of travel, which draws the trail
			// behind the orb.
			Fx.Emit(trail, pos + Random.insideUnitSphere * 0.15f, -remaining.normalized * 0.5f + Random.insideUnitSphere * 0.3f, Random.Range(0.1f, 0.22f), 0.35f, Random.value < 0.5f ? Fx.LucarioBlue : Fx.LucarioDeep);
		}
	}

	private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
}
