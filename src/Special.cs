/*
 * Opening step of the special: it plays the cast animation, puts the body's first state machine
 * into Idle, turns the character toward the aim, and after a short wind-up hands over to
 * SpecialGrab, which leads on to SpecialThrow and then the main state.
 */
using EntityStates;
using KinematicCharacterController;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2.UI;
using RoR2.UI.SkinControllers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using BlastAttack = RoR2.BlastAttack;
using HealthComponent = RoR2.HealthComponent;
using Util = RoR2.Util;

namespace Skarner
{
	internal class Special : BaseSkillState
	{
		float duration;
		float baseDuration = 0.25f;
		private EntityStateMachine bodyStateMachine;
		public override void OnEnter()
		{
			base.OnEnter();
			// The wind-up shortens with attack speed: 0.25 s at attack speed 1, 0.125 s at 2.
			duration = baseDuration / attackSpeedStat;
			base.PlayAnimation("FullBody, Override", "Ult", "Special", duration, 0f);
			bodyStateMachine = GetComponent<EntityStateMachine>();
			if (isAuthority && bodyStateMachine)
			{
				bodyStateMachine.SetNextState(new Idle());
			}
			base.characterDirection.forward = Utils.GetForwardDirection(base.GetAimRay().direction);
			AkSoundEngine.PostEvent("Play_sfx_Skarner_SkarnerR_cast", base.gameObject);
		}
		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (base.fixedAge >= duration && isAuthority)
			{
				outer.SetNextState(new SpecialGrab());
			}
		}
		public override void OnExit()
		{
			if (isAuthority)
			{
				// Returns the machine idled in OnEnter to its main state; only authority idled it,
				// so only authority restores it.
				bodyStateMachine.SetNextStateToMain();
			}
				base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
				return InterruptPriority.Skill;
		}
	}
}
