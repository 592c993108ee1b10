/*
 * A persistent singleton that sets up shared services at startup and records the first run of the
 * game. Awake keeps the first instance, indexes its Identificable components by id for
 * GetComponent(id) and destroys later copies. Start initialises Backend with host, port and domain
 * from ConfigAsset and applies a configured logging severity. OnGameLoaded, on the first run only,
 * stores the device id in PlayerPrefs and reports the install to the tracker server.
 */
using System.Collections.Generic;
using UnityEngine;
using CyteTec;
using CyteTec.Allatix;

public class PerpetuousObjectBehaviour : MonoBehaviour {

    private const string PREFSKEY_DEVICE_ID = "deviceId";

    private Dictionary<string, object> IntentificableComponents;

    private static PerpetuousObjectBehaviour instance;

    /// <summary>
    /// Referente único de identificación de un usuario en el referido, basandose en la información del juego, del usuario de backend y del dispositivo actual
    /// </summary>
    /// <value>The tracker referrer UID.</value>
    public string TrackerReferrerUID
    {
        get
        {
            // Joins game id, backend user id and device id with underscores; for example, game 12
            // and user 345 give "12_345_" followed by the device identifier.
            int gameID = (int)GameInfo.instance.GetGameValue("id", -1);
            int userID = Account.instance.useridInt;
            string deviceId = SystemInfo.deviceUniqueIdentifier;
            return string.Join("_", new string[] { gameID.ToString(), userID.ToString(), deviceId});
        }
    }

    public static PerpetuousObjectBehaviour Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Depends on the deviceId preference written by OnGameLoaded; an empty stored value also
    /// counts as a first run.
    /// </summary>
    public bool FirstExecution 
    {
        get {
            return string.IsNullOrEmpty(PlayerPrefs.GetString(PREFSKEY_DEVICE_ID));
        }
    }
    
    private void Awake()
    {
        // Dictionary.Add throws on duplicate keys, so two Identificable components with the same
        // id fail here.
        if (instance == null)
        {
            IntentificableComponents = new Dictionary<string, object>();
            //Registramos los componentes con identificador
            foreach(Component sc in GetComponents<Component>())
            {
                if(sc is Identificable)
                    IntentificableComponents.Add(((Identificable)sc).GetId(), sc);
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            // Destroy is deferred to the end of the frame; this copy never registers itself or its
            // components.
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        string url = ConfigAsset.Instance.GetValue<string> ("BackendURL");
        int port = ConfigAsset.Instance.GetValue<int> ("BackendPort");
        string domain = ConfigAsset.Instance.GetValue<string> ("BackendDomain");
        // Init hands these values to the backend protocol and sets INITED, so the handshake starts
        // on the backend's next Update.
        Backend.instance.Init(new Dictionary<string, object> {
            {BackendProtocolParameter.host.ToString(), url},
            {BackendProtocolParameter.port.ToString(), port},
            {BackendProtocolParameter.domain.ToString(), domain}
        });
        LoggingConfig lc = GetComponent<LoggingConfig>();
        if(lc != null)
        {
            string logseverity = ConfigAsset.Instance.GetValue<string> ("LoggingSeverity");
            if(!string.IsNullOrEmpty(logseverity))
            {
                lc.SetSeverity(logseverity);
            }
        }
    }
    /// <summary>
    /// Permite obtener los componentes con el metodo GetComponent con un id específico. ID estático.
    /// </summary>
    /// <returns>The component.</returns>
    /// <param name="id">Identifier.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public T GetComponent<T>(string id)
    {
        // A missing id gives default(T); a stored component of another type makes the cast throw.
        return IntentificableComponents.ContainsKey(id)? (T)IntentificableComponents[id]: default(T);
    }

    public void OnGameLoaded()
    {
        if(FirstExecution)
        {
            // If localInfo has no deviceId, an empty string is stored and FirstExecution stays
            // true, so the install report is sent again on the next load.
            string deviceId = SecureDictionaryAccesor.GetValue<string>(GameInfo.instance.localInfo, PREFSKEY_DEVICE_ID, string.Empty);
            PlayerPrefs.SetString(PREFSKEY_DEVICE_ID, deviceId);
            PlayerPrefs.Save();
            string pixelId = TrackerReferrer.Instance.GetPixelId();
            string url = TrackReferrerURLBuilder.GetFullURLInstallsStatic(
                new Dictionary<string, object>{{"id", pixelId}});
            Logging.LogDebug("Tracker url = {0}", url);
            WWW request = new WWW(url);
            // The tracker response is only logged; a failure is logged as a warning and not
            // retried.
            StartCoroutine(new Web().YieldWWW(request,
                                              (bool ok, WWW www) => {
                if(!ok)
                {
                    Logging.LogWarning("Conectint tracker server: {0}", www.error);
                    return;
                }
                Logging.LogDebug("Tracker server response: {0}", www.text);

            }));
        }
    }
}
