/*
 * God Shot picks one monster, hits it once and broadcasts a shot effect. Every client draws that
 * shot from the start point to the target. UsoppPad runs wherever it is begun: it animates a
 * springy leaf pad and launches only the local player who stands on it. UsoppPadServer exists only
 * while the server is active and keeps players over its spot invulnerable. Both pad objects are
 * unparented scene objects that time themselves out, and the server one also ends when a round
 * starts or ends.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ---------------------------------------------------------------------------------------
    // Usopp: God Shot.
    // One hit on a monster anywhere inside the shot range.
    //
    // The monster under the pointer comes first, however far. Only when there is none does it
    // take the monster closest in angle to the aim, inside the configured cone.
    // ---------------------------------------------------------------------------------------
    public class UsoppGodShotSpell : OnePieceSpell
    {
        const int TagShot = Fx.UsoppGodShotCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server resolves the shot; clients see it through Play. Without a caster
            // pawn there is no aim to take.
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                Vector3 toe, look;
                PokeAim.Get(casterPawn, out toe, out look);
                // The configured range is held to 10–400 m, so a setting of 1000 reaches 400 and a
                // setting of 2 reaches 10.
                float range = Mathf.Clamp(Cfg.UsoppGodShotRange.Value, 10f, 400f);

                // A killed monster returned by the ray is treated like no hit, so the cone search
                // below runs instead.
                NpcBehaviour monster = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, toe, look, range, 0.5f).Npc;
                if (monster == null || monster.IsKilled)
                {
                    float cone = Mathf.Clamp(Cfg.UsoppGodShotCone.Value, 1f, 90f);
                    // Cleared so a dead monster from the ray never survives when the cone search
                    // finds nothing.
                    monster = null;
                    foreach (var npc in OnePieceKit.Monsters(toe, range))
                    {
                        float angle = Vector3.Angle(look, npc.CenterPosition - toe);
                        // Each candidate that beats the current best angle becomes the best, and
                        // its angle becomes the new limit. The loop therefore ends with the
                        // smallest angle strictly under the configured cone. With a 20° cone and
                        // monsters at 15° and 8°, the 8° one wins, and one at exactly 20° is never
                        // taken.
                        if (angle < cone)
                        {
                            cone = angle;
                            monster = npc;
                        }
                    }
                }
                if (monster == null)
                {
                    // Neither the ray nor the cone found a target, so the cast is refunded and no
                    // effect message is sent.
                    Refund("God Shot", "no monster anywhere near your aim");
                    return;
                }

                Vector3 tip;
                // The shot starts at the wand tip when one is found, otherwise at the aim origin.
                // This point sets both the push direction and the effect's start.
                Vector3 start = PokeAim.WandTip(this, out tip) ? tip : toe;
                Vector3 to = monster.CenterPosition;
                // A negative configured damage is floored at zero. The push of 14 follows the line
                // from the start to the monster's centre.
                OnePieceKit.Hit(monster, Mathf.Max(0, Cfg.UsoppGodShotEnemyDamage.Value),
                    (to - start).normalized, 14f, NetworkcasterIdentity, true);
                // The quaternion carries the start point in x, y and z and the monster's netId in
                // w. Play reads only the start and uses the message position as the end.
                Send(TagShot, to, new Quaternion(start.x, start.y, start.z, monster.netId));
                Plugin.Log.LogInfo(System.String.Format("God Shot hit {0} {1:0} m away.",
                    monster.name, Vector3.Distance(start, to)));
            }
            catch (System.Exception ex) { Plugin.Log.LogError("God Shot failed: " + ex); }
        }

        protected override bool Play(int code, Vector3 position, Quaternion data)
        {
            // Other codes return false, so this handler draws only its own tag.
            if (code != TagShot)
            {
                return false;
            }
            // The start point the server sent goes through PokeAim.StartPoint before drawing; the
            // message position is the target's centre.
            var start = PokeAim.StartPoint(this, new Vector3(data.x, data.y, data.z));
            Fx.UsoppGodShot(start, position);
            // Two sounds play, one at the start and one at the target, told apart by the flag.
            Sound(start, false);
            Sound(position, true);
            return true;
        }
    }

    // ---------------------------------------------------------------------------------------
    // Usopp: the pad.
    // A living weapon on the floor. Stand on it and it fires you - the direction you are
    // looking, with the configured height and forward push.
    //
    // Every client builds its own picture of the pad, and each client only launches its own
    // local player.
    //
    // It does not end after one use. It is out for its time and, while it is out, it keeps
    // doing its job for everybody.
    // ---------------------------------------------------------------------------------------
    internal class UsoppPad : OnePieceAnim
    {
        /// <summary>
        /// Both the horizontal reach and the upper vertical reach of the launch check; it also sets
        /// the leaf length in the model.
        /// </summary>
        public const float Radius = 0.9f;

        /// <summary>
        /// until is the expiry time, cooldown the earliest next launch, and bounce a squash phase
        /// set to 1 on each launch that decays to 0.
        /// </summary>
        float until, height, forward, cooldown, bounce;
        Transform pad, bulb;

        public static void Begin(Vector3 at, float seconds, float height, float forward)
        {
            // A scene object, not a child of the wand: it lives at the spot.
            var obj = new GameObject("MOD_UsoppPad");
            var p = obj.AddComponent<UsoppPad>();
            p.Init(at, seconds, height, forward);
        }

        void Init(Vector3 at, float seconds, float height, float forward)
        {
            Hook();
            transform.position = at;
            until = Time.time + seconds;
            this.height = height;
            this.forward = forward;
            // Visuals are built only when effects are on. The launch check in Update still runs
            // when pad stays null.
            if (OnePieceFx.On)
            {
                Build();
            }
        }

        void Build()
        {
            var leaf = OnePieceFx.Solid(new Color(0.30f, 0.72f, 0.25f, 1f), 0.05f);
            var stem = OnePieceFx.Solid(new Color(0.16f, 0.45f, 0.14f, 1f), 0f);
            var glow = OnePieceFx.Solid(new Color(0.95f, 0.85f, 0.30f, 1f), 0.25f);
            pad = new GameObject("pad").transform;
            pad.SetParent(transform, false);
            Fx.Part(pad, PrimitiveType.Cylinder, new Vector3(0f, 0.12f, 0f), new Vector3(1.5f, 0.12f, 1.5f), Vector3.zero, stem);
            Fx.Part(pad, PrimitiveType.Sphere, new Vector3(0f, 0.22f, 0f), new Vector3(1.35f, 0.25f, 1.35f), Vector3.zero, leaf);
            // Six leaves, every 60° and offset by 15°, alternate between the two greens.
            for (int i = 0; i < 6; i++)
            {
                var leafy = new GameObject("leaf" + i).transform;
                leafy.SetParent(pad, false);
                leafy.localRotation = Quaternion.Euler(0f, i * 60f + 15f, 0f);
                Fx.Part(leafy, PrimitiveType.Sphere, new Vector3(0f, 0.10f, 0.95f),
                    new Vector3(0.55f, 0.06f, Radius), new Vector3(-8f, 0f, 0f), i % 2 == 0 ? leaf : stem);
            }
            bulb = Fx.Part(pad, PrimitiveType.Sphere, new Vector3(0f, 0.38f, 0f), Vector3.one * 0.22f, Vector3.zero, glow).transform;
            // The pad starts almost flat; Update grows it to full size over 0.35 s.
            pad.localScale = Vector3.one * 0.05f;
        }

        void Update()
        {
            t += Time.deltaTime;
            // After expiry the pad shrinks toward zero for half a second and is then destroyed; no
            // launches happen in that time.
            if (Time.time >= until)
            {
                if (pad != null)
                {
                    pad.localScale = Vector3.Lerp(pad.localScale, Vector3.zero, Time.deltaTime * 8f);
                }
                if (Time.time >= until + 0.5f)
                {
                    Destroy(gameObject);
                }
                return;
            }
            // bounce falls at 3 per second, so a launch squash lasts about a third of a second.
            bounce = Mathf.Max(0f, bounce - Time.deltaTime * 3f);
            if (pad != null)
            {
                var grown = Mathf.Clamp01(t / 0.35f);
                // squash is 1 at bounce 1 and at bounce 0, and dips to 0.65 at bounce 0.5. At full
                // growth that gives a scale of (1.35, 0.65, 1.35) × 0.75.
                var squash = 1f - Mathf.Sin(bounce * Mathf.PI) * 0.35f;
                pad.localScale = new Vector3(grown * (2f - squash), grown * squash, grown * (2f - squash)) * 0.75f;
                if (bulb != null)
                {
                    bulb.localPosition = new Vector3(0f, 0.38f + Mathf.Sin(t * 4f) * 0.03f, 0f);
                }
            }

            var pawn = Pawn.LocalInstance;
            // Only the local player is tested, and not while dead or within 0.8 s of the last
            // launch.
            if (pawn == null || pawn.IsDead || Time.time < cooldown)
            {
                return;
            }
            var offset = pawn.transform.position - transform.position;
            // The player's position must lie from 0.3 m below the pad to Radius above it, then
            // within Radius horizontally.
            if (offset.y < -0.3f || offset.y > Radius)
            {
                return;
            }
            offset.y = 0f;
            if (offset.sqrMagnitude > Radius * Radius)
            {
                return;
            }
            // The cooldown stops a player still standing on the pad from being relaunched on the
            // next frame.
            cooldown = Time.time + 0.8f;
            bounce = 1f;

            // The launch runs on the client that owns the player standing on the pad.
            var look = pawn.AimDirection.sqrMagnitude > 0.01f ? pawn.AimDirection : pawn.transform.forward;
            // The launch uses the height and forward push fixed at Begin.
            OnePieceLaunch.Begin(pawn, look, height, forward);
            OnePieceFx.Burst(transform.position + Vector3.up * 0.4f, 0.8f,
                new Color(0.50f, 0.90f, 0.40f, 1f), new Color(0.95f, 0.90f, 0.40f, 1f), 14);
        }
    }

    // Server side of a pad: every player standing on it is kept invulnerable for a few
    // seconds, refreshed five times a second while the pad is out.
    internal class UsoppPadServer : MonoBehaviour
    {
        Vector3 at;
        /// <summary>
        /// next throttles the player scan to once every 0.2 s.
        /// </summary>
        float until, next;

        public static void Begin(Vector3 at, float seconds)
        {
            var server = new GameObject("MOD_UsoppPadServer").AddComponent<UsoppPadServer>();
            server.at = at;
            server.until = Time.time + seconds;
            // Subscribed so a round change removes it; OnDestroy unsubscribes.
            RoundEvents.Started += server.Stop;
            RoundEvents.Ended += server.Stop;
        }

        void Stop()
        {
            // A destroyed component compares equal to null in Unity, so an event arriving after
            // destruction does nothing.
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        void Update()
        {
            // The object is also destroyed once this is no longer the server.
            if (!NetworkServer.active || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next)
            {
                return;
            }
            next = Time.time + 0.2f;
            foreach (Pawn pawn in ShadowHelpers.Players())
            {
                if (pawn == null || pawn.IsDead || pawn.Hurtbox == null)
                {
                    continue;
                }
                var offset = pawn.transform.position - at;
                // A player counts as on the pad when within 1.2 m vertically and inside the
                // squared horizontal distance below.
                if (Mathf.Abs(offset.y) > 1.2f)
                {
                    continue;
                }
                offset.y = 0f;
                if (offset.sqrMagnitude < 1.2959999f)
                {
                    // Max keeps any longer invulnerability already set. Each pass pushes the end 5
                    // s ahead, so protection runs out about 5 s after the last pass that found the
                    // player.
                    pawn.Hurtbox.InvulnerableTime = Mathf.Max(pawn.Hurtbox.InvulnerableTime, Time.time + 5f);
                }
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
