/*
 * Lets the plug-in change a character's animation speed through handlers. Handlers are kept in
 * priority order (higher first, equal priorities in the order they were added). On every animation
 * update of a character, the speed that the game set is passed through all of them in turn, so
 * their factors multiply. The postfix runs ahead of the plug-in's own CharacterAnimEvent
 * postfix, which may then still set absolute speeds for some clips. Before the game's next update
 * the speed is put back to the one the game set, unless something else changed it in between, so
 * factors and absolute speeds never compound from one update to the next.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace NorseDemigods
{
    public static class AnimationSpeedManager
    {
        private sealed class Handler
        {
            public Func<Character, float, float> Modify;
            public int Priority;
        }

        /// <summary>
        /// The speed the game set in the last update, and the speed left when all postfixes ran.
        /// </summary>
        private sealed class SpeedState
        {
            public float GameSpeed;
            public float FinalSpeed;
        }

        private static readonly List<Handler> handlers = new List<Handler>();
        private static readonly ConditionalWeakTable<Animator, SpeedState> states = new ConditionalWeakTable<Animator, SpeedState>();

        /// <summary>
        /// Adds a handler that gets the character and the speed so far and returns the new speed.
        /// A handler with a higher priority runs earlier; equal priorities keep the order of adding.
        /// </summary>
        public static void Add(Func<Character, float, float> handler, int priority = HarmonyLib.Priority.Normal)
        {
            int index = handlers.FindIndex(x => x.Priority < priority);
            handlers.Insert(index < 0 ? handlers.Count : index, new Handler { Modify = handler, Priority = priority });
        }

        /// <summary>
        /// Passes the speed through every handler in priority order.
        /// </summary>
        public static float GetSpeed(Character character, float speed)
        {
            foreach (Handler handler in handlers)
            {
                speed = handler.Modify(character, speed);
            }
            return speed;
        }

        [HarmonyPatch(typeof(CharacterAnimEvent), nameof(CharacterAnimEvent.CustomFixedUpdate))]
        private static class CharacterAnimEvent_CustomFixedUpdate_Patch
        {
            // Runs last before the game's update: the speed left by the last update is turned back
            // into the game's own speed, unless something else has set the speed since.
            [HarmonyPriority(HarmonyLib.Priority.Last)]
            private static void Prefix(Animator ___m_animator)
            {
                if (___m_animator != null && states.TryGetValue(___m_animator, out SpeedState state) && ___m_animator.speed == state.FinalSpeed)
                {
                    ___m_animator.speed = state.GameSpeed;
                }
            }

            // Runs before the plug-in's own postfix, so that its absolute speeds still win.
            [HarmonyPriority(HarmonyLib.Priority.First)]
            private static void Postfix(Character ___m_character, Animator ___m_animator)
            {
                if (___m_animator == null || ___m_character == null || handlers.Count == 0)
                {
                    return;
                }

                SpeedState state = states.GetOrCreateValue(___m_animator);
                state.GameSpeed = ___m_animator.speed;
                ___m_animator.speed = GetSpeed(___m_character, state.GameSpeed);
            }
        }

        [HarmonyPatch(typeof(CharacterAnimEvent), nameof(CharacterAnimEvent.CustomFixedUpdate))]
        private static class CharacterAnimEvent_CustomFixedUpdate_FinalSpeed_Patch
        {
            // Runs after every other postfix and notes the speed that the update ends with.
            [HarmonyPriority(HarmonyLib.Priority.Last)]
            private static void Postfix(Animator ___m_animator)
            {
                if (___m_animator != null && states.TryGetValue(___m_animator, out SpeedState state))
                {
                    state.FinalSpeed = ___m_animator.speed;
                }
            }
        }
    }
}
