// Stand-in for Feel's MoreMountains.Feedbacks.MMF_Player: feedbacks are visual/audio only, so playing them does nothing.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMF_Player : MonoBehaviour
    {
        public void PlayFeedbacks()
        {
        }
    }
}
