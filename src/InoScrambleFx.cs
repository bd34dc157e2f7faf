/*
 * Turns a pawn's movement input by a random yaw while a timer runs. It reads the game's MOVE
 * action, rotates that value about the vertical axis, and writes it into the pawn's
 * InputProvider._moveInput in both Update and FixedUpdate. Begin creates the single instance, or
 * extends its end time if one exists. Update re-rolls the angle when due and ends the effect, and
 * OnDestroy writes the unrotated input back.
 */
using System;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using BepInEx;
using BepInEx.Logging;
using YAPYAP;
using HarmonyLib;

namespace JujutsuWand
{
    // Mind Control on the controlled player: the movement keys are turned by a random angle that
    // re-rolls every fraction of a second, for as long as the control lasts.
    [DefaultExecutionOrder(-500)]
    internal class InoScrambleFx : MonoBehaviour
    {
        static InoScrambleFx instance;

        Pawn pawn;
        InputAction move;
        float until;

        float angle;
        float nextShift;
        bool applied;

        public static void Begin(Pawn pawn, float seconds)
        {
            if (pawn == null) return;
            // Extending an existing instance keeps its original pawn; the pawn argument is not
            // used here.
            if (instance != null)
            {
                instance.until = Mathf.Max(instance.until, Time.time + seconds);
                return;
            }
            var g = new GameObject("MOD_InoScramble");
            var fx = g.AddComponent<InoScrambleFx>();
            instance = fx;
            fx.pawn = pawn;
            fx.until = Time.time + seconds;
            try { if (InputManager.Instance != null) fx.move = InputManager.Instance.GetActionByInputTarget(InputTarget.MOVE); }
            catch (Exception) { fx.move = null; }
            // Without the action, Apply does nothing, and the object just runs out its time.
            if (fx.move == null)
                Plugin.Log.LogWarning("Mind Control: couldn't find the movement keys to scramble.");
            fx.Shift();
        }

        void Shift()
        {
            nextShift = Time.time + UnityEngine.Random.Range(0.4f, 0.8f);
            // The 70–290 degree range keeps the turn at least 70 degrees away from straight; 180
            // turns forward into backward.
            angle = UnityEngine.Random.Range(70f, 290f);
        }

        Vector3 Raw()
        {
            try
            {
                if (move == null) return Vector3.zero;
                Vector2 v = move.ReadValue<Vector2>();
                return new Vector3(v.x, 0f, v.y);
            }
            catch (Exception) { return Vector3.zero; }
        }

        void Apply()
        {
            if (pawn == null || move == null) return;
            InputProvider prov = pawn.InputProvider;
            if (prov == null || !prov.enabled) return;
            // This rotates about Y, so with angle 90 the forward input (0,0,1) becomes (1,0,0).
            prov._moveInput = Quaternion.Euler(0f, angle, 0f) * Raw();
            applied = true;
        }

        void FixedUpdate()
        {
            // Writing here as well as in Update keeps the rotated value in place for fixed steps.
            if (Time.time < until) Apply();
        }

        void Update()
        {
            // This also runs out the timer when the pawn dies or is destroyed.
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }

            if (Time.time >= nextShift) Shift();

            Apply();
        }

        void OnDestroy()
        {
            if (instance == this) instance = null;

            // Give the player their keyboard back the moment the swap ends, not a frame later when
            // the provider happens to get another write.
            if (!applied || pawn == null) return;
            try
            {
                InputProvider prov = pawn.InputProvider;
                if (prov != null) prov._moveInput = Raw();
            }
            catch (Exception) { }
        }
    }
}
