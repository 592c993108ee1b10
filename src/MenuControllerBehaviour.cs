/*
 * Runs menu, popup and level navigation as one persistent singleton built on three stacks. The
 * first stack holds popups as a list used as a stack, the second holds active menu GameObjects
 * found under configured roots, and the third holds entries for levels entered through
 * AvanceToScene. Entering a level saves the current menu names in a scene entry, clears the menu
 * stack and loads the level. GoBack unwinds in order: open popups first, then menus, then
 * BackToScene, which reloads the previous level and has LoadScene rebuild its menu stack from the
 * saved names. Awake must run before any other member, since it creates the collections and the
 * escape lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.obrevo.bellxata;
using com.valravo.threadHelp;

public class MenuControllerBehaviour : MonoBehaviour {
	/// <summary>
	/// History entry for one level change. previousScene is the level that was left, actualScene is
	/// the level entered, and menusStack holds the left level's menu names, bottom first. It is a
	/// value type, so changing a field of a Peek() result changes only a copy.
	/// </summary>
	public struct scene{
		public string previousScene;
		public string actualScene;
		public bool isLoading;
		public List<string> menusStack;
		public scene(string _previousScene, string _actualScene, List<string> _menusStack){
			isLoading = false;
			previousScene = _previousScene;
			actualScene = _actualScene;
			menusStack = _menusStack;
		}
	}

	/// <summary>
	/// Raised from OnLevelWasLoaded, which always passes null rather than a level name.
	/// </summary>
	public delegate void OnLevelLoaded (string levelName);

	public OnLevelLoaded onLevelLoaded;
	public string menusRootPath; 
	public string mainMenuName; 
	/// <summary>
	/// Transform paths searched in order by FindMenu. The first root that contains the requested
	/// child wins.
	/// </summary>
	public List<string> rootPaths;
    /// <summary>
    /// Maps a level name to the menu shown by default in that level. Used by FindMenu(null),
    /// LoadScene and ReloadSceneActual, which throw KeyNotFoundException for levels not listed
    /// here.
    /// </summary>
    private Dictionary<string, string> ReferencesSceneToMenu;
    const float INTERSTITIAL_ON_GOBACK = 0.25f;

	private IList<GameObject> popupsStack;
	private Stack<GameObject> menusStack;
	private Stack<scene> scenesStack;
	private object escapeActionLock;
	private System.Action escapeAction;
    /// <summary>
    /// Local z given to a popup when no active popup is below it. Each further popup goes 60 units
    /// lower.
    /// </summary>
    public float FirstPopupZ = -50;

	public bool IsThisMenuActual (string nameMenu) {
		return menusStack != null && menusStack.Count > 0 && menusStack.Peek () != null && menusStack.Peek ().name.Equals (nameMenu);
	}

    /// <summary>
    /// Name of the top menu, or an empty string when the menu stack is empty.
    /// </summary>
    public string CurrentMenuName
    {
        get
        {
            string retValue = string.Empty;
            if (menusStack.Count > 0)
            {
                retValue = menusStack.Peek().name;
            }
            return retValue;
        }
    }

	public GameObject menusRoot { 
		// Looked up with GameObject.Find on every access, so the root must be active when read.
		get { return GameObject.Find(menusRootPath); }
		private set {}
	}

	public GameObject GetRoot(string name)
	{
		return GameObject.Find (name);
	}

	public Stack<scene> ScenesStack{
		get{ return scenesStack;}
		private set{} 
	}

	/// <summary>
	/// Only one action is held at a time; a new registration replaces the previous one. The lock
	/// object is created in Awake.
	/// </summary>
	public void RegisterEscapeAction(System.Action action)
	{
		lock (escapeActionLock) {
			escapeAction = action;	
		}
	}

	public void UnregisterEscapeAction()
	{
		lock (escapeActionLock) {
			escapeAction = null;
		}
	}

	/// <summary>
	/// Escape is handled in priority order: the registered action, then the top popup, then
	/// quitting when only one menu and no scene history remain, otherwise GoBack. A popup is not
	/// closed while the progress HUD is visible, and popups whose parent is named WaitingPopUp stay
	/// open.
	/// </summary>
	void Update(){
		if(Input.GetKeyDown(KeyCode.Escape)) {
			lock(escapeActionLock)
			{
				if(escapeAction != null)
				{
					escapeAction();
				}
				else if(popupsStack.Count > 0)
				{
					bool isWaitingPopUp = false;
					lock (popupsStack) 
					{
						if (!ProgressHUD.instance.IsVisible)
						{
							// Names are compared case-insensitively by lowering both sides.
							if(popupsPeek().transform.gameObject.name.ToLower() == "NoTeamScreen".ToLower())
							{
								MenuControllerBehaviour.instance.ShowMainMenu();
							}
							else if(popupsPeek().transform.parent.gameObject.name.ToLower() != "WaitingPopUp".ToLower())
							{
								GameObject popupToClose = popupsPop();
								ClosePopupSafely(popupToClose);
							}
							else
								isWaitingPopUp = true;
						}
					}
				}
				else if(menusStack.Count == 1 && ScenesStack.Count == 0)
				{
					Application.Quit();
				}
				else
					GoBack();
			}
		}
	}

	private static MenuControllerBehaviour _instance;
	public static MenuControllerBehaviour instance { get { return _instance; } }

	/// <summary>
	/// The first instance keeps itself across level loads and builds all state. Any later copy is
	/// destroyed, so every static access reaches the first one.
	/// </summary>
	void Awake() {
		
		if (_instance == null) {
			_instance = this;
			DontDestroyOnLoad(gameObject);
			popupsStack = new List<GameObject> ();
			menusStack = new Stack<GameObject>();
			scenesStack = new Stack<scene>();
			escapeActionLock = new object ();
            ReferencesSceneToMenu = new Dictionary<string, string>();
            ReferencesSceneToMenu.Add("TrivialGamePlay", "MenuBuyBoletos");
            ReferencesSceneToMenu.Add("MenusScene", "MainMenu");
            ReferencesSceneToMenu.Add("ShopScene", "ShopAvatarMenu");
            ReferencesSceneToMenu.Add("TrophiesScene", "TrophiesMenu");
        } else if (_instance != this)
			Destroy(gameObject);
	}

	public void AvanceToSender(object sender){
		string menuName = ProcessMenuSender (sender);
		AvanceToMenu (menuName);
	}

	/// <summary>
	/// With pop set, the current top menu is dropped first, so the new menu replaces it rather than
	/// stacking on it. If the found menu is already on top it is only shown again, so repeating a
	/// call never pushes the same menu twice in a row.
	/// </summary>
	public void AvanceToMenu(string menuName, bool pop = false, System.Action onFinish = null){
		if (pop && menusStack.Count > 0)
			menusStack.Pop ();
		
		GameObject menu = FindMenu (menuName);
		if (menusStack.Count == 0 || menusStack.Peek () != menu) {
			menusStack.Push (menu);
			AvanceToMenuRoot (menu, onFinish);
		}else
			AvanceToMenuRoot (menusStack.Peek ());
	}

	public void AvanceToMenuWithDelay(string menuName, bool pop = false){
		StartCoroutine (_AvanceToMenuWithDelay (menuName, pop));
	}

	/// <summary>
	/// Leaves any pushed scene first, then polls every half second until loading ends, that is
	/// until the scene entry being left is popped. This keeps the menu from being pushed into the
	/// level being unloaded.
	/// </summary>
	public IEnumerator _AvanceToMenuWithDelay(string menuName, bool pop = false){
		
		if (ScenesStack.Count > 0) {
			GoBack();
		}
		
		while (Application.isLoadingLevel || (ScenesStack.Count > 0 && ScenesStack.Peek().isLoading)) {
			yield return new WaitForSeconds(0.5f);			
		}
		AvanceToMenu(menuName, pop);
	}

	/// <summary>
	/// Ready callback registered in ShowMenuRoot. It unregisters itself so it runs once per show,
	/// then forwards to the first IMenu component on the sender; without one it only hides the HUD.
	/// </summary>
	private void OnMenuReady(object sender, EventArgs args)
	{
		Component source = (sender as Component);
		if (source != null) {
			IMenu menu = null;
			foreach (Component c in source.GetComponents<Component>()) {
				if (c is IMenu) {
					menu = (c as IMenu);
					break;
				}
			}

			if (menu != null) {
				menu.UnregisterOnReady (OnMenuReady);
				menu.OnMenuReady ();
			} else
				ProgressHUD.instance.Hide ();
		}
	}
		
	/// <summary>
	/// Closes all popups before showing the menu. Only the first IMenu component found is used; a
	/// null root does nothing.
	/// </summary>
	private void AvanceToMenuRoot(GameObject menuRoot, System.Action onFinish = null){
		HideAllPopups ();
		if (menuRoot != null) {
			IMenu menu = null;
			foreach (Component c in menuRoot.GetComponents<Component>()) {
				if (c is IMenu) {
					menu = (c as IMenu);
					break;
				}
			}

			StartCoroutine(ShowMenuRoot (menuRoot, menu, onFinish));
			UserListener.LogScreen (menuRoot.name);
		}
	}

	public void AvanceToMenuInAnySceneSender(object sender){
		string sceneName = ProcessSceneSender (sender);
		string menuName = ProcessMenuSender (sender);

		AvanceToMenuInAnyScene (sceneName, menuName);
	}

	/// <summary>
	/// Within the current level only the menu changes, and only if it differs. Example: in
	/// MenusScene with MainMenu on top, asking for (MenusScene, MainMenu) does nothing; asking for
	/// ShopScene starts a level load through AvanceToMenuInOtherScene.
	/// </summary>
	public void AvanceToMenuInAnyScene(string sceneName, string menuName){
		string actualScene = Application.loadedLevelName;
		if (actualScene == sceneName && menuName != CurrentMenuName) {
			AvanceToMenu(menuName);
		}
		else if ((scenesStack.Count != 0 && sceneName != scenesStack.Peek ().actualScene) ||
			scenesStack.Count == 0 && menuName != CurrentMenuName) {
			AvanceToMenuInOtherScene (sceneName, menuName);
		}
	}

	public void AvanceToMenuInOtherSceneSender(object sender){
		string sceneName = ProcessSceneSender (sender);
		string menuName = ProcessMenuSender (sender);
		
		AvanceToScene (sceneName, delegate() {
			AvanceToMenu(menuName);
		});
	}

	public void AvanceToMenuInOtherSceneAndSendMessageSender(object sender){
		string sceneName = ProcessSceneSender (sender);
		string menuName = ProcessMenuSender (sender);
		string functionName = ProcessFunctionSender(sender);

		// The message is sent only after the level is loaded and the menu's show coroutine
		// finishes, so the receiving menu object is active. functionName falls back to the
		// sender's name when the dictionary lacks the key.
		AvanceToScene (sceneName, delegate() {
			AvanceToMenu(menuName, false, delegate(){
				GameObject goManage = FindMenu(menuName);
				if(goManage != null)
					goManage.SendMessage(functionName);
			});
		});
	}

	/// <summary>
	/// Loads the level, then pushes and shows the menu once loading completes.
	/// </summary>
	public void AvanceToMenuInOtherScene(string sceneName, string menuName, System.Action OnReady = null){
		AvanceToScene (sceneName, delegate() {
			AvanceToMenu(menuName);
		});
	}

	/// <summary>
	/// The 0.1 s wait before loading gives the progress HUD a chance to appear. After loading,
	/// HideAllPopups also closes that HUD, which ShowProgressHud registered as a popup, and the
	/// texture cache is freed before the callback runs.
	/// </summary>
	IEnumerator _LoadLevel(string sceneName, Action onLoadIsComplete = null)
	{
		ShowProgressHud ("Cargando");
		yield return new WaitForSeconds(0.1f);
		Application.LoadLevel (sceneName);
		while (Application.isLoadingLevel) {
			yield return new WaitForSeconds (0.1f);			
		}
		HideAllPopups ();
		TextureCache.instance.FreeCache ();
		if (onLoadIsComplete != null)
			onLoadIsComplete();
	}

	public void AvanceToSceneSender(object sender){
		string sceneName = ProcessSceneSender (sender);
		AvanceToScene (sceneName);
	}

	/// <summary>
	/// Loading starts as a coroutine that yields before calling LoadLevel, so
	/// Application.loadedLevelName on the next lines is still the level being left. That name is
	/// recorded as previousScene.
	/// </summary>
	public void AvanceToScene(string sceneName = null, Action onLoadIsComplete = null){
		// With no menu or scene history, the "scene" name is treated as a menu in the current
		// level and shown without loading, and onLoadIsComplete runs at once. FindMenu
		// returning null here makes the next lines throw.
		if (menusStack.Count == 0 && scenesStack.Count == 0) { 
			HideAllMenus ();
			GameObject actualMenu = FindMenu(sceneName);
			menusStack.Push(actualMenu);
			actualMenu.SetActive(true);
			UserListener.LogScreen(actualMenu.name);
			if (onLoadIsComplete != null)
				onLoadIsComplete();
		}else
		{
			// The popup list is emptied without closing each popup.
			popupsStack.Clear();
			DisableNotifications();

			StartCoroutine(_LoadLevel(sceneName, onLoadIsComplete));

			// Example: menus A (bottom), B, C (top) are saved as the list [A, B, C].
			scene actualScene = new scene(Application.loadedLevelName, sceneName, CopyStackToList(menusStack.ToArray()));
			scenesStack.Push(actualScene);
			menusStack.Clear();
			UserListener.LogScreen(sceneName);
		}
	}

	/// <summary>
	/// Pushes names in list order, so [A, B, C] yields a stack with C on top and restores the saved
	/// order. A name not found pushes null.
	/// </summary>
	private Stack<GameObject> CopyListToStack(List<string> stackList)
	{
		Stack<GameObject> stackObjects = new Stack<GameObject> ();
		for (int i = 0; i < stackList.Count; i++)
			stackObjects.Push(FindMenu(stackList[i]));

		return stackObjects;
	}
	
	/// <summary>
	/// Stack.ToArray returns top first, so walking backwards stores names bottom first, the order
	/// CopyListToStack expects.
	/// </summary>
	private List<string> CopyStackToList(GameObject[] stackObjects){
		List<string> stackList = new List<string>();
		for (int i = (stackObjects.Length -1); i >= 0; i--) {
			stackList.Add(stackObjects[i].name);
		}
		return stackList;
	}

	/// <summary>
	/// With any scene history, MenusScene is loaded first so the account menu is shown in that
	/// level.
	/// </summary>
	public void CreateAccountMenu()
	{
		bool comesFromGamePlay =  (scenesStack.Count > 0);
		if (comesFromGamePlay)
		{
			AvanceToScene ("MenusScene", delegate()
			{
				MenuControllerBehaviour.instance.AvanceToMenu("MenuCreateAccount", false);
			});
		}
		else
			AvanceToMenu("MenuCreateAccount");
	}

    /// <summary>
    /// Clears both histories so Back cannot return past the prelogin menu. In the scene branch the
    /// clearing runs after the load, when LoadScene is not involved.
    /// </summary>
    public void PreloginMenu()
    {
        bool comesFromGamePlay = (scenesStack.Count > 0);
        if (comesFromGamePlay)
        {
            AvanceToScene("MenusScene", delegate()
                                    {
                                        menusStack.Clear();
                                        scenesStack.Clear();
                                        AvanceToMenu("MenuPrelogin", false);
                                    });
        }
        else
        {
            menusStack.Clear();
            scenesStack.Clear();
            AvanceToMenu("MenuPrelogin", false);
        }
    }

	/// <summary>
	/// For an IMenu, the root is hidden and reactivated after two end-of-frame waits while the HUD
	/// shows the menu's loading text. The HUD is hidden right after reactivation whatever the ready
	/// callback does. onFinish runs only after the menu is visible.
	/// </summary>
	private IEnumerator ShowMenuRoot(GameObject menuRoot, IMenu menuInterface = null, System.Action onFinish = null)
	{
		if (menuInterface != null) {
			ShowProgressHud (menuInterface.GetLoadingMessage ());
			menuRoot.SetActive (false);
			menuInterface.RegisterOnReady (OnMenuReady);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
			menuRoot.SetActive (true);
			HideAllMenus (menuRoot.transform);
			ProgressHUD.instance.Hide ();
		} else {
			menuRoot.SetActive (true);
			HideAllMenus (menuRoot.transform);
			ProgressHUD.instance.Hide ();
		}

		if(onFinish != null)
        {
            onFinish();
        }
	}

	/// <summary>
	/// Irrecoverably goes to the specified menu, cleaning the menus stack
	/// </summary>
	/// <param name="menuName">Menu name.</param>
	public void GoToMenu(string menuName = null){
		GoToMenuRoot (FindMenu (menuName));
	}

	/// <summary>
	/// Clears the menu history and deactivates other menus before showing the root. A null root
	/// leaves everything unchanged.
	/// </summary>
	private void GoToMenuRoot(GameObject menuRoot){
		if (menuRoot != null) {
			menusStack.Clear();
			HideAllMenus ();
			AvanceToMenuRoot(menuRoot);
			UserListener.LogScreen(menuRoot.name);
		}
	}

    /// <summary>
    /// Waits one frame before changing the object's active state.
    /// </summary>
    private IEnumerator ActiveGameObjectCoroutine(GameObject gameObject, bool active = true)
    {
        yield return null;
        gameObject.SetActive(active);
    }

	/// <summary>
	/// Requires a non-empty scene stack, since Peek throws otherwise. The entry is popped, flagged
	/// and pushed back because it is a struct. The flag blocks repeated back presses during the
	/// load, and _AvanceToMenuWithDelay polls it. After the previous level loads, LoadScene pops
	/// the entry and restores its menus.
	/// </summary>
	public void BackToScene(Action onLoadIsComplete = null)
	{
		popupsStack.Clear ();
		if(!scenesStack.Peek().isLoading)
		{
			scene actual;
			actual = scenesStack.Pop();
			actual.isLoading = true;
			scenesStack.Push(actual);
			string prevLevel = scenesStack.Peek().previousScene;
			
			ShowProgressHud("Cargando");
			StartCoroutine(_LoadLevel(prevLevel, delegate() {
				LoadScene();
				if(onLoadIsComplete != null)
				   onLoadIsComplete();
			}));
		}
	}

	/// <summary>
	/// Reloads the level of the top entry and then shows that level's default menu. The scene entry
	/// itself stays on the stack.
	/// </summary>
	public void ReloadSceneActual(Action onLoadIsComplete = null)
	{
		if (scenesStack.Count > 0) {
			menusStack.Clear();
			popupsStack.Clear();
			DisableNotifications();
			StartCoroutine(_LoadLevel(scenesStack.Peek().actualScene, delegate() {
                GoToMenu(ReferencesSceneToMenu[ScenesStack.Peek().actualScene]);
			}));
			UserListener.LogScreen(scenesStack.Peek().actualScene);
		}
	}

	/// <summary>
	/// If the loaded level differs from the top entry's level, the player has returned to the
	/// previous level. The entry is popped and its saved menus are restored, falling back to the
	/// level's default menu when none were saved. Otherwise, with pushMenu, the level's default
	/// menu is pushed without being shown.
	/// </summary>
	public void LoadScene(bool pushMenu = true)
	{
		if (!Application.loadedLevelName.Equals (scenesStack.Peek().actualScene)) {
			scene menusToLoad = scenesStack.Pop();
			menusStack = CopyListToStack(menusToLoad.menusStack);
			if(menusStack.Count == 0)
			{
				GameObject mainMenu = FindMenu(ReferencesSceneToMenu[Application.loadedLevelName]);
				menusStack.Push(mainMenu);
			}

            AvanceToMenuRoot(menusStack.Peek());
        } else if (pushMenu) {
			GameObject gameControl = FindMenu(ReferencesSceneToMenu[Application.loadedLevelName]);
			menusStack.Push(gameControl);
		}
	}

	/// <summary>
	/// An interstitial is requested unless the top scene entry's level name contains GamePlay.
	/// </summary>
	public void GoBack(){
        if (scenesStack.Count == 0 || !scenesStack.Peek().actualScene.Contains("GamePlay"))
        {
            MenuRootAdBehaviour.Instance.ShowNewInterstitial(null, INTERSTITIAL_ON_GOBACK);
        }

        // Popups hidden by other code may stay in the list. They are discarded from the top until
        // an active popup or an empty list remains.
        while (popupsStack.Count > 0 && popupsPeek().activeSelf == false)
        { 
            // Removal by value deletes the first occurrence of that object in the list.
            GameObject popup = popupsPop(popupsPeek());
            if(popup != null)
                ClosePopupSafely(popup); 
        }

        if (popupsStack.Count > 0)
        {
            GameObject popup = popupsPop(popupsPeek());
            if(popup != null)
                ClosePopupSafely(popup);
        }
        else if (menusStack.Count > 1)
        {
            HideAllPopups();
            GameObject actualMenu = menusStack.Pop();
            actualMenu.SetActive(false);
            UserListener.LogScreen(menusStack.Peek().name);
            menusStack.Peek().SetActive(true);
        }
        else if (scenesStack.Count > 0)
        {
            BackToScene ();
        }
		TextureCache.instance.FreeCache ();
	}

	/// <summary>
	/// Pauses the queue component named NotificationsQueue on the persistent object. Nothing
	/// happens if it is missing.
	/// </summary>
	public void DisableNotifications()
	{
		UTaskQueue queuNotification = PerpetuousObjectBehaviour.Instance.GetComponent<UTaskQueue> ("NotificationsQueue");
		if(queuNotification != null)
			queuNotification.taskQueue.On = false;	
	}

	public void EnableNotifications()
	{
		UTaskQueue queuNotification = PerpetuousObjectBehaviour.Instance.GetComponent<UTaskQueue> ("NotificationsQueue");
		if (queuNotification != null)
			queuNotification.taskQueue.On = true;	
	}

	public void ShowPopupByName(string popupName)
	{
		ShowPopup(FindMenu(popupName));
	}

	/// <summary>
	/// With both stacks cleared, AvanceToScene takes its no-history branch: FindMenu(null) shows
	/// the current level's default menu without loading, then the callback pushes MainMenu.
	/// </summary>
	public void ShowMainMenu()
	{
		menusStack.Clear ();
		scenesStack.Clear ();
		AvanceToMenuInOtherScene (null, "MainMenu");
	}

	/// <summary>
	/// Anonymous users get the join message instead of a VIP popup. Users who are already VIP get
	/// the advantages popup.
	/// </summary>
	public void ShowVipPopup()
	{
		if(Backend.instance.IsAnonymous())
		{
            MessagePopupPredefined.ShowJoin(true);
			return;
		}

		var popup = (Account.instance.IsVIP) ? "AdvantagesVipPopup" : "VipPopup";
        ShowPopupByName(popup);
    }

	public void ShowPopupMessage(object sender)
	{
		GameObject source = sender as GameObject;
		SerializableDictionary dictionary = source.GetComponent<SerializableDictionary> ();

		string menuName = (dictionary.Dictionary.ContainsKey ("menuName")) ?
			dictionary.Dictionary ["menuName"] : null;

		UserListener.LogScreen(menuName);
		ShowPopup (FindMenu (menuName));
	}

	/// <summary>
	/// The HUD object goes through ShowPopup, so it joins the popup stack and is closed by
	/// HideAllPopups.
	/// </summary>
	public void ShowProgressHud(string text, System.Action onDone = null)
	{
		GameObject popup = ProgressHUD.instance.Show(text, onDone);
		instance.ShowPopup (popup);
	}

	/// <summary>
	/// Inactive popups are dropped from the top first. A popup already on top is left as is, while
	/// one deeper in the list is added again on top. Example: the first popup sits at z =
	/// FirstPopupZ (-50), the next at -110, then -170.
	/// </summary>
	public void ShowPopup(GameObject popup)
	{
		if(popup == null)
			return;

		lock (popupsStack)
        {
			GameObject peek = null;
			while(peek == null && popupsStack.Count > 0)
			{
				if(popupsPeek().activeSelf)
					peek = popupsPeek ();
				else
					popupsPop ();
			}

            if (peek == null || peek != popup)
            {
                float zForChild = (peek != null) ? peek.transform.localPosition.z - 60 : FirstPopupZ;
                popupsPush(popup);
            
                popup.transform.localPosition = new Vector3(popup.transform.localPosition.x, popup.transform.localPosition.y, zForChild);
                popup.SetActive(true);
            }
        }
	}

    public void HideAllPopups()
	{
		while (popupsStack.Count > 0) {
			GameObject popup = popupsPop();
			if(popup != null)
				ClosePopupSafely(popup);
		}
	}

	public void HidePopup(){
		if (popupsStack.Count > 0) {
			GameObject popup = popupsPop();
			if(popup != null)
				ClosePopupSafely(popup);
		}
	}

	/// <summary>
	/// Deactivates every active transform under menusRoot whose name contains "Menu", at any depth,
	/// except the one passed in.
	/// </summary>
	private void HideAllMenus(Transform but = null){
		Transform[] allMenus = menusRoot.GetComponentsInChildren<Transform> ();
		foreach (Transform menu in allMenus) {
			if (menu.name.Contains ("Menu") ){
				if(but == null || menu != but)
					menu.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// A null name means the current level's default menu. Transform.Find takes a path relative to
	/// each root, and the result is null when no root holds it.
	/// </summary>
	private GameObject FindMenu(string name)
	{
        if (name == null)
        {
            name = ReferencesSceneToMenu[Application.loadedLevelName];
        }

		bool foundMenu = false;
		Transform menu = null; 
		int i = 0;
		while (!foundMenu && i < rootPaths.Count) {
			menu = GetRoot (rootPaths [i]).transform.Find (name);
			if (menu != null){
				foundMenu = true;
			}
			else i++;
		}

		return (menu != null)? menu.gameObject : null;
	}

	/// <summary>
	/// Clears the stored game_guid and disconnects the SFS component if the persistent object has
	/// one.
	/// </summary>
	private void OnApplicationQuit()
	{
		PlayerPrefs.SetString("game_guid", string.Empty);

		if (PerpetuousObjectBehaviour.Instance.GetComponent<SFS> ()!=null)
						PerpetuousObjectBehaviour.Instance.GetComponent<SFS> ().DisconnectAndCleanUp ();
	}

	/// <summary>
	/// Reads the menuName key from the sender's SerializableDictionary, falling back to the
	/// sender's name. Returns null when the sender is not a GameObject.
	/// </summary>
	private string ProcessMenuSender(object sender){
		string menuName = null;
		GameObject source = sender as GameObject;
		if (source != null) {
			SerializableDictionary dic = source.GetComponent<SerializableDictionary>();
			menuName = (dic != null && dic.Dictionary.ContainsKey("menuName"))? 
				dic.Dictionary["menuName"] : source.name;
		}
		return menuName;
	}
	
	/// <summary>
	/// Same lookup using the sceneName key.
	/// </summary>
	private string ProcessSceneSender(object sender){
		string sceneName = null;
		GameObject source = sender as GameObject;
		if (source != null) {
			SerializableDictionary dic = source.GetComponent<SerializableDictionary>();
			sceneName = (dic != null && dic.Dictionary.ContainsKey("sceneName"))? 
				dic.Dictionary["sceneName"] : source.name;
		}
		return sceneName;
	}
	
	/// <summary>
	/// Same lookup using the functionName key.
	/// </summary>
	private string ProcessFunctionSender(object sender){
		string functionName = null;
		GameObject source = sender as GameObject;
		if (source != null) {
			SerializableDictionary dic = source.GetComponent<SerializableDictionary>();
			functionName = (dic != null && dic.Dictionary.ContainsKey("functionName"))? 
				dic.Dictionary["functionName"] : source.name;
		}
		return functionName;
	}

	/// <summary>
	/// Opens the URL stored under the URL key. The sender must be a GameObject with a
	/// SerializableDictionary.
	/// </summary>
	public void GoToWebValravo(object sender){
		GameObject source = sender as GameObject;
		SerializableDictionary dic = source.GetComponent<SerializableDictionary>();
		string url = (dic.Dictionary.ContainsKey("URL"))? 
			dic.Dictionary["URL"] : null;
		
		if(url != null)
			CyteTec.Application.Application.OpenURL(url, true);
	}

	void OnLevelWasLoaded(int level)
	{
		if(onLevelLoaded != null)
			onLevelLoaded(null);
	}	

	private void popupsPush(GameObject gameObjectPush){
		popupsStack.Add (gameObjectPush);
	}
	
	/// <summary>
	/// With an argument, removes that object and returns it even if it was not in the list. Without
	/// one, removes and returns the last element. On an empty list the argument, null by default,
	/// is returned unchanged.
	/// </summary>
	public GameObject popupsPop(GameObject gameObjectPop = null){
		if (popupsStack.Count > 0) {
			if(gameObjectPop != null)
			{
				popupsStack.Remove(gameObjectPop);
			}else{
				gameObjectPop = popupsPeek();
				popupsStack.RemoveAt (popupsStack.Count - 1);
			}
		}
		return gameObjectPop;
	}
	
	/// <summary>
	/// Throws on an empty list, so callers check Count first.
	/// </summary>
	private GameObject popupsPeek(){
		return popupsStack [popupsStack.Count - 1];
	}

    /// <summary>
    /// Inactive popups are left alone. Popups hosted by the rewards or message popup objects are
    /// closed through their owners' Hide so those owners update their shown state; any other popup
    /// is just deactivated.
    /// </summary>
    private void ClosePopupSafely(GameObject obj)
    {
        if (obj.activeSelf)
        {
            var parent = obj.transform.parent.gameObject;

            if (parent == RewardsBehaviour.instance.gameObject && RewardsBehaviour.instance.IsShown)
                RewardsBehaviour.instance.Hide();
            else if (parent == MessagePopupBehaviour.instance.gameObject && MessagePopupBehaviour.instance.IsShown)
                MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
            else
                obj.SetActive(false);
        }
    }
}

/// <summary>
/// Serializable data for a message popup: an id, a texture and a sound configuration.
/// </summary>
[Serializable]
public class MessagePopup
{
    public string id;
    public Texture doll;
    public SoundConfig sound;
}
