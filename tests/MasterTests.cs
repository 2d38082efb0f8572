/*
 * Spawns an enemy from the SkarnerMaster prefab 10 units ahead and lets the player's slam reach
 * it, then checks the spawned body's team, token, health, position, model and skills.
 */
using RoR2;
using Xunit;

namespace Skarner.Tests
{
    public class MasterTests
    {
        [Fact]
        public void MasterSpawnsAMonsterSkarnerThatThePlayerCanHitAndQuake()
        {
            var play = new Play("master 0 0 10\npress secondary\nwait 0.5");
            var body = play.Enemy(1);
            Assert.Equal(TeamIndex.Monster, body.teamComponent.teamIndex);
            Assert.Equal("SKARNER_NAME", body.baseNameToken);
            Assert.Equal(220f, body.healthComponent.fullHealth);
            Assert.Equal(10f, body.transform.position.z);
            Assert.NotNull(body.modelLocator.modelTransform.GetComponent<ModelBehaviour>());
            Assert.Equal(4, body.GetComponents<GenericSkill>().Length);
            // 50.40 is the same slam hit the walkers take, and its quake tag adds the stack
            // checked next.
            Assert.Equal(new[] { "hit Skarner -> master1 50.40 quake" }, play.Hits("master1"));
            Assert.Equal(1, body.GetBuffCount(Prefabs.quake));
        }
    }
}
