/*
 * Draws a lightning dash and a delayed slash arc, timed by a shared clock `t`. Init works out the
 * arc's centre, size and tilt from the target NPC, builds the hidden arc lines, fires the first
 * spark bursts and calls Step once, so the effect already shows its t = 0 state. Update adds frame
 * time to `t` and calls Step again until the object destroys itself. Step runs, in order, the
 * fading snap, a one-time camera turn and the slash after `delay`. The flags `looked` and
 * `slashed` make the camera turn and the impact sound, shake and burst happen once each.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // SUIRYU: the dash streak snaps, the lightning crashes where the dash stopped, and the
    // *slash* comes late — a wide, bright arc closing on the target and bursting inside it.
    // The caster's own camera is turned once toward the arc centre (CameraManager's
    // ForceLookAtDirection) just after the snap.
    internal class TobiramaSlashFx : MonoBehaviour
    {
        private YAPYAP.Pawn caster;
        private Vector3 from, to, center, normal, axisA, axisB;
        /// <summary>
        /// `t` is seconds since Init, `delay` is when the slash starts on that clock, and
        /// `nextBolt` is the Time.time at which the bolt may be reshaped again.
        /// </summary>
        private float arcLen, delay, t, nextBolt;
        private bool slashed, looked;
        private readonly Vector3[] boltPts = new Vector3[12];
        private const int ArcPoints = 22;
        private readonly Vector3[] arcPts = new Vector3[ArcPoints];
        private EventReference impact;

        private LineRenderer trail, bolt, flashUp, arcCore, arcGlow;
        private ParticleSystem sparks;
        private Light flash;

        public void Init(YAPYAP.Pawn caster, Vector3 from, Vector3 to, uint npcId, float delay, EventReference impact)
        {
            this.caster = caster; this.from = from; this.to = to; this.delay = Mathf.Max(0f, delay);
            this.impact = impact;
            transform.position = to;

            NpcBehaviour npc = null;
            NetworkIdentity ni;
            // The NPC is looked up among client-spawned network objects by id. When it isn't
            // found, the centre is placed one unit up and 1.2 units past `to` along the flattened
            // dash direction.
            if (NetworkClient.spawned.TryGetValue(npcId, out ni) && ni != null)
                npc = ni.GetComponent<NpcBehaviour>();
            float r = 1f;
            if (npc != null)
            {
                center = npc.CenterPosition;
                var b = Transmute.BoundsOf(npc.gameObject);
                // a small target gets a short slash; a big one a wide arc
                r = Mathf.Clamp(Mathf.Max(b.extents.x, Mathf.Max(b.extents.y, b.extents.z)), 0.5f, 3f);
            }
            else center = to + Vector3.up + DomainHelpers.Flat(to - from) * 1.2f;

            // `normal` points flat from the dash end toward the centre. `axisA` is the horizontal
            // across-direction tilted 25–45° up or down at random, and `axisB` is perpendicular to
            // both, so the arc lies in a plane facing the dash end.
            normal = DomainHelpers.Flat(center - to);
            var across = Vector3.Cross(Vector3.up, normal).normalized;
            float tilt = Random.Range(25f, 45f) * Mathf.Deg2Rad * (Random.value < 0.5f ? 1f : -1f);
            axisA = (across * Mathf.Cos(tilt) + Vector3.up * Mathf.Sin(tilt)).normalized;
            axisB = Vector3.Cross(normal, axisA).normalized;
            arcLen = 0.9f * r + 0.6f;

            trail = Line("trail", Fx.SoftLine, 2);
            bolt = Line("bolt", Fx.LineMaterial, boltPts.Length);
            flashUp = Line("flash", Fx.SoftLine, 2);
            arcGlow = Line("arcGlow", Fx.SoftLine, ArcPoints);
            arcCore = Line("arcCore", Fx.LineMaterial, ArcPoints);
            // The curve makes both arc lines thin at the ends and full width in the middle.
            arcCore.widthCurve = new AnimationCurve(new Keyframe(0f, 0.1f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0.1f));
            arcGlow.widthCurve = arcCore.widthCurve;
            // The arc lines stay hidden until the slash starts.
            arcCore.enabled = false; arcGlow.enabled = false;

            trail.SetPosition(0, from + Vector3.up);
            trail.SetPosition(1, to + Vector3.up);
            flashUp.SetPosition(0, from + Vector3.up * 0.05f);
            flashUp.SetPosition(1, from + Vector3.up * 2.3f);

            sparks = Fx.NewParticles(transform, "sparks", 300, 0.6f);
            var lightGo = new GameObject("flash");
            lightGo.transform.SetParent(transform, false);
            lightGo.transform.position = to + Vector3.up;
            flash = Fx.AddLight(lightGo, new Color(0.6f, 0.85f, 1f), 8f);

            Burst(from + Vector3.up, 26, 4f);
            Burst(to + Vector3.up, 20, 3f);
            Fx.Shake(to, 8f, 0.25f);
            Step();
        }

        private LineRenderer Line(string name, Material mat, int points)
        {
            var l = Fx.NewLine(transform, name);
            l.sharedMaterial = mat;
            l.positionCount = points;
            return l;
        }

        private void Burst(Vector3 at, int n, float speed)
        {
            for (int i = 0; i < n; i++)
                Fx.Emit(sparks, at + Random.insideUnitSphere * 0.3f, Random.onUnitSphere * Random.Range(1f, speed),
                        Random.Range(0.03f, 0.08f), Random.Range(0.2f, 0.5f), Random.value < 0.5f ? Color.white : Fx.TobiramaBolt);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The slash has fully faded at st = 0.5, so `delay + 0.9` leaves the arc time to
            // finish before the object is removed.
            if (t > delay + 0.9f) { Destroy(gameObject); return; }
            Step();
        }

        private void Step()
        {
            // the snap: wide, bright, fading inside 0.3s
            float snap = 1f - Mathf.Clamp01(t / 0.3f);
            Fx.SetLine(trail, Fx.TobiramaBolt, 0.8f * snap, 0.35f);
            Fx.SetLine(flashUp, Color.white, snap, 0.5f * snap);
            // The jagged bolt is reshaped at most every 0.04 s and only while the snap is visible,
            // which makes it flicker.
            if (snap > 0f && Time.time >= nextBolt)
            {
                nextBolt = Time.time + 0.04f;
                Fx.Jagged(boltPts, from + Vector3.up, to + Vector3.up, 0.35f);
                bolt.SetPositions(boltPts);
            }
            Fx.SetLine(bolt, Color.white, snap, 0.06f);

            // the look: once, just as the snap peaks — only the caster, only his own camera
            if (!looked && t >= 0.03f)
            {
                looked = true;
                // Any exception from the camera lookup or the call is swallowed, and `looked` is
                // already set, so the turn is not tried again.
                try
                {
                    var cm = CameraManager.Instance;
                    if (caster != null && caster.isLocalPlayer && cm != null && cm.cinemachineCam != null)
                    {
                        // This local `to` hides the field of the same name and is only the
                        // direction from the camera to the arc centre.
                        var to = center - cm.cinemachineCam.transform.position;
                        if (to.sqrMagnitude > 0.01f) cm.ForceLookAtDirection(to);
                    }
                }
                catch (System.Exception) { }
            }

            // the slash
            float st = t - delay;
            if (st >= 0f)
            {
                if (!slashed)
                {
                    slashed = true;
                    Fx.PlaySound(impact, center);
                    Fx.Shake(center, 9f, 0.35f);
                    Burst(center, 40, 5f);
                }
                // `draw` reaches 1 at st = 0.08. `fade` stays at 1 until st = 0.1 and then drops
                // to 0 at st = 0.5.
                float draw = Mathf.Clamp01(st / 0.08f);
                float fade = 1f - Mathf.Clamp01((st - 0.1f) / 0.4f);
                // Points from index n−1 onward copy the last drawn point, so the arc grows from
                // one end. For example, at st = 0.04, draw = 0.5 and n = 11, so points 11–21
                // repeat point 10.
                int n = Mathf.Max(2, Mathf.CeilToInt(ArcPoints * draw));
                for (int i = 0; i < ArcPoints; i++)
                {
                    // `u` runs from −1 to 1 along `axisA`. The bulge (1−u²)·0.3·arcLen along
                    // `axisB` peaks at the middle of the arc, and the whole arc is shifted 0.25
                    // back toward the dash end.
                    float u = Mathf.Lerp(-1f, 1f, Mathf.Min(i, n - 1) / (float)(ArcPoints - 1));
                    arcPts[i] = center + axisA * (u * arcLen)
                                    + axisB * ((1f - u * u) * 0.3f * arcLen)
                                    - normal * 0.25f;
                }
                arcCore.enabled = fade > 0f;
                arcGlow.enabled = fade > 0f;
                arcCore.SetPositions(arcPts);
                arcGlow.SetPositions(arcPts);
                Fx.SetLine(arcCore, Color.white, fade, 0.09f);
                Fx.SetLine(arcGlow, Fx.TobiramaBolt, 0.7f * fade, 0.45f);
            }

            if (flash != null)
            {
                // Before the slash, the light follows `snap` and sits at the dash end. At the
                // slash it jumps to the centre at full strength and fades over 0.4 s.
                float p = Mathf.Max(snap, st >= 0f ? 1f - Mathf.Clamp01(st / 0.4f) : 0f);
                flash.transform.position = st >= 0f ? center : to + Vector3.up;
                flash.intensity = 4f * p;
            }
        }
    }
}
