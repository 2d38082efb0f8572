/*
 * Helpers that build the plug-in's game objects and definitions: buffs, effects, materials,
 * hitboxes, skin infos, display models, state machines and skills. Each creates a fresh object or
 * component, fills its fields from the arguments and returns it; the buff and effect builders also
 * register the result with ContentAddition, while the others register nothing.
 */
using System;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace Skarner
{
    /// <summary>
    /// Small builders shared by the prefab, skill and skin setup.
    /// </summary>
    internal static class Utils
    {
        internal static BuffDef NewBuffDef(string name, bool canStack, bool isDebuff, Sprite icon, Color color)
        {
            BuffDef buff = ScriptableObject.CreateInstance<BuffDef>();
            buff.name = name;
            buff.canStack = canStack;
            buff.isDebuff = isDebuff;
            buff.iconSprite = icon;
            buff.buffColor = color;
            ContentAddition.AddBuffDef(buff);
            return buff;
        }

        /// <summary>
        /// A duration above 0 destroys each spawned copy after that many seconds; -1 leaves it to
        /// the effect itself.
        /// </summary>
        internal static void RegisterEffect(GameObject effect, float duration, string soundName, bool parentToReferencedTransform, bool positionAtReferencedTransform, bool applyScale)
        {
            // Reuses an EffectComponent already on the prefab, so its other settings survive and
            // only these four are overwritten.
            EffectComponent effectComponent = effect.GetComponent<EffectComponent>();
            if (!effectComponent)
            {
                effectComponent = effect.AddComponent<EffectComponent>();
            }
            effectComponent.soundName = soundName;
            effectComponent.parentToReferencedTransform = parentToReferencedTransform;
            effectComponent.positionAtReferencedTransform = positionAtReferencedTransform;
            effectComponent.applyScale = applyScale;

            // Adds VFXAttributes only when missing, keeping any values already on the prefab.
            if (!effect.GetComponent<VFXAttributes>())
            {
                effect.AddComponent<VFXAttributes>();
            }

            DestroyOnTimer timer = effect.GetComponent<DestroyOnTimer>();
            // Any duration of 0 or less, not only -1, takes the else branch and removes an
            // existing DestroyOnTimer.
            if (duration > 0)
            {
                if (!timer)
                {
                    timer = effect.AddComponent<DestroyOnTimer>();
                }
                timer.duration = duration;
            }
            else if (timer)
            {
                // DestroyImmediate, so the timer is gone before the prefab is registered below
                // rather than at the end of the frame.
                UnityEngine.Object.DestroyImmediate(timer);
            }
            ContentAddition.AddEffect(effect);
        }

        internal static Material InstantiateMaterial(Texture texture)
        {
            // Each call makes a new material on the shader loaded from that path; the texture is
            // the only property set.
            Material material = new Material(Prefabs.Load<Shader>("RoR2/Base/Shaders/HGStandard.shader"));
            material.mainTexture = texture;
            return material;
        }

        /// <summary>
        /// The box is a child of parent with the given size as its scale; the HitBoxGroup on parent
        /// takes the box's name.
        /// </summary>
        internal static HitBoxGroup CreateHitbox(string name, Transform parent, Vector3 scale, Vector3 position)
        {
            GameObject box = new GameObject(name);
            // Position and scale are local to parent, so the box's world size also follows the
            // parent's scale.
            box.transform.parent = parent;
            box.transform.localPosition = position;
            box.transform.localScale = scale;
            box.transform.localRotation = Quaternion.identity;

            // Each call adds another HitBoxGroup to parent holding just this one box, so several
            // calls on one parent give several groups.
            HitBoxGroup hitBoxGroup = parent.gameObject.AddComponent<HitBoxGroup>();
            hitBoxGroup.groupName = name;
            hitBoxGroup.hitBoxes = new HitBox[] { box.AddComponent<HitBox>() };
            return hitBoxGroup;
        }

        /// <summary>
        /// Shows the renderer named rendererName and hides every other one.
        /// </summary>
        internal static SkinDefInfo CreateNewSkinDefInfo(SkinnedMeshRenderer[] renderers, GameObject root, string nameToken, string rendererName, CharacterModel.RendererInfo[] rendererInfos)
        {
            // One activation per renderer: its object is switched on only if its name equals
            // rendererName exactly, so a name that matches none hides them all.
            SkinDef.GameObjectActivation[] activations = new SkinDef.GameObjectActivation[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                activations[i] = new SkinDef.GameObjectActivation
                {
                    gameObject = renderers[i].gameObject,
                    shouldActivate = renderers[i].name == rendererName
                };
            }

            return new SkinDefInfo
            {
                Name = rendererName,
                NameToken = nameToken,
                RootObject = root,
                RendererInfos = rendererInfos,
                GameObjectActivations = activations
            };
        }

        /// <summary>
        /// The select screen has no body, so the copy's CharacterModel is left without one and
        /// ModelBehaviour reads the skin from the loadout instead.
        /// </summary>
        internal static GameObject NewDisplayModel(GameObject modelBase, string name)
        {
            // false keeps the display copy out of network prefab registration.
            GameObject display = PrefabAPI.InstantiateClone(modelBase, name, false);
            display.GetComponentInChildren<CharacterModel>().body = null;
            return display;
        }

        /// <summary>
        /// Initial and main state are both T, so the machine starts in T and T is also the state it
        /// goes back to as its main state.
        /// </summary>
        internal static EntityStateMachine NewStateMachine<T>(GameObject obj, string name) where T : EntityState
        {
            EntityStateMachine machine = obj.AddComponent<EntityStateMachine>();
            machine.customName = name;
            machine.initialStateType = new SerializableEntityStateType(typeof(T));
            machine.mainStateType = new SerializableEntityStateType(typeof(T));
            return machine;
        }

        internal static T NewSkillDef<T>(Type activationState, string activationStateMachineName, int baseMaxStock, float baseRechargeInterval,
            bool beginSkillCooldownOnSkillEnd, bool canceledFromSprinting, bool fullRestockOnAssign, InterruptPriority interruptPriority,
            bool isCombatSkill, bool mustKeyPress, bool cancelSprintingOnActivation, int requiredStock, int stockToConsume, int rechargeStock,
            Sprite icon, string skillDescriptionToken, string skillNameToken) where T : SkillDef
        {
            // Fills every field from the arguments; skillName is given the name token too, so the
            // two are always equal.
            T skillDef = ScriptableObject.CreateInstance<T>();
            skillDef.activationState = new SerializableEntityStateType(activationState);
            skillDef.activationStateMachineName = activationStateMachineName;
            skillDef.baseMaxStock = baseMaxStock;
            skillDef.baseRechargeInterval = baseRechargeInterval;
            skillDef.beginSkillCooldownOnSkillEnd = beginSkillCooldownOnSkillEnd;
            skillDef.canceledFromSprinting = canceledFromSprinting;
            skillDef.fullRestockOnAssign = fullRestockOnAssign;
            skillDef.interruptPriority = interruptPriority;
            skillDef.isCombatSkill = isCombatSkill;
            skillDef.mustKeyPress = mustKeyPress;
            skillDef.cancelSprintingOnActivation = cancelSprintingOnActivation;
            skillDef.requiredStock = requiredStock;
            skillDef.stockToConsume = stockToConsume;
            skillDef.rechargeStock = rechargeStock;
            skillDef.icon = icon;
            skillDef.skillDescriptionToken = skillDescriptionToken;
            skillDef.skillNameToken = skillNameToken;
            skillDef.skillName = skillNameToken;
            return skillDef;
        }

        internal static GenericSkill NewGenericSkill(GameObject obj, SkillDef skillDef)
        {
            GenericSkill skill = obj.AddComponent<GenericSkill>();
            skill.skillDef = skillDef;
            return skill;
        }

        /// <summary>
        /// The direction with its vertical part removed, normalized.
        /// </summary>
        internal static Vector3 GetForwardDirection(Vector3 direction)
        {
            // E.g. (3, 5, 4) gives (0.6, 0, 0.8); a straight up or down direction flattens to a
            // zero vector, which Unity normalizes to zero.
            return new Vector3(direction.x, 0f, direction.z).normalized;
        }
    }
}
