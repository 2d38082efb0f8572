/*
 * Grabs up to three enemies in front of the character, damages and buffs every target found, and
 * pins the held ones to three tail muzzles until release. OnEnter picks the targets and fills
 * hits, layers, buffed and overlays. FixedUpdate moves the held targets each tick and decides when
 * to leave. OnExit undoes the layer change, removes buffs and overlays, and pushes held targets
 * along the aim. hits and layers grow together, one entry each per held target.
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
	internal class SpecialGrab : BaseSkillState
	{
		/// <summary>
		/// The hold lasts at most this long; targets are stunned 0.5 s longer, for 3.5 s.
		/// </summary>
		float duration = 3f;
		bool hit;
		Transform[] tailMuzzles;

		float damageCoefficient = 4.5f;

		Animator animator;

		/// <summary>
		/// Held targets mapped to their CharacterMotor or RigidbodyMotor; at most three, one per
		/// tail muzzle.
		/// </summary>
		Dictionary<CharacterBody, object> hits = new Dictionary<CharacterBody, object>();
		List<int> layers = new List<int>();
		HashSet<CharacterBody> buffed = new HashSet<CharacterBody>();

		List<TemporaryOverlayInstance> overlays = new List<TemporaryOverlayInstance>();
		SBehaviour behaviour;

		uint loopSoundID;
		bool playingSound;
		public override void OnEnter()
		{
			base.OnEnter();
			behaviour = GetComponent<SBehaviour>();
			ChildLocator childLocator = GetModelChildLocator();
			// Skin index 3 uses muzzles prefixed "skin03"; other skins use the plain names.
			var muzzlePrefix = base.characterBody.skinIndex == 3u ? "skin03" : "";
			tailMuzzles = new Transform[] { childLocator.FindChild(muzzlePrefix + "RTailMuzzle"), childLocator.FindChild(muzzlePrefix + "CTailMuzzle"), childLocator.FindChild(muzzlePrefix + "LTailMuzzle") };
			var aimRay = base.GetAimRay();

			var mult = GetModelTransform().GetComponent<ModelBehaviour>().multCapped;

			BullseyeSearch bullseyeSearch = new BullseyeSearch
			{
				maxAngleFilter = behaviour.maxSpecialSearchAngle * mult,
				teamMaskFilter = TeamMask.GetEnemyTeams(this.teamComponent.teamIndex),
				searchOrigin = aimRay.origin,
				searchDirection = aimRay.direction,
				maxDistanceFilter = behaviour.maxSpecialSearchDistance * mult,
				filterByLoS = true,
				filterByDistinctEntity = true,
				sortMode = BullseyeSearch.SortMode.DistanceAndAngle
			};
			bullseyeSearch.RefreshCandidates();
			var hurt = bullseyeSearch.GetResults();

			// Results come sorted by distance and angle, so the nearest holdable non-boss targets
			// fill the three holds first.
			foreach (var hurtbox in hurt)
			{
				HealthComponent health = hurtbox.healthComponent;
				if (health && health.body)
				{
					this.hit = true;

					// E.g., a damage stat of 12 gives 12 × 4.5 = 54, doubled to 108 for bosses and
					// champions, which are struck but never held.
					var damage = this.damageStat * this.damageCoefficient;

					if (health.body.isBoss || health.body.isChampion)
					{
						damage *= 2f;
					}
					else if (this.hits.Count < 3 && !this.hits.ContainsKey(health.body))
					{
						CharacterMotor motor = health.body.characterMotor;
						RigidbodyMotor rigidmotor = health.GetComponent<RigidbodyMotor>();

						if (motor || rigidmotor)
						{
							this.hits.Add(health.body, (motor ? motor : (object)rigidmotor));
							layers.Add(health.gameObject.layer);
						}
						if (NetworkServer.active)
						{
							// Stun runs only on the server and also reaches targets with neither
							// motor; those are stunned but not pinned.
							SetStateOnHurt.SetStunOnObject(health.gameObject, this.duration + 0.5f);
						}
						if (motor)
						{
							// The original layer, saved with the hold above, is restored in OnExit.
							// The held body goes on fakeActor, and its own motor rebuilds its
							// collidable layers to pick up that change.
							motor.gameObject.layer = LayerIndex.fakeActor.intVal;
							motor.Motor.RebuildCollidableLayers();
						}
					}

					var model = health.body.modelLocator.modelTransform;
					if (model)
					{
						CharacterModel characterModel = model.GetComponent<CharacterModel>();
						if (characterModel)
						{
							// Each target model gets two overlays, inner and outer, and both are
							// kept so OnExit can remove them.
							var overlay = TemporaryOverlayManager.AddOverlay(characterModel.gameObject);
							overlay.duration = duration;
							overlay.originalMaterial = Prefabs.impaledInner;
							overlay.animateShaderAlpha = true;
							// The curve starts at 1, stays at 1 through the key at 0.85 and fades
							// to 0 at 1; over the 3 s duration the fade begins at about 2.55 s.
							overlay.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
							overlay.alphaCurve.AddKey(0.85f, 1f);
							overlay.destroyComponentOnEnd = true;
							overlay.AddToCharacterModel(characterModel);
							overlays.Add(overlay);

							overlay = TemporaryOverlayManager.AddOverlay(characterModel.gameObject);
							overlay.duration = duration;
							overlay.originalMaterial = Prefabs.impaledOuter;
							overlay.animateShaderAlpha = true;
							overlay.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
							overlay.alphaCurve.AddKey(0.85f, 1f);
							overlay.destroyComponentOnEnd = true;
							overlay.AddToCharacterModel(characterModel);
							overlays.Add(overlay);
						}
					}

					// Damage, on-hit events and the buff happen only on the server; buffed records
					// each body so OnExit can take the buff back.
					if (NetworkServer.active)
					{
						var damageInfo = new DamageInfo
						{
							attacker = this.gameObject,
							inflictor = this.gameObject,
							damage = damage,
							crit = base.RollCrit(),
							procCoefficient = 0f,
							position = health.body.corePosition,
						};
						DamageAPI.AddModdedDamageType(damageInfo, Prefabs.quakeDMG);
						health.TakeDamage(damageInfo);
						GlobalEventManager.instance.OnHitEnemy(damageInfo, health.gameObject);
						GlobalEventManager.instance.OnHitAll(damageInfo, health.gameObject);
						hurtbox.healthComponent.body.AddBuff(Prefabs.dmgBuff);
						buffed.Add(hurtbox.healthComponent.body);
					}

					AkSoundEngine.PostEvent("Play_sfx_Skarner_SkarnerR_hitlocation", health.gameObject);
				}
			}

			animator = GetModelAnimator();
			animator.SetBool("inUlt", true);
			this.StartAimMode(2f, false);
			AkSoundEngine.PostEvent("Play_sfx_Skarner_SkarnerR_missilelaunch", base.gameObject);
			// The hit sound plays only if at least one result had a body.
			if (hit)
			{
				AkSoundEngine.PostEvent("Play_sfx_Skarner_SkarnerR_hit", base.gameObject);
			}
			EffectManager.SimpleMuzzleFlash(Prefabs.impaleEffect, base.gameObject, "base", false);
		}
		public override void FixedUpdate()
		{
			base.FixedUpdate();

			// Keeps the special's cooldown from counting down while the grab lasts.
			base.skillLocator.special.rechargeStopwatch = 0f;
			this.StartAimMode(2f, false);
			// Authority moves on to SpecialThrow at once when nothing was hit, after 3 s, or when
			// the special is pressed again after the first 0.25 s.
			if (isAuthority && ((!hit || base.fixedAge >= duration) || (base.fixedAge >= 0.25f && base.inputBank.skill4.justPressed)))
			{
				outer.SetNextState(new SpecialThrow());
				return;
			}

			for (int i = 0; i < this.hits.Count; i++)
			{
				var target = this.hits.ElementAt(i);

				var value = target.Value;

				var motor = value as CharacterMotor;
				var rigidmotor = value as RigidbodyMotor;

				// Target i is pinned to tail muzzle i; with at most three holds, the index stays
				// within the muzzle array.
				Vector3 position = tailMuzzles[i].position;

				if (motor)
				{
					// Velocity and root motion are zeroed before the move so the target does not
					// drift off the muzzle between ticks.
					motor.disableAirControlUntilCollision = true;
					motor.velocity = Vector3.zero;
					motor.rootMotion = Vector3.zero;
					motor.Motor.SetPosition(position, true);
				}
				else if (rigidmotor)
				{
					rigidmotor.rigid.velocity = Vector3.zero;
					rigidmotor.rigid.MovePosition(position);
				}
			}

			// The loop sound starts once, on the first tick after a hit, and its ID is kept so
			// OnExit can stop it.
			if (hit && !playingSound)
			{
				playingSound = true;
				loopSoundID = AkSoundEngine.PostEvent("Play_sfx_Skarner_SkarnerR_buffactivate", base.gameObject);
			}
		}
		public override void OnExit()
		{
			AkSoundEngine.StopPlayingID(loopSoundID);
			animator.SetBool("inUlt", false);
			// Overlays, buffs and holds exist only when something was hit.
			if (hit)
			{
				foreach (var overlay in overlays)
				{
					overlay?.Destroy();
				}
				// Every body given the buff in OnEnter loses it, held or not.
				foreach (var buffedBody in buffed)
				{
					if (buffedBody)
					{
						buffedBody.RemoveBuff(Prefabs.dmgBuff);
					}
				}
				for (int i = 0; i < this.hits.Count; i++)
				{
					var target = this.hits.ElementAt(i);
					var value = target.Value;
					var motor = value as CharacterMotor;
					var rigidmotor = value as RigidbodyMotor;

					CharacterBody targetBody = target.Key;

					if (targetBody && value != null)
					{
						if (motor)
						{
							motor.disableAirControlUntilCollision = false;
							// Restores the saved layer, or the body layer when no layer was saved at
							// this index.
							motor.gameObject.layer = (layers.Count > i) ? layers[i] : LayerIndex.body.intVal;
							motor.Motor.RebuildCollidableLayers();

							// On release each held target is pushed along the current aim by
							// behaviour.force, added to the velocity it already has.
							motor.velocity += GetAimRay().direction * behaviour.force;
						}
						else if (rigidmotor)
						{

							rigidmotor.rigid.velocity += GetAimRay().direction * behaviour.force;
						}
					}
				}
			}
			base.OnExit();
		}



		public override InterruptPriority GetMinimumInterruptPriority()
		{
				return (InterruptPriority)9;
		}
	}
}
