// Stand-in for the game's entity states and skills (not the game's code): state machines that
// run OnEnter, FixedUpdate, Update and OnExit and fall back to their main state, the main state
// that executes skills from the input bank, skills with stocks that recharge, and stuns.
using System;
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public EntityState state { get; private set; }
        EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject obj, string name) =>
            obj.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == name);

        void Start()
        {
            if (state == null) SetState(initialStateType.Instantiate());
        }

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        void Update() => state?.Update();

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            state.OnEnter();
        }
        public void SetNextState(EntityState newState) => nextState = newState;
        public void SetNextStateToMain() => SetNextState(mainStateType.Instantiate());
        public bool HasPendingState() => nextState != null;
        public bool CanInterruptState(InterruptPriority priority) =>
            (nextState ?? state) == null || (nextState ?? state).GetMinimumInterruptPriority() <= priority;
        public bool SetInterruptState(EntityState newState, InterruptPriority priority)
        {
            if (!CanInterruptState(priority)) return false;
            SetNextState(newState);
            return true;
        }
    }

    /// <summary>
    /// The array is only held and nothing is sent, while the game keeps these machines' states in
    /// step across the network.
    /// </summary>
    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines;
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }
        public PassiveSkill passiveSkill;
        public GenericSkill primary, secondary, utility, special;
    }

    public class GenericSkill : MonoBehaviour
    {
        public SkillDef skillDef;
        public int stock;
        public float rechargeStopwatch;

        void Awake() => stock = skillDef ? skillDef.baseMaxStock : 0;

        void FixedUpdate()
        {
            if (!skillDef || stock >= skillDef.baseMaxStock) return;
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch < skillDef.baseRechargeInterval) return;
            rechargeStopwatch = 0f;
            stock = Math.Min(skillDef.baseMaxStock, stock + skillDef.rechargeStock);
        }

        /// <summary>Enters the skill's state when the stock allows it and its machine can be interrupted.</summary>
        public bool ExecuteIfReady()
        {
            var machine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            if (stock < skillDef.requiredStock || !machine || !machine.SetInterruptState(skillDef.activationState.Instantiate(), skillDef.interruptPriority))
                return false;
            stock -= skillDef.stockToConsume;
            return true;
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken, activationStateMachineName;
        public Sprite icon;
        public EntityStates.SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority;
        public int baseMaxStock, rechargeStock, requiredStock, stockToConsume;
        public float baseRechargeInterval;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, fullRestockOnAssign, isCombatSkill, mustKeyPress, cancelSprintingOnActivation;
    }
}

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Frozen, Vehicle, Death }

    [Serializable]
    public struct SerializableEntityStateType
    {
        public Type stateType;
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
        public EntityState Instantiate() => (EntityState)Activator.CreateInstance(stateType, true);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;

        protected GameObject gameObject => outer.gameObject;
        protected Transform transform => outer.transform;
        /// <summary>
        /// Always true in this stub, so every state acts as the local authority, while in the game
        /// this is false on clients that do not control the object.
        /// </summary>
        protected bool isAuthority => true;
        protected CharacterBody characterBody => GetComponent<CharacterBody>();
        protected CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        protected InputBankTest inputBank => GetComponent<InputBankTest>();
        protected HealthComponent healthComponent => GetComponent<HealthComponent>();
        protected SkillLocator skillLocator => GetComponent<SkillLocator>();
        protected TeamComponent teamComponent => GetComponent<TeamComponent>();
        protected ModelLocator modelLocator => GetComponent<ModelLocator>();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        protected T GetComponent<T>() => outer.GetComponent<T>();
        protected static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);
        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        protected Animator GetModelAnimator() => GetModelTransform()?.GetComponent<Animator>();
        protected ChildLocator GetModelChildLocator() => GetModelTransform()?.GetComponent<ChildLocator>();
        protected Transform FindModelChild(string childName) => GetModelChildLocator()?.FindChild(childName);

        protected void PlayAnimation(string layerName, string animationStateName)
        {
            var animator = GetModelAnimator();
            animator?.Play(animationStateName, animator.GetLayerIndex(layerName));
        }
        /// <summary>Plays the state and sets the playback-rate parameter so the state fills the duration.</summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f)
        {
            PlayAnimation(layerName, animationStateName);
            GetModelAnimator()?.SetFloat(playbackRateParam, 1f / duration);
        }
    }

    public class BaseState : EntityState
    {
        protected float damageStat, attackSpeedStat, moveSpeedStat, critStat;
        protected bool isGrounded => characterMotor && characterMotor.isGrounded;

        public override void OnEnter()
        {
            var body = characterBody;
            if (!body) return;
            damageStat = body.damage;
            attackSpeedStat = body.attackSpeed;
            moveSpeedStat = body.moveSpeed;
            critStat = body.crit;
        }

        protected bool RollCrit() => Util.CheckRoll(critStat);
        protected Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        /// <summary>
        /// The duration and snap arguments are ignored, and the stub only turns the character
        /// toward the aim once, while the game keeps the body in aim mode for the duration.
        /// </summary>
        protected void StartAimMode(float duration = 2f, bool snap = false)
        {
            if (characterDirection) characterDirection.forward = GetAimRay().direction;
        }
        protected HitBoxGroup FindHitBoxGroup(string groupName) =>
            GetModelTransform()?.GetComponents<HitBoxGroup>().FirstOrDefault(g => g.groupName == groupName);

        /// <summary>Lifts the motor off the ground with at least the given upward speed.</summary>
        protected static void SmallHop(CharacterMotor characterMotor, float smallHopVelocity)
        {
            if (!characterMotor) return;
            characterMotor.Motor.ForceUnground();
            var v = characterMotor.velocity;
            characterMotor.velocity = new Vector3(v.x, Math.Max(v.y, smallHopVelocity), v.z);
        }
    }

    public class BaseSkillState : BaseState { }

    public class Idle : EntityState { }

    public class GenericCharacterDeath : EntityState
    {
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public class StunState : EntityState
    {
        public float stunDuration;
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= stunDuration) outer.SetNextStateToMain();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Pain;
    }

    /// <summary>Faces the aim and executes each skill whose key is down (or just pressed, when the skill asks for a press).</summary>
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            var bank = inputBank;
            var skills = skillLocator;
            if (!isAuthority || !bank || !skills) return;
            if (characterDirection) characterDirection.forward = bank.aimDirection;
            Perform(bank.skill1, skills.primary);
            Perform(bank.skill2, skills.secondary);
            Perform(bank.skill3, skills.utility);
            Perform(bank.skill4, skills.special);
        }

        static void Perform(InputBankTest.ButtonState button, GenericSkill skill)
        {
            if (skill && skill.skillDef && (skill.skillDef.mustKeyPress ? button.justPressed : button.down)) skill.ExecuteIfReady();
        }
    }
}
