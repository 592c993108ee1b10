/*
 * Wraps the Facebook SDK in one persistent MonoBehaviour that logs in, runs Graph and app-request
 * calls, and hands the parsed JSON reply back through a single stored callback. Each public
 * request stores its callback in onFacebookAuthenticate and starts an FB call. The SDK later
 * invokes LoginCallback or ApiCallback, which update IsLastError, LastResponse and the parameters
 * dictionary before OnRequestFinish fires and clears the callback. Session data lives in an
 * EldeZoData copy: web-player builds read the ID and token only from it, while other builds check
 * it against the SDK's own state. Since there is one callback slot, a request started before the
 * previous one finishes replaces its callback.
 */
using System.Collections.Generic;
using UnityEngine;
using CyteTec.Localization;
using Facebook;

public class EldeZo : MonoBehaviour
{
    public delegate void OnFacebookAuthenticate( EldeZo eldeZo );
    public delegate void OnFacebookLoginStateChange();
	
	/// <summary>
	/// Callback for the request in flight; each request method overwrites it, and OnRequestFinish
	/// clears it before calling it, so each assignment fires at most once.
	/// </summary>
	private OnFacebookAuthenticate onFacebookAuthenticate;
	public OnFacebookLoginStateChange onFacebookLoginStateChange;

    /// <summary>
    /// Set by the first Awake; later instances destroy their own GameObject, so this returns the
    /// first surviving component.
    /// </summary>
    private static EldeZo _instance = null;
    public static EldeZo instance
    {
        get { return _instance; }
    }
    /// <summary>
    /// Null until LoginCallback succeeds or SetData is called; Logout sets it back to null, which
    /// makes IsLoggedIn false on every platform.
    /// </summary>
    private EldeZoData facebookData;
    /// <summary>
    /// Holds the decoded JSON object of the latest reply; both callbacks replace it, and a reply
    /// that is not a JSON object leaves it null.
    /// </summary>
    private Dictionary<string, object> parameters;

    /// <summary>
    /// True when the SDK reported an error or the reply carried an "error" key; static, so it keeps
    /// the outcome of the most recent request.
    /// </summary>
    public static bool IsLastError
    {
        get;
		private set;
    }
    public static string LastResponse
    {
        get;
		private set;
    }
	
	public string AppId
	{
		get { return FB.AppId; }
	}

    public string AccessToken
    {
        get
        {
			// In the web player the token comes from the cached copy and is empty unless
			// IsLoggedIn holds; other builds return the SDK's token directly.
			if( Application.isWebPlayer )
			{
	            return ( IsLoggedIn     && 
	                     facebookData   != null ) ? facebookData.AccessToken 
	                                              : string.Empty;
			}
			return FB.AccessToken;
        }
    }
    
    public string UserId
    {
        get
        {
			// Same rule as AccessToken: cached ID in the web player, SDK ID elsewhere.
			if( Application.isWebPlayer )
			{
            	return ( IsLoggedIn &&
                     facebookData != null ) ? facebookData.UserId
                                            : string.Empty;
			}
			return FB.UserId;
        }
    }
    
    private void Awake()
    {
        // Remember that Facebook extra data 
        // does not work into web builds
        if (_instance != null && _instance != this)
        {
            // A duplicate removes its whole GameObject, not only this component.
            Destroy(gameObject);
        }
        else
        {		
            // Reached by the first instance only, since duplicates are destroyed above, so the SDK
            // is initialised once.
            FB.Init( null, null, null );
	
            facebookData = null;
 
            _instance = this;
            // Keeps the component, and the session cached on it, alive across scene loads.
            DontDestroyOnLoad ( gameObject );
 
            parameters = new Dictionary<string, object>();
        }
    }

    public bool IsLoggedIn
    {
        get
        {
			// Web-player builds rely only on the cached ID and token, and both must be non-empty.
			if( Application.isWebPlayer )
			{
            	return  facebookData != null &&
                    	! string.IsNullOrEmpty( facebookData.UserId ) &&
                    	! string.IsNullOrEmpty( facebookData.AccessToken );
			}
			else if( facebookData != null )
			{
	            // On other builds the cached ID must match the SDK's ID, and reading this property
	            // has side effects. An empty ID on either side logs the SDK out if it is logged
	            // in. A mismatch, such as cached "A" against SDK "B", calls FB.Logout and returns
	            // false. Only a match reports FB.IsLoggedIn.
	            if( string.IsNullOrEmpty( FB.UserId ) || 
	                string.IsNullOrEmpty( facebookData.UserId ) )
	            {
	                if( FB.IsLoggedIn )
	                {
	                    FB.Logout();
	                }
	                return false;
	            }
	            else if( FB.UserId == facebookData.UserId )
	            {
	                return FB.IsLoggedIn;
	            }
	            else
	            {
	                FB.Logout();
	                return false;
	            }
			}
			return false;
        }
    }

    public object this[string key]
    {
        get
        {
            // Looks the key up in the last decoded reply, for example "email" after
            // GetFacebookMail succeeds.
            return SecureDictionaryAccesor.GetValue<object>( parameters, key, string.Empty );
        }
    }

    public void SetData( EldeZoData facebookData )
    {
        // The first call copies the argument into a new object, and later calls overwrite the
        // existing one in place, so the caller's instance is never stored; the argument must not
        // be null.
        if( this.facebookData == null )
        {
            this.facebookData = new EldeZoData(facebookData);
        }
        else
        {
            this.facebookData.Set(facebookData);
        }
    }

    public void Logout()
    {
        // Only clears the cached session and does not log the SDK out, but IsLoggedIn returns
        // false until new data is set.
        facebookData = null;
    }

    #region Login

    public void Login(string scope = "", OnFacebookAuthenticate onFacebookAuthenticate = null)
    {
        // Stored before FB.Login so LoginCallback finds it; passing null also drops any earlier
        // caller's callback.
        this.onFacebookAuthenticate = onFacebookAuthenticate;
        FB.Login( scope, LoginCallback );
    }

    private void LoginCallback(FBResult result)
    {
        if (result != null)
        {
            // An SDK error string takes priority: the body is not parsed, and the error text
            // becomes LastResponse.
            IsLastError = !string.IsNullOrEmpty(result.Error);
            if (!IsLastError)
            {
                parameters = MiniJSON.JsonDecode(result.Text) as Dictionary<string, object>;

                object data = 0;
                // Checked in order: a "cancelled" key only logs a warning and leaves IsLastError
                // false, and an "error" key marks failure. Only after both is the SDK's logged-in
                // state used to cache the new user ID and token.
                if (parameters != null && parameters.TryGetValue("cancelled", out data))
                {
                    Logging.LogWarning("UserCancelled");
                }
                else if (parameters != null && parameters.TryGetValue("error", out data))
                {
                    IsLastError = true;
                    LastResponse = parameters["error"] as string;
                }
                else if (FB.IsLoggedIn)
                {
                    facebookData = new EldeZoData(FB.UserId, FB.AccessToken);
                }
                else
                {
                    Logging.LogWarning("Facebook Login no OK");
                }
            }
            else
            {
                LastResponse = result.Error;
            }
        }
        // Runs even when result is null, so the caller is always called back; in that case
        // IsLastError and LastResponse keep their previous values.
        OnRequestFinish();
    }

    #endregion

    #region ApiCalls

    public void ShowFriendsPopup(OnFacebookAuthenticate onFacebookAuthenticate = null)
    {
        this.onFacebookAuthenticate = onFacebookAuthenticate;

        // Both texts come from localization keys; the user name from Account goes into the
        // request's data argument, and the filters argument is empty.
        string message = Localization.Localize("recommendation_fb_message");
        string title = Localization.Localize("recommendation_fb_title");
        FB.AppRequest(message, null, string.Empty, null, null, Account.instance.UserName, title, ApiCallback);
    }

    public void GetFacebookMail( OnFacebookAuthenticate onFacebookAuthenticate = null)
    {
		this.onFacebookAuthenticate = onFacebookAuthenticate;

		URLBuilder urlBuilder = new URLBuilder();
		string url = urlBuilder.BuildURL( "/me", new Dictionary<object, object>
		                                         {
		                                             { "fields", "email" },
		                                             { "access_token", FB.AccessToken }
		                                         }, 
                                             WWW.EscapeURL );

		ApiCall( url, HttpMethod.GET, ApiCallback );
    }
	
    // Example method to get extra user data
    public void GetFacebookUserDatas( OnFacebookAuthenticate onFacebookAuthenticate = null)
    {
		this.onFacebookAuthenticate = onFacebookAuthenticate;

		URLBuilder urlBuilder = new URLBuilder();
		// Same query as GetFacebookMail but with fields "email,name", so a successful reply fills
		// both keys in parameters.
		string url = urlBuilder.BuildURL( "/me", new Dictionary<object, object>
		                                         {
		                                             { "fields", "email,name" },
		                                             { "access_token", FB.AccessToken }
		                                         },
                                             WWW.EscapeURL );

		ApiCall( url, HttpMethod.GET, ApiCallback );
	}

    private void ApiCall(string query, HttpMethod method, FacebookDelegate callback)
    {
        // Sends the query through FB.API with no extra form data, and the reply always lands in
        // ApiCallback.
        FB.API( query, method, ApiCallback, (Dictionary<string, string>) null );
    }

    private void AppRequest(string message, string[] to = null, string filters = "", string[] excludeIds = null, int? maxRecipients = null, string data = "",
                                  string title = "", FacebookDelegate callback = null)
    {
        FB.AppRequest( message, to, filters, excludeIds, maxRecipients, data, title, callback );
    }
    
    /// <summary>
    /// Runs the same checks as LoginCallback, but a successful reply with no "cancelled" or "error"
    /// key is merged into parameters and its text added to LastResponse; login state is not
    /// touched.
    /// </summary>
    private void ApiCallback( FBResult result )
    {
        if( result != null )
        {
            IsLastError = !string.IsNullOrEmpty(result.Error);
            if( !IsLastError )
            {
                parameters = MiniJSON.JsonDecode(result.Text) as Dictionary<string, object>;

                object data = 0;
                if (parameters != null && parameters.TryGetValue("cancelled", out data))
                {
                    Logging.LogWarning("UserCancelled");
                }
                else if (parameters != null && parameters.TryGetValue("error", out data))
                {
                    IsLastError = true;
                    LastResponse = parameters["error"] as string;
                }
                else if( parameters != null )
                {
                    // Appends rather than replaces: after two successful calls LastResponse holds
                    // both reply texts back to back, after any earlier error text.
                    LastResponse = string.Format("{0}{1}", LastResponse, result.Text );
                    Dictionary<string, object> newParameters = MiniJSON.JsonDecode( result.Text ) as Dictionary<string, object>;
                    if( newParameters != null )
                    {
                        foreach( KeyValuePair<string, object> pair in newParameters )
                        {
                            parameters[pair.Key] = pair.Value;
                        }
                    }
                }
            }
            else
            {
                LastResponse = result.Error;
            }
        }
        OnRequestFinish();
    }
    #endregion

    private void OnRequestFinish()
    {
        Logging.Severity severity = Logging.Severity.Verbose;
        Logging.Level level = Logging.Level.Log;

        if (IsLastError)
        {
            severity = Logging.Severity.Severe;
            level = Logging.Level.Error;
        }
		// Logging happens only when a caller is waiting. The callback is copied and the slot
		// cleared before the call, so a callback that starts another request can store a new
		// callback without it being wiped afterwards.
		if( onFacebookAuthenticate != null )
		{
			Logging.DoLogSeverity(severity, level, "EldeZo.OnRequestFinish: {0}", LastResponse);
			OnFacebookAuthenticate onFacebookAuthenticateCopy = onFacebookAuthenticate;
			onFacebookAuthenticate = null;
			onFacebookAuthenticateCopy( this );
		}
    }
}

public class EldeZoData
{
    /// <summary>
    /// Copy constructor that takes the source's ID and token; the source must not be null.
    /// </summary>
    public EldeZoData(EldeZoData facebookData) : this(facebookData.UserId, facebookData.AccessToken)
    {

    }

    public EldeZoData(string userId, string accessToken)
    {
        Set(userId, accessToken);
    }

    public string UserId
    {
        get;
        private set;
    }

    public string AccessToken
    {
        get;
        private set;
    }

    public void Set(EldeZoData facebookData)
    {        
        Set(facebookData.UserId, facebookData.AccessToken);
    }

    public void Set(string userId, string accessToken)
    {
        UserId = userId;
        AccessToken = accessToken;
    }
}
