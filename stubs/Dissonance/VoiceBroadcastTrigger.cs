// Stand-in for Dissonance voice chat (Dissonance): a broadcast trigger that only records whether it is muted.
namespace Dissonance
{
    public class VoiceBroadcastTrigger : UnityEngine.MonoBehaviour
    {
        public bool IsMuted { get; set; }
    }
}
