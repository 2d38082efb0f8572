using EntityStates;
using RoR2;
using UnityEngine;

namespace Skarner
{
    /// <summary>
    /// One melee swing. Subclasses set its values; SetState picks what follows when the primary
    /// key is still held near the end of the swing.
    /// </summary>
    class MeleeSkillState : BaseSkillState
    {
        public virtual float baseAttackDuration => 0.5f;
        public virtual float earlyExitDurationPercentage => 1f;
        public virtual string layerName => "Gesture, Override";
        public virtual string animationStateName => "";
        public virtual string hitBoxGroupName => "";
        public virtual float forceMagnitude => 0f;
        public virtual string swingMuzzle => "";
        public virtual float damageCoefficient => 1f;
        public virtual string swingSound => "";
        public virtual float baseHopVelocity => 0f;
        public virtual bool rootMotion => false;
        public virtual GameObject hitEffectPrefab => null;
        public virtual GameObject swingEffectPrefab => null;
        public virtual DamageType damageType => DamageType.Generic;

        protected Animator animator;
        protected float duration;
        private OverlapAttack attack;

        public override void OnEnter()
        {
            base.OnEnter();
            // For example, 0.65 s at attack speed 1.3 gives 0.5 s.
            duration = baseAttackDuration / attackSpeedStat;
            animator = GetModelAnimator();
            PlayAnimation(layerName, animationStateName);
            AkSoundEngine.PostEvent(swingSound, gameObject);
            if (swingEffectPrefab)
            {
                EffectManager.SimpleMuzzleFlash(swingEffectPrefab, gameObject, swingMuzzle, true);
            }
            // With root motion the swing drops the body's own horizontal speed.
            if (rootMotion && characterMotor)
            {
                characterMotor.velocity = new Vector3(0f, characterMotor.velocity.y, 0f);
            }

            // One attack for the whole swing, so each victim is hit once.
            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = teamComponent.teamIndex,
                damage = damageCoefficient * damageStat,
                procCoefficient = 1f,
                forceVector = characterDirection.forward * forceMagnitude,
                hitEffectPrefab = hitEffectPrefab,
                isCrit = RollCrit(),
                damageType = damageType,
                hitBoxGroup = FindHitBoxGroup(hitBoxGroupName)
            };
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            bool early = fixedAge >= duration * earlyExitDurationPercentage;

            // A hit in the air hops the body so the combo can stay airborne.
            if (!early && attack.Fire() && !isGrounded)
            {
                SmallHop(characterMotor, baseHopVelocity);
            }

            if (isAuthority && early && inputBank.skill1.down)
            {
                SetState();
            }

            if (isAuthority && fixedAge >= duration && !outer.HasPendingState())
            {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Called each step from the early exit point on while the key is held; sets the next state.
        /// </summary>
        public virtual void SetState()
        {
        }
    }

    /// <summary>
    /// A swing with MeleeSkillState's own values.
    /// </summary>
    class BasicMeleeSkillState : MeleeSkillState
    {
    }
}
