using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
	/// <summary>
	/// 100-Type Guanyin Bodhisattva. A giant conjured behind the wielder and left
	/// there: it grows to its height, then brings a palm down on the nearest
	/// enemies again and again until its span runs out.
	/// </summary>
	public class NenGuanyinSpell : Spell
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
				Vector3 forward = DomainHelpers.Flat(direction);

				Transform me = casterPawn.transform;
				// The giant stands 2.6 m behind the wielder, against the aim.
				Vector3 feet = me.position - forward * 2.6f;
				Vector3 floor = Combat.FloorBelow(feet + Vector3.up, me, 4f);
				// FloorBelow hands back its start point when no floor was found; then the
				// wielder's own height is used.
				if (floor == feet + Vector3.up) floor = feet;

				// Its height is the headroom above it, within limits.
				float height = Mathf.Clamp(Combat.HeadroomAbove(floor + Vector3.up * 0.2f, me, 13f) - 0.3f, 3.5f, 12f);
				float duration = Mathf.Clamp(Cfg.GuanyinDuration.Value, 2f, 30f);
				float facing = Quaternion.LookRotation(forward).eulerAngles.y;

				GameObject runner = new GameObject("MOD_GuanyinRunner");
				// The runner is given the duration from the same clamp sent to clients, so the
				// strikes end with the visual.
				runner.AddComponent<GuanyinRunner>().Init(this, casterPawn, NetworkcasterIdentity, forward, duration);

				RpcPlayEffect((SpellEffectType)7904, floor, new Quaternion(facing, height, duration, 0f));
				Plugin.Log.LogInfo(string.Format("100-Type Guanyin Bodhisattva ({0:0.#}m tall) for {1:0.#}s.", height, duration));
			}
			catch (Exception e) { Plugin.Log.LogError("100-Type Guanyin Bodhisattva failed: " + e); }
		}

		public void SvPalm(Vector3 point, Vector3 from)
		{
			// x,y = the x and z of where the palm swings in from, z = the time it
			// takes to fall, w = its radius.
			RpcPlayEffect((SpellEffectType)7905, point, new Quaternion(
				from.x, from.z, GuanyinRunner.PalmFall, Mathf.Clamp(Cfg.GuanyinPalmRadius.Value, 1f, 6f)));
		}

		protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
		{
			int kind = (int)effectType;
			if (kind == 7904)
			{
				Fx.Guanyin(position, rotation.x, rotation.y, rotation.z,
					spellData != null ? spellData.customEvent : default(EventReference));
			}
			else if (kind == 7905)
			{
				Fx.GuanyinPalm(position, new Vector3(rotation.x, position.y, rotation.y),
					rotation.z, rotation.w, spellData != null ? spellData.impactEvent : default(EventReference));
			}
			else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
		}
	}

	/// <summary>
	/// Server: rises for a moment, then strikes at a point among the nearest
	/// enemies at the configured interval, each strike landing after a beat of
	/// being telegraphed, until its span is up. No new strikes are made once its
	/// master is gone or dead.
	/// </summary>
	internal class GuanyinRunner : MonoBehaviour
	{
		public const float RiseTime = 1.1f;
		public const float PalmFall = 0.22f;

		private NenGuanyinSpell spell;
		private Pawn caster;
		private NetworkIdentity casterId;
		private Vector3 forward;
		private float duration;

		private float t;
		private float next;
		private int turn;
		private int strikes;
		private int hits;

		private class Pending { public Vector3 Point; public float At; }
		private readonly List<Pending> pending = new List<Pending>();

		public void Init(NenGuanyinSpell spell, Pawn caster, NetworkIdentity casterId, Vector3 forward, float duration)
		{
			this.spell = spell;
			this.caster = caster;
			this.casterId = casterId;
			this.forward = forward;
			this.duration = duration;
			// The first strike waits for the giant to finish rising.
			next = RiseTime;
		}

		private void Update()
		{
			if (!NetworkServer.active || spell == null) { Destroy(gameObject); return; }
			t += Time.deltaTime;

			try
			{
				// Land the palms that have had their beat to be seen coming.
				for (int i = pending.Count - 1; i >= 0; i--)
				{
					if (t < pending[i].At) continue;
					hits += Combat.SmashArea(casterId, pending[i].Point, Mathf.Clamp(Cfg.GuanyinPalmRadius.Value, 1f, 6f),
						Cfg.GuanyinEnemyDamage.Value, Cfg.GuanyinPlayerDamage.Value, Cfg.GuanyinPropDamage.Value, 12f, 0.15f);
					pending.RemoveAt(i);
				}

				// Pending palms still land after the caster dies or the span ends; only new
				// strikes stop.
				if (t >= next && t < duration && caster != null && !caster.IsDead)
				{
					// The interval never drops below 0.05 s, so a zero setting cannot strike every
					// frame.
					next = t + Mathf.Max(0.05f, Cfg.GuanyinStrikeInterval.Value);
					Strike();
				}
			}
			catch (Exception e) { Plugin.Log.LogError("100-Type Guanyin Bodhisattva failed: " + e); pending.Clear(); t = Mathf.Max(t, duration); }

			if (t >= duration && pending.Count == 0)
			{
				Plugin.Log.LogInfo(string.Format("100-Type Guanyin Bodhisattva struck {0} time(s), hitting {1} thing(s).", strikes, hits));
				Destroy(gameObject);
			}
		}

		private void Strike()
		{
			Transform me = caster.transform;
			Vector3 mine = me.position;
			float radius = Mathf.Max(3f, Cfg.GuanyinRadius.Value);

			List<NpcBehaviour> foes = Combat.FindEnemies(mine, radius);
			Vector3 point;
			if (foes.Count > 0)
			{
				// Cycles through the enemies in range so repeated strikes spread among them.
				NpcBehaviour chosen = foes[turn++ % foes.Count];
				point = Combat.FloorBelow(chosen.CenterPosition, me, 6f);
			}
			else
			{
				Vector3 side = Vector3.Cross(Vector3.up, forward);
				Vector3 aim = mine
					+ forward * UnityEngine.Random.Range(3f, Mathf.Max(4f, radius * 0.45f))
					+ side * UnityEngine.Random.Range(-radius * 0.3f, radius * 0.3f)
					+ Vector3.up * 1.5f;
				point = Combat.FloorBelow(aim, me, 6f);
				// A point equal to the aim means no floor was found, so no strike is made.
				if (point == aim) return; // off the edge of the floor
			}

			strikes++;
			pending.Add(new Pending { Point = point, At = t + PalmFall });
			spell.SvPalm(point, mine - forward * 2.6f);
		}
	}
}
