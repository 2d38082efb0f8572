/*
 * Multiplies a projectile's and its ghost's scale by the owner's ModelBehaviour.multCapped once at
 * start. Execution order 100 makes this Start run after components at the default order 0.
 */
using UnityEngine;
using RoR2.Projectile;
using RoR2;

namespace Skarner
{
    [DefaultExecutionOrder(100)]
    internal class ProjectileScale : MonoBehaviour
    {
        private ProjectileController controller;
        void Awake()
        {
            controller = GetComponent<ProjectileController>();
        }
        void Start()
        {
            CharacterBody body = controller.owner.GetComponent<CharacterBody>();
            if(body && body.modelLocator.modelTransform)
            {
                ModelBehaviour behaviour = body.modelLocator.modelTransform.GetComponent<ModelBehaviour>();
                // The scale is multiplied, so it applies on top of the prefab's own scale.
                transform.localScale *= behaviour.multCapped;
                controller.ghost.transform.localScale *= behaviour.multCapped;
            }
        }
    }
}
