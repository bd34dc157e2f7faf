using System;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
	/// <summary>
	/// Bungee Gum. The wielder's throw sticks to a monster, a player or a loose
	/// object at around the point aimed at, and the rubber yanks the wielder to
	/// it and smashes them into it: a short stretch, an easing pull, then the
	/// landing.
	/// </summary>
	public class NenBungeeGumSpell : Spell
	{
		public override bool IsInstantCast { get { return true; } }

		protected override void Awake()
		{
			if (spellData == null) spellData = SpellDataStore.Get(this);
			base.Awake();
		}

		public override void OnSpellActivate()
		{
			base.OnSpellActivate();
			if (!NetworkServer.active || casterPawn == null) return;

			try
			{
				Vector3 origin;
				Vector3 direction;
				PokeAim.Get(casterPawn, out origin, out direction);

				// The range is held to 3 to 80 metres whatever the config says, so a zero or huge
				// setting still gives a usable cast.
				float range = Mathf.Clamp(Cfg.BungeeRange.Value, 3f, 80f);
				Combat.TargetHit hit = Combat.CastForTarget(
					NetworkcasterIdentity, netIdentity, origin, direction, range, 0.5f);

				// What the gum sticks to. A loose body is followed as it moves;
				// anything fixed in place only gives the point it was hit at.
				NetworkIdentity stuck = null;
				if (hit.Npc != null) stuck = hit.Npc.netIdentity;
				else if (hit.Player != null) stuck = hit.Player.netIdentity;
				else if (hit.Obstacle != null)
				{
					Rigidbody rigid = hit.Obstacle.attachedRigidbody;
					if (rigid != null && !rigid.isKinematic)
						stuck = hit.Obstacle.GetComponentInParent<NetworkIdentity>();
				}
				else
				{
					Refund("nothing to stick to");
					return;
				}

				Vector3 point = hit.Point;
				float distance = Vector3.Distance(casterPawn.transform.position + Vector3.up, point);
				if (distance < 2.5f)
				{
					// Too close for the rope to pull against, and the aim point can
					// come back at the wielder's own feet through the pawn's collider.
					Refund("too close");
					return;
				}

				float speed = Mathf.Clamp(Cfg.BungeeSpeed.Value, 5f, 60f);
				// Pull time from distance and speed, e.g. 20 m at 20 m/s gives 1 * 1.7 + 0.4 = 2.1
				// s, held to 0.8 to 4 s.
				float duration = Mathf.Clamp(distance / speed * 1.7f + 0.4f, 0.8f, 4f);
				// Runs before the pull starts moving the pawn, so the server sees the jump as a
				// teleport of the wielder.
				casterPawn.NotifyTeleported();

				GameObject runner = new GameObject("MOD_BungeeRunner");
				// The runner outlives the pull by 0.6 s so a landing right at the end still
				// counts.
				runner.AddComponent<BungeeRunner>().Init(this, casterPawn, NetworkcasterIdentity,
					hit.Npc, stuck != null ? stuck.transform : null, point, duration + 0.6f);

				// The quaternion only carries numbers to clients: x is the stuck object's net id,
				// 0 meaning a fixed point.
				RpcPlayEffect((SpellEffectType)Fx.BungeeCode, point, new Quaternion(
					stuck != null ? (int)stuck.netId : 0, speed, duration, 0f));

				Plugin.Log.LogInfo(string.Format("Bungee Gum stuck {0:0.#}m away", distance)
					+ (hit.Npc != null ? " to a monster." : "."));
			}
			catch (Exception e) { Plugin.Log.LogError("Bungee Gum failed: " + e); }
		}

		private void Refund(string why)
		{
			// Gives back at least one charge even when the spell data says a cast costs none, and
			// never more than the maximum.
			SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
			Plugin.Log.LogInfo("Bungee Gum: " + why + ", charge returned.");
		}

		/// <summary>Server: plays the impact where the wielder lands.</summary>
		public void SvImpact(Vector3 at)
		{
			RpcPlayEffect((SpellEffectType)Fx.BungeeHitCode, at, Quaternion.identity);
		}

		protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
		{
			int kind = (int)effectType;
			if (kind == Fx.BungeeCode)
			{
				// x = stuck network id (0 = the point in space), y = speed, z = seconds.
				Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
				Transform stuckTo = null;
				// The id travels as a float, so it is rounded back; ids too large for a float's
				// exact range would come back wrong.
				uint id = (uint)Mathf.RoundToInt(rotation.x);
				NetworkIdentity stuck;
				if (id != 0 && NetworkClient.spawned.TryGetValue(id, out stuck) && stuck != null) stuckTo = stuck.transform;

				// Only the wielder's own client drives the pull; every client draws the rope.
				if (pawn != null && pawn.isLocalPlayer) BungeePull.Begin(pawn, position, stuckTo, rotation.y, rotation.z);
				Fx.BungeeGum(this, pawn != null ? pawn.transform : null, position, stuckTo, rotation.z);
			}
			else if (kind == Fx.BungeeHitCode)
			{
				Fx.BungeeSplat(position, spellData != null ? spellData.impactEvent : default(EventReference));
			}
			else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
		}
	}

	/// <summary>
	/// Server: waits for the wielder to reach the grab point, then lands the
	/// impact and goes away; gives up when the pull runs out of time.
	/// </summary>
	internal class BungeeRunner : MonoBehaviour
	{
		private NenBungeeGumSpell spell;
		private Pawn caster;
		private NetworkIdentity casterId;
		private NpcBehaviour npc;
		private Transform stuck;
		private Vector3 local;
		private Vector3 world;
		private float until;

		public void Init(NenBungeeGumSpell spell, Pawn caster, NetworkIdentity casterId,
			NpcBehaviour npc, Transform stuck, Vector3 point, float duration)
		{
			this.spell = spell;
			this.caster = caster;
			this.casterId = casterId;
			this.npc = npc;
			this.stuck = stuck;
			this.world = point;
			// Kept in the stuck object's space so the anchor follows it as it moves or turns.
			if (stuck != null) local = stuck.InverseTransformPoint(point);
			until = Time.time + duration;
		}

		private Vector3 Anchor
		{
			get
			{
				// A living monster is aimed at by its centre rather than the hit point; a killed
				// one falls back to the stuck point.
				if (npc != null && !npc.IsKilled) return npc.CenterPosition;
				if (stuck != null) return stuck.TransformPoint(local);
				return world;
			}
		}

		private void Update()
		{
			// Gives up on its own after the pull's time, so a wielder who never arrives leaves
			// nothing behind.
			if (!NetworkServer.active || caster == null || caster.IsDead || Time.time > until)
			{
				Destroy(gameObject);
				return;
			}
			try
			{
				Vector3 mid = caster.transform.position + Vector3.up;
				Vector3 anchor = Anchor;

				// Wait until the wielder has reached the anchor.
				if ((anchor - mid).sqrMagnitude > 2.6f * 2.6f) return;

				bool landed = false;
				// Mostly level, tipped a little upward, so the knockback lifts rather than drives
				// into the ground.
				Vector3 slam = (DomainHelpers.Flat(anchor - mid) + Vector3.up * 0.3f).normalized;

				int impact = Mathf.Max(0, Cfg.BungeeImpactDamage.Value);
				if (npc != null && !npc.IsKilled && impact > 0)
				{
					Combat.HitNpc(npc, impact, slam, 12f, casterId);
					landed = true;
				}
				int prop = Cfg.BungeePropDamage.Value;
				// Objects are smashed three quarters of the way to the anchor, around where the
				// wielder's body meets it.
				if (prop > 0 && Combat.SmashObjects(casterId, Vector3.Lerp(mid, anchor, 0.75f), 1.8f, prop, 10f) > 0)
					landed = true;

				if (landed)
				{
					if (spell != null) spell.SvImpact(Vector3.Lerp(mid, anchor, 0.6f));
					Plugin.Log.LogInfo("Bungee Gum slammed you into "
						+ (npc != null ? "a monster." : "something breakable."));
				}
			}
			catch (Exception e) { Plugin.Log.LogError("Bungee Gum failed: " + e); }
			// Reached on any arrival, landed or not, so the runner fires once.
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// The wielder being hauled along the rope. Client side, on the local pawn,
	/// because the movement state machine only acts on the player controller.
	///
	/// It writes the rigidbody every physics step, ahead of the other scripts,
	/// and tells the movement code the same velocity so the two do not fight
	/// over it. For a moment the wielder hangs as the rubber stretches, then is
	/// reeled in, easing off as they close; once let go only the fall speed is
	/// capped until they land.
	/// </summary>
	[DefaultExecutionOrder(-1000)]
	internal class BungeePull : MonoBehaviour
	{
		public const float Stretch = 0.14f;
		private const float StopDistance = 1.9f;
		private const float SafeFallSpeed = 6f;

		private Pawn pawn;
		private Rigidbody body;
		private ControllerMovementComponent movement;
		private Transform target;
		private Vector3 localAnchor;
		private Vector3 worldAnchor;
		private float speed;
		private float started;
		private float until;
		private float softUntil;
		private bool released;
		private Vector3 lastVelocity;

		public static void Begin(Pawn pawn, Vector3 point, Transform target, float speed, float maxTime)
		{
			// Reuses a pull already on the pawn, so a second cast restarts it instead of stacking
			// two.
			BungeePull pull = pawn.GetComponent<BungeePull>() ?? pawn.gameObject.AddComponent<BungeePull>();
			pull.Setup(pawn, point, target, speed, maxTime);
		}

		private void Setup(Pawn pawn, Vector3 point, Transform target, float speed, float maxTime)
		{
			this.pawn = pawn;
			this.target = target;
			this.speed = Mathf.Clamp(speed, 5f, 60f);
			worldAnchor = point;
			if (target != null) localAnchor = target.InverseTransformPoint(point);

			started = Time.time;
			// The stretch delay is added on top, so the reel itself always gets its full clamped
			// time.
			until = started + Stretch + Mathf.Clamp(maxTime, 0.5f, 5f);
			released = false;

			body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
			movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
				? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
		}

		private Vector3 Anchor
		{
			get { return target != null ? target.TransformPoint(localAnchor) : worldAnchor; }
		}

		private void FixedUpdate()
		{
			if (pawn == null || body == null || pawn.IsDead) { Destroy(this); return; }
			// A kinematic body ignores velocity, so the pull waits rather than writing to it.
			if (body.isKinematic) return;

			float elapsed = Time.time - started;

			if (!released)
			{
				if (elapsed < Stretch) return;

				Vector3 mid = body.position + Vector3.up;
				Vector3 anchor = Anchor;
				// An anchor below the wielder is lifted a little so the pull does
				// not drive them into the floor.
				if (anchor.y < mid.y) anchor.y = Mathf.Min(mid.y, anchor.y + 0.9f);

				Vector3 toAnchor = anchor - mid;
				float distance = toAnchor.magnitude;
				if (distance <= StopDistance || Time.time >= until) { Release(); return; }

				// Ease the reel in: it comes up to full speed over 0.18 seconds
				// and backs off the last couple of metres, so the landing is a
				// touch rather than an arrival mid-stride.
				float ramp = Mathf.Clamp01((elapsed - Stretch) / 0.18f);
				float pace = speed * Mathf.Lerp(0.35f, 1f, ramp);
				// Between 4 m and the stop distance the pace falls to half, e.g. at 2.95 m it is
				// 0.75 of full.
				if (distance < 4f) pace *= Mathf.Lerp(0.5f, 1f, (distance - StopDistance) / (4f - StopDistance));

				Vector3 velocity = toAnchor / distance * pace;
				body.linearVelocity = velocity;
				lastVelocity = velocity;

				// The controller's own movement targets the same velocity, so its
				// setter is pointed at it too; otherwise the steering fights the
				// pull and the reel looks ragged.
				try
				{
					if (movement != null)
					{
						movement._goalVel = velocity;
						if (movement._groundingComponent != null) movement._groundingComponent.ForceUngrounded();
					}
				}
				catch (Exception) { movement = null; }

				// Cancel the world's gravity while the rope holds them, so the
				// pull is not dragged down.
				if (body.useGravity) body.AddForce(-Physics.gravity, ForceMode.Acceleration);
				return;
			}

			// Let go: only cap the fall speed, and stop once the wielder is on
			// the ground or the soft time is up.
			Vector3 current = body.linearVelocity;
			if (current.y < -SafeFallSpeed)
			{
				current.y = -SafeFallSpeed;
				body.linearVelocity = current;
			}

			// Ends after the soft time, or earlier once falling has stopped, the first half second
			// has passed and there is ground within 1.5 m.
			if (Time.time > softUntil
				|| (current.y > -0.05f && Time.time > softUntil - 3.5f
					&& Physics.Raycast(body.position + Vector3.up * 0.2f, Vector3.down, 1.5f, ~0, QueryTriggerInteraction.Ignore)))
				Destroy(this);
		}

		private void Release()
		{
			released = true;
			softUntil = Time.time + 4f;

			// Keep the run's momentum with what it had at the moment the rope let
			// go, bled off so arriving does not carry the wielder through whatever
			// is being landed on, and point it up enough that they lift rather
			// than drop.
			body.linearVelocity = lastVelocity * 0.3f + Vector3.up * 1.5f;
			try { if (movement != null) movement._goalVel = Vector3.zero; }
			catch (Exception) { }
		}
	}
}
