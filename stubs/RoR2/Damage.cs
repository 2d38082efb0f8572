// Stand-in for the game's damage and searches (not the game's code): damage types, damage info
// and reports, blast and overlap attacks, sphere and bullseye searches over the hurtboxes in the
// world, the global damage events and the instance tracker.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint { Generic = 0, Stun1s = 1 << 5 }
    public enum DamageColorIndex { Default }
    public enum AttackerFiltering { Default, AlwaysHitSelf, NeverHitSelf }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        /// <summary>One bit per modded damage type reserved through DamageAPI.</summary>
        internal ulong modded;

        /// <summary>
        /// All three are the same default value here, so a primary, secondary or utility source
        /// cannot be told apart, unlike the game, where each names its damage source.
        /// </summary>
        public static DamageTypeCombo GenericPrimary => default;
        public static DamageTypeCombo GenericSecondary => default;
        public static DamageTypeCombo GenericUtility => default;
        public static implicit operator DamageTypeCombo(DamageType type) => new DamageTypeCombo { damageType = type };
        public static explicit operator DamageType(DamageTypeCombo combo) => combo.damageType;
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b) =>
            new DamageTypeCombo { damageType = a.damageType | b.damageType, modded = a.modded | b.modded };
    }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public float damage, procCoefficient = 1f;
        public bool crit;
        public Vector3 position, force;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
    }

    public class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly HealthComponent victim;
        public readonly GameObject attacker;
        public readonly float damageDealt;
        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            attacker = damageInfo.attacker;
            this.damageDealt = damageDealt;
        }
    }

    public class GlobalEventManager
    {
        public static readonly GlobalEventManager instance = new GlobalEventManager();
        public static event Action<DamageReport> onServerDamageDealt;
        internal static void ServerDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);
        /// <summary>Item effects on hit; this stand-in has no items.</summary>
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) { }
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) { }
    }

    public static class InstanceTracker
    {
        static readonly Dictionary<Type, IList> lists = new Dictionary<Type, IList>();
        public static List<T> GetInstancesList<T>()
        {
            if (!lists.TryGetValue(typeof(T), out var list)) lists[typeof(T)] = list = new List<T>();
            return (List<T>)list;
        }
        public static void Add<T>(T instance) => GetInstancesList<T>().Add(instance);
        public static void Remove<T>(T instance) => GetInstancesList<T>().Remove(instance);
    }

    static class Hits
    {
        /// <summary>Live hurtboxes of live bodies in the world (not of a prefab), one per entity when asked.</summary>
        internal static IEnumerable<HurtBox> All(int layerMask, bool distinct = true)
        {
            var found = UnityEngine.Object.FindObjectsOfType<HurtBox>().Where(h => h.healthComponent && h.healthComponent.alive
                && !h.healthComponent.gameObject.IsPrefab && h.collider
                && h.collider.enabled && (layerMask & (1 << h.gameObject.layer)) != 0);
            return distinct ? found.GroupBy(h => h.healthComponent).Select(g => g.First()) : found;
        }

        internal static void Deal(HurtBox hurtBox, DamageInfo damageInfo)
        {
            hurtBox.healthComponent.TakeDamage(damageInfo);
            GlobalEventManager.instance.OnHitEnemy(damageInfo, hurtBox.healthComponent.gameObject);
            GlobalEventManager.instance.OnHitAll(damageInfo, hurtBox.healthComponent.gameObject);
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        public GameObject attacker, inflictor;
        /// <summary>
        /// baseForce is never used here, while the game's blast pushes each victim by it.
        /// </summary>
        public float baseDamage, baseForce, procCoefficient = 1f, radius;
        public TeamIndex teamIndex;
        public bool crit;
        public DamageTypeCombo damageType;
        public FalloffModel falloffModel;
        public Vector3 position;
        public AttackerFiltering attackerFiltering;

        /// <summary>Damages each enemy entity with a hurtbox within the radius once, at full damage (no falloff is modelled).</summary>
        public void Fire()
        {
            foreach (var h in Hits.All(LayerIndex.entityPrecise.mask).ToArray())
            {
                if (Vector3.Distance(h.collider.ClosestPoint(position), position) > radius || !TeamMask.GetEnemyTeams(teamIndex).HasTeam(h.teamIndex)) continue;
                if (attackerFiltering == AttackerFiltering.NeverHitSelf && h.healthComponent.gameObject == attacker) continue;
                Hits.Deal(h, new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage, crit = crit, procCoefficient = procCoefficient,
                    position = h.transform.position, damageType = damageType
                });
            }
        }
    }

    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public TeamIndex teamIndex;
        public float damage, procCoefficient = 1f;
        public Vector3 forceVector;
        public bool isCrit;
        public HitBoxGroup hitBoxGroup;
        public DamageTypeCombo damageType;
        readonly List<HealthComponent> ignored = new List<HealthComponent>();

        /// <summary>Damages enemies whose hurtbox lies in one of the group's boxes, each once per attack; true when something was hit.</summary>
        public bool Fire()
        {
            bool hit = false;
            foreach (var h in Hits.All(LayerIndex.entityPrecise.mask).ToArray())
            {
                // A hurtbox counts as inside a hitbox only by its centre point here, while the
                // game overlaps each hitbox's volume with the colliders.
                if (ignored.Contains(h.healthComponent) || h.healthComponent.gameObject == attacker || !TeamMask.GetEnemyTeams(teamIndex).HasTeam(h.teamIndex)
                    || !hitBoxGroup.hitBoxes.Any(b => b && b.Contains(h.transform.position))) continue;
                ignored.Add(h.healthComponent);
                hit = true;
                Hits.Deal(h, new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, procCoefficient = procCoefficient,
                    position = h.transform.position, force = forceVector, damageType = damageType
                });
                if (hitEffectPrefab) EffectManager.SimpleEffect(hitEffectPrefab, h.transform.position, Quaternion.identity, true);
            }
            return hit;
        }
    }

    public class SphereSearch
    {
        public struct Candidate { public HurtBox hurtBox; }
        public class SearchData
        {
            internal readonly List<Candidate> candidates = new List<Candidate>();
            public int candidatesCount => candidates.Count;
            Candidate current;
            public ref Candidate GetCandidate(int i)
            {
                current = candidates[i];
                return ref current;
            }
            public void RemoveCandidate(int i) => candidates.RemoveAt(i);
        }

        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        public readonly SearchData searchData = new SearchData();

        public SphereSearch RefreshCandidates()
        {
            searchData.candidates.Clear();
            foreach (var h in Hits.All(mask, false))
                if (Vector3.Distance(h.collider.ClosestPoint(origin), origin) <= radius)
                    searchData.candidates.Add(new Candidate { hurtBox = h });
            return this;
        }
        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask teamMask)
        {
            searchData.candidates.RemoveAll(c => !teamMask.HasTeam(c.hurtBox.teamIndex));
            return this;
        }
        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            var seen = new HashSet<HealthComponent>();
            searchData.candidates.RemoveAll(c => !seen.Add(c.hurtBox.healthComponent));
            return this;
        }
        public HurtBox[] GetHurtBoxes() => searchData.candidates.Select(c => c.hurtBox).ToArray();
    }

    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }
        public Vector3 searchOrigin, searchDirection;
        public float maxDistanceFilter = float.PositiveInfinity, maxAngleFilter = 180f;
        public TeamMask teamMaskFilter;
        public bool filterByLoS = true, filterByDistinctEntity;
        public SortMode sortMode;
        HurtBox[] results = new HurtBox[0];

        /// <summary>
        /// Bullseye hurtboxes of the wanted teams within distance and angle, with no world collider
        /// in between when asked, sorted by distance and then by angle.
        /// </summary>
        public void RefreshCandidates()
        {
            var found = Hits.All(LayerIndex.entityPrecise.mask, filterByDistinctEntity).Where(h => h.isBullseye && teamMaskFilter.HasTeam(h.teamIndex))
                .Select(h => (h, d: Vector3.Distance(h.transform.position, searchOrigin), a: Vector3.Angle(searchDirection, h.transform.position - searchOrigin)))
                .Where(c => c.d <= maxDistanceFilter && c.a <= maxAngleFilter)
                .Where(c => !filterByLoS || !Physics.Raycast(searchOrigin, c.h.transform.position - searchOrigin, out _, c.d, LayerIndex.world.mask));
            // Only DistanceAndAngle sorts here, and Distance or Angle keep the scan's order,
            // unlike the game, which sorts by the chosen key.
            if (sortMode == SortMode.DistanceAndAngle) found = found.OrderBy(c => c.d).ThenBy(c => c.a);
            results = found.Select(c => c.h).ToArray();
        }
        public IEnumerable<HurtBox> GetResults() => results;
    }
}
