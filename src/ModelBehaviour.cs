/*
 * Scales the Skarner model, camera distance, aim origin, interaction range and footstep sounds by
 * the ratio of the body's full health to its base max health. It also picks the skeleton and
 * animator for the current skin. Start caches components and switches the body to a copy of its
 * camera params. FixedUpdate then recomputes everything on each tick. With no body, as on the
 * character select screen, the skin comes from a local loadout copy. That copy is refreshed
 * through a global loadout-changed event, which OnDisable unsubscribes.
 */
using System;
using System.Linq;
using UnityEngine;
using RoR2;
using RoR2.Skills;

namespace Skarner
{
    internal class ModelBehaviour : MonoBehaviour
    {
        public Animator animator;
        public CharacterBody body;
        public CharacterModel characterModel;

        public ChildLocator childLocator;
        public Transform baseSkeleton;
        public Transform skinSkeleton;

        public BodyIndex bodyIndex;
        public int skinIndex;

        /// <summary>
        /// This is a copy made in Start, so the per-tick edits never touch the referenced asset.
        /// </summary>
        private CharacterCameraParams cameraParams;

        private Interactor interactor;

        /// <summary>
        /// These are the interaction ranges at mult 1 and mult 6.5, with values in between mapped
        /// linearly.
        /// </summary>
        public float minInteractionDistance = 6f;
        public float maxInteractionDistance = 14f;

        private float baseFwCamera;
        private float baseAimUpPos;

        private FootstepHandler footstepHandler;
        private SfxLocator sfxLocator;
        
        /// <summary>
        /// mult is fullHealth divided by baseMaxHealth, capped at 6.5. multCapped maps the range 1
        /// to 6.5 onto 1 to maxCap. ProjectileScale reads multCapped to size projectiles.
        /// </summary>
        public float mult;
        public float multCapped;

        public float maxCap = 3f;
        
        private CharacterSelectSurvivorPreviewDisplayController select;
        private Loadout currentLoadout;

        void Start()
        {
            bodyIndex = BodyCatalog.FindBodyIndex("SkarnerBody");

            childLocator = GetComponent<ChildLocator>();
            baseSkeleton = childLocator.FindChild("baseArmature");
            skinSkeleton = childLocator.FindChild("skin03Armature");
            
            footstepHandler = GetComponent<FootstepHandler>();
            animator = GetComponent<Animator>();
            characterModel = GetComponent<CharacterModel>();

            body = characterModel.body;

            if(body)
            {
                interactor = body.GetComponent<Interactor>();
                sfxLocator = body.GetComponent<SfxLocator>();

                CameraTargetParams cameraTargetParams = body.GetComponent<CameraTargetParams>();
                if(cameraTargetParams)
                {
                    // The camera params are cloned and the clone is assigned back, so later edits
                    // go to this instance's copy only.
                    cameraParams = Instantiate(cameraTargetParams.cameraParams);
                    cameraTargetParams.cameraParams = cameraParams;

                    // The base values are captured once. Scaling always multiplies these
                    // originals, so it never compounds from tick to tick.
                    baseFwCamera = cameraParams.data.idealLocalCameraPos.value.z;
                    baseAimUpPos = body.aimOriginTransform.localPosition.y;
                }
            }

            // This loadout is only consulted when there is no body (see UpdateIndex).
            currentLoadout = Loadout.RequestInstance();
            select = GetComponentInParent<CharacterSelectSurvivorPreviewDisplayController>();

            if(select)
            {
                NetworkUser.onLoadoutChangedGlobal += OnLoadoutChangedGlobal;
                select.networkUser.networkLoadout.CopyLoadout(currentLoadout);
            }

            UpdateModel();
        }

        private void OnLoadoutChangedGlobal(NetworkUser changedNetworkUser)
        {
            // The event fires for every user's change, so changes from other users are ignored
            // here.
            if (changedNetworkUser != select.networkUser)
                return;
            changedNetworkUser.networkLoadout.CopyLoadout(currentLoadout);

            UpdateModel();
        }
        void FixedUpdate()
        {
            if(animator && body && cameraParams && interactor)
            {
                HealthComponent health = body.healthComponent;
                // Example: fullHealth 400 with base 100 gives mult 4. multCapped is then 1 + (3 /
                // 5.5) × 2 ≈ 2.09, and the interaction range is 6 + (3 / 5.5) × 8 ≈ 10.4.
                mult = Math.Min(6.5f, health.fullHealth / body.baseMaxHealth);
                multCapped = Util.Remap(mult, 1f, 6.5f, 1f, maxCap);
                
                // The walk speed is divided by multCapped, so a larger model plays its locomotion
                // more slowly.
                animator.SetFloat("moveSpeed", animator.GetFloat("walkSpeed") / multCapped);
                cameraParams.data.idealLocalCameraPos = Vector3.forward * baseFwCamera * multCapped;
                body.aimOriginTransform.localPosition = Vector3.up * baseAimUpPos * multCapped;

                // At mult 1 the model scale is 1.5, and it grows in proportion to multCapped.
                transform.localScale = Vector3.one * 1.5f * multCapped;

                interactor.maxInteractionDistance = Util.Remap(mult, 1f, 6.5f, minInteractionDistance, maxInteractionDistance);

                if(footstepHandler)
                {
                    // There are two bands: 2.5 ≤ mult < 5 uses the beetle queen sounds and mult ≥
                    // 6 uses the moonBrother ones. Between the bands, or below 2.5, whatever was
                    // last set stays, because nothing restores the defaults.
                    if(mult >= 2.5f && mult < 5f && footstepHandler.baseFootstepString != "Play_beetle_queen_step")
                    {
                        footstepHandler.baseFootstepString = "Play_beetle_queen_step";
                        footstepHandler.sprintFootstepOverrideString = "";
                        footstepHandler.footstepDustPrefab = Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/GenericHugeFootstepDust.prefab");
                    }
                    else if(mult >= 6f && footstepHandler.baseFootstepString != "Play_moonBrother_step")
                    {
                        footstepHandler.baseFootstepString = "Play_moonBrother_step";
                        footstepHandler.sprintFootstepOverrideString = "Play_moonBrother_sprint";
                        footstepHandler.footstepDustPrefab = Prefabs.Load<GameObject>("RoR2/Base/Brother/BrotherFootstepDust.prefab");

                        if(sfxLocator)
                        {
                            sfxLocator.landingSound = "Play_gravekeeper_land";
                        }
                    }
                }
            }
        }

        private void UpdateModel()
        {
            UpdateIndex();

            // Skin index 3 uses the skin03Armature skeleton and skinAnimator. Every other skin
            // uses the base pair. The chosen skeleton is moved to the first child slot.
            if(skinIndex == 3)
            {
                skinSkeleton.SetAsFirstSibling();
                animator.runtimeAnimatorController = Prefabs.skinAnimator;
            }
            else
            {
                baseSkeleton.SetAsFirstSibling();
                animator.runtimeAnimatorController = Prefabs.baseAnimator;
            }
        }
        private void UpdateIndex()
        {
            // In game the skin comes from the body. On the select screen it comes from the copied
            // loadout for SkarnerBody.
            if (body)
            {
                skinIndex = (int)body.skinIndex;
                return;
            }

            skinIndex = (int)currentLoadout.bodyLoadoutManager.GetSkinIndex(bodyIndex);
        }
        /// <summary>
        /// The handler is removed only when Start added it, which happens when a select controller
        /// was found.
        /// </summary>
        private void OnDisable()
        {
            if(select)
            {
                NetworkUser.onLoadoutChangedGlobal -= OnLoadoutChangedGlobal;
            }
        }
    }
}
