// Stand-in for MoreMountains.Feedbacks.MMF_Player (Feel package): runs no feedbacks; reports IsPlaying for Duration seconds of game time after each play.
using System;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMF_Player : MonoBehaviour
    {
        /// <summary>How long a play lasts, in scaled seconds (the host sets it; the real player sums its feedbacks).</summary>
        public float Duration = 0.5f;

        [NonSerialized] float _endsAt = -1f;

        public bool IsPlaying => Time.time < _endsAt;

        public void Initialization() { }

        public void PlayFeedbacks()
        {
            _endsAt = Time.time + Duration;
        }

        public void StopFeedbacks() => _endsAt = -1f;
    }
}
