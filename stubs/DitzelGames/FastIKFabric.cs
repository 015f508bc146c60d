// Stand-in for Fast IK (DitzelGames.FastIK): the namespace SaveManager imports; the IK component does nothing here.
namespace DitzelGames.FastIK
{
    public class FastIKFabric : UnityEngine.MonoBehaviour { }
}
