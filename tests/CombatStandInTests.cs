/*
 * Hits as the game deals them: an area projectile strikes each creature once and spares its caster's
 * own summons, Enhance Attack Angle tilts an axe swing toward a log on the ground, and an ability's
 * projectile mines copper once its tool tier reaches the ore's.
 */
using Xunit;

namespace NorseDemigods.Tests
{
    public class CombatStandInTests
    {
        [Fact]
        public void AcidBoltHitsADeerOnceAndSparesHelsOwnSkeleton()
        {
            string deer = new HostSession().Run("use DemigodRunestone; click Hel; wait 10; spawn Deer 4; secondary; wait 2; status");
            string skeleton = new HostSession().Run("use DemigodRunestone; click Hel; RestoreEnergy; block on; key Mouse4; block off; wait 10; secondary; wait 0.5; status");

            Assert.Equal(1, HostSession.Count(deer, "Deer takes 5 damage (damage 5)"));
            Assert.Contains("eitr 35/50", skeleton);
            Assert.Contains("nearby: Skeleton_Friendly(Clone) (Players) health 25/25", skeleton);
        }

        [Fact]
        public void EnhanceAttackAngleLetsAnAxeLookingDownBreakALogOnTheGround()
        {
            const string chop = "give AxeBronze; equip AxeBronze; spawn beech_log 1.5; look 40; attack; wait 1; attack; wait 1; status";

            Assert.Contains("objects: Wood(Clone) x5", new HostSession().Run(chop));
            Assert.Contains("objects: beech_log(Clone)", HostSession.WithConfig("Enhance Attack Angle = false").Run(chop));
        }

        [Fact]
        public void PoisonJavelinMinesCopperOnlyWithTheEarthbreakersTier()
        {
            const string throws = "spawn MineRock_Copper 4; wait 10; secondary; wait 10; secondary; wait 2; status";

            Assert.Contains("CopperOre(Clone)", new HostSession().Run("use DemigodRunestone; click Freyja; give InfusedEarthbreaker; use InfusedEarthbreaker; " + throws));
            Assert.DoesNotContain("CopperOre(Clone)", new HostSession().Run("use DemigodRunestone; click Freyja; " + throws));
        }
    }
}
