/*
 * Subclasses GenericCharacterMain without overrides, so it behaves exactly like its base state.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace Skarner
{
    class CharacterMain : GenericCharacterMain
    {

    }
}
