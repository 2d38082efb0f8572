// Stand-in for the R2API modding library (not its code): prefab clones, language tokens, sound
// banks, stat hooks, modded damage types, content registration and skins, with only the members
// the plug-in calls.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        public const string PluginGUID = "com.bepis.r2api.prefab";
        /// <summary>A copy that is a prefab: it stays out of the world and none of its components runs.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            var clone = (GameObject)World.Copy(g, true);
            clone.name = nameToSet;
            if (registerNetwork) RegisterNetworkPrefab(clone);
            return clone;
        }
        internal static readonly List<GameObject> networkPrefabs = new List<GameObject>();
        public static void RegisterNetworkPrefab(GameObject g) => networkPrefabs.Add(g);
    }

    public static class LanguageAPI
    {
        public const string PluginGUID = "com.bepis.r2api.language";
        internal static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        public static void Add(string key, string value) => tokens[key] = value;
    }

    public static class SoundAPI
    {
        public const string PluginGUID = "com.bepis.r2api.sound";
        public static class SoundBanks
        {
            internal static readonly List<byte[]> banks = new List<byte[]>();
            /// <summary>
            /// Only stores the bytes and returns their 1-based place in the list; R2API loads the
            /// bank into the sound engine and returns the ID that gives.
            /// </summary>
            public static uint Add(byte[] bank)
            {
                banks.Add(bank);
                return (uint)banks.Count;
            }
        }
    }

    public static class RecalculateStatsAPI
    {
        public const string PluginGUID = "com.bepis.r2api.recalculatestats";
        public class StatHookEventArgs { public float damageMultAdd; }
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;
        internal static StatHookEventArgs Collect(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }

    public static class DamageAPI
    {
        public const string PluginGUID = "com.bepis.r2api.damagetype";
        public enum ModdedDamageType { }
        static int reserved;
        public static ModdedDamageType ReserveDamageType() => (ModdedDamageType)reserved++;
        static ulong Bit(ModdedDamageType t) => 1UL << (int)t;
        public static void AddModdedDamageType(ref DamageTypeCombo combo, ModdedDamageType t) => combo.modded |= Bit(t);
        public static void AddModdedDamageType(this BlastAttack blast, ModdedDamageType t) => blast.damageType.modded |= Bit(t);
        public static void AddModdedDamageType(this DamageInfo info, ModdedDamageType t) => info.damageType.modded |= Bit(t);
        public static bool HasModdedDamageType(this DamageInfo info, ModdedDamageType t) => (info.damageType.modded & Bit(t)) != 0;
    }

    public static class ContentAddition
    {
        internal static readonly List<object> content = new List<object>();
        /// <summary>
        /// These always return true and check nothing; R2API's ContentAddition methods return false
        /// when the content fails their checks.
        /// </summary>
        public static bool AddBody(GameObject body)
        {
            BodyCatalog.bodies.Add(body);
            return true;
        }
        public static bool AddSurvivorDef(SurvivorDef survivor)
        {
            SurvivorCatalog.survivors.Add(survivor);
            return true;
        }
        public static bool AddMaster(GameObject master)
        {
            MasterCatalog.masters.Add(master);
            return true;
        }
        public static GameObject AddEntityState<T>(out bool wasAdded) where T : EntityStates.EntityState
        {
            content.Add(typeof(T));
            wasAdded = true;
            return null;
        }
        public static bool AddProjectile(GameObject projectile) => Add(projectile);
        public static bool AddEffect(GameObject effect) => Add(effect);
        public static bool AddBuffDef(BuffDef buff) => Add(buff);
        static bool Add(object o)
        {
            content.Add(o);
            return true;
        }
    }

    public struct SkinDefInfo
    {
        public string Name, NameToken;
        public GameObject RootObject;
        public CharacterModel.RendererInfo[] RendererInfos;
        public SkinDef.GameObjectActivation[] GameObjectActivations;
    }

    public static class Skins
    {
        public static SkinDef CreateNewSkinDef(SkinDefInfo info)
        {
            var skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = info.Name;
            skin.nameToken = info.NameToken;
            skin.rootObject = info.RootObject;
            skin.rendererInfos = info.RendererInfos;
            skin.gameObjectActivations = info.GameObjectActivations ?? new SkinDef.GameObjectActivation[0];
            return skin;
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
    public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public CompatibilityLevel CompatibilityLevel { get; }
        public VersionStrictness VersionStrictness { get; }
        public NetworkCompatibility(CompatibilityLevel compatibility, VersionStrictness versionStrictness)
        {
            CompatibilityLevel = compatibility;
            VersionStrictness = versionStrictness;
        }
    }
}
