/*
 * A forward charge that carries the character along its steered aim for up to 4 s and sweeps up
 * bodies in front of it. FixedUpdate gathers targets every 0.12 s in CollectEnemies, holds them
 * still in SetEnemyStatic, moves the character in SpeedBoost and checks for a wall. Caught bodies
 * are parented to the model so they travel with it. OnExit unparents them and restores their
 * layers and motors, and the state hands its hit count to UtilityEnd.
 */
using EntityStates;
using KinematicCharacterController;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2.UI;
using RoR2.UI.SkinControllers;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using BlastAttack = RoR2.BlastAttack;
using HealthComponent = RoR2.HealthComponent;
using Util = RoR2.Util;

namespace Skarner
{
	internal class Utility : BaseSkillState
	{
		float duration = 4f;
		float speedCoefficient = 12f;

		Vector3 direction;

		uint loopSoundID;
		uint footstepSoundID;

		AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		Animator animator;

		private SBehaviour behaviour;
		private float speed;
		/// <summary>
		/// Caught bodies that have a CharacterMotor or RigidbodyMotor. Its count becomes
		/// UtilityEnd's hitCount, and layers gets one entry for each addition.
		/// </summary>
		private Dictionary<CharacterBody, object> hits = new Dictionary<CharacterBody, object>();
		private List<int> layers = new List<int>();

		/// <summary>
		/// Starts at 1 so the first tick is already past the 0.12 s interval and searches at once.
		/// </summary>
		private float stopwatch = 1f;
		private bool hit;

		private bool clenched;

		GameObject dashEffect;

		float mult;
		public override void OnEnter()
		{
			base.OnEnter();

			mult = GetModelTransform().GetComponent<ModelBehaviour>().multCapped;

			loopSoundID = AkSoundEngine.PostEvent("Play_sfx_Skarner_SkarnerEMovement_loop", gameObject);
			footstepSoundID = AkSoundEngine.PostEvent("Play_sfx_Skarner_SkarnerEMovement_footstep", gameObject);

			behaviour = GetComponent<SBehaviour>();

			animator = GetModelAnimator();
			// Move speed is mapped linearly from 3..30 onto the behaviour's animation range;
			// SpeedBoost refreshes this value each tick.
			animator.SetFloat("chargeSpeed", Util.Remap(moveSpeedStat, 3f, 30f, behaviour.minMoveSpeed, behaviour.maxMoveSpeed) / mult);
			animator.SetBool("charging", true);
			animator.SetBool("isGrounded", isGrounded);

			PlayAnimation("Body", "Charge");

			characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;

			direction = GetAimRay().direction;

			var modelTransform = GetModelTransform();

			// The effect is parented to the model so it follows the charge; OnExit destroys it.
			dashEffect = GameObject.Instantiate(Prefabs.dashEffect, modelTransform.position, Quaternion.LookRotation(characterDirection.forward), modelTransform);
		}
		public override void Update()
		{
			base.Update();
			base.characterDirection.forward = direction;
		}
		public override void FixedUpdate()
		{
			base.FixedUpdate();

			stopwatch += Time.fixedDeltaTime;
			if (stopwatch >= 0.12f)
			{
				stopwatch = 0f;
				CollectEnemies();
			}

			SetEnemyStatic();

			SpeedBoost();

			// The ray starts upImpactDistance above the core. A hit counts as a wall only if the
			// normal's dot with up is at most 0.5, which means a surface tilted 60 degrees or
			// more, so floors and gentle slopes don't end the charge.
			bool hitWall = Physics.Raycast(characterBody.corePosition + Vector3.up * behaviour.upImpactDistance * mult, characterDirection.forward, out RaycastHit wallHit, behaviour.impactDistance * mult, LayerIndex.world.mask) && Vector3.Dot(wallHit.normal, Vector3.up) <= 0.5f;

			if (hitWall)
			{
				AkSoundEngine.PostEvent("Play_sfx_Skarner_SkarnerEMovement_wall_exit", gameObject);
			}

			if (hit && !clenched)
			{
				clenched = true;
				PlayAnimation("Claw, Override", "Grab");
			}

			// Authority leaves after 4 s, on a second utility press after 0.2 s, or when a wall is
			// hit.
			if (isAuthority && ((base.fixedAge >= duration) || (base.fixedAge >= 0.2f && base.inputBank.skill3.justPressed) || hitWall))
			{
				outer.SetNextState(new UtilityEnd { hitCount = hits.Count });
			}
		}

		private void SetEnemyStatic()
		{
			for (int i = 0; i < this.hits.Count; i++)
			{
				var target = this.hits.ElementAt(i);

				var value = target.Value;

				var motor = value as CharacterMotor;
				var rigidmotor = value as RigidbodyMotor;

				if (motor)
				{
					motor.velocity = Vector3.zero;
					motor.rootMotion = Vector3.zero;
				}
				else if (rigidmotor)
				{
					rigidmotor.rigid.velocity = Vector3.zero;
					rigidmotor.rootMotion = Vector3.zero;
				}
			}
		}

		private void CollectEnemies()
		{
			SphereSearch sphereSearch = new SphereSearch
			{
				origin = transform.position + characterDirection.forward * behaviour.maxUtilityFwSearchDistance * mult,
				radius = behaviour.maxUtilitySearchRadius * mult,
				mask = LayerIndex.entityPrecise.mask
			};
			HurtBox[] hurt = null;
			// With enableTroll on, the team filter is dropped and only the caster's own object is
			// removed, so allies can be caught too.
			if (MainPlugin.enableTroll.Value)
			{
				hurt = sphereSearch.RefreshCandidates().FilterCandidatesByDistinctHurtBoxEntities().FilterOutGameObject(gameObject).GetHurtBoxes();
			}
			else
			{
				hurt = sphereSearch.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(teamComponent.teamIndex)).FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes();
			}
	
			foreach (var hurtbox in hurt)
			{
				HealthComponent health = hurtbox.healthComponent;
				// Bodies already caught are skipped, since the search repeats every 0.12 s.
				if (health && health.body && !hits.ContainsKey(health.body))
				{
					hit = true;

					CharacterMotor motor = health.body.characterMotor;
					RigidbodyMotor rigidmotor = health.GetComponent<RigidbodyMotor>();

					if (motor || rigidmotor)
					{ 
						hits.Add(health.body, (motor ? motor : (object)rigidmotor));
						layers.Add(health.gameObject.layer);
					}

					if (NetworkServer.active)
					{
						// The server-side stun lasts 4.5 s, longer than the 4 s charge.
						SetStateOnHurt.SetStunOnObject(health.gameObject, this.duration + 0.5f);
					}

					if (motor)
					{
						motor.gameObject.layer = LayerIndex.fakeActor.intVal;
						motor.Motor.RebuildCollidableLayers();

						motor.enabled = false;
					}
					if (rigidmotor)
					{
						rigidmotor.rigid.velocity = Vector3.zero;
						rigidmotor.rootMotion = Vector3.zero;
					}

					// Parenting to the model carries the target along with the charge; OnExit sets
					// the parent back to null.
					health.transform.parent = GetModelTransform();

					AkSoundEngine.PostEvent("Play_sfx_Skarner_SkarnerE_hit", health.gameObject);
				}
			}
		}

		private void SpeedBoost()
		{
			// With a 0.02 s step, at fixedAge 1 s the blend factor is 1 / 0.46 × 0.02 ≈ 0.043, so
			// the coefficient stays close to minSpeed.
			speedCoefficient = Mathf.Lerp(behaviour.minSpeed, behaviour.maxSpeed, base.fixedAge / 0.46f * Time.fixedDeltaTime);

			characterBody.isSprinting = true;
			// Velocity is zeroed each tick, and all movement comes from the root motion added
			// below.
			base.characterMotor.velocity = Vector3.zero;

			direction = Vector3.Lerp(direction, Utils.GetForwardDirection(GetAimRay().direction), behaviour.turnSmoothing * Time.fixedDeltaTime);

			Vector3 downForce;
			// A world hit within 2 units ahead tilts the push upward; otherwise it leans downward.
			bool blocked = Physics.Raycast(transform.position, direction, out _, 2f, LayerIndex.world.mask);
			if (blocked)
			{
				downForce = transform.up;
			}
			else
			{
				downForce = -transform.up;
			}

			float minBoost = 1f;

			// E.g., a move speed of 7 maps to 1 + (7 − 3) / 27 × 7 ≈ 2.04.
			speed = Util.Remap(moveSpeedStat, 3f, 30f, 1f, 8f);

			// The curve ramps from 0 to 1 over the first second of the charge, so the step starts
			// from zero.
			float moveStep = speed * speedCoefficient * minBoost * Time.fixedDeltaTime * curve.Evaluate(base.fixedAge);
			
			base.characterMotor.rootMotion += (direction + downForce) * moveStep;
			// A second downward step of the same size is added on top of the direction and
			// downForce push.
			base.characterMotor.rootMotion += Vector3.down * moveStep;

			animator.SetFloat("chargeSpeed", Util.Remap(moveSpeedStat, 3f, 30f, behaviour.minMoveSpeed, behaviour.maxMoveSpeed) / mult);
			animator.SetBool("isGrounded", isGrounded);
		}

		public override void OnExit()
		{
			if (hit)
			{

				EffectManager.SpawnEffect(Prefabs.impactDecalEffect, new EffectData
				{
					origin = base.characterBody.footPosition,
					scale = 4.5f * mult,
					rotation = Quaternion.LookRotation(characterDirection.forward)
				}, false);

				for (int i = 0; i < this.hits.Count; i++)
				{
					var target = this.hits.ElementAt(i);
					CharacterBody targetBody = target.Key;
					var value = target.Value;
					if (targetBody && value != null)
					{
						var motor = value as CharacterMotor;

						// The position is read before unparenting and written back through the
						// motor, so the body stays where the charge left it.
						Vector3 position = targetBody.transform.position;
						targetBody.transform.parent = null;

						if (motor)
						{
							motor.disableAirControlUntilCollision = false;
							motor.gameObject.layer = layers[i];

							motor.Motor.RebuildCollidableLayers();
							motor.Motor.SetPosition(position, true);
							motor.enabled = true;

						}
					}
				}
			}
			else if (NetworkServer.active)
			{
				// With nothing caught, the server pushes the character forward by fwForce instead.
				base.healthComponent.TakeDamageForce(base.characterDirection.forward * behaviour.fwForce, true, false);
			}

			if (dashEffect)
			{
				Destroy(dashEffect);
			}
			AkSoundEngine.StopPlayingID(loopSoundID);
			AkSoundEngine.StopPlayingID(footstepSoundID);
			animator.SetBool("charging", false);
			animator.SetTrigger("trigger");
			base.characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}
}
