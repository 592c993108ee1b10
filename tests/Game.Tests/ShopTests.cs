using System;
using System.Collections.Generic;
using com.valravo.CyteTec.Payment;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;
using static Program;

namespace Game.Tests
{
	/// <summary>
	/// Levels and rewards, the coin store and its transactions, power-up packs, tickets and the daily
	/// slot machine, through the game's own components against the backend stand-in.
	/// </summary>
	public class ShopTests
	{
		// ---- levels and rewards ----

		[Fact]
		public void PointsCrossingALevelBringTheLevelUpRewards()
		{
			GameRun.StartAsGuest();
			BuildMessagePopup();
			RewardsBehaviour popup = BuildRewardsPopup();
			EngineLoop.RunFrames(3);
			int credits = Account.instance.Credits;
			List<string> levelUps = new List<string>();
			Account.instance.AddObjectListener("key_listener_level", (string progId, int before, int after) => { levelUps.Add(before + ">" + after); });
			// A player who has reached level 1 (a new account holds no lastlevel object yet).
			Account.instance.SetUserObjectAmount("lastlevel_TriviaFun", 1);

			// 150 points at the end of a game cross level 2's price (100), as the results screen deals them.
			List<object> rewards = null;
			BackendMethods3.GetRewards(Config.instance.CONCRETE_GAME_NAME, RewardSituation.endgame, Account.instance.useridInt, ConsecutionMotiveV3.got,
				Config.instance.BACKEND_ENGINE, Config.instance.COMMUNITY, Config.instance.COMMUNITY, new Dictionary<string, string> { { "xp", "150" } },
				(bool ok, BackendResponse response) => { rewards = (List<object>)response.Response["rewards"]; });
			GameRun.Until(() => rewards != null, 10f, "endgame rewards");
			Account.instance.DealWithRewards(rewards);

			Assert.Equal(new List<string> { "1>2" }, levelUps);
			Assert.Equal(2, Account.instance.GetUserObjectAmount("lastlevel_TriviaFun", 0));
			// The level-up reward of the catalogue: 20 coins, shown in the popup for level 2.
			GameRun.Until(() => Account.instance.Credits == credits + 20 && RewardsBehaviour.instance.IsShown, 10f, "level-up rewards");
			Assert.True(popup.transform.Find("Popup/LevelUp").gameObject.activeSelf);
			Assert.Equal("2", popup.transform.Find("Popup/LevelUp/Level/LevelLabel").GetComponent<MultiLabel>().text);
			UILabel amount = popup.transform.Find("Popup/Rewards/Grid/00_credits/Amount").GetComponent<UILabel>();
			GameRun.Until(() => amount.text == "+20", 2f, "reward row shown");
			// The level reached is reported to the backend, and a guest is asked to join.
			GameRun.Until(() => BackendAmount("lastlevel_TriviaFun") == 2, 10f, "lastlevel reported");
			Assert.True(MessagePopupBehaviour.instance.IsShown);
		}

		[Fact]
		public void VipGrantBringsTheVipRewards()
		{
			GameRun.StartAsGuest();
			RewardsBehaviour popup = BuildRewardsPopup();
			EngineLoop.RunFrames(3);
			int credits = Account.instance.Credits;

			GrantVip();

			// The VIP reward of the catalogue: 100 coins, shown in the VIP popup.
			GameRun.Until(() => Account.instance.Credits == credits + 100 && RewardsBehaviour.instance.IsShown, 10f, "VIP rewards");
			Assert.True(popup.transform.Find("Popup/Vip").gameObject.activeSelf);
			Assert.False(popup.transform.Find("Popup/LevelUp").gameObject.activeSelf);
			UILabel amount = popup.transform.Find("Popup/Rewards/Grid/00_credits/Amount").GetComponent<UILabel>();
			GameRun.Until(() => amount.text == "+100", 2f, "reward row shown");
		}

		// ---- coins ----

		[Fact]
		public void CoinsShopListsTheStoresProductsAndAnUnpaidPurchaseCreditsNothing()
		{
			GameRun.StartLoggedOut();
			LogIn("bruno", "bruno123");
			BuildMessagePopup();
			int credits = Account.instance.Credits;
			int unfinished = BackendAmount("unfinished_gw_transactions");
			GameObject shop = BuildCoinsShop();
			GameObject.Find("GUIRoot/ShopMenu").SendMessage("OpenCoinsShop");
			GameRun.Until(() => shop.activeSelf, 5f, "coins shop shown");

			// One option per product of the store, the first one chosen, the one on sale marked.
			Transform grid = shop.transform.Find("FrontPanel/OptionsGrid");
			GameRun.Until(() => grid.childCount == 3, 5f, "store products listed");
			Assert.Equal("1,000 ≠", grid.GetChild(0).Find("LabelToros").GetComponent<UILabel>().text);
			Assert.Equal("15,000 ≠", grid.GetChild(2).Find("LabelToros").GetComponent<UILabel>().text);
			Assert.Equal("4.99 €", grid.GetChild(1).Find("LabelEuros").GetComponent<UILabel>().text);
			Assert.True(grid.GetChild(0).GetComponent<UICheckbox>().isChecked);
			Assert.False(grid.GetChild(1).Find("PromoLabel").gameObject.activeSelf);
			Assert.True(grid.GetChild(2).Find("PromoLabel").gameObject.activeSelf);
			Assert.Equal(1000, shop.GetComponent<CoinsShopBehaviour>().amount);

			shop.SendMessage("Buy");

			// The attempt is counted as unfinished on the backend, and no coins come without a paid answer.
			GameRun.Until(() => BackendAmount("unfinished_gw_transactions") != unfinished, 10f, "attempt counted");
			Assert.Equal(unfinished + 1, BackendAmount("unfinished_gw_transactions"));
			Assert.Equal(credits, Account.instance.Credits);
			Assert.Equal(credits, BackendAmount("credits"));
		}

		[Fact]
		public void TransactionCheckerCreditsOnlyWhatTheBackendReportsPaid()
		{
			GameRun.StartLoggedOut();
			LogIn("bruno", "bruno123");
			BuildMessagePopup();
			int credits = Account.instance.Credits;
			int backendCredits = BackendAmount("credits");

			// A transaction the backend never got stays unpaid: nothing is credited.
			TransactionChecker.Instance.AddTransaction("never-paid");
			EngineLoop.RunUntil(() => Account.instance.Credits != credits, 2.5f);
			Assert.Equal(credits, Account.instance.Credits);

			// A paid purchase of the second product, through the shop.
			GameObject shop = BuildCoinsShop();
			GameObject.Find("GUIRoot/ShopMenu").SendMessage("OpenCoinsShop");
			Transform grid = shop.transform.Find("FrontPanel/OptionsGrid");
			GameRun.Until(() => grid.childCount == 3, 5f, "store products listed");
			grid.GetChild(1).GetComponent<UICheckbox>().isChecked = true;
			Assert.Equal(6000, shop.GetComponent<CoinsShopBehaviour>().amount);
			PaymentWay.SetNextPurchasePaid(true);
			shop.SendMessage("Buy");

			// Registered on the backend and credited; the checker then finds it already paid (status 1),
			// shows the success popup and does not credit it twice.
			GameRun.Until(() => Account.instance.Credits == credits + 6000, 10f, "paid purchase credited");
			Assert.Equal(backendCredits + 6000, BackendAmount("credits"));
			GameRun.Until(() => MessagePopupBehaviour.instance.IsShown
				&& MessagePopupBehaviour.instance.MessageId == CyteTec.Localization.Localization.Localize("buy_toros_ok"), 10f, "checker's success popup");
			EngineLoop.RunUntil(() => Account.instance.Credits != credits + 6000, 2.5f);
			Assert.Equal(credits + 6000, Account.instance.Credits);
			// Accepting the popup tells the backend the purchase was notified: it is not reported again.
			MessagePopupBehaviour.instance.Accept();
			bool notified = false;
			GameRun.Until(() =>
			{
				BackendMethods.ConsultTransactions(Account.instance.useridInt, (bool ok, BackendResponse response) => {
					notified = ((List<object>)response.Response["transactions"]).Count == 0;
				});
				EngineLoop.RunFrames(20);
				return notified;
			}, 10f, "transaction notified");
		}

		// ---- power-up packs ----

		[Fact]
		public void BuyPowerupsTakesThePriceAndAddsThePacksPowerups()
		{
			GameRun.StartAsGuest();
			BuildMessagePopup();
			GameObject shop = BuildPowerupsShop();
			Transform packs = shop.transform.Find("FrontPanel/PowerupsGrid");
			GameObject pack = packs.GetChild(0).gameObject;
			Assert.Equal("Pack3_TriviaFun", pack.GetComponent<ValuesDictionary>().Get("progid"));
			int credits = Account.instance.Credits;

			// Too few coins for Pack10 (150): the no-coins popup, nothing bought.
			Assert.True(credits < 150);
			shop.SendMessage("BuyPowerups", packs.GetChild(1).gameObject);
			Assert.True(MessagePopupBehaviour.instance.IsShown);
			Assert.Equal("no_toros", MessagePopupBehaviour.instance.MessageId);
			MessagePopupBehaviour.instance.Close();

			shop.SendMessage("BuyPowerups", pack);
			GameRun.Until(() => Account.instance.Credits == credits - 50, 10f, "price taken");
			Assert.Equal(credits - 50, BackendAmount("credits"));
			int powerups = 0;
			foreach (string progId in GameInfo.instance.GameObjects.GetProgIdsByType("powerup"))
				powerups += Account.instance.GetUserObjectAmount(progId, 0);
			Assert.Equal(3, powerups);
		}

		[Fact]
		public void VipPaysThePackWithTheVipDiscount()
		{
			GameRun.StartAsGuest();
			GrantVip();
			GameObject shop = BuildPowerupsShop();
			GameObject pack = shop.transform.Find("FrontPanel/PowerupsGrid").GetChild(0).gameObject;

			// Pack3 costs 50; vip_user's config gives VIPs 20% off.
			Assert.Equal("40", pack.GetComponent<ValuesDictionary>().Get("price"));
			int credits = Account.instance.Credits;
			shop.SendMessage("BuyPowerups", pack);
			GameRun.Until(() => Account.instance.Credits == credits - 40, 10f, "VIP price taken");
		}

		[Fact]
		public void PowerupItemUnlocksWhatThePlayersLevelReaches()
		{
			GameRun.StartAsGuest();
			GameObject shop = BuildPowerupsShop();
			GameObject item = BuildPowerupItem("PUp-01_TriviaFun", shop.transform.Find("FrontPanel/PowerUpsPanel/Grid"));
			EngineLoop.RunFrames(3);

			// Level 1 reaches PUp-01 (level 1): its locker goes off once Start has found the shop.
			Assert.False(item.transform.Find("Locker").gameObject.activeSelf);
		}

		// ---- tickets ----

		[Fact]
		public void TicketsAreBoughtWithCoins()
		{
			GameRun.StartAsGuest();
			GameObject menu = BuildBuyTicketsMenu();
			MenuBuyingController buying = menu.GetComponent<MenuBuyingController>();
			GameObject cards5 = menu.transform.Find("cards5_TriviaFun").gameObject;

			int credits = Account.instance.Credits;
			int tickets = buying.Tickets;

			buying.UpdateBalace(cards5);
			Assert.Equal(tickets + 5, buying.Tickets);
			GameRun.Until(() => Account.instance.Credits == credits - 40, 10f, "ticket price taken");
			Assert.Equal(tickets + 5, BackendAmount("trivial_tickets_TriviaFun"));
			Assert.Equal(credits - 40, BackendAmount("credits"));
			Assert.True(menu.transform.Find("playButton").GetComponent<UIButton>().isEnabled);
		}

		// ---- daily slot machine ----

		[Fact]
		public void SlotMachineAwardFollowsTheMatchingReels()
		{
			GameRun.StartAsGuest();
			int credits = Account.instance.Credits;
			GameObject machine = BuildSlotMachine();
			Transform reels = machine.transform.Find("ClippingSlots/Slots");

			// Opened as on the first login of the day; the play button's handler spins the reels,
			// which stop one after another on their own.
			MenuControllerBehaviour.instance.ShowPopupByName("PopupSlotMachine");
			Assert.True(machine.activeSelf);
			machine.SendMessage("init");
			Collider button = machine.transform.Find("Buttons/PlayButton").GetComponent<Collider>();
			Assert.False(button.enabled);
			GameObject win = machine.transform.Find("Win").gameObject;
			GameRun.Until(() => win.activeSelf, 30f, "reels stopped and award shown");
			Assert.True(button.enabled);
			// Every reel has stopped by then: none moves on.
			float[] stopped = new float[reels.childCount];
			for (int i = 0; i < reels.childCount; i++)
				stopped[i] = reels.GetChild(i).localPosition.y;
			EngineLoop.RunFrames(10);
			for (int i = 0; i < reels.childCount; i++)
				Assert.Equal(stopped[i], reels.GetChild(i).localPosition.y);

			// The largest number of reels on the same item picks the prize of slot_machine's config.
			Dictionary<int, int> same = new Dictionary<int, int>();
			int matching = 0;
			for (int i = 0; i < reels.childCount; i++)
			{
				int item = reels.GetChild(i).GetComponent<Slot>().GetItemSelected();
				same[item] = same.ContainsKey(item) ? same[item] + 1 : 1;
				matching = Math.Max(matching, same[item]);
			}
			string[] prizes = GameInfo.instance.GetValue("slot_machine", "config", null).ToString().Split(',');
			int prize = int.Parse(prizes[matching - 1]);
			Assert.Equal("+" + prize, machine.transform.Find("Win/RewardSlotAnimation/TextNum").GetComponent<UILabel>().text);
			GameRun.Until(() => Account.instance.Credits == credits + prize, 10f, "prize credited");
			Assert.Equal(credits + prize, BackendAmount("credits"));

			// The same button then closes the machine.
			machine.SendMessage("init");
			Assert.False(machine.activeSelf);
		}

		// ---- helpers ----

		/// <summary>VIP granted on the backend, then set on the account as the game sets a granted object.</summary>
		static void GrantVip()
		{
			int total = 0;
			BackendMethods3.NotifyObjectConsecution3(GameInfo.instance.GameObjects.GetId("vip_user"), ConsecutionMotiveV3.got, Account.instance.useridInt,
				Config.instance.CONCRETE_GAME_NAME, 1, (bool ok, BackendResponse response) => { total = (int)response.Response["total"]; });
			GameRun.Until(() => total > 0, 10f, "VIP granted");
			Account.instance.SetUserObjectAmount("vip_user", total);
			Assert.True(Account.instance.IsVIP);
		}

		static int BackendAmount(string progId)
		{
			return AccountTests.ServerAmount(Account.instance.useridInt, progId);
		}

		/// <summary>The coins shop under GUIRoot, the menu that opens it, and the option prefab the scene's assets hold.</summary>
		static GameObject BuildCoinsShop()
		{
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			GameObject option = Child(prefabs, "CoinsItem");
			option.AddComponent<UICheckbox>();
			Child(option, "LabelEuros").AddComponent<UILabel>();
			Child(option, "LabelToros").AddComponent<UILabel>();
			Child(option, "PromoLabel");
			Resources.RegisterPrefab("ShopCoins/CoinsItem", option);

			GameObject shop = Under("GUIRoot", "ShopCoinsMenu");
			Child(shop, "FrontPanel/OptionsGrid").AddComponent<UIGrid>();
			shop.AddComponent<CoinsShopBehaviour>();
			// The menu that opens the shop.
			GameObject opener = Under("GUIRoot", "ShopMenu");
			opener.AddComponent<ShopBehaviour>();
			opener.SetActive(true);
			return shop;
		}

		static GameObject BuildPowerupsShop()
		{
			GameObject shop = Under("GUIRoot", "ShopPowerupsMenu");
			foreach (string label in new string[] { "Name", "Amount", "Description" })
				Child(shop, "FrontPanel/MyPowerups/" + label).AddComponent<UILabel>();
			GameObject grid = Child(shop, "FrontPanel/PowerUpsPanel/Grid");
			grid.AddComponent<UIGrid>();
			grid.AddComponent<UIDraggablePanel>();
			Child(shop, "FrontPanel/UserTitle");
			Child(shop, "FrontPanel/VipTitle");
			foreach (string pack in new string[] { "Pack0", "Pack1" })
			{
				GameObject packObj = Child(shop, "FrontPanel/PowerupsGrid/" + pack);
				packObj.AddComponent<ValuesDictionary>();
				Child(packObj, "Price/Label").AddComponent<UILabel>();
				Child(packObj, "Counter/Label").AddComponent<UILabel>();
			}
			PowerupsShopBehaviour behaviour = shop.AddComponent<PowerupsShopBehaviour>();
			behaviour.powerupsSounds = new AudioClipsDictionary();
			shop.SetActive(true);
			return shop;
		}

		/// <summary>
		/// One power-up item as its prefab holds it, with the ids InstantiateNew gives it (the prefab
		/// itself is not held, so Resources.Load cannot give it).
		/// </summary>
		static GameObject BuildPowerupItem(string progId, Transform grid)
		{
			GameObject item = new GameObject(progId);
			item.SetActive(false);
			item.transform.parent = grid;
			Child(item, "PowerUpIcon").AddComponent<UISprite>();
			Child(item, "CounterPowerUp").AddComponent<UILabel>();
			Child(item, "Locker/Level").AddComponent<MultiLabel>();
			Child(item, "CounterBackground").AddComponent<UISprite>();
			item.AddComponent<UIButtonSound>();
			item.AddComponent<UICheckbox>();
			PowerupItemBehaviour behaviour = item.AddComponent<PowerupItemBehaviour>();
			typeof(PowerupItemBehaviour).GetProperty("itemId").SetValue(behaviour, GameInfo.instance.GameObjects.GetId(progId));
			typeof(PowerupItemBehaviour).GetProperty("progId").SetValue(behaviour, progId);
			item.SetActive(true);
			return item;
		}

		/// <summary>
		/// The slot machine popup under PopupsRoot (closed), its reels as the scene sets them (the first
		/// one rolls for a while, the others stop after the previous one; few items, so that reels often
		/// match), and the blank art it loads. The second reel stops with no slowing down, and the last
		/// one turns at the lowest speed, so it has none to lose.
		/// </summary>
		static GameObject BuildSlotMachine()
		{
			foreach (string art in new string[] { "SlotBackgroundVip", "avatar_slot_VIP", "SlotBackgroundNormal", "avatar_slot_normal" })
				Resources.RegisterPrefab("Slotmachine/" + art, new Texture2D(4, 4));
			GameObject machine = Under("PopupsRoot", "PopupSlotMachine");
			for (int i = 0; i < 3; i++)
			{
				Slot reel = Child(machine, "ClippingSlots/Slots/Slot" + i).AddComponent<Slot>();
				reel.SlotItemsCount = 3;
				reel.SlotItemsHeight = 100;
				reel.ConfigSpeed = (i == 2) ? 100 : 1000;
				reel.ConfigRollingTime = (i == 0) ? 1f : 0f;
				reel.RandomStoppingRange = 0.5f;
				reel.ConfigStoppingTime = (i == 1) ? 0f : 0.5f;
			}
			Child(machine, "Win/RewardSlotAnimation/Text").AddComponent<UILabel>();
			Child(machine, "Win/RewardSlotAnimation/TextNum").AddComponent<UILabel>();
			Child(machine, "Win").SetActive(false);
			Child(machine, "Text/Subtitle").AddComponent<UILabel>();
			GameObject play = Child(machine, "Buttons/PlayButton");
			play.AddComponent<BoxCollider>();
			Child(play, "Label").AddComponent<UILabel>();
			Child(machine, "BackgroundPanel/ClippingBG").AddComponent<UITexture>();
			Child(machine, "GlassSlotAndAvatar/Avatar").AddComponent<UITexture>();
			for (int i = 0; i < 3; i++)
			{
				Child(machine, "Awards/Award" + i).AddComponent<UILabel>();
				Child(machine, "Buttons/VIPInfo/Awards/Award" + i).AddComponent<UILabel>();
			}
			machine.AddComponent<SlotMachineBehaviour>();
			return machine;
		}
	}
}
