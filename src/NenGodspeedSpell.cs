/*
 * On the server, the cast clamps the configured duration and multiplier and packs them into the
 * quaternion of the effect RPC. Every client then unpacks them: only the caster's own client
 * applies the speed boost, while every client plays the visual and sound effect.
 */
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
	/// <summary>
	/// Godspeed. A wielder-only cast that multiplies how fast the wielder covers
	/// the ground for a while.
	/// </summary>
	public class NenGodspeedSpell : Spell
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

			float duration = Mathf.Clamp(Cfg.GodspeedDuration.Value, 1f, 600f);
			// Clamping means a configured 8 becomes 5, and anything below 1 becomes 1, so the cast
			// never slows the wielder.
			float multiplier = Mathf.Clamp(Cfg.GodspeedMultiplier.Value, 1f, 5f);

			// x = duration, y = multiplier. Only the wielder's own client applies
			// the boost.
			RpcPlayEffect((SpellEffectType)Fx.GodspeedCode, casterPawn.transform.position,
				new Quaternion(duration, multiplier, 0f, 0f));

			Plugin.Log.LogInfo(string.Format("Godspeed: x{0:0.#} speed for {1:0}s.", multiplier, duration));
		}

		protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
		{
			if ((int)effectType == Fx.GodspeedCode)
			{
				Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
				// Apply takes the multiplier (y) before the duration (x), the reverse of the order
				// they were packed in.
				if (pawn != null && pawn.isLocalPlayer) CrackSpeedBoost.Apply(pawn, rotation.y, rotation.x);
				Fx.Godspeed(this, pawn != null ? pawn.transform : null, rotation.x,
					spellData != null ? spellData.impactEvent : default(EventReference));
			}
			else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
		}
	}
}
