/*
 * Waits until every particle system under its GameObject has finished and then destroys that
 * object, or its parent when DestroyParent is set. Awake collects the systems once; each Update
 * stops the live ones when ForceStop is set and checks whether any are still alive. For an object
 * with a ZNetView, only the owner destroys it; every peer then stops checking and adds an
 * FxTimedDestroyer with a 10-second timeout.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorseDemigods.Controllers
{
    public class FxDestroyer : MonoBehaviour
    {
        public bool DestroyParent;
        public bool ForceStop = true;
        /// <summary>
        /// Filled once in Awake; particle systems added later are not tracked.
        /// </summary>
        private readonly List<ParticleSystem> particleSystems = new List<ParticleSystem>();
        private bool stopExecuting;

        private void Awake()
        {
            foreach (var particleSystem in gameObject.GetComponentsInChildren<ParticleSystem>())
            {
                particleSystems.Add(particleSystem);
            }
        }

        private void Update()
        {
            if (!gameObject.activeSelf || stopExecuting)
            {
                return;
            }

            var isAlive = false;

            foreach (var particleSystem in particleSystems)
            {
                // Destroyed or finished systems are skipped, so they do not keep the object alive.
                if (particleSystem == null || !particleSystem.IsAlive())
                {
                    continue;
                }

                if (ForceStop)
                {
                    // Stop halts emission, but IsAlive stays true until the existing particles
                    // die, so the effect ends naturally.
                    particleSystem.Stop();
                }

                isAlive = true;
            }

            if (isAlive)
            {
                return;
            }

            if (DestroyParent)
            {
                // DestroyParent requires the object to have a parent transform.
                if (transform.parent.gameObject.TryGetComponent<ZNetView>(out var parentNetView))
                {
                    if (parentNetView.IsOwner())
                    {
                        Helper.DestroyGameObject(transform.parent.gameObject);
                    }

                    // The flag stops further checks here on owners and non-owners alike, so the
                    // timed destroyer is added only once.
                    stopExecuting = true;
                    transform.parent.gameObject.AddComponent<FxTimedDestroyer>().TimeOut = 10f;
                }
                else
                {
                    Helper.DestroyGameObject(transform.parent.gameObject);
                }
            }
            else
            {
                if (gameObject.TryGetComponent<ZNetView>(out var netView))
                {
                    if (netView.IsOwner())
                    {
                        Helper.DestroyGameObject(gameObject);
                    }

                    stopExecuting = true;
                    gameObject.AddComponent<FxTimedDestroyer>().TimeOut = 10f;
                }
                else
                {
                    Helper.DestroyGameObject(gameObject);
                }
            }
        }
    }
}
