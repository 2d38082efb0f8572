/*
 * An effect object that registers itself in InstanceTracker while enabled. It destroys its own
 * game object once the body it is parented under is gone or that body's barrier reaches zero or
 * below.
 */
using System.Collections.Generic;
using R2API;
using UnityEngine;
using RoR2;

namespace Skarner
{
    internal class ShieldEffectBehaviour : MonoBehaviour
    {
        public CharacterBody body;
        private void OnEnable()
        {
            InstanceTracker.Add(this);
        }
        private void OnDisable()
        {
            InstanceTracker.Remove(this);
        }
        void Start()
        {
            // Start runs before the first FixedUpdate, so the body is resolved before any check
            // runs.
            body = GetComponentInParent<CharacterBody>();
        }
        void FixedUpdate()
        {
            if (!body)
            {
                Destroy(gameObject);
                return;
            }

            if(body.healthComponent.barrier <= 0)
            {
                Destroy(gameObject);
            }
        }
    }
}
