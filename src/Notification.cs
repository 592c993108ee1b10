using System;
using System.Collections.Generic;

//Maneja las notificaciones que llegan por parametros del Server
public class Notification
{
    //Claves de los parametros de la notificacion
    private const string PARAMETER_ID = "id";
    private const string PARAMETER_TYPE = "type";
    private const string PARAMETER_CONTEXT = "context";
    private const string PARAMETER_CONTEXT_ACTION = "action";
	
    //Tipos de notificaciones
	public enum NotificationType
	{
		message = 0,
		confirmation = 1,
		action = 2
	}
	
    //Diferentes tipos de botones
	public enum NotificationAction
	{
		none = 0,
		sendmessage =1,
		gotoweb = 2,
		getreward = 3
	}
	
    //ID de la notificacion
	public int Id { get; private set; }

    //Tipo de la notificacion
	public NotificationType Type { get; private set; }

    //Accion que realiza la notificacion
	public NotificationAction Action { get; private set; }

    //Diccionario de contextos con las acciones de la notificacion
	public Dictionary<string,object> Context { get; private set; }

    //Recibe los diferentes parametros del servidor y parsea la notificacion
	public static Notification Parse(Dictionary<string, object> parameters)
	{
		Notification notification = null;
		
		// The id must be boxed as Int32; a long or a string id leaves it null and no notification
		// is created.
		int? id = (parameters.ContainsKey(PARAMETER_ID) && parameters[PARAMETER_ID] is Int32)? (Int32)parameters[PARAMETER_ID] : (int?)null ;
		
		string type = (parameters.ContainsKey(PARAMETER_TYPE)) ? (parameters[PARAMETER_TYPE] as string) : null ;
		
		// A missing context, or one that is not a dictionary, becomes an empty one.
		Dictionary<string,object> context = (parameters.ContainsKey(PARAMETER_CONTEXT) && parameters[PARAMETER_CONTEXT] is Dictionary<string,object>) ? (parameters[PARAMETER_CONTEXT] as Dictionary<string,object>) : (new Dictionary<string,object>());
		
		// Without both an id and a type, Parse returns null.
		bool consistentObject = id!=null && type !=null;
		
		if(consistentObject)
		{
			try
			{
				// The type string must match an enum name or digit string exactly; otherwise
				// no notification is created.
				NotificationType notificationType = (NotificationType)Enum.Parse(typeof(NotificationType), type);
				notification = new Notification(id.Value, notificationType, context);
			}
			catch (ArgumentException)
			{
				
			}
			
		}
		
		return notification;
	}

    //Constructor de las notificaciones , dependidendo del boton presionado se elige la accion a realizar
    private Notification(int id, NotificationType type, Dictionary<string, object> context)
	{
		Id = id;
		Type = type;
		Context = context;
		// A missing, non-string or unknown action leaves the action at none.
		Action = NotificationAction.none;
		
		string action = (context.ContainsKey(PARAMETER_CONTEXT_ACTION))? 
			(context[PARAMETER_CONTEXT_ACTION] as string): null ; 
		
		if(action != null)
		{
			try 
			{
				Action = (NotificationAction)Enum.Parse(typeof(NotificationAction), action);
			}
			catch (ArgumentException) 
			{
				
			}
		}
	}
}
