// Stand-in for the game's projectiles (not the game's code): FireProjectile copies the prefab
// with owner, damage, force and crit; the controller makes the ghost that follows it; a simple
// projectile flies forward while enabled; the impact explosion blasts on reaching an enemy
// hurtbox or a world collider once its collider is on, or at the end of its lifetime.
using System.Linq;
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileGhostController : MonoBehaviour { }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab, owner;
        public string ghostPrefabAddress;
        public Audio.LoopSoundDef flightSoundLoop;
        public ProjectileGhostController ghost { get; private set; }

        void Start()
        {
            if (ghostPrefab) ghost = Instantiate(ghostPrefab, transform.position, transform.rotation).GetComponent<ProjectileGhostController>();
        }
        /// <summary>
        /// ProjectileGhostController is empty in this stub, so this Update moves the ghost itself;
        /// in the game the ghost controller follows the projectile on its own.
        /// </summary>
        void Update()
        {
            if (!ghost) return;
            ghost.transform.position = transform.position;
            ghost.transform.rotation = transform.rotation;
        }
        void OnDestroy()
        {
            if (ghost) Destroy(ghost.gameObject);
        }
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;
        /// <summary>
        /// Moves the transform and never expires, unlike the game's ProjectileSimple, which also
        /// destroys the projectile after its lifetime.
        /// </summary>
        void FixedUpdate() => transform.position += transform.forward * desiredForwardSpeed * Time.fixedDeltaTime;
    }

    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public float blastRadius = 5f, blastDamageCoefficient = 1f, blastProcCoefficient = 1f, lifetime = 5f;
        public GameObject impactEffect;
        float age;
        Vector3 last;

        void Start() => last = transform.position;

        void FixedUpdate()
        {
            var collider = GetComponent<Collider>();
            Vector3 now = transform.position, path = now - last;
            bool impact = collider && collider.enabled && path != Vector3.zero && Object.FindObjectsOfType<Collider>().Any(c =>
                c.enabled && c.gameObject != gameObject && Hits(c) && c.Raycast(last, path.normalized, out float d, out _) && d <= path.magnitude);
            last = now;
            if (impact || (age += Time.fixedDeltaTime) >= lifetime) Explode();
        }

        bool Hits(Collider c)
        {
            if (c.gameObject.layer == LayerIndex.world.intVal) return true;
            var hurtBox = c.GetComponent<HurtBox>();
            var owner = GetComponent<ProjectileController>().owner;
            return hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.alive && owner
                && TeamMask.GetEnemyTeams(owner.GetComponent<TeamComponent>().teamIndex).HasTeam(hurtBox.teamIndex);
        }

        void Explode()
        {
            var pd = GetComponent<ProjectileDamage>();
            var owner = GetComponent<ProjectileController>().owner;
            new BlastAttack
            {
                attacker = owner, inflictor = gameObject, baseDamage = pd.damage * blastDamageCoefficient, baseForce = pd.force,
                crit = pd.crit, damageType = pd.damageType, radius = blastRadius, position = transform.position,
                procCoefficient = blastProcCoefficient, teamIndex = owner ? owner.GetComponent<TeamComponent>().teamIndex : TeamIndex.None
            }.Fire();
            if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            Destroy(gameObject);
        }
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        /// <summary>Copies the prefab; a given damage type is added to the prefab's, so its modded types stay.</summary>
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f, DamageTypeCombo? damageType = null)
        {
            // target and speedOverride are ignored here; in the game a speedOverride of zero or
            // more sets the projectile's forward speed.
            var projectile = Object.Instantiate(prefab, position, rotation);
            projectile.GetComponent<ProjectileController>().owner = owner;
            var pd = projectile.GetComponent<ProjectileDamage>();
            pd.damage = damage;
            pd.force = force;
            pd.crit = crit;
            pd.damageColorIndex = damageColorIndex;
            if (damageType.HasValue) pd.damageType = pd.damageType | damageType.Value;
        }
    }
}

namespace RoR2.Audio
{
    public class LoopSoundDef : UnityEngine.ScriptableObject { }
}
