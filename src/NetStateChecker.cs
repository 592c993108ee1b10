using System.Collections;
using UnityEngine;

/// <summary>
/// Proporciona una referencia a la utilidad NetStateChecker empleable en escena (colocada en la escena). 
/// Permite comunicar a sus listeners cuando se finaliza la comprobación de estado.
/// </summary>
public class NetStateChecker : MonoBehaviour
{
    // --- NetStateCheckerRequest ---

    /// Tiempo a partir del cual se solicita el ping, comportamiento principal de NetStateChecker.
    private float lastCheckSecondsAgo;

    /// Segundos máximos que se esperará a obtener la respuesta del ping.
    public float PingMaxSeconds = 2.0f;
    /// Ip objetivo del ping. Indique su direción IP u otra válida de la red que quiera comprobar.
    public string Ip;
    /// Frecuencia de comprobación del estado de la red. Empleado cuando Check es verdadero
    public float CheckFrequencySeconds = 60;
    /// Comenzar, o no, la comprobación desde el principio.
    public bool CheckAtStart = true;
    /// Iniciar, o no, la búsqueda del estado de la red.
    public bool Check = true;
    /// Forzar la ejecución de la comprobación del estado de la red en este frame.
    public bool CheckNow;

    // --- Eventos ---

    public delegate void OnNetStateCheckEnds(NetStateCheckerResponse response);

    /// Respuesta de la consulta del estado de la red. 
    /// Se emplea al finalizar la comprobación (debería ser siempre, aunque puede no incluir el estado deseado si el ping expira por timeout).
    public OnNetStateCheckEnds onNetStateCheckEnds;


    // --- instance, una instancia singletone de este tipo ---

    /// Delegado para <see cref="SingletoneDelegates.OnSingletoneInstance"/>
    public static SingletoneDelegates.OnSingletoneInstance<NetStateChecker> onSingletoneInstance;

    /// Controlador singletone de este tipo en escena
    public static NetStateChecker Instance;
    

    // --- Ciclo de vida ---

    private void Awake()
    {
        // Siempre se crean instancias sigletone, independendientemente de que se empleen en escena o no.
        if(NetStateChecker.Instance == null)
        {
            NetStateChecker.Instance = this;
            // float.MaxValue makes the first Update fire a check at once; zero waits a full
            // CheckFrequencySeconds.
            this.lastCheckSecondsAgo = this.CheckAtStart ? float.MaxValue : 0;

            // Lets listeners that woke up before this instance existed subscribe now; later
            // instances are ignored and never announced.
            if(NetStateChecker.onSingletoneInstance != null)
            {
                NetStateChecker.onSingletoneInstance.Invoke(this);
            }
        }
    }

    private void Update()
    {
        // With Check off or Ip empty the timer stops counting, so re-enabling resumes from the
        // elapsed time it had reached.
        if (this.Check && !string.IsNullOrEmpty(this.Ip))
        {
            if (this.CheckNow || this.lastCheckSecondsAgo >= this.CheckFrequencySeconds)
            {
                this.CheckNow = false;
                // Resetting before the coroutine starts means each interval is measured from when
                // the ping began, not from when it ended; overlapping pings are possible if
                // CheckFrequencySeconds is shorter than PingMaxSeconds.
                this.lastCheckSecondsAgo = 0;

                this.StartCoroutine(this.NetStateRequestCoroutine(new NetStateCheckerRequest(
                    UnityEngine.Time.time, new Ping(this.Ip))));
            }
            else
            {
                // Time only accumulates on frames without a check, so the frame that launches a
                // ping adds no time.
                this.lastCheckSecondsAgo += UnityEngine.Time.deltaTime;
            }
        }
    }

    /// Obtiene el estado del ping a la dirección parametrizada
    /// Esta coroutina aborta si la resolución del ping demora más del tiempo aceptado PingMaxSeconds
    private IEnumerator NetStateRequestCoroutine(NetStateCheckerRequest request)
    {
        Logging.LogDebug("NetStateCheckerRequest({0})", request);

        Ping ping = request.ping;
        float coroutineSeconds = 0;

        for(;;)
        {
            // Waiting comes first, so a ping is never reported in the same frame it was created.
            yield return new WaitForEndOfFrame();

            if (ping.isDone || coroutineSeconds > this.PingMaxSeconds)
            {
                // Ping finalizado o tiempo máximo alcanzado
                break;
            }

            // The elapsed time is approximate, taken from frame deltaTime; with PingMaxSeconds 2
            // and 0.5 s frames, the loop exits once the sum passes 2.
            coroutineSeconds += UnityEngine.Time.deltaTime;
        }

        // A timeout leaves coroutineSeconds above PingMaxSeconds, so ok is false; a ping finishing
        // at exactly PingMaxSeconds also counts as failed. isDone alone does not mean the host
        // answered.
        bool ok = coroutineSeconds < this.PingMaxSeconds;
        Logging.LogVerbose("NetStateCheckerRequest({0}): ok={1}", request, ok);

        // Invoque a OnNetStateCheckEnds proporcionando la respuesta
        if (this.onNetStateCheckEnds != null)
        {
            // Every listener receives exactly one response per request, whether it succeeded or
            // timed out.
            this.onNetStateCheckEnds(new NetStateCheckerResponse(ok, request));
        }
    }
}
