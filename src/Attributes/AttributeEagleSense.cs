/*
 * Periodically spawns a leaf trail effect, built from the player's position and their custom spawn
 * point, while the player stays still outside an interior. Update runs a warm-up countdown while
 * the player is still, then fires waves at random intervals. Moving resets the warm-up.
 */
namespace NorseDemigods.Attributes
{
    public class AttributeEagleSense : DemigodAttribute
    {
        /// <summary>
        /// Seconds of stillness left before waves start. Both timers start at zero, so a player who
        /// is still from the first update gets a wave with no warm-up.
        /// </summary>
        private float senseHomeCountdown;
        private float windTrailWaveCooldown;

        private const float SenseHomeMinWarmUpTime = 5f;
        private const float SenseHomeMaxWarmUpTime = 8f;

        private const float WindTrailWaveMinCooldown = 2f;
        private const float WindTrailWaveMaxCooldown = 3f;

        private const float WindDistanceToTravel = 50f;
        private const float WindTimeToTravel = 10f;

        private static void SetupConfigs(BepInEx.Configuration.ConfigFile config, string category)
        {
        }

        public AttributeEagleSense()
        {
        }

        public AttributeEagleSense(object properties) : base(properties)
        {
        }

        public AttributeEagleSense(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override void Update(float dt)
        {
            if (ZNetScene.instance != null && !Owner.InInterior() &&
                (Owner.IsSitting() || Owner.m_moveDir == UnityEngine.Vector3.zero))
            {
                // The countdown is not clamped, so it can end slightly below zero, which still
                // passes the check below.
                if (senseHomeCountdown > 0)
                {
                    senseHomeCountdown -= dt;
                }

                if (senseHomeCountdown <= 0)
                {
                    windTrailWaveCooldown -= dt;

                    if (windTrailWaveCooldown <= 0)
                    {
                        // Adding instead of assigning keeps the overshoot, e.g. a cooldown of
                        // -0.02 plus a roll of 2.5 gives 2.48.
                        windTrailWaveCooldown += UnityEngine.Random.Range(WindTrailWaveMinCooldown, WindTrailWaveMaxCooldown);

                        SpawnWave();
                    }
                }
            }
            else if (senseHomeCountdown < SenseHomeMinWarmUpTime)
            {
                // Moving, entering an interior or having no scene restarts the warm-up at 5–8
                // seconds, but only when it is below 5, so continued movement does not keep
                // rerolling it. Zeroing the wave cooldown makes the first wave fire right after
                // the next warm-up.
                senseHomeCountdown = UnityEngine.Random.Range(SenseHomeMinWarmUpTime, SenseHomeMaxWarmUpTime);
                windTrailWaveCooldown = 0;
            }

            base.Update(dt);
        }

        private void SpawnWave()
        {
            // The spawn point's height is replaced by the player's so both points sit at the same
            // level. Each wave adds a new FxPointerTrail component to the owner, with a distance
            // of 50 and a time of 10.
            UnityEngine.Vector3 curPlayerPosition = Owner.transform.position;
            UnityEngine.Vector3 spawnPoint = Game.instance.GetPlayerProfile().GetCustomSpawnPoint();
            spawnPoint.y = curPlayerPosition.y;

            Owner.gameObject.AddComponent<global::NorseDemigods.Controllers.FxPointerTrail>()
                .CreateEffect(Resources.FxBlueLeaves, spawnPoint, curPlayerPosition, WindDistanceToTravel, WindTimeToTravel);
        }
    }
}
