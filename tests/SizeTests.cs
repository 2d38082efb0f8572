/*
 * Checks that Skarner's size follows bonus health over base health. Damage, model scale, camera
 * distance, aim height and interaction reach grow with it, and the footstep and landing sounds
 * change at higher levels. Another body levelled the same way gets none of this.
 */
using RoR2;
using Xunit;

namespace Skarner.Tests
{
    public class SizeTests
    {
        [Fact]
        public void BonusHealthRaisesDamageAndGrowsModelCameraAimAndReach()
        {
            var play = new Play("wait 0.1");
            var p = play.host.player;
            var model = p.modelLocator.modelTransform;
            Assert.Equal(12f, p.damage);
            Assert.Equal(1.5f, model.localScale.x, 3);
            Assert.Equal(-12f, p.GetComponent<CameraTargetParams>().cameraParams.data.idealLocalCameraPos.value.z, 3);
            Assert.Equal("Play_char_land", p.GetComponent<SfxLocator>().landingSound);

            play.Run("level 10\nspawn walker 0 0 5\nhold primary 0.1");
            // 220 base health plus 9 levels of 37.
            Assert.Equal(553f, p.healthComponent.fullHealth);
            // The level-10 damage is 33.6 (12 plus 9 times 2.4), and 33.6 times 553/220 gives
            // 84.46. The swing then deals 2.85 times that, which is 240.71.
            Assert.Equal(84.46f, p.damage, 2);
            Assert.Equal("hit Skarner -> walker1 240.71", Assert.Single(play.Hits("walker1")));
            // With 553/220 at about 2.514, this gives about 1.550.
            float mult = 1f + 2f * (553f / 220f - 1f) / 5.5f;
            Assert.Equal(1.5f * mult, model.localScale.x, 3);
            Assert.Equal(-12f * mult, p.GetComponent<CameraTargetParams>().cameraParams.data.idealLocalCameraPos.value.z, 3);
            Assert.Equal(2.4f * mult, p.aimOriginTransform.localPosition.y, 3);
            Assert.Equal(8.20f, p.GetComponent<Interactor>().maxInteractionDistance, 2);
            Assert.Equal("Play_beetle_queen_step", model.GetComponent<FootstepHandler>().baseFootstepString);
            Assert.Equal("Play_char_land", p.GetComponent<SfxLocator>().landingSound);
            play.Run("level 32\nwait 0.1");
            Assert.Equal("Play_moonBrother_step", model.GetComponent<FootstepHandler>().baseFootstepString);
            Assert.Equal("Play_gravekeeper_land", p.GetComponent<SfxLocator>().landingSound);
        }

        [Fact]
        public void AnotherBodyGetsNoBonus()
        {
            var play = new Play("spawn walker 0 0 5");
            play.Enemy(1).level = 10f;
            // 33.6 is plain level scaling, 12 plus 9 times 2.4, with no health ratio on top.
            Assert.Equal(33.6f, play.Enemy(1).damage, 3);
        }
    }
}
