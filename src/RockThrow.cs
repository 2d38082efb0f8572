/*
 * Throws a boulder as a timed sequence scaled by attack speed. For example, at attack speed 1.5
 * the duration is 1.2 / 1.5 = 0.8. At 10% of it (0.08), the authority fires the boulder
 * projectile, and every instance plays the pickup decal and sounds. The spawned BoulderProjectile
 * is then taken from SBehaviour.boulder and released with Fire once the animator's Curve passes
 * minSpawnTime, or when the duration runs out. The authority returns to the main state at the end
 * of the duration.
 */
using RoR2;
using R2API;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Projectile;

using static Skarner.Prefabs;

namespace Skarner
{
    class RockThrow : BaseSkillState
    {
        private float duration;
        private float baseDuration = 1.2f;
        private SBehaviour behaviour;
        private BoulderProjectile boulder;
        private Animator animator;
        private bool spawnedProjectile;
        private float damageCoefficient = 3.6f;
        private bool hasFired = false;
        private Vector3 fwEffectPos;
        private float mult;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            behaviour = GetComponent<SBehaviour>();
            animator = GetModelAnimator();
            // Curve is reset to 0 so a leftover value cannot pass minSpawnTime and release the
            // boulder at once.
            animator.SetFloat("Curve", 0);
            PlayAnimation("FullBody, Override", "Attack3", "M1", duration, 0);
            AkSoundEngine.PostEvent("Play_sfx_SkarnerQClawAttack_OnCast", base.gameObject);
            // multCapped scales the muzzle effect and the pickup decal.
            mult = GetModelTransform().GetComponent<ModelBehaviour>().multCapped;
            // The muzzle effect sits ahead of the body, offset along its facing by the distance
            // SBehaviour supplies.
            fwEffectPos = transform.position + characterDirection.forward * behaviour.fwEffectPos;

            EffectManager.SpawnEffect(boulderMuzzleEffect, new EffectData
            {
                origin = fwEffectPos,
                scale = mult,
            }, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // spawnedProjectile limits this block to one run per state, even on ticks after the
            // 10% mark.
            if (!spawnedProjectile && fixedAge >= duration * 0.1f)
            {
                spawnedProjectile = true;

                if (isAuthority)
                {
                    // Only the authority fires; damage is damageStat times 3.6, and force is 3.6 ×
                    // 100 = 360.
                    ProjectileManager.instance.FireProjectile(boulderProjectile, FindModelChild("BoulderMuzzle").position, Quaternion.LookRotation(GetAimRay().direction), gameObject, damageStat * damageCoefficient, damageCoefficient * 100, RollCrit(), DamageColorIndex.Default, null, -1f, DamageTypeCombo.GenericPrimary);
                }

                EffectManager.SpawnEffect(boulderPickupDecalEffect, new EffectData
                {
                    origin = characterBody.footPosition,
                    scale = mult,
                    rotation = Quaternion.LookRotation(characterDirection.forward)
                }, false);

                AkSoundEngine.PostEvent("Play_sfx_Skarner_SkarnerQThrow_obd", base.gameObject);
                AkSoundEngine.PostEvent("Play_sfx_SkarnerQRockAttack_OnCast", base.gameObject);
            }
            // Checked on every tick until SBehaviour supplies the boulder, since it may not exist
            // on the same tick the projectile is fired.
            if (spawnedProjectile && !boulder)
            {
                boulder = behaviour.boulder;
            }
            // The fixedAge check releases the boulder at the end of the duration even if the
            // animation curve never passes minSpawnTime.
            if (boulder && !hasFired && (animator.GetFloat("Curve") > behaviour.minSpawnTime || fixedAge >= duration))
            {
                hasFired = true;
                boulder.Fire();
            }

            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
