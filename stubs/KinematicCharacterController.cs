// Stand-in for KinematicCharacterController (not its code): the motor that a CharacterMotor
// drives, with its collidable layers, teleporting and ungrounding.
using UnityEngine;

namespace KinematicCharacterController
{
    public class BaseCharacterController : MonoBehaviour { }

    public class KinematicCharacterMotor : MonoBehaviour
    {
        public BaseCharacterController CharacterController;
        public bool playerCharacter;
        public LayerMask CollidableLayers;
        internal bool mustUnground;

        /// <summary>Every layer that the physics settings let this object's layer collide with.</summary>
        public void RebuildCollidableLayers()
        {
            CollidableLayers = 0;
            for (int i = 0; i < 32; i++)
                if (!Physics.GetIgnoreLayerCollision(gameObject.layer, i)) CollidableLayers |= 1 << i;
        }
        public void SetPosition(Vector3 position, bool bypassInterpolation = true) => transform.position = position;
        public void ForceUnground() => mustUnground = true;
    }
}
