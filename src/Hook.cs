/*
 * Subscribes three global hooks. They scale outgoing damage for Skarner bodies by bonus health,
 * raise incoming damage by 20% on bodies with dmgBuff, and stack the quake debuff on hits carrying
 * the quakeDMG damage type. The quake hook also attaches one QuakeBehaviour per victim, found
 * through InstanceTracker, and that component deals the periodic damage. Each call to Hooks
 * subscribes the handlers again.
 */
using System;
using RoR2;
using R2API;
using System.Linq;
using UnityEngine;

namespace Skarner
{
    internal class Hook
    {
        internal static void Hooks()
        {
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
            GlobalEventManager.onServerDamageDealt += GlobalEventManager_onServerDamageDealt;
        }

        private static void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // The match is made on the name token, so any body using that token gets the bonus.
            if (sender.baseNameToken == "SKARNER_NAME")
            {
                HealthComponent health = sender.healthComponent;
                // Example: fullHealth 300 with baseMaxHealth 100 gives a ratio of 3, which adds 2
                // to damageMultAdd. A ratio below 1 is clamped and adds nothing.
                args.damageMultAdd += Math.Max(1f, health.fullHealth / sender.baseMaxHealth) - 1f;
            }
        }

        private static void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            if(self.body && self.body.HasBuff(Prefabs.dmgBuff))
            {
                // The damage is multiplied before orig runs, so the rest of TakeDamage works on
                // the raised value.
                damageInfo.damage *= 1.2f;
            }
            orig(self, damageInfo);
        }
        private static void GlobalEventManager_onServerDamageDealt(DamageReport damageReport)
        {
            // Each quake hit adds one stack, capped at 3, and refreshes every stack to 4 seconds
            // by clearing and re-adding them.
            if(damageReport.attacker && damageReport.victim && damageReport.victim.body && DamageAPI.HasModdedDamageType(damageReport.damageInfo, Prefabs.quakeDMG))
            {
                int count = damageReport.victim.body.GetBuffCount(Prefabs.quake);
                count += 1;
                damageReport.victim.body.ClearTimedBuffs(Prefabs.quake);
                for (int i = 0; i < Math.Min(3, count); i++)
                {
                    damageReport.victim.body.AddTimedBuff(Prefabs.quake, 4f);
                }

                // The search goes by targetObject in the tracker list, not by a component lookup
                // on the victim.
                QuakeBehaviour quakeBehaviour = InstanceTracker.GetInstancesList<QuakeBehaviour>()
                        .Find(x => x.targetObject == damageReport.victim.gameObject);

                // When a tracker already exists, the hit only refreshes the stacks, and the
                // tracker keeps its first owner.
                if (quakeBehaviour)
                    return;

                quakeBehaviour = damageReport.victim.gameObject.AddComponent<QuakeBehaviour>();
                quakeBehaviour.targetObject = damageReport.victim.gameObject;
                quakeBehaviour.owner = damageReport.attacker;
            }
        }
    }
}
