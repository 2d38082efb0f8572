/*
 * Drives the quake passive by calling TakeDamage directly with 1-damage hits, with or without the
 * quake damage type. It then advances time through script waits to check stacking, the
 * damage-over-time ticks and expiry.
 */
using System.Linq;
using R2API;
using RoR2;
using Xunit;

namespace Skarner.Tests
{
    public class PassiveTests
    {
        static void Hit(Play play, CharacterBody victim, bool quake)
        {
            var info = new DamageInfo { attacker = play.host.player.gameObject, damage = 1f };
            if (quake) info.AddModdedDamageType(Prefabs.quakeDMG);
            victim.healthComponent.TakeDamage(info);
        }

        [Fact]
        public void QuakeStacksCapAtThreeAndThenDealDamageOverTime()
        {
            var play = new Play("spawn walker 0 0 5");
            var walker = play.Enemy(1);
            Hit(play, walker, false);
            Assert.Equal(0, walker.GetBuffCount(Prefabs.quake));
            // Four quake hits 0.05 seconds apart go one past the cap, and a single behaviour
            // component serves all the stacks.
            for (int i = 0; i < 4; i++)
            {
                Hit(play, walker, true);
                play.Run("wait 0.05");
            }
            Assert.Equal(3, walker.GetBuffCount(Prefabs.quake));
            Assert.Single(walker.GetComponents<QuakeBehaviour>());
            play.Run("wait 1");
            // The range allows for where the tick boundaries fall inside the one-second wait.
            Assert.InRange(play.Hits("walker1").Count(l => l == "hit Skarner -> walker1 3.60"), 5, 6);
            Assert.True(Assert.Single(play.Effects("QuakeEffect")).transform.GetChild(0).gameObject.activeSelf);
        }

        [Fact]
        public void StacksExpireAndTakeTheBehaviourAndEffectWithThem()
        {
            var play = new Play("spawn walker 0 0 5");
            var walker = play.Enemy(1);
            Hit(play, walker, true);
            play.Run("wait 3.9");
            Hit(play, walker, true);
            play.Run("wait 3.9");
            // The stacks came at 0 and 3.9 seconds, and both remain at 7.8, so the second hit
            // refreshed the first one's timer.
            Assert.Equal(2, walker.GetBuffCount(Prefabs.quake));
            play.Run("wait 1");
            // By 8.8 seconds all stacks are gone, so the refreshed duration lies between 3.9 and
            // 4.9 seconds.
            Assert.Equal(0, walker.GetBuffCount(Prefabs.quake));
            Assert.Null(walker.GetComponent<QuakeBehaviour>());
            Assert.Empty(play.Effects("QuakeEffect"));
            Hit(play, walker, true);
            play.Run("wait 0.1");
            Assert.Single(walker.GetComponents<QuakeBehaviour>());
        }
    }
}
