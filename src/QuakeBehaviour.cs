/*
 * A damage-over-time tracker that Hook adds to a quake victim. Start spawns a networked
 * QuakeEffectBehaviour visual and registers the tracker in InstanceTracker so Hook can find it.
 * While the victim has 3 or more quake stacks, FixedUpdate deals damage on the server every 0.2
 * seconds. The tracker removes itself after the victim has spent 0.5 seconds in total at zero
 * stacks.
 */
using System;
using System.Linq;
using RoR2;
using R2API;
using UnityEngine;
using UnityEngine.Networking;

namespace Skarner
{
    internal class QuakeBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Because this starts at 1, the first tick at 3 or more stacks deals damage at once.
        /// </summary>
        float dotStopwatch = 1f;
        float deletionStopwatch;

        public GameObject owner;
        private CharacterBody ownerBody;
        public GameObject targetObject;

        private HealthComponent health;

        void Start()
        {
            ownerBody = owner.GetComponent<CharacterBody>();
            
            health = targetObject.GetComponent<HealthComponent>();
            if(health && health.body)
            {
                GameObject effect = Instantiate(Prefabs.quakeEffect, health.body.corePosition, Quaternion.identity);
                effect.GetComponent<QuakeEffectBehaviour>().parent = targetObject;
                NetworkServer.Spawn(effect);
                
                // The tracker registers only when the target has a body. OnDisable therefore
                // checks membership before removing.
                InstanceTracker.Add(this);
            }
            else
            {
                Destroy(gameObject);
            }
        }
        private void OnDisable()
        {
            if (InstanceTracker.GetInstancesList<QuakeBehaviour>().Contains(this))
            {
                InstanceTracker.Remove<QuakeBehaviour>(this);
            }
        }
        void FixedUpdate()
        {
            if (!health || !ownerBody)
                return;

            int count = health.body.GetBuffCount(Prefabs.quake);

            if(count >= 3)
            {
                dotStopwatch += Time.fixedDeltaTime;
                if(dotStopwatch >= 0.2f && NetworkServer.active)
                {
                    dotStopwatch = 0;

                    DamageInfo damageInfo = new DamageInfo();
                    damageInfo.attacker = owner;
                    damageInfo.inflictor = gameObject;
                    // At 30% of the owner's damage every 0.2 seconds, this comes to 1.5 times the
                    // owner's damage per second.
                    damageInfo.damage = ownerBody.damage * 0.3f;
                    damageInfo.crit = ownerBody.RollCrit();
                    // With a proc coefficient of 0, these ticks should not trigger proc effects.
                    damageInfo.procCoefficient = 0f;
                    damageInfo.position = health.body.corePosition;

                    health.TakeDamage(damageInfo);
                    GlobalEventManager.instance.OnHitEnemy(damageInfo, health.gameObject);
                    GlobalEventManager.instance.OnHitAll(damageInfo, health.gameObject);
                    EffectManager.SimpleEffect(Prefabs.quakeHitEffect, damageInfo.position, Quaternion.identity, true);
                }
            }

            if(count == 0)
            {
                // This timer is never reset, so separate periods at zero stacks add up toward the
                // 0.5 second limit.
                deletionStopwatch += Time.fixedDeltaTime;

                if(deletionStopwatch >= 0.5f)
                {
                    // Only this component is destroyed, not the victim's game object.
                    Destroy(this);
                }
            }
        }
    }
}
