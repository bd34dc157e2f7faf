/*
 * Implements five instant-cast spells whose gameplay runs only on the server: a short teleport, a
 * travelling slash, a box that holds its contents and then crushes them, a dash-cut with delayed
 * hits, and a frontal cone strike that can freeze monsters. Each spell reads aim through
 * PokeAim.Get and bounds its config values. It then teleports or strikes through Combat or LawKit,
 * and calls RpcPlayEffect with its own effect code. The matching UserCode override unpacks
 * parameters packed into the Quaternion argument and plays Fx visuals, passing any other code to
 * the base. Getsuga and Kurohitsugi hand their timed work to short-lived runner MonoBehaviours
 * that destroy themselves when finished or when the server is no longer active.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using FMOD.Studio;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
public class BleachFlashStepSpell : Spell
{
	/// <summary>
	/// Cast to SpellEffectType when sent; the RPC override below compares against it to pick the
	/// flash-step visual over the base handling.
	/// </summary>
	private const int FlashStepEffect = Fx.FlashStepCode;

	public override bool IsInstantCast
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Fills spellData from SpellDataStore before base.Awake runs, so the base sees the data; the
	/// other spells in this file repeat this pattern.
	/// </summary>
	protected override void Awake()
	{
		if (this.spellData == null)
		{
			this.spellData = SpellDataStore.Get(this);
		}
		base.Awake();
	}

	public override void OnSpellActivate()
	{
		base.OnSpellActivate();
		// Gameplay is server-side only; clients learn of the cast solely through the RPC.
		if (!NetworkServer.active || this.casterPawn == null)
		{
			return;
		}
		try
		{
			Vector3 vector = this.casterPawn.transform.position;
			Vector3 origin;
			Vector3 vector2;
			PokeAim.Get(this.casterPawn, out origin, out vector2);
			Vector3 dir = DomainHelpers.Flat(vector2);
			// Distance is held to 1–30 m whatever the config says.
			Vector3 vector3 = BleachFlashStepSpell.Destination(this.casterPawn.transform, vector, dir, Mathf.Clamp(Cfg.FlashStepDistance.Value, 1f, 30f));
			// 0.36 is 0.6 squared, so a destination under 0.6 m away counts as blocked; the charge
			// is given back, at least 1 and capped at MaxCharges.
			if ((vector3 - vector).sqrMagnitude < 0.36f)
			{
				this.SetCurrentCharges(Mathf.Min(this.MaxCharges, this.currentCharges + Mathf.Max(1, this.spellData.chargePerCast)));
				Plugin.Log.LogInfo((object)"Flash Step: there's a wall right in front of you, charge returned.");
			}
			else
			{
				this.casterPawn.SvTeleport(vector3, false, true);
				// The rotation slot carries the start position (w = 0), not a rotation; the
				// override reads x, y, z back as the point the step began from.
				this.RpcPlayEffect((SpellEffectType)FlashStepEffect, vector3, new Quaternion(vector.x, vector.y, vector.z, 0f));
				Plugin.Log.LogInfo((object)string.Format("Flash Step: {0:0.#}m.", Vector3.Distance(vector, vector3)));
			}
		}
		catch (Exception ex)
		{
			Plugin.Log.LogError((object)("Flash Step failed: " + ((ex != null) ? ex.ToString() : null)));
		}
	}

	/// <summary>
	/// Finds free distance from 1 m above start, keeps 0.4 m from any hit, then backs off in 0.5 m
	/// steps (at most 10, so 5 m) while an NPC or pawn stands there, and finally snaps down to a
	/// floor within 2.5 m. Example: distance 10, free 6 → 5.6; one occupied check → 5.1.
	/// </summary>
	private static Vector3 Destination(Transform root, Vector3 start, Vector3 forward, float distance)
	{
		float num = Combat.FreeDistance(start + Vector3.up, forward, distance, 0.3f, root);
		if (num < distance)
		{
			// The margin applies only when something was hit; an unobstructed cast travels the
			// full distance.
			num = Mathf.Max(0f, num - 0.4f);
		}
		Vector3 vector = start + forward * num;
		for (int i = 0; i < 10; i++)
		{
			// The occupancy capsule is tested at body height, 0.9 m above the candidate point.
			if (num <= 0.3f || !BleachFlashStepSpell.Occupied(vector + Vector3.up * 0.9f, root))
			{
				break;
			}
			num -= 0.5f;
			vector = start + forward * Mathf.Max(0f, num);
		}
		Vector3 vector2 = vector + Vector3.up;
		Vector3 vector3 = Combat.FloorBelow(vector2, root, 2.5f);
		// When FloorBelow hands back the probe point unchanged, the unsnapped point is used as the
		// destination.
		if (!(vector3 != vector2))
		{
			return vector;
		}
		return vector3;
	}

	/// <summary>
	/// Tests a 0.3 m-radius capsule reaching 0.5 m above and below the point, ignoring triggers.
	/// Only colliders under an NpcBehaviour or Pawn count, and the caster's own hierarchy is
	/// skipped; walls are left to FreeDistance in Destination.
	/// </summary>
	private static bool Occupied(Vector3 at, Transform self)
	{
		int num = Physics.OverlapCapsuleNonAlloc(at + Vector3.down * 0.5f, at + Vector3.up * 0.5f, 0.3f, BleachFlashStepSpell.Near, -1, QueryTriggerInteraction.Ignore);
		for (int i = 0; i < num; i++)
		{
			Collider collider = BleachFlashStepSpell.Near[i];
			if (!(collider == null) && !collider.transform.IsChildOf(self) && (collider.GetComponentInParent<NpcBehaviour>() != null || collider.GetComponentInParent<Pawn>() != null))
			{
				return true;
			}
		}
		return false;
	}

	protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
	{
		if ((int)effectType != FlashStepEffect)
		{
			base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
			return;
		}
		Transform caster = (base.NetworkcasterIdentity != null) ? base.NetworkcasterIdentity.transform : null;
		Fx.FlashStep(caster, new Vector3(rotation.x, rotation.y, rotation.z), position);
	}

	/// <summary>
	/// Shared result buffer for Occupied; overlaps beyond 32 are not seen.
	/// </summary>
	private static readonly Collider[] Near = new Collider[32];
}

public class BleachGetsugaSpell : Spell
{
	private const int GetsugaEffect = Fx.GetsugaCode;

	public override bool IsInstantCast
	{
		get
		{
			return true;
		}
	}

	protected override void Awake()
	{
		if (this.spellData == null)
		{
			this.spellData = SpellDataStore.Get(this);
		}
		base.Awake();
	}

	public override void OnSpellActivate()
	{
		base.OnSpellActivate();
		if (!NetworkServer.active || this.casterPawn == null)
		{
			return;
		}
		try
		{
			Vector3 origin;
			Vector3 vector;
			PokeAim.Get(this.casterPawn, out origin, out vector);
			// The slash starts 0.8 m ahead of the aim origin and 0.25 m lower.
			Vector3 vector2 = origin + vector * 0.8f + Vector3.down * 0.25f;
			float num = Mathf.Clamp(Cfg.GetsugaRange.Value, 5f, 100f);
			float num2 = Mathf.Clamp(Cfg.GetsugaSpeed.Value, 5f, 99f);
			float num3 = Mathf.Clamp(Cfg.GetsugaWidth.Value, 1f, 12f);
			// Travel is the clear distance along the aim up to the range, but never below 0.5 m.
			float num4 = Mathf.Max(0.5f, Combat.FreeDistance(vector2, vector, num, 0.35f, this.casterPawn.transform));
			// The runner applies the damage on the server; the RPC below only drives visuals.
			GetsugaRunner.Begin(base.NetworkcasterIdentity, vector2, vector, num4, num2, num3);
			Vector3 eulerAngles = Quaternion.LookRotation(vector).eulerAngles;
			// Packs speed and width into one float as round(speed·10)·1000 + round(width·10).
			// Example: speed 30, width 4 → 300000 + 40 = 300040. Width·10 is at most 120, so it
			// never spills into the speed part, and the largest value, 990120, is an exact float.
			float num5 = Mathf.Round(num2 * 10f) * 1000f + Mathf.Round(num3 * 10f);
			// Slots: x = yaw, y = pitch, z = travel distance, w = packed speed/width.
			this.RpcPlayEffect((SpellEffectType)GetsugaEffect, vector2, new Quaternion(eulerAngles.y, eulerAngles.x, num4, num5));
		}
		catch (Exception ex)
		{
			Plugin.Log.LogError((object)("Getsuga Tensho failed: " + ((ex != null) ? ex.ToString() : null)));
		}
	}

	protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
	{
		if ((int)effectType != GetsugaEffect)
		{
			base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
			return;
		}
		// Rebuilds the direction from the yaw and pitch sent in x and y, with no roll.
		Vector3 dir = Quaternion.Euler(rotation.y, rotation.x, 0f) * Vector3.forward;
		// Decodes the w packing: 300040 → 300 → speed 30, then (300040 − 300000)/10 → width 4.
		float num = Mathf.Floor(rotation.w / 1000f);
		float num2 = num / 10f;
		float num3 = (rotation.w - num * 1000f) / 10f;
		Fx.Getsuga(position, dir, rotation.z, num2, num3, (this.spellData != null) ? this.spellData.impactEvent : default(EventReference));
	}
}

/// <summary>
/// Server-side moving hitbox for one Getsuga cast, living on its own GameObject.
/// </summary>
internal class GetsugaRunner : MonoBehaviour
{
	public static void Begin(NetworkIdentity caster, Vector3 from, Vector3 dir, float travel, float speed, float width)
	{
		GetsugaRunner getsugaRunner = new GameObject("MOD_GetsugaRunner").AddComponent<GetsugaRunner>();
		getsugaRunner.caster = caster;
		getsugaRunner.from = from;
		getsugaRunner.dir = dir;
		getsugaRunner.rotation = Quaternion.LookRotation(dir);
		getsugaRunner.travel = travel;
		getsugaRunner.speed = speed;
		getsugaRunner.width = width;
	}

	private void Update()
	{
		// On a client, or once the server stops, the runner simply removes itself.
		if (!NetworkServer.active)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		try
		{
			float num = this.s;
			// s advances by speed·deltaTime, capped at travel, and is the distance flown so far.
			this.s = Mathf.Min(this.travel, this.s + this.speed * Time.deltaTime);
			Vector3 vector = this.from + this.dir * ((num + this.s) * 0.5f);
			// The box spans only this frame's step: centred midway between old and new s,
			// half-depth half the step plus 0.6, half-width width/2, half-height 1.15. Example:
			// speed 30, dt 0.02 → step 0.6, half-depth 0.9.
			Vector3 vector2 = new Vector3(this.width * 0.5f, 1.15f, (this.s - num) * 0.5f + 0.6f);
			// Knockback points along the slash, tilted upward by a quarter unit before
			// normalising.
			Vector3 vector3 = (this.dir + Vector3.up * 0.25f).normalized;
			foreach (Combat.Victim victim in Combat.GatherBox(this.caster, vector, vector2, this.rotation, Combat.BreakValuables))
			{
				UnityEngine.Object key = victim.Key;
				// done keeps each object from being struck twice as successive frame boxes
				// overlap.
				if (!(key == null) && this.done.Add(key))
				{
					if (Combat.Strike(victim, this.caster, vector3, Cfg.GetsugaEnemyDamage.Value, Cfg.GetsugaPlayerDamage.Value, Cfg.GetsugaPropDamage.Value, 14f))
					{
						// hits counts only strikes that returned true, and is used solely for the
						// log line.
						this.hits++;
					}
				}
			}
		}
		catch (Exception ex)
		{
			Plugin.Log.LogError((object)("Getsuga Tensho failed: " + ((ex != null) ? ex.ToString() : null)));
			// An exception ends the slash at once rather than retrying every frame.
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		// The frame that reaches travel still sweeps its box before the runner is destroyed.
		if (this.s >= this.travel)
		{
			Plugin.Log.LogInfo((object)string.Format("Getsuga Tensho flew {0:0.#}m and hit {1} thing(s).", this.travel, this.hits));
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private NetworkIdentity caster;

	private Vector3 from;

	private Vector3 dir;

	private Quaternion rotation;

	private float travel;

	private float speed;

	private float width;

	private float s;

	private readonly HashSet<UnityEngine.Object> done = new HashSet<UnityEngine.Object>();

	private int hits;
}

public class BleachKurohitsugiSpell : Spell
{
	private const int KurohitsugiEffect = Fx.KurohitsugiCode;

	public override bool IsInstantCast
	{
		get
		{
			return true;
		}
	}

	protected override void Awake()
	{
		if (this.spellData == null)
		{
			this.spellData = SpellDataStore.Get(this);
		}
		base.Awake();
	}

	public override void OnSpellActivate()
	{
		base.OnSpellActivate();
		if (!NetworkServer.active || this.casterPawn == null)
		{
			return;
		}
		try
		{
			Vector3 origin;
			Vector3 forward;
			PokeAim.Get(this.casterPawn, out origin, out forward);
			Transform transform = this.casterPawn.transform;
			// Range has a floor of 3 m but no upper limit.
			float num = Mathf.Max(3f, Cfg.KurohitsugiRange.Value);
			Combat.TargetHit targetHit = Combat.CastForTarget(base.NetworkcasterIdentity, base.netIdentity, origin, forward, num, 1f);
			Vector3 vector;
			string text;
			// Target priority: monster, then player, then obstacle, else the bare cast point.
			if (targetHit.Npc != null)
			{
				vector = targetHit.Npc.transform.position;
				text = "a monster";
			}
			else if (targetHit.Player != null)
			{
				vector = targetHit.Player.transform.position;
				text = "a player";
			}
			else if (targetHit.Obstacle != null)
			{
				// Pulled 0.4 m back along the aim so the box forms in front of the surface hit.
				vector = targetHit.Point - forward * 0.4f;
				text = "where you aimed";
			}
			else
			{
				vector = targetHit.Point;
				text = "where you aimed";
			}
			// Looks for floor up to 30 m below a point 0.5 m above the target.
			Vector3 vector2 = Combat.FloorBelow(vector + Vector3.up * 0.5f, transform, 30f);
			float num2 = Mathf.Clamp(Cfg.KurohitsugiSize.Value, 1.5f, 10f);
			float num3 = Mathf.Clamp(num2 * 1.4f, 2.5f, 14f);
			// Height is size·1.4 bounded to 2.5–14, then cut to the headroom plus 0.1, but never
			// below 2. Example: size 4 → 5.6; with 3 m of headroom → 3.1.
			num3 = Mathf.Max(2f, Mathf.Min(num3, Combat.HeadroomAbove(vector2 + Vector3.up * 0.2f, transform, num3) + 0.1f));
			// Yaw turns the box to face from the caster toward it.
			float y = Quaternion.LookRotation(DomainHelpers.Flat(vector2 - transform.position)).eulerAngles.y;
			KurohitsugiRunner.Begin(base.NetworkcasterIdentity, vector2, y, num2, num3);
			// Slots: x = size, y = height, z = yaw, w = the 2.1 s crush delay the runner also
			// uses.
			this.RpcPlayEffect((SpellEffectType)KurohitsugiEffect, vector2, new Quaternion(num2, num3, y, 2.1f));
			Plugin.Log.LogInfo((object)string.Format("Kurohitsugi formed around {0} ({1:0.#}m x {2:0.#}m).", text, num2, num3));
		}
		catch (Exception ex)
		{
			Plugin.Log.LogError((object)("Kurohitsugi failed: " + ((ex != null) ? ex.ToString() : null)));
		}
	}

	protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
	{
		if ((int)effectType != KurohitsugiEffect)
		{
			base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
			return;
		}
		Vector3 floor = position;
		float size = rotation.x;
		float height = rotation.y;
		float yaw = rotation.z;
		EventReference customEvent = (this.spellData != null) ? this.spellData.customEvent : default(EventReference);
		Fx.Kurohitsugi(floor, size, height, yaw, rotation.w, customEvent, (this.spellData != null) ? this.spellData.impactEvent : default(EventReference));
	}
}

internal class KurohitsugiRunner : MonoBehaviour
{
	/// <summary>
	/// The same 2.1 s appears as a literal in Update and in the cast's RPC.
	/// </summary>
	public const float CrushAt = 2.1f;

	public static void Begin(NetworkIdentity caster, Vector3 floor, float yaw, float size, float height)
	{
		KurohitsugiRunner kurohitsugiRunner = new GameObject("MOD_KurohitsugiRunner").AddComponent<KurohitsugiRunner>();
		kurohitsugiRunner.caster = caster;
		// The centre is raised by half the height so the box rests on the floor point.
		kurohitsugiRunner.center = floor + Vector3.up * (height * 0.5f);
		kurohitsugiRunner.half = new Vector3(size * 0.5f, height * 0.5f, size * 0.5f);
		kurohitsugiRunner.rotation = Quaternion.Euler(0f, yaw, 0f);
	}

	private void Update()
	{
		if (!NetworkServer.active)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		// t counts time since the box formed; before 2.1 s it only holds targets, afterwards it
		// crushes once.
		this.t += Time.deltaTime;
		try
		{
			if (this.t < 2.1f)
			{
				if (Time.time >= this.nextHold)
				{
					this.Hold();
				}
				// Returning here skips the Destroy below, keeping the runner alive until the
				// crush.
				return;
			}
			else
			{
				int num = 0;
				foreach (Combat.Victim victim in Combat.GatherBox(this.caster, this.center, this.half, this.rotation, Combat.BreakValuables))
				{
					// Crush push is mostly downward with 30% outward from the box centre.
					Vector3 vector = (Vector3.down * 0.7f + DomainHelpers.Flat(victim.Point - this.center) * 0.3f).normalized;
					if (Combat.Strike(victim, this.caster, vector, Cfg.KurohitsugiEnemyDamage.Value, Cfg.KurohitsugiPlayerDamage.Value, Cfg.KurohitsugiPropDamage.Value, 4f))
					{
						num++;
					}
				}
				Plugin.Log.LogInfo((object)string.Format("Kurohitsugi crushed {0} thing(s).", num));
			}
		}
		catch (Exception ex)
		{
			Plugin.Log.LogError((object)("Kurohitsugi failed: " + ((ex != null) ? ex.ToString() : null)));
		}
		// Reached after the crush or an exception, so every box crushes once at most.
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void Hold()
	{
		// nextHold starts at 0, so the first Update holds at once; later holds come every 0.25 s.
		this.nextHold = Time.time + 0.25f;
		foreach (Combat.Victim victim in Combat.GatherBox(this.caster, this.center, this.half, this.rotation, Combat.BreakValuables))
		{
			if (victim.Npc != null && victim.Npc.npcToggler != null)
			{
				victim.Npc.npcToggler.RpcLockNpc();
			}
			else if (victim.Player != null && Cfg.FriendlyFire.Value)
			{
				Pawn componentInParent = victim.Player.GetComponentInParent<Pawn>();
				GameParts.HoldInPlace(componentInParent, 0.4f);
			}
		}
	}

	private NetworkIdentity caster;

	private Vector3 center;

	private Vector3 half;

	private Quaternion rotation;

	private float t;

	private float nextHold;
}

public class BrookYahazuSpell : Spell
{
	private const int DashEffect = Fx.BrookCutCode;

	private const int HitEffect = Fx.BrookCutHitCode;

	public override bool IsInstantCast
	{
		get
		{
			return true;
		}
	}

	protected override void Awake()
	{
		if (this.spellData == null)
		{
			this.spellData = SpellDataStore.Get(this);
		}
		base.Awake();
	}

	public override void OnSpellActivate()
	{
		base.OnSpellActivate();
		if (!NetworkServer.active || this.casterPawn == null)
		{
			return;
		}
		try
		{
			Vector3 vector;
			Vector3 vector2;
			PokeAim.Get(this.casterPawn, out vector, out vector2);
			Vector3 vector3 = DomainHelpers.Flat(vector2);
			// When the flattened aim is near zero length, the caster's facing is used instead.
			if (vector3.sqrMagnitude < 0.0001f)
			{
				vector3 = this.casterPawn.transform.forward;
			}
			vector3.Normalize();
			Vector3 position = this.casterPawn.transform.position;
			float num = Mathf.Clamp(Cfg.BrookCutDistance.Value, 2f, 25f);
			Transform transform = this.casterPawn.transform;
			Vector3 vector4 = position + Vector3.up * 1f;
			// The cut runs from 1 m above the feet for 2–25 m, stopping short of obstacles.
			Vector3 vector5 = LawKit.ClearTo(vector4, vector4 + vector3 * num, 0.35f, 0.5f, transform);
			Vector3 vector6 = vector5 - vector4;
			// Under 1 m of clear path refunds the cast instead of dashing.
			if (vector6.sqrMagnitude < 1f)
			{
				LawKit.Refund(this, "Yahazu Giri", "a wall right in front of you");
			}
			else
			{
				Vector3 vector7;
				// Lands on floor found within 2 m; otherwise uses the path end lowered by 1 m.
				if (!Decoys.OnFloor(vector5 - Vector3.up, 2f, out vector7))
				{
					vector7 = vector5 - Vector3.up;
				}
				NetworkIdentity caster = base.NetworkcasterIdentity;
				float num2 = Mathf.Clamp(Cfg.BrookCutWidth.Value, 0.3f, 4f);
				// Victims are gathered along the path before the teleport, so the line starts
				// where the caster stood.
				List<Combat.Victim> victims = LawKit.Along(caster, vector4, vector5, num2);
				this.casterPawn.SvTeleport(vector7, false, false);
				float num3 = Mathf.Clamp(Cfg.BrookCutDelay.Value, 0f, 3f);
				int npcD = Mathf.Max(0, Cfg.BrookCutEnemyDamage.Value);
				int plD = Mathf.Max(0, Cfg.BrookCutPlayerDamage.Value);
				int prD = Mathf.Max(0, Cfg.BrookCutPropDamage.Value);
				// Damage lands after a delay of 0–3 s on the gathered list; the this != null check
				// skips the hit effect if the spell object is gone by then.
				LawKitLater.Run(num3, delegate
				{
					foreach (Combat.Victim victim in victims)
					{
						if (victim != null && LawKit.Strike(victim, caster, vector3 + Vector3.up * 0.2f, npcD, plD, prD, 6f) && this != null)
						{
							this.RpcPlayEffect((SpellEffectType)HitEffect, victim.Point, Quaternion.LookRotation(vector3));
						}
					}
				});
				// The dash visual plays at once, carrying the landing point in x, y, z and the
				// delay in w.
				this.RpcPlayEffect((SpellEffectType)DashEffect, position, new Quaternion(vector7.x, vector7.y, vector7.z, num3));
			}
		}
		catch (Exception ex)
		{
			Plugin.Log.LogError((object)("Yahazu Giri failed: " + ((ex != null) ? ex.ToString() : null)));
		}
	}

	protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
	{
		int num = (int)effectType;
		if (num != DashEffect)
		{
			if (num != HitEffect)
			{
				base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
				return;
			}
			// Hit RPCs carry a real rotation, turned back into the slash direction.
			Vector3 dir = rotation * Vector3.forward;
			Fx.Slash(position, dir, new Color(0.95f, 0.97f, 1f, 1f), new Color(0.5f, 0.75f, 1f, 1f), 0.9f, 1, 2);
			Fx.PlaySound((this.spellData != null) ? this.spellData.impactEvent : default(EventReference), position);
			return;
		}
		Fx.BrookDash(position, new Vector3(rotation.x, rotation.y, rotation.z), rotation.w);
		Fx.PlaySound((this.spellData != null) ? this.spellData.castEvent : default(EventReference), position);
	}
}
public class BrookSoulSolidSpell : Spell
{
	private const int SweepEffect = Fx.BrookSolidCode;

	private const int FreezeEffect = Fx.BrookFrostCode;

	public override bool IsInstantCast
	{
		get
		{
			return true;
		}
	}

	protected override void Awake()
	{
		if (this.spellData == null)
		{
			this.spellData = SpellDataStore.Get(this);
		}
		base.Awake();
	}

	public override void OnSpellActivate()
	{
		base.OnSpellActivate();
		if (!NetworkServer.active || this.casterPawn == null)
		{
			return;
		}
		try
		{
			Vector3 vector;
			Vector3 vector2;
			PokeAim.Get(this.casterPawn, out vector, out vector2);
			Vector3 b = DomainHelpers.Flat(vector2);
			if (b.sqrMagnitude < 0.0001f)
			{
				b = this.casterPawn.transform.forward;
			}
			b.Normalize();
			float num = Mathf.Clamp(Cfg.BrookSolidReach.Value, 1f, 12f);
			// Config gives the full cone width (10–180°); halving gives the angle allowed each
			// side, e.g. 90 → 45.
			float num2 = Mathf.Clamp(Cfg.BrookSolidAngle.Value, 10f, 180f) * 0.5f;
			float num3 = Mathf.Clamp(Cfg.BrookSolidFreezeSeconds.Value, 0f, 20f);
			// Targets are measured from 1 m above the caster's feet.
			Vector3 center = this.casterPawn.transform.position + Vector3.up;
			NetworkIdentity caster = base.NetworkcasterIdentity;
			int num4 = 0;
			foreach (Combat.Victim victim in LawKit.Around(caster, center, num))
			{
				Vector3 vector3 = DomainHelpers.Flat(victim.Point - center);
				// 0.04 is 0.2 squared: victims within 0.2 m horizontally are hit regardless of
				// angle.
				if (vector3.sqrMagnitude <= 0.04f || Vector3.Angle(b, vector3) <= num2)
				{
					int npcD = Mathf.Max(0, Cfg.BrookSolidEnemyDamage.Value);
					int plD = Mathf.Max(0, Cfg.BrookSolidPlayerDamage.Value);
					int prD = Mathf.Max(0, Cfg.BrookSolidPropDamage.Value);
					if (LawKit.Strike(victim, caster, b, npcD, plD, prD, 3f))
					{
						// Freezes only a struck monster that is alive and not protected, when
						// seconds are above zero and NpcHold.Add accepts it; num4 counts these.
						if (victim.Npc != null && num3 > 0f && !victim.Npc.IsKilled && !Combat.IsProtectedNpc(victim.Npc) && NpcHold.Add(victim.Npc, "BrookSoulSolid", num3))
						{
							// Slots: x = freeze seconds, y = the monster's netId as a float,
							// rounded back to uint by the client.
							this.RpcPlayEffect((SpellEffectType)FreezeEffect, victim.Npc.transform.position, new Quaternion(num3, (float)victim.Npc.netId, 0f, 0f));
							num4++;
						}
					}
				}
			}
			// Slots: x, z of the direction in x and y, then reach and half-angle.
			this.RpcPlayEffect((SpellEffectType)SweepEffect, center, new Quaternion(b.x, b.z, num, num2));
			if (num4 > 0)
			{
				Plugin.Log.LogInfo((object)string.Format("Soul Solid froze {0} monster(s).", num4));
			}
		}
		catch (Exception ex)
		{
			Plugin.Log.LogError((object)("Soul Solid failed: " + ((ex != null) ? ex.ToString() : null)));
		}
	}

	protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
	{
		int num = (int)effectType;
		if (num == SweepEffect)
		{
			Fx.BrookColdSweep(position, new Vector3(rotation.x, 0f, rotation.y), rotation.z, rotation.w);
			Fx.PlaySound((this.spellData != null) ? this.spellData.castEvent : default(EventReference), position);
			return;
		}
		if (num != FreezeEffect)
		{
			base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
			return;
		}
		Fx.BrookFrost(position, rotation.x, (uint)Mathf.RoundToInt(rotation.y));
	}
}
}
