using System;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
	/// <summary>
	/// Spiritual Message. Shows copies of the wielder running the way to the
	/// extraction in place of the guidance line.
	/// </summary>
	public class NenSpiritualMessageSpell : GuidanceSpell, IGuidanceRouteSpell
	{
		public override bool IsInstantCast { get { return true; } }

		protected override void Awake()
		{
			if (spellData == null) spellData = SpellDataStore.Get(this);
			// The base class draws with a line renderer, so one is found or added before its Awake
			// runs.
			if (lineRenderer == null)
			{
				lineRenderer = GetComponent<LineRenderer>();
				if (lineRenderer == null) lineRenderer = gameObject.AddComponent<LineRenderer>();
			}
			base.Awake();
		}

		public override void OnSpellActivate()
		{
			// The refund comes before the base cast, so the charge is back even when the base call
			// spends it.
			if (NetworkServer.active && casterPawn != null && !RouteExists())
			{
				// No exit to guide anyone to: give the charge back.
				SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
				Plugin.Log.LogInfo("Spiritual Message: no way to an exit from here, charge returned.");
			}
			base.OnSpellActivate();
		}

		private bool RouteExists()
		{
			try
			{
				DungeonGameplay dungeon = DungeonGameplay.Instance;
				if (dungeon == null || NetworkcasterIdentity == null) return false;

				// Any extraction room will do. If the question cannot be asked,
				// the cast goes through rather than being refunded.
				DungeonGameplay.RoomGuidance[] destination = new DungeonGameplay.RoomGuidance[] {
					new DungeonGameplay.RoomGuidance("ExtractionRoom", delegate(DungeonGeneration.RoomData room) { return true; })
				};

				Vector3[] path;
				// A route needs at least two points to show anything.
				return dungeon.TryGetGuidancePath(NetworkcasterIdentity.transform, destination, out path, 1.5f)
					&& path != null && path.Length > 1;
			}
			catch (Exception) { return true; }
		}

		public void ShowRoute(Vector3[] points, float duration)
		{
			Fx.SpiritualMessage(NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null, points, duration);
			Plugin.Log.LogInfo(string.Format("Spiritual Message: {0} copies running a {1}-point route.",
				Mathf.Clamp(Cfg.SpiritualCopies.Value, 1, 12), points.Length));
		}
	}

	/// <summary>
	/// Hands a guidance path to spells that draw their own route, and leaves
	/// every other GuidanceSpell to draw its line as usual.
	/// </summary>
	[HarmonyPatch(typeof(GuidanceSpell), "UserCode_RpcShowGuidanceLine__Vector3[]__Single")]
	internal static class SpiritualMessageRoutePatch
	{
		private static bool Prefix(GuidanceSpell __instance, Vector3[] points, float duration)
		{
			IGuidanceRouteSpell mine = __instance as IGuidanceRouteSpell;
			// Other guidance spells run their normal line drawing.
			if (mine == null) return true;
			try { if (points != null && points.Length > 1) mine.ShowRoute(points, duration); }
			catch (Exception e) { Plugin.Log.LogError(__instance.GetType().Name + " route failed: " + e); }
			// Spells that draw their own route always skip the line, even when the path is too
			// short to show.
			return false;
		}
	}
}
