/*
 * Exercises the menu controller, the settings buttons, the avatar shop, the sticker book and the
 * profile menu against a running game and the test backend. Each test builds small object trees
 * named as the behaviours look them up, and registers prefab objects with Resources.RegisterPrefab
 * under the paths the behaviours load. It then drives them through the controller's AvanceToMenu,
 * ShowPopupByName and GoBack, through Unity messages and through simulated key presses, stepping
 * frames with GameRun.Until. The asserts cover both the active objects and the account state,
 * locally through Account.instance and on the backend through AccountTests.ServerAmount. Every
 * test calls BuildPopupSingletons right after starting the game.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;
using static Program;

namespace Game.Tests
{
	/// <summary>
	/// Menus and popups: the menu controller's stacks and the back key, over the
	/// few scene objects the controller finds by name.
	/// </summary>
	public class MenuTests
	{
		[Fact]
		public void MenusAndPopupsMoveThroughTheStacksAndTheBackKeyClosesTheTopPopup()
		{
			GameRun.Start();
			BuildPopupSingletons();
			GameObject prelogin = Under("GUIRoot", "MenuPrelogin");
			GameObject credits = Under("GUIRoot", "CreditsMenu");
			GameObject help = Under("PopupsRoot", "HelpPopup");
			GameObject vip = Under("PopupsRoot", "VipPopup");
			GameObject noTeam = Under("PopupsRoot", "NoTeamScreen");
			MenuControllerBehaviour menus = MenuControllerBehaviour.instance;
			// Startup includes connecting, so the test waits for the connection first and allows
			// 15 s before the controller reports the pre-login menu.
			GameRun.UntilConnected();
			GameRun.Until(() => menus.IsThisMenuActual("MenuPrelogin") && prelogin.activeSelf, 15f, "pre-login menu");

			// Advancing deactivates the pre-login menu; it comes back on GoBack, as the last
			// asserts of this block show.
			menus.AvanceToMenu("CreditsMenu");
			GameRun.Until(() => credits.activeSelf, 5f, "credits menu");
			Assert.False(prelogin.activeSelf);
			Assert.True(menus.IsThisMenuActual("CreditsMenu"));

			// Two popups are stacked over the menu and each gets its own z offset, the later
			// VipPopup the lower one, so the z asserts pin the stacking order.
			menus.ShowPopupByName("HelpPopup");
			menus.ShowPopupByName("VipPopup");
			Assert.True(help.activeSelf && vip.activeSelf);
			Assert.Equal(-50f, help.transform.localPosition.z);
			Assert.Equal(-110f, vip.transform.localPosition.z);

			// Escape closes only the topmost popup. The frame step is what lets the controller
			// read the key.
			Input.PressKey(KeyCode.Escape);
			EngineLoop.Step();
			Assert.False(vip.activeSelf);
			Assert.True(help.activeSelf);

			// The first GoBack removes the popup still open, and the second leaves the credits
			// menu for the pre-login one.
			menus.GoBack();
			Assert.False(help.activeSelf);
			Assert.True(credits.activeSelf);

			menus.GoBack();
			Assert.False(credits.activeSelf);
			Assert.True(prelogin.activeSelf);
			Assert.True(menus.IsThisMenuActual("MenuPrelogin"));

			// An interstitial shown to a player without VIP still lets the caller go on.
			bool followed = false;
			// The callback has already run when the call returns, with no frame stepped, so the
			// caller goes on even though no ad is shown.
			MenuRootAdBehaviour.Instance.ShowNewInterstitial(new CyteTec.Concurrent.TaskAction((Dictionary<string, object> parameters) => { followed = true; }), 1f);
			Assert.True(followed);

			// The back key on the no-team screen goes to the main menu, which closes the screen.
			menus.ShowPopupByName("NoTeamScreen");
			Input.PressKey(KeyCode.Escape);
			EngineLoop.Step();
			Assert.False(noTeam.activeSelf);
			// The controller reports MainMenu as its actual menu even though no MainMenu object
			// exists here, and the pre-login menu stays hidden.
			Assert.True(menus.IsThisMenuActual("MainMenu"));
			Assert.False(prelogin.activeSelf);
		}

		[Fact]
		public void AMenuAskedForWithDelayInAPushedSceneOpensOnceBackInTheMenusScene()
		{
			GameRun.Start();
			BuildPopupSingletons();
			GameObject prelogin = Under("GUIRoot", "MenuPrelogin");
			GameObject createAccount = Under("GUIRoot", "MenuCreateAccount");
			MenuControllerBehaviour menus = MenuControllerBehaviour.instance;
			GameRun.UntilConnected();
			GameRun.Until(() => menus.IsThisMenuActual("MenuPrelogin") && prelogin.activeSelf, 15f, "pre-login menu");
			menus.AvanceToScene("TrophiesScene");
			// Waits both for the scene load and for the progress HUD to hide, so the following
			// request is made in a settled TrophiesScene.
			GameRun.Until(() => Application.loadedLevelName == "TrophiesScene" && !ProgressHUD.instance.IsVisible, 5f, "trophies scene");

			// As a join prompt accepted there asks: back to the menus scene, then account creation on top.
			menus.AvanceToMenuWithDelay("MenuCreateAccount");
			// The delayed request first empties the scene stack and reloads MenusScene, and only
			// then opens account creation, hence two separate waits.
			GameRun.Until(() => Application.loadedLevelName == "MenusScene" && menus.ScenesStack.Count == 0, 5f, "menus scene again");
			GameRun.Until(() => createAccount.activeSelf, 5f, "account creation");
			Assert.True(menus.IsThisMenuActual("MenuCreateAccount"));
			Assert.False(prelogin.activeSelf);
		}

		[Fact]
		public void SettingsKeepTheSoundSwitchesAndConvertAndRegisterLeadToAccountCreation()
		{
			GameRun.Start();
			BuildPopupSingletons();
			Under("GUIRoot", "MenuPrelogin");
			GameObject createAccount = Under("GUIRoot", "MenuCreateAccount");
			GameObject music = new GameObject("Music");
			music.AddComponent<UICheckbox>();
			music.AddComponent<MusicCheckBox>();
			GameObject fx = new GameObject("Fx");
			fx.AddComponent<UICheckbox>();
			fx.AddComponent<FxCheckBox>();
			GameObject convert = new GameObject("Convert");
			convert.AddComponent<SettingConvertBehaviour>();
			MenuControllerBehaviour menus = MenuControllerBehaviour.instance;
			GameRun.UntilConnected();
			GameRun.Until(() => menus.IsThisMenuActual("MenuPrelogin"), 15f, "pre-login menu");

			// Each OnClick toggles one switch and writes it both to AudioManager and to
			// PlayerPrefs. The prefs are read with a default of 1, so reading 0 proves a value was
			// actually stored.
			music.SendMessage("OnClick");
			fx.SendMessage("OnClick");
			Assert.False(AudioManager.instance.MusicOn);
			Assert.False(AudioManager.instance.FxOn);
			Assert.Equal(0, PlayerPrefs.GetInt("music", 1));
			Assert.Equal(0, PlayerPrefs.GetInt("fx", 1));
			// A second click turns music back on, while fx stays off.
			music.SendMessage("OnClick");
			Assert.True(AudioManager.instance.MusicOn);

			// Convert leads to account creation. GoBack closes it again, so the register button is
			// checked starting from a closed menu.
			convert.SendMessage("OnClick");
			GameRun.Until(() => createAccount.activeSelf, 5f, "account creation from convert");
			menus.GoBack();
			Assert.False(createAccount.activeSelf);
			GameObject register = new GameObject("Register");
			register.SetActive(false);
			// The register button is built inactive, and its OnClick gets the button object as
			// argument.
			register.AddComponent<SettingRegisterButtonBehaviour>().SendMessage("OnClick", register);
			GameRun.Until(() => createAccount.activeSelf, 5f, "account creation from register");
			Assert.True(menus.IsThisMenuActual("MenuCreateAccount"));
		}

		// ---- avatar shop

		[Fact]
		public void AvatarShopOpensOnTheFacialTabTheCatalogueLacks()
		{
			GameRun.StartAsGuest();
			BuildPopupSingletons();
			GameObject shop = BuildShopAvatarMenu();
			MenuControllerBehaviour.instance.AvanceToMenu("ShopAvatarMenu");
			UICheckbox facialTab = shop.transform.Find("Tabs/Facial").GetComponent<UICheckbox>();
			GameRun.Until(() => shop.activeSelf, 5f, "avatar shop");
			EngineLoop.Step();
			// One frame after the shop shows, the facial tab is still unchecked, so the wait below
			// proves it gets selected some frames later rather than at once.
			Assert.False(facialTab.isChecked);

			// The catalogue has no "facial" tab: the shop still opens on it, with nothing to show,
			// and with no connection failure reported.
			GameRun.Until(() => facialTab.isChecked, 10f, "facial tab shown");
			// An empty item grid and no message popup: a missing tab is not treated as a load
			// failure.
			Assert.Equal(0, shop.transform.Find("Grid/Root/ClippingPanel/Grid").childCount);
			Assert.False(MessagePopupBehaviour.instance.IsShown);
		}

		[Fact]
		public void AvatarShopWearingAndBuyingAComplementChargesItsPriceAndSavesTheAvatarConfig()
		{
			int userId = GameRun.StartAsGuest();
			// hair_long (133, 60 coins) is for VIPs: a VIP pays it with vip_user's 20% off.
			Account.instance.SetUserObjectAmount("vip_user", 1);
			BuildPopupSingletons();
			GameObject shop = BuildShopAvatarMenu();
			Transform hair = OpenHairLong(shop);
			int credits = Account.instance.Credits;

			// A click wears it.
			Assert.Equal("48≠", hair.Find("Checkbox/Precio").GetComponent<UILabel>().text);
			hair.Find("Checkbox").SendMessage("OnClick");
			// Wearing the item only adds its price to the total; nothing is charged until the
			// purchase.
			Assert.Equal("48", shop.transform.Find("PrecioTotal/Total").GetComponent<UILabel>().text);

			// "comprar" buys what is worn and saves the avatar. The saved AvatarConfig appearing
			// is the sign that the purchase has finished.
			shop.SendMessage("comprar");
			GameRun.Until(() => !string.IsNullOrEmpty(Account.instance.AvatarConfig), 10f, "avatar config saved");
			Assert.Equal(credits - 48, Account.instance.Credits);
			Assert.True(Account.instance.HasObject(133));
			// The saved config lists item 133 and also an entry for 130.
			Assert.Contains("133:", Account.instance.AvatarConfig);
			Assert.Contains("130:", Account.instance.AvatarConfig);
			// The saved avatar image is served under /files/ and named for a guest.
			Assert.Contains("/files/", Account.instance.AvatarURL);
			Assert.Contains("avatar_guest_", Account.instance.AvatarURL);
			// The backend's credits are polled until they show the same 48-coin deduction as the
			// local account.
			GameRun.Until(() => AccountTests.ServerAmount(userId, "credits") == credits - 48, 10f, "price taken on the backend");
		}

		[Fact]
		public void AvatarShopKeepsAVipComplementFromAGuest()
		{
			GameRun.StartAsGuest();
			BuildPopupSingletons();
			GameObject createAccount = Under("GUIRoot", "MenuCreateAccount");
			GameObject shop = BuildShopAvatarMenu();
			Transform hair = OpenHairLong(shop);

			// hair_long is for VIPs: a guest's click leaves it off and unpaid, and leads to account creation.
			Assert.Equal("VIP", hair.Find("Checkbox/Precio").GetComponent<UILabel>().text);
			hair.Find("Checkbox").SendMessage("OnClick");
			Assert.False(hair.Find("Checkbox").GetComponent<UICheckbox>().isChecked);
			Assert.Equal("0", shop.transform.Find("PrecioTotal/Total").GetComponent<UILabel>().text);
			GameRun.Until(() => createAccount.activeSelf, 5f, "account creation");
		}

		[Fact]
		public void AvatarShopOpenedAgainLoadsAgainAndFollowsTheCoins()
		{
			GameRun.StartAsGuest();
			BuildPopupSingletons();
			GameObject credits = Under("GUIRoot", "CreditsMenu");
			GameObject shop = BuildShopAvatarMenu();
			// The waiting indicator is the "Popup" child of the WaitingPopUpBehaviour instance;
			// its active state tells whether the shop is still loading.
			GameObject waiting = WaitingPopUpBehaviour.instance.transform.Find("Popup").gameObject;
			MenuControllerBehaviour.instance.AvanceToMenu("ShopAvatarMenu");
			GameRun.Until(() => shop.activeSelf, 5f, "avatar shop");
			UITexture body = shop.transform.Find("Profile/atachLeft/Avatar/slot_cuerpo/Texture").GetComponent<UITexture>();
			// The shop counts as loaded once the waiting popup is gone and the avatar's body
			// texture has arrived.
			GameRun.Until(() => !waiting.activeSelf && body.mainTexture != null, 10f, "avatar shop loaded");

			// Another menu over the shop and back: the shop loads again, and its waiting popup goes.
			MenuControllerBehaviour.instance.AvanceToMenu("CreditsMenu");
			GameRun.Until(() => credits.activeSelf && !shop.activeSelf, 5f, "credits menu");
			MenuControllerBehaviour.instance.GoBack();
			// Right after GoBack the shop is active with the waiting popup already showing: it
			// starts loading again within that call.
			Assert.True(shop.activeSelf && waiting.activeSelf);
			GameRun.Until(() => !waiting.activeSelf, 10f, "avatar shop loaded again");

			// Its coins follow the account's.
			Account.instance.AddCredits(7, (bool ok, int total) => { });
			Assert.Equal(Account.instance.Credits.ToString("N0", CyteTec.Localization.Localization.instance.CurrentCultureInfo),
				shop.transform.Find("Profile/Coins/Label").GetComponent<UILabel>().text);
		}

		// ---- rest

		[Fact]
		public void GuestLogoutAfterTheWarningReturnsToLoggedOutAndThePreloginMenu()
		{
			GameRun.StartAsGuest();
			BuildPopupSingletons();
			GameObject prelogin = Under("GUIRoot", "MenuPrelogin");
			GameObject logout = new GameObject("Logout");
			logout.AddComponent<SettingLoggoutBehaviour>();

			// The guest logout first shows a warning popup; answering it with Cancel is what goes
			// on with the logout here.
			logout.SendMessage("OnClick");
			Assert.True(MessagePopupBehaviour.instance.transform.Find("Popup").gameObject.activeSelf);
			MessagePopupBehaviour.instance.Cancel();
			GameRun.Until(() => prelogin.activeSelf, 5f, "pre-login menu");
			Assert.Equal(StartGameManagerBehaviour.AccountState.LOGGED_OUT, StartGameManagerBehaviour.instance.State);
			// Logging out leaves the start manager in LOGGED_OUT and clears the account's user id.
			Assert.True(string.IsNullOrEmpty(Account.instance.userid));
		}

		// ---- collections

		[Fact]
		public void BuyingTheLastStickerGrantsTheCollectionAndAsksForItsReward()
		{
			int userId = GameRun.StartAsGuest();
			BuildPopupSingletons();
			// Three stickers a page: the collection's two fill its only page in part.
			GameObject book = BuildCollectionsBook(3);
			GameObject page = book.transform.Find("Collection/01_Page").gameObject;
			// The page holds the collection's two sticker items once the collection has loaded;
			// one more frame lets them start.
			GameRun.Until(() => page.transform.childCount == 2, 5f, "sticker items");
			EngineLoop.Step();
			int credits = Account.instance.Credits;

			// Buying the first sticker grants item 141 but not yet the collection, item 140.
			page.transform.Find("01_CollectionItem").SendMessage("Buy");
			GameRun.Until(() => Account.instance.GetUserObjectAmount(141) == 1, 10f, "first sticker");
			Assert.True(Account.instance.GetUserObjectAmount(140) <= 0);
			page.transform.Find("02_CollectionItem").SendMessage("Buy");
			GameRun.Until(() => Account.instance.GetUserObjectAmount(140) == 1, 10f, "collection granted");
			// Granting the collection takes no further coins: the two stickers cost 60 together.
			Assert.Equal(credits - 60, Account.instance.Credits);
			// The cover's CollectionTextureOn is shown once the collection is complete.
			Assert.True(book.transform.Find("Collection/00_Cover/CollectionTextureOn").gameObject.activeSelf);

			// The collection's reward of the catalogue: the skin Skin7.
			GameRun.Until(() => AccountTests.ServerAmount(userId, "Skin7_TriviaFun") == 1, 10f, "collection reward on the backend");
		}

		[Fact]
		public void TheStickerBookTurnsToAShortLastSideAndBackToTheCover()
		{
			GameRun.StartAsGuest();
			BuildPopupSingletons();
			// One sticker a page: the cover and two pages, so the second side holds one page only.
			GameObject book = BuildCollectionsBook(1);
			Transform collection = book.transform.Find("Collection");
			GameObject cover = collection.Find("00_Cover").gameObject;
			GameObject first = collection.Find("01_Page").gameObject;
			GameObject second = collection.Find("02_Page").gameObject;
			Assert.True(cover.activeSelf && first.activeSelf);
			Assert.False(second.activeSelf);

			// From the first side, NextSide shows the second page alone. From the last side it
			// wraps back to the cover and the first page.
			book.SendMessage("NextSide");
			Assert.True(second.activeSelf);
			Assert.False(cover.activeSelf || first.activeSelf);

			book.SendMessage("NextSide");
			Assert.True(cover.activeSelf && first.activeSelf);
			Assert.False(second.activeSelf);
		}

		[Fact]
		public void ChangingTheFlagInTheProfileIsSavedOnTheBackend()
		{
			int userId = GameRun.StartAsGuest();
			BuildPopupSingletons();
			GameObject profile = BuildProfileMenu();
			MenuControllerBehaviour.instance.AvanceToMenu("ProfileMenu");
			GameRun.Until(() => profile.activeSelf, 5f, "profile menu");
			GameObject openFlags = new GameObject("FlagOpener");
			// The opener carries a SerializableDictionary with showFlagsMenu set to "true". One
			// frame lets it start before it is passed to the profile menu.
			openFlags.AddComponent<SerializableDictionary>().dictionaryConfig = new List<SerializableDictionary.KeyValuePair> {
				new SerializableDictionary.KeyValuePair("showFlagsMenu", "true") };
			EngineLoop.Step();

			profile.SendMessage("showFlagsMenu", openFlags);
			EngineLoop.Step();
			// Choosing the Bandera3 button closes the flag panel, and the chosen country is sent
			// to the backend.
			profile.SendMessage("UpdatedFlagAvatar", profile.transform.Find("Inner/BanderaRoot/BanderaPanel/BanderaGrid/Bandera3").gameObject);
			Assert.False(profile.transform.Find("Inner/BanderaRoot").gameObject.activeSelf);
			string saved = null;
			GameRun.Until(() =>
			{
				// Each poll asks the backend for the user's info and runs 20 frames so the answer
				// can arrive; the loop ends once the country reads "GB".
				BackendMethods3.GetUserInfo(userId, "", "", Config.instance.CONCRETE_GAME_NAME, "", (bool ok, BackendResponse response) =>
				{
					saved = response.Response["country"].ToString();
				});
				EngineLoop.RunFrames(20);
				return saved == "GB";
			}, 10f, "country saved");
			// The local account holds the same country as the backend.
			Assert.Equal("GB", Account.instance.GetUserValue("country", string.Empty));
		}

		// ---- scene objects the code finds by name

		/// <summary>Opens the avatar shop and its hair tab; gives hair_long's item once its image has loaded.</summary>
		static Transform OpenHairLong(GameObject shop)
		{
			MenuControllerBehaviour.instance.AvanceToMenu("ShopAvatarMenu");
			UICheckbox facialTab = shop.transform.Find("Tabs/Facial").GetComponent<UICheckbox>();
			GameRun.Until(() => shop.activeSelf, 5f, "avatar shop");
			EngineLoop.Step();
			GameRun.Until(() => facialTab.isChecked, 10f, "facial tab shown");
			bool ready = false;
			// The ready handler is registered before "pelo" is sent, so the shop's ready event for
			// the hair tab cannot be missed.
			shop.GetComponent<shopAvatarBehaviour>().RegisterOnReady((object sender, System.EventArgs e) => { ready = true; });
			shop.SendMessage("pelo");
			Transform grid = shop.transform.Find("Grid/Root/ClippingPanel/Grid");
			Transform hair = null;
			GameRun.Until(() =>
			{
				if (!ready)
					return false;
				// Scans the grid for the item whose name ends in "_ItemId_133" and takes it only
				// once its texture has loaded; the wait fails if none turns up within 10 s.
				foreach (Transform item in grid)
					if (item.name.EndsWith("_ItemId_133") && item.Find("Checkbox/texture").GetComponent<UITexture>().mainTexture != null)
						hair = item;
				return hair != null;
			}, 10f, "hair_long shown");
			return hair;
		}

		/// <summary>
		/// The avatar shop menu under GUIRoot with the children its Awake finds, the toolbar its
		/// OnEnable reaches, and the slot and item prefabs the scene's assets hold.
		/// </summary>
		static GameObject BuildShopAvatarMenu()
		{
			GameObject prefabs = new GameObject("Prefabs");
			// The prefab objects sit under an inactive parent, so their components are not started
			// as scene objects.
			prefabs.SetActive(false);
			GameObject slot = Child(prefabs, "Slot");
			slot.AddComponent<SlotBehaviour>();
			Child(slot, "Texture").AddComponent<UITexture>();
			Child(slot, "Texture").AddComponent<Texture2DCached>();
			Resources.RegisterPrefab("ShopAvatar/Slot", slot);
			GameObject item = Child(prefabs, "Item");
			Child(item, "Checkbox").AddComponent<UICheckbox>().startsChecked = false;
			Child(item, "Checkbox").AddComponent<UIDragPanelContents>();
			Child(item, "Checkbox/Wardrobe");
			Child(item, "Checkbox/Cross");
			Child(item, "Checkbox/bigBg").AddComponent<UISprite>();
			Child(item, "Checkbox/Precio").AddComponent<UILabel>();
			foreach (string texture in new string[] { "Checkbox/Maniqui", "Checkbox/texture" })
			{
				Child(item, texture).AddComponent<UITexture>();
				Child(item, texture).AddComponent<Texture2DCached>();
			}
			Resources.RegisterPrefab("ShopAvatar/Item", item);

			BuildToroBar();
			GameObject shop = Under("GUIRoot", "ShopAvatarMenu");
			Child(shop, "Profile/atachLeft/Avatar/reference");
			foreach (string label in new string[] { "Profile/Coins/Label", "Profile/Name/Label", "Profile/Level/Label", "PrecioTotal/Total" })
				Child(shop, label).AddComponent<UILabel>();
			Child(shop, "Profile/Bandera/Texture").AddComponent<UITexture>();
			Child(shop, "Profile/Bandera/Texture").AddComponent<Texture2DCached>();
			Child(shop, "Tabs/Facial").AddComponent<UICheckbox>().startsChecked = false;
			Child(shop, "Grid/Root/ClippingPanel").AddComponent<UIDraggablePanel>();
			Child(shop, "Grid/Root/ClippingPanel/Grid").AddComponent<UITable>();
			Child(shop, "Grid/Root/colliderClipping");
			Child(shop, "VipSkin");
			Child(shop, "NormalSkin");
			Child(shop, "Discount");
			// The shop behaviour is added last, after every child it looks up exists.
			shop.AddComponent<shopAvatarBehaviour>();
			return shop;
		}

		/// <summary>
		/// The sticker book with one collection (cover and title labels), two pages a side, and the
		/// page and sticker prefabs the scene's assets hold.
		/// </summary>
		static GameObject BuildCollectionsBook(int stickersPerPage)
		{
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			GameObject page = Child(prefabs, "Page");
			page.AddComponent<UITable>();
			page.AddComponent<CollectionMenuPageBehaviour>();
			Resources.RegisterPrefab("CollectionMenu/CollectionMenuPage", page);
			GameObject item = Child(prefabs, "Item");
			foreach (string label in new string[] { "Button/Label", "Button/Price", "Amount/Label" })
				Child(item, label).AddComponent<UILabel>();
			Child(item, "Sprite").AddComponent<UISprite>();
			Child(item, "Outline").AddComponent<UISprite>();
			item.AddComponent<CollectionMenuItemBehaviour>();
			Resources.RegisterPrefab("CollectionMenu/CollectionMenuItem", item);

			GameObject book = new GameObject("Book");
			// The book is built inactive and activated only after ItemsPerPages, PagesPerSide, the
			// animation and the offsets are set, so its behaviours start with them in place.
			book.SetActive(false);
			GameObject collection = Child(book, "Collection");
			Child(collection, "00_Cover/FontBorder/Title").AddComponent<UILabel>();
			Child(collection, "00_Cover/FontBorder/TitleOver").AddComponent<UILabel>();
			Child(collection, "00_Cover/Button/Price").AddComponent<UILabel>();
			Child(collection, "00_Cover/CollectionTextureOn");
			CollectionMenuCollectionBehaviour collectionBehaviour = collection.AddComponent<CollectionMenuCollectionBehaviour>();
			collectionBehaviour.ItemsPerPages = stickersPerPage;
			collectionBehaviour.collectionCompleteSound = new SoundConfig();
			CollectionsBookBehaviour bookBehaviour = book.AddComponent<CollectionsBookBehaviour>();
			bookBehaviour.PagesPerSide = 2;
			bookBehaviour.gotCollectionAnimation = new GameObject("GotCollectionAnimation").AddComponent<Animation>();
			bookBehaviour.gotCollectionAnimation.clip = new AnimationClip();
			bookBehaviour.PagesOffset = new Vector2[] { Vector2.zero, Vector2.zero, Vector2.zero };
			book.SetActive(true);
			return book;
		}

		/// <summary>
		/// The profile menu under GUIRoot with the labels, textures and flag panel its Awake finds,
		/// and the flag button prefab the scene's assets hold.
		/// </summary>
		static GameObject BuildProfileMenu()
		{
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			GameObject flagButton = Child(prefabs, "FlagButton");
			flagButton.AddComponent<SerializableDictionary>().dictionaryConfig = new List<SerializableDictionary.KeyValuePair>();
			flagButton.AddComponent<UIDragPanelContents>();
			Child(flagButton, "Texture").AddComponent<UITexture>();
			Child(flagButton, "Texture").AddComponent<Texture2DCached>();
			Resources.RegisterPrefab("FlagSelection/FlagButton", flagButton);

			BuildToroBar();
			GameObject profile = Under("GUIRoot", "ProfileMenu");
			foreach (string label in new string[] { "Inner/Coins/Label", "Inner/Profile/Name/Label", "Inner/Profile/Level/Label",
				"Inner/Achievements/lblNumLogros", "Inner/Ranking/lblPosition" })
				Child(profile, label).AddComponent<UILabel>();
			foreach (string texture in new string[] { "Inner/Profile/Avatar/Texture", "Inner/Profile/Bandera/Texture" })
			{
				Child(profile, texture).AddComponent<UITexture>();
				Child(profile, texture).AddComponent<Texture2DCached>();
			}
			Child(profile, "Inner/BanderaRoot/BanderaPanel").AddComponent<UIDraggablePanel>();
			Child(profile, "Inner/BanderaRoot/BanderaPanel/BanderaGrid");
			Child(profile, "Inner/BanderaRoot/Background").AddComponent<UIGameObjectStrech>();
			Child(profile, "Inner/buttonLanguage");
			// The profile behaviour is added last, after the labels, textures and flag panel it
			// looks up exist.
			profile.AddComponent<ProfileMenuBehaviour>();
			return profile;
		}

		/// <summary>
		/// The popups the controller closes through their own Hide (rewards and message popups)
		/// and the ad root it asks for an interstitial on going back, as the scene holds them.
		/// </summary>
		static void BuildPopupSingletons()
		{
			// The rewards popup, the message popup and the ad root are built so that the
			// controller finds them when it closes popups and goes back.
			BuildRewardsPopup();
			BuildMessagePopup();
			BuildAdRoot();
		}
	}
}
