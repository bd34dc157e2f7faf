using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// ========================================================================
// Bungee gum - a sticky strand shot from the wand's tip to the hit point.
//
// The strand shoots out over a short moment, sticks to whatever it hit and
// follows it, wobbling and sagging as it settles. It lets go in a burst of
// bits once the caster is close to the anchor or its time has run out.
// ========================================================================

internal sealed class BungeeGumFx : MonoBehaviour
{
	private const int Points = 20;
	private Spell spell;
	private Transform caster;
	private Transform target;
	private Vector3 localAnchor;
	private Vector3 worldAnchor;
	private float maxTime;
	private float t;
	private float endAt = -1f;

	private readonly Vector3[] pts = new Vector3[Points];
	private LineRenderer strand, glow;
	private Transform blob;
	private Transform handBlob;
	private ParticleSystem bits;
	private Vector3 wobbleAxis;

	public void Init(Spell spell, Transform caster, Vector3 point, Transform target, float maxTime)
	{
		this.spell = spell;
		this.caster = caster;
		this.target = target;
		// Kept between 0.5 and 5 seconds whatever the caller passes.
		this.maxTime = Mathf.Clamp(maxTime, 0.5f, 5f);
		worldAnchor = point;
		if (target != null)
		{
			// Stored in the target's local space, so the anchor follows the target as it moves and
			// turns. Without a target it stays at the world point.
			localAnchor = target.InverseTransformPoint(point);
		}
		strand = Fx.NewLine(transform, "strand");
		// Smooth rope, not a segmented chain: a couple of corner verts round
		// the joints.
		strand.positionCount = Points;
		strand.numCornerVertices = 2;
		glow = Fx.NewLine(transform, "glow");
		glow.sharedMaterial = Fx.SoftLine;
		glow.positionCount = Points;
		blob = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.3f, 0.22f, 0.3f), Vector3.zero, Fx.GumSolid).transform;
		handBlob = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.13f, Vector3.zero, Fx.GumSolid).transform;
		bits = Fx.NewParticles(transform, "bits", 80, 0.9f);
		// The wobble runs sideways across the line of the shot.
		Vector3 d = point - Hand();
		// The cross product with up is zero for a vertical shot, so the fallback below sets a
		// sideways axis.
		wobbleAxis = Vector3.Cross(d.sqrMagnitude > 1e-4f ? d.normalized : Vector3.forward, Vector3.up);
		if (wobbleAxis.sqrMagnitude < 1e-3f)
		{
			wobbleAxis = Vector3.right;
		}
		wobbleAxis.Normalize();
		Step();
	}

	private Vector3 Anchor => target != null ? target.TransformPoint(localAnchor) : worldAnchor;

	private Vector3 Hand()
	{
		// The wand's tip, not the chest - the strand follows the rod itself.
		if (spell != null && PokeAim.WandTip(spell, out Vector3 tip))
		{
			return tip;
		}
		return caster != null ? caster.position + Vector3.up * 1.2f : worldAnchor;
	}

	private void Update()
	{
		t += Time.deltaTime;
		if (caster == null)
		{
			Destroy(gameObject);
			return;
		}
		// Let go once the caster has reached the anchor, or when time is up.
		if (endAt < 0f)
		{
			// && binds tighter than ||. It lets go either when close after 0.24 s (0.1 s after
			// landing, so a near hit is still seen) or after 0.14 + maxTime.
			if (t > 0.14f + 0.1f && Vector3.Distance(caster.position + Vector3.up, Anchor) < 2.4f
				|| t > 0.14f + maxTime)
			{
				Snap();
			}
		}
		else if (t > endAt + 0.6f)
		{
			// Destroyed 0.6 s after letting go; the visible fade has ended by 0.2 s.
			Destroy(gameObject);
			return;
		}
		Step();
	}

	private void Snap()
	{
		endAt = t;
		// A puff of bits where it let go - the bungee coming off, not failing.
		Vector3 p = Anchor;
		for (int i = 0; i < 18; i++)
		{
			Fx.Emit(bits, p, Random.onUnitSphere * Random.Range(1.5f, 4f), Random.Range(0.06f, 0.15f), Random.Range(0.3f, 0.6f), Fx.GumPink);
		}
	}

	// Out, then back onto the hand once it lets go.
	private void Step()
	{
		Vector3 hand = Hand();
		Vector3 anchor = Anchor;
		// The shot: out to the anchor over 0.14 s on an ease-out.
		float u = Mathf.Clamp01(t / 0.14f);
		// Ease-out, e.g. t = 0.07 gives u = 0.5, then 0.75.
		u = 1f - (1f - u) * (1f - u);
		Vector3 arc = Vector3.Lerp(hand, anchor, u);

		// Let-go pulls the hand end along the strand onto the anchor.
		float letGo = endAt < 0f ? 0f : Mathf.Clamp01((t - endAt) / 0.12f);
		// Over 0.12 s the hand end slides along the strand onto the anchor.
		Vector3 to = Vector3.Lerp(hand, anchor, letGo);

		// Once stuck, the wobble dies away and the sag tightens up.
		float since = Mathf.Max(0f, t - 0.14f);
		// Before landing the wiggle is a fixed 0.12. After landing it is 0.3·e^(-6s), about 0.015
		// half a second later.
		float wiggle = (t < 0.14f ? 0.12f : 0.3f * Mathf.Exp(-since * 6f)) * (1f - letGo);
		float slack = Mathf.Lerp(0.35f, 0.04f, Mathf.Clamp01(since / 0.25f)) * (1f - letGo);

		for (int i = 0; i < Points; i++)
		{
			float f = i / (float)(Points - 1);
			// Zero at both ends, so the wobble and sag never move the hand or anchor points.
			float k = Mathf.Sin(f * Mathf.PI);
			Vector3 p = Vector3.Lerp(to, arc, f);
			p += wobbleAxis * Mathf.Sin(f * Mathf.PI * 3f + t * 40f) * wiggle * k;
			p += Vector3.down * slack * k;
			pts[i] = p;
		}
		strand.SetPositions(pts);
		glow.SetPositions(pts);
		// Stays at 1 until the let-go, then falls to 0 over 0.2 s.
		float fade = 1f - Mathf.Clamp01((t - Mathf.Max(0f, endAt)) / 0.2f) * (endAt < 0f ? 0f : 1f);
		// The free rope is thin; it thickens as it binds.
		float width = Mathf.Lerp(0.07f, 0.11f, Mathf.Clamp01((t - 0.14f) / 0.3f));
		Fx.SetLine(strand, Fx.GumPink, fade, width);
		Fx.SetLine(glow, new Color(1f, 0.6f, 0.85f, 1f), 0.35f * fade, width * 3f);
		blob.position = arc;
		blob.gameObject.SetActive(fade > 0.05f);
		handBlob.position = to;
		handBlob.gameObject.SetActive(fade > 0.05f);
	}
}
