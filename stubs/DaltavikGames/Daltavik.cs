// Stand-in for the publisher SDK's scene component (DaltavikGames.Unity.Daltavik): Initialize and the
// privacy-policy check. The stand-in's user has given consent: after Initialize, on the next frame, the
// status event is raised with true, as the SDK raises it once the user has answered, and personalized ads
// follow that consent.
using System;
using UnityEngine;

namespace DaltavikGames.Unity
{
    public class Daltavik : MonoBehaviour
    {
        public static Daltavik Instance { get; private set; }

        /// <summary>Setting: the SDK asks the user about the privacy policy when it initializes.</summary>
        public static bool CheckPrivacyPolicy = true;

        public event Action<bool> OnPrivacyPolicyStatus;

        private bool privacyPolicyAnswerDue;

        private void Awake()
        {
            Instance = this;
        }

        public void Initialize()
        {
            Instance = this;
            privacyPolicyAnswerDue = CheckPrivacyPolicy;
        }

        private void Update()
        {
            if (privacyPolicyAnswerDue)
            {
                privacyPolicyAnswerDue = false;
                SpilGames.Unity.Base.SDK.AdStandIn.PersonalizedAdsEnabled = true;
                OnPrivacyPolicyStatus?.Invoke(true);
            }
        }
    }
}
