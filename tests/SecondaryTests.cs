/*
 * Presses the secondary and checks what the slam leaves behind: barrier with a shield effect on
 * the player, a ground decal only when grounded, and a quake hit with a one-second stun on every
 * enemy in range.
 */
using System.Linq;
using ThreeEyedGames;
using Xunit;

namespace Skarner.Tests
{
    public class SecondaryTests
    {
        [Fact]
        public void GroundedSlamGivesBarrierShieldDecalAndAQuakeBlastInRange()
        {
            var play = new Play("spawn walker 0 0 5\nspawn walker 17 0 0\nspawn walker 0 0 25\npress secondary\nwait 0.3");
            var player = play.host.player;
            // The check uses a range rather than one value because barrier decays during the
            // 0.3-second wait.
            Assert.InRange(player.healthComponent.barrier, 42f, 44f);
            Assert.Equal(player.transform, Assert.Single(play.Effects("ShieldEffect")).transform.parent);
            var decal = Assert.Single(play.Effects("JumpImpactDecalEffect")).GetComponentInChildren<Decal>();
            Assert.Equal(10f, decal.Material.GetFloat("_DecalDstBlend"));
            foreach (var near in new[] { "walker1", "walker2" })
            {
                Assert.Equal(new[] { $"hit Skarner -> {near} 50.40 quake" }, play.Hits(near));
                Assert.Contains($"stun {near} 1.00s", play.Text);
            }
            // The walkers 5 and 17 units away are hit and the one at 25 is not, so the blast
            // radius falls between 17 and 25.
            Assert.Empty(play.Hits("walker3"));
            Assert.Empty(play.Hits("Skarner"));
        }

        [Fact]
        public void RepeatAddsBarrierButNoSecondShieldAndTheShieldGoesWithTheBarrier()
        {
            // The second press comes after the 4-second cooldown.
            var play = new Play("press secondary\nwait 4.2\npress secondary\nwait 0.5");
            Assert.Single(play.Effects("ShieldEffect"));
            Assert.True(play.host.player.healthComponent.barrier > 44f);
            // Nine more seconds let the barrier decay to zero, and the shield effect is removed
            // along with it.
            play.Run("wait 9");
            Assert.Equal(0f, play.host.player.healthComponent.barrier);
            Assert.Empty(play.Effects("ShieldEffect"));
        }

        [Fact]
        public void AirborneSlamStillBlastsButLeavesNoDecal()
        {
            var play = new Play("move 0 20 0\nspawn flyer 0 20 5\npress secondary\nwait 0.3");
            Assert.Single(play.Hits("flyer1"));
            Assert.Empty(play.Effects("JumpImpactDecalEffect"));
        }
    }
}
