using UnityEngine;
using CyteTecPlatform;
using CyteTec;
using CyteTecGUI.Localization;

/// <summary>
/// Chat entry for a server event, with icon, title, message and a shop button that is shown only
/// for events from other games.
/// </summary>
public class ChatEntryEventBehaviour : MonoBehaviour {

	/// <summary>
	/// Date of creation
	/// </summary>
	private System.DateTime mCreationDate;


	/// <summary>
	/// The labels.
	/// </summary>
	private UILabel nameLabel, timeLabel, messageLabel, titleLabel;

	/// <summary>
	/// The icon texture.
	/// </summary>
	private UITexture iconTexture;

	/// <summary>
	/// To shop go
	/// </summary>
	private GameObject toShopGO;

	/// <summary>
	/// The Game item component
	/// </summary>
	private GameItem gameItem;

	/// <summary>
	/// Crono
	/// </summary>
	private ChatCronoBehaviour crono;

	/// <summary>
	/// Prefab Instantiate
	/// </summary>
	/// <returns>The new.</returns>
	public static GameObject InstantiateNew(string name, string message, string icon, string title, bool isThisGame,string shopUrl){
		GameObject go = null;
		// The prefab must carry this component, or the Init call below throws.
		go = Instantiate(Resources.Load("Online/chatItemEvent")) as GameObject;
		if(null!=go){

			ChatEntryEventBehaviour chat = go.GetComponent<ChatEntryEventBehaviour>();
			// Init runs right after instantiation, after Awake has resolved the child labels it
			// writes to.
			chat.Init(name,message,icon, title, isThisGame, shopUrl);
		}
		return go;
	}

	public float maxImagenWidth = 50.0f;
	public float maxImagenHeight = 50.0f;

	/// <summary>
	/// Awake method
	/// </summary>
	void Awake () {
		nameLabel = transform.Find("Name").GetComponent<UILabel>();
		timeLabel = transform.Find("Time").GetComponent<UILabel>();
		messageLabel = transform.Find("Text").GetComponent<UILabel>();
		titleLabel = transform.Find("Title").GetComponent<UILabel>();
		iconTexture = transform.Find ("Icon").GetComponent<UITexture> ();
		toShopGO = transform.Find ("buttonToGame").gameObject;
		gameItem = toShopGO.GetComponent<GameItem>();
		// Each entry owns its own timer, so its age counts from its own creation.
		crono = gameObject.AddComponent<ChatCronoBehaviour>();

	}
	
		/// <summary>
		/// Init this instance.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="message">Message.</param>
		/// <param name="icon">Icon url.</param>
		/// <param name="title">Title.</param>
		/// <param name="isThisGame">Whether the event belongs to this game.</param>
		/// <param name="shopUrl">Shop url.</param>
		void Init(string name, string message, string icon, string title, bool isThisGame, string shopUrl){
	
			this.Name = name;
			this.Message = message;
			CreationDate = System.DateTime.Now;
			Icon = icon;
			Title = title;
			IsThisGame = isThisGame;

			// The URL is stored even when the shop button is hidden.
			ShopUrl = shopUrl;

	}

	
	/// <summary>
	/// Sets the name.
	/// </summary>
	/// <value>The name.</value>
	string Name { set{ nameLabel.text = value;} }
	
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
	/// Sets the icon.
	/// </summary>
	/// <value>The icon.</value>
	string Icon { set{
			
			// The texture loads asynchronously, so the callback may run after this entry is gone.
			Texture2DCached.NewInstance(null, true).CacheUrl(value, 
			                                                 new System.Action<Texture>(
				(texture)=> {
				// Skipped when the entry is destroyed before the icon arrives.
				if(null==this){
					return;
				}
				iconTexture.mainTexture = texture;
				if(null!=texture){
					// Shrinks only, never enlarges, keeping aspect ratio. Example: a 100x40
					// texture gets scale 0.5 and becomes 50x20; a 30x30 texture stays 30x30.
					float wR=texture.width>maxImagenWidth?maxImagenWidth/texture.width:1.0f;
					float hR=texture.height>maxImagenHeight?maxImagenHeight/texture.height:1.0f;
					float scale = System.Math.Min(wR,hR);
					iconTexture.transform.localScale = new Vector2(texture.width*scale,texture.height*scale);
					// The icon is enabled only once a texture has arrived; a null texture leaves
					// it as the prefab set it.
					iconTexture.enabled = true;

				}
				return;
			}));
		} }
	
	
	/// <summary>
	/// Sets the title.
	/// </summary>
	/// <value>The title.</value>
	string Title { set{ titleLabel.text = value;} }
	
	/// <summary>
	/// Sets whether the event belongs to this game.
	/// </summary>
	/// <value>True when the event belongs to this game.</value>
	bool IsThisGame { set{ toShopGO.SetActive(!value);} }
	
	/// <summary>
	/// Sets the shop url.
	/// </summary>
	/// <value>The shop url.</value>
	string ShopUrl { set{ gameItem.URL = value;} }

	
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start(){
		
		// Fills the label as "less than one minute" right away, before the first tic arrives a
		// minute later.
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

	int mSeconds = -1;
	

}
