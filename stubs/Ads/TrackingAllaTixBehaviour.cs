// Stand-in for the AllaTix ad and tracking SDK's component (TrackingAllaTixBehaviour): calls are accepted, nothing is shown.
using UnityEngine;

public class TrackingAllaTixBehaviour : MonoBehaviour
{
	private static TrackingAllaTixBehaviour _instance;

	// Made on first use and kept across scenes, as the SDK's own object would be.
	public static TrackingAllaTixBehaviour instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("TrackingAllaTix");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<TrackingAllaTixBehaviour>();
			}
			return _instance;
		}
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	// No ad network here: no interstitial is shown.
	public void ShowInterstial()
	{
	}
}
