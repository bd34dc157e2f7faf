/*
 * Plays a timed marking effect on a target and then a lingering trace above it. KibaMarkFx is set
 * up by Init and then advanced by Update on its own clock: the hound appears, runs to a spot
 * beside the target, squats, draws the stream as two line renderers, scratches, and vanishes,
 * leaving a puddle to fade. Once the stream has fully reached the target, Reveal starts the
 * outline for non-player NPCs and KibaScentFx.Begin for every target, then places the puddle on
 * the first solid floor below. KibaScentFx keeps a static table with at most one live trace per
 * target id and draws swaying lines until the deadline passes or the target dies.
 */
using System;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Dynamic Marking's visual. A hound appears beside the caster, runs to the target,
    /// squats to mark it, scratches, and vanishes. Where the stream lands a puddle
    /// spreads on the floor and fades, and the target is revealed for the spell's duration.
    /// </summary>
    internal class KibaMarkFx : MonoBehaviour
    {
        /// <summary>
        /// Phase lengths in seconds on the clock t: appear for .15, squat for .25, stream for 1.3,
        /// then scratch for .45. The hound therefore vanishes 2.0s after it arrives.
        /// </summary>
        const float Appear = .15f;
        const float Lift   = .25f;
        const float Stream = 1.3f;
        const float Scratch= .45f;

        /// <summary>
        /// Update dereferences hound and the line renderers created here, so Init has to run before
        /// the first Update. The values at and caster are only read here; at is kept as the
        /// fallback goal if the target can't be found or is later destroyed.
        /// </summary>
        public void Init(Transform caster, uint targetId, bool isPlayer,
                         Vector3 at, float run, float seconds)
        {
            this.targetId = targetId;
            this.isPlayer = isPlayer;
            // The run value is floored at 0.2, so the run timeout in Update is never shorter than
            // .15 + .32 + .5 = .97s.
            this.run = Mathf.Max(0.2f, run);
            this.seconds = seconds;
            fixedAt = at;

            target = KibaFxUtil.Find(targetId);
            if (target != null)
            {
                npc = target.GetComponent<NpcBehaviour>();
                targetPawn = target.GetComponent<Pawn>();
            }

            // Start beside the caster, facing the target.
            Vector3 toward = caster != null
                ? KibaTiming.FlatDir(Target() - caster.position, caster.forward)
                : Vector3.forward;
            // Cross(up, toward) points to the caster's right when facing the target, so the hound
            // starts .7 to the side and .4 ahead. Without a caster it starts 2 units back from the
            // cast point.
            houndPos = caster != null
                ? caster.position + Vector3.Cross(Vector3.up, toward) * .7f + toward * .4f
                : at - toward * 2f;
            houndPos = Combat.GroundBelow(houndPos + Vector3.up * .5f, caster, 3f);

            // Materials the hound builds go into mats, which OnDestroy releases along with the
            // puddle material.
            hound = KibaHound.Build(transform, 1f, mats);
            hound.Root.position = houndPos;
            hound.Root.rotation = Quaternion.LookRotation(toward);
            Fx.KibaPoof(houndPos + Vector3.up * Scratch, Scratch, default);

            drips = Fx.NewParticles(transform, "drips", 300, 1.1f);
            stream = Fx.NewLine(transform, "stream");
            // The position count has to equal Points because Pee writes exactly that many
            // positions from pts.
            stream.positionCount = Points;
            stream.numCapVertices = 4;

            streamGlow = Fx.NewLine(transform, "streamGlow");
            streamGlow.sharedMaterial = Fx.SoftLine;
            streamGlow.positionCount = Points;
            // Both lines start at zero width, so nothing shows until the stream phase sets them.
            Fx.SetLine(stream, Fx.PissYellow, 0, 0);
            Fx.SetLine(streamGlow, Fx.PissYellow, 0, 0);
        }

        Vector3 Target()
        {
            // Unity's overloaded null check is true for a destroyed target, so this switches to
            // the cast position without further handling.
            return target != null ? target.position : fixedAt;
        }

        float TargetRadius()
        {
            // Only NPCs are measured from their bounds. The larger horizontal half-extent is
            // clamped to .25–2.5, and every other target is treated as .35 wide.
            if (npc != null && target != null)
            {
                Bounds b = Transmute.BoundsOf(target.gameObject);
                return Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z), Lift, 2.5f);
            }
            return .35f;
        }

        float TargetHeight()
        {
            // Height comes from NPC bounds clamped to .3–6, from a pawn's 1.7 scaled by its
            // clamped y scale, or defaults to 1.6. Pee uses it to pick how high the stream lands.
            if (npc != null && target != null)
                return Mathf.Clamp(Transmute.BoundsOf(target.gameObject).size.y, .3f, 6f);
            if (targetPawn != null)
                return 1.7f * Mathf.Clamp(targetPawn.transform.lossyScale.y, .3f, 3f);
            return 1.6f;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            // All phase timing runs on t, the time since this component started updating. The
            // puddle uses Time.time instead, which is why puddleAt is stored separately.
            t += dt;

            // A destroyed target falls back to the position it was cast at.
            if (target == null && (object)target != null) target = null;
            // Unity's == treats a destroyed object as null while the C# reference is still set.
            // The line above drops that stale reference so every later check sees a real null.
            Vector3 goal = Target();

            Vector3 face = KibaTiming.FlatDir(goal - houndPos, hound.Root.forward);
            // The standing spot is the target radius plus .55 short of the goal, on the hound's
            // side. For example, a radius of 1 puts it 1.55 away. It keeps the hound's current
            // height.
            Vector3 stand = goal - face * (TargetRadius() + .55f);
            stand.y = houndPos.y;

            float e;            // time since it finished arriving
            Quaternion facing;

            if (arrivedAt < 0)
            {
                if (t < Appear)
                {
                    // Still appearing.
                    hound.Animate(dt, 0);
                    return;
                }

                // Run to a spot beside the target; give up after a timeout.
                const float runSpeed = 10.349999f;
                Vector3 road = KibaTiming.Flat(stand - houndPos);
                float step = runSpeed * dt;

                if (road.magnitude <= step || t >= Appear + run * 1.6f + .5f)
                    arrivedAt = t;
                else
                {
                    houndPos += road.normalized * step;
                    // The hound is snapped again after each step, passing the target rather than
                    // the caster to GroundBelow.
                    houndPos = Combat.GroundBelow(houndPos + Vector3.up * .6f, target, 2f);
                    hound.Root.rotation = Quaternion.Slerp(hound.Root.rotation,
                        Quaternion.LookRotation(road.normalized), Mathf.Clamp01(dt * 10f));
                }
                hound.Root.position = houndPos;
                hound.Animate(dt, 1);
                return;
            }

            e = t - arrivedAt;
            // The hound faces Cross(up, face), which is at right angles to the target direction,
            // so the target ends up on its left.
            facing = Quaternion.LookRotation(Vector3.Cross(Vector3.up, face));
            hound.Root.rotation = Quaternion.Slerp(hound.Root.rotation, facing, Mathf.Clamp01(dt * 10f));
            hound.Root.position = houndPos;
            hound.Animate(dt, 0);

            // With e measured from arrival, the squat eases in over .25s, the stream runs from e =
            // .25 to 1.55, and scratching runs until 2.0. After that the final branch runs once
            // because of the gone flag.
            if (e < Stream + Lift)
            {
                // Squats side-on to the target. The squat comes first, then the stream.
                hound.Pee(Mathf.Clamp01(e / Lift));
                if (e >= Lift) Pee(e - Lift, goal);
            }
            else if (e < Stream + Lift + Scratch)
            {
                // StopStream is called every scratch frame but only acts once, because of its own
                // guard.
                StopStream();
                hound.Scratch(t);

                // Kicks dirt up behind it.
                if (UnityEngine.Random.value < dt * 40f)
                    Fx.Emit(drips,
                        houndPos - hound.Root.forward * .3f + Vector3.up * .05f,
                        (-hound.Root.forward + Vector3.up * .6f) * UnityEngine.Random.Range(1.5f, 3f)
                            + UnityEngine.Random.insideUnitSphere,
                        UnityEngine.Random.Range(.05f, .1f),
                        UnityEngine.Random.Range(.4f, .7f),
                        Fx.DirtColor);
            }
            else if (!gone)
            {
                gone = true;
                StopStream();
                Fx.KibaPoof(houndPos + Vector3.up * Scratch, Scratch, default);
                hound.Active = false;
            }

            // The puddle keeps updating after the hound is gone, because the component is only
            // destroyed once the puddle has faded.
            UpdatePuddle();

            // Done once the hound is gone and the puddle has faded.
            if (gone && (puddle == null || Time.time > puddleAt + 8f) && t > 3f)
                Destroy(gameObject);
        }

        void Pee(float k, Vector3 goal)
        {
            // Sound starts on the first stream frame only. The start event plays once and a loop
            // instance is kept for StopStream and OnDestroy to end.
            if (!streamStarted)
            {
                streamStarted = true;
                SpellData ch = KibaSounds.Piss;
                if (ch != null)
                {
                    Fx.PlaySound(ch.startEvent, houndPos);
                    loop = KibaFxUtil.Loop(ch.loopEvent, houndPos, null);
                    // Any exception from setting the FMOD parameter is swallowed, so the visual
                    // continues even if it fails.
                    try {
                        if (loop.isValid()) loop.setParameterByName("piss str", 1f);
                    } catch (Exception) {}
                }
            }

            // From under the hound, out and down onto the target. Arcs out and grows
            // toward the target, shedding drops along the way.
            Vector3 from = houndPos + Vector3.up * .48f
                         - hound.Root.forward * .3f - hound.Root.right * .12f;
            // The landing point is at 30% of the target's height, capped at .6. A 1.6-tall target
            // is hit at .48.
            Vector3 to = goal + Vector3.up * Mathf.Min(.6f, TargetHeight() * .3f);
            Vector3 span = KibaTiming.Flat(to - from);
            // The stream's tip grows from the hound to the landing point over its first .2s. Here
            // k is the time since the stream began.
            float grow = Mathf.Clamp01(k / .2f);
            Vector3 muzzle = Vector3.Lerp(from, to, grow);
            // Arc height grows with distance: a 2-unit span gives .25 + .3 = .55 at the midpoint.
            float arc = Lift + span.magnitude * .15f;

            for (int i=0; i<Points; i++)
            {
                float f = Points == 1 ? 1 : i / (float) (Points - 1);
                // The term 4f(1-f) is a parabola that is 0 at both ends and 1 at f = .5, so the
                // peak lift is arc*grow. The small random jitter makes the line shimmer.
                pts[i] = Vector3.Lerp(from, muzzle, f)
                       + Vector3.up * (arc * 4f * f * (1 - f) * grow)
                       + UnityEngine.Random.insideUnitSphere * .008f;
            }
            stream.SetPositions(pts);
            streamGlow.SetPositions(pts);

            // The taper goes from 1 to 0 as k moves from 1.1 to 1.3. Pee is only called while k <
            // 1.3, so the stream has thinned almost to nothing when StopStream cuts it.
            float taper = 1 - Mathf.Clamp01((k - (Stream - .2f)) / .2f);
            Fx.SetLine(stream, Fx.PissYellow, taper, .045f + .008f*Mathf.Sin(t*30f));
            Fx.SetLine(streamGlow, new Color(1, .95f, .5f, 1), .3f*taper, .14f);

            // The integer Range excludes its upper bound, so drops come from indices 1–12 and
            // never from the two endpoints.
            if (UnityEngine.Random.value < Time.deltaTime * 60f)
                Fx.Emit(drips, pts[UnityEngine.Random.Range(1, Points-1)],
                    UnityEngine.Random.insideUnitSphere*.5f + Vector3.down*.4f,
                    UnityEngine.Random.Range(.025f, .05f),
                    UnityEngine.Random.Range(.3f, .5f), Fx.PissYellow);

            if (grow >= 1)
            {
                if (UnityEngine.Random.value < Time.deltaTime * 40f)
                    Fx.Emit(drips, muzzle,
                        (UnityEngine.Random.onUnitSphere + Vector3.up) * UnityEngine.Random.Range(.8f, 2f),
                        UnityEngine.Random.Range(.03f, .06f), UnityEngine.Random.Range(.3f, .5f), Fx.PissYellow);

                // The reveal comes once the stream has reached the target.
                if (!revealed && k >= .35f)
                    Reveal(goal);
            }
        }

        void Reveal(Vector3 goal)
        {
            revealed = true;

            // NPCs also get the through-wall outline; every target gets the scent trace.
            if (!isPlayer && npc != null) SaiRevealFx.Reveal(targetId, seconds, Fx.KibaScentGlow);
            // The scent trace is started for every target, players included. KibaScentFx.Begin
            // itself skips the local player.
            KibaScentFx.Begin(targetId, seconds, isPlayer);

            // Straight down from where it sprayed, onto the floor rather than onto a wall.
            RaycastHit[] floor = Physics.RaycastAll(goal + Vector3.up*.6f, Vector3.down, 3f,
                                                    ~0, QueryTriggerInteraction.Ignore);
            // Hits are sorted by distance so the loop below takes the nearest non-passable
            // collider. The ray starts .6 above the goal and reaches 3 down, ignoring triggers on
            // all layers.
            System.Array.Sort(floor, (a, b) => a.distance.CompareTo(b.distance));
            RaycastHit gr = default;
            bool ground = false;
            foreach (RaycastHit h in floor)
                if (!Combat.IsPassable(h.collider, null)) { gr = h; ground = true; break; }
            // If no floor is found there is no puddle, puddleAt stays -1, and UpdatePuddle does
            // nothing.
            if (!ground) return;

            // Leave a puddle where it landed.
            puddleMat = Fx.Solid(new Color(.95f,.8f,.2f,1), Appear, false);
            mats.Add(puddleMat);
            // The puddle is a sphere flattened by UpdatePuddle. It starts at a tiny scale until
            // the first update sizes it.
            puddle = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one*.01f,
                             Vector3.zero, puddleMat).transform;
            // It is placed .02 along the surface normal and aligned to it, with a random spin
            // about the normal.
            puddle.transform.position = gr.point + gr.normal*.02f;
            puddle.transform.rotation = Quaternion.FromToRotation(Vector3.up, gr.normal)
                                      * Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);

            puddleAt = Time.time;
        }

        void UpdatePuddle()
        {
            if (puddle == null) return;
            float age = Time.time - puddleAt;

            // Spreads, then thins and fades out.
            float grow = Mathf.Clamp01(age / 1.2f);
            float fade = 1 - Mathf.Clamp01((age - 6f) / 2f);
            float r  = .7f * Mathf.Lerp(.2f, 1f, grow) * Mathf.Max(.01f, fade);
            puddle.localScale = new Vector3(r, .02f*fade + .003f, r*.85f);
            if (fade <= 0) puddle.gameObject.SetActive(false);
        }

        void StopStream()
        {
            // This runs only if the stream actually started and only once, so the end sound never
            // plays twice or without a start.
            if (streamStopped || !streamStarted) return;
            streamStopped = true;
            KibaFxUtil.Stop(ref loop);
            if (KibaSounds.Piss != null) Fx.PlaySound(KibaSounds.Piss.endEvent, houndPos);
            Fx.SetLine(stream, Fx.PissYellow, 0, 0);
            Fx.SetLine(streamGlow, Fx.PissYellow, 0, 0);
        }

        void OnDestroy()
        {
            // The loop is stopped here too, in case the object is destroyed mid-stream.
            KibaFxUtil.Stop(ref loop);
            KibaFxUtil.DestroyAll(mats);
        }


        uint targetId;
        bool isPlayer;
        Transform target;
        NpcBehaviour npc;
        Pawn targetPawn;
        Vector3 fixedAt;
        float run, seconds;
        const int Points = 14;

        float arrivedAt = -1;       // < 0 until the hound has arrived
        float t;

        bool revealed;
        bool gone;
        KibaHound hound;

        Vector3 houndPos;
        LineRenderer stream, streamGlow;
        ParticleSystem drips;
        Transform puddle;
        Material puddleMat;
        float puddleAt = -1;
        readonly List<Material> mats = new List<Material>();
        /// <summary>
        /// The size has to match Points, because Pee fills and submits the whole array.
        /// </summary>
        readonly Vector3[] pts = new Vector3[14];
        EventInstance loop;
        bool streamStarted, streamStopped;
    }


    /// <summary>
    /// The scent trail drawn above a marked target, plus a glow for players and
    /// non-NPC targets. One per target; marking it again only extends it.
    /// Not shown to the marked player themselves.
    /// </summary>
    internal class KibaScentFx : MonoBehaviour
    {
        const int Lines = 3;

        /// <summary>
        /// Keyed by target id and shared by all instances. Each instance registers itself in Init
        /// and removes itself in OnDestroy.
        /// </summary>
        static readonly Dictionary<uint, KibaScentFx> Active = new Dictionary<uint, KibaScentFx>();

        uint id;
        Transform target;
        NpcBehaviour npc;
        Pawn pawn;
        float until;

        float t;
        Bounds bounds;
        float nextBounds;

        readonly LineRenderer[] lines = new LineRenderer[Lines];
        readonly Vector3[] pts = new Vector3[Points];
        const int Points = 10;
        Material lineMat;
        Material glowMat;
        Transform glow;

        /// One trace per target. A second cast on the same target only pushes this
        /// trace's deadline out instead of stacking a second one on top of the first.
        public static void Begin(uint id, float seconds, bool isPlayer)
        {
            KibaScentFx fx;
            // The fx != null check uses Unity's null, so an entry whose object was destroyed is
            // ignored. Init then overwrites it.
            if (Active.TryGetValue(id, out fx) && fx != null)
            {
                // Taking the max means a shorter recast never cuts an existing trace short.
                fx.until = Mathf.Max(fx.until, Time.time + seconds);
                return;
            }

            Transform target = KibaFxUtil.Find(id);
            if (target == null) return;

            // Not shown to the marked player.
            Pawn op = target.GetComponent<Pawn>();
            if (op != null && op.isLocalPlayer) return;

            // Each trace lives on its own new GameObject rather than on the target, and destroys
            // that object when it ends.
            new GameObject("MOD_KibaScent").AddComponent<KibaScentFx>()
                .Init(id, target, seconds, isPlayer);
        }

        void Init(uint id, Transform target, float seconds, bool isPlayer)
        {
            this.id = id;
            this.target = target;
            npc = target.GetComponent<NpcBehaviour>();
            pawn = target.GetComponent<Pawn>();
            until = Time.time + seconds;
            // Registration happens before anything else in Init, so a Begin call for the same id
            // during setup would find this instance.
            Active[id] = this;

            Measure();

            // White material; the colour comes from the lines themselves.
            lineMat = KibaOverlay.Make(Color.white);
            for (int i=0; i<Lines; i++)
            {
                LineRenderer lr = Fx.NewLine(transform, "scent");
                if (lineMat != null) lr.sharedMaterial = lineMat;
                lr.positionCount = Points;
                lr.numCapVertices = 2;
                lines[i] = lr;
            }

            // NPCs get their outline from SaiRevealFx; players and other targets
            // get a glow here.
            if (isPlayer || npc == null)
            {
                glowMat = KibaOverlay.Make(Fx.KibaScentGlow);
                if (glowMat != null)
                    glow = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one,
                                    Vector3.zero, glowMat).transform;
            }

            Plugin.Log.LogInfo($"Dynamic Marking: {target.name} shown through walls for {seconds:0}s.");
        }

        void Measure()
        {
            if (target == null) return;
            // NPCs use their real bounds. Other targets get a guessed .6 × 1.7 × .6 box scaled by
            // their clamped y scale and centred .85·s above the pivot. A scale of 2, for example,
            // gives 1.2 × 3.4 × 1.2 centred 1.7 up.
            if (npc != null)
            {
                bounds = Transmute.BoundsOf(target.gameObject);
                return;
            }
            // For players, a size guessed from their scale.
            float s = Mathf.Clamp(target.lossyScale.y, .3f, 3f);
            bounds = new Bounds(target.position + Vector3.up*.85f*s,
                                new Vector3(.6f, 1.7f, .6f) * s);
        }

        void LateUpdate()
        {
            t += Time.deltaTime;
            // The trace ends on whichever comes first: the target destroyed, the deadline reached,
            // or the NPC killed or pawn dead.
            if (target == null || Time.time >= until || (npc != null && npc.IsKilled)
                || (pawn != null && pawn.IsDead))
            {
                Destroy(gameObject);
                return;
            }

            // Bounds are remeasured every .4s. For non-NPC targets the centre is also moved every
            // frame, so the trace follows movement between measurements.
            if (Time.time >= nextBounds) { nextBounds = Time.time + .4f; Measure(); }

            if (npc == null)
            {
                float s = Mathf.Clamp(target.lossyScale.y, .3f, 3f);
                bounds.center = target.position + Vector3.up * .85f*s;
            }

            // Fades in and out rather than snapping on and off.
            float fade = Mathf.Clamp01(t / .5f) * Mathf.Clamp01((until - Time.time) / 1.2f);
            float pulse = .8f + .2f * Mathf.Sin(t * 4f);
            float wide = Mathf.Clamp(bounds.size.x, .4f, 3f);

            Vector3 anchor = new Vector3(bounds.center.x, bounds.max.y + .1f, bounds.center.z);
            Vector3 right = Camera.main != null ? Camera.main.transform.right : Vector3.right;

            for (int l=0; l<Lines; l++)
            {
                LineRenderer lr = lines[l];
                if (lr == null) continue;

                // The three lines sit at -.25, 0 and +.25 times the clamped width. Spreading them
                // along the camera's right keeps them side by side on screen.
                float off = (l - 1) * wide * .25f;
                float phase = t*3f + l*2.1f;

                for (int i=0; i<Points; i++)
                {
                    float f = i / (Points - 1f);
                    // Sway grows with height, from .4× at the base to 1.4× at the tip. Each line
                    // is offset in phase by 2.1 so the three move independently.
                    float sway = Mathf.Sin(phase + f*7f) * .08f * (.4f + f);
                    pts[i] = anchor + right*(off + sway) + Vector3.up*(f*.7f + .12f*Mathf.Sin(t*1.5f + l));
                }
                lr.SetPositions(pts);
                Fx.SetLine(lr, Fx.KibaScentLine, .85f * fade * pulse, .05f);
            }

            if (glow != null)
            {
                glow.position = bounds.center;
                // A unit primitive sphere is one unit across, so this scale makes the glow .9 of
                // the bounds' width and depth and .55 of their height.
                glow.localScale = new Vector3(bounds.size.x*.9f, bounds.size.y*.55f, bounds.size.z*.9f);
                Fx.SetColor(glowMat, new Color(Fx.KibaScentGlow.r, Fx.KibaScentGlow.g,
                                               Fx.KibaScentGlow.b,
                                               Fx.KibaScentGlow.a * .7f * fade * pulse));
            }
        }

        void OnDestroy()
        {
            // The entry is removed only if it still maps to this instance, so a newer trace that
            // replaced it is left registered.
            if (Active.TryGetValue(id, out var fx) && fx == this) Active.Remove(id);
            if (lineMat != null) Destroy(lineMat);
            if (glowMat != null) Destroy(glowMat);
        }
    }
}
