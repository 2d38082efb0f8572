/*
 * A projectile component that holds a boulder at the owner's "BoulderMuzzle" child and then
 * launches it along the owner's aim. Start tints the ghost's mesh with the material of the ground
 * under the projectile. Each physics tick, FixedUpdate resolves the owner and stores this instance
 * in the owner's SBehaviour.boulder, so other code can call Fire. Until then the projectile
 * follows the muzzle. Fire turns on the ProjectileSimple and the collider and stops the following.
 */
using UnityEngine;
using RoR2;
using RoR2.Projectile;

namespace Skarner
{
    internal class BoulderProjectile : MonoBehaviour
    {
        private ProjectileController controller;
        private ProjectileSimple simple;
        private Collider collider;
        private GameObject owner;
        private CharacterBody body;
        private Transform muzzle;
        private MeshRenderer mesh;
        private bool hasFired;
        void Awake() 
        {
            controller = GetComponent<ProjectileController>();
            simple = GetComponent<ProjectileSimple>();
            collider = GetComponent<Collider>();
        }
        void Start()
        {
            if(controller && controller.ghost)
            {
                mesh = controller.ghost.GetComponentInChildren<MeshRenderer>();
                if(mesh)
                {
                    // The ray starts one unit above the projectile and is 5 units long, so only
                    // ground within about 4 units below the projectile is sampled.
                    if(Physics.Raycast(transform.position + Vector3.up, Vector3.down, out RaycastHit rayHit, 5, LayerIndex.world.mask))
                    {
                        if(rayHit.collider)
                        {
                            MeshRenderer terrainMesh = rayHit.collider.GetComponent<MeshRenderer>();

                            if(terrainMesh)
                            {
                                mesh.material = terrainMesh.material;
                            }
                        }
                    }
                }
            }
        }
        void FixedUpdate()
        {
            // The lookup runs again on each tick until controller.owner is set and this.owner is
            // filled.
            if(!owner)
            {
                owner = controller.owner;
                if(owner)
                {
                    body = owner.GetComponent<CharacterBody>();
                    if(body && body.modelLocator && body.modelLocator.modelTransform)
                    {
                        SBehaviour behaviour = body.GetComponent<SBehaviour>();
                        if(behaviour)
                        {
                            behaviour.boulder = this;
                        }

                        ChildLocator childLocator = body.modelLocator.modelTransform.GetComponent<ChildLocator>();
                        muzzle = childLocator.FindChild("BoulderMuzzle");
                    }
                }
            }
            else if(muzzle && !hasFired)
            {
                transform.position = muzzle.transform.position;
            }

            // On the first tick the owner may still be unset, which leaves muzzle null. The
            // projectile then fires at once, with no body to aim from, and keeps its spawn
            // direction.
            if(!muzzle && !hasFired)
            {
                Fire();
            }
        }
        public void Fire()
        {
            if(body)
            {
                // The aim is read at the moment of release, not at spawn.
                transform.forward = body.inputBank.aimDirection;
            }
            if (simple)
            {
                simple.enabled = true;
            }
            if(collider)
            {
                collider.enabled = true;
            }
            // This flag stops the muzzle following and the automatic Fire in FixedUpdate. Fire
            // itself does not check it, so calling it directly again re-applies the aim.
            hasFired = true;
        }
    }
}
