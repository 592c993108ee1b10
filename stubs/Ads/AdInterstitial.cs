// Stand-in for the ad SDK's interstitial component (AdInterstitial): nothing is shown.
using UnityEngine;

public class AdInterstitial : MonoBehaviour
{
}
