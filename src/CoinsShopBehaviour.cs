using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using com.valravo.CyteTec;
using com.valravo.CyteTec.Payment;

/// <summary>
/// Coin shop menu: lists purchasable coin packs, keeps the checked one as the selection and starts
/// its purchase. Expects a "FrontPanel/OptionsGrid" child holding radio-style checkboxes.
/// </summary>
public class CoinsShopBehaviour : MonoBehaviour
{
	// Grid holding one option per sku
	private Transform optionsGrid;

	// Text identificator for logging purpose
	private static string TAG = "CoinsShopBehaviour";
	/// <summary>
	/// Coin amount of the selected sku, refreshed by OnStateChange whenever a checkbox changes.
	/// </summary>
	public int amount { get; private set; }

	// Amount in euros
	public float price{ get; private set;}

    // Item is selected
	private PaymentWaySkuItem skuSelected;

    // Poll buy URL 
	private string buyUrl = string.Empty;

    // List of available skus
	private List<PaymentWaySkuItem> skuList = new List<PaymentWaySkuItem>();
    // List of checkboxes
	private UICheckbox[] checkBoxList;

    // Gets the options grid
	void Awake()
	{
		// Found in Awake so OnEnable can clear the grid even on the first activation.
		optionsGrid = transform.FindChild("FrontPanel/OptionsGrid");
	}

	void Start()
	{

	}
	/// <summary>
	/// Never read or written here; sku readiness is signalled through the onDone callbacks instead.
	/// </summary>
	private bool skusLoaded;

    // clears the options grid, then initializes PaymentWay and gets the skuList
	void OnEnable()
	{
		// Cancelling the waiting popup closes the whole shop rather than leaving an empty menu
		// behind.
		WaitingPopUpBehaviour.instance.Show(() => {
			Quit();
		});

		// Loops on childCount rather than indexing, because each child is detached immediately and
		// Destroy only takes effect at frame end.
		while(optionsGrid.childCount > 0)
		{
			Transform child = optionsGrid.GetChild(0);
			child.parent = null; //make sure we don't get this child as grid child next time we iterate
			Destroy(child.gameObject);
		}
		// The popup is hidden when the first attempt finishes, whether it succeeded or not;
		// retries continue without it.
		Init((ok) => {
			WaitingPopUpBehaviour.instance.Hide(false);
		});
	}

    // initializes PaymentWay and then loads the skus
	private void Init(System.Action<bool> onDone)
	{
		PaymentWay paymentWay = PaymentWay.Instance;
		// Store comes from config, so the same build can target different stores; only in-app
		// (consumable) skus are requested.
		System.Collections.IDictionary extraArgs = new Dictionary<object, object>{
			{"Store", ConfigAsset.Instance.GetValue<string>("Store")},
			{"Sku_type", Sku_type.inapp}
		};

		paymentWay.Init(extraArgs, (initOk, error) =>
		{
			// On failure the method schedules a retry every 3 seconds while the object stays
			// active, and reports failure to onDone each time.
			if(initOk)
				GetSkus(onDone);
			else
			{
				Logging.LogWarning (error);
				// Avoids stacking a second reconnection popup when one is already visible or was
				// the last message shown.
				if (!MessagePopupBehaviour.instance.IsShowing && MessagePopupBehaviour.instance.MessageId != "reconnection_trial")
					MessagePopupPredefined.ShowConnectionTrial((MessagePopupActions action) => {
						// Any answer other than Accept closes the shop; accepting only dismisses
						// the popup while the retry keeps going.
						if(action != MessagePopupActions.Accept)
							Quit();
					});

				// Needed to avoid calling MonoBehaviour's StartCoroutine when the Behaviour is not active
				if(gameObject.activeSelf)
					StartCoroutine(CyteTec.Concurrent.Coroutines.WaitAndRetry (3f, () => {
						// Checked again after the wait, because the menu may have been closed
						// during the 3 seconds.
						if(gameObject.activeSelf)
							Init(onDone);
					}));
				// Called on every failed attempt, so the caller may receive several false results
				// before a true one.
				onDone(initOk);
			}
		});
	}

    // Calls to backend to request for skus
	private void GetSkus(System.Action<bool> onDone)
	{
		PaymentWay paymentWay = PaymentWay.Instance;
		System.Collections.IDictionary extraArgs = new Dictionary<object, object>{
			{"userId",Account.instance.useridInt},
			{"gameName",Config.instance.CONCRETE_GAME_NAME}, 
			{"TYPE", Sku_type.inapp.ToString()}
		};
        paymentWay.GetSkus(extraArgs, delegate(List<PaymentWaySkuItem> skus)
		{
			// A null or empty list counts as failure, so the grid is never built with zero
			// options.
			bool ok = skus != null && skus.Count > 0;
			if(ok)
			{
				// skuList order must stay aligned with the checkbox order in the grid, because
				// OnStateChange matches them by index.
				skuList = skus;
				loadInfoCoins(skus);
				// Dismisses a reconnection popup left over from an earlier failed attempt.
				MessagePopupBehaviour.instance.Hide(MessagePopupActions.None);
			}
			else
			{
				if (!MessagePopupBehaviour.instance.IsShowing && MessagePopupBehaviour.instance.MessageId != "reconnection_trial")
					MessagePopupPredefined.ShowConnectionTrial((MessagePopupActions action) => {
						if(action != MessagePopupActions.Accept)
							Quit();
					});
				
				// Needed to avoid calling MonoBehaviour's StartCoroutine when the Behaviour is not active
				if(gameObject.activeSelf)
					StartCoroutine(CyteTec.Concurrent.Coroutines.WaitAndRetry (3f, () => {
						if(gameObject.activeSelf)
							GetSkus(onDone);
					}));
			}
			// Runs after both success and failure, so a retry chain also reports each failed
			// attempt.
			onDone(ok);
		});
	}

    // desactivate payment way feature
	void OnDisable()
	{
		// Every enable calls Init again, so closing here keeps the two paired.
		PaymentWay.Instance.Close();
	}

    // OnStateChange event retrieve the sku selected in checkbox
	private void OnStateChange(bool active)
	{
		// Finds the first checked box and takes the sku at the same position. If none is checked,
		// the previous selection is kept.
		int i = 0;
		foreach (UICheckbox box in checkBoxList)
		{
			if (box.isChecked)
			{
				skuSelected = skuList[i];
				// Amount is truncated to an int coin count.
				amount = Convert.ToInt32(skuSelected.Amount);
				price = (float) Convert.ToDouble(skuSelected.Price);
				// Rounded to cents, e.g. 4.989 becomes 4.99.
				price = (float)Math.Round((double)price, 2);
				break;
			}
			i++;
		}
	}

    // Only hides the menu
	private void Quit()
	{
		 gameObject.SetActive(false);
    }

    // load each option , customize as per db  
	private void loadInfoCoins(List<PaymentWaySkuItem> skuList)
	{

		// The first option is pre-checked so a sku is always selected before Buy can run.
		bool firstOption = true;
		foreach (PaymentWaySkuItem item in skuList)
		{
			GameObject coinsItem = (GameObject)Instantiate(Resources.Load("ShopCoins/CoinsItem"));
			coinsItem.transform.parent = optionsGrid;
			coinsItem.transform.localPosition = Vector3.zero;
			coinsItem.transform.localRotation = Quaternion.identity;
			coinsItem.transform.localScale = Vector3.one;
			// Sharing one radio root makes the options mutually exclusive.
			coinsItem.GetComponent<UICheckbox>().radioButtonRoot = optionsGrid;

			float amountEuros = item.Price;
			float amountCoins = item.Amount;

			string supportedSymbol = CurrencySymbols.GetSupportedCurrencySymbol(item.CurrencySymbol);
			Logging.LogDebug("Currency Symbol: " + item.CurrencySymbol);
			Logging.LogDebug("Currency Supported Symbol: " + supportedSymbol);
			foreach (UILabel label in coinsItem.GetComponentsInChildren<UILabel>())
			{
				if (label.gameObject.name == "LabelEuros")
				{
					
					// When the item's currency matches the player's culture, it is formatted as
					// native currency. Otherwise the number is shown with two decimals, followed
					// by the supported symbol, e.g. "4,99 $".
					if (CyteTec.Localization.Localization.instance.CurrentCultureInfo.NumberFormat.CurrencySymbol == item.CurrencySymbol)
					{
						label.text = amountEuros.ToString("C", CyteTec.Localization.Localization.instance.CurrentCultureInfo);
					}
					else
					{
						label.text = amountEuros.ToString("N2", CyteTec.Localization.Localization.instance.CurrentCultureInfo) + " " + supportedSymbol;
					}
				}
				else if (label.gameObject.name == "LabelToros")
				{
					// Coin count with group separators and no decimals, followed by the coin
					// glyph.
					label.text = amountCoins.ToString("N0", CyteTec.Localization.Localization.instance.CurrentCultureInfo) + " " + '≠';
				}
			}
			coinsItem.transform.FindChild("PromoLabel").gameObject.SetActive(item.Sale);
			if (firstOption)
			{
				coinsItem.GetComponent<UICheckbox>().isChecked = true;
				firstOption = false;
			}

		}
		optionsGrid.GetComponent<UIGrid>().Reposition();
		// Collected after Reposition from the grid children. The order is assumed to follow
		// instantiation order so it matches skuList.
		checkBoxList = optionsGrid.GetComponentsInChildren<UICheckbox>();
		foreach (UICheckbox item in checkBoxList)
		{
			item.onStateChange += OnStateChange;
		}

		// Called explicitly so the pre-checked first option sets amount, price and skuSelected
		// even if no state-change event has fired yet.
		OnStateChange(true);
	}

    // Registers an unfinished transaction in Backend and buys the selected sku, opening the payment url in the browser if any
	private void Buy()
	{
		// Anonymous players are sent to the join prompt and cannot buy.
		if (Backend.instance.IsAnonymous())
			MessagePopupPredefined.ShowJoin();
		else
		{
			WaitingPopUpBehaviour.instance.Show();
			System.Collections.IDictionary extraArgs = new Dictionary<object, object> {
			{ "gameName",Config.instance.CONCRETE_GAME_NAME }
		};
			BackendGameObjectInfo info = GameInfo.instance.GameObjects["unfinished_gw_transactions"];
			int objectId = info.Id;
			// Incremented before the purchase starts, so a payment that is abandoned stays counted
			// as unfinished. The backend object is then raised by one to mirror it.
			Account.instance.NumberTransactionsPayGatewayTrial++;
			// Count one more unfinished payment gateway transaction in backend
			BackendMethods3.NotifyObjectConsecution3(objectId, ConsecutionMotiveV3.got, Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, 1, (ok, response) => {
				if (ok)
					Account.instance.SetUserObjectAmount("unfinished_gw_transactions", Account.instance.NumberTransactionsPayGatewayTrial);
			});

			PaymentWay paymentWay = PaymentWay.Instance;
			paymentWay.Buy(skuSelected, extraArgs, (PaymentWayTransaction transaction) =>
			{
				if (transaction.Success)
				{
					// If the transaction is not managed by the payment plugin, then notify transaction to backend
					if (!paymentWay.IsManaged() && transaction.SkuBought != null)
						NotifyFullTransaction(transaction);

					// If url is returned, open url to finish transaction in another window
					if (!string.IsNullOrEmpty(transaction.Url))
						CyteTec.Application.Application.OpenURL(transaction.Url, true);
				}
				// Hidden on failed transactions as well, so the waiting popup never stays open.
				WaitingPopUpBehaviour.instance.Hide(false);
			});
		}
	}

    // Notifies backend of full transaction, a full transaction is  a purchase within PaymentWay plugin
	public void NotifyFullTransaction(PaymentWayTransaction transaction)
	{
		PaymentWaySkuItem original = transaction.SkuOriginal;
		PaymentWaySkuItem bought = transaction.SkuBought;
		// Register transaction in backend with transaction.Id
		BackendMethods.RegisterTransactionCompleted(Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, transaction.Id, (int)original.Amount, original.Price, string.Empty, string.Empty, original.Currency, (ok, response) => 
		{
			if (ok)
			{
				// Credits come from skuSelected, not from the transaction's sku, so changing the
				// selection before this callback changes the amount credited.
				Account.instance.Credits += (int)skuSelected.Amount;
					//Campaña: Compra PC
					TransactionChecker.Instance.TransactionCompleted();

				// The counter is only decremented while it is positive, so it never goes below
				// zero locally.
				if (Account.instance.NumberTransactionsPayGatewayTrial > 0)
				{
					BackendGameObjectInfo info = GameInfo.instance.GameObjects["unfinished_gw_transactions"];
					int objectId = info.Id;
					Account.instance.NumberTransactionsPayGatewayTrial--;
					BackendMethods3.NotifyObjectUse3(objectId, ConsecutionMotiveNegativeV3.use, Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, Config.instance.CONCRETE_GAME_NAME, 1, (ok2, response2) => {
						if (ok2)
							Account.instance.SetUserObjectAmount("unfinished_gw_transactions", Account.instance.NumberTransactionsPayGatewayTrial);
					});
				}
			}
			else
				Logging.LogError(response.Error.message);
		});
	}

    // Shows VIP info
	public void ShowVipPopup()
	{
		Quit();
		MenuControllerBehaviour.instance.ShowVipPopup();
	}

}
