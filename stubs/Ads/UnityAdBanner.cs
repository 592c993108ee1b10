// Stand-in for the AllaTix ad SDK's banner view (UnityAllaTix.UnityAdBanner): nothing is shown.
namespace UnityAllaTix
{
	public class UnityAdBanner : UnityAdView
	{
	}
}
