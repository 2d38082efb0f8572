/*
 * Closing step of the special: it plays the tail throw animation, and after 0.5 s authority
 * returns the machine to its main state.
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
	internal class SpecialThrow : BaseSkillState
	{
		public override void OnEnter()
		{
			base.OnEnter();
			base.PlayAnimation("Tail, Override", "Throw");
		}
		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// Timed on fixedAge alone, so the throw lasts 0.5 s whatever the attack speed.
			if (isAuthority && base.fixedAge >= 0.5f)
			{
				outer.SetNextStateToMain();
			}
		}
		public override InterruptPriority GetMinimumInterruptPriority()
		{
				return InterruptPriority.PrioritySkill;
		}
	}
}
