using UnityEngine;
using CyteTecPlatform;
using CyteTec;
using CyteTecGUI.Localization;
using System.Collections.Generic;

/// <summary>
/// Chat entry for another player's message, showing avatar, country flag, level and a button that
/// targets the chat.
/// </summary>
public class ChatEntryTheirsBehaviour : MonoBehaviour {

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
	private UILabel timeLabel;
	private UILabel messageLabel;
	private UILabel titleLabel;
	private UILabel levelLabel;
	private UILocalize localizeComponent;

	/// <summary>
	/// The avatar texture.
	/// </summary>
	private UITexture avatarTexture;
	
	/// <summary>
	/// The flag texture.
	/// </summary>
	private UITexture flagTexture;

	/// <summary>
	/// The see button message.
	/// </summary>
	private UIButtonMessage buttonMessage;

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
	public static GameObject InstantiateNew(int userId, string name, int level, string message, string avatar, string country, GameObject chat){
		GameObject go = null;
		go = Instantiate(Resources.Load("Online/chatItemTheirs")) as GameObject;
		if(null!=go){

			ChatEntryTheirsBehaviour entry = go.GetComponent<ChatEntryTheirsBehaviour>();
			entry.Init(userId, name,level,message, avatar, country, chat);
		}
		return go;
	}

	public float maxImagenWidth = 50.0f;
	public float maxImagenHeight = 50.0f;

	/// <summary>
	/// Awake method
	/// </summary>
	void Awake () {
		timeLabel = transform.Find("Time").GetComponent<UILabel>();
		levelLabel = transform.Find("Level").GetComponent<UILabel>();
		// The level is written through the localisation parameters of the "Level" child rather
		// than its label text.
		localizeComponent = transform.Find("Level").GetComponent<UILocalize>();
		messageLabel = transform.Find("Text").GetComponent<UILabel>();
		titleLabel = transform.Find("Title").GetComponent<UILabel>();
		avatarTexture = transform.Find("Avatar").GetComponent<UITexture>();
		flagTexture = transform.Find("Flag").GetComponent<UITexture>();
		buttonMessage = transform.Find("SeeButton").GetComponent<UIButtonMessage>();
		backgroundSprite = transform.Find("TextBody").GetComponent<UISprite>();
		colors = GetComponent<SerializableColorDictionary>();
		crono = gameObject.AddComponent<ChatCronoBehaviour>();

	}

	int mUserId;
	public int UserId { 
		get{ return mUserId;} 
		private set{ mUserId = value;}
	}

	string mName;
			/// <summary>
		/// Init this instance.
		/// </summary>
		/// <param name="userId">User id.</param>
		/// <param name="name">Name.</param>
		/// <param name="level">Level.</param>
		/// <param name="message">Message.</param>
		/// <param name="avatar">Avatar url.</param>
		/// <param name="country">Country id.</param>
		/// <param name="chat">Chat.</param>
		void Init(int userId, string name, int level, string message, string avatar, string country, GameObject chat){
		UserId = userId;
			this.Name = name;
		this.Level = level;
			this.Message = message;
			CreationDate = System.DateTime.Now;
			Country = country;

			AvatarURL = avatar;
		
			// The see button sends its message to the chat object passed in.
			buttonMessage.target = chat;
		ChatBehaviour chatComponent = chat.GetComponent<ChatBehaviour>();
		// The colour is keyed by the runtime class name of the chat component; missing keys give
		// white.
		SetBackgroundColor(chatComponent.GetType());

	}

	
	/// <summary>
	/// Sets the name.
	/// </summary>
	/// <value>The name.</value>
	public string Name {
		get{ return mName;}
		set{ 
			mName = value;
			titleLabel.text = value;}
	}

	/// <summary>
	/// The level reaches the screen only as a parameter of the localised string.
	/// </summary>
	int Level { set{ localizeComponent.parameters = new string[]{value.ToString()}; } }
	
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
	/// Sets the avatar.
	/// </summary>
	/// <value>The avatar.</value>
	string AvatarURL { set{
	
			// The avatar loads asynchronously; the callback may fire after the entry is destroyed.
			Texture2DCached.NewInstance(null, true).CacheUrl(value, 
			                                                 new System.Action<Texture>(
				(texture)=> {
				// Skipped, as for the flag, when the entry is destroyed before the avatar arrives.
				if(null==this){
					return;
				}
				avatarTexture.mainTexture = texture;
				if(null!=texture){
					// Shrinks to fit within maxImagenWidth by maxImagenHeight keeping aspect
					// ratio, never enlarges. Example: 200x100 gives scale 0.25 and a 50x25 avatar.
					float wR=texture.width>maxImagenWidth?maxImagenWidth/texture.width:1.0f;
					float hR=texture.height>maxImagenHeight?maxImagenHeight/texture.height:1.0f;
					float scale = System.Math.Min(wR,hR);
					avatarTexture.transform.localScale = new Vector2(texture.width*scale,texture.height*scale);
					avatarTexture.enabled = true;
					
				}
				return;
			}));
		} }
	
	
	/// <summary>
	/// Sets the country.
	/// </summary>
	/// <value>The country id.</value>
	string Country{ set{ 
			string countryFlagUrl = Account.GetFlagUrl(value);
			Texture2DCached.NewInstance(null, true).CacheUrl(countryFlagUrl,
			                                       new System.Action<Texture>(
				(texture)=> {
				// Unity's overloaded null check on this skips the update when the entry has been
				// destroyed before the flag arrived.
				if(null!=texture && null!=this){
					flagTexture.mainTexture=texture;
					flagTexture.enabled=true;
				}
				return;
			}));
		}}



	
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

		// Shows the initial age text at once instead of waiting a minute for the first tic.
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
		BackgroundColor = colors.Dictionary.ContainsKey(chatType.Name)?
			colors.Dictionary[chatType.Name]:Color.white;
	}
	
	int mSeconds = -1;
	

}
