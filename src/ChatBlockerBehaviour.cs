/*
 * Shows a connecting overlay while the chat waits for the SFS client, and swaps it for a retry
 * overlay on a connection error. A login event hides both overlays. Awake resolves the two overlay
 * objects from the inspector fields or from named children. Start sets the initial state and
 * subscribes to the client's events, and OnDestroy unsubscribes the same handlers. The SFS
 * component is looked up lazily and cached.
 */
using UnityEngine;


public class ChatBlockerBehaviour : MonoBehaviour
{
    public GameObject blockerConnectingGO;
    public GameObject blockerRetryGO;

    private SFS sfsClient;

    private void Awake()
    {
        // Falls back to a child named BlockerConnecting when the inspector field is empty.
        if (blockerConnectingGO == null)
        {
            blockerConnectingGO = transform.Find("BlockerConnecting").gameObject;
            if (blockerConnectingGO == null)
                throw new System.ArgumentNullException("blockerConnectingGO");
        }

        // Same fallback for the retry overlay, using the child named BlockerRetry.
        if (blockerRetryGO == null)
        {
            blockerRetryGO = transform.Find("BlockerRetry").gameObject;
            if (blockerRetryGO == null)
                throw new System.ArgumentNullException("blockerRetryGO");
        }
    }

    private void Start()
    {
        HideBlockerRetry();
        ShowBlockerConnecting();
        SfsClient.onLogin += OnLogin;
        SfsClient.onConnectionError += ConnectionError;
    }

    private void OnDestroy()
    {
        SfsClient.onLogin -= OnLogin;
        SfsClient.onConnectionError -= ConnectionError;
    }

    private void ShowBlockerConnecting()
    {
        blockerConnectingGO.SetActive(true);
    }

    private void HideBlockerConnecting()
    {
        blockerConnectingGO.SetActive(false);
    }

    private void ShowBlockerRetry()
    {
        blockerRetryGO.SetActive(true);
    }

    private void HideBlockerRetry()
    {
        blockerRetryGO.SetActive(false);
    }

    private void HideBlockers()
    {
        HideBlockerConnecting();
        HideBlockerRetry();
    }

    private void Retry()
    {
        HideBlockerRetry();
        ShowBlockerConnecting();
    }

    private SFS SfsClient
    {
        get
        {
			// Caches the SFS component only once the persistent instance exists, so each later
			// access retries the lookup until it succeeds.
			if( sfsClient == null && PerpetuousObjectBehaviour.Instance != null )
			{
            	sfsClient = PerpetuousObjectBehaviour.Instance.GetComponent< SFS >();
			}
            return sfsClient;
        }
    }

    private bool ConnectedSFS
    {
        get
        {
            return (SfsClient.State == SFS.SFSState.JOINED);
        }
    }

    private void OnLogin(object sender, SFSArgs a)
    {
        HideBlockers();
    }

    /// <summary>
    /// Replaces the connecting overlay with the retry one; only a later login event hides it again
    /// here.
    /// </summary>
    private void ConnectionError(object sender, SFSArgs a)
    {
        HideBlockerConnecting();
        ShowBlockerRetry();
    }

}
