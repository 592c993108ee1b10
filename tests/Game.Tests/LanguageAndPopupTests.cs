/*
 * Drives the language menu, the message popup, the legal screen and the public chat of a running
 * game, sending Unity messages the way button clicks would and checking the texts, prefs and
 * objects that result. Each test starts the game again with GameRun.Start or StartAsGuest and
 * builds only the objects the behaviour under test looks up by name. It then steps frames with
 * GameRun.Until until a condition holds or the time limit runs out.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Program;
using Localization = CyteTec.Localization.Localization;

namespace Game.Tests
{
	/// <summary>
	/// Languages, the message popup and the chat's blacklist.
	/// </summary>
	public class LanguageAndPopupTests
	{
		[Fact]
		public void ChosenLanguageChangesTheTextsAndIsKeptForTheNextStart()
		{
			GameRun.Start();
			Assert.Equal("English", Localization.Localize("language_name_english"));

			// The menu's Awake stops at the button prefab (not held: Resources.Load gives null), after it
			// has read the languages and the "Block" overlay; the buttons are the ones the scene would hold.
			LanguageSelectionMenuBehaviour menu = BuildLanguageMenu();
			GameObject spanish = new GameObject("LanguageButtonSpanish");
			spanish.AddComponent<LanguageButtonBehaviour>();
			spanish.transform.parent = menu.transform.FindChild("FrontPanel/LanguagePanel/Grid");
			LanguageButtonBehaviour.NewInstance(menu, spanish, "Spanish");
			GameObject confirm = new GameObject("ConfirmButton");
			confirm.transform.parent = menu.transform;
			confirm.AddComponent<ConfirmLanguageButtonBehaviour>();

			// Picking Spanish only sets the menu's pending choice. The texts change when the
			// confirm button sends its own SetLanguage, which is why English is still expected
			// between the two messages.
			spanish.SendMessage("SetLanguage");
			Assert.Equal("Spanish", menu.CurrentLanguage);
			Assert.Equal("English", Localization.Localize("language_name_english"));
			confirm.SendMessage("SetLanguage");
			Assert.Equal("Inglés", Localization.Localize("language_name_english"));
			// The Block overlay stays active while the menu waits out its delay, set to 0.2 s in
			// BuildLanguageMenu, before it deactivates itself; Until allows 5 s for that.
			Assert.True(GameObject.Find("Block").activeSelf);
			GameRun.Until(() => !menu.gameObject.activeSelf, 5f, "menu closed after the delay");

			// The next start keeps the prefs.
			EngineLoop.Reset();
			Program.LoadFirstScene();
			Assert.Equal("Spanish", LanguageManager.instance.CurrentLanguage);
			Assert.Equal("Aceptar", Localization.Localize("button_accept"));
		}

		[Fact]
		public void MessagePopupShowsItsLocalizedTextAndCallsBackOnceWithTheButton()
		{
			GameRun.Start();
			MessagePopupBehaviour popup = GameRun.BuildMessagePopup();
			List<MessagePopupActions> pressed = new List<MessagePopupActions>();

			// The popup gets keys, not texts: "quit_game" and the two button keys are localized
			// when it is shown, as the label asserts below check.
			MessagePopupBehaviour.instance.Show("default", "quit_game", (MessagePopupActions action) => { pressed.Add(action); }, "button_accept", "button_cancel");
			GameRun.Until(() => popup.IsShown, 5f, "popup shown");

			Transform front = popup.transform.FindChild("Popup/FrontPanel");
			Assert.Equal("Do you want to leave the game?\n", front.FindChild("Warning Label").GetComponent<UILabel>().text);
			Assert.Equal("Accept", front.FindChild("Action Button/Label").GetComponent<UILabel>().text);
			Assert.Equal("Cancel", front.FindChild("Cancel Button/Label").GetComponent<UILabel>().text);

			// The cancel button's message, then a stray close: one callback only.
			popup.gameObject.SendMessage("Cancel");
			popup.gameObject.SendMessage("Close");
			Assert.Equal(new List<MessagePopupActions> { MessagePopupActions.Cancel }, pressed);
			Assert.False(popup.IsShown);

			// An icon given by URL is downloaded and shown.
			GameObject icon = popup.transform.FindChild("Popup/FrontPanel/UnlockedIcon").gameObject;
			// The UITexture is added only now, so the downloaded icon has a component to land in;
			// the URL points at the test backend on GameRun.BackendPort.
			UITexture iconTexture = icon.AddComponent<UITexture>();
			MessagePopupBehaviour.instance.Show(new MessagePopupConfig(new Dictionary<string, object> {
				{ "text", "quit_game" }, { "urlIcon", "http://127.0.0.1:" + GameRun.BackendPort + "/files/flag_spain.png" } }),
				(MessagePopupActions action) => { });
			GameRun.Until(() => icon.activeSelf && iconTexture.mainTexture != null, 10f, "icon from its URL");
		}

		[Fact]
		public void LegalScreenShowsTheTermsOfTheCurrentLanguage()
		{
			GameRun.Start();
			GameObject legal = new GameObject("LegalMenu");
			legal.SetActive(false);
			UILabel terms = Program.Child(legal, "PanelLegal/ClippingLegal/Label").AddComponent<UILabel>();
			legal.AddComponent<LegalMenuBehaviour>();

			// The legal menu is built inactive and then toggled, so each activation loads the
			// terms for the language current at that moment; switching to Spanish between two
			// activations shows the other text.
			legal.SetActive(true);
			GameRun.Until(() => terms.text.StartsWith("Terms of use"), 5f, "English terms");
			legal.SetActive(false);
			LanguageManager.instance.SetLanguage("Spanish");
			legal.SetActive(true);
			GameRun.Until(() => terms.text.StartsWith("Condiciones de uso"), 5f, "Spanish terms");
		}

		[Fact]
		public void ChatMasksABlacklistedWordOnSend()
		{
			GameRun.StartAsGuest();
			SFS sfs = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
			GameRun.Until(() => sfs.State == SFS.SFSState.JOINED, 15f, "lobby joined");
			List<string> echoed = new List<string>();
			// Collects what the room sends back, so the assert sees the line after it has gone
			// through the send path rather than the typed text.
			sfs.onPublicMessage += (object sender, SFSArgs e) => { echoed.Add(e.args["obj"] as string); };

			SmartFoxTests.BuildChat<PublicChatBehaviour>("PublicChatComponent", "ChatGridPanel");
			GameObject chat = GameObject.Find("ChatRoot/PublicChatComponent");
			// One frame lets the chat's components start before the input text is set and Send is
			// called.
			EngineLoop.Step();
			chat.transform.FindChild("UpperPanel/chatInput").GetComponent<UIInput>().text = "you Idiot, hi";
			chat.SendMessage("Send");

			GameRun.Until(() => echoed.Count > 0, 10f, "own line echoed by the room");
			// The blacklisted word "Idiot" becomes five asterisks, one per letter, while the rest
			// of the line, spaces and comma included, is kept.
			Assert.Equal("you *****, hi", echoed[0]);
		}

		/// <summary>"LanguageSelectionMenu" under GUIRoot with its grid and the "Block" overlay.</summary>
		private static LanguageSelectionMenuBehaviour BuildLanguageMenu()
		{
			GameObject menu = GameRun.Under("GUIRoot", "LanguageSelectionMenu");
			// Only the grid needs a component here; "Block" is a plain child that the menu finds
			// and shows.
			Child(Child(Child(menu, "FrontPanel"), "LanguagePanel"), "Grid").AddComponent<UIGrid>();
			Child(menu, "Block");
			LanguageSelectionMenuBehaviour behaviour = menu.AddComponent<LanguageSelectionMenuBehaviour>();
			behaviour.delay = 0.2f;
			menu.SetActive(true);
			return behaviour;
		}
	}
}
