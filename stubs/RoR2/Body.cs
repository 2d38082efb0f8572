// Stand-in for the game's character body parts (not the game's code): stats from base and level
// values, health with barrier, buffs, motors that move by velocity and root motion under gravity,
// facing, inputs, the model's parts and hurtboxes. Only the members the plug-in and the example
// call.
using System;
using System.Collections.Generic;
using System.Linq;
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    public enum HullClassification { Human, Golem, BeetleQueen }
    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster }

    public struct TeamMask
    {
        int mask;
        public bool HasTeam(TeamIndex team) => team >= 0 && (mask & (1 << (int)team)) != 0;
        public static TeamMask GetEnemyTeams(TeamIndex team) => new TeamMask { mask = 0b111 & ~(team < 0 ? 0 : 1 << (int)team) };
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        public static readonly LayerIndex body = new LayerIndex { intVal = 8 };
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex fakeActor = new LayerIndex { intVal = 13 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 22 };
        static LayerIndex()
        {
            Physics.IgnoreLayerCollision(fakeActor.intVal, body.intVal);
            Physics.IgnoreLayerCollision(fakeActor.intVal, fakeActor.intVal);
        }
    }

    public static class Util
    {
        public static float Remap(float value, float inMin, float inMax, float outMin, float outMax) =>
            outMin + (value - inMin) / (inMax - inMin) * (outMax - outMin);
        static readonly System.Random random = new System.Random();
        public static bool CheckRoll(float percentChance) => random.NextDouble() * 100 < percentChance;
    }

    public class BuffDef : ScriptableObject
    {
        public bool canStack, isDebuff;
        public Sprite iconSprite;
        public Color buffColor;
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags] public enum BodyFlags { None = 0, IgnoreFallDamage = 1, ImmuneToExecutes = 2 }

        public string baseNameToken, subtitleNameToken;
        public BodyFlags bodyFlags;
        public bool rootMotionInMainState, wasLucky, hideCrosshair, isChampion, isBoss, isSprinting;
        public float mainRootSpeed, baseMaxHealth, levelMaxHealth, baseRegen, levelRegen, baseMaxShield, levelMaxShield,
            baseMoveSpeed, levelMoveSpeed, baseAcceleration = 80f, baseJumpPower, levelJumpPower, baseDamage, levelDamage,
            baseAttackSpeed = 1f, levelAttackSpeed, baseCrit, levelCrit, sprintingSpeedMultiplier, baseArmor, levelArmor;
        public int baseJumpCount;
        public Transform aimOriginTransform;
        public HullClassification hullClassification;
        public Texture portraitIcon;
        public GameObject currentVehicle;
        public uint skinIndex;
        public Color bodyColor;
        [SerializeField] float bodyLevel = 1f;

        public float maxHealth { get; private set; }
        public float maxShield { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float moveSpeed { get; private set; }
        /// <summary>
        /// Fixed at baseAcceleration here; in RoR2 it scales with moveSpeed divided by
        /// baseMoveSpeed.
        /// </summary>
        public float acceleration => baseAcceleration;
        public float crit { get; private set; }
        /// <summary>Setting the level recalculates the stats, as a level-up does.</summary>
        public float level { get => bodyLevel; set { bodyLevel = value; RecalculateStats(); } }

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public Transform coreTransform => transform;
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition => transform.position;

        class TimedBuff { public BuffDef buff; public float timer; }
        readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();
        readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
        bool statsReady;

        void Awake() => RecalculateStats();

        /// <summary>
        /// Regen and armor fields are never read here, unlike RoR2's stat recalculation.
        /// </summary>
        public void RecalculateStats()
        {
            float lv = level - 1f, oldMax = maxHealth;
            maxHealth = baseMaxHealth + levelMaxHealth * lv;
            maxShield = baseMaxShield + levelMaxShield * lv;
            var args = R2API.RecalculateStatsAPI.Collect(this);
            damage = (baseDamage + levelDamage * lv) * (1f + args.damageMultAdd);
            attackSpeed = baseAttackSpeed + levelAttackSpeed * lv;
            moveSpeed = baseMoveSpeed + levelMoveSpeed * lv;
            crit = baseCrit + levelCrit * lv;
            var health = healthComponent;
            if (health) health.health = statsReady ? health.health + maxHealth - oldMax : maxHealth;
            statsReady = true;
        }

        public bool RollCrit() => Util.CheckRoll(crit);

        public int GetBuffCount(BuffDef buff) => buff && buffs.TryGetValue(buff, out var n) ? n : 0;
        public bool HasBuff(BuffDef buff) => GetBuffCount(buff) > 0;
        public void AddBuff(BuffDef buff) => buffs[buff] = buff.canStack ? GetBuffCount(buff) + 1 : 1;
        public void RemoveBuff(BuffDef buff)
        {
            if (HasBuff(buff)) buffs[buff]--;
        }
        public void AddTimedBuff(BuffDef buff, float duration)
        {
            var existing = timedBuffs.FirstOrDefault(t => t.buff == buff);
            if (!buff.canStack && existing != null)
            {
                existing.timer = Math.Max(existing.timer, duration);
                return;
            }
            timedBuffs.Add(new TimedBuff { buff = buff, timer = duration });
            AddBuff(buff);
        }
        public void ClearTimedBuffs(BuffDef buff)
        {
            foreach (var t in timedBuffs.Where(t => t.buff == buff).ToArray())
            {
                timedBuffs.Remove(t);
                RemoveBuff(buff);
            }
        }

        void FixedUpdate()
        {
            foreach (var t in timedBuffs.ToArray())
                if ((t.timer -= Time.fixedDeltaTime) <= 0f)
                {
                    timedBuffs.Remove(t);
                    RemoveBuff(t.buff);
                }
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health, shield, barrier;
        public CharacterBody body => GetComponent<CharacterBody>();
        /// <summary>
        /// Includes shield here; in RoR2 fullHealth is the body's max health alone and
        /// fullCombinedHealth adds the shield.
        /// </summary>
        public float fullHealth => body.maxHealth + body.maxShield;
        public bool alive => health > 0f;

        public void AddBarrier(float value)
        {
            if (alive) barrier = Math.Min(barrier + value, fullHealth);
        }

        void FixedUpdate() => barrier = Math.Max(0f, barrier - fullHealth / 30f * Time.fixedDeltaTime);

        /// <summary>Runs the On.RoR2.HealthComponent.TakeDamage hooks around the damage itself.</summary>
        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.Run(this, damageInfo);

        internal void ApplyDamage(DamageInfo damageInfo)
        {
            if (!alive) return;
            // No armor, shield or crit step here, only barrier then health; in RoR2 armor scales
            // damage by 100/(100+armor), a crit doubles it, and shield absorbs before health.
            float fromBarrier = Math.Min(barrier, damageInfo.damage);
            barrier -= fromBarrier;
            health = Math.Max(0f, health - (damageInfo.damage - fromBarrier));
            if ((damageInfo.damageType.damageType & DamageType.Stun1s) != 0) SetStateOnHurt.SetStunOnObject(gameObject, 1f);
            GlobalEventManager.ServerDamageDealt(new DamageReport(damageInfo, this, damageInfo.damage));
            if (!alive) GetComponent<CharacterDeathBehavior>()?.OnDeath();
        }

        /// <summary>
        /// alwaysApply and disableAirControlUntilCollision are ignored here; RoR2 passes them on to
        /// the character motor.
        /// </summary>
        public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            var motor = GetComponent<CharacterMotor>();
            if (motor) motor.velocity += force / motor.mass;
            else if (GetComponent<Rigidbody>() is Rigidbody rigid && rigid) rigid.velocity += force / rigid.mass;
        }
    }

    public class CharacterMotor : BaseCharacterController
    {
        const float gravity = -30f;
        public Vector3 velocity, rootMotion;
        public bool isGrounded, muteWalkMotion, disableAirControlUntilCollision, generateParametersOnAwake;
        public float walkSpeedPenaltyCoefficient = 1f, mass = 100f, airControl = 0.25f;
        public CharacterDirection characterDirection;
        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();

        /// <summary>
        /// Moves by velocity and root motion, walks towards the input at the body's acceleration,
        /// falls under gravity and lands on world colliders.
        /// </summary>
        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            var body = GetComponent<CharacterBody>();
            var wanted = (GetComponent<InputBankTest>()?.moveVector ?? Vector3.zero) * body.moveSpeed;
            var flat = new Vector3(velocity.x, 0f, velocity.z);
            var change = wanted - flat;
            float step = body.acceleration * (isGrounded ? 1f : disableAirControlUntilCollision ? 0f : airControl) * dt;
            flat += change.magnitude <= step ? change : change.normalized * step;
            velocity = new Vector3(flat.x, isGrounded ? velocity.y : velocity.y + gravity * dt, flat.z);

            var move = velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            transform.position += move;
            bool unground = Motor && Motor.mustUnground;
            if (Motor) Motor.mustUnground = false;
            float reach = 0.5f + Math.Max(0f, -move.y);
            RaycastHit hit = default;
            isGrounded = !unground && velocity.y <= 0f &&
                Physics.Raycast(transform.position + Vector3.up * reach, Vector3.down, out hit, reach + 0.1f, LayerIndex.world.mask);
            if (!isGrounded) return;
            transform.position = new Vector3(transform.position.x, hit.point.y, transform.position.z);
            velocity.y = 0f;
            disableAirControlUntilCollision = false;
        }
    }

    public class RigidbodyMotor : MonoBehaviour
    {
        public Vector3 rootMotion;
        public Rigidbody rigid => GetComponent<Rigidbody>();

        void FixedUpdate()
        {
            transform.position += rigid.velocity * Time.fixedDeltaTime + rootMotion;
            rootMotion = Vector3.zero;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        public Animator modelAnimator;
        public float turnSpeed;
        /// <summary>The flattened facing, turning the model at once.</summary>
        public Vector3 forward
        {
            get => (targetTransform ? targetTransform : transform).forward;
            set
            {
                var flat = new Vector3(value.x, 0f, value.z);
                if (flat != Vector3.zero) (targetTransform ? targetTransform : transform).rotation = Quaternion.LookRotation(flat);
            }
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            bool wasDown;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        public Vector3 moveVector, aimDirection = Vector3.forward;
        public ButtonState skill1, skill2, skill3, skill4;
        public Vector3 aimOrigin
        {
            get
            {
                var aim = GetComponent<CharacterBody>().aimOriginTransform;
                return aim ? aim.position : transform.position;
            }
        }
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
        public bool dontReleaseModelOnDeath, autoUpdateModelTransform, dontDetatchFromParent, noCorpse, normalizeToFloor, preserveModel;
    }

    public class ChildLocator : MonoBehaviour
    {
        /// <summary>Any descendant with that name, inactive ones included.</summary>
        public Transform FindChild(string childName) =>
            gameObject.Tree().Skip(1).FirstOrDefault(g => g.name == childName)?.transform;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos;
        public bool autoPopulateLightInfos;
        public int invisibilityCount;
        public List<TemporaryOverlayInstance> temporaryOverlays = new List<TemporaryOverlayInstance>();
        public SkinnedMeshRenderer mainSkinnedMeshRenderer;

        void FixedUpdate()
        {
            foreach (var overlay in temporaryOverlays.ToArray()) overlay.Tick(Time.fixedDeltaTime);
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal, SniperTarget, Weak, Barrier }
        public HealthComponent healthComponent;
        public bool isBullseye;
        public DamageModifier damageModifier;
        public HurtBoxGroup hurtBoxGroup;
        public short indexInGroup;
        public Collider collider => GetComponent<Collider>();
        public TeamIndex teamIndex => healthComponent.body.teamComponent.teamIndex;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes;
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    /// <summary>A box: the transform's position, rotation and world scale.</summary>
    public class HitBox : MonoBehaviour
    {
        internal bool Contains(Vector3 point)
        {
            var local = transform.InverseTransformPoint(point);
            return Math.Abs(local.x) <= 0.5f && Math.Abs(local.y) <= 0.5f && Math.Abs(local.z) <= 0.5f;
        }
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes;
    }

    public struct BlendableVector3
    {
        public Vector3 value;
        public static implicit operator BlendableVector3(Vector3 v) => new BlendableVector3 { value = v };
    }
    public struct CharacterCameraParamsData { public BlendableVector3 idealLocalCameraPos; }
    public class CharacterCameraParams : ScriptableObject { public CharacterCameraParamsData data; }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
        public Transform cameraPivotTransform;
        public Vector2 recoil;
        public bool dontRaycastToPivot;
    }

    public class Interactor : MonoBehaviour { public float maxInteractionDistance; }
    public class InteractionDriver : MonoBehaviour { public bool highlightInteractor; }
    public class SfxLocator : MonoBehaviour
    {
        public string deathSound, barkSound, openSound, landingSound, fallDamageSound, aliveLoopStart, aliveLoopStop;
    }
    public class FootstepHandler : MonoBehaviour
    {
        public string baseFootstepString, sprintFootstepOverrideString;
        public bool enableFootstepDust;
        public GameObject footstepDustPrefab;
    }
    public class AnimationEvents : MonoBehaviour { public GameObject soundCenter; }

    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public bool canBeStunned = true;

        public static void SetStunOnObject(GameObject target, float duration)
        {
            var s = target.GetComponent<SetStateOnHurt>();
            if (s && s.canBeStunned)
                s.targetStateMachine.SetInterruptState(new EntityStates.StunState { stunDuration = duration }, EntityStates.InterruptPriority.Pain);
        }
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public EntityStates.SerializableEntityStateType deathState;
        /// <summary>
        /// Only sets the death state here; RoR2 also puts the body's listed idle state machines
        /// into Idle.
        /// </summary>
        internal void OnDeath() => deathStateMachine.SetNextState(deathState.Instantiate());
    }
}
