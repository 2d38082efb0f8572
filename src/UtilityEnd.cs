/*
 * Ends the charge with a ground slam whose damage grows with the number of bodies caught, then
 * returns to the main state after 0.25 s.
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
	internal class UtilityEnd : BaseSkillState
	{
		public int hitCount;

		/// <summary>
		/// E.g., three caught bodies give 3 × 2.4 = 7.2, so with a damage stat of 12 the blast
		/// deals 86.4.
		/// </summary>
		float blastDamageCoefficient => hitCount * 2.4f;


		/// <summary>
		/// hitCount is written and read with the state, so non-authority copies see the same count
		/// and play the slam effect too.
		/// </summary>
		public override void OnSerialize(NetworkWriter writer)
		{
			base.OnSerialize(writer);
			writer.Write(hitCount);
		}

		public override void OnDeserialize(NetworkReader reader)
		{
			base.OnDeserialize(reader);
			this.hitCount = reader.ReadInt32();
		}

		public override void OnEnter()
		{
			base.OnEnter();

			// With no catches, neither the effect nor the blast happens.
			if (this.hitCount > 0)
			{
				var mult = GetModelTransform().GetComponent<ModelBehaviour>().multCapped;

				EffectManager.SpawnEffect(Prefabs.slamEffect, new EffectData
				{
					origin = base.characterBody.footPosition,
					scale = mult
				}, false);

				// The effect spawns locally on every copy, but only authority fires the blast.
				if (isAuthority)
				{

					var blast = new BlastAttack
					{
						attacker = this.gameObject,
						baseDamage = this.damageStat * blastDamageCoefficient,
						baseForce = 2000f,
						crit = base.RollCrit(),
						damageType = DamageType.Stun1s | DamageTypeCombo.GenericUtility,
						falloffModel = BlastAttack.FalloffModel.None,
						procCoefficient = 1f,
						radius = 18f * mult,
						position = base.characterBody.footPosition,
						attackerFiltering = AttackerFiltering.NeverHitSelf,
						teamIndex = teamComponent.teamIndex,
					};
					DamageAPI.AddModdedDamageType(blast, Prefabs.quakeDMG);
					blast.Fire();
				}
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();

			if (base.fixedAge >= 0.25f && isAuthority)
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
