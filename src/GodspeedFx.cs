using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Lightning wearing the body.
//
// Follows the caster for the skill's duration: jagged arcs crackle around the
// body, a bolt now and then strikes the ground, and afterimages trail behind
// while moving fast. One effect per caster; casting again only extends it.
internal sealed class GodspeedFx : MonoBehaviour
{
	/// <summary>
	/// Static and keyed by caster transform, so at most one effect is registered per caster.
	/// </summary>
	private static readonly Dictionary<Transform, GodspeedFx> Active =
		new Dictionary<Transform, GodspeedFx>();

	private const int Arcs = 5;
	private Transform caster;
	private float until;
	private float t;
	private float nextJitter;
	private float nextGhost;
	private float nextGround;
	private Vector3 lastPos;
	private List<LineRenderer> arcs = new List<LineRenderer>();
	private LineRenderer groundArc;
	private float groundUntil;
	private Vector3[] pts = new Vector3[7];
	private Light glow;
	private ParticleSystem sparks;

	// Starts the effect on a caster, or extends the one already running.
	public static void Begin(Spell spell, Transform caster, float duration, EventReference zap)
	{
		// A destroyed effect compares equal to null in Unity, so a stale entry falls through and
		// is replaced.
		if (Active.TryGetValue(caster, out GodspeedFx cur) && cur != null)
		{
			// Max keeps a shorter recast from cutting a longer running effect short.
			cur.until = Mathf.Max(cur.until, Time.time + duration);
			return;
		}
		GodspeedFx fx = new GameObject("MOD_Godspeed").AddComponent<GodspeedFx>();
		fx.caster = caster;
		fx.until = Time.time + duration;
		fx.lastPos = caster.position;
		Active[caster] = fx;
		fx.Build();
		Fx.PlaySound(zap, caster.position + Vector3.up);
		// An arc from above the head down onto the chest.
		Fx.Zap(caster.position + Vector3.up * 2.6f, caster.position + Vector3.up);
	}

	// Arcs, light and sparks over the caster for its lifetime.
	private void Build()
	{
		// Five independent arcs, not one scribble drifting off the body: a
		// shock jumps from point to point, it does not hold still around you.
		for (int i = 0; i < Arcs; i++)
		{
			LineRenderer l = Fx.NewLine(transform, "arc");
			l.sharedMaterial = Fx.SoftLine;
			// Each arc copies the shared 7-point buffer on SetPositions, so one buffer serves all
			// arcs.
			l.positionCount = pts.Length;
			arcs.Add(l);
		}
		// One that drops to the GROUND, now and then.
		groundArc = Fx.NewLine(transform, "groundArc");
		groundArc.sharedMaterial = Fx.SoftLine;
		groundArc.positionCount = pts.Length;
		GameObject go = new GameObject("glow");
		go.transform.SetParent(transform, false);
		glow = Fx.AddLight(go, Fx.GodspeedBlue, 4.5f);
		sparks = Fx.NewParticles(transform, "sparks", 200, 0.4f);
		// An opening burst of sparks around the caster.
		for (int i = 0; i < 30; i++)
		{
			Fx.Emit(sparks, caster.position + Vector3.up * Random.Range(0.2f, 1.8f),
				Random.onUnitSphere * Random.Range(2f, 5f), Random.Range(0.04f, 0.1f),
				Random.Range(0.2f, 0.5f), Random.value < 0.5f ? Fx.GodspeedBlue : Color.white);
		}
	}

	private void Update()
	{
		t += Time.deltaTime;
		if (caster == null)
		{
			Destroy(gameObject);
			return;
		}
		float left = until - Time.time;
		if (left < -0.5f)
		{
			Destroy(gameObject);
			return;
		}
		// Stays at 1 while time remains, then falls linearly to 0 at half a second past the end,
		// when the object is destroyed.
		float fade = Mathf.Clamp01(left / 0.5f + 1f);
		Vector3 p = caster.position;
		// Horizontal speed only, so jumping and falling do not trigger afterimages. A near-zero
		// frame time gives 0 instead of dividing.
		float speed = Time.deltaTime > 1e-4f
			? new Vector2(p.x - lastPos.x, p.z - lastPos.z).magnitude / Time.deltaTime : 0f;
		lastPos = p;

		// Rescribble every 50ms - fast enough to look electric, slow enough not
		// to stutter.
		if (Time.time >= nextJitter)
		{
			nextJitter = Time.time + 0.05f;
			foreach (LineRenderer arc in arcs)
			{
				Vector3 from = p + Vector3.up * Random.Range(0.15f, 1.85f)
					+ Flat(Random.insideUnitCircle) * 0.45f;
				Vector3 to = from + Random.onUnitSphere * Random.Range(0.35f, 0.8f);
				Fx.Jagged(pts, from, to, 0.12f);
				arc.SetPositions(pts);
				Fx.SetLine(arc, Random.value < 0.5f ? Fx.GodspeedBlue : Color.white,
					Random.Range(0.6f, 1f) * fade, Random.Range(0.03f, 0.06f));
			}
		}
		// The ground strike, now and then: a flash of 0.08 s at a random moment
		// reads as a discharge rather than a beam.
		if (Time.time >= nextGround)
		{
			// The next strike comes 0.4–0.9 s later, and each one is visible for 0.08 s.
			nextGround = Time.time + Random.Range(0.4f, 0.9f);
			groundUntil = Time.time + 0.08f;
			Vector3 from = p + Vector3.up * Random.Range(0.6f, 1.4f);
			Vector3 to = p + Flat(Random.insideUnitCircle.normalized) * Random.Range(1f, 2f);
			Fx.Jagged(pts, from, to, 0.25f);
			groundArc.SetPositions(pts);
		}
		groundArc.enabled = Time.time < groundUntil;
		Fx.SetLine(groundArc, Color.white, 0.9f * fade, 0.05f);
		if (glow != null)
		{
			glow.transform.position = p + Vector3.up;
			glow.intensity = (1.8f + Random.Range(0f, 1.4f)) * fade;
		}
		if (sparks != null && Random.value < 0.6f)
		{
			Fx.Emit(sparks, p + Vector3.up * Random.Range(0.1f, 1.8f) + Flat(Random.insideUnitCircle) * 0.4f,
				Random.insideUnitSphere * 1.5f, Random.Range(0.03f, 0.08f), Random.Range(0.15f, 0.35f),
				Random.value < 0.5f ? Fx.GodspeedBlue : Color.white);
		}
		// Afterimages while it is actually moving, so the speed has something
		// to live in.
		if (speed > 3.5f && Time.time >= nextGhost && fade > 0.5f)
		{
			nextGhost = Time.time + 0.12f;
			Fx.Afterimage(caster, p, new Color(0.55f, 0.8f, 1f, 1f), 0.3f, 0.35f, Vector3.zero);
		}
	}

	private static Vector3 Flat(Vector2 v)
	{
		return new Vector3(v.x, 0f, v.y);
	}

	private void OnDestroy()
	{
		// Removes only its own entry, so a newer effect on the same caster stays registered.
		if (caster != null && Active.TryGetValue(caster, out GodspeedFx cur) && cur == this)
		{
			Active.Remove(caster);
		}
	}
}
