/*
 * Presses the utility to charge forward, catching enemies in the path on the model, stunning them
 * and slamming them at the end for one quake hit each. The charge also ends at a wall or on a
 * second press, and the troll setting decides whether allies can be caught.
 */
using Xunit;

namespace Skarner.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void ChargeCarriesTwoEnemiesAndSlamsThemForTheirCount()
        {
            var play = new Play("spawn walker 0 0 6\nspawn flyer 0.5 0 12\npress utility\nwait 3");
            foreach (var n in new[] { 1, 2 })
            {
                // Caught enemies are parented to the model transform, so they move with it while
                // their motors are off.
                Assert.Equal(play.host.player.modelLocator.modelTransform, play.Enemy(n).transform.parent);
                Assert.Contains($"stun {play.Enemy(n).name} 4.50s", play.Text);
            }
            Assert.False(play.Enemy(1).characterMotor.enabled);
            play.Run("wait 1.5");
            foreach (var victim in new[] { "walker1", "flyer2" })
                Assert.Equal(new[] { $"hit Skarner -> {victim} 57.60 quake" }, play.Hits(victim));
            Assert.Null(play.Enemy(1).transform.parent);
            Assert.True(play.Enemy(1).characterMotor.enabled);
            // After the slam, each enemy is unparented, its motor is back on and it ends beyond z
            // 20.
            Assert.True(play.Enemy(1).transform.position.z > 20f);
            // The same charge with the flyer first checks that the second body caught is also
            // fully released.
            var flyerFirst = new Play("spawn flyer 0 0 6\nspawn walker 0.5 0 12\npress utility\nwait 4.5");
            Assert.Null(flyerFirst.Enemy(2).transform.parent);
            Assert.Equal(RoR2.LayerIndex.body.intVal, flyerFirst.Enemy(2).gameObject.layer);
            Assert.True(flyerFirst.Enemy(2).characterMotor.enabled);
        }

        [Fact]
        public void ChargeEndsAtAWallOrASecondPressAndShovesWhenNobodyIsCaught()
        {
            // With nothing ahead, 2.5 seconds are not enough for the charge to end on its own.
            Assert.DoesNotContain("UtilityEnd", new Play("press utility\nwait 2.5").Text);
            Assert.Contains("UtilityEnd", new Play("wall 0 2 15 10 6 1\npress utility\nwait 2.5").Text);
            var play = new Play("press utility\nwait 0.3\npress utility\nwait 0.1");
            Assert.Contains("state Body UtilityEnd", play.Text);
            Assert.DoesNotContain("hit ", play.Text);
            // A charge that caught nobody ends by pushing the player forward faster than 50.
            Assert.True(play.host.player.characterMotor.velocity.z > 50f);
        }

        [Fact]
        public void TrollModeCatchesAlliesButNeverTheUser()
        {
            Assert.DoesNotContain("stun", new Play("spawn walker 0 0 6 ally\npress utility\nwait 2").Text);
            // The setting is static and shared, so the finally block restores it for the tests
            // that follow.
            MainPlugin.enableTroll.Value = true;
            try
            {
                var play = new Play("spawn walker 0 0 6 ally\npress utility\nwait 2");
                Assert.Contains("stun walker1 4.50s", play.Text);
                Assert.Null(play.host.player.transform.parent);
            }
            finally
            {
                MainPlugin.enableTroll.Value = false;
            }
        }
    }
}
