// Stand-in for the game's catalogs, content and lobby parts (not the game's code): the asset
// catalog that Addressables reads, built in code with only the keys the plug-in and the example
// load; the body, survivor and master catalogs that R2API's ContentAddition fills; language,
// masters, skins, loadouts and the character-select preview.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static class GameCatalog
    {
        static readonly Dictionary<string, UnityEngine.Object> loaded = new Dictionary<string, UnityEngine.Object>();

        public static UnityEngine.Object Load(string key)
        {
            if (!loaded.TryGetValue(key, out var asset)) loaded[key] = asset = Build(key);
            return asset;
        }

        static UnityEngine.Object Build(string key)
        {
            switch (key.Substring(key.LastIndexOf('/') + 1))
            {
                case "MercBody.prefab": return Body("MercBody", 230f);
                case "WalkerBody.prefab": return Body("WalkerBody", 480f);
                case "FlyerBody.prefab": return Body("FlyerBody", 140f, flyer: true);
                case "ChampionBody.prefab": return Body("ChampionBody", 2100f, champion: true);
                case "CommandoMonsterMaster.prefab": return Prefab(key, typeof(CharacterMaster), typeof(CharacterAI.BaseAI));
                case "OmniImpactVFX.prefab": return Timed(Prefab(key, typeof(EffectComponent), typeof(VFXAttributes)), 1f);
                case "ParentSlamEffect.prefab":
                    var slam = Timed(Prefab(key, typeof(EffectComponent), typeof(VFXAttributes)), 1f);
                    Child(slam, "Dust", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
                    return slam;
                case "ClayBossSpawnEffect.prefab":
                    var spawn = Prefab(key, typeof(EffectComponent), typeof(VFXAttributes), typeof(AlignToNormal), typeof(AnimateShaderAlpha));
                    Child(spawn, "Particles", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
                    Child(spawn, "Decal", typeof(ThreeEyedGames.Decal));
                    return spawn;
                case "SunderGhost.prefab":
                    var sunder = Prefab(key, typeof(ProjectileGhostController), typeof(DisableParticleEmissionAndDestroyOnTimer), typeof(VFXAttributes),
                        typeof(ShakeEmitter), typeof(AkEvent), typeof(AkEvent), typeof(AkGameObj));
                    var pivot = Child(sunder, "Pivot");
                    Child(pivot, "Ring", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
                    Child(pivot, "Dust", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
                    return sunder;
                case "GrandparentBoulderGhost.prefab":
                    var ghost = Prefab(key, typeof(ProjectileGhostController), typeof(VFXAttributes));
                    Child(ghost, "Boulder", typeof(MeshRenderer), typeof(Rewired.ComponentControls.Effects.RotateAroundAxis))
                        .GetComponent<MeshRenderer>().material = new Material((Shader)null);
                    return ghost;
                case "LemurianBigFireball.prefab":
                    return Prefab(key, typeof(ProjectileController), typeof(ProjectileSimple), typeof(ProjectileDamage),
                        typeof(ProjectileImpactExplosion), typeof(Rigidbody), typeof(Collider), typeof(NetworkIdentity));
                case "lsdGrandparentBoulderFlight.asset": return ScriptableObject.CreateInstance<Audio.LoopSoundDef>();
                case "texImpSwipeMask.png": return new Texture2D();
            }
            // Any other key ending in .prefab gives an empty prefab named after the file, so a
            // mistyped path still loads here, unlike Addressables, which fails on a key it does
            // not know.
            if (key.EndsWith(".prefab")) return Prefab(key);
            if (key.EndsWith(".mat")) return new Material((Shader)null);
            if (key.EndsWith(".shader")) return new Shader();
            throw new KeyNotFoundException(key);
        }

        static GameObject Prefab(string key, params Type[] components)
        {
            var g = new GameObject(key.Substring(key.LastIndexOf('/') + 1).Replace(".prefab", "")) { prefab = true };
            foreach (var t in components) g.AddComponent(t);
            return g;
        }

        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var g = new GameObject(name);
            g.transform.SetParent(parent.transform, false);
            foreach (var t in components) g.AddComponent(t);
            return g;
        }

        static GameObject Timed(GameObject g, float duration)
        {
            g.AddComponent<DestroyOnTimer>().duration = duration;
            return g;
        }

        /// <summary>Every body is made here: stats, motor, machines, skills and a model with one hurtbox.</summary>
        static GameObject Body(string name, float health, bool flyer = false, bool champion = false)
        {
            var g = Prefab(name, typeof(CharacterBody), typeof(HealthComponent), typeof(TeamComponent));
            g.layer = LayerIndex.body.intVal;
            var body = g.GetComponent<CharacterBody>();
            body.baseNameToken = name.ToUpperInvariant() + "_NAME";
            body.baseMaxHealth = health;
            body.levelMaxHealth = health * 0.3f;
            body.baseDamage = 12f;
            body.levelDamage = 2.4f;
            body.baseMoveSpeed = 7f;
            body.isChampion = champion;
            if (flyer) g.AddComponent<RigidbodyMotor>();
            else
            {
                g.AddComponent<CharacterMotor>();
                g.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
            }
            var direction = g.AddComponent<CharacterDirection>();
            g.AddComponent<InputBankTest>();
            g.AddComponent<SkillLocator>();
            var main = Machine(g, "Body", typeof(GenericCharacterMain));
            Machine(g, "Weapon", typeof(Idle));
            g.AddComponent<NetworkStateMachine>().stateMachines = g.GetComponents<EntityStateMachine>();
            var death = g.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = main;
            death.deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            var cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            cameraParams.data.idealLocalCameraPos = new Vector3(0f, 0f, -10f);
            g.AddComponent<CameraTargetParams>().cameraParams = cameraParams;
            var locator = g.AddComponent<ModelLocator>();
            foreach (var t in new[] { typeof(Interactor), typeof(InteractionDriver), typeof(SfxLocator), typeof(Rigidbody), typeof(NetworkIdentity) })
                g.AddComponent(t);
            g.AddComponent<SetStateOnHurt>().targetStateMachine = main;
            for (int i = 0; i < 4; i++) g.AddComponent<GenericSkill>();

            var modelBase = Child(g, "ModelBase");
            var model = Child(modelBase, "mdl" + name, typeof(ChildLocator), typeof(HurtBoxGroup));
            model.AddComponent<CharacterModel>().body = body;
            var box = Child(model, "Hurtbox", typeof(BoxCollider));
            box.layer = LayerIndex.entityPrecise.intVal;
            box.transform.localPosition = new Vector3(0f, 1f, 0f);
            box.transform.localScale = new Vector3(1f, 2f, 1f);
            var hurtBox = box.AddComponent<HurtBox>();
            hurtBox.healthComponent = g.GetComponent<HealthComponent>();
            hurtBox.isBullseye = true;
            var group = model.GetComponent<HurtBoxGroup>();
            hurtBox.hurtBoxGroup = group;
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
            group.bullseyeCount = 1;
            locator.modelTransform = model.transform;
            locator.modelBaseTransform = modelBase.transform;
            direction.targetTransform = modelBase.transform;
            Child(g, "CameraPivot");
            body.aimOriginTransform = Child(g, "AimOrigin").transform;
            body.aimOriginTransform.localPosition = new Vector3(0f, 1.5f, 0f);
            return g;
        }

        static EntityStateMachine Machine(GameObject g, string name, Type state)
        {
            var m = g.AddComponent<EntityStateMachine>();
            m.customName = name;
            m.initialStateType = m.mainStateType = new SerializableEntityStateType(state);
            return m;
        }
    }

    public enum BodyIndex { None = -1 }

    public static class BodyCatalog
    {
        internal static readonly List<GameObject> bodies = new List<GameObject>();
        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)bodies.FindIndex(b => b.name == bodyName);
    }

    public class UnlockableDef : ScriptableObject { }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public UnlockableDef unlockableDef;
        public Color primaryColor;
        public GameObject bodyPrefab, displayPrefab;
        public float desiredSortPosition;
    }

    public static class SurvivorCatalog
    {
        internal static readonly List<SurvivorDef> survivors = new List<SurvivorDef>();
        public static IEnumerable<SurvivorDef> allSurvivorDefs => survivors;
    }

    public static class MasterCatalog
    {
        internal static readonly List<GameObject> masters = new List<GameObject>();
        public static GameObject FindMasterPrefab(string name) => masters.FirstOrDefault(m => m.name == name);
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;

        /// <summary>Copies the body prefab into the world on this master's team.</summary>
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            var body = Instantiate(bodyPrefab, position, rotation);
            body.GetComponent<TeamComponent>().teamIndex = teamIndex;
            return body.GetComponent<CharacterBody>();
        }
    }

    public static class Language
    {
        public static string GetString(string token) => R2API.LanguageAPI.tokens.TryGetValue(token, out var s) ? s : token;
    }

    public class SkinDef : ScriptableObject
    {
        [Serializable]
        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }
        public string nameToken;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos;
        public GameObjectActivation[] gameObjectActivations;

        /// <summary>Applies the activations to a copy of the root object, finding each object by its path.</summary>
        public void Apply(GameObject modelObject)
        {
            // Only the activations are applied here and the renderer infos are ignored, unlike the
            // game's SkinDef.Apply, which also sets the model's renderers.
            foreach (var a in gameObjectActivations)
            {
                var path = new List<string>();
                for (var t = a.gameObject.transform; t != rootObject.transform; t = t.parent) path.Insert(0, t.name);
                modelObject.transform.Find(string.Join("/", path))?.gameObject.SetActive(a.shouldActivate);
            }
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
        void Start()
        {
            var body = GetComponent<CharacterModel>()?.body;
            if (body) skins[body.skinIndex].Apply(gameObject);
        }
    }

    public class BodyLoadoutManager
    {
        internal Dictionary<BodyIndex, uint> skins = new Dictionary<BodyIndex, uint>();
        public uint GetSkinIndex(BodyIndex bodyIndex) => skins.TryGetValue(bodyIndex, out var s) ? s : 0u;
        public void SetSkinIndex(BodyIndex bodyIndex, uint skinIndex) => skins[bodyIndex] = skinIndex;
    }

    public class Loadout
    {
        public readonly BodyLoadoutManager bodyLoadoutManager = new BodyLoadoutManager();
        /// <summary>
        /// Each call makes a new loadout here, unlike the game, which hands out pooled instances
        /// that are returned after use.
        /// </summary>
        public static Loadout RequestInstance() => new Loadout();
        /// <summary>
        /// Only the skin choices are copied here, while the game's loadout copy also carries skill
        /// variants and the other choices.
        /// </summary>
        public void Copy(Loadout target) => target.bodyLoadoutManager.skins = new Dictionary<BodyIndex, uint>(bodyLoadoutManager.skins);
    }

    public class NetworkLoadout : MonoBehaviour
    {
        readonly Loadout loadout = new Loadout();
        public void CopyLoadout(Loadout target) => loadout.Copy(target);
        /// <summary>Takes the user's new loadout and tells every listener that it changed.</summary>
        public void SetLoadout(Loadout source)
        {
            source.Copy(loadout);
            NetworkUser.LoadoutChanged(GetComponent<NetworkUser>());
        }
    }

    public class NetworkUser : MonoBehaviour
    {
        public static event Action<NetworkUser> onLoadoutChangedGlobal;
        internal static void LoadoutChanged(NetworkUser user) => onLoadoutChangedGlobal?.Invoke(user);
        public NetworkLoadout networkLoadout => GetComponent<NetworkLoadout>();
    }

    public class CharacterSelectSurvivorPreviewDisplayController : MonoBehaviour
    {
        public NetworkUser networkUser;
    }
}

namespace RoR2.CharacterAI
{
    /// <summary>The master's AI; this stand-in does not drive the body.</summary>
    public class BaseAI : UnityEngine.MonoBehaviour { }
}

namespace RoR2.UI
{
    public class TooltipProvider : UnityEngine.MonoBehaviour
    {
        public string overrideTitleText, overrideBodyText;
    }
}

namespace RoR2.UI.SkinControllers
{
    public class BaseSkinController : UnityEngine.MonoBehaviour { }
}
