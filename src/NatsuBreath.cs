using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// ========================================================================
// Fire effects: a sweeping pair of wings, a flame drawn into a mouth, and a
// body peeling into flame.
//
// The caster's first person is kept clear: the peeling leaves are hidden
// there and only a thin flame is drawn low around the body.
// ========================================================================

internal sealed class NatsuWingFx : EdwardKitFx
{
	private Transform caster;
	private Vector3 at;
	private float yaw, range, half;
	private LineRenderer left, right;
	private ParticleSystem fire;
	private EventReference impact;
	private bool sounded;

	public void Init(Transform caster, Vector3 at, float yaw, float range, float half, EventReference impact)
	{
		Hook();
		this.caster = caster;
		this.at = at;
		this.yaw = yaw;
		this.range = range;
		this.half = half;
		this.impact = impact;
		life = 0.9f;
		left = Line("left", 16, false, null);
		right = Line("right", 16, false, null);
		fire = Fx.NewParticles(transform, "fire", 600, -0.3f);
	}

	protected override void Tick(float k)
	{
		// Falls back to the stored cast point once the caster is destroyed, so the wings finish
		// drawing where they started.
		Vector3 centre = (caster != null ? caster.position : at) + Vector3.up * 1.1f;
		// The fan spreads wide, then folds in towards a slash.
		float sweep = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.35f));
		Wing(left, centre, -1f, sweep);
		Wing(right, centre, 1f, sweep);
		// Plays only once, at the first tick past 0.2 s. It is placed half the range out along the
		// yaw, e.g. 3 units ahead for a range of 6.
		if (!sounded && t > 0.2f)
		{
			sounded = true;
			Fx.PlaySound(impact, centre + Quaternion.Euler(0f, yaw, 0f) * Vector3.forward * range * 0.5f);
		}
	}

	// One wing is an arc drawn over the ground, bending at the tip and lifting
	// in the middle. It is turned by the given yaw.
	private void Wing(LineRenderer lr, Vector3 c, float side, float sweep)
	{
		if (lr == null)
		{
			return;
		}
		// Spread angle opens from the body axis outwards, then folds inwards.
		float a = Mathf.Lerp(side * (half + 40f), side * 5f, sweep);
		Vector3 axis = Quaternion.Euler(0f, yaw + a, 0f) * Vector3.forward;
		int n = lr.positionCount;
		for (int i = 0; i < n; i++)
		{
			// Runs from 0 at the body to 1 at the tip. It needs at least two positions; Init gives
			// 16.
			float f = i / (float)(n - 1);
			// The wing curves back towards the body axis and lifts in the middle.
			Vector3 dir = Quaternion.Euler(0f, -side * f * 25f, 0f) * axis;
			// The tip lands at the full range. The lift is 0 at both ends and peaks at 0.4 at the
			// midpoint.
			Vector3 p = c + dir * range * f + Vector3.up * Mathf.Sin(f * Mathf.PI) * 0.4f;
			lr.SetPosition(i, p);
			// Only every third point sheds flame, and only for the first 0.45 s. With 16 points
			// that is points 0, 3 … 15, six per wing per tick.
			if (fire != null && t < 0.45f && i % 3 == 0)
			{
				// The wing sheds flame along its length.
				Fx.Emit(fire, p, Vector3.up * Random.Range(0.5f, 2f) + Random.insideUnitSphere * 0.5f,
					Random.Range(0.2f, 0.45f), 0.45f, NatsuFx.Flame(false));
			}
		}
		// Fully opaque until 0.35 s and gone by 0.75 s, before the 0.9 s life ends.
		float fade = 1f - Mathf.Clamp01((t - 0.35f) / 0.4f);
		Fx.SetLine(lr, RoyFx.Flame, fade, 0.35f * fade);
	}
}

internal sealed class NatsuEatFx : EdwardKitFx
{
	private Pawn pawn;
	private Vector3 at;
	private ParticleSystem fire;
	private bool gulped;

	public void Init(Pawn pawn, Vector3 at)
	{
		Hook();
		this.pawn = pawn;
		this.at = at;
		life = 1.3f;
		fire = Fx.NewParticles(transform, "fire", 400, 0f);
	}

	protected override void Tick(float k)
	{
		// The mouth sits just below the pawn's look origin.
		Vector3 mouth = pawn != null ? pawn.LookOrigin - Vector3.up * 0.15f : at + Vector3.up * 1.5f;
		if (fire != null && t < 0.8f)
		{
			for (int i = 0; i < 8; i++)
			{
				// A reverse flame: it is SUCKED in, from all around, aimed at
				// the mouth - the mirror of the wing's outward flame.
				Vector3 offset = Random.onUnitSphere;
				// Maps the height into [-0.2, 0.2], so flame comes from a flat band around the
				// mouth rather than from above or below. It is normalised afterwards, so the
				// distance is still 2–3.5.
				offset.y = Mathf.Abs(offset.y) * 0.4f - 0.2f;
				Vector3 from = mouth + offset.normalized * Random.Range(2f, 3.5f);
				// Dividing by 0.4 means the straight-line part of the velocity covers the distance
				// in 0.4 s.
				Vector3 pull = (mouth - from) / 0.4f;
				// The flame spirals in rather than driving straight at the
				// mouth.
				Vector3 spin = Vector3.Cross(Vector3.up, mouth - from);
				Vector3 v = pull + spin.normalized * 1.5f;
				Fx.Emit(fire, from, v, Random.Range(0.12f, 0.3f), 0.4f, NatsuFx.Flame(false));
			}
		}
		if (!gulped && t >= 0.85f)
		{
			gulped = true;
			// ...and there is a swallow at the mouth once the fire has arrived.
			EdwardKitPuff.At(mouth, 16, 1.2f, 0.05f, 0.5f, NatsuFx.Gold, RoyFx.Core, -0.3f, default);
		}
	}
}

// The BODY smearing apart: the caster becomes flame for the skill's length,
// with leaves of skin peeling off around it.
internal sealed class NatsuForceFx : EdwardKitFx
{
	private Pawn pawn;
	private ParticleSystem fire;
	private Light glow;

	// Leaves that orbit and unwind around the body.
	private readonly List<Transform> scales = new List<Transform>();

	public void Init(Pawn pawn, float seconds)
	{
		Hook();
		this.pawn = pawn;
		// At least 0.5 s. With life 0.5 the 0.6 s fade window covers the whole effect, so it
		// starts at about 0.83 instead of 1.
		life = Mathf.Max(0.5f, seconds);
		fire = Fx.NewParticles(transform, "fire", 500, -0.4f);
		Material scale = EdwardKitMat.Solid(NatsuFx.Scale, 1.4f);
		// A veil of scales, not one ribbon each side: ten thin leaves,
		// scattered along both sides and unwinding, read as the SKIN coming off.
		for (int i = 0; i < 10; i++)
		{
			GameObject p = Shape(transform, PrimitiveType.Cube, Vector3.zero,
				new Vector3(0.12f, 0.02f, 0.16f), new Vector3(0f, 45f, 0f), scale);
			if (p != null)
			{
				scales.Add(p.transform);
			}
		}
		// Reads pawn.transform, so Init needs a live pawn even though Tick checks for null.
		glow = RoyFx.Glow(transform, pawn.transform.position + Vector3.up, RoyFx.Flame, 6f, 2f);
		RoyFx.Burst(fire, pawn.transform.position + Vector3.up, 1.5f, 60);
	}

	protected override void Tick(float k)
	{
		// Removes the effect early when the pawn is gone or dead, instead of waiting out its life.
		if (pawn == null || pawn.IsDead)
		{
			Destroy(gameObject);
			return;
		}
		Transform b = pawn.transform;
		// The whole effect FADES over the last 0.6 s instead of cutting.
		float fade = 1f - Mathf.Clamp01((t - (life - 0.6f)) / 0.6f);
		// In first person the leaves are hidden and the flame stays low.
		bool fp = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);

		// Ten leaves of skin, alternating sides and stacked up the body, each
		// orbiting its own spot: the body PEELS.
		for (int i = 0; i < scales.Count; i++)
		{
			Transform leaf = scales[i];
			if (leaf == null)
			{
				continue;
			}
			float side = i % 2 == 0 ? 1f : -1f;
			float phase = t * 4f + i * 1.3f;
			// The i / 2 is integer division, so each left/right pair shares a height. Leaves 0–1
			// sit at 0.9 and leaves 8–9 at 1.38.
			Vector3 onBody = b.position + Vector3.up * (0.9f + i / 2 * 0.12f)
				+ b.right * side * 0.38f;
			leaf.position = onBody + new Vector3(Mathf.Cos(phase), Mathf.Sin(phase * 0.7f) * 0.3f, Mathf.Sin(phase)) * 0.22f;
			leaf.rotation = Quaternion.Euler(t * 200f + i * 30f, phase * Mathf.Rad2Deg, 0f);
			// Hidden in first person and once nearly faded.
			leaf.gameObject.SetActive(!fp && fade > 0.05f);
		}

		if (glow != null)
		{
			glow.transform.position = b.position + Vector3.up;
			glow.intensity = 2f * fade * (0.85f + Mathf.PerlinNoise(t * 5f, 0) * 0.3f);
		}

		// A steady licking flame over the body, thinner and lower in first
		// person.
		if (fire != null && fade > 0.05f)
		{
			int n = fp ? 2 : 5;
			for (int i = 0; i < n; i++)
			{
				Vector3 p = b.position + new Vector3(Random.Range(-0.35f, 0.35f), Random.Range(0.1f, 1.7f), Random.Range(-0.35f, 0.35f));
				if (fp)
				{
					// First person draws 2 particles instead of 5, in a wider but lower box (up to
					// 0.6) that stays out of view.
					p = b.position + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(0.05f, 0.6f), Random.Range(-0.5f, 0.5f));
				}
				Fx.Emit(fire, p, Vector3.up * Random.Range(1f, 2.5f), Random.Range(0.12f, 0.3f), 0.45f, NatsuFx.Flame(true));
			}
		}
	}
}
