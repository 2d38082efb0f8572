/*
 * A per-body data holder. BoulderProjectile writes itself into boulder when it finds its owner,
 * and the other fields are tuning values read elsewhere, with no logic of their own here. Each new
 * boulder overwrites the previous reference.
 */
using UnityEngine;
using RoR2.Projectile;
using RoR2;
using RoR2.Skills;

namespace Skarner
{
    internal class SBehaviour : MonoBehaviour
    {
        public BoulderProjectile boulder;
        public float force = 70f;
        public float impactDistance = 6f;
        public float upImpactDistance = 2f;
        public float minSpawnTime = 0.1f;
        public float turnSmoothing = 7f;

        public float minMoveSpeed = 1f;
        public float maxMoveSpeed = 4f;
        public float minSpeed = 5f;
        public float maxSpeed = 25f;

        public float maxUtilitySearchRadius = 2f;
        public float maxUtilityFwSearchDistance = 1.5f;
        public float maxUtilitySearchDistance = 4f;
        public float maxUtilityUpSearchDistance = 1f;
        public float maxUtilitySearchAngle = 35f;

        public float maxSpecialSearchDistance = 30f;
        public float maxSpecialSearchAngle = 50f;

        public float downSpeedMult = 5f;

        public float fwEffectPos = 2.2f;

        public float fwForce = 11189f;
    }
}
