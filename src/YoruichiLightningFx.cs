/*
 * Runs an electric aura around a pawn until an absolute deadline, the pawn's death or a round
 * event. Init makes five bolt lines, or nine plus a ground ring in beast mode, along with a spark
 * emitter and one eight-point buffer. Update reshapes the visible bolts at most once per 0.06 s by
 * filling that buffer with Fx.Jagged and passing it to each bolt in turn. Sparks and the ring are
 * refreshed every frame. The local player in first person sees only two short bolts low on the
 * body.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Forked lightning that twitches every 0.06 s around a player until the given time runs out.
    internal class YoruichiLightningFx : MonoBehaviour
    {
        private Pawn pawn;
        private float until;
        private float radius;
        private bool beast;
        private float next;
        private ParticleSystem sparks;
        private LineRenderer ring;
        private Vector3[] pts;
        private readonly List<LineRenderer> bolts = new List<LineRenderer>();

        public void Init(Pawn pawn, float seconds, float radius, bool beast)
        {
            this.pawn = pawn;
            until = Time.time + seconds;
            this.radius = radius;
            this.beast = beast;

            int count = beast ? 9 : 5;
            pts = new Vector3[8];
            for (int i = 0; i < count; i++)
            {
                LineRenderer lr = Fx.NewLine(transform, "bolt" + i);
                lr.positionCount = pts.Length;
                bolts.Add(lr);
            }
            sparks = Fx.NewParticles(transform, "sparks", 200, 0.5f);
            if (beast)
            {
                ring = Fx.NewLine(transform, "ring");
                ring.sharedMaterial = Fx.SoftLine;
                ring.loop = true;
                ring.positionCount = 36;
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null)
                Destroy(gameObject);
        }

        private void Update()
        {
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            Vector3 foot = pawn.transform.position;
            bool first = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            // chest is pulled 0.2 back along the pawn's flattened facing, so the bolts gather just
            // behind the chest bone.
            Vector3 chest = Bones.Position(pawn, HumanBodyBones.Chest) - SoulReaperShared.Flat(Bones.Facing(pawn)) * 0.2f;
            Color tint = beast ? Fx.YoruichiGold : Fx.YoruichiBolt;

            if (Time.time >= next)
            {
                // Between pings the bolts keep their last shape; only this branch moves them.
                next = Time.time + 0.06f; // new fork every ping
                for (int i = 0; i < bolts.Count; i++)
                {
                    LineRenderer lr = bolts[i];
                    // In first person, bolts 2 onward are disabled, which leaves two.
                    bool visible = !first || i < 2; // only two in a player's own view
                    lr.enabled = visible;
                    if (!visible)
                        continue;

                    Vector3 from;
                    Vector3 to;
                    if (first)
                    {
                        from = foot + Vector3.up * 0.6f + Random.insideUnitSphere * 0.35f;
                        to = from + Random.onUnitSphere * 0.5f;
                    }
                    else if (beast && i >= bolts.Count - 3)
                    {
                        // In beast mode the last three bolts (6, 7 and 8 of nine) arc from the
                        // chest down to a random ground point between 0.6 and 1 times radius from
                        // the feet.
                        from = chest + Random.insideUnitSphere * 0.4f;
                        Vector2 land = Random.insideUnitCircle.normalized * (radius * Random.Range(0.6f, 1f));
                        to = foot + new Vector3(land.x, 0.05f, land.y);
                    }
                    else
                    {
                        // The remaining bolts stay around the chest, spread wider in beast mode,
                        // with their ends lifted by up to 0.4.
                        float spread = beast ? 0.9f : 0.5f;
                        from = chest + Random.insideUnitSphere * spread;
                        to = chest + Random.insideUnitSphere * spread + Vector3.up * Random.Range(0f, 0.4f);
                    }
                    Fx.Jagged(pts, from, to, 0.12f);
                    lr.SetPositions(pts);
                    // Each ping picks a tint up to halfway toward white, an alpha of 0.6–1 and a
                    // width of 0.02–0.05.
                    Fx.SetLine(lr, Color.Lerp(tint, Color.white, Random.value * 0.5f),
                        Random.Range(0.6f, 1f), Random.Range(0.02f, 0.05f));
                }
            }

            // Sparks fire on about 90% of frames in beast mode and about 50% otherwise.
            if (sparks != null && Random.value < (beast ? 0.9f : 0.5f))
                Fx.Emit(sparks, chest + Random.insideUnitSphere * 0.5f, Random.onUnitSphere * 2f,
                    Random.Range(0.03f, 0.07f), 0.3f, tint);

            if (ring != null)
            {
                // The halo stays ankle-level but jitters in radius.
                for (int i = 0; i < ring.positionCount; i++)
                {
                    float a = (float)i / ring.positionCount * Mathf.PI * 2f;
                    // Each of the 36 points gets a new random radius between 0.92 and 1.05 every
                    // frame.
                    float r = Random.Range(0.92f, 1.05f);
                    ring.SetPosition(i, foot + Vector3.up * 0.05f + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius * r);
                }
                Fx.SetLine(ring, tint, 0.5f, 0.05f);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
