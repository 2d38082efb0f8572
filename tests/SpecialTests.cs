/*
 * Sets up a field for Impale: walkers at rising distances, a champion among them, and a walker
 * behind the player past a wall. The tests check that the three nearest non-champions are held at
 * the three tail muzzles with the buff, overlays and changed collision, that a recast throws them
 * along the aim, and that hits on held targets grow by a fifth.
 */
using System.Linq;
using RoR2;
using Xunit;

namespace Skarner.Tests
{
    public class SpecialTests
    {
        /// <summary>
        /// Walkers one to three are 5, about 8.2 and about 11.2 units away. The champion at about
        /// 6.7 is closer than two of them, yet it is hit and not held.
        /// </summary>
        const string Impale = "spawn walker 0 0 5\nspawn walker 2 0 8\nspawn walker -2 0 11\nspawn walker 0 0 14\nspawn champion 3 0 6\nwall 0 2 -10 4 4 1\nspawn walker 0 0 -14\npress special\nwait 0.2";

        [Fact]
        public void ImpaleHoldsTheThreeNearestAtTheTailAndDoublesOnChampions()
        {
            var play = new Play(Impale);
            Assert.Contains("state Body Idle", play.Text);
            play.Run("wait 0.3");
            var tails = play.host.player.modelLocator.modelTransform.GetComponent<ChildLocator>();
            var muzzles = new[] { "RTailMuzzle", "CTailMuzzle", "LTailMuzzle" };
            for (int n = 1; n <= 3; n++)
            {
                var walker = play.Enemy(n);
                Assert.Equal(new[] { $"hit Skarner -> walker{n} 54.00 quake" }, play.Hits($"walker{n}"));
                Assert.InRange(UnityEngine.Vector3.Distance(tails.FindChild(muzzles[n - 1]).position, walker.transform.position), 0f, 0.05f);
                Assert.Equal(2, walker.modelLocator.modelTransform.GetComponent<CharacterModel>().temporaryOverlays.Count);
                Assert.True(walker.HasBuff(Prefabs.dmgBuff));
                // Held bodies move to the fakeActor layer and collide with the world but not with
                // other bodies.
                Assert.Equal(LayerIndex.fakeActor.intVal, walker.gameObject.layer);
                var layers = walker.characterMotor.Motor.CollidableLayers.value;
                Assert.True((layers & LayerIndex.world.mask) != 0 && (layers & LayerIndex.body.mask) == 0);
            }
            Assert.Single(play.Hits("walker4"));
            // This is twice the 54.00 a walker takes.
            Assert.Equal(new[] { "hit Skarner -> champion5 108.00 quake" }, play.Hits("champion5"));
            // Walker four is hit once, but like the champion it is not pulled.
            Assert.Equal(14f, play.Enemy(4).transform.position.z);
            Assert.Equal(6f, play.Enemy(5).transform.position.z);
            Assert.Empty(play.Hits("walker6"));
        }

        [Fact]
        public void HeldTargetsTakeTwentyPercentMore()
        {
            var play = new Play(Impale + "\nwait 0.1\npress secondary\nwait 0.5");
            // The slam's 50.40 times 1.2, because the walker is still held.
            Assert.Equal($"hit Skarner -> walker1 60.48 quake", play.Hits("walker1").Last());
        }

        [Fact]
        public void RecastThrowsTheHeldAlongTheAimAndReleasesThem()
        {
            var play = new Play(Impale + "\nwait 1");
            var special = play.host.player.skillLocator.special;
            Assert.Equal(0, special.stock);
            // The recharge timer is still near zero after more than a second, so the cooldown does
            // not run while targets are held.
            Assert.True(special.rechargeStopwatch < 0.1f);
            play.Run("press special\nwait 0.05");
            Assert.Contains("state Ult SpecialThrow", play.Text);
            var walker = play.Enemy(1);
            Assert.False(walker.HasBuff(Prefabs.dmgBuff));
            Assert.Empty(walker.modelLocator.modelTransform.GetComponent<CharacterModel>().temporaryOverlays);
            Assert.Equal(LayerIndex.body.intVal, walker.gameObject.layer);
            Assert.True(walker.characterMotor.velocity.z > 50f);
            Assert.False(play.Enemy(4).HasBuff(Prefabs.dmgBuff));
            Assert.False(play.Enemy(5).HasBuff(Prefabs.dmgBuff));
            play.Run("wait 1\npress secondary\nwait 0.5");
            // The champion was never buffed, so its slam hit stays at 50.40.
            Assert.Equal("hit Skarner -> champion5 50.40 quake", play.Hits("champion5").Last());
        }

        [Fact]
        public void WithNothingInFrontTheThrowComesAtOnce()
        {
            var play = new Play("press special\nwait 0.3");
            Assert.Contains("state Ult SpecialThrow", play.Text);
        }
    }
}
