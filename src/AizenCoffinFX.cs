/*
 * Four self-contained visual effects in the Aizen palette. Each is configured by Init, animated in
 * Update from its own timer, and destroyed when that timer runs out, when its pawn is gone, or
 * when a round starts or ends. Every one subscribes Kill to RoundEvents in Init and unsubscribes
 * in OnDestroy, which also destroys the materials it holds. The coffin tracks a networked NPC
 * until its strike time. The glass wall also adds a BoxCollider and, on the server, a carving
 * NavMeshObstacle, so it blocks movement for its lifetime.
 */
using FMODUnity;
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    // Kairanken: a walled enclosure rises around the target with visible seams - the coffin
    // being built - then spears drive into it.
    internal class AizenCoffinFx : MonoBehaviour
    {
        /// <summary>
        /// Resolved once from the network id. If the lookup fails it stays null, and the coffin
        /// stays at the feet position given to Init.
        /// </summary>
        private Transform npc;
        private Vector3 feet;
        /// <summary>
        /// Half the side of the square footprint, and the wall height. These defaults apply unless
        /// Init can read a renderer's bounds.
        /// </summary>
        private float half = 0.8f;
        private float height = 2.2f;
        /// <summary>
        /// Seconds from start to the strike. The walls, the roof and the spears are all timed as
        /// fractions of it.
        /// </summary>
        private float close;
        private EventReference impact;
        private float t;
        /// <summary>
        /// Indices 0 to 3 are the side walls and index 4 is the roof panel.
        /// </summary>
        private readonly Transform[] walls = new Transform[5];
        private readonly List<LineRenderer> seams = new List<LineRenderer>();
        private readonly List<Transform> spears = new List<Transform>();
        private Material wallMat;
        private Material spearMat;
        private bool struck;

        public void Init(uint npcId, Vector3 feet, float close, EventReference impact)
        {
            this.feet = feet;
            this.close = close;
            this.impact = impact;
            // NetworkClient.spawned maps network ids to the identities spawned on this client. An
            // id it does not contain leaves npc null and keeps the default size.
            if (NetworkClient.spawned.TryGetValue(npcId, out NetworkIdentity identity) && identity != null)
            {
                npc = identity.transform;
                Renderer renderer = identity.GetComponentInChildren<Renderer>();
                if (renderer != null)
                {
                    // The footprint fits the wider horizontal extent plus 0.25 clearance, clamped
                    // to 0.6..2.5, so extents of 0.4 and 0.3 give 0.65. The height adds 0.4 to the
                    // bounds height, clamped to 1.2..5, so a 1.8-tall NPC gives 2.2.
                    half = Mathf.Clamp(Mathf.Max(renderer.bounds.extents.x, renderer.bounds.extents.z) + 0.25f, 0.6f, 2.5f);
                    height = Mathf.Clamp(renderer.bounds.size.y + 0.4f, 1.2f, 5f);
                }
            }

            // All five walls share one material, and all spears share another. A single SetColor
            // on spearMat therefore fades every spear at once.
            wallMat = SoulReaperDraw.Mat(new Color(Fx.AizenBlack.r, Fx.AizenBlack.g, Fx.AizenBlack.b, 0.95f));
            spearMat = SoulReaperDraw.Mat(Fx.AizenPurple);
            for (int i = 0; i < 5; i++)
            {
                // Created at zero scale, so the walls stay invisible until Update sizes them.
                walls[i] = SoulReaperDraw.Piece(transform, PrimitiveType.Cube, Vector3.zero, Vector3.zero, Vector3.zero, wallMat);
            }

            for (int i = 0; i < 4; i++)
            {
                LineRenderer seam = Fx.NewLine(transform, "seam" + i);
                seam.sharedMaterial = Fx.SoftLine;
                // Local space lets the seams follow the root as it tracks the target.
                seam.useWorldSpace = false;
                seams.Add(seam);
            }

            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            // A destroyed Unity object compares equal to null, so the handler does nothing if it
            // fires after the component is gone.
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The lifetime ends 0.7 s after the strike, the same moment the spear fade reaches
            // zero.
            if (t >= close + 0.7f)
            {
                Destroy(gameObject);
                return;
            }

            if (npc != null && !struck)
            {
                // Follows the NPC while the coffin forms. After the strike the position freezes,
                // so the spears hit where the target last was.
                feet = npc.position;
            }

            transform.position = feet;
            // For close = 1, the walls rise from 0 to 0.65 s, the roof descends from 0.55 to 0.9
            // s, and the strike comes at 1 s.
            float rise = Mathf.Clamp01(t / (close * 0.65f));
            float doors = Mathf.Clamp01((t - close * 0.55f) / (close * 0.35f));
            // An ease-out curve. With height 2.2, rise 0.5 already gives 2.2 * 0.75 = 1.65, so the
            // walls shoot up fast and slow near the top.
            float rimHeight = height * (1f - (1f - rise) * (1f - rise));

            if (!struck)
            {
                // Cage of four walls plus a roof panel, rising out of the ground.
                for (int i = 0; i < 4; i++)
                {
                    float angle = i * 90f;
                    Quaternion r = Quaternion.Euler(0f, angle, 0f);
                    walls[i].localRotation = r;
                    // Each wall is pushed out by half along its own rotated forward and centred at
                    // half its current height, so its bottom stays on the ground.
                    walls[i].localPosition = r * new Vector3(0f, rimHeight * 0.5f, half);
                    // A width of 2 * half plus the 0.12 thickness makes neighbouring walls overlap
                    // at the corners instead of leaving gaps.
                    walls[i].localScale = new Vector3(half * 2f + 0.12f, rimHeight, 0.12f);
                }

                // The roof starts 2.5 above the rim and slides down to full height as doors goes
                // from 0 to 1. Its scale stays zero until doors passes 0.
                walls[4].localPosition = new Vector3(0f, height + (1f - doors) * 2.5f, 0f);
                walls[4].localScale = doors > 0f ? new Vector3(half * 2f + 0.12f, 0.12f, half * 2f + 0.12f) : Vector3.zero;

                // Visible seams at the corners, pulsing like a sealed container.
                for (int i = 0; i < 4; i++)
                {
                    float angle = (i * 90f + 45f) * Mathf.Deg2Rad;
                    // With 45-degree offsets and radius half * 1.414 (half times root two), each
                    // seam lands on a corner of the square footprint.
                    Vector3 c = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle)) * half * 1.414f;
                    seams[i].SetPosition(0, c);
                    seams[i].SetPosition(1, c + Vector3.up * rimHeight);
                    // The third argument pulses between 0.3 and 0.9 at 20 rad/s, and each seam is
                    // shifted in phase by its index.
                    Fx.SetLine(seams[i], Fx.AizenPurple, 0.6f + Mathf.Sin(t * 20f + i) * 0.3f, 0.07f);
                }
            }

            // Checked after the walls are laid out, so on the strike frame they are posed once
            // more before Strike hides them.
            if (!struck && t >= close)
            {
                Strike();
            }

            if (struck)
            {
                // Spears drive in toward the target, then fade out.
                float fly = Mathf.Clamp01((t - close) / 0.12f);
                // The spears travel in over 0.12 s. The fade starts 0.2 s after the strike and
                // reaches 0 at close + 0.7.
                float fade = 1f - Mathf.Clamp01((t - close - 0.2f) / 0.5f);
                for (int i = 0; i < spears.Count; i++)
                {
                    Transform s = spears[i];
                    Vector3 dir = s.localRotation * Vector3.forward;
                    // Each spear sits on a line through the cage centre at half height, along its
                    // own forward. It moves in from half + 2.5 to half * 0.4 + 0.6, which for half
                    // 0.8 is 3.3 down to 0.92.
                    s.localPosition = Vector3.up * height * 0.5f - dir * Mathf.Lerp(half + 2.5f, half * 0.4f + 0.6f, fly);
                }

                if (spearMat != null)
                {
                    Fx.SetColor(spearMat, new Color(Fx.AizenPurple.r, Fx.AizenPurple.g, Fx.AizenPurple.b, fade));
                }
            }
        }

        private void Strike()
        {
            // Set first, so later frames skip the forming branch and stop tracking the NPC.
            struck = true;
            for (int i = 0; i < 5; i++)
            {
                walls[i].gameObject.SetActive(false);
            }

            foreach (LineRenderer seam in seams)
            {
                seam.enabled = false;
            }

            for (int i = 0; i < 12; i++)
            {
                Vector3 dir = Random.onUnitSphere;
                // Halving the vertical part before normalizing tilts the spears toward the
                // horizontal.
                dir.y *= 0.5f;
                Transform spear = SoulReaperDraw.Piece(transform, PrimitiveType.Cube, Vector3.zero,
                    new Vector3(0.07f, 0.07f, 1.4f), Vector3.zero, spearMat);
                spear.localRotation = Quaternion.LookRotation(dir.normalized);
                spears.Add(spear);
            }

            // Uses the frozen feet, so the sound, burst, ring and shake play at the target's last
            // tracked position.
            Vector3 center = feet + Vector3.up * height * 0.5f;
            Fx.PlaySound(impact, center);
            SoulReaperDraw.Burst(center, Fx.AizenBlack, 60, 5f, 0.18f, 0.8f, 0.6f, Fx.AizenPurple);
            SoulReaperDraw.Ring(center, Vector3.up, 0.4f, half * 3f, Fx.AizenPurple, 0.15f, 0.5f);
            SoulReaperDraw.Shake(center, 14f, 0.3f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (wallMat != null)
            {
                Destroy(wallMat);
            }

            if (spearMat != null)
            {
                Destroy(spearMat);
            }
        }
    }

    // Mirror kyokasuigetsu: a burst of glassy slivers with rings spreading over the floor.
    internal class AizenMirrorFx : MonoBehaviour
    {
        private const float Life = 1.1f;
        private readonly List<Transform> shards = new List<Transform>();
        private readonly List<Vector3> vel = new List<Vector3>();
        private readonly List<Vector3> spin = new List<Vector3>();
        private Material mat;
        private float t;

        public void Init(Vector3 feet, bool big)
        {
            // The root is lifted by Life (1.1) above the feet. The shards start within 0.3 of it,
            // while both rings are drawn just above the floor.
            transform.position = feet + Vector3.up * Life;
            mat = SoulReaperDraw.Mat(new Color(Fx.AizenGlass.r, Fx.AizenGlass.g, Fx.AizenGlass.b, 0.8f));
            int count = big ? 34 : 18;
            for (int i = 0; i < count; i++)
            {
                // Each shard is a thin card: side 0.08 to 0.22, a height ratio of 0.6 to 1.6,
                // depth 0.01, and a random starting rotation.
                float s = Random.Range(0.08f, 0.22f);
                Transform shard = SoulReaperDraw.Piece(transform, PrimitiveType.Cube, Random.insideUnitSphere * 0.3f,
                    new Vector3(s, s * Random.Range(0.6f, 1.6f), 0.01f), Random.insideUnitSphere * 180f, mat);
                shards.Add(shard);
                // shards, vel and spin are parallel lists sharing an index. Velocity is a random
                // direction at 1.5..5 for big bursts or 1.5..3 otherwise, plus one unit upward.
                vel.Add(Random.onUnitSphere * Random.Range(1.5f, big ? 5f : 3f) + Vector3.up);
                spin.Add(Random.insideUnitSphere * 600f);
            }

            SoulReaperDraw.Ring(feet + Vector3.up * 0.05f, Vector3.up, 0.2f, big ? 4f : 2.5f, new Color(0.6f, 0.8f, 1f), 0.08f, 1f);
            SoulReaperDraw.Ring(feet + Vector3.up * 0.05f, Vector3.up, 0.1f, big ? 2.5f : 1.5f, new Color(0.6f, 0.8f, 1f), 0.05f, 1.2f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life)
            {
                Destroy(gameObject);
                return;
            }

            for (int i = 0; i < shards.Count; i++)
            {
                // A gravity of 5 units/s² is integrated per frame. Spin is in degrees per second.
                vel[i] += Vector3.down * 5f * Time.deltaTime;
                shards[i].localPosition += vel[i] * Time.deltaTime;
                shards[i].Rotate(spin[i] * Time.deltaTime);
            }

            // Alpha is a linear fade times a 0.3..0.9 shimmer at 30 rad/s. At t = 0.55 the fade is
            // 0.5, so alpha peaks at 0.45 there.
            float fade = 1f - t / Life;
            float shimmer = 0.6f + Mathf.Sin(t * 30f) * 0.3f;
            if (mat != null)
            {
                Fx.SetColor(mat, new Color(Fx.AizenGlass.r, Fx.AizenGlass.g, Fx.AizenGlass.b, fade * shimmer));
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (mat != null)
            {
                Destroy(mat);
            }
        }
    }

    // Hall of mirrors - a frosted glass wall, but solid: a BoxCollider (bodies) plus a
    // NavMeshObstacle on the server (walkers route around it).
    internal class AizenDankuFx : MonoBehaviour
    {
        /// <summary>
        /// An absolute end time on the Time.time clock. t separately accumulates frame time for the
        /// grow and pulse animations.
        /// </summary>
        private float until;
        private float seconds;
        private float width;
        private float height;
        private float t;
        private Material paneMat;
        private Transform pane;
        private LineRenderer frame;
        private readonly List<LineRenderer> grid = new List<LineRenderer>();

        public void Init(Vector3 floor, float yaw, float seconds, float width, float height)
        {
            this.seconds = seconds;
            this.width = width;
            this.height = height;
            until = Time.time + seconds;
            transform.position = floor;
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);

            // The collider and the obstacle are added whether or not the visuals below are built.
            // Without Fx.LineMaterial, the wall therefore blocks without being drawn.
            BoxCollider col = gameObject.AddComponent<BoxCollider>();
            col.size = new Vector3(width, height, 0.3f);
            // Centred at half height, so the box stands on the floor point rather than straddling
            // it.
            col.center = new Vector3(0f, height * 0.5f, 0f);
            if (NetworkServer.active)
            {
                NavMeshObstacle obstacle = gameObject.AddComponent<NavMeshObstacle>();
                obstacle.shape = NavMeshObstacleShape.Box;
                obstacle.size = new Vector3(width, height, 0.5f);
                obstacle.center = new Vector3(0f, height * 0.5f, 0f);
                // Carving cuts the box out of the NavMesh. With carveOnlyStationary off, the
                // carving updates even while the object moves. The obstacle is 0.5 deep against
                // the collider's 0.3.
                obstacle.carving = true;
                obstacle.carveOnlyStationary = false;
            }

            if (Fx.LineMaterial != null)
            {
                paneMat = SoulReaperDraw.Mat(new Color(Fx.AizenGlass.r, Fx.AizenGlass.g, Fx.AizenGlass.b, 0.16f));
                pane = SoulReaperDraw.Piece(transform, PrimitiveType.Cube, new Vector3(0f, height * 0.5f, 0f),
                    new Vector3(width, height, 0.04f), Vector3.zero, paneMat);
                frame = Fx.NewLine(transform, "frame");
                frame.sharedMaterial = Fx.SoftLine;
                frame.useWorldSpace = false;
                frame.loop = true;
                frame.positionCount = 4;
                frame.SetPosition(0, new Vector3(-width * 0.5f, 0f, 0f));
                frame.SetPosition(1, new Vector3(-width * 0.5f, height, 0f));
                frame.SetPosition(2, new Vector3(width * 0.5f, height, 0f));
                frame.SetPosition(3, new Vector3(width * 0.5f, 0f, 0f));
                // Dividers fall roughly every 0.8 units, with the cell count clamped to 2..12, and
                // only interior lines are drawn. Width 4 gives 5 cells and lines at x = -1.2,
                // -0.4, 0.4 and 1.2. Width 0.5 rounds to 1 cell, is clamped to 2, and draws one
                // line in the middle.
                int hCells = Mathf.Clamp(Mathf.RoundToInt(width / 0.8f), 2, 12);
                for (int i = 1; i < hCells; i++)
                {
                    LineRenderer v = Fx.NewLine(transform, "grid" + i);
                    v.sharedMaterial = Fx.SoftLine;
                    v.useWorldSpace = false;
                    float x = -width * 0.5f + width * i / hCells;
                    v.SetPosition(0, new Vector3(x, 0f, 0f));
                    v.SetPosition(1, new Vector3(x, height, 0f));
                    grid.Add(v);
                }

                SoulReaperDraw.Burst(floor + Vector3.up * height * 0.5f, Fx.AizenGlass, 30, 2f, 0.1f, 0.6f);
            }

            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (Time.time >= until)
            {
                if (Fx.LineMaterial != null)
                {
                    SoulReaperDraw.Burst(transform.position + Vector3.up * height * 0.5f, Fx.AizenGlass, 40, 3f, 0.08f, 0.6f, 0.5f);
                }

                Destroy(gameObject);
                return;
            }

            float grow = Mathf.Clamp01(t / 0.25f);
            // During the last 1.2 s the wall blinks as a square wave between full strength and
            // 0.3.
            float flicker = until - Time.time < 1.2f ? (Mathf.Sin(t * 40f) > 0f ? 1f : 0.3f) : 1f;
            if (pane != null)
            {
                // The visible pane grows upward from the floor over 0.25 s, while the collider is
                // full size from the start.
                pane.localScale = new Vector3(width, height * grow, 0.04f);
                pane.localPosition = new Vector3(0f, height * grow * 0.5f, 0f);
            }

            float beat = 0.5f + Mathf.Sin(t * 3f) * 0.2f;
            if (paneMat != null)
            {
                // From the first frame this replaces the 0.16 alpha set in Init with 0.14, scaled
                // by flicker.
                Fx.SetColor(paneMat, new Color(Fx.AizenGlass.r, Fx.AizenGlass.g, Fx.AizenGlass.b, 0.14f * flicker));
            }

            if (frame != null)
            {
                Fx.SetLine(frame, Fx.AizenGlass, beat * flicker * grow, 0.06f);
            }

            for (int i = 0; i < grid.Count; i++)
            {
                // Grid lines get 30 percent of the frame's pulse and a thinner width.
                Fx.SetLine(grid[i], Fx.AizenGlass, beat * 0.3f * flicker * grow, 0.025f);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (paneMat != null)
            {
                Destroy(paneMat);
            }
        }
    }

    // Being the Fox: white feather wings that appear behind the pawn and beat gently for a while.
    internal class AizenWingsFx : MonoBehaviour
    {
        private Pawn pawn;
        private float until;
        private float t;
        private Material mat;
        private Transform left;
        private Transform right;
        private ParticleSystem motes;

        /// <summary>
        /// pawn must be non-null here, because its position is read for the opening burst.
        /// </summary>
        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            until = Time.time + seconds;
            mat = SoulReaperDraw.Mat(new Color(Fx.AizenWing.r, Fx.AizenWing.g, Fx.AizenWing.b, 0.92f));
            left = Wing(-1f);
            right = Wing(1f);
            motes = Fx.NewParticles(transform, "motes", 120, -0.05f);
            SoulReaperDraw.Burst(pawn.transform.position + Vector3.up, Fx.AizenWing, 50, 4f, 0.12f, 0.9f, 0f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private Transform Wing(float side)
        {
            Transform root = new GameObject(side < 0f ? "left" : "right").transform;
            root.SetParent(transform, false);
            int feathers = 6;
            for (int i = 0; i < feathers; i++)
            {
                // Six feathers fan out: length shrinks from 1.3 to 0.6 while the splay widens from
                // 25 to 115 degrees. For example, i = 2 gives length 1.02 at 61 degrees. The sign
                // of side mirrors the roll for the left wing.
                float length = Mathf.Lerp(1.3f, 0.6f, i / (float)(feathers - 1));
                float angle = Mathf.Lerp(25f, 115f, i / (float)(feathers - 1));
                Transform pivot = new GameObject("f" + i).transform;
                pivot.SetParent(root, false);
                pivot.localRotation = Quaternion.Euler(0f, 0f, -side * angle);
                // The sphere is squashed into a flat blade and offset by half its length, so its
                // base sits on the pivot and it swings from there.
                SoulReaperDraw.Piece(pivot, PrimitiveType.Sphere, new Vector3(0f, length * 0.5f, 0f),
                    new Vector3(0.16f, length, 0.03f), Vector3.zero, mat);
            }

            return root;
        }

        private void Kill()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Ends on timeout, death or a destroyed pawn. The parting burst also requires that the
            // pawn still exists.
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                if (pawn != null && Fx.LineMaterial != null)
                {
                    SoulReaperDraw.Burst(pawn.transform.position + Vector3.up * 1.3f, Fx.AizenWing, 30, 2.5f, 0.1f, 0.8f, -0.2f);
                }

                Destroy(gameObject);
                return;
            }

            // Both wings are hidden for the local player while that player is in first person, and
            // shown again otherwise.
            bool firstPerson = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            left.gameObject.SetActive(!firstPerson);
            right.gameObject.SetActive(!firstPerson);
            Vector3 shoulders = Bones.Position(pawn, HumanBodyBones.Chest);
            Vector3 forward = SoulReaperShared.Flat(Bones.Facing(pawn));
            // Anchored 0.18 behind and 0.1 above the chest bone, facing the flattened body
            // direction.
            transform.position = shoulders - forward * 0.18f + Vector3.up * 0.1f;
            transform.rotation = Quaternion.LookRotation(forward);
            // The wings flap by plus or minus 22 degrees at 3.2 rad/s around a 35-degree splay.
            // The two angles are mirrored so both wings beat together.
            float beat = Mathf.Sin(t * 3.2f) * 22f;
            left.localRotation = Quaternion.Euler(0f, 35f + beat, 0f);
            right.localRotation = Quaternion.Euler(0f, -35f - beat, 0f);
            // The wings scale in from 0 to full size over 0.4 s.
            float appear = Mathf.Clamp01(t / 0.4f);
            left.localScale = right.localScale = Vector3.one * appear;
            // A mote is emitted on about half of the frames, so the emission rate follows the
            // frame rate.
            if (motes != null && Random.value < 0.5f)
            {
                Fx.Emit(motes, transform.position + Random.insideUnitSphere * 0.8f, Vector3.down * 0.3f,
                    Random.Range(0.04f, 0.09f), 1.2f, Fx.AizenWing);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (mat != null)
            {
                Destroy(mat);
            }
        }
    }
}
