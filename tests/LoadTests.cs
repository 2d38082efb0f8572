/*
 * Loads the plugin through a one-enemy play and checks what registration leaves behind: survivor
 * and body tokens, base stats, the four skills with their cooldowns and state machines, six skins,
 * the master, the config file, and finally the two damage hooks acting on one hit. The catalogs
 * and the prefab are static, so these checks see whatever the load put there before the script
 * ran.
 */
using System.IO;
using System.Linq;
using R2API;
using RoR2;
using Xunit;

namespace Skarner.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadingRegistersSurvivorBodySkillsSkinsMasterHooksAndConfig()
        {
            var play = new Play("spawn walker 0 0 5");
            var prefab = MainPlugin.characterPrefab;
            var survivor = SurvivorCatalog.allSurvivorDefs.Single(s => s.bodyPrefab == prefab);
            var body = prefab.GetComponent<CharacterBody>();
            Assert.Equal("Skarner", Language.GetString(survivor.cachedName));
            Assert.Equal("Primordial Sovereign", Language.GetString(body.subtitleNameToken));
            Assert.Contains("huge claws", Language.GetString(survivor.descriptionToken));
            Assert.Equal("SkarnerBody", prefab.name);
            // The tuple checks all six base stats in one assertion, in the order health, health
            // per level, damage, damage per level, move speed, armor.
            Assert.Equal((220f, 37f, 12f, 2.4f, 7f, 20f), (body.baseMaxHealth, body.levelMaxHealth, body.baseDamage, body.levelDamage, body.baseMoveSpeed, body.baseArmor));

            var skills = prefab.GetComponent<SkillLocator>();
            Assert.Equal("Threads of Vibration", Language.GetString(skills.passiveSkill.skillNameToken));
            var defs = new[] { skills.primary, skills.secondary, skills.utility, skills.special }.Select(s => s.skillDef).ToArray();
            Assert.Equal(new[] { "Shattered Earth", "Seismic Bastion", "Ixtal's Impact", "Impale" }, defs.Select(d => Language.GetString(d.skillNameToken)));
            Assert.Equal(new[] { 0f, 4f, 8f, 14f }, defs.Select(d => d.baseRechargeInterval));
            Assert.Equal(new[] { "Weapon", "Weapon", "Body", "Ult" }, defs.Select(d => d.activationStateMachineName));
            Assert.Equal(4, prefab.GetComponents<GenericSkill>().Length);
            // Only three machines are networked, so primary and secondary share the Weapon machine
            // and cannot run at the same time.
            Assert.Equal(new[] { "Body", "Weapon", "Ult" }, prefab.GetComponent<NetworkStateMachine>().stateMachines.Select(m => m.customName));
            Assert.Equal(6, prefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins.Length);
            Assert.Equal(prefab, MasterCatalog.FindMasterPrefab("SkarnerMaster").GetComponent<CharacterMaster>().bodyPrefab);
            // The file is read from a path relative to the working directory, so this check
            // depends on the plugin having written its config there during load.
            Assert.Contains("Enable Troll Mode = false", File.ReadAllText("BepInEx/config/com.Garterio.Skarner.cfg"));

            // The TakeDamage hook adds 20% under the Impale buff; the damage hook turns a quake hit into a stack.
            var walker = play.Enemy(1);
            walker.AddBuff(Prefabs.dmgBuff);
            var hit = new DamageInfo { attacker = play.host.player.gameObject, damage = 10f };
            hit.AddModdedDamageType(Prefabs.quakeDMG);
            walker.healthComponent.TakeDamage(hit);
            // The walker starts at 480 health, and the buff turns the 10 damage into 12, which
            // leaves 468.
            Assert.Equal(468f, walker.healthComponent.health, 3);
            Assert.Equal(1, walker.GetBuffCount(Prefabs.quake));
        }
    }
}
