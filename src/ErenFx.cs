using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Attack on Titan, hunters. The 3D manoeuvre gear, the thunder spears.
    internal static class ErenFx
    {
        // ---------- the shared look ----------

        public static readonly Color Steel = new Color(0.78f, 0.82f, 0.86f, 1f);
        public static readonly Color Blast = new Color(1f, 0.55f, 0.15f, 1f);
        public static readonly Color Spark = new Color(1f, 0.9f, 0.45f, 1f);
        public static readonly Color Smoke = new Color(0.35f, 0.9f, 0.45f, 1f);
        public static readonly Color Dust = new Color(0.62f, 0.55f, 0.45f, 1f);
        public static readonly Color Gas = new Color(0.92f, 0.94f, 0.96f, 0.6f);
        public static readonly Color Bolt = new Color(1f, 0.85f, 0.35f, 1f);

        // The blades: a spin cut through the air.
        public static void Spin(Pawn pawn, int turns, float radius)
        {
            // Every factory here quietly does nothing while Fx.LineMaterial is null or the pawn is
            // missing.
            if (Fx.LineMaterial == null || pawn == null) return;
            new GameObject("MOD_ErenSpin").AddComponent<ErenSpinFx>().Init(pawn, turns, radius);
        }

        // The thunder spear: it flies out, then sticks in its target.
        public static void Spear(Vector3 from, Vector3 to, float travel, uint stuckId,
                                 float fuse)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_ErenSpear").AddComponent<ErenSpearFx>()
                .Init(from, to, travel, stuckId, fuse);
        }

        // The release: a puff and the anchor lines going tense.
        public static void Gear(Pawn pawn, Vector3 anchor, float time)
        {
            if (Fx.LineMaterial == null || pawn == null) return;
            new GameObject("MOD_ErenGear").AddComponent<ErenGearFx>()
                .Init(pawn, anchor, time);
        }

        // A smoke signal: climbs, bursts up in the air, stays a while.
        public static void Signal(Vector3 at, float seconds, float head)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_ErenSignal").AddComponent<ErenSignalFx>()
                .Init(at, seconds, head);
        }

        // The steam of the wall alarm.
        public static void Steam(Pawn pawn, float seconds)
        {
            if (Fx.LineMaterial == null || pawn == null) return;
            new GameObject("MOD_ErenSteam").AddComponent<ErenSteamFx>()
                .Init(pawn, seconds);
        }

        // Thunder Spear discharging: the bolt comes down out of the sky.
        public static void Lightning(Vector3 at)
        {
            if (Fx.LineMaterial == null) return;
            // The bolt starts 14 m up, jittered by up to 2 m. The second fork starts within 1 m of
            // it and ends 1.5 m up instead of 0.5 m, so the two strike lines split.
            Vector3 sky = at + Vector3.up * 14f + UnityEngine.Random.insideUnitSphere * 2f;
            Fx.Zap(sky, at + Vector3.up * 0.5f);
            Fx.Zap(sky + UnityEngine.Random.insideUnitSphere,
                at + Vector3.up * 1.5f);
            JinwooKitBurstFx.Play(at + Vector3.up * 0.1f, 5f, Bolt, Spark, 50, true);
            Fx.GamePoof(at + Vector3.up, 2f);
        }
    }

    // Two blades turning around the body, each with a trail of the arc it swept; it
    // fades out after the spin.
    internal class ErenSpinFx : JinwooKitFx
    {
        public void Init(Pawn pawn, int turns, float radius)
        {
            this.pawn = pawn;
            this.radius = radius;
            // Each turn adds 0.22 s to a 0.12 s base. For 3 turns the spin takes 0.78 s, and with
            // the 0.2 s fade the effect lives 0.98 s.
            spinTime = 0.12f + turns * 0.22f;
            life = spinTime + 0.2f;

            Material m = Solid(ErenFx.Steel, 0.2f);
            for (int i = 0; i < 2; i++)
            {
                blades[i] = new GameObject("blade" + i).transform;
                blades[i].SetParent(transform, false);
                // The blade is centred 0.55r out and is 0.75r long, so it spans 0.175r to 0.925r,
                // close to the 0.9r trail.
                Part(blades[i], PrimitiveType.Cube,
                    new Vector3(0f, 0f, radius * 0.55f),
                    new Vector3(0.04f, 0.12f, radius * 0.75f),
                    Vector3.zero, m);
                trails[i] = Line("trail" + i, 16, false);
            }
            Hook();
        }

        protected override void Tick(float k)
        {
            if (pawn == null) { Destroy(gameObject); return; }
            Vector3 c = pawn.transform.position + Vector3.up;
            transform.position = c;

            // The turn count is recovered from spinTime, and the sweep adds the pawn's yaw. For 3
            // turns, (0.78-0.12)/0.22 = 3, giving 1080°. Zero or fewer turns still sweep one full
            // turn.
            float a = Mathf.Clamp01(t / spinTime) * 360f
                * Mathf.Max(1f, (spinTime - 0.12f) / 0.22f)
                + pawn.transform.eulerAngles.y;
            // The fade runs from 1 down to 0 over the 0.2 s after the spin ends.
            float fade = 1f - Mathf.Clamp01((t - spinTime) / 0.2f);

            for (int i = 0; i < 2; i++)
            {
                float ang = a + i * 180f;
                // The blades sit 180° apart and are tilted ±8° in opposite directions.
                blades[i].rotation = Quaternion.Euler(0f, ang, i == 0 ? 8f : -8f);
                // The arc it has swept so far, one point per step.
                LineRenderer lr = trails[i];
                for (int j = 0; j < lr.positionCount; j++)
                {
                    // Each point lies 6° behind the one before, so the 16 points trail 90° behind
                    // the blade.
                    float b = (ang - j * 6f) * Mathf.Deg2Rad;
                    lr.SetPosition(j, c + new Vector3(
                        Mathf.Sin(b), i == 0 ? 0.05f : -0.05f, Mathf.Cos(b)) * radius * 0.9f);
                }
                Fx.SetLine(lr, ErenFx.Steel, 0.6f * fade, 0.08f);
            }
        }

        private Pawn pawn;
        private float radius;
        private float spinTime;
        private readonly Transform[] blades = new Transform[2];
        private readonly LineRenderer[] trails = new LineRenderer[2];
    }
}
