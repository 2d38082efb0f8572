/*
 * Holds the primary skill for set times and reads the hit log and the state lines. On the ground
 * the combo is two swings and then a boulder throw, in the air it ends in a third swing, and the
 * combo step survives network serialization.
 */
using UnityEngine.Networking;
using Xunit;

namespace Skarner.Tests
{
    public class PrimaryTests
    {
        [Fact]
        public void GroundedComboEndsInABoulderThatHitsWithQuake()
        {
            var play = new Play("spawn walker 0 0 20\nspawn walker 0 0 5\naim 0 1 20\nhold primary 1.2\nwait 0.3");
            var muzzle = play.host.player.modelLocator.modelTransform.GetComponent<RoR2.ChildLocator>().FindChild("BoulderMuzzle");
            // The boulder is checked at the model's BoulderMuzzle, where it still sits at this
            // point.
            Assert.Equal(muzzle.position, Assert.Single(play.Effects("BoulderProjectile")).transform.position);
            play.Run("wait 1.3");
            Assert.Equal(new[] { "hit Skarner -> walker2 34.20", "hit Skarner -> walker2 34.20" }, play.Hits("walker2"));
            // The boulder travels along the aim to the far walker at 20 and deals 43.20 against
            // the swings' 34.20. It is the only part of the combo that carries quake.
            Assert.Equal(new[] { "hit Skarner -> walker1 43.20 quake" }, play.Hits("walker1"));
            Assert.True(play.Text.IndexOf("state Weapon Primary 2") < play.Text.IndexOf("state Weapon RockThrow"));
            Assert.DoesNotContain("Primary 3", play.Text);
        }

        [Fact]
        public void AerialComboEndsInTheFinisherAndStopsWhenReleased()
        {
            var play = new Play("move 0 30 0\nspawn flyer 0 30 4\nhold primary 2.1\nwait 1");
            Assert.Equal(new[] { "hit Skarner -> flyer1 34.20", "hit Skarner -> flyer1 34.20", "hit Skarner -> flyer1 42.00" }, play.Hits("flyer1"));
            Assert.Contains("state Weapon Primary 3", play.Text);
            // Releasing the button returns the Weapon machine to Idle, and that is the last line
            // logged.
            Assert.EndsWith("state Weapon Idle", play.Text.Trim());
        }

        [Fact]
        public void AttackIndexRoundTrips()
        {
            var writer = new NetworkWriter();
            new Primary { attackIndex = 3 }.OnSerialize(writer);
            var copy = new Primary();
            copy.OnDeserialize(new NetworkReader(writer.ToArray()));
            Assert.Equal(3, copy.attackIndex);
        }
    }
}
