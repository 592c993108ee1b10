// Stand-in for the AllaTix ad SDK's view (UnityAllaTix.UnityAdView): the ad is accepted, nothing is shown.
using UnityEngine;

namespace UnityAllaTix
{
	public class UnityAdView : MonoBehaviour
	{
		public void Init(string id, string name, string description, string version, string imageUrl, string clickUrl)
		{
		}

		public void Show()
		{
		}
	}
}
