/*
 * Performs a short hop that ends after 0.25 / attackSpeed and returns to the main state. All of
 * its effects happen in OnExit, so they also run if the state is interrupted early. On exit it
 * adds one shield per body and a ground crack when grounded. The server grants a barrier of 20% of
 * full health, and the authority fires a stunning quake blast around the feet. The blast's radius
 * and the effects' sizes scale with multCapped.
 */
using EntityStates;
using R2API;
using RoR2;
using System;
using UnityEngine;
using UnityEngine.Networking;
using  Skarner;
using static Skarner.Prefabs;

namespace Skarner
{
    class Secondary : BaseSkillState
    {
        private float baseDuration = 0.25f;
        private float duration;
        private float blastDamageCoefficient = 4.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            if (!GetModelAnimator().GetBool("inUlt"))
                PlayAnimation("FullBody, Override", "Hop", "M2", duration, 0);
            AkSoundEngine.PostEvent("Play_sfx_Skarner_SkarnerW_OnCast", base.gameObject);
            SmallHop(characterMotor, 0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }
        public override void OnExit()
        {
            // Find returns null when no shield belongs to this body, so a new shield is created
            // only if none exists.
            if (!InstanceTracker.GetInstancesList<ShieldEffectBehaviour>().Find(x => x.body == characterBody))
            {
                // The shield is parented to the character's transform with a plain Instantiate, on
                // each instance that runs OnExit.
                UnityEngine.Object.Instantiate(shieldEffect, FindModelChild("shieldMuzzle").position, Quaternion.identity, transform);
            }

            float mult = GetModelTransform().GetComponent<ModelBehaviour>().multCapped;
            if (isGrounded)
                EffectManager.SpawnEffect(jumpImpactDecalEffect, new EffectData
                {
                    origin = characterBody.footPosition,
                    scale = 4.5f * mult
                }, false);

            // Barrier is granted on the server only; for example, 500 full health gives 100
            // barrier.
            if (NetworkServer.active)
                healthComponent.AddBarrier(healthComponent.fullHealth * 0.2f);

            EffectManager.SpawnEffect(slamEffect, new EffectData
            {
                origin = characterBody.footPosition,
                scale = mult
            }, false);

            // Only the authority fires the blast. For example, with mult 1.5 the radius is 27 and
            // the damage is 4.2 times damageStat, with no falloff.
            if (isAuthority)
            {
                BlastAttack blast = new BlastAttack
                {
                    attacker = gameObject,
                    baseDamage = damageStat * blastDamageCoefficient,
                    baseForce = 2000f,
                    teamIndex = teamComponent.teamIndex,
                    crit = RollCrit(),
                    damageType = DamageType.Stun1s | DamageTypeCombo.GenericSecondary,
                    falloffModel = BlastAttack.FalloffModel.None,
                    procCoefficient = 1f,
                    radius = 18f * mult,
                    position = characterBody.footPosition,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                };
                // Adds quakeDMG to the blast, as Prefabs does for the boulder projectile.
                DamageAPI.AddModdedDamageType(blast, quakeDMG);
                blast.Fire();
            }

            AkSoundEngine.PostEvent("Play_sfx_Skarner_SkarnerW_missilelaunch", base.gameObject);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
