// Stand-in for Easy Performant Outline (EPOOutline): the namespace PlayerController imports; outlines are not drawn.
namespace EPOOutline
{
    public class Outlinable : UnityEngine.MonoBehaviour { }
}
