using UnityEngine;
using CyteTecPlatform;
using CyteTec;
using CyteTecGUI.Localization;
using System.Collections.Generic;

/// <summary>
/// Chat entry for the local player's own message, tinted by the type of chat it was posted in.
/// </summary>
public class ChatEntryMineBehaviour : MonoBehaviour {

	/// <summary>
	/// Date of creation
	/// </summary>
	private System.DateTime mCreationDate;

	/// <summary>
	/// The colors
	/// </summary>
	private SerializableColorDictionary colors;

	/// <summary>
	/// The labels.
	/// </summary>
	private UILabel timeLabel, messageLabel;

	/// <summary>
	/// The background sprite.
	/// </summary>
	private UISprite backgroundSprite;

	/// <summary>
	/// Crono
	/// </summary>
	private ChatCronoBehaviour crono;

	/// <summary>
	/// Prefab Instantiate
	/// </summary>
	/// <returns>The new.</returns>
	public static GameObject InstantiateNew(string message, GameObject chat){
		GameObject go = null;
		go = Instantiate(Resources.Load("Online/chatItemMine")) as GameObject;
		if(null!=go){

			ChatEntryMineBehaviour entry = go.GetComponent<ChatEntryMineBehaviour>();
			// Init runs right after instantiation, after Awake has resolved the labels and colour
			// table it uses.
			entry.Init(message, chat);
		}
		return go;
	}
	
	/// <summary>
	/// Awake method
	/// </summary>
	void Awake () {
		timeLabel = transform.Find("Time").GetComponent<UILabel>();
		messageLabel = transform.Find("Text").GetComponent<UILabel>();
		backgroundSprite = transform.Find("TextBody").GetComponent<UISprite>();
		colors = GetComponent<SerializableColorDictionary>();
		crono = gameObject.AddComponent<ChatCronoBehaviour>();

	}
	
		/// <summary>
		/// Init this instance.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="chat">Chat.</param>
		void Init(string message,GameObject chat){
	
			this.Message = message;
			CreationDate = System.DateTime.Now;
			ChatBehaviour chatComponent = chat.GetComponent<ChatBehaviour>();
			// The colour is looked up by the runtime class name of the chat component, so
			// subclasses need their own key.
			SetBackgroundColor(chatComponent.GetType());

	}
	
	/// <summary>
	/// Sets the message.
	/// </summary>
	/// <value>The message.</value>
	string Message { set{ messageLabel.text = value;} }
	
	/// <summary>
	/// Sets the creation date.
	/// </summary>
	/// <value>The creation date.</value>
	System.DateTime CreationDate { 
		get{
			return mCreationDate;
		}
		set{ 
			mCreationDate = value;
		}
	}
	
	/// <summary>
	/// Sets the color of the background.
	/// </summary>
	/// <value>The color of the background.</value>
	Color BackgroundColor{ set{
			backgroundSprite.color = value;} }

	
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start(){
		
		// Fills the label immediately; the timer would otherwise leave it blank for the first
		// minute.
		OnChatCronoTic(crono, 0.0f);
		crono.OnChatCronoTic += OnChatCronoTic;

	}
	/// <summary>
	/// Ons the chat crono tic.
	/// </summary>
	/// <param name="crono">Crono.</param>
	/// <param name="seconds">Seconds.</param>
	void OnChatCronoTic(ChatCronoBehaviour crono, float seconds){
		timeLabel.text = crono.ToStringMessage(seconds);

	}

	/// <summary>
	/// Sets the color of the background.
	/// </summary>
	/// <param name="chatType">Chat type.</param>
	void SetBackgroundColor(System.Type chatType){
			// Chat types with no entry in the colour table fall back to white.
			BackgroundColor = colors.Dictionary.ContainsKey(chatType.Name)?
				colors.Dictionary[chatType.Name]:Color.white;
	}
	

	int mSeconds = -1;
	

}
