// Stand-in for the billing plug-in (com.valravo.CyteTec.Payment.PaymentWay): no store; products come from PaymentWaySkus.json, purchases answer unpaid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace com.valravo.CyteTec.Payment
{
	public class PaymentWay
	{
		private const string SKUS_FILE = "PaymentWaySkus.json";

		private static PaymentWay instance;
		private static bool nextPurchasePaid;

		public static PaymentWay Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new PaymentWay();
				}
				return instance;
			}
		}

		/// <summary>
		/// For tests only: the next Buy answers paid (Success true). Every other purchase answers unpaid.
		/// </summary>
		public static void SetNextPurchasePaid(bool paid)
		{
			nextPurchasePaid = paid;
		}

		private PaymentWay()
		{
		}

		public void Init(IDictionary extraArgs, Action<bool, string> onInit)
		{
			EngineLoop.Post(delegate() { onInit(true, null); });
		}

		/// <summary>
		/// Lists the products of PaymentWaySkus.json in the output folder; with "TYPE" in extraArgs only
		/// the products of that type.
		/// </summary>
		public void GetSkus(IDictionary extraArgs, Action<List<PaymentWaySkuItem>> onSkus)
		{
			string type = (extraArgs != null && extraArgs.Contains("TYPE")) ? Convert.ToString(extraArgs["TYPE"]) : null;
			List<PaymentWaySkuItem> skus = ReadSkus(type);
			EngineLoop.Post(delegate() { onSkus(skus); });
		}

		public void Buy(PaymentWaySkuItem sku, IDictionary extraArgs, Action<PaymentWayTransaction> onTransaction)
		{
			PaymentWayTransaction transaction;
			if (nextPurchasePaid)
			{
				nextPurchasePaid = false;
				transaction = new PaymentWayTransaction(true, Guid.NewGuid().ToString("N"), string.Empty, sku, sku);
			}
			else
			{
				transaction = new PaymentWayTransaction(false, null, string.Empty, sku, null);
			}
			EngineLoop.Post(delegate() { onTransaction(transaction); });
		}

		// The plug-in does not tell the game's backend about purchases: the game registers them itself.
		public bool IsManaged()
		{
			return false;
		}

		public void Close()
		{
		}

		private static List<PaymentWaySkuItem> ReadSkus(string type)
		{
			List<PaymentWaySkuItem> skus = new List<PaymentWaySkuItem>();
			string path = Path.Combine(AppContext.BaseDirectory, SKUS_FILE);
			if (!File.Exists(path))
			{
				Debug.LogWarning("PaymentWay: no product list at " + path);
				return skus;
			}
			using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
			{
				foreach (JsonElement item in document.RootElement.EnumerateArray())
				{
					string itemType = item.GetProperty("type").GetString();
					if (type != null && itemType != type)
					{
						continue;
					}
					skus.Add(new PaymentWaySkuItem(
						item.GetProperty("id").GetString(),
						item.GetProperty("amount").GetSingle(),
						item.GetProperty("price").GetSingle(),
						item.GetProperty("currency").GetString(),
						item.GetProperty("currencySymbol").GetString(),
						item.GetProperty("sale").GetBoolean()));
				}
			}
			return skus;
		}
	}
}
