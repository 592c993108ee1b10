/*
 * Runs a single persistent backend connection for the game and sends signed requests through it.
 * Init passes the protocol parameters on and sets INITED; Update then drives the handshake,
 * retries after failures and pings after idle time, and every change of State is reported through
 * onBackendStateChange. InvokeBackend and the internal hello and ping calls all go through Call.
 * Call builds the URL, issues the web request and turns transport, empty-body and JSON failures
 * into the same result shape the server uses, so ResultIsError can read either. The registration
 * queries are answered by the assigned Registar.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class Backend : MonoBehaviour, IRegistar
{
    private const string GAMEOBJECT_INSTANCE = "_BACKEND_";

    /// <summary>
    /// Raised only by the State setter, after the new value is stored, and given the state that was
    /// left.
    /// </summary>
    public static OnBackendStateChange onBackendStateChange;
    
    private static Backend INSTANCE;

    public const string VERSION = "2.1";
    
    private static bool instanciated = false;

    [System.ObsoleteAttribute("Errors are returned in BackendResponse")]
    public string lastError { get; private set; }

    public BackendProtocolType protocolType;
    /// <summary>
    /// connectionTries counts hello attempts since the last INITED; TrySeconds adds up time spent
    /// in CONNECTION_TRY and CONNECTING; idleSeconds grows while CONNECTED and is reset by every
    /// request.
    /// </summary>
    public int connectionTries = 0;
    public float TrySeconds = 0;
    public float idleSeconds = 0;
    /// <summary>
    /// Created in Awake from protocolType; Init(parameters), timestampDiff, signing and the hello
    /// and ping exchanges all use it, so they need Awake to have run first.
    /// </summary>
    private IBackendProtocol protocol;
    public BackendState state = BackendState.DEFAULT;
    /// <summary>
    /// Seconds left before the next hello; one is sent only once this drops below zero, and a
    /// failure reloads it from retrySeconds.
    /// </summary>
    public float retryIn = 0;
    public float retrySeconds = 1;
    /// <summary>
    /// After this many seconds without any request while CONNECTED, Update sends a ping.
    /// </summary>
    public float maxIdleSeconds = 60;
    /// <summary>
    /// Added to each request as "version" unless the caller already supplied one.
    /// </summary>
    public string version = VERSION;

    private Backend()
    {
    }

    public static Backend instance
    {
        get
        {
            INSTANCE = SingletoneUnity.Instantiate<Backend>(INSTANCE, GAMEOBJECT_INSTANCE);
            return INSTANCE;
        }
    }

    public IRegistar Registar{ get; set; }

    public enum BackendState
    {
        DEFAULT,
        INITED,
        CONNECTING,
        CONNECTION_FAILED,
        CONNECTION_TRY,
        CONNECTED
    }

    public long timestampDiff {
        get {
            return protocol.GetTimestampDiff();
        }
    }

    public BackendState State
    {
        get
        {
            return this.state;
        }
        private set
        {
            // Assigning the current state again does nothing, so listeners see only real
            // transitions.
            if (this.state != value)
            {
                BackendState previousState = this.state;
                this.state = value;
                if (onBackendStateChange != null)
                    onBackendStateChange.Invoke(this, previousState);
            }
        }
    }

    public void Reset()
    {
        State = BackendState.DEFAULT;
    }

    public void Init()
    {
        State = BackendState.INITED;
    }

    [System.ObsoleteAttribute("Use Init(IDictionary parameters)")]
    public void Init(BackendInitData initData)
    {
        Init();
    }

    /// <summary>
    /// Parameters reach the protocol before the state changes, so the attempt started on the next
    /// Update already uses them.
    /// </summary>
    public void Init(IDictionary<string, object> parameters)
    {
        protocol.Init(parameters);
        Init();
    }

    void Awake()
    {
        // destroy duplicate instances of the singletone
        Backend existingInstance = SingletoneUnity.Instantiate<Backend>(this);
        // Keeps this object only when no singleton is recorded yet and the helper returns nothing
        // or this object; it then creates the protocol and survives scene loads. Any other copy
        // destroys its whole game object at once.
        if (null == INSTANCE)
        {
            if ((existingInstance == null) || (this == existingInstance))
            {
                INSTANCE = this;
                protocol = BackendProtocolFactory.NewInstance(protocolType);
                DontDestroyOnLoad(gameObject);
            }
            else
                DestroyImmediate(gameObject);
        }
        else
            DestroyImmediate(gameObject);
    }

    void Update()
    {
        // Do not remove these 'break's
        //
        // These are part of the state mechanism anda do not indicate the absence of processing code
        //
        switch(State)
        {
        case BackendState.DEFAULT: break;
        // A fresh start: counters are cleared and the first attempt happens on a later frame.
        case BackendState.INITED:
            TrySeconds = 0;
            connectionTries = 0;
            State = BackendState.CONNECTION_TRY;
            break;
        case BackendState.CONNECTION_TRY:
            // retryIn starts at 0, so the first attempt waits one frame of countdown; after a
            // failure with retrySeconds 1, about one second of frames passes before it turns
            // negative and the next hello is sent.
            if (retryIn < 0)
            {
                ++connectionTries;
                // Switching to CONNECTING before the request starts keeps later frames from
                // sending a second hello while this one is pending.
                State = BackendState.CONNECTING;
                StartCoroutine(Call(protocol.GetParametersHello(), delegate (BackendResponse response){
                    if (protocol.HelloResponded(response))
                    {
                        idleSeconds = 0;
                        State = BackendState.CONNECTED;
                    }
                    else
                        State = BackendState.CONNECTION_FAILED;
                }));
            }
            else
                retryIn -= Time.deltaTime; // Retry scheduled
            TrySeconds += Time.deltaTime;
            break;
        case BackendState.CONNECTING:
            TrySeconds += Time.deltaTime;
            break;
        // Only schedules the delay; the retry itself happens in CONNECTION_TRY.
        case BackendState.CONNECTION_FAILED:
            retryIn = retrySeconds;
            State = BackendState.CONNECTION_TRY;
            break;
        case BackendState.CONNECTED:
            idleSeconds += Time.deltaTime;
            // Call sets idleSeconds to 0 as soon as it is invoked, so no second ping is sent on
            // the following frames while an answer is pending; with maxIdleSeconds 60, a ping goes
            // out after 60 seconds without requests.
            if (idleSeconds >= maxIdleSeconds)
            {
                StartCoroutine(Call(protocol.GetParametersPing(), delegate (BackendResponse response){
                    if (protocol.PingResponded(response))
                        idleSeconds = 0;
                    else
                        State = BackendState.INITED;
                }));
            }
            break;
        }
    }

    private string BuildURL(Dictionary<string,string> parameters)
    {
        if (parameters.ContainsKey("version") == false)
            parameters["version"] = version;
        string sign = protocol.Sign(parameters);
        return URLBuilder.BuildURLStatic(sign, parameters, delegate(string url){return WWW.EscapeURL(url);});
    }

    public delegate void OnBackendStateChange(Backend Backend, BackendState previousState);

    private void CallBackend(Dictionary<string,string> data, Action<BackendResponse> whenDone)
    {
        StartCoroutine(Call(data, delegate (BackendResponse result) {
            whenDone.Invoke(result);
        }));
    }

    /// <summary>
    /// Call contains no yield, so its body runs as soon as it is invoked, not when the coroutine
    /// starts: the idle timer is reset and the URL is built at once, and the enumerator from
    /// Web.YieldWWW is what StartCoroutine runs.
    /// </summary>
    private IEnumerator Call(Dictionary<string,string> data, Action<BackendResponse> whenDone)
    {
        idleSeconds = 0;
        BackendErrorsTypes? errorType = null;
        string errorMessage = null;
        string url = BuildURL(data);
        Dictionary<string, object> result = null;
        WWW www = new WWW(url);
        Web theWeb = new Web();
        return theWeb.YieldWWW(www, 
                               delegate (bool wwwOk, WWW wwwResponse) {
                if(wwwOk)
                {
                    string result64 = www.text;
                    if(!string.IsNullOrEmpty(result64))
                    {
                        // A body that MiniJSON cannot decode gives null and is reported as a UNITY
                        // error with the parse position.
                        result = (Dictionary<string,object>)MiniJSON.JsonDecode(result64);
                        if(result == null)
                        {
                            errorType = BackendErrorsTypes.UNITY;
                            errorMessage = string.Format("JSON error parsing at: {0}", MiniJSON.GetLastErrorIndex());
                        }
                    }
                    else
                    {
                        errorType = BackendErrorsTypes.EMPTY_RESPONSE;
                    }
                }
                else // No connection
                {
                    errorType = BackendErrorsTypes.NO_CONNECTION;
                }
                Dictionary<string,object> context = new Dictionary<string, object>();
                if(errorType != null)
                {
                    var backendesctorError = BackendErrorsEnum.GetErrorEnum(errorType.Value);
                    var sampleResult = new Dictionary<string, object>{
                        {"code", backendesctorError.code},
                        {"type", backendesctorError.type},
                        {"message", string.IsNullOrEmpty(errorMessage)? backendesctorError.message: errorMessage}
                    };
                    // Same shape as a server failure: result false plus a message dictionary
                    // holding code, type and message, so ResultIsError takes its dictionary
                    // branch.
                    result = new Dictionary<string, object>{
                        {"result", false},
                        {"message", sampleResult}
                    };
                    // Losing the connection while CONNECTED drops back to INITED so Update
                    // reconnects; the request object is kept in the error context.
                    if(errorType == BackendErrorsTypes.NO_CONNECTION)
                    {
                        context.Add("www", www);
                        if(State == BackendState.CONNECTED)
                            State = BackendState.INITED;
                            
                    }
                    
                }
                Logging.LogDebug("{0}=>{1}", url, MiniJSON.JsonEncode(result));

                BackendError error = ResultIsError(result, context);
                BackendResponse response = new BackendResponse(result, error);
                whenDone.Invoke(response);
            }
        );
    }

    /// <summary>
    /// Returns null only when "result" reads as true, with false as the fallback; otherwise builds
    /// an error from the payload.
    /// </summary>
    private BackendError ResultIsError(Dictionary<string, object> result, Dictionary<string,object> context = null)
    {
        BackendError errorAux = null;
        bool backendResult = SecureDictionaryAccesor.GetValue<bool>(result, "result", false);
        if (backendResult == false)
        {
            errorAux = new BackendError();
            object obj = SecureDictionaryAccesor.GetValueRaw(result, "message", null);
            // A string message means code, type and message sit at the top level, so the whole
            // result is passed; a dictionary message carries them itself; anything else becomes an
            // error with only a message naming the raw result.
            if (obj is string)
            {
                errorAux.Set(result, context);
            }
            else if(obj is Dictionary<string, object>)
            {
                errorAux.Set((Dictionary<string, object>)obj, context);
            }
            else
            {
                errorAux.Set(new Dictionary<string, object>{{"message", string.Format("Malformed backend error:  {0}", result==null?"null":result.ToString())}}, context);
            }

            lastError = string.Format("{0}({1}): {2}",
                errorAux.type, errorAux.code, errorAux.message);
        }
        return errorAux;
    }

    /// <summary>
    /// Public entry for requests; done runs from the coroutine when the request finishes, and each
    /// call resets the idle timer, which postpones pings.
    /// </summary>
    public void InvokeBackend(
        Dictionary<string, string> arguments, 
        Action <BackendResponse> done)
    {
        CallBackend(arguments, delegate(BackendResponse  result) {
            done.Invoke(result);
        });
    }

    public bool IsSolitary()
    {
        return (Registar != null) && Registar.IsSolitary();
    }

    public bool IsRegisterBy(RegisterType register)
    {
        return (Registar != null) && Registar.IsRegisterBy(register);
    }

    public bool IsAnonymous()
    {
        return !IsRegistrant();
    }

    /// <summary>
    /// A solitary user never counts as registrant; otherwise the loop stops at the first
    /// RegisterType the Registar reports. With no Registar every check is false, so the user counts
    /// as anonymous.
    /// </summary>
    public bool IsRegistrant()
    {
        bool result = false;
        if (!IsSolitary())
        {
            IEnumerator enumerator = System.Enum.GetValues(typeof(RegisterType)).GetEnumerator();
            while ((enumerator.MoveNext()) && (!result))
            {
                RegisterType key = (RegisterType)enumerator.Current;
                result = IsRegisterBy(key);
            }
        }
        return result;
    }

    /// <summary>
    /// True only when every RegisterType is reported as registered; unlike IsRegistrant it does not
    /// consult IsSolitary.
    /// </summary>
    public bool IsTotal()
    {
        bool result = true;
        IEnumerator enumerator = System.Enum.GetValues(typeof(RegisterType)).GetEnumerator();
        while ((enumerator.MoveNext() == true) && (true == result))
        {
            RegisterType key = (RegisterType)enumerator.Current;
            result = IsRegisterBy(key);
        }
        return result;
    }
}
