using UnityEngine;

/// <summary>
/// Escucha al NetStateChecker de escena y ajusta su frecuencia de comprobación según el estado de la red
/// (checkFrequencySecondsKO mientras no sea ok, la frecuencia original cuando lo sea).
/// </summary>
public class NetStateListener : MonoBehaviour
{
    public delegate void OnNetStateChange(NetStateListener listener);

    public static OnNetStateChange onNetStateChange;

    public float checkFrequencySecondsKO;

    private NetStateChecker netStateChecker;

    public float checkFrequencySecondsDefault;

    public bool Ok { get; private set; }

    // --- Ciclo de vida ---

    private void Awake()
    {
        // Deferred subscription covers the case where this Awake runs before NetStateChecker's
        // Awake.
        if (NetStateChecker.Instance == null)
        {
            NetStateChecker.onSingletoneInstance += OnNetStateCheckerInstanced;
        }
        else
        {
            this.StartListening(NetStateChecker.Instance);
        }
    }

    private void OnNetStateCheckerInstanced(NetStateChecker instance)
    {
        // Unsubscribes at once so a later instance does not trigger a second StartListening.
        NetStateChecker.onSingletoneInstance -= OnNetStateCheckerInstanced;
        this.StartListening(instance);
    }

    private void StartListening(NetStateChecker netStateChecker)
    {
        this.netStateChecker = netStateChecker;

        if (this.netStateChecker != null)
        {
            // Cacheamos la frecuencia de chequeo solicitada
            this.checkFrequencySecondsDefault = this.netStateChecker.CheckFrequencySeconds;

            this.netStateChecker.onNetStateCheckEnds += OnNetStateChanges;
        }
    }

    /// Actualiza el estado y la frecuencia de comprobación; notifica a onNetStateChange si el estado cambia.
    private void OnNetStateChanges(NetStateCheckerResponse response)
    {
        Logging.LogVerbose("{0}", response);

        if (this.netStateChecker != null)
        {
            // Ok starts as false, so a first successful response counts as a change and notifies,
            // while a first failure does not.
            bool stateChange = (this.Ok != response.Ok);

            this.Ok = response.Ok;
 
            // Ok|!Ok
            this.netStateChecker.CheckFrequencySeconds = !this.Ok && this.checkFrequencySecondsKO > 0 ?
                this.checkFrequencySecondsKO : this.checkFrequencySecondsDefault;

            if(stateChange && NetStateListener.onNetStateChange != null)
            {
                NetStateListener.onNetStateChange(this);
            }
        }
    }
}
