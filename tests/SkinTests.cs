/*
 * Switches skins by script and checks that skin 3 replaces the mesh, armature and animator and
 * holds impaled enemies at its own tail muzzles. It also checks that the character-select preview
 * follows only its own user's loadout.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace Skarner.Tests
{
    public class SkinTests
    {
        [Fact]
        public void SkinThreeSwitchesMeshArmatureAnimatorAndTailMuzzles()
        {
            var play = new Play("skin 3\nspawn walker 0 0 5\npress special\nwait 0.5\nskin 9");
            var model = play.host.player.modelLocator.modelTransform;
            Assert.Equal(new[] { "skin03" }, model.GetComponentsInChildren<SkinnedMeshRenderer>().Select(r => r.name));
            Assert.Equal("skin03Armature", model.GetChild(0).name);
            Assert.Equal("skin03Animator", model.GetComponent<Animator>().runtimeAnimatorController.name);
            var muzzle = model.GetComponent<ChildLocator>().FindChild("skin03RTailMuzzle");
            Assert.InRange(Vector3.Distance(muzzle.position, play.Enemy(1).transform.position), 0f, 0.05f);
            // An out-of-range skin is reported against its script line and leaves skin 3 in place.
            Assert.Contains("error: line 5: skin must be 0 to 5", play.Text);
        }

        [Fact]
        public void PreviewFollowsOnlyItsUsersLoadout()
        {
            var play = new Play("select 0\nselect 3");
            // Carriage returns are removed so that the newline marks where the line ends.
            Assert.Contains("preview armature baseArmature animator animator\n", play.Text.Replace("\r", ""));
            Assert.Contains("preview armature skin03Armature animator skin03Animator", play.Text);
            var other = new GameObject("Other").AddComponent<NetworkUser>();
            other.gameObject.AddComponent<NetworkLoadout>().SetLoadout(Loadout.RequestInstance());
            var model = play.host.preview.GetComponentInChildren<CharacterModel>();
            Assert.Equal("skin03Armature", model.transform.GetChild(0).name);
            // The preview model still shows skin 3 after the other user's loadout arrives, and it
            // has no body attached.
            Assert.Null(model.body);
        }
    }
}
