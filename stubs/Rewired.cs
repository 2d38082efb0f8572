// Stand-in for Rewired's effect components (not its code): only the type the plug-in removes.
namespace Rewired.ComponentControls.Effects
{
    public class RotateAroundAxis : UnityEngine.MonoBehaviour { }
}
