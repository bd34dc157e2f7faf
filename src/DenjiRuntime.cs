/*
 * Five effect classes, each of which calls Hook in Init, stores its pawn, caster or positions,
 * sets life and builds its parts; Tick then redraws those parts every frame from t and life. The
 * two saw effects attach DenjiBlade instances in front of a pawn and spin their teeth every frame.
 * The other three draw a smoke burst with an expanding ring, an extending chain with a hook head,
 * and a blood mist with two pulses. Tick relies on the fields Init sets. The arm saw, chain and
 * form effects destroy their own object once their pawn or caster is gone.
 */
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // 電鋸 1 ─ 天切り：両腕の電鋸が前方へ一直線。
    internal class DenjiArmSawFx : EdwardKitFx
    {
        private Pawn pawn;
        private DenjiBlade left;
        private DenjiBlade right;
        private ParticleSystem sparks;
        private float reach;
        private float nextSound;
        private EventReference impact;

        public void Init(Pawn pawn, float seconds, float reach, EventReference impact)
        {
            Hook();
            this.pawn = pawn;
            this.reach = reach;
            this.impact = impact;
            // The extra 0.25 matches the retract window in grow. For seconds 1, life is 1.25 and
            // the blades shrink from t 1.0 to 1.25.
            life = Mathf.Max(0.3f, seconds) + 0.25f;

            // Both blades are 0.9 long, which gives 16 teeth each.
            left = new DenjiBlade(transform, 0.9f, 0.16f);
            right = new DenjiBlade(transform, 0.9f, 0.16f);
            sparks = Fx.NewParticles(transform, "sparks", 260, 1.2f);
        }

        protected override void Tick(float k)
        {
            if (pawn == null) { Destroy(gameObject); return; }

            // If the aim vector is near zero, the pawn's forward is used instead.
            Vector3 aim = pawn.AimDirection.sqrMagnitude > 0.0001f ? pawn.AimDirection.normalized : pawn.transform.forward;
            Vector3 eye = pawn.LookOrigin;
            // Crossing world up with a straight-up or straight-down aim gives a near-zero vector,
            // so the next line falls back to the pawn's right.
            Vector3 right0 = Vector3.Cross(Vector3.up, aim).normalized;
            if (right0.sqrMagnitude < 1e-4f) right0 = pawn.transform.right;

            // 展開は素早く、回収しながら小さくなる
            float grow = Mathf.Clamp01(t / 0.15f) * (1f - Mathf.Clamp01((t - (life - 0.25f)) / 0.25f));

            // 毎フレーム少しだけ揺らす
            Vector3 jitter = Random.insideUnitSphere * 0.01f;

            // grow rises from 0 to 1 over the first 0.15 of t and falls back to 0 over the last
            // 0.25 before life. The blades sit 0.28 to each side, 0.35 below and 0.25 ahead of the
            // look origin. The jitter is applied with opposite signs so the two blades shake
            // apart.
            Place(right, eye + right0 * 0.28f - Vector3.up * 0.35f + aim * 0.25f + jitter, aim, grow);
            Place(left, eye - right0 * 0.28f - Vector3.up * 0.35f + aim * 0.25f - jitter, aim, grow);

            if (sparks != null && grow > 0.5f)
            {
                // struck is true only when the returned distance is shorter than reach, and hit is
                // clamped to reach. A miss sends one spark per frame from the right blade tip,
                // while a hit sends five at the contact point.
                float free = Combat.FreeDistance(eye, aim, reach, 0.2f, pawn.transform);
                Vector3 hit = eye + aim * Mathf.Min(reach, free);
                bool struck = free < reach;

                int n = struck ? 5 : 1;
                for (int i = 0; i < n; i++)
                    Fx.Emit(sparks, struck ? hit : right.TipWorld,
                        Random.insideUnitSphere * 3f + Vector3.up * 1.5f - aim,
                        Random.Range(0.02f, 0.05f), 0.35f, DenjiFx.Spark);

                // 黒い煙をごく少量
                if (Random.value < 0.15f)
                    Fx.Emit(sparks, eye - aim * 0.30f - Vector3.up * 0.4f,
                        Vector3.up * 0.6f, 0.2f, 0.8f, DenjiFx.Smoke);

                // nextSound limits the impact sound to one every 0.35 seconds while contact lasts.
                if (struck && Time.time >= nextSound)
                {
                    nextSound = Time.time + 0.35f;
                    Fx.PlaySound(impact, hit);
                }
            }
        }

        /// <summary>
        /// Scales only the blade's local z by the grow value, which stretches it along its aim. The
        /// 0.01 floor keeps the scale from reaching zero during extend and retract.
        /// </summary>
        private void Place(DenjiBlade b, Vector3 at, Vector3 dir, float out_)
        {
            if (b == null || b.Root == null) return;
            b.Root.position = at;
            b.Root.rotation = Quaternion.LookRotation(dir);
            b.Root.localScale = new Vector3(1f, 1f, Mathf.Max(0.01f, out_));
            b.Spin(Time.deltaTime);
        }
    }

    // 電鋸 2 ─ 掃除:煙のドームと衝撃波
    internal class DenjiRevFx : EdwardKitFx
    {
        private Transform caster;
        private Vector3 at;
        private float radius;
        private LineRenderer wave;
        private ParticleSystem smoke;

        public void Init(Transform caster, Vector3 at, float radius, EventReference impact)
        {
            Hook();
            this.caster = caster;
            this.at = at;
            this.radius = radius;
            // Fixed duration. The ring reaches full radius at t 0.45 and its width reaches zero at
            // t 0.6.
            life = 1.3f;

            wave = Line("wave", 48, true);
            smoke = Fx.NewParticles(transform, "smoke", 300, -0.05f);

            // 地面を這う煙
            for (int i = 0; i < 70; i++)
            {
                // Seventy smoke puffs start 0.4 out from the centre in random horizontal
                // directions and fly outward at 1.2 to 2.2 times radius, so a larger radius
                // spreads the burst wider.
                float a = Random.value * Mathf.PI * 2f;
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                Fx.Emit(smoke, at + Vector3.up * Random.Range(0.3f, 1.3f) + dir * 0.4f,
                    dir * radius * Random.Range(1.2f, 2.2f) + Vector3.up * Random.Range(0f, 1f),
                    Random.Range(0.3f, 0.6f), Random.Range(0.6f, 1.1f),
                    Color.Lerp(DenjiFx.Smoke, new Color(0.45f, 0.43f, 0.4f, 1f), Random.value));
            }
            // 中心から飛び散る火花
            for (int i = 0; i < 50; i++)
            {
                Fx.Emit(smoke, at + Vector3.up * 1.0f,
                    Random.insideUnitSphere * radius * 1.5f + Vector3.up * 2f,
                    Random.Range(0.03f, 0.06f), 0.5f, DenjiFx.Spark);
            }

            // The sound and the Shake call run once at spawn, with Shake given twice the radius.
            Fx.PlaySound(impact, at);
            EdwardKit.Shake(at, radius * 2f, 0.45f);
        }

        protected override void Tick(float k)
        {
            // 起動の煙
            if (caster != null && t < 0.5f && Random.value < 0.6f)
                Fx.Emit(smoke, caster.position + Vector3.up * 1.3f - caster.forward * 0.3f,
                    Vector3.up * 1.5f - caster.forward, 0.3f, 0.9f, DenjiFx.Smoke);

            // The launch smoke above still runs if the ring line is missing.
            if (wave == null) return;
            // The square root makes the ring expand fast and then slow. At t 0.1125 it is already
            // half the radius, and from t 0.45 it stays at full radius.
            float r = radius * Mathf.Sqrt(Mathf.Clamp01(t / 0.45f));
            int n = wave.positionCount;
            for (int i = 0; i < n; i++)
            {
                float a = i / (float)n * Mathf.PI * 2f;
                wave.SetPosition(i, at + Vector3.up * 0.25f + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * r);
            }
            Fx.SetLine(wave, new Color(0.85f, 0.80f, 0.72f, 1f), 0.6f * (1f - Mathf.Clamp01(t / 0.6f)), 0.12f);
        }
    }

    // 脊髄剥き 1 ─ 引っ掛かり:鎖が伸びて引っ掛かる
    internal class DenjiChainFx : EdwardKitFx
    {
        private Transform caster;
        private Vector3 hook;
        private float travel;
        private List<Transform> links = new List<Transform>();
        private Transform hookHead;
        private bool clanged;
        private EventReference impact;

        public void Init(Transform caster, Vector3 hook, float travel, EventReference impact)
        {
            Hook();
            this.caster = caster;
            this.hook = hook;
            this.travel = travel;
            this.impact = impact;
            // The chain reaches the hook at t 0.15, so life is 0.3 plus travel. Links and head
            // hide in the last 0.1.
            life = 0.15f + travel + 0.15f;

            Material steel = EdwardKitMat.Solid(DenjiFx.Steel, 0.1f);
            Material dark = EdwardKitMat.Solid(DenjiFx.SteelDark, 0f);
            // Seventy links alternate steel and dark materials. Any part that comes back null is
            // left out of the list.
            for (int i = 0; i < 70; i++)
            {
                var o = Shape(transform, PrimitiveType.Cube, Vector3.zero, new Vector3(0.05f, 0.12f, 0.2f), Vector3.zero, i % 2 == 0 ? steel : dark);
                if (o != null) links.Add(o.transform);
            }
            var h = Shape(transform, PrimitiveType.Cube, Vector3.zero, new Vector3(0.12f, 0.12f, 0.32f), Vector3.zero, dark);
            hookHead = h != null ? h.transform : null;
        }

        protected override void Tick(float k)
        {
            if (caster == null) { Destroy(gameObject); return; }

            Vector3 start = caster.position + Vector3.up * 1.2f + caster.right * 0.25f;
            float grow = Mathf.Clamp01(t / 0.15f);
            Vector3 tip = Vector3.Lerp(start, hook, grow);
            Vector3 d = tip - start;
            float len = d.magnitude;
            // Before the tip moves away from the start, the direction is undefined, so the
            // caster's forward is used.
            Vector3 fwd = len > 1e-3f ? d / len : caster.forward;

            // Roughly one link per 0.18 units of chain, capped at the links built. A 5 unit chain
            // shows ceil(27.8) = 28 links; past 12.6 units all 70 are shown and spread further
            // apart.
            int shown = Mathf.Min(links.Count, Mathf.CeilToInt(len / 0.18f));
            for (int i = 0; i < links.Count; i++)
            {
                var tr = links[i];
                if (tr == null) continue;
                // Links beyond the shown count, and all links in the last 0.1 of life, are
                // deactivated every frame.
                bool on = i < shown && t < life - 0.1f;
                tr.gameObject.SetActive(on);
                if (!on) continue;
                float m = (i + 0.5f) / shown;
                // Sag is 0.25 below the chain midpoint at t 0, shrinks as grow rises, and is zero
                // once the chain is taut.
                float sag = (grow < 1f) ? Mathf.Sin(m * Mathf.PI) * 0.25f * (1f - grow) : 0f;
                tr.position = start + d * m - Vector3.up * sag;
                // Every other link is rolled 90 degrees around the chain direction.
                tr.rotation = Quaternion.LookRotation(fwd) * Quaternion.Euler(0, 0, (i % 2 == 0) ? 0f : 90f);
            }
            if (hookHead != null)
            {
                hookHead.position = tip;
                hookHead.rotation = Quaternion.LookRotation(fwd);
                hookHead.gameObject.SetActive(t < life - 0.1f);
            }

            // clanged limits the spark puff and sound to a single time, when the tip first reaches
            // the hook at t 0.15.
            if (!clanged && grow >= 1f)
            {
                clanged = true;
                EdwardKitPuff.At(hook, 14, 3f, 0.04f, 0.4f, DenjiFx.Spark, Color.white);
                Fx.PlaySound(impact, hook);
            }
        }
    }

    // 特殊能力 ─ 血の霧と二重の波紋
    internal class DenjiDrinkFx : EdwardKitFx
    {
        private Transform target;
        private Vector3 at;
        private ParticleSystem mist;
        private LineRenderer beat1, beat2;

        public void Init(Transform target, Vector3 at)
        {
            Hook();
            this.target = target;
            this.at = at;
            life = 1.4f;
            mist = Fx.NewParticles(transform, "mist", 200, 0f);
            beat1 = Line("beat1", 32, true);
            beat2 = Line("beat2", 32, true);
        }

        protected override void Tick(float k)
        {
            // The centre follows the target while it exists and otherwise stays at the spawn
            // point, 1.1 above either.
            Vector3 c = (target != null ? target.position : at) + Vector3.up * 1.1f;

            // 霧がまわりを回りながら集まる
            if (mist != null && t < 0.8f)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Four streams 90 degrees apart circle at 8 radians per unit of t. Their
                    // radius shrinks from 1.4 at t 0 to 0.2 at t 0.8, and each particle is emitted
                    // with velocity toward the centre.
                    float a = t * 8f + i * Mathf.PI * 0.5f;
                    float r = 1.2f * (1f - t / 0.8f) + 0.2f;
                    Vector3 p = c + new Vector3(Mathf.Cos(a), Mathf.Sin(t * 3f + i) * 0.4f, Mathf.Sin(a)) * r;
                    Fx.Emit(mist, p, (c - p) * 1.5f, Random.Range(0.06f, 0.14f), 0.35f, Color.Lerp(DenjiFx.Blood, new Color(1f, 0.35f, 0.35f, 1f), Random.value * 0.4f));
                }
            }

            // 衝撃波が二拍
            Beat(beat1, c, t - 0.6f);
            // The second pulse starts 0.25 after the first. Its ring finishes at t 1.35, inside
            // life 1.4.
            Beat(beat2, c, t - 0.85f);
        }

        private void Beat(LineRenderer lr, Vector3 c, float local)
        {
            if (lr == null) return;
            // g runs from 0 to 1 over 0.5 after the pulse starts, widening the ring from 0.3 to
            // 1.4 while its width fades from 0.8. A negative local gives width 0, so the ring is
            // invisible before its start.
            float g = Mathf.Clamp01(local / 0.5f);
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                float a = i / (float)n * Mathf.PI * 2f;
                lr.SetPosition(i, c + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * (0.3f + g * 1.1f));
            }
            Fx.SetLine(lr, new Color(1f, 0.25f, 0.25f, 1f), local < 0f ? 0f : 0.8f * (1f - g), 0.06f);
        }
    }

    // 試運転 ─ 全開:刃が体から生えて回り続ける
    internal class DenjiFormFx : EdwardKitFx
    {
        private Pawn pawn;
        private DenjiBlade head, left, right;
        private ParticleSystem sparks;
        private float radius;
        private float nextSound;
        private EventReference impact;

        public void Init(Pawn pawn, float seconds, float radius, EventReference impact)
        {
            Hook();
            this.pawn = pawn;
            this.radius = radius;
            this.impact = impact;
            // life has a floor of 0.5. grow rises over the first 0.25 of t and falls over the last
            // 0.3.
            life = Mathf.Max(0.5f, seconds);

            // A 0.7 head blade with 13 teeth and two 1.0 arm blades with 18 teeth each.
            head = new DenjiBlade(transform, 0.7f, 0.18f);
            left = new DenjiBlade(transform, 1.0f, 0.18f);
            right = new DenjiBlade(transform, 1.0f, 0.18f);
            sparks = Fx.NewParticles(transform, "sparks", 300, 1.0f);
            EdwardKitPuff.At(pawn.transform.position + Vector3.up, 30, 3f, 0.05f, 0.5f, DenjiFx.Spark, Color.white);
        }

        protected override void Tick(float k)
        {
            if (pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
            Transform seat = pawn.transform;
            float grow = Mathf.Clamp01(t / 0.25f) * (1f - Mathf.Clamp01((t - (life - 0.3f)) / 0.3f));
            // firstPerson can only be true for the local player's pawn. It hides the head blade
            // and switches the arms to follow the view.
            bool firstPerson = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);

            // 頭の刃環:一人称では隠す
            if (head != null && head.Root != null)
            {
                head.Root.gameObject.SetActive(!firstPerson);
                head.Root.position = seat.position + Vector3.up * 1.75f + seat.forward * 0.1f;
                // The head blade points mostly upward, tilted forward, with the pawn's back as its
                // up vector.
                head.Root.rotation = Quaternion.LookRotation(seat.forward * 0.6f + Vector3.up, -seat.forward);
                head.Root.localScale = new Vector3(1f, 1f, Mathf.Max(0.01f, grow));
                head.Spin(Time.deltaTime);
            }

            Vector3 aim = firstPerson && pawn.AimDirection.sqrMagnitude > 1e-4f
                ? pawn.AimDirection.normalized : seat.forward;
            // In first person the arms sit 0.4 below the look origin along the aim. Otherwise they
            // sit 1.05 above the pawn's position, facing its forward.
            Vector3 origin = firstPerson ? pawn.LookOrigin - Vector3.up * 0.4f : seat.position + Vector3.up * 1.05f;

            Arm(right, origin + seat.right * 0.32f + seat.forward * 0.15f, aim, grow);
            Arm(left, origin - seat.right * 0.32f + seat.forward * 0.15f, aim, grow);

            if (sparks != null && grow > 0.3f)
            {
                if (right != null) Fx.Emit(sparks, right.TipWorld, Random.insideUnitSphere * 2f + Vector3.up, 0.03f, 0.3f, DenjiFx.Spark);
                if (left != null) Fx.Emit(sparks, left.TipWorld, Random.insideUnitSphere * 2f + Vector3.up, 0.03f, 0.3f, DenjiFx.Spark);
                if (Random.value < 0.25f)
                    Fx.Emit(sparks, seat.position + Vector3.up * 1.3f - seat.forward * 0.35f,
                        Vector3.up * 1.0f - seat.forward * 0.5f, 0.25f, 0.9f, DenjiFx.Smoke);

                // The sound plays at most every 0.6 seconds, and only while NearestEnemy returns
                // non-null for radius.
                if (Time.time >= nextSound && Combat.NearestEnemy(seat.position, radius, false, null) != null)
                {
                    nextSound = Time.time + 0.6f;
                    Fx.PlaySound(impact, seat.position + Vector3.up);
                }
            }
        }

        private void Arm(DenjiBlade b, Vector3 at, Vector3 dir, float out_)
        {
            if (b == null || b.Root == null) return;
            // A random 0.008 offset every frame makes the arm blades shudder.
            b.Root.position = at + Random.insideUnitSphere * 0.008f;
            b.Root.rotation = Quaternion.LookRotation(dir);
            b.Root.localScale = new Vector3(1f, 1f, Mathf.Max(0.01f, out_));
            b.Spin(Time.deltaTime);
        }
    }
}
