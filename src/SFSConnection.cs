using System;
using UnityEngine;

//Monobehaviour que escucha los eventos de desconeccion y reconeccion del servidor de juegos
public class SFSConnection : MonoBehaviour
{
	public static Action<bool> onConnectionUpdated;
	private SFS sfsClient;

	void Start()
	{
        //Nos suscribirmos a los eventos de cambios de estado de la base para verificar si puede hacer la reconecion
        StartGameManagerBehaviour.instance.onStateChanged += OnAccountStateChanged;

		SfsClient.onSFSStateChanged += OnSFSStateChanged;

		SfsClient.onLoginError += OnLoginError;
	}

	void OnDestroy()
	{
        //Nos desuscribimos a los eventos de cambios de estado de la base
        StartGameManagerBehaviour.instance.onStateChanged -= OnAccountStateChanged;

		SfsClient.onSFSStateChanged -= OnSFSStateChanged;

		SfsClient.onLoginError -= OnLoginError;
	}

    //Cuando la base de actualiza y es cargada correctamente , reconectamos al sistema de juegos
    private void OnAccountStateChanged(StartGameManagerBehaviour.AccountState before, StartGameManagerBehaviour.AccountState after)
    {
        // This only reconnects when account loading succeeds while the client is disconnected, so
        // later state changes do not open a second connection.
        if (after == StartGameManagerBehaviour.AccountState.LOADING_SUCCESFUL && SfsClient.IsConnected == false)
        {
            var address = Config.instance.SERVER_NAME;
            var port = Config.instance.SERVER_PORT;
            var protocol = Config.instance.SERVER_PROTOCOL;

            // For any other protocol value, SFSInit is skipped but the connect attempt still runs.
            switch (protocol)
            {
                case SFSProtocol.direct:
                    SfsClient.SFSInit(address, port, false);
                    break;
                case SFSProtocol.dns:
                    SfsClient.SFSInit(address, false);
                    break;
            }

            //Intentamos conectarnos
            Account.instance.ConnectToSFS();
        }
    }

    //Obtenemos el componente SFS
	private SFS SfsClient
	{
		get
		{
			// The component is looked up lazily and cached; it stays null while the persistent
			// object does not exist, and every use of it would then fail.
			if (sfsClient == null && PerpetuousObjectBehaviour.Instance != null)
				sfsClient = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();

			return sfsClient;
		}
	}

    //Obtenemos el estado de conecion al sistema de juegos
	private bool ConnectedSFS { get { return SfsClient.State == SFS.SFSState.JOINED; } }
	//If we haven't Joined Lobby we do (must be better to manage states before and keep to join in sfsClient)
	private void OnSFSStateChanged(SFS sfs, SFS.SFSState previousState)
	{
        //Nos unimos a Lobby
		if (sfs.State == SFS.SFSState.LOGGED && previousState != SFS.SFSState.JOINED)
		{
			// This uses the cached field directly, so it relies on SfsClient having been read
			// before, which Start already does.
			sfsClient.JoinLobby(null);
		}

        //Actualizamos el evento de conexion
        if (onConnectionUpdated != null)
        {
            // Listeners receive true only once the lobby has been joined, not when the user has
            // merely logged in.
            onConnectionUpdated(ConnectedSFS);
        }
	}

    //Si el usuario se reconecto pero ya habia un logeado , se muestra un mensaje indicando
    private void OnLoginError(object _sender, SFSArgs e)
    {
        // The cast to short throws if errorCode is missing or boxed as another type.
        short errorCode = (short)e.args["errorCode"];

        if (errorCode == 6)
        {
            ShowMessageError();
        }
    }

    //Muestra el mensaje de error
    private void ShowMessageError()
    {
        MessagePopupPredefined.ShowUserAlreadyLogged((MessagePopupActions action) =>
                    {
                        if (Application.isWebPlayer == false)
                        {
                            StartGameManagerBehaviour.instance.Logout();
                            MenuControllerBehaviour.instance.PreloginMenu();
                        }
                        else
                        {
                            // On the web player the popup shows again every time it is closed, so
                            // the user cannot continue past it.
                            ShowMessageError();
                        }
                    });
    }
}
