// Stand-in for the Decalicious decal component (not its code): it holds the decal's material.
namespace ThreeEyedGames
{
    public class Decal : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Material Material;
    }
}
