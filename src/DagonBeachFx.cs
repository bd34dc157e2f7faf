/*
 * Builds and animates a temporary beach scene around a point: a blue flood flash and shock ring, a
 * sand disc, a ring of water with two moving shoreline lines, a sky dome, a sun, palms, leaping
 * creatures and a screen tint. Begin creates the component, files it under its spell in a static
 * map, and Init builds every part, then calls Step once. Update advances the shared clock t and
 * calls Step each frame, which sets every part's size and alpha from t. Either EndFor or reaching
 * duration sets endedAt, after which parts shrink or fade over CloseTime, then the object destroys
 * itself and OnDestroy unregisters it and frees what it created.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mirror;
using HarmonyLib;
using YAPYAP;

namespace JujutsuWand {
	/// <summary>
	/// The spectacle half of Dagon's Beach: a splash flash and shock ring, a sand
	/// disc, rippling surf, a sky dome, a gold sun, swaying palms and leaping fish,
	/// all folding away again when the spell ends.
	/// </summary>
	internal class DagonBeachFx : MonoBehaviour {
		/// <summary>
		/// Time scale of the opening: each part's entrance is a window expressed as a fraction of
		/// this.
		/// </summary>
		const float OpenTime = 1f;
		/// <summary>
		/// Seconds the fold-away takes once endedAt is set; the object is destroyed at endedAt +
		/// CloseTime.
		/// </summary>
		const float CloseTime = 0.9f;

		YAPYAP.Spell spell;
		Vector3 center;
		float radius;
		float duration;
		float shore;        // the sand edge the surf washes against
		float headroom;     // clear height above the centre
		/// <summary>
		/// Seconds since Init, advanced only in Update; every animation in Step is a function of
		/// it.
		/// </summary>
		float t;
		/// <summary>
		/// Negative means still running; once set, vanish counts down from this time.
		/// </summary>
		float endedAt = -1f;

		Transform flood;    // the brief blue flash that rushes out to the edge
		Material floodMat;
		Transform sand;
		Transform water;
		Material waterMat;
		Mesh waterMesh;
		Transform sky;
		Material skyMat;
		Mesh skyMesh;
		Transform sun;
		Material sunMat;
		Vector3 sunPos;     // measured before anything moved
		LineRenderer surf;  // the thin crisp collar
		LineRenderer wash;  // the wide frothy one, same phase, larger and softer
		LineRenderer shock;
		ParticleSystem sparkle;
		ParticleSystem spray;
		Light warm;
		GameObject tintCanvas;
		Image tint;
		/// <summary>
		/// Current tint alpha, moved toward its target each Step so entering or leaving the ring
		/// fades instead of snapping.
		/// </summary>
		float tintAlpha;

		readonly List<Palm> palms = new List<Palm>();
		readonly List<Leaper> leapers = new List<Leaper>();
		/// <summary>
		/// Time of the next leap; it starts at zero, so the first leap fires as soon as the water
		/// passes 20% in.
		/// </summary>
		float nextLeap;

		/// <summary>
		/// Fronds and FrondRest are index-aligned, so each frame's sway is applied on top of the
		/// stored rest rotation instead of accumulating.
		/// </summary>
		class Palm {
			public Transform Root;
			public float Delay;
			public float Phase;
			public readonly List<Transform> Fronds = new List<Transform>();
			public readonly List<Quaternion> FrondRest = new List<Quaternion>();
		}

		/// <summary>
		/// Start defaults far in the past so an unused leaper reads as a finished flight.
		/// </summary>
		class Leaper {
			public DagonCreature C;
			public Vector3 From, To;
			public float Start = -10f;
		}

		/// <summary>
		/// A spell can start several effects, hence a list per spell; OnDestroy removes entries and
		/// drops the key once its list is empty.
		/// </summary>
		static readonly Dictionary<Spell, List<DagonBeachFx>> Active = new Dictionary<Spell, List<DagonBeachFx>>();

		/// <summary>
		/// Registration happens before Init; with a null spell nothing is registered, so only
		/// reaching duration ends the effect.
		/// </summary>
		public static void Begin(YAPYAP.Spell spell, Vector3 center, float radius, float duration) {
			var fx = new GameObject("MOD_DagonBeach").AddComponent<DagonBeachFx>();
			fx.spell = spell;
			if (spell != null) {
				if (!Active.TryGetValue(spell, out var list)) Active[spell] = list = new List<DagonBeachFx>();
				list.Add(fx);
			}
			fx.Init(center, radius, duration);
		}

		public static void EndFor(YAPYAP.Spell spell) {
			if (spell == null || !Active.TryGetValue(spell, out var list)) return;
			// Iterates a copy so the list may change without breaking the loop; the null test also
			// skips destroyed components.
			foreach (var fx in list.ToArray())
				if (fx != null) fx.End();
		}

		void End() {
			// Only the first call counts. The Max keeps the close from starting before 0.6 s, when
			// the shock ring finishes: ending at t = 0.2 gives endedAt = 0.6, so vanish stays 1
			// until then and the object is destroyed at 1.5.
			if (endedAt < 0f) endedAt = Mathf.Max(t, OpenTime * 0.6f);
		}

		// ------------------------------------------------------------------ build

		void Init(Vector3 center, float radius, float duration) {
			this.center = center;
			this.radius = radius;
			this.duration = duration;
			transform.position = center;
			// The water band is 22% of the radius clamped to 2..4: radius 10 gives shore 7.8,
			// radius 5 gives 3, radius 30 gives 26.
			shore = radius - Mathf.Clamp(radius * 0.22f, 2f, 4f);
			// Measured from 0.4 above the centre, with the 0.4 added back so the value counts from
			// the centre itself.
			headroom = Combat.HeadroomAbove(center + Vector3.up * 0.4f, null, 30f) + 0.4f;

			floodMat = Fx.Tinted(new Color(0.2f, 0.55f, 0.9f, 0f));
			// Starts almost flat and tiny; Step scales it out to the current reach.
			flood = Fx.Part(transform, PrimitiveType.Cylinder, new Vector3(0f, 0.05f, 0f), new Vector3(0.01f, 0.004f, 0.01f), Vector3.zero, floodMat).transform;

			sand = Fx.Part(transform, PrimitiveType.Cylinder, new Vector3(0f, 0.025f, 0f), new Vector3(0.01f, 0.012f, 0.01f), Vector3.zero, DagonPalette.Get(new Color(0.93f, 0.82f, 0.58f, 1f), 0.12f)).transform;

			// Built in world units from shore to radius, pale at the shore and deep at the rim;
			// the material begins fully transparent until waterIn ramps.
			waterMesh = RingMesh(shore, radius, 72, new Color(0.75f, 0.95f, 1f, 0.8f), new Color(0.05f, 0.35f, 0.65f, 0.9f));
			waterMat = new Material(Fx.LineMaterial) {
				hideFlags = HideFlags.HideAndDontSave
			};
			Fx.SetColor(waterMat, new Color(1f, 1f, 1f, 0f));
			water = MeshObject("water", waterMesh, waterMat, new Vector3(0f, 0.04f, 0f));

			// a dome whose horizon band is warm and whose zenith is cool and clear
			skyMesh = DomeMesh(10, 48,
				new Color(1f, 0.66f, 0.42f, 0.34f),
				new Color(0.5f, 0.75f, 0.98f, 0.2f),
				new Color(0.32f, 0.56f, 0.95f, 0.16f));
			skyMat = new Material(Fx.LineMaterial) {
				hideFlags = HideFlags.HideAndDontSave
			};
			Fx.SetColor(skyMat, new Color(1f, 1f, 1f, 0f));
			sky = MeshObject("sky", skyMesh, skyMat, Vector3.zero);
			// DomeMesh is a unit hemisphere, so it starts tiny here and Step scales it by the
			// radius.
			sky.localScale = Vector3.one * 0.01f;

			// Chosen once before anything moves; Step later lifts the sun from near the ground to
			// this point.
			sunPos = PickSunSpot();
			sunMat = Fx.Tinted(new Color(1f, 0.93f, 0.62f, 0f));
			sun = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.01f, Vector3.zero, sunMat).transform;
			sun.position = sunPos;

			surf = Ring("surf", 96);
			wash = Ring("wash", 96);
			shock = Ring("shock", 96);
			sparkle = Fx.NewParticles(transform, "sparkle", 400, 0f);
			spray = Fx.DagonDroplets(transform, 700);

			var wobj = new GameObject("warm");
			wobj.transform.SetParent(transform, false);
			// Light height follows the clear headroom, kept between 1.5 and 6 above the centre.
			wobj.transform.position = center + Vector3.up * Mathf.Clamp(headroom - 0.4f, 1.5f, 6f);
			warm = Fx.AddLight(wobj, new Color(1f, 0.82f, 0.58f), radius * 1.8f);

			BuildPalms();
			BuildTint();
			Fx.Shake(center, radius * 1.5f, 0.4f);
			// A zero-length step so the first rendered frame already has the starting sizes and
			// zero alphas.
			Step(0f);
		}

		/// <summary>
		/// Uses shared mesh and material so this object holds references to them rather than owning
		/// its own copies; shadows are turned off.
		/// </summary>
		Transform MeshObject(string name, Mesh mesh, Material mat, Vector3 local) {
			var o = new GameObject(name);
			o.transform.SetParent(transform, false);
			o.transform.localPosition = local;
			o.AddComponent<MeshFilter>().sharedMesh = mesh;
			var mr = o.AddComponent<MeshRenderer>();
			mr.sharedMaterial = mat;
			mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			mr.receiveShadows = false;
			return o.transform;
		}

		/// <summary>
		/// Width starts at zero and loop closes the circle; Fx.SetLine gives it width later.
		/// </summary>
		LineRenderer Ring(string name, int points) {
			var lr = Fx.NewLine(transform, name);
			lr.sharedMaterial = Fx.SoftLine;
			lr.loop = true;
			lr.positionCount = points;
			lr.widthMultiplier = 0f;
			return lr;
		}

		// A circular band lying flat, innerColor on the inner edge, outerColor on the outer.
		static Mesh RingMesh(float inner, float outer, int segments, Color innerColor, Color outerColor) {
			var m = new Mesh { name = "MOD_DagonRing", hideFlags = HideFlags.HideAndDontSave };
			var verts = new Vector3[(segments + 1) * 2];
			var cols = new Color[verts.Length];
			var norms = new Vector3[verts.Length];
			var tris = new int[segments * 6];
			for (int i = 0; i <= segments; i++) {
				float a = (float)i / segments * Mathf.PI * 2f;
				var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
				verts[i * 2] = dir * inner;
				verts[i * 2 + 1] = dir * outer;
				cols[i * 2] = innerColor;
				cols[i * 2 + 1] = outerColor;
				norms[i * 2] = Vector3.up;
				norms[i * 2 + 1] = Vector3.up;
				if (i < segments) {
					int t = i * 6;
					tris[t] = i * 2; tris[t + 1] = i * 2 + 2; tris[t + 2] = i * 2 + 1;
					tris[t + 3] = i * 2 + 1; tris[t + 4] = i * 2 + 2; tris[t + 5] = i * 2 + 3;
				}
			}
			m.vertices = verts;
			m.colors = cols;
			m.normals = norms;
			m.triangles = tris;
			m.RecalculateBounds();
			return m;
		}

		// An upper hemisphere, one colour per row: horizon to middle over the lower
		// half, middle to top over the upper half.
		static Mesh DomeMesh(int rings, int segments, Color horizon, Color middle, Color top) {
			var m = new Mesh { name = "MOD_DagonSky", hideFlags = HideFlags.HideAndDontSave };
			int cols = segments + 1;
			var verts = new Vector3[(rings + 1) * cols];
			var vertCols = new Color[verts.Length];
			var tris = new int[rings * segments * 6];
			int ti = 0;
			for (int r = 0; r <= rings; r++) {
				float h = (float)r / rings;
				float a = h * Mathf.PI * 0.5f;
				float y = Mathf.Sin(a);
				float ring = Mathf.Cos(a);
				Color row = h < 0.5f ? Color.Lerp(horizon, middle, h * 2f) : Color.Lerp(middle, top, (h - 0.5f) * 2f);
				for (int s = 0; s <= segments; s++) {
					float b = (float)s / segments * Mathf.PI * 2f;
					verts[r * cols + s] = new Vector3(Mathf.Cos(b) * ring, y, Mathf.Sin(b) * ring);
					vertCols[r * cols + s] = row;
					if (r < rings && s < segments) {
						int v = r * cols + s;
						tris[ti++] = v; tris[ti++] = v + cols; tris[ti++] = v + 1;
						tris[ti++] = v + 1; tris[ti++] = v + cols; tris[ti++] = v + cols + 1;
					}
				}
			}
			m.vertices = verts;
			m.colors = vertCols;
			m.triangles = tris;
			m.RecalculateNormals();
			m.RecalculateBounds();
			return m;
		}

		// up and off to one side where the centre can see it; straight overhead if every way is walled
		Vector3 PickSunSpot() {
			var from = center + Vector3.up * 1.5f;
			float height = Mathf.Clamp(headroom - 0.8f, 2f, radius * 0.5f);
			float start = Random.Range(0f, 360f);
			for (int i = 0; i < 8; i++) {
				float a = (start + i * 45f) * Mathf.Deg2Rad;
				var spot = center + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius * 0.7f + Vector3.up * height;
				// The first direction with no wall between a point 1.5 above the centre and the
				// spot wins.
				if (!Combat.BlockedByWall(from, spot, null, null)) return spot;
			}
			return center + Vector3.up * height;
		}

		// A few palms spaced round the sand, each a leaning trunk of bones, a crown of
		// seven fronds and three coconuts under it. Spots behind a wall are skipped.
		void BuildPalms() {
			// One palm per three units of radius, clamped to 3..6: radius 12 gives 4. Blocked
			// spots are skipped, so fewer may appear.
			int count = Mathf.Clamp(Mathf.RoundToInt(radius / 3f), 3, 6);
			var bark = DagonPalette.Get(new Color(0.5f, 0.36f, 0.22f), 0.08f);
			var bark2 = DagonPalette.Get(new Color(0.38f, 0.26f, 0.15f), 0.06f);
			var frond = DagonPalette.Get(new Color(0.26f, 0.62f, 0.22f), 0.12f);
			var frond2 = DagonPalette.Get(new Color(0.18f, 0.46f, 0.16f), 0.1f);
			var head = DagonPalette.Get(new Color(0.38f, 0.25f, 0.12f), 0.05f);
			float offset = Random.Range(0f, 360f);
			for (int i = 0; i < count; i++) {
				// Evenly spaced round the circle with ±18° jitter.
				float angle = (offset + i * 360f / count + Random.Range(-18f, 18f)) * Mathf.Deg2Rad;
				var outward = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
				// Rooted one unit inside the shore but never nearer the centre than 1.5.
				var rootPoint = center + outward * Mathf.Max(1.5f, shore - 1f);
				if (Combat.BlockedByWall(center + Vector3.up, rootPoint + Vector3.up, null, null)) continue;
				Vector3 rootFloor = Combat.FloorBelow(rootPoint + Vector3.up * 1f, null, 3f);
				float height = Mathf.Clamp(Combat.HeadroomAbove(rootFloor + Vector3.up * 0.3f, null, 6f) - 0.2f, 1.6f, 4.5f);

				// Growth is staggered by 0.08 s per index; skipped palms still advance i, so
				// timing gaps remain.
				var p = new Palm { Delay = 0.35f + i * 0.08f, Phase = Random.value * 6.28f };
				p.Root = new GameObject("palm").transform;
				p.Root.SetParent(transform, false);
				p.Root.position = rootFloor;
				// Zero scale hides the palm until Step grows it.
				p.Root.localScale = Vector3.zero;

				var prev = Vector3.zero;
				// Five bones whose sideways lean grows with a² while height grows with a, giving
				// an outward curve: at a = 0.5 the trunk has a quarter of its lean and half its
				// height.
				var trunkTilt = outward * Random.Range(0.4f, 0.9f);
				for (int s = 1; s <= 5; s++) {
					float a = s / 5f;
					var trunkPoint = trunkTilt * (a * a) + Vector3.up * height * a;
					Fx.Bone(p.Root, prev, trunkPoint, Mathf.Lerp(0.22f, 0.13f, a), s % 2 == 0 ? bark2 : bark);
					prev = trunkPoint;
				}
				var crown = prev;

				// Seven fronds spread round the crown, each pitched down 18–40°, made of a long
				// flattened leaf plus a shorter tip bent a further 32°.
				for (int f = 0; f < 7; f++) {
					var fr = new GameObject("frond").transform;
					fr.SetParent(p.Root, false);
					fr.localPosition = crown;
					fr.localRotation = Quaternion.Euler(Random.Range(18f, 40f), f * 360f / 7f + Random.Range(-12f, 12f), 0f);
					Fx.Part(fr, PrimitiveType.Sphere, new Vector3(0f, 0f, 0.7f), new Vector3(0.3f, 0.03f, 1.45f), Vector3.zero, f % 2 == 0 ? frond : frond2);
					Fx.Part(fr, PrimitiveType.Sphere, new Vector3(0f, -0.22f, 1.35f), new Vector3(0.22f, 0.025f, 0.75f), new Vector3(32f, 0f, 0f), frond);
					p.Fronds.Add(fr);
					p.FrondRest.Add(fr.localRotation);
				}

				// Three coconuts at 0, 2.1 and 4.2 radians, 0.13 out and 0.16 below the crown.
				for (int c = 0; c < 3; c++) {
					float ca = c * 2.1f;
					Fx.Part(p.Root, PrimitiveType.Sphere, crown + new Vector3(Mathf.Cos(ca) * 0.13f, -0.16f, Mathf.Sin(ca) * 0.13f), Vector3.one * 0.15f, Vector3.zero, head);
				}

				palms.Add(p);
			}
		}

		// A fullscreen warm wash on an overlay canvas, shown while the camera is inside the ring.
		void BuildTint() {
			tintCanvas = new GameObject("MOD_DagonBeachTint");
			var canvas = tintCanvas.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			canvas.sortingOrder = -100;
			var go = new GameObject("tint");
			go.transform.SetParent(tintCanvas.transform, false);
			tint = go.AddComponent<Image>();
			tint.raycastTarget = false;
			tint.color = new Color(1f, 0.74f, 0.45f, 0f);
			var rt = tint.rectTransform;
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.one;
			rt.offsetMin = rt.offsetMax = Vector2.zero;
		}

		// ----------------------------------------------------------------- update

		void Update() {
			float dt = Time.deltaTime;
			t += dt;
			// Reaching duration starts the close like EndFor would.
			if (endedAt < 0f && t >= duration) End();
			if (endedAt >= 0f && t >= endedAt + CloseTime) {
				Destroy(gameObject);
				// Return so Step never runs on an object already destroyed.
				return;
			}
			Step(dt);
		}

		void Step(float dt) {
			// appear ramps in over OpenTime, vanish ramps out over CloseTime after endedAt, and
			// life is their product.
			float appear = Mathf.Clamp01(t / OpenTime);
			float vanish = endedAt < 0f ? 1f : 1f - Mathf.Clamp01((t - endedAt) / CloseTime);
			float life = appear * vanish;
			float fill = Mathf.Clamp01(t / (OpenTime * 0.55f));
			// Ease-out growth that is full by 0.55 s: at t = 0.275 fill is 0.5 and reach is 0.75 ×
			// radius.
			float reach = radius * (1f - (1f - fill) * (1f - fill));

			if (flood != null) {
				flood.localScale = new Vector3(reach * 2f, 0.004f, reach * 2f);
				// Flashes in over 0.1 s, then fades between 0.45 and 0.95 s, after which the flood
				// is switched off.
				float flash = Mathf.Clamp01(t / 0.1f) * (1f - Mathf.Clamp01((t - 0.45f) / 0.5f));
				Fx.SetColor(floodMat, new Color(0.2f, 0.55f, 0.9f, 0.6f * flash));
				if (flash <= 0f && t > 0.45f && flood.gameObject.activeSelf) flood.gameObject.SetActive(false);
			}
			// For the first 0.6 s the shock ring follows reach, thinning and fading as fill nears
			// 1, with six spray gusts per frame at its edge.
			if (t < OpenTime * 0.6f) {
				Fx.Circle(shock, center + Vector3.up * 0.3f, Vector3.right, Vector3.forward, reach);
				Fx.SetLine(shock, Fx.DagonFoam, 1f - fill, 0.6f * (1f - fill) + 0.1f);
				for (int i = 0; i < 6; i++) {
					float a = Random.value * Mathf.PI * 2f;
					var gust = center + new Vector3(Mathf.Cos(a), 0.1f, Mathf.Sin(a)) * reach;
					Fx.Emit(spray, gust, new Vector3(Mathf.Cos(a), 1.2f, Mathf.Sin(a)) * Random.Range(1.5f, 3f), Random.Range(0.05f, 0.11f), Random.Range(0.4f, 0.7f), Random.value < 0.5f ? Fx.DagonWater : Fx.DagonFoam);
				}
			} else if (shock.enabled) {
				shock.enabled = false;
			}

			// Sand grows between 0.25 and 0.85 s, eased, and shrinks again with vanish; the 0.01
			// floor keeps the scale nonzero.
			float grown = Mathf.Clamp01((t - OpenTime * 0.25f) / (OpenTime * 0.6f)) * vanish;
			float eased = 1f - (1f - grown) * (1f - grown);
			if (sand != null)
				sand.localScale = new Vector3(Mathf.Max(0.01f, shore * 2f * eased), 0.012f, Mathf.Max(0.01f, shore * 2f * eased));

			// Water fades in between 0.35 and 0.85 s while scaling from 85% to full size.
			float waterIn = Mathf.Clamp01((t - OpenTime * 0.35f) / (OpenTime * 0.5f)) * vanish;
			Fx.SetColor(waterMat, new Color(1f, 1f, 1f, waterIn));
			if (water != null) water.localScale = Vector3.one * Mathf.Lerp(0.85f, 1f, waterIn);

			float skyIn = Mathf.Clamp01((t - OpenTime * 0.3f) / (OpenTime * 0.7f)) * vanish;
			// The sky never shrinks below 60% of its full size, so it mostly fades rather than
			// collapses.
			if (sky != null) sky.localScale = new Vector3(radius, radius * 0.75f, radius) * Mathf.Max(0.01f, 0.6f + 0.4f * skyIn);
			Fx.SetColor(skyMat, new Color(1f, 1f, 1f, skyIn));

			if (sun != null) {
				// Between 0.5 and 1.3 s the sun rises from half a unit above the centre's height
				// to sunPos and grows; vanish reverses this, and sparkles are emitted with chance
				// 0.5 × rim per frame.
				float rim = Mathf.Clamp01((t - OpenTime * 0.5f) / (OpenTime * 0.8f)) * vanish;
				sun.position = Vector3.Lerp(new Vector3(sunPos.x, center.y + 0.5f, sunPos.z), sunPos, rim);
				sun.localScale = Vector3.one * Mathf.Lerp(0.2f, Mathf.Clamp(radius * 0.08f, 0.7f, 1.5f), rim);
				Fx.SetColor(sunMat, new Color(1f, 0.93f, 0.62f, 0.95f * rim));
				if (Random.value < 0.5f * rim)
					Fx.Emit(sparkle, sun.position + Random.insideUnitSphere * sun.localScale.x * 0.6f, Random.insideUnitSphere * 0.2f, Random.Range(0.4f, 0.9f) * sun.localScale.x, Random.Range(0.5f, 0.9f), new Color(1f, 0.85f, 0.5f, 0.45f));
			}

			// A slow swell plus two ripples of 7 and 13 lobes travelling opposite ways; the wash
			// reuses the same angles 0.9 further out at 60% amplitude, so both lines move
			// together.
			float swell = Mathf.Sin(t * 1.25f) * 0.45f;
			int shorelineSegments = surf.positionCount;
			for (int i = 0; i < shorelineSegments; i++) {
				float a = (float)i / shorelineSegments * Mathf.PI * 2f;
				float ripple = Mathf.Sin(a * 7f + t * 2.1f) * 0.18f + Mathf.Sin(a * 13f - t * 1.4f) * 0.08f;
				var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
				surf.SetPosition(i, center + dir * (shore + swell + ripple) + Vector3.up * 0.07f);
				wash.SetPosition(i, center + dir * (shore + 0.9f + swell * 0.6f + ripple * 0.6f) + Vector3.up * 0.06f);
			}

			Fx.SetLine(surf, Fx.DagonFoam, 0.95f * waterIn, 0.35f);
			Fx.SetLine(wash, new Color(0.8f, 0.95f, 1f, 1f), 0.45f * waterIn, 0.2f);

			if (warm != null) warm.intensity = 2f * life;

			// Ambient glints, shore spray and leaps start once the water is 20% in; no new leaps
			// begin after the end is set.
			if (waterIn > 0.2f) {
				if (Random.value < 0.9f) {
					float a = Random.value * Mathf.PI * 2f;
					float d = Random.Range(shore + 0.3f, radius);
					Fx.Emit(sparkle, center + new Vector3(Mathf.Cos(a) * d, 0.1f, Mathf.Sin(a) * d), Vector3.up * 0.05f, Random.Range(0.06f, 0.14f), Random.Range(0.3f, 0.6f), new Color(1f, 1f, 0.95f, 0.9f));
				}
				if (Random.value < 0.6f) {
					float a = Random.value * Mathf.PI * 2f;
					var outward = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
					Fx.Emit(spray, center + outward * (shore + swell) + Vector3.up * 0.1f, (-outward * 0.6f + Vector3.up) * Random.Range(1f, 2f), Random.Range(0.04f, 0.08f), Random.Range(0.3f, 0.5f), Fx.DagonFoam);
				}
				if (endedAt < 0f && t >= nextLeap) {
					nextLeap = t + Random.Range(0.4f, 0.9f);
					Leap();
				}
			}

			AnimateLeapers();
			foreach (var p in palms) {
				if (p.Root == null) continue;
				// Eased growth that slightly overshoots: at grow 0.8 the scale is about 1.035,
				// settling at 1 when grow reaches 1.
				float grow = Mathf.Clamp01((t - p.Delay) / (OpenTime * 0.5f));
				float grown2 = grow < 1f
					? Mathf.Sin(grow * Mathf.PI * 0.5f) * (1f + 0.15f * Mathf.Sin(grow * Mathf.PI))
					: 1f;
				p.Root.localScale = Vector3.one * Mathf.Max(0f, grown2 * vanish);
				for (int f = 0; f < p.Fronds.Count; f++) {
					if (p.Fronds[f] == null) continue;
					float sway = Mathf.Sin(t * 1.3f + p.Phase + f * 0.7f) * 5f;
					// Each frond swings ±5° on top of its rest rotation, offset by palm phase and
					// frond index.
					p.Fronds[f].localRotation = p.FrondRest[f] * Quaternion.Euler(sway, sway * 0.5f, 0f);
				}
			}

			// warm the screen a little while the camera stands inside the ring
			var cam = Camera.main;
			// The 3D distance from the camera to the centre is compared with the radius; inside,
			// the target alpha is 0.16 × life.
			float inside = cam != null && (cam.transform.position - center).sqrMagnitude < radius * radius ? 0.16f * life : 0f;
			// Moves 1.2 per second, and the dt floor still lets the zero-length first Step move
			// it; going from 0 to 0.16 takes about 0.13 s.
			tintAlpha = Mathf.MoveTowards(tintAlpha, inside, Mathf.Max(dt, 0.016f) * 1.2f);
			if (tint != null) tint.color = new Color(1f, 0.74f, 0.45f, tintAlpha);
		}

		/// <summary>
		/// Flights last 0.75 s, so any leaper started over 1 s ago is reused; otherwise a new
		/// creature is built only while fewer than six exist, three in four being Dorado.
		/// </summary>
		void Leap() {
			// reuse a finished one before adding more, six on screen is plenty
			Leaper target = null;
			foreach (var l in leapers)
				if (t - l.Start > 1f) { target = l; break; }
			if (target == null) {
				if (leapers.Count >= 6) return;
				var kind = Random.value < 0.75f ? DagonKind.Dorado : DagonKind.FlyingFish;
				target = new Leaper {
					C = DagonCreature.Build(transform, kind, kind == DagonKind.Dorado ? Random.Range(0.4f, 0.65f) : 0.8f, false, Random.Range(0, 100))
				};
				leapers.Add(target);
			}
			float angle = Random.value * Mathf.PI * 2f;
			// Starts inside the water band and travels 1.2–2.2 perpendicular to the outward
			// direction, so the fish jumps along the shoreline.
			float dist = Random.Range(shore + 0.6f, radius - 0.4f);
			var outward = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
			var sideways = new Vector3(-outward.z, 0f, outward.x) * (Random.value < 0.5f ? 1f : -1f);
			target.From = center + outward * dist + Vector3.up * 0.05f;
			target.To = target.From + sideways * Random.Range(1.2f, 2.2f);
			target.Start = t;
			Fx.DagonSplash(spray, target.From, 0.35f, Vector3.up);
		}

		// Arced by hand: swim the creature along the chord and give it a sine in Y,
		// with its forward matching the motion so the tail trails the way it flew.
		void AnimateLeapers() {
			const float dur = 0.75f;
			foreach (var l in leapers) {
				if (l.C == null || l.C.Root == null) continue;
				float p = (t - l.Start) / dur;
				bool live = p >= 0f && p <= 1f;
				// Active state is changed only when it differs, so the creature hides outside its
				// flight.
				if (l.C.Root.gameObject.activeSelf != live) l.C.Root.gameObject.SetActive(live);
				if (!live) continue;
				var pos = Vector3.Lerp(l.From, l.To, p) + Vector3.up * (Mathf.Sin(p * Mathf.PI) * 1.3f - 0.15f);
				// This is the derivative of pos with respect to p, so the nose points up at
				// launch, level at the top and down at landing.
				var dir = l.To - l.From + Vector3.up * Mathf.Cos(p * Mathf.PI) * 1.3f * Mathf.PI;
				l.C.Root.position = pos;
				if (dir.sqrMagnitude > 0.0001f) l.C.Root.rotation = Quaternion.LookRotation(dir.normalized);
				l.C.Swim(t, 1f);
				// Subtracting this frame's step from p estimates the previous p, so the splash
				// fires once, on the frame p crosses 0.96.
				if (p > 0.96f && p - Time.deltaTime / dur <= 0.96f)
					Fx.DagonSplash(spray, l.To, 0.3f, Vector3.up);
			}
		}

		/// <summary>
		/// Unregisters from Active and destroys the four materials, two meshes and the separate
		/// tint canvas this component keeps references to.
		/// </summary>
		void OnDestroy() {
			if (spell != null && Active.TryGetValue(spell, out var list)) {
				list.Remove(this);
				if (list.Count == 0) Active.Remove(spell);
			}
			if (floodMat != null) Destroy(floodMat);
			if (waterMat != null) Destroy(waterMat);
			if (skyMat != null) Destroy(skyMat);
			if (sunMat != null) Destroy(sunMat);
			if (waterMesh != null) Destroy(waterMesh);
			if (skyMesh != null) Destroy(skyMesh);
			if (tintCanvas != null) Destroy(tintCanvas);
		}
	}
}
