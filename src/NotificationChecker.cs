using CyteTec.Concurrent;
using System;
using System.Collections.Generic;

//Componete que parsea las notifications que llegan del server
public class NotificationChecker : UTaskActionLoop
{
	
	private bool gettingNotifications = false;
	/// <summary>
	/// This holds the id of the last notification handled, so each request only asks for newer
	/// ones.
	/// </summary>
	private long sinceId = 0L;
	
	private NotificationDealer notificationDealer;

    //Se inicializa el Monobehaviour
	protected override void Init() 
	{
		notificationDealer = new NotificationDealer();
	}
	
    //Nos subcribimos 
	protected override void InitOnStart()
	{
		Account.onLoggedIn += onLogIn;
		Account.instance.onLoggedOut += onLogOut;
	}

    //Creamos la accion que se realizara
	protected override TaskAction GetAction()
	{
		return new TaskAction((Action<Dictionary<string,object>>)CheckForNotifications, null);
	}
	
    //Nos logeamos y obtenemos las notificaciones
	private void onLogIn(object sender , EventArgs args)
	{
		// On every login the cursor is reset and a new check starts right away, so earlier
		// notifications are fetched again.
		gettingNotifications = false;
		sinceId = 0L;
		
		CheckForNotifications();
	}

    //Log out
	private void onLogOut(object sender , EventArgs args)
	{
	}

    //Metodo que verifica si hay nuevas notificaions
	private void CheckForNotifications()
	{
		int useridInt = Account.instance.useridInt;

        // A check is skipped while the user id is -1 or a request is still pending, so polls never
        // overlap.
        if (useridInt != Account.USERID_NOLOGID && !gettingNotifications)
        {
            gettingNotifications = true;

            BackendMethods.NotificationsGet(useridInt, Config.instance.COMMUNITY, sinceId, "", delegate(bool ok, BackendResponse response, List<BackendNotification> notifications)
            {

                // This assumes notifications arrive in ascending order, because the last one sets
                // sinceId; a null list would throw before the flag is cleared, and then no further
                // checks run.
                foreach(BackendNotification notif in notifications)
                {
                    sinceId = notif.Id;
                    notificationDealer.DealWithNotification(notif);
                }

                gettingNotifications = false;
                return;
            });
        }
	}

    //Verificamos si hay nuevas notificaciones , y decimos que que se esta agregando una nueva tarea a la cola
    private void CheckForNotifications(Dictionary<string, object> parameters)
    {
        CheckForNotifications();
        // This runs on every loop tick, whether or not a request was actually sent.
        taskQueue.taskQueue.TaskMessageBroadcast(this, TaskQueueEventArgs.Empty);
    }
}
