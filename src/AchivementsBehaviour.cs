/*
 * Builds and drives an achievements screen with two tabs: the player's own achievements and their
 * friends' achievements. Awake makes this component a singleton and creates one row per backend
 * "achievement" object under the own grid, remembering each row's id in achievementToId. Each time
 * the screen is enabled, those rows are re-tinted by whether the account owns the achievement, and
 * the own tab is shown. The friends tab clears its grid, asks the account for its friend ids, and
 * adds one friend block per friend whose info loads, listing only the achievements that friend
 * owns. Both tabs are switched by toggling the tab buttons' BackgroundOn/BackgroundOff children
 * along with the roots and grid rows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class AchivementsBehaviour : MonoBehaviour
{
	// Reference Objects
    private Transform ownAchievements;
    /// <summary>
    /// Child transforms looked up by path in Awake; every later method assumes these lookups
    /// succeeded.
    /// </summary>
    private Transform ownAchievementsGrid;
    private Transform ownAchievementButton;

    private Transform friendsAchievements;
    private Transform friendsAchievementGrid;
    private Transform friendsAchievementButton;

    // public property
    public float maxImagenWidth;
	/// <summary>
	/// These three public values are not read anywhere in this class.
	/// </summary>
	public float maxImagenHeight;
    public float achievementSize;

    public static AchivementsBehaviour instance { get { return _instance; } }
    /// <summary>
    /// Set only at the end of Awake, so the first instance to finish Awake wins.
    /// </summary>
    private static AchivementsBehaviour _instance;
    /// <summary>
    /// Maps each row created under the own grid to its backend achievement id; LoadSelfAchievements
    /// reads this for every grid child.
    /// </summary>
    private Dictionary<Transform, int> achievementToId; 

    void Update() {
        // The Escape key quits the application while this screen is active.
        if(UnityEngine.Input.GetKeyDown(KeyCode.Escape)) {
            UnityEngine.Application.Quit();
        }
    }

    void Awake()
    {
        // A second instance destroys its whole GameObject and skips setup, leaving the first
        // instance as the only one.
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            ownAchievements = transform.FindChild("Own Root");
            ownAchievementsGrid = transform.FindChild("Own Root/OwnClippingPanel/Grid");
            ownAchievementButton = transform.FindChild("FramePanel/Left Options/My Achivements");

            friendsAchievements = transform.FindChild("FriendsRoot");
            friendsAchievementGrid = transform.FindChild("FriendsRoot/FriendsClippingPanel/Grid");
            friendsAchievementButton = transform.FindChild("FramePanel/Left Options/Friends Achivements");

            achievementToId = new Dictionary<Transform, int>();

            Vector3 top = new Vector3(250f, -25f, 0);

            var achievements = GameInfo.instance.GameObjects.GetIdsByType("achievement");
            // One row is instantiated per achievement id that resolves to a backend object; ids
            // that resolve to null get no row.
            foreach (int a in achievements)
            {
                BackendGameObjectInfo backendObject = GameInfo.instance.GameObjects[a];
                if (backendObject != null)
                {
                    
                    GameObject loaded = Instantiate(Resources.Load("Achieve/Achivement")) as GameObject;
                    loaded.transform.parent = ownAchievementsGrid;
                    loaded.transform.localPosition = Vector3.zero;
                    loaded.transform.localRotation = Quaternion.identity;
                    loaded.transform.localScale = Vector3.one;

                    UISprite sprite = loaded.transform.FindChild("Icon").GetComponent<UISprite>();
                    // The icon sprite name comes straight from the backend object's "sprite"
                    // field.
                    sprite.spriteName = (string) backendObject["sprite"];

                    // El fondo se pone en blanco
                    UISprite background = loaded.transform.FindChild("IconBackground").GetComponent<UISprite>();
                    string colorAchievement = "FFFFFF";
                    // The "FFFFFF" string is read in the HEX_ARGB format, so own-tab rows all
                    // share this background colour. Friend rows instead take their colour from the
                    // backend "info" data.
                    background.color = ColourSerializer.Instance( ColourSerializer.ColourFormat.HEX_ARGB ).Deserialize(colorAchievement);

                    loaded.transform.parent = ownAchievementsGrid;

                    // Every row added to the own grid must be registered here, or
                    // LoadSelfAchievements will fail its dictionary lookup for that child.
                    achievementToId[loaded.transform] = backendObject.Id;
                }
            }

            // Created before _instance is assigned, so the lock in SetFriendAchievements has an
            // object whenever this instance is the active one.
            lockObject = new System.Object();

            _instance = this;
        }
    }
    

    /// <summary>
    /// Runs on every enable, so ownership tinting is refreshed each time the screen opens, and the
    /// screen always opens on the own tab.
    /// </summary>
    void OnEnable() {
        HUDBehaviour.instance.SetMiniprofileActive(false);
        HUDBehaviour.instance.SetSettingsActive(false);
        HUDBehaviour.instance.SetBackButtonActive(BackButtonType.Back, true);
        LoadSelfAchievements();
        OwnAchivements();
    }

    void FriendsAchivements()
    {
        // The waiting popup stays up until LoadFriendsAchievements calls back, and only then are
        // the tabs swapped.
        WaitingPopUpBehaviour.instance.Show(null);

        LoadFriendsAchievements(delegate() {

            WaitingPopUpBehaviour.instance.Hide(false);

            ownAchievementButton.FindChild("BackgroundOn").gameObject.SetActive(false);
            ownAchievementButton.FindChild("BackgroundOff").gameObject.SetActive(true);
            ownAchievements.gameObject.SetActive(false);
            SetActiveAchievementsGrid(ownAchievementsGrid, false);

            friendsAchievementButton.FindChild("BackgroundOn").gameObject.SetActive(true);
            friendsAchievementButton.FindChild("BackgroundOff").gameObject.SetActive(false);
            friendsAchievements.gameObject.SetActive(true);
            SetActiveAchievementsGrid(friendsAchievementGrid, true);
        });
    }

    /// <summary>
    /// This is the mirror of the friends swap but happens immediately, because the own rows are
    /// already built.
    /// </summary>
    void OwnAchivements()
    {
        ownAchievementButton.FindChild("BackgroundOn").gameObject.SetActive(true);
		ownAchievementButton.FindChild("BackgroundOff").gameObject.SetActive(false);
		ownAchievements.gameObject.SetActive(true);
		SetActiveAchievementsGrid(ownAchievementsGrid, true);

		friendsAchievementButton.FindChild("BackgroundOn").gameObject.SetActive(false);
		friendsAchievementButton.FindChild("BackgroundOff").gameObject.SetActive(true);
		friendsAchievements.gameObject.SetActive(false);
		SetActiveAchievementsGrid(friendsAchievementGrid, false);
    }

    void SetActiveAchievementsGrid( Transform typeAchievement, bool active)
    {
        // Activates or deactivates each direct child of the grid rather than the grid itself.
        for (int i = 0; i < typeAchievement.childCount; i++)
        {
            typeAchievement.GetChild(i).gameObject.SetActive(active);
        }
    }

    void LoadSelfAchievements()
    {
        // Opacidad de los achievements bloqueados
        float opacityLocked = 0.49411765f;

        // Counts the owned achievements; for example, owning 3 of 5 rows leaves it at 3. The total
        // is not used afterwards.
        int numLoadAchivements = 0;

        for (int i = 0; i < ownAchievementsGrid.GetChildCount() ; i++)
        {
            // Cojemos child
            Transform child = ownAchievementsGrid.GetChild(i);
            //Cogemos info de achivements
            int achievementId = achievementToId[child];
            // The indexer's result is null-checked below; a missing backend object leaves title
            // and description null.
            BackendGameObjectInfo backendObject = GameInfo.instance.GameObjects[achievementId];

            string description = null;
        	string title = null;
        	
			if (backendObject != null)
			{
                title = backendObject["name"] as string;
                description = backendObject["description"] as string;

				// An amount above zero marks the achievement as owned and gives full alpha on all
				// five widgets. Zero or less dims them all to opacityLocked.
				int numAchievement = Account.instance.GetUserObjectAmount(achievementId, -1);
			    if( numAchievement > 0 ) // se mira si estan adquiridos
				{	
                    child.FindChild("Icon").GetComponent<UISprite>().alpha = 1;
                    child.FindChild("IconBackground").GetComponent<UISprite>().alpha = 1;
                    child.FindChild("Info/Description").GetComponent<UILabel>().alpha = 1;
                    child.FindChild("Info/Background").GetComponent<UISprite>().alpha = 1;
                    child.FindChild("Info/Title").GetComponent<UILabel>().alpha = 1;
				  	numLoadAchivements++;
				}else
                {
                    // Se cambia la opacidad de los achivements
                    child.FindChild("Icon").GetComponent<UISprite>().alpha = opacityLocked;
                    child.FindChild("IconBackground").GetComponent<UISprite>().alpha = opacityLocked;
                    child.FindChild("Info/Description").GetComponent<UILabel>().alpha = opacityLocked;
                    child.FindChild("Info/Title").GetComponent<UILabel>().alpha = opacityLocked;
                    child.FindChild("Info/Background").GetComponent<UISprite>().alpha = opacityLocked;                    
                }

                // The icon is shrunk only when the backend object exists; rows without one still
                // get their labels set below.
                UISpriteUtil.ShrinkSprite(child.transform.Find("Icon").GetComponent<UISprite>());
			}
			// Se cargan con metadata
            child.FindChild("Info/Description").GetComponent<UILabel>().text = CyteTec.Localization.Localization.Localize(description);
			child.FindChild("Info/Title").GetComponent<UILabel>().text = CyteTec.Localization.Localization.Localize(title).ToUpper();
        }
    }

    void LoadFriendsAchievements(Action onDone)
    {
        // Unity's Destroy takes effect at the end of the frame, so the old friend blocks are still
        // children while the new request starts.
        foreach (Transform child in friendsAchievementGrid)
        {
            Destroy(child.gameObject);
        }

        bool hasFriends = false;
        Account.instance.GetFriends(delegate(List<int> idFriends, bool result) 
        {
            // When the request fails, or returns no ids, hasFriends stays false and the "No
            // Friends" label is shown.
            if (result == true)
            {
                foreach (int idFriend in idFriends)
                {
                    hasFriends = true;
                    UserInfo friendInfo = new UserInfo();
                    // Each friend's info is requested with this game name, the
                    // "experience_TriviaFun" key, the app id, and the "achievement" object type. A
                    // block is added only if the per-friend callback reports success.
                    friendInfo.LoadInfoAndObjects(idFriend, Config.instance.CONCRETE_GAME_NAME, "experience_TriviaFun", EldeZo.instance.AppId, "achievement", 1,
                        delegate( bool friendInfoOk)
                        {
                            if(friendInfoOk) {
                                SetFriendAchievements( friendInfo );
                            }
                        }, false);

                }
            }
            
            friendsAchievements.FindChild("No Friends").gameObject.SetActive(!hasFriends);
            // Called once, right after the friend loop, without waiting for the per-friend
            // callbacks. Blocks for friends whose info arrives later are added after the popup
            // hides.
            onDone();
        });
    }

    /// <summary>
    /// Shared by every SetFriendAchievements call, so the friend blocks built from separate
    /// callbacks are built one at a time.
    /// </summary>
    private System.Object lockObject; // Lock obj for synchronizing the friend achievements


    void SetFriendAchievements(UserInfo userInfo)
    {
        lock (lockObject) {
            GameObject friend = FriendRootBehaviour.NewInstance( userInfo );

		    friend.transform.parent = friendsAchievementGrid.transform;
		    friend.transform.localPosition = Vector3.zero;
		    friend.transform.localRotation = Quaternion.identity;
		    friend.transform.localScale = Vector3.one;

            List<int> achievementsToShow = new List<int>();

            var achievements = GameInfo.instance.GameObjects.GetIdsByType("achievement");
            foreach (int a in achievements) {

                // Keeps only the achievements whose amount for this friend is above zero; a friend
                // with none gets a block with an empty inner grid.
                if (userInfo.GetObjectAmount(a) > 0)
                {
                    achievementsToShow.Add(a);
                }
            }
            
            for (int j = 0; j < achievementsToShow.Count; j++)
            {
                var backendAchievement = GameInfo.instance.GameObjects[achievementsToShow[j]];

                GameObject achievement = Instantiate(Resources.Load("Achieve/FriendAchivement")) as GameObject;
                achievement.transform.parent = friend.transform.FindChild("Friend Achivements/Achivements Clipping Panel/Achivements Grid").transform;
                achievement.transform.localPosition = Vector3.zero;
                achievement.transform.localRotation = Quaternion.identity;
                achievement.transform.localScale = Vector3.one;

                achievement.transform.FindChild("Title/Label").GetComponent<UILabel>().text = CyteTec.Localization.Localization.Localize((string)backendAchievement["name"]);
                // The title colour is read from the backend "info" dictionary's "colour" entry,
                // parsed as HEX_ARGB.
                achievement.transform.FindChild("Title/Foreground").GetComponent<UISprite>().color = ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Deserialize((string)(((Dictionary<string, object>)backendAchievement["info"])["colour"])) ;

                UISprite sprite = achievement.transform.FindChild("Icon").GetComponent<UISprite>();
                sprite.spriteName = (string)backendAchievement["sprite"];
                UISpriteUtil.ShrinkSprite(sprite);

                // The friend's inner grid is asked to reposition after each added achievement, and
                // the outer grid once after the block is complete.
                achievement.transform.parent.GetComponent<UIGrid>().repositionNow = true;
            }

            friendsAchievementGrid.GetComponent<UIGrid>().repositionNow = true;
        }
    }
    
    // Del boton destroy
    public void RemoveFriend(GameObject obj)
    {
		// Rebuilds the whole friends list from scratch; the passed object is not used, and no tab
		// or popup change follows.
		LoadFriendsAchievements(delegate() {} );
    }

}
