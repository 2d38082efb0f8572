/*
 * Runs the three-hit claw combo as one state class, selected by attackIndex (1, 2 or 3). Hit 3 is
 * the finisher, with longer timing and more damage. SetState chains the hits: 1 leads to 2, and 2
 * leads to RockThrow when grounded outside the ult, otherwise to 3. attackIndex is written and
 * read in the network payload so every client plays the same hit.
 */
using RoR2;
using R2API;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

using static Skarner.Prefabs;
using RoR2.Audio;

namespace Skarner
{
    class Primary : MeleeSkillState
    {
        /// <summary>
        /// Starts at 1; a value of 3 marks the finisher.
        /// </summary>
        public int attackIndex = 1;

        bool finisher => attackIndex == 3;

        public override float baseAttackDuration => finisher ? 0.8f : 0.65f;
        public override float earlyExitDurationPercentage => 0.85f;
        /// <summary>
        /// The inUlt animator bool moves the swing to the gesture layer so it can overlay other
        /// animation, and to the full-body layer otherwise.
        /// </summary>
        public override string layerName => animator.GetBool("inUlt") ? "Gesture, Override" : "FullBody, Override";
        public override string animationStateName => "Attack" + attackIndex;
        public override string hitBoxGroupName => "Slash";
        public override float forceMagnitude => 250;
        public override string swingMuzzle => "Attack1Muzzle";
        public override float damageCoefficient => finisher ? 3.5f : 2.85f;
        public override string swingSound => "Play_sfx_SkarnerQClawAttack_OnCast";
        public override float baseHopVelocity => 6f;
        public override bool rootMotion => true;
        public override GameObject hitEffectPrefab => clawHitEffect;
        /// <summary>
        /// The first hit uses the right slash; hits 2 and 3 both use the left slash.
        /// </summary>
        public override GameObject swingEffectPrefab => attackIndex == 1 ? slashFXR : slashFXL;
        public override DamageType damageType => (DamageType)DamageTypeCombo.GenericPrimary;
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // This must be written after the base data, matching the read order in OnDeserialize.
            writer.Write(attackIndex);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            attackIndex = reader.ReadInt32();
        }

        public override void OnEnter()
        {
            base.OnEnter();
        }
        
        public override void SetState()
        {
            // The finisher queues no follow-up state here.
            if (finisher) return;
            // For example, after hit 2 on the ground outside the ult, the boulder throw replaces
            // the finisher; in the air it continues to hit 3.
            if (attackIndex == 2 && isGrounded && !animator.GetBool("inUlt"))
            {
                outer.SetNextState(new RockThrow());
            }
            else
            {
                Primary nextState = new Primary();
                nextState.attackIndex = attackIndex + 1;
                outer.SetNextState(nextState);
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
