/*
 * Registers a custom survivor for Risk of Rain 2 as a BepInEx plugin built on R2API. On Awake it
 * binds a config toggle, loads assets and prefabs, and builds the body prefab by cloning Merc's
 * body and rebuilding its model hierarchy. It then registers entity states and installs hooks.
 * Between those steps it adds language tokens, a SurvivorDef, the skill slots and an AI master.
 * The static characterPrefab is the shared state: CreatePrefab must fill it before
 * RegisterCharacter and the skill setup methods read components from it.
 */
using BepInEx;
using KinematicCharacterController;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Skarner
{
    /// <summary>
    /// Every player in a lobby must run this mod, and at the same VERSION string, or R2API's
    /// network compatibility check rejects the connection.
    /// </summary>
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInEx.BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(LanguageAPI.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.skins", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.networking", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(PrefabAPI.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(SoundAPI.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(RecalculateStatsAPI.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(DamageAPI.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(MODUID, MODNAME, VERSION)]

    public class MainPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// This is the BepInPlugin GUID. BepInEx names this plugin's config file after it, so
        /// changing it drops the saved "Enable Troll Mode" setting.
        /// </summary>
        public const string MODUID = "com.Garterio.Skarner";
        public const string MODNAME = "Skarner";
        /// <summary>
        /// Compared across peers because of VersionStrictness.EveryoneNeedSameModVersion, so any
        /// bump forces all players to update together.
        /// </summary>
        public const string VERSION = "1.0.3";

        //survivor info
        public const string SURVIVORNAME = "Skarner";
        public const string SURVIVORNAMEKEY = "SKARNER";
        //values specifc to this survivor
        public static readonly Color characterColor = new Color32(231, 227, 156, 255);
        //model
        public static GameObject characterPrefab;

        /// <summary>
        /// Internal static so other classes in the assembly can read the toggle. It stays null
        /// until Awake binds it, so reading it earlier throws.
        /// </summary>
        internal static BepInEx.Configuration.ConfigEntry<bool> enableTroll;

        /// <summary>
        /// The order matters. Assets.PopulateAssets fills the bundle that CreatePrefab loads the
        /// model, icons and portrait from, and RegisterCharacter needs characterPrefab, which only
        /// CreatePrefab assigns.
        /// </summary>
        private void Awake()
        {
            // Stored under section "Misc" with a default of false, so a fresh config leaves the
            // mode off.
            enableTroll = Config.Bind<bool>("Misc", "Enable Troll Mode", false);

            //asset and prefab for the character
            Assets.PopulateAssets();
            Prefabs.CreatePrefabs();
            //character prefab for hitboxes and such
            CreatePrefab();
            //states need to be registered to the body
            RegisterStates();
            //visuals
            RegisterCharacter();
            //hooks
            Hook.Hooks();
        }

        /// <summary>
        /// Starting from Merc's body means the clone already carries every component fetched below
        /// with GetComponent (CharacterBody, HealthComponent, CharacterMotor, ModelLocator and
        /// others), so they only need reconfiguring. The rebuilt hierarchy is body root → ModelBase
        /// → {AimOrigin, skarnerMdl}.
        /// </summary>
        internal static void CreatePrefab()
        {
            // WaitForCompletion blocks until the asset is loaded, so the synchronous setup below
            // can use it right away.
            GameObject mercBody = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/MercBody.prefab").WaitForCompletion();

            // The third argument, true, registers the clone as a networked prefab under the name
            // "SkarnerBody".
            characterPrefab = PrefabAPI.InstantiateClone(mercBody, "SkarnerBody", true);
            // Gives the owning client authority over this object's NetworkIdentity.
            characterPrefab.GetComponent<NetworkIdentity>().localPlayerAuthority = true;

            characterPrefab.AddComponent<SBehaviour>();

            //destroy transforms that were inherited from the clone, but don't exist for our character
            Destroy(characterPrefab.transform.Find("ModelBase").gameObject);
            Destroy(characterPrefab.transform.Find("CameraPivot").gameObject);
            Destroy(characterPrefab.transform.Find("AimOrigin").gameObject);

            // The model asset from the bundle; every model-side component below (animation events,
            // CharacterModel, skins, hurtboxes, hitbox, footsteps) is attached to it.
            GameObject model = Assets.MainAssetBundle.LoadAsset<GameObject>("skarnerMdl");

            AnimationEvents evts = model.AddComponent<AnimationEvents>();
            evts.soundCenter = model;

            model.AddComponent<ModelBehaviour>();

            // ModelBase sits 0.94 units below the body root and scales everything under it by 1.5.
            GameObject modelBase = new GameObject("ModelBase");
            modelBase.transform.parent = characterPrefab.transform;
            modelBase.transform.localPosition = new Vector3(0f, -0.94f, 0f);
            modelBase.transform.localRotation = Quaternion.identity;
            modelBase.transform.localScale = Vector3.one * 1.5f;

            // Its local height is multiplied by the parent's 1.5 scale. For example, 2.4 × 1.5 =
            // 3.6 units above ModelBase, which is 3.6 − 0.94 = 2.66 units above an unscaled,
            // unrotated body root.
            GameObject aimOrigin = new GameObject("AimOrigin");
            aimOrigin.transform.parent = modelBase.transform;
            aimOrigin.transform.localPosition = new Vector3(0f, 2.4f, 0f);
            aimOrigin.transform.localRotation = Quaternion.identity;
            aimOrigin.transform.localScale = Vector3.one;

            // Zeroed offset, unit scale and identity rotation put the model exactly on ModelBase,
            // so it inherits that 1.5 scale and the 0.94 drop unchanged.
            Transform modelTransform = model.transform;
            modelTransform.parent = modelBase.transform;
            modelTransform.localPosition = Vector3.zero;
            modelTransform.localScale = Vector3.one;
            modelTransform.localRotation = Quaternion.identity;

            // Repointed at the new ModelBase and the model's Animator, because the Merc transforms
            // it referenced were destroyed above.
            CharacterDirection characterDirection = characterPrefab.GetComponent<CharacterDirection>();
            characterDirection.targetTransform = modelBase.transform;
            characterDirection.modelAnimator = model.GetComponentInChildren<Animator>();
            characterDirection.turnSpeed = 720f;

            //CharacterBody is your base HP, damage, speed, regen, armor etc
            CharacterBody bodyComponent = characterPrefab.GetComponent<CharacterBody>();
            bodyComponent.name = "SkarnerBody";

            bodyComponent.baseNameToken = "SKARNER_NAME";

            bodyComponent.subtitleNameToken = "SKARNER_SUBTITLE";

            // Assigned rather than OR'd, so any body flags inherited from the Merc clone are
            // replaced by this single flag.
            bodyComponent.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;

            bodyComponent.rootMotionInMainState = false;

            bodyComponent.mainRootSpeed = 0;

            //base health (health at level 1)
            bodyComponent.baseMaxHealth = 220f;
            //Health increase for each level
            bodyComponent.levelMaxHealth = 37f;

            //Base health regeneration (Base hp/s)
            bodyComponent.baseRegen = 2.5f;
            //Regen increase for each level
            bodyComponent.levelRegen = 0.2f;

            // Shield stays zero at every level, which matches the shield of 0 set on the
            // HealthComponent below.
            bodyComponent.baseMaxShield = 0f;
            bodyComponent.levelMaxShield = 0f;

            //Movement speed
            bodyComponent.baseMoveSpeed = 7f;
            bodyComponent.levelMoveSpeed = 0f;

            bodyComponent.baseAcceleration = 110f;

            //Maximum amount of consecutive jumps
            bodyComponent.baseJumpCount = 1;

            bodyComponent.baseJumpPower = 20f;
            bodyComponent.levelJumpPower = 0f;

            //Base damage
            bodyComponent.baseDamage = 12f;

            //Damage increase for each level
            bodyComponent.levelDamage = 2.4f;

            // Attack speed and crit get no level growth. The non-zero level values above grow as
            // base + level value × (level − 1): health at level 5 is 220 + 37 × 4 = 368, and
            // damage at level 10 is 12 + 2.4 × 9 = 33.6.
            bodyComponent.baseAttackSpeed = 1f;
            bodyComponent.levelAttackSpeed = 0f;
            // RoR2 crit is a percentage, so this is a 1% base crit chance.
            bodyComponent.baseCrit = 1f;
            bodyComponent.levelCrit = 0f;
            // Sprinting multiplies move speed, so the base sprint speed is 7 × 1.45 = 10.15 before
            // items.
            bodyComponent.sprintingSpeedMultiplier = 1.45f;
            // Under RoR2's armor formula, damage taken is scaled by 100 / (100 + armor), so 20
            // armor takes 100 / 120 ≈ 83.3% of incoming hits.
            bodyComponent.baseArmor = 20f;
            bodyComponent.levelArmor = 0f;

            bodyComponent.wasLucky = false;

            bodyComponent.hideCrosshair = false;

            // Aim rays start from the rebuilt AimOrigin, since Merc's was destroyed.
            bodyComponent.aimOriginTransform = aimOrigin.transform;

            bodyComponent.hullClassification = HullClassification.Human;

            //it only accepts textures, hence the .texture
            bodyComponent.portraitIcon = Assets.MainAssetBundle.LoadAsset<Sprite>("portrait").texture;
            bodyComponent.isChampion = false;

            bodyComponent.currentVehicle = null;

            // Index 0 selects the first entry of the skins array built below, the "Default" skin.
            bodyComponent.skinIndex = 0u;

            bodyComponent.bodyColor = characterColor;

            HealthComponent healthComponent = characterPrefab.GetComponent<HealthComponent>();
            // Seeds the prefab's starting health with the level-1 maximum of 220.
            healthComponent.health = bodyComponent.baseMaxHealth;
            healthComponent.shield = 0f;
            healthComponent.barrier = 0f;

            CharacterMotor characterMotor = characterPrefab.GetComponent<CharacterMotor>();
            characterMotor.walkSpeedPenaltyCoefficient = 1f;
            characterMotor.characterDirection = characterDirection;
            characterMotor.muteWalkMotion = false;
            // The same 160 is copied onto the Rigidbody further down so the two physics masses
            // agree.
            characterMotor.mass = 160f;
            characterMotor.airControl = 0.25f;
            characterMotor.disableAirControlUntilCollision = false;
            characterMotor.generateParametersOnAwake = true;

            InputBankTest inputBankTest = characterPrefab.GetComponent<InputBankTest>();
            inputBankTest.moveVector = Vector3.zero;

            CameraTargetParams cameraTargetParams = characterPrefab.GetComponent<CameraTargetParams>();
            // Instantiate makes a private copy of Merc's camera params, so moving the camera 12
            // units behind the target does not alter the asset Merc itself uses.
            cameraTargetParams.cameraParams = Instantiate(mercBody.GetComponent<CameraTargetParams>().cameraParams);
            cameraTargetParams.cameraParams.data.idealLocalCameraPos = Vector3.forward * -12f;
            cameraTargetParams.cameraPivotTransform = null;
            cameraTargetParams.recoil = Vector2.zero;
            cameraTargetParams.dontRaycastToPivot = false;

            // Points the locator at the rebuilt model and ModelBase in place of the destroyed Merc
            // ones.
            ModelLocator modelLocator = characterPrefab.GetComponent<ModelLocator>();
            modelLocator.modelTransform = modelTransform;
            modelLocator.modelBaseTransform = modelBase.transform;
            modelLocator.dontReleaseModelOnDeath = false;
            modelLocator.autoUpdateModelTransform = true;
            modelLocator.dontDetatchFromParent = false;
            modelLocator.noCorpse = false;
            modelLocator.normalizeToFloor = false;
            modelLocator.preserveModel = false;

            ChildLocator childLocator = model.GetComponent<ChildLocator>();

            // Each skinned renderer gets a new material from its current main texture before its
            // RendererInfo is built, so defaultMaterial records the new material. The renderers
            // array order matters: entry 0 becomes the main renderer, and the same array goes to
            // every skin alongside baseRendererInfos.
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            SkinnedMeshRenderer[] renderers = model.GetComponentsInChildren<SkinnedMeshRenderer>();
            List<CharacterModel.RendererInfo> rendererInfos = new List<CharacterModel.RendererInfo>();

            for (int i = 0; i < renderers.Length; i++)
            {
                SkinnedMeshRenderer skinnedMeshRenderer = renderers[i];

                skinnedMeshRenderer.material = Utils.InstantiateMaterial(skinnedMeshRenderer.material.mainTexture);

                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = skinnedMeshRenderer,
                    defaultMaterial = skinnedMeshRenderer.material,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false
                });

                //only the base mesh is shown by default, skins enable their own
                if (skinnedMeshRenderer.name != "base")
                {
                    // The name check is an exact, case-sensitive match on "base". Any other
                    // renderer is hidden by deactivating its GameObject, not just its renderer.
                    skinnedMeshRenderer.gameObject.SetActive(false);
                }
            }
            CharacterModel.RendererInfo[] baseRendererInfos = rendererInfos.ToArray();

            //Put your character together
            characterModel.body = bodyComponent;
            characterModel.baseRendererInfos = baseRendererInfos;
            characterModel.autoPopulateLightInfos = true;
            characterModel.invisibilityCount = 0;
            characterModel.temporaryOverlays = new List<TemporaryOverlayInstance>();
            // Throws IndexOutOfRangeException if the model has no SkinnedMeshRenderer at all.
            characterModel.mainSkinnedMeshRenderer = renderers[0];

            // These token keys must match the strings passed to CreateNewSkinDefInfo below.
            // Otherwise a skin shows its raw key as its name.
            LanguageAPI.Add("SKARNERBODY_DEFAULT_SKIN_NAME", "Default");
            LanguageAPI.Add("SKARNERBODY_SKIN01_NAME", "Sandscourge"); 
            LanguageAPI.Add("SKARNERBODY_SKIN02_NAME", "Earthrune");
            LanguageAPI.Add("SKARNERBODY_SKIN03_NAME", "Battlecast");
            LanguageAPI.Add("SKARNERBODY_SKIN04_NAME", "Guardian of the Sands");
            LanguageAPI.Add("SKARNERBODY_SKIN05_NAME", "Cosmic Sting");

            //New skin controller
            ModelSkinController skinController = model.AddComponent<ModelSkinController>();
            // Six skins, each pairing a name token with one renderer name, from "base" to
            // "skin05". Their positions are the skin indices, so entry 0 is the default that
            // skinIndex 0 selects.
            skinController.skins = new SkinDef[6]
            {
                Skins.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(renderers, model, "SKARNERBODY_DEFAULT_SKIN_NAME", "base", baseRendererInfos)),
                Skins.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(renderers, model, "SKARNERBODY_SKIN01_NAME", "skin01", baseRendererInfos)),
                Skins.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(renderers, model, "SKARNERBODY_SKIN02_NAME", "skin02", baseRendererInfos)),
                Skins.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(renderers, model, "SKARNERBODY_SKIN03_NAME", "skin03", baseRendererInfos)),
                Skins.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(renderers, model, "SKARNERBODY_SKIN04_NAME", "skin04", baseRendererInfos)),
                Skins.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(renderers, model, "SKARNERBODY_SKIN05_NAME", "skin05", baseRendererInfos))
            };

            //An array of hurtboxes
            Collider[] colliders = model.GetComponentsInChildren<Collider>();
            // Every collider under the model becomes a HurtBox on the entityPrecise layer, all
            // tied to the same HealthComponent and group. If the model has no colliders, hurtBoxes
            // ends up empty and mainHurtBox is never set.
            HurtBoxGroup hurtBoxGroup = model.AddComponent<HurtBoxGroup>();
            var list = new List<HurtBox>();
            foreach (var col in colliders)
            {
                HurtBox item = col.gameObject.AddComponent<HurtBox>();
                item.gameObject.layer = LayerIndex.entityPrecise.intVal;
                item.healthComponent = healthComponent;
                item.isBullseye = true;
                item.damageModifier = HurtBox.DamageModifier.Normal;
                item.hurtBoxGroup = hurtBoxGroup;
                // Takes the count before the Add, so three colliders get indices 0, 1 and 2,
                // matching their positions in hurtBoxes.
                item.indexInGroup = (short)list.Count;
                // Overwritten on each pass, so the main hurtbox ends up being the last collider
                // found.
                hurtBoxGroup.mainHurtBox = item;
                hurtBoxGroup.bullseyeCount = 1;
                list.Add(item);
            }
            hurtBoxGroup.hurtBoxes = list.ToArray();

            // The box is 5 × 6 × 8.5, centred 1.4 up and 2.5 forward, relative to the model
            // transform passed in. Anything under the model also takes ModelBase's 1.5 scale.
            Utils.CreateHitbox(
                "Slash", model.transform, new Vector3(5f, 6f, 8.5f), new Vector3(0f, 1.4f, 2.5f));

            KinematicCharacterMotor kinematicCharacterMotor = characterPrefab.GetComponent<KinematicCharacterMotor>();
            // Links the kinematic motor to the CharacterMotor configured above, which drives the
            // movement.
            kinematicCharacterMotor.CharacterController = characterMotor;
            kinematicCharacterMotor.playerCharacter = true;

            Interactor interactor = characterPrefab.GetComponent<Interactor>();
            // The player can use interactables within 3 units.
            interactor.maxInteractionDistance = 3f;

            InteractionDriver interactionDriver = characterPrefab.GetComponent<InteractionDriver>();
            interactionDriver.highlightInteractor = true;

            SfxLocator sfxLocator = characterPrefab.GetComponent<SfxLocator>();
            // Death, landing and fall-damage use the game's stock sound events; the bark, open and
            // alive-loop events are left empty.
            sfxLocator.deathSound = "Play_ui_player_death";

            sfxLocator.barkSound = "";
            sfxLocator.openSound = "";
            sfxLocator.landingSound = "Play_char_land";
            sfxLocator.fallDamageSound = "Play_char_land_fall_damage";
            sfxLocator.aliveLoopStart = "";
            sfxLocator.aliveLoopStop = "";

            // Keeps the Rigidbody's mass equal to the motor's 160.
            characterPrefab.GetComponent<Rigidbody>().mass = characterMotor.mass;

            // Adds the footstep handler once; the GetComponent calls below fetch that same
            // component to set the remaining fields.
            model.AddComponent<FootstepHandler>().baseFootstepString = "Play_player_footstep";

            model.GetComponent<FootstepHandler>().sprintFootstepOverrideString = "";

            //enables the smoke effect when walking
            model.GetComponent<FootstepHandler>().enableFootstepDust = true;

            //what smoke is used
            model.GetComponent<FootstepHandler>().footstepDustPrefab = Addressables
                .LoadAssetAsync<GameObject>("RoR2/Base/Common/VFX/GenericFootstepDust.prefab").WaitForCompletion();

            //The Main state is the one used when you're not doing other things.
            EntityStateMachine entityStateMachine = bodyComponent.GetComponent<EntityStateMachine>();
            // GetComponent returns the first EntityStateMachine on the prefab, and that machine
            // gets CharacterMain as its idle state. CharacterDeathBehavior below targets the same
            // first machine.
            entityStateMachine.mainStateType = new EntityStates.SerializableEntityStateType(typeof(CharacterMain));

            CharacterDeathBehavior characterDeathBehavior = characterPrefab.GetComponent<CharacterDeathBehavior>();
            characterDeathBehavior.deathStateMachine = characterPrefab.GetComponent<EntityStateMachine>();
            characterDeathBehavior.deathState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.GenericCharacterDeath));

            // Adds a third machine named "Ult", idle by default. SpecialSetup binds the special
            // skill to it, so the special can run alongside skills in other machines.
            Utils.NewStateMachine<EntityStates.Idle>(characterPrefab, "Ult");

            // This must come after the "Ult" machine is added, so GetComponents includes it in the
            // networked set; a machine missing from this array is not networked.
            NetworkStateMachine networkStateMachine = bodyComponent.GetComponent<NetworkStateMachine>();
            networkStateMachine.stateMachines = bodyComponent.GetComponents<EntityStateMachine>();

            //creates a BodyIndex for our character
            ContentAddition.AddBody(characterPrefab);
        }

        /// <summary>
        /// Called from Awake after CreatePrefab, because the SurvivorDef, display model, skills and
        /// master all read characterPrefab.
        /// </summary>
        private void RegisterCharacter()
        {
            // Uses the game's rich-text style tag cSub with CRLF breaks; each "< ! >" entry is
            // separated by a blank line.
            string desc = " <style=cSub>\r\n\r\n";
            desc += "< ! > He vigorously beats enemies up close using his huge claws.\r\n\r\n" + "< ! > He has great mobility that helps him navigate the battlefield, which assists in his role as a crowd management specialist.\r\n\r\n" + "< ! > He can rip boulders out of the ground for a range advantage as needed.\r\n\r\n" + "< ! > He is very durable and has lots of survival tools while he does his job.\r\n\r\n";

            string outro = "..and so he left.";
            string outroFailure = "..and so he vanished.";

            //adding the language tokens
            LanguageAPI.Add("SKARNER_NAME", "Skarner");
            LanguageAPI.Add("SKARNER_DESCRIPTION", desc);
            LanguageAPI.Add("SKARNER_SUBTITLE", "Primordial Sovereign");

            LanguageAPI.Add("SKARNER_OUTRO", outro);
            LanguageAPI.Add("SKARNER_FAIL", outroFailure);

            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.cachedName = "SKARNER_NAME";
            survivorDef.unlockableDef = null;
            survivorDef.descriptionToken = "SKARNER_DESCRIPTION";
            survivorDef.primaryColor = characterColor;
            //link to your character's prefab
            survivorDef.bodyPrefab = characterPrefab;
            // The lobby display model is built from the body's ModelBase, the rebuilt transform
            // that ModelLocator was pointed at.
            survivorDef.displayPrefab = Utils.NewDisplayModel(characterPrefab.GetComponent<ModelLocator>().modelBaseTransform.gameObject, "SkarnerDisplay");

            survivorDef.outroFlavorToken = "SKARNER_OUTRO";
            survivorDef.mainEndingEscapeFailureFlavorToken = "SKARNER_FAIL";
            // Orders this survivor relative to the others on the character select screen.
            survivorDef.desiredSortPosition = 22f;

            // Adding our survivor to the game
            ContentAddition.AddSurvivorDef(survivorDef);

            // Replaces the inherited Merc skills before the master is cloned; the master only
            // references the body prefab.
            SkillSetup();

            // The AI master is cloned from Commando's monster master and then pointed at this
            // body, so AI-controlled copies spawn as this character.
            GameObject commandoMaster = Prefabs.Load<GameObject>("RoR2/Base/Commando/CommandoMonsterMaster.prefab");
            GameObject masterObject = PrefabAPI.InstantiateClone(commandoMaster, "SkarnerMaster", true);

            ContentAddition.AddMaster(masterObject);

            CharacterMaster characterMaster = masterObject.GetComponent<CharacterMaster>();
            // Set after AddMaster, which still takes effect because the same masterObject instance
            // was registered.
            characterMaster.bodyPrefab = characterPrefab;
        }

        /// <summary>
        /// Adds each custom state type to the entity state catalog, so networked state machines can
        /// serialize them. CharacterMain, set as the main state above, is among them.
        /// </summary>
        private void RegisterStates()
        {

            ContentAddition.AddEntityState<Primary>(out _);
            ContentAddition.AddEntityState<RockThrow>(out _);
            ContentAddition.AddEntityState<Secondary>(out _);

            ContentAddition.AddEntityState<Utility>(out _);
            ContentAddition.AddEntityState<UtilityEnd>(out _);

            ContentAddition.AddEntityState<Special>(out _);
            ContentAddition.AddEntityState<SpecialGrab>(out _);
            ContentAddition.AddEntityState<SpecialThrow>(out _);

            ContentAddition.AddEntityState<CharacterMain>(out _);

            //melee
            ContentAddition.AddEntityState<MeleeSkillState>(out _);
            ContentAddition.AddEntityState<BasicMeleeSkillState>(out _);
        }

        /// <summary>
        /// DestroyImmediate removes Merc's inherited GenericSkill components at once rather than at
        /// frame end. Otherwise they would still be present alongside the new skills while the
        /// setup methods run.
        /// </summary>
        private void SkillSetup()
        {
            foreach (var skill in characterPrefab.GetComponentsInChildren<GenericSkill>()) DestroyImmediate(skill);

            PassiveSetup();
            PrimarySetup();
            SecondarySetup();
            UtilitySetup();
            SpecialSetup();
        }

        /// <summary>
        /// Fills the passive slot with name, description and icon only; the Quaking effect the text
        /// describes is not set up here.
        /// </summary>
        private void PassiveSetup()
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("SKARNER_PASSIVE_NAME", "Threads of Vibration");
            LanguageAPI.Add("SKARNER_PASSIVE_DESCRIPTION", "Skarner's abilities apply a stack of Quaking to enemies hit for <style=cIsUtility>4s</style>, refreshing on subsequent applications and stacking up to <style=cIsDamage>3</style> times. Enemies afflicted with <style=cIsDamage>3</style> stacks take <style=cIsDamage>150% damage</style> per second. <style=cIsDamage>Damage</style> and <style=cIsUtility>size</style> scales with <style=cIsHealth>bonus health</style>.");

            // With enabled set to true, the passive and its icon appear in the loadout and skill
            // info.
            skillLocator.passiveSkill.enabled = true;
            skillLocator.passiveSkill.skillNameToken = "SKARNER_PASSIVE_NAME";
            skillLocator.passiveSkill.skillDescriptionToken = "SKARNER_PASSIVE_DESCRIPTION";

            skillLocator.passiveSkill.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("passive");
        }

        /// <summary>
        /// By the parameter order labelled in SecondarySetup, the primary uses 0 max stocks, 0
        /// recharge and 0 required or consumed stock. It runs in the "Weapon" machine at
        /// InterruptPriority.Any.
        /// </summary>
        private void PrimarySetup()
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("SKARNER_M1", "Shattered Earth");
            LanguageAPI.Add("SKARNER_M1_DESCRIPTION", "Skarner clenches enemies with his claws, dealing <style=cIsDamage>285% damage</style> and finishing with the third hit for <style=cIsDamage>350% damage</style>. While <style=cIsUtility>grounded</style>, every third hit, Skarner rips a boulder out of the ground and throws it for <style=cIsDamage>360% damage</style> instead.");

            SkillDef mySkillDef = Utils.NewSkillDef<SkillDef>(
                typeof(Primary),
                "Weapon",
                0,
                0f,
                true, false, true,
                EntityStates.InterruptPriority.Any,
                true, false, true,
                0, 0, 0,
                Assets.MainAssetBundle.LoadAsset<Sprite>("primary"),
                "SKARNER_M1_DESCRIPTION",
                "SKARNER_M1");

            // The GenericSkill created for this SkillDef is stored in the primary slot; the other
            // slots follow the same pattern.
            skillLocator.primary = Utils.NewGenericSkill(characterPrefab, mySkillDef);
        }

        private void SecondarySetup()
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("SKARNER_M2", "Seismic Bastion");
            LanguageAPI.Add("SKARNER_M2_DESCRIPTION", "Skarner slams his claws into the ground, granting <style=cIsHealing>20% max health as barrier</style>, and releasing a shockwave for <style=cIsDamage>420% damage</style> and <style=cIsDamage>slows</style>.");

            // Also runs in the "Weapon" machine, so it shares that machine with the primary; a
            // state machine holds one state at a time. It has a 4-second cooldown for a single
            // stock and Skill interrupt priority.
            SkillDef mySkillDef = Utils.NewSkillDef<SkillDef>(
                typeof(Secondary),
                "Weapon",
                1, // Max Stocks
                4f, // Base recharge duration for a SINGLE STOCK
                true, false, false,
                EntityStates.InterruptPriority.Skill, // Interruption Priority
                true, true, false,
                1, // Minimum stock to fire, usually set as same as maximum stock
                1, // Stock consumed per use, usually set as 1
                1, // Quantity of stocks gained per recharge, usually set as 1
                Assets.MainAssetBundle.LoadAsset<Sprite>("secondary"),
                "SKARNER_M2_DESCRIPTION",
                "SKARNER_M2");

            skillLocator.secondary = Utils.NewGenericSkill(characterPrefab, mySkillDef);
        }

        private void UtilitySetup()
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("SKARNER_UTIL", "Ixtal's Impact");
            LanguageAPI.Add("SKARNER_UTIL_DESCRIPTION", "Skarner charges forward, carrying nearby enemies with him for up to <style=cIsUtility>4s</style>. At the end of its duration, recasting the ability or by slamming a wall, Skarner slams the ground dealing <style=cIsDamage>240% damage</style> for each enemy grabbed and <style=cIsDamage>stuns</style>.");

            // Runs in the machine named "Body" with an 8-second cooldown and
            // InterruptPriority.Any.
            SkillDef mySkillDef = Utils.NewSkillDef<SkillDef>(
                typeof(Utility),
                "Body",
                1, // Max Stocks
                8f, // Base recharge duration for a SINGLE STOCK
                true, false, false,
                EntityStates.InterruptPriority.Any,
                true, true, false,
                1, // Minimum stock to fire, usually set as same as maximum stock
                1, // Stock consumed per use, usually set as 1
                1, // Quantity of stocks gained per recharge, usually set as 1
                Assets.MainAssetBundle.LoadAsset<Sprite>("utility"),
                "SKARNER_UTIL_DESCRIPTION",
                "SKARNER_UTIL");

            skillLocator.utility = Utils.NewGenericSkill(characterPrefab, mySkillDef);
        }

        private void SpecialSetup()
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("SKARNER_SPEC", "Impale");
            LanguageAPI.Add("SKARNER_SPEC_DESCRIPTION", "Skarner winds up his stingers over the cast time, then lashes them forward, dealing <style=cIsDamage>450% damage</style> impaling up to <style=cIsDamage>3</style> enemies. Skarner gains <style=cIsUtility>40% movement speed</style> if at least one enemy is impaled. While impaled, they take an additional <style=cIsDamage>20% damage</style> from all sources and are attached to Skarner for up to <style=cIsUtility>3s</style>. At the end of its duration or by recasting the ability again, the enemies are thrown away. <style=cIsDamage>Bosses</style> take <style=cIsDamage>double</style> the damage instead.");

            // Targets the "Ult" machine created in CreatePrefab; renaming either string breaks the
            // link. It has a 14-second cooldown and Skill interrupt priority.
            SkillDef mySkillDef = Utils.NewSkillDef<SkillDef>(
                typeof(Special),
                "Ult",
                1, // Max Stocks
                14f, // Base recharge duration for a SINGLE STOCK
                true, false, false,
                EntityStates.InterruptPriority.Skill, // Interruption Priority
                true, true, false,
                1, // Minimum stock to fire, usually set as same as maximum stock
                1, // Stock consumed per use, usually set as 1
                1, // Quantity of stocks gained per recharge, usually set as 1
                Assets.MainAssetBundle.LoadAsset<Sprite>("special"),
                "SKARNER_SPEC_DESCRIPTION",
                "SKARNER_SPEC");

            skillLocator.special = Utils.NewGenericSkill(characterPrefab, mySkillDef);
        }
    }
}
